/*
 * Finds and splits on byte separators in streams and byte arrays, and reads the separated pieces
 * back one at a time as strings. Stream_IndexOf scans a seekable stream byte by byte, forward or
 * backward, while Buffer_IndexOf runs a prefix-table search over an array; both can match ASCII
 * letters regardless of case. The Cleave methods turn repeated searches into start and length
 * pairs. StreamReader and BufferReader keep a cursor between calls, so each Read returns the next
 * piece and then null. Inside this namespace the name Stream means this class, so the code spells
 * out System.IO.Stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace System.Global
{
    public class Stream
    {
        public enum Order
        {
            Ascending = 0,
            Descending = 1
        }
        #region /// <summary> 字符串切分区域 

        /// <summary> Stream类自带的统一接口
        /// 效率方面,目前较理想 
        /// 按分割符对字符串数据流进行切分,分割之后数据中不包含分割符 难度降低一半
        /// </summary>
        /// <param name="p_Context">需要处理的字符数据流</param>
        /// <param name="p_Spliter">分割符,需要以Byte类型表示</param>
        /// <param name="p_IgnoreCase">忽略大小写</param>
        public long[][] Stream_Cleave(System.IO.Stream p_Context, byte[] p_Spliter, bool p_IgnoreCase)
        {
            // Returns {start, length} pairs with separators excluded, and always at least one
            // pair. CR LF on "ab\r\ncd" gives {0,2},{4,2}, and a trailing separator adds a final
            // {end,0}. An empty stream or an empty separator gives one pair for the whole stream.
            // Position is left wherever the last search stopped.
            List<long[]> _Result = new List<long[]>(99);
            long _End = 0;
            long _Start= 0; 
            do
            {
                _End = Stream_IndexOf(p_Context, p_Spliter, _Start, p_Context.Length, p_IgnoreCase, false);
                if (_End > -1)
                {
                    _Result.Add(new long[] { _Start, _End - _Start });
                    // Skips past the separator. When this reaches the end, the next search returns
                    // -1 because the start lies past the last byte.
                    _Start = _End + p_Spliter.Length;
                }
                else
                {
                    _Result.Add(new long[] { _Start, p_Context.Length - _Start });
                }
            } while (_End > -1);

            return _Result.ToArray();
        }

        /// <summary> 字节数组的版本
        /// 
        /// </summary>
        public int[][] Buffer_Cleave(byte[] p_Context, byte[] p_Spliter, bool p_IgnoreCase)
        {
            // Same splitting over an array, with the same {start, length} results and edge cases.
            List<int[]> _Result = new List<int[]>(99);
            int _End = 0;
            int _Start = 0;
            do
            {
                _End = Buffer_IndexOf(p_Context, p_Spliter, _Start, p_Context.Length, p_IgnoreCase);
                if (_End > -1)
                {
                    _Result.Add(new int[] { _Start, _End - _Start });
                    _Start = _End + p_Spliter.Length;
                }
                else
                {
                    _Result.Add(new int[] { _Start, p_Context.Length - _Start });
                }
            } while (_End > -1);
            return _Result.ToArray();
        }

        #endregion /// <summary> 字符串切分区域

        #region  /// <summary> 字符串索引查找区域 

        /// <summary> 注意,p_Parent的自然读取数据的顺序是从大到小
        /// 从指定位置开始自动向后查找p_Child字符串 使用时,p_Child是常规顺序,当p_Converse=true时,
        /// 将反向查找.转化为查找倒序的原理为:p_Parent反序,p_Child保持排列顺序不变.
        /// </summary>
        /// <param name="p_Converse">倒序查找，按照位置数的递减顺序进行查找</param>
        public long Stream_IndexOf(System.IO.Stream p_Parent, byte[] p_Child, long p_Start, long p_Count, bool p_IgnoreCase, bool p_Converse)
        {
            // Each invalid or too-small request returns -1 rather than throwing, including a start
            // outside 0 to Length-1.
            if (p_Child.Length == 0)
            {
                return -1;
            }
            if (p_Parent.Length < p_Child.Length)
            {
                return -1;
            }
            if (p_Count < p_Child.Length)
            {
                return -1;
            }
            if (p_Start > p_Parent.Length - 1)
            {
                return -1;
            }
            if (p_Start < 0)
            {
                return -1;
            }

            // p_Count is capped at the stream length. Going forward it is the exclusive end
            // position, not a count from p_Start; going backward it keeps the search within the
            // last p_Count bytes.
            if (p_Count > p_Parent.Length)
            {
                p_Count = p_Parent.Length;
            }
            bool _Finded = true;
            byte[] _Testing = new byte[1];
            if (p_Converse)
            {
                // Going backward, i is the position of the match's last byte. With Length 10,
                // p_Count 4 and a 2-byte separator the limit is 8, so i runs down to 7 and the
                // earliest match returned starts at 6, the first of the last four bytes.
                long _StartLimit = p_Parent.Length - p_Count + p_Child.Length;
                if (p_IgnoreCase)
                {
                    for (long i = p_Start; i >= _StartLimit - 1; i--)
                    {
                        p_Parent.Position = i;
                        _Finded = true;
                        for (long j = p_Child.Length - 1; j >= 0; j--)
                        {
                            // Read moves Position one past the byte, the first decrement returns
                            // to it and the second steps to the previous byte. The check keeps
                            // Position from going below zero after the stream's first byte is
                            // read.
                            p_Parent.Read(_Testing, 0, _Testing.Length);
                            p_Parent.Position--;
                            if (p_Parent.Position > 0)
                            {
                                p_Parent.Position--;
                            }
                            if (!Byte_IgnoreCaseCompare(_Testing[0], p_Child[j]))
                            {
                                _Finded = false;
                                break;
                            }
                        }
                        if (_Finded)
                        {
                            // Converts the last-byte position back to the match start.
                            return i - p_Child.Length + 1;
                        }
                    }
                }
                else
                {
                    for (long i = p_Start; i >= _StartLimit - 1; i--)
                    {
                        p_Parent.Position = i;
                        _Finded = true;
                        for (long j = p_Child.Length - 1; j >= 0; j--)
                        {
                            p_Parent.Read(_Testing, 0, _Testing.Length);
                            p_Parent.Position--;
                            if (p_Parent.Position > 0)
                            {
                                p_Parent.Position--;
                            }
                            if (_Testing[0] != p_Child[j])
                            {
                                _Finded = false;
                                break;
                            }
                        }
                        if (_Finded)
                        {
                            return i - p_Child.Length + 1;
                        }
                    }
                }
            }
            else
            {
                // The last start at which the separator still fits before p_Count: with p_Count 10
                // and a 2-byte separator, starts run up to 8.
                long _StartLimit = p_Count - p_Child.Length;
                if (p_IgnoreCase)
                {
                    for (long i = p_Start; i <= _StartLimit; i++)
                    {
                        p_Parent.Position = i;
                        _Finded = true;
                        for (long j = 0; j < p_Child.Length; j++)
                        {
                            p_Parent.Read(_Testing, 0, _Testing.Length);
                            if (!Byte_IgnoreCaseCompare(_Testing[0], p_Child[j]))
                            {
                                _Finded = false;
                                break;
                            }
                        }
                        if (_Finded)
                        {
                            return i;
                        }
                    }
                }
                else
                {
                    for (long i = p_Start; i <= _StartLimit; i++)
                    {
                        p_Parent.Position = i;
                        _Finded = true;
                        for (long j = 0; j < p_Child.Length; j++)
                        {
                            p_Parent.Read(_Testing, 0, _Testing.Length);
                            if (_Testing[0] != p_Child[j])
                            {
                                _Finded = false;
                                break;
                            }
                        }
                        if (_Finded)
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary> 注意,字符数组的读取是正向读取数据的
        /// 从指定位置开始自动向后查找p_Child字符串
        /// </summary>
        public int Buffer_IndexOf(byte[] p_Parent, byte[] p_Child, int p_Start, int p_Count, bool p_IgnoreCase)
        {
            if (p_Child.Length == 0)
            {
                return -1;
            }
            if (p_Parent.Length < p_Child.Length)
            {
                return -1;
            }
            if (p_Count < p_Child.Length)
            {
                return -1;
            }
            if (p_Start > p_Parent.Length - 1)
            {
                return -1;
            }
            if (p_Start < 0)
            {
                return -1;
            }
            if (p_Count > p_Parent.Length)
            {
                p_Count = p_Parent.Length;
            }
            // Knuth-Morris-Pratt search: _Next[j] is the length of the longest proper prefix of
            // p_Child[0..j] that is also a suffix of it, so every byte of [p_Start, p_Count) is
            // read once and the first match at any start that fits is returned.
            int[] _Next = new int[p_Child.Length];
            // For "abab" the table is 0,0,1,2. Case folding is applied here too, so the table
            // agrees with the search when p_IgnoreCase is set.
            for (int i = 1, k = 0; i < p_Child.Length; i++)
            {
                while (k > 0 && !Byte_Compare(p_Child[i], p_Child[k], p_IgnoreCase))
                {
                    k = _Next[k - 1];
                }
                if (Byte_Compare(p_Child[i], p_Child[k], p_IgnoreCase))
                {
                    k++;
                }
                _Next[i] = k;
            }
            for (int i = p_Start, k = 0; i < p_Count; i++)
            {
                while (k > 0 && !Byte_Compare(p_Parent[i], p_Child[k], p_IgnoreCase))
                {
                    // On a mismatch, the match so far shrinks to its longest border instead of
                    // restarting, so the scan never steps back.
                    k = _Next[k - 1];
                }
                if (Byte_Compare(p_Parent[i], p_Child[k], p_IgnoreCase))
                {
                    k++;
                }
                if (k == p_Child.Length)
                {
                    // i is the last matched byte, so the match starts k-1 bytes earlier.
                    return i - k + 1;
                }
            }
            return -1;
        }

        private bool Byte_Compare(byte p_Standard, byte p_Comparative, bool p_IgnoreCase)
        {
            return p_IgnoreCase ? Byte_IgnoreCaseCompare(p_Standard, p_Comparative) : p_Standard == p_Comparative;
        }

        /// <summary>
        /// Equal bytes match. Otherwise only an ASCII letter matches its other case, judged from
        /// p_Comparative: 'A' (65) matches 'a' (97) and the reverse, while any non-letter must be
        /// equal.
        /// </summary>
        public bool Byte_IgnoreCaseCompare(byte p_Standard, byte p_Comparative)
        {
            if (p_Standard == p_Comparative)
            {
                return true;
            }
            if (p_Comparative > 64 && p_Comparative < 91)
            {
                if (p_Standard == p_Comparative + 32)
                {
                    return true;
                }
                return false;
            }
            if (p_Comparative > 96 && p_Comparative < 123)
            {
                if (p_Standard == p_Comparative - 32)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the other ASCII case of a letter and sets p_Latium true; any other byte comes
        /// back unchanged with p_Latium false. For example, 65 gives 97.
        /// </summary>
        public byte Byte_IsLatium(byte p_Standard, ref bool p_Latium)
        {
            if (p_Standard > 64 && p_Standard < 91)
            {
                p_Latium = true;
                return (byte)(p_Standard + 32);
            }
            if (p_Standard > 96 && p_Standard < 123)
            {
                p_Latium = true;
                return (byte)(p_Standard - 32);
            }
            p_Latium = false;
            return p_Standard;
        }

        #endregion /// <summary> 字符串索引查找区域

        #region /// <summary> 辅助顺序读取器
        /// <summary>
        /// Walks a stream piece by piece between separators, either forward or from the end. Reset
        /// with a stream must come before Read, since _Stream is null until then; _Separator
        /// defaults to CR LF and pieces decode as UTF8.
        /// </summary>
        public class StreamReader
        {
            private Stream _AppStream = new Stream();
            private System.IO.Stream _Stream;
            public System.Text.Encoding _Encoding = System.Text.Encoding.UTF8;
            public byte[] _Separator = new byte[] { 13, 10 };
            public bool _IgnoreCase = false;
            public Stream.Order _ReadOrder = Stream.Order.Ascending;
            
            /// <summary> 范例性的构造函数
            /// 
            /// </summary>
            public StreamReader()
            {
                
            }

            /// <summary>
            /// _LastBin is the next piece's start going forward and the last separator's start
            /// going backward, and -1 once the stream is used up. Going backward, _LastEnd is where
            /// the next piece ends.
            /// </summary>
            private long _LastBin = 0;
            private long _LastEnd = 0;

            public void Reset(Stream.Order p_ReadOrder)
            {
                //按照读取的顺序来
                _ReadOrder = p_ReadOrder;
                // Backward reading begins with both marks at the stream length, so the first piece
                // ends at the last byte.
                if (_ReadOrder == Stream.Order.Descending)
                {
                    _LastEnd = _Stream.Length;
                    _LastBin = _Stream.Length;
                }
                else
                {
                    _LastEnd = 0;
                    _LastBin = 0;
                }
            }
            public void Reset(Order p_ReadOrder, System.IO.Stream p_Stream, byte[] p_Separator)
            {
                _ReadOrder = p_ReadOrder;
                _Stream = p_Stream;
                _Separator = p_Separator;
                // Relies on _Stream being set above, because the one-argument Reset reads its
                // length.
                Reset(p_ReadOrder);
            }

            private long _HopeLength = 0;
            public byte[] _Buffer = new byte[1024 * 4];
            private int _RealLength = 0;

            /// <summary> 从当前位置开始向前,向后或全体都可以
            /// 根据当前位置、读取的方向
            /// 查找下一个分割符的位置，并将上一个分割符跳过，停留在这个待读取数据的开头
            /// </summary>
            public string Read()
            {
                long[] _Section = null;
                if (_ReadOrder == Stream.Order.Descending)
                {
                    _Section = FindPrev();
                }
                else
                {
                    _Section = FindNext();
                }
                // A negative start is the end-of-data signal and becomes null.
                if (_Section[0] < 0)
                {
                    return null;
                }
                // Grows the buffer for pieces longer than its current size; it is never shrunk.
                if (_Section[1] > _Buffer.Length)
                {
                    _Buffer = new byte[_Section[1]];
                }
                // Decodes only the bytes Read actually returned, which can be fewer than asked
                // for.
                _RealLength = _Stream.Read(_Buffer, 0, (int)_Section[1]);
                return _Encoding.GetString(_Buffer, 0, _RealLength);
            }
            public long[] FindPrev()
            {
                // Backward trace on "a\r\nb" with CR LF: the search ending at 3 finds the
                // separator at 1, giving {3,1} "b" with _LastEnd 1. The next search finds none,
                // giving {0,1} "a" with _LastBin -1, and the call after that returns {-1,0}.
                if (_Stream.Length == 0)
                {
                    return new long[]{-1,0};
                }
                if (_LastBin < 0)
                {
                    return new long[] { -1,0 };
                }
                // A separator found at position 0 on the previous call leaves an empty piece
                // before it. That piece is returned as {0,0}, and reading then stops.
                if (_LastBin == 0)
                {
                    _LastBin = -1;
                    _Stream.Position = 0;
                }
                else
                {
                    // Searches backward for a separator ending at or before the byte just before
                    // the last one found.
                    _LastBin = _AppStream.Stream_IndexOf(_Stream, this._Separator, _LastBin - 1, _Stream.Length, _IgnoreCase, true);
                    if (_LastBin == -1)
                    {
                        _Stream.Position = 0;
                    }
                    else
                    {
                        _Stream.Position = _LastBin + _Separator.Length;
                    }
                }
                // The length runs from just past the separator to the previous separator's start;
                // _LastEnd then moves to this separator for the next call.
                _HopeLength = _LastEnd - _Stream.Position;
                _LastEnd = _LastBin;
                return new long[] { _Stream.Position, _HopeLength };
            }
            public long[] FindNext()
            {
                if (_Stream.Length == 0)
                {
                    return new long[] {-1,0};
                }
                if (_LastBin < 0)
                {
                    return new long[] {-1,0};
                }
                long[] _Section = null;
                // Trace on "a\r\nb\r\n": calls give {0,1}, {3,1} and then {6,0}, an empty last
                // piece, because the search from 6 is past the end. After that _LastBin is -1 and
                // Read returns null.
                _LastEnd = _AppStream.Stream_IndexOf(_Stream, _Separator, _LastBin, _Stream.Length, _IgnoreCase, false);
                if (_LastEnd > -1)
                {
                    // The search moved Position, so it is set back to the piece start for Read.
                    _Stream.Position = _LastBin;
                    _Section = new long[] { _LastBin, _LastEnd - _LastBin };
                    _LastBin = _LastEnd + _Separator.Length;
                }
                else
                {
                    _Stream.Position = _LastBin;
                    _Section = new long[] { _LastBin, _Stream.Length - _LastBin };
                    _LastBin = -1;
                }
                return _Section;
            }

        }
        #endregion
        #region /// <summary> 辅助顺序读取器
        /// <summary>
        /// Reads pieces from a private copy of a byte array. Backward reading reverses the copy and
        /// the separator, runs the same forward search, and reverses each piece back. Pieces
        /// therefore come out last first, each in its normal byte order.
        /// </summary>
        public class BufferReader
        {
            private Stream _AppStream = new Stream();
            public System.Text.Encoding _Encoding = System.Text.Encoding.UTF8;
            /// <summary> 范例性的构造函数
            /// 
            /// </summary>
            public BufferReader()
            {
            }

            public byte[] _Separator = new byte[] { 13, 10 };
            /// <summary>
            /// Held reversed while reading Descending; Reset reverses it, and the separator, in
            /// place. Reset with a buffer takes copies, so the caller's arrays stay as they are.
            /// </summary>
            private byte[] _Buffer;//为顺序化时考虑的,即需要从左往右读取时用
            public byte[] _Buffer_Reverse = new byte[1024];//为Buffer反转后的临时区域
            public bool _IgnoreCase = false;
            public Stream.Order _ReadOrder = Stream.Order.Ascending;
            /// <summary>
            /// Records which way _Buffer and _Separator are currently laid out, as distinct from
            /// the requested _ReadOrder.
            /// </summary>
            private Stream.Order _Buffer_Order = Stream.Order.Ascending;

            /// <summary>
            /// Restarts at index 0 of the buffer in its current layout, without reversing anything.
            /// </summary>
            public void Reset()
            {
                _LastEnd = 0;
                _NextBin = 0;
            }
            /// <summary> 从头开始对缓冲区域进行搜索
            /// 
            /// </summary>
            public void Reset(Stream.Order p_ReadOrder)
            {
                // Needs _Buffer already set by the three-argument Reset; with a null buffer
                // Array.Reverse throws.
                _ReadOrder = p_ReadOrder;
                if (p_ReadOrder == Stream.Order.Descending)
                {
                    // _Buffer_Order records the state of the arrays so they are reversed only on a
                    // real change of direction.
                    if (_Buffer_Order == Stream.Order.Ascending)
                    {
                        _Buffer_Order = Stream.Order.Descending;
                        Array.Reverse(_Buffer);
                        Array.Reverse(_Separator);
                    }
                }
                else if (p_ReadOrder == Stream.Order.Ascending)
                {
                    if (_Buffer_Order == Stream.Order.Descending)
                    {
                        _Buffer_Order = Stream.Order.Ascending;
                        Array.Reverse(_Buffer);
                        Array.Reverse(_Separator);
                    }
                }
                Reset();
            }
            /// <summary> 从头开始对给出的缓冲区域进行搜索
            /// 
            /// </summary>
            public void Reset(Stream.Order p_ReadOrder, byte[] p_Buffer, byte[] p_Separator)
            {
                _ReadOrder = p_ReadOrder;
                _Buffer = (byte[])p_Buffer.Clone();
                _Separator = (byte[])p_Separator.Clone();
                _Buffer_Order = p_ReadOrder;
                if (p_ReadOrder == Stream.Order.Descending)
                {
                    // Reverses the copies, so a buffer or separator used again, or by another
                    // reader, is still as the caller wrote it.
                    Array.Reverse(_Buffer);
                    Array.Reverse(_Separator);
                }
                Reset();
            }

            private int _NextBin = 0;
            private int _LastEnd = 0;

            /// <summary> 从当前位置开始向前,向后或全体都可以
            /// 根据当前位置、读取的方向
            /// 查找下一个分割符的位置，并将上一个分割符跳过，停留在这个待读取数据的开头
            /// </summary>
            public string Read()
            {
                int[] _Section = null;
                if (_ReadOrder == Stream.Order.Descending)
                {
                    // Trace: "ab\r\ncd" reversed is "dc\n\rba", with the separator reversed to
                    // "\n\r". The first section {0,2} holds "dc", which is reversed below to "cd",
                    // and the next section gives "ab".
                    _Section = FindNext();
                    if (_Section[0] < 0)
                    {
                        return null;
                    }
                    if (_Buffer_Reverse.Length < _Section[1])
                    {
                        _Buffer_Reverse = new byte[_Section[1]];
                    }
                    Buffer.BlockCopy(_Buffer, _Section[0], _Buffer_Reverse, 0, _Section[1]);
                    // Array.Reverse turns the whole array round, so the piece lands at its tail: 3
                    // bytes in a 1024-byte array end up at 1021 to 1023, which is where GetString
                    // starts.
                    Array.Reverse(_Buffer_Reverse);
                    return _Encoding.GetString(_Buffer_Reverse, _Buffer_Reverse.Length - _Section[1], _Section[1]);
                }
                else
                {
                    _Section = FindNext();
                    if (_Section[0] < 0)
                    {
                        return null;
                    }
                    return _Encoding.GetString(_Buffer, _Section[0], _Section[1]);
                }

            }
            
            public int[] FindNext()
            {
                if (_Buffer.Length == 0)
                {
                    return new int[] { -1, 0 };
                }
                if (_NextBin < 0)
                {
                    return new int[] { -1, 0 };
                }
                // A buffer shorter than the separator cannot hold one, so all of it is returned as
                // the only piece.
                if (_Buffer.Length < _Separator.Length)
                {
                    _NextBin = -1;
                    return new int[] { 0, _Buffer.Length };
                }
                int[] _Section = null;
                // A separator at the very end yields a final empty piece, because the next search
                // starts past the last byte and returns -1.
                _LastEnd = _AppStream.Buffer_IndexOf(_Buffer, _Separator, _NextBin, _Buffer.Length, _IgnoreCase);
                if (_LastEnd > -1)
                {
                    _Section = new int[] { _NextBin, _LastEnd - _NextBin };
                    _NextBin = _LastEnd + _Separator.Length;
                }
                else
                {
                    _Section = new int[] { _NextBin, _Buffer.Length - _NextBin };
                    _NextBin = -1;
                }
                return _Section;
            }

        }
        #endregion

    }
}
