// Stand-in for the app's REST API (not reachable here): site reports.
// GET SiteReport/Questions/Project/{projectId}/{roleId}, SiteReport/EventType/Project/{projectId}
// (incremental); POST SiteReport/Instance (upserted by MobileReference), SiteReport/CloseCalls and
// SiteReport/Resources (upserted by MobileReference or SiteReportReference, plus Reference);
// GET/PUT Activity/Detail/Mobile. Children may arrive before their report: each is linked
// (SiteReportInstanceId) to the report whose MobileReference or Reference it carries, whichever
// comes second.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;
using VelneTia.ViewModels.Pva;
using VelneTia.ViewModels.SiteReport;

namespace VelneTia.Stubs.ApiServer
{
    static class SiteReports
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            // roleId is the question Type (0 Engineer, 1 Foreman, 2 Supervisor).
            api.MapGet("/SiteReport/Questions/Project/{projectId:int}/{roleId:int}", (int projectId, int roleId, HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.SiteReportQuestions.Where(q => q.ProjectId == projectId && q.Type == roleId), request));
            });

            api.MapGet("/SiteReport/EventType/Project/{projectId:int}", (int projectId, HttpRequest request) =>
            {
                lock (store.Lock)
                    return Api.Json(Api.Sync(store, store.EventTypes.Where(e => e.ProjectId == projectId), request));
            });

            api.MapPost("/SiteReport/Instance", async (HttpContext context) =>
            {
                var report = await Api.Read<SiteReportInstanceViewModel>(context.Request);
                if (report == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    report = Upsert(store, store.SiteReports, report, Api.User(context), r => r.MobileReference == report.MobileReference);
                    foreach (var c in store.CloseCalls.Where(c => Belongs(c.MobileReference, c.SiteReportReference, report)))
                        c.SiteReportInstanceId = report.Id;
                    foreach (var r in store.Resources.Where(r => Belongs(r.MobileReference, r.SiteReportReference, report)))
                        r.SiteReportInstanceId = report.Id;
                    foreach (var s in store.Snags.Where(s => Belongs(s.MobileReference, s.SiteReportReference, report)))
                        s.SiteReportInstanceId = report.Id;
                    return Api.Json(report);
                }
            });

            api.MapPost("/SiteReport/CloseCalls", async (HttpContext context) =>
            {
                var closeCall = await Api.Read<SiteReportCloseCallsViewModel>(context.Request);
                if (closeCall == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    closeCall = Upsert(store, store.CloseCalls, closeCall, Api.User(context),
                        c => SameChild(c.MobileReference, c.SiteReportReference, c.Reference, closeCall.MobileReference, closeCall.SiteReportReference, closeCall.Reference));
                    closeCall.SiteReportInstanceId = ReportOf(store, closeCall.MobileReference, closeCall.SiteReportReference) ?? closeCall.SiteReportInstanceId;
                    return Api.Json(closeCall);
                }
            });

            api.MapPost("/SiteReport/Resources", async (HttpContext context) =>
            {
                var resource = await Api.Read<SiteReportResourcesViewModel>(context.Request);
                if (resource == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    resource = Upsert(store, store.Resources, resource, Api.User(context),
                        r => SameChild(r.MobileReference, r.SiteReportReference, r.Reference, resource.MobileReference, resource.SiteReportReference, resource.Reference));
                    resource.SiteReportInstanceId = ReportOf(store, resource.MobileReference, resource.SiteReportReference) ?? resource.SiteReportInstanceId;
                    return Api.Json(resource);
                }
            });

            // The details of one owner, project and (UTC) day, with the Actual and Reason last PUT.
            api.MapGet("/Activity/Detail/Mobile", (HttpRequest request) =>
            {
                var query = request.Query;
                if (!DateTime.TryParse(query["date"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date)
                    || !Guid.TryParse(query["owner"].ToString(), out var owner)
                    || !int.TryParse(query["projectId"].ToString(), out var projectId))
                    return Api.Error(400, "invalid_request", "date, owner and projectId are required.");
                lock (store.Lock)
                    return Api.Json(store.ActivityDetails.Where(d => d.OwnerId == owner && d.ProjectId == projectId && d.Date.Date == date.Date).ToList());
            });

            // Sets Actual and Reason, and links the report when SiteReportInstanceId is given (it
            // comes null first, then again with the report's id). Safe to repeat.
            api.MapPut("/Activity/Detail/Mobile", async (HttpContext context) =>
            {
                var update = await Api.Read<UpdateActivityMobileDetailViewModel>(context.Request);
                if (update == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    var id = update.Id != 0 ? update.Id : update.ActivityId;
                    var detail = store.ActivityDetails.FirstOrDefault(d => d.Id == id);
                    if (detail == null)
                        return Api.NotFound($"No activity detail {id}.");
                    detail.Actual = update.Actual;
                    detail.Reason = update.Reason;
                    detail.ActivityId = detail.Id;
                    if (update.SiteReportInstanceId != null)
                        detail.SiteReportInstanceId = update.SiteReportInstanceId;
                    return Api.Json(detail);
                }
            });
        }

        /// <summary>Stores a whole resent object in place of the one it matches (keeping its Id and
        /// creation), or adds it with a new Id; stamps the change.</summary>
        public static T Upsert<T>(Store store, List<T> list, T row, UserRow user, Func<T, bool> same, Action<T, T> keep = null) where T : BaseViewModel
        {
            var old = list.FirstOrDefault(same);
            row.Deleted = false;
            if (old == null)
            {
                row.Id = Store.NextId(list);
                row.DateTimeCreated = store.Now;
                row.DateTimeChanged = null;
                row.UserCreated = user.Id;
                list.Add(row);
            }
            else
            {
                row.Id = old.Id;
                row.DateTimeCreated = old.DateTimeCreated;
                row.UserCreated = old.UserCreated;
                row.DateTimeChanged = store.Now;
                row.UserChanged = user.Id;
                keep?.Invoke(old, row);
                list[list.IndexOf(old)] = row;
            }
            return row;
        }

        /// <summary>The same close call, resource or snag: same Reference within the same report.</summary>
        public static bool SameChild(Guid mobileA, string reportA, string referenceA, Guid mobileB, string reportB, string referenceB) =>
            referenceB != null && referenceA == referenceB
            && ((mobileB != Guid.Empty && mobileA == mobileB) || (!string.IsNullOrEmpty(reportB) && reportA == reportB));

        static bool Belongs(Guid mobileReference, string siteReportReference, SiteReportInstanceViewModel report) =>
            (mobileReference != Guid.Empty && mobileReference == report.MobileReference)
            || (!string.IsNullOrEmpty(siteReportReference) && siteReportReference == report.Reference);

        /// <summary>The server id of the report a child belongs to, if it has arrived.</summary>
        public static int? ReportOf(Store store, Guid mobileReference, string siteReportReference) =>
            store.SiteReports.FirstOrDefault(r => Belongs(mobileReference, siteReportReference, r))?.Id;
    }
}
