/*
 * Checks two paths end to end. Data compressed with GZip must come back byte for byte, and an
 * HttpClient GET against a TestServer must return the page its handler builds from the query
 * string.
 */
using System;
using System.IO;
using System.Text;
using System.Code;
using System.Http;
using Xunit;

namespace Systems.Tests
{
    public class BuildTests
    {
        [Fact]
        public void Compression_GZip_RoundTrip()
        {
            Compression _Compression = new Compression();
            byte[] _Data = Encoding.UTF8.GetBytes("hello hello hello hello");
            Stream _Packed = _Compression.GZip_InCompress(new MemoryStream(_Data));
            Stream _Unpacked = _Compression.GZip_DeCompress(_Packed);
            // The unpacked stream is cast to MemoryStream, so ToArray gives exactly the
            // decompressed bytes.
            Assert.Equal(_Data, ((MemoryStream)_Unpacked).ToArray());
        }

        [Fact]
        public void HttpClient_Gets_A_Page_From_Listener()
        {
            using (TestServer _Server = new TestServer(p_Context =>
            {
                TestServer.Answer(p_Context, "hello " + (p_Context.Entity as HttpRequest).QueryString["name"]);
                return null;
            }))
            {
                HttpClient _Client = new HttpClient();
                Stream _Body = _Client.Http_Get(1, 5000, 5000, 5000, _Server.Uri("/?name=world"));
                // The status code is read back as the string "200", stored in the header object
                // under http__code.
                Assert.Equal("200", _Client.Response_Header_Object["http__code"]);
                Assert.Equal("hello world", new StreamReader(_Body).ReadToEnd());
            }
        }
    }
}
