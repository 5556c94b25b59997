// Stand-in for the app's REST API (not reachable here): the daily risk assessment's reads and its
// POST. GET DocumentQuestionCategory, DocumentQuestionCategory/ApplicableHazards (categories named
// "Applicable Hazards …" with their questions), DocumentQuestion/DocumentQuestionCategory/{id},
// EmergencyArrangementDocument/Site/{siteId}, EmergencyArrangementDocument/ReadDocument/{id} (raw
// image), WorkActivity/Site/{siteId} (a guessed path: the first commit names no URL for it); POST
// DailyRiskAssessmentInstance (kept in Store).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using VelneTia.ViewModels;

namespace VelneTia.Stubs.ApiServer
{
    static class Dra
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            List<DocumentQuestionViewModel> Questions(int categoryId) =>
                store.DocumentQuestions.Where(q => q.DocumentQuestionCategoryId == categoryId && !q.Deleted).ToList();

            // Categories come with their questions (never null: the app reads them without a check).
            List<DocumentQuestionCategoryViewModel> Categories(Func<DocumentQuestionCategoryViewModel, bool> which) =>
                store.DocumentQuestionCategories.Where(c => !c.Deleted && which(c)).Select(c => new DocumentQuestionCategoryViewModel
                {
                    Id = c.Id, Name = c.Name, DateTimeCreated = c.DateTimeCreated, DateTimeChanged = c.DateTimeChanged,
                    DocumentQuestions = Questions(c.Id),
                }).ToList();

            api.MapGet("/DocumentQuestionCategory", () =>
            {
                lock (store.Lock)
                    return Api.Json(Categories(c => true));
            });

            api.MapGet("/DocumentQuestionCategory/ApplicableHazards", () =>
            {
                lock (store.Lock)
                    return Api.Json(Categories(c => c.Name != null && c.Name.StartsWith("Applicable Hazard")));
            });

            api.MapGet("/DocumentQuestion/DocumentQuestionCategory/{categoryId:int}", (int categoryId) =>
            {
                lock (store.Lock)
                    return Api.Json(Questions(categoryId));
            });

            api.MapGet("/EmergencyArrangementDocument/Site/{siteId:int}", (int siteId) =>
            {
                lock (store.Lock)
                    return Api.Json(store.EmergencyArrangementDocuments.Where(d => d.SiteId == siteId && !d.Deleted).ToList());
            });

            api.MapGet("/EmergencyArrangementDocument/ReadDocument/{id:int}", (int id) =>
            {
                lock (store.Lock)
                {
                    var document = store.EmergencyArrangementDocuments.FirstOrDefault(d => d.Id == id && !d.Deleted);
                    return document?.Content == null ? Results.NotFound() : Results.Bytes(document.Content, "image/png", document.FileName);
                }
            });

            api.MapGet("/WorkActivity/Site/{siteId:int}", (int siteId) =>
            {
                lock (store.Lock)
                    return Api.Json(store.WorkActivities.Where(a => a.SiteId == siteId && !a.Deleted).ToList());
            });

            // No natural key: each POST is a new assessment. Answered with the stored object.
            api.MapPost("/DailyRiskAssessmentInstance", async (HttpContext context) =>
            {
                var dra = await Api.Read<DailyRiskAssessmentRow>(context.Request);
                if (dra == null)
                    return Api.BadBody();
                lock (store.Lock)
                {
                    dra.Id = store.DailyRiskAssessments.Select(d => d.Id).DefaultIfEmpty(0).Max() + 1;
                    dra.UserId = Api.User(context).Id;
                    dra.Received = store.Now;
                    store.DailyRiskAssessments.Add(dra);
                    return Api.Json(dra);
                }
            });
        }
    }
}
