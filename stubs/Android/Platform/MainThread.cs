// Stand-in for Android's main looper (what Xamarin.Forms.Platform.Android posts to): a single-threaded
// SynchronizationContext on the thread that called Forms.Init, with a work queue. It counts the async void
// methods started on it (AsyncVoidMethodBuilder reports them through OperationStarted/OperationCompleted),
// so the text screen can tell when the app has finished reacting to a command.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class MainThread : SynchronizationContext
    {
        static MainThread s_current;

        // Set while a timer tick runs; flows (with the execution context) into the work the tick starts, so
        // what that work posts back counts as timer work too.
        static readonly AsyncLocal<bool> s_timerWork = new AsyncLocal<bool>();

        readonly object _lock = new object();
        readonly Queue<(SendOrPostCallback Callback, object State, bool FromTimer)> _queue =
            new Queue<(SendOrPostCallback, object, bool)>();
        readonly int _threadId;
        int _operations;
        bool _wake;

        MainThread(int threadId)
        {
            _threadId = threadId;
        }

        public static MainThread Instance => s_current ?? throw new InvalidOperationException("Forms.Init was not called.");

        public static bool IsMainThread => s_current != null && s_current._threadId == Environment.CurrentManagedThreadId;

        /// <summary>Makes the calling thread the main thread, with a new, empty queue.</summary>
        public static void Install()
        {
            s_current = new MainThread(Environment.CurrentManagedThreadId);
            SetSynchronizationContext(s_current);
        }

        public static void Post(Action action) => Instance.Post(_ => action(), null);

        /// <summary>
        /// Work that a timer sends: run like any other, but neither it nor what it posts in turn counts as
        /// the app reacting to a command.
        /// </summary>
        public void PostTimer(Action action) => Enqueue(_ => action(), null, true);

        /// <summary>Async void methods started on the main thread and not finished yet.</summary>
        public int Operations => Volatile.Read(ref _operations);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, false);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == _threadId)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new System.Reflection.TargetInvocationException(error);
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
            Wake();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Ends a wait in <see cref="RunOne"/> without queuing work (e.g. a dialog was shown).</summary>
        public void Wake()
        {
            lock (_lock)
            {
                _wake = true;
                Monitor.PulseAll(_lock);
            }
        }

        void Enqueue(SendOrPostCallback d, object state, bool fromTimer)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state, fromTimer || s_timerWork.Value));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Runs the next queued item, waiting up to <paramref name="wait"/> for one. Returns null when
        /// nothing ran (timeout or <see cref="Wake"/>), otherwise whether the item came from a timer.
        /// </summary>
        public bool? RunOne(TimeSpan wait)
        {
            (SendOrPostCallback Callback, object State, bool FromTimer) item;
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    if (wait > TimeSpan.Zero && !_wake)
                        Monitor.Wait(_lock, wait);
                    _wake = false;
                    if (_queue.Count == 0)
                        return null;
                }
                item = _queue.Dequeue();
            }
            if (!item.FromTimer)
            {
                item.Callback(item.State);
                return false;
            }
            s_timerWork.Value = true;
            try
            {
                item.Callback(item.State);
            }
            finally
            {
                s_timerWork.Value = false;
            }
            return true;
        }
    }
}
