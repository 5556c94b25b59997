/*
 * Keeps the current user, taken as the first row of the user table, and the session values held in
 * App's static properties. Both InitialiseUser overloads fetch the user's details from the server,
 * require at least one project and map the role name to a numeric role id. They then create the
 * local user, refresh the existing one, or, when a different email signs in, clear all local
 * tables first, refusing while sync items are pending. A PIN is stored as a SHA-256 hash of its
 * UTF-8 bytes followed by a 32-byte random salt, which ConfirmPin recomputes to unlock the app.
 * Several public methods publish failures as an ExceptionEvent instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public class UserService : ServiceBase<User>, IUserService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }
        private ILastSyncService _lastSyncService { get; }
        private ISiteReportQuestionService _siteReportQuestionService { get; }
        private IProjectService _projectService { get; }

        private ISyncService _syncService { get; }

        public UserService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage,
            ILastSyncService lastSyncService,
            ISiteReportQuestionService siteReportQuestionService,
            IProjectService projectService,
            ISyncService syncService) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
            _lastSyncService = lastSyncService;
            _siteReportQuestionService = siteReportQuestionService;
            _projectService = projectService;
            _syncService = syncService;
        }

        /// <summary>
        /// A new salt is made for each new PIN and then passed to UpdateCurrentUser, which writes
        /// it onto the current user again; handing it any other salt would leave the new hash
        /// unverifiable. The role id already stored on the user is kept, while the role name is
        /// refreshed from the server.
        /// </summary>
        public async Task<bool> SaveNewPin(User user, string pin)
        {
            try
            {
                // The details are read first, so a failed read stores no new PIN.
                var userDetails = await GetUserDetails(user.Email);

                if (userDetails == null)
                {
                    throw new Exception("Cannot retrieve user details");
                }

                if (userDetails.Projects == null || !userDetails.Projects.Any())
                {
                    throw new Exception("No projects assigned to this user");
                }

                // As at sign-in, the server's Admin role is handled locally as Supervisor.
                if (userDetails.Role == "Admin")
                {
                    userDetails.Role = "Supervisor";
                }

                user.Salt = GetSalt();
                user.HashedPin = Hash(pin, user.Salt);
                await UpdateAsync(user);

                await UpdateCurrentUser(userDetails, user.RoleId, user.Salt);

                return true;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when the request throws, after publishing the error, and when the API
        /// yields nothing; callers treat either as "Cannot retrieve user details".
        /// </summary>
        private async Task<UserViewModel> GetUserDetails(string email)
        {
            try
            {
                return await _apiService.Get<UserViewModel>($"User/Email/{email}");
            }
            catch(Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return null;
            }
        }

        public async Task<bool> InitialiseUser(string email, string password)
        {
            try
            {
                // The token returned here is discarded; CreateNewUser and UpdateCurrentUser read
                // it again when they store it on the user.
                _apiService.GetRefreshToken();

                var userDetails = await GetUserDetails(email);

                if (userDetails == null)
                {
                    throw new Exception("Cannot retrieve user details");
                }

                if (userDetails.Projects == null || !userDetails.Projects.Any())
                {
                    throw new Exception("No projects assigned to this user");
                }

                // Projects are synced before the user is written, so the project name lookups in
                // CreateNewUser and UpdateCurrentUser run against the synced data.
                await _projectService.SyncProjects();

                if (userDetails.Role == "Admin")
                {
                    userDetails.Role = "Supervisor";
                }

                // Only Engineer, Foreman and Supervisor, with Admin mapped above, pass; any other
                // role ends sign-in with "Incorrect user role" and a false result.
                var roleId = RoleCheck(userDetails.Role);

                if (roleId == null)
                {
                    throw new Exception("Incorrect user role");
                }

                // The fresh salt is only used when a new user is created; the same-user branch
                // keeps currentUser.Salt so any stored PIN hash still verifies.
                var salt = GetSalt();

                var currentUser = await GetCurrentUser();

                if (currentUser != null)
                {
                    // If not same user clear out all local data
                    // Otherwise just update the current user
                    if (currentUser.Email.Trim() != email.Trim())
                    {
                        // The pending check comes before any deletion, so the wipe below does not
                        // run while the sync service reports pending items; the exception makes
                        // sign-in return false.
                        var pendingData = await _syncService.GetPending();

                        if (pendingData != null && pendingData.Any())
                        {
                            throw new Exception(
                                $"{currentUser.Email} has pending sync items, please sync these before changing user.");
                        }

                        await DeleteAllTableInformation();
                        await _projectService.SyncProjects();

                        // With a password sign-in the new user is stored without a PIN hash;
                        // SaveNewPin can set one afterwards.
                        await CreateNewUser(userDetails, roleId, salt, null);
                    }
                    else
                    {
                        await UpdateCurrentUser(userDetails, roleId, currentUser.Salt);
                    }
                }
                else
                {
                    await CreateNewUser(userDetails, roleId, salt, null);
                }

                // Published only after App holds the signed-in user's project, role and email.
                _eventAggregator.GetEvent<ProjectUpdatedEvent>().Publish();

                _syncService.SyncData();

                return true;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return false;
            }
        }

        /// <summary>
        /// Same flow as the password overload, except that a new user is stored with a hash of pin;
        /// for a returning user the stored salt and hash are left unchanged.
        /// </summary>
        public async Task<bool> InitialiseUser(User user, string pin)
        {
            try
            {
                var userDetails = await GetUserDetails(user.Email);

                if (userDetails == null)
                {
                    throw new Exception("Cannot retrieve user details");
                }

                if (userDetails.Projects == null || !userDetails.Projects.Any())
                {
                    throw new Exception("No projects assigned to this user");
                }

                await _projectService.SyncProjects();

                if (userDetails.Role == "Admin")
                {
                    userDetails.Role = "Supervisor";
                }

                var roleId = RoleCheck(userDetails.Role);

                if (roleId == null)
                {
                    throw new Exception("Incorrect user role");
                }

                var salt = GetSalt();
                // Used only by the two CreateNewUser calls below.
                var hashedPin = Hash(pin, salt);

                var currentUser = await GetCurrentUser();

                if (currentUser != null)
                {
                    // If not same user clear out all local data
                    // Otherwise just update the current user
                    if (currentUser.Email.Trim() != user.Email.Trim())
                    {
                        var pendingData = await _syncService.GetPending();

                        if (pendingData != null && pendingData.Any())
                        {
                            throw new Exception($"{currentUser.Email} has pending sync items, please sync these before changing user.");
                        }

                        await DeleteAllTableInformation();
                        await _projectService.SyncProjects();

                        await CreateNewUser(userDetails, roleId, salt, hashedPin);
                    }
                    else
                    {
                        await UpdateCurrentUser(userDetails, roleId, currentUser.Salt);
                    }
                }
                else
                {
                    await CreateNewUser(userDetails, roleId, salt, hashedPin);
                }

                _eventAggregator.GetEvent<ProjectUpdatedEvent>().Publish();

                _syncService.SyncData();

                return true;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return false;
            }
        }

        /// <summary>
        /// roleId must hold a value and userDetails.Projects must be non-empty, as both
        /// InitialiseUser overloads ensure. Assigned projects are stored comma-joined and split
        /// back for App: projects [12, 7] give ProjectId 12, AssignedProjects "12,7" and
        /// App.AssignedProjects {12, 7}.
        /// </summary>
        public async Task CreateNewUser(UserViewModel userDetails, int? roleId, byte[] salt, byte[] hashedPin)
        {
            var refreshToken = _apiService.GetRefreshToken();

            var user = new User
            {
                Email = userDetails.Email,
                FirstName = userDetails.GivenName,
                Surname = userDetails.FamilyName,
                Salt = salt,
                HashedPin = hashedPin,
                ProjectId = userDetails.Projects.FirstOrDefault(),
                AssignedProjects = string.Join(",", userDetails.Projects),
                Role = userDetails.Role,
                RoleId = roleId.Value,
                UserId = userDetails.Id,
                Refresh_Token = refreshToken
            };

            await InsertAsync(user);

            var project = await _projectService.GetProject(user.ProjectId);

            // When the project is not found locally, App.ProjectName keeps whatever value it held
            // before.
            if (project != null)
            {
                App.ProjectName = project.Name;
            }

            App.UserId = userDetails.Id;
            App.ProjectId = user.ProjectId;
            App.AssignedProjects = user.AssignedProjects.Split(',').Select(int.Parse).ToArray();
            App.Role = userDetails.Role;
            App.RoleId = roleId.Value;
            App.UserEmail = userDetails.Email;
        }

        public async Task UpdateCurrentUser(UserViewModel userDetails, int? roleId, byte[] salt)
        {
            var currentUser = await GetCurrentUser();
            var refreshToken = _apiService.GetRefreshToken();
            // Must be worked out before RoleId is overwritten below, otherwise it could never be
            // true.
            var roleChanged = currentUser != null && currentUser.RoleId != roleId.Value;

            currentUser.Salt = salt;
            currentUser.RoleId = roleId.Value;
            currentUser.Role = userDetails.Role;
            currentUser.FirstName = userDetails.GivenName;
            currentUser.Surname = userDetails.FamilyName;
            currentUser.AssignedProjects = string.Join(",", userDetails.Projects);
            currentUser.Refresh_Token = refreshToken;

            // After a role change the stored site report questions are deleted and their sync time
            // reset, so questions kept under the old role do not remain.
            if (currentUser != null && roleChanged)
            {
                await _lastSyncService.UpdateLastSynced(LastSyncType.SiteReportQuestion, default(DateTime));
                await _siteReportQuestionService.DeleteSiteReportQuestions();
            }

            // A selected project that is no longer assigned is replaced by the first assigned one:
            // ProjectId 5 with projects [12, 7] becomes 12.
            if (currentUser != null && !userDetails.Projects.Contains(currentUser.ProjectId))
            {
                currentUser.ProjectId = userDetails.Projects.FirstOrDefault();
            }

            await UpdateAsync(currentUser);

            var project = await _projectService.GetProject(currentUser.ProjectId);

            if (project != null)
            {
                App.ProjectName = project.Name;
            }

            App.UserId = userDetails.Id;
            App.ProjectId = currentUser.ProjectId;
            App.AssignedProjects = currentUser.AssignedProjects.Split(',').Select(int.Parse).ToArray();
            App.Role = userDetails.Role;
            App.RoleId = roleId.Value;
            App.UserEmail = userDetails.Email;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "engineer" yields null just like an unknown
        /// role.
        /// </summary>
        private int? RoleCheck(string role)
        {
            switch (role)
            {
                case "Engineer":
                {
                    return 0;
                }
                case "Foreman":
                {
                    return 1;
                }
                case "Supervisor":
                {
                    return 2;
                }
            }

            return null;
        }

        /// <summary>
        /// Whichever row the table returns first is treated as the signed-in user; null when the
        /// table is empty.
        /// </summary>
        public async Task<User> GetCurrentUser()
        {
            var users = await GetAllAsync();
            return users.FirstOrDefault();
        }

        /// <summary>
        /// Changes only the stored ProjectId; App.ProjectId is not touched here.
        /// </summary>
        public async Task UpdateUserProject(int projectId)
        {
            var user = await GetCurrentUser();
            user.ProjectId = projectId;

            await UpdateAsync(user);
        }

        public async Task ForgotPassword(string email)
        {
            try
            {
                await _apiService.ForgotPasswordPost<Task>(email);
            }
            catch (Exception ex)
            {
                // Failures are only published; the caller gets no result to check.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        /// <summary>
        /// The PIN's UTF-8 bytes come first and the salt follows: PIN "1234" gives 4 bytes plus 32
        /// salt bytes, 36 bytes hashed into a 32-byte SHA-256 digest.
        /// </summary>
        private byte[] Hash(string value, byte[] salt)
        {
            var inputBytes = Encoding.UTF8.GetBytes(value);
            var inputBytesAndSalt = inputBytes.Concat(salt).ToArray();

            return new SHA256Managed().ComputeHash(inputBytesAndSalt);
        }

        /// <summary>
        /// Never returns false: a missing user, a different email or a wrong PIN all throw "PIN
        /// incorrect", so callers must catch. The email comparison here is exact and untrimmed,
        /// unlike sign-in.
        /// </summary>
        public async Task<bool> ConfirmPin(User currentUser, string pin)
        {
            var confirmed = true;

            var user = await GetCurrentUser();

            if (user == null)
            {
                confirmed = false;
            }
            else
            {
                if (user.Email != currentUser.Email)
                {
                    confirmed = false;
                }

                if (confirmed)
                {
                    var hashedPin = Hash(pin, user.Salt);
                    // Compares the stored and recomputed hashes byte by byte; App is filled in
                    // only when they match.
                    confirmed = user.HashedPin.SequenceEqual(hashedPin);

                    if (confirmed)
                    {
                        App.UserId = user.UserId;
                        App.ProjectId = user.ProjectId;
                        App.AssignedProjects = user.AssignedProjects.Split(',').Select(int.Parse).ToArray();
                        App.Role = user.Role;
                        App.RoleId = user.RoleId;
                        App.UserEmail = user.Email;
                    }
                }
            }

            if (!confirmed)
            {
                throw new Exception("PIN incorrect");
            }

            return confirmed;
        }

        /// <summary>
        /// 32 bytes from the cryptographic generator, with GetNonZeroBytes ensuring none of them is
        /// zero.
        /// </summary>
        private byte[] GetSalt()
        {
            byte[] salt = new byte[32];

            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetNonZeroBytes(salt);
            }

            return salt;
        }

        /// <summary>
        /// Only the hash is cleared and the salt stays; SaveNewPin later replaces both.
        /// </summary>
        public async Task<bool> ClearPin(User user)
        {
            try
            {
                var currentUser = await GetCurrentUser();
                currentUser.HashedPin = null;

                await UpdateAsync(currentUser);

                return true;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return false;
            }
        }

        public async Task<bool> ClearRefreshToken()
        {
            try
            {
                var currentUser = await GetCurrentUser();
                currentUser.Refresh_Token = null;

                // The stored token is cleared before the API service's token; if saving throws,
                // ClearToken is not reached and false is returned.
                await UpdateAsync(currentUser);
                _apiService.ClearToken();

                return true;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the stored refresh token into the API service and returns it; returns null when no
        /// user is stored or the read fails.
        /// </summary>
        public async Task<string> GetRefreshToken()
        {
            try
            {
                var currentUser = await GetCurrentUser();

                if (currentUser != null)
                {
                    _apiService.SetRefreshToken(currentUser.Refresh_Token);
                }

                return currentUser?.Refresh_Token;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return null;
            }
        }
    }
}
