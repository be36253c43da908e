/*
 * Finds and cuts text around paired markers, where nested pairs are matched, and also trims and
 * splits strings. GetSpouse is the core step: it starts just past an opening marker and tracks how
 * many openings are still unclosed until it reaches the closing marker that matches. Filter uses
 * it to pull out the text inside one pair or several pairs. The tag removal and
 * ChooseOuter/ChooseInner methods build on Filter. The list-filling Cleave uses Get_Leftmost and
 * GetSpouse to split on a separator without splitting inside a bracketed span. The class has no
 * fields, so each call depends only on its arguments.
 */
using System;
using System.Collections.Generic;


namespace System.Global
    {
    /// <summary>
    /// Holds no state, so the result of every method depends only on the arguments passed in.
    /// </summary>
    public class Text
        {
        #region TrimLeft/Right//――――――――――――――――――――――――――――――――――――――
        /// <summary>正字串左回修允許除框文字以外之字串</summary>
        public string TrimLeft___ToText(string p_Text, bool p_OnlyCharOrNumber)
            {
            // A null exception list means that only letters, digits and, when allowed, the 0x4E00
            // to 0x9FA5 range stop the trim.
            return this.TrimLeft___ToText(p_Text, p_OnlyCharOrNumber, null);
            }
        public string TrimLeft___ToText(string p_Text, bool p_OnlyCharOrNumber, char[] p_Exceptive)
            {
            // Scans left to right and returns the text from the first kept character onward. For
            // example, "--(abc" with exceptions {'('} gives "(abc", and with no exceptions gives
            // "abc".
            for (int ix = 0; ix < p_Text.Length; ix++)
                {
                if (p_Exceptive != null)
                    {
                    for (int jx = 0; jx < p_Exceptive.Length; jx++)
                        {
                        if (p_Text[ix] == p_Exceptive[jx]) { return p_Text.Substring(ix); }
                        }
                    }


                if (p_OnlyCharOrNumber == false)
                    {
                    // Characters in this code range count as kept only when p_OnlyCharOrNumber is
                    // false.
                    if (p_Text[ix] >= 0x4E00 && p_Text[ix] <= 0x9FA5)
                        {
                        return p_Text.Substring(ix);
                        }
                    }
                if (p_Text[ix] >= 'A' && p_Text[ix] <= 'Z')
                    {
                    return p_Text.Substring(ix);
                    }
                if (p_Text[ix] >= 'a' && p_Text[ix] <= 'z')
                    {
                    return p_Text.Substring(ix);
                    }
                if (p_Text[ix] >= '0' && p_Text[ix] <= '9')
                    {
                    return p_Text.Substring(ix);
                    }
                }
            // When no character is kept, including for empty input, the result is an empty string
            // rather than the input.
            return "";
            }
        /// <summary>正字串右修允許除框文字以外之字串</summary>
        public string TrimRight__ToText(string p_Text, bool p_OnlyCharOrNumber)
            {
            // With a null exception list, only letters, digits and, when allowed, the 0x4E00 to
            // 0x9FA5 range stop the trim.
            return this.TrimRight__ToText(p_Text, p_OnlyCharOrNumber, null);
            }
        public string TrimRight__ToText(string p_Text, bool p_OnlyCharOrNumber, char[] p_Exceptive)
            {
            // Scans right to left, and the result runs through the last kept character. For
            // example, "abc!!" gives "abc".
            for (int ix = p_Text.Length - 1; ix >= 0; ix--)
                {
                if (p_Exceptive != null)
                    {
                    for (int jx = 0; jx < p_Exceptive.Length; jx++)
                        {
                        if (p_Text[ix] == p_Exceptive[jx]) { return p_Text.Substring(0, ix + 1); }
                        }
                    }

                if (p_OnlyCharOrNumber == false)
                    {
                    if (p_Text[ix] >= 0x4E00 && p_Text[ix] <= 0x9FA5)
                        {
                        return p_Text.Substring(0, ix + 1);
                        }
                    }
                if (p_Text[ix] >= 'A' && p_Text[ix] <= 'Z')
                    {
                    return p_Text.Substring(0, ix + 1);
                    }
                if (p_Text[ix] >= 'a' && p_Text[ix] <= 'z')
                    {
                    return p_Text.Substring(0, ix + 1);
                    }
                if (p_Text[ix] >= '0' && p_Text[ix] <= '9')
                    {
                    return p_Text.Substring(0, ix + 1);
                    }
                }
            // When no character is kept, the whole text is dropped and an empty string is
            // returned.
            return "";
            }
        #endregion





        #region RemoveXmlTag//――――――――――――――――――――――――――――――――――――――
        /// <summary>移除文件內所有的XML付文字列</summary>
        /// <param name="p_Context">上下文</param>
        public string RemoveXmlTag_All(string p_Context)
            {
            // Filter with TextAll returns the inside of each successive top-level "<...>" pair.
            // For "<b>hi</b>" it returns "b" and "/b".
            string[] item = this.Filter(p_Context, "<", ">", StringComparison.OrdinalIgnoreCase, Filter_Type.TextAll);
            for (int ix = 0; ix < item.Length; ix++)
                {
                // Each found tag is rebuilt with its brackets and every copy of it is removed, so
                // "<b>hi</b>" becomes "hi".
                p_Context = p_Context.Replace("<" + item[ix] + ">", "");
                }
            return p_Context;
            }

        /// <summary>移除文件內最外層XML付文字列</summary>
        /// <param name="p_Context">上下文</param>
        public string RemoveXmlTag_Outermost(string p_Context)
            {
            string start = "<";
            string end = ">";

            int xf = 0;
            int xt = 0;
            int xn = 0;

            // Trace for "<a>text</a>": the first '<' is at 0 and the first '>' after it is at 2,
            // so xt is 3. The last '<' is at 7, so xn is 4 and the result is "text".
            xf = p_Context.IndexOf(start, StringComparison.Ordinal);
            xt = p_Context.IndexOf(end, xf + start.Length) + end.Length;
            xn = p_Context.LastIndexOf(start, StringComparison.Ordinal) - xt;
            // Text with no tag to remove, such as plain text, comes back as it is.
            if (xn < 0) { return p_Context; }

            // Only the first tag and the last '<' matter: everything between them, inner tags
            // included, is returned.
            return p_Context.Substring(xt, xn);
            }
        #endregion


        /// <param name="p_Context">上下文</param>
        public string ChooseOuter(string p_Context, string p_Markup_Bin, string p_Markup_End)
            {
            // OnlyBin takes the first opening marker and its nesting-aware match. "x[a[b]c]y" with
            // "[" and "]" gives "a[b]c", which is rebuilt here as "[a[b]c]".
            string[] item = this.Filter(p_Context, p_Markup_Bin, p_Markup_End, StringComparison.OrdinalIgnoreCase, Filter_Type.OnlyBin);
            // If there is no opening marker or no matching closing one, Filter returns an empty
            // array, so null here means not found.
            if (item == null || item.Length == 0) { return null; }

            if (item[0] != "")
                {
                return p_Markup_Bin + item[0] + p_Markup_End;
                }

            // A pair that is found but empty, such as "[]", returns "" instead of the two markers.
            return "";
            }

        /// <param name="p_Context">上下文</param>
        public string ChooseInner(string p_Context, string p_Markup_Bin, string p_Markup_End)
            {
            string[] item = this.Filter(p_Context, p_Markup_Bin, p_Markup_End, StringComparison.OrdinalIgnoreCase, Filter_Type.OnlyBin);
            if (item == null || item.Length == 0) { return null; }

            // Returns the inner text without its markers: "" for an empty pair, and null when no
            // pair is found.
            return item[0];
            }


        #region 私有 Filter//――――――――――――――――――――――――――――――――――――――
        /// <summary>
        /// Returns the smallest index at or after p_Start where any non-empty candidate occurs, and
        /// stores that candidate's array position in p_Twins_Index. On a tie the earlier array
        /// entry wins, because only a strictly smaller index replaces the current one. If nothing
        /// is found it returns -1 and leaves p_Twins_Index unchanged.
        /// </summary>
        private int Get_Leftmost(string p_Context, int p_Start, string[] p_Child
                                 , StringComparison p_StringComparison, ref int p_Twins_Index)
            {
            int ix = -1;
            int kx = 0;
            for (int jx = 0; jx < p_Child.Length; jx++)
                {
                // An empty candidate is skipped, since searching for "" would always match at
                // p_Start.
                if (p_Child[jx] == "") { continue; }
                kx = p_Context.IndexOf(p_Child[jx], p_Start, p_StringComparison);

                if (ix == -1)
                    {
                    if (kx > -1) { p_Twins_Index = jx; ix = kx; }
                    }
                else
                    {
                    if ((kx > -1) && (kx < ix)) { p_Twins_Index = jx; ix = kx; }
                    }
                }
            return ix;
            }



        /// <summary>過濾輸入字串</summary>
        /// <returns>陣列</returns>
        public string[] Filter(string p_Context
                                     , string p_Twins_Bin
                                     , string p_Twins_End
                                     , StringComparison p_StringComparison
                                     , Filter_Type p_FilterType
                )
            {
            // Null or empty text, or a null marker, gives an empty array.
            if (p_Context == null) { return new string[] { }; }
            if (p_Context == "") { return new string[] { }; }
            if (p_Twins_Bin == null) { return new string[] { }; }
            if (p_Twins_End == null) { return new string[] { }; }
            // When both markers are empty, the whole text counts as a single piece.
            if (p_Twins_Bin == "" && p_Twins_End == "") { return new string[] { p_Context }; }

            int xBinIndex = 0;
            int xEndIndex = 0;
            string xContext = "";
            int xStart = 0;
            int aMissingIndex = 0;

            List<string> results = new List<System.String>(99);

            xStart = 0;

            if (p_FilterType == Filter_Type.OnlyEnd)
                {
                // OnlyEnd starts from the last opening marker, so "[a][b]" gives "b".
                xBinIndex = p_Context.LastIndexOf(p_Twins_Bin, p_StringComparison);
                if (xBinIndex == -1) { return results.ToArray(); }

                // GetSpouse searches from just past the opening marker and returns the index of
                // its matching closing marker. The piece taken is the text strictly between the
                // two markers.
                xEndIndex = this.GetSpouse(p_Context, p_Twins_Bin, p_Twins_End, p_StringComparison, xBinIndex + p_Twins_Bin.Length, p_Context.Length, ref aMissingIndex);
                if (xEndIndex == -1) { return results.ToArray(); }

                xContext = p_Context.Substring(xBinIndex + p_Twins_Bin.Length, xEndIndex - xBinIndex - p_Twins_Bin.Length);

                results.Add(xContext);


                return results.ToArray();
                }
            else if (p_FilterType == Filter_Type.OnlyBin)
                {
                // OnlyBin uses only the first opening marker, so "[a][b]" gives "a".
                xBinIndex = p_Context.IndexOf(p_Twins_Bin, xStart, p_StringComparison);
                if (xBinIndex == -1) { return results.ToArray(); }

                xEndIndex = this.GetSpouse(p_Context, p_Twins_Bin, p_Twins_End, p_StringComparison, xBinIndex + p_Twins_Bin.Length, p_Context.Length, ref aMissingIndex);
                if (xEndIndex == -1) { return results.ToArray(); }

                xContext = p_Context.Substring(xBinIndex + p_Twins_Bin.Length, xEndIndex - xBinIndex - p_Twins_Bin.Length);

                results.Add(xContext);

                return results.ToArray();
                }

            // TextAll collects the pairs from left to right. Because the search resumes after each
            // closing marker, nested pairs stay inside their outer piece: "[a[b]][c]" gives "a[b]"
            // and "c". An opening marker with no match stops the loop, and the earlier pieces are
            // kept.
            while (true)
                {
                xBinIndex = p_Context.IndexOf(p_Twins_Bin, xStart, p_StringComparison);
                if (xBinIndex == -1) { break; }

                xEndIndex = this.GetSpouse(p_Context, p_Twins_Bin, p_Twins_End, p_StringComparison, xBinIndex + p_Twins_Bin.Length, p_Context.Length, ref aMissingIndex);
                if (xEndIndex == -1) { break; }

                xContext = p_Context.Substring(xBinIndex + p_Twins_Bin.Length, xEndIndex - xBinIndex - p_Twins_Bin.Length);

                results.Add(xContext);

                // The next search starts after the closing marker, which lies past the current
                // start, so the loop always moves forward.
                xStart = xEndIndex + p_Twins_End.Length;
                if (xStart <= -1) break;
                if (xStart >= p_Context.Length) break;
                }

            return results.ToArray();
            }

        #region 自定義剪斬//――――――――――――――――――――――――――――――――――――――
        /// <param name="p_Context">上下文</param>
        /// <param name="p_Separator">請求位置</param>
        public string[] Cleave(string p_Context, string p_Separator, StringComparison p_StringComparison, string[] p_Twins_Bin, string[] p_Twins_End)
            {
            // Null or empty text gives null here, while the other Cleave overloads return an empty
            // array.
            if (p_Context == null || p_Context == ("")) { return null; }
            // The piece count from the plain split is used only to size the list's starting
            // capacity.
            List<string> xGo = new List<System.String>(this.Cleave(p_Context, p_Separator, StringComparison.OrdinalIgnoreCase).Length);
            this.Cleave(p_Context, p_Separator, p_StringComparison, p_Twins_Bin, p_Twins_End, xGo);
            return xGo.ToArray();
            }
        /// <param name="p_Context">上下文</param>
        /// <param name="p_Separator">請求位置</param>
        public void Cleave(string p_Context, string p_Separator, StringComparison p_StringComparison, string[] p_Twins_Bin, string[] p_Twins_End, List<string> s_List)
            {
            // Splits on p_Separator but treats each span from an opening marker to its matching
            // closing marker as one unbroken unit, and appends the pieces to s_List. p_Twins_End
            // needs an entry for every index of p_Twins_Bin, because the same index selects both
            // markers. For example, "a,(b,c),d" with "," and "(" ")" gives "a", "(b,c)" and "d".
            string xContext = "";
            // Holds the piece being built across bracketed spans, until a separator or the end of
            // the text closes it.
            string aContext = "";

            //找左到最近字首位置
            int xBinIndex = 0;

            int aBinIndex = 0;
            int aEndIndex = 0;

            // Receives from Get_Leftmost which opening marker was nearest, and that index then
            // selects the matching closing marker.
            int aMissingIndex = 0;
            int aIndex = 0;

            //--------------------------------------------
            // -1 為沒找到，其他為找到
            // 切斷： 0 → p_Context.Length-1

            while (aIndex < p_Context.Length)
                {
                // A separator found right at aIndex ends the pending piece and is skipped whole.
                // Runs of separators therefore produce no empty items.
                xBinIndex = this.Get_Leftmost(p_Context, aIndex, new string[] { p_Separator }, p_StringComparison, ref aMissingIndex);
                if (xBinIndex == aIndex)
                    {
                    if (aContext != "") { s_List.Add(aContext); aContext = ""; }
                    aIndex += p_Separator.Length;
                    continue;
                    }

                // When no separator is left, the rest of the text, joined to any pending text,
                // becomes the last piece. An empty separator also ends up here on the first pass,
                // because Get_Leftmost skips empty candidates, so the whole text becomes one
                // piece.
                if (xBinIndex == -1)
                    {
                    xContext = p_Context.Substring(aIndex, p_Context.Length - aIndex);
                    xContext = aContext + xContext;
                    aContext = "";
                    s_List.Add(xContext);
                    break;
                    }

                // An opening marker that comes before the next separator means the separator may
                // lie inside brackets.
                aBinIndex = this.Get_Leftmost(p_Context, aIndex, p_Twins_Bin, p_StringComparison, ref aMissingIndex);
                if (aBinIndex > -1 && aBinIndex < xBinIndex)
                    {
                    int yy = 0;
                    // yy takes the nesting count, so aMissingIndex keeps the index of the chosen
                    // marker.
                    aEndIndex = this.GetSpouse(p_Context, p_Twins_Bin[aMissingIndex], p_Twins_End[aMissingIndex], p_StringComparison, aBinIndex + 1, p_Context.Length, ref yy);
                    if (aEndIndex > -1)
                        {
                        xBinIndex = aEndIndex;
                        }
                    else { xBinIndex = aBinIndex + 1; }

                    // The span through the closing marker is added to the pending text, and
                    // scanning resumes after it. In the example, "(b,c)" is held here and then
                    // emitted by the comma that follows it.
                    aContext = aContext + p_Context.Substring(aIndex, xBinIndex - aIndex + p_Twins_End[aMissingIndex].Length);
                    aIndex = xBinIndex + p_Twins_End[aMissingIndex].Length;
                    // A span that ends the text is emitted here, because otherwise the loop would
                    // exit with the span still pending.
                    if (aIndex == p_Context.Length)
                        {
                        s_List.Add(aContext);
                        aContext = "";
                        break;
                        }
                    continue;
                    }


                // In the ordinary case, the pending text plus the text up to the separator forms
                // one piece.
                xContext = p_Context.Substring(aIndex, xBinIndex - aIndex);
                xContext = aContext + xContext;
                aContext = "";

                s_List.Add(xContext);
                aIndex = xBinIndex + p_Separator.Length;
                //--------------------------------------------
                }
            }


        /// <param name="p_Context">上下文</param>
        /// <param name="p_Separator">請求位置</param>
        public string[] Cleave(string p_Context, string p_Separator, StringComparison p_StringComparison)
            {
            // Passing the full length means the whole text is searched.
            return this.Cleave(p_Context, p_Separator, p_StringComparison, p_Context.Length);
            }
        /// <param name="p_Context">上下文</param>
        /// <param name="p_Separator">請求位置</param>
        /// <param name="p_Count">字數</param>
        public string[] Cleave(string p_Context, string p_Separator, StringComparison p_StringComparison, int p_Count)
            {
            // Returns an empty array for null or empty text or separator, or for a search window
            // shorter than the separator.
            if (p_Context == null) { return new string[] { }; }
            if (p_Context == "") { return new string[] { }; }
            if (p_Separator == null) { return new string[] { }; }
            if (p_Separator == "") { return new string[] { }; }
            if (p_Count < p_Separator.Length) { return new string[] { }; }
            // A count larger than the text is clamped to the text's length.
            if (p_Count > p_Context.Length) { p_Count = p_Context.Length; }

            List<string> xGo = new List<System.String>(99);
            int xBinIndex = 0;
            int xEndIndex = 0;

            do
                {
                // Searches only within the first p_Count characters. Unlike the list-filling
                // overload, adjacent separators produce empty items: "a,,b" gives "a", "" and "b".
                xBinIndex = p_Context.IndexOf(p_Separator, xEndIndex, p_Count - xEndIndex, p_StringComparison);
                if (xBinIndex > -1)
                    {
                    xGo.Add(p_Context.Substring(xEndIndex, xBinIndex - xEndIndex));
                    xEndIndex = xBinIndex + p_Separator.Length;
                    }
                else//找不到字尾
                    {
                    // The last piece runs to the end of the whole text, not just to p_Count. So
                    // "a,b,c" with a count of 2 gives "a" and "b,c".
                    xGo.Add(p_Context.Substring(xEndIndex));
                    }
                } while (xBinIndex > -1);

            return xGo.ToArray();
            }


        #endregion

        #region GetSpouse/Degree//――――――――――――――――――――――――――――――――――――――
        /// <param name="p_Context">上下文</param>
        /// <param name="p_EndChar">字尾：不支持字符 &lt;sender/&gt;</param>
        public int GetSpouse(string p_Context, string p_BinChar, string p_EndChar, StringComparison p_StringComparison
                             , int p_Start, int p_Length, ref int p_Missing)
            {
            // With an empty closing marker the match is the end of the text. With an empty opening
            // marker there is no nesting, so the next closing marker is the match. In both cases
            // p_Missing is left unchanged.
            if (p_EndChar == "") { return p_Context.Length; }
            if (p_BinChar == "") { return p_Context.IndexOf(p_EndChar, p_Start, p_StringComparison); }

            // p_Missing counts the openings not yet closed. It starts at 1 for the opening the
            // caller has already passed, and any value passed in is discarded.
            p_Missing = 1;
            int xStringIndexOf = 0;
            int yStringIndexOf = 0;

            // Trace for "(x(y)z)" starting at 1: the '(' at 2 raises the count to 2, the ')' at 4
            // lowers it to 1, and the ')' at 6 lowers it to 0, so 6 is returned. p_Length only
            // limits where the loop may go on; each IndexOf still searches to the end of the text.
            while (p_Start < p_Length)
                {
                yStringIndexOf = p_Context.IndexOf(p_EndChar, p_Start, p_StringComparison);
                xStringIndexOf = p_Context.IndexOf(p_BinChar, p_Start, p_StringComparison);
                // If there is no closing marker ahead, the result is -1 whatever the depth.
                if (yStringIndexOf == -1) { return -1; }

                if (xStringIndexOf > -1)
                    {
                    // Whichever of the next closing or opening marker comes first is consumed. On
                    // a tie the closing marker wins, so identical markers, such as a quote on both
                    // sides, pair with the next occurrence.
                    if (yStringIndexOf <= xStringIndexOf)
                        {
                        p_Missing--;
                        p_Start = yStringIndexOf + p_EndChar.Length;
                        }
                    else
                        {
                        p_Missing++;
                        p_Start = xStringIndexOf + p_BinChar.Length;
                        }
                    }
                else
                    {
                    p_Missing--;
                    p_Start = yStringIndexOf + p_EndChar.Length;
                    }
                if (p_Missing == 0) { return yStringIndexOf; }
                }
            return -1;
            }

        /// <param name="p_Context">上下文</param>
        /// <param name="p_Twins_End">字尾：不支持字符 &lt;sender/&gt;</param>
        protected int GetSpouseDegree(string p_Context, string p_Twins_Bin, string p_Twins_End, int p_StartPoint, ref int p_MarkBinSum)
            {
            // Uses ordinal comparison and the whole text as the limit. p_MarkBinSum comes back
            // holding the remaining open count that GetSpouse computed.
            return this.GetSpouse(p_Context, p_Twins_Bin, p_Twins_End, StringComparison.Ordinal, p_StartPoint, p_Context.Length, ref p_MarkBinSum);
            }

        /// <param name="p_Context">上下文</param>
        /// <param name="p_Twins_End">字尾：不支持字符 &lt;sender/&gt;</param>
        private int GetSpouseDegree(string p_Context, string p_Twins_Bin, string p_Twins_End, int p_StartPoint
                                    , ref int p_Forever_Input_Zero_____Other_Bin, int p_Forever_Input_Zero_____Index_Bin, int p_Forever_Input_Zero_____Index_End)

            {
            // Recursive matcher. Other_Bin counts the openings beyond the first one, and 0 means
            // balanced. The two index parameters are overwritten on every call, so the values
            // passed in have no effect. Each call consumes one marker, so the recursion depth
            // grows with the number of markers passed.
            if (p_StartPoint >= p_Context.Length) { return -1; }

            //Index_End
            if (p_Twins_End == "") { p_Forever_Input_Zero_____Index_End = p_Context.Length; }
            else
                {
                // Unlike GetSpouse, these searches use the culture-sensitive IndexOf(string, int)
                // overload.
                p_Forever_Input_Zero_____Index_End = p_Context.IndexOf(p_Twins_End, p_StartPoint);
                }
            // A missing closing marker is treated as the end of the text for the comparison below.
            if (p_Forever_Input_Zero_____Index_End == -1) { p_Forever_Input_Zero_____Index_End = p_Context.Length; }

            //Index_Bin
            if (p_Twins_Bin == "") { p_Forever_Input_Zero_____Index_Bin = -1; }
            else
                {
                p_Forever_Input_Zero_____Index_Bin = p_Context.IndexOf(p_Twins_Bin, p_StartPoint);
                }

            // When a closing marker comes first, or no opening marker lies ahead, one level is
            // closed, or the search ends if the depth is zero.
            if (p_Forever_Input_Zero_____Index_End <= p_Forever_Input_Zero_____Index_Bin || p_Forever_Input_Zero_____Index_Bin == -1)
                {
                if (p_Forever_Input_Zero_____Other_Bin == 0)
                    {
                    if (p_Twins_End != (""))
                        {
                        // At depth zero, a closing marker that was not found gives -1, while an
                        // empty closing marker gives the text length.
                        if (p_Forever_Input_Zero_____Index_End == p_Context.Length) { p_Forever_Input_Zero_____Index_End = -1; }
                        }
                    return p_Forever_Input_Zero_____Index_End;
                    }

                p_Forever_Input_Zero_____Other_Bin--;

                // Steps past the consumed marker; an empty marker advances one character so that
                // the recursion still moves forward.
                if (p_Twins_End.Length == 0) { p_StartPoint = p_Forever_Input_Zero_____Index_End + 1; }
                else { p_StartPoint = p_Forever_Input_Zero_____Index_End + p_Twins_End.Length; }
                }
            else
                {
                // An opening marker came first, so one more level is open.
                p_Forever_Input_Zero_____Other_Bin++;

                if (p_Twins_Bin.Length == 0) { p_StartPoint = p_Forever_Input_Zero_____Index_Bin + 1; }
                else { p_StartPoint = p_Forever_Input_Zero_____Index_Bin + p_Twins_Bin.Length; }
                }

            return this.GetSpouseDegree(p_Context, p_Twins_Bin, p_Twins_End, p_StartPoint
                                        , ref p_Forever_Input_Zero_____Other_Bin, p_Forever_Input_Zero_____Index_Bin, p_Forever_Input_Zero_____Index_End);
            }
        #endregion

        #endregion
        /// <summary>
        /// Selects what Filter returns. TextAll returns each successive top-level pair, OnlyBin
        /// returns the first pair, and OnlyEnd returns the pair opened by the last opening marker.
        /// </summary>
        public enum Filter_Type
            {
            TextAll,
            OnlyBin,
            OnlyEnd,
            }
        }
}
