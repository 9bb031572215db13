// Stands in for the SDK's ad module (com.mogame.gsdk.ad.AdModule, its banner and native ads) and
// com.mogame.gsdk.recommend.RecommendManager: every ad loads and shows at once; a reward video is watched to the end
// (verified) and closed, or closed early unverified (Sdk.VideoClosedEarly), a fullscreen video, splash or
// interstitial is shown and closed.
using UnityEngine;

namespace StandIn
{
    [JavaClass("com.mogame.gsdk.ad.AdModule")]
    sealed class AdModule
    {
        static readonly AdModule s_Instance = new AdModule();

        public static void init(AdInitParam param, Activity activity) => Sdk.Record("AdModule.init", param.channel);
        public static AdModule getInstance() => s_Instance;

        public void prepareAllVideoAd() => Sdk.Record("AdModule.prepareAllVideoAd");

        public void showRewardVideo(string loc, AndroidJavaProxy listener)
        {
            Sdk.Record("AdModule.showRewardVideo", loc);
            Send(listener, "onAdLoaded", "onAdShow");
            if (Sdk.VideoClosedEarly)
            {
                Send(listener, "onAdClose");
                return;
            }
            listener.Invoke("onAdVerify", new object[] { this, true });
            Send(listener, "onAdComplete", "onAdClose");
        }

        public void showFullscreenVideo(string loc, AndroidJavaProxy listener)
        {
            Sdk.Record("AdModule.showFullscreenVideo", loc);
            Send(listener, "onAdLoaded", "onAdShow", "onAdComplete", "onAdClose");
        }

        public void showSplashAd(string loc, AndroidJavaProxy listener)
        {
            Sdk.Record("AdModule.showSplashAd", loc);
            Send(listener, "onAdLoaded", "onAdShow", "onAdClose");
        }

        public void showInteraction(string loc, AndroidJavaProxy listener)
        {
            Sdk.Record("AdModule.showInteraction", loc);
            Send(listener, "onAdLoaded", "onAdShow", "onAdClose");
        }

        public void autoRunFeed(string loc, int interval, AndroidJavaProxy listener)
        {
            Sdk.Record("AdModule.autoRunFeed", loc, interval);
            listener.Invoke("onSuccess", new object[] { 0, "ok" });
        }

        public ViewAd createBanner(string loc, AndroidJavaProxy listener) => new ViewAd("Banner", loc, listener);
        public ViewAd createNative(string loc, AndroidJavaProxy listener) => new ViewAd("Native", loc, listener);

        void Send(AndroidJavaProxy listener, params string[] events)
        {
            foreach (var e in events) listener.Invoke(e, new object[] { this });
        }
    }

    // A banner or native (feed) ad placed in a view.
    sealed class ViewAd
    {
        readonly string m_Kind, m_Loc;
        readonly AndroidJavaProxy m_Listener;

        public ViewAd(string kind, string loc, AndroidJavaProxy listener)
        {
            m_Kind = kind; m_Loc = loc; m_Listener = listener;
            Sdk.Record(kind + ".create", loc);
        }

        public void init(int viewStyle, bool isClickJump, bool isCloseButtonInLeft, bool isCloseButtonClickToWatchAd, bool isShowWatchAdButton, int delay, bool isShowCover)
            => Sdk.Record(m_Kind + ".init", m_Loc, isClickJump, isCloseButtonClickToWatchAd, delay);

        public void loadAd(float width, float height)
        {
            Sdk.Record(m_Kind + ".loadAd", m_Loc);
            m_Listener.Invoke("onAdLoaded", new object[] { this });
        }

        public void showAd(float x, float y)
        {
            Sdk.Record(m_Kind + ".showAd", m_Loc);
            m_Listener.Invoke("onAdShow", new object[] { this });
        }

        public void hideAd()
        {
            Sdk.Record(m_Kind + ".hideAd", m_Loc);
            m_Listener.Invoke("onAdClose", new object[] { this });
        }
    }

    [JavaClass("com.mogame.gsdk.recommend.RecommendManager")]
    sealed class RecommendManager
    {
        static readonly RecommendManager s_Instance = new RecommendManager();
        public static RecommendManager getInstance() => s_Instance;
        public void initView(string position) => Sdk.Record("RecommendManager.initView", position);
    }
}
