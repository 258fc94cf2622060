// Stand-in for Owin, Microsoft.Owin.Hosting and CrystalQuartz.Owin (not served by NuGet): a small
// HTTP host over HttpListener and a page that shows the live Quartz scheduler.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a handler; it returns true when it answered the request.</summary>
        IAppBuilder Use(Func<HttpListenerContext, bool> handler);
    }
}

namespace Microsoft.Owin.Hosting
{
    using IAppBuilder = global::Owin.IAppBuilder;

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url) where TStartup : new()
        {
            var host = new ListenerHost(url);
            typeof(TStartup).GetMethod("Configuration").Invoke(new TStartup(), new object[] { host });
            host.Listen();
            return host;
        }

        private class ListenerHost : IAppBuilder, IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly List<Func<HttpListenerContext, bool>> handlers = new List<Func<HttpListenerContext, bool>>();

            public ListenerHost(string url)
            {
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            }

            public IAppBuilder Use(Func<HttpListenerContext, bool> handler)
            {
                handlers.Add(handler);
                return this;
            }

            public void Listen()
            {
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        _ = Task.Run(() => Answer(context));
                    }
                });
            }

            private void Answer(HttpListenerContext context)
            {
                try
                {
                    // Handlers run in the order added, and the first that returns true ends the
                    // request; in OWIN, by contrast, each middleware calls the next one itself.
                    if (!handlers.Exists(h => h(context)))
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    var body = Encoding.UTF8.GetBytes(e.Message);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
