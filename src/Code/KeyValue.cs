using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Global;

namespace System.Code
{
    /// <summary>
    /// 【键值对数据】 转换 和 筛选
    ///     "txt纯文本" 转换成 JSON
    ///     "txt纯文本" 转换成 表树
    ///     表树   转换成 JSON
    ///     JSON   转换成 表树
    /// </summary>
    public class KeyValue
    {
        /// <summary>
        /// Applied by Keys_Filter to each key it finds, before the key is reported: LowerCase and
        /// UpperCase fold the key with ToLower or ToUpper, and any other value keeps it as written.
        /// Because repeated keys are merged after folding, LowerCase makes "A=1|a=2" decode as the
        /// single key a holding [1|2].
        /// </summary>
        public Transcoding_Key Key_Transcoding = Transcoding_Key.Unaltered;

        /// <summary>
        /// Lined up index by index with Filter_Mark__End ('{' with '}', '"' with '"', '[' with
        /// ']'); Tree_Decode passes both arrays to Text.Cleave together with the separator whenever
        /// the body of a bracketed array is split into items.
        /// </summary>
        public string[] Filter_Mark__Bin = { "{", "\"", "[" };
        public string[] Filter_Mark__End = { "}", "\"", "]" };

        /// <summary> 普通方法组件 </summary>
        public System.Global.Text Text = new System.Global.Text();

        /// <summary> 字符串 与 byte[] 互转的编码法 </summary>
        public Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// Scan state for Keys_Filter. Keys_Filter resets these fields before it scans, except the
        /// closing mark, which each branch sets before it is read. This field holds the opening
        /// mark of the current value ("\"", "\"[", "\"{", "{" or "["), the separator when the value
        /// is empty, "" for a plain value, or, between steps, the value's first character.
        /// </summary>
        private string m_Func_Matches_Brackets_Type = "";
        /// <summary>
        /// Closing mark paired with the opening mark and given to Text.GetSpouse; its length is
        /// added to the index GetSpouse returns, so the value's end lies just past the whole
        /// closing mark.
        /// </summary>
        private string m_Func_Matches_BracketsRight = "";
        /// <summary>
        /// Index of the equals sign of the current pair, searched from the key start; the scan ends
        /// when no further equals sign is found.
        /// </summary>
        private int m_Func_Matche_Equals_Index = -1;
        /// <summary>
        /// Holds two things in turn: first the last separator before the equals sign, written by
        /// LastIndexOf and left unchanged when there is none, then the index just past the value's
        /// end. On later pairs that leftover value end still lies before the next equals sign, so
        /// the key is cut from the same start either way.
        /// </summary>
        private int m_Func_Matche_Margin__Index = -1;
        /// <summary>
        /// Count passed by reference to Text.GetSpouse; it is reset to zero before each pairing.
        /// </summary>
        private int m_Func_Matches_LeftCharTotal;
        /// <summary>
        /// Where the search for the next equals sign begins: zero at first, then the value's end
        /// plus the separator length.
        /// </summary>
        private int m_Func_Matche_Key_Bin_Index;
        /// <summary>
        /// Index of the value's first character after the equals sign, moved on past leading
        /// blanks.
        /// </summary>
        private int m_Func_Matche_Val_Bin_Index;
        /// <summary>
        /// Receives LastIndexOf's second result: the first separator at or after the equals sign,
        /// or -1.
        /// </summary>
        private int m_Func_Matche_UseLess;
        /// <summary>
        /// Key and value of the current pair as handed to the callback; the value is "" for an
        /// empty value.
        /// </summary>
        private string m_Func_Matche_Key_______ = "";
        private string m_Func_Matche_Value_____ = "";

        #region 构造函数

        /// <summary>
        /// Only sets the Encoding field; UrlDecode without an encoding argument uses the static
        /// Encoding.Default, not this field.
        /// </summary>
        public KeyValue(Encoding p_Encoding)
        {
            Encoding = p_Encoding;
        }
        public KeyValue() { }

        #endregion
        #region --------------------> txt

        /// <summary> 键值对列表 解码成 以换行符分隔的txt字符串 </summary>
        /// <param name="p_KeyValue"> 各列键值对列表 </param>
        /// <param name="p_Char_Equals"> 等于字符 </param>
        /// <param name="p_Char_Margin"> 行分隔符 </param>
        /// <returns></returns>
        public string KeyValue_Encode(Dictionary<string, object> p_KeyValue, string p_Char_Equals, string p_Char_Margin)
        {
            // A fresh, empty builder is passed so that the characters the builder overload removes
            // from the start are the separator it wrote before the first pair.
            StringBuilder temp_StringBuilder = new StringBuilder();
            KeyValue_Encode(p_KeyValue, temp_StringBuilder, p_Char_Equals, p_Char_Margin);
            return temp_StringBuilder.ToString();
        }

        /// <summary> 【键值对】 转 【键值对数据树】 </summary>
        /// <param name="p_String">      以换行符分隔的 键值对 </param>
        /// <param name="p_Char_Equals"> 等于字符 </param>
        /// <param name="p_Char_Margin"> 行分隔符 </param>
        /// <param name="p_Trim_QuotationMark"> 去掉输出文本前后的双引号 </param>
        /// <returns></returns>
        public Dictionary<string, object> KeyValue_Decode(string p_String, string p_Char_Equals, string p_Char_Margin, bool p_Trim_QuotationMark)
        {
            // Null or empty text returns null, and so does text from which no key is scanned,
            // through the null check after Tree_Decode.
            if (p_String == null || p_String == "")
            {
                return null;
            }

            Dictionary<string, object> temp_KeyValue = new Dictionary<string, object>();

            // Noise wiping is off here, so plain values are not stripped of surrounding marks;
            // quotes are trimmed only when p_Trim_QuotationMark is set.
            Dictionary<string, object> temp_JsonTree = Tree_Decode(
              p_String, p_Char_Equals, p_Char_Margin, false, p_Trim_QuotationMark);

            if (temp_JsonTree == null)
            {
                return null;
            }

            string[] temp_Array = null;
            // Flattens one level of the decoded tree: a sub-tree is written back as tree text by
            // Tree_Encode, so with '=' and '|' the child {x:1, y:"s"} becomes the string
            // {"x"=1|"y"="s"} with its keys in quotes; arrays become string[]; nulls, decimals,
            // bools and strings are copied as decoded.
            foreach (KeyValuePair<string, object> temp_item in temp_JsonTree)
            {
                if (temp_item.Value is Dictionary<string, object>)
                {
                    temp_KeyValue[temp_item.Key] = Tree_Encode(
                      temp_item.Value as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, false, null);
                }
                else if (temp_item.Value is Array)
                {
                    // Tree_Decode stores arrays only as object[], so this cast holds for its
                    // output; items that were nested arrays are already raw text and pass through
                    // ToString unchanged.
                    object[] temp_Array_List = temp_item.Value as object[];
                    temp_Array = new string[temp_Array_List.Length];

                    for (int i = 0; i < temp_Array_List.Length; i++)
                    {
                        // A null item, such as a "null" word, stays null.
                        if (temp_Array_List[i] is Dictionary<string, object>)
                        {
                            //【键值对列表】键 可能会有的情况:key1地址|key2地址|key3地址   [到最后一层-才会]
                            temp_Array[i] = Tree_Encode(
                              temp_Array_List[i] as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, false, null);
                        }
                        else if (temp_Array_List[i] != null)
                        {
                            // Decimals and bools become their ToString text: 2.5m gives "2.5"
                            // under a culture with '.' as decimal point, and true gives "True".
                            temp_Array[i] = temp_Array_List[i].ToString();
                        }
                    }

                    temp_KeyValue[temp_item.Key] = temp_Array;
                }
                else
                {
                    temp_KeyValue[temp_item.Key] = temp_item.Value;
                }
            }

            return temp_KeyValue;
        }
        /// <summary>【键值对】 转  【键值对数据树】 </summary>
        /// <param name="in_String">      以换行符分隔的 键值对 </param>
        /// <param name="out_Dictionary"> 提供输出容器,键值对列表 </param>
        /// <param name="p_Char_Equals"> 等于字符 </param>
        /// <param name="p_Char_Margin"> 行分隔符 </param>
        /// <param name="p_Trim_QuotationMark"> 去掉输出文本前后的双引号 </param>
        /// <returns> 键值对列表 </returns>
        public void KeyValue_Decode(string in_String, Dictionary<string, object> out_Dictionary, string p_Char_Equals, string p_Char_Margin, bool p_Trim_QuotationMark)
        {
            // Same flattening as the returning overload, but written into the caller's dictionary:
            // keys already present are overwritten, other entries are kept, and nothing is written
            // when the text is empty or yields no key.
            if (in_String == null || in_String == "")
            {
                return;
            }

            Dictionary<string, object> temp_keyValue = new Dictionary<string, object>();
            // When no key is found the ref call replaces the local with null, which the check
            // below turns into an early return.
            Tree_Decode(in_String, p_Char_Equals, p_Char_Margin, false, p_Trim_QuotationMark, ref temp_keyValue);

            if (temp_keyValue == null)
            {
                return;
            }

            string[] temp_Array = null;
            foreach (KeyValuePair<string, object> temp_item in temp_keyValue)
            {
                if (temp_item.Value is Dictionary<string, object>)
                {
                    out_Dictionary[temp_item.Key] = Tree_Encode(temp_item.Value as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, false, null);
                }
                else if (temp_item.Value is Array)
                {
                    object[] temp_Array_List = temp_item.Value as object[];
                    temp_Array = new string[temp_Array_List.Length];

                    for (int i = 0; i < temp_Array_List.Length; i++)
                    {
                        if (temp_Array_List[i] is Dictionary<string, object>)
                        {
                            //【键值对列表】键 可能会有的情况:key1地址|key2地址|key3地址   [到最后一层-才会]
                            temp_Array[i] = Tree_Encode(temp_Array_List[i] as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, false, null);
                        }
                        else if (temp_Array_List[i] != null)
                        {
                            temp_Array[i] = temp_Array_List[i].ToString();
                        }
                    }

                    out_Dictionary[temp_item.Key] = temp_Array;
                }
                else
                {
                    out_Dictionary[temp_item.Key] = temp_item.Value;
                }
            }
        }

