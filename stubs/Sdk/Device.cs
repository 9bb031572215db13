// Stands in for the Android side the game reads through the bridge: com.unity3d.player.UnityPlayer and its activity,
// the package manager, Settings.Secure, the telephony and vibrator services, and the Walle channel reader.
using System;
using UnityEngine;

namespace StandIn
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    static class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();
    }

    sealed class Activity
    {
        /// <summary>Runs the runnable at once; like an exception on the UI thread, a throw does not reach the caller.</summary>
        public void runOnUiThread(AndroidJavaRunnable runnable)
        {
            try { runnable(); }
            catch (Exception e) { Debug.LogException(e); }
        }
        public object getContentResolver() => this;
        public Activity getApplicationContext() => this;
        public PackageManager getPackageManager() => new PackageManager();
        public string getPackageName() => Application.identifier;
        public SystemService getSystemService(string name) => new SystemService();
    }

    [JavaClass("android.content.pm.PackageManager")]
    sealed class PackageManager
    {
        public static readonly int GET_ACTIVITIES = 1;
        public PackageInfo getPackageInfo(string packageName, int flags) => new PackageInfo();
    }

    sealed class PackageInfo
    {
        public int versionCode = 1;
    }

    [JavaClass("android.content.Context")]
    static class Context
    {
        public static readonly string TELEPHONY_SERVICE = "phone";
    }

    // The telephony manager and the vibrator.
    sealed class SystemService
    {
        public string getDeviceId() => SystemInfo.deviceUniqueIdentifier;
        public void vibrate(long milliseconds) => Sdk.Record("Vibrator.vibrate", milliseconds);
    }

    [JavaClass("android.provider.Settings$Secure")]
    static class SettingsSecure
    {
        public static string getString(object resolver, string name) => "standin-android-id";
    }

    [JavaClass("com.meituan.android.walle.WalleChannelReader")]
    static class WalleChannelReader
    {
        public static string getChannel(object context, string defaultChannel) => "standin";
    }
}
