/*
 * Declares the client's server calls: email and password login, password reset, token refresh, and
 * generic Post, Put and Get whose result type the caller picks, plus a raw byte download. Each
 * async member takes an optional CancellationToken that defaults to none. The refresh token is
 * read, set and cleared through synchronous members.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;

namespace VelneTia.Mobile.Services
{
    public interface IApiService
    {
        /// <summary>
        /// TReturnType appears in neither the bool result nor the parameters, so callers must name
        /// it explicitly.
        /// </summary>
        Task<bool> AuthenticatePost<TReturnType>(string email, string password, CancellationToken cancellationToken = default(CancellationToken));
        Task<Token> RefreshAccessTokenAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task ForgotPasswordPost<TReturnType>(string email, CancellationToken cancellationToken = default(CancellationToken));
        Task<TReturnType> Post<TReturnType>(object postData, string method, CancellationToken cancellationToken = default(CancellationToken));
        Task<TReturnType> Put<TReturnType>(object putData, string method, CancellationToken cancellationToken = default(CancellationToken));
        Task<TReturnType> Get<TReturnType>(string method, CancellationToken cancellationToken = default(CancellationToken));
        Task<byte[]> GetBytes(string method, CancellationToken cancellationToken = default(CancellationToken));
        string GetRefreshToken();
        void SetRefreshToken(string refreshToken);
        void ClearToken();
        bool IsTokenExpired(string accessToken);
    }
}
