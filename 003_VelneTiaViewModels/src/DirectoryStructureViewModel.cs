/*
 * Describes one folder by name, id and parent id, with a list of files of any type derived from
 * BaseFileViewModel.
 */
using System.Collections.Generic;

namespace VelneTia.ViewModels
{
    public class DirectoryStructureViewModel<TModel> where TModel : BaseFileViewModel
    {
        public string FolderName { get; set; }
        public IList<TModel> Files { get; set; }
        public int ParentFolder { get; set; }
        public int FolderId { get; set; }
    }
}
