/*
 * Reads the signature rows attached to a single form-instance answer, matching InstanceAnswerId to
 * the given id, with the storage work done by ServiceBase.
 */
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public class SiteFormInstanceAnswerSignatureService : ServiceBase<SiteFormInstanceAnswerSignature>, ISiteFormInstanceAnswerSignatureService
    {
        public SiteFormInstanceAnswerSignatureService(ILocalStorage localStorage) : base(localStorage)
        {
        }

        public async Task<List<SiteFormInstanceAnswerSignature>> GetSiteFormInstanceAnswerSignatures(int siteFormInstanceAnswerId)
        {
            return await GetManyAsync(p => p.InstanceAnswerId == siteFormInstanceAnswerId);
        }
    }
}
