/*
 * Runs level-scene dialog flows frame by frame. Boot writes a save position, loads game data,
 * initialises the SDK and makes the global canvas; Scene then loads that level and builds the
 * scene's objects in the load callback. Time moves only when a test calls Engine.Run, RunSeconds,
 * RunUntil or Frame, so each assertion follows enough frames or seconds for the coroutine or
 * animation it checks. Ads are seen through the SDK's recorded calls via Called, and Watch presses
 * a reward-video button and lets its verify run. Each test calls Boot before Scene, so the loaded
 * level is the one Boot stored.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The boot scene's global canvas and a level scene's objects, wired as the scenes hold them.</summary>
    public abstract class LevelSceneTests : TestBase
    {
        protected static InventoryManager Inv => InventoryManager.Instance;

        /// <summary>The save at the given level, game data loaded, the SDK up, the boot scene's global canvas.</summary>
        protected static GloablCanvasController Boot(int chapter = 1, int level = 1, int fakeLevel = 1)
        {
            LoadGameData();
            // LevelInfo is read, changed and assigned back before GameLevelManager.Init runs, so
            // Init sees the new position; Boot(2, 1, 4) stores chapter 2, level 1, fake level 4.
            var info = StorageManager.Instance.storage.LevelInfo;
            info.Chapter = chapter; info.Level = level; info.FakeLevelID = fakeLevel;
            StorageManager.Instance.storage.LevelInfo = info;
            GameLevelManager.Instance.Init();
            QuestManager.Instance.NewQuests = false;
            // The SDK init is awaited to completion before the canvas or any scene object is made.
            Await(GARRIVAN.UnityWrapper.init("test", false, "", "", ""));
            // The canvas is returned for tests that check its exit actions, loading bar and
            // transition.
            return Placeholders.Create<GloablCanvasController>("GloablCanvas");
        }

        /// <summary>The objects a level scene holds - camera, player, GameController with one director, and
        /// GameUIController with its HUD parts, shop and video buttons - wired as the scene wires them.</summary>
        protected static GameUIController BuildScene()
        {
            // The gun prefabs of the resource bundle hold their skin materials.
            foreach (var w in ConfigManager.Instance.weaponConfig.Values)
                Prefab<WeaponController>(ResourceManager.Instance.LoadResource($"Gun/{w.ScenePrefab}.prefab")).WeaponMaterials = new Material[3];
            // Tagged MainCamera so that Camera.main on the next line returns this camera to take
            // the CameraController.
            Placeholders.Create<Camera>("Main Camera").tag = "MainCamera";
            Camera.main.gameObject.AddComponent<CameraController>();
            // Tagged Player so that lookups by that tag find this object.
            Placeholders.Create<PlayerController>("Player").tag = "Player";
            var game = Placeholders.Create<GameController>("GameController");
            // Director is an array; the scene holds a single director.
            game.Director = new[] { Placeholders.Create<PlayableDirector>("Director") };
            var ui = Placeholders.Create<GameUIController>("GameUI");
            // ShopUIController is added on the UI's own ShopUI object and assigned, so the field
            // and the component are the same.
            ui.ShopUIController = ui.ShopUI.AddComponent<ShopUIController>();
            // The login reward get button is a video button placed under the UI object.
            ui.LoginRewardGetButton = Video(ui.gameObject);
            // Each trial dialog prefab is shelved and given a video button parented inside it, so
            // every copy made from the prefab brings its own button along.
            Prefab<TrialWeaponDialogController>(ui.trialWeaponDialogPrefab).videoComponent = Video(ui.trialWeaponDialogPrefab);
            Prefab<BossTrialWeaponDialogController>(ui.bossTrialWeaponDialogPrefab).videoComponent = Video(ui.bossTrialWeaponDialogPrefab);
            // The HUD parts are separate objects assigned to the UI's fields.
            ui.bulletUIController = Placeholders.Create<BulletUIController>();
            ui.subLevelUIController = Placeholders.Create<SubLevelUIController>();
            // GameController, GameUIController and the sub-level UI refer to each other; these
            // links are set last, once all three exist.
            ui.subLevelUIController.gameController = game;
            game.gameUIController = ui;
            ui.gameController = game;
            return ui;
        }

        /// <summary>Loads the current level's scene as the game does, the scene holding what BuildScene makes.
        /// Returns the UI once started.</summary>
        protected static GameUIController Scene()
        {
            GameUIController ui = null;
            // The callback fills the scene being loaded; ui stays null until it has run, which is
            // what RunUntil waits on.
            SceneManager.Populate = s => ui = BuildScene();
            GameLevelManager.Instance.LoadCurrentLevelScene();
            // Frames are stepped until the UI is built, and the test fails if 300 frames pass
            // first.
            Assert.True(Engine.RunUntil(() => ui != null, 300));
            // Cleared so that later loads, such as the next level after a win, do not build a
            // second UI.
            SceneManager.Populate = null;
            // Two more frames let the new objects start before the test touches them.
            Engine.Run(2);
            return ui;
        }

        static RewardVideoComponent Video(GameObject owner)
        {
            // The component is read from the object Blank returns; parenting it under owner puts
            // the button in owner's hierarchy, active with it and copied with it.
            var button = Placeholders.Blank("Video");
            button.transform.SetParent(owner.transform);
            return button.GetComponent<RewardVideoComponent>();
        }

        /// <summary>
        /// Unity's FindObjectOfType skips inactive objects and returns null when none is found, so
        /// a null here means the dialog has closed.
        /// </summary>
        protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        static GameObject shelf;

        /// <summary>A prefab the scene fills, put on an inactive shelf so its components sleep as an asset's do.</summary>
        protected static T Prefab<T>(GameObject prefab) where T : Component
        {
            // Made on first use, and made again once destroyed, since a destroyed Unity object
            // compares equal to null; it is inactive, so nothing under it runs Awake or Update.
            if (shelf == null) { shelf = new GameObject("Assets"); shelf.SetActive(false); }
            // Reparenting under the shelf deactivates the prefab in the hierarchy without changing
            // its own active flag.
            prefab.transform.SetParent(shelf.transform);
            return prefab.GetComponent<T>();
        }

        /// <summary>Presses a button that plays a reward video (a frame after it appeared); the video is watched,
        /// its verify handled.</summary>
        protected static void Watch(Component button)
        {
            Engine.Run(1);
            button.GetComponent<Button>().onClick.Invoke();
            // Two frames after the click let the video finish and its verify grant the reward
            // before the test checks.
            Engine.Run(2);
        }

        /// <summary>
        /// Looks up the SDK's recorded calls, named as Module.method(location), for example
        /// AdModule.showFullscreenVideo(next_level_new).
        /// </summary>
        protected static bool Called(string call) => StandIn.Sdk.Calls.Contains(call);
    }

    /// <summary>Jobs 17-21: success and failure dialogs, login reward, back key, global canvas.</summary>
    public class DialogFlowTests : LevelSceneTests
    {
        static GameController Game(GameUIController ui) => (GameController)ui.gameController;

        static SuccessDialogController Win(GameUIController ui)
        {
            // The dialog prefab holds its buttons hidden.
            var prefab = Prefab<SuccessDialogController>(ui.successDialogPrefab);
            // Hiding them on the prefab makes each shown dialog start with them hidden, so the
            // tests can see when the dialog turns them on.
            foreach (var b in new[] { prefab.nextLevelButton, prefab.BossRewardButton, prefab.BossRewardRejectButton }) b.gameObject.SetActive(false);
            // StartGame comes before Success, as in a played level.
            Game(ui).StartGame();
            Game(ui).Success();
            // Up to 30 frames for the success dialog to be made.
            Assert.True(Engine.RunUntil(() => Find<SuccessDialogController>() != null, 30));
            return Find<SuccessDialogController>();
        }

        /// <summary>
        /// Runs plain and with the trial weapon declined first, which decides whether the
        /// next-level ad plays.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Success_CountsUpReward_ShowsSkinProgress_NextLoadsNextLevelWithDueAd(bool trialDeclined)
        {
            // Chapter 2, level 1, fake level 4.
            Boot(2, 1, 4);
            var ui = Scene();
            if (trialDeclined)
            {
                // A trial declined with try_weapon_skip_ad shows its own fullscreen ad and skips the next one.
                GameConst.Instance.CloseFullScreen["try_weapon_skip_ad"] = 1;
                // Start opens the trial weapon dialog; a frame later its reject button is pressed.
                ui.OnStartButtonClick();
                Engine.Frame();
                Find<TrialWeaponDialogController>().RejectButton.onClick.Invoke();
                Engine.Run(2);
                Assert.True(Called("AdModule.showFullscreenVideo(close_pupop_fullscreen)"));
            }
            var dialog = Win(ui);
            // Half a second in, the count-up shows a partial amount between 1 and 149 and the next
            // button is still hidden.
            Engine.RunSeconds(0.5f);
            // The amount is read by stripping the leading plus sign, so "+37" gives 37.
            var shown = long.Parse(dialog.MoneyRewardCount.text.TrimStart('+'));
            Assert.InRange(shown, 1, 149);
            Assert.False(dialog.nextLevelButton.gameObject.activeSelf);

            // Two seconds on, the count has reached +150, the same 150 has been added to money,
            // and the next button is shown.
            Engine.RunSeconds(2f);
            Assert.Equal("+150", dialog.MoneyRewardCount.text);
            Assert.Equal(150, Inv.Money);
            // Reward levels 3 and 6: level 4 is one of three steps, the bar moves from 0% to 33%.
            Assert.True(dialog.RandomAvatar.activeSelf);
            Assert.Equal("还差<color=#FADD37>2关</color>解锁新皮肤", dialog.AvatarRemainText.text);
            Assert.Equal("33%", dialog.ProgressText.text);
            Assert.True(dialog.nextLevelButton.gameObject.activeSelf);
            // Level 4 unlocks no skin, so no skin dialog opens.
            Assert.Null(Find<AvatarRewardDialogController>());

            // level_full_ad: num 2 from level 3, one level counted since the last ad.
            GameConst.Instance.CounterLevelFullScreenParamNum = 1;
            // Pressing next plays the ad if due, loads fake level 5 as scene Level5 and closes
            // this dialog.
            dialog.nextLevelButton.onClick.Invoke();
            Engine.RunSeconds(2f);
            // True in the plain run, false after a declined trial.
            Assert.Equal(!trialDeclined, Called("AdModule.showFullscreenVideo(next_level_new)"));
            Assert.Equal(5, GameLevelManager.Instance.fakeLevelID);
            Assert.Equal("Level5", SceneManager.LoadHistory.Last());
            Assert.Null(Find<SuccessDialogController>());
        }

        // Boss level 3 rewards skin "2": after the count-up the AvatarReward dialog opens over the success dialog.
        static AvatarRewardDialogController BossWin()
        {
            // Chapter 1, level 3, fake level 3.
            Boot(1, 3, 3);
            var ui = Scene();
            var success = Win(ui);
            // Its AvatarReward prefab holds the RewardVideoComponent of the get button, the reject button hidden.
            var prefab = Prefab<AvatarRewardDialogController>(success.AvatarRewardDialogPrefab);
            prefab.videoComponent = prefab.GetButtonImage.gameObject.AddComponent<RewardVideoComponent>();
            prefab.RejectButton.gameObject.SetActive(false);
            // Up to 90 frames for the skin dialog to follow the count-up.
            Assert.True(Engine.RunUntil(() => Find<AvatarRewardDialogController>() != null, 90));
            // While the skin dialog is open, the success dialog shows its unlocked text and keeps
            // the boss reward button hidden.
            Assert.Equal("恭喜解锁新皮肤!", success.AvatarRemainText.text);
            Assert.False(success.BossRewardButton.gameObject.activeSelf);
            Engine.Run(1);
            return Find<AvatarRewardDialogController>();
        }

        [Fact]
        public void BossSuccess_SkinRewardForVideo_ThenBossBonusForVideo()
        {
            var dialog = BossWin();
            var success = Find<SuccessDialogController>();
            // The skin is not owned until the video has been watched.
            Assert.DoesNotContain("2", Inv.Avatars);

            // Watching the video grants skin 2, makes it current and shows the tip.
            Watch(dialog.videoComponent);
            Assert.Contains("2", Inv.Avatars);
            Assert.Equal("2", Inv.CurrentAvatar);
            Assert.Equal("恭喜获得皮肤Cowboy!", GameUIController.Instance.TipsText.text);
            // After the skin, the boss bonus of 500 is offered for a video, with the next button
            // still hidden.
            Assert.True(success.BossRewardButton.gameObject.activeSelf);
            Assert.Equal("+500", success.BossRewardText.text);
            Assert.False(success.nextLevelButton.gameObject.activeSelf);

            var money = Inv.Money;
            // The bonus video adds exactly 500, hides its button and shows the next button.
            Watch(success.BossRewardButton);
            Assert.Equal(money + 500, Inv.Money);
            Assert.False(success.BossRewardButton.gameObject.activeSelf);
            Assert.True(success.nextLevelButton.gameObject.activeSelf);
            // By 2.5 s the skin dialog has closed, and the boss reject button was never shown.
            Engine.RunSeconds(2.5f);
            Assert.Null(Find<AvatarRewardDialogController>());
            Assert.False(success.BossRewardRejectButton.gameObject.activeSelf);
        }

        [Fact]
        public void BossSuccess_SkinRejected_SkipsTheNextLevelAd()
        {
            var dialog = BossWin();
            var success = Find<SuccessDialogController>();
            // After 2.1 s the skin dialog's reject button is shown.
            Engine.RunSeconds(2.1f);
            Assert.True(dialog.RejectButton.gameObject.activeSelf);
            // Rejecting plays the close_pupop_fullscreen ad at once, with no frame run, and grants
            // no skin; the boss bonus is still offered.
            dialog.RejectButton.onClick.Invoke();
            Assert.True(Called("AdModule.showFullscreenVideo(close_pupop_fullscreen)"));
            Assert.DoesNotContain("2", Inv.Avatars);
            Assert.True(success.BossRewardButton.gameObject.activeSelf);

            // The boss reward reject button appears 2.1 s later.
            Engine.RunSeconds(2.1f);
            Assert.True(success.BossRewardRejectButton.gameObject.activeSelf);
            // The ad would be due (level 4 is no boss level), but the rejected skin already showed one.
            GameConst.Instance.CounterLevelFullScreenParamNum = 1;
            success.BossRewardRejectButton.onClick.Invoke();
            Engine.RunSeconds(2f);
            Assert.False(Called("AdModule.showFullscreenVideo(next_level_new)"));
            // Rejecting the bonus loads the next level, fake level 4, as scene Level4.
            Assert.Equal("Level4", SceneManager.LoadHistory.Last());
        }

        [Fact]
        public void BossFailure_ReviveForVideo_ThenClose()
        {
            Boot(1, 3, 3);
            var ui = Scene();
            Game(ui).StartGame();
            // Failing a started boss level opens the failure dialog two frames later.
            Game(ui).Failure();
            Engine.Run(2);
            var dialog = Find<FailureDialogController>();
            Assert.Equal("第3关", dialog.levelText.text);
            // A boss level offers revive and close but no skip.
            Assert.True(dialog.reviveButton.gameObject.activeSelf);
            Assert.True(dialog.closeButton.gameObject.activeSelf);
            Assert.False(dialog.skipButton.gameObject.activeSelf);

            // Reviving puts the player back alive in the game UI, and the dialog is gone half a
            // second later.
            Watch(dialog.reviveButton);
            Assert.Equal(GameUIController.GameUIState.InGameUI, ui.gameUIState);
            Assert.False(Game(ui).player.IsDeath());
            Engine.RunSeconds(0.5f);
            Assert.Null(Find<FailureDialogController>());

            // Revived, the level can fail again; close goes home.
            Game(ui).Failure();
            Engine.Run(2);
            // Close keeps the level where it was: fake level stays 3.
            Find<FailureDialogController>().closeButton.onClick.Invoke();
            Assert.Equal(GameUIController.GameUIState.MainUI, ui.gameUIState);
            Assert.Equal(3, GameLevelManager.Instance.fakeLevelID);
        }

        [Fact]
        public void Failure_RestartWithAdEverySecondTime_SkipLevelForVideo()
        {
            Boot(2, 1, 4);
            var ui = Scene();
            // Starts and fails the level, returning the failure dialog two frames later.
            FailureDialogController Fail()
            {
                Game(ui).StartGame();
                Game(ui).Failure();
                Engine.Run(2);
                return Find<FailureDialogController>();
            }

            var dialog = Fail();
            // An ordinary level offers skip instead of revive.
            Assert.True(dialog.skipButton.gameObject.activeSelf);
            Assert.False(dialog.reviveButton.gameObject.activeSelf);
            // restart_full_ad: every second restart from level 3.
            dialog.restartButton.onClick.Invoke();
            // The first restart returns to the main UI and plays no ad.
            Assert.Equal(GameUIController.GameUIState.MainUI, ui.gameUIState);
            Assert.False(Called("AdModule.showFullscreenVideo(restart_level_new)"));
            // Half a second lets the return finish before the second failure.
            Engine.RunSeconds(0.5f);
            // The second restart plays restart_level_new, with the level still at fake level 4.
            Fail().restartButton.onClick.Invoke();
            Assert.True(Called("AdModule.showFullscreenVideo(restart_level_new)"));
            Assert.Equal(4, GameLevelManager.Instance.fakeLevelID);

            Engine.RunSeconds(0.5f);
            // Skipping for a video moves to fake level 5 and loads Level5.
            Watch(Fail().skipButton);
            Engine.RunSeconds(2f);
            Assert.Equal(5, GameLevelManager.Instance.fakeLevelID);
            Assert.Equal("Level5", SceneManager.LoadHistory.Last());
        }

        [Fact]
        public void LoginReward_UnlocksAfterLocalMidnight_GrantedOnlyAfterVideo()
        {
            // The next local midnight in Unix seconds: tomorrow's local date less the epoch, with
            // the local clock time counted as if it were UTC.
            var midnight = (long)(DateTime.Now.Date.AddDays(1) - new DateTime(1970, 1, 1)).TotalSeconds;
            // login_reward: from level 5, weapon "13". The first look arms the gift for the next midnight.
            Boot(2, 2, 5);
            var ui = Scene();
            // On the first look the panel is shown locked with its get button hidden;
            // SyncData(true) saves what that look armed.
            Assert.True(ui.LoginRewardPanel.activeSelf);
            Assert.True(ui.LoginRewardCantGet.activeSelf);
            Assert.False(ui.LoginRewardGetButton.gameObject.activeSelf);
            Assert.True(StorageManager.Instance.SyncData(true));

            // After a restart the stored unlock time is that midnight and the gift is still
            // locked.
            Restart();
            Boot(2, 2, 5);
            Assert.Equal(midnight, StorageManager.Instance.storage.LoginRewardTimeStamp);
            ui = Scene();
            Assert.True(ui.LoginRewardCantGet.activeSelf);

            // A start after that midnight.
            Restart();
            Boot(2, 2, 5);
            // The stamp is moved back one day, 86400 s, so the unlock time has passed; Init is run
            // again on the changed stamp.
            StorageManager.Instance.storage.LoginRewardTimeStamp = midnight - 86400;
            LoginRewardManager.Instance.Init();
            ui = Scene();
            Assert.False(ui.LoginRewardCantGet.activeSelf);
            Assert.True(ui.LoginRewardGetButton.gameObject.activeSelf);
            // The click grants nothing at once; two frames later the weapon is owned and current,
            // the panel is hidden and the panel is not due again.
            ui.LoginRewardGetButton.GetComponent<Button>().onClick.Invoke();
            Assert.DoesNotContain("13", Inv.Weapons);
            Engine.Run(2);
            Assert.Contains("13", Inv.Weapons);
            Assert.Equal("13", Inv.CurrentWeapon);
            Assert.False(ui.LoginRewardPanel.activeSelf);
            Assert.False(LoginRewardManager.Instance.ShouldShowLoginRewardPanel());
        }

        [Fact]
        public void BackKey_ClosesNewestDialog_ThenExitConfirmSavesAndQuits()
        {
            var canvas = Boot();
            var ui = Scene();
            // Presses Escape and waits, by default half a second.
            void Back(float seconds = 0.5f) { Input.Press("Escape"); Engine.RunSeconds(seconds); }

            // Settings opens first, then feedback over it; one frame lets both open.
            ui.OnSettingButtonClick();
            ui.OnFeedbackButtonClick();
            Engine.Run(1);
            // Each back closes the newest dialog: feedback first, then settings, leaving no exit
            // actions.
            Back();
            Assert.Null(Find<FeedbackDialogController>());
            Assert.NotNull(Find<SettingsDialogController>());
            Back();
            Assert.Null(Find<SettingsDialogController>());
            Assert.Empty(canvas.ExitActions);

            // No dialog open: the exit fullscreen ad, a second later the exit confirm on the global canvas.
            Back(1.5f);
            Assert.True(Called("AdModule.showFullscreenVideo(exit_show_fullscreen)"));
            var exit = Find<ExitConfirmDialogController>();
            // The confirm sits on the global canvas, not on the level UI.
            Assert.Same(canvas.transform, exit.transform.parent);
            // Back on the confirm closes it without quitting.
            Back();
            Assert.Null(Find<ExitConfirmDialogController>());
            Assert.False(Application.QuitRequested);

            // Money changed just before confirming is saved by the quit: after a restart and
            // reload it reads 777.
            Back(1.5f);
            Inv.ChangeMoney(777);
            Find<ExitConfirmDialogController>().ConfirmButton.onClick.Invoke();
            Assert.True(Application.QuitRequested);
            Restart();
            LoadGameData();
            Assert.Equal(777, Inv.Money);
        }

        [Fact]
        public void GlobalCanvas_ProgressOnlyForward_Transition_TipsToast()
        {
            var canvas = Boot();
            // Starts at zero so only the calls below move the bar.
            canvas.LoadedBar.fillAmount = 0;
            canvas.SetLoadProgressBar(0.5f);
            // A lower value after a higher one does not pull the bar back: after 1.2 s it rests at
            // 0.5.
            canvas.SetLoadProgressBar(0.3f);
            Engine.RunSeconds(1.2f);
            Assert.Equal(0.5f, canvas.LoadedBar.fillAmount, 3);
            // 0.4, below the shown 0.5, still leaves the bar at 0.5.
            canvas.SetLoadProgressBar(0.4f);
            Engine.RunSeconds(1.2f);
            Assert.Equal(0.5f, canvas.LoadedBar.fillAmount, 3);

            bool shown = false, hidden = false;
            // Showing activates the image at once; after the 0.3 s fade the callback has run and
            // alpha is 1.
            canvas.ShowTransition(0.3f, () => shown = true);
            Assert.True(canvas.TransitionImage.gameObject.activeSelf);
            Engine.RunSeconds(0.4f);
            Assert.True(shown);
            Assert.Equal(1f, canvas.TransitionImage.color.a);
            // Hiding fades out over 0.3 s, runs its callback and deactivates the image.
            canvas.HideTransition(0.3f, () => hidden = true);
            Engine.RunSeconds(0.4f);
            Assert.True(hidden);
            Assert.False(canvas.TransitionImage.gameObject.activeSelf);

            // The toast fades in, rises and fades out on real time, also while the game is paused.
            var ui = Scene();
            // Time scale 0 pauses game time, so only real-time animation still moves.
            Time.timeScale = 0;
            // 0.6 s after showing, the tip text is set and fully visible.
            ui.ShowTips("a");
            Engine.RunSeconds(0.6f);
            Assert.Equal("a", ui.TipsText.text);
            Assert.Equal(1f, ui.TipsCanvasGroup.alpha);
            // A new tip restarts the toast at once from alpha 0.
            ui.ShowTips("b");
            Assert.Equal(0f, ui.TipsCanvasGroup.alpha);
            // One second later the toast is fully shown; after another second it has faded out and
            // risen to 50 on y.
            Engine.RunSeconds(1f);
            Assert.Equal(1f, ui.TipsCanvasGroup.alpha);
            Engine.RunSeconds(1f);
            Assert.Equal(0f, ui.TipsCanvasGroup.alpha);
            Assert.Equal(50f, ui.Tips.localPosition.y, 3);
        }
    }
}
