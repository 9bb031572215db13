/*
 * Builds a small level scene from code and steps it frame by frame through Engine to check shots,
 * kills, bosses, hero death and revive, hostages, barrels, reflectors, ad feeds and reward
 * balloons. A test that checks quest progress calls CountQuests first. Every test except the
 * timeline-only one then calls Level() to make the scene and set the GameController, player and
 * director fields, adds its targets, calls Play() to start the game and run into the action clip,
 * and calls Fire() once per shot. Enemy, Target, Play, Fire and Bullets all read those fields, so
 * they only work after Level().
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;
using Q = QuestManager.QuestEventType;

namespace Game.Tests
{
    /// <summary>Jobs 22-23: level play and enemies, in a level scene laid out as the scene holds it. The hero stands at
    /// the origin and aims along +X at height 1; targets on that line are hit, targets off it (z 5) are not.</summary>
    public class LevelPlayTests : TestBase
    {
        /// <summary>
        /// Null until Level() sets them; xUnit makes a new instance for each test, so each test
        /// fills its own fields through its own Level().
        /// </summary>
        GameController gc;
        PlayerController player;
        PlayableDirector director;

        /// <summary>
        /// Loads the game data and the resources bundle before any test body runs, since Level()
        /// loads gun prefabs from that bundle through ResourceManager.
        /// </summary>
        public LevelPlayTests()
        {
            LoadGameData();
            Await(AssetBundlesManager.Instance.LoadAB(ResourceManager.resourcesBundleName));
            Loom.Initialize();
            // The SDK is up, as the boot leaves it: shots report guide steps through it.
            Await(GARRIVAN.UnityWrapper.init("test", false, "", "", ""));
        }

        // A scene object: a placeholder at its place in the hierarchy before its component wakes.
        static GameObject Obj(string name, Transform parent, Vector3 pos, int layer = 0)
        {
            var go = Placeholders.Blank(name);
            // The object is parented without keeping its world position, and position is set after
            // that, so pos is a world position whatever the parent's transform; with a null parent
            // it stays at the scene root.
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.layer = layer;
            return go;
        }

        // A hit part (body, head) with its collider and ragdoll body.
        static GameObject Part(GameObject owner, string tag, Vector3 pos, int layer, float radius = 0.5f)
        {
            // The tag tells hit parts apart: Enemy tags its upper sphere Head, and the head-shot
            // test aims at that sphere.
            var go = new GameObject(tag) { tag = tag, layer = layer };
            go.transform.SetParent(owner.transform, false);
            // Also a world position set after parenting; with no scaling the default radius 0.5
            // spans pos.y - 0.5 to pos.y + 0.5, which is how the tests put parts on or off the aim
            // line.
            go.transform.position = pos;
            go.AddComponent<SphereCollider>().radius = radius;
            go.AddComponent<Rigidbody>();
            return go;
        }

        static int Layer(string name) => LayerMask.NameToLayer(name);

        // Daily quests counting these events, in a level where quests are open (chapter 2, level 1: reward 150).
        static void CountQuests(params Q[] events)
        {
            var s = StorageManager.Instance.storage;
            s.LevelInfo.Chapter = 2;
            s.LevelInfo.Level = 1;
            s.LevelInfo.FakeLevelID = GameConst.Instance.UnlockQuestFeature;
            // Each event passed becomes a type 0 quest with a target of 99, so none completes in a
            // test, and KillBoss is appended as a fourth quest of type 1. For (KillEnemy,
            // HeadShot, CompleteLevel) that is those three at indexes 0-2 and KillBoss at 3. The
            // quests expire one day from now.
            s.QuestInfo = new QuestInfo
            {
                QuestStorage = events.Append(Q.KillBoss).Select((e, i) => new QuestConfig { QuestType = i < 3 ? 0 : 1, QuestEventType = (int)e, Count = 99 }).ToArray(),
                ExpiredTime = GeneralUtils.GetTimeStamp(DateTime.UtcNow.AddDays(1))
            };
            // Both managers are initialised after the save is written, so they start from this
            // level and these quests.
            GameLevelManager.Instance.Init();
            QuestManager.Instance.Init();
            QuestManager.Instance.NewQuests = false; // seen, so the home UI does not open the quest dialog
        }

        /// <summary>
        /// Reached counts of the first three quests in the order the events were given, so {1, 1,
        /// 0} means the first two events were counted once and the third not yet.
        /// </summary>
        static int[] QuestCounts => QuestManager.Instance.QuestStorage.Take(3).Select(q => q.ReachedCount).ToArray();

        /// <summary>The level scene: camera, hero, UI and GameController with one small level of 10 s whose timeline
        /// holds the action of group "G" from 1 s to 8 s at half speed.</summary>
        void Level()
        {
            // The gun prefabs of the resource bundle, as they hold their skins.
            foreach (var w in ConfigManager.Instance.weaponConfig.Values)
                ResourceManager.Instance.LoadResource($"Gun/{w.ScenePrefab}.prefab").GetComponent<WeaponController>().WeaponMaterials = new[] { new Material((Shader)null) };
            // The camera sits behind and above the hero at x -10; the MainCamera tag lets
            // Camera.main find it.
            Obj("Main Camera", null, new Vector3(-10, 5, 0)).AddComponent<Camera>().tag = "MainCamera";
            var hero = Obj("Hero", null, Vector3.zero);
            hero.tag = "Player";
            // The hero's own hit sphere at height 1 is on layer 0 (Default), the layer named by
            // the enemy bullet's HitMask in the hero-death test.
            Part(hero, "Untagged", new Vector3(0, 1, 0), 0);
            player = hero.AddComponent<PlayerController>();
            player.AimStartTran.position = player.PlayerAnimator.transform.position = new Vector3(0, 1, 0);
            player.AimEndTran.position = new Vector3(1, 1, 0);
            // Reflector is left out of HitMask and put in VelCheckMask instead, so the reflector
            // test's mirror bends player bullets rather than stopping them.
            var bullet = player.BulletPrefab.AddComponent<PlayerBulletController>();
            bullet.HitMask = LayerMask.GetMask("Enemy", "Hostage", "Boom", "Balloon", "IronBlock", "ArrowEmitter", "RewardBalloon");
            bullet.VelCheckMask = LayerMask.GetMask("Reflector");

            // The child controllers are wired into the UI's fields by hand; the boss test reads
            // its hp bar through bloodUIController.
            var ui = Obj("GameUI", null, Vector3.zero).AddComponent<GameUIController>();
            ui.bulletUIController = Obj("Bullets", ui.transform, Vector3.zero).AddComponent<BulletUIController>();
            ui.bloodUIController = Obj("Blood", ui.transform, Vector3.zero).AddComponent<BloodUIController>();
            ui.subLevelUIController = Obj("SubLevels", ui.transform, Vector3.zero).AddComponent<SubLevelUIController>();
            ui.LoginRewardGetButton = Obj("LoginReward", ui.transform, Vector3.zero).AddComponent<RewardVideoComponent>();

            // FixedLength makes the timeline 10 s long instead of ending with its only clip at 8
            // s.
            var timeline = new TimelineAsset { durationMode = TimelineAsset.DurationMode.FixedLength, fixedDuration = 10 };
            var clip = timeline.CreateTrack<PlayableTrack>("Action").CreateClip<PlayableInActionTrack>();
            // Start 1 and duration 7 put the action on 1 s to 8 s, which is why Play() waits for
            // time 1.05.
            clip.start = 1;
            clip.duration = 7;
            ((PlayableInActionTrack)clip.asset).GroupName = "G";
            ((PlayableInActionTrack)clip.asset).TimeScale = 0.5f;
            // The director is assigned but not played here; Play() starts the level through
            // StartGame and then waits on this director's time.
            director = new GameObject("Director").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;

            gc = Obj("GameController", null, Vector3.zero).AddComponent<GameController>();
            gc.gameUIController = ui;
            // The links run both ways: the UI and the sublevel UI point back to the same
            // GameController that holds the UI.
            ui.gameController = ui.subLevelUIController.gameController = gc;
            gc.Director = new[] { director };
        }

        // Group "G" under a root of the GameController.
        static Transform Group(Transform root)
        {
            // Returns the root's first child when there is one, so every call on the same root
            // yields the same group; the restart check compares a revived enemy's parent with it.
            if (root.childCount > 0) return root.GetChild(0);
            var group = new GameObject("G").transform;
            group.SetParent(root, false);
            return group;
        }

        EnemyController Enemy(Vector3 pos, float hp = 1, bool boss = false)
        {
            // Enemies sit in group G under EnemyGroupRoot, the group the action clip names. Body
            // centre is pos.y + 0.5 with radius 0.5, head centre pos.y + 1.6 with radius 0.3: for
            // pos.y -0.6 the head is centred at 1.0 on the aim line and the body spans -0.6 to
            // 0.4, below it.
            var go = Obj("Enemy", Group(gc.EnemyGroupRoot), pos);
            Part(go, "Untagged", pos + new Vector3(0, 0.5f, 0), Layer("Enemy"));
            Part(go, "Head", pos + new Vector3(0, 1.6f, 0), Layer("Enemy"), 0.3f);
            var enemy = go.AddComponent<EnemyController>();
            // _maxHp is not public, so reflection writes it; the boss test starts at 3 and reads 2
            // after one hit.
            typeof(EnemyController).GetField("_maxHp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(enemy, hp);
            enemy.Boss = boss;
            enemy.FixAimTarget = null;
            return enemy;
        }

        // A level object whose own collider is hit (barrels, reward balloons).
        T Target<T>(Transform parent, Vector3 pos, string layer) where T : Component
        {
            // The collider is on the object itself, with SphereCollider's default radius 0.5
            // around pos.
            var go = Obj(typeof(T).Name, parent, pos, Layer(layer));
            go.AddComponent<SphereCollider>();
            return go.AddComponent<T>();
        }

        // Starts the scene and the level, and plays until the hero is in the action of group "G".
        void Play()
        {
            // Two frames let the scene's components start before StartGame.
            Engine.Run(2);
            gc.StartGame();
            // Waits up to 200 frames for the director to pass 1.05 s, just inside the clip that
            // starts at 1 s, and fails the test if it never does.
            Assert.True(Engine.RunUntil(() => director.time >= 1.05, 200));
        }

        // One press of Fire1: the gun's animator gets "Fire", its animation event raises the shot.
        void Fire()
        {
            var weapon = player.GetShootWeaponController();
            Input.Press("Fire1");
            Engine.Frame();
            // The press must set the gun animator's Fire trigger within one frame.
            Assert.True(weapon.WeaponAnimator.GetBool("Fire"));
            // The trigger is reset and the animation event called by hand, so each Fire() raises
            // the shot event once without waiting for the animator's clip.
            weapon.WeaponAnimator.ResetTrigger("Fire");
            weapon.OnAnimateShotBullet();
            Engine.Run(2);
        }

        /// <summary>
        /// Player bullets alive under EffectContainer; the burst test works with differences of
        /// this count.
        /// </summary>
        int Bullets => gc.EffectContainer.GetComponentsInChildren<PlayerBulletController>().Length;
        static int Dialogs<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Length;
        /// <summary>
        /// Each test ends with this, so any line logged during its frames that contains Exception
        /// fails it.
        /// </summary>
        static void NoException() => Assert.DoesNotContain(Debug.Lines, l => l.Contains("Exception"));

        [Fact]
        public void HeadShot_KillsTheEnemy_LeavesTheAction_AndTheLevelSucceedsOnce()
        {
            // CompleteLevel is only counted once the level ends, so the first check reads {1, 1,
            // 0} and the later one {1, 1, 1}.
            CountQuests(Q.KillEnemy, Q.HeadShot, Q.CompleteLevel);
            // Gun 3 is taken on trial for this level; after success the current weapon is back to
            // 1.
            InventoryManager.Instance.TrialWeapon("3");
            Level();
            // At y -0.6 only the head sphere crosses the aim line, so the shot is a head shot.
            var enemy = Enemy(new Vector3(10, -0.6f, 0));
            Play();
            // The clip's TimeScale 0.5 applies while the hero is in the action.
            Assert.Equal(0.5f, Time.timeScale);
            Fire();

            Assert.True(enemy.death);
            Assert.Equal(1, player.killEnemyHeadShotCount);
            Assert.Equal(new[] { 1, 1, 0 }, QuestCounts);
            // With its only enemy dead the action ends and time runs at 1 again.
            Assert.Equal(1f, Time.timeScale);

            Assert.True(Engine.RunUntil(() => director.time == 0, 600));
            Engine.RunSeconds(gc.SuccessUIDely + 0.2f);
            // 150 is the reward of chapter 2 level 1 set by CountQuests; the fake level ID moves
            // up by one.
            Assert.Equal(150, InventoryManager.Instance.Money);
            Assert.Equal("1", InventoryManager.Instance.CurrentWeapon);
            Assert.Equal(new[] { 1, 1, 1 }, QuestCounts);
            Assert.Equal(GameConst.Instance.UnlockQuestFeature + 1, GameLevelManager.Instance.fakeLevelID);
            Assert.Equal(1, Dialogs<SuccessDialogController>());
            // A second Success must not pay again, advance the level or open another dialog.
            gc.Success();
            Engine.RunSeconds(gc.SuccessUIDely + 0.2f);
            Assert.Equal(150, InventoryManager.Instance.Money);
            Assert.Equal(GameConst.Instance.UnlockQuestFeature + 1, GameLevelManager.Instance.fakeLevelID);
            Assert.Equal(1, Dialogs<SuccessDialogController>());
            NoException();
        }

        [Fact]
        public void BossHits_FillTheHpBar_AndKillingTheBossGroupSucceedsAtOnce()
        {
            // KillBoss is among the three counted events here as well as appended by CountQuests;
            // only the first three are read.
            CountQuests(Q.KillEnemy, Q.KillBoss, Q.HeadShot);
            Level();
            // The boss's head, centred at 1.6 with radius 0.3, spans 1.3 to 1.9, above the aim
            // line, so no shot is a head shot and the third count stays 0.
            var boss = Enemy(new Vector3(10, 0, 0), 3, true);
            Play();
            var bar = gc.gameUIController.bloodUIController.GetComponentInChildren<UnityEngine.UI.Image>();
            Assert.Equal(1f, bar.fillAmount);
            Fire();
            Assert.Equal(2f, boss.hp);
            // The bar shows hp over max hp: 2 / 3 after one hit, compared to three decimals.
            Assert.Equal(2f / 3, bar.fillAmount, 3);
            Assert.True(boss.GetComponent<Animator>().GetBool("Hurt"));
            Fire();
            Fire();
            Assert.True(boss.death);
            Assert.Equal(new[] { 1, 1, 0 }, QuestCounts);
            // Killing the boss pauses the director at once, instead of the timeline running back
            // to 0 as in the head-shot test.
            Assert.Equal(PlayState.Paused, director.state);
            Engine.RunSeconds(gc.SuccessUIDely + 0.2f);
            Assert.Equal(1, Dialogs<SuccessDialogController>());
            NoException();
        }

        [Fact]
        public void EnemyFire_KillsTheHero_FailsOnce_AndReviveRestoresTheEntryState()
        {
            Level();
            // The shooter stands behind the hero at x -10, away from the shot line, and its bullet
            // starts at height 4.
            var shooter = Enemy(new Vector3(-10, 3, 0));
            shooter.BulletStart.position = new Vector3(-10, 4, 0);
            // Enemy bullets hit only Default, the layer of the hero's hit part.
            shooter.EnemyBullet.AddComponent<EnemyBulletController>().HitMask = LayerMask.GetMask("Default");
            // Both are on the shot line: one shot leaves the 2-hp enemy at 1 and kills the 1-hp
            // one.
            var wounded = Enemy(new Vector3(10, 0, 0), 2);
            var killed = Enemy(new Vector3(12, 0, 0));
            Play();
            Fire();
            Assert.Equal(1f, wounded.hp);
            Assert.True(killed.death);

            // Firing before AimingStart spawns no bullet.
            shooter.Fire();
            Engine.Frame();
            Assert.Empty(gc.EffectContainer.GetComponentsInChildren<EnemyBulletController>());
            shooter.AimingStart();
            var aim = shooter.GetComponent<RootMotion.FinalIK.AimIK>().solver;
            Assert.Equal(player.PlayerAnimator.transform, aim.target);
            Assert.True(shooter.GetComponent<Animator>().GetBool("Aim"));
            // After 1.1 s the AimIK weight has reached 1, and only then does the shooter fire.
            Engine.RunSeconds(1.1f);
            Assert.Equal(1f, aim.GetIKPositionWeight());
            shooter.Fire();
            Assert.True(Engine.RunUntil(player.IsDeath, 120));
            Assert.Equal(PlayState.Paused, director.state);
            // The failure dialog waits FailureDely after the death, and a second Failure call
            // opens no other.
            Assert.Equal(0, Dialogs<FailureDialogController>());
            Engine.RunSeconds(player.FailureDely + 0.1f);
            Assert.Equal(1, Dialogs<FailureDialogController>());
            Assert.True(QuestManager.Instance.LevelWithDie);
            gc.Failure();
            Assert.Equal(1, Dialogs<FailureDialogController>());

            // Revive restores the state on entering the action: the wounded enemy has 2 hp again,
            // the killed one stays dead, the aim target is cleared and the director plays from
            // before 1 s.
            gc.Revive();
            Assert.False(player.IsDeath());
            Assert.Equal(2f, wounded.hp);
            Assert.True(killed.death);
            Assert.Null(aim.target);
            Assert.True(director.time < 1);
            Assert.Equal(PlayState.Playing, director.state);
            // A Revive while the hero lives leaves the director's time unchanged.
            Engine.Run(3);
            double time = director.time;
            gc.Revive();
            Assert.Equal(time, director.time);

            // A restart of the small level brings the dead back to their place in the group.
            Engine.RunSeconds(killed.DestoryDely);
            Assert.False(killed.gameObject.activeSelf);
            gc.ResetGame();
            Assert.True(killed.gameObject.activeSelf && !killed.death && killed.hp == 1);
            Assert.Equal(Group(gc.EnemyGroupRoot), killed.transform.parent);
            Assert.Equal(new Vector3(12, 0, 0), killed.transform.position);
            NoException();
        }

        [Fact]
        public void ActionClip_WithoutAPlayerController_StillSlowsTime()
        {
            // No Level(): only a Player-tagged object without a PlayerController, and a 3 s
            // timeline whose clip runs from 1 s to 2 s.
            var timeline = new TimelineAsset { durationMode = TimelineAsset.DurationMode.FixedLength, fixedDuration = 3 };
            var clip = timeline.CreateTrack<PlayableTrack>("Action").CreateClip<PlayableInActionTrack>();
            clip.start = 1;
            clip.duration = 1;
            ((PlayableInActionTrack)clip.asset).TimeScale = 0.5f;
            new GameObject("Hero").tag = "Player";
            var director = new GameObject("Director").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.Play();
            Assert.True(Engine.RunUntil(() => director.time >= 1.05, 100));
            Assert.Equal(0.5f, Time.timeScale);
            NoException();
        }

        [Fact]
        public void HostageHit_FailsTheLevelOnce_AndReviveBringsItBack()
        {
            Level();
            // This enemy is off the shot line at z 5; the hostage's part at height 1 is the only
            // thing on it.
            Enemy(new Vector3(10, 0, 5));
            var go = Obj("Hostage", Group(gc.HostageGroupRoot), new Vector3(10, 0, 0));
            Part(go, "Untagged", new Vector3(10, 1, 0), Layer("Hostage"));
            var hostage = go.AddComponent<HostageController>();
            Play();
            // A Revive while alive must not rewind: time stays past 1 s.
            gc.Revive();
            Assert.True(director.time > 1);

            Fire();
            Assert.True(hostage.death);
            Assert.Equal(PlayState.Paused, director.state);
            // Unlike the hero's death, a hostage hit opens the failure dialog without a
            // FailureDely wait.
            Assert.Equal(1, Dialogs<FailureDialogController>());
            Assert.True(QuestManager.Instance.LevelWithDie);
            gc.Failure();
            Assert.Equal(1, Dialogs<FailureDialogController>());

            gc.Revive();
            Assert.False(hostage.death);
            Assert.Equal(PlayState.Playing, director.state);
            NoException();
        }

        [Fact]
        public void Barrel_HurtsTheEnemiesInRange_WithTheQuestEvents()
        {
            CountQuests(Q.ShootBoomBucket, Q.BoomBucketKill, Q.KillEnemy);
            Level();
            // The barrel at height 1 is on the shot line; its HitMask lets its blast reach enemies
            // and hostages.
            var barrel = Target<BoomBucketController>(gc.BoomGroupRoot, new Vector3(10, 1, 0), "Boom");
            barrel.HitMask = LayerMask.GetMask("Enemy", "Hostage");
            // Both enemies are off the shot line, at z 5 and z 15: only the blast can reach them,
            // and only the nearer one dies.
            var near = Enemy(new Vector3(10, 0, 5));
            var far = Enemy(new Vector3(10, 0, 15));
            Play();
            Fire();
            Assert.True(barrel.isUsed);
            Assert.True(near.death);
            Assert.False(far.death);
            // One count each for ShootBoomBucket, BoomBucketKill and KillEnemy.
            Assert.Equal(new[] { 1, 1, 1 }, QuestCounts);
            Engine.RunSeconds(barrel.DestoryDely + 0.1f);
            Assert.False(barrel.gameObject.activeSelf);
            NoException();
        }

        [Fact]
        public void EachShot_SpawnsTheWeaponsBullets_AndCostsOneRound_UntilTheClipIsEmpty()
        {
            Level();
            // The enemy is off the shot line, so shots hit nothing and the bullet count follows
            // only the gun.
            Enemy(new Vector3(10, 0, 5));
            Play();
            int Shot()
            {
                // Bullets spawned by one Fire(), counted after 0.3 s so a burst's later bullets
                // are included.
                int before = Bullets;
                Fire();
                Engine.RunSeconds(0.3f);
                return Bullets - before;
            }
            void Take(string weaponID)
            {
                // Changing the gun and reloading fills its clip before counting.
                player.ChangeWeapon(weaponID);
                player.ReloadAction();
                Engine.Frame();
            }
            Assert.Equal(1, Shot());
            Take("4");
            Assert.Equal(5, Shot());
            Take("3");
            // Gun 3 spawns 3 per shot for six shots, then none once its clip is empty.
            Assert.Equal(new[] { 3, 3, 3, 3, 3, 3, 0 }, Enumerable.Range(0, 7).Select(_ => Shot()));
            // 1 + 1 + 6 shots that fired; the seventh, from an empty clip, is not counted.
            Assert.Equal(8, player.fireCount);
            // The hero goes (a scene change) while the rest of a burst is due: it is not fired.
            Take("3");
            Fire();
            int left = Bullets;
            UnityEngine.Object.Destroy(player.gameObject);
            Engine.RunSeconds(0.3f);
            // No bullet of the unfinished burst appears once the hero is destroyed.
            Assert.Equal(left, Bullets);
            NoException();
        }

        [Fact]
        public void EveryGamepageClickTimesShots_ShowTheFeed()
        {
            var ads = ConfigManager.Instance.BaseConfig["original_ad_control"]["value"];
            // Set in the loaded base config before Level(), so the scene is built with these
            // values.
            ads["gamepage_click_show"] = 1;
            ads["gamepage_click_times"] = 2;
            Level();
            Enemy(new Vector3(10, 0, 5));
            Play();
            // The save's shots 2 and 4 are multiples of gamepage_click_times: the feed shows at each.
            for (int i = 0; i < 4; i++) Fire();
            Assert.Equal(2, StandIn.Sdk.Calls.Count(c => c == "Native.showAd(original_gamepage_click)"));
        }

        [Fact]
        public void AimLineAndBullets_ReflectOffReflectors()
        {
            Level();
            Enemy(new Vector3(10, 0, 5));
            // A box 1 wide centred at x 5 puts its front face at x 4.5 on the aim line.
            var mirror = new GameObject("Mirror") { layer = Layer("Reflector") };
            mirror.transform.position = new Vector3(5, 1, 0);
            mirror.AddComponent<BoxCollider>().size = new Vector3(1, 4, 4);
            Play();
            var line = GameObject.Find("AimingLine").GetComponent<LineRenderer>();
            // Three points: the start, the hit on the mirror face at 4.5, and an end traced back
            // along -X by the ray length left after 4.5. With a RayCastDistance of 20, for
            // example, the end is at 4.5 - 15.5 = -11.
            Assert.Equal(3, line.positionCount);
            Assert.Equal(new Vector3(4.5f, 1, 0), line.GetPosition(1));
            Assert.Equal(new Vector3(4.5f - (player.RayCastDistance - 4.5f), 1, 0), line.GetPosition(2));

            void Bends(BasicBulletController bullet)
            {
                Assert.True(bullet.velocity.x > 0);
                float x = 0;
                // Records the bullet's x on every frame it still moves toward +X, and stops at the
                // first frame its x velocity is negative, within 120 frames.
                Assert.True(Engine.RunUntil(() => { if (bullet.velocity.x > 0) x = bullet.transform.position.x; return bullet.velocity.x < 0; }, 120));
                // The frame that reflects it does not also carry it on toward the mirror.
                Assert.Equal(x, bullet.transform.position.x);
            }
            Fire();
            Bends(gc.EffectContainer.GetComponentInChildren<PlayerBulletController>());
            // This bullet is made on its own at x 2, between the hero and the mirror, and shot
            // along +X.
            var enemyBullet = Placeholders.Create<EnemyBulletController>("EnemyBullet");
            enemyBullet.VelCheckMask = LayerMask.GetMask("Reflector");
            enemyBullet.transform.position = new Vector3(2, 1, 0);
            enemyBullet.Fire(Vector3.right, 1, gc);
            Bends(enemyBullet);
            NoException();
        }

        [Fact]
        public void RewardBalloonShot_InALevel_IsCollected_EndsTheAction_AndJoinsTheSuccessReward()
        {
            Level();
            // The balloon sits at height 1 on the shot line, in group G of RewardBalloonGroupRoot.
            var balloon = Target<RewardBalloonController>(Group(gc.RewardBalloonGroupRoot), new Vector3(10, 1, 0), "RewardBalloon");
            balloon.Count = 50;
            Play();
            Assert.Equal(0.5f, Time.timeScale);
            Fire();
            Assert.True(balloon.isCollected);
            Assert.False(balloon.FlyingPart.activeSelf);
            // Collecting the balloon ends the action, so time runs at 1 again.
            Assert.Equal(1f, Time.timeScale);
            // Level 1 rewards 100; the balloon's 50 joins it, shown and paid by the success dialog.
            Assert.True(Engine.RunUntil(() => director.time == 0, 600));
            Engine.RunSeconds(gc.SuccessUIDely + 1.2f);
            Assert.Equal("+150", UnityEngine.Object.FindObjectOfType<SuccessDialogController>().MoneyRewardCount.text);
            Assert.Equal(150, InventoryManager.Instance.Money);
            NoException();
        }
    }
}