        /// <summary> 键值对列表 解码成 以换行符分隔的txt字符串 </summary>
        /// <param name="in_KeyValue"> 各列键值对列表 </param>
        /// <param name="out_StringBuilder"> 输出结果 </param>
        /// <param name="p_Char_Equals"> 等于字符 </param>
        /// <param name="p_Char_Margin"> 行分隔符 </param>
        public void KeyValue_Encode(Dictionary<string, object> in_KeyValue, StringBuilder out_StringBuilder, string p_Char_Equals, string p_Char_Margin)
        {
            if (in_KeyValue == null)
            {
                return;
            }

            StringBuilder temp_StringBuilder = new StringBuilder();
            // Entries with a null value are skipped, so their key does not appear in the text at
            // all. Each other entry writes separator, key, equals sign and value; {a:1, b:[2,3]}
            // with '=' and a newline separator gives the three lines a=1, b=2, b=3 once the
            // leading separator is removed.
            foreach (KeyValuePair<string, object> temp_Arrays in in_KeyValue)
            {
                if (temp_Arrays.Value != null)
                {
                    // The scratch builder is emptied per entry so that an entry writing nothing
                    // can be detected below.
                    temp_StringBuilder.Remove(0, temp_StringBuilder.Length);

                    if (temp_Arrays.Value is Array)
                    {
                        //更新 "temp" 值为 :键值对"列表"形式
                        KeyValue_Arrays(temp_Arrays.Key, temp_Arrays.Value as Array, temp_StringBuilder, p_Char_Equals, p_Char_Margin);
                    }
                    else
                    {
                        temp_StringBuilder.Append(p_Char_Margin + temp_Arrays.Key + p_Char_Equals + temp_Arrays.Value.ToString());
                    }

                    // An empty array writes nothing in KeyValue_Arrays, so the key is written with
                    // an empty value to keep it in the text.
                    if (temp_StringBuilder.Length == 0)
                    {
                        temp_StringBuilder.Append(p_Char_Margin + "" + temp_Arrays.Key + p_Char_Equals + "");
                    }

                    out_StringBuilder.Append(temp_StringBuilder);
                }
            }

            // Each pair began with the separator; removing p_Char_Margin.Length characters from
            // the builder's start takes off the first of them when the builder arrived empty.
            if (out_StringBuilder.Length > 0)
            {
                out_StringBuilder.Remove(0, p_Char_Margin.Length);
            }
        }
        /// <summary> 正解码键值对,是采用叠加法的,但在这里"键值对列表"叠加出来的键值对,因为键必须是靠后的覆盖靠前的,因此用这个冗余方法 </summary>
        /// <param name="p_Key"></param>
        /// <param name="in_Array"></param>
        /// <param name="out_StringBuilder"></param>
        /// <param name="p_Char_Equals"></param>
        /// <param name="p_Char_Margin"></param>
        public void KeyValue_Arrays(string p_Key, Array in_Array, StringBuilder out_StringBuilder, string p_Char_Equals, string p_Char_Margin)
        {
            // Writes the key once per item, and Keys_Matche gathers repeated keys back into a
            // bracketed list on decoding, so "b=2|b=3" decodes as b holding [2|3]. A null item
            // leaves "b=" with nothing after it.
            foreach (var temp_Row in in_Array)
            {
                // Any array is taken, value-type arrays such as int[] too.
                out_StringBuilder.Append(p_Char_Margin + p_Key + p_Char_Equals + temp_Row);
            }
        }

        #endregion
        #region --------------------> Json转换

        /// <summary> 【键值对数据树】 编码成 【JSON字符串】 </summary>
        /// <param name="p_KeyValue"> 键值对(可能含子级) </param>
        /// <param name="p_Summary">  是否添加摘要 </param>
        /// <param name="p_Format">  是否进行格式化(使用制表符作为填充符  这里返回null 代表不进行格式化) </param>
        /// <returns></returns>
        public string Json_Encode(Dictionary<string, object> p_KeyValue, bool p_Summary, string p_Format)
        {
            // Adds the outer braces around the body Tree_Encode writes at level 1; when
            // formatting, the opening brace is followed by a newline, and the closing brace lands
            // at the start of a line because each body entry ends with one.
            StringBuilder temp_Value = new StringBuilder();
            temp_Value.Append("{");
            if (p_Format != null)
            {
                temp_Value.Append(Environment.NewLine);
            }
            Json_Encode(p_KeyValue, p_Summary, p_Format, 1, temp_Value);
            temp_Value.Append("}");
            return temp_Value.ToString();
        }
        /// <summary> 【键值对数据树】 编码成 【JSON字符串】 </summary>
        /// <param name="p_KeyValue"> 键值对(可能含子级) </param>
        /// <param name="p_Summary">  是否添加摘要 </param>
        /// <param name="p_Format">  是否进行格式化(使用制表符作为填充符  这里返回null 代表不进行格式化) </param>
        /// <param name="p_Level"> 节点所处的层级 </param>
        /// <param name="p_StringBuilder"> 输出最终结果 </param>
        public void Json_Encode(Dictionary<string, object> p_KeyValue, bool p_Summary, string p_Format, int p_Level, StringBuilder p_StringBuilder)
        {
            // JSON here is tree text with ':' between key and value and ',' between entries. With
            // p_Format "\t", {a:1, b:"x"} comes out as the lines {, tab "a":1, tab ",", tab
            // "b":"x", } since the separator gets a line of its own at the entry's indent.
            Tree_Encode(p_KeyValue, ":", ",", p_Summary, p_Format, 1, p_StringBuilder);
        }

