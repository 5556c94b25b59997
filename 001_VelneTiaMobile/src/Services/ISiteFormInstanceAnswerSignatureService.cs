/*
 * Declares one read: the signature rows of a form answer, by answer id.
 */
using VelneTia.Mobile.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace VelneTia.Mobile.Services
{
    public interface ISiteFormInstanceAnswerSignatureService
    {
        Task<List<SiteFormInstanceAnswerSignature>> GetSiteFormInstanceAnswerSignatures(int siteFormInstanceAnswerId);
    }
}
