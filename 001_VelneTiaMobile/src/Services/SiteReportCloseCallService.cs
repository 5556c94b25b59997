/*
 * Manages close-call records kept on the device and posts them to the server. A record is saved
 * locally first, and a new record also gets a reference built from its local id. Sending converts
 * the record to the server view model and posts it; on a non-null reply it stores the server's Id
 * and clears Pending. A null reply or an exception sets Pending and the retry timestamps instead.
 * SendPendingSiteReportCloseCalls resends every pending record one after another.
 */
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using Prism.Events;
using VelneTia.Mobile.Constants;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.Helpers;
using VelneTia.Mobile.Models;
using VelneTia.ViewModels.SiteReport;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    public class SiteReportCloseCallService : ServiceBase<VelneTia.Mobile.Models.SiteReportCloseCall>, ISiteReportCloseCallService
    {

        IApiService _apiService { get; }
        IPhotoService _photoService { get; }
        IEventAggregator _eventAggregator { get; }

        public SiteReportCloseCallService(
            ILocalStorage localStorage, IApiService apiService, IPhotoService photoService, IEventAggregator eventAggregator)
            : base(localStorage)
        {
            _apiService = apiService;
            _photoService = photoService;
            _eventAggregator = eventAggregator;
        }


        public async Task DeleteSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall)
        {
            await DeleteAsync(siteReportCloseCall);
        }

        public async Task<List<SiteReportCloseCall>> GetSiteReportCloseCalls(int reportId)
        {
            return await GetManyAsync(p => p.ReportId == reportId);
        }

        public async Task<SiteReportCloseCall> SaveSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall)
        {
            int localId = 0;

            // A LocalId of 0 marks a record that was never inserted; any other value is treated as
            // an existing row, which is simply updated and keeps its Reference.
            if (siteReportCloseCall.LocalId == 0)
            {
                await InsertAsync(siteReportCloseCall);

                localId = siteReportCloseCall.LocalId;

                // Built after the insert so the local id is known, then stored by a second write.
                // With LocalId 7 it reads CC7 - followed by today's date in the device culture's
                // short format.
                siteReportCloseCall.Reference = $"CC{localId} - {DateTime.Now.ToShortDateString()}";

                await UpdateAsync(siteReportCloseCall);
            }
            else
            {
                localId = siteReportCloseCall.LocalId;

                await UpdateAsync(siteReportCloseCall);
            }

            // Returns the row read back by LocalId, or null if it no longer exists.
            var closeCall = await GetAsync(p => p.LocalId == localId);

            return closeCall;
        }

        private SiteReportCloseCallsViewModel ConvertToSiteReportCloseCallInstance(SiteReportCloseCall siteReportCloseCall)
        {
            // ProjectId comes from the app's current project, not from the record. The lighting
            // flags collapse to one code, and the first true flag wins in the order daylight 0,
            // night 1, artificial 2, else -1. A record with both night and artificial set is sent
            // as 1.
            return new SiteReportCloseCallsViewModel()
            {
                MobileReference = siteReportCloseCall.MobileReference,
                ProjectId = App.ProjectId,
                SiteReportReference = siteReportCloseCall.SiteReportReference,
                Reference = siteReportCloseCall.Reference,
                Location = siteReportCloseCall.Location,
                EventTypeId = siteReportCloseCall.EventTypeId,
                DescriptionOfEvents = siteReportCloseCall.DescriptionOfEvents,
                LightingCondition = siteReportCloseCall.LightingConditionDaylight ? 0 : siteReportCloseCall.LightingConditionNight ? 1 : siteReportCloseCall.LightingConditionArtificial ? 2 : -1,
                PossibleConsequences = siteReportCloseCall.PossibleConsequences,
                ImmediateAction = siteReportCloseCall.ImmediateAction,
                SuggestionToPrevent = siteReportCloseCall.PreventReoccuranceSuggestions,
                Image = siteReportCloseCall.ImageBytes
            };
        }

        private bool ValidSiteReportCloseCall(SiteReportCloseCall siteReportCloseCall)
        {
            return true;
        }

        public async Task SendSiteReportCloseCall(int localId)
        {
            var siteReportCloseCall = await GetAsync(p => p.LocalId == localId);
            // An unknown localId, such as a deleted close call's, sends nothing.
            if (siteReportCloseCall == null)
                return;

            try
            {
                if (ValidSiteReportCloseCall(siteReportCloseCall))
                {
                    SiteReportCloseCallsViewModel siteReportCloseCalls = ConvertToSiteReportCloseCallInstance(siteReportCloseCall);

                    SiteReportCloseCallsViewModel closeCall = await _apiService.Post<SiteReportCloseCallsViewModel>(siteReportCloseCalls, "SiteReport/CloseCalls");

                    if (closeCall == null)
                    {
                        await SyncFailed(siteReportCloseCall);
                        return;
                    }

                    // The server's Id is copied before SyncComplete saves, so the stored row keeps
                    // its link to the server record.
                    siteReportCloseCall.Id = closeCall.Id;

                    await SyncComplete(siteReportCloseCall);
                }
                else
                    throw new Exception("Invalid Close Call");



            }
            catch (Exception ex)
            {

                // The failure state is saved before the exception is published, which keeps the
                // record pending so the next pending send tries it again.
                await SyncFailed(siteReportCloseCall);

                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
            }

        }

        private async Task SyncComplete(SiteReportCloseCall siteReportCloseCall)
        {
            siteReportCloseCall.Pending = false;

            // Goes through SaveSiteReportCloseCall, which updates this existing row by its LocalId
            // and re-reads it.
            await SaveSiteReportCloseCall(siteReportCloseCall);

            _eventAggregator.GetEvent<SyncSuccessEvent>().Publish();
        }

        private async Task SyncFailed(SiteReportCloseCall siteReportCloseCall)
        {
            // PendingCreated keeps the time of the first failure; LastTried moves forward on each
            // attempt.
            if (!siteReportCloseCall.PendingCreated.HasValue)
                siteReportCloseCall.PendingCreated = DateTime.Now;

            siteReportCloseCall.Pending = true;
            siteReportCloseCall.LastTried = DateTime.Now;

            await SaveSiteReportCloseCall(siteReportCloseCall);
        }

        public async Task<List<SiteReportCloseCall>> GetPendingSiteReportCloseCalls()
        {
            return await GetManyAsync(p => p.Pending);
        }

        public async Task SendPendingSiteReportCloseCalls()
        {
            var pending = await GetManyAsync(p => p.Pending);

            foreach (var siteReportCloseCall in pending)
            {
                // Records are sent one at a time by LocalId. Errors inside a send are caught there
                // and mark that record, so later records are still tried.
                await SendSiteReportCloseCall(siteReportCloseCall.LocalId);
            }
        }


    }
}
