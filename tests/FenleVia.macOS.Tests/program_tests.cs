/*
 * Drives the macOS program: the first window, the group container and the layout after start, and
 * the folder panel whose choice is saved as a bookmark and read again after a restart. It also
 * checks double taps on the schedule sidebar with and without Command held. open_panel taps the
 * folder picker and takes the newest panel from NSOpenPanel.open_panels under that list's lock.
 */
using System.IO;
using System.Linq;
using AppKit;
using FenleVia.macOS;
using os_interface;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// Jobs 1 to 3: the program's start, its folder panel and its key and mouse events.
    /// </summary>
    [Collection("app")]
    public class program_tests
    {
        [Fact]
        public void the_program_starts_with_its_window_database_and_library()
        {
            app.run(async app =>
            {
                NSWindow window = NSApplication.SharedApplication.MainWindow;
                Assert.True(window.IsVisible);
                Assert.Equal("FenleVia", window.Title);
                Assert.Equal((1024.0, 768.0), (window.Frame.Width, window.Frame.Height));
                // The group container lies under the temporary HOME, holds the database file
                // "FenleVia", and page.group_container ends in "/".
                string container = app.home + "/Library/Group Containers/group.noob.player";
                Assert.Equal(container + "/", app.page.group_container);
                Assert.True(File.Exists(container + "/FenleVia"));
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.library_browser").IsVisible);
                // main_window is placed 300 units from the left and 724 wide. Its height of 1 is
                // proportional, so it fills the full height.
                Assert.Equal(new Rectangle(300, 0, 724, 1), AbsoluteLayout.GetLayoutBounds(app.get<StackLayout>("main_window")));
                Assert.Equal(AbsoluteLayoutFlags.HeightProportional, AbsoluteLayout.GetLayoutFlags(app.get<StackLayout>("main_window")));
            });
        }

        static NSOpenPanel open_panel(app app)
        {
            app.tap(app.get<Label>(app.get<StackLayout>("main_window"), "Label.tv_folder_picker"));
            lock (NSOpenPanel.open_panels)
            {
                return NSOpenPanel.open_panels.Last();
            }
        }

        [Fact]
        public void the_folder_panel_choice_is_bookmarked_and_loaded_on_the_next_start()
        {
            // start and stop are called directly, because both starts must share the same app and
            // home folder.
            app app = new app();
            string shows = app.make("My Shows/");
            app.start();
            app.on_main(async app =>
            {
                NSOpenPanel panel = open_panel(app);
                Assert.True(panel.CanChooseDirectories && !panel.CanChooseFiles && !panel.AllowsMultipleSelection);
                panel.choose(shows);
                await app.until(() => app.folder_entry().Text == shows + "/");
                // The saved URL percent-encodes the space in the path as %20.
                Assert.Contains("My%20Shows", File.ReadAllText(app.page.group_container + "tv_location_url"));
                Assert.True(File.Exists(app.page.group_container + "tv_location_data"));
                // Cancelling a later panel clears the entry.
                open_panel(app).cancel();
                await app.until(() => app.folder_entry().Text == "");
            });
            app.stop();
            app.start();
            app.on_main(async app =>
            {
                ((directory)DependencyService.Get<directory_interface>()).store(app.page.group_container + "copy");
                // Storing again under "copy" yields the same url and data files, which shows the
                // bookmark saved before the restart was read back at start.
                Assert.Equal(File.ReadAllText(app.page.group_container + "tv_location_url"), File.ReadAllText(app.page.group_container + "copy_url"));
                Assert.Equal(File.ReadAllText(app.page.group_container + "tv_location_data"), File.ReadAllText(app.page.group_container + "copy_data"));
            });
            app.stop();
        }

        [Fact]
        public void command_with_a_double_tap_duplicates_a_schedule()
        {
            app.run(async app =>
            {
                app.page.data.schedule("Week");
                await app.page.get_schedules();
                StackLayout sidebar = app.get<StackLayout>("schedules_sidebar");
                // With Command down at the mouse press, the double tap copies Week instead of
                // opening it, and the schedule view stays hidden.
                NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.LeftMouseDown, NSEventModifierMask.CommandKeyMask));
                app.tap(app.get<Label>(sidebar, "Label"), 2);
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Week", "Week" }));
                Assert.False(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.schedule").IsVisible);

                NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.KeyDown, NSEventModifierMask.CommandKeyMask, 55));
                NSApplication.SharedApplication.SendEvent(new NSEvent(NSEventType.KeyDown, 0, 0));
                // After these key events, the same double tap opens the schedule and adds no copy,
                // so there are still two schedules.
                app.tap(app.get<Label>(sidebar, "Label"), 2);
                await app.until(() => app.get<Label>("schedule_title").Text == "Week");
                Assert.Equal(2, app.page.data.get_schedules().Count);
            });
        }
    }
}
