/*
 * Drives the in-app file browser, opened from the TV folder picker, in the shared app. It lists
 * Desktop, highlights and opens a folder, goes back, and selects a folder so that its path fills
 * the folder entry. A second round checks that going back past the top of the file system stops at
 * the root listing.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// Job 20: the in-app file browser, in the shared app where no folder panel is registered.
    /// </summary>
    public class file_browser_tests
    {
        [Fact]
        public void the_file_browser_picks_a_folder_where_no_panel_is_registered()
        {
            app.run(async app =>
            {
                app.make("Desktop/notes.txt");
                // shows becomes home + "/Desktop/shows".
                string shows = app.make("Desktop/shows/tv/Alpha/a1.mkv").Replace("/tv/Alpha/a1.mkv", "");
                StackLayout content = app.get<StackLayout>("file_browser_content");
                // Each row is read as "name:type": folders show "Folder" and files their
                // extension, e.g. "notes.txt:txt".
                List<string> listed() => app.page.find(content, "StackLayout.file_browser_item").Select(i => app.get<Label>(i, "Label.file_name").Text + ":" + app.get<Label>(i, "Label.file_type").Text).ToList();
                app.tap("refresh_index");
                app.tap(app.get<Label>(app.get<StackLayout>("main_window"), "Label.tv_folder_picker"));
                await app.until(() => app.get<StackLayout>("file_browser").IsVisible && listed().Count == 2);
                Assert.Equal(new[] { "shows:Folder", "notes.txt:txt" }, listed());
                Assert.Equal("Desktop", app.get<Label>("browse_files_folder_name").Text);
                app.tap((View)content.Children[0]);
                // A single tap only highlights the row with this translucent white; the open
                // button then opens it.
                Assert.Equal(Color.FromRgba(255, 255, 255, 0.35), ((View)content.Children[0]).BackgroundColor);
                app.tap("file_browser_open_button");
                await app.until(() => listed().SequenceEqual(new[] { "tv:Folder" }));
                app.tap("file_browser_back_button");
                await app.until(() => listed().Count == 2);
                app.tap((View)content.Children[0]);
                app.tap("file_browser_open_button");
                await app.until(() => listed().SequenceEqual(new[] { "tv:Folder" }));
                // Select takes the folder now open (shows), not a highlighted child such as tv.
                app.tap("file_browser_select_button");
                await app.until(() => app.folder_entry().Text == shows && !app.get<StackLayout>("file_browser").IsVisible);

                // back from a folder right under the root lists the root
                app.tap(app.get<Label>(app.get<StackLayout>("main_window"), "Label.tv_folder_picker"));
                await app.until(() => app.get<StackLayout>("file_browser").IsVisible && listed().Count == 2);
                // One back tap per element of home split on '/'. For a home of
                // "/tmp/fenlevia_home_x" that is three taps, taking the browser from Desktop to
                // home, to tmp and then to the root.
                for (int depth = app.home.Split('/').Length; depth > 0; depth--)
                {
                    app.tap("file_browser_back_button");
                }
                Assert.Contains(app.home.Split('/')[1] + ":Folder", listed());
            });
        }
    }
}
