/*
 * Entry point that starts AppKit with AppDelegate in charge.
 */
using System;
using Foundation;
using AppKit;
using os_interface;
using CoreGraphics;
using ObjCRuntime;
using Xamarin.Forms.Platform.MacOS;
using Xamarin.Forms;

namespace FenleVia.macOS
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			// The delegate is set before Main so that launch callbacks reach it.
			NSApplication.SharedApplication.Delegate = new AppDelegate();
			NSApplication.Main(args);
		}
	}
}
