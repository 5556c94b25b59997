using Prism.Mvvm;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// One row of the site pack list: a folder or a file, and whether it is kept for offline use.
    /// </summary>
    public class SitePackDocumentViewModel : BindableBase
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public bool File { get; set; }
        public bool Folder { get; set; }
        public int FolderId { get; set; }
        public int ParentFolderId { get; set; }

        private bool _downloaded;
        public bool Downloaded
        {
            get => _downloaded;
            set => SetProperty(ref _downloaded, value);
        }

        private bool _downloading;
        public bool Downloading
        {
            get => _downloading;
            set => SetProperty(ref _downloading, value);
        }
    }
}
