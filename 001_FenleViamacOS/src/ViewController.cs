/*
 * A native view controller registered by name whose overrides only defer to NSViewController,
 * adding no behaviour of its own.
 */
using System;
using Foundation;
using AppKit;

namespace FenleVia.macOS
{
	[Register ("ViewController")]
	public class ViewController : NSViewController
	{
		/// <summary>
		/// Runtime constructor used when wrapping an existing native instance.
		/// </summary>
		public ViewController (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override NSObject RepresentedObject {
			get {
				return base.RepresentedObject;
			}
			set {
				base.RepresentedObject = value;
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
