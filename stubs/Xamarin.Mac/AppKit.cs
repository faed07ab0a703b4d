// Stand-in for Xamarin.Mac's AppKit namespace: an application with a main loop on the thread
// that calls NSApplication.Main, windows, local event monitors and a non-modal open panel that
// whoever drives the program answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
    }

    /// <summary>
    /// The main loop: work posted to it runs in order on the thread of NSApplication.Main, which
    /// is also its SynchronizationContext, so awaits in handlers come back to it.
    /// </summary>
    class loop : SynchronizationContext
    {
        BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread;

        public override void Post(SendOrPostCallback d, object state) => post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => send(() => d(state));

        public void post(Action action)
        {
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                // the loop has ended
            }
        }

        /// <summary>
        /// Runs action on the main thread and waits for it; its exception comes back here.
        /// </summary>
        public void send(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                while (!done.Wait(100))
                {
                    if (queue.IsAddingCompleted)
                    {
                        throw new InvalidOperationException("the application has terminated");
                    }
                }
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public void run(Action start)
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            start();
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        public void stop() => queue.CompleteAdding();
    }

    public class NSApplication : NSResponder
    {
        internal static loop main_loop = new loop();
        internal List<NSWindow> windows = new List<NSWindow>();
        internal List<Tuple<NSEventMask, Func<NSEvent, NSEvent>>> local_monitors = new List<Tuple<NSEventMask, Func<NSEvent, NSEvent>>>();

        public static NSApplication SharedApplication { get; private set; }
        public NSApplicationDelegate Delegate { get; set; }
        public bool Running { get; private set; }
        public NSWindow MainWindow => windows.LastOrDefault();

        public static void Init()
        {
            main_loop = new loop();
            SharedApplication = new NSApplication();
        }

        /// <summary>
        /// Runs the delegate's DidFinishLaunching, then the main loop on this thread until the
        /// application terminates.
        /// </summary>
        public static void Main(string[] args)
        {
            NSApplication application = SharedApplication;
            application.Running = true;
            main_loop.run(() => application.Delegate?.DidFinishLaunching(new NSNotification()));
            application.Running = false;
        }

        public void Terminate(NSObject sender) => main_loop.stop();

        /// <summary>
        /// Hands the event to the local monitors first; a monitor that returns null swallows it.
        /// </summary>
        public void SendEvent(NSEvent theEvent)
        {
            foreach (Tuple<NSEventMask, Func<NSEvent, NSEvent>> monitor in local_monitors.ToList())
            {
                if (theEvent != null && (monitor.Item1 & (NSEventMask)(1UL << (int)theEvent.Type)) != 0)
                {
                    theEvent = monitor.Item2(theEvent);
                }
            }
        }
    }

    [Flags]
    public enum NSWindowStyle : ulong { Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8 }

    public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

    public enum NSWindowTitleVisibility : long { Visible = 0, Hidden = 1 }

    public class NSAppearance : NSObject
    {
        public static string NameAqua => "NSAppearanceNameAqua";
        public string Name { get; private set; }
        public static NSAppearance GetAppearance(string name) => new NSAppearance { Name = name };
    }

    /// <summary>
    /// A window that draws nothing: it keeps its frame and title, and the application keeps the
    /// windows on screen.
    /// </summary>
    public class NSWindow : NSResponder
    {
        public CGRect Frame { get; set; }
        public NSWindowStyle StyleMask { get; set; }
        public string Title { get; set; }
        public NSWindowTitleVisibility TitleVisibility { get; set; }
        public NSAppearance Appearance { get; set; }
        public bool IsVisible { get; private set; }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            Frame = contentRect;
            StyleMask = aStyle;
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            IsVisible = true;
            NSApplication.SharedApplication.windows.Remove(this);
            NSApplication.SharedApplication.windows.Add(this);
        }
    }

    public class NSViewController : NSResponder
    {
        public NSViewController(IntPtr handle) : base(handle) { }
        public virtual void ViewDidLoad() { }
        public virtual NSObject RepresentedObject { get; set; }
    }

    public enum NSEventType : ulong { LeftMouseDown = 1, KeyDown = 10 }

    [Flags]
    public enum NSEventMask : ulong { LeftMouseDown = 1 << 1, KeyDown = 1 << 10 }

    [Flags]
    public enum NSEventModifierMask : ulong { CommandKeyMask = 1 << 20 }

    public class NSEvent : NSObject
    {
        public NSEventType Type { get; }
        public ushort KeyCode { get; }
        public NSEventModifierMask ModifierFlags { get; }

        /// <summary>
        /// A key press or click as the person at the machine makes it (this stand-in's own form of
        /// AppKit's event factories).
        /// </summary>
        public NSEvent(NSEventType type, NSEventModifierMask modifierFlags, ushort keyCode = 0)
        {
            Type = type;
            ModifierFlags = modifierFlags;
            KeyCode = keyCode;
        }

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler)
        {
            NSApplication.SharedApplication.local_monitors.Add(Tuple.Create(mask, handler));
            return new NSObject();
        }
    }

    /// <summary>
    /// A non-modal panel: Begin leaves it open among open_panels until whoever drives the program
    /// answers it with choose or cancel; the callback then runs on the main loop, where one runs.
    /// </summary>
    public class NSOpenPanel : NSObject
    {
        public static List<NSOpenPanel> open_panels = new List<NSOpenPanel>();
        Action<nint> callback;

        public bool AllowsMultipleSelection { get; set; }
        public bool CanChooseDirectories { get; set; }
        public bool CanChooseFiles { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl Url { get; private set; }

        public void Begin(Action<nint> resultCallback)
        {
            callback = resultCallback;
            lock (open_panels)
            {
                open_panels.Add(this);
            }
        }

        public void choose(string path)
        {
            Url = NSUrl.FromFilename(path);
            answer(1);
        }

        public void cancel() => answer(0);

        void answer(nint result)
        {
            lock (open_panels)
            {
                open_panels.Remove(this);
            }
            if (NSApplication.SharedApplication?.Running == true)
            {
                NSApplication.main_loop.post(() => callback(result));
            }
            else
            {
                callback(result);
            }
        }
    }
}