        /// <summary>  【JSON字符串】 解码成 【键值对数据树】 </summary>
        /// <param name="p_TxT"> JSON字符串 </param>
        /// <returns></returns>
        public Dictionary<string, object> Json_Decode(string p_TxT)
        {
            // Empty text returns null; other text returns a dictionary that stays empty, rather
            // than null, when no key is found, as traced in the overload below.
            if (p_TxT == null || p_TxT == "")
            {
                return null;
            }

            Dictionary<string, object> temp_JsonTree = new Dictionary<string, object>();
            Json_Decode(p_TxT, temp_JsonTree);
            return temp_JsonTree;
        }
        /// <summary>  【JSON字符串】 解码成 【键值对数据树】 </summary>
        /// <param name="p_TxT">      JSON字符串 </param>
        /// <param name="p_JsonTree"> 提供输出容器 </param>
        public void Json_Decode(string p_TxT, Dictionary<string, object> p_JsonTree)
        {
            // Noise wiping and quote trimming are both on. The outer braces of a JSON object are
            // not removed first: in {"a":1} the first key text is {"a", handled by the quote
            // branch in Keys_Filter, and the plain value is 1}, handled by its noise trim. The ref
            // refers to this method's own parameter, so the null written back for keyless text
            // clears only that copy and the caller's dictionary is left as it was.
            Tree_Decode(p_TxT, ":", ",", true, true, ref p_JsonTree);
        }

        #endregion
        #region --------------------> 树树转换

        /// <summary>  【键值对数据树】 编码成 【键值对数据树字符串】 </summary>
        /// <param name="p_KeyValue"> 键值对对象 </param>
        /// <returns></returns>
        public string Tree_Encode(Dictionary<string, object> p_KeyValue, string p_Char_Equals, string p_Char_Margin, bool p_Summary, string p_Format)
        {
            // Same shape as Json_Encode with caller-chosen equals and separator strings;
            // KeyValue_Decode calls it with summary and formatting off to turn sub-trees back into
            // single-line text.
            StringBuilder temp_Value = new StringBuilder();
            temp_Value.Append("{");
            if (p_Format != null)
            {
                temp_Value.Append(Environment.NewLine);
            }
            Tree_Encode(p_KeyValue, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, 1, temp_Value);
            temp_Value.Append("}");
            return temp_Value.ToString();
        }

        /// <summary>  【键值对数据树】 编码成 【键值对数据树字符串】 </summary>
        /// <param name="p_KeyValue"> 键值对对象 </param>
        /// <param name="p_Summary">  是否添加摘要 </param>
        /// <param name="p_Format">  是否进行格式化(使用制表符作为填充符  这里返回null 代表不进行格式化) </param>
        /// <param name="p_Level"> 节点所处的层级 </param>
        /// <param name="out_StringBuilder"> 输出最终结果 </param>
        /// <returns></returns>
        public void Tree_Encode(Dictionary<string, object> p_KeyValue, string p_Char_Equals, string p_Char_Margin, bool p_Summary, string p_Format, int p_Level, StringBuilder out_StringBuilder)
        {
            // A null tree is written as the bare word null, so the returning overload gives
            // "{null}" for a null dictionary.
            if (p_KeyValue == null)
            {
                out_StringBuilder.Append("null");
                return;
            }

            // Counts entries written so far: each entry after the first is preceded by the
            // separator, and with summary on the count is printed in the entry's annotation.
            int temp_Index = 0;
            foreach (KeyValuePair<string, object> temp_Row in p_KeyValue)
            {
                //节点值为空||节点值是bool||节点值是string||节点值是int||节点值是uint||节点值是long||节点值是ulong||节点值是short||节点值是ushort||节点值是float||节点值是double||节点值是decimal
                if (temp_Row.Value == null
                  || temp_Row.Value is Boolean
                  || temp_Row.Value is String
                  || temp_Row.Value is Int32
                  || temp_Row.Value is UInt32
                  || temp_Row.Value is Int64
                  || temp_Row.Value is UInt64
                  || temp_Row.Value is Int16
                  || temp_Row.Value is UInt16
                  || temp_Row.Value is Single
                  || temp_Row.Value is Double
                  || temp_Row.Value is Decimal)
                {
                    // With formatting, the separator gets its own line at the entry's indent,
                    // before the entry; without it the separator sits directly between entries, as
                    // in "a":1,"b":2.
                    if (temp_Index > 0)
                    {
                        if (p_Format != null)
                            out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                        out_StringBuilder.Append(p_Char_Margin);

                        if (p_Format != null)
                            out_StringBuilder.Append(Environment.NewLine);
                    }

                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                    // The annotation precedes the quoted key, e.g. (索引:0:字符)"a":1 for the first
                    // entry, and every non-null scalar, numbers and bools included, is tagged 字符;
                    // text written with summary on is not plain JSON.
                    if (p_Summary)
                    {
                        if (temp_Row.Value == null)
                        {
                            out_StringBuilder.Append("(索引:");
                            out_StringBuilder.Append(temp_Index);
                            out_StringBuilder.Append(":空址)");
                        }
                        else
                        {
                            out_StringBuilder.Append("(索引:");
                            out_StringBuilder.Append(temp_Index);
                            out_StringBuilder.Append(":字符)");
                        }
                    }

                    // The key is written verbatim between quotes, whatever characters it holds.
                    out_StringBuilder.Append("\"");
                    out_StringBuilder.Append(temp_Row.Key);
                    out_StringBuilder.Append("\"");

                    out_StringBuilder.Append(p_Char_Equals);

                    if (temp_Row.Value == null)
                    {
                        out_StringBuilder.Append("null");
                    }
                    else if (temp_Row.Value is String)
                    {
                        // An empty string is written as "" and any other string verbatim between
                        // quotes.
                        if (temp_Row.Value.Equals(""))
                        {
                            out_StringBuilder.Append("\"\"");
                        }
                        else
                        {
                            out_StringBuilder.Append("\"");
                            out_StringBuilder.Append(temp_Row.Value);
                            out_StringBuilder.Append("\"");
                        }
                    }
                    else if (temp_Row.Value is Boolean)
                    {
                        // bool.ToString would give True or False, so the lowercase literals are
                        // written explicitly.
                        out_StringBuilder.Append((bool)temp_Row.Value == true ? "true" : "false");
                    }
                    else
                    {
                        // Numbers go through StringBuilder.Append(object), i.e. the value's
                        // ToString under the current culture.
                        out_StringBuilder.Append(temp_Row.Value);
                    }

                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);//把结果 拼接到 总结果里面
                }
                //节点值是键值对(Dictionary<string, object>)对象
                else if (temp_Row.Value is Dictionary<string, object>)
                {
                    // A nested dictionary writes key, equals sign and an optional (Count:n), then
                    // its braces on their own lines at this entry's indent with the children one
                    // level deeper; without formatting this is "k":{...} inline.
                    if (temp_Index > 0)
                    {
                        if (p_Format != null)
                            out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                        out_StringBuilder.Append(p_Char_Margin);

                        if (p_Format != null)
                            out_StringBuilder.Append(Environment.NewLine);
                    }

                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(索引:");
                        out_StringBuilder.Append(temp_Index);
                        out_StringBuilder.Append(":对象)");
                    }

                    out_StringBuilder.Append("\"");
                    out_StringBuilder.Append(temp_Row.Key);
                    out_StringBuilder.Append("\"");

                    out_StringBuilder.Append(p_Char_Equals);

                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(Count:");
                        out_StringBuilder.Append((temp_Row.Value as Dictionary<string, object>).Count);
                        out_StringBuilder.Append(")");
                    }

                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);

                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                    out_StringBuilder.Append("{");

                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);

