/*
 * Builds viewing orders from a smart template, a graph whose edge rows (tag_a, tag_b, frequency)
 * link tags. generate_tag_sequence walks that graph at random, using edge weights as odds.
 * generate_schedule turns each tag into a show id, either from all shows or by rotating through
 * the template's source schedules in streaks of random length. generate_playlist runs
 * generate_schedule itself and turns each show id into an episode id, avoiding repeats until a
 * show's episodes run out. generate_smart_template works the other way round and derives a new
 * template's edges from the tag pairs of consecutive items in an existing schedule. Every draw
 * uses the shared NumRand.random, whose state is saved after the tag sequence and after the
 * schedule are made.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using FenleVia;
using System;
using System.Collections.Generic;
using System.Linq;
using NumRand;
using System.Threading.Tasks;

namespace FenleVia
{
    public class smart_template_sequence
    {
        private local_data_instance data;
        /// <summary>
        /// Source entries as read from the template's "sources" JSON: 1-based schedule positions,
        /// or "0" and "-1".
        /// </summary>
        List<string> sources = new List<string>();
        private smart_template smart_template;
        private NumRand.random random;
        private MainPage main_page;


        /// <summary>
        /// Tags reached by the last validate_struture call; the list is rebuilt on each call.
        /// </summary>
        List<string> traversed_tags = new List<string>();
        /// <summary>
        /// Schedule ids resolved from the sources, where "0" stands for the whole show library;
        /// both "0" and "-1" sources are stored as "0".
        /// </summary>
        List<string> schedule_sources_ids = new List<string>();
        /// <summary>
        /// Undirected edge counts keyed "a-b", reset by each generate_smart_template call.
        /// </summary>
        Dictionary<string,int> frequency_count = new Dictionary<string, int>();

        /// <summary>
        /// Sets only data. smart_template stays null and random stays unset until set_numrand, so
        /// of the methods here only generate_smart_template and remove_episode_id can run with
        /// nothing more.
        /// </summary>
        public smart_template_sequence(local_data_instance data)
        {
            this.data = data;
        }
        public void set_numrand(NumRand.random random)
        {
            this.random = random;
        }
        /// <summary>
        /// Sources are 1-based positions into data.get_schedules(), the form
        /// generate_smart_template stores: ["2", "0"] resolves to the id of the second schedule
        /// followed by "0". After the sources are read, the template is loaded again by id, so
        /// later methods use the stored template for id, and a passed template only supplies the
        /// sources.
        /// </summary>
        public smart_template_sequence(local_data_instance data, string id, NumRand.random random, smart_template smart_template, MainPage main_page=null)
        {
            this.data = data;
            this.smart_template = smart_template!=null ? smart_template : this.data.get_smart_template(id);

            List<string> source_ids = new List<string>();
            string sources_raw = this.smart_template.smart_template_values["sources"];
            if (sources_raw != null && sources_raw.Length > 0 && sources_raw!="null")
            {
                source_ids = JsonConvert.DeserializeObject<List<string>>(sources_raw);

                List<Dictionary<string, string>> schedules = this.data.get_schedules();
                foreach (string source_id in source_ids)
                {
                    if (source_id != "0" && source_id != "-1")
                    {
                        int index = Convert.ToInt32(source_id) - 1;
                        schedule_sources_ids.Add(schedules[index]["id"]);
                    }
                    else
                    {
                        schedule_sources_ids.Add("0");
                    }
                }
            }
            sources = source_ids;
            this.smart_template = this.data.get_smart_template(id);
            this.random = random;
            this.main_page = main_page;
        }

        public bool validate_struture()
        {
            // Runs a breadth-first search over the edge rows, treated as undirected, starting at
            // tag_0; queue holds tags that were found but not yet expanded.
            traversed_tags = new List<string>();
            string current_tag = "tag_0";
            // The start tag is marked visited, so it is not queued again when met as a neighbour.
            traversed_tags.Add(current_tag);
            List<string> queue = new List<string>();
            bool weaving = true;
            while (weaving)
            {
                // Every edge row is scanned for each expanded tag, so the cost grows with the
                // number of tags times the number of edges.
                foreach (Dictionary<string, string> row in smart_template.smart_template_color_schemes)
                {
                    if (row["tag_a"] == current_tag)
                    {
                        if (traversed_tags.IndexOf(row["tag_b"]) == -1)
                        {
                            traversed_tags.Add(row["tag_b"]);
                            queue.Add(row["tag_b"]);
                        }
                    }
                    else if (row["tag_b"] == current_tag)
                    {
                        if (traversed_tags.IndexOf(row["tag_a"]) == -1)
                        {
                            traversed_tags.Add(row["tag_a"]);
                            queue.Add(row["tag_a"]);
                        }
                    }
                }
                if (queue.Count > 0)
                {
                    current_tag = queue[0];
                    queue.RemoveAt(0);
                }
                else
                {
                    // The count includes the start tag, so ten distinct tags must be reachable.
                    if (traversed_tags.Count < 10)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// produces the sequence of tags
        /// </summary>
        public List<string> generate_tag_sequence(int sequence_length=100, string last_tag=null)
        {
            // Returns exactly sequence_length tags, or an empty list when the template has no
            // edges. Each step appends the current tag and then picks a neighbour, with odds in
            // proportion to the rounded edge frequency.
            List<string> tag_sequence = new List<string>();

            List<string> tags = new List<string>();

            foreach (Dictionary<string, string> row in smart_template.smart_template_color_schemes)
            {
                if (!tags.Contains(row["tag_a"]))
                {
                    tags.Add(row["tag_a"]);
                }
                if (!tags.Contains(row["tag_b"]))
                {
                    tags.Add(row["tag_b"]);
                }
            }

            if (tags.Count == 0)
            {
                return tag_sequence;
            }

            // A random start is drawn even when last_tag is given, so the random source advances
            // the same way in both cases; last_tag then replaces the start, which lets a new
            // sequence carry on from where an earlier one ended.
            string current_tag = tags[Convert.ToInt32(random.get_values(0, tags.Count - 1, 1)[0])];
            if (last_tag != null)
            {
                current_tag = last_tag;
            }

            while (tag_sequence.Count < sequence_length)
            {
                tag_sequence.Add(current_tag);

                Dictionary<string, int> options_for_next_tag = new Dictionary<string, int>();
                int edges_total = 0;
                foreach (Dictionary<string, string> row in smart_template.smart_template_color_schemes)
                {
                    // Frequencies become whole weights through Math.Round, which rounds halves to
                    // even: "2.5" weighs 2 and "0.4" weighs 0, and an edge that rounds to 0 is
                    // never taken.
                    int edge_value = Convert.ToInt32(Math.Round(Convert.ToDouble(row["frequency"])));
                    bool include = false;
                    if (row["tag_a"] == current_tag)
                    {
                        // Two rows that join the same pair of tags make Add throw an
                        // ArgumentException, because each neighbour can be keyed only once.
                        options_for_next_tag.Add(row["tag_b"], edge_value);
                        include = true;
                    }
                    else if (row["tag_b"] == current_tag)
                    {
                        options_for_next_tag.Add(row["tag_a"], edge_value);
                        include = true;
                    }
                    if (include)
                    {
                        edges_total+=edge_value;
                    }
                }

                // If no neighbour has a positive weight, current_tag stays put and the same tag
                // repeats for the rest of the sequence.
                if (edges_total > 0)
                {
                    int nc = Convert.ToInt32(random.get_values(0, edges_total - 1, 1, true)[0]);

                    int counter = 0;
                    // Weights are laid end to end in dictionary order, and the draw selects the
                    // segment it lands in. Example: weights B 3 and C 1 give a total of 4, so
                    // draws 0 to 2 choose B and a draw of 3 chooses C.
                    foreach (KeyValuePair<string, int> kv in options_for_next_tag)
                    {
                        int edge_value = kv.Value;

                        if ((nc >= counter && nc < counter + edge_value) == true)
                        {
                            current_tag = kv.Key;
                            break;
                        }
                        counter += edge_value;
                    }
                }
            }

            this.random.save_state();

            return tag_sequence;
        }

        /// <summary>
        /// produces a weave of schedule ids based a sequence of tags
        /// </summary>
        public List<string> generate_schedule(List<string> tag_sequence, bool allow_duplicates=true)
        {
            // Adds at most one show id per tag; a tag with no matching show in the current pool
            // adds nothing, so the list can be shorter than tag_sequence.
            List<string> episodes = new List<string>();
            
            List<string> random_pool_ids = schedule_sources_ids;
            // With no sources, or with a single library source, every tag draws from all shows
            // that carry it.
            if (random_pool_ids == null || random_pool_ids.Count == 0 || (random_pool_ids.Count == 1 && random_pool_ids[0] == "0") || (random_pool_ids.Count == 1 && random_pool_ids[0] == "-1"))
            {
                foreach (string tag in tag_sequence)
                {
                    List<string> options = data.shows_with_tag(tag);
                    if (options.Count > 0)
                    {
                        int index = Convert.ToInt32(random.get_values(0, options.Count - 1, 1, true)[0]);
                        episodes.Add(options[index]);
                    }
                }
            }
            else
            {
                Dictionary<string, List<Dictionary<string, string>>> schedule_episodes = new Dictionary<string, List<Dictionary<string, string>>>();
                foreach (string schedule_id in random_pool_ids)
                {
                    // "0" draws from every show, so its streak length comes from the library's
                    // shows; a schedule picked twice is kept once.
                    schedule_episodes[schedule_id] = schedule_id != "0" ? data.get_schedule_items(schedule_id) : data.get_shows();
                }
                  
                if(random_pool_ids.Count > 0)
                {
                    // The first schedule is drawn at random, and its streak length is drawn with
                    // bounds 1 and its item or show count minus 1; an empty schedule keeps -1,
                    // which forces a switch after the first tag.
                    int schedule_pick_id = Convert.ToInt32(random.get_values(0, random_pool_ids.Count - 1, 1)[0]);
                    string current_schedule_id = random_pool_ids[schedule_pick_id];

                    int current_schedule_count = -1;
                    if (schedule_episodes[current_schedule_id].Count > 0)
                    {
                        current_schedule_count = Convert.ToInt32(random.get_values(1, schedule_episodes[current_schedule_id].Count - 1, 1)[0]);
                    }

                    int current_streak = 0;

                    foreach (string tag in tag_sequence)
                    {
                        List<string> options = current_schedule_id != "0" ? data.shows_with_tag(tag, current_schedule_id) : data.shows_with_tag(tag);
                        if (options.Count >= 1)
                        {
                            int index = Convert.ToInt32(random.get_values(0, options.Count - 1, 1, true)[0]);
                            episodes.Add(options[index]);
                            // The streak grows only when a show was added, so a tag with no match
                            // in the current schedule does not use up part of the stay.
                            current_streak++;
                        }

                        // With a single source the schedule never changes. Otherwise the schedule
                        // switches once current_schedule_count shows were taken, or at once when
                        // that count is -1. The new index is drawn again and again until it
                        // differs from the last one, and a fresh streak length is drawn for the
                        // new schedule. Example: with sources A and B and a streak of 2 drawn for
                        // A, two shows come from A and then the run moves to B.
                        if(random_pool_ids.Count > 1 && (current_schedule_count == -1 || current_streak == current_schedule_count))
                        {
                            current_streak = 0;
                            int last_schedule_pick_id = schedule_pick_id;
                            while (schedule_pick_id == last_schedule_pick_id)
                            {
                                schedule_pick_id = Convert.ToInt32(random.get_values(0, random_pool_ids.Count - 1, 1)[0]);
                            }
                            current_schedule_id = random_pool_ids[schedule_pick_id];

                            current_schedule_count = -1;
                            if (schedule_episodes[current_schedule_id].Count > 0)
                            {
                                current_schedule_count = Convert.ToInt32(random.get_values(1, schedule_episodes[current_schedule_id].Count - 1, 1)[0]);
                            }
                        }
                    }
                }

            }
            
            this.random.save_state();

            return episodes;
        }
        public async Task<List<string>> generate_playlist(List<string> tag_sequence, bool limit_repeations=false)
        {
            List<string> episodes = new List<string>();
            // schedule holds show ids, possibly repeated; each one becomes one episode id, and a
            // show whose episode list is empty adds nothing.
            List<string> schedule = this.generate_schedule(tag_sequence);
            
            // Caches each show's candidate episodes so that repeated shows draw without
            // replacement; a show's list is loaded again once it runs out.
            Dictionary<string, List<Dictionary<string, string>>> schedule_history = new Dictionary<string, List<Dictionary<string, string>>>();

            foreach (string episode_id in schedule)
            {
                List<Dictionary<string, string>> episode_history;
                if (schedule_history.ContainsKey(episode_id) == true && schedule_history[episode_id].Count > 0)
                {
                    episode_history = schedule_history[episode_id];
                }
                else
                {
                    // A show's list is fetched the first time the show is seen and again once its
                    // cached list has been emptied, with min_show_count passed along to
                    // get_episodes.
                    episode_history = data.get_episodes(episode_id, data.min_show_count(episode_id));
                    schedule_history[episode_id] = episode_history;
                }
                if(episode_history.Count > 0)
                {
                    int episode_history_index = Convert.ToInt32(random.get_values(0, episode_history.Count - 1, 1)[0]);
                    string sequence_episode_id = episode_history[episode_history_index]["id"];
                    episodes.Add(sequence_episode_id);
                    episode_history.RemoveAt(episode_history_index);
                }
            }
            return episodes;
        }
        /// <summary>
        /// Removes the first occurrence of id from every inner list of the source, order and ids
        /// map; the lists are changed in place, and lists without id are left alone.
        /// </summary>
        public void remove_episode_id(ref Dictionary<string, Dictionary<string, List<string>>> episodes, string id)
        {
            foreach(var source in episodes)
            {
                foreach(var order in source.Value)
                {
                    int index = order.Value.IndexOf(id);
                    if(index != -1)
                    {
                        order.Value.RemoveAt(index);
                    }

                }
            }
        }
        public string generate_smart_template(string schedule_id)
        {
            string schedule_name = data.get_schedule(schedule_id);
            int schedule_index = -1;
            List<Dictionary<string,string>> schedules = data.get_schedules();

            foreach (Dictionary<string,string> schedule in schedules)
            {
                // The schedule's 1-based position in get_schedules is stored as the template's
                // only source, the form the constructor turns back into an id. If schedule_id is
                // not found, the source stays "-1", which the constructor treats like "0", meaning
                // all shows.
                if (schedule["id"] == schedule_id)
                {
                    schedule_index = schedules.IndexOf(schedule)+1;
                }
            }

            List<string> schedule_ids = new List<string>();
            schedule_ids.Add(schedule_index.ToString());

            frequency_count = new Dictionary<string, int>();

            string smart_template_id = data.add_smart_template("Generated from "+schedule_name, false, schedule_ids);

            List<Dictionary<string, string>> items = data.get_schedule_items(schedule_id);
            List<string> last_tags = new List<string>();
            // Items are read in order. For each item whose show has tags, every tag of the
            // previous tagged item is paired with every tag of this one. Items without tags leave
            // last_tags as it was, so the pairing skips over them.
            foreach (Dictionary<string,string> item in items)
            {
                List<string> tags = null;
                if (item.ContainsKey("show_id") && item["show_id"] != null)
                {
                    Dictionary<string, string> show = data.get_show_tags(item["show_id"]);
                    if(show["tags"] != null && show["tags"]!="null" && show["tags"].Length > 0)
                    {
                        tags = JsonConvert.DeserializeObject<List<string>>(show["tags"]);
                    }

                    if(tags!=null)
                    {
                        foreach (string last_tag in last_tags)
                        {
                            foreach (string current_tag in tags)
                            {
                                // Spaces become underscores so that tag names fit into the "a-b"
                                // key.
                                string last_tag_normal = last_tag.Replace(" ", "_");
                                string current_tag_normal = current_tag.Replace(" ", "_");

                                string edge_a = last_tag_normal + "-" + current_tag_normal;
                                string edge_b = current_tag_normal + "-" + last_tag_normal;

                                // A pair counts as one undirected edge whichever way round it was
                                // first stored. Example: after "drama-comedy" is set to 1, a later
                                // comedy-then-drama pair finds edge_b "drama-comedy" and raises it
                                // to 2.
                                if (frequency_count.ContainsKey(edge_a))
                                {
                                    frequency_count[edge_a] += 1;
                                }
                                else if (frequency_count.ContainsKey(edge_b))
                                {
                                    frequency_count[edge_b] += 1;
                                }
                                else
                                {
                                    frequency_count[edge_a] = 1;
                                }
                            }
                        }
                        last_tags = tags;
                    }
                }
            }

            // Each counted pair becomes one edge row of the new template, with its count as the
            // frequency; the key is split back at '-' into its two tags.
            foreach (var combo in frequency_count)
            {
                List<string> tags = new List<string>(combo.Key.Split('-'));
                string tag_a = tags[0];
                string tag_b = tags[1];

                data._smart_template_color_scheme(smart_template_id, tag_a, tag_b, combo.Value);
            }

            return smart_template_id;
        }
    }
}
