// Stand-in for the app's REST API (not reachable here): form builder forms.
// GET FormBuilder/Forms/SyncIds[?lastSynced] (ids of the forms changed since then, deleted ones
// included; all live ids without it), POST FormBuilder/Forms/Sync {FormIds} (every id asked for is
// answered: an unknown one as {Id, Deleted:true}, or the app would ask for it forever),
// POST FormBuilder/FormInstances (kept in Store, upserted by MobileFormId).
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels.FormBuilder;

namespace VelneTia.Stubs.ApiServer
{
    static class Forms
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/FormBuilder/Forms/SyncIds", (HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.Forms, request, withDeleted: Api.LastSynced(request) != null).Select(f => f.Id).ToList());
            });

            api.MapPost("/FormBuilder/Forms/Sync", async (HttpRequest request) =>
            {
                var sync = await Api.Read<SyncFormBuilderFormsViewModel>(request);
                if (sync == null)
                    return Api.BadBody();
                lock (store.Lock)
                    return Api.Json((sync.FormIds ?? new()).Distinct()
                        .Select(id => store.Forms.FirstOrDefault(f => f.Id == id) ?? new FormBuilderFormViewModel { Id = id, Deleted = true })
                        .ToList());
            });

            api.MapPost("/FormBuilder/FormInstances", async (HttpContext context) =>
            {
                var instance = await Api.Read<FormInstanceRow>(context.Request);
                if (instance == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    var old = instance.MobileFormId == null ? null : store.FormInstances.FirstOrDefault(f => f.MobileFormId == instance.MobileFormId);
                    instance.Id = old?.Id ?? store.FormInstances.Select(f => f.Id).DefaultIfEmpty(0).Max() + 1;
                    instance.UserId = Api.User(context).Id;
                    instance.Received = store.Now;
                    if (old != null)
                        store.FormInstances[store.FormInstances.IndexOf(old)] = instance;
                    else
                        store.FormInstances.Add(instance);
                    return Api.Json(instance);
                }
            });
        }
    }
}
