/*
 * Stores employee signatures locally, each tied by id to a signable brief or a daily risk
 * assessment. Callers save, list and delete signatures by that parent. Saving chooses between
 * insert and update from LocalId. The list methods load the whole table before filtering in
 * memory, while the parent-scoped deletes run as one predicate delete.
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

namespace VelneTia.Mobile.Services
{
    public class EmployeeSignatureService : ServiceBase<EmployeeSignature>, IEmployeeSignatureService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public EmployeeSignatureService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task UpdateEmployeeSignature(EmployeeSignature employeeSignature)
        {
            // A LocalId of 0 marks a signature that has not been stored, and any other value is
            // treated as an existing row to update. A caller that saves the same object twice
            // while its LocalId is still 0 gets two inserts.
            if (employeeSignature.LocalId == 0)
            {
                await InsertAsync(employeeSignature);
            } else
            {
                await UpdateAsync(employeeSignature);
            }
        }

        public async Task<List<EmployeeSignature>> GetEmployeeSignaturesBySignableBriefId(int signableBriefId)
        {
            // Every signature is read and then filtered in memory. An id with no signatures gives
            // an empty list.
            return (await GetAllAsync()).Where(p => p.SignableBriefId == signableBriefId).ToList();
        }

        public async Task DeleteEmployeeSignature(EmployeeSignature employeeSignature)
        {
            await DeleteAsync(employeeSignature);
        }

        public async Task DeleteEmployeeSignaturesBySignableBriefId(int signableBriefId)
        {
            // Removes every signature for the brief in one statement, and does nothing if none
            // match.
            await DeleteManyAsync(p => p.SignableBriefId == signableBriefId);
        }

        public async Task<List<EmployeeSignature>> GetEmployeeSignaturesByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            // Uses the same read-all-then-filter approach as the brief lookup, here keyed on
            // DailyRiskAssessmentId.
            return (await GetAllAsync()).Where(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId).ToList();
        }

        public async Task DeleteEmployeeSignaturesByDailyRiskAssessmentId(int dailyRiskAssessmentId)
        {
            await DeleteManyAsync(p => p.DailyRiskAssessmentId == dailyRiskAssessmentId);
        }
    }
}
