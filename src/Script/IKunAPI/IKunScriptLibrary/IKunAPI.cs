/*
 * Runs a line-based script language whose commands have the form ikun.NAME@@ARGS, dispatching each
 * one to a handler looked up in a singleton's command table. The static constructor builds the
 * single instance, registers the built-in handlers and hooks up the file logger. The public static
 * RunAPI overloads are the entry points, and exe_doc, exe_string and user-defined functions call
 * back into them recursively. String variables, written ikun.string@@NAME, live in a shared locked
 * dictionary, while object variables set from host code sit in a second, unlocked one.
 * Constructing any IKunExeStatus passes it to PrintLog, so building a result is also a logging
 * step.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;

namespace IKunScriptLibrary
{
    /// <summary>
    /// IKun api interface class
    /// </summary>
    public class IKunAPI
    {
        /// <summary>
        /// Every static member works on this one instance, which the static constructor sets.
        /// Objects made with the public constructor get their own empty tables, which the static
        /// code never reads.
        /// </summary>
        private static IKunAPI iKunAPI;

        /// <summary>
        /// Maps full command names such as "ikun.ping" to handlers. Keys use the default ordinal
        /// comparer, so they are case-sensitive, and each name can be registered only once.
        /// </summary>
        private Dictionary<string, IKunUserAPIMethod> apiDictionary = new Dictionary<string, IKunUserAPIMethod>();

        /// <summary>
        /// Holds string variables by name. Variate and the static helpers lock this dictionary
        /// around each access, and GetStrings returns this same instance.
        /// </summary>
        private Dictionary<string, string> apiStringVariate = new Dictionary<string, string>();

        /// <summary>
        /// Holds object variables filled from host code through AddIKunObject and SetIKunObject.
        /// None of the accesses to it take a lock.
        /// </summary>
        private Dictionary<string, IKunObject> apiObjectVariate = new Dictionary<string, IKunObject>();

        /// <summary>
        /// Receives each status while logging is on. The static constructor attaches FileLog as its
        /// handler.
        /// </summary>
        public event IKunReceiveLog userReceiveLog;

        public IKunAPI()
        {
        }

        /// <summary>
        /// Runs once, before the first use of any static member. The null check therefore passes,
        /// and every Add succeeds because the registered names are distinct.
        /// </summary>
        static IKunAPI()
        {
            if (iKunAPI == null)
            {
                iKunAPI = new IKunAPI();
                // Entries go to the file whose path OnLog sets. While logging is off, PrintLog
                // returns before this handler is invoked.
                iKunAPI.userReceiveLog += new IKunReceiveLog(iKunAPI.FileLog);
                iKunAPI.apiDictionary.Add("ikun.ping", new IKunUserAPIMethod(iKunAPI.StartPing));
                iKunAPI.apiDictionary.Add("ikun.def_function", new IKunUserAPIMethod(iKunAPI.DefFunction));
                iKunAPI.apiDictionary.Add("ikun.for_string", new IKunUserAPIMethod(iKunAPI.ForString));
                iKunAPI.apiDictionary.Add("ikun.rm_str", new IKunUserAPIMethod(iKunAPI.RemoveString));
                iKunAPI.apiDictionary.Add("ikun.exe_doc", new IKunUserAPIMethod(iKunAPI.ExecuteDocument));
                iKunAPI.apiDictionary.Add("ikun.exe_string", new IKunUserAPIMethod(iKunAPI.BatchRunAPI));
                iKunAPI.apiDictionary.Add("ikun.http_get", new IKunUserAPIMethod(iKunAPI.HttpGet));
                iKunAPI.apiDictionary.Add("ikun.http_post", new IKunUserAPIMethod(iKunAPI.HttpPost));
                iKunAPI.apiDictionary.Add("ikun.file_c", new IKunUserAPIMethod(iKunAPI.File_c));
                iKunAPI.apiDictionary.Add("ikun.file_r", new IKunUserAPIMethod(iKunAPI.File_r));
                iKunAPI.apiDictionary.Add("ikun.file_d", new IKunUserAPIMethod(iKunAPI.File_d));
                iKunAPI.apiDictionary.Add("ikun.file_w", new IKunUserAPIMethod(iKunAPI.File_w));
                iKunAPI.apiDictionary.Add("ikun.file_l", new IKunUserAPIMethod(iKunAPI.File_l));
                iKunAPI.apiDictionary.Add("ikun.aes_e", new IKunUserAPIMethod(iKunAPI.AES_e));
                iKunAPI.apiDictionary.Add("ikun.aes_d", new IKunUserAPIMethod(iKunAPI.AES_d));
                iKunAPI.apiDictionary.Add("ikun.pr_log", new IKunUserAPIMethod(iKunAPI.Pr_log));
                iKunAPI.apiDictionary.Add("ikun.regular", new IKunUserAPIMethod(iKunAPI.Regular));
                iKunAPI.apiDictionary.Add("ikun.operation", new IKunUserAPIMethod(iKunAPI.operation));
                iKunAPI.apiDictionary.Add("ikun.local_info", new IKunUserAPIMethod(iKunAPI.Local_info));
                iKunAPI.apiDictionary.Add("ikun.reflection", new IKunUserAPIMethod(iKunAPI.Reflection));
                iKunAPI.apiDictionary.Add("ikun.getobj_to_json", new IKunUserAPIMethod(iKunAPI.GetObj_to_json));
                iKunAPI.apiDictionary.Add("ikun.json_to_obj", new IKunUserAPIMethod(iKunAPI.Json_to_obj));
            }
        }

        /// <summary>
        /// Deserializes the JSON into a JSON.NET value and returns its text form. For invalid JSON,
        /// FromJSON returns null, ToString then throws, and RunAPI reports its generic error
        /// status.
        /// </summary>
        public string Json_to_obj(string json)
        {
            return DataTool.FromJSON<object>(json).ToString();
        }

        /// <summary>
        /// Serializes the stored obj field rather than the IKunObject wrapper. An unknown name
        /// yields an empty string.
        /// </summary>
        public string GetObj_to_json(string objName)
        {
            if (apiObjectVariate.ContainsKey(objName))
            {
                return DataTool.ToJSON(apiObjectVariate[objName].obj);
            }
            return string.Empty;
        }

        /// <summary>
        /// Set an existing variable in the variable table
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool SetString(string name, string text)
        {
            lock (iKunAPI.apiStringVariate)
            {
                if (iKunAPI.apiStringVariate.ContainsKey(name))
                {
                    iKunAPI.apiStringVariate[name] = text;
                    return iKunAPI.apiStringVariate[name] == text;
                }
            }
            return false;
        }

        /// <summary>
        /// A duplicate name returns false and leaves the existing value untouched.
        /// </summary>
        public static bool AddString(string name, string text)
        {
            lock (iKunAPI.apiStringVariate)
            {
                if (iKunAPI.apiStringVariate.ContainsKey(name)) return false;
                iKunAPI.apiStringVariate.Add(name, text);
                return iKunAPI.apiStringVariate.ContainsKey(name);
            }
        }

        /// <summary>
        /// Replaces the entry with a new wrapper that records obj's runtime type. A null obj
        /// therefore throws at GetType.
        /// </summary>
        public static bool SetIKunObject<T>(string name, T obj)
        {
            if (iKunAPI.apiObjectVariate.ContainsKey(name))
            {
                IKunObject iKunObject = new IKunObject(obj.GetType(),obj);
                iKunAPI.apiObjectVariate[name] = iKunObject;
                return iKunAPI.apiObjectVariate[name] == iKunObject;
            }
            return false;
        }

        /// <summary>
        /// The stored type is the runtime type. For example, a List&lt;int&gt; passed as object is
        /// still recorded as List&lt;int&gt;.
        /// </summary>
        public static bool AddIKunObject<T>(string name, T obj)
        {
            if (iKunAPI.apiObjectVariate.ContainsKey(name)) return false;
            IKunObject iKunObject = new IKunObject(obj.GetType(), obj);
            iKunAPI.apiObjectVariate.Add(name, iKunObject);
            return iKunAPI.apiObjectVariate.ContainsKey(name);
        }

        /// <summary>
        /// Returns null for an unknown name, whereas GetString returns an empty string.
        /// </summary>
        public static IKunObject GetIKunObject(string name)
        {
            if (iKunAPI.apiObjectVariate.ContainsKey(name)) return iKunAPI.apiObjectVariate[name];
            return null;
        }

        public static string GetString(string name) 
        {
            lock (iKunAPI.apiStringVariate)
            {
                if (iKunAPI.apiStringVariate.ContainsKey(name)) return iKunAPI.apiStringVariate[name];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so any change made through it is seen by
        /// scripts at once.
        /// </summary>
        public static Dictionary<string, string> GetStrings()
        {
            return iKunAPI.apiStringVariate;
        }

        /// <summary>
        /// Returns the live object table, so any change made through it affects GetIKunObject and
        /// ikun.getobj_to_json directly.
        /// </summary>
        public static Dictionary<string, IKunObject> GetIKunObjects()
        {
            return iKunAPI.apiObjectVariate;
        }

        /// <summary>
        /// Add your own methods
        /// </summary>
        /// <param name="apiName"></param>
        /// <param name="userReturnMessage"></param>
        public static bool CustomAPI(string apiName, IKunUserAPIMethod userReturnMessage)
        {
            string key = "ikun."+apiName;
            if (iKunAPI.apiDictionary.ContainsKey(key)) return false;
            iKunAPI.apiDictionary.Add(key, userReturnMessage);
            return iKunAPI.apiDictionary.ContainsKey(key);
        }

        /// <summary>
        /// Calls a public static method that takes a string[] on a type found by name. For
        /// "Ns.Type.Method a b", "Ns.Type" goes to Type.GetType, "Method" is looked up with an
        /// exact string[] parameter, and ["a","b"] is passed as the argument.
        /// </summary>
        private string Reflection(string api)
        {
            string[] api_s = api.Split(' ');
            string api_str = api_s[0];
            string[] s_api = api_str.Split('.');
            if (s_api.Length < 2)
            {
                return "The API was called in an incorrect way";
            }
            string type_str = api_str.Substring(0, api_str.LastIndexOf('.'));
            string fun_str = s_api[s_api.Length - 1];
            // With a plain name, Type.GetType searches only the calling assembly and the core
            // library. The name cannot contain spaces, because the call text was already split on
            // them.
            Type type = Type.GetType(type_str);
            if (type == null)
            {
                return "null:"+ type_str;
            }
            MethodInfo methodInfo = type.GetMethod(fun_str, BindingFlags.Static | BindingFlags.Public, null, new Type[] {typeof(string[]) }, null);
            if(methodInfo == null)
            {
                return "null:" + fun_str;
            }
            string[] api_args = new string[api_s.Length - 1];
            Array.Copy(api_s, 1, api_args, 0, api_s.Length - 1);
            try
            {
                Object returnValue = methodInfo.Invoke(null, new object[] { api_args });
                if (methodInfo.ReturnType != typeof(void))
                {
                    // When a non-void method returns null, ToString throws here, and the catch
                    // turns that into the fixed error code.
                    return returnValue.ToString();
                }
                return "void";
            }
            catch
            {
                return "r:100x01";
            }
        }

        /// <summary>
        /// Lists subdirectories first and then files, one full path per line. A folder holding only
        /// files gives a result that starts with a newline. An empty folder gives an empty string,
        /// and a missing or unreadable path gives the error code.
        /// </summary>
        private string File_l(string path)
        {
            string result = string.Empty;
            try
            {
                string[] directorys = Directory.GetDirectories(path);
                string directoriesValue = string.Empty;
                if (directorys.Length != 0)
                {
                    directoriesValue = directorys[0];
                    for (int i = 1; i < directorys.Length; i++)
                    {
                        directoriesValue = directoriesValue + "\n" + directorys[i];
                    }
                    result = directoriesValue;
                }
                string[] files = Directory.GetFiles(path);
                string filesValue = string.Empty;
                if (files.Length != 0)
                {
                    filesValue = files[0];
                    for (int i = 1; i < files.Length; i++)
                    {
                        filesValue = filesValue + "\n" + files[i];
                    }
                   result +=  "\n" + filesValue;
                }

            }
            catch
            {
                result = "f:l000x101";
            }
            return result;
        }

        /// <summary>
        /// Ignores its argument. Returns the host name, each resolved address, the OS version
        /// string and the logical processor count, one per line.
        /// </summary>
        public string Local_info(string api)
        {
            string info = Dns.GetHostName();
            IPAddress[] addresses = Dns.GetHostAddresses(info);
            foreach (var ip in addresses)
                info += "\n" + ip.ToString();
            info += "\n" + Environment.OSVersion.VersionString;
            info += "\n" + Environment.ProcessorCount + " cpu thread";
            return info;
        }

        /// <summary>
        /// The first space-separated word is the pattern, and the remaining words, rejoined, are
        /// the input. Only the first match is returned, or an empty string if there is none. For
        /// example, "\d+ abc 42 7" returns "42". The pattern itself cannot contain a space.
        /// </summary>
        public string Regular(string api)
        {
            string[] apistrs = api.Split(' ');
            string text = string.Empty;
            string regex = apistrs[0];
            for (int i = 1; i < apistrs.Length; i++)
            {
                if (string.IsNullOrEmpty(text))
                {
                    text = apistrs[i];
                }
                else
                {
                    text = text + " " + apistrs[i];
                }
            }

            Match match = Regex.Match(text, regex);

            return match.Value;
        }

        /// <summary>
        /// Estimated formula
        /// </summary>
        public string operation(string input)
        {
            input = input.Replace(" ", string.Empty);
            if (input.Contains("ikun.string@@"))
            {
                string[] terms = input.Split('+','-','*','^','/');
                for (int i = 0; i < terms.Length; i++)
                {
                    if (terms[i].Contains("ikun.string@@"))
                    {
                        string term = terms[i];
                        input = input.Replace(term, iKunAPI.Variate(term).result);
                    }
                }
            }
            return compute(input);
        }

        /// <summary>
        /// Pure formula estimation
        /// </summary>
        public string compute(string input)
        {
            // The optional minus belongs to the number, so "2*-3" is read as 2 times -3, while in
            // "5-3" the first number takes no sign and the minus is read as subtraction.
            string value = @"[\-]?([0-9]{1,}\.?[0-9]*)";
            string mulDivPattern = @"(?<NUM1>" + value + @")(?<OP>[\*\/\^])(?<NUM2>" + value + ")"; //乘除运算正则表达式
            string addSubPattern = @"(?<NUM1>" + value + @")(?<OP>[\+\-])(?<NUM2>" + value + ")"; //加减运算正则表达式
            Regex mulDivRegex = new Regex(mulDivPattern);
            Regex addSubRegex = new Regex(addSubPattern);
            //先做乘除运算

            Match match = mulDivRegex.Match(input);

            while (match.Success)
            {
                GroupCollection groups = match.Groups;

                decimal num1 = Convert.ToDecimal(groups["NUM1"].Value);
                decimal num2 = Convert.ToDecimal(groups["NUM2"].Value);

                switch (groups["OP"].Value)
                {
                    case "*":
                        num1 = num1 * num2;
                        break;
                    case "/":
                        // Returns a marker string instead of throwing, and the partly rewritten
                        // input is discarded.
                        if (num2 == decimal.Zero) return "DivNumZero";
                        num1 = num1 / num2;
                        break;
                    case "^":
                        // Power is computed in double. A result beyond decimal's range makes the
                        // cast throw OverflowException.
                        num1 = (decimal)Math.Pow((double)num1, (double)num2);
                        break;
                }
                // Each step is rounded to two places before the next one runs. For example,
                // "1/3*3" becomes "0.33*3" and then "0.99".
                input = input.Remove(match.Index, match.Length).Insert(match.Index, string.Format("{0:f2}", num1));
                match = mulDivRegex.Match(input);
            }

            //做加减运算
            Match match1 = addSubRegex.Match(input);

            while (match1.Success)
            {
                GroupCollection groups = match1.Groups;
                decimal num1 = Convert.ToDecimal(groups["NUM1"].Value);
                decimal num2 = Convert.ToDecimal(groups["NUM2"].Value);
                switch (groups["OP"].Value)
                {
                    case "+":
                        num1 = num1 + num2;
                        break;
                    case "-":
                        num1 = num1 - num2;
                        break;
                }
                input = input.Remove(match1.Index, match1.Length).Insert(match1.Index, string.Format("{0:f2}", num1));
                match1 = addSubRegex.Match(input);
            }
            return input;
        }

        /// <summary>
        /// Creates a file only when it is missing. The first space-separated word is the path, and
        /// any remaining words, rejoined with single spaces, become its content; the path is then
        /// returned. If the file already exists, nothing is written and the whole argument is
        /// returned unchanged.
        /// </summary>
        public string File_c(string api)
            {
            try
            {
                string[] strings = api.Split(' ');


                if (!FileManager.Exists(strings[0]))
                {
                    if (strings.Length > 1)
                    {
                        // The file must exist before Write, because Write only appends to existing
                        // files. Close releases the handle so the append can open the file.
                        FileManager.Create(strings[0]).Close();
                        if (strings.Length > 2)
                        {
                            string text = strings[1];
                            for (int i = 2; i < strings.Length; i++)
                            {
                                text = text + " " + strings[i];
                            }
                            FileManager.Write(strings[0], text);
                            return strings[0];
                        }
                        else
                        {
                            FileManager.Write(strings[0], strings[1]);
                            return strings[0];
                        }
                    }
                    else
                    {
                        // With a single word, api is exactly the path.
                        FileManager.Create(api).Close();
                    }
                }
                return api;
            }
            catch
            {
                return "e:f_c000x1";
            }
        }

        /// <summary>
        /// Returns the whole file text, or the error code if the file is missing or unreadable.
        /// </summary>
        public string File_r(string path)
        {
            try
            { 
                return FileManager.ReadAllText(path);
            }
            catch
            {
                return "e:f_r000x1";
            }
        }

        /// <summary>
        /// Deletes a folder recursively together with its contents, or deletes a single file. A
        /// path that exists as neither returns "Insufficient parameter".
        /// </summary>
        public string File_d(string fileFullPath)
        {
            try
            {
                if (File.Exists(fileFullPath) || Directory.Exists(fileFullPath))
                {
                    FileAttributes attr = File.GetAttributes(fileFullPath);
                    //判断是否为文件夹
                    if((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        Directory.Delete(fileFullPath, true);
                    }
                    else
                    {
                        File.Delete(fileFullPath);
                    }
                    File.Delete(fileFullPath);
                    return "Delete "+ fileFullPath;
                }
            }
            catch
            {
                return "e:f_d000x1";
            }
            return "Insufficient parameter";
        }

        /// <summary>
        /// Appends everything after the first space to the file named by the first word, creating
        /// the file first if needed. Unlike File_c, it keeps the text's original spacing, because
        /// it takes a substring instead of rejoining the words.
        /// </summary>
        public string File_w(string api)
        {
            try
            {
                string[] strings = api.Split(' ');

                if (strings.Length > 1)
                {
                    //如果文件不存在 就要新创建文件
                    if (!FileManager.Exists(strings[0])) FileManager.Create(strings[0]).Close();
                    FileManager.Write(strings[0], api.Substring(strings[0].Length + 1));
                    return strings[0];
                }
            }
            catch
            {
                return "e:f_w000x1";
            }
            return "Insufficient parameter";
        }

        /// <summary>
        /// Passes the first two or three space-separated words to AES_Encipher.Decrypt. Words after
        /// the third are ignored, and a single word gives "Insufficient parameter".
        /// </summary>
        public string AES_d(string api)
        {
            string[] strings = api.Split(' ');
            if (strings.Length > 1)
            {
                if (strings.Length > 2)
                {
                    return AES_Encipher.Decrypt(strings[0], strings[1], strings[2]);
                }
                else
                    return AES_Encipher.Decrypt(strings[0], strings[1]);
            }
            return "Insufficient parameter";
        }

        /// <summary>
        /// Mirrors AES_d with AES_Encipher.Encrypt: two or three words are passed on, and any extra
        /// words are dropped.
        /// </summary>
        public string AES_e(string api)
        {
            string[] strings = api.Split(' ');
            if (strings.Length > 1)
            {
                if (strings.Length > 2)
                {
                    return AES_Encipher.Encrypt(strings[0], strings[1], strings[2]);
                }
                else
                    return AES_Encipher.Encrypt(strings[0], strings[1]);
            }
            return "Insufficient parameter";
        }

        /// <summary>
        /// The logging switch. PrintLog and the public RunAPI read it, and it changes only through
        /// the OnLog setter.
        /// </summary>
        private static bool onLog = false;

        /// <summary>
        /// Turning logging on picks a new path in the application base directory, with a timestamp
        /// in the file name, and creates the file so FileLog's appends have a target. Turning it
        /// off keeps the old path. Setting the current value again does nothing.
        /// </summary>
        public static bool OnLog
        {
            set
            {
                if (onLog == value) return;
                onLog = value;
                if (onLog)
                {
                    //如果开启输出
                    iKunAPI.filePathLog = AppDomain.CurrentDomain.BaseDirectory + "ikun_script_log-" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-ffff") + ".txt";
                    if(!FileManager.Exists(iKunAPI.filePathLog))
                    FileManager.Create(iKunAPI.filePathLog).Close();
                }
            }

            get { return onLog; }
        }
        private string filePathLog;

        /// <summary>
        /// Toggles logging. When this call turns it on and the argument names an existing file,
        /// that file replaces the fresh timestamped one as the log target; OnLog has still created
        /// the fresh file.
        /// </summary>
        private string Pr_log(string str)
        {
            try
            {
                OnLog = !onLog;
                if(!OnLog)
                {
                    return "No output log file";
                }
                else
                {
                    if (File.Exists(str))
                        filePathLog = str;
                }
            }
            catch
            {
                return "e:0l00x1";
            }
            return filePathLog;
        }

        /// <summary>
        /// Appends one line holding the local time, the user tag and the result. Because
        /// FileManager.Write skips missing files, nothing is written until OnLog has created the
        /// file.
        /// </summary>
        private string FileLog(IKunExeStatus iKunExeStatus)
        {
            try
            {
                string time = DateTime.Now.ToString("G");
                string message = time + " " + iKunExeStatus.user + " " + iKunExeStatus.result+"\n";
                FileManager.Write(filePathLog, message);
                return message;
            }
            catch
            {
                return "e:l0f0x0";
            }
        }

        /// <summary>
        /// Output API log
        /// </summary>
        /// <param name="iKunExeStatus"></param>
        public static void PrintLog(IKunExeStatus iKunExeStatus)     
        {
            if (!onLog) return;
            iKunAPI.userReceiveLog.Invoke(iKunExeStatus);
        }

        /// <summary>
        /// Runs str through RunAPI on a new thread and returns at once. The command's result is
        /// visible only through logging.
        /// </summary>
        public void ChildThreadExecutiveFunction(IKunUserAPIMethod userReturnMessage, string str)
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    RunAPI(new IKunAPIInfo(str));
                });
                thread.Start();
            }
            catch { }
        }

        /// <summary>
        /// variable
        /// </summary>
        /// <param name="str">If the call is correct, the operation status tag will be returned, and the value will be saved to the variable</param>
        public IKunExeStatus Variate(string str)
        {
            int status = 0;
            string sb = String.Empty;
            try
            {
                if(!str.Contains("==="))
                {
                    string[] strings_0 = Regex.Split(str, "@@", RegexOptions.IgnoreCase);                       
                    lock (apiStringVariate)
                    {
                        if (apiStringVariate.ContainsKey(strings_0[1]))
                        {
                            return new IKunExeStatus(1, apiStringVariate[strings_0[1]]);
                        }
                    }
                    return new IKunExeStatus(1, "null");
                }
              
                string[] strings1 = Regex.Split(str, "===", RegexOptions.IgnoreCase); 
                string[] strings = Regex.Split(strings1[0], "@@", RegexOptions.IgnoreCase);
                if (strings.Length < 1)
                {
                    return new IKunExeStatus(3, "null b");
                }
                // Only ASCII letters are allowed in a name, so "a1" or "my_var" are rejected
                // before anything is stored.
                if (!Regex.IsMatch(strings[1], "^[A-Za-z]+$"))
                {
                    return new IKunExeStatus(3, "Names can only be letters");
                }
                lock (apiStringVariate)
                {
                    if(!apiStringVariate.ContainsKey(strings[1]))
                    {
                        apiStringVariate.Add(strings[1], string.Empty);
                    }
                }
                sb = strings1[1];
                // For "ikun.string@@c===hi &string&a&string&b" with a = "x" and b = "y", the
                // pieces are ["hi ", "a", "b"] and c becomes "hi xy". If the first referenced name
                // is absent, this path is skipped. A later missing name throws and yields the
                // error status.
                if (sb.Contains("&string&"))
                {
                    string[] strings_sb = Regex.Split(sb, "&string&", RegexOptions.IgnoreCase);
                    lock (apiStringVariate)
                    {
                        if (apiStringVariate.ContainsKey(strings_sb[1]))
                        {
                            string segment = string.Empty;
                            for (int i = 1; i < strings_sb.Length; i++)
                            {
                                segment += apiStringVariate[strings_sb[i]];
                            }
                            segment = strings_sb[0]+segment;
                            apiStringVariate[strings[1]] = segment;
                            return new IKunExeStatus(1, segment);
                        }
                    }
                }
                // The whole right side runs as a command. For example,
                // "ikun.string@@t===ikun.local_info@@x" stores the host information in t.
                if (strings1[1].Contains("ikun."))
                {
                    IKunExeStatus apiStatus = RunAPI(strings1[1]);
                    lock (apiStringVariate) apiStringVariate[strings[1]] = apiStatus.result;
                    return apiStatus;
                }
                lock (apiStringVariate) apiStringVariate[strings[1]] = sb;
                status = 1;
            }
            catch
            {
                status = 2;
                sb = "error 0x002";
            }
            return new IKunExeStatus(status, sb);
        }

        /// <summary>
        /// Enumerate all string variables
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string ForString(string s)
        {
            string str = "variate";
            if (apiStringVariate.Count < 1)
            {
                return str;
            }
            lock (apiStringVariate)
            {
                foreach (var item in apiStringVariate)
                {
                    str = str + "\n" + item.Key + " === " + item.Value;
                }
            }
            return str;
        }

        /// <summary>
        /// remove variables
        /// </summary>
        public string RemoveString(string s)
        {
            lock (apiStringVariate)
            {
                if (iKunAPI.apiStringVariate.ContainsKey(s)&& apiStringVariate.Remove(s))
                {
                    return s + "===null";
                }
                else
                {
                    return "none "+s;
                }
            }
        }

        /// <summary>
        /// Batch execution API
        /// </summary>
        public string BatchRunAPI(string api)
        {
            string[] apiStrings = api.Split(new string[] { "\r\n", "\n" },
                   StringSplitOptions.None);
            return RunAPI(apiStrings); 
        }


        /// <summary>
        /// myScript ExecuteDocument
        /// </summary>
        public string ExecuteDocument(string pth)
        {
            if (FileManager.Exists(pth))
            {
                string[] strings = FileManager.ReadAllLines(pth);
                if (strings.Length == 0) return "null 0";
                return RunAPI(strings);
            }
            else
            {
                return "null p";
            }
        }

        private static IKunExeStatus RunAPI(IKunAPIInfo iKunAPIInfo)
        {
            try
            {
                //IkunAPI头
                string api = iKunAPIInfo.api;

                //截取头
                string[] apiParts = Regex.Split(api, "@@", RegexOptions.IgnoreCase);
                //判断头
                if (apiParts.Length < 1)
                {
                    return new IKunExeStatus(3, "The API was called in an incorrect way");
                }

                //判断ikun.string开头
                if (apiParts[0].Contains("ikun.string"))
                {
                    return iKunAPI.Variate(api);
                }

                // A line without @@, such as "ikun.ping", is rejected here even when the name is
                // registered.
                if (apiParts.Length < 2)
                {
                    return new IKunExeStatus(3, "The API was called in an incorrect way");
                }

                //判断是否有这个API
                if (iKunAPI.apiDictionary.ContainsKey(apiParts[0]))
                {
                    if (apiParts[0].Contains("ikun.operation")) 
                    {
                        return new IKunExeStatus(1, iKunAPI.operation(api.Replace("ikun.operation@@", string.Empty)));
                    }

                    // Substitution works word by word after splitting on single spaces. Only the
                    // matched ikun.string@@NAME part of a word is kept, so "x,ikun.string@@a"
                    // becomes just a's value, and the words are rejoined with one space each.
                    if (api.Contains("ikun.string"))
                    {
                        string com = api.Replace(apiParts[0] + "@@", string.Empty);
                        string stringRegex = "ikun\\.string@@\\w+";

                        string[] words = com.Split(' ');
                        com = string.Empty;
                        for (int i = 0; i < words.Length; i++)
                        {
                            if (Regex.IsMatch(words[i], stringRegex))
                            {
                                Match match = Regex.Match(words[i], stringRegex);
                                if(string.IsNullOrEmpty(com))
                                {
                                    com = iKunAPI.Variate(match.Value).result;
                                }
                                else
                                {
                                    com = com + " " + iKunAPI.Variate(match.Value).result;
                                }

                            }
                            else
                            {
                                if (string.IsNullOrEmpty(com))
                                {
                                    com = words[i];
                                }
                                else
                                {
                                    com = com + " " + words[i];
                                }
                            }
                                
                        }
                        return new IKunExeStatus(1, iKunAPI.apiDictionary[apiParts[0]].Invoke(com));
                    }
                    // Adding 2 to the name's length skips the name and the @@ separator. The
                    // handler sees the rest of the line unchanged, including any further @@.
                    return new IKunExeStatus(1, iKunAPI.apiDictionary[apiParts[0]].Invoke(api.Substring(apiParts[0].Length + 2)));
                }
                else
                {
                    return new IKunExeStatus(3, "none api, You can enter 'hple' to query the value");
                }
            }
            catch
            {
                // Any exception a handler throws ends up here, so callers get status 2 instead of
                // an exception.
                return new IKunExeStatus(2, "error 0x001");
            }
        }

        /// <summary>
        /// A leading * runs the rest of the line on a background thread and returns "*thread*" at
        /// once. An empty line makes Substring throw; that exception is swallowed, so the line
        /// still reaches the parser.
        /// </summary>
        public static IKunExeStatus RunAPI(string api)
        {
            try
            {
                //IkunAPI头
                string startSign = api.Substring(0, 1);
                if (startSign.Equals("*")) 
                {
                    //子线程
                    iKunAPI.ChildThreadExecutiveFunction(null, api.Remove(0, 1));
                    return new IKunExeStatus(1, "*thread*");
                }
            }
            catch
            {
               
            }

            if (onLog)
                new IKunExeStatus(0, api,"[use]");
            return RunAPI(new IKunAPIInfo(api));
        }

        /// <summary>
        /// Runs the commands in order and joins their results, each one preceded by a newline, so
        /// the output starts with "\n". An empty array gives an empty string.
        /// </summary>
        public static string RunAPI(string[] api)
        {
            string str = string.Empty;
            for (int i = 0; i < api.Length; i++)
            {
                str = str + "\n" + RunAPI(api[i]).result;
            }
            return str;
        }

        /// <summary>
        /// Fetches JSON from the given URL and reports an update only when its Version parses and
        /// is greater than this assembly's version. Network errors, bad JSON and unparsable
        /// versions all give the no-update message.
        /// </summary>
        public string InspectLatestVersion(string str)
        {
            LatestVersionData data = DataTool.FromJSON<LatestVersionData>(HttpAPI.GET(str));
            Version version;
            if (data != null && Version.TryParse(data.Version, out version) && version > typeof(IKunAPI).Assembly.GetName().Version)
            {
                // A missing updateContent is replaced with an empty array so that string.Join does
                // not throw.
                return data.name + " " + data.Version + "\n" + data.explanation + "\n" + string.Join("\n", data.updateContent ?? new string[0]) + "\n" + data.download;
            }
            return "No updated version found";
        }

        /// <summary>
        /// HttpGet
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string HttpGet(string url)
        {
            return HttpAPI.GET(url);
        }

        /// <summary>
        /// The first word is the URL, and the remaining words, rejoined with single spaces, form
        /// the form body. A single word returns an empty string, and an exception thrown by POST is
        /// caught here.
        /// </summary>
        public string HttpPost(string api)
        {
            try
            {
                string[] strings = api.Split(' ');
                if(strings.Length>1)
                {
                    string url = strings[0];
                    string data = strings[1];
                    if (strings.Length > 2)
                    {
                        for (int i = 2; i < strings.Length; i++)
                        {
                            data = data + " " + strings[i];
                        }
                        return HttpAPI.POST(url, data);
                    }
                    else
                    {
                        return HttpAPI.POST(url, data);
                    }
                }
            }
            catch
            {
                
            }
            return "";
        }

        /// <summary>
        /// Ping function
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string StartPing(string str)
        {
            string[] apistrs = str.Split(' ');
            if (apistrs.Length > 1)
            {
                if (apistrs.Length > 2)
                {
                    return _StartPing(apistrs[0], apistrs[1], int.Parse(apistrs[2]));
                }
                else
                    return _StartPing(apistrs[0], apistrs[1]);
            }
            else
            {
                return _StartPing(str, "test data abcabc");
            }
        }

        /// <summary>
        /// Sends one ICMP echo with DontFragment set and formats the address, round-trip time, TTL,
        /// fragment flag and buffer length. Any status other than success is returned by name, for
        /// example TimedOut.
        /// </summary>
        private string _StartPing(string ipStr, string data = "test data abcabc", int timeout = 120)
        {
            using (Ping pingSender = new Ping())
            {
                // Wait 120 milliseconds for replies.
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of x bytes of data to be transmitted.
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                PingReply reply = pingSender.Send(ipStr, timeout, buffer, options);

                // Display the network latency.
                if (reply.Status == IPStatus.Success)
                {
                    string str = "\nIP：" + reply.Address.ToString();
                    str += "\n往返时间：" + reply.RoundtripTime;
                    str += "\nTTL：" + reply.Options.Ttl;
                    str += "\n是否控制数据包的分段：" + reply.Options.DontFragment;
                    str += "\n缓冲区大小：" + reply.Buffer.Length;
                    return str;
                }
                else
                {
                    return reply.Status.ToString();
                }
            }
        }

        private string CMD(string command)
        {
            return command;
        }

        /// <summary>
        /// Define the API ikun.NAME, which runs BODY followed by its argument
        /// </summary>
        private string DefFunction(string str)
        {
            string[] strings = str.Split(new char[] { ' ' }, 2);
            if (strings.Length < 2) return "Insufficient parameter";
            string body = strings[1];
            if (!CustomAPI(strings[0], arg => RunAPI(body + arg).result)) return "api exists ikun." + strings[0];
            return "ikun." + strings[0];
        }
    }
}
