// Stand-in for the app's REST API (not reachable here): the site pack.
// GET SitePack/Project/{projectId}: a flat list of folders {FolderId, ParentFolder, FolderName,
// Files}, the first being the root (FolderId 0, named "." as the app's placeholder: its own parent,
// so the app skips it as a child) with the root files; GET SitePack/ReadDocument/{id}:
// the raw PDF.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;

namespace VelneTia.Stubs.ApiServer
{
    static class SitePack
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/SitePack/Project/{projectId:int}", (int projectId) =>
            {
                lock (store.Lock)
                {
                    var files = store.SitePackFiles.Where(f => f.ProjectId == projectId && !f.Deleted).ToList();
                    IList<SitePackViewModel> In(int folderId) => files.Where(f => f.FolderId == folderId).Cast<SitePackViewModel>().ToList();
                    var tree = new List<DirectoryStructureViewModel<SitePackViewModel>>
                    {
                        new DirectoryStructureViewModel<SitePackViewModel> { FolderId = 0, ParentFolder = 0, FolderName = ".", Files = In(0) }
                    };
                    tree.AddRange(store.SitePackFolders.Where(f => f.ProjectId == projectId).Select(f =>
                        new DirectoryStructureViewModel<SitePackViewModel> { FolderId = f.FolderId, ParentFolder = f.ParentFolder, FolderName = f.FolderName, Files = In(f.FolderId) }));
                    return Api.Json(tree);
                }
            });

            api.MapGet("/SitePack/ReadDocument/{id:int}", (int id) =>
            {
                lock (store.Lock)
                {
                    var file = store.SitePackFiles.FirstOrDefault(f => f.Id == id && !f.Deleted);
                    return file?.Content == null ? Results.NotFound() : Results.Bytes(file.Content, "application/pdf", file.FileName);
                }
            });
        }
    }
}
