/*
 * Drives endless mode, the monopoly board and the audio manager through the game's own managers.
 * When the level manager loads a scene, a SceneManager.Populate hook builds that scene's contents.
 * Scene tests load the scene, wait for its callback, then act on the controller the hook captured,
 * pressing buttons and stepping Engine frames or seconds before each assertion. Save-level tests
 * write StorageManager's storage directly and re-run a manager's Init, as a start would, so
 * results come from the saved values. Reward videos are played through Click, which steps frames
 * around the button press.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 24-26: endless mode, the monopoly board, audio.</summary>
    public class ModesTests : TestBase
    {
        static InventoryManager Inv => InventoryManager.Instance;
        static MonopolyManager Board => MonopolyManager.Instance;

        /// <summary>
        /// EndlessScene reads the pistol prefab from the resource bundle loaded last, and each load
        /// is awaited, so every test starts with the data, Loom and the bundle in place.
        /// </summary>
        public ModesTests()
        {
            LoadGameData();
            Loom.Initialize();
            Await(GARRIVAN.UnityWrapper.init("test", false, "", "", ""));
            Await(AssetBundlesManager.Instance.LoadAB("resource_bundle"));
        }

        /// <summary>
        /// Timestamp of the current UTC time shifted by h hours, so a negative h gives a stamp
        /// already passed; the cooldown and board expiry tests use it to put a deadline before or
        /// after now.
        /// </summary>
        static long InHours(double h) => GeneralUtils.GetTimeStamp(DateTime.UtcNow.AddHours(h));

        /// <summary>
        /// Polls for a live component of type T for up to 600 Engine steps. The lambda stores each
        /// find in found, so the object that ended the wait is returned, and a timeout fails with
        /// the type name as its message.
        /// </summary>
        static T Wait<T>() where T : Component
        {
            T found = null;
            Assert.True(Engine.RunUntil(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null, 600), typeof(T).Name);
            return found;
        }

        // A reward-video button as the dialog prefab holds it; clicking it plays the SDK's video.
        static RewardVideoComponent VideoButton() => Placeholders.Create<RewardVideoComponent>("Video");

        /// <summary>
        /// Runs one frame before the press and three after it, so the assertions that follow Click
        /// see the video's effects.
        /// </summary>
        static void Click(RewardVideoComponent video)
        {
            Engine.Frame();
            video.GetComponent<Button>().onClick.Invoke();
            Engine.Run(3);
        }

        /// <summary>
        /// Fails on any captured log line that mentions an exception; tests call it last so it
        /// covers everything logged during the run.
        /// </summary>
        static void NoErrors() =>
            Assert.DoesNotContain(Debug.Lines, l => l.Contains("Exception"));

        // ---------------------------------------------------------------- endless (job 24)

        // A random scene prefab: a 2 s timeline with the tracks the controller binds, and a group of three
        // reward balloons (money 10, diamonds 2, one roll).
        static GameObject EndlessScenePrefab()
        {
            var scene = Placeholders.Create<RandomSceneContainer>("RandomScene");
            // The fixed 2 s length lets each 2.1 s step in the chain test end exactly one scene.
            var timeline = new TimelineAsset { durationMode = TimelineAsset.DurationMode.FixedLength, fixedDuration = 2 };
            foreach (var track in new[] { "Hero", "HeroContainer", "HeroGroup", "Aim" }) timeline.CreateTrack<AnimationTrack>(track);
            scene.Director.playableAsset = timeline;
            // The group's name matches the one the chain test passes to GetGroupAttackable.
            var group = new GameObject("Balloons");
            group.transform.SetParent(scene.RewardBalloonGroupRoot);
            foreach (var (type, count) in new[] { (RewardBalloonController.RewardItemType.Money, 10), (RewardBalloonController.RewardItemType.Diamond, 2), (RewardBalloonController.RewardItemType.MonopolyTimes, 1) })
            {
                var balloon = Placeholders.Create<RewardBalloonController>("Balloon");
                balloon.RewardType = type;
                balloon.Count = count;
                balloon.transform.SetParent(group.transform);
            }
            return scene.gameObject;
        }

        // What the EndlessLevel scene holds: the UI, the hero, and the controller with its random scenes.
        static EndlessGameController EndlessScene()
        {
            // The pistol prefab of the resource bundle with its one skin material.
            ResourceManager.Instance.LoadResource("Gun/Pistol.prefab").GetComponent<WeaponController>().WeaponMaterials = new[] { new Material((Shader)null) };
            var ui = Placeholders.Create<GameUIController>("GameUI");
            ui.bulletUIController = Placeholders.Create<BulletUIController>();
            ui.LoginRewardGetButton = VideoButton();
            Placeholders.Create<PlayerController>("Hero").gameObject.tag = "Player";
            var game = Placeholders.Create<EndlessGameController>("EndlessGame");
            // The UI and the controller point at each other, as their scene references would.
            game.gameUIController = ui;
            ui.gameController = game;
            game.RandomScenes = new[] { EndlessScenePrefab() };
            game.RandomBGs = new[] { Placeholders.Blank("BG") };
            return game;
        }

        [Fact]
        public void Endless_SceneChain_SpeedUp_Collect_ReviveOnce_ResultsDoubled()
        {
            Placeholders.Create<GloablCanvasController>();
            EndlessGameController game = null;
            // When the level manager loads EndlessLevel, the hook builds its contents and keeps
            // the controller for the test.
            SceneManager.Populate = s => { if (s.name == "EndlessLevel") game = EndlessScene(); };
            bool loaded = false;
            GameLevelManager.Instance.LoadEndlessScene(() => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded, 300));
            Engine.Run(3);

            game.StartGame();
            var first = game.GetCurrentDirector();
            Assert.Equal(PlayState.Playing, first.state);
            Assert.Equal(1f, Time.timeScale);

            // Each 2 s timeline that ends swaps in the next random scene; speed steps up every second scene.
            Engine.RunSeconds(2.1f);
            // After 2.1 s the first timeline has ended and a new director has taken over, still at
            // normal speed.
            Assert.NotEqual(first, game.GetCurrentDirector());
            Assert.Equal(PlayState.Playing, game.GetCurrentDirector().state);
            Assert.Equal(1f, Time.timeScale);
            Engine.RunSeconds(2.1f);
            // The second scene ends at about 4.2 s, and the time scale steps from 1 to 1.3 with
            // the tip text shown.
            Assert.Equal(1.3f, Time.timeScale, 3);
            Assert.Equal("开始加速!", game.gameUIController.TipsText.text);
            // Unity's bool conversion is false for a destroyed object, so this shows the first
            // scene was destroyed once it was passed.
            Assert.False(first);

            // The balloons of the scene playing now hand their rewards to the run, each once.
            var balloons = game.GetGroupAttackable("Balloons").Cast<RewardBalloonController>().ToList();
            Assert.Equal(3, balloons.Count);
            foreach (var b in balloons) b.Collect();
            // Collecting the first balloon again must add nothing, so the totals stay at 10 money,
            // 2 diamonds and 1 roll.
            balloons[0].Collect();
            Assert.Equal((10L, 2L, 1), (game.GetMoney, game.GetDiamond, game.GetMonopolyTimes));

            // First death: the revive dialog; the video revives and restarts the run.
            game.player.Death();
            var revive = Wait<EndlessReviveDialogController>();
            // The button is assigned once the dialog exists, so Click presses a component built by
            // this test.
            revive.ReviveButton = VideoButton();
            Click(revive.ReviveButton);
            Assert.True(game.alreadyRevive);
            Assert.False(game.player.IsDeath());
            // Ten more frames let the dialog close, after which its destroyed reference reads
            // false.
            Engine.Run(10);
            Assert.False(revive);
            game.StartGame();

            // Second death: straight to the results; the x2 video doubles them and starts the 6 h cooldown.
            game.player.Death();
            var over = Wait<EndlessOverDialogController>();
            // The revive is already spent, so this death must skip the revive dialog.
            Assert.Null(UnityEngine.Object.FindObjectOfType<EndlessReviveDialogController>());
            Assert.Equal("+10", over.MoneyRewardCount.text);
            over.DoubleGetButton = VideoButton();
            long money = Inv.Money, diamond = Inv.Diamond;
            int rolls = Board.MonopolyTimes;
            Click(over.DoubleGetButton);
            over.GetButton.onClick.Invoke();
            // Doubling applies to every reward of the run: 10 money becomes 20, 2 diamonds become
            // 4 and 1 roll becomes 2.
            Assert.Equal((money + 20, diamond + 4, rolls + 2), (Inv.Money, Inv.Diamond, Board.MonopolyTimes));
            // Six hours are 21600 seconds, and the lower bound leaves up to 10 seconds for the
            // test to run.
            Assert.InRange(EndlessLevelManager.Instance.GetCDTime(), 21590, 21600);
            // Leaving the results loads the current level's prefab scene, which shows as the last
            // entry of the load history.
            Assert.True(Engine.RunUntil(() => SceneManager.LoadHistory.Last() == GameLevelManager.Instance.currentLevelConfig.LevelPrefab, 300));
            NoErrors();
        }

        [Fact]
        public void EndlessCooldown_SixHoursFromPass_KeptInSave_OverOnceStampPassed()
        {
            Assert.Equal(0, EndlessLevelManager.Instance.GetCDTime());
            EndlessLevelManager.Instance.PassEndlessLevel();
            // The save is synced before Restart so that LoadGameData reads the cooldown back from
            // storage.
            Assert.True(StorageManager.Instance.SyncData(true));
            Restart();
            LoadGameData();
            Assert.InRange(EndlessLevelManager.Instance.GetCDTime(), 21590, 21600);

            // Moving the saved stamp an hour into the past and re-running Init ends the cooldown.
            StorageManager.Instance.storage.EndlessInfo.NextChanceTimeStamp = InHours(-1);
            EndlessLevelManager.Instance.Init();
            Assert.Equal(0, EndlessLevelManager.Instance.GetCDTime());
        }

        // ---------------------------------------------------------------- monopoly (job 25)

        // What MonopolyScene holds: the board controller with its 16 nodes, lap masks, video button and a
        // walk timeline of 16 stages.
        static MonopolyController BoardScene()
        {
            var board = Placeholders.Create<MonopolyController>("Monopoly");
            // Sixteen nodes, one per stage of the walk timeline, with masks named after laps 5, 10
            // and 25.
            board.nodes = Enumerable.Range(0, 16).Select(i => new MonopolyController.MonopolyNode { node = Placeholders.Create<MeshRenderer>("Node" + i) }).ToArray();
            board.Masks = new[] { Placeholders.Blank("Mask5"), Placeholders.Blank("Mask10"), Placeholders.Blank("Mask25") };
            board.VideoGetTimesButton = VideoButton();
            // A length of 16/3 s gives 16 stages of 1/3 s each, so position p maps to director
            // time p/3, which the roll test checks.
            board.Director.playableAsset = new TimelineAsset { durationMode = TimelineAsset.DurationMode.FixedLength, fixedDuration = 16 / 3.0 };
            board.Director.extrapolationMode = DirectorWrapMode.Loop;
            return board;
        }

        static MonopolyController OpenBoard()
        {
            MonopolyController board = null;
            // Same hook pattern as the endless test, here for MonopolyScene.
            SceneManager.Populate = s => { if (s.name == "MonopolyScene") board = BoardScene(); };
            bool loaded = false;
            GameLevelManager.Instance.LoadMonopolyScene(() => loaded = true);
            Assert.True(Engine.RunUntil(() => loaded, 300));
            Engine.Run(2);
            return board;
        }

        /// <summary>
        /// Count of an item when it has the given type, else 0; the roll test compares type 0 with
        /// money and type 1 with diamonds.
        /// </summary>
        static long Reward(Item item, int type) => item.ItemType == type ? item.ItemCount : 0;

        [Fact]
        public void Monopoly_NewWeek_Roll_AutoRoll_BuyRolls_Close()
        {
            var board = OpenBoard();
            // A new save has no week yet: opening the board starts one of 7 days with 3 rolls.
            Assert.Equal("还有7天结束", board.ExpiredText.text);
            Assert.Equal("3次", board.MonopolyTimesText.text);
            // Auto roll is on by default, and switching the toggle off must reach the manager's
            // AutoRoll.
            Assert.True(board.autoRollTogge.isOn);
            board.autoRollTogge.isOn = false;
            Assert.False(Board.AutoRoll);

            board.RollButton.onClick.Invoke();
            // The second press comes while the first walk is under way and spends nothing: 3 rolls
            // become 2, and the position is a single throw of 1 to 6.
            board.RollButton.onClick.Invoke();
            Assert.Equal(2, Board.MonopolyTimes);
            Assert.InRange(Board.CurrentPosition, 1, 6);
            var node = ConfigManager.Instance.monopolyConfig.RewardItems[Board.CurrentPosition];
            // A new save holds no money or diamonds, so the totals equal the reward of the node
            // landed on.
            Assert.Equal((Reward(node, 0), Reward(node, 1)), (Inv.Money, Inv.Diamond));
            Engine.RunSeconds(4);
            // After 4 s even a 6-step walk of 2 s has ended, leaving the director at position/3.
            Assert.Equal(Board.CurrentPosition / 3.0, board.Director.time, 3);

            // Auto roll spends the rolls left, one walk after the other.
            board.autoRollTogge.isOn = true;
            // Auto roll goes on until the 2 remaining rolls are spent.
            Assert.True(Engine.RunUntil(() => Board.MonopolyTimes == 0, 600));
            Engine.RunSeconds(4);
            Assert.True(board.GetTimesBlock.gameObject.activeSelf);
            Assert.False(board.RollBlock.gameObject.activeSelf);

            // 3 rolls for 100 diamonds (refused with fewer), or for a video.
            Inv.ChangeDiamond(99 - Inv.Diamond);
            board.DiamondGetTimesButton.onClick.Invoke();
            Assert.Equal((99L, 0), (Inv.Diamond, Board.MonopolyTimes));
            Assert.Equal("钻石不足!", board.TipsText.text);
            Inv.ChangeDiamond(1);
            board.DiamondGetTimesButton.onClick.Invoke();
            // At exactly 100 diamonds the purchase goes through, leaving 0 diamonds and 3 rolls.
            Assert.Equal((0L, 3), (Inv.Diamond, Board.MonopolyTimes));
            Click(board.VideoGetTimesButton);
            // The video adds another 3 rolls, which the count text then shows.
            Assert.Equal(6, Board.MonopolyTimes);
            Assert.Equal("6次", board.MonopolyTimesText.text);

            board.CloseButton.onClick.Invoke();
            Engine.Run(3);
            Assert.False(board);
            Assert.False(SceneManager.GetSceneByName("MonopolyScene").isLoaded);
            NoErrors();
        }

        [Fact]
        public void Monopoly_ClosedWhileWalking_LeavesWhenTheWalkEnds()
        {
            var board = OpenBoard();
            board.RollButton.onClick.Invoke();
            board.CloseButton.onClick.Invoke();
            // monopolyState is private, so it is read by reflection.
            var state = typeof(MonopolyController).GetField("monopolyState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The board is not ready to roll again once the walk is over: it goes.
            Assert.True(Engine.RunUntil(() => !board || (MonopolyController.MonopolyState)state.GetValue(board) == MonopolyController.MonopolyState.ReadyState, 600));
            // The wait ends either way; a destroyed board shows the close took effect when the
            // walk ended, and 2 rolls show the walk's roll was spent.
            Assert.False(board);
            Assert.Equal(2, Board.MonopolyTimes);
            Assert.False(SceneManager.GetSceneByName("MonopolyScene").isLoaded);
            NoErrors();
        }

        // Puts a board state into the save as a start would read it, with the shipped 16 nodes.
        static void SaveBoard(int position, int laps, long expires, Item finalReward = default)
        {
            // The saved MonopolyTimes is always 1, so each roll test has exactly one roll.
            StorageManager.Instance.storage.MonopolyInfo = new MonopolyInfo
            {
                MonopolyTimes = 1, CurrentPosition = position, PassFinalTimes = laps, ExpiredTimeStamp = expires, FinalReward = finalReward
            };
            // Init reads the save as a start would; Nodes are then taken from the config's reward
            // items, because no board scene is loaded here.
            Board.Init();
            Board.Nodes = ConfigManager.Instance.monopolyConfig.RewardItems.Select(i => new MonopolyController.MonopolyNode { rewardItem = i }).ToArray();
        }

        [Fact]
        public void MonopolyRoll_LandsOnStartAtTheEnd_PaysLaps5_10_25Only()
        {
            var config = ConfigManager.Instance.monopolyConfig;
            long start = config.RewardItems[0].ItemCount; // node 0 pays money
            (long, long) RollFromLastNode(int laps)
            {
                // Weapon "3" (type 2) is saved as the 25th-lap prize; from node 15 a roll wraps to
                // node 0 and counts one more lap.
                SaveBoard(15, laps, InHours(24), new Item { ItemType = 2, ItemCount = 1, ItemID = "3" });
                long money = Inv.Money, diamond = Inv.Diamond;
                Assert.Equal(1, Board.Roll());
                // Roll returns 1 and lands on node 0 with one lap more, the only roll spent.
                Assert.Equal((0, 0, laps + 1), (Board.MonopolyTimes, Board.CurrentPosition, Board.PassFinalTimes));
                return (Inv.Money - money, Inv.Diamond - diamond);
            }
            // Laps 5 and 10 pay what MonopolyController tells the player: money 100, diamonds 250.
            Assert.Equal((start + 100, 0L), RollFromLastNode(4));
            // Lap 6 pays only the start node, with no lap bonus.
            Assert.Equal((start, 0L), RollFromLastNode(5));
            Assert.Equal((start, 250L), RollFromLastNode(9));
            // Lap 25 pays the saved prize: weapon 3 is added and equipped.
            Assert.Equal((start, 0L), RollFromLastNode(24));
            Assert.Contains("3", Inv.Weapons);
            Assert.Equal("3", Inv.CurrentWeapon);
            // No roll left: nothing moves.
            Assert.Equal(0, Board.Roll());
            Assert.Equal((0, 25), (Board.CurrentPosition, Board.PassFinalTimes));
        }

        [Fact]
        public void MonopolyWeek_KeptUntilExpiry_ThenRenewedWithAPrizeNotOwned()
        {
            SaveBoard(7, 12, InHours(30));
            // 30 hours left is not expired and counts as 2 days, so 1.25 days read as 2.
            Assert.False(Board.CheckExpired());
            Assert.Equal((7, 12, 2), (Board.CurrentPosition, Board.PassFinalTimes, Board.RemainDays()));

            // Weapons 3 and 13 owned: avatar 5 is the only 25th-lap prize left; rolls carry over.
            Inv.AddWeapon("3");
            Inv.AddWeapon("13");
            SaveBoard(7, 12, InHours(-1));
            Assert.True(Board.CheckExpired());
            // Expiry resets position and laps to 0 but keeps the saved roll, and picks avatar 5
            // (type 3) as the 25th-lap prize.
            Assert.Equal((0, 0, 1, 3, "5"), (Board.CurrentPosition, Board.PassFinalTimes, Board.MonopolyTimes, Board.FinalReward.ItemType, Board.FinalReward.ItemID));
            Assert.Equal(7, Board.RemainDays());

            // Everything owned: the diamond prize.
            Inv.AddAvatar("5");
            // A stamp of 0 lies in the past, so the week renews; with weapons 3 and 13 and avatar
            // 5 owned, the prize falls back to the config's diamond reward.
            SaveBoard(3, 1, 0);
            Assert.True(Board.CheckExpired());
            var diamonds = ConfigManager.Instance.monopolyConfig.FinalReward25Diamond;
            Assert.Equal((diamonds.ItemType, diamonds.ItemCount), (Board.FinalReward.ItemType, Board.FinalReward.ItemCount));
        }

        // ---------------------------------------------------------------- audio (job 26)

        static AudioManager.AudioName Named(string name) => new AudioManager.AudioName { name = name, audioClip = AudioClip.Create(name, 44100, 1, 44100, false) };

        [Fact]
        public void Audio_PlaysByName_MutedBySettings_DuckedByDialog_SlowMotionPitch()
        {
            // Music saved off: the music source starts muted, the sounds not.
            StorageManager.Instance.storage.SettingsInfo.Settings = (int)(SettingsManager.SettingsOption.Sound | SettingsManager.SettingsOption.Vibrate);
            // Settings holds option flags, so saving Sound and Vibrate without Music starts the
            // music muted; each later UpdateSettingValue call changes a source's mute at once.
            SettingsManager.Instance.Init();
            var audio = Placeholders.Create<AudioManager>("AudioManager");
            audio.musicNames = new[] { Named("Music01") };
            audio.soundNames = new[] { Named("PlayerShoot") };
            audio.dialogMusicVolumeMix = 0.5f;
            audio.musicTimeScaleDown = 0.6f;
            audio.soundTimeScaleDown = 0.8f;
            audio.Init();
            Assert.True(audio.musicAudioSource.mute);
            Assert.False(audio.soundAudioSource.mute);
            SettingsManager.Instance.UpdateSettingValue(SettingsManager.SettingsOption.Music, true);
            SettingsManager.Instance.UpdateSettingValue(SettingsManager.SettingsOption.Sound, false);
            Assert.False(audio.musicAudioSource.mute);
            Assert.True(audio.soundAudioSource.mute);

            audio.PlayMusic("Music01", true, 0.8f);
            Assert.Equal(("Music01", true), (audio.musicAudioSource.clip.name, audio.musicAudioSource.isPlaying));
            Engine.RunSeconds(2.1f);
            // By 2.1 s the music has reached the 0.8 volume passed to PlayMusic.
            Assert.Equal(0.8f, audio.musicAudioSource.volume, 3);
            audio.PlaySoundOnce("PlayerShoot");
            audio.PlaySoundOnce("Nothing");
            // Only the known clip plays as a one-shot, and the unknown name is logged instead.
            Assert.Equal(new[] { "PlayerShoot" }, audio.soundAudioSource.OneShots.Select(o => o.clip.name));
            Assert.Contains(Debug.Lines, l => l.Contains("no such AudioClip named Nothing"));

            // A dialog lowers the music to the mix while it is open.
            var dialog = Placeholders.Create<EndlessReviveDialogController>("Dialog");
            dialog.ReviveButton = VideoButton();
            Engine.RunSeconds(0.6f);
            // An open dialog scales the music by dialogMusicVolumeMix: 0.8 × 0.5 = 0.4.
            Assert.Equal(0.4f, audio.musicAudioSource.volume, 3);
            dialog.CloseDialog();
            Engine.RunSeconds(0.8f);
            Assert.False(dialog);
            // Once the dialog is closed and destroyed, the volume is back at 0.8.
            Assert.Equal(0.8f, audio.musicAudioSource.volume, 3);

            // Slow motion lowers the pitch on real time, whatever the time scale; back to 1 after.
            Time.timeScale = 0.1f;
            audio.AudioTimeScaleDown();
            Engine.RunSeconds(0.6f);
            // The pitches equal the configured musicTimeScaleDown and soundTimeScaleDown, and they
            // are reached within 0.6 s even at a time scale of 0.1.
            Assert.Equal((0.6f, 0.8f), (audio.musicAudioSource.pitch, audio.soundAudioSource.pitch));
            audio.AudioTimeNormal();
            Engine.RunSeconds(0.6f);
            Assert.Equal((1f, 1f), (audio.musicAudioSource.pitch, audio.soundAudioSource.pitch));
        }
    }
}
