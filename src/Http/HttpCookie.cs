using System;
using System.IO;

namespace System.Http
{
    #region struct
    /// <summary> HTTP: Cookie 类型
    /// </summary>
    public struct HttpCookie
    {
        public String Name;
        public String Value;
        /// <summary> 所在的目录
        /// </summary>
        public String Path;
        /// <summary> 所在的域名
        /// </summary>
        public String Domain;
        /// <summary> 过期时间
        /// </summary>
        public String Expires;
        /// <summary>
        /// When true, HttpPacket appends "; HttpOnly" to this cookie's Set-Cookie line.
        /// </summary>
        public Boolean HttpOnly;
    }
    #endregion
}
