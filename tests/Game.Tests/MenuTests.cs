/*
 * Builds the menus of a level scene without loading one, presses their buttons through onClick and
 * steps frames, then checks the HUD, the dialogs, the inventory, saved settings and logged SDK
 * calls. Any change to the save or config is made before Scene(), which builds the UI from the
 * current data. To check what was saved, a test calls Restart(), LoadGameData() and Scene() again.
 * Open finds the dialog a click created, and Play gets a level started past the trial offer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using UIState = GameUIController.GameUIState;

namespace Game.Tests
{
    /// <summary>Jobs 8-13 and 15: home HUD, starting a level, pause, settings, skin and weapon dialogs, feedback,
    /// on a level scene as the stand-in holds it.</summary>
    public class MenuTests : LevelSceneTests
    {
        /// <summary>
        /// Game data is loaded before the SDK init, again for every test, as xUnit builds a new
        /// instance per test.
        /// </summary>
        public MenuTests()
        {
            LoadGameData();
            Await(GARRIVAN.UnityWrapper.init("g33-1-androidmi", false, "", "", ""));
        }

        // Chapter 1, level `level`, shown as level `fake`, as the save holds it.
        static void SetLevel(int level, int fake)
        {
            // Writes the save and re-inits GameLevelManager so it reads the new level; it must run
            // before Scene(), which builds the HUD from it.
            var s = StorageManager.Instance.storage;
            s.LevelInfo.Level = level;
            s.LevelInfo.FakeLevelID = fake;
            GameLevelManager.Instance.Init();
        }

        // A level scene as far as the menus reach, built without loading one: the global canvas and the scene's objects.
        new static GameUIController Scene()
        {
            Await(AssetBundlesManager.Instance.LoadAB(ResourceManager.resourcesBundleName));
            Placeholders.Create<GloablCanvasController>();
            var ui = BuildScene();
            Engine.Run(2);   // Start, then the level's queued reset
            return ui;
        }

        /// <summary>
        /// Last() throws when no such object exists, so a test fails here if the dialog did not
        /// open.
        /// </summary>
        static T Open<T>() where T : Object => Object.FindObjectsOfType<T>().Last();

        /// <summary>
        /// activeSelf reads each object's own flag, whatever the state of its parents.
        /// </summary>
        static bool[] Shown(params GameObject[] objects) => objects.Select(o => o.activeSelf).ToArray();

        // Start button, then the trial offer declined.
        static void Play(GameUIController ui)
        {
            // Expects the trial offer right after Start, so it only fits saves where no tutorial
            // opens first, as in the pause test's level 2.
            ui.startButton.onClick.Invoke();
            Engine.Frame();
            Open<TrialWeaponDialogController>().RejectButton.onClick.Invoke();
            Engine.Run(2);
        }

        [Fact]
        public void HomeHud_FollowsInventory_AndUnlocksFeaturesByLevel()
        {
            var ui = Scene();
            Assert.Equal("第1关", ui.levelText.text);
            // On the first level the quest, monopoly and base buttons and the endless panel are
            // all hidden.
            Assert.Equal(new[] { false, false, false, false },
                Shown(ui.questButton.gameObject, ui.monopolyButton.gameObject, ui.baseButton.gameObject, ui.EndlessPanel));
            InventoryManager.Instance.ChangeMoney(1500);
            Assert.Equal("1500", ui.moneyText.text);
            InventoryManager.Instance.ChangeDiamond(30, 1f);   // counted up over a second
            Engine.RunSeconds(0.5f);
            // Half way through the count-up the text shows a value from 1 to 29.
            Assert.InRange(int.Parse(ui.diamondText.text), 1, 29);
            Engine.RunSeconds(0.6f);
            Assert.Equal("30", ui.diamondText.text);

            Restart();
            LoadGameData();
            // Rebuilt at level 1 shown as 6: quests, monopoly and endless are unlocked, the base
            // is not; NewQuests false keeps the quest dialog shut.
            SetLevel(1, 6);
            QuestManager.Instance.NewQuests = false;
            ui = Scene();
            Assert.Equal(new[] { true, true, false, true },
                Shown(ui.questButton.gameObject, ui.monopolyButton.gameObject, ui.baseButton.gameObject, ui.EndlessPanel));
            Assert.Equal("点击进入!", ui.EndlessTimeClockText.text);
            // The first time the board unlocks it opens by itself, once.
            Assert.True(Engine.RunUntil(() => SceneManager.LoadHistory.Contains("MonopolyScene"), 100));
            // After the forced opening FirstForce is false, so it does not open by itself again.
            Assert.False(MonopolyManager.Instance.FirstForce);
        }

        [Fact]
        public void FirstStart_PagesTutorial_ThenTrialDeclined_StartsWithOwnGun()
        {
            var ui = Scene();
            // Two tutorial pages, so two Next presses close it; the trial offer only appears after
            // that.
            Prefab<TutorialDialogController>(ui.tutorialDialogPrefab).Steps = new Texture[2];
            ui.startButton.onClick.Invoke();
            Engine.Run(2);
            var tutorial = Open<TutorialDialogController>();
            Assert.Empty(Object.FindObjectsOfType<TrialWeaponDialogController>());
            tutorial.NextStepButton.onClick.Invoke();
            tutorial.NextStepButton.onClick.Invoke();
            Engine.Run(2);

            // The offer is a gun of another type than the pistol, never a boss gun (type 4).
            var trial = Open<TrialWeaponDialogController>();
            Assert.Contains(ui.WeaponPreviewController.transform.GetChild(0).name, new[] { "Shotgun(Clone)", "Rifle(Clone)", "GoldenShotgun(Clone)" });
            // The state stays MainUI while the offer is open and turns InGameUI once it is
            // declined.
            Assert.Equal(UIState.MainUI, ui.gameUIState);
            trial.RejectButton.onClick.Invoke();
            Engine.Run(2);
            Assert.Equal(UIState.InGameUI, ui.gameUIState);
            Assert.Contains("Reponse Level Enter: 1", Debug.Lines);
            Assert.Equal("1", InventoryManager.Instance.CurrentWeapon);
            // Closing the offer calls the full-screen video with the close_pupop_fullscreen slot.
            Assert.Contains("AdModule.showFullscreenVideo(close_pupop_fullscreen)", StandIn.Sdk.Calls);
        }

        [Fact]
        public void BossLevel_OffersBossGun_GrantedForTheVideo()
        {
            SetLevel(3, 3);
            var ui = Scene();
            ui.startButton.onClick.Invoke();
            Engine.Run(2);
            // Level 3 opens the boss gun offer without a tutorial first.
            Assert.Empty(Object.FindObjectsOfType<TutorialDialogController>());
            Open<BossTrialWeaponDialogController>().videoComponent.GetComponent<Button>().onClick.Invoke();
            Engine.Run(3);
            Assert.Equal("20", InventoryManager.Instance.CurrentWeapon);   // on trial, not owned
            Assert.DoesNotContain("20", InventoryManager.Instance.Weapons);
            Assert.Equal("成功试用武器Rocket Launcher!", ui.TipsText.text);
            Assert.True(ui.AlreadyVideo);
            Assert.Equal(UIState.InGameUI, ui.gameUIState);
        }

        [Fact]
        public void Pause_Resumes_OrGoesHome_WithOneInterstitialPerInterval()
        {
            SetLevel(2, 2);
            var ui = Scene();
            Play(ui);
            // Pausing sets time scale 0 and the DialogUI state at once; the dialog itself appears
            // a frame later.
            ui.pauseButton.onClick.Invoke();
            Assert.Equal((0f, UIState.DialogUI), (Time.timeScale, ui.gameUIState));
            Engine.Frame();
            var pause = Open<PauseDialogController>();
            pause.resumeButton.onClick.Invoke();
            Assert.Equal((1f, UIState.InGameUI), (Time.timeScale, ui.gameUIState));
            Engine.RunSeconds(0.5f);
            // Unity's == reports a destroyed object as null, so this checks the dialog closed
            // itself.
            Assert.True(pause == null);

            // Two returns home, the second after a new Play; Assert.Single over the whole log
            // shows the second return, within the 60 s interval, adds no interstitial.
            for (int i = 0; i < 2; i++)
            {
                if (i > 0) Play(ui);
                ui.pauseButton.onClick.Invoke();
                Engine.Frame();
                Open<PauseDialogController>().returnButton.onClick.Invoke();
                Assert.Equal((1f, UIState.MainUI), (Time.timeScale, ui.gameUIState));
                Assert.False(ui.gameController.IsPause);
                Engine.RunSeconds(2.5f);   // backhome_delayed 2 s; backhome_interval 60 s
                Assert.Single(StandIn.Sdk.Calls, c => c == "AdModule.showInteraction(halfscreen_backhome)");
            }
        }

        [Fact]
        public void SettingsToggles_MuteAudio_AndAreSaved()
        {
            var ui = Scene();
            ui.settingButton.onClick.Invoke();
            Engine.Frame();
            var s = Open<SettingsDialogController>();
            Assert.True(s.MusicToggle.isOn && s.SoundToggle.isOn && s.VibrateToggle.isOn);
            s.MusicToggle.isOn = false;
            s.VibrateToggle.isOn = false;
            // Turning music and vibration off mutes the music source only; sound stays on.
            Assert.Equal((true, false), (AudioManager.Instance.musicAudioSource.mute, AudioManager.Instance.soundAudioSource.mute));
            s.closeButton.onClick.Invoke();
            // Forces the save to be written before the restart reads it.
            StorageManager.Instance.SyncData(true);

            Restart();
            LoadGameData();
            ui = Scene();
            // The saved mute takes effect when the scene is built, before the dialog opens.
            Assert.True(AudioManager.Instance.musicAudioSource.mute);
            ui.settingButton.onClick.Invoke();
            Engine.Frame();
            s = Open<SettingsDialogController>();
            Assert.Equal(new[] { false, true, false }, new[] { s.MusicToggle.isOn, s.SoundToggle.isOn, s.VibrateToggle.isOn });
            s.SoundToggle.isOn = false;
            Assert.True(AudioManager.Instance.soundAudioSource.mute);
            Assert.False(SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Sound));
        }

        [Fact]
        public void SkinDialog_ListsPageByType_OwnedFirst_EquipsOnlyOwned()
        {
            var ui = Scene();
            // Two tab sprites give two type pages; AddAvatar("3") makes Ninja owned.
            Prefab<AvatarDialogController>(ui.avatarDialogPrefab).Tabs = new Sprite[2];
            InventoryManager.Instance.AddAvatar("3");
            ui.avatarButton.onClick.Invoke();
            Engine.Frame();
            var d = Open<AvatarDialogController>();
            AvatarItemUIController[] Items() => d.AvatarUIItemPoint.GetComponentsInChildren<AvatarItemUIController>();
            Assert.Equal(new[] { "Agent", "Ninja", "Cowboy" }, Items().Select(i => i.avatarName.text));

            Items()[2].button.onClick.Invoke();   // Cowboy is not owned
            Assert.Equal("1", InventoryManager.Instance.CurrentAvatar);
            // Ninja is owned, so it is equipped: only its equip text shows, and the preview takes
            // the Ninja prefab's mesh.
            Items()[1].button.onClick.Invoke();
            Assert.Equal("3", InventoryManager.Instance.CurrentAvatar);
            Assert.Equal(new[] { false, true, false }, Shown(Items().Select(i => i.equipText).ToArray()));
            Assert.Same(ResourceManager.Instance.LoadResource("Avatar/Ninja.prefab").GetComponent<SkinContainer>().mesh,
                ui.HeroPreviewController.MeshRenderer.sharedMesh);

            d.NextButton.onClick.Invoke();
            Engine.Frame();
            Assert.Equal(new[] { "Robot", "Astronaut" }, Items().Select(i => i.avatarName.text));

            // The preview listens to the inventory once, and no more once it is gone.
            var preview = ui.HeroPreviewController;
            // Reads the private CurrentAvatarChanged delegate and keeps the handlers whose target
            // is this preview; a null field gives an empty array.
            System.Delegate[] Listeners() => ((System.Delegate)typeof(InventoryManager).GetField("CurrentAvatarChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(InventoryManager.Instance))?.GetInvocationList().Where(h => ReferenceEquals(h.Target, preview)).ToArray() ?? new System.Delegate[0];
            // A second Init still leaves one handler, and destroying the preview removes it after
            // a frame.
            preview.Init();
            Assert.Single(Listeners());
            Object.Destroy(preview.gameObject);
            Engine.Frame();
            Assert.Empty(Listeners());
        }

        [Fact]
        public void WeaponDialog_ListsOwnedByType_EquipsWithStats_AndStepsSkins()
        {
            var ui = Scene();
            // Four tab sprites, one per weapon type page.
            Prefab<WeaponDialogController>(ui.weaponDialogPrefab).Tabs = new Sprite[4];
            var inv = InventoryManager.Instance;
            inv.AddWeapon("3");
            inv.AddWeapon("5");
            inv.AddWeaponSkin("3", 2);   // the Uzi owns skins 0 and 2, 2 chosen
            ui.weaponButton.onClick.Invoke();
            Engine.Frame();
            var d = Open<WeaponDialogController>();
            WeaponItemUIController[] Items() => d.WeaponUIItemPoint.GetComponentsInChildren<WeaponItemUIController>();
            Assert.Equal(new[] { "Pistol", "Uzi" }, Items().Select(i => i.previewImage.sprite.name));   // no Revolver: not owned

            // Equipping the Uzi shows its damage, clip size and shots-per-press texts and marks
            // its item equipped.
            Items()[1].button.onClick.Invoke();
            Assert.Equal("3", inv.CurrentWeapon);
            Assert.Equal(new[] { "1", "6", "三连", "皮肤3" }, new[] { d.DamageText.text, d.BulletCountText.text, d.BulletOnceText.text, d.CurrentWeaponSkinName.text });
            Assert.Equal(new[] { false, false, true }, Shown(d.BulletOnceSingle, d.BulletOnceDouble, d.BulletOnceBurst));
            Assert.Equal(new[] { true, false }, Shown(Items()[1].bgEquip, Items()[0].bgEquip));
            // Stepping back from skin 2 lands on skin 0, the first owned, so the back button turns
            // off and next stays on.
            d.PreWeaponSkinButton.onClick.Invoke();
            Assert.Equal((0, "皮肤1"), (inv.CurrentWeaponSkin["3"], d.CurrentWeaponSkinName.text));
            Assert.Equal((false, true), (d.PreWeaponSkinButton.enabled, d.NextWeaponSkinButton.enabled));

            // The next type page holds gun 5, added above.
            d.NextButton.onClick.Invoke();
            Engine.Frame();
            Assert.Equal(new[] { "Rifle" }, Items().Select(i => i.previewImage.sprite.name));
        }

        [Fact]
        public void Feedback_ShowsQQCodeFromConfig_AndPolicy()
        {
            // The value is set in the SDK's game_conf and applied before Scene(), so the dialog
            // reads it.
            StandIn.Sdk.Conf["game_conf"].First(k => (string)k["key"] == "feedback_control")["value"]["qq_code"] = "24681357";
            ApplyServerConf();
            var ui = Scene();
            ui.OnFeedbackButtonClick();
            Engine.Frame();
            var f = Open<FeedbackDialogController>();
            Assert.Equal("24681357", f.LinkText.text);
            f.PolicyButton.onClick.Invoke();
            Assert.Contains(StandIn.Sdk.Calls, c => c.Contains("showPolicyDialog"));
            f.CloseButton.onClick.Invoke();
            Engine.RunSeconds(0.5f);
            // The dialog is destroyed within half a second of closing.
            Assert.True(f == null);
        }
    }
}
