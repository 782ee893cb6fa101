// Stand-in for Xamarin.Forms: the UI thread's SynchronizationContext, pumped until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms
{
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        readonly Thread thread;
        int operations;

        MainThreadContext(Thread thread) { this.thread = thread; }

        public static MainThreadContext Current { get; private set; }

        // Makes the calling thread the UI thread: installs the context as its SynchronizationContext.
        public static MainThreadContext Install()
        {
            var c = new MainThreadContext(Thread.CurrentThread);
            SetSynchronizationContext(c);
            Current = c;
            return c;
        }

        public bool IsOnThread => Thread.CurrentThread == thread;
        public int OutstandingOperations => Volatile.Read(ref operations);
        public int QueuedWork { get { lock (queue) return queue.Count; } }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue((d, state));
            signal.Set();
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which runs the callback on the caller,
        /// off-thread calls here run on the installed thread and rethrow its error.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOnThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(s => { try { d(s); } catch (Exception e) { error = e; } finally { done.Set(); } }, state);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override void OperationStarted() { Interlocked.Increment(ref operations); }
        public override void OperationCompleted() { Interlocked.Decrement(ref operations); signal.Set(); }
        /// <summary>
        /// Hands back this instance, where the base class returns a new context.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        // Runs one queued item on the calling thread; false if nothing was queued.
        public bool RunOne()
        {
            (SendOrPostCallback cb, object state) item;
            lock (queue)
            {
                if (queue.Count == 0) return false;
                item = queue.Dequeue();
            }
            var old = SynchronizationContext.Current;
            SetSynchronizationContext(this);
            try { item.cb(item.state); }
            finally { SetSynchronizationContext(old); }
            return true;
        }

        // Runs posted work until nothing is queued and no async void operation is outstanding
        // (or one is waiting for the user: a pending dialog). False when timeout passes first.
        public bool RunUntilIdle(TimeSpan timeout)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                while (RunOne()) { }
                if (QueuedWork == 0 && (OutstandingOperations <= 0 || PlatformHost.PendingDialogs > 0)) return true;
                var left = timeout - sw.Elapsed;
                if (left <= TimeSpan.Zero) return false;
                signal.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }
    }
}
