// Stand-in for the game's time server (the gettime page TimeManager asks): a tiny HTTP server on 127.0.0.1 that
// answers every GET with the current Unix time in seconds as plain text. Url starts it on first use.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class TimeServer
{
    static readonly object gate = new object();
    static TcpListener listener;
    static string url;

    public static string Url
    {
        get
        {
            lock (gate)
            {
                if (url == null)
                {
                    listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/gettime";
                    Task.Run(Serve);
                }
                return url;
            }
        }
    }

    static async Task Serve()
    {
        while (true)
        {
            TcpClient c = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Answer(c));
        }
    }

    static async Task Answer(TcpClient c)
    {
        using (c)
        {
            try
            {
                NetworkStream s = c.GetStream();
                var buf = new byte[4096];
                var req = new StringBuilder();
                int n;
                while (!req.ToString().Contains("\r\n\r\n") && (n = await s.ReadAsync(buf, 0, buf.Length)) > 0)
                    req.Append(Encoding.ASCII.GetString(buf, 0, n));
                bool get = req.ToString().StartsWith("GET ");
                string body = get ? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() : "";
                string head = get ? "200 OK" : "405 Method Not Allowed";
                byte[] r = Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                    "\r\nConnection: close\r\n\r\n" + body);
                await s.WriteAsync(r, 0, r.Length);
            }
            catch (Exception e) when (e is System.IO.IOException || e is SocketException) { }
        }
    }
}
