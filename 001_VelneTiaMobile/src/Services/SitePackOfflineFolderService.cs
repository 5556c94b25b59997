/*
 * Stores offline site pack folders in local storage as a tree, where each folder points to its
 * parent through ParentFolderId.
 */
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

        public async Task<List<SitePackOfflineFolder>> GetFoldersByLevel(int currentLevel)
        {
            // A level is a parent folder id, so this returns the direct children of that folder,
            // not deeper descendants.
            return await GetManyAsync(p => p.ParentFolderId == currentLevel);
        }

        /// <summary>
        /// This upsert copies only FolderName and ParentFolderId onto an existing row; a folder
        /// with no matching Id is inserted as given.
        /// </summary>
        public async Task Update(SitePackOfflineFolder sitePackOfflineFolder)
        {
            var existingFolder = await GetAsync(p => p.Id == sitePackOfflineFolder.Id);
            if (existingFolder != null)
            {
                // We are updating the folder.
                existingFolder.FolderName = sitePackOfflineFolder.FolderName;
                existingFolder.ParentFolderId = sitePackOfflineFolder.ParentFolderId;
                await UpdateAsync(existingFolder);
            }
            else
            {
                // Its a new folder.
                await InsertAsync(sitePackOfflineFolder);
            }
        }
    }
}
