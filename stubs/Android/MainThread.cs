// Part of the Xamarin.Forms.Platform.Android stand-in: the phone's main (UI) thread. One background
// thread runs a queue with its own SynchronizationContext, so await continuations started there
// come back to it. Device.BeginInvokeOnMainThread and Device.StartTimer post here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class MainThread
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static readonly LoopContext _context = new LoopContext();
        static readonly ConcurrentQueue<Exception> _unhandled = new ConcurrentQueue<Exception>();
        static readonly HashSet<Timer> _timers = new HashSet<Timer>();
        static readonly Thread _thread;

        static MainThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Android main thread" };
            _thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>Exceptions that escaped work run on the main thread (an async void handler's, say); a phone would crash on them.</summary>
        public static IReadOnlyCollection<Exception> UnhandledExceptions => _unhandled.ToArray();

        public static void ClearUnhandledExceptions() { while (_unhandled.TryDequeue(out _)) { } }

        /// <summary>Queues the action to run on the main thread.</summary>
        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it (inline when already there); rethrows what it throws.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts the async work on the main thread; the task ends when that work ends.</summary>
        public static Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return true; });

        public static Task<T> InvokeAsync<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { done.SetResult(await work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        /// <summary>Device.StartTimer: calls back on the main thread after each interval while it returns true.</summary>
        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_timers) _timers.Remove(timer);
                timer.Dispose();
                Post(() => { if (callback()) StartTimer(interval, callback); });
            });
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    _unhandled.Enqueue(e);
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                }
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => MainThread.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
