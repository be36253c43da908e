/*
 * Holds HTTP header fields as a NameValueCollection, whose default comparer ignores case, so
 * "content-length" also finds "Content-Length". It exposes parsed views of Content-Length and
 * Connection, and ToString rebuilds the field lines.
 */
using System;
using System.Collections.Specialized;

namespace System.Http
{
    /* 【Http请求】 头
     */
    public class HttpHeader : NameValueCollection
    {
        #region properties
        /// <summary>
        /// 原始内容【Header】
        /// </summary>
        public string OriginalString = "";
        #region Special operator
        /// <summary>
        /// 头总长度，不包含CRLF，但是凡是包含的都算，包括ResponseWebPage
        /// </summary>
        public int Header_Length { get; set; }
        /// <summary>
        /// Content-Length
        /// </summary>
        public int Content_Length
        {
            get
            {
                // TryParse leaves 0 when the header is missing or not a number, so callers cannot
                // tell 0 from absent.
                int _ContentLength = 0; int.TryParse(this["content-length"], out _ContentLength);
                return _ContentLength;
            }
        }
        public bool Keep_Alive
        {
            get
            {
                if (this["connection"] != null)
                {
                    // Compared in lower case, so "Keep-Alive" and "UPGRADE" both count; a missing
                    // header or any other value gives false.
                    if (this["connection"].ToLower() == "keep-alive" || this["connection"].ToLower() == "upgrade")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion
        #endregion

        #region enum
        /// <summary>
        /// Used by HttpPacket, where KeepAlive is written as "keep-alive" and the other members are
        /// written by their enum names.
        /// </summary>
        public enum ConnectionType
        {
            Close, KeepAlive, Upgrade
        };
        #endregion

        #region 构造，析构，释放方法 - Construct  destruction

        public HttpHeader() : base() { }
        public HttpHeader(int capacity) : base(capacity) { }

        #endregion

        #region 公用 - Methods

        /// <summary>
        /// <![CDATA[ 复原 ]]>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string _CRLF = "\r\n", _Results = "";
            for (int i = 0; i < this.Count; i++)
            {
                // A key with several values returns them comma-joined through this[i], so they
                // come out on one line.
                _Results += _CRLF + GetKey(i) + ": " + this[i];
            }
            if (_Results.Length > 0)
            {
                // Removes the CRLF in front of the first field; the result has no status line and
                // no trailing CRLF.
                _Results = _Results.Substring(_CRLF.Length);
            }
            return _Results;
        }
        #endregion
    }
}
