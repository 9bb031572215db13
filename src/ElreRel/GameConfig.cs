/*
 * Holds device, build and session settings in one lazily created shared instance, mostly exposed
 * as read-only properties. Init has to run before those values mean anything. It reads Unity's
 * SystemInfo, Application and Screen values. It calls Android Java classes for model, brand,
 * channel, version code, screen density, IMEI and Android ID. It chooses the debug or normal host
 * from InitParam. Each Java lookup catches its own exceptions, logs them and falls back to an
 * empty string or zero, so one failed lookup does not stop Init. setHttpSession derives the DES
 * key and IV that Crypto uses from a session string, and Token and Session are written by the
 * login flow.
 */
using UnityEngine;

namespace ElreRel
{
    public class GameConfig
    {
        private static GameConfig _instance;

        /// <summary>
        /// The only value fixed at construction; the other fields stay at their defaults until Init
        /// or a setter runs.
        /// </summary>
        private string _sdkVersion = "3.1.2";
        private string _version;
        /// <summary>
        /// Holds 1 when Init was given Debug, otherwise 0, and is exposed as an int through
        /// IsDebug.
        /// </summary>
        private int _debug;
        private string _chn;
        private string _netWorkType;
        private string _host;
        private string _resourceHost;
        private string _deviceID;
        private string _token;
        private string _session;
        private string _deviceModel;
        private string _deviceBrand;
        private string _platform;
        private string _systemLanguage;
        private string _dpi;
        private string _operatingSystem;
        private string _network;
        private bool _isVideoRunout;
        /// <summary>
        /// These stay empty until setHttpSession receives a non-empty session. GameApi and InitSdk
        /// read them for the DES calls.
        /// </summary>
        private string _desrgbKey = "";
        private string _desrgbIV = "";
        private string _graphicsDeviceName;
        private string _graphicsDeviceVersion;
        private string _graphicsVendorName;
        private string _imei;
        private string _idfa;
        private string _mac;
        private string _androidID;
        private string _channelClass;
        private float _screenDensity;
        private int _androidVersionCode;

        public static GameConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameConfig();
                }

