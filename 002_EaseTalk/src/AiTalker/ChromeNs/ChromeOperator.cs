using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using ErenLib;
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AiTalker.ChromeNs
{
    /// <summary>
    /// One DevTools session on a page of the chat client's embedded Chrome: runs scripts in the
    /// page, sends protocol commands, and (when asked) follows the page's localStorage.
    /// </summary>
    public class ChromeOperator
    {
        private const string TAG = "ChromeOperator";

        const int CommandTimeoutMs = 5000;

        /// <summary>One entry of the debugger's http://host:port/json list.</summary>
        public class WebSocketSessionInfo
        {
            public string Title { get; set; }
            public string Url { get; set; }
            public string WebSocketDebuggerUrl { get; set; }
        }

        public ChromeSession Session { get; private set; }

        /// <summary>The page's localStorage; null unless the operator was made to listen to it.</summary>
        public DomStorageHelper Storage { get; private set; }

        /// <summary>
        /// Connects to the first page listed by the debugger at url (http://host:port) whose url
        /// and title are not in blacklist. Throws when there is none or it cannot be opened.
        /// </summary>
        public ChromeOperator(string url, HashSet<string> blacklist, bool listenStorage)
        {
            var info = GetSessionInfos(url, blacklist).First();
            Open(info.WebSocketDebuggerUrl, info.Title, listenStorage);
        }

        ChromeOperator(string wsUrl, string title)
        {
            Open(wsUrl, title, true);
        }

        void Open(string wsUrl, string title, bool listenStorage)
        {
            Session = new ChromeSession(wsUrl) { Title = title };
            if (listenStorage)
                Storage = new DomStorageHelper(this);
        }

        /// <summary>
        /// Connects to the first page at url that is not blacklisted, listening to its storage.
        /// sessions gets every page left after the blacklist (null when the list could not be
        /// read). Returns null when no page could be opened.
        /// </summary>
        public static ChromeOperator Create(string url, List<string> blacklist, out List<WebSocketSessionInfo> sessions)
        {
            sessions = null;
            try
            {
                sessions = GetSessionInfos(url, blacklist);
                return sessions.Count > 0 ? new ChromeOperator(sessions[0].WebSocketDebuggerUrl, sessions[0].Title) : null;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Create " + url, TAG);
                return null;
            }
        }

        /// <summary>Connects to one page's websocket, listening to its storage; null on failure.</summary>
        public static ChromeOperator Create(string wsUrl, string title)
        {
            try
            {
                return new ChromeOperator(wsUrl, title);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Create " + wsUrl, TAG);
                return null;
            }
        }

        /// <summary>
        /// The Chrome that shows the window hwnd (the chat client's embedded one) can be debugged:
        /// its process has a debugger port and the port lists its pages.
        /// </summary>
        public static bool Connectable(int hwnd)
        {
            int port = GetDebuggerPort(hwnd);
            if (port == 0) return false;
            try
            {
                GetSessionInfos("http://127.0.0.1:" + port, new List<string>());
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Connectable " + port, TAG);
                return false;
            }
        }

        /// <summary>
        /// The debugger port of the process that owns the window hwnd, as its command line sets it
        /// (--remote-debugging-port=N); 0 when the window is gone or the process sets none.
        /// </summary>
        public static int GetDebuggerPort(int hwnd)
        {
            if (!WinApi.IsWindow(hwnd)) return 0;
            string commandLine = null;
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + WinApi.GetPidOfWindow(hwnd)))
            {
                foreach (var process in searcher.Get())
                {
                    commandLine = process["CommandLine"] as string;
                }
            }
            var m = Regex.Match(commandLine ?? "", @"--remote-debugging-port=(\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        static List<WebSocketSessionInfo> GetSessionInfos(string url, ICollection<string> blacklist)
        {
            string json;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                json = client.DownloadString(url.TrimEnd('/') + "/json");
            }
            var infos = JsonConvert.DeserializeObject<List<WebSocketSessionInfo>>(json) ?? new List<WebSocketSessionInfo>();
            return infos.Where(x => !string.IsNullOrEmpty(x.WebSocketDebuggerUrl)
                && !blacklist.Contains(x.Url) && !blacklist.Contains(x.Title)).ToList();
        }

        /// <summary>
        /// Runs the script and reads its value as a boolean: an object's ok field, otherwise the
        /// value's own JavaScript truth. False when the script fails or throws.
        /// </summary>
        public bool EvaluateScriptGetBoolValue(string script)
        {
            if (!Evaluate(script, out var result)) return false;
            var value = result.Result?.Value;
            if (value is JObject obj) value = obj["ok"];
            return IsTrue(value);
        }

        static bool IsTrue(JToken value)
        {
            if (value == null) return false;
            switch (value.Type)
            {
                case JTokenType.Boolean: return value.Value<bool>();
                case JTokenType.Integer:
                case JTokenType.Float: return value.Value<double>() != 0;
                case JTokenType.String: return value.Value<string>().Length > 0;
                case JTokenType.Null:
                case JTokenType.Undefined: return false;
                default: return true;
            }
        }

        /// <summary>Runs the script in the page; true when it ran without throwing.</summary>
        public bool ExecuteScript(string js)
        {
            return Evaluate(js, out _);
        }

        /// <summary>
        /// Runs js through eval of a double-quoted string, so its quotes come escaped (\").
        /// </summary>
        public bool ExecuteJs(string js)
        {
            return ExecuteScript("eval(\"" + js + "\")");
        }

        bool Evaluate(string script, out EvaluateCommandResponse result)
        {
            result = null;
            var ok = SendCommandSafe(out var response, new EvaluateCommand { Expression = script, ReturnByValue = true });
            if (ok)
            {
                result = (response as CommandResponse<EvaluateCommandResponse>).Result;
                if (result.ExceptionDetails != null)
                {
                    Log.Error("script threw: " + result.ExceptionDetails.ToString(Formatting.None), TAG);
                    ok = false;
                }
            }
            return ok;
        }

        public bool SendCommandSafe<T>(T command)
        {
            return SendCommandSafe(out _, command);
        }

        /// <summary>
        /// Sends the command and waits for its reply. True only for a reply that is not an error;
        /// response stays null when none came within the time limit or sending failed.
        /// </summary>
        public bool SendCommandSafe<T>(out ICommandResponse response, T command)
        {
            response = null;
            try
            {
                var reply = Session.SendAsync(command);
                if (!reply.Wait(CommandTimeoutMs))
                {
                    Log.Error("no reply to " + typeof(T).Name, TAG);
                    return false;
                }
                response = reply.Result;
                if (response is ErrorResponse err)
                {
                    Log.Error(typeof(T).Name + " failed: " + err.Error?.Message, TAG);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, typeof(T).Name, TAG);
                return false;
            }
        }
    }
}
