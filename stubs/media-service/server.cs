// Stand-in for the media service that action.cs posts to: a small HTTP server on 127.0.0.1
// answering POST /fenlevia/actions.php for the one user and the version it was started with.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace media_service
{
    public class server
    {
        HttpListener listener = new HttpListener();
        string username;
        string password;
        int version;
        public string url { get; }

        public server(int port, string username, string password, int version)
        {
            this.username = username;
            this.password = password;
            this.version = version;
            url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(url + "/");
        }

        public server start()
        {
            listener.Start();
            Task.Run(serve);
            return this;
        }

        public void stop() => listener.Close();

        async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body) ?? "");
                context.Response.StatusCode = reply.Length > 0 ? 200 : 404;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// login gives the user's id "1" for the right username and password, else "-1";
        /// application_update gives the server's version when it is newer than the one sent.
        /// </summary>
        string answer(string method, string path, string body)
        {
            if (method != "POST" || path != "/fenlevia/actions.php")
            {
                return null;
            }
            var form = HttpUtility.ParseQueryString(body);
            switch (form["action"])
            {
                case "login":
                    return form["username"] == username && form["password"] == password ? "1" : "-1";
                case "application_update":
                    return "{\"version\":\"" + (int.TryParse(form["version"], out int sent) && version > sent ? version.ToString() : "-1") + "\"}";
                default:
                    return "-1";
            }
        }

        /// <summary>
        /// media-service PORT USERNAME PASSWORD VERSION
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: media-service PORT USERNAME PASSWORD VERSION");
                Environment.Exit(2);
            }
            server server = new server(int.Parse(args[0]), args[1], args[2], int.Parse(args[3])).start();
            Console.WriteLine("media service stand-in at " + server.url + "/fenlevia/actions.php");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
