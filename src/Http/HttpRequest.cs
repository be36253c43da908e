/*
 * Holds one parsed HTTP request: query string, form fields, cookies, plain text body and uploaded
 * files, on top of the raw stream and header kept by HttpResponse. The constructor only stores
 * parts already parsed, and the finalizer closes the streams of any uploaded files.
 */
using System.Collections.Specialized;
using System.IO;

namespace System.Http
{
    public class HttpRequest : HttpResponse
    {
        private NameValueCollection _QueryString;
        string _PathAndQuery = "";
        private NameValueCollection _Form;
        private NameValueCollection _Cookie;
        private string _Text;
        private HttpFileCollection _File;

        #region 无法构造 - No constructor
        #region 公用 - Methods
        /// <summary>
        /// The base gets a null HttpCookieParser, so the base Cookie property of a request is null,
        /// and request cookies live only in the NameValueCollection.
        /// </summary>
        public HttpRequest(Stream p_InputStream, string p_PathAndQuery, HttpHeader p_Header, NameValueCollection p_QueryString, NameValueCollection p_FormData, NameValueCollection p_Cookie, HttpFileCollection p_FileData, string p_TextPlain)
            : base(p_InputStream, p_Header, null)
        {
            _QueryString = p_QueryString;
            _PathAndQuery = p_PathAndQuery;
            _Form = p_FormData;
            _File = p_FileData;
            _Cookie = p_Cookie;
            _Text = p_TextPlain;
        }
        #endregion
        #endregion
        ~HttpRequest()
        {
            if (_File != null)
            {
                for (int i = 0; i < _File.Count; i++)
                {
                    // Each file's InputStream is passed to Global.Cache.CloseStream, so file
                    // streams are cleaned up together with the request.
                    Global.Cache.CloseStream(_File[i].InputStream);
                }
            }
        }
        #region properties
        #region Special
        public string PathAndQuery { get { return _PathAndQuery; } }
        public NameValueCollection QueryString { get { return _QueryString; } }
        public NameValueCollection Form { get { return _Form; } }
        /// <summary>
        /// This hides HttpResponse.Cookie, so the property reached depends on the static type:
        /// through an HttpResponse reference, Cookie is the null parser.
        /// </summary>
        public new NameValueCollection Cookie { get { return _Cookie; } }
        public string Text { get { return _Text; } }
        public HttpFileCollection File { get { return _File; } }
        #endregion
        #endregion
    }
}
