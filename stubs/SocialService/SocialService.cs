// Stand-in for the Twitter and Yammer REST services, on loopback, with an in-memory store loaded
// from a JSON file. Every API request must carry a known access token (oauth_token), else 401.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace SocialService
{
    public class SocialService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject store;
        private readonly JObject requestTokens = new JObject();

        /// <param name="data">users (screen_name, id, token, secret), tweets, direct_messages, yammer_groups, yammer_messages</param>
        /// <param name="prefix">The address to listen on, e.g. http://127.0.0.1:8790/</param>
        public SocialService(string data, string prefix)
        {
            store = JObject.Parse(data);
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8790/";
            using (new SocialService(File.ReadAllText(args[0]), prefix))
            {
                Console.WriteLine("Listening on " + prefix + "; press Ctrl+C to stop.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // closed
            }
            int status = 200;
            string body;
            lock (store)
            {
                try
                {
                    body = Handle(context.Request);
                }
                catch (ServiceException e)
                {
                    status = e.Status;
                    body = new JObject { { "error", e.Message } }.ToString();
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("<") ? "text/html" : body.StartsWith("{") || body.StartsWith("[") ? "application/json" : "application/x-www-form-urlencoded";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Handle(HttpListenerRequest request)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(request.Url.Query);
            form.Add(HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()));
            NameValueCollection oauth = new NameValueCollection();
            // Only oauth_token and oauth_verifier are read from the Authorization header, and the
            // signature, consumer key, nonce and timestamp are never checked; Twitter rejects a
            // request whose OAuth signature does not match or whose consumer key it does not know.
            foreach (Match m in Regex.Matches(request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\""))
            {
                oauth[m.Groups[1].Value] = Uri.UnescapeDataString(m.Groups[2].Value);
            }
            string path = request.Url.AbsolutePath.TrimStart('/');
            bool post = request.HttpMethod == "POST";

            if (path == "oauth/request_token" && post)
            {
                string token = Guid.NewGuid().ToString("N");
                requestTokens[token] = new JObject { { "secret", Guid.NewGuid().ToString("N") } };
                return "oauth_token=" + token + "&oauth_token_secret=" + requestTokens[token]["secret"] + "&oauth_callback_confirmed=true";
            }
            if (path == "oauth/authorize")
            {
                // The stand-in signs in the user named by screen_name, else the first user.
                JToken pending = requestTokens[form["oauth_token"] ?? ""] ?? Fail(404, "Unknown request token");
                JToken user = User("screen_name", form["screen_name"] ?? (string)store["users"][0]["screen_name"]) ?? Fail(404, "Unknown user");
                pending["user"] = user["screen_name"];
                // Anyone who holds the request token gets the PIN here, with no password or
                // approval step; Twitter makes the user sign in and approve the application before
                // it shows a PIN.
                pending["pin"] = new Random().Next(1000000, 9999999).ToString();
                return "<html><body>Authorized " + user["screen_name"] + ". PIN: <code>" + pending["pin"] + "</code></body></html>";
            }
            if (path == "oauth/access_token" && post)
            {
                JToken pending = requestTokens[oauth["oauth_token"] ?? ""];
                if (pending == null || pending["pin"] == null || (string)pending["pin"] != oauth["oauth_verifier"])
                {
                    Fail(401, "Invalid request token or PIN");
                }
                requestTokens.Remove(oauth["oauth_token"]);
                JToken user = User("screen_name", (string)pending["user"]);
                return "oauth_token=" + user["token"] + "&oauth_token_secret=" + user["secret"] + "&user_id=" + user["id"] + "&screen_name=" + user["screen_name"];
            }

            JToken me = User("token", oauth["oauth_token"]) ?? Fail(401, "Invalid or expired token");
            string name = (string)me["screen_name"];
            int count = int.Parse(form["count"] ?? "20");
            switch ((post ? "POST " : "GET ") + path)
            {
                case "GET 1/statuses/user_timeline.json":
                    return Tweets(Newest("tweets").Where(t => (string)t["user"]["screen_name"] == name), count);
                case "GET 1/statuses/public_timeline.json":
                    return Tweets(Newest("tweets"), count);
                case "GET 1/direct_messages.json":
                    return new JArray(Newest("direct_messages").Where(dm => (string)dm["recipient_screen_name"] == name).Take(count)).ToString();
                case "GET 1/direct_messages/sent.json":
                    return new JArray(Newest("direct_messages").Where(dm => (string)dm["sender_screen_name"] == name).Take(count)).ToString();
                // Only screen_name picks the recipient in this stub; Twitter's call also accepts
                // user_id, which is ignored here, so a request that names the recipient that way
                // gets a 404.
                case "POST 1/direct_messages/new.json":
                    JToken recipient = User("screen_name", form["screen_name"]) ?? Fail(404, "Unknown user");
                    JObject message = new JObject
                    {
                        { "id", NextId("direct_messages") }, { "text", form["text"] },
                        { "created_at", DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture) },
                        { "sender_screen_name", name }, { "recipient_screen_name", recipient["screen_name"] }
                    };
                    ((JArray)store["direct_messages"]).Add(message);
                    return message.ToString();
                case "GET api/v1/messages.json":
                    long newerThan = long.Parse(form["newer_than"] ?? "0");
                    return new JObject { { "messages", new JArray(Newest("yammer_messages").Where(m => (long)m["id"] > newerThan).Take(count)) } }.ToString();
                case "POST api/v1/messages.json":
                    JObject posted = new JObject
                    {
                        { "id", NextId("yammer_messages") }, { "sender_id", me["id"] },
                        { "created_at", DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss '+0000'", CultureInfo.InvariantCulture) },
                        { "body", new JObject { { "plain", form["body"] } } }
                    };
                    Reference(form, posted, "group_id", store["yammer_groups"]);
                    Reference(form, posted, "replied_to_id", store["yammer_messages"]);
                    Reference(form, posted, "direct_to_id", store["users"]);
                    ((JArray)store["yammer_messages"]).Add(posted);
                    return new JObject { { "messages", new JArray(posted) } }.ToString();
            }
            throw new ServiceException(404, "Sorry, that page does not exist");
        }

        /// <summary>Copies an id parameter onto the message; an id that names nothing in the list is a 404.</summary>
        private static void Reference(NameValueCollection form, JObject message, string parameter, JToken list)
        {
            long id;
            if (form[parameter] == null)
            {
                return;
            }
            if (!long.TryParse(form[parameter], out id) || !list.Any(item => (long)item["id"] == id))
            {
                Fail(404, "No such " + parameter);
            }
            message[parameter] = id;
        }

        /// <summary>Tweets with their entities, which are read from the text.</summary>
        private static string Tweets(System.Collections.Generic.IEnumerable<JToken> tweets, int count)
        {
            return new JArray(tweets.Take(count).Select(t =>
            {
                JToken tweet = t.DeepClone();
                tweet["entities"] = new JObject
                {
                    { "hashtags", new JArray(Regex.Matches((string)t["text"], "#(\\w+)").Cast<Match>().Select(m => new JObject { { "text", m.Groups[1].Value } })) },
                    { "user_mentions", new JArray(Regex.Matches((string)t["text"], "@(\\w+)").Cast<Match>().Select(m => new JObject { { "screen_name", m.Groups[1].Value } })) }
                };
                return tweet;
            })).ToString();
        }

        private System.Collections.Generic.IEnumerable<JToken> Newest(string list)
        {
            return store[list].OrderByDescending(item => (long)item["id"]);
        }

        private long NextId(string list)
        {
            return store[list].Select(item => (long)item["id"]).DefaultIfEmpty(0).Max() + 1;
        }

        private JToken User(string key, string value)
        {
            return value == null ? null : store["users"].FirstOrDefault(user => (string)user[key] == value);
        }

        private static JToken Fail(int status, string message)
        {
            throw new ServiceException(status, message);
        }

        private class ServiceException : Exception
        {
            public ServiceException(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; private set; }
        }
    }
}
