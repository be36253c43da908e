/*
 * Holds one uploaded file: its name, content type and data stream, all set together by SetAugrment
 * after construction. SaveAs rewinds the stream and hands it to the inherited StreamSaveAs with a
 * newly created file. InputStreamClose and the finalizer both pass the stream to CloseStream.
 */
using System;
using System.IO;


namespace System.Http
{
    /* 类型 - Type   【File上传】单个上传文件
     */
    public sealed class HttpFile : Global.CacheBase
    {
        private string _ContentType = "";

        public string ContentType
        {
            get { return _ContentType; }
        }

        private string _FileName = "";

        public string FileName
        {
            get { return _FileName; }
        }

        ~HttpFile()
        {
            CloseStream(_InputStream);
        }

        private Stream _InputStream;
        #region properties
        #region Special
        public Stream InputStream { get { return _InputStream; } }
        #endregion
        #endregion

        public void InputStreamClose()
        {
            CloseStream(_InputStream);
        }
        public void SaveAs(string filename)
        {
            // Setting Position requires a seekable stream, and it undoes any earlier reads before
            // the copy.
            _InputStream.Position = 0;
            // File.Create overwrites an existing file at that path.
            using (Stream _FileStream = File.Create(filename))
            {
                StreamSaveAs(_InputStream, _FileStream, 0, false, 0);
            }
        }
        public void SetAugrment(string p_FileName, Stream p_InputStream, string p_ContentType = "")
        {
            _FileName = p_FileName;
            _InputStream = p_InputStream;
            _ContentType = p_ContentType;
        }
    }
}
