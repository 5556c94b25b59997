/*
 * Declares TaskBriefApiDocument access: a parameterless sync, update of a record, lookup and
 * deletion by task brief id, and the full list.
 */
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface ITaskBriefApiDocumentService
    {
        Task SyncTaskBriefApiDocuments();
        Task Update(TaskBriefApiDocument taskBriefApiDocument);
        Task<TaskBriefApiDocument> GetByTaskBriefId(int id);
        Task<List<TaskBriefApiDocument>> GetTaskBriefs();
        Task DeleteTaskBrief(int id);
    }
}
