/*
 * Tests the HTTP client, the file-upload saver and the SMTP sender against small servers that run
 * in the same process. WebServer and SmtpServer each listen on a loopback port and take
 * connections on a background thread. They record every request, recipient or message in a locked
 * list, which the tests read back to check what actually went over the wire. Each test builds its
 * server in a using block, so disposing it closes the listener and ends the accept loop. The
 * upload test uses in-memory request doubles and needs no socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class WebMailTests : HostTest
    {
        /// <summary>
        /// Binds to port 0 so the OS picks an unused loopback port, reads that port, then releases
        /// it so HttpListener can claim it by prefix.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The web host's part: an HTTP server on 127.0.0.1 that records each request and answers
        /// through the handler.
        /// </summary>
        private sealed class WebServer : IDisposable
        {
            /// <summary>
            /// A snapshot of one received request, captured before the handler answers, so the
            /// tests can assert on the method, raw URL, body and headers afterwards.
            /// </summary>
            public class Request
            {
                public string Method, Url, Body, ContentType;
                public WebHeaderCollection Headers;
            }

            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Written by the listener thread and read by the test thread, so every access goes
            /// through lock(Requests).
            /// </summary>
            public readonly List<Request> Requests = new List<Request>();
            public readonly string BaseUrl;

            public WebServer(Func<Request, HttpListenerResponse, string> handler)
            {
                // HttpListener prefixes must end with a slash; BaseUrl keeps it so relative paths
                // such as "items" become "/items" on the server.
                BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                // The loop handles one request at a time. Each client call in the tests blocks
                // until its response is closed, so Requests stays in call order.
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener; returning here ends
                        // the background thread instead of letting it spin.
                        try { context = _listener.GetContext(); } catch { return; }
                        var request = new Request
                        {
                            Method = context.Request.HttpMethod,
                            Url = context.Request.RawUrl,
                            ContentType = context.Request.ContentType,
                            Headers = (WebHeaderCollection)context.Request.Headers,
                            Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                        };
                        lock (Requests) { Requests.Add(request); }
                        // A null result from the handler becomes an empty body. The content type
                        // is always JSON, including on the 500 path, so clients that deserialize
                        // error pages can still parse them.
                        byte[] body = Encoding.UTF8.GetBytes(handler(request, context.Response) ?? "");
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// The most recent request. It throws if none has arrived yet, so only call it after a
            /// client call has returned.
            /// </summary>
            public Request Last
            {
                get { lock (Requests) { return Requests.Last(); } }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        public class Reply
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Echoes the method, raw URL and body length as JSON so each assertion can see exactly
        /// what the client sent. Any URL starting with "/fail" gets status 500 with a fixed error
        /// body. Any URL starting with "/login" also sets a session cookie for the cookie test.
        /// </summary>
        private static string Answer(WebServer.Request request, HttpListenerResponse response)
        {
            if (request.Url.StartsWith("/fail"))
            {
                response.StatusCode = 500;
                return "{\"Name\":\"error page\"}";
            }
            if (request.Url.StartsWith("/login"))
            {
                response.AppendHeader("Set-Cookie", "session=abc123; Path=/");
            }
            // For example, a POST to "/items" with a 20-byte body returns {"Name":"POST
            // /items","Count":20}.
            return "{\"Name\":\"" + request.Method + " " + request.Url + "\",\"Count\":" + request.Body.Length + "}";
        }

        [Fact]
        public void HttpRestCalls()
        {
            using (var server = new WebServer(Answer))
            {
                var client = new HTTPClient(server.BaseUrl) { SessionToken = "tok" };
                // Building the client is expected to have set the process-wide security protocol
                // to TLS 1.2.
                Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
                client.Headers = new List<HTTPClient.HTTPItem> { new HTTPClient.HTTPItem { Name = "X-Trace", Value = "t1" } };
                string content = client.Post("items", new Reply { Name = "n", Count = 2 }, out HttpStatusCode status);
                Assert.Equal(HttpStatusCode.OK, status);
                // Count echoes the server's view of the body length, so the expected string is
                // built from that body rather than a fixed number.
                Assert.Equal("{\"Name\":\"POST /items\",\"Count\":" + server.Last.Body.Length + "}", content);
                Assert.Equal("n", Newtonsoft.Json.JsonConvert.DeserializeObject<Reply>(server.Last.Body).Name);
                Assert.StartsWith("application/json", server.Last.ContentType);
                Assert.Equal("Bearer tok", server.Last.Headers["Authorization"]);
                Assert.Equal("t1", server.Last.Headers["X-Trace"]);
                // Custom headers apply to one call only: the client clears the list after sending,
                // and the next request carries no X-Trace header.
                Assert.Null(client.Headers);

                // The untyped Post returns an empty string on a 500 and reports the status through
                // the out parameter, so callers must check status rather than content.
                Assert.Equal("", client.Post("fail", new Reply(), out status));
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Null(server.Last.Headers["X-Trace"]);
                Assert.True(client.PostB("items", new Reply()));
                Assert.False(client.PostB("fail", new Reply()));
                Assert.Equal("POST /typed", client.Post<Reply, Reply>("typed", new Reply()).Name);
                // The typed Post returns null on failure, while the typed Get below still
                // deserializes the error body.
                Assert.Null(client.Post<Reply, Reply>("fail", new Reply()));

                client.AddParameter("a", "1");
                client.AddParameter("b", "x y");
                // Parameters added with AddParameter are sent as a form body in the order they
                // were added, with spaces encoded as %20 rather than '+'.
                Reply typed = client.Post<Reply>("form", out status);
                Assert.Equal("POST /form", typed.Name);
                Assert.Equal("a=1&b=x%20y", server.Last.Body);
                Assert.Null(client.Post<Reply>("fail", out status));

                var query = new[] { new HTTPClient.HTTPItem { Name = "q", Value = "a b" } };
                // The query items are appended to the path and encoded the same way, so "a b"
                // arrives as q=a%20b.
                Assert.Equal("{\"Name\":\"GET /find?q=a%20b\",\"Count\":0}", client.Get("find", out status, query));
                Assert.Equal("{\"Name\":\"error page\"}", client.Get("fail", query, out status));
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Equal("GET /find?q=a%20b", client.Get<Reply>("find", query.ToList()).Name);
                Assert.Equal("error page", client.Get<Reply>("fail", null).Name);
            }
        }

        [Fact]
        public void BasicAuthenticationAndResponseCookies()
        {
            using (var server = new WebServer(Answer))
            {
                // Passing a user name and password turns on Basic authentication. With
                // SaveResponseCookie set, the client replays cookies it received, here the session
                // cookie from "/login".
                var client = new HTTPClient(server.BaseUrl, "ann", "pw") { SaveResponseCookie = true };
                client.Post("login", new Reply());
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ann:pw")), server.Last.Headers["Authorization"]);
                client.Post("next", new Reply());
                // Only the name=value pair is sent back; the Path attribute from Set-Cookie is
                // dropped.
                Assert.Equal("session=abc123", server.Last.Headers["Cookie"]);

                // A client without credentials or cookie saving sends neither header, even after
                // the same login call.
                var plain = new HTTPClient(server.BaseUrl);
                plain.Post("login", new Reply());
                plain.Post("next", new Reply());
                Assert.Null(server.Last.Headers["Authorization"]);
                Assert.Null(server.Last.Headers["Cookie"]);
            }
        }
    
        /// <summary>
        /// The request as the ASP.NET host hands it in: posted files and the raw body.
        /// </summary>
        private class UploadRequest : HttpRequestBase
        {
            private readonly UploadFiles _files;
            private readonly Stream _body;

            public UploadRequest(string body, params string[] fileContents)
            {
                _body = new MemoryStream(Encoding.UTF8.GetBytes(body));
                _files = new UploadFiles(fileContents);
            }

            public override HttpFileCollectionBase Files { get { return _files; } }
            public override Stream InputStream { get { return _body; } }
        }

        private class UploadFiles : HttpFileCollectionBase
        {
            private readonly UploadFile[] _files;

            public UploadFiles(string[] contents)
            {
                // Each string becomes one posted file in order, so index 0 is the first content
                // given.
                _files = contents.Select(c => new UploadFile(c)).ToArray();
            }

            public override int Count { get { return _files.Length; } }
            public override HttpPostedFileBase this[int index] { get { return _files[index]; } }
        }

        private class UploadFile : HttpPostedFileBase
        {
            private readonly Stream _content;

            public UploadFile(string content)
            {
                _content = new MemoryStream(Encoding.UTF8.GetBytes(content));
            }

            public override Stream InputStream { get { return _content; } }
        }

        [Fact]
        public void SaveAnUploadedFile()
        {
            string folder = Path.Combine(NewFolder("upload"), "in");
            // When files are posted, only the first one is saved and the raw body is ignored.
            HTTPFileUpload.SaveToFile(new UploadRequest("raw body", "first file", "second file"), "a.txt", folder);
            Assert.Equal("first file", File.ReadAllText(Path.Combine(folder, "a.txt")));
            // With no posted files, the raw request body is written instead, overwriting the
            // earlier a.txt.
            HTTPFileUpload.SaveToFile(new UploadRequest("raw body"), "a.txt", folder);
            Assert.Equal("raw body", File.ReadAllText(Path.Combine(folder, "a.txt")));
            // Names that climb out of the target folder through ".." are expected to be refused:
            // nothing is written beside or above it.
            HTTPFileUpload.SaveToFile(new UploadRequest("", "escaped"), Path.Combine("..", "out.txt"), folder);
            HTTPFileUpload.SaveToFile(new UploadRequest("", "escaped"), Path.Combine("..", "in2", "x.txt"), folder);
            // A name whose ".." stays inside the folder is still allowed; "sub/../b.txt" resolves
            // to folder/b.txt.
            HTTPFileUpload.SaveToFile(new UploadRequest("", "nested"), Path.Combine("sub", "..", "b.txt"), folder);
            Assert.False(File.Exists(Path.Combine(folder, "..", "out.txt")));
            Assert.False(Directory.Exists(Path.Combine(folder, "..", "in2")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(folder, "b.txt")));
        }

        /// <summary>
        /// A small SMTP server on 127.0.0.1 that takes one message a connection, refusing
        /// recipients whose address starts with "refused".
        /// </summary>
        private sealed class SmtpServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose a free port; Port reads it back after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Recipients = new List<string>();
            public readonly List<string> Messages = new List<string>();

            public SmtpServer()
            {
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

            /// <summary>
            /// Serves one connection at a time and answers every command except RCPT TO, DATA and
            /// QUIT with 250. That is enough for the client's handshake and any authentication
            /// lines to pass.
            /// </summary>
            private void Serve()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); } catch { return; }
                    using (client)
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                    {
                        writer.WriteLine("220 localhost ready");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Commands are matched in upper case, but the address is cut from the
                            // original line so its case is kept.
                            string command = line.ToUpperInvariant();
                            if (command.StartsWith("RCPT TO:"))
                            {
                                string address = line.Substring(8).Trim(' ', '<', '>');
                                bool refused = address.StartsWith("refused");
                                // Refused addresses are not recorded, so Recipients lists only the
                                // mailboxes that were accepted.
                                lock (Recipients) { if (!refused) Recipients.Add(address); }
                                writer.WriteLine(refused ? "550 mailbox unavailable" : "250 OK");
                            }
                            else if (command == "DATA")
                            {
                                writer.WriteLine("354 go ahead");
                                var data = new StringBuilder();
                                // Lines up to the lone "." terminator are kept and joined with
                                // "\n", so a blank separator line becomes "\n\n" in the stored
                                // message.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    data.Append(line).Append("\n");
                                }
                                lock (Messages) { Messages.Add(data.ToString()); }
                                writer.WriteLine("250 accepted");
                            }
                            else if (command == "QUIT")
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                writer.WriteLine("250 OK");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Stopping the listener makes AcceptTcpClient throw, which ends Serve.
            /// </summary>
            public void Dispose()
            {
                _listener.Stop();
            }
        }

        [Fact]
        public void SendMail()
        {
            string attachment = Path.Combine(NewFolder("mail"), "report.txt");
            File.WriteAllText(attachment, "attached text");
            using (var server = new SmtpServer())
            {
                // A user name is given: Mono refuses the Windows identity that an empty one stands for.
                IVNSmtpSender sender = new VNSmtpSender { Host = "127.0.0.1", Port = server.Port, Timeout = 10, Username = "me", Password = "pw" };
                IVNEmail mail = new VNEmail();
                Assert.True(mail.SetFrom("Me", "me@corp.test"));
                Assert.True(mail.AddTo("Ann", "ann@corp.test"));
                // This address has no dot in its domain. The test expects it to be accepted here
                // but left out of the sent message and the recipient list.
                Assert.True(mail.AddTo("Demo", "demo@yourcompany"));
                Assert.True(mail.AddCC("", "cc@corp.test"));
                Assert.True(mail.AddBcc("", "bcc@corp.test"));
                mail.Subject = "Grüße";
                mail.Body = "<p>Héllo</p>";
                mail.IsBodyHtml = true;
                mail.ReturnReceipt = true;
                Assert.True(mail.AddFileAttachment(attachment));
                Assert.True(sender.Send(mail), sender.LastErrorText);
                // An empty FailedAddresses means every accepted recipient got through.
                Assert.Equal("", sender.FailedAddresses);

                // To, Cc and Bcc all reach the server as RCPT commands in that order, while Bcc
                // does not appear in the message text.
                Assert.Equal(new[] { "ann@corp.test", "cc@corp.test", "bcc@corp.test" }, server.Recipients);
                string message = server.Messages.Single();
                // ReturnReceipt adds a read-receipt header addressed to the sender.
                Assert.Contains("Disposition-Notification-To: me@corp.test", message);
                // The non-ASCII subject is sent as a UTF-8 Q-encoded word, with ü and ß as their
                // UTF-8 bytes in hex.
                Assert.Contains("Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?=", message);
                // Skips to the HTML part's content-type header and takes the text after the first
                // blank line, which is that part's base64 body.
                string htmlPart = message.Substring(message.IndexOf("text/html; charset=utf-8", StringComparison.OrdinalIgnoreCase)).Split(new[] { "\n\n" }, StringSplitOptions.None)[1];
                // The decoded body may start with a byte-order mark, so it is trimmed before
                // comparing.
                Assert.Equal("<p>Héllo</p>", Encoding.UTF8.GetString(Convert.FromBase64String(htmlPart)).TrimStart('\uFEFF'));
                Assert.Contains("report.txt", message);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached text")), message);
                Assert.DoesNotContain("yourcompany", message);

                var ccOnly = new VNEmail();
                ccOnly.SetFrom("", "me@corp.test");
                ccOnly.AddCC("", "cc@corp.test");
                ccOnly.Body = "x";
                // A message with only a Cc recipient and no To address still sends.
                Assert.True(sender.Send(ccOnly), sender.LastErrorText);
                Assert.Equal(2, server.Messages.Count);

                var refused = new VNEmail();
                refused.SetFrom("", "me@corp.test");
                refused.AddTo("", "refused@corp.test");
                refused.Body = "x";
                // A recipient refused with 550 makes Send return false. The address goes into
                // FailedAddresses, ending with ';' as a separator.
                Assert.False(sender.Send(refused));
                Assert.Equal("refused@corp.test;", sender.FailedAddresses);
                Assert.Equal("Failed to deliver message to refused@corp.test;", sender.LastErrorText);
                Assert.True(sender.Send(ccOnly));
                // LastErrorText is cleared at the start of the next successful send rather than
                // carried over.
                Assert.Equal("", sender.LastErrorText);
            }
        }
}
}
