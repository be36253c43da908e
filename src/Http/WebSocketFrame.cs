/*
 * Maps WebSocket opcodes to the FrameType enum and defines WebSocketFrame, a container for one
 * frame's decoded fields and payload. Parse_FrameType is the only logic here; the properties are
 * plain storage set elsewhere. The frame derives from Global.CacheBase, so it inherits the same
 * buffer helpers as the HTTP types.
 */
using System;
using System.IO;

namespace System.Http
{
    #region Enum
    public enum FrameType
    {
        #region 版标识符
        /// <summary> 0x00   连续消息片断
        /// </summary>
        Follow = 0x00,
        /// <summary> 0x01   文本消息片断
        /// </summary>
        Text = 0x01,
        /// <summary> 0x02   二进制消息片断
        /// </summary>
        Binary = 0x02,
        /// <summary> 0x08   连接关闭的控制帧
        /// </summary>
        Close = 0x08,
        /// <summary> 0x09   ping的控制帧
        /// </summary>
        Ping = 0x09,
        /// <summary> 0x0A   pong的控制帧
        /// </summary>
        Pong = 0x0A,
        #endregion
    }
    #endregion
    public class WebSocketFrame : Global.CacheBase
    {
        /// <summary>
        /// Opcode - 8 bits
        /// </summary>
        /// <param name="p_Opcode"></param>
        /// <returns></returns>
        public FrameType Parse_FrameType(int p_Opcode)
        {
            // Opcode - 8 bits
            // restData(1) = 0 ~ 15 - Opcode
            FrameType _FrameType = FrameType.Close;
            // Each known opcode maps to the member with the same number, for example 0x01 to Text
            // and 0x0A to Pong. Any other value, such as 0x03 or 0x0F, keeps the starting value
            // and is reported as Close.
            if (p_Opcode == (int)FrameType.Follow) _FrameType = FrameType.Follow;
            else if (p_Opcode == (int)FrameType.Text) _FrameType = FrameType.Text;
            else if (p_Opcode == (int)FrameType.Binary) _FrameType = FrameType.Binary;
            else if (p_Opcode == (int)FrameType.Close) _FrameType = FrameType.Close;
            else if (p_Opcode == (int)FrameType.Ping) _FrameType = FrameType.Ping;
            else if (p_Opcode == (int)FrameType.Pong) _FrameType = FrameType.Pong;
            return _FrameType;
        }
        /// <summary>
        /// Length, Payload, Final, Mask and Shortage are never computed here; whatever decodes the
        /// frame header must set them.
        /// </summary>
        public Int64 Length { get; set; }
        // paydata https://developer.mozilla.org/en-US/docs/WebSockets/Writing_WebSocket_server 
        public Int64 Payload { get; set; }
        public Boolean Final { get; set; }
        public Boolean Mask { get; set; }
        public Boolean Shortage { get; set; }
        public FrameType FrameType { get; set; }
        public Stream AllData { get; set; }
        /// <summary>
        /// Separate from AllData, which is typed as a stream: Paydata holds payload bytes, while
        /// AllData can hold the whole frame as received.
        /// </summary>
        public byte[] Paydata { get; set; }
    }
}
