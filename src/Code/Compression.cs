/*
 * Compresses or decompresses a whole stream with the GZip or Deflate codecs of
 * System.IO.Compression, writing the result into a new memory-kind stream obtained from the cache
 * base. Each method wraps one side in a codec stream and copies through StreamSaveAs. It then
 * disposes the codec to finish it and rewinds the output for the caller.
 */
using System;

namespace System.Code {
	/// <summary>压缩与解压缩类</summary>
	public class Compression : System.Global.CacheBase {
		///<summary>使用Gzip方式压缩</summary>
		public System.IO.Stream GZip_InCompress(System.IO.Stream p_Input_Stream) {
			System.IO.Stream Output_Stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);
			// Passing true for leaveOpen lets disposal flush the final GZip block and footer while
			// Output_Stream stays open; the using block must end before the rewind or the
			// compressed data would be incomplete.
			using (System.IO.Compression.GZipStream GZ = new System.IO.Compression.GZipStream(Output_Stream, System.IO.Compression.CompressionMode.Compress, true)) {
				this.StreamSaveAs(p_Input_Stream, GZ, 0, false, 0);
			}
			// Rewound so the caller reads the result from its first byte.
			Output_Stream.Position = 0;
			return Output_Stream;
		}

		///<summary>使用Gz解压</summary>
		public System.IO.Stream GZip_DeCompress(System.IO.Stream p_Input_Stream) {
			System.IO.Stream Output_Stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);
			// leaveOpen true keeps the caller's input stream open after the decompressor is
			// disposed.
			using (System.IO.Compression.GZipStream GZ = new System.IO.Compression.GZipStream(p_Input_Stream, System.IO.Compression.CompressionMode.Decompress, true)) {
				this.StreamSaveAs(GZ, Output_Stream, 0, false, 0);
			}
			Output_Stream.Position = 0;
			return Output_Stream;
		}

		///<summary>使用Deflate方式压缩</summary>
		public System.IO.Stream Deflate_InCompress(System.IO.Stream p_Input_Stream) {
			System.IO.Stream Output_Stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);
			// Same pattern as the GZip writer: the Deflate stream must be disposed before
			// Output_Stream is rewound and returned.
			using (System.IO.Compression.DeflateStream ZIP = new System.IO.Compression.DeflateStream(Output_Stream, System.IO.Compression.CompressionMode.Compress, true)) {
				this.StreamSaveAs(p_Input_Stream, ZIP, 0, false, 0);
			}
			Output_Stream.Position = 0;
			return Output_Stream;
		}

		///<summary>使用Deflate解压</summary>
		public System.IO.Stream Deflate_DeCompress(System.IO.Stream p_Input_Stream) {
			System.IO.Stream Output_Stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);
			// The caller's input stream stays open afterwards because leaveOpen is true.
			using (System.IO.Compression.DeflateStream ZIP = new System.IO.Compression.DeflateStream(p_Input_Stream, System.IO.Compression.CompressionMode.Decompress, true)) {
				this.StreamSaveAs(ZIP, Output_Stream, 0, false, 0);
			}
			Output_Stream.Position = 0;
			return Output_Stream;
		}
	}
}
