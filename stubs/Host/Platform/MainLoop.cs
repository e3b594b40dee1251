// Stand-in for the phone's UI thread: one dedicated thread running posted work in order, with
// this SynchronizationContext current on it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace BELBEVIO.Host.Platform
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

        long lastWork = Environment.TickCount64;

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>
        /// Runs on the loop after each piece of work.
        /// </summary>
        public event Action AfterWork;

        /// <summary>
        /// When the last piece of work ended (Environment.TickCount64).
        /// </summary>
        public long LastWork => Interlocked.Read(ref lastWork);

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
                d(state);
            else
                InvokeAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public Task InvokeAsync(Action action) => Invoke(() =>
        {
            action();
            return true;
        });

        public Task<T> InvokeAsync<T>(Func<T> function) => Invoke(function);

        /// <summary>
        /// Runs an asynchronous function on the loop; its awaits come back to the loop.
        /// </summary>
        public Task InvokeAsync(Func<Task> function) => Invoke(function).Unwrap();

        public Task<T> InvokeAsync<T>(Func<Task<T>> function) => Invoke(function).Unwrap();

        Task<T> Invoke<T>(Func<T> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                // An exception escaping posted work (an async void handler) is printed, as a
                // crash report would be, and the loop goes on.
                try
                {
                    callback(state);
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[crash] {e}");
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            }
        }
    }
}
