/*
 * Declares employee signatures kept for two owners, signable briefs and daily risk assessments,
 * each with its own read-all and delete-all by owner id. Single rows are written through Update
 * and removed through Delete, and there is no add member.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public interface IEmployeeSignatureService
    {
        Task UpdateEmployeeSignature(EmployeeSignature employeeSignature);
        Task<List<EmployeeSignature>> GetEmployeeSignaturesBySignableBriefId(int signableBriefId);
        Task DeleteEmployeeSignature(EmployeeSignature employeeSignature);
        Task DeleteEmployeeSignaturesBySignableBriefId(int signableBriefId);
        Task<List<EmployeeSignature>> GetEmployeeSignaturesByDailyRiskAssessmentId(int dailyRiskAssessmentId);
        Task DeleteEmployeeSignaturesByDailyRiskAssessmentId(int dailyRiskAssessmentId);
    }
}
