/*
 * Exercises HttpCore's HTTP path end to end: each test starts a TestServer on a loopback port,
 * drives it with HttpClient or a raw TcpClient, and checks either what the server's OnDatas
 * handler received or what the client got back. Handlers run inside the listener's receive path,
 * so they store what they see in captured locals that the test thread asserts on after the round
 * trip or after waiting on an event. Coverage spans query strings, keep-alive reuse, url-encoded,
 * multipart, JSON and SOAP bodies, cookies in both directions, handler faults, server-side close,
 * response parsing with PullOnly, and TLS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Http;
using System.Code;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Systems.Tests
{
    public class HttpServerTests
    {
        /// <summary> Runs one request through the client and returns what the server's OnDatas saw. </summary>
        static HttpRequest Send(Func<HttpClient, Uri, Stream> p_Request)
        {
            // Filled by the handler for the single request and returned only after the server has
            // been disposed.
            HttpRequest _Seen = null;
            using (TestServer _Server = new TestServer(p_Context =>
            {
                _Seen = p_Context.Entity as HttpRequest;
                TestServer.Answer(p_Context, "ok");
                return null;
            }))
            {
                Stream _Body = p_Request(new HttpClient(), _Server.Uri("/form"));
                // Reading the body inside the using block keeps the server alive for the whole
                // exchange. Getting "ok" back also shows the handler ran, so _Seen is set by the
                // time it is returned.
                Assert.Equal("ok", new StreamReader(_Body).ReadToEnd());
            }
            return _Seen;
        }

        [Fact]
        public void Get_With_Query_And_Two_Requests_On_One_KeepAlive_Connection()
        {
            List<string> _Paths = new List<string>();
            int _Connections = 0;
            using (TestServer _Server = new TestServer(p_Context =>
            {
                HttpRequest _Request = p_Context.Entity as HttpRequest;
                _Paths.Add(_Request.PathAndQuery);
                TestServer.Answer(p_Context, "id=" + _Request.QueryString["id"]);
                return null;
            }))
            {
                // Interlocked is used because the event may be raised off the test thread.
                // Subscribing after construction is enough, since no client has connected yet.
                _Server.Listener.OnConnect_Bin += p_Context => Interlocked.Increment(ref _Connections);
                HttpClient _Client = new HttpClient();
                // Keep-alive lets the second Http_Get reuse the socket; the final count of one
                // connection depends on it.
                _Client.Attribute__Keep_Alive = true;
                Assert.Equal("id=1", new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/a?id=1"))).ReadToEnd());
                // The extra x=y pair checks that QueryString picks id out of several pairs and
                // that PathAndQuery keeps the whole query.
                Assert.Equal("id=2", new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/b?id=2&x=y"))).ReadToEnd());
                // Keep-alive leaves the connection open after the last response, so it is closed
                // here explicitly.
                _Client.CloseConnection();
            }
            Assert.Equal(new[] { "/a?id=1", "/b?id=2&x=y" }, _Paths);
            Assert.Equal(1, _Connections);
        }

        [Fact]
        public void UrlEncoded_Post_Fills_Form()
        {
            // The dictionary overload leaves encoding of the pairs to the client.
            HttpRequest _Plain = Send((p_Client, p_Uri) => p_Client.Http_Post(1, 5000, 5000, 5000, p_Uri, p_Client.Const__Enctype_KeyValue,
                new Dictionary<string, object> { { "a", "1" }, { "b", "two" } }));
            Assert.Equal("1", _Plain.Form["a"]);
            Assert.Equal("two", _Plain.Form["b"]);

            // A prebuilt body sent with a charset parameter on the content type, which Form must
            // still parse past.
            HttpRequest _Charset = Send((p_Client, p_Uri) => p_Client.Http_Post(1, 5000, 5000, 5000, p_Uri, "application/x-www-form-urlencoded; charset=UTF-8", "c=3"));
            Assert.Equal("3", _Charset.Form["c"]);
        }

        [Fact]
        public void Multipart_Field_And_File_Holding_Blank_Lines()
        {
            // Blank lines inside both the field and the file put CRLF CRLF inside part bodies, so
            // a part may only end at its boundary, not at the first empty line.
            byte[] _File = Encoding.ASCII.GetBytes("line1\r\n\r\nline2\r\n\r\n!!");
            HttpRequest _Seen = Send((p_Client, p_Uri) => p_Client.Http_Request(1, 5000, 5000, 5000, HttpClient.Method.POST, p_Uri, p_Client.Const__Enctype_FormData,
                new[]
                {
                    new Dictionary<string, object> { { "name", "field1" }, { "entity", "AAAA\r\n\r\nBBBB" } },
                    new Dictionary<string, object> { { "name", "upload" }, { "filename", "a.txt" }, { "entity", _File } },
                }, false));
            Assert.Equal("AAAA\r\n\r\nBBBB", _Seen.Form["field1"]);
            Assert.Equal("a.txt", _Seen.File["upload"].FileName);
            // No content type was given for the part, and the server reports
            // application/octet-stream.
            Assert.Equal("application/octet-stream", _Seen.File["upload"].ContentType);

            // A GUID file name in the temp folder avoids clashes between runs; the saved bytes
            // must match the sent ones exactly.
            string _Saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            _Seen.File["upload"].SaveAs(_Saved);
            Assert.Equal(_File, File.ReadAllBytes(_Saved));
            File.Delete(_Saved);
        }

        [Fact]
        public void Json_And_Other_Bodies_Arrive_As_Text()
        {
            // JSON and SOAP bodies do not fill Form; the raw body text comes back unchanged in
            // Text.
            HttpRequest _Json = Send((p_Client, p_Uri) => p_Client.Http_Post(1, 5000, 5000, 5000, p_Uri, p_Client.Const__Enctype_Json____, "{\"a\":1}"));
            Assert.Equal("{\"a\":1}", _Json.Text);
            HttpRequest _Soap = Send((p_Client, p_Uri) => p_Client.Http_Post(1, 5000, 5000, 5000, p_Uri, p_Client.Const__Enctype_Soap_1_2, "<x/>"));
            Assert.Equal("<x/>", _Soap.Text);
        }

        [Fact]
        public void Request_Cookies_In_And_Set_Cookie_Out()
        {
            string _Sid = null;
            using (TestServer _Server = new TestServer(p_Context =>
            {
                _Sid = (p_Context.Entity as HttpRequest).Cookie["sid"];
                HttpPacket _Packet = new HttpPacket("200 OK", "text/plain", null);
                // Domain and path are set so the client's cookie store can be checked under those
                // keys.
                _Packet.Cookie.Add(new HttpCookie { Name = "token", Value = "t1", Domain = "127.0.0.1", Path = "/app", Expires = "Fri, 01 Jan 2100 00:00:00 GMT" });
                TestServer.Answer(p_Context, "ok", _Packet);
                return null;
            }))
            {
                HttpClient _Client = new HttpClient();
                // One Cookie header holding two pairs; the handler must pick sid out of it.
                _Client.Attribute__Cookie_Text = "sid=abc; theme=dark";
                _Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/app/page"));
                Assert.Equal("abc", _Sid);
                // The client's store is keyed by domain, then path, then name; the path comes back
                // as "/app/" with a trailing slash.
                Assert.Equal("t1", _Client.Response_Cookie_Object["127.0.0.1"]["/app/"]["token"]["value"]);
            }

            // A Set-Cookie header with no attributes is the name=value pair alone.
            HttpCookieParser _Parser = null;
            // _Parser starts null and is passed by ref, so this call has to create it; the second
            // call below adds to the same instance.
            new HttpCore().ParseCookie_of_Response("sid=abc", ref _Parser, new Uri("http://127.0.0.1/"));
            // With no domain attribute, the cookie is filed under the request host with a leading
            // dot, and under path "/".
            Assert.Equal("abc", _Parser[".127.0.0.1"]["/"]["sid"]["value"]);
            // A value may hold '=', as padded Base64 does.
            new HttpCore().ParseCookie_of_Response("tok=YQ==; path=/", ref _Parser, new Uri("http://127.0.0.1/"));
            Assert.Equal("YQ==", _Parser[".127.0.0.1"]["/"]["tok"]["value"]);
        }

        [Fact]
        public void Handler_Fault_Gives_A_Bare_500()
        {
            using (TestServer _Server = new TestServer(p_Context => { throw new InvalidOperationException("inner detail <b>"); }))
            {
                HttpClient _Client = new HttpClient();
                string _Body = new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/"))).ReadToEnd();
                // The status code is read from the client's parsed header under the key
                // http__code.
                Assert.Equal("500", _Client.Response_Header_Object["http__code"]);
                // The body is exactly the fixed heading: neither the exception's message nor its
                // markup reaches the client.
                Assert.Equal("<h1>500 Internal Server Error</h1>", _Body);
            }
        }

        [Fact]
        public void Server_Side_Close_Raises_OnConnect_End()
        {
            // Captured so the test thread can close the server's end of the connection itself.
            Listener.Context _Open = null;
            ManualResetEvent _Ended = new ManualResetEvent(false);
            using (TestServer _Server = new TestServer(p_Context =>
            {
                _Open = p_Context;
                TestServer.Answer(p_Context, "ok");
                return null;
            }))
            {
                _Server.Listener.OnConnect_End += p_Context => _Ended.Set();
                HttpClient _Client = new HttpClient();
                // Keep-alive keeps the connection open after the response, so only the server-side
                // close ends it.
                _Client.Attribute__Keep_Alive = true;
                _Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/"));
                Thread.Sleep(100);
                _Open.RemoteSocket.Close();
                // A bounded wait: if OnConnect_End is never raised, the assertion fails after five
                // seconds instead of hanging.
                Assert.True(_Ended.WaitOne(5000));
                _Client.CloseConnection();
            }
        }

        [Fact]
        public void PullOnly_Reads_A_Response()
        {
            HttpResponse _Seen = null;
            string _Body = null;
            ManualResetEvent _Done = new ManualResetEvent(false);
            using (TestServer _Server = new TestServer(p_Context =>
            {
                _Seen = p_Context.Entity as HttpResponse;
                // Content-Length sizes the buffer, so it holds 5 bytes here for "hello".
                byte[] _Buffer = new byte[_Seen.Header.Content_Length];
                _Seen.InputStream.Read(_Buffer, 0, _Buffer.Length);
                _Body = Encoding.ASCII.GetString(_Buffer);
                _Done.Set();
                return null;
            }, false))
            using (TcpClient _Tcp = new TcpClient("127.0.0.1", _Server.Port))
            {
                // The bytes start with a status line rather than a request line, so the server's
                // entity is an HttpResponse; the false passed above selects PullOnly for every
                // receive.
                byte[] _Response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nSet-Cookie: a=b; path=/\r\n\r\nhello");
                _Tcp.GetStream().Write(_Response, 0, _Response.Length);
                Assert.True(_Done.WaitOne(5000));
            }
            Assert.Equal("200", _Seen.Header["http__code"]);
            Assert.Equal("hello", _Body);
            // The cookie has no domain attribute, so it lands under the dotted host, as in the
            // ParseCookie_of_Response checks.
            Assert.Equal("b", _Seen.Cookie[".127.0.0.1"]["/"]["a"]["value"]);
        }

        [Fact]
        public void Https_Listener_Answers_Tls_And_Survives_Plain_Http()
        {
            Listener _Loader = new Listener();
            // The certificate file is loaded from the test output directory.
            X509Certificate _Certificate = _Loader.Get_X509(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "test");
            using (TestServer _Server = new TestServer(p_Context =>
            {
                TestServer.Answer(p_Context, "secure");
                return null;
            }, true, _Certificate))
            {
                // A plain request fails its handshake; only that connection ends.
                using (TcpClient _Tcp = new TcpClient("127.0.0.1", _Server.Port))
                {
                    _Tcp.ReceiveTimeout = 5000;
                    byte[] _Plain = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: x\r\n\r\n");
                    _Tcp.GetStream().Write(_Plain, 0, _Plain.Length);
                    // Either an empty read or an IOException is accepted. What the test needs is
                    // that the TLS client below is still served afterwards.
                    try { _Tcp.GetStream().Read(new byte[4096], 0, 4096); } catch (IOException) { }
                }

                HttpClient _Client = new HttpClient();
                // Accepts any certificate, so the test certificate passes client validation.
                _Client.SslValidation = (p_Sender, p_Certificate, p_Chain, p_Errors) => true;
                Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, new Uri("https://127.0.0.1:" + _Server.Port + "/"));
                Assert.Equal("secure", new StreamReader(_Body).ReadToEnd());

                // A client that never starts its handshake is let go after the 10 s timeout.
                using (TcpClient _Silent = new TcpClient("127.0.0.1", _Server.Port))
                {
                    // Twenty seconds is above the server's ten-second limit. A Read returning 0
                    // (end of stream) therefore shows the server closed the socket, not that the
                    // client timed out.
                    _Silent.ReceiveTimeout = 20000;
                    Assert.Equal(0, _Silent.GetStream().Read(new byte[16], 0, 16));
                }
            }
        }
    }
}
