/*
 * Runs the receive side of one HTTP connection. Each received chunk is appended to a memory
 * stream. A request or response head is found and parsed, and a complete body is decoded into a
 * request or response object that is handed to the OnDatas handler; in push mode OnAlive or
 * OnClose fires afterwards. Once a WebSocket upgrade is accepted, the same buffered stream is
 * parsed as frames instead, and messages are rebuilt across continuation frames. Reset must run
 * before the first TcpTransfer, because it creates the raw stream, and it runs again after each
 * handled message so that only unconsumed bytes stay buffered. Header, cookie and frame state sit
 * in instance fields, so an instance tracks one connection at a time, and PullPush and PullOnly
 * take a lock around each call.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace System.Http
{
    public class HttpCore
    {
        /// <summary>
        /// Its Host becomes the default cookie domain when a Set-Cookie line names none;
        /// PullData_Http passes it to ParseHeader.
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// Reading returns the key-value coder's encoding. Setting it updates both coders, so
        /// query, urlencoded and multipart decoding all use the same encoding as the raw-text path
        /// and the 500 error body.
        /// </summary>
        public Encoding Encoding
        {
            set {  Coder_KeyValue.Encoding = value; Coder_FormData.Encoding = value; }
            get { return Coder_KeyValue.Encoding; }
        }
        /// <summary>
        /// Reused for each body decode in PushResponse; the elapsed time is stored in the request's
        /// UserState.
        /// </summary>
        Diagnostics.Stopwatch _Stopwatch = new Stopwatch();

        /// <summary>
        /// Scratch pointers into the caller's cookie tree, set by ParseCookie_of_Response to the
        /// current node at each level (path list, name list, attribute list). They still point into
        /// that tree after the call returns.
        /// </summary>
        private NameValueCollection ___COOKIE_ARGS_LIST;
        private Dictionary<String,NameValueCollection> ___COOKIE_NAME_LIST;
        private Dictionary<String,Dictionary<String,NameValueCollection>> ___COOKIE_PATH_LIST;

        /// <summary>
        /// Parses a header block into the reused Cache_Header_Object. When p_TRequest_FResponse is
        /// true the first line is read as method, path and version; otherwise it is read as version
        /// and status code. Set-Cookie lines go into p_Cookie_Response and Cookie lines into
        /// p_Cookie_Request_; neither is stored as a header field. On a well-formed head, both ref
        /// arguments come back non-null.
        /// </summary>
        public virtual HttpHeader ParseHeader(Uri p_Uri , bool p_TRequest_FResponse , String p_Header_String  , ref HttpCookieParser p_Cookie_Response, ref NameValueCollection p_Cookie_Request_)
        {
            string CRLF = "\r\n";
            // The header object is cleared rather than replaced, so any reference a caller kept
            // from an earlier parse sees the new content.
            if (Cache_Header_Object == null)
            { Cache_Header_Object= new HttpHeader(); }
            else
            { Cache_Header_Object.Clear(); }
            Cache_Header_Object.OriginalString = p_Header_String;
            String[] SegArray = Tool_Text.Cleave(p_Header_String, CRLF, StringComparison.OrdinalIgnoreCase, p_Header_String.Length);
            if (SegArray.Length == 0)
            { return Cache_Header_Object; }
            if (SegArray[0] == "") { return Cache_Header_Object; }
            // The first line is split on single spaces. "GET /a?x=1 HTTP/1.1" gives method, path
            // and version, and "HTTP/1.1 200 OK" gives version and code. "HTTP/1.1 200" has only
            // two tokens, so the method returns early with no fields set.
            String[] FirstRow = SegArray[0].Split(' ');
            if (FirstRow.Length < 3)
            { return Cache_Header_Object; }
            if (p_TRequest_FResponse)
            {
                String http_method = FirstRow[0];
                String http_path = FirstRow[1];
                String http_version = FirstRow[2];
                if (http_method == null || http_path == null || http_version == null)
                { return Cache_Header_Object; }
                Cache_Header_Object["http__method"] = http_method;
                Cache_Header_Object["http__path"] = http_path;
                Cache_Header_Object["http__version"] = http_version;
            }
            else
            {
                String http_version = FirstRow[0];
                String http_code = FirstRow[1];
                if (http_version == null || http_code == null)
                { return Cache_Header_Object; }
                Cache_Header_Object["http__version"] = http_version;
                Cache_Header_Object["http__code"] = http_code;
            }
            // The whole first line is kept under its own key, next to its parsed parts.
            Cache_Header_Object["http__line"] = SegArray[0];
            string Name = "";
            string Value = "";
            int index = 0;
            // Index 0 is the start line, so header fields begin at index 1.
            for (int i = 1; i < SegArray.Length; i++)
            {
                // Only the first colon divides name from value, so "Host: h:8080" keeps "h:8080"
                // as the value. Lines with no colon are skipped.
                index = SegArray[i].IndexOf(':');
                if (index == -1) { continue; }
                // Names are lowercased, so later lookups must use lowercase keys. A repeated name
                // keeps only its last value.
                Name = SegArray[i].Substring(0, index).ToLower();
                Value = SegArray[i].Substring(index + 1).Trim();
                if (Name=="set-cookie")
                {
                    ParseCookie_of_Response(Value, ref p_Cookie_Response , p_Uri);
                    continue;
                }
                if (Name=="cookie")
                {
                    ParseCookie_of_Request_(Value, ref p_Cookie_Request_);
                    continue;
                }
                Cache_Header_Object[Name] = Value;
            }
            // These defaults are reached only when the start line was valid; the early returns
            // above leave null arguments null.
            if (p_Cookie_Response == null)
            {
                p_Cookie_Response = new HttpCookieParser();
            }
            if (p_Cookie_Request_ == null)
            {
                p_Cookie_Request_ = new NameValueCollection();
            }
            return Cache_Header_Object;
        }

        /// <summary>
        /// Adds one Set-Cookie value to a tree of domain, then path, then cookie name, then
        /// attributes, creating any missing nodes. It returns "domain\tpath\tname=value", or ""
        /// when the name/value segment is missing or has an empty name; the domain and path nodes
        /// have already been created by then. For example, "sid=ab==; Path=/App; HttpOnly" from
        /// host H yields ".H\t/app/\tsid=ab==".
        /// </summary>
        public String ParseCookie_of_Response(String p_COOKIE , ref HttpCookieParser p_Cookie, Uri p_Uri)
        {
            String Domain = "";
            String Path = "";
            String NAME_VALUE= "";
            String Name = "";
            String Value = "";
            if (p_Cookie == null) { p_Cookie = new HttpCookieParser(); }
            String[] WholeSec = null;
            String[] SingleSec = null;
            WholeSec = p_COOKIE.Split(new char[] { ';' });
            // Cookie_FilterSegment lowercases what it returns, so both domain and path keys are
            // stored in lowercase.
            Domain = Cookie_FilterSegment(WholeSec, "domain");
            if (Domain == "")
            { Domain = "." + p_Uri.Host; }
            if (p_Cookie.ContainsKey(Domain))
            {
                ___COOKIE_PATH_LIST = p_Cookie[Domain]; 
            }
            else
            {
                ___COOKIE_PATH_LIST = new Dictionary<string, Dictionary<string, NameValueCollection>>();
                p_Cookie[Domain] = ___COOKIE_PATH_LIST;
            }
            Path = Cookie_FilterSegment(WholeSec, "path");
            // A missing Path gives "", which becomes "/". "/app" becomes "/app/", so "/app" and
            // "/app/" share one node.
            if(!Path.EndsWith("/"))
            { Path += "/"; }
            if (___COOKIE_PATH_LIST.ContainsKey(Path))
            {
                ___COOKIE_NAME_LIST = ___COOKIE_PATH_LIST[Path];
            }
            else
            {
                ___COOKIE_NAME_LIST = new Dictionary<string, NameValueCollection>();
                ___COOKIE_PATH_LIST[Path] = ___COOKIE_NAME_LIST;
            }
            // The cookie's own name=value is everything before the first semicolon.
            int index = p_COOKIE.IndexOf(";", StringComparison.OrdinalIgnoreCase);
            if (index == -1)
            { index = p_COOKIE.Length; }
            NAME_VALUE = p_COOKIE.Substring(0, index);
            // Only the first '=' ends the name; a value may hold more, as padded Base64 does.
            SingleSec = NAME_VALUE.Trim().Split(new char[] { '=' }, 2);
            if (SingleSec.Length != 2)
            { return "";  }
            Name = SingleSec[0].Trim();
            Value = SingleSec[1].Trim();
            if (Name == "") { return "";  }
            if (___COOKIE_NAME_LIST.ContainsKey(Name))
            {
                ___COOKIE_ARGS_LIST = ___COOKIE_NAME_LIST[Name]; 
            }
            else
            {
                ___COOKIE_ARGS_LIST = new NameValueCollection();
                ___COOKIE_NAME_LIST[Name] = ___COOKIE_ARGS_LIST;
            }
            // The cookie value is stored under the reserved key "value", next to the attributes.
            // Parsing the same name again overwrites it in place.
            ___COOKIE_ARGS_LIST["value"] = Value;
            string Key = "";
            string Val = "";
            // Attributes come from the segments after the first. Each must split on '=' into
            // exactly two parts, so flags such as HttpOnly, or values that contain '=', are not
            // stored. The attribute key keeps its original case.
            WholeSec = p_COOKIE.Split(new char[] { ';' });
            for (int i = 1; i < WholeSec.Length; i++)
            {
                NAME_VALUE = WholeSec[i];
                if (NAME_VALUE == "") { continue; }
                SingleSec = NAME_VALUE.Trim().Split('=');
                if (SingleSec.Length != 2)
                { continue; }
                Key = SingleSec[0].Trim();
                Val = SingleSec[1].Trim();
                if (Key == "")
                { continue; }
                ___COOKIE_ARGS_LIST[Key] = Val;
            }
            return Domain + "\t" + Path + "\t" + Name + "=" + Value;
        }
        
        /// <summary>
        /// Decodes a Cookie request header such as "a=1; b=2", splitting pairs on ';' and names
        /// from values on '='. The result replaces p_Cookie outright, so any earlier contents are
        /// dropped. It also leaves the shared coder's key transcoding set to Unaltered.
        /// </summary>
        public void ParseCookie_of_Request_(String p_COOKIE,ref NameValueCollection p_Cookie)
        {
            Coder_KeyValue.Key_Transcoding = Code.KeyValue.Transcoding_Key.Unaltered;
            Dictionary<String, object> KEYVALUE_LIST = Coder_KeyValue.KeyValue_Decode(p_COOKIE, "=", ";" , false);
            p_Cookie = Coder_KeyValue.Convert____Dictionary_To_NameValueCollection(KEYVALUE_LIST, "\t");
        }
        
        /// <summary>
        /// Scans the attribute segments (index 0, the name=value pair, is skipped) for the first
        /// one whose name matches p_Segment_Name without regard to case. It returns that value
        /// lowercased, or "" when no such segment exists, its value is empty, or it has more than
        /// one '='.
        /// </summary>
        private String Cookie_FilterSegment(String[] p_Name_Value,String p_Segment_Name)
        {
            String ReturnData = "";
            String Value = "";
            String[] SingleSec = null;
            for (int i = 1; i < p_Name_Value.Length; i++)
            {
                Value = p_Name_Value[i];
                if(Value=="") { continue; }
                SingleSec = Value.Trim().Split('=');
                if (SingleSec.Length != 2)
                { continue; }
                SingleSec[0] = SingleSec[0].Trim();
                SingleSec[1] = SingleSec[1].Trim();
                if (SingleSec[0]=="")
                { continue; }
                if (SingleSec[1]=="")
                { continue; }
                if (SingleSec[0].ToLower() == p_Segment_Name.ToLower())
                {
                    ReturnData = SingleSec[1].ToLower();
                    break;
                }
            }
            return ReturnData;
        }

        /// <summary>
        /// Merges a new domain-level cookie tree into the old one in place. Domains missing from
        /// the old tree are added, and each matched domain recurses into the path-level overload. A
        /// null argument is replaced by a local empty tree, so a null old tree gains nothing the
        /// caller can see.
        /// </summary>
        public void Cookie_Merge(HttpCookieParser p_Cookie_HostList_new, HttpCookieParser p_Cookie_HostList_old)
        {
            Dictionary<String, Dictionary<String, NameValueCollection>> PathList_Old = null;
            if (p_Cookie_HostList_new == null) { p_Cookie_HostList_new = new HttpCookieParser(); }
            if (p_Cookie_HostList_old == null) { p_Cookie_HostList_old = new HttpCookieParser(); }
            foreach (KeyValuePair<String, Dictionary<String, Dictionary<String, NameValueCollection>>> KV_Host_new in p_Cookie_HostList_new)
            {
                PathList_Old = null;
                // A linear scan with == gives the same ordinal match as a dictionary lookup on
                // these string keys.
                foreach (KeyValuePair<String, Dictionary<String, Dictionary<String, NameValueCollection>>> KV_Host_old in p_Cookie_HostList_old)
                {
                    if (KV_Host_new.Key ==  KV_Host_old.Key)
                    { PathList_Old = KV_Host_old.Value; break; }            
                }
                if (PathList_Old == null)
                {
                    PathList_Old = new Dictionary<string, Dictionary<string, NameValueCollection>>();
                    p_Cookie_HostList_old[KV_Host_new.Key] = PathList_Old;
                }
                Cookie_Merge(KV_Host_new.Value, PathList_Old);
            }
        }
        /// <summary>
        /// The path-level step follows the same rule: missing paths are created in the old tree,
        /// then each path's name list is merged by the name-level overload.
        /// </summary>
        public void Cookie_Merge(Dictionary<String, Dictionary<String, NameValueCollection>> p_Cookie_PathList_new, Dictionary<String, Dictionary<String, NameValueCollection>> p_Cookie_PathList_old)
        {
            Dictionary<String, NameValueCollection> ArgsList_Old = null;
            if (p_Cookie_PathList_new == null) { p_Cookie_PathList_new = new Dictionary<String, Dictionary<String, NameValueCollection>>(); }
            if (p_Cookie_PathList_old == null) { p_Cookie_PathList_old = new Dictionary<String, Dictionary<String, NameValueCollection>>(); }
            foreach (KeyValuePair<String, Dictionary<String, NameValueCollection>> KV_Path_new in p_Cookie_PathList_new)
            {
                ArgsList_Old = null;
                foreach (KeyValuePair<String, Dictionary<String, NameValueCollection>> KV_Path_old in p_Cookie_PathList_old)
                {
                    if (KV_Path_new.Key == KV_Path_old.Key)
                    { ArgsList_Old = KV_Path_old.Value; break; }
                }
                if (ArgsList_Old == null)
                {
                    ArgsList_Old = new Dictionary<string, NameValueCollection>();
                    p_Cookie_PathList_old[KV_Path_new.Key] = ArgsList_Old;
                }
                Cookie_Merge(KV_Path_new.Value, ArgsList_Old);
            }
        }
        /// <summary>
        /// Copies each cookie's attributes from the new name list into the old one. A key in both
        /// takes the new value, and a key found only in the old list stays. For example, old
        /// {value=1, path=/} merged with new {value=2} gives {value=2, path=/}. This overload has
        /// no null guard, so both arguments must be non-null.
        /// </summary>
        public void Cookie_Merge(Dictionary<String, NameValueCollection> p_Cookie_NameList_new, Dictionary<String, NameValueCollection> p_Cookie_NameList_old)
        {
            NameValueCollection ArgsList_Old = null;
            String ArgsKey = "";
            foreach (KeyValuePair<String, NameValueCollection> KV_Args_new in p_Cookie_NameList_new)
            {
                ArgsList_Old = null;
                foreach (KeyValuePair<String, NameValueCollection> KV_Args_old in p_Cookie_NameList_old)
                {
                    if (KV_Args_old.Key == KV_Args_new.Key)
                    { ArgsList_Old = KV_Args_old.Value; break; }
                }
                if (ArgsList_Old == null)
                {
                    ArgsList_Old = new NameValueCollection();
                    p_Cookie_NameList_old[KV_Args_new.Key] = ArgsList_Old;
                }
                for (int i=0;i< KV_Args_new.Value.Count;i++)
                {
                    ArgsKey = KV_Args_new.Value.GetKey(i);
                    // The NameValueCollection indexer assignment replaces the old value rather
                    // than adding a second value for the same key.
                    ArgsList_Old[ArgsKey] = KV_Args_new.Value[ArgsKey];
                }
            }
        }

        /// <summary>
        /// Shared helper objects. Coder_KeyValue's Key_Transcoding is set again before each decode
        /// because every caller shares the one instance.
        /// </summary>
        public System.Global.Text Tool_Text = new System.Global.Text();
        public System.Global.Stream Tool_Stream = new System.Global.Stream();
        public System.Code.KeyValue Coder_KeyValue = new System.Code.KeyValue();
        public System.Code.FormData Coder_FormData = new System.Code.FormData();
        /// <summary>
        /// These handlers receive the connection context; every call here ignores their return
        /// value. OnDatas fires once for each complete HTTP message or WebSocket message. OnAlive
        /// and OnClose fire only from PushResponse.
        /// </summary>
        public HttpCore.HttpEvetHandler OnAlive;
        public HttpCore.HttpEvetHandler OnClose;
        public HttpCore.HttpEvetHandler OnDatas;
        /// <summary>
        /// CR LF CR LF, the blank line that ends an HTTP head.
        /// </summary>
        public System.Byte[] HeadEndMark = new byte[] { 13, 10, 13, 10 };
        /// <summary>
        /// Fixed 1 MiB scratch buffer for finding the head. A head that fills it without an end
        /// mark is answered with 414.
        /// </summary>
        public System.Byte[] Cache_Header_Buffer = new System.Byte[1048576];
        /// <summary>
        /// Holds a request body, or a copy of the whole buffered WebSocket stream.
        /// Reset_Entity_Buffer resizes it to each exact length needed.
        /// </summary>
        private System.Byte[] _Cache_Entity_Buffer = new System.Byte[0];
        private readonly object _LockHandler = new object();
        /// <summary>
        /// Every byte received for the current message and not yet consumed, written at offsets
        /// taken from the context's Position. It is null until the first Reset.
        /// </summary>
        private System.IO.Stream _Cache_Stream_TcpRaw;
        /// <summary>
        /// Null means no head has been parsed for the current message; PullData_Http tests this to
        /// decide whether to look for a head.
        /// </summary>
        public HttpHeader Cache_Header_Object;
        public string Cache_Header_String;
        private HttpPacket _Cache_Packet_Response;
        private HttpCookieParser _Cache_Cookie_Response;
        private NameValueCollection _Cache_Cookie_Request;
        /// <summary>
        /// The WebSocket message being built. It stays non-null across non-final frames so their
        /// payloads collect in AllData, and it is cleared after a final frame is delivered.
        /// </summary>
        private WebSocketFrame _Frame;
        /// <summary>
        /// Byte length of the last parsed frame (header, mask and payload), used to find where the
        /// next buffered frame starts.
        /// </summary>
        private long _FrameLength;

        /// <summary>
        /// Reads up to 1 MiB from the raw stream's current position and looks for the end-of-head
        /// mark. On success it sets p_Complete, stores the ASCII head text without the mark, and
        /// returns the head length including the mark. Otherwise it returns 0 (wait for more data)
        /// or -414 (buffer full, no mark found).
        /// </summary>
        public virtual int PullHead(Listener.Context p_Context, System.IO.Stream p_Stream_Cache_TcpRaw, ref System.Boolean p_Complete)
        {
            int re_Distance = 0;
            System.Array.Clear(Cache_Header_Buffer, 0, Cache_Header_Buffer.Length);
            int realLen = p_Stream_Cache_TcpRaw.Read(Cache_Header_Buffer,0,Cache_Header_Buffer.Length);
            // Only newly arrived bytes are searched, plus the 4 bytes before them in case the mark
            // spans two reads. With Position 1500 and ReadLength 500, the search starts at 996 and
            // ends at 1500.
            int SearchBeginIndex = (int)p_Context.Position - p_Context.ReadLength - HeadEndMark.Length;
            if (SearchBeginIndex < 0)
            {
                SearchBeginIndex = 0;
            }
            int index = Tool_Stream.Buffer_IndexOf(Cache_Header_Buffer, HeadEndMark, SearchBeginIndex, (int)p_Context.Position, false);
            if (index == -1)
            {
                p_Complete = false;
                // A read that fills the whole buffer without a mark means the head is larger than
                // the buffer can ever hold.
                if (realLen >= Cache_Header_Buffer.Length)
                {
                    re_Distance = -414;
                }
                else
                {
                    re_Distance = 0;
                }
            }
            else
            {
                p_Complete = true;
                Cache_Header_String = System.Text.Encoding.ASCII.GetString(Cache_Header_Buffer, 0, index);
                // For example, a mark found at index 120 returns 124, the offset where the body
                // begins.
                re_Distance  = index + HeadEndMark.Length;
            }
            System.Array.Clear(Cache_Header_Buffer, 0, Cache_Header_Buffer.Length);
            return re_Distance;
        }

        /// <summary>
        /// Handles one received chunk as a server, parsing heads as requests and building
        /// HttpRequest objects. The lock keeps calls on this instance from overlapping on the
        /// shared buffers.
        /// </summary>
        public void PullPush(Listener.Context p_Context)
        {
            lock (_LockHandler)
            {
                try
                {
                    TcpTransfer(p_Context , true);
                }
                catch (Exception)
                {
                    // The client learns only that the request failed, not the fault's text or stack.
                    HttpPacket ExceptionPacket = new HttpPacket("500 Internal server error", "text/html", this.Encoding.GetBytes("<h1>500 Internal Server Error</h1>"));
                    // Sending the 500 reply is best effort: the socket may already be broken, and
                    // that must not stop the close and reset below.
                    try
                    { this.PushData(p_Context.RemoteStream, ExceptionPacket, false); }
                    catch
                    { }
                    p_Context.RemoteSocket.Close();
                    Reset(p_Context, 0);
                }
            }
        }

        /// <summary>
        /// Handles one received chunk as a client, parsing heads as responses. Any failure closes
        /// the socket and clears the buffered state, with no reply sent.
        /// </summary>
        public void PullOnly(Listener.Context p_Context)
        {
            lock (_LockHandler)
            {
                try
                {
                    TcpTransfer(p_Context, false);
                }
                catch
                {
                    p_Context.RemoteSocket.Close();
                    Reset(p_Context, 0);
                }
            }
        }

        /// <summary>
        /// Appends the latest chunk to the raw stream, then parses what is buffered.
        /// Context.Position counts all buffered bytes including this chunk, and ReadLength is the
        /// size of the chunk itself.
        /// </summary>
        public void TcpTransfer(Listener.Context p_Context, bool p_AndPush)
        {
            // An empty read leaves the buffer and the parse state untouched.
            if (p_Context.ReadLength == 0)
            { return; }
            if (!_Cache_Stream_TcpRaw.CanWrite)
            { throw new Exception("致命错误,正在使用中的流被关闭"); }
            // The chunk is written at Position minus ReadLength. With Position 1500 and ReadLength
            // 500 it lands at offset 1000, right after the bytes kept earlier.
            _Cache_Stream_TcpRaw.Seek(p_Context.Position - p_Context.ReadLength, System.IO.SeekOrigin.Begin);
            _Cache_Stream_TcpRaw .Write(p_Context.Cache_Buffer______________,0,p_Context.ReadLength);
            _Cache_Stream_TcpRaw.Flush();

            // A key set on the context by an earlier handshake switches the connection to frame
            // parsing for every later chunk.
            if (p_Context.Sec_WebSocket_Key != null)
            {
                PullData_WebSocket(p_Context);
            }
            else
            {
                PullData_Http(p_Context, p_AndPush);
            }
        }
        
        /// <summary>
        /// Parses buffered frames one after another. Each loop copies the whole buffered stream
        /// into the entity buffer and reads one frame from offset 0. Leftover bytes are moved to
        /// the front of a new stream by Reset before the next loop.
        /// </summary>
        public void PullData_WebSocket(Listener.Context p_Context)
        {
            Int64 More = 0;
            while (true)
            {
                Reset_Entity_Buffer((int)p_Context.Position);
                _Cache_Stream_TcpRaw.Seek(0, System.IO.SeekOrigin.Begin);
                _Cache_Stream_TcpRaw.Read(_Cache_Entity_Buffer, 0, (int)p_Context.Position);
                if (_Frame == null)
                {
                    _Frame = new WebSocketFrame();
                    _Frame.AllData = _Frame.CreateStream(System.Global.CacheBase.Cache_Type.Memory);
                }
                // True means a client frame arrived without a mask, which ends the connection.
                if (WebSocket_Receive(p_Context, _Cache_Entity_Buffer))
                {
                    p_Context.RemoteSocket.Close();
                    Reset(p_Context, 0);
                    return;
                }
                // The frame is not complete yet. The stream is left at its end so the next chunk
                // is appended, and Position still counts the partial frame.
                if (_Frame.Shortage)
                {
                    _Cache_Stream_TcpRaw.Seek(0, System.IO.SeekOrigin.End);
                    return;
                }
                if (_Frame.FrameType == FrameType.Close)
                {
                    p_Context.RemoteSocket.Close();
                    Reset(p_Context, 0);
                    return;
                }
                // The reply to a ping is an empty pong. Reset with 0 then drops all buffered
                // bytes, including any after the ping.
                if (_Frame.FrameType == FrameType.Ping)
                {
                    WebSocket_Pong(p_Context);
                    Reset(p_Context, 0);
                    return;
                }
                if (_Frame.FrameType == FrameType.Pong)
                {
                    Reset(p_Context, 0);
                    return;
                }
                // Data and continuation payloads are appended to AllData, so a message split over
                // several frames reaches OnDatas as one stream.
                _Frame.AllData.Write(_Frame.Paydata, 0, _Frame.Paydata.Length);
                _FrameLength  = _Frame.Length;
                if(_Frame.Final)
                {
                    p_Context.Entity = _Frame;
                    if (OnDatas != null) { OnDatas(p_Context); }
                    p_Context.Entity = null;
                    _Frame = null;
                }
                // Bytes left after this frame belong to the next one. With 40 bytes buffered and a
                // 15-byte frame, 25 are kept and parsed in the next loop.
                More = _Cache_Stream_TcpRaw.Length - _FrameLength;
                if (More <= 0)
                { break;  }
                _Cache_Stream_TcpRaw.Seek(_FrameLength, SeekOrigin.Begin);
                Reset(p_Context, More);
            }
            Reset(p_Context, 0);
        }

        /// <summary>
        /// Parses buffered HTTP messages one at a time. It finds and parses the head, waits until
        /// the whole body is buffered, hands the message on, then carries any extra bytes into the
        /// next loop so that pipelined messages are each handled.
        /// </summary>
        public void PullData_Http(Listener.Context p_Context, bool p_AndPush)
        {
            long MoreDataLength = 0;
            Boolean HeadReceiveComplete = false;
            int HeadEnd = 0;
            while (true)
            {
                if (Cache_Header_Object == null)
                {
                    HeadReceiveComplete = false;
                    _Cache_Stream_TcpRaw.Seek(0, System.IO.SeekOrigin.Begin);
                    // PullHead reads from offset 0; the stream is then returned to its end so
                    // later chunks are appended.
                    HeadEnd = PullHead(p_Context, _Cache_Stream_TcpRaw, ref HeadReceiveComplete);
                    _Cache_Stream_TcpRaw.Seek(0, System.IO.SeekOrigin.End);
                    if (HeadReceiveComplete == false)
                    {
                        // When the head is simply incomplete, the method returns and keeps the
                        // buffered bytes for the next chunk.
                        if (HeadEnd == -414)
                        {
                            string Message414 = "414 Request Header Is Too Large(" + Cache_Header_Buffer.Length + " Byte)";
                            _Cache_Packet_Response = new HttpPacket(Message414, "text/html", System.Text.Encoding.ASCII.GetBytes("<h1>" + Message414 + "</h1>"));
                            PushData(p_Context.RemoteStream, _Cache_Packet_Response, false);
                            p_Context.RemoteSocket.Close();
                            Reset(p_Context, 0);
                        }
                        return;
                    }
                    // The push flag doubles as the request/response switch: a server parses
                    // request lines, a client parses status lines.
                    Cache_Header_Object = this.ParseHeader(this.Uri, p_AndPush, Cache_Header_String, ref _Cache_Cookie_Response, ref _Cache_Cookie_Request);
                    Cache_Header_Object.Header_Length = HeadEnd;
                }
                // A head with no parsed fields, or a negative Content_Length, cannot be framed, so
                // the connection is dropped.
                if (Cache_Header_Object.Count == 0 || Cache_Header_Object.Content_Length < 0)
                {
                    p_Context.RemoteSocket.Close();
                    Reset(p_Context, 0);
                    return;
                }
                p_Context.Sec_WebSocket_Key = WebSocket_Decide(Cache_Header_Object);
                if(p_Context.Sec_WebSocket_Key != null)
                {
                    // After the 101 reply the key stays on the context, so TcpTransfer sends later
                    // chunks to PullData_WebSocket.
                    WebSocket_HandShake(Cache_Header_Object, p_Context);
                }
                else
                {
                    // The body is not fully buffered yet. For example, 900 bytes buffered with a
                    // 300-byte head and a Content_Length of 700 means returning to wait.
                    if (_Cache_Stream_TcpRaw.Length - Cache_Header_Object.Header_Length < Cache_Header_Object.Content_Length)
                    {
                        _Cache_Stream_TcpRaw.Seek(0, System.IO.SeekOrigin.End);
                        return;
                    }
                    if(!p_AndPush)
                    { PullResponse(p_Context); }
                    else
                    { PushResponse(p_Context); }
                }
                // Bytes beyond this head and body start the next message. With 900 buffered, a
                // 300-byte head and a 500-byte body, 100 bytes are kept: the stream is moved back
                // 100 from its end and Reset carries them into a fresh stream.
                MoreDataLength = _Cache_Stream_TcpRaw.Length - (Cache_Header_Object.Header_Length + Cache_Header_Object.Content_Length);
                if(MoreDataLength <= 0)
                { break;  }
                _Cache_Stream_TcpRaw.Seek(-MoreDataLength, SeekOrigin.End);
                Reset(p_Context, MoreDataLength);
            }
            Reset(p_Context, 0);
        }

        /// <summary>
        /// Wraps the raw stream, parsed head and Set-Cookie tree in an HttpResponse. The stream is
        /// positioned at the body start before OnDatas runs, so the handler reads the body from
        /// there.
        /// </summary>
        public void PullResponse(Listener.Context p_Context)
        {
            HttpResponse ClientResp = new HttpResponse(_Cache_Stream_TcpRaw, Cache_Header_Object, _Cache_Cookie_Response);
            _Cache_Stream_TcpRaw.Seek(Cache_Header_Object.Header_Length, System.IO.SeekOrigin.Begin);
            p_Context.Entity = ClientResp;
            if (OnDatas != null) { OnDatas(p_Context); }
            p_Context.Entity = null;
            ClientResp = null;
        }

        /// <summary>
        /// Reads Content_Length body bytes after the head and splits the query string off the
        /// request path. It decodes the body as raw text, multipart form data or urlencoded pairs,
        /// depending on Content-Type. It then builds an HttpRequest, raises OnDatas, and either
        /// fires OnAlive or closes the socket and fires OnClose.
        /// </summary>
        public void PushResponse(Listener.Context p_Context)
        {
            _Cache_Stream_TcpRaw.Seek(Cache_Header_Object.Header_Length, System.IO.SeekOrigin.Begin);
            Reset_Entity_Buffer(Cache_Header_Object.Content_Length);
            _Cache_Stream_TcpRaw.Read(_Cache_Entity_Buffer, 0, Cache_Header_Object.Content_Length);
            string path = Cache_Header_Object["http__path"];
            string UrlPara = "";
            // The query starts after the first '?'. "/a?x=1&y=2" gives "x=1&y=2"; the full path,
            // query included, is still what is passed to HttpRequest.
            int splitIndex = path.IndexOf("?");
            if (splitIndex > -1)
            {
                UrlPara = path.Substring(splitIndex + 1);
            }
            this.Coder_KeyValue.Key_Transcoding = System.Code.KeyValue.Transcoding_Key.Unaltered;
            Dictionary<string, object> UrlList = Coder_KeyValue.KeyValue_Decode(UrlPara, "=", "&", false);
            if (UrlList == null) { UrlList = new Dictionary<string, object>(); }
            NameValueCollection UrlPara_List = Coder_KeyValue.Convert____Dictionary_To_NameValueCollection(UrlList, "\t");

            _Cache_Stream_TcpRaw.Seek(Cache_Header_Object.Header_Length, System.IO.SeekOrigin.Begin);
            HttpRequest ClientReq = null;
            NameValueCollection Form_Fields = null;
            HttpFileCollection Form_Files = new HttpFileCollection();
            string CRLF = "\r\n";
            string ContentType = Cache_Header_Object["Content-Type"] == null ? "" : Cache_Header_Object["Content-Type"];
            // The prefix tests let parameters such as "; charset=utf-8" follow the media type.
            bool IsFormData = ContentType.StartsWith("multipart/form-data");
            bool IsKeyValue = ContentType.StartsWith("application/x-www-form-urlencoded");
            // Any other or missing content type is kept as decoded text only, with an empty form
            // collection.
            if (!IsFormData && !IsKeyValue)
            {
                _Stopwatch.Reset();
                _Stopwatch.Start();
                String RawData = this.Encoding.GetString(_Cache_Entity_Buffer);
                _Stopwatch.Stop();
                Form_Fields = new NameValueCollection();
                ClientReq = new HttpRequest(_Cache_Stream_TcpRaw, path, Cache_Header_Object, UrlPara_List, Form_Fields, _Cache_Cookie_Request, Form_Files, RawData);
                ClientReq.UserState = new NameValueCollection();
                ClientReq.UserState["Server Direct  To Text Time Spent"] = _Stopwatch.ElapsedMilliseconds + " MilliSecond";
            }
            else if (IsFormData)
            {
                // The CRLF added to the end gives ChooseInner a closing delimiter when the
                // boundary is the last parameter of the header value.
                string Form_Data_Sign = this.Tool_Text.ChooseInner(Cache_Header_Object["Content-Type"] + CRLF, "boundary=", CRLF);
                _Stopwatch.Reset();
                _Stopwatch.Start();
                Dictionary<string, object>[] Form_Parts = this.Coder_FormData.FormDataDecode(_Cache_Entity_Buffer, Form_Data_Sign);
                _Stopwatch.Stop();
                Form_Fields = new NameValueCollection();
                // Parts without a name or an entity are skipped. Parts with a filename become
                // files, with an empty content type if none was sent; all other parts become text
                // fields. Form_Fields.Add keeps repeated field names as several values.
                for (int i = 0; i < Form_Parts.Length; i++)
                {
                    if (Form_Parts[i].ContainsKey("name") == false) { continue; }
                    if (Form_Parts[i].ContainsKey("entity") == false) { continue; }
                    if (Form_Parts[i].ContainsKey("filename"))
                    {
                        HttpFile Form_File = new HttpFile();
                        Form_File.SetAugrment(Form_Parts[i]["filename"].ToString(), Form_Parts[i]["entity"] as System.IO.Stream, Form_Parts[i].ContainsKey("content-type") ? Form_Parts[i]["content-type"].ToString() : "");
                        Form_Files.AddFile(Form_Parts[i]["name"].ToString(), Form_File);
                    }
                    else
                    {
                        Form_Fields.Add(Form_Parts[i]["name"].ToString(), Form_Parts[i]["entity"].ToString());
                    }
                }
                ClientReq = new HttpRequest(_Cache_Stream_TcpRaw, path, Cache_Header_Object, UrlPara_List, Form_Fields, _Cache_Cookie_Request, Form_Files, null);
                ClientReq.UserState = new NameValueCollection();
                ClientReq.UserState["Server FormData Decode Time Spent"] = _Stopwatch.ElapsedMilliseconds + " MilliSecond";
            }
            else
            {
                String RawData = this.Encoding.GetString(_Cache_Entity_Buffer);
                Coder_KeyValue.Key_Transcoding = Code.KeyValue.Transcoding_Key.Unaltered;
                _Stopwatch.Reset();
                _Stopwatch.Start();
                Dictionary<string, object> Tmp_KeyValue = this.Coder_KeyValue.KeyValue_Decode(RawData, "=", "&", false);
                 _Stopwatch.Stop();
                if (Tmp_KeyValue == null) { Tmp_KeyValue = new Dictionary<string, object>(); }
                Form_Fields = Coder_KeyValue.Convert____Dictionary_To_NameValueCollection(Tmp_KeyValue, "\t");
                ClientReq = new HttpRequest(_Cache_Stream_TcpRaw, path, Cache_Header_Object, UrlPara_List, Form_Fields, _Cache_Cookie_Request, Form_Files, RawData);
                ClientReq.UserState = new NameValueCollection();
                ClientReq.UserState["Server KeyValue Decode Time Spent"] = _Stopwatch.ElapsedMilliseconds + " MilliSecond";
            }
            // The stream is set back to the body start so the handler can read the raw body
            // itself.
            _Cache_Stream_TcpRaw.Seek(Cache_Header_Object.Header_Length, System.IO.SeekOrigin.Begin);
            p_Context.Entity = ClientReq;
            if (OnDatas != null) { OnDatas(p_Context); }
            p_Context.Entity = null;
            ClientReq = null;
            // Keep_Alive comes from the parsed head. Without it the socket is closed here, before
            // OnClose runs.
            if (Cache_Header_Object.Keep_Alive)
            { if (OnAlive != null) { OnAlive(p_Context); } }
            else
            { p_Context.RemoteSocket.Close(); if (OnClose != null) { OnClose(p_Context); } }
        }
       
        /// <summary>
        /// Makes the entity buffer exactly p_Length bytes long, either by allocating a new one or
        /// by zeroing the existing one when the size already matches.
        /// </summary>
        private void Reset_Entity_Buffer(int p_Length)
        {
            if (p_Length != _Cache_Entity_Buffer.Length)
            {
                _Cache_Entity_Buffer = new byte[p_Length];
            }
            else
            {
                Array.Clear(_Cache_Entity_Buffer, 0, _Cache_Entity_Buffer.Length);
            }
        }

        /// <summary>
        /// Has the packet build its head for keep-alive or close, then writes the head and body
        /// when present. Nothing is flushed here.
        /// </summary>
        public void PushData(Stream p_RemoteStream, HttpPacket p_Packet, bool p_Connection)
        {
            p_Packet.Get_Ready(p_Connection ? HttpHeader.ConnectionType.KeepAlive : HttpHeader.ConnectionType.Close);
            if (p_Packet.Response__Head != null)
            {
                p_RemoteStream.Write(p_Packet.Response__Head, 0, p_Packet.Response__Head.Length);
            }

            if (p_Packet.Response__Body != null)
            {
                p_RemoteStream.Write(p_Packet.Response__Body, 0, p_Packet.Response__Body.Length);
            }
        }

        /// <summary>
        /// Replaces the raw stream with a new memory stream. Callers first seek the old stream to
        /// the start of the bytes they want kept and pass how many there are. Those bytes go to the
        /// new stream, and Position and ReadLength are both set to that count, so the next parse
        /// starts from them. All header and cookie state is cleared; _Frame is not.
        /// </summary>
        public void Reset(Listener.Context p_Context, long p_Already_Position)
        {
            System.IO.Stream Stream_Cache_TcpRaw_New = p_Context.CreateStream(System.Global.CacheBase.Cache_Type.Memory);
            if (_Cache_Stream_TcpRaw != null)
            {
                if (p_Already_Position > 0)
                {
                    p_Context.StreamSaveAs(_Cache_Stream_TcpRaw, Stream_Cache_TcpRaw_New, (int)p_Already_Position, false, 0);
                }
                p_Context.CloseStream(_Cache_Stream_TcpRaw);
            }
            _Cache_Stream_TcpRaw = Stream_Cache_TcpRaw_New;
            p_Context.Position = p_Already_Position;
            p_Context.ReadLength = (int)p_Already_Position;
            Cache_Header_Object = null;
            Cache_Header_String = null;
            _Cache_Packet_Response = null;
            _Cache_Cookie_Request = null;
            _Cache_Cookie_Response = null;
        }
        /// <summary>
        /// Handlers take the connection context; the returned object is ignored by every call in
        /// this class.
        /// </summary>
        public delegate object HttpEvetHandler(Listener.Context context);
        /// <summary>
        /// Formats the exception's message and stack trace, then its inner exception's, as four
        /// labelled entries joined by new lines, each wrapped in the given prefix and suffix. When
        /// there is no inner exception, the last two entries carry a placeholder. A null exception
        /// gives "".
        /// </summary>
        public String GetText_From_Exception(Exception p_Exception, String p_Prefix, String p_Suffix)
        {
            if (p_Exception == null) { return ""; }
            String ReturnText = "";
            ReturnText = p_Prefix + "外部错误信息:" + p_Exception.Message + p_Suffix;
            ReturnText = ReturnText + Environment.NewLine + p_Prefix + "外部调用堆栈:" + p_Exception.StackTrace + p_Suffix;
            if (p_Exception.InnerException != null)
            {
                ReturnText = ReturnText + Environment.NewLine + p_Prefix + "内部错误信息:" + p_Exception.InnerException.Message + p_Suffix;
                ReturnText = ReturnText + Environment.NewLine + p_Prefix + "内部调用堆栈:" + p_Exception.InnerException.StackTrace + p_Suffix;
            }
            else
            {
                ReturnText = ReturnText + Environment.NewLine + p_Prefix + "内部错误信息:--空--" + p_Suffix;
                ReturnText = ReturnText + Environment.NewLine + p_Prefix + "内部调用堆栈:--空--" + p_Suffix;
            }
            return ReturnText;
        }
       
        /// <summary>
        /// Returns the Sec-WebSocket-Key only when Connection equals "upgrade" and Upgrade equals
        /// "websocket", each compared as a whole value without regard to case. Otherwise it returns
        /// null, so a Connection value listing several tokens does not match.
        /// </summary>
        private String WebSocket_Decide(HttpHeader p_HttpHeader)
        {
            String Connection = p_HttpHeader["connection"];
            if (Connection != null && Connection.ToLower() == "upgrade")
            {
                String upgrade = p_HttpHeader["upgrade"];
                if (upgrade != null && upgrade.ToLower() == "websocket")
                {
                    String SecWebSocketKey = p_HttpHeader["Sec-WebSocket-Key"];
                    if (SecWebSocketKey != null)
                    {
                        return SecWebSocketKey;
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Writes a 101 Switching Protocols head with the computed accept key and flushes it at
        /// once. No body is sent.
        /// </summary>
        private void WebSocket_HandShake(HttpHeader p_HttpHeader, Listener.Context p_Context)
        {
            HttpPacket Packet = new HttpPacket();
            string StatusCode = "101 Switching Protocols";
            Packet.Header.Add("Upgrade", "websocket");
            Packet.Header.Add("Connection", "Upgrade");
            Packet.Header.Add("Sec-WebSocket-Accept", WebSocket_AcceptKey(p_HttpHeader["Sec-WebSocket-Key"]));
            String SecWebSocketProtocol = p_HttpHeader["Sec-WebSocket-Protocol"];
            if(SecWebSocketProtocol != null)
            { 
                // Only the first subprotocol the client offered is echoed back, and only when it
                // is not blank.
                String[] ArrayProtocol = SecWebSocketProtocol.Split(',');
                if (ArrayProtocol[0].Trim() != "")
                { Packet.Header.Add("Sec-WebSocket-Protocol", ArrayProtocol[0].Trim()); }
            }
            Packet.Get_ResponseHeader(StatusCode, HttpHeader.ConnectionType.Upgrade, null, null);
            p_Context.RemoteStream.Write(Packet.Response__Head, 0, Packet.Response__Head.Length);
            p_Context.RemoteStream.Flush();
        }

        /// <summary>
        /// The handshake answer: the client key is joined with the fixed WebSocket GUID, hashed
        /// with SHA-1, and Base64 encoded.
        /// </summary>
        private string WebSocket_AcceptKey(String p_Key)
        {
            p_Key += ("258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
            return (Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(p_Key))));
        }

        /// <summary>
        /// Builds one unmasked server frame: the FIN and opcode byte, the length bytes, then the
        /// payload. A null buffer gives a frame with an empty payload, for example two bytes for a
        /// control frame.
        /// </summary>
        public byte[] WebSocket_Packet(bool p_IsLastDataFrame, FrameType p_DataFrameType, byte[] p_Buffer)
        {
            byte _FirstByte = WebSocket_FirstByte(p_IsLastDataFrame, p_DataFrameType);
            byte[] _FollowByte = WebSocket_FollowByte(p_Buffer == null ? 0 : (ulong)p_Buffer.LongLength);
            int _BufferLength = p_Buffer == null ? 0 : p_Buffer.Length;
            byte[] _Packet = new byte[1 + _FollowByte.Length + _BufferLength];
            _Packet[0] = _FirstByte;
            Array.Copy(_FollowByte, 0, _Packet, 1, _FollowByte.Length);
            if (p_Buffer != null)
            { Array.Copy(p_Buffer, 0, _Packet, _FollowByte.Length + 1, p_Buffer.Length); }
            return _Packet;
        }

        /// <summary>
        /// The high bit marks the final frame. A final frame with opcode 1 gives 129; a non-final
        /// one gives 1.
        /// </summary>
        private byte WebSocket_FirstByte(bool p_IsLastDataFrame, FrameType p_DataFrameType)
        {
            if (p_IsLastDataFrame)
            { return (byte)(128 + (int)p_DataFrameType); }
            else
            { return (byte)p_DataFrameType; }
        }

        /// <summary>
        /// Encodes the payload length. Up to 125 takes one byte. Up to 65535 takes the marker 126
        /// followed by two big-endian bytes, so 300 gives 126, 1, 44. Larger lengths take 127
        /// followed by eight big-endian bytes. The last branch accepts every remaining ulong.
        /// </summary>
        private byte[] WebSocket_FollowByte(ulong p_Length)
        {
            byte[] _FollowByte = null;
            if (p_Length <= 125)
            {
                _FollowByte = new byte[] { (byte)p_Length };
            }
            else if (p_Length <= 65535)
            {
                _FollowByte = BitConverter.GetBytes((UInt16)p_Length);
                Array.Reverse(_FollowByte);
                _FollowByte = new byte[] { 126, _FollowByte[0], _FollowByte[1] };
            }
            else if (p_Length <= UInt64.MaxValue)
            {
                _FollowByte = BitConverter.GetBytes(p_Length);
                Array.Reverse(_FollowByte);
                _FollowByte = new byte[] { 127, _FollowByte[0], _FollowByte[1], _FollowByte[2], _FollowByte[3], _FollowByte[4], _FollowByte[5], _FollowByte[6], _FollowByte[7] };
            }
            return _FollowByte;
        }
        
        /// <summary>
        /// Reads one frame from the start of p_Buffer into _Frame. It returns true only for an
        /// unmasked client frame. Otherwise it returns false, with Shortage left true when bytes
        /// are missing and set false once the whole frame has been read. Length becomes the full
        /// frame size.
        /// </summary>
        private Boolean WebSocket_Receive(Listener.Context p_Context, byte[] p_Buffer)
        {
            _Frame.Shortage = true;
            _Frame.Length = 0;
            int _Pointer = 0;
            int _Step = 1; //0 FIN&OPCODE 1 MASK&PAYLOAD 1
            if (p_Buffer.Length < _Pointer + _Step)
            { return false; }

            byte _FirstByte = p_Buffer[0];
            int _OPCODE = 15;
            //FIN=1: 10000001(129)收到的是最后一个数据帧,FIN=0: 00000001(1)收到的是未完的帧
            if (_FirstByte < 128)
            {
                _OPCODE = _FirstByte;
                _Frame.Final = false;
            }
            else
            {
                _OPCODE = _FirstByte - 128;
                _Frame.Final = true;
            }
            _Frame.FrameType = _Frame.Parse_FrameType(_OPCODE);

            _Pointer++;
            _Step = 1;
            if (p_Buffer.Length < _Pointer + _Step)
            { return false; }

            byte _SecondByte = p_Buffer[1];
            //MASK=1:10000100(132)服务器要求MASK,MASK=0: 00000100(4)服务器可以不要求MASK
            if (_SecondByte < 128)
            {
                _Frame.Mask = false;
                return true; //客户端应答不能不带掩码
            }

            _Frame.Mask = true;
            // After the mask bit is removed, 0 to 125 is the length itself, 126 means two extended
            // length bytes follow, and 127 means eight follow. The masked second bytes are 128 to
            // 253, 254 and 255.
            if (_SecondByte <= (255 - 2))
            {
                _Frame.Payload = _SecondByte - 128;
                _Pointer += _Step;
            }
            else if (_SecondByte == (255 - 1))
            {
                _Pointer += 1;
                _Step = 2;
                if (p_Buffer.Length < _Pointer + _Step)
                { return false; }
                byte[] _FollowByte = new byte[_Step];
                Array.Copy(p_Buffer, _Pointer, _FollowByte, 0, _FollowByte.Length);
                // The length bytes come off the wire big-endian; they are reversed before
                // BitConverter reads them in host order.
                Array.Reverse(_FollowByte);
                _Frame.Payload = BitConverter.ToUInt16(_FollowByte, 0);
                _Pointer += _Step;
            }
            else
            {
                _Pointer += 1;
                _Step = 8;
                if (p_Buffer.Length < _Pointer + _Step)
                { return false; }
                byte[] _FollowByte = new byte[_Step];
                Array.Copy(p_Buffer, _Pointer, _FollowByte, 0, _FollowByte.Length);
                Array.Reverse(_FollowByte);
                _Frame.Payload = (Int64)BitConverter.ToUInt64(_FollowByte, 0);
                _Pointer += _Step;
            }
            byte[] _MaskKey = null;
            if (_Frame.Mask)
            {
                _Step = 4;
                if (p_Buffer.Length < _Pointer + _Step)
                { return false; }
                _MaskKey = new byte[_Step];
                Array.Copy(p_Buffer, _Pointer, _MaskKey, 0, _MaskKey.Length);
                _Pointer += _Step;
            }
            // For example, 0x81 0x85, a 4-byte mask and 5 payload bytes give a pointer of 6 before
            // the payload and a frame Length of 11.
            _Step = (int)_Frame.Payload;
            if (p_Buffer.Length < _Pointer + _Step)
            { return false; }
            _Frame.Length = _Pointer + _Step;
            _Frame.Paydata = new byte[_Step];
            Array.Copy(p_Buffer, _Pointer, _Frame.Paydata, 0, _Frame.Paydata.Length);
            if (_Frame.Mask)
            {
                // Each payload byte is XORed with mask byte i mod 4, which reverses the client's
                // masking.
                for (int i = 0; i < _Frame.Paydata.Length; i++)
                {
                    _Frame.Paydata[i] = (byte)(_Frame.Paydata[i] ^ _MaskKey[i % 4]);
                }
            }
            _Frame.Shortage = false;
            return false;
        }

        /// <summary>
        /// Sends a final, empty Ping frame.
        /// </summary>
        private void WebSocket_Ping(Listener.Context p_Context)
        {
            byte[] buffer = WebSocket_Packet(true, FrameType.Ping, null);
            p_Context.RemoteStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sends a final, empty Pong frame, used to answer a received ping.
        /// </summary>
        private void WebSocket_Pong(Listener.Context p_Context)
        {
            byte[] buffer = WebSocket_Packet(true, FrameType.Pong, null);
            p_Context.RemoteStream.Write(buffer, 0, buffer.Length);
        }
    }
}
