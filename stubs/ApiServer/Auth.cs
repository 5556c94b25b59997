// Stand-in for the app's identity server (not reachable here): a plain sign-in, not OAuth.
// POST /connect/token (form-encoded): grant_type=password checks the seed user's password;
// grant_type=refresh_token accepts a refresh token issued here once, then it is spent. Both answer
// {access_token (JWT-shaped: header.payload.signature, payload with sub, email, exp), refresh_token,
// expires_in, token_type}; a failure is 400 {"error":"invalid_grant"}. Client id, secret and scope
// are ignored (the app sends two different scopes). POST /Account/ForgotPassword records the Email.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

namespace VelneTia.Stubs.ApiServer
{
    static class Auth
    {
        public static void Map(WebApplication app, Store store, Func<string> issuer)
        {
            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Api.Error(400, "invalid_request", "The token request must be form-encoded.");
                var form = await request.ReadFormAsync();
                lock (store.Lock)
                {
                    UserRow user;
                    switch (form["grant_type"].ToString())
                    {
                        case "password":
                            user = store.UserByEmail(form["username"].ToString());
                            if (user == null || user.Password != form["password"].ToString())
                                return Api.Error(400, "invalid_grant", "invalid_username_or_password");
                            break;
                        case "refresh_token":
                            var refresh = store.RefreshTokens.FirstOrDefault(r => r.Token == form["refresh_token"].ToString());
                            if (refresh == null || refresh.Spent)
                                return Api.Error(400, "invalid_grant", "The refresh token is unknown or already used.");
                            refresh.Spent = true;
                            user = store.UserById(refresh.UserId);
                            if (user == null)
                                return Api.Error(400, "invalid_grant", "The user no longer exists.");
                            break;
                        default:
                            return Api.Error(400, "unsupported_grant_type");
                    }
                    return Api.Json(Issue(store, user, issuer()));
                }
            });

            app.MapPost("/Account/ForgotPassword", async (HttpRequest request) =>
            {
                var email = request.HasFormContentType ? (await request.ReadFormAsync())["Email"].ToString() : null;
                lock (store.Lock)
                    store.ForgotPasswordRequests.Add(new ForgotPasswordRequest { Email = email, Received = store.Now });
                return Api.Json(new { });
            });
        }

        static object Issue(Store store, UserRow user, string issuer)
        {
            var now = store.Now;
            var expires = now + store.AccessTokenLifetime;
            var access = Jwt(store.SigningKey, new
            {
                iss = issuer,
                sub = user.Id,
                email = user.Email,
                name = $"{user.GivenName} {user.FamilyName}",
                role = user.Role,
                iat = new DateTimeOffset(now).ToUnixTimeSeconds(),
                exp = new DateTimeOffset(expires).ToUnixTimeSeconds(),
                jti = Guid.NewGuid().ToString("N"),
            });
            var refresh = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
            store.AccessTokens.Add(new IssuedToken { Token = access, UserId = user.Id, Expires = expires });
            store.RefreshTokens.Add(new IssuedRefreshToken { Token = refresh, UserId = user.Id, Issued = now });
            return new
            {
                access_token = access,
                refresh_token = refresh,
                expires_in = (int)store.AccessTokenLifetime.TotalSeconds,
                token_type = "Bearer",
            };
        }

        static string Jwt(byte[] key, object payload)
        {
            string Part(object o) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));
            var unsigned = Part(new { alg = "HS256", typ = "JWT" }) + "." + Part(payload);
            using var hmac = new HMACSHA256(key);
            return unsigned + "." + WebEncoders.Base64UrlEncode(hmac.ComputeHash(Encoding.ASCII.GetBytes(unsigned)));
        }
    }
}
