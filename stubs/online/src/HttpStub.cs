// Stand-in (stubs/online): the base of the HTTP stand-in servers. One HttpListener on loopback,
// requests dispatched to the routes a server maps (method + path pattern), JSON in and out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace OnlineStubs
{
    /// <summary>
    /// The answer of a route: status code and body (JSON, or text for a string).
    /// </summary>
    public class Reply
    {
        public int Status = 200;
        public object Body;

        public static Reply Json(object body) { return new Reply { Body = body }; }
        public static Reply Error(int status, string message) { return new Reply { Status = status, Body = new Dictionary<string, object> { { "error", message } } }; }
    }

    /// <summary>
    /// A request as a route sees it: the path's captured groups, the query and the JSON body.
    /// </summary>
    public class Call
    {
        public string Method;
        public string Path;
        public Match Route;
        public System.Collections.Specialized.NameValueCollection Query;
        public string Text;

        public string this[string group] { get { return Uri.UnescapeDataString(Route.Groups[group].Value); } }

        public object Body { get { return string.IsNullOrEmpty(Text) ? null : HttpStub.Serializer.DeserializeObject(Text); } }
    }

    public abstract class HttpStub : IDisposable
    {
        public static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Tuple<string, Regex, Func<Call, Reply>>> routes = new List<Tuple<string, Regex, Func<Call, Reply>>>();
        private Thread thread;

        /// <summary>
        /// The base address, e.g. "http://127.0.0.1:18180/".
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Everything the server received, in order: "METHOD path" and the body.
        /// </summary>
        public List<Tuple<string, string>> Received { get; } = new List<Tuple<string, string>>();

        protected HttpStub(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        /// <summary>
        /// Maps METHOD and a path pattern (a regex on the path without the query, named groups for
        /// the parameters) to a handler. The state a handler touches is locked by the caller.
        /// </summary>
        protected void Map(string method, string pattern, Func<Call, Reply> handler)
        {
            routes.Add(Tuple.Create(method, new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), handler));
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var call = new Call { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, Query = context.Request.QueryString };
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    call.Text = reader.ReadToEnd();
                lock (this)
                {
                    Received.Add(Tuple.Create(call.Method + " " + call.Path, call.Text));
                    reply = Reply.Error(404, "no route for " + call.Method + " " + call.Path);
                    foreach (var route in routes)
                    {
                        Match match = route.Item2.Match(call.Path);
                        if (match.Success && (route.Item1 == call.Method || (route.Item1 == "GET" && call.Method == "HEAD")))
                        {
                            call.Route = match;
                            reply = route.Item3(call);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                reply = Reply.Error(400, ex.Message);
            }
            try
            {
                string text = reply.Body as string ?? (reply.Body == null ? "" : Serializer.Serialize(reply.Body));
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Body is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                if (context.Request.HttpMethod != "HEAD")
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// A JSON object's member, or null.
        /// </summary>
        public static object Get(object json, string name)
        {
            var map = json as IDictionary<string, object>;
            object value = null;
            if (map != null) map.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// A JSON array's items (none for null).
        /// </summary>
        public static IEnumerable<object> Items(object json)
        {
            return json as object[] ?? (IEnumerable<object>)(json as System.Collections.ArrayList)?.ToArray() ?? new object[0];
        }
    }
}
