using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AnalysisManager
{
    private static AnalysisManager _instance;
    private bool _loginSuccess = false;

    public static AnalysisManager Instance => _instance ??= new AnalysisManager();

    public bool loginSuccess
    {
        get { return _loginSuccess; }
        set { _loginSuccess = value; }
    }

    public void ReportEnterLevel(int level)
    {
        UnityEngine.Debug.Log("Reponse Level Enter: " + level);
        if (!_loginSuccess)
        {
            return;
        }
        GARRIVAN.UnityWrapper.reportEnterStage(
            level,
            (Int32 code, String msg, Newtonsoft.Json.Linq.JObject data, String strData) =>
            {
                UnityEngine.Debug.Log("reportEnterStage " + level + " succ code :" + code + ", data:" + strData);
            },
            (Int32 code, String msg) =>
            {
                UnityEngine.Debug.Log("reportEnterStage " + level + " fail code :" + code + ", msg:" + msg);
            }
        );
    }
    public void ReportLeaveLevel(int level, bool status, int continueTimes, int operateTimes, int costTime)
    {
        UnityEngine.Debug.Log("Reponse Level Leave: " + level);
        if (!loginSuccess)
        {
            return;
        }
        GARRIVAN.UnityWrapper.reportEndStage(
            level,
            status ? 1 : 0,
            continueTimes,
            operateTimes,
            costTime,
            (Int32 code, String msg, Newtonsoft.Json.Linq.JObject data, String strData) =>
            {
                UnityEngine.Debug.Log("reportEndStage " + level + " succ code :" + code + ", data:" + strData);
            },
            (Int32 code, String msg) =>
            {
                UnityEngine.Debug.Log("reportEndStage " + level + " fail code :" + code + ", msg:" + msg);
            }
        );
    }

    public void SetTeaRegister(string chn, bool success)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass jo = new UnityEngine.AndroidJavaClass("com.mogame.sdk.GARRIVANUtils");

        //静态调用java代码
        jo.CallStatic("SetTeaRegister", chn, success);
#endif
    }

    public void SetTeaLogin(string chn, bool success)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass jo = new UnityEngine.AndroidJavaClass("com.mogame.sdk.GARRIVANUtils");

        //静态调用java代码
        jo.CallStatic("SetTeaLogin", chn, success);
#endif
    }

    public void SetUserUniqueID(string uid)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass jo = new UnityEngine.AndroidJavaClass("com.mogame.sdk.GARRIVANUtils");

        //静态调用java代码
        jo.CallStatic("SetUserUniqueID", uid);
#endif
    }

    public void SetUpdateLevel(int level)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass jo = new UnityEngine.AndroidJavaClass("com.mogame.sdk.GARRIVANUtils");

        //静态调用java代码
        jo.CallStatic("SetUpdateLevel", level);

        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("SetPlayerLevel", level);
#endif
    }

    public void BeginPage(string pageName)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("OnPageStart", pageName);
#endif
    }

    public void StartLevel(string level)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("StartLevel", level);
#endif
    }

    public void FinishLevel(string level)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("FinishLevel", level);
#endif
    }

    public void FailLevel(string level)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("FailLevel", level);
#endif
    }

    public void EndPage(string pageName)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("OnPageEnd", pageName);
#endif
    }

    public void TriggerCustomEvent(string eventID, Dictionary<string, string> param)
    {
        try
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");
            ja.CallStatic("OnEventObject", eventID, JsonConvert.SerializeObject(param));
#endif
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public void OnProfileSignIn(string profileID)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("OnProfileSignIn", profileID);
#endif
    }

    public void OnProfileSignOff()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        UnityEngine.AndroidJavaClass ja = new UnityEngine.AndroidJavaClass("com.mogame.sdk.UmengAnalyticsAgent");

        //静态调用java代码
        ja.CallStatic("OnProfileSignOff");
#endif
    }
}
