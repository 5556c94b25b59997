// Stand-in for the app's REST API and identity server (not reachable here): what every handler
// shares. JSON goes through Newtonsoft.Json with default settings, as the app's ApiService does;
// errors are {error, error_description}; a missing or unknown bearer token is a 401 with no body.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using VelneTia.ViewModels;

namespace VelneTia.Stubs.ApiServer
{
    static class Api
    {
        public static IResult Json(object value) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json");

        public static IResult Error(int status, string error, string description = null) =>
            Results.Content(JsonConvert.SerializeObject(new { error, error_description = description }), "application/json", null, status);

        public static IResult NotFound(string description) => Error(404, "not_found", description);

        public static IResult BadBody() => Error(400, "invalid_request", "The body is not the JSON expected.");

        /// <summary>The JSON body, or default when it is missing or not JSON of that shape.</summary>
        public static async Task<T> Read<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try { return JsonConvert.DeserializeObject<T>(text); }
            catch (JsonException) { return default; }
        }

        /// <summary>The signed-in user, set by RequireBearer.</summary>
        public static UserRow User(HttpContext context) => (UserRow)context.Items[nameof(UserRow)];

        /// <summary>lastSynced as sent by the app: DateTime.ToString("s") of a UTC time, no zone.</summary>
        public static DateTime? LastSynced(HttpRequest request)
        {
            var value = request.Query["lastSynced"].ToString();
            return DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date : (DateTime?)null;
        }

        public static bool IncludeDeleted(HttpRequest request) =>
            bool.TryParse(request.Query["includeDeleted"].ToString(), out var value) && value;

        /// <summary>An incremental read: rows changed since lastSynced (less the slack), all rows
        /// without it; soft-deleted rows only when includeDeleted=true (or when the caller says so).</summary>
        public static List<T> Sync<T>(Store store, IEnumerable<T> rows, HttpRequest request, bool? withDeleted = null) where T : BaseViewModel
        {
            var since = LastSynced(request) - store.SyncSlack;
            var includeDeleted = withDeleted ?? IncludeDeleted(request);
            return rows.Where(r => (includeDeleted || !r.Deleted) && (since == null || Store.Stamp(r) >= since)).ToList();
        }

        /// <summary>Every /api endpoint needs "Authorization: Bearer &lt;an access token issued here,
        /// not expired&gt;"; otherwise 401 with an empty body (a JSON body would be read as a
        /// result by the client).</summary>
        public static RouteGroupBuilder RequireBearer(this RouteGroupBuilder group, Store store)
        {
            group.AddEndpointFilter(async (context, next) =>
            {
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                    return Results.StatusCode(401);
                var token = header.Substring(7).Trim();
                UserRow user;
                lock (store.Lock)
                {
                    var issued = store.AccessTokens.FirstOrDefault(t => t.Token == token);
                    user = issued != null && issued.Expires > store.Now ? store.UserById(issued.UserId) : null;
                }
                if (user == null)
                    return Results.StatusCode(401);
                context.HttpContext.Items[nameof(UserRow)] = user;
                return await next(context);
            });
            return group;
        }
    }
}
