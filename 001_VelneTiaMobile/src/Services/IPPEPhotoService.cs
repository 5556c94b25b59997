/*
 * Declares adding a PPE photo, and getting one or deleting by daily risk assessment id.
 */
using System;
using System.Threading.Tasks;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;

namespace VelneTia.Mobile.Services
{
    public interface IPPEPhotoService
    {
        Task AddPPEPhoto(PPEPhoto ppePhoto);
        Task DeletePPEPhoto(int dailyRiskAssessmentId);
        Task<PPEPhoto> GetPPEPhoto(int dailyRiskAssessmentId);
    }
}
