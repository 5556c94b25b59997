// Stand-in for Prism 7.0, written from the app's callers: runs work on the Xamarin.Forms main thread.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class MainThread
    {
        /// <summary>True when Device.PlatformServices is set (Forms.Init or a test did it).</summary>
        internal static bool HasPlatform
        {
            get
            {
                try { return Device.PlatformServices != null; }
                catch (InvalidOperationException) { return false; }
            }
        }

        internal static bool InvokeRequired => HasPlatform && Device.IsInvokeRequired;

        internal static Task RunAsync(Func<Task> work)
            => InvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();

        internal static Task<T> RunAsync<T>(Func<Task<T>> work)
            => InvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();

        internal static void Post(Action action)
        {
            if (InvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }
    }
}
