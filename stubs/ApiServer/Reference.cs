// Stand-in for the app's REST API (not reachable here): the reference reads of sign-in and sync.
// GET User/Email/{email}, Project, Project/{id}, site (incremental), Employee.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;

namespace VelneTia.Stubs.ApiServer
{
    static class Reference
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            // The raw email sits in the path; unknown → 404 with no body (the app: "Cannot retrieve user details").
            api.MapGet("/User/Email/{email}", (string email) =>
            {
                lock (store.Lock)
                {
                    var user = store.UserByEmail(email);
                    return user == null ? Results.NotFound() : Api.Json(user.ToViewModel());
                }
            });

            // Live projects only; the app asks Project/{id} for each local one missing here.
            api.MapGet("/Project", () =>
            {
                lock (store.Lock)
                    return Api.Json(store.Projects.Where(p => !p.Deleted).ToList());
            });

            // Deleted projects come back with 200 and Deleted:true; an id never known is answered as
            // deleted too (a 404 would stop the app's project sync with a null).
            api.MapGet("/Project/{id:int}", (int id) =>
            {
                lock (store.Lock)
                    return Api.Json(store.Projects.FirstOrDefault(p => p.Id == id) ?? new ProjectViewModel { Id = id, Deleted = true });
            });

            api.MapGet("/site", (HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.Sites, request));
            });

            // Full list; the app never removes employees, so deleted ones are left out.
            api.MapGet("/Employee", () =>
            {
                lock (store.Lock)
                    return Api.Json(store.Employees.Where(e => !e.Deleted).ToList());
            });
        }
    }
}
