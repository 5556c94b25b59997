/*
 * Declares SyncProjects, a lookup of one Project by int id, and a list of projects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System.Threading;

namespace VelneTia.Mobile.Services
{
    public interface IProjectService
    {
        Task SyncProjects();
        Task<Project> GetProject(int id);
        Task<List<Project>> GetProjects();
    }
}
