/*
 * Tests local_data_instance against a new database in a temporary folder, with a NumRand.random
 * whose state file lives in the same folder. show_with_episodes and schedule_item build the rows a
 * test needs, and show_ids reads a schedule back in the order get_schedule_items returns. The
 * tests cover schedule items, copying and randomizing schedules, playlist generation, tag
 * weighting, smart templates, saved locations and upgrading an older database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenleVia;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// The data layer as MainPage hands it out: a database in a folder and a NumRand.random.
    /// </summary>
    public class data_tests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder and
        /// database.
        /// </summary>
        string folder = Directory.CreateTempSubdirectory("fenlevia_data_").FullName;
        local_data_instance data;
        NumRand.random random;

        public data_tests()
        {
            data = new local_data_instance(folder, null);
            // The generator's state file is kept in the test folder, so a second generator opened
            // on the same path can read the saved state.
            random = new NumRand.random(Path.Combine(folder, "random"));
            data.set_random(random);
        }

        string show_with_episodes(string name, string tags, params string[] files)
        {
            string show_id = data.show("/tv/" + name);
            foreach (string file in files)
            {
                data.episode(show_id, "/tv/" + name + "/" + file);
            }
            if (tags != null)
            {
                data.show_tags(show_id, tags);
            }
            return show_id;
        }

        List<string> show_ids(string schedule_id)
        {
            return data.get_schedule_items(schedule_id).Select(item => item["show_id"]).ToList();
        }

        [Fact]
        public void schedule_items_keep_their_kind_and_order()
        {
            string a = show_with_episodes("Alpha", null), b = show_with_episodes("Beta", null);
            string schedule_id = data.schedule("Week");
            string first = data.schedule_item(a, schedule_id);
            string second = data.schedule_item(b, schedule_id, "-1", false);
            Assert.Equal(new[] { a, b }, show_ids(schedule_id));
            Assert.Equal(new[] { "0", "1" }, data.get_schedule_items(schedule_id).Select(i => i["in_sequence"]));
            // an update keeps the row; order_value decides the order
            Assert.Equal(first, data.schedule_item(b, schedule_id, first));
            // Setting order_value by hand places second before first when the items are read back.
            data.execute("UPDATE schedule_items SET order_value = 0 WHERE id = " + second);
            data.execute("UPDATE schedule_items SET order_value = 1 WHERE id = " + first);
            Assert.Equal(new[] { second, first }, data.get_schedule_items(schedule_id).Select(i => i["id"]));
            // An unknown column makes insert return "-1" rather than throw.
            Assert.Equal("-1", data.insert(new Dictionary<string, object> { { "no_such_column", 1 } }, "schedule_items"));
        }

        [Fact]
        public void randomize_schedule_copies_shuffled_or_fills_an_empty_one()
        {
            List<string> shows = Enumerable.Range(0, 6).Select(i => show_with_episodes("Show " + i, null)).ToList();
            string schedule_id = data.schedule("Mix");
            foreach (string show in shows.Take(4))
            {
                data.schedule_item(show, schedule_id);
            }
            string copy_id = data.randomize_schedule(schedule_id);
            Assert.NotEqual(schedule_id, copy_id);
            Assert.Equal("Mix randomized", data.get_schedule(copy_id));
            // Both lists are sorted first, because the copy's order is random.
            Assert.Equal(shows.Take(4).OrderBy(s => s), show_ids(copy_id).OrderBy(s => s));
            Assert.Equal(shows.Take(4), show_ids(schedule_id));

            string empty_id = data.schedule("Empty");
            // The empty schedule keeps its own id, and all six shows are added to it, not only the
            // four that are in Mix.
            Assert.Equal(empty_id, data.randomize_schedule(empty_id));
            Assert.Equal(shows.OrderBy(s => s), show_ids(empty_id).OrderBy(s => s));
        }

        [Fact]
        public void duplicate_schedule_copies_the_items()
        {
            string a = show_with_episodes("Alpha", null), b = show_with_episodes("Beta", null);
            string schedule_id = data.schedule("Week");
            data.schedule_item(a, schedule_id);
            data.schedule_item(b, schedule_id, "-1", false);
            data.duplicate_schedule(schedule_id);
            Dictionary<string, string> copy = data.get_schedules().Last();
            Assert.Equal("Week", copy["name"]);
            Assert.NotEqual(schedule_id, copy["id"]);
            Assert.Equal(new[] { a, b }, show_ids(copy["id"]));
            Assert.Equal(new[] { "0", "1" }, data.get_schedule_items(copy["id"]).Select(i => i["in_sequence"]));
        }

        [Fact]
        public void generate_schedule_plays_sequence_items_in_order_and_random_ones_least_played()
        {
            string a = show_with_episodes("Alpha", null, "e2.mkv", "e1.mkv", "e3 [x].mkv");
            string b = show_with_episodes("Beta", null, "b1.mp4", "b2.mp4");
            Dictionary<string, string> paths = data.query("SELECT id, path FROM episodes").ToDictionary(r => r["path"], r => r["id"]);
            data.set_last_played_show(paths["/tv/Alpha/e3 [x].mkv"]);
            data.set_last_played_show(paths["/tv/Beta/b1.mp4"]);
            string schedule_id = data.schedule("Evening");
            data.schedule_item(a, schedule_id, "-1", false);
            data.schedule_item(b, schedule_id);

            string[] lines = data.generate_schedule(schedule_id, "2").Split('\n');
            Assert.Equal(9, lines.Length);
            Assert.All(new[] { 0, 2, 4, 6 }, i => Assert.Equal("#EXTINF:1448,0", lines[i]));
            // after the last (bracketed) episode the sequence wraps to the first by path
            Assert.Equal("/tv/Alpha/e1.mkv", lines[1]);
            Assert.Equal("/tv/Beta/b2.mp4", lines[3]);
            Assert.Equal("/tv/Alpha/e2.mkv", lines[5]);
            Assert.Contains(lines[7], new[] { "/tv/Beta/b1.mp4", "/tv/Beta/b2.mp4" });
            // The two set_last_played_show rows plus the four generated entries make six rows in
            // watch_log.
            Assert.Equal("6", data.query("SELECT COUNT(*) AS n FROM watch_log")[0]["n"]);
            Assert.Equal(paths["/tv/Alpha/e2.mkv"], data.last_played_episode(a)["episode_id"]);
            // Brackets in a path are percent-encoded as %5B and %5D in the playlist.
            Assert.Contains("/tv/Alpha/e3 %5Bx%5D.mkv\n", data.generate_schedule(new List<string> { paths["/tv/Alpha/e3 [x].mkv"] }));
        }

        [Fact]
        public void shows_with_tag_weights_shows_without_decrease_twice()
        {
            string a = show_with_episodes("Alpha", "[\"tag_1\"]", "a.mkv");
            string b = show_with_episodes("Beta", "[\"tag_1\"]", "b.mkv");
            show_with_episodes("Empty", "[\"tag_1\"]");
            string c = show_with_episodes("Gamma", "[\"tag_2\"]", "c.mkv");
            data.set_decrease_frequency(b, true);
            Assert.Equal(new[] { a, a, b }, data.shows_with_tag("tag_1"));
            string schedule_id = data.schedule("Week");
            data.schedule_item(b, schedule_id);
            data.schedule_item(c, schedule_id);
            // With a schedule id, only shows in that schedule are counted, so Gamma (tag_2) and
            // Alpha (not scheduled) drop out, and Beta still counts once.
            Assert.Equal(new[] { b }, data.shows_with_tag("tag_1", schedule_id));
        }

        [Fact]
        public void a_new_smart_template_has_ten_linked_schemes_and_makes_a_tag_sequence()
        {
            // A new template made with true gets ten schemes linking tag_i to tag_(i+1) mod 10,
            // which closes the ring with tag_9-tag_0.
            string template_id = data.add_smart_template("Template", true);
            smart_template template = data.get_smart_template(template_id);
            Assert.Equal("Template", template.smart_template_values["name"]);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "tag_" + i + "-tag_" + (i + 1) % 10),
                template.smart_template_color_schemes.Select(s => s["tag_a"] + "-" + s["tag_b"]));

            smart_template_sequence sequence = new smart_template_sequence(data, template_id, random, null);
            Assert.True(sequence.validate_struture());
            List<string> tags = sequence.generate_tag_sequence(30, null);
            Assert.Equal(30, tags.Count);
            for (int i = 1; i < tags.Count; i++)
            {
                // Substring(4) strips "tag_". Each step must be one place along the ring, either
                // way: tag_9 to tag_0 gives (0-9+10)%10 = 1, and tag_0 to tag_9 gives 9.
                int step = (int.Parse(tags[i].Substring(4)) - int.Parse(tags[i - 1].Substring(4)) + 10) % 10;
                Assert.Contains(step, new[] { 1, 9 });
            }
            // the generator's state is kept, so the next run continues the sequence
            Assert.Equal(random.get_values(0, 1000, 3), new NumRand.random(Path.Combine(folder, "random")).get_values(0, 1000, 3));
        }

        [Fact]
        public void generate_smart_template_counts_neighbouring_tag_pairs()
        {
            // Each show's tag contains a space, and it comes back in the scheme as tag_1 and
            // tag_2.
            string one = show_with_episodes("One", "[\"tag 1\"]"), two = show_with_episodes("Two", "[\"tag 2\"]");
            string untagged = show_with_episodes("None", null);
            // Other is made first, so Week gets id 2, which is what the sources value records.
            data.schedule("Other");
            string schedule_id = data.schedule("Week");
            foreach (string show in new[] { one, two, one, untagged, two })
            {
                data.schedule_item(show, schedule_id);
            }
            // This constructor takes no generator, so set_numrand must supply one before
            // generate_smart_template runs.
            smart_template_sequence sequence = new smart_template_sequence(data);
            sequence.set_numrand(random);
            smart_template template = data.get_smart_template(sequence.generate_smart_template(schedule_id));
            Assert.Equal("Generated from Week", template.smart_template_values["name"]);
            Assert.Equal("[\"2\"]", template.smart_template_values["sources"]);
            Dictionary<string, string> scheme = Assert.Single(template.smart_template_color_schemes);
            // The untagged show adds no pair. The tagged neighbours give three tag_1/tag_2
            // pairings, counted in either order, which are merged into one scheme with frequency
            // 3.
            Assert.Equal(new[] { "tag_1", "tag_2", "3" }, new[] { scheme["tag_a"], scheme["tag_b"], scheme["frequency"] });
        }

        [Fact]
        public void smart_template_sources_mix_the_library_with_schedules_and_count_a_schedule_once()
        {
            string a = show_with_episodes("Alpha", "[\"tag_1\"]", "a.mkv"), b = show_with_episodes("Beta", "[\"tag_1\"]", "b.mkv");
            string c = show_with_episodes("Gamma", "[\"tag_2\"]", "c.mkv");
            string morning = data.schedule("Morning");
            data.schedule_item(a, morning);
            data.schedule_item(c, morning);
            List<string> tags = Enumerable.Range(0, 100).Select(i => "tag_" + (i % 2 + 1)).ToList();
            // Source "0" draws on the whole library, so Beta appears even though Morning (id "1")
            // holds only Alpha and Gamma. The alternating tags ask for shows of both tags.
            List<string> from_library_and_morning = new smart_template_sequence(data, data.add_smart_template("Mixed", false, new List<string> { "0", "1" }), random, null).generate_schedule(tags);
            Assert.Equal(new[] { a, b, c }, from_library_and_morning.Distinct().OrderBy(id => id));
            // Listing Morning twice still yields only its own shows.
            List<string> from_morning_twice = new smart_template_sequence(data, data.add_smart_template("Twice", false, new List<string> { "1", "1" }), random, null).generate_schedule(tags);
            Assert.Equal(new[] { a, c }, from_morning_twice.Distinct().OrderBy(id => id));
        }

        [Fact]
        public void save_locations_reports_removals_and_commits_only_when_asked()
        {
            // The duplicate "/b" is saved once.
            data.save_locations(new List<string> { "/a", "/b", "/b" }, true);
            Assert.Equal(new[] { "/a", "/b" }, data.get_locations().Select(l => l["location"]));
            // With commit false nothing is written. The result is true here because "/b" would be
            // removed.
            Assert.True(data.save_locations(new List<string> { "/a", "/c" }, false));
            Assert.Equal(2, data.get_locations().Count);
            // No saved location is missing from this list, so the result is false.
            Assert.False(data.save_locations(new List<string> { "/a", "/b", "/c" }, false));
            data.save_locations(new List<string> { "/a", "/c" }, true);
            Assert.Equal(new[] { "/a", "/c" }, data.get_locations().Select(l => l["location"]).OrderBy(l => l));
        }

        [Fact]
        public void an_older_database_gains_the_new_columns()
        {
            string old_folder = Directory.CreateTempSubdirectory("fenlevia_old_").FullName;
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(old_folder, "FenleVia")))
            {
                connection.Open();
                new SqliteCommand("CREATE TABLE tv_shows (id INTEGER primary key AUTOINCREMENT, name text, path text); INSERT INTO tv_shows (name, path) VALUES ('Old', '/tv/Old');", connection).ExecuteNonQuery();
            }
            local_data_instance upgraded = new local_data_instance(old_folder, null);
            Assert.Equal(new[] { "id", "name", "path", "tags", "decrease" }, upgraded.query("SELECT name FROM pragma_table_info('tv_shows')").Select(r => r["name"]));
            Dictionary<string, string> show = upgraded.query("SELECT * FROM tv_shows")[0];
            Assert.Null(show["tags"]);
            Assert.Equal("0", show["decrease"]);
        }
    }
}
