// Stand-in for the publisher's licence server, which can't be had here. It signs nothing and
// always refuses: every activation and upgrade is answered with an error, and no activation exists.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    public sealed class LicenceServer : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();

        public LicenceServer(string prefix)
        {
            Listener.Prefixes.Add(prefix);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/DRM/V4/";
            using (new LicenceServer(prefix))
            {
                Console.WriteLine("Licence server stand-in, refusing everything, at " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            Listener.Close();
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                try
                {
                    Answer(Listener.GetContext());
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string call = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
            string answer =
                call.EndsWith("/Activate") && call.StartsWith("POST") ? Refusal("KEY_FAIL_NOT_FOUND") :
                call.EndsWith("/Upgrade") && call.StartsWith("POST") ? Refusal("Upgrade refused:OLD_ACTIVATION_NOT_FOUND") :
                Regex.IsMatch(call, "^GET .*/Exists/[0-9]+$") ? "{\"Status\":\"OK\",\"Message\":\"\",\"Data\":false}" :
                null;

            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Refusal(string message)
        {
            return "{\"Status\":\"ERROR\",\"Message\":\"" + message + "\",\"Data\":null}";
        }
    }
}
