/*
 * Static helpers for a web application, with no shared state between calls. They build
 * ApiReturnModel results, replace null string properties with empty strings by reflection, and
 * copy same-named properties between models. They keep a login model in session and in a
 * MachineKey-protected cookie, and turn regex matches into models from a '|'/'~' rule string that
 * can also fill one property with an MD5 of chosen fields. The rest fetch pages over HTTP, post
 * multipart uploads, hash streams and send SMTP mail. storeLoginInfo and getLoginInfo must get the
 * same storeName, because it is the session key, the cookie name and the MachineKey purpose at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Reflection;
using System.Net;
using System.Net.Mail;
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Net.Entity.Request;

namespace Microsoft.Net.Helper {

    /// <summary>
    /// Every member is static and the class holds no fields, so calls from different requests touch
    /// only the objects passed in.
    /// </summary>
    public class PlatformApi {

        /// <summary>
        /// Maps a small status number to an HTTP-like code and message. The msg argument is used
        /// only for values outside 0, -1, -2 and -3.
        /// </summary>
        public static ApiReturnModel getReturnData(int i, object data, string msg = "") {
            // A null payload becomes an empty string, so data in the result is never null.
            if (data == null)
            {
                data = "";
            }
            ApiReturnModel avm = new ApiReturnModel();
            // Example: i = 0 gives code 200 with the fixed success text. i = -2 gives code 300
            // with the fixed bad-parameter text. i = 404 gives code 404 with whatever msg was
            // passed.
            if (i == 0)
            {
                avm.code = 200;
                avm.msg = "成功";
            }
            else if (i == -1)
            {
                avm.code = 300;
                avm.msg = "身份验证失效";
            }
            else if (i == -2)
            {
                avm.code = 300;
                avm.msg = "参数传入有误";
            }
            else if (i == -3)
            {
                avm.code = 300;
                avm.msg = "系统升级中，请稍后重试";
            }
            else {
                // Any other value is passed through as the code itself, so callers can send custom
                // codes with their own message.
                avm.code = i;
                avm.msg = msg;
            }
            avm.data = data;
            return avm;
        }

        /// <summary>
        /// Same shape as getReturnData but with no status mapping: code and msg are stored as
        /// given, and only a null data is replaced by "".
        /// </summary>
        public static ApiReturnModel getReturnDataInfo(int code,string msg,object data) {
            ApiReturnModel avm = new ApiReturnModel();
            avm.code = code;
            avm.msg = msg;
            if (data == null)
            {
                data = "";
            }
            avm.data = data;
            return avm;
        }

        /// <summary>
        /// 将模型对象中的为null 转化为 “”;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static T ConvertNullToEmpty<T>(T t) where T : new() {
            // Reads the properties of the runtime type of t, so a derived instance passed as a
            // base T still has its extra properties handled.
            PropertyInfo[] pros = t.GetType().GetProperties();
            foreach (var pris in pros)
            {
                // Read-only properties are skipped because SetValue on them would throw.
                if(!pris.CanWrite)continue;

                Object o = pris.GetValue(t);
                // Type is matched by the simple type name "String", so only string properties that
                // are currently null get replaced; other nullable members are left null.
                if (pris.PropertyType.Name == "String" && o == null)
                {
                    pris.SetValue(t, "", null);
                }
            }

            // The same instance is changed in place and returned; no copy is made.
            return t;
        }

        /// <summary>
        /// 将list对象中的model对象中的为null 转化为 “”;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> ConvertNullToEmptyInList<T>(IList<T> list) where T: new(){
            // The result is a new list, but it holds the same element objects, each changed in
            // place; an empty input gives an empty list.
            List<T> listResults = new List<T>();
            if (list.Count > 0)
            {
                // The property list comes from the runtime type of the first element and is reused
                // for every element, so the elements are expected to share that type.
                PropertyInfo[] pros = list[0].GetType().GetProperties();
                foreach(T t in list){
                    foreach (var pris in pros)
                    {
                        if(!pris.CanWrite)continue;
                        Object o = pris.GetValue(t);
                        if (pris.PropertyType.Name == "String" && o == null)
                        {
                            pris.SetValue(t, "", null);
                        }
                    }
                    // Elements are added in input order, so the result lines up index for index
                    // with the input.
                    listResults.Add(t);
                }
            }
            return listResults;
        }

        /// <summary>
        /// 将Dictionary 转化为 “”;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static Dictionary<T, M> ConvertNullToEmptyInDic<T,M>(Dictionary<T,M> dic) where M : new()
        {
            // A new dictionary is returned with the same keys and the same value objects, each
            // changed in place.
            Dictionary<T, M> dicResults = new Dictionary<T, M>();
            if (dic.Count > 0)
            {
                // The property set is read from the value of whichever key Keys lists first, and
                // it is applied to every value.
                PropertyInfo[] pros = dic[dic.Keys.ToArray()[0]].GetType().GetProperties();
                foreach (var m in dic)
                {
                    foreach (var pris in pros)
                    {
                        if(!pris.CanWrite)continue;
                        Object o = pris.GetValue(m.Value);
                        if (pris.PropertyType.Name == "String" && o == null)
                        {
                            pris.SetValue(m.Value, "", null);
                        }
                    }
                    // The indexer assignment keeps each key once, as in the source dictionary.
                    dicResults[m.Key] = m.Value;
                }
            }
            return dicResults;
        }

        /// <summary>
        ///  获取o 解决多层null 的问题
        ///  如
        /// object jjj = t.cr.reg_inquiry;
        /// string qwq = PlatformApi.ConvertObjectNullToStringEmpty(jjj);
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ConvertObjectNullToStringEmpty(Object o) {
            // Lets a chain of possibly-null values end in a string without a null check at the
            // call site: null gives "", anything else gives its ToString().
            return o == null ? "" : o.ToString();
        }

        /// <summary>
        ///  获取o 解决多层null 的问题
        ///  o可以为空
        ///  如
        /// object jjj = t.cr.reg_inquiry;
        /// string qwq = PlatformApi.ConvertObjectDecimalToFormat(jjj);
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ConvertObjectDecimalToFormat(Object o)
        {

            // Null becomes "", and an empty result is returned at once without parsing.
            string oo= o == null ? "" : o.ToString();
            if(!string.IsNullOrEmpty(oo))
            {
                // Only text containing a dot is parsed as a decimal. Integers and other dot-free
                // text come back unchanged.
                if(oo.IndexOf('.') > -1)
                {
                    // Text with a dot that is not a valid decimal makes Convert.ToDecimal throw a
                    // FormatException, which is not caught here.
                    oo = Convert.ToDecimal(oo).ToString("G0");
                }
            }
            return oo;
        }

        /// <summary>
        ///  将m中同名属性的值复制到新的R对象中，字符串为null时转为“”
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static R ConvertModelToModel<R, M>(M m) where R : new() where M : new() {
            // Builds a fresh R and copies every same-named, writable property from m. Names must
            // match exactly, because the dictionaries use the default case-sensitive string
            // comparer.
            R r = new R();
            var RList = r.GetType().GetProperties().ToDictionary(x => x.Name, x => x);
            var MList = m.GetType().GetProperties().ToDictionary(x => x.Name, x => x);
            foreach (var item in RList)
            {
                // Target properties without a setter are skipped, so they keep the value the R
                // constructor gave them.
                if(!item.Value.CanWrite)continue;
                if (MList.Keys.Contains(item.Key))
                {
                    Object o= MList[item.Key].GetValue(m);
                    // The null-to-empty rule looks at the source property's type, so a null string
                    // in m arrives as "" in r.
                    if (MList[item.Key].PropertyType.Name == "String" && o == null)
                    {
                        item.Value.SetValue(r, "", null);
                    }
                    else {
                        // The value is set as read. If the two same-named properties have
                        // incompatible types, SetValue throws.
                        item.Value.SetValue(r, o, null);
                    }
                }
            }
            return r;
        }

        public static void storeLoginInfo<T>(int kind, T t, HttpResponseBase response, System.Web.HttpSessionStateBase session, string storeName) where T : new() {
            // kind selects the store. 0 means session only, 1 means cookie only, and any other
            // value writes both.
            if (kind != 1)
            {
                session[storeName] = t;
            }
            if (kind != 0)
            {
                HttpCookie cookie = new HttpCookie(storeName);
                // The model is serialized to JSON, then protected with MachineKey using storeName
                // as purpose, then URL-token encoded, so only an unprotect call with the same
                // storeName can read it back.
                cookie.Value = protectCookieValue(serializerModel(t), storeName);
                // The cookie is persistent for 15 days from the server's local time. The session
                // copy lasts only as long as the session.
                cookie.Expires = DateTime.Now.AddDays(15);
                response.Cookies.Add(cookie);
            }
        }

        private static String serializerModel(object model) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // The limit is raised to Int32.MaxValue so that large models do not hit the
            // serializer's default length limit.
            jss.MaxJsonLength = Int32.MaxValue;
            return jss.Serialize(model);
        }

        private static string protectCookieValue(string value, string purpose) {
            // The purpose string binds the protected bytes to this cookie name. Data protected
            // under one storeName fails to unprotect under another.
            byte[] data = MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(value), purpose);
            return HttpServerUtility.UrlTokenEncode(data);
        }

        private static string unprotectCookieValue(string value, string purpose) {
            // A missing or empty cookie value gives null, which getLoginInfo treats as "no login
            // stored".
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                // UrlTokenDecode gives null for input it cannot decode, which is handled by the
                // null check.
                byte[] data = HttpServerUtility.UrlTokenDecode(value);
                if (data == null) return null;
                // Unprotect throws CryptographicException when the data was changed, was made with
                // another machine key, or was made under another purpose; that case is turned into
                // null below.
                byte[] plain = MachineKey.Unprotect(data, purpose);
                return plain == null ? null : System.Text.Encoding.UTF8.GetString(plain);
            }
            catch (CryptographicException)
            {
                // A failed integrity check yields null, the same as having no cookie.
                return null;
            }
            catch (FormatException)
            {
                // Malformed encoded text also yields null instead of an exception.
                return null;
            }
        }

        public static T getLoginInfo<T>(HttpRequestBase request, System.Web.HttpSessionStateBase session, string storeName) where T : class, new()
        {            
            // When neither the session nor a readable cookie has a value, the caller gets this
            // new, default-filled T rather than null.
            T t = new T();
            // The session is checked first, so an in-session value wins over the cookie.
            object o = session[storeName];
            if (o == null)
            {
                // Only a session miss reaches the cookie, which costs an unprotect and a
                // deserialize.
                HttpCookie cookie = request.Cookies[storeName];
                if (cookie != null)
                {
                    string json = unprotectCookieValue(cookie.Value, storeName);
                    if (json != null)
                    {
                        // JSON that unprotects but does not fit T makes the serializer throw, and
                        // that exception is not caught here.
                        t = deSerializerModel<T>(json);
                        // The decoded model is cached in the session, so later requests in the
                        // same session skip the cookie.
                        session[storeName] = t;
                    }
                }
            }
            else {
                // If the session holds an object of another type under this name, the as-cast
                // gives null and null is returned.
                t = o as T;
            }
            return t;
        }

        private static T deSerializerModel<T>(string str) where T : new() {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.MaxJsonLength = Int32.MaxValue;
            // Mirrors serializerModel with the same length limit, so any model that could be
            // stored can also be read back.
            return jss.Deserialize<T>(str);
        }


        public static List<T> ConvertToModelList<T>(MatchCollection matchs, string regexIntro, string specialPara = "KeysCode")
            where T : new()
        {
            // Each element of matchs becomes one new T. The rule string regexIntro is split on '|'
            // into "Name~spec" segments, and a spec has up to three '~'-fields: group numbers
            // joined by '+', an optional "1" flag that adds the value to the hash text, and an
            // optional format string.
            List<T> list=new List<T>();  
            // An empty rule string or an empty match collection gives an empty list with no
            // parsing.
            if (!string.IsNullOrEmpty(regexIntro) && matchs.Count > 0)
            {
                Dictionary<string, string> regexlist = new Dictionary<string, string>();
                int index = 0;
                foreach (string re in regexIntro.Split('|'))
                {
                    // Segments without a '~' are dropped silently.
                    int p = re.IndexOf('~');
                    if (p > -1)
                    {
                        string str = re.Substring(0, p);
                        string str1 = re.Substring(p + 1);
                        // When a name repeats, the whole segment is kept under the next free
                        // numeric key, and the name stays inside the value. Example:
                        // "Title~1|Title~2" stores Title→"1" and "0"→"Title~2".
                        if (regexlist.Keys.Contains(str))
                        {
                            while (regexlist.Keys.Contains(index.ToString()))
                            {
                                index++;
                            }
                            regexlist.Add(index.ToString(), str + "~" + str1);
                            index++;
                        }
                        else {
                            regexlist.Add(str,str1);
                        }
                    }
                }
                // The hash entry has an empty spec and is added after all parsed entries.
                // regexIntro must not name specialPara itself, because Dictionary.Add would throw
                // on the duplicate.
                regexlist.Add(specialPara, string.Empty);
                string md5 = string.Empty;
                T t = new T();
                // The property lookup is built once from a throwaway T and reused for every match.
                Dictionary<string, PropertyInfo> table = t.GetType().GetProperties().ToDictionary(x => x.Name, x => x);
                foreach (Match match in matchs)
                {
                    // Each match starts with a fresh object and an empty hash text, so no values
                    // or hash input carry over between rows.
                    t = new T();
                    md5 = string.Empty;
                    foreach (KeyValuePair<string, string> item in regexlist)
                    {
                        bool can = true;
                        string key = item.Key;
                        string value = item.Value;
                        // Numeric keys hold re-stored duplicates or numeric names. If the value
                        // has no '~', the entry is skipped.
                        if (int.TryParse(key, out index))
                        {
                            index = value.IndexOf('~');
                            if (index > -1) {
                                key = value.Substring(0, index);
                                value = value.Substring(index+1);
                                // When the stored name is itself a number, the group named by the
                                // first field of the rest is appended to the hash text and no
                                // property is set. Example: "0"→"0~4" appends the trimmed group 4.
                                if (int.TryParse(key, out index))
                                {
                                    string[] vvs = value.Split('~');
                                        md5 += match.Groups[Convert.ToInt32(vvs[0])].Value.Trim();
                                        can = false;
                                }
                                else
                                {
                                    // A duplicate for a property fills it only when earlier
                                    // entries left it null or empty. Otherwise it is skipped, so
                                    // the first non-empty rule wins.
                                    if (table.Keys.Contains(key))
                                    {
                                        object temp = table[key].GetValue(t);
                                        if (temp != null && !string.IsNullOrEmpty(temp.ToString()))
                                        {
                                            can = false;
                                        }
                                    }
                                }
                            }
                            else {
                                can = false;
                            }

                        }
                        if (can)
                        {
                            // Unknown names are not stored on T, but they can still feed the hash.
                            if (table.Keys.Contains(key))
                            {
                                if (!table[key].CanWrite)
                                {
                                    continue;
                                }
                                else if (key == specialPara)
                                {
                                    // The hash entry gets the lowercase hex MD5 of the flagged
                                    // text gathered so far for this match, or "" if nothing was
                                    // gathered.
                                    value = Md5Encrypt(md5);
                                }
                                else { 
                                    string[] vvs = value.Split('~');
                                    // Example: spec "1+3~1~[{0}]" with group 1 = " a " and group 3
                                    // empty gives "[a]". Empty pieces are appended without the
                                    // format, and the result is also added to the hash text.
                                    string[] temps = vvs[0].Split('+');
                                    value = "";
                                    foreach (string temp in temps)
                                    {
                                        // A group number outside the pattern gives an unsuccessful
                                        // group with an empty value. Text that is not a number
                                        // makes Convert.ToInt32 throw.
                                        string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                        if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                        {
                                            // The format is used only when the spec has exactly
                                            // three fields, the third is not empty and the piece
                                            // is not empty.
                                            value += string.Format(vvs[2], tempvalue);
                                        }
                                        else
                                        {
                                            value += tempvalue;
                                        }
                                    }
                                    if (vvs.Length >= 2 && vvs[1] == "1") {
                                        md5 += value;
                                    }
                                }                                
                                // The value is always a string, so the target property must accept
                                // a string or SetValue throws.
                                table[key].SetValue(t, value, null);
                            }
                            else {
                                // For a name that T lacks, only a spec flagged "1" does anything:
                                // its value is built the same way and appended to the hash text.
                                string[] vvs = value.Split('~');
                                if (vvs.Length >= 2 && vvs[1] == "1")
                                {
                                    string[] temps = vvs[0].Split('+');
                                    value = "";
                                    foreach (string temp in temps)
                                    {
                                        string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                        if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                        {
                                            value += string.Format(vvs[2], tempvalue);
                                        }
                                        else
                                        {
                                            value += tempvalue;
                                        }
                                    }
                                    md5 += value;
                                }
                            }                            
                        }
                    }
                    list.Add(t);
                }
            }
            return list;  
        }

        /// <summary>  
        /// MD5加密字符串  
        /// </summary>  
        /// <param name="strText">原始字符串</param>  
        /// <returns>MD5结果</returns>  
        private static string Md5Encrypt(string strText)
        {
            // Empty input gives an empty string rather than a hash.
            if (string.IsNullOrEmpty(strText)) return string.Empty;
            // UTF-8 bytes are hashed, and each of the 16 result bytes becomes two lowercase hex
            // digits, so the output is 32 characters.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var result = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strText));
                var strResult = new StringBuilder();
                foreach (var b in result)
                {
                    strResult.Append(b.ToString("x2"));
                }

                return strResult.ToString();
            }
        }

        /// <summary>
        /// 获取MD5值
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetMD5HashFromStream(Stream s)
        {
            try
            {
                // Hashes from the stream's current position to its end, so the caller must rewind
                // first if the whole content is wanted.
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(s);
                // The stream is closed and disposed here, and the caller cannot use it afterwards.
                s.Close();
                s.Dispose();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message, not the original exception object.
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        public static Stream getRemoteStream(string url) {
            // The caller owns the returned MemoryStream; the whole body is buffered in memory.
            MemoryStream ms = new MemoryStream();
            try
            {
                // WebRequest.Create chooses the handler from the URL scheme, and an unsupported
                // scheme throws, which the catch below absorbs.
                var request = WebRequest.Create(url);

                using (var response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // On any failure an empty stream is returned, even if some data had
                        // already been copied.
                        stream.CopyTo(ms);
                        // Rewound so the caller can read from the start without seeking.
                        ms.Position = 0;
                    }
                }
            }
            catch {
                // Callers can spot failure only by a zero-length stream.
                ms = new MemoryStream();
            }
            return ms;
        }

        /// <summary>
        /// 得到服务器IP
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool GetLocalIP(out string result)
        {
            // Returns true with the first IPv4 address of this host's DNS entry. With no IPv4
            // address it returns false and an empty result.
            bool ret = false;
            result = String.Empty;
            try
            {
                //what is your host name
                string strHostName = Dns.GetHostName();

                //get ip list
                IPHostEntry iphostentry = Dns.GetHostEntry(strHostName);

                for (int iLoop = 0; iLoop < iphostentry.AddressList.Length; iLoop++)
                {
                    //the addressfamily of Ip is internetwork
                    if (iphostentry.AddressList[iLoop].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        //get the ip end.
                        result = iphostentry.AddressList[iLoop].ToString();
                        ret = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // On an exception the out value holds the fixed prefix plus the error text instead
                // of an address, and false is returned.
                result = "获取本机IP出错:" + ex.Message;
            }
            return ret;
        }

        public static void startProcess(string path) {
            // Disposing the Process object frees only this handle; the started program keeps
            // running after the method returns.
            using (Process process = new Process())//创建进程对象
            {
                process.StartInfo.FileName = path;// 可执行文件全路径  
                process.StartInfo.Arguments = "";//运行参数  
                // No wait is made, so the call returns as soon as the process has been launched.
                process.Start();/*启动进程*/
            }
        }

        public static int GetChunkedPage(string url, Encoding encoding, out string pageHtml, string userAgent)
        {
            // Public entry: no proxy, kind 0 and the newer decompression path. It returns 0 on
            // success and -1 on failure, with the exception message left in pageHtml.
            return getChunkedPage(url, encoding, out pageHtml, 0, string.Empty, 0, userAgent, true);
        }

        /// <summary>  
        /// 获取网页源代码  
        /// </summary>  
        /// <param name="url">网页的地址</param>  
        /// <returns>网页的源代码</returns>
        private static int getChunkedPage(string url, Encoding encoding, out string pageHtml, int kind, string proxyIp, int port, string userAgent, bool isNewMethod)
        {
            int result = 0;
            pageHtml = "";
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            // A proxy is used only when both an address and a positive port are given. The true
            // argument bypasses it for local addresses.
            if (!string.IsNullOrEmpty(proxyIp) && port > 0)
            {
                WebProxy wp = new WebProxy(proxyIp + ":" + port, true);
                webRequest.Proxy = wp;
            }

            // Ten-second limit, in milliseconds, for GetResponse and for stream reads.
            webRequest.Timeout = 10000;
            // Only an empty string selects the default agent. A null userAgent is passed through
            // as null.
            webRequest.UserAgent = userAgent == string.Empty ? "Mozilla/5.0+(compatible;+Googlebot/2.1;++http://www.google.com/bot.html)" : userAgent;
            // gzip and deflate are asked for, so the branches below must undo them by hand.
            webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            webRequest.Method = "GET";
            try
            {
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (encoding == null)
                    {
                        // A null encoding is taken from the response charset. An unknown charset
                        // name makes GetEncoding throw, and the catch turns that into -1.
                        encoding = Encoding.GetEncoding(webResponse.CharacterSet);
                    }
                    if (isNewMethod)
                    {
                        // gzip and deflate (zlib data) are decompressed. Any other encoding is
                        // read as it was sent.
                        if (webResponse.ContentEncoding == "gzip")
                        {
                            using (GZipStream gzip = new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress))
                            {
                                using (StreamReader reader = new StreamReader(gzip, encoding))
                                {
                                    pageHtml = reader.ReadToEnd();
                                }
                             }
                        }
                        else if (webResponse.ContentEncoding == "deflate")
                        {
                            Stream zlib = webResponse.GetResponseStream();
                            // Skip the two-byte zlib header in front of the deflate data.
                            zlib.ReadByte();
                            zlib.ReadByte();
                            using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Decompress))
                            {
                                using (StreamReader reader = new StreamReader(deflate, encoding))
                                {
                                    pageHtml = reader.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), encoding))
                            {
                                pageHtml = reader.ReadToEnd();
                            }
                        }
                    }
                    else {
                        // In the older path kind 1 means gzip, but a response with no
                        // Content-Encoding is read as plain text.
                        if (kind == 1 && webResponse.ContentEncoding == string.Empty)
                        {
                            kind = 2;
                        }
                        // Any kind other than 1 reads the body undecoded.
                        if (kind == 1)
                        {
                            using (GZipStream gzip = new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress))
                            {
                                using (StreamReader reader = new StreamReader(gzip, encoding))
                                {
                                    pageHtml = reader.ReadToEnd();
                                }
                            }
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), encoding))
                            {
                                pageHtml = reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, HTTP error statuses that GetResponse throws for, and decoding
                // errors all give -1, with the message in place of the page.
                result = -1;
                pageHtml = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 获取对应的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="match"></param>
        /// <param name="regexIntro"></param>
        /// <param name="specialPara"></param>
        /// <returns></returns>
        public static T ConvertToModel<T>(Match match, string regexIntro, string specialPara = "KeysCode")
            where T : new()
        {
            // Same rule format as ConvertToModelList but for one match. A null match or an empty
            // rule string gives a default T instead of null.
            T t = new T();
            if (!string.IsNullOrEmpty(regexIntro) && match != null)
            {
                Dictionary<string, string> regexlist = new Dictionary<string, string>();
                int index = 0;
                foreach (string re in regexIntro.Split('|'))
                {
                    int p = re.IndexOf('~');
                    if (p > -1)
                    {
                        string str = re.Substring(0, p);
                        string str1 = re.Substring(p + 1);
                        if (regexlist.Keys.Contains(str))
                        {
                            while (regexlist.Keys.Contains(index.ToString()))
                            {
                                index++;
                            }
                            regexlist.Add(index.ToString(), str + "~" + str1);
                            index++;
                        }
                        else
                        {
                            regexlist.Add(str, str1);
                        }
                    }
                }
                // The hash entry comes after all parsed entries, and regexIntro must not contain
                // specialPara as a name.
                regexlist.Add(specialPara, string.Empty);
                // The hash text is gathered over the single match only.
                string md5 = string.Empty;

                Dictionary<string, PropertyInfo> table = t.GetType().GetProperties().ToDictionary(x => x.Name, x => x);
                foreach (KeyValuePair<string, string> item in regexlist)
                {
                    bool can = true;
                    string key = item.Key;
                    string value = item.Value;
                    if (int.TryParse(key, out index))
                    {
                        index = value.IndexOf('~');
                        if (index > -1)
                        {
                            key = value.Substring(0, index);
                            value = value.Substring(index + 1);
                            if (int.TryParse(key, out index))
                            {
                                string[] vvs = value.Split('~');
                                // A numeric-named duplicate adds group text to the hash without
                                // setting a property.
                                md5 += match.Groups[Convert.ToInt32(vvs[0])].Value.Trim();
                                can = false;
                            }
                            else
                            {
                                if (table.Keys.Contains(key))
                                {
                                    object temp = table[key].GetValue(t);
                                    if (temp != null && !string.IsNullOrEmpty(temp.ToString()))
                                    {
                                        can = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            can = false;
                        }

                    }
                    if (can)
                    {
                        if (table.Keys.Contains(key))
                        {
                            if (!table[key].CanWrite)
                            {
                                continue;
                            }
                            else if (key == specialPara)
                            {
                                // Empty hash text gives "", not the MD5 of an empty string.
                                value = Md5Encrypt(md5);
                            }
                            else
                            {
                                string[] vvs = value.Split('~');
                                string[] temps = vvs[0].Split('+');
                                value = "";
                                foreach (string temp in temps)
                                {
                                    string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                    if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                    {
                                        value += string.Format(vvs[2], tempvalue);
                                    }
                                    else
                                    {
                                        value += tempvalue;
                                    }
                                }
                                if (vvs.Length >= 2 && vvs[1] == "1")
                                {
                                    md5 += value;
                                }
                            }
                            // Only string values are set, so non-string target properties make
                            // SetValue throw.
                            table[key].SetValue(t, value, null);
                        }
                        else
                        {
                            string[] vvs = value.Split('~');
                            if (vvs.Length >= 2 && vvs[1] == "1")
                            {
                                string[] temps = vvs[0].Split('+');
                                value = "";
                                foreach (string temp in temps)
                                {
                                    string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                    if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                    {
                                        value += string.Format(vvs[2], tempvalue);
                                    }
                                    else
                                    {
                                        value += tempvalue;
                                    }
                                }
                                md5 += value;
                            }
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// 获取列表值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="matchs"></param>
        /// <param name="regexIntro"></param>
        /// <param name="specialPara"></param>
        /// <returns></returns>
        public static List<T> ConvertToModelList<T>(string cityUrlPrefix, MatchCollection matchs, string regexIntro, string specialPara = "KeysCode")
            where T : new()
        {
            // Same as the other list overload, except that each format string gets two arguments:
            // cityUrlPrefix as {0} and the group text as {1}.
            List<T> list = new List<T>();
            if (!string.IsNullOrEmpty(regexIntro) && matchs.Count > 0)
            {
                Dictionary<string, string> regexlist = new Dictionary<string, string>();
                int index = 0;
                foreach (string re in regexIntro.Split('|'))
                {
                    int p = re.IndexOf('~');
                    if (p > -1)
                    {
                        string str = re.Substring(0, p);
                        string str1 = re.Substring(p + 1);
                        if (regexlist.Keys.Contains(str))
                        {
                            while (regexlist.Keys.Contains(index.ToString()))
                            {
                                index++;
                            }
                            regexlist.Add(index.ToString(), str + "~" + str1);
                            index++;
                        }
                        else
                        {
                            regexlist.Add(str, str1);
                        }
                    }
                }
                regexlist.Add(specialPara, string.Empty);
                string md5 = string.Empty;
                T t = new T();
                Dictionary<string, PropertyInfo> table = t.GetType().GetProperties().ToDictionary(x => x.Name, x => x);
                foreach (Match match in matchs)
                {
                    t = new T();
                    // The hash text restarts for every match, so each row's hash covers only its
                    // own fields.
                    md5 = string.Empty;
                    foreach (KeyValuePair<string, string> item in regexlist)
                    {
                        bool can = true;
                        string key = item.Key;
                        string value = item.Value;
                        if (int.TryParse(key, out index))
                        {
                            index = value.IndexOf('~');
                            if (index > -1)
                            {
                                key = value.Substring(0, index);
                                value = value.Substring(index + 1);
                                if (int.TryParse(key, out index))
                                {
                                    string[] vvs = value.Split('~');
                                    md5 += match.Groups[Convert.ToInt32(vvs[0])].Value.Trim();
                                    can = false;
                                }
                                else
                                {
                                    if (table.Keys.Contains(key))
                                    {
                                        object temp = table[key].GetValue(t);
                                        if (temp != null && !string.IsNullOrEmpty(temp.ToString()))
                                        {
                                            can = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                can = false;
                            }

                        }
                        if (can)
                        {
                            if (table.Keys.Contains(key))
                            {
                                if (!table[key].CanWrite)
                                {
                                    continue;
                                }
                                else if (key == specialPara)
                                {
                                    value = Md5Encrypt(md5);
                                }
                                else
                                {
                                    string[] vvs = value.Split('~');
                                    string[] temps = vvs[0].Split('+');
                                    value = "";
                                    foreach (string temp in temps)
                                    {
                                        string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                        if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                        {
                                            // Example: format "{0}/item/{1}" with prefix "/sh" and
                                            // group text "42" gives "/sh/item/42". A format that
                                            // uses only {0} ignores the group text.
                                            value += string.Format(vvs[2], cityUrlPrefix, tempvalue);
                                        }
                                        else
                                        {
                                            value += tempvalue;
                                        }
                                    }
                                    if (vvs.Length >= 2 && vvs[1] == "1")
                                    {
                                        md5 += value;
                                    }
                                }
                                table[key].SetValue(t, value, null);
                            }
                            else
                            {
                                string[] vvs = value.Split('~');
                                if (vvs.Length >= 2 && vvs[1] == "1")
                                {
                                    string[] temps = vvs[0].Split('+');
                                    value = "";
                                    foreach (string temp in temps)
                                    {
                                        string tempvalue = match.Groups[Convert.ToInt32(temp)].Value.Trim();
                                        if (vvs.Length == 3 && !string.IsNullOrEmpty(vvs[2]) && !string.IsNullOrEmpty(tempvalue))
                                        {
                                            // Hash-only fields use the same two-argument format,
                                            // so what is hashed matches what would have been
                                            // stored.
                                            value += string.Format(vvs[2], cityUrlPrefix, tempvalue);
                                        }
                                        else
                                        {
                                            value += tempvalue;
                                        }
                                    }
                                    md5 += value;
                                }
                            }
                        }
                    }
                    list.Add(t);
                }
            }
            return list;
        }

        /// <summary>
        /// 图片上传
        /// </summary>
        /// <param name="url"></param>
        /// <param name="s"></param>
        /// <param name="dic"></param>
        /// <param name="encoding"></param>
        /// <param name="cookies"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static string ImageUpload(string url, Stream s, Dictionary<string, string> dic, Encoding encoding, ref System.Net.CookieCollection cookies,
            string fileName, string contentType, out string error)
        {
            // Builds the whole multipart body in memory before sending: the dic fields first, then
            // one file part named "file", then the closing boundary.
            error = string.Empty;
            encoding = encoding ?? Encoding.UTF8;
            Stream requestStream = new MemoryStream();
            // The boundary is a fixed run of dashes plus 15 lowercase hex characters from a new
            // GUID, so it changes on every call.
            string boundaryString = "---------------------" + Guid.NewGuid().ToString("N").Substring(0, 15).ToLower();
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "multipart/form-data; boundary=" + boundaryString;
            webRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/50.0.2661.102 Safari/537.36";
            webRequest.KeepAlive = true;
            webRequest.Method = "POST";
            // The header declares the bare boundary, and body delimiters add the "--" prefix as
            // the multipart format requires.
            boundaryString = "--" + boundaryString;
            string code = boundaryString + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n";
            if (dic != null && dic.Keys.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                int index = 0;
                foreach (KeyValuePair<string, string> item in dic)
                {
                    // Numeric keys let one field name appear more than once. Their value is
                    // "name|value", split at the first '|', and a value without '|' makes
                    // Substring throw.
                    if (int.TryParse(item.Key, out index))
                    {
                        index = item.Value.IndexOf('|');
                        sb.AppendFormat("{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundaryString
                        , item.Value.Substring(0, index), item.Value.Substring(index + 1));
                    }
                    else {
                        sb.AppendFormat("{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundaryString
                        , item.Key, item.Value);
                    }
                    
                }
                byte[] formData1 = encoding.GetBytes(sb.ToString());
                requestStream.Write(formData1, 0, formData1.Length);
            }
            byte[] formData = encoding.GetBytes(code);
            requestStream.Write(formData, 0, formData.Length);
            // The file stream is rewound so that its full content is sent whatever was read
            // before.
            if (s.Position != 0)
            {
                s.Position = 0;
            }
            // The buffer is the stream's full length, so the stream must support Length.
            formData = new byte[s.Length];
            int readCount = 0;
            while ((readCount = s.Read(formData, 0, formData.Length)) != 0)
            {
                requestStream.Write(formData, 0, readCount);
            }
            // The caller's stream is closed and disposed here, and cannot be reused after the
            // upload.
            s.Close();
            s.Dispose();
            string formEnd = "\r\n" + boundaryString + "--\r\n\r\n";
            formData = encoding.GetBytes(formEnd);
            requestStream.Write(formData, 0, formData.Length);
            // ContentLength is set from the buffered body before the request stream is opened,
            // which HttpWebRequest requires.
            webRequest.ContentLength = requestStream.Length;
            CookieContainer cookieContainer = new CookieContainer();
            // The caller's cookies go into a fresh container so the response's Set-Cookie headers
            // are captured in it too.
            if (cookies.Count > 0)
            {
                foreach (Cookie c in cookies)
                {
                    cookieContainer.Add(c);
                }
            }
            webRequest.CookieContainer = cookieContainer;
            webRequest.AllowAutoRedirect = true;
            // Errors while connecting or writing the body are thrown before the try below and are
            // not put into error.
            using (Stream requestSt = webRequest.GetRequestStream())
            {
                requestStream.Position = 0;
                byte[] tempBuffer = new byte[requestStream.Length];
                requestStream.Read(tempBuffer, 0, tempBuffer.Length);
                requestStream.Close();
                requestStream.Dispose();
                requestSt.Write(tempBuffer, 0, tempBuffer.Length);
            }
            code = string.Empty;
            try
            {
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    string[] urls = url.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                    string u = urls[0] + "//";
                    string[] urls1 = urls[1].Split(new char[]{'/'},StringSplitOptions.RemoveEmptyEntries);
                    u += urls1[0];
                    var cl = cookieContainer.GetCookies(new Uri(u));
                    if (cl.Count > 0)
                    {
                        foreach (Cookie c in cl)
                        {
                            // Cookies for that host are added back to the caller's collection,
                            // which is why it is passed by ref.
                            cookies.Add(c);
                        }
                    }
                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), encoding))
                    {
                        // The response body is decoded with the same encoding used for the form
                        // fields.
                        code = reader.ReadToEnd();                       
                    }
                }
            }
            catch (Exception ex)
            {
                // Response failures give an empty result, with the message in error.
                error = ex.Message;
            }
            return code;
        }

        
        /// <summary>
        /// 发邮件
        /// </summary>
        /// <param name="from"></param>
        /// <param name="fromname"></param>
        /// <param name="to"></param>
        /// <param name="pid"></param>
        /// <param name="pwd"></param>
        /// <param name="sm"></param>
        /// <param name="viewHtml"></param>
        /// <param name="title"></param>
        public static void sendGMail(string from, string fromname, string to, string pid, string pwd, string sm, string viewHtml, string title)
        {
            using (MailMessage message = new MailMessage())
            {
                // fromname is the display name shown next to the sender address.
                message.From = new MailAddress(from, fromname);// from;
                message.To.Add(new MailAddress(to));// to
                message.Subject = title;
                // The body is sent only as a UTF-8 text/html alternate view, with no plain-text
                // part.
                AlternateView plainView = AlternateView.CreateAlternateViewFromString(viewHtml, Encoding.UTF8, "text/html");
                //将邮件正文添加到邮件内容视图中
                message.AlternateViews.Add(plainView);
                // sm is the SMTP host name, and the client's default port settings apply.
                using (SmtpClient client = new SmtpClient(sm))
                {
                    client.Credentials = new NetworkCredential(pid, pwd);// username, password
                    // Send blocks until the server accepts the message and throws on failure;
                    // nothing is caught here.
                    client.Send(message);
                }
            }
        }

        public static void LogProcessInfo(string title,string content)
        {
            // Sends content as the HTML body and title as the subject, using fixed sender,
            // recipient and credentials. The host comes from the LogSmtpHost app setting, or a
            // fixed host when that setting is missing.
            PlatformApi.sendGMail("sender@mail.example", "哨兵", "recipient@mail.example", "sender", "SMTP_PASSWORD_PLACEHOLDER", System.Configuration.ConfigurationManager.AppSettings["LogSmtpHost"] ?? "smtp.163.com", content, title);
        }

    }

}
