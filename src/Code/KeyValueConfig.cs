using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;

namespace System.Code
{
    /// <summary>
    /// Reads, updates and deletes key=value entries in text or files through the KeyValue helper,
    /// with one entry per line when file methods are used.
    /// </summary>
    public class KeyValueConfig
    {
        public KeyValue _KeyValue = new KeyValue();

        public KeyValueConfig()
            : this(Encoding.UTF8)
        {
        }

        /// <summary>
        /// The encoding given here is the one every file read and write in this class uses, so a
        /// file must be read back with the same encoding it was written in.
        /// </summary>
        public KeyValueConfig(Encoding p_Encoding)
        {
            this._KeyValue = new KeyValue(p_Encoding);
        }

        /// <summary>
        /// Cuts each string value at the first occurrence of the separator, keeping only the part
        /// before it. For example "8080#port" with "#" becomes "8080". Values that are neither
        /// string nor string[], such as numbers, are kept as they are.
        /// </summary>
        private Dictionary<string, object> Dictionary_Remove_Remark(Dictionary<string, object> p_Dictionary, string p_Value_Remark__SplitChar)
        {
            if (p_Dictionary == null)
            {
                return null;
            }

            Dictionary<string, object> reValue = new Dictionary<string, object>();

            int index = -1;
            string value = "";
            string[] array = null;

            foreach (KeyValuePair<string, object> kv in p_Dictionary)
            {
                if (kv.Value is string)
                {
                    value = kv.Value.ToString();

                    index = value.IndexOf(p_Value_Remark__SplitChar);
                    if (index > -1)
                    {
                        reValue[kv.Key] = value.Substring(0, index);
                    }
                    else
                    {
                        reValue[kv.Key] = value;
                    }
                }
                else if (kv.Value is string[])
                {
                    // The array is changed in place, so the caller's dictionary sees the trimmed
                    // elements too.
                    array = kv.Value as string[];

                    for (int i = 0; i < array.Length; i++)
                    {
                        value = array[i];

                        index = value.IndexOf(p_Value_Remark__SplitChar);
                        if (index > -1)
                        {
                            array[i] = value.Substring(0, index);
                        }
                    }

                    reValue[kv.Key] = array;
                }
                else
                {
                    reValue[kv.Key] = kv.Value;
                }
            }

            return reValue;
        }


        /// <summary>
        /// 获取 "a=b\r\n" 返回类型
        /// </summary>
        /// <param name="p_Text"></param>
        /// <returns></returns>
        public NameValueCollection GetAllKeyValue(string p_Text, string p_Char_Equals, string p_Char_Margin, string p_Array_Separator)
        {
            // Array values are joined into one NameValueCollection entry using p_Array_Separator.
            Dictionary<string, object> dict = this._KeyValue.KeyValue_Decode(p_Text, p_Char_Equals, p_Char_Margin, false);
            NameValueCollection nvc = new NameValueCollection();
            this._KeyValue.Convert____KV_to_NV(dict, nvc, p_Array_Separator);

            return nvc;
        }

        /// <summary>
        /// 从文件中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// </summary>
        /// <param name="p_FileName"></param>
        /// <param name="p_Key"></param>
        /// <param name="p_Value_Remark__SplitChar">是比较特殊的类型数据的开始字符（从此字符开始一直到行尾作为特殊用途的数据 如 注释 和 数组分割小类 等）</param>
        /// <returns></returns>
        public string[] SelectForFile(string p_FileName, string p_Key, string p_Value_Remark__SplitChar)
        {
            // Carriage returns are removed so that CRLF and LF files both split on "\n" alone.
            string text = File.ReadAllText(p_FileName, this._KeyValue.Encoding);
            text = text.Replace("\r", "");

            // Remarks are cut from every value before the lookup; file lookups use "=" and "\n".
            return this.SelectForDictionary(Dictionary_Remove_Remark(this._KeyValue.KeyValue_Decode(text, "=", "\n", false), p_Value_Remark__SplitChar), p_Key);
        }

        /// <summary>
        /// 从Text中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// </summary>
        /// <param name="p_Text"></param>
        /// <param name="p_Key"></param>
        /// <returns></returns>
        public string[] SelectForText(ref string p_Text, string p_Key, string p_Char_Equals, string p_Char_Margin)
        {
            return this.SelectForDictionary(this._KeyValue.KeyValue_Decode(p_Text, p_Char_Equals, p_Char_Margin, false), p_Key);
        }