                    // The level rises by one, so children are padded with one more copy of
                    // p_Format than their braces.
                    Tree_Encode(temp_Row.Value as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level + 1, out_StringBuilder);

                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                    out_StringBuilder.Append("}");

                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);//把结果 拼接到 总结果里面
                }
                //节点值是Array
                else if (temp_Row.Value is Array)
                {
                    // Arrays and List<object> both go to Array_Parser, which writes the key and
                    // the bracketed items.
                    Array_Parser(temp_Row, temp_Index, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                //节点值是List<object>
                else if (temp_Row.Value is List<object>)
                {
                    Array_Parser(temp_Row, temp_Index, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else
                {
                    throw new Exception("节点名(" + temp_Row.Key + "):节点值只能是以下类型之一：Dictionary<string,object>、bool、string、short、ushort、int、uint、long、ulong、float、double、decimal、或其数组、或List<object>");
                }

                temp_Index++;
            }
        }
        /// <summary>
        /// Writes one array-valued entry: separator handling as for other entries, quoted key and
        /// equals sign, an optional (Length:n), then the items between brackets, each bracket on
        /// its own line when formatting. The first type switch only measures the length; the second
        /// hands the typed array to Array_Encode, skipped for length zero, so an empty array comes
        /// out as []. string[] and other reference-type arrays reach the object[] branches through
        /// array covariance.
        /// </summary>
        private void Array_Parser(KeyValuePair<string, object> de, int t_Index, string p_Char_Equals, string p_Char_Margin, bool p_Summary, string p_Format, int p_Level, StringBuilder out_StringBuilder)
        {
            if (t_Index > 0)
            {
                if (p_Format != null)
                    out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

                out_StringBuilder.Append(p_Char_Margin);//拼分隔符

                if (p_Format != null)
                    out_StringBuilder.Append(Environment.NewLine);
            }

            if (p_Format != null)
                out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

            if (p_Summary)
            {
                out_StringBuilder.Append("(索引:");
                out_StringBuilder.Append(t_Index);
                out_StringBuilder.Append(":数组)");
            }

            out_StringBuilder.Append("\"");//拼节点键(数组类型的)
            out_StringBuilder.Append(de.Key);
            out_StringBuilder.Append("\"");

            out_StringBuilder.Append(p_Char_Equals);

            //获取数组长度
            if (p_Summary)
            {
                out_StringBuilder.Append("(Length:");
            }

            int de_Value_Length = 0;
            if (de.Value is List<object>)
            {
                List<object> temp_Row = de.Value as List<object>;
                de_Value_Length = temp_Row.Count;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Count);
                }
            }
            else if (de.Value is bool[])
            {
                bool[] temp_Row = (bool[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is short[])
            {
                short[] temp_Row = (short[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is ushort[])
            {
                ushort[] temp_Row = (ushort[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is int[])
            {
                int[] temp_Row = (int[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is uint[])
            {
                uint[] temp_Row = (uint[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is long[])
            {
                long[] temp_Row = (long[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is ulong[])
            {
                ulong[] temp_Row = (ulong[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is float[])
            {
                float[] temp_Row = (float[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is double[])
            {
                double[] temp_Row = (double[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else if (de.Value is decimal[])
            {
                decimal[] temp_Row = (decimal[])de.Value;
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }
            else
            {
                object[] temp_Row = de.Value as object[];
                de_Value_Length = temp_Row.Length;
                if (p_Summary)
                {
                    out_StringBuilder.Append(temp_Row.Length);
                }
            }

            if (p_Summary)
            {
                out_StringBuilder.Append(")");
            }

            if (p_Format != null)
                out_StringBuilder.Append(Environment.NewLine);

            if (p_Format != null)
                out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

            out_StringBuilder.Append("[");

            if (p_Format != null)
                out_StringBuilder.Append(Environment.NewLine);

            // Array_Encode reads item 0 without a check, so it is called only for a non-empty
            // array.
            if (de_Value_Length > 0)//有数组
            {
                if (de.Value is List<object>)//List<object>   代表有:键值对
                {
                    // The list is copied into an array so the same generic Array_Encode serves it.
                    object[] temp_Array = (de.Value as List<object>).ToArray();
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is bool[])
                {
                    bool[] temp_Array = (bool[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is int[])
                {
                    int[] temp_Array = (int[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is uint[])
                {
                    uint[] temp_Array = (uint[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is long[])
                {
                    long[] temp_Array = (long[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is ulong[])
                {
                    ulong[] temp_Array = (ulong[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is short[])
                {
                    short[] temp_Array = (short[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is ushort[])
                {
                    ushort[] temp_Array = (ushort[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is float[])
                {
                    float[] temp_Array = (float[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is double[])
                {
                    double[] temp_Array = (double[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else if (de.Value is decimal[])
                {
                    decimal[] temp_Array = (decimal[])de.Value;
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
                else
                {
                    object[] temp_Array = de.Value as object[];
                    Array_Encode(temp_Array, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level, out_StringBuilder);
                }
            }



            // The closing bracket is padded at the entry's own level, while items sit one level
            // deeper.
            if (p_Format != null)
                out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level));

            //数组拼右大括号
            out_StringBuilder.Append("]");

            if (p_Format != null)
                out_StringBuilder.Append(Environment.NewLine);
        }
        /// <summary>
        /// Writes the items of one non-empty array, each padded at p_Level + 1 and separated as
        /// entries are, the separator on its own line when formatting. Nulls become null, bools
        /// true or false, strings are quoted verbatim, dictionaries become braces around a
        /// Tree_Encode body at p_Level + 2, and other items are appended by their ToString. The
        /// items of int[] {1, 2} are written as 1,2 unformatted and as (下标:0:数字)1,(下标:1:数字)2 with
        /// summary on.
        /// </summary>
        private void Array_Encode<T>(T[] p_Array, string p_Char_Equals, string p_Char_Margin, bool p_Summary, string p_Format, int p_Level, StringBuilder out_StringBuilder)
        {
            bool Is_NumberList = false;
            // The first item decides whether the array counts as numbers. In a mixed object[]
            // whose first item is a number, later items that are not numbers (text, bools, nulls,
            // objects) are still written by their own kind below.
            if (p_Array[0] is int
              || p_Array[0] is uint
              || p_Array[0] is long
              || p_Array[0] is ulong
              || p_Array[0] is short
              || p_Array[0] is ushort
              || p_Array[0] is float
              || p_Array[0] is double
              || p_Array[0] is decimal)
            {
                Is_NumberList = true;
            }

            for (int i = 0; i < p_Array.Length; i++)
            {
                if (i > 0)
                {
                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level + 1));

                    out_StringBuilder.Append(p_Char_Margin);

                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);
                }


                if (p_Format != null)
                    out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level + 1));

                if (Is_NumberList && p_Array[i] is ValueType && !(p_Array[i] is Boolean))
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":数字)");
                    }

                    out_StringBuilder.Append(p_Array[i]);
                }
                else if (p_Array[i] == null)
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":空址)");
                    }

                    out_StringBuilder.Append("null");
                }
                else if (p_Array[i] is Boolean)
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":布尔)");
                    }

                    out_StringBuilder.Append(Convert.ToBoolean(p_Array[i]) == true ? "true" : "false");
                }
                else if (p_Array[i] is String)
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":字符)");
                    }

                    out_StringBuilder.Append("\"");
                    out_StringBuilder.Append(p_Array[i]);
                    out_StringBuilder.Append("\"");
                }
                else if (p_Array[i] is Dictionary<string, object>)
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":对象)");
                        out_StringBuilder.Append("(Count:");
                        out_StringBuilder.Append((p_Array[i] as Dictionary<string, object>).Count);
                        out_StringBuilder.Append(")");
                    }

                    // The opening brace follows the item's padding directly; the body is two
                    // levels deeper than the array's entry and the closing brace one level, in
                    // line with the other items.
                    out_StringBuilder.Append("{");
                    if (p_Format != null)
                        out_StringBuilder.Append(Environment.NewLine);

                    Tree_Encode(p_Array[i] as Dictionary<string, object>, p_Char_Equals, p_Char_Margin, p_Summary, p_Format, p_Level + 2, out_StringBuilder);

                    if (p_Format != null)
                        out_StringBuilder.Append(GetText_From_TabChar(p_Format, p_Level + 1));

                    out_StringBuilder.Append("}");
                }
                else
                {
                    if (p_Summary)
                    {
                        out_StringBuilder.Append("(下标:");
                        out_StringBuilder.Append(i);
                        out_StringBuilder.Append(":数字)");
                    }

                    // Reached by numbers when the first item was not a number, and by any other
                    // item, whose ToString text is appended as it is.
                    out_StringBuilder.Append(p_Array[i]);
                }

                if (p_Format != null)
                    out_StringBuilder.Append(Environment.NewLine);
            }
        }

        /// <summary>  【键值对数据树字符串】 解码成 【键值对数据树】 </summary>
        /// <param name="p_TxT">   键值对数据树字符串 </param>
        /// <param name="p_Wipe_Noise"> 清除干扰 </param>
        /// <returns></returns>
        public Dictionary<string, object> Tree_Decode(string p_TxT, string p_Char_Equals, string p_Char_Margin, bool p_Wipe_Noise, bool p_Trim_QuotationMark)
        {
            // Null or empty text returns null, and so does text with no key, because the ref
            // overload replaces the new dictionary with null.
            if (p_TxT == null || p_TxT == "")
            {
                return null;
            }

            Dictionary<string, object> temp_JsonTree = new Dictionary<string, object>();
            Tree_Decode(p_TxT, p_Char_Equals, p_Char_Margin, p_Wipe_Noise, p_Trim_QuotationMark, ref temp_JsonTree);

            return temp_JsonTree;
        }
        /// <summary>  【键值对数据树字符串】 解码成 【键值对数据树】 </summary>
        /// <param name="p_TxT">      键值对数据树字符串 </param>
        /// <param name="p_Wipe_Noise"> 清除干扰 </param>
        /// <param name="out_JsonTree"> 提供输出容器 </param>
        public void Tree_Decode(string p_TxT, string p_Char_Equals, string p_Char_Margin, bool p_Wipe_Noise, bool p_Trim_QuotationMark, ref Dictionary<string, object> out_JsonTree)
        {
            //筛选键:键值对
            Dictionary<string, string> keyvalue = Keys_Matche(p_TxT, p_Char_Equals, p_Char_Margin, p_Wipe_Noise);
            // No key found: the caller's variable is set to null through the ref, which the
            // returning overloads pass on as a null result.
            if (keyvalue.Count == 0)
            {
                out_JsonTree = null;
                return;
            }

            Dictionary<string, object> temp_Object = null;
            object[] temp_Array = null;

            string temp_ChartStart = "";
            string temp_ChartStart_2 = "";
            string temp_ChartStart_3 = "";
            string temp_Value = "";

            decimal tempBase;
            Boolean tempBool;

            //迭代每个键值对
            foreach (KeyValuePair<string, string> temp_KeyValuePair in keyvalue)
            {
                // Each value is classified by its first character after trimming: a quote means
                // string, '{' a sub-tree, '[' an array, anything else null, number, bool or bare
                // text. A blank value, such as the one in "a=|b=1", becomes null.
                temp_Value = temp_KeyValuePair.Value.Trim();
                if (temp_Value == "")
                {
                    out_JsonTree[temp_KeyValuePair.Key] = null;
                    continue;
                }

                temp_ChartStart = temp_Value.Substring(0, 1);
                //值为string
                if (temp_ChartStart == "\"")
                {
                    if (p_Trim_QuotationMark)
                    {
                        // Drops the first and last character on the assumption that the value ends
                        // in its closing quote, so a value written as "abc" with its quotes is
                        // stored as abc; escapes inside are left untouched.
                        out_JsonTree[temp_KeyValuePair.Key] = temp_Value.Substring(1, temp_Value.Length - 2);
                    }
                    else
                    {
                        out_JsonTree[temp_KeyValuePair.Key] = temp_Value;
                    }
                }
                //值为键值对列表(子级)
                else if (temp_ChartStart == "{")
                {
                    // Drops one character at each end to remove the outer brace pair, so {x=1}
                    // leaves x=1 to be decoded into a new dictionary.
                    temp_ChartStart_2 = temp_Value.Substring("{".Length,   //开始符处理偏移
                        temp_Value.Length - "{".Length * 2).Trim();         //开始符和结束符处理偏移

                    // An empty body, {} or { }, gives null rather than an empty dictionary.
                    if (temp_ChartStart_2 == "")
                    {
                        out_JsonTree[temp_KeyValuePair.Key] = null;
                        continue;
                    }

                    temp_Object = new Dictionary<string, object>();
                    // The new dictionary is stored before it is filled. If its body holds no key,
                    // the recursive call sets only temp_Object to null, so the entry keeps the
                    // empty dictionary: {abc} decodes to an empty dictionary while {} gives null.
                    out_JsonTree[temp_KeyValuePair.Key] = temp_Object;

                    Tree_Decode(temp_ChartStart_2, p_Char_Equals, p_Char_Margin, p_Wipe_Noise, p_Trim_QuotationMark, ref temp_Object);
                }
                //值为数组
                else if (temp_ChartStart == "[")
                {
                    //获取数组中的所有元素
                    temp_ChartStart_2 = temp_Value.Substring("[".Length,   //开始符处理偏移
                        temp_Value.Length - "[".Length * 2).Trim();         //开始符和结束符处理偏移

                    // [] and [ ] decode to an empty object[].
                    if (temp_ChartStart_2.Trim() == "")
                    {
                        //声明数组
                        out_JsonTree[temp_KeyValuePair.Key] = new object[] { };
                        continue;
                    }

                    //解析数组成员
                    string[] tempArrayValue = Text.Cleave(temp_ChartStart_2, p_Char_Margin, StringComparison.Ordinal, Filter_Mark__Bin, Filter_Mark__End);
                    if (tempArrayValue.Length != 0)
                    {
                        //声明数组
                        temp_Array = new object[tempArrayValue.Length];
                        out_JsonTree[temp_KeyValuePair.Key] = temp_Array;

                        //子项赋值数组
                        for (int i = 0; i < tempArrayValue.Length; i++)
                        {
                            // Each item is trimmed; an empty item becomes null, and the rest are
                            // classified like values above, except that a nested array is not
                            // decoded.
                            tempArrayValue[i] = tempArrayValue[i].Trim();
                            if (tempArrayValue[i] == "")
                            {
                                temp_Array[i] = null;
                                continue;
                            }

                            temp_ChartStart_3 = tempArrayValue[i].Substring(0, 1);
                            if (temp_ChartStart_3 == "{")
                            {
                                Dictionary<string, object> temp_Object_2 = new Dictionary<string, object>();
                                // Unlike the object case above, the assignment comes after the
                                // recursive call, so an item whose braces hold no key, {}
                                // included, is stored as null.
                                Tree_Decode(tempArrayValue[i].Substring("{".Length, tempArrayValue[i].Length - "{".Length * 2),  //开始符和结束符处理偏移
                                            p_Char_Equals, p_Char_Margin, p_Wipe_Noise, p_Trim_QuotationMark, ref temp_Object_2);
                                temp_Array[i] = temp_Object_2;//【键值对列表】键 可能会有的情况:key1地址|key2地址|key3地址   [到最后一层-才不会]
                            }
                            else if (temp_ChartStart_3 == "[")
                            {
                                // A nested array stays as its raw bracketed text, such as [1|2],
                                // which KeyValue_Decode later passes through unchanged.
                                temp_Array[i] = tempArrayValue[i];      //二维数组 分割后的文本样子
                            }
                            else if (temp_ChartStart_3 == "\"")
                            {
                                //获取数组成员的值
                                if (p_Trim_QuotationMark)
                                {
                                    temp_Array[i] = tempArrayValue[i].Substring(1, tempArrayValue[i].Length - 2);
                                }
                                else
                                {
                                    temp_Array[i] = tempArrayValue[i];
                                }
                            }
                            else
                            {//去掉无用的-号
                                // Removes blanks and marks from both ends before the number
                                // test; '-' stops the left trim, so "-5" is stored as -5.
                                tempArrayValue[i] = Text.TrimLeft___ToText(Text.TrimRight__ToText(tempArrayValue[i], true), true, new char[] { '-' });

                                // Checks run in order: the word null in any case, then
                                // Decimal.TryParse, then Boolean.TryParse, else the text itself;
                                // "7" becomes 7m, "TRUE" becomes true, and "abc" stays a string.
                                if (tempArrayValue[i].ToLower() == "null") { temp_Array[i] = null; }
                                else if (Decimal.TryParse(tempArrayValue[i], out tempBase)) { temp_Array[i] = tempBase; }
                                else if (Boolean.TryParse(tempArrayValue[i], out tempBool)) { temp_Array[i] = tempBool; }
                                else { temp_Array[i] = tempArrayValue[i]; }
                            }
                        }
                    }
                    else
                    {
                        //声明数组
                        out_JsonTree[temp_KeyValuePair.Key] = new object[] { };
                    }
                }
                else
                {
                    // Same order as for array items. Decimal.TryParse reads with the current
                    // culture, so any value it accepts, whole or not, is stored as decimal: "-12"
                    // as -12m and "1.5" as 1.5m where '.' is the decimal point.
                    if (temp_Value.ToLower() == "null")
                    {
                        out_JsonTree[temp_KeyValuePair.Key] = null;
                    }
                    //小数和负数都可以
                    else if (Decimal.TryParse(temp_Value, out tempBase))
                    {
                        out_JsonTree[temp_KeyValuePair.Key] = tempBase;
                    }
                    else if (Boolean.TryParse(temp_Value, out tempBool))
                    {
                        out_JsonTree[temp_KeyValuePair.Key] = tempBool;
                    }
                    else
                    {
                        // Text that is none of these, such as an unquoted word, is kept as a
                        // string.
                        out_JsonTree[temp_KeyValuePair.Key] = temp_Value;
                    }
                }
            }
        }

        /// <summary> 筛选所有可能的键值对,然后处理重复键的问题 </summary>
        /// <param name="p_TxT"></param>
        /// <param name="p_Char_Equals"></param>
        /// <param name="p_Char_Margin"></param>
        /// <param name="p_Wipe_Noise"></param>
        /// <returns></returns>
        public Dictionary<string, string> Keys_Matche(string p_TxT, string p_Char_Equals, string p_Char_Margin, bool p_Wipe_Noise)
        {
            // Keys_Filter reports each pair to Func_Matche, which collects the values of each key
            // into a list in scan order; this dictionary travels as the user state.
            Dictionary<string, System.Collections.Generic.List<string>> keyValues = new Dictionary<string, System.Collections.Generic.List<string>>();
            Keys_Filter(p_TxT, p_Char_Equals, p_Char_Margin, p_Wipe_Noise, new EventHandler(Func_Matche), keyValues);

            Dictionary<string, string> Out_KeyValue = new Dictionary<string, string>();

            System.Collections.Generic.List<String> KeyValueList = null;

            String Val = "";
            String Start = "";

            foreach (KeyValuePair<string, System.Collections.Generic.List<string>> de in keyValues)
            {
                KeyValueList = de.Value;

                // A key seen once keeps its value text as scanned.
                if (KeyValueList.Count == 1)
                {
                    Out_KeyValue[de.Key] = KeyValueList[0];
                    continue;
                }

                //重复键的情况:key2=2|key2=3 变成 key2=[2|3]
                Val = "";
                // Repeats are joined with the separator and bracketed, so "k=2|k=3" gives [2|3].
                // Whether brackets are stripped is decided by the first value alone: when it
                // starts with '[', each value loses its first and last character before joining,
                // so "k=[1|2]|k=[3]" gives [1|2|3] rather than a list of lists.
                for (int i = 0; i < KeyValueList.Count; i++)
                {
                    if (i == 0)
                    {
                        if (KeyValueList[i].Length > 0)
                        {
                            Start = KeyValueList[i].Substring(0, 1);
                        }
                        else
                        {
                            // An empty first value cannot start with '[', so setting Start to the
                            // separator just selects the plain join.
                            Start = p_Char_Margin;
                        }
                    }

                    //拿掉数组的括号,让它变成List<string>便于转换
                    if (Start == "[")
                    {
                        Val += p_Char_Margin + KeyValueList[i].Substring(1, KeyValueList[i].Length - 2);
                    }
                    else
                    {
                        Val += p_Char_Margin + KeyValueList[i];
                    }
                }

                // Drops the separator written before the first value.
                if (Val.Length > p_Char_Margin.Length)
                {
                    Val = Val.Substring(p_Char_Margin.Length);
                }

                Val = "[" + Val + "]";

                Out_KeyValue[de.Key] = Val;
            }

            return Out_KeyValue;
        }
        /// <summary> 筛选所有可能的键值对,然后通过回调发现键添加到p_DiscoverKeyValues </summary>
        /// <param name="p_TxT"></param>
        /// <param name="p_Char_Equals"></param>
        /// <param name="p_Char_Margin"></param>
        /// <param name="p_Wipe_Noise"></param>
        /// <param name="p_DiscoverKeyValue"></param>
        public void Keys_Filter(string p_TxT, string p_Char_Equals, string p_Char_Margin, bool p_Wipe_Noise, EventHandler p_DiscoverKeyValue, object p_UserState)
        {
            // Empty text reports nothing. The equals and separator strings must differ, because
            // the scan finds the equals sign first and then looks back for the separator.
            if (p_TxT == null || p_TxT == "")
            {
                return;
            }

            if (p_Char_Equals == p_Char_Margin)
            {
                throw new Exception("【等于符】和【分隔符】不能相同");
            }

            // These fields persist on the instance between calls, so each scan starts by clearing
            // them.
            m_Func_Matches_Brackets_Type = "";
            m_Func_Matche_Equals_Index = -1;
            m_Func_Matche_Margin__Index = -1;
            m_Func_Matches_LeftCharTotal = 0;
            m_Func_Matche_Key_Bin_Index = 0;
            m_Func_Matche_Val_Bin_Index = 0;
            m_Func_Matche_Key_______ = "";
            m_Func_Matche_Value_____ = "";
            m_Func_Matche_UseLess = 0;

            // Each pass reads one pair: find the next equals sign at or after the key start, cut
            // the key back to the last separator before it, find where the value ends, report the
            // pair, then move the key start past the value and one separator. For "a=1|b=2" the
            // passes report a with 1 and b with 2, then stop as the key start passes the end.
            while ((m_Func_Matche_Equals_Index = p_TxT.IndexOf(p_Char_Equals, m_Func_Matche_Key_Bin_Index)) > -1)//先找等号,有可能没有获得分隔符(最后一個)
            {
                //查找最后一个分割符号的位置
                LastIndexOf(p_TxT, p_Char_Margin, m_Func_Matche_Key_Bin_Index, m_Func_Matche_Equals_Index, ref m_Func_Matche_Margin__Index, ref m_Func_Matche_UseLess);

                //获取key
                if (m_Func_Matche_Margin__Index > -1 && m_Func_Matche_Margin__Index < m_Func_Matche_Equals_Index)
                {
                    // The key runs from just after that separator to the equals sign, so text
                    // between the previous value and that separator is skipped: "a=1|junk|b=2"
                    // reports a and b only.
                    m_Func_Matche_Key_______ = p_TxT.Substring(m_Func_Matche_Margin__Index + p_Char_Margin.Length,
                      m_Func_Matche_Equals_Index - m_Func_Matche_Margin__Index - p_Char_Margin.Length);
                }
                else
                {
                    // No separator between the key start and the equals sign, as for the first key
                    // of the text: the key is everything from the key start.
                    m_Func_Matche_Key_______ = p_TxT.Substring(m_Func_Matche_Key_Bin_Index,
                      m_Func_Matche_Equals_Index - m_Func_Matche_Key_Bin_Index);
                }

                //去掉双引号
                if (m_Func_Matche_Key_______.Contains("\""))
                {
                    // A key containing a quote is replaced by the first piece Text.Filter returns
                    // for the quote pair; otherwise the key is only trimmed at both ends.
                    m_Func_Matche_Key_______ = Text.Filter(m_Func_Matche_Key_______,
                        "\"", "\"",
                        StringComparison.OrdinalIgnoreCase,
                        System.Global.Text.Filter_Type.OnlyBin)[0];

                }
                else //去掉前后空白符
                {
                    m_Func_Matche_Key_______ = Text.TrimLeft___ToText(m_Func_Matche_Key_______, false);
                    m_Func_Matche_Key_______ = Text.TrimRight__ToText(m_Func_Matche_Key_______, false);
                }

                // A key that ends up empty, as in "=1", stops the scan with an exception rather
                // than being reported.
                if (m_Func_Matche_Key_______ == "")
                {
                    throw new Exception("不符合规范的Json字符串:找不到Key");
                }

                switch (Key_Transcoding)
                {
                    case Transcoding_Key.LowerCase:
                        m_Func_Matche_Key_______ = m_Func_Matche_Key_______.ToLower();
                        break;
                    case Transcoding_Key.UpperCase:
                        m_Func_Matche_Key_______ = m_Func_Matche_Key_______.ToUpper();
                        break;
                    default:

                        break;
                }

                //value的起始位置 = 匹配截取的开始位置 + 要截取字符的长度  +  处理截取的偏移 

                m_Func_Matche_Val_Bin_Index = m_Func_Matche_Equals_Index + p_Char_Equals.Length;
                // Moves the value start past spaces, tabs, CR, LF and VT, but stops on a character
                // equal to a one-character separator, so with a newline separator an empty value
                // before a line break stays empty. Reaching the end of the text marks the value
                // empty by using the separator as its type.
                while (true)
                {
                    if (m_Func_Matche_Val_Bin_Index == p_TxT.Length)
                    {
                        m_Func_Matches_Brackets_Type = p_Char_Margin;
                        break;
                    }
                    else
                    {
                        //跳过前面的空白字符,主要是命中了换行符 \r \n
                        m_Func_Matches_Brackets_Type = p_TxT.Substring(m_Func_Matche_Val_Bin_Index, 1);
                        if (m_Func_Matches_Brackets_Type != p_Char_Margin &&
                          (m_Func_Matches_Brackets_Type == " "
                          || m_Func_Matches_Brackets_Type == "\t"
                          || m_Func_Matches_Brackets_Type == "\r"
                          || m_Func_Matches_Brackets_Type == "\n"
                          || m_Func_Matches_Brackets_Type == "\v")
                          )
                        {
                            m_Func_Matche_Val_Bin_Index++;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                //获取换行符的位置
                if (m_Func_Matches_Brackets_Type == "\"")
                {
                    // A quote directly followed by '[' or '{' is first tried as text holding a
                    // bracketed form, to be closed by ]" or }" together rather than by the next
                    // quote alone.
                    if (m_Func_Matche_Val_Bin_Index + 1 < p_TxT.Length)
                    {
                        m_Func_Matches_Brackets_Type = p_TxT.Substring(m_Func_Matche_Val_Bin_Index + 1, 1);
                        if (m_Func_Matches_Brackets_Type == "[")
                        {
                            //转换成文本的情况:文本也是括号维形式 [] {}
                            m_Func_Matches_Brackets_Type = "\"[";
                            m_Func_Matches_BracketsRight = "]\"";
                        }
                        else if (m_Func_Matches_Brackets_Type == "{")
                        {
                            //转换成文本的情况:文本也是括号维形式 [] {}
                            m_Func_Matches_Brackets_Type = "\"{";
                            m_Func_Matches_BracketsRight = "}\"";
                        }
                        else
                        {
                            m_Func_Matches_Brackets_Type = "\"";
                            m_Func_Matches_BracketsRight = "\"";
                        }
                    }
                    else
                    {
                        m_Func_Matches_Brackets_Type = "\"";
                        m_Func_Matches_BracketsRight = "\"";
                    }
                }
                else if (m_Func_Matches_Brackets_Type == "{")
                {
                    m_Func_Matches_BracketsRight = "}";
                }
                else if (m_Func_Matches_Brackets_Type == "[")
                {
                    m_Func_Matches_BracketsRight = "]";
                }

                // For quoted and bracketed values, Text.GetSpouse searches from just after the
                // opening mark for the closing mark paired with it, and the value then includes
                // both marks. For "a=[1|2]|b=3" the value is [1|2] and the next key starts after
                // the separator that follows the ].
                if (m_Func_Matches_Brackets_Type == "\"[" || m_Func_Matches_Brackets_Type == "\"{" || m_Func_Matches_Brackets_Type == "\"" || m_Func_Matches_Brackets_Type == "[" || m_Func_Matches_Brackets_Type == "{")
                {
                    m_Func_Matches_LeftCharTotal = 0;
                    m_Func_Matche_Margin__Index = Text.GetSpouse(p_TxT, m_Func_Matches_Brackets_Type, m_Func_Matches_BracketsRight, StringComparison.Ordinal, m_Func_Matche_Val_Bin_Index + m_Func_Matches_Brackets_Type.Length, p_TxT.Length, ref m_Func_Matches_LeftCharTotal);
                    // A quoted value that only begins with a bracket, such as "[x", has no bracket
                    // and quote pair to end it; it is then paired as plain quoted text.
                    if (m_Func_Matche_Margin__Index == -1 && (m_Func_Matches_Brackets_Type == "\"[" || m_Func_Matches_Brackets_Type == "\"{"))
                    {
                        m_Func_Matches_Brackets_Type = "\"";
                        m_Func_Matches_BracketsRight = "\"";
                        m_Func_Matche_Margin__Index = Text.GetSpouse(p_TxT, m_Func_Matches_Brackets_Type, m_Func_Matches_BracketsRight, StringComparison.Ordinal, m_Func_Matche_Val_Bin_Index + m_Func_Matches_Brackets_Type.Length, p_TxT.Length, ref m_Func_Matches_LeftCharTotal);
                    }

                    if (m_Func_Matche_Margin__Index == -1)
                    {
                        // No closing mark: the scan stops here, keeping the pairs already reported
                        // and leaving the rest of the text unread.
                        break;//出错了
                    }
                    else
                    {
                        m_Func_Matche_Margin__Index += m_Func_Matches_BracketsRight.Length;
                    }
                }
                //没有转换,直接读取换行字符
                else if (m_Func_Matches_Brackets_Type == p_Char_Margin)
                {
                    // Empty value: its end is where the separator starts, so the next key begins
                    // just past that separator.
                    m_Func_Matches_LeftCharTotal = 0;
                    m_Func_Matche_Margin__Index = m_Func_Matche_Val_Bin_Index;
                }
                else
                {
                    // Plain value: it runs up to the next separator after its first character, or
                    // to the end of the text; "" as its type marks it for noise wiping below.
                    m_Func_Matches_Brackets_Type = "";
                    m_Func_Matche_Margin__Index = p_TxT.IndexOf(p_Char_Margin, m_Func_Matche_Val_Bin_Index + 1);
                    if (m_Func_Matche_Margin__Index == -1)
                    {
                        m_Func_Matche_Margin__Index = p_TxT.Length;
                    }
                }

                // An empty value is reported as "", which Tree_Decode turns into null.
                if (m_Func_Matches_Brackets_Type == p_Char_Margin)
                {
                    m_Func_Matche_Value_____ = "";
                }
                else
                {
                    // Takes the characters from the value start up to, not including, the end
                    // index; for bracketed values that index is already past the closing mark.
                    m_Func_Matche_Value_____ = p_TxT.Substring(m_Func_Matche_Val_Bin_Index, m_Func_Matche_Margin__Index - 1 - m_Func_Matche_Val_Bin_Index + 1);

                    if ((m_Func_Matches_Brackets_Type == ""))
                    {
                        if (p_Wipe_Noise)
                        {
                            // With noise wiping on, only plain unbracketed values have surrounding
                            // blanks and marks trimmed ('-' stops the left trim, so a minus sign
                            // stays); quoted and bracketed values are kept as written.
                            m_Func_Matche_Value_____ = Text.TrimLeft___ToText(Text.TrimRight__ToText(m_Func_Matche_Value_____, true), true, new char[] { '-' });
                        }
                    }
                }

                // Reports the pair with p_UserState as given; each repeat of a key is reported
                // separately, leaving any merging to the callback.
                p_DiscoverKeyValue.Invoke(m_Func_Matche_Key_______, m_Func_Matche_Value_____, p_UserState);

                // The next key search starts one separator length past the value's end; the loop
                // ends when that reaches the end of the text or when no equals sign is left.
                m_Func_Matche_Key_Bin_Index = m_Func_Matche_Margin__Index + p_Char_Margin.Length;

                if (m_Func_Matche_Key_Bin_Index >= p_TxT.Length)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Inside this class the name EventHandler means this delegate, not System.EventHandler;
        /// Keys_Filter calls it once per pair with the key, the value text and the caller's state
        /// object.
        /// </summary>
        public delegate object EventHandler(string Key, object Value, object UserState);

        /// <summary>
        /// Choices for Key_Transcoding; Unaltered is the field's default.
        /// </summary>
        public enum Transcoding_Key
        {
            Unaltered,
            UpperCase,
            LowerCase
        }

        /// <summary>
        /// 处理重复的键
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <param name="UserState"></param>
        /// <returns></returns>
        private object Func_Matche(string Key, object Value, object UserState)
        {
            // UserState must be the Dictionary<string, List<string>> that Keys_Matche supplies;
            // each value is appended to its key's list, created on first sight, so "k=1|k=2"
            // leaves k holding "1" and "2" in scan order.
            Dictionary<string, System.Collections.Generic.List<string>> keyValues = UserState as Dictionary<string, System.Collections.Generic.List<string>>;
            if (!keyValues.ContainsKey(Key))
            {
                keyValues.Add(Key, new System.Collections.Generic.List<string>());
            }

            keyValues[Key].Add(Value.ToString());

            return null;
        }

        #endregion
        #region --------------------> 公有方法

        /// <summary>
        /// Repeats the padding p_Count times: "\t" with 2 gives two tabs, and a count of zero or
        /// less gives an empty string. The encoders pass the nesting level as the count.
        /// </summary>
        public string GetText_From_TabChar(string p_FormatPadding, int p_Count)
        {
            string temp_Value = "";
            for (int i = 0; i < p_Count; i++)
            {
                temp_Value += p_FormatPadding;
            }

            return temp_Value;
        }

        /// <summary>
        /// Finds the last occurrence of p_Child starting at or after p_Index_Bin and before
        /// p_Index_End and writes it to p_Index_This, which keeps the caller's value when there is
        /// none. p_Index_Next ends as the first occurrence at or past p_Index_End, or -1. It
        /// recurses once per occurrence: in "a|b|c=1" with "|", start 0 and end 5 it finds 1, then
        /// 3, then stops with p_Index_This 3 and p_Index_Next -1.
        /// </summary>
        public void LastIndexOf(string p_Text, string p_Child, int p_Index_Bin, int p_Index_End, ref int p_Index_This, ref int p_Index_Next)
        {
            p_Index_Next = p_Text.IndexOf(p_Child, p_Index_Bin);//查找当前要查找的索引值
            if (p_Index_Next == -1)
            {
                return; //单例h没找到,就不继续往下找了
            }

            if (p_Index_Next >= p_Index_End)
            {
                return;//单层判重:超出查找范围,就不继续往下找了
            }

            p_Index_This = p_Index_Next;//单层判重:存储找到后的索引位置
            LastIndexOf(p_Text, p_Child, p_Index_This + p_Child.Length, p_Index_End, ref p_Index_This, ref p_Index_Next);
        }

        #region --------------------> Convert

        /// <summary>
        /// A null dictionary returns null; otherwise its entries are copied into a new collection
        /// by Convert____KV_to_NV.
        /// </summary>
        public NameValueCollection Convert____Dictionary_To_NameValueCollection(Dictionary<string, object> p_Dictionary, string p_Array_Separator)
        {
            if (p_Dictionary == null)
            {
                return null;
            }

            NameValueCollection temp_NV = new NameValueCollection();

            Convert____KV_to_NV(p_Dictionary, temp_NV, p_Array_Separator);
            return temp_NV;
        }
        /// <summary>
        /// 推荐使用:与Convert____Dictionary_To_NameValueCollection函数效果相同,只是需要外部提供存放结果的容器
        /// </summary>
        /// <param name="in_KeyValue"></param>
        /// <param name="out_NV"></param>
        /// <returns></returns>
        public void Convert____KV_to_NV(Dictionary<string, object> in_KV, NameValueCollection out_NV, string p_Array_Separator)
        {
            if (in_KV == null)
            {
                return;
            }

            StringBuilder temp_stringBuilder = new StringBuilder();
            // Null values are skipped, so their keys are absent from the collection; arrays are
            // joined into one line with p_Array_Separator, and other values, nested dictionaries
            // included, are stored as their ToString text. Assigning through the indexer replaces
            // any value the collection already held for that key.
            foreach (KeyValuePair<string, object> temp_key in in_KV)
            {
                if (temp_key.Value != null)
                {
                    if (temp_key.Value is Array)
                    {
                        // The shared builder is emptied before each array, because
                        // Convert____Array_to_Line removes its first separator from the builder's
                        // start.
                        temp_stringBuilder.Remove(0, temp_stringBuilder.Length);
                        // Any array is joined by its items' text, Json_Decode's object[] too.
                        Convert____Array_to_Line(temp_key.Value as Array, p_Array_Separator, temp_stringBuilder);//只下一级的数组

                        out_NV[temp_key.Key] = temp_stringBuilder.ToString();
                    }
                    else
                    {
                        out_NV[temp_key.Key] = temp_key.Value.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Writes the separator before each item, then removes the first p_Array_Separator.Length
        /// characters, so {1, 2, 3} with "," gives "1,2,3" when the builder starts empty; an empty
        /// array writes nothing, and a null item adds only its separator.
        /// </summary>
        public void Convert____Array_to_Line(Array p_Temp_List, string p_Array_Separator, StringBuilder temp_StringBuilder)
        {
            for (int i = 0; i < p_Temp_List.Length; i++)
            {
                temp_StringBuilder.Append(p_Array_Separator);
                temp_StringBuilder.Append(p_Temp_List.GetValue(i));
            }

            if (temp_StringBuilder.Length > 0)
            {
                temp_StringBuilder.Remove(0, p_Array_Separator.Length);
            }
        }

        #endregion

        #region --------------------> Convert URL to ...

        /// <summary>
        /// Every byte of the encoded text is escaped, letters and digits included, and p_Encoding
        /// decides the bytes, so "é" becomes one escape under Latin-1 and two under UTF-8.
        /// </summary>
        public void UrlEncode(string in_Text, StringBuilder out_StringBuilder, Encoding p_Encoding)
        {
            // BitConverter writes bytes as uppercase hex pairs joined by "-". Putting "%" in front
            // and replacing each "-" gives "%41%42" for "AB"; empty input writes nothing.
            if (in_Text.Length > 0) out_StringBuilder.Append("%");
            //把网站名称打包成 负载数据包 (String to Byte)
            out_StringBuilder.Append(BitConverter.ToString(p_Encoding.GetBytes(in_Text)).Replace("-", "%"));
        }

        /// <summary>
        /// Same bytes as UrlEncode, written as "%" plus two lowercase hex digits each, so a byte of
        /// 255 gives %ff; empty text writes nothing.
        /// </summary>
        public void UrlEncode_Other(string in_Text, StringBuilder out_StringBuilder, Encoding p_Encoding)
        {
            //把网站名称打包成 负载数据包 (String to Byte)
            byte[] networkBytes = p_Encoding.GetBytes(in_Text);

            for (int i = 0; i < networkBytes.Length; i++)
            {
                out_StringBuilder.Append("%");
                out_StringBuilder.Append(networkBytes[i].ToString("x2"));
            }
        }

        /// <summary>URL解码(自动适配Asp中文编码)</summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string UrlDecode(string p_Text)
        {
            // Encoding.Default here is the static property of System.Text.Encoding: the system
            // ANSI code page on .NET Framework and UTF-8 on .NET Core and later.
            return UrlDecode(p_Text, Encoding.Default);
        }
        /// <summary>URL解码</summary>
        /// <param name="text"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public string UrlDecode(string p_Text, Encoding p_Encoding)
        {
            // Sized to the text length, an upper bound, since each character adds at most one
            // byte.
            List<byte> bytes = new List<byte>(p_Text.Length);
            string hex = "";

            char chr = '\x0';
            // A '%' takes the next two characters as one hex byte and moves on three; any other
            // character is added as its own code, so "A%42" gives bytes 0x41 and 0x42 and decodes
            // to "AB", and '+' stays a plus sign. A '%' with fewer than two characters after it
            // throws ArgumentOutOfRangeException, non-hex digits throw FormatException, and a
            // character above code 255 throws OverflowException.
            for (int i = 0, l = p_Text.Length; i < l;)
            {
                //以%开头,则一组占用3个字符
                if (p_Text[i] == '%')
                {
                    //每个连续组 做拼接累加 都是以%开头
                    hex = p_Text.Substring(i + 1, 2);
                    bytes.Add(Convert.ToByte(hex, 16));
                    i += 3;
                }
                else
                {
                    //占1个长度
                    chr = p_Text[i];
                    bytes.Add(Convert.ToByte(chr));
                    i++;
                }
            }

            // All bytes are decoded in one call, so a multi-byte character spread over several
            // escapes comes out as one character.
            byte[] netWorkBytes = bytes.ToArray();

            //解码
            return p_Encoding.GetString(netWorkBytes);
        }

        #endregion

        #endregion
    }
}
