// Stands in for the game SDK's Java classes (com.mogame.gsdk.GARRIVAN and its params, api.BasicAPI, the
// com.mogame.sdk utilities, the Umeng agent and com.garvemex.sdk.DownloadUtils): each call is recorded and answered
// at once through the listener given, as the service would answer it.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace StandIn
{
    [JavaClass("com.mogame.gsdk.GARRIVAN")]
    static class GARRIVAN
    {
        static long s_RegisterTimestamp;

        public static void init(InitParam param, Activity activity) => Sdk.Record("GARRIVAN.init", param.chn, param.debug, param.host);

        public static void login(AndroidJavaProxy listener)
        {
            Sdk.Record("GARRIVAN.login");
            if (Sdk.LoginFail)
            {
                Sdk.Fail(listener, 1001, "login failed");
                return;
            }
            if (s_RegisterTimestamp == 0) s_RegisterTimestamp = Sdk.Now;
            Sdk.Ok(listener, new JObject
            {
                ["session"] = Guid.NewGuid().ToString("N"),
                ["token"] = "token-" + Guid.NewGuid().ToString("N"),
                ["register_timestamp"] = s_RegisterTimestamp,
                ["conf"] = Sdk.Conf.DeepClone(),
            });
        }

        public static void checkAndroidUpdate(AndroidJavaProxy listener)
        {
            Sdk.Record("GARRIVAN.checkAndroidUpdate");
            var data = new JObject();
            if (!string.IsNullOrEmpty(Sdk.UpdateUrl))
            {
                data["description"] = "A new version is available.";
                data["force_update"] = Sdk.ForceUpdate ? 1 : 0;
                data["download_url"] = Sdk.UpdateUrl;
            }
            Sdk.Ok(listener, data);
        }

        /// <summary>The privacy dialog; the user's answer comes from Sdk.Privacy.</summary>
        public static void showPrivacyDialog(Activity activity, AndroidJavaProxy listener)
        {
            Sdk.Record("GARRIVAN.showPrivacyDialog", Sdk.Privacy);
            listener.Invoke("onShow", null);
            listener.Invoke(Sdk.Privacy == "disagree" ? "onDisagree" : "onAgree", null);
        }

        public static void showPolicyDialog(Activity activity) => Sdk.Record("GARRIVAN.showPolicyDialog");
        public static void onUserAgreed(Activity activity) => Sdk.Record("GARRIVAN.onUserAgreed");
        public static void onXiaomiLogin(AndroidJavaProxy listener) { Sdk.Record("GARRIVAN.onXiaomiLogin"); Sdk.Ok(listener); }

        public static void reportUserGuide(int guideId, AndroidJavaProxy listener) { Sdk.Record("GARRIVAN.reportUserGuide", guideId); Sdk.Ok(listener); }
        public static void reportEnterStage(int stage, AndroidJavaProxy listener) { Sdk.Record("GARRIVAN.reportEnterStage", stage); Sdk.Ok(listener); }
        public static void reportEndStage(int stage, int status, int continueTimes, int operateTimes, int costTime, AndroidJavaProxy listener)
        {
            Sdk.Record("GARRIVAN.reportEndStage", stage, status, continueTimes, operateTimes, costTime);
            Sdk.Ok(listener);
        }
    }

    [JavaClass("com.mogame.gsdk.InitParam")]
    sealed class InitParam
    {
        public string chn, host, debugHost, resourceHost;
        public bool debug;
    }

    [JavaClass("com.mogame.gsdk.AdInitParam")]
    sealed class AdInitParam
    {
        public bool debug;
        public string channel;
    }

    [JavaClass("com.mogame.gsdk.api.StatEventParam")]
    sealed class StatEventParam
    {
        public long timestamp;
        public string action;
        public JSONObject ext;
    }

    [JavaClass("com.mogame.gsdk.api.BasicAPI")]
    static class BasicAPI
    {
        public static void reportEvent(StatEventParam param, string category, AndroidJavaProxy listener)
        {
            Sdk.Record("BasicAPI.reportEvent", category, param.action, param.ext);
            Sdk.Ok(listener);
        }
    }

    [JavaClass("com.mogame.sdk.GARRIVANUtils")]
    static class GARRIVANUtils
    {
        public static void SetTeaRegister(string chn, bool success) => Sdk.Record("GARRIVANUtils.SetTeaRegister", chn, success);
        public static void SetTeaLogin(string chn, bool success) => Sdk.Record("GARRIVANUtils.SetTeaLogin", chn, success);
        public static void SetUserUniqueID(string uid) => Sdk.Record("GARRIVANUtils.SetUserUniqueID", uid);
        public static void SetUpdateLevel(int level) => Sdk.Record("GARRIVANUtils.SetUpdateLevel", level);
        public static float GetScreenDensity(Activity activity) => 3f;
    }

    [JavaClass("com.mogame.sdk.UmengAnalyticsAgent")]
    static class UmengAnalyticsAgent
    {
        public static void SetPlayerLevel(int level) => Sdk.Record("Umeng.SetPlayerLevel", level);
        public static void OnPageStart(string page) => Sdk.Record("Umeng.OnPageStart", page);
        public static void OnPageEnd(string page) => Sdk.Record("Umeng.OnPageEnd", page);
        public static void StartLevel(string level) => Sdk.Record("Umeng.StartLevel", level);
        public static void FinishLevel(string level) => Sdk.Record("Umeng.FinishLevel", level);
        public static void FailLevel(string level) => Sdk.Record("Umeng.FailLevel", level);
        public static void OnEventObject(string eventId, string json) => Sdk.Record("Umeng.OnEventObject", eventId, json);
        public static void OnProfileSignIn(string profileId) => Sdk.Record("Umeng.OnProfileSignIn", profileId);
        public static void OnProfileSignOff() => Sdk.Record("Umeng.OnProfileSignOff");
    }

    [JavaClass("com.mogame.sdk.DeviceInfo")]
    static class DeviceInfo
    {
        public static string getModel() => SystemInfo.deviceModel;
        public static string getBrand() => "StandIn";
    }

    [JavaClass("com.garvemex.sdk.DownloadUtils")]
    static class DownloadUtils
    {
        public static void StartDownloadAPK(Activity activity, string url, bool install) => Sdk.Record("DownloadUtils.StartDownloadAPK", url, install);
    }
}
