/*
 * Sends form-encoded POST requests for named actions to one service endpoint and returns each
 * reply body as a string. Every request adds an "action" field. A "-2" reply makes it log in again
 * with the stored credentials and repeat the call. Login is itself a request whose reply becomes
 * the user id, and the credentials are kept for those re-logins. Failures are shown through the
 * page from set_page and returned as "-1", so set_page should run before any request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FenleVia
{
    public class action
    {
        protected HttpClient client;
        private string url = "https://www.media-service.example";
        protected string app_id = "fenlevia";
        private string actions = "actions.php";
        public string username = null;
        protected string password = null;
        public string user_id = "-1";
        protected MainPage page;
        public action()
        {
            client = new HttpClient();
            // FENLEVIA_SERVICE_URL points the service at another host, such as this machine's.
            url = Environment.GetEnvironmentVariable("FENLEVIA_SERVICE_URL") ?? url;
        }
        public string get_user_id()
        {
            return user_id;
        }
        public void set_page(MainPage page)
        {
            this.page = page;
        }
        public async Task<String> request(Dictionary<string ,string> values, string action)
        {
            try
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                }
                values.Add("action", action);
                // The target is the base url, then app_id, then the actions script, joined with
                // slashes.
                var req = await client.PostAsync(url + "/" + app_id + "/" + actions, new FormUrlEncodedContent(values));
                var content = await req.Content.ReadAsStringAsync();
                if(content == "-2")
                {
                    string user_id = await login();
                    await Task.Delay(50);
                    if(user_id != "-1")
                    {
                        // request adds "action" again, and Dictionary.Add throws on a key that
                        // already exists, so it is removed before the retry.
                        values.Remove("action");
                        return await request(values, action);
                    }
                    else
                    {
                        page.error_message("Error. Connection could not be established. Please sign back in.", true, false);
                        return "-1";
                    }
                }
                return content;
            } catch(Exception e) {
                // Any exception, including one from the retry, is reported and turned into the
                // same "-1" that callers test for.
                page.error_message("Error. Connection could not be established. Check your connection and sign in.", true, false);
                return "-1";
            }

        }
        public async Task<String> login(string username = null, string password = null)
        {
            // With no arguments, the stored credentials are used; the "-2" retry path in request
            // relies on this.
            if (username == null & password == null)
            {
                username = this.username;
                password = this.password;
            }
            string result  = await request(new Dictionary<string, string>() { { "username", username }, { "password", password } }, "login");
            if (result == "-1")
            {
                return "-1";
            }
            // Credentials are kept only after a reply other than "-1", so a failed login leaves
            // the earlier ones in place.
            this.username = username;
            this.password = password;
            this.user_id = result;
            return user_id;
        }
    }
}
