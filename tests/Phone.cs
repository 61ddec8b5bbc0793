using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorviDor.Tests
{
    /// <summary>Starts the server stand-in and runs the device as the README's start command does, with a person's commands.</summary>
    static class Phone
    {
        static readonly string Root = FindRoot(AppContext.BaseDirectory);
        static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));

        public static readonly string Server = Start(null);
        /// <summary>A server whose token secret, detail key and newest version differ from the app's.</summary>
        public static readonly Lazy<string> OtherServer = new Lazy<string>(() => Start(data =>
        {
            data["secret"] = "another secret";
            data["masterPassword"] = "another key";
            data["versions"]["wp7"]["version"] = "1.0.0.0";
        }));
        /// <summary>Nothing listens there: the server is down.</summary>
        public const string Down = "http://127.0.0.1:9";

        /// <summary>A server that gives its own reply for one path and hands every other request on to the server stand-in.</summary>
        public static string Answering(string path, string reply)
        {
            int port = FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                using HttpClient client = new HttpClient();
                while (true)
                {
                    HttpListenerContext c = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    if (c.Request.Url.AbsolutePath != path)
                    {
                        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(c.Request.HttpMethod), Server + c.Request.Url.PathAndQuery);
                        request.Content = new StreamContent(c.Request.InputStream);
                        if (c.Request.ContentType != null)
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", c.Request.ContentType);
                        body = client.Send(request).Content.ReadAsByteArrayAsync().Result;
                    }
                    c.Response.OutputStream.Write(body);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return "http://127.0.0.1:" + port;
        }

        public static string[] Login(string user, params string[] more) =>
            new[] { "type txtUserName " + user, "type pbPassword 123456", "tap btnLogin" }.Concat(more).ToArray();

        public static string NewHome() => Directory.CreateTempSubdirectory("phone").FullName;

        /// <summary>Runs the device on the phone whose storage is home, and returns what it printed.</summary>
        public static string Run(string home, string server, params string[] commands) => Run(home, server, false, commands);

        public static string Run(string home, string server, bool offline, params string[] commands)
        {
            string device = "\"" + Output("stubs/WindowsPhone/Device", "Device") + "\"";
            ProcessStartInfo start = offline ? new ProcessStartInfo("unshare", "-n dotnet " + device) : new ProcessStartInfo("dotnet", device);
            start.RedirectStandardInput = start.RedirectStandardOutput = true;
            start.StandardOutputEncoding = start.StandardInputEncoding = new UTF8Encoding(false);
            start.Environment["HOME"] = start.Environment["XDG_DATA_HOME"] = home;
            start.Environment["MEDREF_SERVER"] = server;
            using Process p = Process.Start(start);
            p.StandardInput.Write(string.Join("\n", commands) + "\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>The last screen the device printed.</summary>
        public static string Last(string output) => output.Substring(output.LastIndexOf("==== "));

        static string Start(Action<JsonNode> change)
        {
            string args = "";
            if (change != null)
            {
                JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs/Server/data.json")));
                change(data);
                string path = Path.GetTempFileName();
                File.WriteAllText(path, data.ToJsonString());
                args = " --data " + path;
            }
            int port = FreePort();
            Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Output("stubs/Server", "Server") + "\" --urls http://127.0.0.1:" + port + args));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    using TcpClient client = new TcpClient("127.0.0.1", port);
                    return "http://127.0.0.1:" + port;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                }
            }
        }

        static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        static string Output(string project, string name) => Path.Combine(Root, project, "bin", Configuration, "net10.0", name + ".dll");

        static string FindRoot(string dir) => Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }
}
