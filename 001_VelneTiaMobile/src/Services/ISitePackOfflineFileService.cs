/*
 * Declares asynchronous access to SitePackOfflineFile and SitePackOfflineFolder records: lookup by
 * integer id, deletion of files by id or by folder id, whole-record updates, and listings that are
 * either full or filtered by folder id or by an integer level. Three folder members have the same
 * signatures as in ISitePackOfflineFolderService, and its folder update is named UpdateFolder
 * here.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ISitePackOfflineFileService
    {
        Task<SitePackOfflineFile> GetById(int id);
        Task DeleteById(int id);
        Task<SitePackOfflineFolder> GetFolderById(int id);
        Task Update(SitePackOfflineFile sitePackOfflineFile);
        Task UpdateFolder(SitePackOfflineFolder sitePackOfflineFolder);
        Task<List<SitePackOfflineFile>> GetFiles();
        /// <summary>
        /// The level is a plain int.
        /// </summary>
        Task<List<SitePackOfflineFile>> GetFilesByLevel(int currentLevel);
        Task<List<SitePackOfflineFile>> GetFilesByFolder(int folderId);
        Task DeleteFilesByFolder(int folderId);
        Task<List<SitePackOfflineFolder>> GetFolders();
        Task<List<SitePackOfflineFolder>> GetFoldersByLevel(int currentLevel);
    }
}
