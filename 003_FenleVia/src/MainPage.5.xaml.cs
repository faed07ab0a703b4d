/*
 * The constructor finds the group container, from the platform directory service when one is
 * registered or else from the user's ApplicationData folder, and opens the database and the
 * persisted random generator there. It then reloads a stored folder bookmark and wires each panel
 * before the sign-in handler and the update check. A folder is chosen either through the platform
 * panel, which is polled until it answers, or through the in-app file browser, whose select button
 * completes a TaskCompletionSource that the picker awaits. Schedules and smart templates become
 * playlist text that write_playlist saves in the container. register_event keeps only the Command
 * key state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using os_interface;

namespace FenleVia
{
    public partial class MainPage : base_page
    {
        AbsoluteLayout body_wrap;
        StackLayout content;
        StackLayout sidebar_wrap;
        Label tv_shows_button;
        Label movies_button;
        StackLayout schedules_sidebar;
        StackLayout smart_templates_sidebar;
        AbsoluteLayout new_schedule_button;
        StackLayout loading;
        Label loading_spinner;
        StackLayout main_window;
        Label shows_header;
        Entry shows_search;
        ScrollView files_container_scrollview;
        StackLayout files_container;
        Label refresh_index;
        Label library_count;
        StackLayout additional_file_pickers;
        StackLayout add_library_source_button;
        Label preferences_save;
        StackLayout generate_tags_button;
        StackLayout reset_all_playback_button;
        Label schedule_title;
        StackLayout generate_smart_template_button;
        StackLayout schedule_items;
        StackLayout delete_schedule_button;
        Label generate_schedule_button_prompt;
        Label schedule_running_time;
        Label smart_template_title;
        CheckBox limit_repeations_checkbox;
        StackLayout smart_template_sources_container;
        StackLayout sources_controls;
        StackLayout add_smart_template_source_button;
        StackLayout clear_smart_template_sources_button;
        StackLayout smart_template_color_schemes_container;
        StackLayout color_picker;
        StackLayout smart_template_controls;
        StackLayout add_color_scheme_button;
        StackLayout delete_smart_template_button;
        StackLayout smart_template_controls_generate;
        StackLayout generate_smart_template_schedule_button;
        StackLayout generate_playlist_smart_template_button;
        StackLayout black_overlay;
        StackLayout login_window;
        Entry username;
        Entry password;
        Label sign_in_button;
        StackLayout new_schedule_container;
        Label cancel_new_schedule;
        Entry schedule_name;
        CheckBox checkbox_smart_template;
        Label create_schedule_button;
        StackLayout generate_schedule_container;
        Label cancel_generate_schedule;
        Picker schedule_iterations;
        Label generate_schedule_button;
        StackLayout save_preferences_popup;
        Label cancel_save_preferences;
        Label save_preferences_popup_button;
        Label cancel_save_preferences_2;
        StackLayout message;
        Label message_content;
        StackLayout show_settings;
        Label show_settings_typeahead;
        Entry show_settings_entry;
        Label reset_playback_history;
        StackLayout color_tags_container;
        Label save_show_settings;
        Label cancel_show_settings;
        StackLayout templates;
        StackLayout file_browser;
        Label browse_files_folder_name;
        Label file_browser_back_icon;
        Label file_browser_back_button;
        Label file_browser_open_button;
        Label file_browser_select_button;
        StackLayout file_browser_content;
        StackLayout shows_not_in_container;
        StackLayout shows_container_not;

        public local_data_instance data;
        public action action;
        public NumRand.random random;
        /// <summary>
        /// The folder the database, the random state, bookmarks and playlists live in.
        /// </summary>
        public string group_container;
        string show_id;
        List<Dictionary<string, string>> episodes = new List<Dictionary<string, string>>();
        List<Dictionary<string, string>> schedules;
        List<string> schedules_values = new List<string>();
        List<string> library_sources = new List<string>();
        string current_schedule_id;
        string current_schedule_name;
        string current_smart_template;
        smart_template current_smart_template_object;
        string currently_editing_schedule;
        StackLayout schedule_item_template;
        CheckBox decrease_toggle;
        Label selected_tag;
        Dictionary<string, List<Color>> color_tags_color_values;
        Dictionary<string, Func<bool>> color_tags_callbacks = new Dictionary<string, Func<bool>>();
        int text_changed_count = 0;
        /// <summary>
        /// Set by register_event on each reported key press or left click, and false until the
        /// first one arrives.
        /// </summary>
        bool command_key_down = false;
        bool login_window_displayed = false;
        char file_delimiter = Path.DirectorySeparatorChar;
        string current_file_browser_path;
        string file_browser_last_path;
        string selected_file_item_path;
        Color browse_file_item_color = Color.Transparent;

        /// <summary>
        /// Created only by folder_picker when the in-app browser is used, and completed by the
        /// select button with selected_file_item_path. It is null until the first such pick.
        /// </summary>
        TaskCompletionSource<string> file_browser_choice;

        public MainPage()
        {
            // XamlC's compiled tree is not built, so the XAML is loaded at run time.
            __InitComponentRuntime();
            directory_interface directory = DependencyService.Get<directory_interface>();
            // A registered directory service supplies the container. Otherwise the ApplicationData
            // folder is used, and the Create option makes it if it is missing.
            group_container = directory != null ? directory.app_group_container() : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            if (group_container.StartsWith("file://"))
            {
                group_container = group_container.Substring("file://".Length);
            }
            // The database is opened before the generator exists, so set_random hands the
            // generator over afterwards. Both live in the container, and the generator's state is
            // kept in a file named random.
            data = new local_data_instance(group_container, this);
            random = new NumRand.random(Path.Combine(group_container, "random"));
            data.set_random(random);
            // load runs only when a file named tv_location_url exists in the container. The path
            // passed to load is the one without the _url suffix.
            if (directory != null && File.Exists(Path.Combine(group_container, "tv_location") + "_url"))
            {
                directory.load(Path.Combine(group_container, "tv_location"));
            }
            generate_color_tags();
            init_schedule();
            init_library();
            init_preferences();
            init_show_settings();
            init_file_browser();
            action = new action();
            action.set_page(this);
            tapped(sign_in_button, async (s, e) =>
            {
                // login yields the string "-1" on failure. Any other answer closes the login
                // window and also hides the message that error_message shows before the login
                // window.
                if (await action.login(username.Text, password.Text) != "-1")
                {
                    await remove_login_window();
                    this.message.IsVisible = false;
                }
            });
            new updates(action, this).get_updates();
            events_interface events = DependencyService.Get<events_interface>();
            // Without a platform events service, nothing in this class calls register_event, so
            // command_key_down stays false.
            if (events != null)
            {
                events.set_events(this);
            }
        }

        /// <summary>
        /// The in-app file browser answers folder_picker where no folder panel is registered.
        /// </summary>
        void init_file_browser()
        {
            // The back icon and the back button share one handler.
            tapped(file_browser_back_button, (s, e) => file_browser_back());
            tapped(file_browser_back_icon, (s, e) => file_browser_back());
            // Open descends into the highlighted item, while select, below, ends the pick with
            // that item.
            tapped(file_browser_open_button, async (s, e) => await browse(selected_file_item_path));
            tapped(file_browser_select_button, async (s, e) =>
            {
                // The browser is hidden before the result is set, so the waiting folder_picker
                // resumes with the browser already gone. ?. covers a tap when no pick was ever
                // started, and TrySetResult ignores any tap after the first.
                await hide_file_browser();
                file_browser_choice?.TrySetResult(selected_file_item_path);
            });
        }

        void write_playlist(string playlist)
        {
            // The file is named after the open schedule, even for smart-template playlists, and an
            // existing file of that name is overwritten.
            File.WriteAllText(Path.Combine(group_container, current_schedule_name + ".m3u"), playlist);
        }

        /// <summary>
        /// A playlist of episodes from the open smart template.
        /// </summary>
        async void generate_playlist_smart_template_on_click(object s, EventArgs e)
        {
            // A tag sequence is generated first and turned into episode ids, with the repetition
            // checkbox passed through. data.generate_schedule then makes the playlist text from
            // those ids.
            smart_template_sequence smart_template_sequence = new smart_template_sequence(data, current_smart_template, random, null, this);
            List<string> episode_ids = await smart_template_sequence.generate_playlist(smart_template_sequence.generate_tag_sequence(100, null), limit_repeations_checkbox.IsChecked);
            write_playlist(data.generate_schedule(episode_ids));
        }

        /// <summary>
        /// A playlist gives each entry 1448 seconds (#EXTINF:1448).
        /// </summary>
        public void calculate_running_time(int count)
        {
            // TotalHours is cast rather than Hours, so the hours don't wrap at 24. For example,
            // count 5 gives 7240 s, shown as "2:00:40", and count 100 gives 144800 s, shown as
            // "40:13:20".
            TimeSpan running_time = TimeSpan.FromSeconds(count * 1448);
            schedule_running_time.Text = (int)running_time.TotalHours + ":" + running_time.Minutes.ToString("00") + ":" + running_time.Seconds.ToString("00");
        }

        /// <summary>
        /// Writes the open schedule's playlist as "<name>.m3u" beside the database.
        /// </summary>
        public async Task<bool> generate_schedule()
        {
            // SelectedItem is null when no iteration count is picked, and the cast then passes
            // null on.
            write_playlist(data.generate_schedule(current_schedule_id, (string)schedule_iterations.SelectedItem));
            return true;
        }

        /// <summary>
        /// Opens the folder panel, or the in-app file browser where none is registered, and waits
        /// for its answer ("" when cancelled); a chosen folder's bookmark is stored under name.
        /// </summary>
        public async Task<string> folder_picker(string name)
        {
            directory_interface directory = DependencyService.Get<directory_interface>();
            if (directory == null)
            {
                // A fresh source is made for each call. The browser is shown and browse() is
                // called with no path, and the method then waits until the select button sets the
                // result.
                file_browser_choice = new TaskCompletionSource<string>();
                await display_file_browser();
                await browse();
                return await file_browser_choice.Task;
            }
            // open_folder_path is read every 50 ms until it is no longer null. A value of "" means
            // the panel was cancelled, and any other value is the chosen folder.
            directory.open_folder();
            string path = directory.open_folder_path();
            while (path == null)
            {
                await Task.Delay(50);
                path = directory.open_folder_path();
            }
            if (path != "")
            {
                // Only a chosen folder stores its bookmark, at container/name. For example, the
                // name "tv_location" gives the path that the constructor later checks for.
                directory.store(Path.Combine(group_container, name));
            }
            return path;
        }

        /// <summary>
        /// Shows message; login opens the sign-in window after it, and a notice hides by itself.
        /// </summary>
        public async Task<bool> error_message(string message, bool login = false, bool notice = false)
        {
            message_content.Text = message;
            // Opacity is set back to 1 so that a message left faded out shows fully again.
            this.message.Opacity = 1;
            this.message.IsVisible = true;
            black_overlay.IsVisible = true;
            // The overlay fades to 0.6 over 550 ms before any login window or notice timer.
            await black_overlay.FadeTo(0.6, 550, ease_out);
            if (login)
            {
                await display_login();
            }
            // With both flags, the 3 second timer starts only after display_login completes.
            // Without notice, the message and overlay stay until other code hides them, as the
            // sign-in handler does.
            if (notice)
            {
                await Task.Delay(3000);
                this.message.IsVisible = false;
                black_overlay.IsVisible = false;
            }
            return true;
        }

        /// <summary>
        /// Each key press and left click reports the Command key state.
        /// </summary>
        public void register_event(ushort key_code, bool command, bool mouse)
        {
            // key_code and mouse are not read. Each event overwrites the flag, so a click without
            // Command clears it.
            command_key_down = command;
        }
    }
}
