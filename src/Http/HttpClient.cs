/*
 * Implements an HTTP/1.x client directly over TCP sockets. Http_Request connects with retries and
 * a connect timeout, and wraps the connection in an SslStream for https. It then writes a request
 * head built from header defaults plus the body, reads the response head byte by byte up to the
 * blank line, and parses it. The body is read either as chunks or by Content-Length, and gzip or
 * deflate bodies are decompressed into the caller's stream. The _Stream and _Socket fields persist
 * between calls so a keep-alive connection can be reused. Request headers are cleared after each
 * head is built, and response fields are reset at the start of each PullData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Stream = System.IO.Stream;
using System.Global;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
//
using System.Code;
//
namespace System.Http
{
	/// <summary>
	/// Inherits buffer size, StreamSaveAs, CreateStream(Cache_Type), CloseStream and
	/// ReadCount_EqualZero_TryCount from CacheBase, and overrides StreamSaveed to raise
	/// OnReceiveBodyEvent.
	/// </summary>
	public class HttpClient : CacheBase
	{
		/// <summary>
		/// These three helpers receive the same Encoding through the Encoding property, so header
		/// parsing, url-encoded text and multipart bodies agree on the character set.
		/// </summary>
		private  HttpCore        _HttpCore           =new HttpCore ();
		private  KeyValue         _KeyValue           =new KeyValue ();
		private  FormData         _FormData           =new FormData ();
		/// <summary>
		/// Reset to 0 at the start of each CreateStream and incremented once per connect attempt,
		/// so after a call it holds the number of attempts that call made.
		/// </summary>
		private          int        _Connection___Try_Amount;
		/// <summary>
		/// The current connection stream: a NetworkStream, or an SslStream for https. It is reused
		/// while its socket stays connected and is set to null by CloseConnection.
		/// </summary>
		private          Stream     _Stream;
		private          Socket     _Socket;
		public          object     _UserState;
		public          object     _Parameter;
		private          Compression _Compression   =new Compression ();
		/// <summary>
		/// Only passed by ref into ParseHeader; this class never assigns it otherwise.
		/// </summary>
		private          NameValueCollection _Cookie_Request  ;
		private          HttpCookieParser _Response_Cookie_Object;
		/// <summary>
		/// Caller-set request headers. Get_Header fills only the names still absent and then clears
		/// the object, so custom headers must be set again before every request.
		/// </summary>
		private          HttpHeader _Request__Header_Object=new HttpHeader (9);
		private          string    _Request__Header_String="";
		private          HttpHeader _Response_Header_Object;
		private          string    _Response_Header_String="";
		/// <summary>
		/// Optional DNS cache; while it is null, every Get_IpAddress call performs a fresh lookup.
		/// </summary>
		private          Dictionary<string,IPAddress[]> _Cache__HostName_IpAddress;
		/// <summary>
		/// Reset to 0 for each body, then set to the highest zero-length-read count reported by the
		/// base class during that body.
		/// </summary>
		private          int      _Attribute__ReadLength_EqualZero__RealityCount;
		/// <summary>
		/// Passed down as the zero-length-read allowance for body reads by the three-argument
		/// PullData.
		/// </summary>
		private          int       _Attribute__ReadLength_EqualZero__ToAllowCount;
		/// <summary>
		/// Inserted after "HTTP/" in the request line, so "1.1" yields "HTTP/1.1".
		/// </summary>
		private          string    _Attribute__Version="1.1";
		private          string    _Attribute__User_Agent="Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
		/// <summary>
		/// When false, Get_Header sends "Connection: Close" and the three-argument PullData closes
		/// the connection after each response.
		/// </summary>
		private          bool      _Attribute__Keep_Alive;
		private          string    _Attribute__Accept="*/*";
		private          string    _Attribute__Accept_Encoding="gzip,deflate";
		private          string    _Attribute__Referer="";
		private          string    _Attribute__Cookie_Text="";
		//
		private         string     _Const__Boundary="Boundary-----user-mail-example-----user-mail-example";
		/// <summary>
		/// The {0} is replaced by _Const__Boundary in Const__Enctype_FormData, so the header
		/// matches the boundary written by KeyValue_to_Byte.
		/// </summary>
		private         string     _Const__Enctype_FormData="multipart/form-data; boundary={0}";
		private         string     _Const__Enctype_KeyValue="application/x-www-form-urlencoded";
		private         string     _Const__Enctype_Soap_1_2="application/soap+xml;charset=utf-8";
		private         string     _Const__Enctype_Json____="application/json";
		/// <summary>
		/// Defaults to SslValidating; assign a different callback before Connect to change how
		/// server certificates are judged.
		/// </summary>
		public          RemoteCertificateValidationCallback SslValidation;
		//
		private          Timeout   __Timeout=new Timeout ();
		//
		public enum Method
		{
			/// <summary>
			/// Member names are written verbatim as the method token via ToString(), so GET
			/// produces "GET /path HTTP/1.1".
			/// </summary>
			GET,
			PUT,
			POST,
			HEAD,
			TRACE,
			DELETE,
			OPTIONS
		}
		//
		public delegate void OnReceiveHandler(HttpClient p_Sender,Object p_Argument,decimal p_Length);
		/// <summary>
		/// Raised once per final response head, after any 100 Continue has been skipped, with the
		/// parsed HttpHeader as argument and length 0.
		/// </summary>
		public  event  OnReceiveHandler OnReceiveHeadEvent;
		/// <summary>
		/// Raised from StreamSaveed with the destination stream and the block length the base class
		/// reports.
		/// </summary>
		public  event  OnReceiveHandler OnReceiveBodyEvent;
		//
		public HttpClient()
		{
			//
			SslValidation=new RemoteCertificateValidationCallback (SslValidating);
			//
		}
		public     int Connection___Try_Amount
		{
			get{return this._Connection___Try_Amount;}
			set{this._Connection___Try_Amount=value;}
		}
		public         Stream Stream
		{
			get{ return this._Stream;}
			set{ this._Stream=value;}
		}
		public     Socket Socket
		{
			get{return this._Socket;}
			set{this._Socket=value;}
		}
		/// <summary>
		/// The getter reads only the KeyValue helper; the setter pushes the value to all three
		/// helpers so they stay in step.
		/// </summary>
		public    Encoding Encoding
		{
			get
			{
				return this._KeyValue.Encoding;
			}
			set
			{
				this._KeyValue.Encoding=value;
				this._HttpCore.Encoding=value;
				this._FormData.Encoding=value;
			}
		}
		public  HttpCookieParser Response_Cookie_Object
		{
			get{return _Response_Cookie_Object;}
		}
		public  HttpHeader Request__Header_Object
		{
			get{return this._Request__Header_Object;}
		}
		public  string    Request__Header_String
		{
			get{return this._Request__Header_String;}
		}
		public  string    Response_Header_String
		{
			get{return this._Response_Header_String;}
			set{this._Response_Header_String=value;}
		}
		public  HttpHeader Response_Header_Object
		{
			get{return this._Response_Header_Object;}
		}
		public  Dictionary<string,IPAddress[]> Cache__HostName_IpAddress
		{
			get{return this._Cache__HostName_IpAddress;}
			set{this._Cache__HostName_IpAddress=value;}
		}
		/// <summary>
		/// Maps to the base class buffer size; PullBody also copies this size into the decompressor
		/// before using it.
		/// </summary>
		public   int       Attribute__Buffer_Size
		{
			get {return Cache_Size________________;}
			set {Cache_Size________________=value;}
		}
		/// <summary>
		/// Read-only to callers; PullBody resets it for each response body.
		/// </summary>
		public   int      Attribute__ReadLength_EqualZero__RealityCount
		{
			get{return this._Attribute__ReadLength_EqualZero__RealityCount;}
		}
		public   int      Attribute__ReadLength_EqualZero__ToAllowCount
		{
			get{return this._Attribute__ReadLength_EqualZero__ToAllowCount;}
			set{this._Attribute__ReadLength_EqualZero__ToAllowCount=value;}
		}
		public   string    Attribute__Version
		{
			get {return _Attribute__Version;}
			set {_Attribute__Version=value;}
		}
		public   string   Attribute__User_Agent
		{
			get {return _Attribute__User_Agent;}
			set {_Attribute__User_Agent=value;}
		}
		public   bool      Attribute__Keep_Alive
		{
			get {return _Attribute__Keep_Alive;}
			set {_Attribute__Keep_Alive=value;}
		}
		public   string    Attribute__Accept
		{
			get {return _Attribute__Accept;}
			set {_Attribute__Accept=value;}
		}
		public   string    Attribute__Accept_Encoding
		{
			get{return this._Attribute__Accept_Encoding;}
			set{this._Attribute__Accept_Encoding=value;}
		}
		public   string    Attribute__Referer
		{
			get {return _Attribute__Referer;}
			set {_Attribute__Referer=value;}
		}
		public   string    Attribute__Cookie_Text
		{
			get {return _Attribute__Cookie_Text;}
			set {_Attribute__Cookie_Text=value;}
		}
		//
		public   string    Const__Boundary
		{
			get{return _Const__Boundary;}
		}
		public   string    Const__Enctype_FormData
		{
			// The boundary is substituted on every read, giving "multipart/form-data; boundary="
			// followed by _Const__Boundary.
			get{return string.Format(_Const__Enctype_FormData,this._Const__Boundary);}
		}
		public   string    Const__Enctype_KeyValue
		{
			get{return _Const__Enctype_KeyValue;}
		}
		public   string    Const__Enctype_Soap_1_2
		{
			get{return _Const__Enctype_Soap_1_2;}
		}
		public   string    Const__Enctype_Json____
		{
			get{return _Const__Enctype_Json____;}
		}
		//
		public  void PushData(Stream p_Stream_Server,Method p_Method,Uri p_Uri,string p_Content_Type,byte[] p_Buffer_Body)
		{
			//
			string xHeaderStr=Get_Header(p_Method,p_Uri,p_Content_Type,p_Buffer_Body.Length);
			// Head text is encoded as ASCII, so any non-ASCII character in a header value is sent
			// as '?'. Content-Length comes from p_Buffer_Body.Length unless the caller has already
			// set that header.
			byte[] xBufferHeader=Encoding.ASCII.GetBytes(xHeaderStr);
			//
			PushData(p_Stream_Server,xBufferHeader,p_Buffer_Body);
		}
		/// <summary>
		/// Copies head and body into one array so the whole request goes out in a single Write,
		/// followed by Flush.
		/// </summary>
		public  void PushData(Stream p_Stream_Server,byte[] p_Buffer_Head,byte[] p_Buffer_Body)
		{
			byte[] xBuffer=new byte[p_Buffer_Head.Length+p_Buffer_Body.Length];
			Buffer.BlockCopy(p_Buffer_Head,0,xBuffer,0,p_Buffer_Head.Length);
			Buffer.BlockCopy(p_Buffer_Body,0,xBuffer,p_Buffer_Head.Length,p_Buffer_Body.Length);
			p_Stream_Server.Write(xBuffer,0,xBuffer.Length);
			p_Stream_Server.Flush();
		}
		/// <summary>
		/// Joins pairs with "=" between key and value and "&amp;" between pairs; any escaping
		/// happens inside KeyValue_Encode.
		/// </summary>
		public  string KeyValue_to_Text(Dictionary<string,object> p_List)
		{
			return _KeyValue.KeyValue_Encode(p_List,"=","&");
		}
		/// <summary>
		/// Produces a multipart body using the fixed _Const__Boundary, so the request's
		/// Content-Type must be Const__Enctype_FormData for the server to split the parts.
		/// </summary>
		public  byte[] KeyValue_to_Byte(Dictionary<string,object>[] p_List)
		{
			return _FormData.FormDataBuffer(this._Const__Boundary,p_List);
		}
		/// <summary>
		/// Returns an SslStream already in place on a reused connection unchanged. For https it
		/// wraps a fresh plain stream and authenticates against the host name, offering the current
		/// user's personal certificates. It returns null when the socket fails or the handshake
		/// does not authenticate, and an exception thrown by AuthenticateAsClient reaches the
		/// caller.
		/// </summary>
		public  Stream Connect(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout,Uri p_Uri____________,ref bool p_IsNewStream)
		{
			_Stream=CreateStream(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout,p_Uri____________,ref p_IsNewStream);
			if(_Stream==null) 
			{
				return _Stream;
			}
			if(_Stream is SslStream) 
			{
				return _Stream;
			}
			//
			if(p_Uri____________.Scheme.ToLower()=="https")
			{
				//
				X509Store xStore=new X509Store(StoreName.My,StoreLocation.CurrentUser);
				xStore.Open(OpenFlags.ReadWrite);
				// The collection is passed to the handshake as client certificates the server may
				// request.
				X509CertificateCollection xTrustCertificateCollection=xStore.Certificates;
				//
				SslStream xSslStream=new SslStream(_Stream,false,this.SslValidation,null);
				// None lets the system choose its secure protocols (TLS 1.2 and later), not TLS 1.0 alone
				xSslStream.AuthenticateAsClient(p_Uri____________.Host,xTrustCertificateCollection,SslProtocols.None,false);
				//
				if(xSslStream.IsAuthenticated)
				{
					_Stream=xSslStream;
				}
				else
				{
					// Also replaces the plain stream in the field, so the caller receives null and
					// no connection is kept.
					_Stream=null;
				}
			}
			return _Stream;
			
		}
		/// <summary>
		/// Accepts a certificate only when there are no policy errors at all; it is virtual so
		/// subclasses can apply their own rule.
		/// </summary>
		public virtual bool  SslValidating(object sender,X509Certificate certificate,X509Chain chain,SslPolicyErrors sslPolicyErrors)
		{
			//
			return sslPolicyErrors==SslPolicyErrors.None;
		}
		/// <summary>
		/// Uses the configured zero-read allowance, then drops the connection unless keep-alive is
		/// on. It returns the body length or a negative code from the four-argument overload.
		/// </summary>
		public  int PullData(Stream p_Stream_Server,Stream p_Stream_Client,Uri p_Uri)
		{ 
			int xLength=PullData(p_Stream_Server,p_Stream_Client,p_Uri,this._Attribute__ReadLength_EqualZero__ToAllowCount);
			if(!this._Attribute__Keep_Alive) 
			{
				CloseConnection();
			}
			//
			return xLength; 
		}
		/// <summary>
		/// Reads one byte per call (xRemainSize is 1) so no body bytes past the blank line are
		/// consumed. It stops once the last four bytes are CR LF CR LF, with a 1 MiB cap. It
		/// returns xReadLength+4 when anything was read (120 head bytes give 124), 0 when nothing
		/// was read, and -414 when the cap is reached with no head captured.
		/// </summary>
		public  virtual int PullHead(Stream p_Stream_Server,Uri p_Uri)
		{
			byte[] xBuffer=new byte[1024*1024];
			//
			int xReadLength=0;
			int xRemainSize=1;
			int xRead=0;
			//
			try
			{
				// Read exceptions are swallowed and leave xRead at 0, so the loop never starts and
				// the method returns 0.
				xRead=p_Stream_Server.Read(xBuffer,xReadLength,xRemainSize);
			}
			catch{}
			while (xRead>0)
			{
				//
				xReadLength+=xRead;
				//
				if(	   xBuffer[xReadLength-1]=='\n' //10
					&& xBuffer[xReadLength-2]=='\r' //13
					&& xBuffer[xReadLength-3]=='\n' //10
					&& xBuffer[xReadLength-4]=='\r' //13
				)
				{
					// Stored in the field rather than returned; PullData parses it from there.
					_Response_Header_String=Encoding.ASCII.GetString(xBuffer,0,xReadLength);
					//
					break;
				}
				//
				if(xReadLength>=xBuffer.Length)//若header超长
				{
					if(_Response_Header_String!="") 
					{
						break;
					}
					// -414 tells PullData the head was too long; PullData then closes the
					// connection and returns the same code.
					return -414;
				}
				
				//
				try
				{
					xRead=p_Stream_Server.Read(xBuffer,xReadLength,xRemainSize);
				}
				catch{xRead=0;}
			}
			//
			if(xReadLength>0) {return xReadLength+4;}
			else {return 0;}
			//
		}
		/// <summary>
		/// Clears the previous response state and reads and parses the head, returning -1 when
		/// nothing parses. After a 100 Continue head it rewinds the client stream and reads the
		/// next head recursively. Otherwise it raises OnReceiveHeadEvent and returns PullBody's
		/// result.
		/// </summary>
		public  int PullData(Stream p_Stream_Server,Stream p_Stream_Client,Uri p_Uri,int p_ReadLength_EqualZero__HopeTryAgain)
		{
			//
			this._Response_Cookie_Object=null;
			this._Response_Header_Object=null;
			this._Response_Header_String="";
			//
			int xLength_of_head=PullHead(p_Stream_Server,p_Uri);
			
			if(xLength_of_head==-414)
			{
				this.CloseConnection();
				return -414;
			}
			//
			_Response_Header_Object=_HttpCore.ParseHeader(p_Uri,false,_Response_Header_String,ref _Response_Cookie_Object,ref _Cookie_Request);
			//
			if(_Response_Header_Object==null || _Response_Header_Object.Count==0)
			{
				this.CloseConnection();
				return -1;
			}
			// Records the byte count PullHead returned, which includes the extra 4.
			this._Response_Header_Object.Header_Length=xLength_of_head;
			//
			if(_Response_Header_Object["http__code"]=="100")
			{
				// Seek requires a seekable client stream; Http_Request passes a MemoryStream,
				// which supports it.
				p_Stream_Client.Seek(0,SeekOrigin.Begin);
				return PullData(p_Stream_Server,p_Stream_Client,p_Uri,p_ReadLength_EqualZero__HopeTryAgain);
			}
			//
			if(this.OnReceiveHeadEvent!=null)
			{
				this.OnReceiveHeadEvent(this,this._Response_Header_Object,0);
			}
			//
			return PullBody(p_Stream_Server,p_Stream_Client,_Response_Header_Object,p_ReadLength_EqualZero__HopeTryAgain);
			//
		}
		
		/// <summary>
		/// With a Content-Encoding header, the raw body is buffered in a base-class memory stream;
		/// otherwise it is written straight to the client stream. The body is then read as chunks
		/// or by Content-Length, and gzip or deflate data is decompressed into the client stream.
		/// The method returns the number of bytes placed in the client, 0 for an empty body, or -1
		/// when reading throws.
		/// </summary>
		public  int PullBody(Stream p_Stream_Server,Stream p_Stream_Client,HttpHeader p_ResponseHeader,int p_ReadLength_EqualZero__HopeTryAgain)
		{
			Stream xSaveStream=null;
			string xContentEncoding="content-encoding";
			string xTransferEncoding="transfer-encoding";
			int xLength=0;
			//
			if(p_ResponseHeader[xContentEncoding]!=null && p_ResponseHeader[xContentEncoding]!="")
			{
				// This buffer belongs to PullBody, which is why each exit closes xSaveStream only
				// when it differs from p_Stream_Client.
				xSaveStream=CreateStream(CacheBase.Cache_Type.Memory);
			}
			else
			{
				xSaveStream=p_Stream_Client;
			}
			//
			_Attribute__ReadLength_EqualZero__RealityCount=0;
			// The value must equal "chunked" apart from case; a list such as "gzip, chunked" falls
			// to the Content-Length branch.
			if(p_ResponseHeader[xTransferEncoding]!=null && p_ResponseHeader[xTransferEncoding].ToLower()=="chunked")
			{
				//
				try
				{
					xLength=PullChunk(p_Stream_Server,xSaveStream,p_ReadLength_EqualZero__HopeTryAgain);
				}
				catch
				{
					if(xSaveStream!=p_Stream_Client)
					{
						CloseStream(xSaveStream);
					}
					return -1;
				}
			}
			else
			{
				// With Content_Length 0 nothing is read from the server and 0 is returned.
				if(p_ResponseHeader.Content_Length==0)
				{
					if(xSaveStream!=p_Stream_Client) 
					{
						CloseStream(xSaveStream);
					}
					return xLength;
				}
				try
				{
					
					// Copies exactly Content_Length bytes from the server, then records the base
					// class's zero-read count for this body.
					xLength=this.StreamSaveAs(p_Stream_Server,xSaveStream,p_ResponseHeader.Content_Length,true,p_ReadLength_EqualZero__HopeTryAgain);
					
					_Attribute__ReadLength_EqualZero__RealityCount=this.ReadCount_EqualZero_TryCount;
				}
				catch
				{
					if(xSaveStream!=p_Stream_Client) 
					{
						CloseStream(xSaveStream);
					}
					return -1;
				}
			}
			//
			if(xSaveStream.Length==0)
			{
				if(xSaveStream!=p_Stream_Client) 
				{
					CloseStream(xSaveStream);
				}
				return xLength;
			}
			//
			if(xSaveStream.Length>0 && p_ResponseHeader[xContentEncoding]!=null && p_ResponseHeader[xContentEncoding]!="")
			{
				Stream nStream=null;
				xSaveStream.Position-=xLength; //为了防止个别无服务器端假设没有定义压缩,若有定义压缩,则xLength==xSaveStream.Length.若无定义压缩,则xLength==xSaveStream.Length-4.所以此处都减去xLength
				
				// Gives the decompressor the same buffer size this client uses.
				this._Compression.Cache_Size________________=this.Cache_Size________________;
				
				// Only "deflate" and "gzip" are decoded; the comparison ignores case but not
				// surrounding spaces.
				if(p_ResponseHeader[xContentEncoding].ToLower()=="deflate")
				{
					//
					nStream=_Compression.Deflate_DeCompress(xSaveStream);
					CloseStream(xSaveStream);
					//
					nStream.Position=0;
					xLength=StreamSaveAs(nStream,p_Stream_Client,0,false,0);//再用流传送一次,由于这次没有压缩,而且把数据放大了,所以速度相对前一次要慢
					CloseStream(nStream);
					//
				}
				else if(p_ResponseHeader[xContentEncoding].ToLower()=="gzip")
				{
					//
					nStream=_Compression.GZip_DeCompress(xSaveStream);
					CloseStream(xSaveStream);
					nStream.Position=0;
					xLength=StreamSaveAs(nStream,p_Stream_Client,0,false,0);//再用流传送一次,由于这次没有压缩,而且把数据放大了,所以速度相对前一次要慢
					CloseStream(nStream);
					//
				}
			}
			//
			if(p_Stream_Client.CanSeek)
			{
				try
				{
					p_Stream_Client.Position-=xLength;//最后再将position滚回到0,统一对外
				}
				catch
				{
					
				}
				
			}
			//
			return xLength;
			//
		}
		/// <summary>
		/// Reads each chunk-size line one byte at a time until CRLF, removes CRLF and spaces, and
		/// parses the rest as hex: "1A\r\n" copies 26 bytes. After each chunk it consumes the two
		/// CRLF bytes, stops after the zero-size chunk, and returns the total copied.
		/// </summary>
		public  int PullChunk(Stream p_Stream_Server,Stream p_Stream_Client,int p_ReadLength_EqualZero__HopeTryAgain)
		{
			//Stream.transfer-encoding=="chunked"
			int xLength_Chunk=0;
			string xCrlf="\r\n";
			string xPullStr="";
			int xRead;
			byte[] buffer=new byte[1];
			while (true)
			{
				xRead=p_Stream_Server.Read(buffer,0,buffer.Length);
				// A closed stream ends the loop early and returns whatever total was copied so
				// far.
				if(xRead==0) {break;}
				xPullStr+=((char)buffer[0]).ToString();
				//
				if(xPullStr.EndsWith(xCrlf))
				{
					xPullStr=xPullStr.Replace(xCrlf,"");
					xPullStr=xPullStr.Replace(" ","");
					// Convert.ToInt32 with base 16 throws on anything besides hex digits, such as
					// a ";name" extension; PullBody catches that and returns -1.
					xRead=Convert.ToInt32(xPullStr, 16);
					xPullStr="";
					if(xRead!=0)
					{
						xLength_Chunk+=StreamSaveAs(p_Stream_Server,p_Stream_Client,xRead,true,p_ReadLength_EqualZero__HopeTryAgain);
						// Keeps the largest zero-read count seen across all chunks of this body.
						if(ReadCount_EqualZero_TryCount>_Attribute__ReadLength_EqualZero__RealityCount)
						{
							_Attribute__ReadLength_EqualZero__RealityCount=ReadCount_EqualZero_TryCount;
						}
						//
					}
					//
					p_Stream_Server.ReadByte();//\r
					p_Stream_Server.ReadByte();//\n
					if(xRead<=0)
					{
						break;
					}
					//
				}
			}
			return xLength_Chunk;
		}
		/// <summary>
		/// Called by the base class as blocks are saved; this override only forwards each call to
		/// OnReceiveBodyEvent.
		/// </summary>
		public override void StreamSaveed(int p_Block_Length, System.IO.Stream p_Stream_Destination)
		{
			if(this.OnReceiveBodyEvent!=null)
			{
				this.OnReceiveBodyEvent(this,p_Stream_Destination,p_Block_Length);
			}
		}
		/// <summary>
		/// Fills each standard header only where the caller's lookup yields null, so caller values
		/// win. It writes the request line and one trimmed "Name: value" line per header, ends with
		/// a blank line, and then clears the header object.
		/// </summary>
		public  string Get_Header(Method p_Method,Uri p_Uri,string p_Content_Type,int p_Content_Length)
		{
			if(_Request__Header_Object==null)
			{
				_Request__Header_Object=new HttpHeader(9);
			}
		
			//
			string xName="";
			//
			xName="Content-Length";
			if(_Request__Header_Object[xName]==null)
			{
				// Added for every method, so a GET carries "Content-Length: 0".
				_Request__Header_Object[xName]=p_Content_Length.ToString();
			}
			//	
			xName="Host";
			if(_Request__Header_Object[xName]==null)
			{
				// The port is always appended here, default ports included, for example
				// "example.org:443".
				_Request__Header_Object[xName]=p_Uri.Host+":"+p_Uri.Port.ToString();
			}
			//
			xName="Accept";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=_Attribute__Accept;
			}
			//
			xName="Accept-Encoding";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=this._Attribute__Accept_Encoding;
			}
			//
			xName="Content-Type";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=p_Content_Type;
			}
			//
			xName="Connection";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=_Attribute__Keep_Alive?"Keep-Alive":"Close";
			}
			
			//
			xName="User-Agent";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=_Attribute__User_Agent;
			}
			
			//
			xName="Referer";
			if(_Request__Header_Object[xName]==null)
			{
				// With the default empty attribute this sends an empty Referer line; the Cookie
				// header below behaves the same way.
				_Request__Header_Object[xName]=_Attribute__Referer;
			}
			//
			xName="Cookie";
			if(_Request__Header_Object[xName]==null)
			{
				_Request__Header_Object[xName]=_Attribute__Cookie_Text;
			}
			
			//
			
			
			string xCrlf="\r\n";

			// PathAndQuery includes the query but not the fragment, for example "GET /a?b=1
			// HTTP/1.1\r\n".
			_Request__Header_String=p_Method.ToString()+" "+p_Uri.PathAndQuery+" "+"HTTP/"+_Attribute__Version+xCrlf;
			for(int i=0;i<_Request__Header_Object.Count;i++)
			{
				_Request__Header_String+=_Request__Header_Object.GetKey(i)+": "+_Request__Header_Object[i].Trim()+xCrlf;
			}
			_Request__Header_String+=xCrlf;
			// The built text stays available in Request__Header_String after the object is
			// cleared.
			_Request__Header_Object.Clear();
			return _Request__Header_String;
			
		}
		/// <summary>
		/// Sends a GET with an empty body and the url-encoded content type, without a retry.
		/// </summary>
		public  Stream Http_Get(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Uri p_Uri)
		{
			//
			return Http_Request(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,Method.GET,p_Uri,this._Const__Enctype_KeyValue,"",false);
			//
		}
		/// <summary>
		/// Encodes the dictionary as "k=v&amp;k2=v2" text and posts it with the given content type.
		/// </summary>
		public  Stream Http_Post(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Uri p_Uri,string p_Content_Type,Dictionary<string,object> p_Key_Value)
		{
			//
			string xText=KeyValue_to_Text(p_Key_Value);
			
			return Http_Post(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,p_Uri,p_Content_Type,xText);
			//
		}
		public  Stream Http_Post(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Uri  p_Uri,string p_Content_Type,string p_Text_Data)
		{
			//
			return Http_Request(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,Method.POST,p_Uri,p_Content_Type,p_Text_Data,false);
			//
		}
		/// <summary>
		/// The text is encoded with the shared Encoding before sending.
		/// </summary>
		public  Stream Http_Request(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Method p_Method,Uri p_Uri,string p_Content_Type,string p_Text_Data,bool p_TryAgain)
		{
			//
			byte[] xByteData=this._KeyValue.Encoding.GetBytes(p_Text_Data);
			return Http_Request(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,p_Method,p_Uri,p_Content_Type,xByteData,p_TryAgain);
			//
		}
		/// <summary>
		/// Builds a multipart body; pass Const__Enctype_FormData as p_Content_Type so the boundary
		/// in the header matches the body.
		/// </summary>
		public  Stream Http_Request(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Method p_Method,Uri p_Uri,string p_Content_Type,Dictionary<string,object>[] p_From_Data,bool p_TryAgain)
		{
			//
			byte[] xByteData=KeyValue_to_Byte(p_From_Data);
			return Http_Request(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,p_Method,p_Uri,p_Content_Type,xByteData,p_TryAgain);
			//
		}
		/// <summary>
		/// Connects or reuses the connection, sends the request, and reads the response into a new
		/// MemoryStream rewound to the body start. It returns null when no connection is made or
		/// reading fails. With p_TryAgain set, a negative PullData result closes the connection and
		/// retries once with retry off, so there are at most two attempts.
		/// </summary>
		public  Stream Http_Request(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Method p_Method,Uri p_Uri,string p_Content_Type,byte[] p_Byte_Data,bool p_TryAgain)
		{
			bool xIsNew=false;
			Stream xStream=Connect(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout	,p_Uri,ref xIsNew);
			if(xStream==null)
			{
				return null;
			}
			PushData(xStream,p_Method,p_Uri,p_Content_Type,p_Byte_Data);
			Stream xStream_Receive=null;//暂时改为内存方式传送,'文字找字'方式的快捷处理比较好
			//
			xStream_Receive=new MemoryStream();
			//
			if(this.PullData(xStream,xStream_Receive,p_Uri)<0)
			{
				//
				if(p_TryAgain) 
				{
					// Closing first forces the retry onto a new socket instead of the connection
					// that just failed.
					CloseConnection();
					return Http_Request(p_Connect_Attempt,p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout ,p_Method,p_Uri,p_Content_Type,p_Byte_Data,false);
				}
				else 
				{
					
					return null;
				}
			}
			else
			{
				return xStream_Receive;
			}
			
		}
		
		/// <summary>
		/// Setting both fields to null makes the next Create_Socket____Shooting build a new socket
		/// instead of reusing one.
		/// </summary>
		public  void CloseConnection()
		{
			if(this._Stream!=null)
			{
				this._Stream.Close();
				this._Stream=null;
			}
			if(this._Socket!=null)
			{
				this._Socket.Close();
				this._Socket=null;
			}
			//
			GC.Collect();
		}
		public  void Cookie_Merge(HttpCookieParser p_Cookie_HostList_new,HttpCookieParser p_Cookie_HostList_old)
		{
			this._HttpCore.Cookie_Merge(p_Cookie_HostList_new,p_Cookie_HostList_old);
		}
		/// <summary>
		/// With a cache present, the first lookup for a name is stored and later calls reuse it
		/// without refreshing. Exceptions from Dns reach the caller.
		/// </summary>
		public  IPAddress[] Get_IpAddress(string p_DomainName)
		{
			IPAddress[] xAddresses=null;
			if(this._Cache__HostName_IpAddress==null)
			{
				xAddresses=Dns.GetHostAddresses(p_DomainName);
			}
			else
			{
				if(this._Cache__HostName_IpAddress.ContainsKey(p_DomainName))
				{
					xAddresses=_Cache__HostName_IpAddress[p_DomainName];
				}
				else
				{
					xAddresses=Dns.GetHostAddresses(p_DomainName);
					this._Cache__HostName_IpAddress.Add(p_DomainName,xAddresses);
				}
			}
			//
			return xAddresses;
		}
		/// <summary>
		/// Tries up to p_Connect_Attempt times while the socket is missing or unconnected. Because
		/// it is a do-while, a value of 0 or 1 still makes one attempt; with 3 failures it tries 3
		/// times and returns null. A new socket gets a NetworkStream that owns it, while a reused
		/// one returns the existing _Stream.
		/// </summary>
		private Stream  CreateStream(int p_Connect_Attempt,int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout ,Uri p_Uri____________,ref bool p_IsNewStream)
		{
			//
			this._Connection___Try_Amount=0;
			bool xLoopVariable=false;
			do
			{
				_Connection___Try_Amount++;
				//
				try
				{
					// Passing the field by ref lets Create_Socket____Shooting replace or clear
					// _Socket directly. Its timeout and DNS exceptions are swallowed so the loop
					// can try again.
					Create_Socket____Shooting(p_Connect_Timeout,p_Sending_Timeout,p_Receive_Timeout	,p_Uri____________,ref _Socket,ref p_IsNewStream);
				}
				catch
				{
					
				}
				//
				xLoopVariable=(_Socket==null || (_Socket!=null && !_Socket.Connected) ) && (_Connection___Try_Amount< p_Connect_Attempt);
				//
			}
			while (xLoopVariable);//循环是否connect达到最大尝试数_ConnectTryCount
			//
			if(this._Socket==null)
			{
				return null;
			}
			else
			{
				if(!this._Socket.Connected) 
				{
					return null;
				}
			}
			//
			if(p_IsNewStream)
			{
				return new NetworkStream(this._Socket,true);
			}
			else 
			{
				return this._Stream;
			}
			//
		}
		/// <summary>
		/// Leaves an already-connected socket alone. Otherwise it closes any stale socket and
		/// creates an IPv4 TCP socket with send and receive timeouts in milliseconds, then starts
		/// an asynchronous connect to every resolved address. It waits on __Timeout for
		/// p_Connect_Timeout; on failure it closes the socket, sets it to null and throws
		/// TimeoutException.
		/// </summary>
		public  void Create_Socket____Shooting(int p_Connect_Timeout,int p_Sending_Timeout,int p_Receive_Timeout  ,Uri p_Uri____________ ,ref Socket p_Socket_________,ref bool p_IsNewSocket____)
		{
			//
			if(p_Socket_________==null || (p_Socket_________!=null && !(p_Socket_________.Connected)))
			{
				if(p_Socket_________!=null)
				{
					p_Socket_________.Close();
				}
				//
				p_IsNewSocket____=true;
				//
				p_Socket_________=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);//实例对象
				p_Socket_________.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,p_Receive_Timeout);
				p_Socket_________.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendTimeout,p_Sending_Timeout);
			}
			//
			if(p_Socket_________.Connected) 
			{
				return;
			}
			//
			IPAddress[] xIpAddresses=this.Get_IpAddress(p_Uri____________.Host);
			p_Socket_________.BeginConnect(xIpAddresses,p_Uri____________.Port,new AsyncCallback(Create_Socket____CallBack),p_Socket_________);
			//
			if(!this.__Timeout.Timeout___Watching___Synch(p_Connect_Timeout,false))
			{
				p_Socket_________.Close();
				p_Socket_________=null;
				throw new TimeoutException("Connect_Timeout:"+p_Connect_Timeout);
			}
		}
		/// <summary>
		/// Ends the connect and reports true to __Timeout only when the socket is connected. A
		/// missing socket state or any exception from EndConnect reports false, which lets the
		/// waiting thread give up without waiting out the full timeout.
		/// </summary>
		private  void Create_Socket____CallBack(IAsyncResult p_AsyncResult)
		{
			//
			try
			{
				//
				Socket xSocket_=p_AsyncResult.AsyncState as Socket;
				//
				if(xSocket_!=null)
				{
					xSocket_.EndConnect(p_AsyncResult);
					//
					if(xSocket_.Connected)
					{
						__Timeout.Timeout___Report_____State(true);
					}
					else
					{
						__Timeout.Timeout___Report_____State(false);
					}
				}
				else
				{
					__Timeout.Timeout___Report_____State(false);
				}
			}
			catch
			{
				__Timeout.Timeout___Report_____State(false);
			}
			
			//
		}
	}
}
