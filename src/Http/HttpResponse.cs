/*
 * Wraps a raw HTTP message stream together with its parsed header and cookie parser. SaveAs writes
 * either the whole stream or only the trailing body, which it locates by the header's
 * Content-Length.
 */
using System.Collections.Specialized;
using System.IO;

namespace System.Http
{
    public class HttpResponse : Global.CacheBase
    {
        HttpHeader _Header;
        HttpCookieParser _Cookie;
        Stream _InputStream;
        #region 无法构造 - empty
        #region 公用 - Methods
        public HttpResponse(Stream p_InputStream, HttpHeader p_Header, HttpCookieParser p_Cookie)
        {
            this._InputStream = p_InputStream;
            this._Header = p_Header;
            this._Cookie = p_Cookie;
        }
        #endregion
        #endregion
        /// <summary>
        /// Free slot for caller data; nothing here reads it.
        /// </summary>
        public NameValueCollection UserState { get; set; }
        #region Special
        public HttpHeader Header { get { return _Header; } }
        public HttpCookieParser Cookie { get { return _Cookie; } }
        public Stream InputStream { get { return _InputStream; } }
        
        public void SaveAs(string filename, bool includeHeaders)
        {
            if (includeHeaders)
            {
                _InputStream.Position = 0;
            }
            else
            {
                // The body is taken as the last Content-Length bytes: a 1200-byte stream with
                // Content-Length 1000 is positioned at 200, and a length of 0 seeks to the very
                // end.
                _InputStream.Seek(-_Header.Content_Length, SeekOrigin.End);
            }
            using (Stream _FileStream = File.Create(filename))
            {
                StreamSaveAs(_InputStream, _FileStream, 0, false, 0);
            }
        }
        #endregion
    }
}