                return _instance;
            }
        }

        public string Version
        {
            get { return _version; }
        }

        public string SdkVersion
        {
            get { return _sdkVersion; }
        }

        public int IsDebug
        {
            get { return _debug; }
        }

        public string Chn
        {
            get { return _chn; }
        }

        public string NetWorkType
        {
            get { return _netWorkType; }
        }

        public string Host
        {
            get { return _host; }
        }

        public string ResourceHost
        {
            get { return _resourceHost; }
        }

        public string DeviceID
        {
            get { return _deviceID; }
        }

        public string DesrgbKey
        {
            get { return _desrgbKey; }
        }

        public string DesrgbIV
        {
            get { return _desrgbIV; }
        }

        /// <summary>
        /// Writable because InitSdk stores the token recovered from the decrypted login data here,
        /// and every later GameApi call sends it.
        /// </summary>
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        /// <summary>
        /// Holds the raw session string. InitSdk feeds it back into setHttpSession on the next
        /// start to rebuild the key and IV.
        /// </summary>
        public string Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public string DeviceModel
        {
            get { return _deviceModel; }
        }

        public string DeviceBrand
        {
            get { return _deviceBrand; }
        }

        public string Platfrom
        {
            get { return _platform; }
        }

        public string SystemLanguage
        {
            get { return _systemLanguage; }
        }

        public string Dpi
        {
            get { return _dpi; }
        }

        public string OperatingSystem
        {
            get { return _operatingSystem; }
        }

        public string Network
        {
            get { return _network; }
        }

        public bool isVideoRunout
        {
            get { return _isVideoRunout; }
            set { _isVideoRunout = value; }
        }

        /// <summary>
        /// These identifiers are filled by Init but can be overwritten afterwards.
        /// GameApi.GetUserLogin sends whatever they hold at that time.
        /// </summary>
        public string IMEI
        {
            get { return _imei; }
            set { _imei = value; }
        }

        public string IDFA
        {
            get { return _idfa; }
            set { _idfa = value; }
        }

        public string MAC
        {
            get { return _mac; }
            set { _mac = value; }
        }

        public string AndroidID
        {
            get { return _androidID; }
            set { _androidID = value; }
        }

        public string ChannelClass
        {
            get { return _channelClass; }
        }

        public int AndroidVersionCode
        {
            get { return _androidVersionCode; }
        }

        public float ScreenDensity
        {
            get { return _screenDensity; }
        }

        public string GrahicsDeviceName
        {
            get { return _graphicsDeviceName; }
        }

        public string GrahicsDeviceVersion
        {
            get { return _graphicsDeviceVersion; }
        }

        public string GraphicsVendorName
        {
            get { return _graphicsVendorName; }
        }

        /// <summary>
        /// The order of the steps only matters for the logging below, which prints the channel and
        /// graphics values just read.
        /// </summary>
        public void Init(InitParam data)
        {
            _deviceID = SystemInfo.deviceUniqueIdentifier;
            _deviceModel = GetModel();
            _deviceBrand = GetBrand();
            _platform = GetPlatform();
            _systemLanguage = Application.systemLanguage.ToString();
            _dpi = Screen.dpi.ToString();
            _operatingSystem = SystemInfo.operatingSystem;
            _network = Application.internetReachability.ToString();
            _version = Application.version;
            _resourceHost = data.ResourceHost;
            _chn = data.Chn;
            // The version code is 0 if the package lookup throws, because GetAndroidVersionCode
            // catches the exception.
            _androidVersionCode = GetAndroidVersionCode();
            _channelClass = GetChannelClass();
            _screenDensity = GetScreenDensity();
            _graphicsDeviceName = SystemInfo.graphicsDeviceName;
            _graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
            _graphicsVendorName = SystemInfo.graphicsDeviceVendor;
            Debug.Log("channel class: " + _channelClass);
            Debug.Log("Grahics device name: " + _graphicsDeviceName);
            Debug.Log("Grahics device version: " + _graphicsDeviceVersion);
            Debug.Log("Grahics verdor name: " + _graphicsVendorName);

            _imei = GetIMEI();
            _idfa = GetIDFA();
            _mac = GetMacAddress();
            _androidID = GetAndroidID();

            // Only the host depends on the debug flag; all the device data is gathered the same
            // way in both cases.
            if (data.Debug)
            {
                _debug = 1;
                _host = data.DebugHost;
            }
            else
            {
                _debug = 0;
                _host = data.Host;
            }
        }

        /// <summary>
        /// Splits the first 16 characters of the session into an 8-character DES key and an
        /// 8-character IV. For example, "abcdefghijklmnop" gives key "abcdefgh" and IV "ijklmnop".
        /// A null or empty session leaves the previous values untouched. A session shorter than 16
        /// characters makes Substring throw, and nothing here catches it.
        /// </summary>
        public void setHttpSession(string session)
        {
            if (string.IsNullOrEmpty(session))
            {
                return;
            }

            _desrgbKey = session.Substring(0, 8);
            _desrgbIV = session.Substring(8, 8);
        }

        /// <summary>
        /// 获取安卓唯一标识
        /// </summary>
        private string GetAndroidID()
        {
            // The using blocks dispose each Java reference in turn. The value comes from
            // Settings.Secure through the activity's content resolver, and any failure returns an
            // empty string.
            try
            {
                using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity"))
                using (AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver"))
                using (AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure"))
                {
                    return secure.CallStatic<string>("getString", contentResolver, "android_id");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }


        /// <summary>
        /// 获取设备的IMEI
        /// 如果是无法获取到imei的平台 则返回设备的唯一标识符
        /// </summary>
        private string GetIMEI()
        {
            try
            {
                // Starts from Unity's device identifier, so that value is returned on every
                // non-Android platform.
                string _imei = SystemInfo.deviceUniqueIdentifier;
                if (Application.platform == RuntimePlatform.Android)
                {
                    AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaClass contextCls = new AndroidJavaClass("android.content.Context");
                    string Context_TELEPHONY_SERVICE = contextCls.GetStatic<string>("TELEPHONY_SERVICE");
                    AndroidJavaObject telephonyManager =
                        currentActivity.Call<AndroidJavaObject>("getSystemService", Context_TELEPHONY_SERVICE);
                    // The inner catch keeps the fallback identifier when getDeviceId throws. The
                    // outer catch returns an empty string only when setting up the Java objects
                    // fails.
                    try
                    {
                        _imei = telephonyManager.Call<string>("getDeviceId");
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                return _imei;
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                return "";
            }
        }

        /// <summary>
        /// Always returns an empty string. GetIDFA below does the same.
        /// </summary>
        private string GetMacAddress()
        {
            return "";
        }

        private string GetIDFA()
        {
            return "";
        }

        /// <summary>
        /// 获取平台参数名称
        /// </summary>
        public string GetPlatformString()
        {
            // Returns "android" whatever platform the game is actually running on, unlike
            // GetPlatform.
            return "android";
        }

        public string GetPlatform()
        {
            // Compares the name of the RuntimePlatform enum value against fixed lists and maps it
            // to a family label. Any name not listed, such as WindowsPlayer, falls through to
            // "window".
            string platform = Application.platform.ToString();
            if (platform == "IPhonePlayer" ||
                platform == "PS3" ||
                platform == "XBOX360" ||
                platform == "OSXEditor" ||
                platform == "OSXPlayer" ||
                platform == "OSXWebPlayer" ||
                platform == "OSXDashboardPlayer" ||
                platform == "tvOS"
            )
            {
                return "ios";
            }
            else if (platform == "Android" ||
                     platform == "NaCl"
            )
            {
                return "android";
            }
            else if (platform == "LinuxPlayer" ||
                     platform == "FlashPlayer" ||
                     platform == "LinuxEditor"
                     )
            {
                return "linux";
            }
            else if (platform == "WebGLPlayer" ||
                     platform == "MetroPlayerX86"
                     )
            {
                return "webgl";
            }
            else if (platform == "PS4" ||
                     platform == "PSM"
                     )
            {
                return "playstation";
            }
            else if (platform == "XboxOne" ||
                     platform == "SamsungTVPlayer" ||
                     platform == "WiiU"
                     )
            {
                return "playstation";
            }
            else if (platform == "Switch" ||
                     platform == "Lumin"
                     )
            {
                return "switch";
            }
            else
            {
                return "window";
            }
        }

        // 获取手机机型 
        public string GetModel()
        {
            // Calls a static getModel on a bundled Java helper class, and GetBrand below works the
            // same way. If the class or the call is missing, the exception is logged and an empty
            // string is returned.
            try
            {
                AndroidJavaClass cls = new AndroidJavaClass("com.mogame.sdk.DeviceInfo");

                return cls.CallStatic<string>("getModel");
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }

        // 获取手机品牌
        public string GetBrand()
        {
            try
            {
                AndroidJavaClass cls = new AndroidJavaClass("com.mogame.sdk.DeviceInfo");
                return cls.CallStatic<string>("getBrand");
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }

        // 获取渠道标识
        public string GetChannelClass()
        {
            // Passes the application context and an empty string to a static getChannel on a Java
            // channel reader class, and returns its result. Any exception yields an empty string.
            try
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
                AndroidJavaClass clazz = new AndroidJavaClass("com.meituan.android.walle.WalleChannelReader");
                string channel = clazz.CallStatic<string>("getChannel",
                    new object[] { context, "" });
                return channel;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }

        // 获取AndroidVersionCode 
        public int GetAndroidVersionCode()
        {
            // Reads the versionCode field from the PackageInfo and disposes it afterwards. A
            // failure inside GetPackageInfo also lands in this catch and yields 0.
            try
            {
                using (AndroidJavaObject packageInfo = GetPackageInfo())
                {
                    return packageInfo.Get<int>("versionCode");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }

        // 获取PackageInfo对象
        AndroidJavaObject GetPackageInfo()
        {
            // Looks up the app's own package name and asks the PackageManager for its PackageInfo
            // using the GET_ACTIVITIES flag. The inner using blocks release the helper references,
            // but the returned object is left open for the caller to dispose. This method has no
            // catch of its own.
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
                using (AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager"))
                using (AndroidJavaClass PackageManager = new AndroidJavaClass("android.content.pm.PackageManager"))
                {
                    string packageName = context.Call<string>("getPackageName");
                    var GET_ACTIVITIES = PackageManager.GetStatic<int>("GET_ACTIVITIES");
                    return packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_ACTIVITIES);
                }
            }
        }

        // 获取屏幕密度
        public float GetScreenDensity()
        {
            // Hands the current activity to a static GetScreenDensity on a Java utility class. The
            // result is 0 if anything throws.
            try
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass utilsCls = new AndroidJavaClass("com.mogame.sdk.GARRIVANUtils");
                return utilsCls.CallStatic<float>("GetScreenDensity", currentActivity);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }
    }
}
