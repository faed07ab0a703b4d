/*
 * Starts the app with HOME in a new temporary folder and drives its page through named elements,
 * taps, clicks and typed text. set_environment runs before the app is created. It points HOME at
 * the folder and sets FENLEVIA_SERVICE_URL, starting one media service the first time any app
 * needs it and sharing it with later apps in the same process. make builds files under home, get
 * looks elements up on page, and until polls a condition so tests can wait for asynchronous UI
 * updates. index_library and open_schedule combine these into common setups: an indexed TV folder
 * and a schedule opened from the sidebar.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// The app started with HOME in a new folder, worked as a user would.
    /// </summary>
    public partial class app
    {
        /// <summary>
        /// Each app instance gets its own new folder, so files made by one test are not seen by
        /// another.
        /// </summary>
        public string home = Directory.CreateTempSubdirectory("fenlevia_home_").FullName;
        /// <summary>
        /// Static, so it is created on the first set_environment and reused afterwards, unless a
        /// test sets service_url before the app starts.
        /// </summary>
        static media_service.server shared_service;
        /// <summary>
        /// Where the program's media service is: a stand-in with version 2 for user "user" and
        /// password "secret", unless a test starts its own.
        /// </summary>
        public string service_url;

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped
        /// right away so the media service can bind the same port.
        /// </summary>
        public static int free_port()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs before the app is created, so HOME and the service URL are already in place when it
        /// starts.
        /// </summary>
        void set_environment()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            shared_service ??= new media_service.server(free_port(), "user", "secret", 2).start();
            // A service_url set by a test's before callback takes precedence over the shared
            // service.
            Environment.SetEnvironmentVariable("FENLEVIA_SERVICE_URL", service_url ?? shared_service.url);
        }
        public MainPage page;

        /// <summary>
        /// A path ending in "/" makes only the folder; any other path also writes text to the file.
        /// Returns the full path without a trailing slash, e.g. make("My Shows/") gives home + "/My
        /// Shows".
        /// </summary>
        public string make(string path, string text = "")
        {
            string full = Path.Combine(home, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            if (!path.EndsWith("/"))
            {
                File.WriteAllText(full, text);
            }
            return full.TrimEnd('/');
        }

        public T get<T>(string name) where T : Element => page.FindByName<T>(name);
        /// <summary>
        /// selector is resolved by page.find below root, and index picks among the matches; an
        /// index past the last match throws.
        /// </summary>
        public T get<T>(Element root, string selector, int index = 0) where T : Element => (T)page.find(root, selector)[index];

        /// <summary>
        /// Only recognizers that need exactly this many taps fire, so tap(view, 2) acts as a double
        /// tap without also firing single-tap handlers.
        /// </summary>
        public void tap(View view, int taps = 1)
        {
            foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired == taps).ToList())
            {
                recognizer.SendTapped(view);
            }
        }
        public void tap(string name) => tap(get<View>(name));

        /// <summary>
        /// Sends a secondary-button click to every click recognizer on the view.
        /// </summary>
        public void right_click(View view)
        {
            foreach (ClickGestureRecognizer recognizer in view.GestureRecognizers.OfType<ClickGestureRecognizer>().ToList())
            {
                recognizer.SendClicked(view, ButtonsMask.Secondary);
            }
        }

        /// <summary>
        /// Focuses the entry, types text and leaves it.
        /// </summary>
        public void type(Entry entry, string text, bool leave = true)
        {
            entry.Focus();
            entry.Text = text;
            if (leave)
            {
                entry.Unfocus();
            }
        }

        /// <summary>
        /// Checks every 25 ms and fails with "timed out" once the wait reaches the limit. With
        /// milliseconds 100, the condition is checked at 0, 25, 50, 75 and 100, and the assert
        /// fails at 100. The delays are awaited, so posted UI work keeps running between checks.
        /// </summary>
        public async Task until(Func<bool> condition, int milliseconds = 8000)
        {
            for (int waited = 0; !condition(); waited += 25)
            {
                Assert.True(waited < milliseconds, "timed out");
                await Task.Delay(25);
            }
        }

        /// <summary>
        /// A TV folder with Alpha (two episodes and a text file), Beta (one) and a dot folder,
        /// indexed through the preferences.
        /// </summary>
        public async Task<string> index_library()
        {
            make("tv/Alpha/a1.mkv");
            make("tv/Alpha/a2.mp4");
            make("tv/Alpha/notes.txt");
            make("tv/Beta/b1.avi");
            make("tv/.hidden/x.mkv");
            tap("refresh_index");
            type(folder_entry(), home + "/tv");
            tap("preferences_save");
            tap("save_preferences_popup_button");
            // A count of two means Alpha and Beta were indexed and the dot folder was not.
            await until(() => shows().Count == 2);
            return home + "/tv";
        }

        public Entry folder_entry() => get<Entry>(get<StackLayout>("main_window"), "Entry.tv_folder_location");

        /// <summary>
        /// Only visible rows are counted, and names are returned in page order.
        /// </summary>
        public List<string> shows() => page.find(get<StackLayout>("files_container"), "StackLayout.show_li").Where(r => ((View)r).IsVisible).Select(r => get<Label>(r, "Label.show_name").Text).ToList();

        /// <summary>
        /// First throws if no show has that name.
        /// </summary>
        public string show_id(string name) => page.data.get_shows().First(s => s["name"] == name)["id"];

        /// <summary>
        /// A schedule of the shows named, made in the data and opened by a double tap.
        /// </summary>
        public async Task<string> open_schedule(string name, params string[] show_names)
        {
            // The schedule is created directly in the data layer, so get_schedules must reload the
            // sidebar before the schedule can be tapped.
            string id = page.data.init_schedule_with_items(name, show_names.Select(show_id).ToList());
            await page.get_schedules();
            // The last label with that name is used, so the newest schedule opens when names
            // repeat; the double tap is what opens it.
            tap(page.find(get<StackLayout>("schedules_sidebar"), "Label").Cast<Label>().Last(l => l.Text == name), 2);
            await until(() => get<Label>("schedule_title").Text == name);
            return id;
        }

        public List<string> texts(Element root, string selector) => page.find(root, selector).Cast<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList();
    }
}
