/*
 * Mirrors the server's project list into the local Project table. SyncProjects fetches all
 * projects, inserts those not held locally and renames those that are. It then asks the server
 * about each local project missing from the list and removes it only when the server marks it
 * deleted. The local snapshot is read once before the loop, so all matching uses the state from
 * before this sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;
using System.Threading;

namespace VelneTia.Mobile.Services
{
    public class ProjectService : ServiceBase<Project>, IProjectService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public ProjectService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task SyncProjects()
        {
            try
            {
                var projects = await _apiService.Get<List<ProjectViewModel>>("Project", CancellationToken.None);
                // A null reply is treated as an empty list. In that case nothing is inserted, and
                // every local project becomes a deletion candidate checked one by one below.
                if (projects == null)
                {
                    projects = new List<ProjectViewModel>();
                }
                var localProjects = await GetProjects();
                foreach (var project in projects)
                {
                    var currentProject = localProjects.FirstOrDefault(p => p.Id == project.Id);
                    if (currentProject == null)
                    {
                        await InsertAsync(new Project
                        {
                            Id = project.Id,
                            Name = project.Name
                        });
                    }
                    else
                    {
                        currentProject.Name = project.Name;
                        await UpdateAsync(currentProject);
                    }
                }
                // Deletes projects which do not exist
                var serverProjectIds = projects.Select(p => p.Id).ToList();
                // Example: with local projects 1, 2 and 3 and a server list of 1 and 3, only
                // project 2 becomes a candidate.
                var deleteProjects = localProjects.Where(p => !serverProjectIds.Contains(p.Id)).ToList();
                foreach (var deleteProject in deleteProjects)
                {
                    // A missing project is deleted only when the server's own record for it says
                    // Deleted. Otherwise it stays in the local table.
                    var projectViewModel = await _apiService.Get<ProjectViewModel>($"Project/{deleteProject.Id}", CancellationToken.None);
                    if (projectViewModel.Deleted)
                    {
                        await DeleteProject(deleteProject);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure at any step, including partway through the deletions, stops the sync
                // and is published rather than thrown. Writes made before the failure remain.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        /// <summary>
        /// Gets the project by the Id
        /// </summary>
        /// <param name="id">Project Id</param>
        /// <returns>Returns an Project Object</returns>
        public async Task<Project> GetProject(int id)
        {
            // Returns null when no local project has that Id.
            return await GetAsync(p => p.Id == id);
        }

        public async Task<List<Project>> GetProjects()
        {
            return await GetAllAsync();
        }

        /// <summary>
        /// The result is the number of rows deleted.
        /// </summary>
        async Task<int> DeleteProject(Project project)
        {
            return await DeleteAsync(project);
        }

        async Task DeleteAllProjects()
        {
            // Every row is loaded, then each is deleted with its own statement.
            var projects = await GetAllAsync();
            foreach (var project in projects)
            {
                await DeleteAsync(project);
            }
        }

    }
}
