/*
 * Stores cookies in a nested dictionary keyed by domain, then path, then cookie name, where each
 * cookie's attributes sit in a NameValueCollection and the "value" entry holds its value.
 * GetCookie selects cookies whose domain key is a suffix of the request host and whose path key is
 * a prefix of the request path, and joins them into one Cookie header string. SetCookie only
 * rewrites the value of cookies already stored. ToString prints the whole tree. All three methods
 * reuse the two scratch fields below, so they share that state whenever they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Http
{
    /* 对Cookie管理
     */
    public class HttpCookieParser : Dictionary<string, Dictionary<string, Dictionary<string, NameValueCollection>>>
    {
        #region 变量  - variable
        /// <summary>
        /// Scratch reference to the attribute collection of the cookie being visited; each method
        /// overwrites it, and it holds no meaning between calls.
        /// </summary>
        NameValueCollection ___COOKIE_ARGS_LIST;
        /// <summary>
        /// Scratch reference to the name-to-cookie map of the path being visited; it is reassigned
        /// inside every loop that uses it.
        /// </summary>
        Dictionary<string, NameValueCollection> ___COOKIE_NAME_LIST;
        #endregion
        #region 【CookieContainer】代码内容  - CookieContainer component code
        public string GetCookie(Uri p_Uri)
        {
            string _domain = "." + p_Uri.Host;
            string _cookiestring = "";
            // 遍历域名
            foreach (var item in this)
            {
                if (_domain.EndsWith(item.Key))
                {
                    // 遍历路径
                    foreach (var item2 in item.Value)
                    {
                        // Path keys match by prefix on path plus query, so a "/" key matches every
                        // request and "/api" matches "/api/x?y=1".
                        if (p_Uri.PathAndQuery.StartsWith(item2.Key))
                        {
                            // 提取COOKIE列表
                            ___COOKIE_NAME_LIST = item2.Value;
                            foreach (var item3 in ___COOKIE_NAME_LIST)
                            {
                                // 一级键:域名不可控，如果访问的网站没有cookie，不知道域名
                                // 二级键:路由，基本上手工填写的就是这个
                                // 三级键:cookie名称
                                // 四级键:最后一级就是那些小键值对了
                                ___COOKIE_ARGS_LIST = item3.Value;
                                // Each pair is added with a leading "; ". A cookie with no "value"
                                // entry gives null from the NameValueCollection indexer, which
                                // concatenates as an empty string, so it becomes "name=".
                                _cookiestring += "; " + item3.Key + "=" + ___COOKIE_ARGS_LIST["value"];
                            }
                        }
                    }
                }
            }
            if (_cookiestring.Length > 0)
            {
                // Removes the separator in front of the first pair, so "; a=1; b=2" becomes "a=1;
                // b=2"; if nothing matched, the empty string is returned unchanged.
                _cookiestring = _cookiestring.Substring(2);
            }
            return _cookiestring;
        }
        /// <summary>
        /// Only cookies already stored under p_Name are changed, and every domain and path holding
        /// that name is updated. Unknown names add nothing and return "", otherwise the result is
        /// "name=value".
        /// </summary>
        public string SetCookie(string p_Name, string p_Value)
        {
            string _cookiestring = "";
            // 遍历域名和路径,更新所有同名的COOKIE
            foreach (var item in this)
            {
                foreach (var item2 in item.Value)
                {
                    ___COOKIE_NAME_LIST = item2.Value;
                    if (___COOKIE_NAME_LIST.ContainsKey(p_Name))
                    {
                        ___COOKIE_ARGS_LIST = ___COOKIE_NAME_LIST[p_Name];
                        ___COOKIE_ARGS_LIST["value"] = p_Value;
                        _cookiestring = p_Name + "=" + p_Value;
                    }
                }
            }
            return _cookiestring;
        }
        #endregion
        /// <summary>
        /// Writes domains at column 0, paths after one tab, cookie names after two tabs and each
        /// attribute as key=value after three tabs, one entry per line.
        /// </summary>
        public override string ToString()
        {
            string _Key = "", _Value = "";
            string _Results = "";
            // 一级键:域名不可控，如果访问的网站没有cookie，不知道域名
            // 二级键:路由，基本上手工填写的就是这个
            // 三级键:cookie名称
            // 四级键:最后一级就是那些小键值对了
            foreach (var item in this)
            {
                _Results += "\n" + item.Key;
                foreach (var item2 in item.Value)
                {
                    _Results += "\n\t" + item2.Key;
                    ___COOKIE_NAME_LIST = item2.Value;
                    foreach (var item3 in ___COOKIE_NAME_LIST)
                    {
                        _Results += "\n\t\t" + item3.Key;
                        ___COOKIE_ARGS_LIST = item3.Value;
                        for (int i = 0; i < ___COOKIE_ARGS_LIST.Count; i++)
                        {
                            _Key = ___COOKIE_ARGS_LIST.GetKey(i);
                            _Value = ___COOKIE_ARGS_LIST[i];
                            _Results += "\n\t\t\t" + _Key + "=" + _Value;
                        }
                    }
                }
            }
            if (_Results.Length > 0)
            {
                // Drops the newline written in front of the first domain, so the text does not
                // start with an empty line.
                _Results = _Results.Substring(1);
            }
            return _Results;
        }
    }
}
