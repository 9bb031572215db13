/*
 * Tracks the player's chapter, level and sub-level progress and loads the matching scenes. Init
 * copies progress from StorageManager and looks up the chapter config in ConfigManager under
 * "Chapter" plus the number. When that key is missing, it builds a "fake" chapter holding one
 * random non-boss level, so the level config must be loaded before Init. LevelUp advances the
 * level, or swaps in another random level in a fake chapter, rolls over to the next chapter after
 * the last level and saves through SyncData. The load methods fetch asset bundles before loading
 * scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLevelManager
{
    private static GameLevelManager _instance;
    private int _chapter;
    private int _level;
    private int _totalLevel;
    private int _smallLevel;
    /// <summary>
    /// Raised by 1 on every LevelUp, fake chapters included, and saved as FakeLevelID by
    /// SyncLevelInfo.
    /// </summary>
    private int _fakeLevelID;
    private int _registerTimestamp;
    public int registerTimestamp
    {
        get => _registerTimestamp;
        set => _registerTimestamp = value;
    }
    
    private bool _reportReopenLevel;
    private string _currentLevelAssetBundle;

    public int fakeLevelID => _fakeLevelID;

    private ChapterConfig _currentChapterConfig;
    private LevelConfig _currentLevelConfig;

    public string currentLevelAssetBundle
    {
        get => _currentLevelAssetBundle;
        set => _currentLevelAssetBundle = value;
    }

    public int chapter
    {
        get => _chapter;
        // Swaps the current chapter config, or builds a fake chapter when the key is missing, then
        // raises OnChapterChange. It does not touch _level or _currentLevelConfig.
        set
        {
            _chapter = value;
            if (ConfigManager.Instance.gameLevelConfig.ContainsKey("Chapter" + _chapter))
            {
                _currentChapterConfig = ConfigManager.Instance.gameLevelConfig["Chapter" + _chapter];
            }
            else
            {
                _currentChapterConfig = new ChapterConfig();
                var list = new List<LevelConfig>();
                list.Add(GetRandomFakeLevel());
                _currentChapterConfig.Level = list;
                _currentChapterConfig.ScenePrefab = "fake";
            }
            OnChapterChange?.Invoke(_chapter);
        }
    }

    public int level => _level;

    public int smallLevel
    {
        get => _smallLevel;
        // Assigning through this property saves at once. Init and LevelUp write the field directly
        // instead.
        set
        {
            _smallLevel = value;
            StorageManager.Instance.SyncData(false);
        }
    }

    public int totalLevel
    {
        get => _totalLevel;
        set
        {
            _totalLevel = value;
            StorageManager.Instance.SyncData(false);
        }
    }

    public LevelConfig currentLevelConfig => _currentLevelConfig;

    public ChapterConfig currentChapterConfig => _currentChapterConfig;

    private Action<int> OnChapterChange;
    private Action<int> OnLevelChange;
    
    public static GameLevelManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameLevelManager();
            }

            return _instance;
        }
    }

    public void LevelUp()
    {
        _fakeLevelID += 1;
        // A fake chapter's list holds one level, so indexing Level[_level - 1] below needs _level
        // to be 1.
        if (isFakeChapter())
        {
            _currentChapterConfig.Level.Clear();
            _currentChapterConfig.Level.Add(GetRandomFakeLevel());
        }
        else
        {
            _level += 1;
        }

        // Example: in a chapter with LevelCount 10, LevelUp from level 10 gives 11. That resets
        // the level to 1 and moves to the next chapter through the chapter property, which loads
        // its config or a fake one.
        if (_level > _currentChapterConfig.LevelCount)
        {
            _level = 1;
            chapter += 1;
        }

        _currentLevelConfig = _currentChapterConfig.Level[_level - 1];
        // The field is reset directly, and the single SyncData call saves the whole change.
        _smallLevel = 0;
        StorageManager.Instance.SyncData(false);
        OnLevelChange?.Invoke(_level);
    }
    
    
    public void ReportRopenLevel()
    {
        try
        {
            // The flag is set whenever a register timestamp is present, even when the day
            // difference is 0, so later calls return at once.
            if(_reportReopenLevel) return;
            //关卡再次打开天数
            if (_registerTimestamp > 0)
            {
                // _registerTimestamp is in Unix seconds. Both it and now are compared as local
                // calendar dates, so registering at 23:00 and reopening at 01:00 the next day
                // gives a difference of 1.
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var utcTime = dt.AddSeconds(_registerTimestamp);
                DateTime time = utcTime.ToLocalTime(); //注册时间
                //计算相差天数
                int levelOpenAgainDay = DateTime.Now.Date.Subtract(time.Date).Days;
                if (levelOpenAgainDay > 0)
                {
                    // The event carries the stored FakeLevelID, not the counter in memory.
                    var level = StorageManager.Instance.storage.LevelInfo.FakeLevelID;
                    AnalysisManager.Instance.TriggerCustomEvent("reopen_player_level", new Dictionary<string, string>
                    {
                        {"level",level+""},
                        {"day_diff",levelOpenAgainDay+""}
                    });
                }
                _reportReopenLevel = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void ReportFullScreenLevel()
    {
        try
        {
            var level = StorageManager.Instance.storage.LevelInfo.FakeLevelID;
            AnalysisManager.Instance.TriggerCustomEvent("fullscreen_ad_trigger",new Dictionary<string, string>{
                {"level",level+""}
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void Init()
    {
        Debug.Log("Storage:" + StorageManager.Instance.storage.LevelInfo.Chapter + ":" +
                  StorageManager.Instance.storage.LevelInfo.Level + ":" +
                  StorageManager.Instance.storage.LevelInfo.SmallLevel);
        _chapter = StorageManager.Instance.storage.LevelInfo.Chapter;
        _level = StorageManager.Instance.storage.LevelInfo.Level;
        _smallLevel = StorageManager.Instance.storage.LevelInfo.SmallLevel;
        _totalLevel = StorageManager.Instance.storage.LevelInfo.TotalLevel;
        _fakeLevelID = StorageManager.Instance.storage.LevelInfo.FakeLevelID;
        
        // A missing chapter key also sets _smallLevel to 0, which matches SyncLevelInfo saving 0
        // for fake chapters.
        if (!ConfigManager.Instance.gameLevelConfig.ContainsKey("Chapter" + _chapter))
        {
            _currentChapterConfig = new ChapterConfig();
            var list = new List<LevelConfig>();
            list.Add(GetRandomFakeLevel());
            _currentChapterConfig.Level = list;
            _currentChapterConfig.ScenePrefab = "fake";
            _smallLevel = 0;
        }
        else
        {
            _currentChapterConfig = ConfigManager.Instance.gameLevelConfig["Chapter" + _chapter];
        }

        // The stored Level is 1-based and must fall inside the chapter's Level list.
        _currentLevelConfig = _currentChapterConfig.Level[_level - 1];
    }


    public UserLevelInfo SyncLevelInfo()
    {
        UserLevelInfo info = new UserLevelInfo();
        info.Chapter = _chapter;
        info.Level = _level;
        if (isFakeChapter())
        {
            info.SmallLevel = 0;
        }
        else
        {
            info.SmallLevel = _smallLevel;
        }

        info.TotalLevel = _totalLevel;
        info.FakeLevelID = _fakeLevelID;
        return info;
    }

    public void LoadCurrentLevelScene(Action<AsyncOperation> onSceneLoadStart = null, Action<AsyncOperation> onSceneLoadComplete = null)
    {
        Debug.Log(string.Format("chapter: {0}, level: {1}", _chapter, _level));
        GloablCanvasController.Instance.SetLoadProgressBar(1);
        var sceneName = Instance.currentLevelConfig.LevelPrefab;
        var assetName = Instance.currentLevelConfig.AssetsBundle;

        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }
        // The scene step shared by every branch below. After the scene loads, it unloads the
        // previously recorded level bundle, records the new bundle name, starts the music and
        // hides the loading page, in that order.
        Action loadSceneAction = () =>
        {
            AsyncOperation scene = SceneManager.LoadSceneAsync(sceneName);
            scene.completed += asyncOperation =>
            {
                AssetBundlesManager.Instance.UnloadAB(Instance.currentLevelAssetBundle, true);
                Instance.currentLevelAssetBundle = assetName;
                AudioManager.Instance.PlayMusic("Music01", true, 1f);
                GloablCanvasController.Instance.HideLoadingPage();
                onSceneLoadComplete?.Invoke(scene);
            };
            onSceneLoadStart?.Invoke(scene);
            GARRIVAN.SDKUtils.ReportUserGuideAsync(ElreRel.UserGuideStep.EnterLevelScne);
        };
        
        // A level bundle is loaded first, then the shared resources bundle, then the scene. If
        // LoadAB returns null for the level bundle, only an error is logged and no scene loads. A
        // null for the resources bundle loads the scene at once.
        if (!string.IsNullOrEmpty(assetName))
        {
            var loadLevelBundle = AssetBundlesManager.Instance.LoadAB(assetName);
            if (loadLevelBundle != null)
            {
                loadLevelBundle.GetAwaiter().OnCompleted(() =>
                {
                    var loadResourcesBundle = AssetBundlesManager.Instance.LoadAB(ResourceManager.resourcesBundleName);
                    if (loadResourcesBundle != null)
                    {
                        loadResourcesBundle.GetAwaiter().OnCompleted(loadSceneAction);
                    }
                    else
                    {
                        loadSceneAction();
                    }
                    
                });
            }
            else
            {
                Debug.LogErrorFormat("Load bundle {0} error", assetName);
            }
        }
        else
        {
            loadSceneAction();
        }
    }

    public void LoadMonopolyScene(Action completed)
    {
        // The monopoly scene is loaded additively on top of the current scene. The endless scene
        // below replaces the current one.
        AssetBundlesManager.Instance.LoadAB("monopolyscene").GetAwaiter().OnCompleted(() =>
        {
            SceneManager.LoadSceneAsync("MonopolyScene",LoadSceneMode.Additive).completed+=asyncOperation =>
            {
                completed?.Invoke();
            };
        });
    }

    public void LoadEndlessScene(Action completed)
    {
        AssetBundlesManager.Instance.LoadAB("endlesslevel").GetAwaiter().OnCompleted(() =>
        {
            SceneManager.LoadSceneAsync("EndlessLevel").completed+=asyncOperation =>
            {
                completed?.Invoke();
            };
        });
    }

    public LevelConfig GetRandomFakeLevel()
    {
        Debug.Log("RandomLevel!");
        // Picks a random chapter from all configured chapters, then a random non-boss level from
        // it. The integer Random.Range excludes its upper bound, so both indices stay in range
        // when the lists are non-empty.
        var chapterList = ConfigManager.Instance.gameLevelConfig.Values.ToList();
        var levelList = chapterList[UnityEngine.Random.Range(0, chapterList.Count)].Level.Where(level =>
        {
            return level.IsBossLevel == false;
        }).ToList();
        return levelList[UnityEngine.Random.Range(0, levelList.Count)];
    }

    public bool isFakeChapter()
    {
        // A chapter counts as fake only when its ScenePrefab equals "fake" exactly.
        return !string.IsNullOrEmpty(_currentChapterConfig.ScenePrefab) &&
               _currentChapterConfig.ScenePrefab.Equals("fake");
    }
}
