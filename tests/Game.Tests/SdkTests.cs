/*
 * Tests the boot flow and the SDK-facing helpers by reading the call strings that Sdk records and
 * counting exact matches with Count. Boot tests start with StartBoot and step Engine until an
 * expected call appears. Helper tests call SignIn first, so the login callback has loaded the conf
 * and set loginSuccess. They then change single ad-control values with SetConf before checking an
 * SDKUtils decision.
 */
using System.Linq;
using ElreRel;
using GARRIVAN;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 1-3, 27 and 28: privacy gate, SDK login, update prompt, ads and their pacing, analytics.</summary>
    public class SdkTests : TestBase
    {
        /// <summary>
        /// Counts exact matches only, so the arguments inside the string must match too.
        /// </summary>
        static int Count(string call) => Sdk.Calls.Count(c => c == call);

        /// <summary>UnityWrapper.init and login, taking the conf as Main's login callback does.</summary>
        static void SignIn(int auditStatus = 0)
        {
            // The audit status is set in the conf before login, so the callback's InitConf reads
            // it.
            Sdk.Conf["audit_status"] = auditStatus;
            Loom.Initialize();
            Engine.Run(10); // lets what an earlier test left in Loom's queue run out first
            UnityWrapper.init("g33-1-androidmi", false, "https://sdk.game.example", "https://beta.game.example", "https://static.game.example").Wait();
            UnityWrapper.login((code, msg, data, strData) =>
            {
                ClassifyConfManager.Instance.InitConf(data["conf"].ToString());
                ConfigManager.Instance.InitGARRIVANConfig();
                AnalysisManager.Instance.loginSuccess = true;
            }, (code, msg) => { });
        }

        /// <summary>
        /// Edits one value of a config group in place, under that group's value object.
        /// </summary>
        static void SetConf(string group, string key, JToken value) => ConfigManager.Instance.BaseConfig[group]["value"][key] = value;

        [Fact]
        public void PrivacyDisagreed_StaysOnLoadingPage()
        {
            Sdk.Privacy = "disagree";
            StartBoot();
            Engine.Run(60);
            // Refusing privacy stores no agreement, never logs in and leaves the loading page
            // fully shown.
            Assert.Equal(0, PlayerPrefs.GetInt("isAgree", 0));
            Assert.Equal(0, Count("GARRIVAN.login()"));
            Assert.Equal(1f, GloablCanvasController.Instance.LoadingPage.alpha);
        }

        [Fact]
        public void PrivacyAgreed_IsKept_AndTheNextStartSkipsTheDialog()
        {
            StartBoot();
            Assert.True(Engine.RunUntil(() => Count("GARRIVAN.login()") == 1, 60));
            Assert.Equal(1, PlayerPrefs.GetInt("isAgree", 0));

            Engine.Reset();
            ResetSingletons();
            Sdk.Reset();
            Sdk.Privacy = "disagree";
            StartBoot();
            Assert.True(Engine.RunUntil(() => Count("GARRIVAN.login()") == 1, 60));
            // The second boot reads the agreement saved by the first: login happens although the
            // privacy answer is now disagree, and no privacy dialog is requested.
            Assert.DoesNotContain(Sdk.Calls, c => c.StartsWith("GARRIVAN.showPrivacyDialog"));
        }

        [Fact]
        public void Login_StoresSessionTokenAndConf()
        {
            StartBoot();
            Assert.True(Engine.RunUntil(() => AnalysisManager.Instance.loginSuccess, 60));
            Engine.Run(2);
            // The session is checked only for a length of at least 16 characters.
            Assert.True(GameConfig.Instance.Session.Length >= 16);
            Assert.False(string.IsNullOrEmpty(GameConfig.Instance.Token));
            Assert.Equal(0, ClassifyConfManager.Instance.AuditStatus);
            Assert.Equal("900000001", (string)ClassifyConfManager.Instance.GetADConfig("halfscreen_gameover")["code"]);
            // An unknown ad location gives null.
            Assert.Null(ClassifyConfManager.Instance.GetADConfig("no_such_loc"));
            Assert.Equal(3, GameConst.Instance.enter_xiaomi_delay);
            Assert.True(GameLevelManager.Instance.registerTimestamp > 0);
            Assert.Equal(1, Count("GARRIVAN.reportUserGuide(1)"));
            // With no update URL set, no update panel opens.
            Assert.Null(Object.FindObjectOfType<UpgradeConfirmPanelController>());
        }

        [Fact]
        public void LoginFailure_IsRetriedAfterTenSeconds()
        {
            Sdk.LoginFail = true;
            StartBoot();
            Assert.True(Engine.RunUntil(() => Count("GARRIVAN.login()") == 1, 60));
            Sdk.LoginFail = false;
            // There is no retry 9 s after the failure, and the second login comes within the next
            // 45 steps.
            Engine.RunSeconds(9f);
            Assert.Equal(1, Count("GARRIVAN.login()"));
            Assert.False(AnalysisManager.Instance.loginSuccess);
            Assert.True(Engine.RunUntil(() => Count("GARRIVAN.login()") == 2, 45));
            Assert.True(AnalysisManager.Instance.loginSuccess);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UpdatePrompt_OpensAndConfirmDownloads(bool force)
        {
            const string url = "https://static.game.example/game.apk";
            Sdk.UpdateUrl = url;
            Sdk.ForceUpdate = force;
            StartBoot();
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UpgradeConfirmPanelController>() != null, 60));
            var panel = Object.FindObjectOfType<UpgradeConfirmPanelController>();
            Assert.Equal("A new version is available.", panel.NotifyLabel.text);
            // A forced update hides the close button, and an optional one shows it.
            Assert.Equal(!force, panel.CloseButton.gameObject.activeSelf);
            Engine.Frame();
            panel.ConfirmButton.onClick.Invoke();
            // Confirm starts the APK download from the given URL, and the expected call string is
            // the same in both cases.
            Assert.Equal(1, Count($"DownloadUtils.StartDownloadAPK({url}, True)"));
        }

        [Fact]
        public void RewardVideo_GrantsThroughOnVideoVerify_NotWhenClosedEarly()
        {
            SignIn();
            var video = Placeholders.Create<RewardVideoComponent>();
            video.VideoLoc = "skip_level";
            int granted = 0;
            video.OnVideoVerify += () => granted++;
            Engine.Frame();
            video.GetComponent<Button>().onClick.Invoke();
            Engine.Run(2);
            Assert.Equal(1, granted);
            // A video closed before its end grants nothing.
            Sdk.VideoClosedEarly = true;
            // When the video is closed early, the SDK is still called but the verify does not
            // fire.
            video.GetComponent<Button>().onClick.Invoke();
            Engine.Run(2);
            Assert.Equal(1, granted);
            // Both presses reached showRewardVideo.
            Assert.Equal(2, Count("AdModule.showRewardVideo(skip_level)"));
        }

        [Fact]
        public void RealtimeWaits_OfOneLength_RunSideBySide()
        {
            Loom.Initialize();
            var ends = new System.Collections.Generic.List<float>();
            System.Collections.IEnumerator Wait() { yield return YieldHelper.WaitForSecondsRealtime(1); ends.Add(Time.realtimeSinceStartup); }
            float start = Time.realtimeSinceStartup;
            Loom.Current.StartCoroutine(Wait());
            Engine.RunSeconds(0.5f);
            Loom.Current.StartCoroutine(Wait());
            Engine.RunSeconds(2f);
            Assert.Equal(2, ends.Count);
            // Started 0.5 s apart, the waits end at about 1.0 s and 1.5 s; run one after the
            // other, the second would end at about 2 s.
            Assert.InRange(ends[1] - start, 1.4f, 1.6f);
        }

        [Fact]
        public void Banner_IsReferenceCounted()
        {
            SignIn();
            var first = Placeholders.Create<BannerComponent>();
            var second = Placeholders.Create<BannerComponent>();
            Assert.Equal(1, Count("Banner.showAd(generic_banner)"));
            first.gameObject.SetActive(false);
            Engine.Run(20);
            // One banner still active keeps the ad shown.
            Assert.Equal(0, Count("Banner.hideAd(generic_banner)"));
            second.gameObject.SetActive(false);
            Engine.Run(20);
            // The ad is hidden once, when the last banner is gone.
            Assert.Equal(1, Count("Banner.hideAd(generic_banner)"));
        }

        [Fact]
        public void Banner_IsNotShownUnderAudit()
        {
            SignIn(auditStatus: 1);
            Placeholders.Create<BannerComponent>();
            Engine.Run(2);
            // Under audit no banner call is made at all.
            Assert.DoesNotContain(Sdk.Calls, c => c.StartsWith("Banner."));
        }

        [Fact]
        public void AutoFeed_FollowsRateAndDailyBudget()
        {
            SignIn();
            SetConf("original_ad_control", "auto_jump_rate", 0);
            Assert.False(SDKUtils.checkShowAutoFeed());
            SetConf("original_ad_control", "auto_jump_rate", 100);
            Assert.True(SDKUtils.checkShowAutoFeed());
            // The daily click budget starts at 5.
            Assert.Equal(5, SDKUtils.residueClickNum);

            SDKUtils.residueClickNum = 1;
            SDKUtils.autoJumpFeed();
            Assert.Equal(1, Count("AdModule.autoRunFeed(auto_jump, 30)"));
            Assert.Equal(0, SDKUtils.residueClickNum);
            // Spending the last click ends auto feed, even at rate 100.
            Assert.False(SDKUtils.checkShowAutoFeed());
        }

        [Fact]
        public void OverFeedAd_FollowsStartLevelIntervalAndRate()
        {
            SignIn();
            SetConf("original_ad_control", "game_over_show", 100);
            GameLevelManager.Instance.totalLevel = 2;
            Assert.Equal(0f, SDKUtils.checkShowOverFeedAd());
            GameLevelManager.Instance.totalLevel = 3;
            // A nonzero result means the ad shows: at rate 100 levels 3 and 5 give nonzero results
            // and levels 2 and 4 give 0.
            Assert.Equal(3f, SDKUtils.checkShowOverFeedAd());
            GameLevelManager.Instance.totalLevel = 4;
            Assert.Equal(0f, SDKUtils.checkShowOverFeedAd());
            GameLevelManager.Instance.totalLevel = 5;
            SetConf("original_ad_control", "original_close_delayed", 0);
            // At level 5, with original_close_delayed at 0, the result is 1.
            Assert.Equal(1f, SDKUtils.checkShowOverFeedAd());
            SetConf("original_ad_control", "game_over_show", 0);
            // Rate 0 turns the ad off whatever the level.
            Assert.Equal(0f, SDKUtils.checkShowOverFeedAd());
            SetConf("original_ad_control", "game_over_show", 0.5);
            // game_over_show is read as given, here 0.5.
            Assert.Equal(0.5f, GameConst.Instance.GameOverShow);
        }

        [Fact]
        public void BackHomeInterstitial_WaitsItsInterval()
        {
            SignIn();
            Assert.True(SDKUtils.checkIntervalTimeShowCloseBtnInteraction());
            Engine.RunSeconds(59f);
            // A check that passes starts the interval: 59 s later the check fails, and 60.5 s
            // later it passes again.
            Assert.False(SDKUtils.checkIntervalTimeShowCloseBtnInteraction());
            Engine.RunSeconds(1.5f);
            Assert.True(SDKUtils.checkIntervalTimeShowCloseBtnInteraction());
        }

        [Fact]
        public void MistakeFeed_FollowsClickRateAndBudget()
        {
            SignIn();
            SetConf("original_ad_control", "original_click_rate", 100);
            SDKUtils.showdrawfeed("endup_show_ad", "Mistake");
            // Rate 100 with clicks left makes the init with both flags True.
            Assert.Equal(1, Count("Native.init(endup_show_ad, True, True, 3)"));
            SDKUtils.residueClickNum = 0;
            SDKUtils.showdrawfeed("endup_show_ad", "Mistake");
            // With no clicks left both flags are False.
            Assert.Equal(1, Count("Native.init(endup_show_ad, False, False, 3)"));
            SDKUtils.residueClickNum = 2;
            SetConf("original_ad_control", "original_click_rate", 0);
            SDKUtils.showdrawfeed("endup_show_ad", "Mistake");
            // Rate 0 with clicks left also gives False for both.
            Assert.Equal(2, Count("Native.init(endup_show_ad, False, False, 3)"));
            // The ad is shown in all three cases.
            Assert.Equal(3, Count("Native.showAd(endup_show_ad)"));
        }

        [Fact]
        public void Reports_ReachTheBridgeOnlyAfterLogin()
        {
            UnityWrapper.init("g33-1-androidmi", false, "", "", "").Wait();
            AnalysisManager.Instance.ReportEnterLevel(3);
            // Before login, reports never reach the SDK.
            Assert.DoesNotContain(Sdk.Calls, c => c.StartsWith("GARRIVAN.report"));

            SignIn();
            AnalysisManager.Instance.ReportEnterLevel(3);
            AnalysisManager.Instance.ReportLeaveLevel(3, true, 0, 2, 40);
            Assert.Equal(1, Count("GARRIVAN.reportEnterStage(3)"));
            // The true outcome is sent as 1.
            Assert.Equal(1, Count("GARRIVAN.reportEndStage(3, 1, 0, 2, 40)"));
            AnalysisManager.Instance.EndPage("home");
            // Ending a page is reported once, with the page's name.
            Assert.Equal(1, Count("Umeng.OnPageEnd(home)"));
        }
    }
}
