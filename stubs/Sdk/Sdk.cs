// Stands in for the game SDK's service side: what it answers, its settings, and the record of every call it got
// (for tests). The Java classes the game reaches through the Android bridge are in the other files of stubs/Sdk.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace StandIn
{
    public static class Sdk
    {
        /// <summary>Every call the SDK got, as "Class.method(args)", in order.</summary>
        public static readonly List<string> Calls = new List<string>();

        static bool? s_LoginFail, s_ForceUpdate, s_VideoClosedEarly;
        static string s_UpdateUrl, s_Privacy;
        static JObject s_Conf;

        /// <summary>login answers onFail (STANDIN_SDK_LOGIN_FAIL=1).</summary>
        public static bool LoginFail { get => s_LoginFail ?? Flag("STANDIN_SDK_LOGIN_FAIL"); set => s_LoginFail = value; }
        /// <summary>checkAndroidUpdate answers with this download_url (STANDIN_SDK_UPDATE_URL); none when empty.</summary>
        public static string UpdateUrl { get => s_UpdateUrl ?? Environment.GetEnvironmentVariable("STANDIN_SDK_UPDATE_URL"); set => s_UpdateUrl = value; }
        /// <summary>The update is forced (STANDIN_SDK_FORCE_UPDATE=1).</summary>
        public static bool ForceUpdate { get => s_ForceUpdate ?? Flag("STANDIN_SDK_FORCE_UPDATE"); set => s_ForceUpdate = value; }
        /// <summary>A reward video is closed before its end, its view not verified (STANDIN_SDK_VIDEO_CLOSED_EARLY=1).</summary>
        public static bool VideoClosedEarly { get => s_VideoClosedEarly ?? Flag("STANDIN_SDK_VIDEO_CLOSED_EARLY"); set => s_VideoClosedEarly = value; }
        /// <summary>The user's answer to the privacy dialog: agree (default) or disagree (STANDIN_SDK_PRIVACY).</summary>
        public static string Privacy { get => s_Privacy ?? Environment.GetEnvironmentVariable("STANDIN_SDK_PRIVACY") ?? "agree"; set => s_Privacy = value; }
        /// <summary>The server conf login hands out (stubs/Sdk/server_conf.json); a test may change it before login.</summary>
        public static JObject Conf
        {
            get
            {
                if (s_Conf == null)
                    using (var s = typeof(Sdk).Assembly.GetManifestResourceStream("server_conf.json"))
                        s_Conf = JObject.Parse(new StreamReader(s).ReadToEnd());
                return s_Conf;
            }
        }

        static bool Flag(string name) => Environment.GetEnvironmentVariable(name) is string v && (v == "1" || v.ToLowerInvariant() == "true");

        /// <summary>Forgets the calls, the settings given in code and changes to Conf.</summary>
        public static void Reset()
        {
            lock (Calls) Calls.Clear();
            s_LoginFail = s_ForceUpdate = s_VideoClosedEarly = null;
            s_UpdateUrl = s_Privacy = null;
            s_Conf = null;
        }

        internal static void Record(string call, params object[] args)
        {
            var line = call + "(" + string.Join(", ", args) + ")";
            lock (Calls) Calls.Add(line);
            Debug.Log("[SDK] " + line);
        }

        internal static void Ok(AndroidJavaProxy listener, JObject data = null, string strData = "")
            => listener.Invoke("onSuccess", new object[] { new ApiResult { code = 0, message = "success", data = data == null ? null : new JSONObject(data), strData = strData } });

        internal static void Fail(AndroidJavaProxy listener, int code, string msg) => listener.Invoke("onFail", new object[] { code, msg });

        internal static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    // com.mogame.gsdk.api result handed to IAPICallListener.onSuccess.
    sealed class ApiResult
    {
        public int code;
        public string message;
        public JSONObject data;
        public string strData;
    }

    [JavaClass("org.json.JSONObject")]
    sealed class JSONObject
    {
        readonly JObject m_Value;
        public JSONObject(string json) { m_Value = JObject.Parse(json); }
        internal JSONObject(JObject value) { m_Value = value; }
        public string toString() => m_Value.ToString(Formatting.None);
        public override string ToString() => toString();
    }
}
