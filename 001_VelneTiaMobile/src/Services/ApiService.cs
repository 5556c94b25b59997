/*
 * Handles HTTP access to the API and to the identity server: password-grant login, token refresh,
 * JSON GET, POST and PUT calls to the API, and form posts to the identity endpoints. Each request
 * gets a fresh HttpClient from CreateNewClient, which adds the stored bearer header and, for API
 * calls, first refreshes an expired token. Replies pass through HandleResponse, which turns failed
 * statuses into exceptions. The JSON methods publish those exceptions as ExceptionEvent and return
 * default, letting only UnauthorizedAccessException through. The two token fields are the shared
 * state: login and refresh write them, ClearToken wipes them and CreateNewClient reads the access
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Exceptions;
using System.IdentityModel.Tokens.Jwt;
using Prism.Events;

namespace VelneTia.Mobile.Services
{
	public class ApiService : IApiService
	{
		IEventAggregator _eventAggregator { get; }

		/// <summary>
		/// VELNETIA_SERVER, when set, points the API and the identity server at one other host.
		/// </summary>
		static readonly string _server = Environment.GetEnvironmentVariable("VELNETIA_SERVER");
		/// <summary>
		/// The three endpoint URLs are fixed when the instance is built. With VELNETIA_SERVER set,
		/// all three use its value and differ only in the path added after it: /api, /connect/token
		/// or /Account/ForgotPassword.
		/// </summary>
		readonly string _baseUrl = (_server ?? "https://api.fieldcheck.example") + "/api";
		readonly string _authenticationUrl = (_server ?? "https://identity.fieldcheck.example") + "/connect/token";
		readonly string _forgotPasswordUrl = (_server ?? "https://identity.fieldcheck.example") + "/Account/ForgotPassword";

		/// <summary>
		/// Holds the whole Authorization header value, "Bearer " plus the access token, not the
		/// bare token. It starts empty and ClearToken sets it to null; both mean no token, because
		/// every check uses IsNullOrWhiteSpace.
		/// </summary>
		string _token = string.Empty;
		/// <summary>
		/// Written by password login, by each successful refresh and by SetRefreshToken.
		/// RefreshAccessTokenAsync reads it through GetRefreshToken and sends nothing when it is
		/// blank.
		/// </summary>
		string _refresh_Token = string.Empty;

		public ApiService(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
		}

		/// <summary>
		/// Password-grant login against the token endpoint. It returns true only when the token
		/// reply deserializes to a non-null object, and only then stores both tokens. A rejected
		/// password gives false, with the reason published by PostToken.
		/// </summary>
		public async Task<bool> AuthenticatePost<TReturnType>(string email, string password, CancellationToken cancellationToken = default(CancellationToken))
		{
			var formData = new Dictionary<string, string>()
			{
				{"client_id", "YOUR_CLIENT_ID" },
				{"client_secret", "YOUR_CLIENT_SECRET" },
				{"grant_type", "password" },
				{"username", email},
				{"password", password},
				{"scope", "fieldcheck-core fieldcheck-identity-manage offline_access"}
			};

			// PostToken builds its client without the expiry check because no usable token exists
			// yet. With no token stored, a failed reply whose error is not invalid_grant, such as
			// a 400 with another error code, reaches TokenRequired in HandleResponse. That
			// publishes LogoutEvent and RefreshTokenInvalidEvent and throws
			// UnauthorizedAccessException out of this method instead of returning false.
			var ret = await PostToken<Token>(formData, _authenticationUrl, cancellationToken);

			if (ret != null)
			{
				// The prefix is stored so CreateNewClient can add the field unchanged as the
				// Authorization header; IsTokenExpired strips it again before parsing.
				_token = string.Format("Bearer {0}", ret.access_token);
				_refresh_Token = ret.refresh_token;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Trades the stored refresh token for a new pair. A blank refresh token returns null with
		/// no request and no event. A null reply clears both tokens and throws
		/// UnauthorizedPinException. That exception and UnauthorizedAccessException reach the
		/// caller; any other failure publishes LogoutEvent and returns null. CreateNewClient calls
		/// this synchronously when it finds an expired access token.
		/// </summary>
		public async Task<Token> RefreshAccessTokenAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			Token ret;

			var refreshToken = GetRefreshToken();

			if (!string.IsNullOrWhiteSpace(refreshToken))
			{
				var formData = new Dictionary<string, string>()
					{
						{"client_id", "YOUR_CLIENT_ID" },
						{"client_secret", "YOUR_CLIENT_SECRET" },
						{"grant_type", "refresh_token" },
						{"refresh_token", refreshToken },
						{"scope", "stockcheck-core stockcheck-identity-manage offline_access"}
					};

				try
				{
					// When the server rejects the refresh token, for example with invalid_grant,
					// PostRefreshToken publishes the error and returns null, so the branch below
					// clears both tokens. A timeout arrives here as UnauthorizedPinException
					// instead.
					ret = await PostRefreshToken<Token>(formData, _authenticationUrl, cancellationToken);

					if (ret != null)
					{
						_token = string.Format("Bearer {0}", ret.access_token);
						_refresh_Token = ret.refresh_token;
					}
					else
					{
						ClearToken();

						throw new UnauthorizedPinException("Please login again!");
					}

					return ret;
				}
				catch (UnauthorizedPinException e)
				{
					throw e;
				}
				catch (UnauthorizedAccessException e)
				{
					throw e;
				}
				catch (Exception)
				{
					_eventAggregator.GetEvent<LogoutEvent>().Publish();
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Posts the email as a form to the identity server's forgot-password page and discards the
		/// returned value. Failures are only published as ExceptionEvent by Post, apart from
		/// UnauthorizedAccessException, which is thrown.
		/// </summary>
		public async Task ForgotPasswordPost<TReturnType>(string email, CancellationToken cancellationToken = default(CancellationToken))
		{
			var formData = new Dictionary<string, string>()
			{
				{"Email", email }
			};

			// A Dictionary<string, string> is a key-value sequence, so this binds to the private
			// form overload and not to the public JSON Post(object, method), which would treat the
			// URL as an API path.
			await Post<Token>(formData, _forgotPasswordUrl, cancellationToken);
		}

		/// <summary>
		/// Form post used only by RefreshAccessTokenAsync. The client skips the expiry check, so
		/// the refresh this method performs cannot start another refresh. Errors are published with
		/// the same message mapping as the form Post.
		/// </summary>
		async Task<TReturnType> PostRefreshToken<TReturnType>(IEnumerable<KeyValuePair<string, string>> postData, string url, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				var client = CreateNewClient(false);

				var content = new FormUrlEncodedContent(postData);

				var response = await client.PostAsync(url, content, cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				// The retry goes through the form Post, which turns the expiry check back on and
				// returns default for network failures instead of throwing.
				return await Post<TReturnType>(postData, url, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else if (ex.Message == "invalid_username_or_password" || ex.Message == "Username or Password is incorrect")
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception(ex.Message
							.Replace('_', ' ')
							.Replace("username", "email")
						));
				}
				else
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("A connection is required to log in."));
				}

				// A request that got no reply is not a refusal: it throws, so the caller keeps both
				// tokens for the next try.
				if (ex is TaskCanceledException || ex is HttpRequestException)
				{
					throw new UnauthorizedPinException(ex.Message);
				}

				// Other errors are published as events and the caller sees null or default, not an
				// exception, except for UnauthorizedAccessException.
				return default(TReturnType);
			}
		}

		async Task<TReturnType> Post<TReturnType>(IEnumerable<KeyValuePair<string, string>> postData, string url, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				var client = CreateNewClient();

				var content = new FormUrlEncodedContent(postData);

				var response = await client.PostAsync(url, content, cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				return await Post<TReturnType>(postData, url, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else if (ex.Message == "invalid_username_or_password" || ex.Message == "Username or Password is incorrect")
				{
					// Replace is case-sensitive. "invalid_username_or_password" becomes "invalid
					// email or password". "Username or Password is incorrect", the message
					// HandleResponse throws for invalid_grant, passes through unchanged because
					// its capital U does not match "username".
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception(ex.Message
							.Replace('_', ' ')
							.Replace("username", "email")
						));
				}
				else
				{
					// Every other failure shows this fixed message, including a reply body that is
					// not JSON and a server error formatted by FormatError.
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("A connection is required to log in."));
				}

				return default(TReturnType);
			}
		}

		/// <summary>
		/// Form post for the password grant, with the same flow as PostRefreshToken except that
		/// network failures are only published. They then return default, so AuthenticatePost sees
		/// null and returns false.
		/// </summary>
		async Task<TReturnType> PostToken<TReturnType>(IEnumerable<KeyValuePair<string, string>> postData, string url, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				var client = CreateNewClient(false);

				var content = new FormUrlEncodedContent(postData);

				var response = await client.PostAsync(url, content, cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				return await Post<TReturnType>(postData, url, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else if (ex.Message == "invalid_username_or_password" || ex.Message == "Username or Password is incorrect")
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception(ex.Message
							.Replace('_', ' ')
							.Replace("username", "email")
						));
				}
				else
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("A connection is required to log in."));
				}

				return default(TReturnType);
			}
		}

		/// <summary>
		/// Serializes the payload with Json.NET and posts it as UTF-8 application/json to the API
		/// URL built from method. Unlike the form posts, errors other than timeouts are published
		/// as the original exception, so its message reaches the subscriber, for example the "error
		/// - description" text from FormatError.
		/// </summary>
		public async Task<TReturnType> Post<TReturnType>(object postData, string method, CancellationToken cancellationToken = default(CancellationToken))
		{
			var url = CreateUrl(method);

			try
			{
				var json = JsonConvert.SerializeObject(postData);

				var response = await CreateNewClient().PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"), cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				return await Post<TReturnType>(postData, method, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(ex);
				}
				return default(TReturnType);
			}
		}

		public async Task<TReturnType> Put<TReturnType>(object putData, string method, CancellationToken cancellationToken = default(CancellationToken))
		{
			var url = CreateUrl(method);

			try
			{
				var json = JsonConvert.SerializeObject(putData);

				var response = await CreateNewClient().PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json"), cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				return await Put<TReturnType>(putData, method, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(ex);
				}

				return default(TReturnType);
			}
		}

		/// <summary>
		/// GET against an API path, returning the deserialized body, or default(TReturnType) after
		/// an error is published. A successful reply whose body is JSON null also returns null, so
		/// null alone does not show that the call failed.
		/// </summary>
		public async Task<TReturnType> Get<TReturnType>(string method, CancellationToken cancellationToken = default(CancellationToken))
		{
			var url = CreateUrl(method);

			try
			{
				var response = await CreateNewClient().GetAsync(url, cancellationToken);

				return await HandleResponse<TReturnType>(response);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (RetryRequestException)
			{
				return await Get<TReturnType>(method, cancellationToken);
			}
			catch (Exception ex)
			{
				if (ex is TaskCanceledException)
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(new Exception("Connection Timeout"));
				}
				else
				{
					_eventAggregator
						.GetEvent<ExceptionEvent>()
						.Publish(ex);
				}

				return default(TReturnType);
			}
		}

		/// <summary>
		/// Has no catch, unlike the JSON methods: timeouts, exceptions from a token refresh and
		/// non-success replies all reach the caller. It neither publishes SyncSuccessEvent nor
		/// changes App.Offline.
		/// </summary>
		public async Task<byte[]> GetBytes(string method, CancellationToken cancellationToken = default(CancellationToken))
		{
			var url = CreateUrl(method);

			var response = await CreateNewClient().GetAsync(url, cancellationToken);

			return await HandleByteResponse(response);
		}

		/// <summary>
		/// Any reply, even an error status, counts as reaching the server, so SyncSuccessEvent and
		/// App.Offline = false happen before the status check. A failed body is read as an
		/// ApiResponseError and checked in this order: invalid_grant, no stored token, 401, any
		/// other parsed error, then Unknown Error.
		/// </summary>
		async Task<TReturnType> HandleResponse<TReturnType>(HttpResponseMessage response)
		{
			_eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
			App.Offline = false;

			var content = await response.Content.ReadAsStringAsync();

			//Call failed
			if (!response.IsSuccessStatusCode)
			{
				// A body that is not JSON makes this throw a Json.NET exception, which the callers
				// handle like any other error.
				var e = JsonConvert.DeserializeObject<ApiResponseError>(content);

				// Checked first, so a wrong password at the token endpoint, where no token is
				// stored yet, is reported as bad credentials and not as an expired session.
				if (e != null && e.error == "invalid_grant")
				{
					throw new Exceptions.InvalidLoginInformationException("Username or Password is incorrect");
				}

				// App.Offline was just set to false, so this is true whenever no access token is
				// stored, whatever the status code. TokenRequired publishes LogoutEvent itself.
				if (this.TokenRequired())
				{
					_eventAggregator
						.GetEvent<RefreshTokenInvalidEvent>()
						.Publish(new Exception("Your access token has expired, please log back in."));

					throw new UnauthorizedAccessException("Token expired, please log back in.");
				}

				// A 401 with a token publishes the expiry event and throws, as a missing token does.
				if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					_eventAggregator
						.GetEvent<RefreshTokenInvalidEvent>()
						.Publish(new Exception("Your access token has expired, please log back in."));

					throw new UnauthorizedAccessException("Token expired, please log back in.");
				}
				else if (e != null)
				{
					if (e.error == "invalid_grant")
					{
						throw new Exceptions.InvalidLoginInformationException("Username or Password is incorrect");
					}
					else
					{
						throw new Exception(FormatError(e));
					}
				}
				else
				{
					throw new Exception("Unknown Error");
				}
			}

			// Reached only for success codes; the whole body is deserialized into the requested
			// type.
			return JsonConvert.DeserializeObject<TReturnType>(content);
		}

		/// <summary>
		/// Returns true, and publishes LogoutEvent as a side effect, only when the app is not
		/// marked offline and no access token is stored.
		/// </summary>
		bool TokenRequired()
		{
			if (!App.Offline && string.IsNullOrWhiteSpace(_token))
			{
				_eventAggregator
					.GetEvent<LogoutEvent>()
					.Publish();

				return true;
			}
			return false;
		}

		public string GetRefreshToken()
		{
			return _refresh_Token;
		}

		/// <summary>
		/// The pin login uses this to put back the refresh token saved with the user before calling
		/// RefreshAccessTokenAsync.
		/// </summary>
		public void SetRefreshToken(string refreshToken)
		{
			_refresh_Token = refreshToken;
		}

		/// <summary>
		/// After this, requests carry no Authorization header, and the next failing reply trips
		/// TokenRequired in HandleResponse.
		/// </summary>
		public void ClearToken()
		{
			_token = null;
			_refresh_Token = null;
		}

		/// <summary>
		/// Builds a new client for each request, with gzip and deflate decompression and a
		/// 20-second timeout. A timeout surfaces as TaskCanceledException, which callers report as
		/// "Connection Timeout". The token endpoint calls pass false so that the refresh below,
		/// which itself posts through this method, does not start another refresh.
		/// </summary>
		HttpClient CreateNewClient(bool checkExpiry = true)
		{
			var client = new HttpClient(new HttpClientHandler()
			{
				AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
			});

			client.Timeout = new TimeSpan(0, 0, 20);

			if (!string.IsNullOrWhiteSpace(_token))
			{
				if (checkExpiry)
				{
					// The refresh runs synchronously on a pool thread and replaces _token before
					// the header is added below, so the header carries the new token. Its
					// exception is rethrown as it is, not wrapped.
					if (IsTokenExpired(_token))
					{
						Task.Run(async () => await RefreshAccessTokenAsync()).GetAwaiter().GetResult();
					}
				}

				if (client.DefaultRequestHeaders.Contains("Authorization"))
				{
					client.DefaultRequestHeaders.Remove("Authorization");
				}

				client.DefaultRequestHeaders.Add("Authorization", _token);
			}

			return client;
		}

		/// <summary>
		/// Reads the JWT without checking its signature and compares its expiry with the current
		/// UTC time, so a token whose exp passed one second ago counts as expired. Any parse
		/// failure also counts as expired. A stored value that is not a JWT therefore sends every
		/// checked request through a refresh first.
		/// </summary>
		public bool IsTokenExpired(string accessToken)
		{
			try
			{
				var savedToken = new JwtSecurityTokenHandler().ReadJwtToken(accessToken.Replace("Bearer ", ""));

				return savedToken.ValidTo < DateTime.UtcNow;
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// The body is read as bytes first so a failing reply can be thrown with that body, decoded
		/// as UTF-8, as its message.
		/// </summary>
		async Task<byte[]> HandleByteResponse(HttpResponseMessage response)
		{
			var content = await response.Content.ReadAsByteArrayAsync();

			//Call failed
			if (!response.IsSuccessStatusCode)
			{
				throw new Exception(Encoding.UTF8.GetString(content));
			}

			return content;
		}

		/// <summary>
		/// Joins with a slash and no escaping: method "sites/5" becomes the configured host
		/// followed by /api/sites/5.
		/// </summary>
		string CreateUrl(string method)
		{
			return (_baseUrl + "/" + method);
		}

		/// <summary>
		/// Error "invalid_request" with description "email missing" gives "invalid_request - email
		/// missing".
		/// </summary>
		string FormatError(ApiResponseError errorObject)
		{
			return string.Format("{0} - {1}", errorObject.error, errorObject.error_description);
		}
	}
}
