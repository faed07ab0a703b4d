/*
 * Creates the app's single window in the constructor and exposes it as MainWindow for the
 * Xamarin.Forms macOS host. On launch it initialises Forms and loads App into that window, and the
 * app quits once the window is closed.
 */
using Foundation;
using AppKit;
using os_interface;
using CoreGraphics;
using ObjCRuntime;
using Xamarin.Forms.Platform.MacOS;
using Xamarin.Forms;

namespace FenleVia.macOS
{
	[Register ("AppDelegate")]
	public class AppDelegate : FormsApplicationDelegate
	{
		NSWindow window;

		public AppDelegate ()
		{
			var style = NSWindowStyle.Closable
				| NSWindowStyle.Miniaturizable
				| NSWindowStyle.Resizable
				| NSWindowStyle.Titled;

			// Origin is x 200, y 1000 in bottom-left screen coordinates, with a content size of
			// 1024 by 768.
			var rect = new CoreGraphics.CGRect (200, 1000, 1024, 768);
			window = new NSWindow (rect, style, NSBackingStore.Buffered, false);
			window.Title = "FenleVia";
            window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
        }

        public override NSWindow MainWindow { get { return window; } }

		public override void DidFinishLaunching (NSNotification notification)
		{
			Forms.Init ();
			LoadApplication (new App ());
			base.DidFinishLaunching (notification);
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}
	}
}
