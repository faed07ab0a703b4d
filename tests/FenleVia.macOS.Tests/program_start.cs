/*
 * Starts the macOS program with NSApplication.Main on a thread of its own and runs each test body
 * on the main thread through InvokeOnMainThread. Tests in the "app" collection run one at a time,
 * because they all use the one NSApplication.SharedApplication. start sets the environment and
 * installs AppDelegate before the main loop begins. stop terminates the app and joins its thread,
 * so a later start can begin again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using FenleVia.macOS;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    [CollectionDefinition("app", DisableParallelization = true)]
    public class app_collection { }

    /// <summary>
    /// Starts the program as MainClass.Main does, with NSApplication.Main on a thread of its own,
    /// and drives it through InvokeOnMainThread.
    /// </summary>
    public partial class app
    {
        Thread main;

        public static void run(Func<app, Task> body, Action<app> before = null)
        {
            app app = new app();
            before?.Invoke(app);
            app.start();
            try
            {
                app.on_main(body);
            }
            finally
            {
                // The finally block means a failing body still terminates the app and joins the
                // main thread.
                app.stop();
            }
        }

        public void start()
        {
            set_environment();
            NSApplication.Init();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            main = new Thread(() => NSApplication.Main(new string[0]));
            main.Start();
            NSApplication.SharedApplication.InvokeOnMainThread(() => page = (MainPage)Application.Current.MainPage);
        }

        public void on_main(Func<app, Task> body)
        {
            Task task = null;
            NSApplication.SharedApplication.InvokeOnMainThread(() => task = body(this));
            // Blocks the test thread until the body's task ends, rethrowing its exception.
            task.GetAwaiter().GetResult();
        }

        public void stop()
        {
            NSApplication.SharedApplication.Terminate(null);
            main.Join();
        }
    }
}
