/*
 * Checks each call of the noobobjc binding against its effect on the native side. The test points
 * HOME at a fresh temporary folder, initialises the application and a key window, then calls the
 * methods in turn. It checks the group container path and folder, the window title, the folder
 * panel and its chosen path, and the event lines logged to the console. Null arguments must throw
 * ArgumentNullException with the parameter's name.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Xunit;

namespace noobobjc.Tests
{
    /// <summary>
    /// Job 23: each call through the binding reaches the replacement of the native class.
    /// </summary>
    public class binding_tests
    {
        [Fact]
        public void each_call_reaches_the_native_class()
        {
            string home = Directory.CreateTempSubdirectory("noobobjc_home_").FullName;
            // The container path asserted below is built from HOME, so this points it at the new
            // folder.
            Environment.SetEnvironmentVariable("HOME", home);
            NSApplication.Init();
            NSWindow window = new NSWindow(new CGRect(0, 0, 640, 480), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
            // The window is made key and shown so set_window has a window whose title it can
            // change.
            window.MakeKeyAndOrderFront(null);
            noobobjc native = new noobobjc();

            // The container path keeps the space in the group name and ends in a slash.
            Assert.Equal(home + "/Library/Group Containers/group.a b/", native.app_group_container(new NSString("group.a b")).ToString());
            Assert.True(Directory.Exists(home + "/Library/Group Containers/group.a b"));
            native.set_window(new NSString("FenleVia"));
            Assert.Equal("FenleVia", window.Title);

            // No folder is reported before a panel has chosen one.
            Assert.Null(native.get_open_folder_path_value());
            native.selectFileButtonAction();
            NSOpenPanel panel = NSOpenPanel.open_panels.Last();
            // The panel allows choosing a single directory only.
            Assert.True(panel.CanChooseDirectories && !panel.CanChooseFiles && !panel.AllowsMultipleSelection);
            panel.choose(home);
            // The chosen folder is returned with a trailing slash.
            Assert.Equal(home + "/", native.get_open_folder_path_value().ToString());

            StringWriter output = new StringWriter();
            // Console output is captured to read the event log lines.
            Console.SetOut(output);
            native.set_events();
            NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.KeyDown, 0, 12));
            NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.LeftMouseDown, NSEventModifierMask.CommandKeyMask));
            // Each event handled after set_events writes one line.
            Assert.Equal("noobobjc: key down 12\nnoobobjc: left mouse down\n", output.ToString());

            Assert.Equal("title", Assert.Throws<ArgumentNullException>(() => native.set_window(null)).ParamName);
            Assert.Equal("app_group_name", Assert.Throws<ArgumentNullException>(() => native.app_group_container(null)).ParamName);
            // A failed call leaves the title unchanged.
            Assert.Equal("FenleVia", window.Title);
        }
    }
}
