using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts from a fresh stand-in engine, empty save folder and no game singletons, as a new start would.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected readonly string DataDir;

        protected TestBase()
        {
            Engine.Reset();
            ResetSingletons();
            // The test thread is the main thread: game code it calls resumes its awaits on the player loop.
            System.Threading.SynchronizationContext.SetSynchronizationContext(Engine.Context);
            DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Application.SetPersistentDataPath(DataDir);
            Debug.Quiet = Environment.GetEnvironmentVariable("TEST_LOG") == null;
            Debug.Lines.Clear();
            Time.timeScale = 1f;
            StandIn.Sdk.Reset();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        /// <summary>Forgets every static instance of the game's own classes (its singletons), as a restart does.</summary>
        protected static void ResetSingletons()
        {
            // Actions queued for the main thread die with the process too.
            ((System.Collections.IList)typeof(Loom).GetField("_queued", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // SDKUtils' ad state (banner and feed keys, pacing times, the day's clicks) starts afresh.
            foreach (var (name, value) in new (string, object)[] { ("_bannerKey", null), ("_feedKeys", new System.Collections.Generic.Dictionary<string, string>()),
                ("_lastInteractionTime", float.NegativeInfinity), ("_lastBackhomeTime", float.NegativeInfinity), ("feedClickTime", ""), ("residueClickNum", 0) })
                typeof(GARRIVAN.SDKUtils).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
            foreach (var type in typeof(Main).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if (f.FieldType == type || (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == type.Assembly))
                        f.SetValue(null, null);
                }
            }
        }

        /// <summary>The boot scene's objects, as the start creates them; a level scene holds its (idle) GameController,
        /// whose Awake makes the AudioManager.</summary>
        protected static Main StartBoot()
        {
            UnityEngine.SceneManagement.SceneManager.Populate = scene =>
            {
                if (scene.name.StartsWith("Level")) Placeholders.Create<GameController>("GameController").enabled = false;
            };
            var canvas = Placeholders.Create<GloablCanvasController>("GloablCanvas");
            var main = Placeholders.Create<Main>("Main");
            main.GloablCanvas = canvas.GetComponent<Canvas>();
            return main;
        }

        /// <summary>A second start of the game on the same device: engine and singletons anew, the save kept.</summary>
        protected static void Restart()
        {
            Engine.Reset();
            ResetSingletons();
            Debug.Lines.Clear();
        }

        /// <summary>Runs the player loop until the task ends (or fails the test after maxFrames).</summary>
        protected static T Await<T>(Task<T> task, int maxFrames = 3000)
        {
            Assert.True(Engine.RunUntil(() => task.IsCompleted, maxFrames), "task did not finish");
            return task.Result;
        }

        protected static void Await(Task task, int maxFrames = 3000)
        {
            Assert.True(Engine.RunUntil(() => task.IsCompleted, maxFrames), "task did not finish");
            task.GetAwaiter().GetResult();
        }

        /// <summary>What the SDK login hands the game: the server conf into ClassifyConfManager and GameConst.</summary>
        protected static void ApplyServerConf()
        {
            ElreRel.ClassifyConfManager.Instance.InitConf(StandIn.Sdk.Conf.ToString());
            ConfigManager.Instance.InitGARRIVANConfig();
        }

        /// <summary>The server conf, then what Main._loadConfig does before the first scene: manifest, config
        /// bundle, save, every manager's Init.</summary>
        protected static void LoadGameData()
        {
            ApplyServerConf();
            DownloadManager.Instance.Init();
            Assert.True(Await(AssetBundlesManager.Instance.LoadABManifest()));
            Await(ConfigManager.Instance.initGameConfig());
            StorageManager.Instance.GetStorage();
            GameLevelManager.Instance.Init();
            SettingsManager.Instance.Init();
            InventoryManager.Instance.Init();
            QuestManager.Instance.Init();
            LoginRewardManager.Instance.Init();
            MonopolyManager.Instance.Init();
            EndlessLevelManager.Instance.Init();
        }
    }
}
