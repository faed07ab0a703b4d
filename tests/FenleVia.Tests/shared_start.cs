using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenleVia.Tests
{
    /// <summary>
    /// Starts the shared app as AppDelegate does (Forms.Init(), then new App()), where no folder
    /// panel is registered, on a thread of its own.
    /// </summary>
    public partial class app
    {
        public static void run(Func<app, Task> body, Action<app> before = null)
        {
            app app = new app();
            before?.Invoke(app);
            app.set_environment();
            ui_loop.run(async () =>
            {
                Forms.Init();
                new App();
                app.page = (MainPage)Application.Current.MainPage;
                await body(app);
            });
        }
    }

    /// <summary>
    /// A main thread for the test: posted work runs in order on one thread until body is done.
    /// </summary>
    class ui_loop : SynchronizationContext
    {
        BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            // work posted after the test has ended is dropped
            try
            {
                queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void run(Func<Task> body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                ui_loop loop = new ui_loop();
                SetSynchronizationContext(loop);
                Task task = body();
                task.ContinueWith(_ => loop.queue.CompleteAdding(), TaskScheduler.Default);
                foreach (Action action in loop.queue.GetConsumingEnumerable())
                {
                    action();
                }
                error = task.Exception?.InnerException;
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
