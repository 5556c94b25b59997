/*
 * Declares local add, delete and listing of distribution lists, plus a Sync member that takes and
 * returns nothing.
 */
using VelneTia.Mobile.Models;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public interface IDistributionListService
    {
        Task Add(DistributionList distributionList);
        Task Delete(DistributionList distributionList);
        Task<List<DistributionList>> GetAll();
        Task Sync();
    }
}
