/*
 * Keeps the local Employee table in step with the server's employee list and answers lookups over
 * it. SyncEmployees fetches the list from the API and looks up each entry's local row by Id
 * through GetEmployee. It then either inserts a new row or copies the server's fields onto the
 * existing one. Server entries missing locally are added, but local rows that the server no longer
 * lists are left in place. The role filters load the whole table and filter in memory rather than
 * in SQL.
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
    public class EmployeeService : ServiceBase<Employee>, IEmployeeService
    {
        private IApiService _apiService { get; }
        private IEventAggregator _eventAggregator { get; }

        public EmployeeService(
            IApiService apiService,
            IEventAggregator eventAggregator,
            ILocalStorage localStorage) : base(localStorage)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;
        }

        public async Task SyncEmployees()
        {
            try
            {
                // Passing CancellationToken.None means the request cannot be cancelled from here.
                // A null or empty reply leaves the table untouched.
                var employees = await _apiService.Get<List<EmployeeViewModel>>("Employee", CancellationToken.None);
                if (employees != null && employees.Any())
                {
                    foreach (var employee in employees)
                    {
                        // Each server entry costs one database lookup, so a list of 200 employees
                        // makes 200 queries besides their writes.
                        var currentEmployee = await GetEmployee(employee.Id);
                        if (currentEmployee == null)
                        {
                            await InsertAsync(new Employee
                            {
                                Id = employee.Id,
                                FirstName = employee.Forename,
                                Surname = employee.Surname,
                                BarcodeIdentifier = employee.BarcodeIdentifier,
                                FirstAider = employee.FirstAider,
                                FireWarden = employee.FireWarden,
                                Cscs = employee.Cscs
                            });
                        }
                        else
                        {
                            // Id is not copied because the row was found by that Id. The server's
                            // Forename maps to the local FirstName.
                            currentEmployee.FirstName = employee.Forename;
                            currentEmployee.Surname = employee.Surname;
                            currentEmployee.BarcodeIdentifier = employee.BarcodeIdentifier;
                            currentEmployee.FirstAider = employee.FirstAider;
                            currentEmployee.FireWarden = employee.FireWarden;
                            currentEmployee.Cscs = employee.Cscs;
                            await UpdateAsync(currentEmployee);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the API call or from an insert or update, is published
                // as an ExceptionEvent rather than thrown, so the caller's await completes
                // normally. Rows written before the failure stay written.
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }
        }

        public async Task<Employee> GetEmployee(int id)
        {
            return await GetAsync(p => p.Id == id);
        }

        public async Task<List<Employee>> GetEmployees()
        {
            return await GetAllAsync();
        }

        public async Task<List<Employee>> GetFirstAiderEmployees()
        {
            // GetAllAsync reads every employee, and the FirstAider test then runs over that list
            // in memory.
            return (await GetAllAsync()).Where(p => p.FirstAider).ToList();
        }

        public async Task<List<Employee>> GetFireWardenEmployees()
        {
            return (await GetAllAsync()).Where(p => p.FireWarden).ToList();
        }

        /// <summary>
        /// Returns the first row whose BarcodeIdentifier equals the argument, or null when none
        /// does. If two rows share a barcode, this query does not fix which one comes back.
        /// </summary>
        public async Task<Employee> GetEmployee(string barcode)
        {
            return await GetAsync(p => p.BarcodeIdentifier == barcode);
        }

        /// <summary>
        /// Each employee is removed with its own delete call, one statement per row.
        /// </summary>
        async Task DeleteAllEmployees()
        {
            var employees = await GetAllAsync();
            foreach (var employee in employees)
            {
                await DeleteAsync(employee);
            }
        }
    }
}
