// Stand-in for the Android head's UI thread (Android's main Looper and its SynchronizationContext): one
// queue of work run on the thread that hosts the app, so Device.BeginInvokeOnMainThread and awaits made
// on that thread come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BRADAVEL.Droid
{
    public sealed class MainThread
    {
        readonly object _lock = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        long _lastActivity;
        int _operations;

        public MainThread(Thread thread)
        {
            Thread = thread;
            Context = new MainSynchronizationContext(this);
        }

        public Thread Thread { get; }

        public SynchronizationContext Context { get; }

        public bool IsCurrent => Thread.CurrentThread == Thread;

        /// <summary>
        /// Called with every exception a queued action throws (Android would crash the app).
        /// </summary>
        public Action<Exception> OnError { get; set; }

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                _lastActivity = _clock.ElapsedMilliseconds;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Runs queued actions until the queue is empty. Returns whether any ran.
        /// </summary>
        public bool RunPending()
        {
            var ranAny = false;
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        return ranAny;
                    }
                    next = _queue.Dequeue();
                }
                ranAny = true;
                Run(next);
            }
        }

        public void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                OnError?.Invoke(e);
            }
            lock (_lock)
            {
                _lastActivity = _clock.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Waits up to the timeout for work to be queued. Returns whether there is work.
        /// </summary>
        public bool WaitForWork(TimeSpan timeout)
        {
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    return true;
                }
                Monitor.Wait(_lock, timeout);
                return _queue.Count > 0;
            }
        }

        /// <summary>
        /// The async void methods started on this thread that have not finished yet (an await of a
        /// web call, a background write...).
        /// </summary>
        public int Operations => Volatile.Read(ref _operations);

        /// <summary>
        /// Milliseconds since an action was last queued or run.
        /// </summary>
        public long QuietFor
        {
            get
            {
                lock (_lock)
                {
                    return _clock.ElapsedMilliseconds - _lastActivity;
                }
            }
        }

        sealed class MainSynchronizationContext : SynchronizationContext
        {
            readonly MainThread _main;

            public MainSynchronizationContext(MainThread main)
            {
                _main = main;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _main.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_main.IsCurrent)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    _main.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                    if (error != null)
                    {
                        throw error;
                    }
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref _main._operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref _main._operations);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
