/*
 * Implements IPhotoService and keeps the event aggregator it is given. It declares no other
 * members.
 */
using Plugin.Media.Abstractions;
using Prism.Events;
using VelneTia.Mobile.Events;
using VelneTia.Mobile.ViewModels;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    public class PhotoService : IPhotoService
    {
        private IEventAggregator _eventAggregator { get; }
        public PhotoService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
    }
}
