/*
 * Static helpers that call Android through Unity's Java bridge, so they work only in an Android
 * player. Init stores an app ID that the version query and the APK download check first. Each
 * bridge call starts by reading currentActivity from UnityPlayer.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace ElreRel {
    public class UpdateUtils {
        private static string _appID;

        public static void Init(string appID) {
            _appID = appID;
            Debug.Log("Init Update Utils");
        }

        public static string GetAppStoreVersion() {
            // If Init has not stored an app ID, this logs a reminder and returns null.
            if (_appID == null) {
                Debug.Log("请先调用 UpdateUtils.Init() 初始化 appID");
                return null;
            }

            return null;
        }

        public static Task<string> GetAppStoreVersionAsync() {
            // Task.Factory.StartNew runs the version query as a task that callers can await.
            return Task<string>.Factory.StartNew(() => { return GetAppStoreVersion(); });
        }

        public static void UpdateNewVersion(string downloadURL) {
            // Without Init, this logs and starts no download. Otherwise it passes the activity,
            // the URL and true to StartDownloadAPK on the Java helper class.
            if (_appID == null) {
                Debug.Log("请先调用 UpdateUtils.Init() 初始化 appID");
                return;
            }

            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var downloadUtilsClass = new AndroidJavaClass("com.garvemex.sdk.DownloadUtils");
            downloadUtilsClass.CallStatic("StartDownloadAPK", activity, downloadURL, true);
        }

        public static void OpenURL(string url) {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("OpenURLByDefault", url);
        }

        public static string GetCertificateFingerprint() {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
            var packageName = activity.Call<string>("getPackageName");
            // 64 is the value of Android's PackageManager.GET_SIGNATURES flag, which makes
            // getPackageInfo fill in the signatures array.
            const int GET_SIGNATURES = 64;
            var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
            var signatures = packageInfo.Get<AndroidJavaObject>("signatures");

            var systemArray = new AndroidJavaClass("java.lang.reflect.Array");
            // The signatures array is a Java object, so java.lang.reflect.Array reads its first
            // element.
            var signature =
                systemArray.CallStatic<AndroidJavaObject>("get", signatures, 0).Call<AndroidJavaObject>("toByteArray");

            var messageDigest = new AndroidJavaClass("java.security.MessageDigest");
            var bytes = messageDigest.CallStatic<AndroidJavaObject>("getInstance", "SHA1").Call<AndroidJavaObject>("digest", signature);
            var length = systemArray.CallStatic<int>("getLength", bytes);
            var sb = new System.Text.StringBuilder();
            // Each digest byte becomes two uppercase hex digits, with colons between bytes, so
            // 0x0A then 0xFF gives "0A:FF". A 20-byte SHA-1 digest gives 59 characters.
            for (var i = 0; i < length; i++) {
                var b = systemArray.CallStatic<byte>("getByte", bytes, i);
                sb.Append((b & 0xFF).ToString("X2").ToUpper());
                if (i != length - 1) {
                    sb.Append(":");
                }
            }

            return sb.ToString();
        }
    }
}
