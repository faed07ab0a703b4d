// Replacement of the native Objective-C class noobobjc, which can't be had here: registered with
// the stand-in Objective-C runtime as "noobobjc", it does its work with the stand-in's Foundation
// and AppKit.
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace noobobjc_native
{
    public static class native_noobobjc
    {
        /// <summary>
        /// Each instance's folder chosen in its panel, null until one is chosen.
        /// </summary>
        static Dictionary<IntPtr, string> open_folder_paths = new Dictionary<IntPtr, string>();
        static bool registered;

        public static void register()
        {
            if (registered)
            {
                return;
            }
            registered = true;
            Runtime.register_class("noobobjc", "NSObject", new Dictionary<string, Func<IntPtr, IntPtr[], IntPtr>>
            {
                { "init", (self, args) =>
                    {
                        open_folder_paths[self] = null;
                        return self;
                    }
                },
                // The group's container, made on first use, as a path.
                { "app_group_container:", (self, args) =>
                    {
                        NSUrl container = NSFileManager.DefaultManager.GetContainerUrl((string)Runtime.value(args[0]));
                        NSFileManager.DefaultManager.CreateDirectory(container, true, null, out NSError error);
                        return new NSString(container.Path).Handle;
                    }
                },
                // A non-modal panel for one folder.
                { "selectFileButtonAction", (self, args) =>
                    {
                        NSOpenPanel panel = new NSOpenPanel { AllowsMultipleSelection = false, CanChooseDirectories = true, CanChooseFiles = false };
                        panel.Begin(result =>
                        {
                            if (result == 1)
                            {
                                open_folder_paths[self] = panel.Url.Path;
                            }
                        });
                        return IntPtr.Zero;
                    }
                },
                { "get_open_folder_path_value", (self, args) => open_folder_paths[self] == null ? IntPtr.Zero : new NSString(open_folder_paths[self]).Handle },
                // Local monitors that report each key press and left click and pass it on.
                { "set_events", (self, args) =>
                    {
                        NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, e =>
                        {
                            Console.WriteLine("noobobjc: key down " + e.KeyCode);
                            return e;
                        });
                        NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown, e =>
                        {
                            Console.WriteLine("noobobjc: left mouse down");
                            return e;
                        });
                        return IntPtr.Zero;
                    }
                },
                // The title of the application's main window.
                { "set_window:", (self, args) =>
                    {
                        NSWindow window = NSApplication.SharedApplication?.MainWindow;
                        if (window != null)
                        {
                            window.Title = (string)Runtime.value(args[0]);
                        }
                        return IntPtr.Zero;
                    }
                },
            });
        }
    }
}
