// Stand-in for the app's REST API (not reachable here): task briefs.
// GET SignableBriefType, SignableBrief/Project/{projectId}/Type/{typeId}[?lastSynced],
// SignableBrief/ReadDocument/{id} (raw PDF), POST SignableBriefInstance (kept in Store).
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;

namespace VelneTia.Stubs.ApiServer
{
    static class Briefs
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/SignableBriefType", () =>
            {
                lock (store.Lock)
                    return Api.Json(store.SignableBriefTypes);
            });

            // With lastSynced, the briefs changed since then, deleted ones included (flagged).
            api.MapGet("/SignableBrief/Project/{projectId:int}/Type/{typeId:int}", (int projectId, int typeId, HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    var rows = store.SignableBriefs.Where(b => b.ProjectId == projectId && b.SignableBriefTypeId == typeId);
                    var changed = Api.Sync(store, rows, request, Api.LastSynced(request) != null || Api.IncludeDeleted(request));
                    return Api.Json(changed);
                }
            });

            api.MapGet("/SignableBrief/ReadDocument/{id:int}", (int id) =>
            {
                lock (store.Lock)
                {
                    var brief = store.SignableBriefs.FirstOrDefault(b => b.Id == id && !b.Deleted);
                    return brief?.Content == null ? Results.NotFound() : Results.Bytes(brief.Content, "application/pdf", brief.FileName);
                }
            });

            // Kept with the ids the server gives it and its signatures'; answered with the stored object.
            api.MapPost("/SignableBriefInstance", async (HttpContext context) =>
            {
                var instance = await Api.Read<SignableBriefInstanceViewModel>(context.Request);
                if (instance == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    instance.Id = Store.NextId(store.SignableBriefInstances);
                    instance.DateTimeCreated = store.Now;
                    instance.UserCreated = Api.User(context).Id;
                    var nextSignatureId = store.SignableBriefInstances.SelectMany(i => i.SignableBriefSignatures ?? new()).Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
                    foreach (var signature in instance.SignableBriefSignatures ?? new())
                    {
                        signature.Id = nextSignatureId++;
                        signature.SignableBriefInstanceId = instance.Id;
                        signature.DateTimeCreated = store.Now;
                    }
                    store.SignableBriefInstances.Add(instance);
                    return Api.Json(instance);
                }
            });
        }
    }
}
