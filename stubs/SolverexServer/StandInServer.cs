// STAND-IN for the vendor's servers: the listeners of the SOLVEREX API, the activation/update server
// (a licence server stand-in that refuses every registration) and the news feed. See Program.cs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SolverexStandIn
{
    public class ServerOptions
    {
        public int Port = 5080;
        public int VendorPort = 30200;   // 0: not started
        public int FeedPort = 80;        // 0: not started
        public string Version = "1.0.0.0";
        public string UpdateFile;
        public string SeedFile = Path.Combine(AppContext.BaseDirectory, "seed.json");
        public string FeedFile = Path.Combine(AppContext.BaseDirectory, "feed.xml");
    }

    public sealed class StandInServer : IDisposable
    {
        private HttpListener api;
        private HttpListener feed;
        private TcpListener vendor;

        public static StandInServer Start(ServerOptions options)
        {
            StandInServer server = new StandInServer();
            SolverexApi state = SolverexApi.Load(options.SeedFile);
            server.api = Listen(options.Port, "127.0.0.1", context =>
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(state.Handle(body, context.Request.Headers["Authorization"])));
            });
            if (options.FeedPort != 0)
                // any host name: the program asks for blog.vmasystems.example, pointed here by a hosts entry
                server.feed = Listen(options.FeedPort, "+", context =>
                {
                    if (context.Request.Url.AbsolutePath.TrimEnd('/') == "/category/solverex/feed")
                        Reply(context, 200, "application/rss+xml", File.ReadAllBytes(options.FeedFile));
                    else
                        Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("Not found"));
                });
            if (options.VendorPort != 0)
            {
                server.vendor = new TcpListener(IPAddress.Loopback, options.VendorPort);
                server.vendor.Start();
                Task.Run(() => server.AcceptVendor(options));
            }
            return server;
        }

        private static HttpListener Listen(int port, string host, Action<HttpListenerContext> handle)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + host + ":" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() =>
                    {
                        try { handle(context); }
                        catch (Exception) { context.Response.Abort(); }
                    });
                }
            });
            return listener;
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // One request per connection: int32 little-endian length + ASCII, the reply framed the same.
        private async Task AcceptVendor(ServerOptions options)
        {
            while (true)
            {
                TcpClient client;
                try { client = await vendor.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() =>
                {
                    using (client)
                    {
                        try
                        {
                            NetworkStream stream = client.GetStream();
                            byte[] length = ReadExactly(stream, 4);
                            string request = Encoding.ASCII.GetString(ReadExactly(stream, BitConverter.ToInt32(length, 0)));
                            byte[] reply;
                            if (request.StartsWith("GPTP,VERSION"))
                                reply = Encoding.ASCII.GetBytes(options.Version);
                            else if (request.StartsWith("GPTP,UPDATE"))
                            {
                                if (options.UpdateFile == null || !File.Exists(options.UpdateFile))
                                    return; // closed without a reply: the client sees a download error
                                reply = File.ReadAllBytes(options.UpdateFile);
                            }
                            else
                                reply = Encoding.ASCII.GetBytes("FAIL"); // registrations: always refused
                            stream.Write(BitConverter.GetBytes(reply.Length), 0, 4);
                            stream.Write(reply, 0, reply.Length);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        public void Dispose()
        {
            api?.Close();
            feed?.Close();
            vendor?.Stop();
        }
    }
}
