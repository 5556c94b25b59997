/*
 * Lists the items waiting to be sent and runs a sync, or a full sync after LastSyncService's dates
 * are cleared, but only once the sync delay reported by the sync service allows it.
 * UpdateAvailable turns that delay into the Available flag and the countdown text.
 * StartAvailabilityTimer re-runs that check every second until a sync is allowed. Each sync pushes
 * pending items, starts a data sync, reloads the pending list and restarts the countdown.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    /// <summary>
    /// Lists the items waiting to be sent and starts a sync, or a full sync that fetches every
    /// reference table again. A sync is held back until the sync delay has passed.
    /// </summary>
    public class SyncPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The wait required between syncs: 30 seconds.
        /// </summary>
        private static readonly TimeSpan SyncInterval = new TimeSpan(0, 0, 30);

        private ISyncService _syncService { get; }
        private ILastSyncService _lastSyncService { get; }

        private ObservableCollection<SyncItem> _syncItems;
        public ObservableCollection<SyncItem> SyncItems
        {
            get => _syncItems;
            set => SetProperty(ref _syncItems, value);
        }

        private string _syncAvailableTime;
        public string SyncAvailableTime
        {
            get => _syncAvailableTime;
            set => SetProperty(ref _syncAvailableTime, value);
        }

        private bool _available;
        public bool Available
        {
            get => _available;
            set => SetProperty(ref _available, value);
        }

        public DelegateCommand RefreshSyncItemsCommand { get; }
        public DelegateCommand SyncCommand { get; }
        public DelegateCommand FullSyncCommand { get; }

        public SyncPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator,
            ISyncService syncService, ILastSyncService lastSyncService)
            : base(navigationService, eventAggregator)
        {
            Title = "Sync";
            _syncService = syncService;
            _lastSyncService = lastSyncService;

            RefreshSyncItemsCommand = new DelegateCommand(RefreshSyncItems, CanExecute);
            SyncCommand = new DelegateCommand(Sync, CanExecute);
            FullSyncCommand = new DelegateCommand(FullSync, CanExecute);
        }

        private async void RefreshSyncItems()
        {
            await LoadSyncItems();
        }

        private async Task LoadSyncItems()
        {
            IsBusy = true;
            // The pending items are wrapped in a new collection each time, replacing the old one
            // rather than changing it.
            SyncItems = new ObservableCollection<SyncItem>(await _syncService.GetPending());
            IsBusy = false;
        }

        private async void Sync()
        {
            await SyncAsync();
        }

        private async void FullSync()
        {
            // With no last-synced dates every reference table is fetched whole again.
            await _lastSyncService.DeleteAllLastSynced();
            await SyncAsync();
        }

        private async Task SyncAsync()
        {
            // When a sync is not yet allowed nothing is sent; the label already shows the seconds
            // left.
            if (!UpdateAvailable())
            {
                return;
            }
            IsBusy = true;
            await _syncService.SyncPending();
            _syncService.SyncData();
            IsBusy = false;
            await LoadSyncItems();
            // A fresh sync makes the delay small again, so the countdown and its timer start over.
            StartAvailabilityTimer();
        }

        /// <summary>
        /// GetSyncDelay is the time since the last sync, zero when there was none.
        /// </summary>
        private bool UpdateAvailable()
        {
            var delay = _syncService.GetSyncDelay();
            // A delay of 12.4 s is below 30 s, so Available is false and 30 - 12.4 = 17.6 is
            // rounded up to 18, giving "Sync available in 18 seconds".
            Available = delay == TimeSpan.Zero || delay >= SyncInterval;
            SyncAvailableTime = Available ? "Sync available" : $"Sync available in {(int)Math.Ceiling((SyncInterval - delay).TotalSeconds)} seconds";
            return Available;
        }

        private void StartAvailabilityTimer()
        {
            if (!UpdateAvailable())
            {
                // The callback returns true while a sync is still held back, which keeps the
                // Device timer repeating each second; it stops on the first tick that finds a sync
                // allowed.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () => !UpdateAvailable());
            }
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The availability label is set before the pending list loads, so it is right from the
            // moment the page appears.
            StartAvailabilityTimer();
            await LoadSyncItems();
        }
    }
}
