using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BootTests : TestBase
    {
        /// <summary>
        /// FileServer.Dispose only closes its listener, so without this the override it set would
        /// send the next test's requests to a closed port.
        /// </summary>
        public override void Dispose()
        {
            UnityWebRequest.HostOverride = null;
            base.Dispose();
        }

        /// <summary>
        /// The boot counts as having reached the level once the line "_loadScene" has been logged.
        /// RunUntil gives up at the 3000 limit, and its false return fails the caller's Assert.True
        /// instead of hanging.
        /// </summary>
        bool BootToLevel() => Engine.RunUntil(() => Debug.Lines.Contains("_loadScene"), 3000);

        [Fact]
        public void BootLoadsFirstLevelAndASecondStartSeesTheSave()
        {
            StartBoot();
            Assert.True(BootToLevel());
            Assert.Equal("Level1", SceneManager.GetActiveScene().name);
            Assert.Equal(0f, GloablCanvasController.Instance.LoadingPage.alpha);
            Assert.NotNull(AudioManager.Instance);
            // The global canvas outlives the boot scene: the back key in the level opens the exit confirm.
            Input.Press("Escape");
            // Press makes Escape down for the next frame only, and the first frame of this run is
            // that frame; the rest of the time lets the dialog appear.
            Engine.RunSeconds(1.5f);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ExitConfirmDialogController>());
            // The restart counter reads 1 on the first boot and 2 after Restart and a second boot,
            // so it is kept in the save across starts.
            Assert.Equal(1, StorageManager.Instance.getRestartGameTimes());
            Application.SendFocus(false);

            Restart();
            StartBoot();
            Assert.True(BootToLevel());
            Assert.Equal(2, StorageManager.Instance.getRestartGameTimes());
        }

        [Fact]
        public void ShippedTablesAndResourcesLoad()
        {
            LoadGameData();
            var config = ConfigManager.Instance;
            Assert.Equal(2, config.gameLevelConfig.Count);
            Assert.True(config.weaponConfig.Count >= 4 && config.questInfoConfig.Count > 0 && config.monopolyConfig.RewardItems.Length >= 16);
            // Order matters here: LoadResource finds nothing until the resources bundle is loaded
            // and InitInstance has run, and a path the bundle lacks still gives null afterwards.
            Assert.Null(ResourceManager.Instance.LoadResource("Gun/Pistol.prefab"));
            Assert.NotNull(Await(AssetBundlesManager.Instance.LoadAB(ResourceManager.resourcesBundleName)));
            ResourceManager.Instance.InitInstance();
            Assert.Equal("Pistol", ResourceManager.Instance.LoadResource("Gun/Pistol.prefab").name);
            Assert.Null(ResourceManager.Instance.LoadResource("Gun/NoSuchGun.prefab"));
        }

        [Fact]
        public void NewSaveHasDefaultsAndAnOldSaveIsPatched()
        {
            StorageManager.Instance.GetStorage();
            var fresh = StorageManager.Instance.storage;
            Assert.Equal(new[] { "1" }, fresh.InventoryInfo.WeaponIDs);
            Assert.Equal(3, fresh.MonopolyInfo.MonopolyTimes);

            // An older save that has Money, WeaponIDs and restartGame but no AvatarIDs,
            // WeaponSkinIndexDic or RealWeaponID. After a restart, GetStorage keeps the present
            // values (Money 70, restart count 5) and fills in the missing ones.
            PlayerPrefs.SetString("UserData", "{\"LevelInfo\":{\"Chapter\":2,\"Level\":1,\"FakeLevelID\":4},\"InventoryInfo\":{\"Money\":70,\"WeaponIDs\":[\"4\"],\"CurrentWeapon\":\"4\"},\"restartGame\":5}");
            Restart();
            StorageManager.Instance.GetStorage();
            var old = StorageManager.Instance.storage;
            Assert.Equal(70, old.InventoryInfo.Money);
            Assert.Equal(new[] { "1" }, old.InventoryInfo.AvatarIDs);
            Assert.Equal(new List<int> { 0 }, old.InventoryInfo.WeaponSkinIndexDic["4"]);
            Assert.Equal("1", old.InventoryInfo.RealWeaponID);
            Assert.Equal(5, StorageManager.Instance.getRestartGameTimes());
        }

        [Fact]
        public void LevelUpCrossesTheChapterEndIntoAFakeChapter()
        {
            LoadGameData();
            var levels = GameLevelManager.Instance;
            // Worked numbers: three LevelUps reach chapter 2, level 1, LevelID 4. Three more cross
            // the chapter end into a fake chapter at fakeLevelID 7, which is not a boss level. One
            // more gives chapter 3, level 1, fakeLevelID 8, which a restart reads back.
            for (int i = 0; i < 3; i++) levels.LevelUp();
            Assert.Equal((2, 1, 4), (levels.chapter, levels.level, levels.currentLevelConfig.LevelID));
            for (int i = 0; i < 3; i++) levels.LevelUp();
            Assert.True(levels.isFakeChapter());
            Assert.Equal(7, levels.fakeLevelID);
            Assert.False(levels.currentLevelConfig.IsBossLevel);
            levels.LevelUp();
            Assert.Equal((3, 1, 8), (levels.chapter, levels.level, levels.fakeLevelID));
            Restart();
            LoadGameData();
            Assert.Equal(8, GameLevelManager.Instance.fakeLevelID);
        }

        [Fact]
        public void LoadingTheNextLevelSceneReleasesThePreviousLevelBundle()
        {
            StartBoot();
            Assert.True(BootToLevel());
            Func<string[]> loaded = () => AssetBundle.GetAllLoadedAssetBundles().Select(b => b.name).ToArray();
            Assert.Contains("chapter1", loaded());
            // Three LevelUps lead to LevelID 4, which the asserts below expect as scene Level4 in
            // bundle chapter2; switching chapters must unload chapter1.
            for (int i = 0; i < 3; i++) GameLevelManager.Instance.LevelUp();
            bool done = false;
            GameLevelManager.Instance.LoadCurrentLevelScene(null, op => done = true);
            Assert.True(Engine.RunUntil(() => done, 300));
            Assert.Equal("Level4", SceneManager.GetActiveScene().name);
            Assert.Equal("chapter2", GameLevelManager.Instance.currentLevelAssetBundle);
            Assert.DoesNotContain("chapter1", loaded());
            Assert.Contains("chapter2", loaded());
        }

        [Fact]
        public void CalculateDownloadListsChangedAndNewBundlesAndAChangedManifest()
        {
            DownloadManager.Instance.Init();
            var shipped = JsonConvert.DeserializeObject<Dictionary<string, AssetBundleUpgradeInfo>>(
                File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "bundle_intro.json")))[Application.version];
            // Compared with the shipped entry, config is unchanged, chapter1 has a new hash and
            // chapter9 is unknown locally, so only those two are listed. A different ManifestHash
            // adds the AssetBundles manifest, and no remote info gives null.
            var remote = new AssetBundleUpgradeInfo
            {
                ManifestHash = shipped.ManifestHash,
                OverlapDict = new Dictionary<string, AssetBundleInfo>
                {
                    { "config", shipped.OverlapDict["config"] },
                    { "chapter1", new AssetBundleInfo { Name = "chapter1", Hash = "changed" } },
                    { "chapter9", new AssetBundleInfo { Name = "chapter9", Hash = "new" } },
                }
            };
            Assert.Equal(new[] { "chapter1", "chapter9" }, Await(AssetBundlesManager.Instance.CalculateDownload(remote)).Keys.OrderBy(k => k));
            remote.ManifestHash = "other";
            Assert.Contains("AssetBundles", Await(AssetBundlesManager.Instance.CalculateDownload(remote)).Keys);
            Assert.Null(Await(AssetBundlesManager.Instance.CalculateDownload(null)));
        }

        [Fact]
        public void HotUpdateDownloadsTheChangedBundleAndLoadsIt()
        {
            // The upgrade list names a config bundle whose hash is the MD5 of this zip, so the
            // download checks out, and the added weapon 99 shows the new bundle was loaded.
            byte[] zip = ZipConfigWithWeapon("99");
            string hash = Md5(zip);
            var remoteList = new Dictionary<string, AssetBundleUpgradeInfo>
            {
                [Application.version] = new AssetBundleUpgradeInfo
                {
                    ManifestHash = "166cdaab51e00ec270ec84e3784f5d6a",
                    OverlapDict = new Dictionary<string, AssetBundleInfo>
                    {
                        { "config", new AssetBundleInfo { Name = "config", Hash = hash, Uri = "https://cdn.game.example/config.zip", Size = zip.Length } }
                    }
                }
            };
            // Keys are request paths, matched against Url.AbsolutePath, so the CDN URI in the list
            // is served here once HostOverride points the game's requests at this server.
            using var server = new FileServer(new Dictionary<string, byte[]>
            {
                ["/t/bundle_upgrade_list"] = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(remoteList)),
                ["/config.zip"] = zip,
            });
            StartBoot();
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<DownloadPanelController>() != null, 1000));
            var panel = UnityEngine.Object.FindObjectOfType<DownloadPanelController>();
            Engine.Frame();
            panel.ConfirmButton.onClick.Invoke();

            Assert.True(BootToLevel());
            Assert.True(ConfigManager.Instance.weaponConfig.ContainsKey("99"));
            // local_overlap.json records the downloaded bundle with its Uri changed to the copy
            // under DataDir/assetbundle.
            var local = JsonConvert.DeserializeObject<Dictionary<string, AssetBundleInfo>>(File.ReadAllText(Path.Combine(DataDir, "local_overlap.json")));
            Assert.Equal(Path.Combine(DataDir, "assetbundle", "config"), local["config"].Uri);

            // A hash that cannot be the zip's MD5 makes the download fail: it returns null, drops
            // the config entry and deletes the file recorded earlier.
            var bad = new AssetBundleInfo { Name = "config", Hash = "0000", Uri = "https://cdn.game.example/config.zip" };
            Assert.Null(Await(DownloadManager.Instance.DownloadAssetBundle(bad, null)));
            Assert.False(DownloadManager.Instance.localOverlapBundleInfo.ContainsKey("config"));
            Assert.False(File.Exists(local["config"].Uri));

            // A list the server refuses (HTTP 404, empty body) means no update.
            using (new FileServer(new Dictionary<string, byte[]>()))
                Assert.Null(Await(AssetBundlesManager.Instance.InitRemoteInfo()));
        }

        [Fact]
        public void BundlesLoadOnceAtATime_AndUnloadKeepsADependencyStillInUse()
        {
            // Bundles a -> c -> b, each a folder registered as DownloadManager records a downloaded one.
            string dir = Path.Combine(DataDir, "bundles");
            DownloadManager.Instance.Init();
            foreach (var name in new[] { "AssetBundles", "a", "b", "c" })
            {
                Directory.CreateDirectory(Path.Combine(dir, name));
                DownloadManager.Instance.localOverlapBundleInfo[name] = new AssetBundleInfo { Name = name, Uri = Path.Combine(dir, name) };
            }
            // Dependencies: a needs c, c needs b, and b needs nothing.
            File.WriteAllText(Path.Combine(dir, "AssetBundles", "AssetBundleManifest.json"), "{\"a\":[\"c\"],\"c\":[\"b\"],\"b\":[]}");
            var abs = AssetBundlesManager.Instance;
            Assert.True(Await(abs.LoadABManifest()));
            Func<string[]> loaded = () => AssetBundle.GetAllLoadedAssetBundles().Select(b => b.name).Where(n => n != "AssetBundles").ToArray();

            // Two loads of b before the first one ends get the same bundle.
            var first = abs.LoadAB("b");
            var second = abs.LoadAB("b");
            Assert.NotNull(Await(first));
            Assert.Same(Await(first), Await(second));
            abs.UnloadAB("b", true);

            // Loading a also loads its chain, c and b. After unloading a, only b is still listed,
            // and b goes only with its own UnloadAB.
            Assert.NotNull(Await(abs.LoadAB("a")));
            Assert.Equal(new[] { "a", "b", "c" }, loaded().OrderBy(n => n));
            abs.UnloadAB("a", true);
            Assert.Equal(new[] { "b" }, loaded());
            abs.UnloadAB("b", true);
            Assert.Empty(loaded());
        }

        /// <summary>
        /// Copies the shipped config bundle folder to DataDir/build-config, adds weapon id as a
        /// copy of weapon 1 in WeaponConfig.json and returns the zipped folder's bytes.
        /// </summary>
        byte[] ZipConfigWithWeapon(string id)
        {
            string dir = Path.Combine(DataDir, "build-config");
            Directory.CreateDirectory(dir);
            foreach (var f in Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "AssetBundles", "config")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            var weapons = JsonConvert.DeserializeObject<Dictionary<string, WeaponConfig>>(File.ReadAllText(Path.Combine(dir, "WeaponConfig.json")));
            weapons[id] = weapons["1"];
            File.WriteAllText(Path.Combine(dir, "WeaponConfig.json"), JsonConvert.SerializeObject(weapons));
            string zipPath = Path.Combine(DataDir, "config.zip");
            ZipFile.CreateFromDirectory(dir, zipPath);
            return File.ReadAllBytes(zipPath);
        }

        /// <summary>
        /// Lowercase hex, the form the test places in AssetBundleInfo.Hash.
        /// </summary>
        static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        /// <summary>A local HTTP server on 127.0.0.1 answering fixed paths; the game's hosts are pointed at it.</summary>
        sealed class FileServer : IDisposable
        {
            readonly HttpListener m_Listener = new HttpListener();

            public FileServer(Dictionary<string, byte[]> files)
            {
                // Each server takes a random port from 20000 to 59999, since Next excludes its
                // upper bound.
                int port = new System.Random().Next(20000, 60000);
                m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                m_Listener.Start();
                UnityWebRequest.HostOverride = "http://127.0.0.1:" + port;
                // Serves one request at a time on a background task until Close; GetContextAsync
                // then throws, which ends the loop.
                Task.Run(async () =>
                {
                    while (m_Listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = await m_Listener.GetContextAsync(); } catch (Exception) { return; }
                        bool found = files.TryGetValue(ctx.Request.Url.AbsolutePath, out var body);
                        // An unknown path gets 404 with an empty body; a known one gets 200 and
                        // its bytes.
                        ctx.Response.StatusCode = found ? 200 : 404;
                        if (found) await ctx.Response.OutputStream.WriteAsync(body);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => m_Listener.Close();
        }
    }
}
