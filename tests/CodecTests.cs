/*
 * Exercises the codec classes in System.Code. KeyValue turns key/value text and JSON into
 * dictionaries and back, and it also does URL escaping. KeyValueConfig reads, rewrites and deletes
 * keys in a config file on disk. FormData builds and splits multipart bodies, and Compression
 * round-trips Deflate data. Each assertion pins down a shape the callers depend on, such as
 * repeated keys becoming arrays and numbers decoding as decimal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Code;
using Xunit;

namespace Systems.Tests
{
    public class CodecTests
    {
        [Fact]
        public void KeyValue_Text_Keeps_Repeated_Keys_Apart()
        {
            KeyValue _KeyValue = new KeyValue();
            // A key seen twice becomes an array of its string values, in order. A lone numeric
            // value comes back as a decimal, so b is 3m rather than "3".
            Dictionary<string, object> _Amp = _KeyValue.KeyValue_Decode("a=1&a=2&b=3", "=", "&", false);
            Assert.Equal(new[] { "1", "2" }, _Amp["a"]);
            Assert.Equal(3m, _Amp["b"]);
            // A newline works as the pair separator in the same way as "&".
            Assert.Equal(new[] { "x", "y" }, _KeyValue.KeyValue_Decode("a=x\na=y", "=", "\n", false)["a"]);

            string _Text = _KeyValue.KeyValue_Encode(_KeyValue.KeyValue_Decode("c=x&c=y&d=z", "=", "&", false), "=", "&");
            // Encoding writes the array back as one c= pair per item, in order, so the decoded
            // text round-trips exactly.
            Assert.Equal("c=x&c=y&d=z", _Text);

            // A "null" item stays null, in both decode forms.
            Assert.Equal(new[] { "1", null }, _KeyValue.KeyValue_Decode("a=1&a=null&b=3", "=", "&", false)["a"]);
            // This overload fills a dictionary the caller supplies instead of returning a new one,
            // and it must treat "null" the same way.
            Dictionary<string, object> _Filled = new Dictionary<string, object>();
            _KeyValue.KeyValue_Decode("a=1&a=null", _Filled, "=", "&", false);
            Assert.Equal(new[] { "1", null }, _Filled["a"]);

            // An int array is also written as one pair per element, giving n=1&n=2.
            Assert.Equal("n=1&n=2", _KeyValue.KeyValue_Encode(new Dictionary<string, object> { { "n", new[] { 1, 2 } } }, "=", "&"));
        }

        [Fact]
        public void Json_RoundTrip_With_Nested_Array()
        {
            KeyValue _KeyValue = new KeyValue();
            // The tree covers every value kind the encoder must handle: string, int, bool, null,
            // array and nested dictionary.
            Dictionary<string, object> _Tree = new Dictionary<string, object>
            {
                { "name", "box" }, { "size", 12 }, { "open", true }, { "none", null },
                { "tags", new object[] { "a", "b" } },
                { "child", new Dictionary<string, object> { { "x", 1 } } },
            };
            // A null format and a tab format must both decode to the same values, so compact and
            // formatted output stay compatible.
            foreach (string _Format in new[] { null, "\t" })
            {
                Dictionary<string, object> _Back = _KeyValue.Json_Decode(_KeyValue.Json_Encode(_Tree, false, _Format));
                Assert.Equal("box", _Back["name"]);
                // Numbers come back as decimal, so the int 12 is expected as 12m.
                Assert.Equal(12m, _Back["size"]);
                Assert.Equal(true, _Back["open"]);
                Assert.Null(_Back["none"]);
                Assert.Equal(new object[] { "a", "b" }, _Back["tags"]);
                Assert.Equal(1m, (_Back["child"] as Dictionary<string, object>)["x"]);
            }

            // A nested array is kept whole, as its raw text.
            Assert.Equal(new object[] { "[1,2]", "[3,4]" }, _KeyValue.Json_Decode("{\"m\":[[1,2],[3,4]]}")["m"]);

            // Text that only begins with a bracket is plain text, and the keys after it are kept.
            Dictionary<string, object> _Bracket = _KeyValue.Json_Decode("{\"a\":\"[x\",\"b\":2}");
            // Here "[x" is a quoted string. It must not be read as an array, and b after it must
            // still decode to 2m.
            Assert.Equal("[x", _Bracket["a"]);
            Assert.Equal(2m, _Bracket["b"]);

            // An array value is joined with the separator given, so [1,2] becomes "1\t2" in the
            // NameValueCollection.
            Assert.Equal("1\t2", _KeyValue.Convert____Dictionary_To_NameValueCollection(_KeyValue.Json_Decode("{\"a\":[1,2]}"), "\t")["a"]);
        }

        [Fact]
        public void Url_Encode_And_Decode()
        {
            KeyValue _KeyValue = new KeyValue();
            StringBuilder _Upper = new StringBuilder();
            _KeyValue.UrlEncode("中a", _Upper, Encoding.UTF8);
            StringBuilder _Lower = new StringBuilder();
            _KeyValue.UrlEncode_Other("中a", _Lower, Encoding.UTF8);
            // UrlEncode writes uppercase hex and UrlEncode_Other writes lowercase hex. Both escape
            // every byte, including the ASCII a as %61 and each of the three UTF-8 bytes of the
            // CJK character.
            Assert.Equal("%E4%B8%AD%61", _Upper.ToString());
            Assert.Equal("%e4%b8%ad%61", _Lower.ToString());
            // Decoding accepts escaped and plain characters mixed, and %20 becomes a space.
            Assert.Equal("中a b", _KeyValue.UrlDecode("%E4%B8%ADa%20b", Encoding.UTF8));
        }

        [Fact]
        public void KeyValueConfig_Selects_Updates_And_Deletes_In_A_File()
        {
            // The Guid folder is never created by the test, so the first UpdateForFile has to
            // create both the folder and the file.
            string _File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "app.conf");
            KeyValueConfig _Config = new KeyValueConfig();
            // The result is the number of lines written: 1 for port and 2 for the two-value
            // mirror. Text after "#" is a comment, so port reads back as just 8080.
            Assert.Equal(1, _Config.UpdateForFile(_File, "port", new[] { "8080#http port" }, "#"));
            Assert.Equal(2, _Config.UpdateForFile(_File, "mirror", new[] { "m1", "m2" }, "#"));
            // Lines appended by hand with CRLF endings must be read just like the lines the class
            // wrote.
            File.AppendAllText(_File, "\r\nname=demo\r\nretry=3\r\n");

            Assert.Equal(new[] { "8080" }, _Config.SelectForFile(_File, "port", "#"));
            Assert.Equal(new[] { "m1", "m2" }, _Config.SelectForFile(_File, "mirror", "#"));
            Assert.Equal(new[] { "demo" }, _Config.SelectForFile(_File, "name", "#"));
            Assert.Equal(new[] { "3" }, _Config.SelectForFile(_File, "retry", "#"));

            // A rewrite keeps both lines of the array key.
            _Config.UpdateForFile(_File, "name", new[] { "other" }, "#");
            // Rewriting name must leave both of mirror's lines in place.
            Assert.Equal(new[] { "m1", "m2" }, _Config.SelectForFile(_File, "mirror", "#"));
            Assert.Equal(new[] { "other" }, _Config.SelectForFile(_File, "name", "#"));

            _Config.DeleteForFile(_File, "mirror");
            // Once deleted, a key selects as null rather than as an empty array, and the other
            // keys are untouched.
            Assert.Null(_Config.SelectForFile(_File, "mirror", "#"));
            Assert.Equal(new[] { "8080" }, _Config.SelectForFile(_File, "port", "#"));
            // Deleting the folder recursively removes the config file with it.
            Directory.Delete(Path.GetDirectoryName(_File), true);
        }

        [Fact]
        public void FormData_Encode_Then_Decode()
        {
            FormData _FormData = new FormData();
            // The file bytes contain CR LF CR LF and 255, and the field text contains a blank
            // line. A part's body must therefore end only at the boundary XyZ, not at an inner
            // blank line.
            byte[] _File = { 0, 13, 10, 13, 10, 255 };
            byte[] _Body = _FormData.FormDataBuffer("XyZ", new[]
            {
                new Dictionary<string, object> { { "name", "field1" }, { "entity", "a\r\n\r\nb" } },
                new Dictionary<string, object> { { "name", "upload" }, { "filename", "f.bin" }, { "entity", _File } },
            });
            Dictionary<string, object>[] _Parts = _FormData.FormDataDecode(_Body, "XyZ");
            Assert.Equal(2, _Parts.Length);
            Assert.Equal("field1", _Parts[0]["name"]);
            Assert.Equal("a\r\n\r\nb", _Parts[0]["entity"]);
            Assert.Equal("f.bin", _Parts[1]["filename"]);
            // A part that has a filename comes back as a MemoryStream, while a plain field comes
            // back as a string.
            Assert.Equal(_File, ((MemoryStream)_Parts[1]["entity"]).ToArray());
        }

        [Fact]
        public void Compression_Deflate_RoundTrip()
        {
            Compression _Compression = new Compression();
            byte[] _Data = new byte[200000];
            // The seed 1 gives the same 200000 bytes on every run. Random data hardly compresses,
            // so the packed stream is nearly as large as the input.
            new Random(1).NextBytes(_Data);
            Stream _Unpacked = _Compression.Deflate_DeCompress(_Compression.Deflate_InCompress(new MemoryStream(_Data)));
            Assert.Equal(_Data, ((MemoryStream)_Unpacked).ToArray());
        }
    }
}
