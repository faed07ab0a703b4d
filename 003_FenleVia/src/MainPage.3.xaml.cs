/*
 * Implements the main page's file browser and show indexing. Indexing walks a root folder and its
 * subfolders for video files by extension and records each one under a show. Browsing lists one
 * folder's subfolders, then its files, as copies of a template item, and only folder items can be
 * tapped to select them. Navigation state is shared through current_file_browser_path,
 * selected_file_item_path and file_browser_last_path, which browse sets and file_browser_back
 * reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace FenleVia
{
    public partial class MainPage : base_page {

		/// <summary>
		/// Matches only the extension, dot included, case-insensitively and unanchored, so ".MP4"
		/// matches "\.mp4"; an empty pattern matches every file. Results are enumerated lazily.
		/// </summary>
		public IEnumerable<string> get_files(string path, string searchPatternExpression = "", SearchOption searchOption = SearchOption.AllDirectories) {
			Regex reSearchPattern = new Regex(searchPatternExpression, RegexOptions.IgnoreCase);
			return Directory.EnumerateFiles(path, "*", searchOption)
				.Where(file =>
					reSearchPattern.IsMatch(Path.GetExtension(file)));
		}

        public async Task<bool> index_show (string root, string show_id) {
            List<string> files = new List<string>();
            
            try {
                string file_types = @"\.m4v|\.mp4|\.mkv|\.avi|\.wmv|\.mov|\.flv|\.3gp|\.mpg|\.ts|\.rm"
                ;

                // Each matching file's full path is recorded under show_id through data.episode.
                foreach (string file in get_files(root, file_types)) {
                    string file_name = file.Substring(root.Length + 1);
                    data.episode(show_id, file);
                }
            }
            catch (Exception e) {
                // An exception ends indexing early, and files already recorded stay recorded; true
                // is returned either way.
                Console.WriteLine(e.Message);
            }

            return true;
        }

        void file_browser_back () {

            // Dropping the last segment of "/a/b" gives "/a". For "/a" the split is ["", "a"],
            // leaving [""], which joins to an empty string.
            List<string> split = new List<string>(current_file_browser_path.Split(file_delimiter));
            split.RemoveAt(split.Count - 1);

            string new_path = string.Join(file_delimiter.ToString(), split);

            // An empty result, from a folder right under the root or a path with no delimiter,
            // maps to the root.
            if (new_path == "") {
                new_path = "/";
            }

            browse(new_path);
        }

        async Task<bool> select_folder_project (string path) {
            // Takes the first preferences layout and its first tv_folder_location entry, and
            // writes the path into that entry.
            StackLayout preferences = find(main_window, "StackLayout.preferences")[0] as StackLayout;

            (find(preferences, "Entry.tv_folder_location")[0] as Entry).Text = path;

            return true;
        }

        /// <summary>
        /// A null path falls back to the Desktop folder.
        /// </summary>
        async Task<bool> browse (string path = null) {
            if (path == null) path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            
            current_file_browser_path = path;
            // The previous selection moves into file_browser_last_path before the new path becomes
            // the selection.
            file_browser_last_path = selected_file_item_path;
            selected_file_item_path = path;

            // The last segment becomes the header; for "/" the split is ["", ""], so the header is
            // empty.
            List<string> paths = new List<string>(path.Split(file_delimiter));
            string path_last = paths[paths.Count - 1];

            browse_files_folder_name.Text = path_last;
            browse_files_folder_name.TextColor = Color.FromRgba(255, 255, 255, 0.65);

            // Both listings are top-level only and are read before the old items are cleared, so a
            // failing read leaves the previous listing shown.
            List<string> files = new List<string>(Directory.EnumerateFiles(path));
            List<string> folders = new List<string>(Directory.EnumerateDirectories(path));

            // Every row is a copy of the first template match.
            StackLayout file_browser_item = find(templates,  "StackLayout.file_browser_item")[0] as StackLayout;


            file_browser_content.Children.Clear();

            foreach (string p in folders) {
                         
                   StackLayout file_item = copy(file_browser_item) as StackLayout;

                   string file_path = p;

                   List<string> project_paths = new List<string>(file_path.Split(file_delimiter));
                   string last_path = project_paths[project_paths.Count - 1];

                   StackLayout file_item_copy = file_item;
                   Label file_name = find(file_item_copy, "Label.file_name")[0] as Label;
                   Label file_type = find(file_item_copy, "Label.file_type")[0] as Label;
                   file_name.Text = last_path;
                   file_type.Text = "Folder";

                   // Tapping a folder only selects and highlights it; it does not open the folder.
                   tapped(file_item_copy, (object self, EventArgs e) => {
                       selected_file_item_path = file_path;
                       select_browse_item(file_item);
                   });

                   file_browser_content.Children.Add(file_item_copy);
            }


            // Files are added after all folders and get no tap handler.
            foreach (string p in files) {
                StackLayout file_item = copy(file_browser_item) as StackLayout;

                List<string> project_paths = new List<string>(p.Split(file_delimiter));
                string last_path = project_paths[project_paths.Count - 1];
                // The type shown is the text after the last dot: "a.tar.gz" gives "gz", and
                // "README" gives "README".
                List<string> file_type = new List<string>(last_path.Split('.'));
                string file_type_last = file_type[file_type.Count - 1];

                Label file_name = find(file_item,  "Label.file_name")[0] as Label;
                Label file_type_label = find(file_item,  "Label.file_type")[0] as Label;

                file_name.Text = last_path;
                file_type_label.Text = file_type_last;

                file_browser_content.Children.Add(file_item);
            }

            return true;
        }

        void select_browse_item (StackLayout file_item) {
            // Resets every row to the normal color before highlighting the tapped one, so at most
            // one row stays highlighted.
            foreach (Element item in find(file_browser_content, "StackLayout.file_browser_item", false)) {
                (item as VisualElement).BackgroundColor = browse_file_item_color;
            }

            file_item.BackgroundColor = Color.FromRgba(255, 255, 255, 0.35);
        }
    }
}
