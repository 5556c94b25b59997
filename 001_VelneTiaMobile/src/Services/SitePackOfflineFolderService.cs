using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SitePackOfflineFolderService : ServiceBase<SitePackOfflineFolder>, ISitePackOfflineFolderService
    {
        public SitePackOfflineFolderService(ILocalStorage localStorage) : base(localStorage)
        {

        }

        public async Task<SitePackOfflineFolder> GetFolderById(int id)
        {
            return await GetAsync(p => p.Id == id);
        }

        public async Task<List<SitePackOfflineFolder>> GetFolders()
        {
            return await GetAllAsync();
        }

        /// <summary>
        /// A level is the parent folder id, so this returns the direct children of that folder.
        /// </summary>
        public async Task<List<SitePackOfflineFolder>> GetFoldersByLevel(int currentLevel)
        {
            return await GetManyAsync(p => p.ParentFolderId == currentLevel);
        }

        /// <summary>
        /// Upsert by Id: an existing folder gets its name and parent overwritten, and an unknown id
        /// inserts the given object.
        /// </summary>
        public async Task Update(SitePackOfflineFolder sitePackOfflineFolder)
        {
            var findFolder = await GetAsync(p => p.Id == sitePackOfflineFolder.Id);
            if (findFolder != null)
            {
                // We are updating the folder.
                findFolder.FolderName = sitePackOfflineFolder.FolderName;
                findFolder.ParentFolderId = sitePackOfflineFolder.ParentFolderId;
                await UpdateAsync(findFolder);
            }
            else
            {
                // Its a new folder.
                await InsertAsync(sitePackOfflineFolder);
            }
        }
    }
}
