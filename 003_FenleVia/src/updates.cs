/*
 * Asks the server through action.request for updates beyond the built-in version number. When the
 * reply's "version" is anything other than "-1", it shows the user a message that names that
 * version. The parsed reply is returned whether or not a message was shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FenleVia
{
    public class updates
    {
        action action;
        MainPage page;
        private int current_version = 2;

        public updates(action action, MainPage page)
        {
            this.action = action;
            this.page = page;
        }

        public async Task<Dictionary<string,string>> get_updates()
        {
            string response_raw = await action.request(new Dictionary<string, string>() { { "version", this.current_version.ToString() } }, "application_update");
            Dictionary<string, string> update = JsonConvert.DeserializeObject<Dictionary<string, string>>(response_raw);
            if(update["version"] != "-1")
            {
                await page.error_message("An updated version of this application has been released. Please go to vendor-site.example/updates/ to download version " + update["version"] + ".", false, false);
            }
            return update;
        }
    }
}
