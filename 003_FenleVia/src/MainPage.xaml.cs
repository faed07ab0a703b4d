/*
 * Runs the schedule sidebar, the row-by-row schedule editor with show-name typeahead, the library
 * list and the per-show settings panel, reading and writing everything through `data`. Fields
 * carry state between handlers: `currently_editing_schedule` picks update over create,
 * `current_schedule_id` ties row saves and deletes to the loaded schedule, and `show_id` and
 * `episodes` link a tapped show to the settings panel. `init_schedule` must run before any
 * schedule is loaded, because its last step sets `schedule_item_template`, which every editor row
 * is copied from. Dialogs appear by making the container and `black_overlay` visible at opacity 0
 * and fading them in, and close by fading both out before hiding them.
 */
using System;
using System.Timers;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenleVia
{
    public partial class MainPage : base_page
    {
        /// <summary>
        /// Wires every schedule-level tap handler, fills the sidebar, and finally stores the row
        /// template that `load_schedule`, `make_schedule_item` and the row handlers copy.
        /// </summary>
        private void init_schedule()
        {
            get_schedules();
            ((StackLayout)new_schedule_button.Parent.Parent).MinimumHeightRequest = 65;
            schedule_name.TextColor = Color.Black;

            // Both elements are made visible at opacity 0 so they fade in from transparent; the
            // fades are not awaited, so they run together.
            tapped(new_schedule_button, async (System.Object s, System.EventArgs e) =>
            {
                // A new item is no edit and may be either kind, even after an edit was closed by
                // cancel or the overlay.
                currently_editing_schedule = null;
                // The edit handlers in get_schedules lock the checkbox to the kind being edited,
                // so a new item must unlock it.
                checkbox_smart_template.IsEnabled = true;
                reset_color_schedules();
                new_schedule_container.Opacity = 0;
                new_schedule_container.IsVisible = true;
                black_overlay.Opacity = 0;
                black_overlay.IsVisible = true;
                schedule_name.Focus();
                black_overlay.FadeTo(0.6, 550, ease_out);
                new_schedule_container.FadeTo(1, 750, teal);
            });

            // The fades are awaited one after another, and the elements are hidden only once they
            // reach opacity 0, so the fade-out stays visible.
            tapped(cancel_new_schedule, async (System.Object s, System.EventArgs e) =>
            {
                currently_editing_schedule = null;
                await black_overlay.FadeTo(0, 550, teal);
                await new_schedule_container.FadeTo(0, 750, teal);
                new_schedule_container.IsVisible = false;
                black_overlay.IsVisible = false;
            });

            // Three cases: an open edit renames the item, a checked box creates a smart template,
            // and otherwise a schedule is created and opened right away.
            tapped(create_schedule_button, async (System.Object s, System.EventArgs e) =>
            {
                // currently_editing_schedule is set only by edit_schedule and cleared by the new,
                // cancel and this handler, so it is non-null only while an edit dialog is open.
                if (currently_editing_schedule != null)
                {
                    // Editing schedule
                    if (checkbox_smart_template.IsChecked)
                    {
                        // While editing, the checkbox was set and locked by the double-tap
                        // handler, so its state tells which kind of item the id belongs to.
                        data.update_smart_template_name(currently_editing_schedule, schedule_name.Text);
                    } else
                    {
                        data.update_schedule(currently_editing_schedule, schedule_name.Text);
                    }
                    // The sidebar is rebuilt so the label shows the new name.
                    get_schedules();
                    await black_overlay.FadeTo(0, 550, teal);
                    await new_schedule_container.FadeTo(0, 750, teal);
                    new_schedule_container.IsVisible = false;
                    black_overlay.IsVisible = false;
                    checkbox_smart_template.IsEnabled = true;
                    currently_editing_schedule = null;
                }
                else if (checkbox_smart_template.IsChecked)
                {
                    // The return value of add_smart_template goes straight to load_smart_template,
                    // so the new template is opened as soon as it is created.
                    load_smart_template(data.add_smart_template(schedule_name.Text, true));
                    get_schedules();
                    await black_overlay.FadeTo(0, 550, teal);
                    await new_schedule_container.FadeTo(0, 750, teal);
                    new_schedule_container.IsVisible = false;
                    black_overlay.IsVisible = false;
                } else
                {
                    // data.schedule returns the new schedule's id as a string, which is kept for
                    // the load_schedule call below.
                    string id = data.schedule(schedule_name.Text);
                    await black_overlay.FadeTo(0, 550, teal);
                    await new_schedule_container.FadeTo(0, 750, teal);
                    new_schedule_container.IsVisible = false;
                    black_overlay.IsVisible = false;
                    // The view is switched before loading, and reset_color_schedules runs after
                    // the sidebar rebuild so no label stays highlighted.
                    change_views("schedule");
                    await get_schedules();
                    reset_color_schedules();
                    await load_schedule(id);
                    id = null;
                }
            });

            // Deletes whichever schedule load_schedule last set in current_schedule_id, then falls
            // back to the library view of type "0" and refreshes the sidebar.
            tapped(delete_schedule_button, async (System.Object s, System.EventArgs e) =>
            {
                data.delete_schedule(current_schedule_id);
                change_views("library_browser");
                await load_library("0");
                await get_schedules();
            });

            tapped(generate_schedule_button_prompt, async (System.Object s, System.EventArgs e) =>
            {
                generate_schedule_container.Opacity = 0;
                generate_schedule_container.IsVisible = true;
                // Unfocusing a focused schedule entry runs its Unfocused handler, so a pending row
                // edit is saved before the dialog covers the editor.
                blur_focused_entry();
                black_overlay.Opacity = 0;
                black_overlay.IsVisible = true;
                black_overlay.FadeTo(0.6, 550, ease_out);
                generate_schedule_container.FadeTo(1, 750, teal);
            });

            tapped(cancel_generate_schedule, async (System.Object s, System.EventArgs e) =>
            {
                await black_overlay.FadeTo(0, 550, teal);
                await generate_schedule_container.FadeTo(0, 750, teal);
                generate_schedule_container.IsVisible = false;
                black_overlay.IsVisible = false;
            });

            // The dialog fades out first, but the overlay and the loading indicator stay until
            // generate_schedule completes.
            tapped(generate_schedule_button, async (System.Object s, System.EventArgs e) =>
            {
                loading.IsVisible = true;
                await generate_schedule_container.FadeTo(0, 750, teal);
                await generate_schedule();
                await black_overlay.FadeTo(0, 550, teal);
                generate_schedule_container.IsVisible = false;
                black_overlay.IsVisible = false;
                loading.IsVisible = false;
            });

            tapped(refresh_index, (System.Object s, System.EventArgs e) =>
            {
                change_views("preferences");
            });

            // Takes the first match only; an empty result throws, so templates must hold a
            // StackLayout matched by this query.
            schedule_item_template = (StackLayout)find(templates, "StackLayout.schedule_item", false)[0];
        }
        /// <summary>
        /// Unfocuses each Entry yielded by the `_` call that currently has focus; the others are
        /// not touched.
        /// </summary>
        public void blur_focused_entry()
        {
            foreach (Entry element in _("Entry")) {
                if (element.IsFocused)
                {
                    element.Unfocus();
                }
            }
        }

        /// <summary>
        /// Labels built by get_schedules carry the .schedule_side_bar_label StyleId named in this
        /// query, so the highlight is cleared in both sidebar lists; the TV shows button is reset
        /// too.
        /// </summary>
        public void reset_color_schedules()
        {
            foreach (Label schedule_element in find(sidebar_wrap, "Label.schedule_side_bar_label", false))
            {
                schedule_element.TextColor = Color.Black;
                schedule_element.BackgroundColor = Color.Transparent;
            }
            tv_shows_button.TextColor = Color.Black;
        }

        /// <summary>
        /// Opens the same dialog as the new-schedule button but sets currently_editing_schedule
        /// first, so the create button takes its update branch. Callers set and lock the checkbox
        /// after this call.
        /// </summary>
        public void edit_schedule(string id, string name_value)
        {
            currently_editing_schedule = id;
            reset_color_schedules();
            new_schedule_container.Opacity = 0;
            new_schedule_container.IsVisible = true;
            black_overlay.Opacity = 0;
            black_overlay.IsVisible = true;
            schedule_name.Text = name_value;
            schedule_name.Focus();
            black_overlay.FadeTo(0.6, 550, ease_out);
            new_schedule_container.FadeTo(1, 750, teal);
        }

        /// <summary>
        /// Waits 1.5 seconds after the copy before rebuilding the sidebar; it always returns true.
        /// </summary>
        public async Task<bool> duplicate_schedule(string id)
        {
            data.duplicate_schedule(id);
            await Task.Delay(1500);
            await get_schedules();
            return true;
        }

        /// <summary>
        /// Rebuilds both sidebar lists from scratch. Each label gets two callbacks: the first opens
        /// the item and the second opens the edit dialog. Each closure captures its own dictionary
        /// and label.
        /// </summary>
        public async Task<bool> get_schedules()
        {
            List<Dictionary<string, string>> schedules = data.get_schedules();
            schedules_sidebar.Children.Clear();
            foreach (Dictionary<string, string> schedule in schedules)
            {
                Label schedule_label = new Label();
                schedule_label.Text = schedule["name"];
                schedule_label.TextColor = Color.FromRgba(0, 0, 0, 0.9);
                schedule_label.Margin = new Thickness(0, 0, 20, 10);
                // This StyleId is what reset_color_schedules looks up, so removing it would leave
                // highlights in place.
                schedule_label.StyleId = ".schedule_side_bar_label";
                schedules_sidebar.Children.Add(schedule_label);
                id(schedule_label, schedule["id"]);
                double_tapped(schedule_label, async () =>
                {
                    // With the command key held, the first callback copies the schedule without
                    // awaiting the copy, and it neither highlights the label nor changes the view.
                    if (command_key_down)
                    {
                        duplicate_schedule(schedule["id"]);
                    } else
                    {
                        // Every other label is reset first, so only the tapped one ends up gray on
                        // white.
                        reset_color_schedules();
                        schedule_label.TextColor = Color.Gray;
                        schedule_label.BackgroundColor = Color.White;
                        change_views("schedule");
                        await load_schedule(schedule["id"]);
                    }
                    return true;
                }, async () =>
                {
                    edit_schedule(schedule["id"], schedule["name"]);
                    // An unchecked, locked box makes the create button call update_schedule for
                    // this id.
                    checkbox_smart_template.IsChecked = false;
                    checkbox_smart_template.IsEnabled = false;
                    return true;
                });
            }

            // Smart templates get their own list; their first callback loads the template without
            // switching views.
            smart_templates_sidebar.Children.Clear();   
            List<Dictionary<string, string>> smart_templates = data.get_smart_templates();
            foreach (Dictionary<string, string> smart_template in smart_templates)
            {
                Label schedule_label = new Label();
                schedule_label.Text = smart_template["name"];
                schedule_label.TextColor = Color.FromRgba(0, 0, 0, 0.9);
                schedule_label.Margin = new Thickness(0, 0, 20, 10);
                schedule_label.StyleId = ".schedule_side_bar_label";
                smart_templates_sidebar.Children.Add(schedule_label);
                id(schedule_label, smart_template["id"]);
                double_tapped(schedule_label, async () =>
                {
                    reset_color_schedules();
                    schedule_label.TextColor = Color.Gray;
                    schedule_label.BackgroundColor = Color.White;
                    load_smart_template(smart_template["id"]);
                    return true;
                }, async () =>
                {
                    edit_schedule(smart_template["id"], smart_template["name"]);
                    // A checked, locked box makes the create button rename a smart template rather
                    // than a schedule.
                    checkbox_smart_template.IsChecked = true;
                    checkbox_smart_template.IsEnabled = false;
                    return true;
                });
            }

            return true;
        }

        /// <summary>
        /// Sets current_schedule_id and current_schedule_name, which delete and row saves use, then
        /// rebuilds every row. Example: five stored rows, two with show_id "-1", give three filled
        /// rows plus one empty trailing row, and a running time over 3 items.
        /// </summary>
        public async Task<bool> load_schedule(string schedule_id)
        {
            current_schedule_id = schedule_id;
            string schedule_name = data.get_schedule(schedule_id);
            current_schedule_name = schedule_name;
            schedule_title.Text = schedule_name;

            List<Dictionary<string, string>> schedule_items_items = data.get_schedule_items(schedule_id);
            this.schedule_items.Children.Clear();
            foreach(Dictionary<string, string> schedule_item_dict in schedule_items_items)
            {
                // Rows with show_id "-1" get no visual item, and the running time leaves them out.
                if (schedule_item_dict["show_id"] != "-1")
                {
                    make_schedule_item(schedule_item_dict["show_id"], schedule_item_dict["id"], schedule_item_dict["in_sequence"]);
                }
            }
            // The trailing blank row is initialised with child_added false, so focusing it appends
            // a further blank row and the list keeps an empty row at its end.
            StackLayout end_template = (StackLayout)copy(schedule_item_template);
            this.schedule_items.Children.Add(end_template);
            init_schedule_item(end_template);
            schedule_title.TextColor = Color.Black;
            calculate_running_time(schedule_items_items.Count(item => item["show_id"] != "-1"));
            // This hides the loading indicator that other paths show, such as schedule generation.
            loading.IsVisible = false;
            ((ScrollView)schedule_items.Parent).ScrollToAsync(0, 0, false);
            return true;
        }

        /// <summary>
        /// Looks up the show name by a scan of data.tv_shows. With duplicate ids the last match
        /// wins, and an unknown id leaves the text empty.
        /// </summary>
        private async void make_schedule_item(string show_id, string schedule_item_id, string show_in_sequence)
        {
            string show_value = "";
            foreach (Dictionary<string, string> tv_show in data.tv_shows)
            {
                if(tv_show["id"] == show_id)
                {
                    show_value = tv_show["name"];
                }
            }

            StackLayout schedule_item = (StackLayout)copy(schedule_item_template);
            schedule_items.Children.Add(schedule_item);
            Entry schedule_entry = (Entry)find(schedule_item, "Entry.schedule_entry", false)[0];
            schedule_entry.Text = show_value;
            // Storing show_id and the item id lets a later unfocus update this item instead of
            // creating a new one.
            edit_element_data(schedule_entry, "show_id", show_id);
            id(schedule_entry, schedule_item_id);
            // The input_recieved class makes this row count when the running time is recomputed
            // after a save.
            add_class(schedule_entry, "input_recieved");
              
             
            // child_added is true, so focusing a loaded row never appends a blank row; only the
            // trailing row does.
            init_schedule_item(schedule_item, true, show_in_sequence);
            schedule_entry.Text = show_value;

        }
        /// <summary>
        /// Gives one row its behaviour: delete icon, show typeahead, random toggle, save on
        /// unfocus, auto-append on focus and insert-below. Every handler's closure holds this row's
        /// own elements.
        /// </summary>
        private void init_schedule_item(StackLayout schedule_item, bool child_added = false, string toggle_value = "0")
        {
            Entry schedule_entry = (Entry)find(schedule_item, "Entry.schedule_entry", false)[0];
            Label typeahead_overlay = (Label)find(schedule_item, "Label.schedule_typeahead_overlay", false)[0];
            FlexLayout upper_layout = (FlexLayout)find(schedule_item, "FlexLayout.schedule_item_layout", false)[0];
            Label i = new Label();
            // The delete icon uses the font from the "icon" application resource, read as an
            // OnPlatform value.
            i.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["icon"];
            i.Text = ((char)61184).ToString();
            i.Margin = new Thickness(20, 10, 15, 0);
            upper_layout.Children.Add(i);


            schedule_entry.Opacity = 0.5;
            schedule_entry.TextChanged += delegate (System.Object s, TextChangedEventArgs e)
            {
                if (!has_class(schedule_entry, "input_recieved"))
                {
                    add_class(schedule_entry, "input_recieved");
                }
                // TV show typeahead
                bool found = false;
                foreach (Dictionary<string, string> tv_show in data.tv_shows)
                {
                    // Case-insensitive prefix match on show names; the first hit in data.tv_shows
                    // wins because of found. Example: typing "the o" against "The Office" sets the
                    // text to "The O" and the overlay to the full name. Setting Text here raises
                    // TextChanged again, which matches the same show once more.
                    if (e.NewTextValue != "" && tv_show["name"].ToLower().StartsWith(e.NewTextValue.ToLower()) && !found)
                    {
                        int typed_length = e.NewTextValue.Length;
                        String typeahead_tmp = tv_show["name"].Substring(0, typed_length);
                        schedule_entry.Text = typeahead_tmp;
                        typeahead_overlay.Text = tv_show["name"];
                        found = true;
                        edit_element_data(schedule_entry, "show_id", tv_show["id"]);
                    }
                }
                if (found)
                {
                    return;
                }
                else
                {
                    // No match clears the overlay and any show_id from an earlier match, so the
                    // Unfocused handler saves nothing.
                    typeahead_overlay.Text = "";
                    element_data(schedule_entry).Remove("show_id");
                    schedule_entry.BackgroundColor = Color.White;
                }
            };

            // Pressing return leads into the Unfocused handler, which does the save.
            schedule_entry.Completed += delegate (System.Object s, EventArgs e)
            {
                schedule_entry.Unfocus();
            };

            StackLayout toggle_random = (StackLayout)find(schedule_item, "StackLayout.toggle_random", false)[0];
            bool toggled = false;
            if(toggle_value == "1")
            {
                toggled = true;
            }
            // The callback maps the state string "True" to "1" and anything else to "0", and
            // stores it for the row's current id.
            toggle toggle_state = new toggle(this, toggle_random, toggled, async (_state) =>
            {
                string item_id = id(schedule_entry, null);
                string value = "0";
                if(_state == "True")
                {
                    value = "1";
                }
                data.set_item_random(item_id, value);
                return "";
            });

            // Saves the row when focus leaves. With no id yet, "-1" is sent so data.schedule_item
            // receives a placeholder id; the toggle's state is passed negated. A returned "-1"
            // means nothing was saved and the row is left as typed.
            schedule_entry.Unfocused += async delegate (System.Object s, FocusEventArgs e)
            {
                string item_id = id(schedule_entry, null);
                if(item_id == "")
                {
                    item_id = "-1";
                }
                if (element_data(schedule_entry).ContainsKey("show_id"))
                {
                    string schedule_item_id = data.schedule_item(element_data(schedule_entry)["show_id"], current_schedule_id, item_id, !toggle_state.get_state());
                    if(schedule_item_id != "-1")
                    {
                        // The returned id is stored on the element data, then the row flashes
                        // green for two seconds.
                        edit_element_data(schedule_entry, "id", schedule_item_id);
                        schedule_entry.BackgroundColor = Color.Green;
                        await Task.Delay(2000);
                        schedule_entry.BackgroundColor = Color.White;
                        // The typed prefix is replaced by the full matched name from the overlay.
                        if (typeahead_overlay.Text != "")
                        {
                            schedule_entry.Text = typeahead_overlay.Text;
                        }
                        typeahead_overlay.Text = "";
                        // The running time counts every row that still has input_recieved, so rows
                        // hidden by the delete icon drop out.
                        calculate_running_time(find(schedule_items, "Entry.input_recieved", false).Count);
                    }
                }
                // Order values are rewritten after every unfocus, saved or not, so they track the
                // rows' current positions.
                assign_order_values();
            };

            // child_added is captured by the closure and set to true after the first append, so
            // each blank row adds at most one new row, and only on its first focus.
            schedule_entry.Focused += delegate (System.Object s, FocusEventArgs e)
            {
                if (child_added)
                {
                    return;
                }
                StackLayout new_schedule_item = (StackLayout)copy(schedule_item_template);
                Entry new_schedule_entry = (Entry)find(new_schedule_item, "Entry.schedule_entry", false)[0];
                Label new_typeahead_overlay = (Label)find(new_schedule_item, "Label.schedule_typeahead_overlay", false)[0];
                new_schedule_entry.Text = "";
                new_typeahead_overlay.Text = "";
                schedule_items.Children.Add(new_schedule_item);
                init_schedule_item(new_schedule_item);
                child_added = true;
            };

            // Only rows with an id are deleted; the row is hidden, not removed, and loses
            // input_recieved so later counts skip it.
            tapped(i, async (System.Object s, System.EventArgs e) =>
            {
                string schedule_id = id(schedule_entry, null);
                if (schedule_id != "")
                {
                    data.delete_schedule_item(schedule_id);
                    await schedule_item.FadeTo(0, 350, ease_out_x_2);
                    schedule_item.IsVisible = false;
                    remove_class(schedule_entry, "input_recieved");
                }
            });

            // Inserts a blank row directly below this one. child_added is true, so focusing the
            // inserted row does not also append one at the end.
            tapped((Label)find(schedule_item, "Label.insert_after", false)[0], async (System.Object s, System.EventArgs e) =>
            {
                StackLayout new_schedule_item = (StackLayout)copy(schedule_item_template);
                Entry new_schedule_entry = (Entry)find(new_schedule_item, "Entry.schedule_entry", false)[0];
                Label new_typeahead_overlay = (Label)find(new_schedule_item, "Label.schedule_typeahead_overlay", false)[0];
                new_schedule_entry.Text = "";
                new_typeahead_overlay.Text = "";
                schedule_items.Children.Insert(schedule_items.Children.IndexOf(schedule_item) + 1, new_schedule_item);
                init_schedule_item(new_schedule_item, true);
            });
        }

        /// <summary>
        /// The index counts every entry the query returns, saved or not, and only ids that parse as
        /// a long are written. Example: rows with ids "12", "" and "7" get order values 0 and 2;
        /// the empty one only advances the index.
        /// </summary>
        public void assign_order_values()
        {
            List<Element> schedule_items = find(this.schedule_items, "Entry.schedule_entry", false);
            int i = 0;
            foreach (Element schedule_entry in schedule_items)
            {
                string item_id = id(schedule_entry, null);
                if(item_id != null && item_id != "" && long.TryParse(item_id, out long numeric_id))
                {
                    data.execute("UPDATE schedule_items SET order_value = " + i + " WHERE id = " + numeric_id + ";");
                }
                i++;
            }
        }

        /// <summary>
        /// Starts load_library for type "0" without awaiting it and returns true at once.
        /// </summary>
        public async Task<bool> init_library()
        {
            load_library("0");
            return true;
        }

        private void shows_search_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            check_search_value(e);
        }

        /// <summary>
        /// Debounces search: each keystroke adds one to text_changed_count, waits 1250 ms and takes
        /// one away, and only the call that brings it to zero filters. Example: keys at 0 ms and
        /// 500 ms finish at 1250 ms with a count of 1, which is skipped, and at 1750 ms with 0,
        /// which filters.
        /// </summary>
        private async Task<bool> check_search_value(TextChangedEventArgs e)
        {
            text_changed_count++;
            await Task.Delay(1250);
            text_changed_count--;
            if(text_changed_count == 0)
            {
                // Text that is only whitespace shows every show again.
                if (e.NewTextValue.Trim() == "")
                {
                    foreach (View child in files_container.Children)
                    {
                        child.IsVisible = true;
                    }
                }
                else
                {
                    // The loop casts every child to StackLayout, so files_container must hold only
                    // show items.
                    foreach (StackLayout child in files_container.Children)
                    {
                        // Case-insensitive substring match on the show's name label, with the
                        // search term trimmed.
                        if (((Label)find(child, "Label.show_name", false)[0]).Text.ToLower().IndexOf(e.NewTextValue.Trim().ToLower()) != -1)
                        {
                            child.IsVisible = true;
                        }
                        else
                        {
                            child.IsVisible = false;
                        }
                    }
                }
                ((VisualElement)files_container_scrollview).HeightRequest = 0;
                ((VisualElement)files_container).HeightRequest = 0;
                ((VisualElement)files_container_scrollview).HeightRequest = -1;
                ((VisualElement)files_container).HeightRequest = -1;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the show list from data.get_shows. type changes only the suffix on each count:
        /// "0" gives "episodes" and any other value gives "movies".
        /// </summary>
        public async Task<bool> load_library(string type)
        {
            files_container.Children.Clear();
            List<Dictionary<string, string>> shows = data.get_shows();
            if(shows.Count == 0)
            {
                // An empty library still shows the message and then writes a total of "0 Shows 0
                // Episodes".
                error_message("Your library is empty. To set your TV Shows folder location go to preferences by clicking the button in the bottom-right corner.", false);
            }
            StackLayout show_li = (StackLayout)find(templates, "StackLayout.show_li", false)[0];
            int total_episodes = 0;
            foreach (Dictionary<string, string> show in shows)
            {
                StackLayout show_item = (StackLayout)copy(show_li);
                ((Label)find(show_item, "Label.show_name", false)[0]).Text = show["name"];
                Label episode_count = (Label)find(show_item, "Label.episode_count", false)[0];
                episode_count.Text = show["episode_count"];
                if(type == "0")
                {
                    episode_count.Text = episode_count.Text + " episodes";
                } else
                {
                    episode_count.Text = episode_count.Text + " movies";
                }
                // Convert.ToInt32 throws on a count that is not numeric; a null value gives 0.
                int episode_int = Convert.ToInt32(show["episode_count"]);
                total_episodes += episode_int;
                StackLayout show_settings_container = (StackLayout)find(show_item, "StackLayout.show_settings_container", false)[0];
                Label show_settings_icon = new Label();
                show_settings_icon.Text = ((char)61409).ToString();
                show_settings_icon.FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["icon"];
                show_settings_icon.HorizontalOptions = LayoutOptions.End;
                show_settings_container.Children.Add(show_settings_icon);
                // Opening a show's settings sets show_id and episodes, which the panel handlers
                // read, and removes episode_id so saving needs a new typeahead match.
                tapped(show_item, async (System.Object s, System.EventArgs e) =>
                {
                    show_id = show["id"];
                    episodes = data.get_episodes(show["id"]);
                    element_data(show_settings_entry).Remove("episode_id");
                    load_color_tags();
                    black_overlay.Opacity = 0;
                    black_overlay.IsVisible = true;
                    blur_focused_entry();
                    black_overlay.FadeTo(0.6, 1250, ease_out_3);

                    // show_id is already set here, so if changing IsChecked runs CheckedChanged,
                    // it writes to the tapped show.
                    if (show["decrease_frequency"] == "1")
                    {
                        decrease_toggle.IsChecked = true;
                    } else
                    {
                        decrease_toggle.IsChecked = false;
                    }
                    show_settings.Opacity = 0;
                    show_settings.IsVisible = true;
                    await show_settings.FadeTo(1, 1560, ease_in_out);
                    show_settings_entry.Focus();
                });
                files_container.Children.Add(show_item);
            }
            library_count.Text = shows.Count.ToString() + " Shows " + total_episodes.ToString() + " Episodes";
            loading.IsVisible = false;
            return true;
        }

        /// <summary>
        /// Builds the decrease-frequency checkbox row in code, keeps the checkbox in
        /// decrease_toggle for the show tap handler, and wires the episode typeahead, save, cancel
        /// and reset handlers.
        /// </summary>
        private void init_show_settings()
        {
            CheckBox decrease_frequncy_checkbox = new CheckBox
            {
                IsChecked = false,
            };
            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 20
            };
            Label label_text = new Label
            {
                Text = "Decrease frequency in smart templates",
                TextColor = Color.White
            };
            decrease_frequncy_checkbox.CheckedChanged += delegate (System.Object s, CheckedChangedEventArgs e)
            {
                if (e.Value)
                {
                    data.set_decrease_frequency(show_id, true);
                }
                else
                {
                    data.set_decrease_frequency(show_id, false);
                }
                // The library is reloaded so the show dictionaries captured by the tap handlers
                // hold the new decrease_frequency value on the next tap.
                load_library("0");
            };
            decrease_toggle = decrease_frequncy_checkbox;
            stack.Children.Add(decrease_frequncy_checkbox);
            stack.Children.Add(label_text);
            show_settings.Children.Add(stack);

            show_settings.BackgroundColor = Color.FromRgba(0, 0, 0, 0.75);
            show_settings_entry.TextChanged += async delegate (System.Object s, TextChangedEventArgs e)
            {
                if (!has_class(show_settings_entry, "input_recieved"))
                {
                    add_class(show_settings_entry, "input_recieved");
                }
                bool found = false;
                foreach (Dictionary<string, string> episode in episodes)
                {
                    // Same prefix typeahead as the schedule rows, over episode paths. Example:
                    // typing "s01" against "S01E02.mkv" sets the text to "S01" and shows the full
                    // path behind it.
                    if (e.NewTextValue != "" && episode["path"].ToLower().StartsWith(e.NewTextValue.ToLower()) && !found)
                    {
                        int typed_length = e.NewTextValue.Length;
                        String typeahead_tmp = episode["path"].Substring(0, typed_length);
                        show_settings_entry.Text = typeahead_tmp;
                        show_settings_typeahead.Text = episode["path"];
                        found = true;
                        edit_element_data(show_settings_entry, "episode_id", episode["id"]);
                    }
                }
                if (found)
                {
                    return;
                }
                else
                {
                    show_settings_typeahead.Text = "";
                    show_settings_entry.BackgroundColor = Color.White;
                    // Typed text that matches no episode drops an earlier match. Saving empties
                    // the entry itself before it reads the match, so an empty text keeps it.
                    if (e.NewTextValue != "")
                    {
                        element_data(show_settings_entry).Remove("episode_id");
                    }
                }
            };

            tapped(save_show_settings, async (System.Object s, System.EventArgs e) =>
            {
                Dictionary<string, string> entry_data = element_data(show_settings_entry);
                // Saving needs an episode_id set by a match since the panel was opened. Otherwise
                // the panel stays open.
                if (!entry_data.ContainsKey("episode_id"))
                {
                    return;
                }
                show_settings_entry.Text = "";
                show_settings_typeahead.Text = "";
                // The id comes from the last match in this panel and is sent before the panel
                // closes.
                data.set_last_played_show(entry_data["episode_id"]);
                hide_show_settings();
            });

            tapped(cancel_show_settings, async (System.Object s, System.EventArgs e) =>
            {
                show_settings_entry.Text = "";
                show_settings_typeahead.Text = "";
                hide_show_settings();
            });

            // Resets history for the episodes of the show last opened, and the panel stays open.
            tapped(reset_playback_history, async (System.Object s, System.EventArgs e) =>
            {
                data.reset_playback_history(episodes);
                return;
            });
        }
    }
}
