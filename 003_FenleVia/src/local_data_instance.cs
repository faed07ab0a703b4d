/*
 * Stores a TV library in SQLite and builds playlist text from it: shows, their episodes, a watch
 * log, schedules of shows, smart templates with tag colour pairs, and folder locations and
 * preferences. Shows and episodes are registered through show and episode, and schedules collect
 * shows through schedule_items rows, each marked random or in sequence. Most writes go through the
 * inherited insert, which is given an id when an existing row is meant, and reads go through
 * query, which returns rows as string dictionaries. The watch_log table is the state everything
 * shares: playlist generation appends to it for each chosen episode, and min_show_count,
 * last_played_episode and get_next_episode_in_sequence read it back, so each pick in a run depends
 * on the picks before it. set_random has to be called before randomize_schedule or the
 * two-argument generate_schedule, because both draw indexes from the random field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using NumRand;
using Xamarin.Forms;
using System.IO;
using System.Data;
using Newtonsoft.Json;

namespace FenleVia
{
	/// <summary>
	/// Adds the schema and all table-specific reads and writes on top of local_data, handing SQL
	/// text, column lists, parameter dictionaries and table names to the inherited query, query_,
	/// insert and execute helpers.
	/// </summary>
	public class local_data_instance : local_data
	{
		/// <summary>
		/// Stays null until set_random is called, so randomize_schedule and the iterating
		/// generate_schedule throw NullReferenceException if they run before that.
		/// </summary>
		private random random;
		/// <summary>
		/// tv_location and movies_location mirror the single preferences row; they are empty
		/// strings until preferences or get_preferences assigns them.
		/// </summary>
		public string tv_location = "";
		public string movies_location = "";
		/// <summary>
		/// Holds the list returned by the latest get_shows call, so it reflects the database only
		/// as of that call.
		/// </summary>
		public List<Dictionary<string, string>> tv_shows;
		public List<Dictionary<string, string>> movies;

        /// <summary>
        /// LocalData danken. init tabeller einmalig ved app loading
        /// </summary>
        public local_data_instance(string group_container_path, MainPage page)
        {
            this.set_page(page);
            // Every statement uses CREATE TABLE IF NOT EXISTS, so running this on each launch
            // leaves existing tables and their rows as they are.
            this.init(@"
                    CREATE TABLE IF NOT EXISTS tv_shows (
                        id INTEGER primary key AUTOINCREMENT,
                        name text,
                        path text,
                        tags text,
					     decrease INTEGER default 0
                    );
                    CREATE TABLE IF NOT EXISTS episodes (
                        id INTEGER primary key AUTOINCREMENT,
                        tv_show_id INTEGER,
                        path TEXT
                    );
                    CREATE TABLE IF NOT EXISTS preferences (
                        id INTEGER primary key AUTOINCREMENT,
                        tv_shows_location TEXT,
                        tv_shows_location_2 TEXT,
                        tv_shows_location_3 TEXT,
                        movies_location TEXT
                    );
                    CREATE TABLE IF NOT EXISTS schedules (
                        id INTEGER primary key AUTOINCREMENT,
                        name TEXT
                    );
                    CREATE TABLE IF NOT EXISTS schedule_items (
                        id INTEGER primary key AUTOINCREMENT,
                        show_id INTEGER,
                        schedule_id INTEGER,
                        in_sequence BOOLEAN DEFAULT 0,
                        order_value INTEGER DEFAULT -1
                    );
                    CREATE TABLE IF NOT EXISTS watch_log (
                        id INTEGER primary key AUTOINCREMENT,
                        episode_id INTEGER
                    );
                    CREATE TABLE IF NOT EXISTS locations (
                        id INTEGER primary key AUTOINCREMENT,
                        location TEXT
                    );
                    CREATE TABLE IF NOT EXISTS smart_templates (
                        id INTEGER primary key autoincrement,
                        name TEXT,
                        sources TEXT
                    );
                    CREATE TABLE IF NOT EXISTS smart_template_color_schemes (
                        id INTEGER primary key autoincrement,
                        tag_a TEXT,
                        tag_b TEXT,
                        smart_template_id integer,
                        frequency double
                    );
                ", group_container_path, "FenleVia");
        }

        public string randomize_schedule(string schedule_id)
        {
			// The schedule's items come back in order_value then id order; they are shuffled into
			// ids by repeatedly removing a random entry.
			List<Dictionary<string, string>> randoms = get_schedule_items(schedule_id);
			List<string> ids = new List<string>();
			bool non_empty = false;
			if (randoms.Count > 0) {
				non_empty = true;
				while (randoms.Count > 0) {
					// Each pass asks random for one value with bounds 0 and Count - 1 and uses it
					// as an index, then removes that entry, so every item is taken exactly once;
					// for [A, B, C] a pick of 1 takes B and the next pick chooses between A and C.
					int index = Convert.ToInt32(this.random.get_values(0, randoms.Count-1, 1)[0]);
					ids.Add(randoms[index]["show_id"]);
					randoms.RemoveAt(index);
				}
			} else {
				// An empty schedule is filled with every known show instead, shuffled the same
				// way; the list is copied so removing entries does not touch the tv_shows field
				// that get_shows also fills.
				List<Dictionary<string, string>> shows = new List<Dictionary<string, string>>(get_shows());
				while (shows.Count > 0) {
					int index = Convert.ToInt32(this.random.get_values(0, shows.Count - 1, 1)[0]);
					ids.Add(shows[index]["id"]);
					shows.RemoveAt(index);
				}
			}
			// clone_id starts as the source schedule, so in the empty case the shuffled shows are
			// added to that schedule itself.
			string clone_id = schedule_id;
			if (non_empty)
			{
				// A schedule that already has items is left as it is; its shuffled show ids go
				// into a new schedule named after it plus " randomized". get_schedule throws if
				// the id has no row.
				clone_id = this.schedule(this.get_schedule(schedule_id) + " randomized");
			}
			foreach (string id in ids) {
				// Items are added through schedule_item's defaults, so in_sequence and order_value
				// are left out of the data and the column defaults 0 and -1 apply; with equal
				// order_value, get_schedule_items orders them by id, which follows the shuffled
				// order.
				this.schedule_item(id, clone_id);
			}
			return clone_id;
        }

        public void duplicate_schedule(string schedule_id)
        {
            // Converting to int before joining it into the SQL means only digits reach the query
            // text; input that is not a number throws FormatException here.
            string schedule_key = Convert.ToInt32(schedule_id).ToString();
            List<Dictionary<string, object>> schedule_items = this.query_("SELECT * FROM schedule_items WHERE schedule_id = " + schedule_key);
			// [0] throws when no schedule has this id. Removing id leaves only the other columns,
			// so insert writes a new schedule row with the same name and returns its id.
			Dictionary<string, object> data = this.query_("SELECT * FROM schedules WHERE id = " + schedule_key)[0];
			data.Remove("id");
			string clone_id = this.insert(data, "schedules");
            foreach (Dictionary<string, object> item in schedule_items)
            {
				// Only show_id, in_sequence and order_value are copied; the item's own id and old
				// schedule_id are dropped, and the values are converted from the object types
				// query_ returns.
				Dictionary<string, object> item_data = new Dictionary<string, object>{
					{"show_id", Convert.ToInt32(item["show_id"])},
					{"in_sequence", Convert.ToBoolean(item["in_sequence"])},
					{"order_value", Convert.ToInt32(item["order_value"])}
				};
				// Each copied item is pointed at the new schedule, so the source schedule keeps
				// its own items unchanged.
				item_data["schedule_id"] = Convert.ToInt32(clone_id);
				this.insert(item_data, "schedule_items");
            }
        }

        /// <summary>
        /// Gets the locations registred in the locations table as a list of dictionary
        /// </summary>
        /// <returns>The locations.</returns>
        public List<Dictionary<string, string>> get_locations()
        {
            return this.query("SELECT * FROM locations");
        }

        /// <summary>
        /// Sets the decrease frequency of a show
        /// </summary>
        /// <param name="show_id">Show identifier.</param>
        /// <param name="decrease">If set to <c>true</c> decrease.</param>
        public void set_decrease_frequency(string show_id, bool decrease)
        {
            // The flag is stored as 0 or 1; shows_with_tag compares decrease to "1" and lists
            // those shows once instead of twice.
            int decrease_value = 0;
            if (decrease) {
                decrease_value = 1;
            }
            Dictionary<string, object> data = new Dictionary<string, object>{
                {"id", Convert.ToInt32(show_id)},
                {"decrease", decrease_value}
            };
            // The id is part of the data, which tells insert which tv_shows row to write the
            // decrease value to.
            this.insert(data, "tv_shows");
        }

        /// <summary>
        /// Save the locations and returns whether any locations are removed
        /// </summary>
        /// <returns><c>true</c> if locations are removed.</returns>
        /// <param name="locations">Locations.</param>
        /// <param name="commit">If set to <c>true</c> commit.</param>
        public bool save_locations(List<string> locations, bool commit = false)
        {
            // Duplicates are removed first so one folder listed twice counts once in the
            // comparison below.
            locations = locations.Distinct().ToList();
			List<string> saved_locations = new List<string>();
			foreach (Dictionary<string, string> row in this.get_locations())
			{
				saved_locations.Add(row["location"]);
			}
            // Except compares as sets: with saved [a, b] and new [b, c], added is [c] and removed
            // is [a], and the method returns true.
            List<string> added = locations.Except(saved_locations).ToList();
            List<string> removed = saved_locations.Except(locations).ToList();
            // Without commit the lists are only computed, so a caller can ask whether a save would
            // drop locations before writing anything.
            if (commit)
            {
                foreach(string location in removed)
                {
                    this.execute("DELETE FROM locations WHERE location = @location", new Dictionary<string, string>
                    {
                        {"location", location}
                    });
                }
                foreach(string location in added)
                {
                    // Added locations are written through a statement built on the inherited
                    // connection rather than through insert, each with only the location column.
                    new statement(this.get_connection()).generate(new Dictionary<string, object>
                    {
                        {"location", location}
                    }, "locations").ExecuteNonQuery();
                }
            }
            // The result reports removals only; a save that only adds locations returns false.
            return removed.Count > 0;
        }

        /// <summary>
        /// Sätt random, för att användas
        /// </summary>
        /// <param name="random">Random.</param>
        public void set_random(random random)
        {
            // Later random draws in randomize_schedule and generate_schedule use the object given
            // here.
            this.random = random;
        }

        public void test_query_1()
        {
            // Appends a watch_log row for episode id 1, which min_show_count and
            // last_played_episode count like any other playback.
            this.insert(new Dictionary<string, object>{
                {"episode_id", "1"}
            }, "watch_log");
        }

        /// <summary>
        /// Sparar episodens id
        /// </summary>
        /// <returns>The last played show.</returns>
        /// <param name="episode_id">Episode identifier.</param>
        public string set_last_played_show(string episode_id)
        {
            // Each call appends a new row, so one episode can be logged many times; watch counts
            // come from how many rows it has, and the row with the highest id is the latest
            // playback.
            return this.insert(new Dictionary<string, object>{
                {"episode_id", episode_id}
            }, "watch_log");
        }

        public void reset_playback_history(List<Dictionary<string, string>> episodes)
        {
            foreach (Dictionary<string, string> episode in episodes)
            {
                string id = episode["id"];
                // Blank ids are skipped. Deleting every log row for an episode resets its watch
                // count to zero, which brings it back into the least-watched pool and changes
                // where sequenced shows resume.
                if (id.Trim().Length > 0) {
                    this.execute("DELETE FROM watch_log WHERE episode_id = @id", new Dictionary<string, string>
                    {
                        {"id", id}
                    });
                }
            }
        }

        /// <summary>
        /// Deletes all playback logs in the app (not able to undo)
        /// </summary>
        public void reset_all_playback_history()
        {
            // Clears every watch count at once, so all episodes become equally least-watched and
            // every sequenced show starts again from its first episode.
            this.execute("DELETE FROM watch_log");
        }

        /// <summary>
        /// Sett ny serie, retunererer serie-id (perserie id)
        /// </summary>
        /// <returns>The show.</returns>
        /// <param name="path">Path.</param>
        public string show(string path)
        {
            Dictionary<string, object> data = new Dictionary<string, object>{
                {"path", path}
            };
            // The show's name is the last path segment: "/media/tv/Show A" gives "Show A", while a
            // path ending in a separator gives an empty name.
            List<string> parts = new List<string>(path.Split(Path.DirectorySeparatorChar));
            string name = parts[parts.Count - 1];
            string query = "SELECT id FROM tv_shows WHERE name = @name";
            Dictionary<string, string> arguments = new Dictionary<string, string>{
                {"name", name}
            };
            List<string> fields = new List<string>{
                "id"
            };
            // Shows are matched by name and not by path, so two folders with the same last segment
            // resolve to the same show id.
            List<Dictionary<string, string>> rows = this.query(query, fields, arguments);
            if (rows.Count > 0)
            {
                // The found id is added only when a row exists; otherwise data carries no id and
                // insert gets path and name alone.
                data.Add("id", rows[0]["id"]);
            }
            data.Add("name", name);
            // The returned id is what callers pass on as tv_show_id when registering that show's
            // episodes.
            return this.insert(data, "tv_shows");
        }

        /// <summary>
        /// Update tags field for show
        /// </summary>
        /// <returns>The tags.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="tags">Tags.</param>
        public bool show_tags(string id, string tags)
        {
            // Writes only the tags text for the given id and returns true in every case,
            // regardless of whether a row matched.
            this.insert(new Dictionary<string, object>
            {
                {"id", id},
                {"tags", tags}
            }, "tv_shows");
            return true;
        }

        /// <summary>
        /// Registrerer en episode. Legger til ny eller oppdaterer eksisterende
        /// </summary>
        /// <returns>The episode.</returns>
        /// <param name="tv_show_id">TV show identifier.</param>
        /// <param name="path">Path.</param>
        public string episode(string tv_show_id, string path)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"tv_show_id", tv_show_id},
                {"path", path}
            };
            // An episode is matched on both path and show id, so the same file registered under
            // two shows yields two rows.
            string query = "SELECT id FROM episodes WHERE path = @path AND tv_show_id = @tv_show_id";
            Dictionary<string, string> arguments = new Dictionary<string, string>
            {
                {"path", path},
                {"tv_show_id", tv_show_id}
            };
            List<string> fields = new List<string>{
                "id"
            };
            List<Dictionary<string, string>> rows = this.query(query, fields, arguments);
            if (rows.Count > 0)
            {
                // With a match, the existing id goes into the data so insert writes to that row
                // instead of adding a second one for the same file.
                data.Add("id", rows[0]["id"]);
            }
            return this.insert(data, "episodes");
        }

        /// <summary>
        /// Legg lagre innstillinger
        /// </summary>
        /// <param name="tv_shows_location">Tv shows location.</param>
        /// <param name="playlist_location">Playlist location.</param>
        public void preferences(string tv_shows_location, string playlist_location)
        {
            // All previous rows are deleted first so the table holds at most the row written
            // below, which get_preferences reads as rows[0].
            this.execute("DELETE FROM preferences");
            this.tv_location = tv_shows_location;
            this.movies_location = playlist_location;
            // Only tv_shows_location and movies_location are written; tv_shows_location_2 and
            // tv_shows_location_3 are left unset.
            this.insert(new Dictionary<string, object>{
                {"tv_shows_location", tv_shows_location},
                {"movies_location", playlist_location}
            }, "preferences");
        }

        /// <summary>
        /// metode for å hente inn preferences
        /// </summary>
        /// <returns>The preferences.</returns>
        public Dictionary<string, string> get_preferences()
        {
            List<Dictionary<string, string>> rows = this.query("SELECT tv_shows_location, movies_location FROM preferences", new List<string>{
                "tv_shows_location",
                "movies_location"
                });
            // With no saved preferences an empty dictionary is returned and tv_location and
            // movies_location keep their previous values.
            if (rows.Count == 0) {
                return new Dictionary<string, string>(); ;
            }
            // The fields are refreshed from the stored row so later code reading tv_location and
            // movies_location sees what is saved.
            this.tv_location = rows[0]["tv_shows_location"];
            this.movies_location = rows[0]["movies_location"];
            return rows[0];
        }

        /// <summary>
        /// Henter tidligere oppdaget shows med episoder
        /// </summary>
        /// <returns>The shows.</returns>
        public List<Dictionary<string, string>> get_shows()
        {
            // episode_count comes from a subquery per show, and the decrease column is returned
            // under the name decrease_frequency.
            List<Dictionary<string, string>> shows = this.query("SELECT tv_shows.id as id, tv_shows.name as name, tv_shows.path as path, tv_shows.decrease as decrease_frequency, (SELECT COUNT(*) FROM episodes WHERE episodes.tv_show_id = tv_shows.id) as episode_count FROM tv_shows", new List<string>{
                "id",
                "name",
                "path",
                "decrease_frequency",
                "episode_count"
                }); ;
            // The result is also kept in tv_shows, replacing whatever an earlier call stored
            // there.
            this.tv_shows = shows;
            return shows;
        }

        public Dictionary<string, string> get_show(string id)
        {
            // Only the path column is returned; a missing id gives null rather than an empty
            // dictionary.
            List<Dictionary<string, string>> rows = this.query("SELECT path FROM tv_shows WHERE id = @id", new List<string>{
                "path"
            }, new Dictionary<string, string>{
                {"id", id}
            });
            if (rows.Count > 0)
            {
                return rows[0];
            }
            return null;
        }

        public Dictionary<string, string> get_show_tags(string id)
        {
            // A null id returns null before any query; an id with no row also returns null, while
            // a found row holds just the tags text.
            if (id == null) {
                return null;
            }
            List<Dictionary<string, string>> rows = this.query("SELECT tags FROM tv_shows WHERE id = @id", new List<string>{
                "tags"
            }, new Dictionary<string, string>{
                {"id", id}
            });
            if (rows.Count > 0)
            {
                return rows[0];
            }
            return null;
        }

        public smart_template get_smart_template(string id)
        {
            if(id == null)
            {
                return null;
            }
            // An id with no template row leaves smart_template_values unassigned on the returned
            // object instead of returning null.
            List<Dictionary<string, string>> rows = this.query("SELECT * FROM smart_templates WHERE id = @id", new List<string>{
                "id",
                "name",
                "sources"
            }, new Dictionary<string, string>{
                {"id", id}
            });
            // A template object is returned for every non-null id, and its colour schemes are
            // loaded by smart_template_id even when the template row itself is missing.
            smart_template template = new smart_template();
            if (rows.Count > 0)
            {
                template.smart_template_values = rows[0];
            }
            template.smart_template_color_schemes = this.query("SELECT * FROM smart_template_color_schemes WHERE smart_template_id = @id", new List<string>{
                "id",
                "tag_a",
                "tag_b",
                "smart_template_id",
                "frequency"
            }, new Dictionary<string, string>{
                {"id", id}
            });
            return template;
        }

        public string update_smart_template(string id, string sources)
        {
            // Passing the id with sources writes the new sources text for that template and
            // returns what insert returns.
            return this.insert(new Dictionary<string, object>
            {
                {"id", id},
                {"sources", sources}
            }, "smart_templates");
        }

        public string add_smart_template(string name, bool default_values = true, List<string> sources = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"name", name},
            };
            // A null list is stored as an empty string; otherwise sources is stored as a JSON
            // array, such as ["a","b"] for two entries.
            if(sources == null)
            {
                data.Add("sources", "");
            }
            else
            {
                data.Add("sources", JsonConvert.SerializeObject(sources));
            }
            // The new template's id is needed before the colour scheme rows below, which refer to
            // it through smart_template_id.
            string smart_template_id = this.insert(data, "smart_templates");
            if (default_values)
            {
                // The default scheme is ten rows pairing each tag with the next one, all with
                // frequency 1.0.
                for(int i = 0; i < 10; ++i)
                {
                    string tag_a = "tag_" + i.ToString();
                    int k = i + 1;
                    // The last pair wraps around: at i = 9, k becomes 10 and is reset to 0, so
                    // tag_9 pairs with tag_0 and the ten pairs form a closed ring.
                    if(k == 10)
                    {
                        k = 0;
                    }
                    string tag_b = "tag_" + k.ToString();
                    this.insert(new Dictionary<string, object>
                    {
                        {"smart_template_id", smart_template_id},
                        {"tag_a", tag_a},
                        {"tag_b", tag_b},
                        {"frequency", 1.0}
                    }, "smart_template_color_schemes");
                }
            }
            return smart_template_id;
        }

        public List<Dictionary<string, string>> get_smart_templates()
        {
            return this.query("SELECT * FROM smart_templates");
        }

        public string _smart_template_color_scheme (string smart_template_id, string tag_a = null, string tag_b = null, double frequency = 1.0f, string id = null)
        {
            // frequency is always sent, defaulting to 1.0, while tags are added only when given,
            // so a call can change frequency without sending tag values.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"smart_template_id", smart_template_id},
                {"frequency", frequency}
            };
            if (tag_a != null)
            {
                data.Add("tag_a", tag_a);
            }
            if (tag_b != null)
            {
                data.Add("tag_b", tag_b);
            }
            // A null id or the text "-1" means a new row is meant, so no id goes into the data;
            // any other id targets that colour scheme row.
            if (id != null && id != "-1")
            {
                data.Add("id", id);
            }
            return this.insert(data, "smart_template_color_schemes");
        }

        public bool delete_smart_template(string id) {
            this.execute("DELETE FROM smart_templates WHERE id = @id", new Dictionary<string, string>
            {
                {"id", id}
            });
            return true;
        }

        public bool delete_color_scheme(string id)
        {
            this.execute("DELETE FROM smart_template_color_schemes WHERE id = @id", new Dictionary<string, string>
            {
                {"id", id}
            });
            return true;
        }

        public List<Dictionary<string, string>> get_episodes(string id)
        {
            // Episodes are sorted by path as text, and that order defines what comes next for
            // sequenced shows; "E10" sorts before "E2", so numbering without zero padding plays
            // out of order.
            return this.query("SELECT * FROM episodes WHERE tv_show_id = @show_id ORDER BY path ASC", new List<string>{
                "id",
                "tv_show_id",
                "path"
            }, new Dictionary<string, string>{
                {"show_id", id}
            });
        }

        public List<Dictionary<string, string>> get_episodes(string id, int min_count)
        {
            // Returns only episodes watched at most min_count times; with counts 0, 1 and 2 and
            // min_count 0 only the first is returned. min_count is an int, so its text in the SQL
            // is always a number.
            return this.query("SELECT * FROM episodes WHERE tv_show_id = @show_id AND (SELECT COUNT(*) FROM watch_log WHERE watch_log.episode_id = episodes.id) <= " + min_count.ToString(),
                new List<string>{
                "id",
                "tv_show_id",
                "path"
            }, new Dictionary<string, string>{
                {"show_id", id}
            });
        }

        public string schedule(string name)
        {
            return this.insert(new Dictionary<string, object>{
                {"name", name}
            }, "schedules");
        }

        public string schedule_item(string show_id, string schedule_id, string schedule_item_id = "-1", bool random = true)
        {
            Dictionary<string, object> data = new Dictionary<string, object>{
                {"show_id", show_id},
                {"schedule_id", schedule_id}
            };
            // "-1" is the marker for a new item; any other value is sent as the id of an existing
            // schedule item.
            if (schedule_item_id != "-1")
            {
                data.Add("id", schedule_item_id);
            }
            
            // in_sequence is set to "1" only when random is false; otherwise it is left out of the
            // data, and a new row gets the column default 0, meaning random picks.
            if(random == false) {
                data.Add("in_sequence", "1");
            }
            return this.insert(data, "schedule_items");
        }

        public void set_item_random(string id, string in_sequence)
        {
            // in_sequence is written as given; generate_schedule treats "0" as random and any
            // other value as in sequence.
            this.insert(new Dictionary<string, object>
            {
                {"id", id},
                {"in_sequence", in_sequence}
            }, "schedule_items");
        }

        public void delete_episode(string id)
        {
            this.execute("DELETE FROM episodes WHERE id = @id", new Dictionary<string, string>
            {
                {"id", id}
            }
            );
        }

        public string get_schedule(string id)
        {
            List<Dictionary<string, string>> rows = this.query("SELECT name FROM schedules WHERE id = @id", new List<string>{
                "name"
            }, new Dictionary<string, string>{
                {"id", id}
                });
            // rows[0] throws when no schedule has this id; otherwise the stored name is returned.
            return rows[0]["name"];
        }

        public List<Dictionary<string, string>> get_schedule_items(string id)
        {
            // Items are ordered by order_value and then by id, so items sharing the default
            // order_value of -1 come out in insertion order.
            return this.query("SELECT * FROM schedule_items WHERE schedule_id = @id ORDER BY order_value, id ASC", new List<string>{
                "id",
                "show_id",
                "schedule_id",
                "in_sequence"
                }, new Dictionary<string, string>{
                {"id", id}
                });
        }

        public List<Dictionary<string, string>> get_schedules()
        {
            return this.query("SELECT * FROM schedules", new List<string>{
                "id",
                "name"
                });
        }

        public List<episode> get_episodes_verify()
        {
            List<string> fields = new List<string>
            {
                "id",
                "path"
            };
            List<episode> episodes = new List<episode>();
            // The callback reads the rows itself: column 0 as an int turned into text for id and
            // column 1 as path, adding each to episodes, which is returned once query finishes.
            this.query("SELECT id, path FROM episodes", fields, null, (SqliteDataReader result) => {
                while (result.Read())
                {
                    episodes.Add(new episode(){
                        id = result.GetInt32(0).ToString(),
                        path = result.GetString(1)
                    });
                }
                return true;
            });
            return episodes;
        }

        public void delete_schedule(string id)
        {
            this.execute("DELETE FROM schedules WHERE id = @id", new Dictionary<string, string>
            {
                {"id", id}
            }
            );
        }

        public void delete_schedule_item(string id)
        {
            this.execute("DELETE FROM schedule_items WHERE id = @id", new Dictionary<string, string>
            {
                {"id", id}
            }
            );
        }

        public void update_smart_template_name(string id, string name)
        {
            this.insert(new Dictionary<string, object>
            {
                {"id", id},
                {"name", name}
            }, "smart_templates");
        }

        public void update_schedule(string id, string name)
        {
            this.insert(new Dictionary<string, object>
            {
                {"id", id},
                {"name", name}
            }, "schedules");
        }

        public List<Dictionary<string, string>> shows_without_tags()
        {
            // A tags value of "[]" counts as untagged along with NULL and the empty string.
            return this.query("SELECT * FROM tv_shows WHERE tags IS NULL OR tags = '' OR tags = '[]'");
        }

        public string generate_schedule(List<string> result_items)
        {
            string schedule_content = "";
            List<string> chars = new List<string>{"[", "]"};
            List<string> replacement_chars = new List<string> {"%5B", "%5D"};
            // Each result_item is an episode id, and it is logged to watch_log before its path is
            // looked up, so an id with no episode row still gets a log entry.
            foreach (string result_item in result_items)
            {
                // legg i map over hvilke episoder som er avspilt i randomisert playliste (siden tidligere)
                this.set_last_played_show(result_item);
                // Each entry starts with the same fixed #EXTINF line; when the id has no episode
                // row only this line is written, with no path after it.
                schedule_content = schedule_content + "#EXTINF:1448,0" + "\n";
                int i = 0;
                List<Dictionary<string, string>> rows = this.query("SELECT path FROM episodes WHERE id = @id", new List<string>{
                    "path"
                }, new Dictionary<string, string>{
                    {"id", result_item}
                });
                if (rows.Count > 0)
                {
                    string path = rows[0]["path"];
                    // chars and replacement_chars are paired by index through i, so "[" becomes
                    // "%5B" and "]" becomes "%5D"; "S01 [HD].mkv" becomes "S01 %5BHD%5D.mkv".
                    foreach (string s in chars)
                    {
                        path = path.Replace(s, replacement_chars[i]);
                        i++;
                    }
                    schedule_content = schedule_content + path + "\n";
                }
            }
            return schedule_content;
        }

        /// <summary>
        /// Returns the id to play after the given episode, or the given id unchanged when the
        /// episode is unknown or its show is not sequenced anywhere.
        /// </summary>
        public string get_next_episode_in_sequence(string episode_id)
        {
            List<Dictionary<string, string>> rows_0 = this.query("SELECT * FROM episodes WHERE id = @id", new List<string>{
                "id",
                "tv_show_id",
                "path"
            }, new Dictionary<string, string>{
                {"id", episode_id}
            });
            // An id with no episode row is returned as passed, and nothing else is queried.
            if(rows_0.Count <= 0) {
                return episode_id;
            }
            string show_id = rows_0[0]["tv_show_id"];
            // Counts in-sequence items for this show across all schedules, so one sequenced item
            // anywhere makes the show sequenced here.
            List<Dictionary<string, string>> rows_1 = this.query("SELECT COUNT(*) as count FROM schedule_items WHERE show_id = @show_id AND schedule_items.in_sequence = 1", new List<string>{
                "count"
            }, new Dictionary<string, string>{
                {"show_id", show_id}
            });
            // The position comes from the latest watch_log entry for the show, not from the
            // episode id that was passed in.
            if (Convert.ToInt32(rows_1[0]["count"]) > 0) {
                Dictionary<string, string> row_0 = this.last_played_episode(show_id);
                string last_played_episode_id = null;
                if (row_0 != null) {
                    last_played_episode_id = row_0["episode_id"];
                }
                List<Dictionary<string, string>> rows_2 = this.get_episodes(show_id);
                if (rows_2.Count > 0) {
                    bool start_looking = false;
                    string first_id = rows_2[0]["id"];
                    bool found_new_episode = false;
                    // The loop takes the episode right after the last played one in path order:
                    // for episodes [4, 7, 9] with 7 last played it returns 9.
                    if (last_played_episode_id != null) {
                        foreach (Dictionary<string, string> row_2 in rows_2) {
                            if (start_looking && found_new_episode == false) {
                                episode_id = row_2["id"];
                                found_new_episode = true;
                            }
                            if (row_2["id"] == last_played_episode_id) {
                                start_looking = true;
                            }
                        }
                    }
                    // With nothing logged, or when the last played episode is the final one, the
                    // show wraps to its first episode: with 9 last played in [4, 7, 9] the result
                    // is 4.
                    if (found_new_episode == false) {
                        episode_id = first_id;
                    }
                }
            }
            return episode_id;
        }

        /// <summary>
        /// geerer randomisert spilleliste med tidligere informasjon om shows og schedule_item_id
        /// </summary>
        /// <returns>The schedule.</returns>
        /// <param name="schedule_id">Schedule identifier.</param>
        public string generate_schedule(string schedule_id, string iterations)
        {
            // Builds a playlist of iterations rounds over the schedule's items, picking one
            // episode per item per round and logging each pick as it is made.
            string schedule_content = "";
            int iteration = 0;
            // iterations arrives as text and is converted to int, so text that is not a number
            // throws FormatException; zero or a negative value yields an empty playlist.
            int limit = Convert.ToInt32(iterations);
            List<string> result_items = new List<string>();
            // Items are loaded once and reused in every round, in order_value then id order.
            List<Dictionary<string, string>> items = this.get_schedule_items(schedule_id);
            for (; iteration < limit; iteration++)
            {
                foreach (Dictionary<string, string> item in items)
                {
                    string in_sequence = item["in_sequence"];
                    string str_id = null;
                    string str_path = null;
                    string subdirectories = this.get_show(item["show_id"])["path"];
                    if (subdirectories.Substring(subdirectories.Length - 1, 1) != System.IO.Path.DirectorySeparatorChar.ToString())
                    {
                        string.Concat(subdirectories, Path.DirectorySeparatorChar);
                    }
                    // Random items draw only from the least-watched episodes of their show, so
                    // repeats wait until every episode has been played as often.
                    if (in_sequence == "0")
                    {
                        int min_show_count = this.min_show_count(item["show_id"]);
                        List<Dictionary<string, string>> rows_0 = this.get_episodes(item["show_id"], min_show_count);
                        if (rows_0.Count > 0)
                        {
                            // Because each pick is logged before the next round, for a show with
                            // three unwatched episodes the first round picks one of three and the
                            // second picks from the remaining two.
                            int row_random = Convert.ToInt32(random.get_values(0, rows_0.Count - 1, 1)[0]);
                            str_id = rows_0[row_random]["id"];
                            str_path = rows_0[row_random]["path"];
                        }
                    }
                    else
                    {
                        // In-sequence items resume after the latest logged episode; since each
                        // pick is logged right away, the next round moves on one episode and wraps
                        // to the first after the last.
                        Dictionary<string, string> row_0 = this.last_played_episode(item["show_id"]);
                        string last_played_episode_id = null;
                        if(row_0 != null) {
                            last_played_episode_id = row_0["episode_id"];
                        }
                        List<Dictionary<string, string>> rows_0 = this.get_episodes(item["show_id"]);
                        if (rows_0.Count > 0)
                        {
                            bool start_looking = false;
                            string first_id = rows_0[0]["id"];
                            bool found_new_episode = false;
                            if (last_played_episode_id != null)
                            {
                                foreach (Dictionary<string, string> row_2 in rows_0)
                                {
                                    if (start_looking && found_new_episode == false)
                                    {
                                        str_id = row_2["id"];
                                        str_path = row_2["path"];
                                        found_new_episode = true;
                                    }
                                    if (row_2["id"] == last_played_episode_id)
                                    {
                                        start_looking = true;
                                    }
                                }
                            }
                            if (found_new_episode == false)
                            {
                                str_id = first_id;
                                str_path = rows_0[0]["path"];
                            }
                        }
                    }
                    // A show with no episodes leaves str_id null and adds nothing for that item in
                    // that round.
                    if(str_id != null) {
                        this.set_last_played_show(str_id);
                        result_items.Add(str_path); // filsti
                    }
                }
            }
            // behandle store og spesielle bokstaver i URL: [=%5b]=%5d
            List<string> chars = new List<string> { "[", "]" };
            List<string> replacement_chars = new List<string> { "%5B", "%5D" };
            // Paths are written as in the other generate_schedule overload, each after the same
            // #EXTINF line with square brackets replaced by %5B and %5D.
            foreach (string result_item in result_items)
            {
                schedule_content = schedule_content + "#EXTINF:1448,0" + "\n";
                int i = 0;
                string path = result_item;
                foreach(string s in chars) {
                    path = path.Replace(s, replacement_chars[i]);
                    i++;
                }
                schedule_content = schedule_content + path + "\n";
            }
            return schedule_content;
        }

        public List<string> shows_not_in(string schedule_id)
        {
            List<string> results = new List<string>();
            // A show qualifies when none of its schedule items belong to the given schedule; items
            // in other schedules do not matter.
            string query = "SELECT * FROM tv_shows WHERE (SELECT COUNT(*) FROM schedule_items WHERE schedule_items.show_id = tv_shows.id " + " AND schedule_items.schedule_id = @schedule_id) = 0";
            List<Dictionary<string, string>> rows = this.query(query, new List<string>{
                "id",
                "name",
                "path",
                "tags",
                "decrease"
            }, new Dictionary<string, string>{
                {"schedule_id", schedule_id}
            });
            foreach(Dictionary<string, string> row in rows)
            {
                results.Add(row["name"]);
            }
            // The list is never empty: with no matching shows it holds one text entry instead of a
            // show name.
            if(results.Count == 0) {
                results.Add("no shows not in schedule");
            }
            return results;
        }

        public List<string> shows_with_tag(string tag, string schedule_id = null) {
            // The tag is wrapped in % for LIKE, so it matches anywhere in the tags text: "drama"
            // also matches a show tagged "melodrama".
            string query = "SELECT tv_shows.id as id, tv_shows.decrease as decrease FROM tv_shows WHERE tags LIKE @tag";
            Dictionary<string, string> arguments = new Dictionary<string, string>{
                {"tag", "%" + tag + "%"}
            };
            // With a schedule id, only shows having an item in that schedule are considered; a
            // show with two items there yields two rows.
            if (schedule_id != null) {
                query = "SELECT tv_shows.id as id, tv_shows.decrease as decrease FROM tv_shows, schedule_items WHERE schedule_items.show_id = tv_shows.id AND schedule_items.schedule_id = @schedule_id AND tags LIKE @tag";
                arguments.Add("schedule_id", schedule_id);
            }
            List<string> shows = new List<string>();
            List<string> decrease = new List<string>();
            List<Dictionary<string, string>> rows = this.query(query, new List<string>{
                "id",
                "decrease"
            }, arguments);
            foreach (Dictionary<string, string> row in rows)
            {
                shows.Add(row["id"]);
                if(row["decrease"] == "1") {
					decrease.Add(row["id"]);
                }
			}
            List<string> results = new List<string>();
            // Shows whose episode count comes back as "0" are skipped, so every returned id has at
            // least one episode.
            foreach (string show in shows) {
				string show_count_query = "SELECT COUNT(*) as count FROM episodes WHERE tv_show_id = @show_id";
                string show_count = this.query(show_count_query, new List<string>{
                    "count"
                }, new Dictionary<string, string>{
                    {"show_id", show}
                })[0]["count"];
                if (show_count != "0") {
                    // Shows not marked decrease are added twice and marked shows once: A with
                    // decrease 0, B with decrease 1 and C with no episodes give [A, A, B].
                    if (decrease.IndexOf(show) == -1)
                    {
                        results.Add(show);
                    }
                    results.Add(show);
                }
            }
            return results;
        }

        public string init_schedule_with_items(string name, List<string> show_ids) {
            string schedule_id = this.schedule(name);
            foreach(string show_id in show_ids) {
                // Items are written with only schedule_id and show_id, so in_sequence and
                // order_value take their column defaults of 0 and -1.
                this.insert(new Dictionary<string, object>
                {
                    {"schedule_id", schedule_id},
                    {"show_id", show_id}
                }, "schedule_items");
            }
            return schedule_id;
        }

        public List<string> episodes_with_tag(string tag, string schedule_id = null) {
            List<string> results = new List<string>();
            // shows may hold an id more than once, as shows_with_tag returns it, and each
            // occurrence adds that show's episodes again.
            List<string> shows = this.shows_with_tag(tag, schedule_id);
            List<int> episode_counts = new List<int>();
            List<List<Dictionary<string, string>>> episodes_ = new List<List<Dictionary<string, string>>>();
            foreach (string show in shows) {
                // Only each show's least-watched episodes are taken, using the same minimum that
                // generate_schedule uses for random items.
                int min_show_count = this.min_show_count(show);
                List<Dictionary<string, string>> show_episodes = this.get_episodes(show, min_show_count);
                int episode_count = show_episodes.Count;
                episode_counts.Add(episode_count);
                episodes_.Add(show_episodes);
            }
            // Ids are joined in show order, so a show listed twice puts its episodes in the result
            // twice.
            foreach (List<Dictionary<string, string>> episodes in episodes_) {
                foreach (Dictionary<string, string> episode in episodes) {
                    results.Add(episode["id"]);
                }
            }
            return results;
        }

        public int min_show_count(string show_id)
        {
            // -1 marks that no count has been seen yet; for watch counts [2, 1, 3] the result is
            // 1.
            int min_show_count = -1;
            List<Dictionary<string, string>> episodes = this.get_episodes(show_id);
            foreach(Dictionary<string, string> episode in episodes) {
                // One COUNT query runs per episode, so the cost grows with the number of episodes
                // in the show.
                int episode_count = Convert.ToInt32(this.query("SELECT COUNT(*) as watch_count FROM watch_log WHERE episode_id = @id", new List<string>{
                        "watch_count"
                    }, new Dictionary<string, string>{
                        {"id", episode["id"]}
                    })[0]["watch_count"]);
                if(episode_count < min_show_count || min_show_count == -1) {
                    min_show_count = episode_count;
                }
            }
            // A show with no episodes has no counts, and 0 is returned instead of -1.
            if(min_show_count == -1) {
                min_show_count = 0;
            }
            return min_show_count;
        }

        public Dictionary<string, string> last_played_episode(string show_id)
        {
            // Joining with episodes limits the log to this show, and ordering by watch_log.id
            // descending makes the newest entry the last played; log rows whose episode no longer
            // exists are ignored.
            List<Dictionary<string, string>> rows_0 = this.query("SELECT watch_log.episode_id as episode_id FROM watch_log, episodes WHERE watch_log.episode_id = episodes.id AND episodes.tv_show_id = @id ORDER BY watch_log.id DESC LIMIT 1", new List<string>{
                    "episode_id"
                }, new Dictionary<string, string>{
                    {"id", show_id}
                });
            if (rows_0.Count > 0)
            {
                return rows_0[0];
            }
            return null;
        }

        /// <summary>
        /// Resetter Databasen
        /// </summary>
        public void reset()
        {
            // Clears the library, schedules and watch history, while preferences, locations and
            // smart templates are left in place.
            this.execute("DELETE FROM episodes");
            this.execute("DELETE FROM schedule_items");
            this.execute("DELETE FROM schedules");
            this.execute("DELETE FROM tv_shows");
            this.execute("DELETE FROM watch_log");
        }
    }
}
