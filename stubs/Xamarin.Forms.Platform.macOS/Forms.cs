// Stand-in for the Forms macOS platform (Xamarin.Forms.Platform.macOS): macOS and its renderers
// don't exist here, so Forms.Init installs plain platform services and the app runs headless.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AppKit;
using Foundation;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
            Device.PlatformServices = new platform_services();
            DependencyService.Register<ISystemResourcesProvider, system_resources>();
        }
    }

    /// <summary>
    /// Grants focus requests as a window does: one element holds the focus, and IsFocused is set
    /// through SetValueFromRenderer, so Focus() and Unfocus() raise Focused and Unfocused.
    /// </summary>
    static class focus_grant
    {
        static ConditionalWeakTable<VisualElement, object> granted = new ConditionalWeakTable<VisualElement, object>();
        static VisualElement focused;

        internal static void attach(Element root)
        {
            root.DescendantAdded += (s, e) => grant(e.Element);
            grant(root);
            foreach (Element element in root.Descendants())
            {
                grant(element);
            }
        }

        static void grant(Element element)
        {
            if (element is VisualElement visual && !granted.TryGetValue(visual, out _))
            {
                granted.Add(visual, null);
                visual.FocusChangeRequested += (s, e) =>
                {
                    if (e.Focus && focused != null && focused != visual && focused.IsFocused)
                    {
                        focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    }
                    if (e.Focus)
                    {
                        focused = visual;
                    }
                    visual.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
                    e.Result = true;
                };
            }
        }
    }

    /// <summary>
    /// The application's system resources; the new Application's page is handed to focus_grant
    /// from here, since its constructor asks for them.
    /// </summary>
    class system_resources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                    {
                        focus_grant.attach(application.MainPage);
                    }
                };
            }
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// A ticker the system has disabled, so Forms finishes every animation at once.
    /// </summary>
    class disabled_ticker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class platform_services : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.macOS;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (NSApplication.SharedApplication?.Running == true)
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(action);
            }
            else if (SynchronizationContext.Current != null)
            {
                SynchronizationContext.Current.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        public Ticker CreateTicker() => new disabled_ticker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// With no renderer to measure text, a view asks for 8 by 20 per character of its text.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Entry)?.Text ?? "";
            return new SizeRequest(new Size(Math.Max(1, text.Length) * 8, 20));
        }
    }
}

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>
    /// Loads the Forms application into MainWindow: its page is laid out at the window's content
    /// size, and DidFinishLaunching shows the window and starts the app.
    /// </summary>
    public abstract class FormsApplicationDelegate : NSApplicationDelegate
    {
        Application application;

        public abstract NSWindow MainWindow { get; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.MainPage.Layout(new Rectangle(0, 0, MainWindow.Frame.Width, MainWindow.Frame.Height));
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            MainWindow.MakeKeyAndOrderFront(this);
            application?.SendStart();
        }
    }
}
