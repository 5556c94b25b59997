/*
 * Reads site pack data from the API, both a project's directory tree and one document's raw bytes.
 * Both calls handle failure the same way: any exception is published as an ExceptionEvent on the
 * aggregator and replaced with an empty result. Callers never see the exception; they get an empty
 * list or a zero-length array instead.
 */
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Services
{
    public class SitePackService : ISitePackService
    {
        IApiService _apiService { get; }
        IEventAggregator _eventAggregator { get; }

        public SitePackService(IApiService apiService, IEventAggregator eventAggregator)
        {
            _apiService = apiService;
            _eventAggregator = eventAggregator;

        }

        public async Task<List<DirectoryStructureViewModel<SitePackViewModel>>> GetSitePackDirectories(int projectId)
        {
            try
            {
                var url = $"SitePack/Project/{projectId}";

                return await _apiService.Get<List<DirectoryStructureViewModel<SitePackViewModel>>>(url);

            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                // An empty list, not null, so a caller can iterate the result without a null
                // check.
                return new List<DirectoryStructureViewModel<SitePackViewModel>>();
            }

        }

        public async Task<byte[]> GetSitePackDataFromApi(int id)
        {
            try
            {
                var url = $"SitePack/ReadDocument/{id}";

                return await _apiService.GetBytes(url);

            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ExceptionEvent>().Publish(ex);
                return new byte[] { };
            }

        }
    }
}
