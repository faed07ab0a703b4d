/*
 * Initialises the application and opens a titled 640 by 480 window first, and its Title is printed
 * after set_window. The noobobjc calls then run in order. The folder panel that
 * selectFileButtonAction opens is answered with the container path before the chosen folder is
 * read.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

// Makes a noobobjc and calls each of its methods, printing what comes back.
NSApplication.Init();
NSWindow window = new NSWindow(new CGRect(0, 0, 640, 480), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
window.MakeKeyAndOrderFront(null);

noobobjc.noobobjc native = new noobobjc.noobobjc();
string container = native.app_group_container(new NSString("group.noob.player")).ToString();
Console.WriteLine("app_group_container: " + container);
native.set_window(new NSString("FenleVia"));
Console.WriteLine("set_window: the main window's title is " + window.Title);
native.set_events();
Console.WriteLine("set_events: a key press and a click sent to the application:");
NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.KeyDown, NSEventModifierMask.CommandKeyMask, 55));
NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.LeftMouseDown, 0));
native.selectFileButtonAction();
Console.WriteLine("selectFileButtonAction: " + NSOpenPanel.open_panels.Count + " folder panel open, answered with the group container");
// Last() takes the most recently opened panel, and it is answered here before
// get_open_folder_path_value reads the result.
NSOpenPanel.open_panels.Last().choose(container);
Console.WriteLine("get_open_folder_path_value: " + native.get_open_folder_path_value());
