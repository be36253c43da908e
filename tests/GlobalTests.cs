/*
 * Covers the text and byte helpers in System.Global. Text splits, filters and trims strings with
 * optional bracket marks that protect what lies between them. Stream searches and splits byte
 * arrays and streams, in either direction. BufferReader and StreamReader return one piece per Read
 * until they return null. The static Cache and Message, CacheBase, and Timeout are tested with
 * Guid names where state is shared across tests, so runs don't see each other's entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Global;
using Xunit;
using Stream = System.Global.Stream;
using Timeout = System.Global.Timeout;

namespace Systems.Tests
{
    public class GlobalTests
    {
        static byte[] Bytes(string p_Text)
        {
            // ASCII gives one byte per character, so the expected indexes below equal the string
            // positions.
            return Encoding.ASCII.GetBytes(p_Text);
        }

        [Fact]
        public void Text_Cleave_Filter_And_Choose()
        {
            Text _Text = new Text();
            // A trailing separator yields a final empty piece.
            Assert.Equal(new[] { "a", "b", "" }, _Text.Cleave("a,b,", ",", StringComparison.Ordinal));
            // The extra arrays are opening and closing marks. A separator between { and } doesn't
            // split, so b's value keeps its inner CRLF.
            Assert.Equal(new[] { "a=1", "b={x\r\ny}", "c=3" }, _Text.Cleave("a=1\r\nb={x\r\ny}\r\nc=3", "\r\n", StringComparison.Ordinal, new[] { "{" }, new[] { "}" }));
            // Marks may be longer than one character, and the comma inside << >> is kept.
            Assert.Equal(new[] { "<<a,b>>", "c" }, _Text.Cleave("<<a,b>>,c", ",", StringComparison.Ordinal, new[] { "<<" }, new[] { ">>" }));

            // TextAll returns the content of each outermost pair with nested pairs kept whole, so
            // <a<b>> gives a<b> and <c> gives c.
            Assert.Equal(new[] { "a<b>", "c" }, _Text.Filter("x<a<b>>y<c>", "<", ">", StringComparison.Ordinal, Text.Filter_Type.TextAll));
            Assert.Equal("<a<b>>", _Text.ChooseOuter("x<a<b>>y", "<", ">"));
            // ChooseOuter keeps the outer marks and ChooseInner drops them. Both match the nested
            // closer correctly, so "<a<b>>" isn't cut at the first ">".
            Assert.Equal("a<b>", _Text.ChooseInner("x<a<b>>y", "<", ">"));
            Assert.Equal("ab", _Text.RemoveXmlTag_All("<p>a</p><p>b</p>"));
            Assert.Equal("<b>x</b>", _Text.RemoveXmlTag_Outermost("<a><b>x</b></a>"));
            // Text without tags comes back unchanged.
            Assert.Equal("plain text", _Text.RemoveXmlTag_Outermost("plain text"));
            // Trimming left and then right turns "--a1!!" into "a1".
            Assert.Equal("a1", _Text.TrimRight__ToText(_Text.TrimLeft___ToText("--a1!!", true), true));
        }

        [Fact]
        public void Buffer_IndexOf_Finds_The_First_Match_That_Fits()
        {
            Stream _Stream = new Stream();
            // In "aab", the try at 0 fails on the second byte, and the match at 1 must still be
            // found rather than skipped.
            Assert.Equal(1, _Stream.Buffer_IndexOf(Bytes("aab"), Bytes("ab"), 0, 3, false));
            Assert.Equal(0, _Stream.Buffer_IndexOf(Bytes("Hello World, hello world"), Bytes("hello"), 0, 24, true));
            Assert.Equal(0, _Stream.Buffer_IndexOf(Bytes("content-type: a"), Bytes("Content-Type"), 0, 15, true));
            // With the last argument true, case is ignored and "Hello" matches at 0. With false,
            // only the lowercase "hello" at 13 matches.
            Assert.Equal(13, _Stream.Buffer_IndexOf(Bytes("Hello World, hello world"), Bytes("hello"), 0, 24, false));
            // A match that runs past p_Count does not fit.
            Assert.Equal(-1, _Stream.Buffer_IndexOf(Bytes("aaab"), Bytes("ab"), 0, 3, false));
            // In "abaabab", the try at 0 breaks at index 3, and the real match begins at that same
            // index 3. The search must go back to it rather than resume after the failed bytes.
            Assert.Equal(3, _Stream.Buffer_IndexOf(Bytes("abaabab"), Bytes("abab"), 0, 7, false));

            // One pass over a large range with no match returns at once.
            byte[] _Large = new byte[400000];
            DateTime _Begin = DateTime.Now;
            Assert.Equal(-1, _Stream.Buffer_IndexOf(_Large, Bytes("\r\n--x"), 0, _Large.Length, false));
            // The 2-second bound fails the test if the search does heavy rescanning at each
            // position.
            Assert.True((DateTime.Now - _Begin).TotalSeconds < 2);
        }

        [Fact]
        public void Stream_IndexOf_And_Cleave_Both_Ways()
        {
            Stream _Stream = new Stream();
            MemoryStream _Data = new MemoryStream(Bytes("ab\r\ncd\r\nef"));
            // The arguments after the pattern are start, length, ignore case and backward. Read
            // forward from 0, the first CRLF is at 2.
            Assert.Equal(2, _Stream.Stream_IndexOf(_Data, Bytes("\r\n"), 0, _Data.Length, false, false));
            // Read backward from the last byte, the later CRLF is found at 6.
            Assert.Equal(6, _Stream.Stream_IndexOf(_Data, Bytes("\r\n"), _Data.Length - 1, _Data.Length, false, true));
            // Ignoring case, "B\r\nC" matches "b\r\nc" at 1, and +1 turns that into 2.
            Assert.Equal(2, _Stream.Stream_IndexOf(_Data, Bytes("B\r\nC"), 0, _Data.Length, true, false) + 1);

            long[][] _Pieces = _Stream.Stream_Cleave(_Data, Bytes("\r\n"), false);
            // Each piece is {offset, length}: ab is {0,2} and ef is {8,2}.
            Assert.Equal(new[] { 0L, 2L }, _Pieces[0]);
            Assert.Equal(new[] { 8L, 2L }, _Pieces[2]);
            int[][] _Parts = _Stream.Buffer_Cleave(Bytes("a--b--"), Bytes("--"), false);
            Assert.Equal(3, _Parts.Length);
            Assert.Equal(new[] { 3, 1 }, _Parts[1]);
            // The trailing "--" in "a--b--" adds an empty piece {6,0}, so there are three pieces,
            // with b at {3,1}.
            Assert.Equal(new[] { 6, 0 }, _Parts[2]);
        }

        static List<string> ReadAll(Func<string> p_Read)
        {
            List<string> _Lines = new List<string>();
            // Reads until Read returns null, so this collects every piece in the order the reader
            // yields them.
            for (string _Line = p_Read(); _Line != null; _Line = p_Read()) { _Lines.Add(_Line); }
            return _Lines;
        }

        [Fact]
        public void Readers_Read_Both_Ways()
        {
            Stream.BufferReader _BufferReader = new Stream.BufferReader();
            _BufferReader.Reset(Stream.Order.Ascending, Bytes("a,b,,"), Bytes(","));
            // Both trailing commas close a piece, so "a,b,," gives four items, the last two empty.
            Assert.Equal(new[] { "a", "b", "", "" }, ReadAll(_BufferReader.Read));
            _BufferReader.Reset(Stream.Order.Descending, Bytes("one,two,three"), Bytes(","));
            Assert.Equal(new[] { "three", "two", "one" }, ReadAll(_BufferReader.Read));
            // A Reset with only an order reuses the last buffer and separator and starts reading
            // again.
            _BufferReader.Reset(Stream.Order.Ascending);
            Assert.Equal(new[] { "one", "two", "three" }, ReadAll(_BufferReader.Read));

            // A new buffer read forwards after a backward one, and arrays used again or by a
            // second reader, are read as written.
            byte[] _Buffer = Bytes("x;-y"), _Separator = Bytes(";-");
            _BufferReader.Reset(Stream.Order.Ascending, _Buffer, _Separator);
            _BufferReader.Reset(Stream.Order.Descending);
            // Two Resets in a row with no reads between them: the order-only descending Reset must
            // still use x;-y.
            Assert.Equal(new[] { "y", "x" }, ReadAll(_BufferReader.Read));
            Stream.BufferReader _Second = new Stream.BufferReader();
            _Second.Reset(Stream.Order.Descending, _Buffer, _Separator);
            Assert.Equal(new[] { "y", "x" }, ReadAll(_Second.Read));
            // A second reader over the same arrays reads them the same way, and _Buffer still
            // holds its original bytes afterwards.
            Assert.Equal(Bytes("x;-y"), _Buffer);
            _BufferReader.Reset(Stream.Order.Descending, Bytes("p//q"), Bytes("//"));
            _BufferReader.Reset(Stream.Order.Ascending, Bytes("m//n"), Bytes("//"));
            _BufferReader.Reset(Stream.Order.Descending);
            // The ascending Reset with m//n replaces p//q, so the order-only Reset that follows
            // reads m//n backward.
            Assert.Equal(new[] { "n", "m" }, ReadAll(_BufferReader.Read));

            Stream.StreamReader _StreamReader = new Stream.StreamReader();
            _StreamReader.Reset(Stream.Order.Descending, new MemoryStream(Bytes("l1\r\nl2\r\nl3")), Bytes("\r\n"));
            // StreamReader follows the same order rules over a stream, reading backward from its
            // end.
            Assert.Equal(new[] { "l3", "l2", "l1" }, ReadAll(_StreamReader.Read));
            _StreamReader.Reset(Stream.Order.Ascending);
            Assert.Equal(new[] { "l1", "l2", "l3" }, ReadAll(_StreamReader.Read));
        }

        [Fact]
        public void Cache_And_Directory_Operate_On_A_Tree()
        {
            Cache.Add("k", 1);
            Assert.True(Cache.ContainsKey("k"));
            // Cache is static, so the value added under "k" is visible through the class itself.
            Assert.Equal(1, Cache.Get("k"));
            Cache.Remove("k");
            // A removed key reads as null.
            Assert.Null(Cache.Get("k"));

            string _Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string _Source = Path.Combine(_Root, "a");
            Directory.CreateDirectory(Path.Combine(_Source, "sub"));
            File.WriteAllText(Path.Combine(_Source, "f.txt"), "1");
            File.WriteAllText(Path.Combine(_Source, "sub", "g.txt"), "2");

            string _Copy = Path.Combine(_Root, "b");
            // Copy recurses into sub and leaves the source in place.
            Cache.Directory_Operate(_Source, _Copy, Cache.Directory_Operate_Type.Copy);
            Assert.Equal("2", File.ReadAllText(Path.Combine(_Copy, "sub", "g.txt")));
            Assert.True(File.Exists(Path.Combine(_Source, "f.txt")));

            string _Moved = Path.Combine(_Root, "c");
            Cache.Directory_Operate(_Copy, _Moved, Cache.Directory_Operate_Type.Move);
            Assert.Equal("1", File.ReadAllText(Path.Combine(_Moved, "f.txt")));
            // Move leaves no source folder behind.
            Assert.False(Directory.Exists(_Copy));

            // Drop takes no target and deletes the folder.
            Cache.Directory_Operate(_Moved, null, Cache.Directory_Operate_Type.Drop);
            Assert.False(Directory.Exists(_Moved));
            // This removes the root along with the untouched folder a.
            Directory.Delete(_Root, true);
        }

        [Fact]
        public void CacheBase_StreamSaveAs_Copies_In_Blocks()
        {
            string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            CacheBase _Cache = new CacheBase(_Folder);
            // Blocks are 1000 bytes, so 2500 bytes are read as 1000, 1000 and then the remaining
            // 500.
            _Cache.Cache_Size________________ = 1000;
            List<int> _Blocks = new List<int>();
            // Event_OnReadBlock is called once per block with its length, which gives the block
            // trace asserted below.
            _Cache.Event_OnReadBlock = (p_Length, p_Target) => _Blocks.Add(p_Length);

            System.IO.Stream _File = _Cache.CreateStream(CacheBase.Cache_Type.File);
            // Only 2500 of the 3000 source bytes are copied, and the number copied is returned.
            Assert.Equal(2500, _Cache.StreamSaveAs(new MemoryStream(new byte[3000]), _File, 2500, true, 0));
            Assert.Equal(new[] { 1000, 1000, 500 }, _Blocks);
            Assert.Equal(2500, _File.Length);

            // With no length the copy runs until the source is dry.
            Assert.Equal(3000, _Cache.StreamSaveAs(new MemoryStream(new byte[3000]), new MemoryStream(), 0, false, 0));

            _Cache.CloseStream(_File);
            // Closing a File-type stream is expected to delete its backing file, whose path
            // FileCache__Last_File______ holds.
            Assert.False(File.Exists(_Cache.FileCache__Last_File______));
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void Message_Subscribe_Broadcast_Break_Dequeue()
        {
            List<string> _Calls = new List<string>();
            Message.MessageHandler _A = (ref bool Break, string Key, object Value, object Parameter, object UserState) => { _Calls.Add("a:" + Value); return "ra"; };
            Message.MessageHandler _B = (ref bool Break, string Key, object Value, object Parameter, object UserState) => { _Calls.Add("b:" + Value); Break = true; return "rb"; };
            Message.MessageHandler _C = (ref bool Break, string Key, object Value, object Parameter, object UserState) => { _Calls.Add("c:" + Value); return "rc"; };
            // Message is static and shared across the process, so Guid keys keep other tests'
            // subscriptions out of these broadcasts.
            string _News = Guid.NewGuid().ToString(), _Sport = Guid.NewGuid().ToString(), _Weather = Guid.NewGuid().ToString();

            // The result is the number of keys subscribed in this call.
            Assert.Equal(2, Message.Subscribe_Enqueue(_A, new[] { _News, _Sport }));
            Assert.Equal(1, Message.Subscribe_Enqueue(_A, new[] { _Weather }));
            Message.Subscribe_Enqueue(_B, new[] { _Sport });
            Message.Subscribe_Enqueue(_C, new[] { _Sport });

            // a runs once, b breaks, c is never reached.
            Dictionary<object, object> _Result = Message.Broadcast(_Sport, 1, null, null);
            // Handlers run in the order they subscribed. Setting Break in b stops the broadcast
            // before c.
            Assert.Equal(new[] { "a:1", "b:1" }, _Calls);
            // The result maps each handler that ran to its return value, keyed by the delegate.
            Assert.Equal("ra", _Result[_A]);
            // A key with no subscribers gives null rather than an empty dictionary.
            Assert.Null(Message.Broadcast(Guid.NewGuid().ToString(), 0, null, null));

            // a leaves "weather" only and still gets "sport" and "news".
            Message.Subscribe_Dequeue(_A, new[] { _Weather });
            _Calls.Clear();
            Message.Broadcast(_News, 2, null, null);
            Message.Broadcast(_Sport, 3, null, null);
            // News reaches a alone, and sport still stops at b.
            Assert.Equal(new[] { "a:2", "a:3", "b:3" }, _Calls);

            Message.Subscribe_Dequeue(_A, new[] { _News, _Sport });
            Message.Subscribe_Dequeue(_B, new[] { _Sport });
            _Calls.Clear();
            Message.Broadcast(_Sport, 4, null, null);
            // With a and b gone from sport, only c remains.
            Assert.Equal(new[] { "c:4" }, _Calls);
            // Without this, c would stay in the shared static table after the test.
            Message.Subscribe_Dequeue(_C, new[] { _Sport });
        }

        [Fact]
        public void Timeout_Returns_Each_Waits_Own_Report()
        {
            Timeout _Timeout = new Timeout();
            new Thread(() => { Thread.Sleep(100); _Timeout.Timeout___Report_____State(true); }).Start();
            // The report arrives from another thread after 100 ms, well within the 5000 ms wait.
            Assert.True(_Timeout.Timeout___Watching___Synch(5000, false));

            // An earlier success is not kept: with no report the wait lasts to the timeout.
            DateTime _Begin = DateTime.Now;
            Assert.False(_Timeout.Timeout___Watching___Synch(200, false));
            // The 150 ms lower bound leaves room for timer coarseness around the 200 ms limit.
            Assert.True((DateTime.Now - _Begin).TotalMilliseconds >= 150);

            // The timed-out wait's own report comes late and is dropped; the next wait gets its
            // own report, even one made before it begins.
            _Timeout.Timeout___Report_____State(false);
            _Timeout.Timeout___Report_____State(true);
            // The true report comes before this wait starts and is still returned to it.
            Assert.True(_Timeout.Timeout___Watching___Synch(5000, false));
        }
    }
}
