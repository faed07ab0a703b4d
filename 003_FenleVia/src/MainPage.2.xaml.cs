/*
 * Drives the main page's overlay panels, the smart template editor, the color tag palette, the
 * preferences form and library indexing, and stores every edit through `this.data` as soon as it
 * is made. Panels (settings, file browser, login, save-preferences popup, shows-not list) share
 * `black_overlay`, and each one sets opacity before visibility so that its fade starts from
 * transparent. Smart template editing works on `current_smart_template`, which `change_views`
 * clears on leaving that view, so a template must be loaded with `load_smart_template` before
 * schemes or sources are added. Color tags are built by `generate_color_tags`, and their colors
 * feed `init_tag_button`. Reindexing walks the stored folders, then drops episodes whose files are
 * gone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Easing = Xamarin.Forms.Easing;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Newtonsoft.Json;
namespace FenleVia
{
    [DesignTimeVisible(false)]
    public partial class MainPage : base_page
    {
        /// <summary>
        /// The overlay fade is not awaited and runs alongside the settings fade. Awaiting the
        /// longer one (1560 ms against 1250 ms) means both have finished before the views are
        /// hidden.
        /// </summary>
        private async Task<bool> hide_show_settings()
        {
            this.black_overlay.FadeTo(0, 1250, this.ease_in_3);
            await this.show_settings.FadeTo(0, 1560, this.ease_in_2);
            this.black_overlay.IsVisible = false;
            this.show_settings.IsVisible = false;
            return true;
        }
        /// <summary>
        /// Opacity is set to 0 before each view is made visible, so the view does not appear at its
        /// old opacity before the fade begins.
        /// </summary>
        private async Task<bool> display_file_browser()
        {
            this.black_overlay.Opacity = 0;
            this.black_overlay.IsVisible = true;
            this.black_overlay.FadeTo(0.6, 650, this.ease_in_out);
            this.file_browser.Opacity = 0;
            this.file_browser.IsVisible = true;
            await this.file_browser.FadeTo(1, 1650, this.ease_out_x_4);
            return true;
        }
        /// <summary>
        /// Both fades last 1650 ms, so awaiting the file browser fade is enough to know the overlay
        /// fade has also ended before both are hidden.
        /// </summary>
        public async Task<bool> hide_file_browser()
        {
            this.black_overlay.FadeTo(0, 1650, this.ease_in_out);
            await this.file_browser.FadeTo(0, 1650, this.ease_out_x_4);
            this.black_overlay.IsVisible = false;
            this.file_browser.IsVisible = false;
            return true;
        }
        /// <summary>
        /// Clones the file picker template into `additional_file_pickers`. The save handler in
        /// `init_preferences` later reads every `Entry.tv_folder_location` inside that container,
        /// so removing a clone here removes its folder from the next save. `path` pre-fills the
        /// entry when rebuilding stored locations.
        /// </summary>
        public void add_library_source_picker(string path = null)
        {
            StackLayout file_picker_clone = (StackLayout)copy(this.find(this.templates, "StackLayout.file_picker")[0]);
            Entry tv_folder_entry = (Entry)find(file_picker_clone, "Entry.tv_folder_location")[0];
            Label folder_picker = new Label { Text = "\uEC5B", FontFamily = (OnPlatform<string>)Application.Current.Resources["icon"] };
            file_picker_clone.Children.Add(folder_picker);
            Label remove_picker = new Label { Text = "\uEF00", FontFamily = (OnPlatform<string>)Application.Current.Resources["icon"] };
            file_picker_clone.Children.Add(remove_picker);
            // The closure captures this clone, so each remove button detaches only its own row.
            tapped(remove_picker, (s, e) => {
                this.additional_file_pickers.Children.Remove(file_picker_clone);
            }, 1);
            if (path != null)
            {
                tv_folder_entry.Text = path;
            }
            // Whatever `folder_picker` returns is written into the entry as it is, with no check
            // on the value.
            this.tapped(folder_picker, async (s, e) => {
                string folder = await this.folder_picker("tv_location");
                tv_folder_entry.Text = folder;
            }, 1);
            this.additional_file_pickers.Children.Add(file_picker_clone);
        }
        /// <summary>
        /// Rebuilds the smart template view for `id`. `schedules_values` puts "Library" at index 0
        /// and then the schedule names, so a stored source index of 0 means the library and index n
        /// means the nth schedule. For example, stored sources `["0","2"]` give two pickers, set to
        /// Library and to the second schedule.
        /// </summary>
        public bool load_smart_template(string id)
        {
            this.schedules = this.data.get_schedules();
            this.schedules_values = new List<string>();
            this.schedules_values.Add("Library");
            foreach (Dictionary<string, string> schedule in this.schedules)
            {
                this.schedules_values.Add(schedule["name"]);
            }
            this.change_views("smart_template_container");
            this.current_smart_template = id;
            smart_template object_1 = this.data.get_smart_template(id);
            this.current_smart_template_object = object_1;
            this.current_schedule_name = object_1.smart_template_values["name"];
            this.smart_template_title.Text = object_1.smart_template_values["name"];
            this.smart_template_color_schemes_container.Children.Clear();
            StackLayout color_scheme = (StackLayout)find(this.templates, "StackLayout.smart_template_color_scheme")[0];
            foreach (Dictionary<string, string> color_scheme_info in object_1.smart_template_color_schemes)
            {
                // A per-iteration copy that the TextChanged and delete closures capture for this
                // scheme's id and values.
                Dictionary<string, string> color_scheme_info_1 = color_scheme_info;
                StackLayout color_scheme_clone = (StackLayout)this.copy(color_scheme);
                Label tag_a = (Label)find(color_scheme_clone, "Label.tag_a")[0];
                Label tag_b = (Label)find(color_scheme_clone, "Label.tag_b")[0];
                this.init_tag_button(tag_a, color_scheme_info_1["tag_a"]);
                this.init_tag_button(tag_b, color_scheme_info_1["tag_b"]);
                Entry frequency_entry = (Entry)find(color_scheme_clone, "Entry")[0];
                frequency_entry.TextChanged += (s, e) => {
                    if (e.NewTextValue.Length > 0)
                    {
                        try
                        {
                            this.data._smart_template_color_scheme(this.current_smart_template, frequency: Convert.ToDouble(e.NewTextValue), id: color_scheme_info_1["id"]);
                        }
                        catch (Exception error)
                        {
                            frequency_entry.Text = "";
                        }
                    }
                };
                frequency_entry.Text = color_scheme_info_1["frequency"];
                this.id(color_scheme_clone, color_scheme_info_1["id"]);
                this.smart_template_color_schemes_container.Children.Add(color_scheme_clone);
                StackLayout delete_button_container = (StackLayout)find(color_scheme_clone, "StackLayout.delete_button_container")[0];
                Label delete_button = new Label { Text = "\uEE09", FontFamily = (OnPlatform<string>)Application.Current.Resources["icon"] };
                tapped(delete_button, (s, e) => {
                    this.data.delete_color_scheme(color_scheme_info_1["id"]);
                    this.smart_template_color_schemes_container.Children.Remove(color_scheme_clone);
                }, 1);
                delete_button_container.Children.Add(delete_button);
            }
            // loading smart template sources
            List<string> sources_ = new List<string>();
            string sources = object_1.smart_template_values["sources"];
            if (sources != null)
            {
                if (sources.Length > 0)
                {
                    sources_ = JsonConvert.DeserializeObject<List<string>>(sources);
                }
            }
            this.smart_template_sources_container.Children.Clear();
            foreach (string source_index_string in sources_)
            {
                Picker picker_source = new Picker();
                picker_source.ItemsSource = this.schedules_values;
                // A stored "-1", saved from a picker with no selection, sets `SelectedIndex` to -1
                // and leaves the picker empty.
                picker_source.SelectedIndex = Convert.ToInt32(source_index_string);
                this.smart_template_sources_container.Children.Add(picker_source);
                this.init_smart_template_source_picker(picker_source, id);
            }
            if (sources_.Count == 0)
            {
                Picker picker_source = new Picker();
                picker_source.ItemsSource = this.schedules_values;
                this.smart_template_sources_container.Children.Add(picker_source);
                this.init_smart_template_source_picker(picker_source, id);
            }
            return true;
        }
        /// <summary>
        /// Requires the picker to already be a child of a StackLayout, as every caller arranges,
        /// because its `Parent` is cast and detached here. On any selection change, the handler
        /// gathers the `SelectedIndex` of every picker in the sources container in layout order and
        /// saves them as one JSON list. For example, Library, then nothing, gives `["0","-1"]`.
        /// </summary>
        public void init_smart_template_source_picker(Picker picker, string smart_template_id)
        {
            picker.HorizontalOptions = LayoutOptions.FillAndExpand;
            picker.WidthRequest = -1;
            picker.Title = "Source";
            picker.SelectedIndexChanged += (s, e) => {
                List<string> sources = new List<string>();
                foreach (Picker picker_ in this.find(this.smart_template_sources_container, "Picker"))
                {
                    sources.Add(picker_.SelectedIndex.ToString());
                }
                this.data.update_smart_template(smart_template_id, JsonConvert.SerializeObject(sources));
            };
            // The picker is taken out of its parent and handed to `re_add_picker` without
            // awaiting, so this method returns while the picker is still detached.
            StackLayout parent = (StackLayout)picker.Parent;
            parent.Children.Remove(picker);
            parent.ForceLayout();
            this.re_add_picker(parent, picker);
        }
        /// <summary>
        /// Waits 500 ms and appends the picker to `parent`. With `re_add` true, it starts one more
        /// pass, not awaited, with `re_add` false, so the recursion ends after two passes.
        /// </summary>
        public async Task<bool> re_add_picker(StackLayout parent, Picker picker, bool re_add = true)
        {
            await Task.Delay(500);
            parent.Children.Add(picker);
            if (re_add)
            {
                this.re_add_picker(parent, picker, false);
            }
            return true;
        }
        public void add_smart_template_source()
        {
            Picker picker = new Picker { ItemsSource = this.schedules_values };
            this.smart_template_sources_container.Children.Add(picker);
            this.init_smart_template_source_picker(picker, this.current_smart_template);
        }
        /// <summary>
        /// The stored list is reset to "[]" to match the emptied container, and one blank picker is
        /// added so the view is never left with no source picker.
        /// </summary>
        public void clear_smart_template_sources()
        {
            this.smart_template_sources_container.Children.Clear();
            this.data.update_smart_template(this.current_smart_template, "[]");
            this.add_smart_template_source();
        }
        /// <summary>
        /// Creates the stored scheme first, with `tag_0`, `tag_1` and frequency 1, so that the
        /// returned id is available to the id tag, the TextChanged handler and the delete handler
        /// below.
        /// </summary>
        public void add_color_scheme()
        {
            string color_scheme_id = this.data._smart_template_color_scheme(this.current_smart_template, "tag_0", "tag_1", 1);
            StackLayout color_scheme = (StackLayout)copy(find(this.templates, "StackLayout.smart_template_color_scheme")[0]);
            color_scheme.StyleId = "";
            Label tag_a = (Label)find(color_scheme, "Label.tag_a")[0];
            Label tag_b = (Label)find(color_scheme, "Label.tag_b")[0];
            this.init_tag_button(tag_a, "tag_0");
            this.init_tag_button(tag_b, "tag_1");
            id(color_scheme, color_scheme_id);
            this.smart_template_color_schemes_container.Children.Add(color_scheme);

            Entry frequency_entry = (Entry)find(color_scheme, "Entry")[0];
            
            frequency_entry.TextChanged += (s, e) => {
                // This handler also checks for null, which the one in `load_smart_template` does
                // not. Empty or non-numeric text is handled as described there.
                if (e.NewTextValue != null && e.NewTextValue.Length > 0)
                {
                    try
                    {
                        this.data._smart_template_color_scheme(this.current_smart_template, frequency: Convert.ToDouble(e.NewTextValue), id: color_scheme_id);
                    }
                    catch (Exception)
                    {
                        frequency_entry.Text = "";
                    }
                }
            };
            StackLayout delete_button_container = (StackLayout)find(color_scheme, "StackLayout.delete_button_container")[0];
            Label delete_button = new Label { Text = "\uEE09", FontFamily = (OnPlatform<string>)Application.Current.Resources["icon"] };
            tapped(delete_button, (s, e) => {
                this.data.delete_color_scheme(color_scheme_id);
                this.smart_template_color_schemes_container.Children.Remove(color_scheme);
            }, 1);
            delete_button_container.Children.Add(delete_button);
        }
        /// <summary>
        /// Gesture recognizers are cleared first because the palette tap in `generate_color_tags`
        /// calls this again on the same label, and tap handlers would otherwise pile up. The color
        /// list is ordered main, background, selected and selected background, which is why the
        /// normal state uses indices 0 and 1 and the tapped state uses 2 and 3. An unknown tag
        /// reports an error and returns false, leaving the label's look as it was.
        /// </summary>
        public bool init_tag_button(Label tag_button, string tag_value)
        {
            tag_button.GestureRecognizers.Clear();
            this.edit_element_data(tag_button, "tag_value", tag_value);
            if (this.color_tags_color_values.ContainsKey(tag_value))
            {
                List<Color> colors = this.color_tags_color_values[tag_value];
                tag_button.TextColor = colors[0];
                tag_button.BackgroundColor = colors[1];
                // Turns the class-style key into display text, so "tag_3" becomes "tag 3".
                tag_button.Text = tag_value.Replace("_", " ");
                this.tapped(tag_button, (s, e) => {
                    // Marks this label as the target for the next palette tap in
                    // `generate_color_tags`.
                    this.selected_tag = tag_button;
                    tag_button.TextColor = colors[2];
                    tag_button.BackgroundColor = colors[3];
                }, 1);
                return true;
            }
            this.error_message("no color tag color value: " + tag_value);
            return false;
        }
        public bool save_color_scheme(StackLayout color_scheme)
        {
            // An emptied frequency entry keeps the scheme's stored frequency. The scheme is saved
            // under the id stored on the StackLayout.
            string frequency = ((Entry)this.find(color_scheme, "Entry")[0]).Text;
            if (string.IsNullOrEmpty(frequency))
            {
                // Finds the stored scheme whose id matches the layout's id, to fall back on its
                // frequency.
                frequency = this.data.get_smart_template(this.current_smart_template).smart_template_color_schemes.Find(row => row["id"] == this.id(color_scheme))["frequency"];
            }
            this.data._smart_template_color_scheme(this.current_smart_template, this.element_data(this.find(color_scheme, "Label.tag_a")[0])["tag_value"], this.element_data(this.find(color_scheme, "Label.tag_b")[0])["tag_value"], Convert.ToDouble(frequency), this.id(color_scheme));
            return true;
        }
        /// <summary>
        /// Rebuilds the tag row in `color_tags_container` and its toggle callbacks on every call.
        /// Color values and palette tiles in `color_picker` are created only on the first call,
        /// while `color_tags_color_values` is still null, so later calls reuse the first colors and
        /// add no duplicate tiles.
        /// </summary>
        public bool generate_color_tags()
        {
            this.color_tags_callbacks = new Dictionary<string, Func<bool>>();
            this.color_tags_container.Children.Clear();
            bool generate_color_vlaues = false;
            if (this.color_tags_color_values == null)
            {
                this.color_tags_color_values = new Dictionary<string, List<Color>>();
                generate_color_vlaues = true;
            }
            double color_index = 0.1;
            int count_ = 0;
            // Hue steps by 0.1 from 0.1. Repeated double addition reaches 0.9999999999999999
            // instead of 1.0 on the tenth step, so the loop runs ten times and makes `tag_0`
            // through `tag_9`, with the last hue close to 1.
            while (color_index < 1)
            {
                Color main_color = Color.FromHsla(color_index, 0.6, 0.5);
                Color background_color = Color.FromHsla(color_index, 0.6, 0.5, 0.2);
                Color selected_color = Color.FromHsla(color_index, 0.7, 0.99);
                Color selected_background_color = Color.FromHsla(color_index, 0.6, 0.5, 0.95);
                color_index += 0.1;
                Label color_item = new Label
                {
                    Text = "tag " + count_.ToString(),
                    TextColor = main_color,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = 25,
                    BackgroundColor = background_color,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                this.color_tags_container.Children.Add(color_item);
                color_item.StyleId = "";
                // The key here ("tag_3") is what `init_tag_button` and `load_color_tags` look up,
                // while the label text uses a space ("tag 3").
                string id_class = "tag_" + count_;
                add_class(color_item, id_class);
                if (generate_color_vlaues)
                {
                    this.color_tags_color_values[id_class] = new List<Color> { main_color, background_color, selected_color, selected_background_color };
                }
                // Toggles the "selected" class and its colors, then saves the text of every
                // selected label in the container, such as `["tag 1","tag 4"]`, as the show's
                // tags.
                this.color_tags_callbacks[id_class] = () =>
                {
                    if (this.has_class(color_item, "selected"))
                    {
                        color_item.TextColor = main_color;
                        color_item.BackgroundColor = background_color;
                        remove_class(color_item, "selected");
                    }
                    else
                    {
                        color_item.TextColor = selected_color;
                        color_item.BackgroundColor = selected_background_color;
                        add_class(color_item, "selected");
                    }
                    List<string> tags = new List<string>();
                    foreach (Label color_tag in this.find(this.color_tags_container, ".selected"))
                    {
                        tags.Add(color_tag.Text);
                    }
                    this.data.show_tags(this.show_id, JsonConvert.SerializeObject(tags));
                    return true;
                };
                if (generate_color_vlaues)
                {
                    Label tag_tile_copy = (Label)copy(color_item); // we need to do this before we attach event handlers
                    this.color_picker.Children.Add(tag_tile_copy);
                    // A palette tap applies this tag to the scheme label chosen earlier, saves the
                    // scheme that contains that label, and then clears the selection, so each
                    // palette tap needs a new scheme label tap.
                    tapped(tag_tile_copy, (s, e) =>
                    {
                        if (this.selected_tag == null)
                        {
                            this.error_message("You must first select a tag from the color scheme list to change its color value.");
                            return;
                        }
                        this.init_tag_button(this.selected_tag, id_class);
                        this.save_color_scheme((StackLayout)this.selected_tag.Parent);
                        this.selected_tag = null;
                    }, 1);
                }
                tapped(color_item, (s, e) =>
                {
                    this.color_tags_callbacks[id_class]();
                }, 1);
                count_++;
            }
            return true;
        }
        /// <summary>
        /// `generate_color_tags` runs first so that every tag starts unselected with fresh
        /// callbacks. Each stored tag text, such as "tag 4", is turned into its key "tag_4", and
        /// its callback is invoked to toggle it on. Each invocation also saves the show's tags
        /// again. Stored names with no matching key are skipped, and a stored "null" string is
        /// treated as empty.
        /// </summary>
        public bool load_color_tags()
        {
            Dictionary<string, string> tags = this.data.get_show_tags(this.show_id);
            this.generate_color_tags();
            if (tags != null)
            {
                string tag_list = tags["tags"];
                if (tag_list != null && tag_list != "null" && tag_list.Length > 0)
                {
                    List<string> tag_list_ = JsonConvert.DeserializeObject<List<string>>(tag_list);
                    foreach (string tag_value in tag_list_)
                    {
                        string tag_value_ = tag_value.Replace(" ", "_");
                        if (this.color_tags_callbacks.ContainsKey(tag_value_))
                        {
                            this.color_tags_callbacks[tag_value_]();
                        }
                    }
                }
            }
            return true;
        }
        public async Task<bool> init_preferences()
        {
            var MainPage_ = this;
            Dictionary<string, string> preferences = MainPage_.data.get_preferences();
            // When nothing is stored, empty defaults are added so that the
            // `preferences["tv_shows_location"]` lookup at the end has a key.
            if (preferences.Count == 0)
            {
                preferences.Add("tv_shows_location", "");
                preferences.Add("movies_location", "");
            }
            StackLayout preferences_window = (StackLayout)MainPage_.find(MainPage_.main_window, "StackLayout.preferences")[0];
            Label folder_picker = (Label)MainPage_.find(preferences_window, "Label.tv_folder_picker")[0];
            Entry tv_folder_entry = (Entry)MainPage_.find(preferences_window, "Entry.tv_folder_location")[0];
            MainPage_.tapped(folder_picker, async (s, e) => { // folder picker
                string folder = await this.folder_picker("tv_location");
                tv_folder_entry.Text = folder;
            }, 1);
            MainPage_.tapped(MainPage_.add_library_source_button, (s, e) =>
            {
                this.add_library_source_picker();
            }, 1);
            List<Dictionary<string, string>> library_sources_folders = MainPage_.data.get_locations();
            // One picker row is rebuilt for each stored library location.
            foreach (Dictionary<string, string> library_source_dict in library_sources_folders)
            {
                this.add_library_source_picker(library_source_dict["location"]);
            }
            // Collects the non-empty library source entries and calls `save_locations(...,
            // false)`, whose result decides the path. If the TV folder entry differs from the
            // stored location, or that call returns true, the confirmation popup fades in.
            // Otherwise the sources are saved with `true`, the library is reindexed, and the
            // library browser is shown. The single `|` evaluates both sides.
            MainPage_.tapped(MainPage_.preferences_save, async (s, e) => {
                string tv_folder_entry_text = this.data.tv_location;
                List<string> library_sources = new List<string>();
                foreach (Entry file_picker_entry in find(this.additional_file_pickers, "Entry.tv_folder_location"))
                {
                    if (file_picker_entry.Text != null && file_picker_entry.Text.Length > 0)
                    {
                        library_sources.Add(file_picker_entry.Text);
                    }
                }
                this.library_sources = library_sources;
                bool new_entry = this.data.save_locations(library_sources, false);
                if (tv_folder_entry.Text != tv_folder_entry_text | new_entry)
                {
                    this.save_preferences_popup.Opacity = 0;
                    this.save_preferences_popup.IsVisible = true;
                    this.black_overlay.Opacity = 0;
                    this.black_overlay.IsVisible = true;
                    this.black_overlay.FadeTo(0.6, 550, this.ease_out);
                    await this.save_preferences_popup.FadeTo(1, 750, this.ease_in_out);
                }
                else
                {
                    this.data.save_locations(this.library_sources, true);
                    await this.reindex();
                    this.change_views("library_browser");
                    this.load_library("0");
                }
            }, 1);
            // On confirmation, the TV folder and the sources are stored and the popup is faded
            // out. `data.reset` then runs before `reindex`, so indexing starts only after the
            // reset, and the library and schedules are reloaded afterwards.
            MainPage_.tapped(MainPage_.save_preferences_popup_button, async (s, e) =>
            {
                this.data.preferences(tv_folder_entry.Text, this.data.movies_location);
                this.data.save_locations(this.library_sources, true);
                this.black_overlay.FadeTo(0, 650, this.ease_out_x);
                await this.save_preferences_popup.FadeTo(0, 550, this.ease_out_x_2);
                this.black_overlay.IsVisible = false;
                this.save_preferences_popup.IsVisible = false;
                this.change_views("library_browser");
                this.data.reset();
                await this.reindex();
                this.load_library("0");
                this.get_schedules();
            }, 1);

            MainPage_.tapped(MainPage_.cancel_save_preferences, (s, e) => {
                this.cancel_save_preferences_action();
            }, 1);
            MainPage_.tapped(MainPage_.cancel_save_preferences_2, (s, e) => { // just to make people extra safe
                this.cancel_save_preferences_action();
            }, 1);

            if (preferences.Count > 0)
            {
                tv_folder_entry.Text = preferences["tv_shows_location"];
            }
            return true;
        }
        /// <summary>
        /// Fades the popup out and puts the stored `data.tv_location` back into the TV folder
        /// entry, undoing the unsaved edit.
        /// </summary>
        public async Task<bool> cancel_save_preferences_action()
        {
            var MainPage_ = this;
            MainPage_.black_overlay.FadeTo(0, 650, MainPage_.ease_out_x);
            await MainPage_.save_preferences_popup.FadeTo(0, 550, MainPage_.ease_out_x_2);
            MainPage_.black_overlay.IsVisible = false;
            MainPage_.save_preferences_popup.IsVisible = false;
            StackLayout preferences_window_2 = (StackLayout)MainPage_.find(MainPage_.main_window, "StackLayout.preferences")[0];
            ((Entry)MainPage_.find(preferences_window_2, "Entry.tv_folder_location")[0]).Text = MainPage_.data.tv_location;
            return true;
        }
        /// <summary>
        /// Indexing runs only when the stored TV folder is non-empty and exists. It indexes that
        /// folder, then each stored location, then removes episodes whose files have disappeared,
        /// and then reloads the library. Any exception becomes one error message, and the spinner
        /// and overlay are cleared in every case.
        /// </summary>
        public async Task<bool> reindex()
        {
            this.black_overlay.Opacity = 0;
            this.black_overlay.IsVisible = true;
            this.black_overlay.FadeTo(0.6, 850, this.ease_out_x_2);
            try
            {
                if (this.data.tv_location != "" && Directory.Exists(this.data.tv_location))
                {
                    await this.index_files(this.data.tv_location);
                    List<Dictionary<string, string>> library_sources = this.data.get_locations();
                    foreach (Dictionary<string, string> library_source in library_sources)
                    {
                        await this.index_files(library_source["location"]);
                    }
                    await this.verify_files();
                    await this.load_library("0");
                }
            }
            catch (Exception error)
            {
                this.error_message("Library folder not accessible, try reselecting the folder with the folder picker in your preferences.");
            }
            this.loading_spinner.IsVisible = false;
            await this.black_overlay.FadeTo(0, 550, this.ease_out_x);
            this.black_overlay.IsVisible = false;
            return true;
        }
        public async Task<bool> display_shows_not()
        {
            // Does nothing when no schedule is current. Every notification inside the overlay is
            // hidden first, so that only the shows-not list is visible.
            if (this.current_schedule_id != null)
            {
                foreach (View notification in this.black_overlay.Children)
                {
                    notification.IsVisible = false;
                }
                this.shows_not_in_container.IsVisible = true;
                this.shows_not_in_container.Opacity = 1;
                StackLayout shows_not_in = this.shows_container_not;
                shows_not_in.Children.Clear();
                shows_not_in.IsVisible = true;
                shows_not_in.Opacity = 1;
                List<string> shows_not = this.data.shows_not_in(this.current_schedule_id);
                foreach (string show in shows_not)
                {
                    Label tile = new Label { Text = show, Padding = 5, TextColor = Color.White };
                    shows_not_in.Children.Add(tile);
                }
                // A zero-length fade sets opacity to 0 at once, so the overlay is transparent
                // before it becomes visible.
                await this.black_overlay.FadeTo(0, 0);
                this.black_overlay.IsVisible = true;
                this.black_overlay.FadeTo(0.6, 750, this.ease_in_out);
            }
            return true;
        }
        /// <summary>
        /// Deletes each episode from `get_episodes_verify` whose path no longer exists on disk.
        /// </summary>
        public async Task<bool> verify_files()
        {
            foreach (episode episode in data.get_episodes_verify())
            {
                if (!File.Exists(episode.path))
                {
                    this.data.delete_episode(episode.id);
                }
            }
            return true;
        }
        /// <summary>
        /// Hides every child of the main window and then shows the one whose class is `view_id`.
        /// `loading` is set visible on every switch, and only the preferences view turns it off
        /// here.
        /// </summary>
        public void change_views(string view_id) // controls main window switching main controls
        {
            this.loading.IsVisible = true;
            if (view_id != "smart_template_container") // we need to reset the "current_smart_template"
            {
                this.current_smart_template = null;
            }
            StackLayout main_window = (StackLayout)this._("StackLayout.main_window")[0];
            foreach (Element child_element in this.children(main_window))
            {
                ((VisualElement)child_element).IsVisible = false;
            }
            ((StackLayout)this.find(main_window, "StackLayout." + view_id)[0]).IsVisible = true;
            if (view_id == "schedule")
            {
                ((ScrollView)schedule_items.Parent).ScrollToAsync(0,0,false);
            }
            if (view_id == "preferences")
            {
                this.loading.IsVisible = false;
            }
            if (view_id == "library_browser")
            {
                this.tv_shows_button.TextColor = Color.Gray;
            }
        }
        /// <summary>
        /// Returns the chosen file's name, or "-1" when the picker is cancelled, which gives a null
        /// result, or when it throws.
        /// </summary>
        private async Task<string> folder_picker_2()
        {
            try
            {
                var result = await FilePicker.PickAsync();
                if (result != null)
                {
                    return result.FileName;
                }
            }
            catch (Exception e)
            {
                return "-1";
            }
            return "-1";
        }

        /// <summary>
        /// Opacity is zeroed before the views become visible, and the fade-ins are not awaited, so
        /// the method returns while the animations are still running.
        /// </summary>
        public async Task<string> display_login() // displays login and username inputs
        {
            this.login_window_displayed = true;
            await this.black_overlay.FadeTo(0, 0);
            await this.login_window.FadeTo(0, 0);
            this.username.Focus();
            this.black_overlay.IsVisible = true;
            this.login_window.IsVisible = true;
            this.black_overlay.FadeTo(0.6, 650, this.ease_out_3);
            this.login_window.FadeTo(1, 850, this.ease_out_4);
            return "";
        }
        public async Task<string> remove_login_window() // removes the login and username inputs
        {
            this.black_overlay.FadeTo(0, 650, this.ease_in_3);
            await this.login_window.FadeTo(0, 850, this.ease_in_2);
            this.black_overlay.IsVisible = false;
            this.login_window.IsVisible = false;
            // After hiding, opacities go back to 0 so that the next `display_login` starts from
            // transparent.
            this.black_overlay.FadeTo(0, 0);
            this.login_window.FadeTo(0, 0);
            this.login_window_displayed = false;
            return "";
        }
        /// <summary>
        /// Treats each subdirectory of `root` as a show. Each show is registered through
        /// `data.show` and indexed unless that call returns "-1". Any exception stops the scan and
        /// reports one error.
        /// </summary>
        public async Task<bool> index_files(string root, string type = "0") {
            try
            {
                foreach (string year_dir in new List<string>(Directory.GetDirectories(root)))
                {
                    // Skips directories whose name starts with a dot, using "/" as the separator.
                    // For "/media/.cache", the last dot is at 7 and the last slash at 6, and since
                    // 6 + 1 = 7 the directory is skipped. For "/media/Show" the dot index is -1,
                    // which does not equal 7, so the directory is indexed.
                    if (year_dir.LastIndexOf(".") != year_dir.LastIndexOf("/") + 1)
                    {
                        string show_path = year_dir;
                        string show_id = this.data.show(show_path);
                        if (show_id != "-1")
                        {
                            await this.index_show(show_path, show_id);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.error_message("TV Shows Folder location incorrect");
            }
            return true;
        }
    }
}
