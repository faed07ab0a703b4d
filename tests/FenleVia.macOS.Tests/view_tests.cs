/*
 * Drives the app's screens as a user would, through the app helper. The tests tap named controls,
 * type, wait with until, and check both the visible widgets and the stored data through
 * app.page.data. They cover preferences and library sources, indexing, search, show settings,
 * schedules and their items, randomizing, playlists, tags, resetting playback, smart templates and
 * overlay messages. Most tests begin with app.index_library. Its results, as asserted here, are
 * Alpha with a1.mkv and a2.mp4, and Beta with b1.avi: two shows and three episodes. It returns the
 * TV folder path used as tv.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// Jobs 4 to 19 of the shared app, worked from the program's start as a user would.
    /// </summary>
    [Collection("app")]
    public class view_tests
    {
        [Fact]
        public void preferences_ask_before_a_new_folder_and_save_sources_at_once()
        {
            app.run(async app =>
            {
                app.make("tv/Alpha/a1.mkv");
                // Cutting the show folder and file name off the made path leaves the root of the
                // second library folder.
                string more = app.make("more/Gamma/g1.mkv").Replace("/Gamma/g1.mkv", "");
                StackLayout popup = app.get<StackLayout>("save_preferences_popup");
                // With nothing indexed, refresh_index opens the preferences panel, as the next
                // assertion checks.
                app.tap("refresh_index");
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.preferences").IsVisible);
                app.type(app.folder_entry(), app.home + "/tv");
                app.tap("preferences_save");
                // Saving a new main folder first asks for confirmation in the popup.
                await app.until(() => popup.IsVisible);
                app.tap("cancel_save_preferences");
                // Cancelling the confirmation also clears the folder entry, so the path is typed
                // again below.
                await app.until(() => !popup.IsVisible && app.folder_entry().Text == "");

                app.type(app.folder_entry(), app.home + "/tv");
                app.tap("preferences_save");
                // Confirming stores tv_shows_location and indexes only Alpha from that folder.
                app.tap("save_preferences_popup_button");
                await app.until(() => app.shows().SequenceEqual(new[] { "Alpha" }));
                Assert.Equal(app.home + "/tv", app.page.data.get_preferences()["tv_shows_location"]);

                app.tap("refresh_index");
                app.tap("add_library_source_button");
                StackLayout sources = app.get<StackLayout>("additional_file_pickers");
                app.type(app.get<Entry>(sources, "Entry.tv_folder_location"), more);
                // An extra source is saved without the popup. Its Gamma show brings the count to
                // two, and its folder becomes the only stored location.
                app.tap("preferences_save");
                await app.until(() => app.shows().Count == 2);
                Assert.False(popup.IsVisible);
                Assert.Equal(more, app.page.data.get_locations().Single()["location"]);

                app.tap("refresh_index");
                // The third child of the first source row is its remove control, so the row list
                // becomes empty.
                app.tap((View)app.page.children(sources.Children[0])[2]);
                Assert.Empty(sources.Children);
                app.tap("preferences_save");
                // Saving after removing a source brings the popup back.
                await app.until(() => popup.IsVisible);
                app.tap("cancel_save_preferences_2");
                await app.until(() => !popup.IsVisible);
                // Cancelling that popup keeps the stored location.
                Assert.Single(app.page.data.get_locations());
            });
        }

        [Fact]
        public void the_index_takes_video_files_skips_dot_folders_and_drops_missing_files()
        {
            app.run(async app =>
            {
                string tv = await app.index_library();
                Assert.Equal(new[] { "1 episodes", "2 episodes" }, app.texts(app.get<StackLayout>("files_container"), "Label.episode_count").OrderBy(t => t));
                // Deleting a1.mkv, adding an upper-case .MKV in a subfolder, and adding a folder
                // that does not exist tests three cases in one re-index.
                File.Delete(tv + "/Alpha/a1.mkv");
                app.make("tv/Alpha/extra/a3.MKV");
                app.tap("refresh_index");
                app.tap("add_library_source_button");
                app.type(app.get<Entry>(app.get<StackLayout>("additional_file_pickers"), "Entry.tv_folder_location"), app.home + "/missing");
                app.tap("preferences_save");
                // Alpha still counts two episodes (a2 plus the new a3), and the missing folder
                // gives the folder error message.
                await app.until(() => app.texts(app.get<StackLayout>("files_container"), "Label.episode_count").Contains("2 episodes") && app.get<Label>("message_content").Text == "TV Shows Folder location incorrect");
                // The stored paths show that the deleted file was dropped and that the subfolder
                // and upper-case extension were taken.
                Assert.Equal(new[] { tv + "/Alpha/a2.mp4", tv + "/Alpha/extra/a3.MKV" }, app.page.data.get_episodes(app.show_id("Alpha")).Select(e => e["path"]));
            });
        }

        [Fact]
        public void the_library_counts_shows_and_filters_by_name()
        {
            app.run(async app =>
            {
                // Before indexing, the app opens with the empty-library notice.
                Assert.True(app.get<StackLayout>("message").IsVisible);
                Assert.StartsWith("Your library is empty.", app.get<Label>("message_content").Text);
                await app.index_library();
                Assert.Equal("2 Shows 3 Episodes", app.get<Label>("library_count").Text);
                Entry search = app.get<Entry>("shows_search");
                // "ALP" finds Alpha, so the filter ignores case.
                search.Text = "ALP";
                await app.until(() => app.shows().SequenceEqual(new[] { "Alpha" }));
                search.Text = "nothing";
                await app.until(() => app.shows().Count == 0);
                // A blank search lists every show again.
                search.Text = " ";
                await app.until(() => app.shows().Count == 2);
            });
        }

        [Fact]
        public void show_settings_save_tags_decrease_and_the_last_played_episode()
        {
            app.run(async app =>
            {
                string tv = await app.index_library();
                string alpha = app.show_id("Alpha");
                StackLayout settings = app.get<StackLayout>("show_settings");
                // Picks Alpha's row by its name label, since row order is not relied on.
                StackLayout row = app.page.find(app.get<StackLayout>("files_container"), "StackLayout.show_li").Cast<StackLayout>().First(r => app.get<Label>(r, "Label.show_name").Text == "Alpha");
                app.tap(row);
                // Opening a show's settings also focuses the episode entry.
                await app.until(() => settings.IsVisible && app.get<Entry>("show_settings_entry").IsFocused);
                app.tap(app.page.find(app.get<StackLayout>("color_tags_container"), "Label").Cast<Label>().First(l => l.Text == "tag 3"));
                // A tag tap is stored at once as a JSON array, without pressing save.
                Assert.Equal("[\"tag 3\"]", app.page.data.get_show_tags(alpha)["tags"]);
                app.get<CheckBox>(settings, "CheckBox").IsChecked = true;
                // The checkbox sets decrease_frequency to "1" immediately.
                Assert.Equal("1", app.page.data.get_shows().First(s => s["id"] == alpha)["decrease_frequency"]);

                // saving with no episode chosen keeps the panel open
                app.type(app.get<Entry>("show_settings_entry"), "nothing", false);
                app.tap("save_show_settings");
                Assert.True(settings.IsVisible);
                // A partial path makes the typeahead offer the first matching file, a1.mkv.
                app.get<Entry>("show_settings_entry").Text = tv + "/Alpha/a";
                Assert.Equal(tv + "/Alpha/a1.mkv", app.get<Label>("show_settings_typeahead").Text);
                app.tap("save_show_settings");
                await app.until(() => !settings.IsVisible);
                // Saving records the chosen file, Alpha's first episode, as the last played.
                Assert.Equal(app.page.data.get_episodes(alpha)[0]["id"], app.page.data.last_played_episode(alpha)["episode_id"]);

                app.tap(row);
                await app.until(() => settings.IsVisible);
                // Reopening shows the stored tag marked with the selected class.
                Assert.Equal("tag 3", app.texts(app.get<StackLayout>("color_tags_container"), ".selected").Single());
                app.tap("reset_playback_history");
                // The history reset takes effect at once, before the panel is cancelled.
                Assert.Null(app.page.data.last_played_episode(alpha));
                app.tap("cancel_show_settings");
                await app.until(() => !settings.IsVisible);
            });
        }

        [Fact]
        public void schedules_are_made_opened_renamed_and_deleted()
        {
            app.run(async app =>
            {
                StackLayout dialog = app.get<StackLayout>("new_schedule_container"), sidebar = app.get<StackLayout>("schedules_sidebar");
                // Each schedule is created through the dialog. The loop waits for the name entry's
                // focus before typing and for the new title before going on.
                foreach (string name in new[] { "Week", "Weekend" })
                {
                    app.tap("new_schedule_button");
                    await app.until(() => dialog.IsVisible && app.get<Entry>("schedule_name").IsFocused);
                    app.get<Entry>("schedule_name").Text = name;
                    app.tap("create_schedule_button");
                    await app.until(() => app.get<Label>("schedule_title").Text == name && !dialog.IsVisible);
                }
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.schedule").IsVisible);
                // The sidebar lists the schedules in creation order.
                Assert.Equal(new[] { "Week", "Weekend" }, app.texts(sidebar, "Label"));

                app.tap(app.get<Label>(sidebar, "Label"), 2);
                await app.until(() => app.get<Label>("schedule_title").Text == "Week");
                // Right-clicking opens the dialog in edit mode. The name is filled in and the
                // smart-template box is disabled, so an edit cannot change the schedule's kind.
                app.right_click(app.get<Label>(sidebar, "Label"));
                Assert.True(dialog.IsVisible);
                Assert.Equal("Week", app.get<Entry>("schedule_name").Text);
                Assert.False(app.get<CheckBox>("checkbox_smart_template").IsEnabled);
                app.get<Entry>("schedule_name").Text = "Weekdays";
                app.tap("create_schedule_button");
                // Renaming keeps the schedule's place in the sidebar.
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Weekdays", "Weekend" }) && !dialog.IsVisible);

                app.tap("delete_schedule_button");
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Weekend" }));
                // Deleting the open schedule returns the main window to the library browser.
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.library_browser").IsVisible);

                // an edit that is cancelled, or closed with the overlay, leaves a new item free to be either kind
                app.right_click(app.get<Label>(sidebar, "Label"));
                app.tap("cancel_new_schedule");
                await app.until(() => !dialog.IsVisible);
                app.tap("new_schedule_button");
                // After a cancelled edit, a new item can again be made a smart template.
                Assert.True(app.get<CheckBox>("checkbox_smart_template").IsEnabled);
                app.right_click(app.get<Label>(sidebar, "Label"));
                app.tap("black_overlay");
                await app.until(() => !dialog.IsVisible);
                app.tap("new_schedule_button");
                app.get<Entry>("schedule_name").Text = "Month";
                app.tap("create_schedule_button");
                // Month is added beside Weekend rather than renaming it, which shows that closing
                // with the overlay also left edit mode.
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Weekend", "Month" }));
            });
        }

        [Fact]
        public void schedule_items_are_typed_saved_inserted_toggled_and_removed()
        {
            app.run(async app =>
            {
                await app.index_library();
                string schedule_id = await app.open_schedule("Week");
                StackLayout items = app.get<StackLayout>("schedule_items");
                // Looks up a row's entry afresh on each call, because rows are added and shifted
                // below.
                Entry entry(int row) => app.get<Entry>(items.Children[row], "Entry.schedule_entry");
                Assert.Single(items.Children);
                // Focusing the last, empty row appends another empty row.
                entry(0).Focus();
                Assert.Equal(2, items.Children.Count);
                entry(0).Text = "alp";
                // Typed text is capitalised, and the overlay suggests the matching show.
                Assert.Equal("Alp", entry(0).Text);
                Assert.Equal("Alpha", app.get<Label>(items.Children[0], "Label.schedule_typeahead_overlay").Text);
                entry(0).Unfocus();
                // Leaving the entry completes it to Alpha, and the running time shows one Alpha
                // slot of 0:24:08.
                await app.until(() => entry(0).Text == "Alpha" && app.get<Label>("schedule_running_time").Text == "0:24:08");

                app.type(entry(1), "be", false);
                // Pressing return completes "be" to Beta and appends a row. The total becomes
                // 0:48:16, twice 0:24:08.
                entry(1).SendCompleted();
                await app.until(() => entry(1).Text == "Beta");
                Assert.Equal(3, items.Children.Count);
                Assert.Equal("0:48:16", app.get<Label>("schedule_running_time").Text);

                // insert_after on row 0 puts an empty row at index 1 and moves Beta to index 2.
                app.tap(app.get<Label>(items.Children[0], "Label.insert_after"));
                Assert.Equal(4, items.Children.Count);
                Assert.Equal("", entry(1).Text);
                Assert.Equal("Beta", entry(2).Text);

                app.tap(app.get<Frame>(items.Children[0], ".toggle"));
                // After the toggle on the first row, the stored in_sequence values read "1" then
                // "0".
                Assert.Equal(new[] { "1", "0" }, app.page.data.get_schedule_items(schedule_id).Select(i => i["in_sequence"]));
                // The last child of a row's layout is its delete icon; here it is Beta's.
                View delete_icon = app.page.children(app.get<FlexLayout>(items.Children[2], "FlexLayout.schedule_item_layout")).Cast<View>().Last();
                app.tap(delete_icon);
                await app.until(() => !items.Children[2].IsVisible);
                // The deleted row is hidden rather than removed from the layout, and only Alpha
                // stays stored.
                Assert.Equal(new[] { app.show_id("Alpha") }, app.page.data.get_schedule_items(schedule_id).Select(i => i["show_id"]));
            });
        }

        [Fact]
        public void randomize_copies_a_schedule_or_fills_an_empty_one()
        {
            app.run(async app =>
            {
                await app.index_library();
                string schedule_id = await app.open_schedule("Week", "Alpha", "Beta", "Alpha");
                app.tap("randomize_schedule_button");
                // Randomizing a filled schedule makes a copy named "Week randomized". Its three
                // items plus a trailing empty row give four rows.
                await app.until(() => app.get<Label>("schedule_title").Text == "Week randomized" && app.get<StackLayout>("schedule_items").Children.Count == 4);
                // The shows are compared sorted because their order is random.
                Assert.Equal(new[] { "Alpha", "Alpha", "Beta" }, app.page.find(app.get<StackLayout>("schedule_items"), "Entry.schedule_entry").Cast<Entry>().Select(e => e.Text).Where(t => !string.IsNullOrEmpty(t)).OrderBy(t => t));

                string empty_id = await app.open_schedule("Empty");
                app.tap("randomize_schedule_button");
                // An empty schedule is filled in place with two items. The title stays "Empty",
                // and the list shows three rows counting the empty one.
                await app.until(() => app.page.data.get_schedule_items(empty_id).Count == 2 && app.get<StackLayout>("schedule_items").Children.Count == 3);
                Assert.Equal("Empty", app.get<Label>("schedule_title").Text);
            });
        }

        [Fact]
        public void a_schedule_becomes_an_m3u_playlist()
        {
            app.run(async app =>
            {
                string tv = await app.index_library();
                string schedule_id = await app.open_schedule("Week", "Alpha");
                // Marks the only item as random before the playlist is generated.
                app.page.data.set_item_random(app.page.data.get_schedule_items(schedule_id)[0]["id"], "1");
                app.tap("generate_schedule_button_prompt");
                await app.until(() => app.get<StackLayout>("generate_schedule_container").IsVisible);
                app.tap("generate_schedule_button");
                // The playlist is written to the group container under the schedule's name.
                string playlist = Path.Combine(app.page.group_container, "Week.m3u");
                await app.until(() => File.Exists(playlist) && !app.get<StackLayout>("black_overlay").IsVisible);
                // 1448 seconds is 24×60+8, the 0:24:08 shown as Alpha's running time; the
                // episode's path follows.
                Assert.Equal(new[] { "#EXTINF:1448,0", tv + "/Alpha/a1.mkv" }, File.ReadAllLines(playlist));
                // Generating the playlist adds one watch_log entry.
                Assert.Equal("1", app.page.data.query("SELECT COUNT(*) AS n FROM watch_log")[0]["n"]);
            });
        }

        [Fact]
        public void shows_not_in_the_open_schedule_are_listed()
        {
            app.run(async app =>
            {
                await app.index_library();
                await app.open_schedule("Week", "Alpha");
                app.tap("shows_not_in_schedule_button");
                await app.until(() => app.get<StackLayout>("black_overlay").IsVisible);
                Assert.True(app.get<StackLayout>("shows_not_in_container").IsVisible);
                Assert.False(app.get<StackLayout>("message").IsVisible);
                // Only Beta is listed, since Alpha is in the open schedule.
                Assert.Equal(new[] { "Beta" }, app.texts(app.get<StackLayout>("shows_container_not"), "Label"));
            });
        }

        [Fact]
        public void tags_are_generated_for_shows_without_tags()
        {
            app.run(async app =>
            {
                await app.index_library();
                // Beta is tagged first, so only Alpha lacks tags when they are generated.
                app.page.data.show_tags(app.show_id("Beta"), "[\"tag 4\"]");
                app.tap("refresh_index");
                app.tap("generate_tags_button");
                await app.until(() => app.get<Label>("message_content").Text == "Tags have been generated and assigned to 1 shows.");
                // The generated tag is stored with an underscore, while Beta keeps its own tag
                // unchanged.
                Assert.Equal("[\"tag_3\"]", app.page.data.get_show_tags(app.show_id("Alpha"))["tags"]);
                Assert.Equal("[\"tag 4\"]", app.page.data.get_show_tags(app.show_id("Beta"))["tags"]);
                // a notice hides by itself
                await app.until(() => !app.get<StackLayout>("message").IsVisible);
            });
        }

        [Fact]
        public void all_playback_history_is_reset()
        {
            app.run(async app =>
            {
                await app.index_library();
                app.page.data.set_last_played_show(app.page.data.get_episodes(app.show_id("Alpha"))[0]["id"]);
                app.page.data.set_last_played_show(app.page.data.get_episodes(app.show_id("Beta"))[0]["id"]);
                app.tap("refresh_index");
                // Both last-played entries were set beforehand, so this reset has two rows to
                // clear.
                app.tap("reset_all_playback_button");
                await app.until(() => app.get<Label>("message_content").Text == "Playback history has been reset.");
                // After the reset watch_log is empty.
                Assert.Equal("0", app.page.data.query("SELECT COUNT(*) AS n FROM watch_log")[0]["n"]);
            });
        }

        [Fact]
        public void smart_templates_and_their_schemes_and_sources_are_edited()
        {
            app.run(async app =>
            {
                StackLayout schemes = app.get<StackLayout>("smart_template_color_schemes_container"), sources = app.get<StackLayout>("smart_template_sources_container");
                StackLayout sidebar = app.get<StackLayout>("smart_templates_sidebar");
                app.tap("new_schedule_button");
                app.get<Entry>("schedule_name").Text = "Mix";
                // Ticking the box before creating makes a smart template instead of a schedule.
                app.get<CheckBox>("checkbox_smart_template").IsChecked = true;
                app.tap("create_schedule_button");
                await app.until(() => app.get<Label>("smart_template_title").Text == "Mix" && app.texts(sidebar, "Label").Count == 1);
                string template_id = app.page.data.get_smart_templates()[0]["id"];
                // Reads the schemes back from storage on each call, so each assertion sees the
                // current stored state.
                List<Dictionary<string, string>> stored() => app.page.data.get_smart_template(template_id).smart_template_color_schemes;
                // A new template starts with ten schemes. Labels show "tag 0" with a space, while
                // stored values use an underscore, as in tag_1.
                Assert.Equal(10, schemes.Children.Count);
                Assert.Equal("tag 0", app.get<Label>(schemes.Children[0], "Label.tag_a").Text);

                // a new frequency keeps the scheme's tags
                app.get<Entry>(schemes.Children[1], "Entry").Text = "3";
                Assert.Equal(new[] { "tag_1", "tag_2", "3" }, new[] { stored()[1]["tag_a"], stored()[1]["tag_b"], stored()[1]["frequency"] });
                app.get<Entry>(schemes.Children[1], "Entry").Text = "x";
                // Text that is not a number is rejected and the entry is emptied.
                Assert.Equal("", app.get<Entry>(schemes.Children[1], "Entry").Text);
                app.tap(app.get<Label>(schemes.Children[0], "Label.tag_b"));
                // Tapping tag_b and then the sixth picker colour stores tag_5 and relabels the
                // scheme.
                app.tap((View)app.get<StackLayout>("color_picker").Children[5]);
                Assert.Equal(new[] { "tag_0", "tag_5" }, new[] { stored()[0]["tag_a"], stored()[0]["tag_b"] });
                Assert.Equal("tag 5", app.get<Label>(schemes.Children[0], "Label.tag_b").Text);
                // recolouring a scheme whose frequency entry was emptied keeps the stored frequency
                app.tap(app.get<Label>(schemes.Children[1], "Label.tag_a"));
                app.tap((View)app.get<StackLayout>("color_picker").Children[4]);
                // The stored frequency stays "3", though its entry now shows nothing.
                Assert.Equal(new[] { "tag_4", "tag_2", "3" }, new[] { stored()[1]["tag_a"], stored()[1]["tag_b"], stored()[1]["frequency"] });

                app.tap("add_color_scheme_button");
                Assert.Equal(11, stored().Count);
                // Removing the new eleventh scheme brings both the rows and the store back to ten.
                app.tap((View)app.get<StackLayout>(schemes.Children[10], "StackLayout.delete_button_container").Children[0]);
                Assert.Equal(10, schemes.Children.Count);
                Assert.Equal(10, stored().Count);

                await app.until(() => sources.Children.Count == 1);
                ((Picker)sources.Children[0]).SelectedIndex = 0;
                // Choosing the first source is stored at once as a JSON array.
                Assert.Equal("[\"0\"]", app.page.data.get_smart_template(template_id).smart_template_values["sources"]);
                app.tap("add_smart_template_source_button");
                await app.until(() => sources.Children.Count == 2);
                app.tap("clear_smart_template_sources_button");
                // Clearing the sources stores an empty array.
                Assert.Equal("[]", app.page.data.get_smart_template(template_id).smart_template_values["sources"]);

                app.tap("tv_shows_button");
                // The template is reopened from the sidebar after leaving to the TV shows view.
                app.tap(app.get<Label>(sidebar, "Label"), 2);
                await app.until(() => app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.smart_template_container").IsVisible);
                app.right_click(app.get<Label>(sidebar, "Label"));
                // The edit dialog keeps the smart-template box checked.
                Assert.True(app.get<CheckBox>("checkbox_smart_template").IsChecked);
                app.get<Entry>("schedule_name").Text = "Mix 2";
                app.tap("create_schedule_button");
                // Renaming replaces the sidebar entry.
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Mix 2" }));
                app.tap(app.get<Label>(sidebar, "Label"), 2);
                app.tap("delete_smart_template_button");
                await app.until(() => app.texts(sidebar, "Label").Count == 0);
                // Deleting removes the template from both the sidebar and the store.
                Assert.Empty(app.page.data.get_smart_templates());
            });
        }

        [Fact]
        public void a_smart_template_generates_a_schedule_and_a_playlist()
        {
            app.run(async app =>
            {
                string tv = await app.index_library();
                // Each show gets five different tags, so together they cover tag 0 to tag 9.
                app.page.data.show_tags(app.show_id("Alpha"), "[\"tag 0\",\"tag 1\",\"tag 2\",\"tag 3\",\"tag 4\"]");
                app.page.data.show_tags(app.show_id("Beta"), "[\"tag 5\",\"tag 6\",\"tag 7\",\"tag 8\",\"tag 9\"]");
                app.tap("new_schedule_button");
                app.get<Entry>("schedule_name").Text = "Mix";
                app.get<CheckBox>("checkbox_smart_template").IsChecked = true;
                app.tap("create_schedule_button");
                await app.until(() => app.get<Label>("smart_template_title").Text == "Mix");

                app.get<CheckBox>("limit_repeations_checkbox").IsChecked = true;
                app.tap("generate_playlist_smart_template_button");
                string playlist = Path.Combine(app.page.group_container, "Mix.m3u");
                await app.until(() => File.Exists(playlist));
                string[] lines = File.ReadAllLines(playlist);
                // each of the 100 slots gets an episode, though a show has fewer
                Assert.Equal(200, lines.Length);
                // Odd lines hold paths, and with the folder prefix removed every one of the three
                // episodes appears.
                Assert.Equal(new[] { "/Alpha/a1.mkv", "/Alpha/a2.mp4", "/Beta/b1.avi" }, lines.Where((l, i) => i % 2 == 1).Select(l => l.Substring(tv.Length)).Distinct().OrderBy(l => l));

                app.tap("generate_smart_template_schedule_button");
                // 101 rows are the 100 generated items plus the trailing empty row.
                await app.until(() => app.get<Label>("schedule_title").Text == "Generated from smart template" && app.get<StackLayout>("schedule_items").Children.Count == 101);
            });
        }

        [Fact]
        public void a_schedule_gives_a_smart_template_of_neighbouring_tag_pairs()
        {
            app.run(async app =>
            {
                await app.index_library();
                app.page.data.show_tags(app.show_id("Alpha"), "[\"tag 1\"]");
                app.page.data.show_tags(app.show_id("Beta"), "[\"tag 2\"]");
                // Alpha, Beta, Alpha gives two neighbouring pairs, and both join tag 1 with tag 2.
                await app.open_schedule("Week", "Alpha", "Beta", "Alpha");
                app.tap("generate_smart_template_button");
                await app.until(() => app.get<Label>("smart_template_title").Text == "Generated from Week");
                StackLayout scheme = (StackLayout)Assert.Single(app.get<StackLayout>("smart_template_color_schemes_container").Children);
                // One scheme holds that pair with frequency 2, the number of neighbouring pairs.
                Assert.Equal(new[] { "tag 1", "tag 2", "2" }, new[] { app.get<Label>(scheme, "Label.tag_a").Text, app.get<Label>(scheme, "Label.tag_b").Text, app.get<Entry>(scheme, "Entry").Text });
                await app.until(() => app.get<StackLayout>("smart_template_sources_container").Children.Count == 1);
                // The source picker is set to the schedule the template came from.
                Assert.Equal("Week", ((Picker)app.get<StackLayout>("smart_template_sources_container").Children[0]).SelectedItem);
            });
        }

        [Fact]
        public void a_message_closes_with_a_tap_on_the_overlay()
        {
            app.run(async app =>
            {
                // The startup notice is shown on the overlay.
                await app.until(() => app.get<StackLayout>("message").IsVisible);
                app.tap("black_overlay");
                await app.until(() => !app.get<StackLayout>("black_overlay").IsVisible);
                // Closing with the overlay hides every panel on it, not only the message.
                Assert.All(app.get<StackLayout>("black_overlay").Children, panel => Assert.False(panel.IsVisible));
                app.page.error_message("Oops");
                // error_message shows the overlay and the message together.
                await app.until(() => app.get<StackLayout>("black_overlay").IsVisible && app.get<StackLayout>("message").IsVisible);
                Assert.Equal("Oops", app.get<Label>("message_content").Text);
            });
        }
    }
}
