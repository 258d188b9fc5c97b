// Stand-in for the vendor's licence, registration and auth servers (registration.example, licensing.example,
// auth-service.example): one HTTP listener on this machine's loopback address that refuses every request
// (403 Forbidden). It issues no key, no trial and no registration; the code's own handling of the refusal is
// what a run shows. The code reaches it through the appSettings keys RegistrationURL and LicensingURL.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace LicenceServerStandIn
{
    public static class LicenceServer
    {
        private static readonly Dictionary<string, HttpListener> listeners = new Dictionary<string, HttpListener>();

        /// <summary>Listens on the loopback port of the given URL (once per port), as 127.0.0.1 and as localhost; every request is refused.</summary>
        public static void Start(string url)
        {
            Uri uri = new Uri(url);
            if (!uri.IsLoopback)
                throw new ArgumentException("the licence server stand-in listens on this machine only, not at " + url);
            string prefix = "http://127.0.0.1:" + uri.Port + "/";
            lock (listeners)
            {
                if (listeners.ContainsKey(prefix))
                    return;
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add(prefix);
                listener.Prefixes.Add("http://localhost:" + uri.Port + "/");
                listener.Start();
                listeners.Add(prefix, listener);
                listener.BeginGetContext(refuse, listener);
            }
        }

        private static void refuse(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return;
            }
            listener.BeginGetContext(refuse, listener);
            byte[] body = Encoding.UTF8.GetBytes("refused: the licence server stand-in issues no licence, trial or registration");
            context.Response.StatusCode = 403;
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
