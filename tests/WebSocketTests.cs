/*
 * Tests HttpCore's WebSocket path over a raw TcpClient. Open sends an upgrade request and reads
 * the 101 answer, Frame builds masked client frames byte by byte, and ReadFrame decodes the
 * server's short unmasked ones. EchoServer answers each text message with a final text frame built
 * by WebSocket_Packet, and lets a test count how often its handler runs. The tests cover the
 * handshake, echo, close, ping and pong, and fragmented messages sent in separate or single
 * writes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Http;
using Xunit;

namespace Systems.Tests
{
    public class WebSocketTests
    {
        /// <summary> A server that answers every text message with "echo:" and the whole message. </summary>
        static TestServer EchoServer(Action<WebSocketFrame> p_Seen)
        {
            return new TestServer(p_Context =>
            {
                WebSocketFrame _Frame = p_Context.Entity as WebSocketFrame;
                // The position is rewound before reading; otherwise the reader would start
                // wherever the stream was left.
                _Frame.AllData.Position = 0;
                string _Text = new StreamReader(_Frame.AllData).ReadToEnd();
                // Called once per handled message; the fragmentation test counts these calls.
                p_Seen(_Frame);
                byte[] _Answer = (p_Context.Parser as HttpCore).WebSocket_Packet(true, FrameType.Text, Encoding.UTF8.GetBytes("echo:" + _Text));
                p_Context.RemoteStream.Write(_Answer, 0, _Answer.Length);
                return null;
            });
        }

        /// <summary> Opens a connection and does the handshake; returns the server's answer header. </summary>
        static string Open(TestServer p_Server, out TcpClient p_Tcp)
        {
            p_Tcp = new TcpClient("127.0.0.1", p_Server.Port);
            p_Tcp.ReceiveTimeout = 5000;
            Write(p_Tcp, Encoding.ASCII.GetBytes("GET /chat HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n"));
            string _Header = "";
            // The header is read one byte at a time up to the blank line, so no byte of a later
            // frame is consumed here.
            while (!_Header.EndsWith("\r\n\r\n"))
            {
                _Header += (char)p_Tcp.GetStream().ReadByte();
            }
            return _Header;
        }

        static void Write(TcpClient p_Tcp, byte[] p_Bytes)
        {
            p_Tcp.GetStream().Write(p_Bytes, 0, p_Bytes.Length);
        }

        /// <summary> A masked client frame with a payload under 126 bytes. </summary>
        static byte[] Frame(int p_FirstByte, string p_Payload)
        {
            byte[] _Payload = Encoding.UTF8.GetBytes(p_Payload);
            byte[] _Mask = { 1, 2, 3, 4 };
            byte[] _Frame = new byte[6 + _Payload.Length];
            _Frame[0] = (byte)p_FirstByte;
            // The mask bit plus a 7-bit length, which only works for payloads under 126 bytes; for
            // "hello" this is 0x85, in an 11-byte frame.
            _Frame[1] = (byte)(0x80 | _Payload.Length);
            Array.Copy(_Mask, 0, _Frame, 2, 4);
            // Each payload byte is XORed with the mask byte at i % 4; 'h' (0x68) ^ 1 gives 0x69.
            for (int i = 0; i < _Payload.Length; i++) { _Frame[6 + i] = (byte)(_Payload[i] ^ _Mask[i % 4]); }
            return _Frame;
        }

        /// <summary> Reads one unmasked server frame with a payload under 126 bytes: its first byte and text. </summary>
        static string ReadFrame(TcpClient p_Tcp, out int p_FirstByte)
        {
            Stream _Stream = p_Tcp.GetStream();
            p_FirstByte = _Stream.ReadByte();
            // The second byte is taken as the length directly because server frames have the mask
            // bit clear and short payloads; "echo:hello" gives 10.
            byte[] _Payload = new byte[_Stream.ReadByte()];
            for (int i = 0; i < _Payload.Length; i++) { _Payload[i] = (byte)_Stream.ReadByte(); }
            return Encoding.UTF8.GetString(_Payload);
        }

        [Fact]
        public void Handshake_And_Text_Frame_Echo()
        {
            using (TestServer _Server = EchoServer(p_Frame => { }))
            {
                TcpClient _Tcp;
                string _Header = Open(_Server, out _Tcp);
                Assert.StartsWith("HTTP/1.1 101", _Header);
                // The accept value must be the one derived from the Sec-WebSocket-Key sent in
                // Open.
                Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", _Header);

                // 0x81 is FIN plus the text opcode, and the echo comes back with the same first
                // byte.
                Write(_Tcp, Frame(0x81, "hello"));
                int _First;
                Assert.Equal("echo:hello", ReadFrame(_Tcp, out _First));
                Assert.Equal(0x81, _First);
                _Tcp.Close();
            }
        }

        [Fact]
        public void Close_Closes_The_Connection()
        {
            using (TestServer _Server = EchoServer(p_Frame => { }))
            {
                TcpClient _Tcp;
                Open(_Server, out _Tcp);
                // 0x88 is FIN plus the close opcode; a ReadByte of -1 means the server ended the
                // stream.
                Write(_Tcp, Frame(0x88, "\u0003\u00e8"));
                Assert.Equal(-1, _Tcp.GetStream().ReadByte());
                _Tcp.Close();
            }
        }

        [Fact]
        public void Ping_Gets_Pong_And_Later_Frames_Arrive()
        {
            using (TestServer _Server = EchoServer(p_Frame => { }))
            {
                TcpClient _Tcp;
                Open(_Server, out _Tcp);
                // 0x89 is a ping, and 0x8A is the pong expected back.
                Write(_Tcp, Frame(0x89, "p"));
                int _First;
                ReadFrame(_Tcp, out _First);
                Assert.Equal(0x8A, _First);

                // A later text frame is still echoed, showing the ping left the connection usable.
                Write(_Tcp, Frame(0x81, "after"));
                Assert.Equal("echo:after", ReadFrame(_Tcp, out _First));
                _Tcp.Close();
            }
        }

        [Fact]
        public void Fragmented_Message_Arrives_Once_Whole()
        {
            int _Messages = 0;
            using (TestServer _Server = EchoServer(p_Frame => Interlocked.Increment(ref _Messages)))
            {
                TcpClient _Tcp;
                Open(_Server, out _Tcp);
                // 0x01 is text without FIN, and 0x80 is the final continuation; the pause gives
                // the fragments a chance to arrive in separate receives.
                Write(_Tcp, Frame(0x01, "Hel"));
                Thread.Sleep(100);
                Write(_Tcp, Frame(0x80, "lo"));
                int _First;
                Assert.Equal("echo:Hello", ReadFrame(_Tcp, out _First));

                // Both fragments in one write.
                byte[] _First_Part = Frame(0x01, "ab"), _Last_Part = Frame(0x80, "cd");
                byte[] _Both = new byte[_First_Part.Length + _Last_Part.Length];
                _First_Part.CopyTo(_Both, 0);
                _Last_Part.CopyTo(_Both, _First_Part.Length);
                Write(_Tcp, _Both);
                Assert.Equal("echo:abcd", ReadFrame(_Tcp, out _First));
                _Tcp.Close();
            }
            // Two whole messages, not four fragments, reached the handler.
            Assert.Equal(2, _Messages);
        }
    }
}
