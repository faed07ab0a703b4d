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
    /// Jobs 4 to 20 of the shared app, worked from its start as a user would.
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
                string more = app.make("more/Gamma/g1.mkv").Replace("/Gamma/g1.mkv", "");
                StackLayout popup = app.get<StackLayout>("save_preferences_popup");
                app.tap("refresh_index");
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.preferences").IsVisible);
                app.type(app.folder_entry(), app.home + "/tv");
                app.tap("preferences_save");
                await app.until(() => popup.IsVisible);
                app.tap("cancel_save_preferences");
                await app.until(() => !popup.IsVisible && app.folder_entry().Text == "");

                app.type(app.folder_entry(), app.home + "/tv");
                app.tap("preferences_save");
                app.tap("save_preferences_popup_button");
                await app.until(() => app.shows().SequenceEqual(new[] { "Alpha" }));
                Assert.Equal(app.home + "/tv", app.page.data.get_preferences()["tv_shows_location"]);

                app.tap("refresh_index");
                app.tap("add_library_source_button");
                StackLayout sources = app.get<StackLayout>("additional_file_pickers");
                app.type(app.get<Entry>(sources, "Entry.tv_folder_location"), more);
                app.tap("preferences_save");
                await app.until(() => app.shows().Count == 2);
                Assert.False(popup.IsVisible);
                Assert.Equal(more, app.page.data.get_locations().Single()["location"]);

                app.tap("refresh_index");
                app.tap((View)app.page.children(sources.Children[0])[2]);
                Assert.Empty(sources.Children);
                app.tap("preferences_save");
                await app.until(() => popup.IsVisible);
                app.tap("cancel_save_preferences_2");
                await app.until(() => !popup.IsVisible);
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
                File.Delete(tv + "/Alpha/a1.mkv");
                app.make("tv/Alpha/extra/a3.MKV");
                app.tap("refresh_index");
                app.tap("add_library_source_button");
                app.type(app.get<Entry>(app.get<StackLayout>("additional_file_pickers"), "Entry.tv_folder_location"), app.home + "/missing");
                app.tap("preferences_save");
                await app.until(() => app.texts(app.get<StackLayout>("files_container"), "Label.episode_count").Contains("2 episodes") && app.get<Label>("message_content").Text == "TV Shows Folder location incorrect");
                Assert.Equal(new[] { tv + "/Alpha/a2.mp4", tv + "/Alpha/extra/a3.MKV" }, app.page.data.get_episodes(app.show_id("Alpha")).Select(e => e["path"]));
            });
        }

        [Fact]
        public void the_library_counts_shows_and_filters_by_name()
        {
            app.run(async app =>
            {
                Assert.True(app.get<StackLayout>("message").IsVisible);
                Assert.StartsWith("Your library is empty.", app.get<Label>("message_content").Text);
                await app.index_library();
                Assert.Equal("2 Shows 3 Episodes", app.get<Label>("library_count").Text);
                Entry search = app.get<Entry>("shows_search");
                search.Text = "ALP";
                await app.until(() => app.shows().SequenceEqual(new[] { "Alpha" }));
                search.Text = "nothing";
                await app.until(() => app.shows().Count == 0);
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
                StackLayout row = app.page.find(app.get<StackLayout>("files_container"), "StackLayout.show_li").Cast<StackLayout>().First(r => app.get<Label>(r, "Label.show_name").Text == "Alpha");
                app.tap(row);
                await app.until(() => settings.IsVisible && app.get<Entry>("show_settings_entry").IsFocused);
                app.tap(app.page.find(app.get<StackLayout>("color_tags_container"), "Label").Cast<Label>().First(l => l.Text == "tag 3"));
                Assert.Equal("[\"tag 3\"]", app.page.data.get_show_tags(alpha)["tags"]);
                app.get<CheckBox>(settings, "CheckBox").IsChecked = true;
                Assert.Equal("1", app.page.data.get_shows().First(s => s["id"] == alpha)["decrease_frequency"]);

                // saving with no episode chosen keeps the panel open
                app.type(app.get<Entry>("show_settings_entry"), "nothing", false);
                app.tap("save_show_settings");
                Assert.True(settings.IsVisible);
                app.get<Entry>("show_settings_entry").Text = tv + "/Alpha/a";
                Assert.Equal(tv + "/Alpha/a1.mkv", app.get<Label>("show_settings_typeahead").Text);
                app.tap("save_show_settings");
                await app.until(() => !settings.IsVisible);
                Assert.Equal(app.page.data.get_episodes(alpha)[0]["id"], app.page.data.last_played_episode(alpha)["episode_id"]);

                app.tap(row);
                await app.until(() => settings.IsVisible);
                Assert.Equal("tag 3", app.texts(app.get<StackLayout>("color_tags_container"), ".selected").Single());
                app.tap("reset_playback_history");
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
                foreach (string name in new[] { "Week", "Weekend" })
                {
                    app.tap("new_schedule_button");
                    await app.until(() => dialog.IsVisible && app.get<Entry>("schedule_name").IsFocused);
                    app.get<Entry>("schedule_name").Text = name;
                    app.tap("create_schedule_button");
                    await app.until(() => app.get<Label>("schedule_title").Text == name && !dialog.IsVisible);
                }
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.schedule").IsVisible);
                Assert.Equal(new[] { "Week", "Weekend" }, app.texts(sidebar, "Label"));

                app.tap(app.get<Label>(sidebar, "Label"), 2);
                await app.until(() => app.get<Label>("schedule_title").Text == "Week");
                app.right_click(app.get<Label>(sidebar, "Label"));
                Assert.True(dialog.IsVisible);
                Assert.Equal("Week", app.get<Entry>("schedule_name").Text);
                Assert.False(app.get<CheckBox>("checkbox_smart_template").IsEnabled);
                app.get<Entry>("schedule_name").Text = "Weekdays";
                app.tap("create_schedule_button");
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Weekdays", "Weekend" }) && !dialog.IsVisible);

                app.tap("delete_schedule_button");
                await app.until(() => app.texts(sidebar, "Label").SequenceEqual(new[] { "Weekend" }));
                Assert.True(app.get<StackLayout>(app.get<StackLayout>("main_window"), "StackLayout.library_browser").IsVisible);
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
                Entry entry(int row) => app.get<Entry>(items.Children[row], "Entry.schedule_entry");
                Assert.Single(items.Children);
                entry(0).Focus();
                Assert.Equal(2, items.Children.Count);
                entry(0).Text = "alp";
                Assert.Equal("Alp", entry(0).Text);
                Assert.Equal("Alpha", app.get<Label>(items.Children[0], "Label.schedule_typeahead_overlay").Text);
                entry(0).Unfocus();
                await app.until(() => entry(0).Text == "Alpha" && app.get<Label>("schedule_running_time").Text == "0:24:08");

                app.type(entry(1), "be", false);
                entry(1).SendCompleted();
                await app.until(() => entry(1).Text == "Beta");
                Assert.Equal(3, items.Children.Count);
                Assert.Equal("0:48:16", app.get<Label>("schedule_running_time").Text);

                app.tap(app.get<Label>(items.Children[0], "Label.insert_after"));
                Assert.Equal(4, items.Children.Count);
                Assert.Equal("", entry(1).Text);
                Assert.Equal("Beta", entry(2).Text);

                app.tap(app.get<Frame>(items.Children[0], ".toggle"));
                Assert.Equal(new[] { "1", "0" }, app.page.data.get_schedule_items(schedule_id).Select(i => i["in_sequence"]));
                View delete_icon = app.page.children(app.get<FlexLayout>(items.Children[2], "FlexLayout.schedule_item_layout")).Cast<View>().Last();
                app.tap(delete_icon);
                await app.until(() => !items.Children[2].IsVisible);
                Assert.Equal(new[] { app.show_id("Alpha") }, app.page.data.get_schedule_items(schedule_id).Select(i => i["show_id"]));
            });
        }
    }
}
