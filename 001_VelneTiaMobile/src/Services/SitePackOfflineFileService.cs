/*
 * Stores offline site pack files in local storage, keyed by Id and grouped by FolderId. It also
 * exposes the folder service's methods, so callers work with files and folders through one
 * service. Update and UpdateFolder both insert a row that has no match by Id and otherwise
 * overwrite the stored one.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SitePackOfflineFileService : ServiceBase<SitePackOfflineFile>, ISitePackOfflineFileService
    {
        private ISitePackOfflineFolderService _sitePackOfflineFolderService { get; }

        public SitePackOfflineFileService(
            ILocalStorage localStorage,
            ISitePackOfflineFolderService sitePackOfflineFolderService
            ) : base(localStorage)
        {
            _sitePackOfflineFolderService = sitePackOfflineFolderService;
        }

        /// <summary>
        /// Only Document, FileName and FolderId are copied onto the stored row. Any other field of
        /// the stored file keeps its old value.
        /// </summary>
        public async Task Update(SitePackOfflineFile sitePackOfflineFile)
        {
            var file = await GetAsync(p => p.Id == sitePackOfflineFile.Id);
            if (file != null)
            {
                // We are updating the file
                file.Document = sitePackOfflineFile.Document;
                file.FileName = sitePackOfflineFile.FileName;
                file.FolderId = sitePackOfflineFile.FolderId;
                await UpdateAsync(file);
            }
            else
            {
                // Its a new file
                await InsertAsync(sitePackOfflineFile);
            }
        }

        public async Task UpdateFolder(SitePackOfflineFolder sitePackOfflineFolder)
        {
            await _sitePackOfflineFolderService.Update(sitePackOfflineFolder);
        }

        public async Task<SitePackOfflineFile> GetById(int id)
        {
            return await GetAsync(p => p.Id == id);
        }

        public async Task<SitePackOfflineFolder> GetFolderById(int id)
        {
            return await _sitePackOfflineFolderService.GetFolderById(id);
        }

        public async Task<List<SitePackOfflineFile>> GetFiles()
        {
            return await GetAllAsync();
        }

        public async Task<List<SitePackOfflineFolder>> GetFolders()
        {
            return await _sitePackOfflineFolderService.GetFolders();
        }

        /// <summary>
        /// This filters by FolderId exactly as GetFilesByFolder does, so the "level" is the id of
        /// the folder being shown.
        /// </summary>
        public async Task<List<SitePackOfflineFile>> GetFilesByLevel(int currentLevel)
        {
            return await GetManyAsync(p => p.FolderId == currentLevel);
        }

        public async Task<List<SitePackOfflineFile>> GetFilesByFolder(int folderId)
        {
            return await GetManyAsync(p => p.FolderId == folderId);
        }

        public async Task<List<SitePackOfflineFolder>> GetFoldersByLevel(int currentLevel)
        {
            return await _sitePackOfflineFolderService.GetFoldersByLevel(currentLevel);
        }

        public async Task DeleteById(int id)
        {
            var file = await GetAsync(p => p.Id == id);
            await DeleteAsync(file);
        }

        /// <summary>
        /// Removes only the files whose FolderId matches; the folder row and any subfolders are
        /// left in place.
        /// </summary>
        public async Task DeleteFilesByFolder(int folderId)
        {
            await DeleteManyAsync(p => p.FolderId == folderId);
        }
    }
}
