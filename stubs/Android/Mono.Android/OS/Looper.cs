// Stand-in for Android.OS.Looper / Handler: the main thread's message queue. On a device the UI
// thread loops over this queue; here whoever drives the app (the launcher's main loop or a test)
// drains it with RunPending / RunUntil / Loop. Posting from any thread is safe.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static int mainThreadId = -1;
        static readonly Looper main = new Looper();

        Looper() { }

        public static Looper MainLooper => main;
        public static Looper MyLooper() => IsMainThread ? main : null;

        static LooperSynchronizationContext context = new LooperSynchronizationContext();
        static int generation = 1;
        /// <summary>The generation of the app whose main-thread code started the current work (0: none).</summary>
        static readonly AsyncLocal<int> origin = new AsyncLocal<int>();

        /// <summary>Completions of awaits made on the main thread come back to the queue, as on Android.</summary>
        public static SynchronizationContext SynchronizationContext => context;

        /// <summary>Makes the calling thread the main (UI) thread. Forms.Init and the host call it.</summary>
        public static void PrepareMainLooper()
        {
            mainThreadId = System.Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Makes the calling thread the main thread of the app running now: its awaits come back
        /// to the queue, and work it starts belongs to this app.
        /// </summary>
        public static void Adopt()
        {
            PrepareMainLooper();
            origin.Value = generation;
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }

        public static bool IsMainThread => mainThreadId == -1 || mainThreadId == System.Environment.CurrentManagedThreadId;

        /// <summary>Queues an action for the main thread (always queued, even from the main thread).</summary>
        public static void Post(Action action)
        {
            // Work started by an app whose process has ended (see Clear) is dropped.
            int from = origin.Value;
            if (action == null || (from != 0 && from != generation)) return;
            lock (gate) queue.Enqueue(action);
            posted.Set();
        }

        /// <summary>Queues an action after a delay, on a timer; the returned timer can be disposed to cancel.</summary>
        public static IDisposable PostDelayed(Action action, TimeSpan delay)
        {
            if (delay <= TimeSpan.Zero) { Post(action); return new Timer(_ => { }); }
            Timer timer = null;
            int scheduledIn = generation;
            timer = new Timer(_ => { timer?.Dispose(); if (scheduledIn == generation) Post(action); }, null, delay, Timeout.InfiniteTimeSpan);
            return timer;
        }

        public static int PendingCount { get { lock (gate) return queue.Count; } }

        /// <summary>
        /// Runs every queued action on the calling thread (which becomes the main thread), also
        /// those queued while running, until the queue is empty. Returns how many ran. An action
        /// that throws is reported to <see cref="UnhandledException"/> (or rethrown when no one listens).
        /// </summary>
        public static int RunPending()
        {
            PrepareMainLooper();
            int count = 0;
            while (true)
            {
                Action next;
                lock (gate)
                {
                    if (queue.Count == 0) return count;
                    next = queue.Dequeue();
                }
                RunOnMain(next);
                count++;
            }
        }

        /// <summary>Drains the queue, waiting for new work, until the condition holds or the timeout passes.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition()) return true;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return false;
                posted.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>Drains the queue for the given time (timers and delayed posts that fall due run too).</summary>
        public static void RunFor(TimeSpan time) => RunUntil(() => false, time);

        /// <summary>The main loop: runs queued work as it arrives until cancelled.</summary>
        public static void Loop(CancellationToken cancel)
        {
            PrepareMainLooper();
            while (!cancel.IsCancellationRequested)
            {
                RunPending();
                WaitHandle.WaitAny(new[] { posted, cancel.WaitHandle }, 100);
            }
        }

        /// <summary>Runs an action now on the calling thread as main-thread code (awaits inside it resume on the queue).</summary>
        public static void RunOnMain(Action action)
        {
            var saved = System.Threading.SynchronizationContext.Current;
            var savedOrigin = origin.Value;
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            origin.Value = generation;
            try { action(); }
            catch (Exception ex) when (UnhandledException != null) { UnhandledException(ex); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(saved); origin.Value = savedOrigin; }
        }

        /// <summary>Receives exceptions thrown by queued actions (a device would crash the app).</summary>
        public static Action<Exception> UnhandledException { get; set; }

        /// <summary>Drops all queued work (between tests).</summary>
        /// <summary>
        /// Empties the queue, as when the app's process ends: delayed posts and await completions
        /// from before are dropped too.
        /// </summary>
        public static void Clear()
        {
            lock (gate)
            {
                queue.Clear();
                generation++;
                context = new LooperSynchronizationContext();
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                if (this == context) Looper.Post(() => d(state));
            }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                Looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Posts work to the main thread's queue, optionally delayed; callbacks can be removed.</summary>
    public class Handler : Java.Lang.Object
    {
        sealed class Entry { public Action Action; public IDisposable Timer; }
        readonly object gate = new object();
        readonly List<Entry> pending = new List<Entry>();

        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            var entry = new Entry { Action = action };
            lock (gate) pending.Add(entry);
            var timer = Looper.PostDelayed(() =>
            {
                lock (gate) { if (!pending.Remove(entry)) return; }
                action();
            }, TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)));
            lock (gate) entry.Timer = timer;
            return true;
        }

        /// <summary>Removes every pending post of this action.</summary>
        public void RemoveCallbacks(Action action)
        {
            lock (gate)
            {
                foreach (var e in pending.FindAll(e => e.Action == action)) e.Timer?.Dispose();
                pending.RemoveAll(e => e.Action == action);
            }
        }

        /// <summary>Stand-in view: how many posts are waiting.</summary>
        public int PendingCount { get { lock (gate) return pending.Count; } }
    }
}
