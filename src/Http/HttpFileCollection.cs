/*
 * A name-keyed list of uploaded HttpFile objects, built on NameObjectCollectionBase. Entries are
 * added only through AddFile, and the indexers and Get overloads read them back by position or
 * name.
 */
using System;
using System.Collections.Specialized;

namespace System.Http
{
    /* 类型 - Type   【File上传】所有文件的集合，对应String集合的NameValueCollection
     */
    public sealed class HttpFileCollection : NameObjectCollectionBase
    {
        #region properties
        #region Special operator
        public string[] AllKeys { get { return base.BaseGetAllKeys(); } }
        public HttpFile this[int index] { get { return base.BaseGet(index) as HttpFile; } }
        /// <summary>
        /// A missing name yields null. When the same name was added twice, BaseGet returns the
        /// first entry with that name.
        /// </summary>
        public HttpFile this[string name] { get { return base.BaseGet(name) as HttpFile; } }
        #endregion
        #endregion

        #region 公用 - Methods

        public HttpFile Get(int index)
        {
            return base.BaseGet(index) as HttpFile;
        }

        public HttpFile Get(string name)
        {
            return base.BaseGet(name) as HttpFile;
        }

        public string GetKey(int index)
        {
            return base.BaseGetKey(index);
        }

        public void AddFile(string name, HttpFile value)
        {
            // BaseAdd appends even when the name already exists, so several files can share one
            // form field name.
            base.BaseAdd(name, value);
        }
        #endregion
    }
}
