/*
 * Forwards key presses and left mouse clicks to the page's register_event, along with whether
 * Command was held. The monitors are local, so only events dispatched to this app are seen.
 */
using System.Timers;
using Foundation;
using Xamarin.Forms;
using AppKit;
using os_interface;
using CoreGraphics;

[assembly: Dependency(typeof(FenleVia.macOS.events))]
namespace FenleVia.macOS
{
    public class events : events_interface
    {
        // Enables "global" event handler in order to respond to HID control and key presses
        // as well as mouse movement and click.
        public events()
        {
        }

        /// <summary>
        /// Each call adds two more monitors and keeps no handle to remove them.
        /// </summary>
        public void set_events(MainPage page)
        {
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (e => {
                var cmd_press = false;
                if ((e.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
                {
                    cmd_press = true;
                }
                page.register_event(e.KeyCode, cmd_press, false);
                return e;
            }));
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown, (e => {
                var cmd_press = false;
                if ((e.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
                {
                    cmd_press = true;
                }
                // Clicks send key code 0 and true as the third argument, while key presses send
                // false.
                page.register_event(0, cmd_press, true);
                return e;
            }));
        }
    }
}
