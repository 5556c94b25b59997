/*
 * Declares task brief work: listing signable briefs for a project and fetching one brief's bytes
 * by id, both through API-named calls. It also covers updating, reading and deleting a local
 * TaskBrief, and sending one brief or all pending ones.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ITaskBriefService
    {
        Task<List<SignableBriefViewModel>> GetTaskBriefsFromApi(int projectId);

        Task<byte[]> GetTaskBriefDataFromApi(int id);

        Task UpdateTaskBrief(TaskBrief taskBrief);

        Task<TaskBrief> GetTaskBriefByTaskBriefId(int id);

        Task DeleteTaskBrief(int id);

        Task SendTaskBrief(int id);

        Task<List<TaskBrief>> GetPendingTaskBriefs();

        Task SendPendingTaskBriefs();
    }
}