        /// <summary>
        /// Looks p_Key up in decoded entries; shared by SelectForText and SelectForFile.
        /// </summary>
        private string[] SelectForDictionary(Dictionary<string, object> p_Dictionary, string p_Key)
        {
            string[] reValue = null;

            NameValueCollection nvc = new NameValueCollection();
            // Array values are joined with a tab here and split on the tab again below. A value
            // that itself holds a tab therefore comes back as several elements.
            this._KeyValue.Convert____KV_to_NV(p_Dictionary, nvc, "\t");

            if (nvc == null)
            {
                reValue = null;
            }
            else if (nvc[p_Key] == null)
            {
                reValue = null;
            }
            else
            {
                // Returns null for a missing key and for a value that splits into no elements, so
                // callers cannot tell these two cases apart.
                reValue = this._KeyValue.Text.Cleave(nvc[p_Key], "\t", StringComparison.OrdinalIgnoreCase, nvc[p_Key].Length);

                if (reValue.Length == 0)
                {
                    reValue = null;
                }
            }

            return reValue;
        }
        
        /// <summary>
        /// 更新文件（假如没找到，就附加在最后）中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_FileName"></param>
        /// <param name="p_Key"></param>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        public int UpdateForFile(string p_FileName, string p_Key, string[] p_Value, string p_Value_Remark__SplitChar)
        {
            return this.NonQueryForFile(p_FileName, p_Key, p_Value, p_Value_Remark__SplitChar);
        }

        /// <summary>
        /// 更新Text（假如没找到，就附加在最后）中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_Text"></param>
        /// <param name="p_Key"></param>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        public int UpdateForText(ref string p_Text, string p_Key, string[] p_Value, string p_Char_Equals, string p_Char_Margin)
        {
            return this.NonQueryForText(ref p_Text, p_Key, p_Value, p_Char_Equals, p_Char_Margin);
        }

        /// <summary>
        /// 删除 文件（假如没找到，就附加在最后）中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_FileName"></param>
        /// <param name="p_Key"></param>
        /// <returns></returns>
        public int DeleteForFile(string p_FileName, string p_Key)
        {
            // Passing a null value removes the key's content. The return value is still 1 because
            // null is not a string[].
            return this.NonQueryForFile(p_FileName, p_Key, null, null);
        }

        /// <summary>
        /// 删除 Text（假如没找到，就附加在最后）中的 每行“a=b”中查找对应key的value ; 并根据数据类型（“注释”、“数组”）来决定返回的结果；
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_Text"></param>
        /// <param name="p_Key"></param>
        /// <returns></returns>
        public int DeleteForText(ref string p_Text, string p_Key, string p_Char_Equals, string p_Char_Margin)
        {
            return this.NonQueryForText(ref p_Text, p_Key, null, p_Char_Equals, p_Char_Margin);
        }


        /// <summary>
        /// 更新或删除 ( 以实现查询存储 "a=b"的数据文件(并支持按行设置错误解决值: "a=b#错误解决" )。删除： 只需把值设为空即可;
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_FileName"></param>
        /// <param name="p_Key"></param>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        public int NonQueryForFile(string p_FileName, string p_Key, string[] p_Value, string p_Value_Remark__SplitChar)
        {
            // Creates the missing directory and an empty file first, so an update on a new path
            // makes the file instead of throwing.
            string path = Path.GetDirectoryName(p_FileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!File.Exists(p_FileName))
            {
                File.Create(p_FileName).Close();
            }

            string text = File.ReadAllText(p_FileName, this._KeyValue.Encoding);
            text = text.Replace("\r", "");

            // The file is rewritten as "=" and "\n" pairs, so any CR line endings that were read
            // in are not written back.
            int len = this.NonQueryForText(ref text, p_Key, p_Value, "=", "\n");

            File.WriteAllText(p_FileName, text, this._KeyValue.Encoding);

            return len;
        }

        /// <summary>
        /// 更新或删除 ( 以实现查询存储 "a=b"的数据文件(并支持按行设置错误解决值: "a=b#错误解决" )。删除： 只需把值设为空即可;
        /// 返回值 是 新元素的个数
        /// </summary>
        /// <param name="p_Text"></param>
        /// <param name="p_Key"></param>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        public int NonQueryForText(ref string p_Text, string p_Key, string[] p_Value, string p_Char_Equals, string p_Char_Margin)
        {
            // An empty or null key changes nothing and returns 0.
            if (p_Key == "" || p_Key == null)
            {
                return 0;
            }

            int length = 0;

            Dictionary<string, object> dict = this._KeyValue.KeyValue_Decode(p_Text, p_Char_Equals, p_Char_Margin, false);
            if (dict == null)
            {
                dict = new Dictionary<string, object>();
            }
            // Overwrites an existing key, or adds it at the end if it is new. A null value is
            // stored as well.
            dict[p_Key] = p_Value;

            IEnumerator myEnumerator = dict.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                KeyValuePair<string, object> kv = (KeyValuePair<string, object>)myEnumerator.Current;

                // The result is the element count for an array value and 1 for anything else,
                // including null.
                if (kv.Key == p_Key)
                {
                    if (kv.Value is string[])
                    {
                        length = (kv.Value as string[]).Length;
                    }
                    else
                    {
                        length = 1;
                    }
                    continue;
                }
            }

            p_Text = this._KeyValue.KeyValue_Encode(dict, p_Char_Equals, p_Char_Margin);

            return length;
        }
    }
}
