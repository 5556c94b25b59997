/*
 * Lets the user browse a project's site pack folder tree one level at a time, open files in the
 * "Pdf" page, and download or remove copies in an offline store. CurrentDocument holds the folder
 * being shown, and a FolderId of 0 means the root; each load lists that folder's children.
 * LoadSitePackView refreshes Documents from ISitePackService. When that result is null or empty,
 * it builds the list from the offline store instead, filtered by App.ProjectId. Navigation,
 * download and back all read Documents from the most recent load, so OnNavigatedTo must set
 * CurrentDocument and load before any command runs.
 */
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SitePackListPageViewModel : ViewModelBase
    {
        private ISitePackService _sitePackService { get; }
        private ISitePackOfflineFileService _sitePackOfflineFileService { get; }

        /// <summary>
        /// Full directory list from the last LoadSitePackView. Back and SitePackDocumentSelected
        /// use it when it is non-empty and fall back to the offline store when it is null or empty.
        /// The download paths search it for folder chains and file lists.
        /// </summary>
        private List<DirectoryStructureViewModel<SitePackViewModel>> Documents;
        /// <summary>
        /// Folder whose contents are listed, where a FolderId of 0 stands for the root. Moving
        /// between folders assigns a new object here rather than changing the existing one.
        /// </summary>
        private SitePackDocumentViewModel CurrentDocument;

        private List<SitePackDocumentViewModel> _sitePackDocuments;

        /// <summary>
        /// Items shown in the list. Each load assigns a fresh list, so SetProperty sees a new
        /// reference and raises the change notification.
        /// </summary>
        public List<SitePackDocumentViewModel> SitePackDocuments
        {
            get => _sitePackDocuments;
            set => SetProperty(ref _sitePackDocuments, value);
        }

        private bool _showBack;

        /// <summary>
        /// True only when CurrentDocument is below the root. It is recomputed after each move in
        /// Back and SitePackDocumentSelected.
        /// </summary>
        public bool ShowBack
        {
            get => _showBack;
            set => SetProperty(ref _showBack, value);
        }

        public DelegateCommand BackCommand { get; }

        public DelegateCommand RefreshSitePackDocumentsCommand { get; }

        public DelegateCommand<object> SitePackDocumentSelectedCommand { get; }

        public DelegateCommand<object> SitePackDownloadCommand { get; }
        public DelegateCommand<object> SitePackDeleteDownloadCommand { get; }

        public SitePackListPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, ISitePackService sitePackService, ISitePackOfflineFileService sitePackOfflineFileService) : base(navigationService, eventAggregator)
        {
            Title = "Site Pack";
            _sitePackService = sitePackService;
            _sitePackOfflineFileService = sitePackOfflineFileService;
            BackCommand = new DelegateCommand(Back, CanExecute);
            RefreshSitePackDocumentsCommand = new DelegateCommand(RefreshSitePackDocuments, CanExecute);
            SitePackDocumentSelectedCommand = new DelegateCommand<object>(SitePackDocumentSelected);
            SitePackDownloadCommand = new DelegateCommand<object>(SitePackDownload);
            SitePackDeleteDownloadCommand = new DelegateCommand<object>(SitePackDeleteDownload);
        }

        /// <summary>
        /// Stores a file, or every file of a folder, offline, and skips items already marked
        /// Downloaded. Downloading stays true while the work runs. Downloaded becomes true only
        /// when every fetch returned data, so a failed folder download stays unmarked even though
        /// some of its files may already be stored.
        /// </summary>
        private async void SitePackDownload(object item)
        {
            if (!(item is SitePackDocumentViewModel sitePackDocument) ||
                !CanExecute())
            {
                return;
            }
            if (sitePackDocument.Downloaded)
            {
                return;
            }
            sitePackDocument.Downloading = true;
            // Folder records are written before any file, so the offline listing has folder
            // records to show and to look up by id.
            await DownloadFolders(sitePackDocument);
            var complete = false;
            if (sitePackDocument.File)
            {
                complete = await DownloadFile(sitePackDocument);
            }
            else
            {
                complete = await DownloadFolder(sitePackDocument);
            }
            if (complete)
            {
                sitePackDocument.Downloaded = true;
            }
            sitePackDocument.Downloading = false;
        }

        /// <summary>
        /// Records the item's own folder and each of its ancestors in the offline store. It starts
        /// from the Documents entry matching FolderId, skipping an entry named ".", then follows
        /// ParentFolderId upward until it reaches 0 or an id not in Documents. Example: a file in
        /// folder 7, whose parent is 3, whose parent is 0, records folders 7 and 3. When Documents
        /// is empty, nothing is recorded.
        /// </summary>
        private async Task DownloadFolders(SitePackDocumentViewModel sitePackDocument)
        {
            var folders = new List<DirectoryStructureViewModel<SitePackViewModel>>();
            var currentFolder = Documents.FirstOrDefault(p => p.FolderId == sitePackDocument.FolderId && p.FolderName != ".");
            if (currentFolder != null)
            {
                folders.Add(currentFolder);
            }
            var parentFolderId = sitePackDocument.ParentFolderId;
            // The climb starts from the item's own ParentFolderId, not from the found folder, so
            // it still runs when the current folder itself is missing from Documents.
            while (parentFolderId != 0)
            {
                var folder = Documents.FirstOrDefault(p => p.FolderId == parentFolderId);
                if (folder != null)
                {
                    folders.Add(folder);
                    parentFolderId = folder.ParentFolder;
                }
                else
                {
                    break;
                }
            }
            foreach (var folder in folders)
            {
                await _sitePackOfflineFileService.UpdateFolder(new SitePackOfflineFolder
                {
                    Id = folder.FolderId,
                    ProjectId = App.ProjectId,
                    FolderName = folder.FolderName,
                    ParentFolderId = folder.ParentFolder
                });
            }
        }

        /// <summary>
        /// Fetches one file's bytes by id. A zero-length result counts as failure, and nothing is
        /// stored.
        /// </summary>
        private async Task<bool> DownloadFile(SitePackDocumentViewModel sitePack)
        {
            var document = await _sitePackService.GetSitePackDataFromApi(sitePack.Id);
            if (document.Length == 0)
            {
                return false;
            }
            await _sitePackOfflineFileService.Update(new SitePackOfflineFile
            {
                Id = sitePack.Id,
                ProjectId = App.ProjectId,
                Document = document,
                FileName = sitePack.FileName,
                FolderId = sitePack.FolderId
            });
            return true;
        }

        /// <summary>
        /// Fetches and stores every file listed under the item's folder in Documents, skipping
        /// entries named ".". It returns false at the first empty result, and files fetched before
        /// that stay stored. A folder that is not found, or that has no files, returns true without
        /// fetching anything.
        /// </summary>
        private async Task<bool> DownloadFolder(SitePackDocumentViewModel sitePack)
        {
            var directory = Documents.FirstOrDefault(p => p.FolderId == sitePack.FolderId);
            if (directory != null && directory.Files != null && directory.Files.Any())
            {
                foreach (var file in directory.Files)
                {
                    if (file.FileName == ".")
                    {
                        continue;
                    }
                    var document = await _sitePackService.GetSitePackDataFromApi(file.Id);
                    if (document.Length == 0)
                    {
                        return false;
                    }
                    await _sitePackOfflineFileService.Update(new SitePackOfflineFile
                    {
                        Id = file.Id,
                        ProjectId = App.ProjectId,
                        Document = document,
                        FileName = file.FileName,
                        FolderId = directory.FolderId
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the stored copy of a file, or every stored file under a folder, then clears
        /// Downloaded. Downloading is set while the delete runs, as in SitePackDownload.
        /// </summary>
        private async void SitePackDeleteDownload(object item)
        {
            if (!(item is SitePackDocumentViewModel document) ||
                !CanExecute())
            {
                return;
            }
            document.Downloading = true;
            if (document.File)
            {
                await DeleteFile(document);
            }
            else
            {
                await DeleteFolder(document);
            }
            document.Downloaded = false;
            document.Downloading = false;
        }

        private async Task DeleteFile(SitePackDocumentViewModel file)
        {
            await _sitePackOfflineFileService.DeleteById(file.Id);
        }

        private async Task DeleteFolder(SitePackDocumentViewModel folder)
        {
            await _sitePackOfflineFileService.DeleteFilesByFolder(folder.FolderId);
        }

        /// <summary>
        /// Moves up one level and does nothing at the root. The parent is looked up in Documents
        /// when that list is loaded, otherwise in the offline store by ParentFolderId. When neither
        /// source has the parent, the view falls back to the root.
        /// </summary>
        private async void Back()
        {
            if (CurrentDocument.FolderId == 0)
            {
                return;
            }
            IsBusy = true;
            if (Documents != null && Documents.Any())
            {
                var folder = Documents.FirstOrDefault(p => p.FolderId == CurrentDocument.ParentFolderId);
                if (folder != null)
                {
                    CurrentDocument = new SitePackDocumentViewModel
                    {
                        FolderId = folder.FolderId,
                        ParentFolderId = folder.ParentFolder,
                        FileName = folder.FolderName,
                        Folder = true
                    };
                }
                else
                {
                    CurrentDocument = new SitePackDocumentViewModel { FolderId = 0 };
                }
            }
            else
            {
                var folder = await _sitePackOfflineFileService.GetFolderById(CurrentDocument.ParentFolderId);
                if (folder != null)
                {
                    CurrentDocument = new SitePackDocumentViewModel
                    {
                        FolderId = folder.Id,
                        ParentFolderId = folder.ParentFolderId,
                        FileName = folder.FolderName,
                        Folder = true
                    };
                }
                else
                {
                    CurrentDocument = new SitePackDocumentViewModel { FolderId = 0 };
                }
            }
            ShowBack = CurrentDocument.FolderId > 0;
            // Loading stays on the main thread, where the bound properties change.
            await LoadSitePackView();
            IsBusy = false;
        }

        /// <summary>
        /// Reloads the folder now shown without changing CurrentDocument.
        /// </summary>
        private async void RefreshSitePackDocuments()
        {
            await LoadSitePackView();
        }

        /// <summary>
        /// Opens the tapped item. A folder becomes the new CurrentDocument and its contents are
        /// loaded, looked up the same way as in Back, with an unknown id falling back to the root.
        /// A file is passed to the "Pdf" page. An item with neither Folder nor File set only
        /// toggles IsBusy.
        /// </summary>
        private async void SitePackDocumentSelected(object item)
        {
            if (!(item is SitePackDocumentViewModel document) ||
                !CanExecute())
            {
                return;
            }
            IsBusy = true;
            if (document.Folder)
            {
                if (Documents != null && Documents.Any())
                {
                    var folder = Documents.FirstOrDefault(p => p.FolderId == document.FolderId);
                    if (folder != null)
                    {
                        CurrentDocument = new SitePackDocumentViewModel
                        {
                            FolderId = folder.FolderId,
                            ParentFolderId = folder.ParentFolder,
                            FileName = folder.FolderName,
                            Folder = true
                        };
                    }
                    else
                    {
                        CurrentDocument = new SitePackDocumentViewModel { FolderId = 0 };
                    }
                }
                else
                {
                    var folder = await _sitePackOfflineFileService.GetFolderById(document.FolderId);
                    if (folder != null)
                    {
                        CurrentDocument = new SitePackDocumentViewModel
                        {
                            FolderId = folder.Id,
                            ParentFolderId = folder.ParentFolderId,
                            FileName = folder.FolderName,
                            Folder = true
                        };
                    }
                    else
                    {
                        CurrentDocument = new SitePackDocumentViewModel { FolderId = 0 };
                    }
                }
                ShowBack = CurrentDocument.FolderId > 0;
                await LoadSitePackView();
            }
            else if (document.File)
            {
                await ShowPdf(document);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Passes the whole list item under the "SitePackDocument" key to the page registered as
        /// "Pdf".
        /// </summary>
        private async Task ShowPdf(SitePackDocumentViewModel document)
        {
            NavigationParameters navParameters = new NavigationParameters();
            navParameters.Add("SitePackDocument", document);
            await _navigationService.NavigateAsync("Pdf", navParameters);
        }

        /// <summary>
        /// Refreshes Documents for the current project and picks the listing source. Any returned
        /// directories mean listing from that tree; a null or empty result means listing from the
        /// offline store. This method clears IsBusy itself, before the callers that also set it do.
        /// </summary>
        private async Task LoadSitePackView()
        {
            IsBusy = true;
            await Task.Delay(50);
            Documents = await _sitePackService.GetSitePackDirectories(App.ProjectId);
            if (Documents != null && Documents.Any())
            {
                await LoadSitePackViewOnline();
            }
            else
            {
                await LoadSitePackViewOffline();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Lists subfolders whose ParentFolder equals the current FolderId, then the files of the
        /// current folder itself, skipping entries named "." in both. Every entry needs
        /// offline-store lookups to set Downloaded. When no folder has FolderId 0, the root shows
        /// only subfolders.
        /// </summary>
        private async Task LoadSitePackViewOnline()
        {
            var documents = Documents.Where(p => p.ParentFolder == CurrentDocument.FolderId);
            var sitePackDocuments = new List<SitePackDocumentViewModel>();
            foreach (var folder in documents)
            {
                if (folder.FolderName == ".")
                {
                    continue;
                }
                sitePackDocuments.Add(await CreateFolder(folder));
            }
            var currentFolder = Documents.FirstOrDefault(p => p.FolderId == CurrentDocument.FolderId);
            if (currentFolder != null && currentFolder.Files != null && currentFolder.Files.Any())
            {
                foreach (var file in currentFolder.Files.Where(p => p.FileName != "."))
                {
                    sitePackDocuments.Add(await CreateFile(currentFolder, file));
                }
            }
            SitePackDocuments = new List<SitePackDocumentViewModel>(sitePackDocuments);
        }

        /// <summary>
        /// Builds the view from stored records alone. It lists folders and files one level below
        /// CurrentDocument, dropping any that belong to another project. Each file entry receives
        /// the current folder's id and parent, or 0 and 0 when that folder is missing or belongs to
        /// another project. Every entry listed is marked Downloaded, since it came from the store.
        /// </summary>
        private async Task LoadSitePackViewOffline()
        {
            var sitePackDocuments = new List<SitePackDocumentViewModel>();
            var currentFolder = await _sitePackOfflineFileService.GetFolderById(CurrentDocument.FolderId);
            if (currentFolder != null)
            {
                // A folder record from another project is treated as missing, so the file entries
                // get 0 ids.
                if (currentFolder.ProjectId != App.ProjectId)
                {
                    currentFolder = null;
                }
            }
            var currentFolderId = currentFolder == null ? 0 : currentFolder.Id;
            var currentParentFolderId = currentFolder == null ? 0 : currentFolder.ParentFolderId;
            var folders = await _sitePackOfflineFileService.GetFoldersByLevel(CurrentDocument.FolderId);
            folders = folders.Where(p => p.ProjectId == App.ProjectId).ToList();
            var files = await _sitePackOfflineFileService.GetFilesByLevel(CurrentDocument.FolderId);
            files = files.Where(p => p.ProjectId == App.ProjectId).ToList();
            foreach (var folder in folders)
            {
                sitePackDocuments.Add(CreateFolderOffline(folder));
            }
            foreach (var file in files)
            {
                sitePackDocuments.Add(CreateFileOffline(file, currentFolderId, currentParentFolderId));
            }
            SitePackDocuments = new List<SitePackDocumentViewModel>(sitePackDocuments);
        }

        /// <summary>
        /// Downloaded reflects whether the offline store holds a record with the same file id.
        /// </summary>
        private async Task<SitePackDocumentViewModel> CreateFile(DirectoryStructureViewModel<SitePackViewModel> folder, SitePackViewModel file)
        {
            var offlineFile = await _sitePackOfflineFileService.GetById(file.Id);
            return new SitePackDocumentViewModel
            {
                FileName = file.FileName,
                File = true,
                Folder = false,
                Id = file.Id,
                FolderId = folder.FolderId,
                ParentFolderId = folder.ParentFolder,
                Downloaded = offlineFile == null ? false : true
            };
        }

        private SitePackDocumentViewModel CreateFileOffline(SitePackOfflineFile file, int folderId, int parentFolderId)
        {
            return new SitePackDocumentViewModel
            {
                FileName = file.FileName,
                File = true,
                Folder = false,
                Id = file.Id,
                FolderId = folderId,
                ParentFolderId = parentFolderId,
                Downloaded = true
            };
        }

        /// <summary>
        /// Marks a folder downloaded only when it has at least one file not named "." and every
        /// such file has a stored record. Example: files ".", a and b, with only a stored, give
        /// false. A folder with no files, or with only ".", also gives false. The loop keeps
        /// querying after the first miss.
        /// </summary>
        private async Task<SitePackDocumentViewModel> CreateFolder(DirectoryStructureViewModel<SitePackViewModel> folder)
        {
            var allDownloaded = true;
            if (folder.Files != null && folder.Files.Any(p => p.FileName != "."))
            {
                foreach (var file in folder.Files)
                {
                    if (file.FileName == ".")
                    {
                        continue;
                    }
                    var offlineFileForDownloadCheck = await _sitePackOfflineFileService.GetById(file.Id);
                    if (offlineFileForDownloadCheck == null)
                    {
                        allDownloaded = false;
                    }
                }
            }
            else
            {
                allDownloaded = false;
            }
            return new SitePackDocumentViewModel
            {
                FileName = folder.FolderName,
                File = false,
                Folder = true,
                FolderId = folder.FolderId,
                ParentFolderId = folder.ParentFolder,
                Downloaded = allDownloaded
            };
        }

        /// <summary>
        /// Folder records from the store are shown as downloaded without checking their files.
        /// </summary>
        private SitePackDocumentViewModel CreateFolderOffline(SitePackOfflineFolder folder)
        {
            return new SitePackDocumentViewModel
            {
                FileName = folder.FolderName,
                File = false,
                Folder = true,
                FolderId = folder.Id,
                ParentFolderId = folder.ParentFolderId,
                Downloaded = true
            };
        }

        /// <summary>
        /// When the page is re-entered, for example back from the "Pdf" page, an open subfolder is
        /// kept without reloading. At the root or on first arrival, CurrentDocument is reset to the
        /// root before loading, because both load paths read CurrentDocument.FolderId.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (CurrentDocument != null && CurrentDocument.FolderId != 0)
            {
                return;
            }
            CurrentDocument = new SitePackDocumentViewModel
            {
                FolderId = 0
            };
            await LoadSitePackView();
        }
    }
}
