/*
 * Declares folder-only access to SitePackOfflineFolder records. GetFolderById, GetFolders and
 * GetFoldersByLevel match ISitePackOfflineFileService, where the update call is named UpdateFolder
 * instead.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISitePackOfflineFolderService
    {
        Task Update(SitePackOfflineFolder sitePackOfflineFolder);
        Task<SitePackOfflineFolder> GetFolderById(int id);
        Task<List<SitePackOfflineFolder>> GetFolders();
        Task<List<SitePackOfflineFolder>> GetFoldersByLevel(int currentLevel);
    }
}
