/*
 * Builds and parses multipart/form-data bodies. FormDataEncode writes each part dictionary, with
 * keys "name", "entity" and optional "filename", as a boundary line, a Content-Disposition header,
 * a blank line and the content, then writes the closing boundary; FormDataBuffer copies that
 * stream into an array. FormDataDecode splits a body on the boundary bytes, then each piece on the
 * first blank line. It turns the first header line into a dictionary and the content into a string
 * or, for file parts, a memory stream. The shared KeyValue instance supplies the text encoding for
 * both directions.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace System.Code {
	/// <summary>表单:仅采用POST方式 参考HTTP协议</summary>
	public class FormData : System.Global.CacheBase {
		/// <summary>参考 new line</summary>
		public string _New_Line = "\r\n";

		private System.Global.Text _Text = new System.Global.Text();

		private System.Global.Stream _Stream = new System.Global.Stream();

		/// <summary>
		/// Owns the Encoding used for headers, text entities and boundary bytes; the Encoding
		/// property reads and writes through it.
		/// </summary>
		private System.Code.KeyValue _KeyValue = new System.Code.KeyValue();

		///<summary>数据字符编码</summary>
		public Encoding Encoding { set { this._KeyValue.Encoding = value; } get { return this._KeyValue.Encoding; } }

		///<summary>生成1个表单类</summary>
		public FormData() { }

		///<summary>生成1个表单类</summary>
		public FormData(Encoding p_Encoding) { this._KeyValue.Encoding = p_Encoding; }

		///<summary>构建1个表单</summary>
		public byte[] FormDataBuffer(string p_Boundary, Dictionary<string, object>[] p_Part) {
			Stream _Stream = this.FormDataEncode(p_Boundary, p_Part);
			// No parts: an empty body.
			if (_Stream == null) return new byte[0];
			_Stream.Position = 0;
			byte[] buffer = new byte[_Stream.Length];
			_Stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		///<summary>构建1个表单</summary>
		public Stream FormDataEncode(string p_Boundary, Dictionary<string, object>[] p_Part) {
			// Gives null rather than an empty stream, so not even a closing boundary is produced.
			if (p_Part == null || p_Part.Length == 0) return null;

			byte[] newLine = Encoding.ASCII.GetBytes(this._New_Line);

			string Name_Key = "name", Entity_Key = "entity", FileName_Key = "filename";

			Stream Stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);

			string Datum = ""; byte[] Buffer = null;

			string Name = ""; string FileName = "";

			for (int i = 0; i < p_Part.Length; i++)
				if (p_Part[i] != null) {
					// One bad part aborts the whole encode, even after earlier parts were written.
					if (!p_Part[i].ContainsKey(Name_Key) || p_Part[i][Name_Key] == null || !p_Part[i].ContainsKey(Entity_Key) || p_Part[i][Entity_Key] == null) throw new Exception("每一个Part必须包含\"name\"键和\"entity\"键\r\n如果这个Part是文件,那么还必须包含\"filename\"键\r\n键名必须小写");

					Name = p_Part[i][Name_Key].ToString();

					if (p_Part[i].ContainsKey(FileName_Key) && p_Part[i][FileName_Key] != null) FileName = p_Part[i][FileName_Key].ToString(); else FileName = "";

					Datum = "--" + p_Boundary + this._New_Line;

					// An absent, null or empty filename makes a plain field; any other value adds
					// the filename attribute and a fixed octet-stream Content-Type.
					if (FileName != "") {
						Datum += "Content-Disposition: form-data; name=\"" + Name + "\"; filename=\"" + FileName + "\"" + this._New_Line;
						Datum += "Content-Type: application/octet-stream" + this._New_Line;
					}
					else {
						Datum += "Content-Disposition: form-data; name=\"" + Name + "\"" + this._New_Line;
					}

					Buffer = this._KeyValue.Encoding.GetBytes(Datum);
					Stream.Write(Buffer, 0, Buffer.Length);

					// This CRLF after the header's own line end forms the blank line that ends the
					// part's headers.
					Stream.Write(newLine, 0, newLine.Length);

					// byte[] entities are written as they are; any other value goes through
					// ToString and the current encoding.
					if (p_Part[i][Entity_Key] is byte[]) Buffer = p_Part[i][Entity_Key] as byte[];
					else Buffer = this._KeyValue.Encoding.GetBytes(p_Part[i][Entity_Key].ToString());
					Stream.Write(Buffer, 0, Buffer.Length);

					// The decoder strips exactly this trailing line end from each part's content.
					Stream.Write(newLine, 0, newLine.Length);
				}

			Datum = "--" + p_Boundary + "--" + this._New_Line;
			Buffer = this._KeyValue.Encoding.GetBytes(Datum);
			Stream.Write(Buffer, 0, Buffer.Length);

			// Left positioned after its last write; FormDataBuffer rewinds it before reading.
			return Stream;
		}

		///<summary>从缓冲流 解码到 表单</summary>
		public Dictionary<string, object>[] FormDataDecode(byte[] p_Buffer, string p_Boundary) {
			List<Dictionary<string, Object>> Items = new List<Dictionary<string, Object>>(9);

			// new byte[] { 0x0d, 0x0a, 0x0d, 0x0a }=new byte[] { 13, 10, 13, 10 }=="\r\n\r\n"

			byte[] headEnd = new byte[] { 13, 10, 13, 10 };

			byte[] boundaryText = this._KeyValue.Encoding.GetBytes("--" + p_Boundary);

			// Each entry is an offset and length pair into p_Buffer, as the BlockCopy below uses
			// it.
			int[][] parts = _Stream.Buffer_Cleave(p_Buffer, boundaryText, false);

			byte[] Buffer = null;

			int[][] sections = null;

			string head = "";

			int len = 0;

			Dictionary<string, Object> Part = null;

			Stream _stream = null;

			//跳过第1个和最后1个

			for (int last_Part = parts.Length - 1, i_Part = 1; i_Part < last_Part; i_Part++) {
				// Only the pieces strictly between the first and the last are parsed; with 4
				// pieces, indexes 1 and 2.
				Buffer = new byte[parts[i_Part][1]];

				System.Buffer.BlockCopy(p_Buffer, parts[i_Part][0], Buffer, 0, parts[i_Part][1]);

				// Content is taken from sections[1][0] to the end of the piece, so later CRLFCRLF
				// matches inside the content do not cut it short.
				sections = this._Stream.Buffer_Cleave(Buffer, headEnd, false);

				// (int[][])sections 碎片
				// (int[][])sections[0] 属性 分割
				// (int[][])sections[1] 属性值 开头: the content runs from there to the end, less the trailing CRLF

				head = this._KeyValue.Encoding.GetString(Buffer, sections[0][0], sections[0][1]);

				// Trimming drops the line end after the boundary, so the first remaining line is
				// the Content-Disposition header.
				head = head.Trim();

				// head={"Content-Disposition: form-data; name=\"file1\"";

				string[] headLines = this._Text.Cleave(head, this._New_Line, StringComparison.OrdinalIgnoreCase, head.Length);
				head = headLines[0];

				// head= Content-Disposition: form-data; name="file1"
				// head= Content-Disposition: form-data; name="file1"; filename="data.dat"

				Part = this._KeyValue.KeyValue_Decode(head, "=", ";", true);
				// Added before its entity is set; the dictionary is held by reference, so later
				// writes still appear in Items.
				Items.Add(Part);

				// A part's own Content-Type line, as a file part has, is kept under "content-type".
				for (int i_Line = 1; i_Line < headLines.Length; i_Line++)
					if (headLines[i_Line].StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)) Part["content-type"] = headLines[i_Line].Substring("Content-Type:".Length).Trim();

				// 参考 new line
				len = (Buffer.Length - sections[1][0] - this._New_Line.Length);
				// Example: a 40-byte piece whose content starts at 30 gives 40 - 30 - 2 = 8
				// content bytes; a piece too short for the trailing line end yields 0 rather than
				// a negative count.
				if (len < 0) len = 0;

				// 判断是否为文件
				if (Part.ContainsKey("filename")) {
					// Any part whose decoded header has a "filename" key gets its content as a
					// rewound memory stream; other parts get a string.
					_stream = CreateStream(System.Global.CacheBase.Cache_Type.Memory);

					_stream.Write(Buffer, sections[1][0], len);
					_stream.Position = 0;
					Part["entity"] = _stream;
				}
				else {
					Part["entity"] = this._KeyValue.Encoding.GetString(Buffer, sections[1][0], len);
				}
			} //End For

			// An empty array results when the body holds no pieces between the outer ones.
			return Items.ToArray();
		}
	}
}
