/*
 * Declares SyncEmployees, full and role-filtered employee lists, and a single lookup by int id or
 * by barcode string. The two GetEmployee overloads are chosen by argument type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System.Threading;

namespace VelneTia.Mobile.Services
{
    public interface IEmployeeService
    {
        Task SyncEmployees();
        Task<Employee> GetEmployee(int id);
        Task<List<Employee>> GetEmployees();
        Task<List<Employee>> GetFirstAiderEmployees();
        Task<List<Employee>> GetFireWardenEmployees();
        Task<Employee> GetEmployee(string barcode);
    }
}
