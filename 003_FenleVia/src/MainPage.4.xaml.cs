using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Microsoft.Data.Sqlite;
using System.Reflection;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

/// This is the main page of the app
/// It contains the main user interface

namespace FenleVia
{
    public partial class MainPage : base_page
    {

        private void __InitComponentRuntime()
        {
            // Loads MainPage.xaml at runtime. This must run before the FindByName lookups below,
            // which only find elements once the XAML has been loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MainPage));
            // Each field is bound by its x:Name in MainPage.xaml. If a name is renamed in the
            // XAML, the lookup returns null and the field stays null.
            body_wrap = this.FindByName<global::Xamarin.Forms.AbsoluteLayout>("body_wrap");
            content = this.FindByName<global::Xamarin.Forms.StackLayout>("content");
            sidebar_wrap = this.FindByName<global::Xamarin.Forms.StackLayout>("sidebar_wrap");
            tv_shows_button = this.FindByName<global::Xamarin.Forms.Label>("tv_shows_button");
            movies_button = this.FindByName<global::Xamarin.Forms.Label>("movies_button");
            schedules_sidebar = this.FindByName<global::Xamarin.Forms.StackLayout>("schedules_sidebar");
            smart_templates_sidebar = this.FindByName<global::Xamarin.Forms.StackLayout>("smart_templates_sidebar");
            new_schedule_button = this.FindByName<global::Xamarin.Forms.AbsoluteLayout>("new_schedule_button");
            loading = this.FindByName<global::Xamarin.Forms.StackLayout>("loading");
            loading_spinner = this.FindByName<global::Xamarin.Forms.Label>("loading_spinner");
            main_window = this.FindByName<global::Xamarin.Forms.StackLayout>("main_window");
            shows_header = this.FindByName<global::Xamarin.Forms.Label>("shows_header");
            shows_search = this.FindByName<global::Xamarin.Forms.Entry>("shows_search");
            files_container_scrollview = this.FindByName<global::Xamarin.Forms.ScrollView>("files_container_scrollview");
            files_container = this.FindByName<global::Xamarin.Forms.StackLayout>("files_container");
            refresh_index = this.FindByName<global::Xamarin.Forms.Label>("refresh_index");
            library_count = this.FindByName<global::Xamarin.Forms.Label>("library_count");
            additional_file_pickers = this.FindByName<global::Xamarin.Forms.StackLayout>("additional_file_pickers");
            add_library_source_button = this.FindByName<global::Xamarin.Forms.StackLayout>("add_library_source_button");
            preferences_save = this.FindByName<global::Xamarin.Forms.Label>("preferences_save");
            generate_tags_button = this.FindByName<global::Xamarin.Forms.StackLayout>("generate_tags_button");
            reset_all_playback_button = this.FindByName<global::Xamarin.Forms.StackLayout>("reset_all_playback_button");
            schedule_title = this.FindByName<global::Xamarin.Forms.Label>("schedule_title");
            generate_smart_template_button = this.FindByName<global::Xamarin.Forms.StackLayout>("generate_smart_template_button");
            schedule_items = this.FindByName<global::Xamarin.Forms.StackLayout>("schedule_items");
            delete_schedule_button = this.FindByName<global::Xamarin.Forms.StackLayout>("delete_schedule_button");
            generate_schedule_button_prompt = this.FindByName<global::Xamarin.Forms.Label>("generate_schedule_button_prompt");
            schedule_running_time = this.FindByName<global::Xamarin.Forms.Label>("schedule_running_time");
            smart_template_title = this.FindByName<global::Xamarin.Forms.Label>("smart_template_title");
            limit_repeations_checkbox = this.FindByName<global::Xamarin.Forms.CheckBox>("limit_repeations_checkbox");
            smart_template_sources_container = this.FindByName<global::Xamarin.Forms.StackLayout>("smart_template_sources_container");
            sources_controls = this.FindByName<global::Xamarin.Forms.StackLayout>("sources_controls");
            add_smart_template_source_button = this.FindByName<global::Xamarin.Forms.StackLayout>("add_smart_template_source_button");
            clear_smart_template_sources_button = this.FindByName<global::Xamarin.Forms.StackLayout>("clear_smart_template_sources_button");
            smart_template_color_schemes_container = this.FindByName<global::Xamarin.Forms.StackLayout>("smart_template_color_schemes_container");
            color_picker = this.FindByName<global::Xamarin.Forms.StackLayout>("color_picker");
            smart_template_controls = this.FindByName<global::Xamarin.Forms.StackLayout>("smart_template_controls");
            add_color_scheme_button = this.FindByName<global::Xamarin.Forms.StackLayout>("add_color_scheme_button");
            delete_smart_template_button = this.FindByName<global::Xamarin.Forms.StackLayout>("delete_smart_template_button");
            smart_template_controls_generate = this.FindByName<global::Xamarin.Forms.StackLayout>("smart_template_controls_generate");
            generate_smart_template_schedule_button = this.FindByName<global::Xamarin.Forms.StackLayout>("generate_smart_template_schedule_button");
            generate_playlist_smart_template_button = this.FindByName<global::Xamarin.Forms.StackLayout>("generate_playlist_smart_template_button");
            black_overlay = this.FindByName<global::Xamarin.Forms.StackLayout>("black_overlay");
            login_window = this.FindByName<global::Xamarin.Forms.StackLayout>("login_window");
            username = this.FindByName<global::Xamarin.Forms.Entry>("username");
            password = this.FindByName<global::Xamarin.Forms.Entry>("password");
            sign_in_button = this.FindByName<global::Xamarin.Forms.Label>("sign_in_button");
            new_schedule_container = this.FindByName<global::Xamarin.Forms.StackLayout>("new_schedule_container");
            cancel_new_schedule = this.FindByName<global::Xamarin.Forms.Label>("cancel_new_schedule");
            schedule_name = this.FindByName<global::Xamarin.Forms.Entry>("schedule_name");
            // This colour is set in code after the lookup, so it overrides any background colour
            // set in the XAML for this entry.
            this.schedule_name.BackgroundColor = global::Xamarin.Forms.Color.Black;
            checkbox_smart_template = this.FindByName<global::Xamarin.Forms.CheckBox>("checkbox_smart_template");
            create_schedule_button = this.FindByName<global::Xamarin.Forms.Label>("create_schedule_button");
            generate_schedule_container = this.FindByName<global::Xamarin.Forms.StackLayout>("generate_schedule_container");
            cancel_generate_schedule = this.FindByName<global::Xamarin.Forms.Label>("cancel_generate_schedule");
            schedule_iterations = this.FindByName<global::Xamarin.Forms.Picker>("schedule_iterations");
            generate_schedule_button = this.FindByName<global::Xamarin.Forms.Label>("generate_schedule_button");
            save_preferences_popup = this.FindByName<global::Xamarin.Forms.StackLayout>("save_preferences_popup");
            cancel_save_preferences = this.FindByName<global::Xamarin.Forms.Label>("cancel_save_preferences");
            save_preferences_popup_button = this.FindByName<global::Xamarin.Forms.Label>("save_preferences_popup_button");
            cancel_save_preferences_2 = this.FindByName<global::Xamarin.Forms.Label>("cancel_save_preferences_2");
            message = this.FindByName<global::Xamarin.Forms.StackLayout>("message");
            message_content = this.FindByName<global::Xamarin.Forms.Label>("message_content");
            shows_not_in_container = this.FindByName<global::Xamarin.Forms.StackLayout>("shows_not_in_container");
            shows_container_not = this.FindByName<global::Xamarin.Forms.StackLayout>("shows_container_not");
            show_settings = this.FindByName<global::Xamarin.Forms.StackLayout>("show_settings");
            show_settings_typeahead = this.FindByName<global::Xamarin.Forms.Label>("show_settings_typeahead");
            show_settings_entry = this.FindByName<global::Xamarin.Forms.Entry>("show_settings_entry");
            // Black at 0.67 alpha lets the settings sheet behind the entry show through slightly.
            this.show_settings_entry.BackgroundColor = global::Xamarin.Forms.Color.FromRgba(0d, 0d, 0d, 0.67);
            reset_playback_history = this.FindByName<global::Xamarin.Forms.Label>("reset_playback_history");
            color_tags_container = this.FindByName<global::Xamarin.Forms.StackLayout>("color_tags_container");
            save_show_settings = this.FindByName<global::Xamarin.Forms.Label>("save_show_settings");
            cancel_show_settings = this.FindByName<global::Xamarin.Forms.Label>("cancel_show_settings");
            templates = this.FindByName<global::Xamarin.Forms.StackLayout>("templates");
            file_browser = this.FindByName<global::Xamarin.Forms.StackLayout>("file_browser");
            browse_files_folder_name = this.FindByName<global::Xamarin.Forms.Label>("browse_files_folder_name");
            file_browser_back_icon = this.FindByName<global::Xamarin.Forms.Label>("file_browser_back_icon");
            file_browser_back_button = this.FindByName<global::Xamarin.Forms.Label>("file_browser_back_button");
            file_browser_open_button = this.FindByName<global::Xamarin.Forms.Label>("file_browser_open_button");
            file_browser_select_button = this.FindByName<global::Xamarin.Forms.Label>("file_browser_select_button");
            file_browser_content = this.FindByName<global::Xamarin.Forms.StackLayout>("file_browser_content");
        }
        /// <summary>
        /// Initializer method for this class that loads the user interface
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled && global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(MainPage).GetTypeInfo().Assembly.GetName(), ResourcePath = "MainPage.xaml", Instance = this }))
            {
                __InitComponentRuntime();
                return;
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null)
            {
                __InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo
                (this, new System.Uri("MainPage.xaml" + ";assembly=" + "FenleVia",
                System.UriKind.RelativeOrAbsolute),
                1, 2);
            MainPage __rootElement = this;
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__rootElement) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__rootElement, nameScope);
            this.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
        }

        /// <summary>
        /// Event that is triggered, when the user clicks the 'Generate new Schedule' button
        /// Randomizes the schedule and then loads the new schedule
        /// </summary>

        async void new_schedule_on_click(object s, EventArgs e)
        {
            /* This method is called when the user clicks the "New schedule" button */

            string schedule_id = (string)this.data.randomize_schedule((string)this.current_schedule_id);

            // The sidebar schedule list is awaited before the schedule is loaded, so the
            // randomized schedule is already present in the list when it is shown.
            await get_schedules();

            // Loads the id returned by randomize_schedule, not current_schedule_id, because the
            // randomized result may be stored under a different id.
            load_schedule(schedule_id);
        }
        /// <summary>
        /// Event that is triggered, when the user clicks the 'Manage Smart Templates' button
        /// Loads the smart template library
        /// </summary>
        void manage_smart_templates_on_click(object s, EventArgs e)
        {
            /* This method is called when the user clicks the "Manage templates" button */

            this.change_views("library_browser");

            // Library page "0" is loaded whenever the library view is opened.
            load_library("0");

            // Colour schemes are reset so the editor does not keep schemes from a previously
            // opened template.
            reset_color_schedules();
        }
        /// <summary>
        /// Event that is triggered, when the user adds a new color in the smart template
        /// Creates a new color scheme, adds it to the view and allows the user to choose a color preference
        /// </summary>
        void add_color_scheme_on_click(object e, EventArgs s)
        {
            /* Generates a new color scheme in the smart template editor */

            add_color_scheme();
        }
        /// <summary>
        /// Event that is triggered, when the user deletes a smart template
        /// Deletes the smart template, refreshes the schedules and navigates to the library view
        /// </summary>
        void delete_smart_template_on_click(object e, EventArgs s)
        {
            /* Deletes the smart template */

            this.data.delete_smart_template((string)this.current_smart_template);

            // The deleted template disappears from the sidebar only once this refresh has run.
            get_schedules();

            change_views("library_browser");

            // After deletion the view returns to library page "0" because the template that was
            // open no longer exists.
            load_library("0");
        }
        /// <summary>
        /// Event that is triggered, when the user clicks the 'Add to smart template filter' button
        /// Shows a list of schedules that can be added as an 'include' or 'exclude' filter to the smart template
        /// </summary>
        private void add_smart_template_source_on_click(object e, EventArgs s)
        {
            add_smart_template_source();
        }
        /// <summary>
        /// Event that is triggered, when the user clicks the 'Clear smart template filter' button
        /// Empties the sources inside the smart template
        /// </summary>
        private void clear_smart_template_sources_on_click(object e, EventArgs s)
        {
            clear_smart_template_sources();
        }
        /// <summary>
        /// Event handler for clicking the 'Generate schedule from smart template' button
        /// Generates a schedule from a given smart template and opens it
        /// </summary>
        void generate_smart_template_schedule_on_click(object e, EventArgs s)
        {
            /* Generates a new schedule from a smart templates */
            smart_template_sequence smart_template_sequence = new smart_template_sequence(
                this.data,
                this.current_smart_template,
                this.random,
                null,
                this
            );

            // Asks the sequence for 100 tag slots. The schedule length follows from this count,
            // and from how generate_schedule maps each tag to an item.
            List<string> tag_sequence = smart_template_sequence.generate_tag_sequence(100, null);
            // Turns the tag sequence into schedule items. The true flag is passed straight
            // through; what it controls is decided inside smart_template_sequence.
            List<string> items = smart_template_sequence.generate_schedule(tag_sequence, true);
            // Stores the items as a new schedule with a fixed title. The returned id is the one
            // loaded below, so every run creates a separate schedule rather than replacing the
            // current one.
            string schedule_id = data.init_schedule_with_items("Generated from smart template", items);
            // Refreshes the sidebar list so that the newly created schedule appears before it is
            // opened.
            get_schedules();
            change_views("schedule");
            load_schedule(schedule_id);
        }
        /// <summary>
        /// Event handler for clicking the 'Generate schedule' button
        /// Animates a transition effect of making visible the 'Generate schedule' UI
        /// </summary>
        private void generate_schedule_on_click(object e, EventArgs s)
        {
            /* This function controls the UI animation for the "Generate schedule" popup window */

            /* Fades out the generate schedule popup */
            this.generate_schedule_container.FadeTo(0, 250);
            /* Makes the popup visible and removes the focus from any entry */
            this.generate_schedule_container.IsVisible = true;
            // Removes focus from any text entry so the on-screen keyboard or caret does not sit on
            // top of the popup.
            this.blur_focused_entry();
            /* Makes visible the overlay */
            this.black_overlay.FadeTo(0, 250);
            // Both elements are set to opacity 0 before they are made visible, so they appear by
            // fading in rather than flashing at full opacity.
            this.black_overlay.IsVisible = true;
            /* Animates the overlay and schedule popup container */
            this.black_overlay.FadeTo(0.6, 550, easing: this.ease_out);
            // The popup fades in over 750 ms while the overlay reaches 0.6 opacity over 550 ms.
            // The overlay stays partly transparent so the page behind it remains visible.
            this.generate_schedule_container.FadeTo(1, 750, easing: this.teal);
        }
        /// <summary>
        /// Event handler for clicking the 'Generate smart template' button
        /// Generates a smart template from the current schedule and loads it
        /// </summary>
        void generate_smart_template_schedule_button_on_click(object e, EventArgs s)
        {
            /* Generates a smart template from the current schedule */
            string schedule_id = this.current_schedule_id;
            // Generating a template from a schedule throws when shows in that schedule lack tags.
            // Any exception here is reported through the message popup instead of ending the
            // handler.
            try
            {
                smart_template_sequence smart_template_sequence = new smart_template_sequence(
                    this.data
                );

                // The page's shared random source is handed to the sequence before generation, so
                // template generation draws from the same generator as the rest of the page.
                smart_template_sequence.set_numrand(this.random);

                string smart_template_id = smart_template_sequence.generate_smart_template(schedule_id);

                // The new template is opened before the schedule list is refreshed. If loading
                // throws, the refresh is skipped and the error popup is shown.
                load_smart_template(smart_template_id);

                get_schedules();
            }
            catch (Exception)
            {
                // The message names the usual cause, missing tags. The two false flags select the
                // popup's behaviour as defined by error_message.
                error_message("Smart template could not be generated, make sure you have assigned tags to all shows within this schedules, this can be done in your Library by pressing the cogwheel next to a show.", false, false);
            }
        }
        /// <summary>
        /// Event handler for clicking the 'Generate tags' button
        /// Automatically generates tags for shows within the Library
        /// </summary>
        void generate_tags_on_click(object e, EventArgs s)
        {
            /* This auto-generates tags for shows which have no tags assigned to them */
            tag_generator tag_generator = new tag_generator();

            // Only shows without any tags are processed, so shows that already have tags keep
            // them.
            List<Dictionary<string, string>> shows_without_tags = data.shows_without_tags();

            foreach (Dictionary<string, string> show in shows_without_tags)
            {
                string name = show["name"];
                // Each show receives exactly one generated tag, derived from its name alone.
                string tag = tag_generator.tag(name);
                // Tags are stored as a JSON array string, for example ["comedy"], which keeps the
                // same format as shows that hold several tags.
                data.show_tags(
                    show["id"],
                    JsonConvert.SerializeObject(new List<string>(new string[] { tag }))
                );
            }

            // The count reports how many shows received tags; it is 0 when every show already had
            // tags.
            error_message("Tags have been generated and assigned to " + shows_without_tags.Count + " shows.", false, true);
        }
        /// <summary>
        /// Event handler for clicking the 'Reset all playback data' button
        /// Resets playback history data for all shows within the library
        /// </summary>
        void reset_all_playback_on_click(object e, EventArgs s)
        {
            // This clears playback history for every show in the library, not only for the current
            // schedule.
            data.reset_all_playback_history();

            error_message("Playback history has been reset.", false, true);

        }
        /// <summary>
        /// Event handler for clicking the 'Shows without tags' button
        /// Shows a sheet with all shows which don't have tags
        /// </summary>
        void unset_tags_on_click(object s, EventArgs e)
        {
            /* Shows the list of shows which don't have tags assigned to them in the library */
            display_shows_not();
        }
        /// <summary>
        /// Event that is triggered, when the user clicks the black overlay
        /// Animates hiding the overlay
        /// </summary>
        async void overlay_on_click(object s, EventArgs e)
        {
            /* Fades out and hides the overlay and its popups */
            await this.black_overlay.FadeTo(0, 750, easing: this.ease_out_x);
            // The overlay is hidden only after the fade-out finishes, so the animation stays
            // visible while it runs.
            this.black_overlay.IsVisible = false;

            // Hides every popup placed inside the overlay. Opening any popup later must set that
            // popup visible again as well as the overlay.
            foreach(View child in ((StackLayout)this.black_overlay).Children)
            {
                child.IsVisible = false;
            }
        }
        /// <summary>
        /// Event that is triggered, when the app is resizing which allows us to do responsive design
        /// Resizes the UI when the app window is resized by the user
        /// </summary>
        void main_container_on_resize(object s, EventArgs e)
        {
            /* This function is called when the app window gets resized, our UI code has to listen for this. */

            double main_window_width = this.Width - 300;

            // The main window starts 300 units from the left, which is the width reserved for the
            // sidebar, and fills the rest of the page width. The height of 1 is a proportional
            // value, so the window spans the full page height. For example, a page 1280 wide gives
            // a main window at x = 300 with width 980. If the page is narrower than 300, the
            // computed width is negative.
            AbsoluteLayout.SetLayoutBounds(
                this.main_window,
                new Rectangle(300, 0, main_window_width, 1)
            );
        }
    }

    /// Smart templates are custom schedule templates which act differently from generating schedules using basic templates
    public class smart_template
    {

        /// <summary>
        /// Each colour scheme is one dictionary of string values, so the template can hold any
        /// number of schemes.
        /// </summary>
        public List<Dictionary<string, string>> smart_template_color_schemes = new List<Dictionary<string, string>>();
        /// <summary>
        /// Template settings are kept as string key/value pairs; callers convert values to other
        /// types themselves.
        /// </summary>
        public Dictionary<string, string> smart_template_values = new Dictionary<string, string>();

    }

}
