/*
 * Runs an HTTP server on the loopback address and fetches one page from it with the library's own
 * client. Each accepted connection gets a fresh HttpCore. The core is stored as the context's
 * Parser, so the receive handler can find it again, and it is given OnDatas as its callback.
 * OnDatas reads the parsed request from the context's Entity and writes the reply through that
 * same core.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Http;

namespace Example
{
    class Program
    {
        static void Main()
        {
            // The server: one HttpCore per connection, answering each request in OnDatas.
            Listener _Listener = new Listener();
            _Listener.OnConnect_Bin += p_Context =>
            {
                HttpCore _Core = new HttpCore();
                _Core.OnDatas = OnDatas;
                p_Context.Parser = _Core;
                // Reset runs only after OnDatas and the Parser link are set, so the core is fully
                // wired before its first use.
                _Core.Reset(p_Context, 0);
            };
            _Listener.OnReceive_End += p_Context => (p_Context.Parser as HttpCore).PullPush(p_Context);
            // Port 0 lets the system pick a free port, which is read back from the server socket
            // on the next line.
            _Listener.Listen_Bin(IPAddress.Loopback, 0, 100);
            int _Port = (_Listener.Socket_Server.LocalEndPoint as IPEndPoint).Port;

            // The client: one GET with a query string.
            HttpClient _Client = new HttpClient();
            // The query carries name=world, which OnDatas echoes into the page together with the
            // path and query.
            Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, new Uri("http://127.0.0.1:" + _Port + "/hello?name=world"));
            Console.WriteLine(_Client.Response_Header_Object["http__line"]);
            Console.WriteLine(new StreamReader(_Body).ReadToEnd());

            // The listener is stopped only after the body has been read to its end.
            _Listener.Listen_End();
        }

        static object OnDatas(Listener.Context p_Context)
        {
            HttpRequest _Request = p_Context.Entity as HttpRequest;
            byte[] _Page = Encoding.UTF8.GetBytes("<h1>Hello, " + _Request.QueryString["name"] + "</h1> (" + _Request.PathAndQuery + ")");
            (p_Context.Parser as HttpCore).PushData(p_Context.RemoteStream, new HttpPacket("200 OK", "text/html", _Page), _Request.Header.Keep_Alive);
            return null;
        }
    }
}
