/*
 * Builds the head of an HTTP/1.1 response as ASCII bytes in Response__Head. Get_ResponseHeader
 * writes content-length, content-type and connection into the shared HttpHeader, then emits the
 * status line, every header field, one Set-Cookie line per queued cookie and the empty line that
 * ends the head. Response__Body is only measured here and is never copied into the head. Get_Ready
 * runs the same steps using the status, content type and body stored on the packet.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Http
{
    /* 组包
    // 创建一个完整的HTTP響應數據包
    // 首先組建一個HTTP頭，然後音頻之前塞進去
    // http://tools.ietf.org/html/rfc2616#section-4.4
    // http://rebol.com/r3/docs/protocols/http-spec.html
    */
    public class HttpPacket
    {
        #region 变量  - variable
        public byte[] Response__Body;
        public byte[] Response__Head;
        public String Rigueur__Content_Type = "text/html";
        public String Rigueur__Http_Status = "200 OK";
        /// <summary>
        /// Subtracted from the body length in the short overload of Get_ResponseHeader, so
        /// Content-Length can be smaller than the stored body.
        /// </summary>
        public int Only_Test_Mode___Tail_Offset;
        #endregion
        #region 构造，析构，释放方法 - Construct  destruction
        HttpHeader _Header = new HttpHeader();
        List<HttpCookie> _Cookie = new List<HttpCookie>(9);
        public HttpPacket() { }
        public HttpPacket(String p_Http_Status, String p_Content_Type, byte[] p_ResponseBody)
        {
            Rigueur__Http_Status = p_Http_Status;
            Rigueur__Content_Type = p_Content_Type;
            Response__Body = p_ResponseBody;
        }
        #endregion
        #region properties
        #region Special
        public HttpHeader Header { get { return _Header; } }
        public List<HttpCookie> Cookie { get { return _Cookie; } }
        #endregion
        #endregion
        #region 公用 - Methods
        /// <summary> 输出头数据 
        /// </summary>
        /// <param name="p_ConnectionType"></param>
        public void Get_ResponseHeader(HttpHeader.ConnectionType p_ConnectionType)
        {
            // A null body gives "0"; a 100-byte body with a tail offset of 4 gives a
            // Content-Length of "96".
            int _Content_Length = Response__Body == null ? 0 : Response__Body.Length - Only_Test_Mode___Tail_Offset;
            Get_ResponseHeader(Rigueur__Http_Status, p_ConnectionType, _Content_Length.ToString(), Rigueur__Content_Type);
        }
        public void Get_ResponseHeader(String p_Http_Status, HttpHeader.ConnectionType p_Connection_Type, String p_Content_Length, String p_Content_Type)
        {
            // _Header lives as long as the packet, so fields from an earlier call stay in place;
            // an empty length or type leaves the previous value in the output.
            _Header.OriginalString = "";

            String _CRLF = "\r\n";

            if (p_Content_Length != null && p_Content_Length != "")
            {
                _Header["content-length"] = p_Content_Length;
            }

            if (p_Content_Type != null && p_Content_Type != "")
            {
                _Header["content-type"] = p_Content_Type;
            }

            // A NameValueCollection assignment replaces the old value, so calling this again
            // changes the connection field instead of adding a second one.
            _Header["connection"] = p_Connection_Type == HttpHeader.ConnectionType.KeepAlive ? "keep-alive" : p_Connection_Type.ToString();

            _Header.OriginalString = string.Format("HTTP/1.1 {0}", p_Http_Status) + _CRLF;
            for (int i = 0; i < _Header.Count; i++)
            {
                // Fields come out in insertion order, with values trimmed of surrounding
                // whitespace.
                _Header.OriginalString += _Header.GetKey(i) + ": " + _Header[i].Trim() + _CRLF;
            }

            // 再輸出 Cookie
            for (int i = 0; i < _Cookie.Count; i++)
            {
                // Every attribute is always written, for example "Set-Cookie: sid=1;
                // domain=.a.com; path=/; expires=..." with "; HttpOnly" added only when the flag
                // is set; empty fields still produce "domain=" and similar.
                _Header.OriginalString += string.Format("Set-Cookie: {0}={1}; domain={2}; path={3}; expires={4}{5}", _Cookie[i].Name, _Cookie[i].Value
                    , _Cookie[i].Domain, _Cookie[i].Path, _Cookie[i].Expires, _Cookie[i].HttpOnly ? "; HttpOnly" : "");
                _Header.OriginalString += _CRLF;
            }

            // The head must end with an empty line so the client knows where the payload starts.
            _Header.OriginalString += _CRLF;//載荷之前一定要有 CRLF 分離
            // Encoding.ASCII turns any non-ASCII character, for example in a cookie value, into
            // '?'.
            Response__Head = Encoding.ASCII.GetBytes(_Header.OriginalString);
        }
        public void Get_Ready(HttpHeader.ConnectionType p_ConnectionType)
        {
            Get_ResponseHeader(p_ConnectionType);
        }
        #endregion
    }
}
