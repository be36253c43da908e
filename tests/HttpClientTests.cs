/*
 * Tests HttpClient against servers that send precise bytes. TestServer answers through the
 * library's own server. RawServer writes hand-made responses, such as compressed, chunked, broken
 * or stalled ones, that the library's server can't produce. A TLS server accepts only TLS 1.2, and
 * a port left closed checks connect failure. A failed GET is expected to return null rather than
 * throw, and the cookie jar is checked as it is filled, queried, merged and edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Http;
using Xunit;

namespace Systems.Tests
{
    public class HttpClientTests
    {
        static byte[] Join(params byte[][] p_Parts)
        {
            // Concatenates the parts in order into one array.
            MemoryStream _All = new MemoryStream();
            foreach (byte[] _Part in p_Parts) { _All.Write(_Part, 0, _Part.Length); }
            return _All.ToArray();
        }

        static byte[] Ascii(string p_Text)
        {
            return Encoding.ASCII.GetBytes(p_Text);
        }

        /// <summary>
        /// A raw server on 127.0.0.1 for responses the library's own server can't send: it reads
        /// one request per connection and writes the bytes p_Answer gives for its path, then
        /// holds the connection p_Stall milliseconds before it closes it.
        /// </summary>
        static TcpListener RawServer(Func<string, byte[]> p_Answer, int p_Stall = 0)
        {
            // Port 0 makes the system pick a free port, which At reads back from LocalEndpoint.
            TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            // The background thread doesn't keep the process alive. After Stop, AcceptTcpClient
            // throws, the catch swallows it, and the loop ends.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient _Tcp = _Listener.AcceptTcpClient())
                        {
                            Stream _Stream = _Tcp.GetStream();
                            string _Head = "";
                            // Reads one byte at a time up to the blank line that ends the head, so
                            // any request body is left unread.
                            while (!_Head.EndsWith("\r\n\r\n")) { _Head += (char)_Stream.ReadByte(); }
                            // The second space-separated word of the request line is the path.
                            byte[] _Bytes = p_Answer(_Head.Split(' ')[1]);
                            _Stream.Write(_Bytes, 0, _Bytes.Length);
                            // The stall holds the connection open before the using block closes
                            // it.
                            Thread.Sleep(p_Stall);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return _Listener;
        }

        static Uri At(TcpListener p_Listener, string p_Path)
        {
            return new Uri("http://127.0.0.1:" + (p_Listener.LocalEndpoint as IPEndPoint).Port + p_Path);
        }

        [Fact]
        public void Get_Reads_Body_And_Response_Headers()
        {
            using (TestServer _Server = new TestServer(p_Context =>
            {
                // The packet has no body of its own. It supplies the status, content type and the
                // extra header that Answer sends with the text.
                HttpPacket _Packet = new HttpPacket("200 OK", "text/plain; charset=utf-8", null);
                _Packet.Header["X-Served-By"] = "test";
                TestServer.Answer(p_Context, new string('x', 200000), _Packet);
                return null;
            }))
            {
                HttpClient _Client = new HttpClient();
                long _Received = 0;
                // The event reports the size of each piece of body received. Their sum must equal
                // the 200000 bytes of the body.
                _Client.OnReceiveBodyEvent += (p_Sender, p_Argument, p_Length) => _Received += (long)p_Length;
                Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/big"));
                Assert.Equal(200000, new StreamReader(_Body).ReadToEnd().Length);
                Assert.Equal(200000, _Received);
                Assert.Equal("text/plain; charset=utf-8", _Client.Response_Header_Object["content-type"]);
                // Header names are looked up in lowercase, whatever case the server sent.
                Assert.Equal("test", _Client.Response_Header_Object["x-served-by"]);
                // Response_Header_String keeps the raw head, starting with the status line.
                Assert.StartsWith("HTTP/1.1 200 OK\r\n", _Client.Response_Header_String);
            }
        }

        [Fact]
        public void Gzip_Deflate_And_Chunked_Bodies_Are_Decoded()
        {
            MemoryStream _Gzip = new MemoryStream();
            // leaveOpen is true, so the MemoryStream survives disposal. Disposing the compressor
            // writes its final block.
            using (GZipStream _Zip = new GZipStream(_Gzip, CompressionMode.Compress, true)) { _Zip.Write(Ascii("zipped text"), 0, 11); }
            MemoryStream _Deflate = new MemoryStream();
            using (DeflateStream _Zip = new DeflateStream(_Deflate, CompressionMode.Compress, true)) { _Zip.Write(Ascii("deflated text"), 0, 13); }

            TcpListener _Listener = RawServer(p_Path =>
            {
                if (p_Path == "/gzip")
                {
                    return Join(Ascii("HTTP/1.1 200 OK\r\nContent-Encoding: gzip\r\nContent-Length: " + _Gzip.Length + "\r\n\r\n"), _Gzip.ToArray());
                }
                if (p_Path == "/deflate")
                {
                    return Join(Ascii("HTTP/1.1 200 OK\r\nContent-Encoding: deflate\r\nContent-Length: " + _Deflate.Length + "\r\n\r\n"), _Deflate.ToArray());
                }
                // Any other path gets a chunked body: "hello" with size 5, ", world" with size 7,
                // then the zero-size chunk that ends it.
                return Ascii("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nhello\r\n7\r\n, world\r\n0\r\n\r\n");
            });
            HttpClient _Client = new HttpClient();
            Assert.Equal("zipped text", new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, At(_Listener, "/gzip"))).ReadToEnd());
            Assert.Equal("deflated text", new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, At(_Listener, "/deflate"))).ReadToEnd());
            Assert.Equal("hello, world", new StreamReader(_Client.Http_Get(1, 5000, 5000, 5000, At(_Listener, "/chunked"))).ReadToEnd());
            // Stopping the listener ends its accept thread.
            _Listener.Stop();
        }

        [Fact]
        public void Failed_Reads_Give_Null()
        {
            // A head that stops coming ends at the receive timeout.
            TcpListener _Stalled = RawServer(p_Path => Ascii("HTTP/1.1 200 OK\r\n"), 10000);
            // Running in a task turns a hang into a failed 5-second Wait instead of a blocked
            // test. The 10000 ms stall outlasts every client timeout.
            Task<Stream> _Get = Task.Run(() => new HttpClient().Http_Get(1, 2000, 2000, 300, At(_Stalled, "/")));
            Assert.True(_Get.Wait(5000));
            Assert.Null(_Get.Result);
            _Stalled.Stop();

            // A bad chunk size is a failure, not a short body.
            TcpListener _Listener = RawServer(p_Path => Ascii("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nhello\r\nzz\r\n"));
            // zz is not hex, so the second chunk size can't be read. The result must be null, not
            // "hello".
            Assert.Null(new HttpClient().Http_Get(1, 2000, 2000, 2000, At(_Listener, "/")));
            _Listener.Stop();
        }

        [Fact]
        public void Https_Get_From_A_Server_Without_Tls10()
        {
            // The certificate file is read from the test output directory.
            X509Certificate _Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "test");
            TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            Task.Run(() =>
            {
                using (TcpClient _Tcp = _Listener.AcceptTcpClient())
                using (SslStream _Ssl = new SslStream(_Tcp.GetStream()))
                {
                    // The server offers only TLS 1.2, so the client must negotiate that version to
                    // get any answer.
                    _Ssl.AuthenticateAsServer(_Certificate, false, SslProtocols.Tls12, false);
                    StreamReader _Reader = new StreamReader(_Ssl);
                    // Reads header lines up to the blank line before answering.
                    while (_Reader.ReadLine() != "") { }
                    byte[] _Answer = Ascii("HTTP/1.1 200 OK\r\nContent-Length: 6\r\n\r\ntls1.2");
                    _Ssl.Write(_Answer, 0, _Answer.Length);
                }
            });
            HttpClient _Client = new HttpClient();
            // Accepts any certificate, since the test certificate doesn't chain to a trusted root.
            _Client.SslValidation = (p_Sender, p_Certificate, p_Chain, p_Errors) => true;
            Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, new Uri("https://127.0.0.1:" + (_Listener.LocalEndpoint as IPEndPoint).Port + "/"));
            Assert.Equal("tls1.2", new StreamReader(_Body).ReadToEnd());
            _Listener.Stop();
        }

        [Fact]
        public void Requests_In_A_Row_Without_KeepAlive_All_Succeed()
        {
            using (TestServer _Server = new TestServer(p_Context =>
            {
                TestServer.Answer(p_Context, (p_Context.Entity as HttpRequest).QueryString["n"]);
                return null;
            }))
            {
                HttpClient _Client = new HttpClient();
                for (int i = 0; i < 5; i++)
                {
                    Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/?n=" + i));
                    Assert.NotNull(_Body);
                    // Each request must get its own answer. Leftover state from the previous
                    // exchange would show up as a null body or the wrong number.
                    Assert.Equal(i.ToString(), new StreamReader(_Body).ReadToEnd());
                }
            }
        }

        [Fact]
        public void Closed_Port_Gives_Null()
        {
            TcpListener _Probe = new TcpListener(IPAddress.Loopback, 0);
            _Probe.Start();
            int _Port = (_Probe.LocalEndpoint as IPEndPoint).Port;
            // The port was free a moment ago and now has no listener, so the connection is
            // refused.
            _Probe.Stop();
            Assert.Null(new HttpClient().Http_Get(1, 2000, 2000, 2000, new Uri("http://127.0.0.1:" + _Port + "/")));
        }

        [Fact]
        public void Cookie_Jar_Parse_Get_Merge_And_Set()
        {
            // Sets three cookies: sid for the host only, lang limited to /docs, and t for the
            // domain example.org with path /.
            TcpListener _Listener = RawServer(p_Path => Ascii("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n"
                + "Set-Cookie: sid=abc\r\nSet-Cookie: lang=en; path=/docs\r\nSet-Cookie: t=1; domain=example.org; path=/\r\n\r\nok"));
            HttpClient _Client = new HttpClient();
            _Client.Http_Get(1, 5000, 5000, 5000, At(_Listener, "/"));
            _Listener.Stop();
            HttpCookieParser _Jar = _Client.Response_Cookie_Object;
            Assert.Equal("abc", _Jar[".127.0.0.1"]["/"]["sid"]["value"]);
            // The jar is indexed by domain with a leading dot, then by path ending in "/", then by
            // name, then by "value". The path /docs is stored as /docs/.
            Assert.Equal("en", _Jar[".127.0.0.1"]["/docs/"]["lang"]["value"]);

            // Both cookies match /docs/a, sid first. Under /other only sid applies, and another
            // host gets "".
            Assert.Equal("sid=abc; lang=en", _Jar.GetCookie(new Uri("http://127.0.0.1/docs/a")));
            Assert.Equal("sid=abc", _Jar.GetCookie(new Uri("http://127.0.0.1/other")));
            Assert.Equal("", _Jar.GetCookie(new Uri("http://elsewhere.net/")));
            Assert.Equal("t=1", _Jar.GetCookie(new Uri("http://www.example.org/")));

            HttpCookieParser _Old = new HttpCookieParser();
            HttpCookieParser _New = null;
            new HttpCore().ParseCookie_of_Response("sid=old; path=/", ref _Old, new Uri("http://127.0.0.1/"));
            new HttpCore().ParseCookie_of_Response("k=v; path=/", ref _Old, new Uri("http://127.0.0.1/"));
            // The jar is passed by ref. It is null here, so the parse is expected to create it.
            new HttpCore().ParseCookie_of_Response("sid=new; path=/", ref _New, new Uri("http://127.0.0.1/"));
            _Client.Cookie_Merge(_New, _Old);
            // Merging new into old overwrites sid and keeps k.
            Assert.Equal("sid=new; k=v", _Old.GetCookie(new Uri("http://127.0.0.1/")));

            Assert.Equal("sid=xyz", _Jar.SetCookie("sid", "xyz"));
            Assert.Equal("sid=xyz", _Jar.GetCookie(new Uri("http://127.0.0.1/other")));
            // SetCookie changes an existing cookie and returns it as name=value. For an unknown
            // name it returns "" and adds nothing, so later reads are unchanged.
            Assert.Equal("", _Jar.SetCookie("none", "1"));
            Assert.Equal("sid=xyz", _Jar.GetCookie(new Uri("http://127.0.0.1/other")));
        }
    }
}
