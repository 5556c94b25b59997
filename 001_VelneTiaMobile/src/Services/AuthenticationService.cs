/*
 * Offers three ways to sign in. Email and password go through the API's password grant. An offline
 * check compares a pin with a stored user. A pin login checks the pin, then puts back the user's
 * saved refresh token to get a new access token. Failures are published as ExceptionEvent and
 * returned as a LoginError or false instead of thrown, except an UnauthorizedAccessException from
 * the pin login's refresh.
 */
using System;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Constants;
using Prism.Events;
using VelneTia.Mobile.Events;

namespace VelneTia.Mobile.Services
{
	public class AuthenticationService : IAuthenticationService
	{
		IApiService _apiService { get; }
		IEventAggregator _eventAggregator { get; }
		IUserService _userService { get; }

		public AuthenticationService(
			IApiService apiService,
			IEventAggregator eventAggregator,
			IUserService userService)
		{
			_apiService = apiService;
			_eventAggregator = eventAggregator;
			_userService = userService;
		}

		public async Task<LoginError> AuthenticateUser(string email, string password)
		{
			// Starts as Exception and is switched to NoCredentials just before a blank field
			// throws, so the catch reports that case after publishing the message.
			LoginError error = LoginError.Exception;
			try
			{
				if (string.IsNullOrWhiteSpace(email))
				{
					error = LoginError.NoCredentials;
					throw new Exception("Email must be provided");
				}

				if (string.IsNullOrWhiteSpace(password))
				{
					error = LoginError.NoCredentials;
					throw new Exception("Password must be provided");
				}

				var loginResult = await _apiService.AuthenticatePost<bool>(email, password);
				// A wrong password arrives as false, because PostToken publishes the invalid_grant
				// error and returns null, and maps to InvalidCredentials.
				return (loginResult == true) ? LoginError.None : LoginError.InvalidCredentials;
			}
			catch (Exception ex)
			{
				_eventAggregator
					.GetEvent<ExceptionEvent>()
					.Publish(ex);

				return error;
			}
		}

		public async Task<bool> AuthenticateUserOffline(User user, string pin)
		{
			try
			{
				var isLoggedIn = await _userService.ConfirmPin(user, pin);

				return isLoggedIn;
			}
			catch (Exception ex)
			{
				_eventAggregator
					.GetEvent<ExceptionEvent>()
					.Publish(ex);

				return false;
			}
		}

		public async Task<LoginError> AuthenticateUser(User currentUser, string pin)
		{
			try
			{
				if (currentUser == null)
				{
					throw new Exception("User must be provided");
				}

				if (string.IsNullOrWhiteSpace(pin))
				{
					throw new Exception("Pin must be provided");
				}

				var pinConfirmed = await _userService.ConfirmPin(currentUser, pin);

				if (!pinConfirmed)
				{
					return LoginError.InvalidCredentials;
				}

				// The pin is confirmed before the refresh token is installed, so a wrong pin
				// leaves the API service's tokens untouched.
				_apiService.SetRefreshToken(currentUser.Refresh_Token);

				// Only an exception from the refresh changes the outcome; the returned token is
				// not read here.
				await _apiService.RefreshAccessTokenAsync();

				return LoginError.None;
			}
			catch (UnauthorizedPinException)
			{
				// A network failure during the refresh was already published by the API service,
				// so no second event is sent.
				return LoginError.Exception;
			}
			catch (UnauthorizedAccessException e)
			{
				_eventAggregator
					.GetEvent<RefreshTokenInvalidEvent>()
					.Publish(new Exception("Your access token has expired, please log back in."));

				throw e;
			}
			catch (Exception ex)
			{
				_eventAggregator
					.GetEvent<ExceptionEvent>()
					.Publish(ex);

				return LoginError.Exception;
			}
		}
	}
}
