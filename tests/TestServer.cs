/*
 * Hosts a Listener on the loopback address, at a port the system picks, and gives each connection
 * its own HttpCore, so tests can send real traffic and see what the core parses. The core is
 * stored in Context.Parser when a connection is accepted. After each receive, that core gets the
 * context and calls the test's OnDatas handler. Answer writes the reply back through the same
 * core.
 */
using System;
using System.Net;
using System.Text;
using System.Http;
using System.Security.Cryptography.X509Certificates;

namespace Systems.Tests
{
    /// <summary>
    /// A Listener on 127.0.0.1 joined as a caller joins it: one HttpCore per connection, kept in
    /// Context.Parser, fed by PullPush (or PullOnly) on every receive.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        public readonly Listener Listener = new Listener();
        public readonly int Port;

        public TestServer(HttpCore.HttpEvetHandler p_OnDatas, bool p_AndPush = true, X509Certificate p_Certificate = null)
        {
            Listener.X509Certificate = p_Certificate;
            // Both handlers are attached before Listen_Bin, so no accepted connection goes without
            // a parser.
            Listener.OnConnect_Bin += p_Context =>
            {
                HttpCore _Core = new HttpCore();
                _Core.Uri = Uri("/");
                _Core.OnDatas = p_OnDatas;
                p_Context.Parser = _Core;
                _Core.Reset(p_Context, 0);
            };
            Listener.OnReceive_End += p_Context =>
            {
                HttpCore _Core = p_Context.Parser as HttpCore;
                if (p_AndPush) { _Core.PullPush(p_Context); } else { _Core.PullOnly(p_Context); }
            };
            // Port 0 lets the system choose a free port; the port actually bound is read back from
            // the server socket.
            Listener.Listen_Bin(IPAddress.Loopback, 0, 100);
            Port = (Listener.Socket_Server.LocalEndPoint as IPEndPoint).Port;
        }

        public Uri Uri(string p_PathAndQuery)
        {
            return new Uri("http://127.0.0.1:" + Port + p_PathAndQuery);
        }

        /// <summary> Answers the request in p_Context with a text/plain body. </summary>
        public static void Answer(Listener.Context p_Context, string p_Body, HttpPacket p_Packet = null)
        {
            HttpRequest _Request = p_Context.Entity as HttpRequest;
            if (p_Packet == null) { p_Packet = new HttpPacket("200 OK", "text/plain", null); }
            // The reply body is UTF-8, and the request's own Keep_Alive flag goes along with the
            // packet.
            p_Packet.Response__Body = Encoding.UTF8.GetBytes(p_Body);
            (p_Context.Parser as HttpCore).PushData(p_Context.RemoteStream, p_Packet, _Request.Header.Keep_Alive);
        }

        public void Dispose()
        {
            Listener.Listen_End();
        }
    }
}
