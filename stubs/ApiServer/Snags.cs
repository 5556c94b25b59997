// Stand-in for the app's REST API (not reachable here): snags.
// POST SiteReport/Snags (upserted like close calls; the action owner is the poster unless one is
// sent), GET SiteReport/Snags/Open (the caller's open snags, incremental), GET
// SiteReport/Snags/ImageBytes/{id} (a JSON base64 string or null), PUT SiteReport/Snags/close (sets
// only the close fields). On an incremental read (lastSynced) with includeDeleted=true, a snag
// changed since then that is no longer open for the caller (closed, deleted, reassigned) comes back
// flagged Deleted:true so the app drops its copy.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using VelneTia.ViewModels.SiteReport;

namespace VelneTia.Stubs.ApiServer
{
    static class Snags
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapPost("/SiteReport/Snags", async (HttpContext context) =>
            {
                var snag = await Api.Read<SiteReportSnagsViewModel>(context.Request);
                if (snag == null)
                    return Api.BadBody();
                var user = Api.User(context);
                lock (store.Lock)
                {
                    snag = SiteReports.Upsert(store, store.Snags, snag, user,
                        s => SiteReports.SameChild(s.MobileReference, s.SiteReportReference, s.Reference, snag.MobileReference, snag.SiteReportReference, snag.Reference),
                        (old, resent) =>
                        {
                            // A resend changes what the app edits; ownership and close-out stay.
                            resent.ActionOwnerId = old.ActionOwnerId;
                            resent.Notes = resent.Notes ?? old.Notes;
                            resent.CloseDate = old.CloseDate;
                            resent.ClosedOutBy = old.ClosedOutBy;
                            resent.ClosedOutById = old.ClosedOutById;
                            resent.CloseDetail = old.CloseDetail;
                            resent.ClosePhotoReference = old.ClosePhotoReference;
                            resent.CloseSignatureReference = old.CloseSignatureReference;
                            resent.Deleted = old.Deleted;
                        });
                    snag.ActionOwnerId ??= Guid.Parse(user.Id);
                    snag.SiteReportInstanceId = SiteReports.ReportOf(store, snag.MobileReference, snag.SiteReportReference) ?? snag.SiteReportInstanceId;
                    return Api.Json(snag);
                }
            });

            api.MapGet("/SiteReport/Snags/Open", (HttpContext context) =>
            {
                var user = Api.User(context);
                var request = context.Request;
                lock (store.Lock)
                {
                    var incremental = Api.LastSynced(request) != null;
                    var changed = Api.Sync(store, store.Snags, request, withDeleted: true);
                    var open = changed.Where(s => Store.IsOpenFor(s, user.Id));
                    var gone = !Api.IncludeDeleted(request) ? Enumerable.Empty<SiteReportSnagsViewModel>()
                        : changed.Where(s => !Store.IsOpenFor(s, user.Id) && (incremental || Owns(s, user)))
                            .Select(s => { var copy = Copy(s); copy.Deleted = true; return copy; });
                    return Api.Json(open.Concat(gone).OrderBy(s => s.Id).ToList());
                }
            });

            api.MapGet("/SiteReport/Snags/ImageBytes/{id:int}", (int id) =>
            {
                lock (store.Lock)
                    return Api.Json(store.Snags.FirstOrDefault(s => s.Id == id)?.Image);
            });

            // Only the close fields are read: the app sends every other property as a default.
            api.MapPut("/SiteReport/Snags/close", async (HttpContext context) =>
            {
                var close = await Api.Read<SiteReportSnagsViewModel>(context.Request);
                if (close == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    var snag = store.Snags.FirstOrDefault(s => s.Id == close.Id);
                    if (snag == null)
                        return Api.NotFound($"No snag {close.Id}.");
                    store.Change(snag, s =>
                    {
                        s.CloseDate = close.CloseDate ?? store.Now;
                        s.ClosedOutBy = close.ClosedOutBy;
                        s.ClosedOutById = close.ClosedOutById;
                        s.CloseDetail = close.CloseDetail;
                        s.ClosePhotoReference = close.ClosePhotoReference;
                        s.CloseSignatureReference = close.CloseSignatureReference;
                        s.UserChanged = Api.User(context).Id;
                    });
                    return Api.Json(snag);
                }
            });
        }

        static bool Owns(SiteReportSnagsViewModel snag, UserRow user) =>
            Guid.TryParse(user.Id, out var id) && snag.ActionOwnerId == id;

        static SiteReportSnagsViewModel Copy(SiteReportSnagsViewModel snag) =>
            JsonConvert.DeserializeObject<SiteReportSnagsViewModel>(JsonConvert.SerializeObject(snag));
    }
}
