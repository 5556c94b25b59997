namespace VelneTia.Mobile.Events
{
    /// <summary>
    /// Payload of SyncEvent: whether a sync is running and the progress message to show.
    /// </summary>
    public class SyncPayload
    {
        public bool Syncing { get; set; }
        public string Message { get; set; }
    }
}
