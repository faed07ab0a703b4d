/*
 * Runs the shared app against a local media service to check the update notice, signing in after a
 * failed connection, and signing in again when a session expires. Each test gives app.run a body
 * and, where it needs one, a second lambda that sets app.service_url. The last test uses a
 * scripted listener instead of media_service.server. That listener records every request body and
 * answers with queued replies in order, so the test can assert the exact sequence of calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace FenleVia.Tests
{
    /// <summary>
    /// Jobs 21 and 22: sign in and the update check against the media service.
    /// </summary>
    [Collection("app")]
    public class service_tests
    {
        [Fact]
        public void a_newer_version_on_the_service_gives_the_update_message()
        {
            // The server is built with 3 as its last argument, which matches the version named in
            // the awaited message.
            app.run(async app => await app.until(() => app.get<Label>("message_content").Text.EndsWith("to download version 3.")),
                app => app.service_url = new media_service.server(app.free_port(), "user", "secret", 3).start().url);
            // This second run gives no service setup, so get_updates yields "-1" as the version
            // and the empty-library notice is shown instead.
            app.run(async app =>
            {
                Assert.Equal("-1", (await new updates(app.page.action, app.page).get_updates())["version"]);
                Assert.StartsWith("Your library is empty.", app.get<Label>("message_content").Text);
            });
        }

        [Fact]
        public void after_the_connection_message_sign_in_closes_the_window_and_message_for_the_right_password_only()
        {
            // The setup lambda creates the server without starting it, so the app's first
            // connection fails and the error message appears. The body starts the server later.
            media_service.server service = null;
            app.run(async app =>
            {
                await app.until(() => app.get<Label>("message_content").Text == "Error. Connection could not be established. Check your connection and sign in." && app.get<StackLayout>("login_window").IsVisible);
                Assert.True(app.get<StackLayout>("message").IsVisible);
                // The server is started only after the error shows, so the sign-in below reaches a
                // live service.
                service.start();
                app.type(app.get<Entry>("username"), "user");
                app.type(app.get<Entry>("password"), "wrong");
                app.tap("sign_in_button");
                // A wrong password changes nothing visible to wait on, so a fixed pause lets the
                // rejected sign-in finish before checking that the window stays open.
                await Task.Delay(300);
                Assert.True(app.get<StackLayout>("login_window").IsVisible);
                Assert.Equal("-1", app.page.action.get_user_id());
                app.type(app.get<Entry>("password"), "secret");
                app.tap("sign_in_button");
                await app.until(() => !app.get<StackLayout>("login_window").IsVisible);
                // After the right password the user id changes from "-1" to "1".
                Assert.Equal("1", app.page.action.get_user_id());
                // Opening a dialog now shows it with the overlay while the message stays hidden,
                // which proves the sign-in closed the message.
                app.tap("new_schedule_button");
                Assert.True(app.get<StackLayout>("new_schedule_container").IsVisible && app.get<StackLayout>("black_overlay").IsVisible);
                Assert.False(app.get<StackLayout>("message").IsVisible);
            }, app => app.service_url = (service = new media_service.server(app.free_port(), "user", "secret", 2)).url);
        }

        /// <summary>
        /// The test's own service, answering each request with the next of its answers.
        /// </summary>
        static string scripted_service(Queue<string> answers, List<string> requests)
        {
            HttpListener listener = new HttpListener();
            string url = "http://127.0.0.1:" + app.free_port();
            // HttpListener prefixes must end in a slash; the URL returned to the caller has none.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // Serves exactly as many requests as answers were queued, then closes the listener.
            Task.Run(async () =>
            {
                while (answers.Count > 0)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    // Each body is stored before it is answered, so requests keeps arrival order.
                    requests.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Disposing the writer closes the response stream, which ends the response for
                    // the client.
                    using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                    {
                        writer.Write(answers.Dequeue());
                    }
                }
                listener.Close();
            });
            return url;
        }

        [Fact]
        public void an_expired_session_signs_in_again_and_repeats_the_request()
        {
            List<string> requests = new List<string>();
            // Answers are taken in order. The first goes to the app's startup request and "5" to
            // the login. "-2" goes to the schedules call, "5" to the automatic re-login and "done"
            // to the repeated call. Finally "-2" and then "-1" go to the last call and its
            // re-login.
            Queue<string> answers = new Queue<string>(new[] { "{\"version\":\"-1\"}", "5", "-2", "5", "done", "-2", "-1" });
            app.run(async app =>
            {
                // Waiting for the startup request keeps the queued answers aligned with the calls
                // below.
                await app.until(() => requests.Count == 1);
                Assert.Equal("5", await app.page.action.login("user", "secret"));
                Assert.Equal("done", await app.page.action.request(new Dictionary<string, string> { { "id", "7" } }, "schedules"));
                // Skipping the startup and first login bodies shows that "-2" caused a login with
                // the stored credentials and then repeated the id=7 request. The action is
                // appended after the parameters.
                Assert.Equal(new[] { "id=7&action=schedules", "username=user&password=secret&action=login", "id=7&action=schedules" }, requests.GetRange(2, 3));
                // The re-login here gets "-1", so the call returns "-1" and the sign-back-in
                // message is shown.
                Assert.Equal("-1", await app.page.action.request(null, "schedules"));
                Assert.Equal("Error. Connection could not be established. Please sign back in.", app.get<Label>("message_content").Text);
            }, app => app.service_url = scripted_service(answers, requests));
        }
    }
}
