/*
 * Accepts IPv4 TCP clients and runs an asynchronous read loop for each one. Listen_Bin keeps one
 * BeginAccept pending at a time and each callback arms the next, while Listen_Bin2 starts with
 * AcceptAsync and continues through the same BeginAccept path. Each accepted socket goes to the
 * thread pool, where Begin_Receive wraps it in a NetworkStream, adds TLS when a certificate is
 * set, builds a Context, raises OnConnect_Bin and hands the Context to the one shared Receiver.
 * The Receiver reads into the Context buffer, raising OnReceive_End after each read and
 * OnConnect_End on disconnect or error. Listen_End closes and clears the server socket, which the
 * accept callbacks check before arming another accept.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Authentication;

namespace System.Http
{
    /* 侦听类
    */
    public class Listener
    {
        /// <summary>
        /// One Receiver serves every connection, so ReadLengthZeroAsClose and the OnConnect_End and
        /// OnReceive_End handlers apply to all clients at once.
        /// </summary>
        private Receiver _Receiver = new Receiver();
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes per connection buffer. It is read when each Context is
        /// created, so a change affects only connections accepted afterwards.
        /// </summary>
        private int _ContextBufferSize = 1024 * 1024;
        public bool ReadLengthZeroAsClose
        {
            set { _Receiver.ReadLengthZeroAsClose = value; }
            get { return _Receiver.ReadLengthZeroAsClose; }
        }
        public int ContextBufferSize
        {
            set { _ContextBufferSize = value; }
            get { return _ContextBufferSize; }
        }
        /// <summary> Socket
        /// </summary>
        Socket _Socket_Server;
        /// <summary>
        /// When this is non-null, every newly accepted connection must finish a TLS handshake
        /// before a Context is created.
        /// </summary>
        X509Certificate _X509Certificate;
        public Socket Socket_Server
        {
            set { _Socket_Server = value; }
            get { return _Socket_Server; }
        }
        public X509Certificate X509Certificate
        {
            set { _X509Certificate = value; }
            get { return _X509Certificate; }
        }
        #region 构造，析构，释放方法 - Construct  destruction
        public Listener() { }
        #endregion
        #region 公用 - Methods
        void CreateSocket()
        {
            // Each Listen call replaces the stored server socket with a new IPv4 stream socket.
            _Socket_Server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        /// <summary> 关闭
        /// 异步多线程通用的HTTP侦听服务器
        /// </summary>
        public void Listen_End()
        {
            // A second call finds the field null and returns, so ending twice does nothing.
            if (_Socket_Server == null) return;
            _Socket_Server.Close();
            // The accept callbacks test this field for null to stop arming further accepts after
            // shutdown.
            _Socket_Server = null;
        }
        #region 异步传统
        public void Listen_Bin(IPAddress p_HOST, int p_PORT, int p_BACK)
        {
            CreateSocket();
            // Only this path sets ReuseAddress; Listen_Bin2 binds without it.
            _Socket_Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _Socket_Server.Bind(new IPEndPoint(p_HOST, p_PORT));
            _Socket_Server.Listen(p_BACK);
            // The state argument is null because AcceptCallBack reads the socket from the field.
            _Socket_Server.BeginAccept(new AsyncCallback(AcceptCallBack), null);
        }
        #endregion
        #region 异步请参考 http://msdn.microsoft.com/zh-cn/library/system.net.sockets.socket.acceptasync.aspx
        public void Listen_Bin2(IPAddress p_HOST, int p_PORT, int p_BACK)
        {
            CreateSocket();
            _Socket_Server.Bind(new IPEndPoint(p_HOST, p_PORT));
            _Socket_Server.Listen(p_BACK);
            // These event args serve only the first accept; every later client is taken through
            // BeginAccept and AcceptCallBack.
            System.Net.Sockets.SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.Completed += new EventHandler<SocketAsyncEventArgs>(Accept_Completed);
            // A client already waiting is accepted at once, and Completed is then not raised.
            if (!_Socket_Server.AcceptAsync(e))
            {
                Accept_Completed(_Socket_Server, e);
            }
        }
        /// <summary> 异步请参考 http://msdn.microsoft.com/zh-cn/library/system.net.sockets.socket.acceptasync.aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Accept_Completed(Object sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
            // A completion that arrives after Listen_End has cleared the server socket is ignored.
            if (_Socket_Server == null) return;
            // A failed accept has no socket to serve; as in AcceptCallBack, the next client is
            // still taken.
            if (e.SocketError != SocketError.Success)
            {
                try { _Socket_Server.BeginAccept(new AsyncCallback(AcceptCallBack), null); }
                catch { }
                return;
            }
            Socket _Socket;
            try
            {
                _Socket = e.AcceptSocket;
            }
            catch (Exception)
            {
                return;
            }
            // The next accept is armed before this client is queued, so new clients can connect
            // while this one is still being set up.
            _Socket_Server.BeginAccept(new AsyncCallback(AcceptCallBack), null);
            // UnsafeQueueUserWorkItem does not carry the caller's execution context to the work
            // item; Begin_Receive runs on a pool thread.
            ThreadPool.UnsafeQueueUserWorkItem(Begin_Receive, _Socket);
        }
        /// <summary> 异步传统
        /// </summary>
        /// <param name="iAsyncResult"></param>
        void AcceptCallBack(IAsyncResult iAsyncResult)
        {
            // Returns without re-arming once Listen_End has cleared the server socket, which ends
            // the accept loop.
            if (_Socket_Server == null) return;

            Socket _Socket;
            try
            {
                // EndAccept throws when the accept failed or the listening socket was closed.
                _Socket = _Socket_Server.EndAccept(iAsyncResult);
            }
            catch (Exception)
            {
                // A failed accept drops that client only: the next one is still taken, unless
                // Listen_End has closed the socket.
                try { _Socket_Server.BeginAccept(new AsyncCallback(AcceptCallBack), null); }
                catch { }
                return;
            }
            // Re-arming happens before queuing, as in Accept_Completed.
            _Socket_Server.BeginAccept(new AsyncCallback(AcceptCallBack), null);
            ThreadPool.UnsafeQueueUserWorkItem(Begin_Receive, _Socket);
        }
        #endregion
        void Begin_Receive(object p_Socket_Client)
        {
            // With ownsSocket set to true, closing or disposing this stream also closes the client
            // socket.
            Stream _Stream__ = new NetworkStream(p_Socket_Client as Socket, true);
            if (_X509Certificate != null)
            {
                // Get_SslStream returns null on any handshake failure instead of throwing.
                _Stream__ = Get_SslStream(_Stream__, _X509Certificate);
                // A failed handshake ends this connection only.
                if (_Stream__ == null)
                {
                    (p_Socket_Client as Socket).Close();
                    return;
                }
            }
            // The Context constructor throws if the socket is null, so this runs only with a real
            // client socket.
            Context _Context = new Context(_ContextBufferSize, _Stream__, p_Socket_Client as Socket);
            if (onConnect_Bin != null)
            {
                // Raised on the pool thread before the first read is posted, so handlers can
                // prepare the Context, for example Parser or Entity, before any data arrives.
                onConnect_Bin.Invoke(_Context);
            }
            _Receiver.Begin_Receive(_Context);
        }
        #region SSL
        Stream Get_SslStream(Stream p_RemoteStream, X509Certificate p_X509Certificate)
        {
            //http://stackoverflow.com/questions/18044114/standalone-https-server-with-client-certificate
            SslStream _Stream = null;
            try
            {
                // The SslStream takes the network stream as its inner stream, and closing it
                // closes that stream as well.
                _Stream = new SslStream(p_RemoteStream);
                // TLS 1.0, 1.1 and 1.2
                SslProtocols _Protocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
                // The timeouts hold for the handshake too, so a client that sends nothing is let go.
                _Stream.ReadTimeout = 10000;
                // Both values are 10000 milliseconds, that is 10 seconds, and they stay set on the
                // stream after the handshake.
                _Stream.WriteTimeout = 10000;
                // No client certificate is requested, and certificate revocation checking is
                // turned on.
                _Stream.AuthenticateAsServer(p_X509Certificate, false, _Protocols, true);
            }
            catch (Exception)
            {
                // Any handshake exception becomes a null result; Begin_Receive then closes the
                // socket.
                _Stream = null;
            }
            return _Stream;
        }
        #endregion
        #endregion
        #region X509Certificate 证书
        public X509Certificate Get_X509(String p_Certificate_File, String p_Access_Password)
        {
            #region X509Store
            // Loads a password-protected certificate file. Errors from X509Certificate2 propagate,
            // and the result is only returned, so the caller must assign it to X509Certificate
            // itself.
            return new X509Certificate2(p_Certificate_File, p_Access_Password);
            #endregion
        }
        public X509Certificate Get_X509(byte[] p_RawData, String p_Access_Password)
        {
            #region X509Store
            // Same as the file overload, but takes the certificate bytes already in memory.
            return new X509Certificate2(p_RawData, p_Access_Password);
            #endregion
        }
        #endregion
        #region 事件提供 - Event
        public delegate void EventHandler_Server(Context p_Context);
        /// <summary> 当异步接收后立即响应回调
        /// </summary>
        private event EventHandler_Server onConnect_Bin;
        /// <summary>
        /// Only this event is stored on the Listener; the other two are forwarded to the shared
        /// Receiver.
        /// </summary>
        public event EventHandler_Server OnConnect_Bin
        {
            add { onConnect_Bin += value; }
            remove { onConnect_Bin -= value; }
        }
        public event EventHandler_Server OnConnect_End
        {
            add { _Receiver.OnConnect_End += value; }
            remove { _Receiver.OnConnect_End -= value; }
        }
        public event EventHandler_Server OnReceive_End
        {
            add { _Receiver.OnReceive_End += value; }
            remove { _Receiver.OnReceive_End -= value; }
        }
        #endregion
        #region Context
        /// <summary> Context
        /// </summary>
        public class Context : Global.CacheBase
        {
            /// <summary>
            /// Per-connection state; the inherited cache buffer set up in the constructor is the
            /// one the Receiver reads into.
            /// </summary>
            private Socket _RemoteSocket;
            private Stream _RemoteStream;
            private EndPoint _RemoteEndPoint;
            private String _GUID = "";
            private DateTime _Birthdate = DateTime.MinValue;
            /// <summary>
            /// Throws before any field is assigned when the socket is null. The buffer size is
            /// assigned first and ResetCacheBuffer runs after it.
            /// </summary>
            public Context(int p_BufferLength, Stream p_RemoteStream, Socket p_RemoteSocket)
            {
                if (p_RemoteSocket == null) throw new Exception("Socket为空");
                _Birthdate = DateTime.Now;
                _GUID = Guid.NewGuid().ToString();
                _RemoteSocket = p_RemoteSocket;
                _RemoteStream = p_RemoteStream;
                // The endpoint is copied now because a closed socket can no longer report it, so
                // ToString still works after a disconnect.
                _RemoteEndPoint = p_RemoteSocket.RemoteEndPoint;

                this.Cache_Size________________ = p_BufferLength;
                this.ResetCacheBuffer();
            }

            public String Sec_WebSocket_Key { get; set; }
            public String GUID { get { return _GUID; } }
            public DateTime Birthdate { get { return _Birthdate; } }
            public Socket RemoteSocket { get { return _RemoteSocket; } }
            public Stream RemoteStream { get { return _RemoteStream; } }
            public EndPoint RemoteEndPoint { get { return _RemoteEndPoint; } }
            #region 多线程
            public override string ToString()
            {
                IPEndPoint _IPEndPoint = _RemoteEndPoint as IPEndPoint;
                string[] _IPs = _IPEndPoint.Address.ToString().Split('.');
                return _IPs[0].PadLeft(3, '0') + "." + _IPs[1].PadLeft(3, '0') + "." + _IPs[2].PadLeft(3, '0') + "." + _IPs[3].PadLeft(3, '0')
                    + "__" + _IPEndPoint.Port + "__" + _Birthdate.ToString("yyyy-MM-dd_HH-mm-ss_fff");
            }
            #endregion
            #region 属性 - properties
            #region Special operator
            /// <summary>
            /// Parser and Entity are never set by the listener; they are free slots for event
            /// handlers.
            /// </summary>
            public Object Parser { get; set; }
            // 一旦出现异步,则此值无效
            public Object Entity { get; set; }
            /// <summary> 流位置
            /// </summary>
            public Int64 Position { get; set; }
            /// <summary> 本次接收长度
            /// </summary>
            public int ReadLength { get; set; }
            #endregion
            #endregion
        }
        #endregion
        #region Receiver
        /// <summary>
        /// Runs one read loop per Context: a read is posted, its completion raises an event, and
        /// the next read is posted only after the handler returns.
        /// </summary>
        public class Receiver
        {
            /// <summary> 默认是true,当客户端直接关闭的时候,read会为0 ;反之如果是false,则客户端不会触发onConnect_End,而是进行循环Read,会传回0的空值
            /// </summary>
            private bool _ReadLengthZeroAsClose = true;
            /// <summary>
            /// true ends the connection on a zero-byte read; false treats such a read like data and
            /// keeps reading.
            /// </summary>
            public bool ReadLengthZeroAsClose
            {
                set { _ReadLengthZeroAsClose = value; }
                get { return _ReadLengthZeroAsClose; }
            }
            public void Begin_Receive(Context p_Context)
            {
                // A socket that is already disconnected gets no read and no OnConnect_End.
                if (!p_Context.RemoteSocket.Connected) return;
                try
                {
                    // Each read fills the buffer from offset 0, so it overwrites the previous
                    // read. Exceptions here are swallowed, and the connection is then left with no
                    // pending read and no event.
                    p_Context.RemoteStream.BeginRead(p_Context.Cache_Buffer______________, 0, p_Context.Cache_Buffer______________.Length, Receive_CallBack, p_Context);
                }
                catch { }
            }
            /// <summary>
            /// Runs on an I/O completion thread. Every path either posts the next read or closes
            /// the socket and raises OnConnect_End.
            /// </summary>
            private void Receive_CallBack(IAsyncResult ar)
            {
                Context _Context = ar.AsyncState as Context;
                try
                {
                    // The socket was closed while the read was pending: the read is ended and the
                    // disconnect reported, as when the client closes.
                    if (!_Context.RemoteSocket.Connected)
                    {
                        // EndRead must still be called to finish the pending operation before the
                        // socket is closed.
                        _Context.RemoteStream.EndRead(ar);
                        _Context.RemoteSocket.Close();
                        this.SpringEvent(onConnect_End, _Context);
                        return;
                    }

                    // Only the first ReadLength bytes of the buffer are new. A handler must copy
                    // them during OnReceive_End, because the next read reuses the buffer.
                    _Context.ReadLength = _Context.RemoteStream.EndRead(ar);
                    // Running byte count for the connection, for example reads of 500 and 300
                    // bytes leave Position at 800.
                    _Context.Position += _Context.ReadLength;

                    if (_Context.ReadLength == 0)
                    {
                        // 0是客户端直接关闭的情况,如果是windows httpsocket,应该回返回0,尝试判断
                        if (_ReadLengthZeroAsClose)
                        {
                            // The socket is closed before OnConnect_End, so handlers see a
                            // disconnected Context.
                            _Context.RemoteSocket.Close();
                            this.SpringEvent(onConnect_End, _Context);    // 客户端断开
                        }
                        else
                        {
                            // 当【并没有断开】的时候,如果客户端因为某些缓冲区失调导致没有办法准确计算payload,会传回0,但也有可能没有传回
                            // 如果没有传回0,则继续等待,并且数据会传到对应的流对象Context.Cache_Stream中
                            this.SpringEvent(onReceive_End, _Context);
                            // A handler may have closed the socket; in that case no further read
                            // is posted and no OnConnect_End is raised.
                            if (_Context.RemoteSocket != null && _Context.RemoteSocket.Connected)
                            {
                                // ReadLength reads 0 while the next read is pending.
                                _Context.ReadLength = 0;
                                _Context.RemoteStream.BeginRead(_Context.Cache_Buffer______________, 0, _Context.Cache_Buffer______________.Length, Receive_CallBack, _Context);
                            }
                        }
                    }
                    else
                    {
                        // The handler runs synchronously on this thread, and receiving pauses
                        // until it returns.
                        this.SpringEvent(onReceive_End, _Context);
                        if (_Context.RemoteSocket != null && _Context.RemoteSocket.Connected)
                        {
                            _Context.ReadLength = 0;
                            _Context.RemoteStream.BeginRead(_Context.Cache_Buffer______________, 0, _Context.Cache_Buffer______________.Length, Receive_CallBack, _Context);
                        }
                    }
                }
                catch
                {
                    // Any exception, including one thrown by an OnReceive_End handler, closes the
                    // connection and reports it through OnConnect_End.
                    _Context.RemoteSocket.Close();
                    this.SpringEvent(onConnect_End, _Context);
                }
            }
            #region 事件提供 - Event
            private event EventHandler_Server onConnect_End;
            /// <summary> 断开连接的时候触发
            /// </summary>
            public event EventHandler_Server OnConnect_End
            {
                add { onConnect_End += value; }
                remove { onConnect_End -= value; }
            }
            private event EventHandler_Server onReceive_End;
            /// <summary> 接收队列非空的时候触发
            /// </summary>
            public event EventHandler_Server OnReceive_End
            {
                add { onReceive_End += value; }
                remove { onReceive_End -= value; }
            }
            /// <summary> 激活指定的事件
            /// </summary>
            /// <param name="p_Event"></param>
            /// <param name="p_Context"></param>
            void SpringEvent(EventHandler_Server p_Event, Context p_Context)
            {
                // Receives a snapshot of the delegate, so handlers removed after the call started
                // still run this once.
                if (p_Event != null)
                {
                    p_Event.Invoke(p_Context);
                }
            }
            #endregion
        }
        #endregion
    }
}
