/*
 * Declares two reads: a project's site pack directory tree as DirectoryStructureViewModel lists,
 * and the raw bytes of one pack by id.
 */
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISitePackService
    {
        Task<List<DirectoryStructureViewModel<SitePackViewModel>>> GetSitePackDirectories(int projectId);
        Task<byte[]> GetSitePackDataFromApi(int id);
    }
}
