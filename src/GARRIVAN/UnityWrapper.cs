/*
 * Bridges Unity C# code to an Android Java SDK through Unity's JNI helpers (AndroidJavaClass,
 * AndroidJavaObject, AndroidJavaProxy). init stores three Java class handles in static fields, and
 * almost every other method calls through them, so init must run before anything else. Each public
 * method builds its Java arguments on the calling thread, then posts the real Java call to the
 * Android UI thread with runOnUiThread and returns at once. Results come back through private
 * AndroidJavaProxy listener classes, which turn Java callbacks into the Success/Fail or per-event
 * delegates. Banner and native ads are kept in static hashtables under generated string keys, and
 * the timing helpers keep start times in statics and report elapsed whole seconds as events.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GARRIVAN
{
    public class UnityWrapper
    {
#pragma warning restore CS0618
        /// <summary>
        /// Handle to the main SDK class. It is assigned only by init, so any method that calls
        /// through it before init runs hits a null handle inside the posted UI-thread callback.
        /// </summary>
        private static AndroidJavaClass _GARRIVANClass;
        /// <summary>
        /// Handle to the ad module class. Ad calls go through the object its static getInstance
        /// returns, not through static methods of the class itself.
        /// </summary>
        private static AndroidJavaClass _AdModuleClass;
        /// <summary>
        /// Handle to the basic API class, used by request and by both time-cost reporters.
        /// </summary>
        private static AndroidJavaClass _BasicAPIClass;

        public UnityWrapper()
        {
        }

        /// <summary>
        /// Returns a Task that completes only after both Java init calls have run on the UI thread.
        /// Callers await it to know the SDK is ready. The method itself returns before any Java
        /// init has happened. If either Java call throws inside the runnable, SetResult is never
        /// reached and the Task stays incomplete.
        /// </summary>
        public static Task init(
            string chn, 
            bool debug,
            string host,
            string debugHost,
            string resourceHost)
        {
            // The three handles are replaced here, so calling init again swaps in fresh handles
            // for every later call.
            _GARRIVANClass = new AndroidJavaClass("com.mogame.gsdk.GARRIVAN");
            _AdModuleClass = new AndroidJavaClass("com.mogame.gsdk.ad.AdModule");
            _BasicAPIClass = new AndroidJavaClass("com.mogame.gsdk.api.BasicAPI");
            
            // InitParam gets its fields set by name through JNI. The field names and types must
            // match the Java class, or Set fails at run time.
            AndroidJavaObject paramObject = new AndroidJavaObject("com.mogame.gsdk.InitParam");
            paramObject.Set("chn",chn);
            paramObject.Set("debug",debug);
            paramObject.Set("host",host);
            paramObject.Set("debugHost",debugHost);
            paramObject.Set("resourceHost",resourceHost);
            // The ad init parameters are fixed: debug is always false and channel is always
            // "home", whatever debug value init received.
            AndroidJavaObject adObject = new AndroidJavaObject("com.mogame.gsdk.AdInitParam");
            adObject.Set("debug",false);
            adObject.Set("channel","home");
            // The TaskCompletionSource links the UI-thread callback to the awaitable Task handed
            // back to the caller.
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The Unity player's current activity is used both to reach the UI thread and as the
            // context argument for both init calls.
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                _GARRIVANClass.CallStatic("init", paramObject, activity);
                _AdModuleClass.CallStatic("init", adObject, activity);
                // Reached only after both init calls return without throwing. The result is always
                // true, because no failure value is ever set.
                taskCompletionSource.SetResult(true);
            }));
            return taskCompletionSource.Task;
        }
        /// <summary>
        /// Result shape for every listener that uses this delegate: a numeric code, a message, the
        /// parsed JSON payload (an empty JObject when Java sent no data), and the raw strData
        /// string.
        /// </summary>
        public delegate void Success(int code, string msg, JObject data,string strData);
        public delegate void Fail(int code, string msg);

        /// <summary>
        /// Implements the same Java listener interface as IAPICallListener. It is used only by
        /// login, and on success it also asks the ad module to preload video ads.
        /// </summary>
        private sealed class ILOGINAPICallListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public ILOGINAPICallListener(Success success, Fail fail) : base(
                "com.mogame.gsdk.api.IAPICallListener")
            {
                this._success = success;
                this._fail = fail;
            }

            /// <summary>
            /// Builds the C# result from the Java response object. If its data field is non-null,
            /// it is turned into JSON text with Java toString and parsed with Newtonsoft. The cast
            /// needs that text to be a JSON object; a JSON array or plain value makes the cast
            /// throw before any delegate runs.
            /// </summary>
            public void onSuccess(AndroidJavaObject androidJavaObject)
            {
                var data = new JObject();
                // The data field is fetched once for the null test and again for toString, so the
                // result costs two JNI reads.
                if (androidJavaObject.Get<AndroidJavaObject>("data") != null)
                {
                    string dataStr = androidJavaObject.Get<AndroidJavaObject>("data").Call<string>("toString");
                    Debug.Log(dataStr);
                    data = (JObject) Newtonsoft.Json.JsonConvert.DeserializeObject(dataStr);
                }

                // code, message and strData are read from fixed Java field names. A missing or
                // differently typed field fails here.
                int c = androidJavaObject.Get<int>("code");
                string m = androidJavaObject.Get<string>("message");
                string s = androidJavaObject.Get<string>("strData");
                // The preload is queued on the UI thread before the caller's success delegate
                // runs, but it runs later, so the caller cannot assume ads are ready when success
                // fires.
                prepareVideoAd();
                this._success(c, m, data,s);
            }

            /// <summary>
            /// Failures pass the Java code and message through unchanged. No data is parsed.
            /// </summary>
            public void onFail(int code, string msg)
            {
                this._fail(code, msg);
            }
        }
        /// <summary>
        /// The listener is built on the calling thread and handed to Java inside the UI-thread
        /// runnable. The outcome arrives only through success or fail on whatever thread Java
        /// invokes the proxy.
        /// </summary>
        public static void login(Success success, Fail fail)
        {
            ILOGINAPICallListener listener = new ILOGINAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("login", listener);
            }));
        }
        
        //open PrepareAllVideoAd
        public static void prepareVideoAd(){
            // Fire-and-forget. No listener is passed, so neither success nor failure of the
            // preload reaches C#. login's listener also calls this after every successful login.
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("prepareAllVideoAd");
            }));
        }

        /// <summary>
        /// General listener for API calls. It parses the response the same way as the login
        /// listener but does not trigger any ad preload.
        /// </summary>
        private sealed class IAPICallListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public IAPICallListener(Success success,Fail fail) : base("com.mogame.gsdk.api.IAPICallListener")
            {
                this._success = success;
                this._fail = fail;
            }

            public void onSuccess(AndroidJavaObject androidJavaObject)
            {
                // Starts as an empty object, so callers always receive a non-null JObject when
                // Java sends no data.
                var data=new JObject();
                if (androidJavaObject.Get <AndroidJavaObject>("data")!=null)
                {
                    // The Java data object is turned into text with toString and reparsed in C#.
                    // The JSON must be an object for the cast to succeed.
                    string dataStr=androidJavaObject.Get <AndroidJavaObject>("data").Call<string>("toString");
                    Debug.Log(dataStr);
                    data=(JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(dataStr);
                }
                

                int c = androidJavaObject.Get<int>("code");
                string m = androidJavaObject.Get<string>("message");
                string s = androidJavaObject.Get<string>("strData");
                this._success(c,m,data,s);
            }

            public void onFail(int code, string msg)
            {
                this._fail(code, msg);
            }
            
          
        }

        /// <summary>
        /// The archive JSON is serialized to text in C# and rebuilt as an org.json.JSONObject for
        /// Java. version and useClientVersion are passed through as they are.
        /// </summary>
        public static void updateArchiveInfo(JObject archiveObj,int version,bool useClientVersion,Success success, Fail fail)
        {
            string str = archiveObj.ToString();
            IAPICallListener listener=new IAPICallListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            // The Java JSONObject constructor parses the string right away on the calling thread,
            // before the UI-thread post.
            AndroidJavaObject archViewObject = new AndroidJavaObject("org.json.JSONObject", str);
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("updateArchiveInfo", archViewObject, version,useClientVersion,listener);
            }));
        }
        
        /// <summary>
        /// Sends an HTTP call through the basic API. The data object is sent as a JSON string, and
        /// crypto is passed through as given.
        /// </summary>
        public static void request(string url, JObject data, string method,bool crypto, Success success, Fail fail)
        {
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            IAPICallListener listener = new IAPICallListener(success, fail);
            var cls = new AndroidJavaClass("com.mogame.gsdk.netwok.HttpMethod");
            string dataStr = data.ToString();
            AndroidJavaObject httpObject;
            // method must be exactly "POST" or "GET", and the comparison is case-sensitive. For
            // example, "post" falls through to the early return.
            if (method == "POST")
            {
                httpObject = cls.GetStatic<AndroidJavaObject>("HTTP_METHOD_POST");
            }
            else if(method =="GET")
            {
                httpObject = cls.GetStatic<AndroidJavaObject>("HTTP_METHOD_GET");
            }
            else{
                // For an unsupported method, nothing is posted and neither success nor fail is
                // ever invoked, so a caller waiting on a callback waits forever.
                return;
            }
            // The enum value chosen above is captured by the runnable, so the Java call receives
            // the Java HttpMethod object, not the C# string.
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _BasicAPIClass.CallStatic("request", url, dataStr, httpObject,crypto, listener);
            }));
        }

        /// <summary>
        /// Reports a named event with a caller-supplied timestamp. The ext JSON is converted to an
        /// org.json.JSONObject through its string form.
        /// </summary>
        public static void reportEvent(string action, long timestamp, JObject extJObject, Success success, Fail fail)
        {
            var extString = extJObject.ToString();
            IAPICallListener listener=new IAPICallListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            // StatEventParam fields are set by name: timestamp as a long, action as a string, ext
            // as a JSONObject.
            AndroidJavaObject paramObject = new AndroidJavaObject("com.mogame.gsdk.api.StatEventParam");
            AndroidJavaObject extObject=new AndroidJavaObject("org.json.JSONObject",extString);
            paramObject.Set("timestamp",timestamp);
            paramObject.Set("action",action);
            paramObject.Set("ext",extObject);
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("reportEvent", paramObject, listener);
            }));
        }
        /// <summary>
        /// Start time in whole Unix seconds, set by recordLoadingTimeStart. It stays 0 until then,
        /// so an end call with no start reports the full seconds since 1970 as the cost.
        /// </summary>
        static long _loadingTimestamp=0;
        // 记录加载开始计时
        public static void recordLoadingTimeStart()
        {
            // Each call overwrites the previous start, so only one loading measurement can be open
            // at a time.
            DateTime dt1=new DateTime(1970,1,1);
            // Seconds since 1970 UTC, truncated to whole seconds.
            var timestamp = (long)(DateTime.UtcNow - dt1).TotalSeconds;
            _loadingTimestamp= timestamp;
        }
        //记录加载结束计时
        public static void recordLoadingTimeEnd(bool isFirstLoad,int result,int cost, Success success, Fail fail)
        {
            // The end time uses the same Unix-seconds calculation as the start. For example, a
            // start of 1000 and an end of 1012 gives a cost of 12.
            DateTime dt1=new DateTime(1970,1,1);
            var timestamp = (long)(DateTime.UtcNow - dt1).TotalSeconds;
            JObject extJObject = new JObject();
            IAPICallListener listener= new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject paramObject = new AndroidJavaObject("com.mogame.gsdk.api.StatEventParam");
            // The cost is computed from truncated seconds, so the result can be off by up to one
            // second from the real duration.
            long costTime = timestamp - _loadingTimestamp;
            // isFirstLoad picks the action: true gives "loading_1st" and false gives
            // "loading_2nd".
            string action = "loading_1st";
            if (isFirstLoad)
                action = "loading_1st";
            else
                action = "loading_2nd";
            // ext carries the computed cost in seconds and the caller's result code. It is then
            // turned into a Java JSONObject through its string form.
            extJObject.Add("cost", costTime);
            extJObject.Add("result", result);
            var extString = extJObject.ToString();
            AndroidJavaObject extObject = new AndroidJavaObject("org.json.JSONObject", extString);
            paramObject.Set("action", action);
            // The event timestamp is the stored start time, not the moment of reporting.
            paramObject.Set("timestamp", _loadingTimestamp);
            paramObject.Set("ext", extObject);
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // This goes through BasicAPI with a "TIME_COST" category, not through the GARRIVAN
                // reportEvent used by reportEvent above.
                _BasicAPIClass.CallStatic("reportEvent", paramObject, "TIME_COST", listener);
            }));
        }
        /// <summary>
        /// Maps each action name to its start time in Unix seconds, stored as a boxed long.
        /// Separate actions can be timed at the same time, and a repeated start for the same action
        /// overwrites the earlier one.
        /// </summary>
        private static Hashtable _commonTimeCostStarts=new Hashtable();
        //记录通用时间开始计时
        public static void recordTimeCostStart(string action)
        {
            DateTime dt1=new DateTime(1970,1,1);
            var timestamp = (long)(DateTime.UtcNow - dt1).TotalSeconds;
            // The indexer adds the key or replaces an existing value, so restarting an action
            // never throws.
            _commonTimeCostStarts[action] = timestamp;
        }
        //记录通用时间结束计时
        public static void recordTimeCostEnd(string action, int result,int cost, Success success, Fail fail){
            // The end time uses the same truncated Unix-seconds calculation as the start, so both
            // ends of the subtraction are in the same unit.
            DateTime dt1=new DateTime(1970,1,1);
            var endTimestamp = (long)(DateTime.UtcNow - dt1).TotalSeconds;
            JObject extJObject = new JObject();
            IAPICallListener listener= new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject paramObject = new AndroidJavaObject("com.mogame.gsdk.api.StatEventParam");
            // With no recorded start for this action, nothing is sent and neither callback fires.
            if(_commonTimeCostStarts.ContainsKey(action)){
                // The unboxing cast works because recordTimeCostStart always stores a long. The
                // entry is left in the table, so a second end call for the same start reports a
                // larger cost from the same start time.
                var startTimestamp = (long)_commonTimeCostStarts[action];
                // The cost is whole seconds between the stored start and now; the stored start also
                // supplies the event timestamp.
                extJObject.Add("cost", endTimestamp - startTimestamp);
                extJObject.Add("result", result);
                var extString = extJObject.ToString();
                AndroidJavaObject extObject = new AndroidJavaObject("org.json.JSONObject", extString);
                paramObject.Set("action", action);
                paramObject.Set("timestamp", startTimestamp);
                paramObject.Set("ext", extObject);
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    _BasicAPIClass.CallStatic("reportEvent", paramObject, "TIME_COST", listener);
                }));
            }
        }
        /// <summary>
        /// Forwards the guide id to the main SDK class. The result comes back through the general
        /// API listener.
        /// </summary>
        public static void reportUserGuide(int guideId, Success success, Fail fail)
        {
            IAPICallListener listener = new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("reportUserGuide",  guideId, listener);
            }));
        }
        /// <summary>
        /// Same flow as reportUserGuide, for the Java reportSkipGuide call.
        /// </summary>
        public static void reportSkipGuide(int guideId, Success success, Fail fail)
        {
            IAPICallListener listener = new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("reportSkipGuide", guideId, listener);
            }));
        }
        /// <summary>
        /// Sends the stage number to the Java reportEnterStage call. The reply arrives through the
        /// general listener.
        /// </summary>
        public static void reportEnterStage(int stage, Success success, Fail fail)
        {
            IAPICallListener listener = new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("reportEnterStage", stage, listener);
            }));
        }
        /// <summary>
        /// All five ints are passed by position, so their order here must match the Java
        /// reportEndStage parameter order. JNI selects the method by these argument types.
        /// </summary>
        public static void reportEndStage(
            int stage, 
            int status, 
            int continueTimes, 
            int operateTimes, 
            int costTime, 
            Success success, 
            Fail fail)
        {
            IAPICallListener listener= new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic(
                    "reportEndStage",
                    stage, 
                    status, 
                    continueTimes, 
                    operateTimes,
                    costTime,
                    listener);
            }));
        }

        /// <summary>
        /// Asks Java for an app update check. Whatever Java returns reaches the caller as the code,
        /// message and parsed data of the success delegate.
        /// </summary>
        public static void checkAndroidUpdate(Success success, Fail fail)
        {
            IAPICallListener listener= new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("checkAndroidUpdate", listener);
            }));
        }
        
        /// <summary>
        /// The time is not returned directly. It can only come back inside the success delegate's
        /// data or strData.
        /// </summary>
        public static void getServeTime(Success success, Fail fail)
        {
            IAPICallListener listener = new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("getServeTime",  listener);
            }));
        }
        /// <summary>
        /// Result is reported through the general listener like the other API calls.
        /// </summary>
        public static void verifyApkSign(Success success, Fail fail)
        {
            IAPICallListener listener = new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("verifyApkSign",  listener);
            }));
        }
        
   
        /// <summary>
        /// Passes the activity to Java and gives no listener, so the caller gets no confirmation.
        /// </summary>
        public static void onUserAgreed()
        {
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("onUserAgreed", activity);
            }));
        }

        /// <summary>
        /// Uses the general listener, so unlike login, a successful result here does not trigger
        /// the video-ad preload.
        /// </summary>
        public static void onXiaomiLogin( Success success, Fail fail)
        {
            IAPICallListener listener= new IAPICallListener(success, fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("onXiaomiLogin", listener);
            }));
        }

        /// <summary>
        /// No arguments and no listener. Nothing comes back to C#.
        /// </summary>
        public static void onXiaomiExit()
        {            
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _GARRIVANClass.CallStatic("onXiaomiExit");
            }));
        }

        /// <summary>
        /// Only two Java callbacks reach C#. Success fires when the ad is shown, not when it
        /// closes, and errors go to fail. The loaded, close and click callbacks do nothing.
        /// </summary>
        private sealed class ISplashAdListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public ISplashAdListener(Success success,Fail fail) : base("com.mogame.gsdk.ad.ISplashAdListener")
            {
                this._success = success;
                this._fail = fail;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
         
            }

            /// <summary>
            /// Always reports code 0, an empty data object, a fixed message and an empty strData.
            /// Nothing from the Java ad object is passed on.
            /// </summary>
            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
                JObject data = new JObject();
                int c=0;
                string m = "播放成功";
                string s = "";
                this._success(c,m,data,s);
            }

            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                this._fail(code,msg);
            }
        }

        /// <summary>
        /// loc is passed through to Java unchanged to select the placement. The listener is created
        /// per call, so each show gets its own callbacks.
        /// </summary>
        public static void showSplashAd(string loc, Success success, Fail fail)
        {
            ISplashAdListener listener = new ISplashAdListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("showSplashAd", loc, listener);
            }));
        }
        
        /// <summary>
        /// As with the splash ad, success fires on show. Skip, complete, close and click callbacks
        /// are accepted but ignored.
        /// </summary>
        private sealed class IFullScreenVideoAdListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public IFullScreenVideoAdListener(Success success,Fail fail) : base("com.mogame.gsdk.ad.IFullScreenVideoAdListener")
            {
                this._success = success;
                this._fail = fail;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
             
            }

            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
                JObject data = new JObject();
                int c=0;
                string m = "播放成功";
                string s = "";
                this._success(c,m,data,s);
            }

            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onAdSkip(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onAdComplete(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                this._fail(code,msg);
            }
        }
        
        /// <summary>
        /// Same flow as showSplashAd, calling showFullscreenVideo on the ad module instance.
        /// </summary>
        public static void showFullscreenVideo(string loc, Success success, Fail fail)
        {
            IFullScreenVideoAdListener listener = new IFullScreenVideoAdListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("showFullscreenVideo", loc, listener);
            }));
        }
        
        /// <summary>
        /// Success is held back until the ad closes and depends on the reward having been verified.
        /// This is the only listener here that keeps state between callbacks.
        /// </summary>
        private sealed class IRewardVideoAdListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;
            /// <summary>
            /// False until onAdVerify sets it. A new listener is built for every showRewardVideo
            /// call, so one show's verification never carries over to another.
            /// </summary>
            bool _verify;

            public IRewardVideoAdListener(Success success,Fail fail) : base("com.mogame.gsdk.ad.IRewardVideoAdListener")
            {
                this._success = success;
                this._fail = fail;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
             
            }

            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
            }

            /// <summary>
            /// The latest value wins. If Java never calls this before close, the close is reported
            /// as a failure.
            /// </summary>
            public void onAdVerify(AndroidJavaObject androidJavaObject, bool verify)
            {
                _verify = verify;
            }

            /// <summary>
            /// A reward video reports success on close only when its view was verified; an early
            /// close reports failure.
            /// </summary>
            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
                // An unverified close sends code -1, a value produced here rather than by Java, so
                // callers can tell it apart from codes passed through onError.
                if (!_verify)
                {
                    this._fail(-1,"未完成播放");
                    return;
                }
                // A verified close reports code 0 with an empty data object, the same success
                // shape as the other ad listeners.
                JObject data = new JObject();
                int c=0;
                string m = "播放成功";
                string s = "";
                this._success(c,m,data,s);
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onAdComplete(AndroidJavaObject androidJavaObject)
            {
            
            }

            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                this._fail(code,msg);
            }
        }

        /// <summary>
        /// Each call makes a fresh listener, so its verification flag starts false.
        /// </summary>
        public static void showRewardVideo(string loc, Success success, Fail fail)
        {
            IRewardVideoAdListener listener = new IRewardVideoAdListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("showRewardVideo", loc, listener);
            }));
        }
        
        /// <summary>
        /// Success is reported when the ad closes, unlike splash and full-screen ads, which report
        /// success on show.
        /// </summary>
        private sealed class IInteractionAdListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public IInteractionAdListener(Success success,Fail fail) : base("com.mogame.gsdk.ad.IInteractionAdListener")
            {
                this._success = success;
                this._fail = fail;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
            }

            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
            }

            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
                JObject data = new JObject();
                int c=0;
                string m = "关闭成功";
                string s = "";
                this._success(c,m,data,s);
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
            
            }


            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                this._fail(code,msg);
            }
        }

        /// <summary>
        /// Same flow as the other full-screen ad methods, calling showInteraction on the ad module
        /// instance.
        /// </summary>
        public static void showInteraction(string loc, Success success, Fail fail)
        {
            IInteractionAdListener listener = new IInteractionAdListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("showInteraction", loc, listener);
            }));
        }
        
        /// <summary>
        /// Receives the generated key for a newly created banner or native ad. That key is the only
        /// handle the load, show and close methods accept.
        /// </summary>
        public delegate void CallBack(string key);
        /// <summary>
        /// The load, show, close, click and error delegates all share a (code, message) shape. Only
        /// native ads use the click delegate.
        /// </summary>
        public delegate void LoadCallBack(int code, string msg);
        public delegate void ShowCallBack(int code, string msg);
        public delegate void CloseCallBack(int code, string msg);
        public delegate void ClickCallBack(int code, string msg);
        public delegate void ErrorCallBack(int code, string msg);
        
        /// <summary>
        /// Maps each banner event to its own delegate with code 0 and a fixed message. Errors pass
        /// the Java code and message through, and clicks are ignored.
        /// </summary>
        private sealed class IBannerAdListener : AndroidJavaProxy
        {
            CallBack callBack;
            LoadCallBack loadCallBack;
            ShowCallBack showCallBack;
            CloseCallBack closeCallBack;
            ErrorCallBack errorCallBack;

            public IBannerAdListener(CallBack callBack, LoadCallBack loadCallBack,ShowCallBack showCallBack,CloseCallBack closeCallBack,ErrorCallBack errorCallBack)
                : base("com.mogame.gsdk.ad.IBannerAdListener")
            {
                this.callBack = callBack;
                this.loadCallBack = loadCallBack;
                this.showCallBack = showCallBack;
                this.closeCallBack = closeCallBack;
                this.errorCallBack = errorCallBack;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "banner 加载成功";
                loadCallBack(code,msg);
            }

            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "banner 展示成功";
                showCallBack(code,msg);
            }

            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "banner 关闭成功";
                closeCallBack(code,msg);
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
          
            }
            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                errorCallBack(code,msg);
            }
        }
        /// <summary>
        /// Maps generated keys such as "key1" to the Java banner objects returned by createBanner.
        /// closeBannerAd hides a banner but keeps its entry, so the same key can be loaded or shown
        /// again.
        /// </summary>
        static Hashtable _bannerHashtable=new Hashtable();
        /// <summary>
        /// Counts banners created so far. Keys follow it, so the first banner is "key1" and the
        /// second "key2". Native ads keep a separate counter, so "key1" can name different ads in
        /// the two tables.
        /// </summary>
        private static int _bannerNum=0;
        /// <summary>
        /// The key exists only after the Java createBanner call returns on the UI thread and
        /// callBack delivers it. Callers must wait for callBack before loading or showing.
        /// </summary>
        public static void createBanner(string loc,CallBack callBack,LoadCallBack loadCallBack, ShowCallBack showCallBack, CloseCallBack closeCallBack, ErrorCallBack errorCallBack)
        {
            IBannerAdListener listener = new IBannerAdListener(callBack,loadCallBack,showCallBack,closeCallBack,errorCallBack );
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject adCls = _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call<AndroidJavaObject>("createBanner", loc, listener);
                
                // The counter increment and the table insert happen on the UI thread, inside the
                // same runnable that creates the banner.
                _bannerNum++;
                string key = "key" + _bannerNum;
                _bannerHashtable.Add(key, adCls);
                callBack(key);
            }));
        }


        /// <summary>
        /// An unknown key is ignored without any callback. width and height are passed to Java as
        /// floats.
        /// </summary>
        public static void loadBannerAd(string key,float width,float height)
        {
            if (_bannerHashtable.ContainsKey(key))
            {
                AndroidJavaObject adBanner = (AndroidJavaObject)_bannerHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adBanner.Call("loadAd",width,height);
                }));
            }
        }
        /// <summary>
        /// Shows the stored banner at the given x and y. Any failure arrives through the error
        /// delegate given at creation.
        /// </summary>
        public static void showBannerAd(string key,float x,float y)
        {
            if (_bannerHashtable.ContainsKey(key))
            {
                AndroidJavaObject adBanner = (AndroidJavaObject)_bannerHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adBanner.Call("showAd",x,y);
                }));
            }
            
           
        }
        /// <summary>
        /// Only hides the banner on the Java side. The table entry and its key stay valid.
        /// </summary>
        public static void closeBannerAd(string key)
        {
            if (_bannerHashtable.ContainsKey(key))
            {
                AndroidJavaObject adBanner = (AndroidJavaObject)_bannerHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adBanner.Call("hideAd");
                }));
            }
            
     
        }
        
        /// <summary>
        /// Converts auto-feed results into the Success/Fail pair used by the other API calls.
        /// </summary>
        private sealed class IAutoFeedListener : AndroidJavaProxy
        {
            Success _success;
            Fail _fail;

            public IAutoFeedListener(Success success,Fail fail) : base("com.mogame.gsdk.ad.IAutoFeedListener")
            {
                this._success = success;
                this._fail = fail;
            }
            
            public void onSuccess(int code, string msg)
            {   
                JObject data = new JObject();
                // The code and message that Java sends are replaced with 0 and a fixed message
                // before success is called.
                code = 0;
                msg = "自动加载成功";
                string s = "";
                this._success(code, msg, data, s);
            }

            public void onError(int code, string msg)
            {
                this._fail(code, msg);
            }
        }
        
        /// <summary>
        /// loc and interval are passed to Java unchanged. This code does not set interval's unit or
        /// apply any bounds.
        /// </summary>
        public static void autoRunFeed(string loc,int interval, Success success, Fail fail)
        {
            IAutoFeedListener listener = new IAutoFeedListener(success,fail);
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call("autoRunFeed", loc,interval,listener);
            }));
        }
        
        /// <summary>
        /// Same event mapping as the banner listener, but here clicks are also forwarded, to their
        /// own delegate.
        /// </summary>
        private sealed class INativeAdListener : AndroidJavaProxy
        {
            CallBack callBack;
            LoadCallBack loadCallBack;
            ShowCallBack showCallBack;
            CloseCallBack closeCallBack;
            ClickCallBack clickCallBack;
            ErrorCallBack errorCallBack;

            public INativeAdListener(CallBack callBack, LoadCallBack loadCallBack,ShowCallBack showCallBack,CloseCallBack closeCallBack, ClickCallBack clickCallBack,ErrorCallBack errorCallBack)
                : base("com.mogame.gsdk.ad.INativeAdListener")
            {
                this.callBack = callBack;
                this.loadCallBack = loadCallBack;
                this.showCallBack = showCallBack;
                this.closeCallBack = closeCallBack;
                this.clickCallBack = clickCallBack;
                this.errorCallBack = errorCallBack;
            }

            public void onAdLoaded(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "原生广告加载成功";
                loadCallBack(code,msg);
            }

            public void onAdShow(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "原生广告展示成功";
                showCallBack(code,msg);
            }

            public void onAdClose(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "原生广告关闭成功";
                closeCallBack(code,msg);
            }

            public void onAdClick(AndroidJavaObject androidJavaObject)
            {
                int code = 0;
                string msg = "原生广告点击成功";
                clickCallBack(code,msg);
            }
            public void onError(AndroidJavaObject androidJavaObject, int code, string msg)
            {
                errorCallBack(code,msg);
            }
        }

        /// <summary>
        /// Maps generated keys to Java native ad objects, filled only by createNative.
        /// </summary>
        static Hashtable _nativeHashtable=new Hashtable();
        /// <summary>
        /// Counter for native keys, separate from the banner counter: the first native ad gets
        /// "key1" no matter how many banners exist.
        /// </summary>
        private static int _nativeNum=0;
        /// <summary>
        /// Like createBanner, the key is made on the UI thread after the Java object exists and is
        /// delivered through callBack.
        /// </summary>
        public static void createNative(string loc,CallBack callBack,LoadCallBack loadCallBack, ShowCallBack showCallBack, CloseCallBack closeCallBack, ClickCallBack clickCallBack, ErrorCallBack errorCallBack)
        {
            INativeAdListener listener = new INativeAdListener(callBack,loadCallBack,showCallBack,closeCallBack,clickCallBack,errorCallBack );
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject adCls = _AdModuleClass.CallStatic<AndroidJavaObject>("getInstance").Call<AndroidJavaObject>("createNative", loc, listener);
                _nativeNum++;
                string key = "key" + _nativeNum;
                _nativeHashtable.Add(key, adCls);
                callBack(key);
            }));
        }
  
        
        /// <summary>
        /// Needs a key already delivered by createNative's callBack. The Hashtable indexer returns
        /// null for an unknown key, and the seven options are passed to the Java init by position.
        /// </summary>
        public static void initNativeConfig(string key, int viewStyle, bool isClickJump, bool isCloseButtonInLeft, bool isCloseButtonClickToWatchAd, bool isShowWatchAdButton, int delay , bool isShowCover)
        {
            AndroidJavaObject adCls = (AndroidJavaObject)_nativeHashtable[key];
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                adCls.Call( "init", viewStyle, isClickJump, isCloseButtonInLeft, isCloseButtonClickToWatchAd, isShowWatchAdButton, delay , isShowCover);
            }));
        }


        /// <summary>
        /// An unknown key is ignored. Otherwise width and height go to the native object's loadAd.
        /// </summary>
        public static void loadNativeAd(string key,float width,float height)
        {
            if (_nativeHashtable.ContainsKey(key))
            {
                AndroidJavaObject adNative = (AndroidJavaObject)_nativeHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adNative.Call("loadAd",width,height);
                }));
            }
        }
        /// <summary>
        /// Shows the stored native ad at x and y. Unknown keys do nothing.
        /// </summary>
        public static void showNativeAd(string key,float x,float y)
        {
            if (_nativeHashtable.ContainsKey(key))
            {
                AndroidJavaObject adNative = (AndroidJavaObject)_nativeHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adNative.Call("showAd",x,y);
                }));
            }

            
           
        }
        /// <summary>
        /// Hides the native ad but keeps its entry, so the key stays usable.
        /// </summary>
        public static void closeNativeAd(string key)
        {
            if (_nativeHashtable.ContainsKey(key))
            {
                AndroidJavaObject adNative = (AndroidJavaObject)_nativeHashtable[key];
                var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    adNative.Call("hideAd");
                }));
            }
     
        }
        
        /// <summary>
        /// The recommend manager class is looked up on the calling thread, and its singleton's
        /// initView is called with position on the UI thread. This path does not use init's stored
        /// handles.
        /// </summary>
        public static void showRecommendList(string position)
        {
            var androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = androidJavaObject.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass recommendManagerClass = new AndroidJavaClass("com.mogame.gsdk.recommend.RecommendManager");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                recommendManagerClass.CallStatic<AndroidJavaObject>("getInstance").Call("initView", position);
            }));
        }
#pragma warning restore CS0618
    }
}
