using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace NetworkOverview.Tests
{
    /// <summary>
    /// A network device for the tests: an HTTP server (HTTPS with a certificate) on a loopback
    /// address, answering each request through the handler.
    /// </summary>
    internal sealed class LoopbackDevice : IDisposable
    {
        public class Request
        {
            public string Method, Path, Body, Cookie;
        }

        public class Response
        {
            public int Status = 200;
            public string ContentType = "text/html";
            public string Headers = "";
            public byte[] Body = new byte[0];
        }

        private readonly TcpListener listener;
        private readonly Func<Request, Response> handler;
        private readonly X509Certificate2 certificate;

        public LoopbackDevice(string address, int port, Func<Request, Response> handler, bool https = false)
        {
            this.handler = handler;
            if (https)
                this.certificate = new X509Certificate2(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "loopback.pfx"), "loopback");
            this.listener = new TcpListener(IPAddress.Parse(address), port);
            this.listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = this.listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (this.certificate != null)
                    {
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(this.certificate);
                        stream = ssl;
                    }
                    Request request;
                    while ((request = Read(stream)) != null)
                    {
                        Response response = this.handler(request);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + response.Status + " X\r\nContent-Type: " + response.ContentType + "\r\nContent-Length: " + response.Body.Length + "\r\n" + response.Headers + "\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(response.Body, 0, response.Body.Length);
                        stream.Flush();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static Request Read(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
                headers[lines[i].Substring(0, lines[i].IndexOf(':'))] = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim();
            string length;
            byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length; read += stream.Read(body, read, body.Length - read)) { }
            string cookie;
            return new Request { Method = lines[0].Split(' ')[0], Path = lines[0].Split(' ')[1], Body = Encoding.ASCII.GetString(body), Cookie = headers.TryGetValue("Cookie", out cookie) ? cookie : "" };
        }

        /// <summary>
        /// The login of the Ubiquiti devices: GET /login.cgi gives a session cookie, a multipart POST
        /// with the right password logs the session in; other pages need a logged-in session, or
        /// they redirect to the login with no body.
        /// </summary>
        public static Func<Request, Response> LoginDevice(string password, string page, string contentType, byte[] content)
        {
            HashSet<string> loggedIn = new HashSet<string>();
            int sessions = 0;
            return request =>
            {
                if (request.Path == "/login.cgi" && request.Method == "GET")
                    return new Response { Headers = "Set-Cookie: AIROS_SESSIONID=" + Interlocked.Increment(ref sessions) + "; Path=/\r\n" };
                if (request.Path == "/login.cgi")
                {
                    if (request.Body.Contains("name=\"password\"\r\n\r\n" + password + "\r\n"))
                        lock (loggedIn) loggedIn.Add(request.Cookie);
                    return new Response { Status = 302, Headers = "Location: /\r\n" };
                }
                lock (loggedIn)
                    if (request.Path == page && loggedIn.Contains(request.Cookie))
                        return new Response { ContentType = contentType, Body = content };
                return new Response { Status = 302, Headers = "Location: /login.cgi\r\n" };
            };
        }

        public void Dispose()
        {
            this.listener.Stop();
        }
    }
}
