// Stand-in hook beside UnityWebRequest.HostOverrides (the machine's name resolution): the servers this machine
// runs for the hosts the program points at it, each an HTTP listener on loopback that hands every request to
// its handler as it comes (requests are answered side by side) and closes the response after it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class LoopbackServer
    {
        // Listens at the address (by default a free loopback port) until the process ends; returns the address.
        public static Uri Start(Func<HttpListenerContext, Task> handle, Uri at = null)
        {
            if (at == null)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                at = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(at.ToString());
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Answer(handle, context);
                }
            });
            return at;
        }

        static async Task Answer(Func<HttpListenerContext, Task> handle, HttpListenerContext context)
        {
            try
            {
                await handle(context);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException or IOException) { }
        }
    }
}
