/*
 * Holds the game's configuration tables as deserialized dictionaries. InitGARRIVANConfig parses
 * the base config JSON string from GameConst into a single JObject. initGameConfig awaits the
 * "config" asset bundle, reads each named TextAsset from it and replaces the matching dictionary
 * with the deserialized JSON, so callers must await it before reading the tables. _loadConfigTask
 * and _loadConfig form a separate coroutine path. It fetches a file by URL or from StreamingAssets
 * and retries after a delay while the response text is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARRIVAN;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ConfigManager
{
    private static ConfigManager _instance;

    public static ConfigManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ConfigManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Each property returns the current dictionary instance. initGameConfig assigns new instances,
    /// so a reference taken before loading keeps the empty initial dictionary.
    /// </summary>
    public Dictionary<string, ChapterConfig> gameLevelConfig => _gameLevelConfig;
    public Dictionary<string, WeaponConfig> weaponConfig => _weaponConfig;
    public Dictionary<string, AvatarConfig> avatarConfig => _avatarConfig;
    public Dictionary<string, string> avatarRewardConfig => _avatarRewardConfig;
    public Dictionary<string, int[]> weaponRandomConfig => _weaponRandomConfig;
    public Dictionary<string, ShopConfig> shopConfig => _shopConfig;
    public Dictionary<string, string[]> weaponShopConfig => _weaponShopConfig;
    public Dictionary<string, QuestConfig> questInfoConfig => _questInfoConfig;
    public MonopolyConfig monopolyConfig => _monopolyConfig;

    public JObject BaseConfig => _baseConfig;

    private Dictionary<string, ChapterConfig> _gameLevelConfig = new Dictionary<string, ChapterConfig>();
    private Dictionary<string, WeaponConfig> _weaponConfig = new Dictionary<string, WeaponConfig>();
    private Dictionary<string, AvatarConfig> _avatarConfig = new Dictionary<string, AvatarConfig>();
    private Dictionary<string, string> _avatarRewardConfig = new Dictionary<string, string>();
    private Dictionary<string, int[]> _weaponRandomConfig = new Dictionary<string, int[]>();
    private Dictionary<string, ShopConfig> _shopConfig = new Dictionary<string, ShopConfig>();
    private Dictionary<string, string[]> _weaponShopConfig = new Dictionary<string, string[]>();
    private Dictionary<string, QuestConfig> _questInfoConfig = new Dictionary<string, QuestConfig>();
    private MonopolyConfig _monopolyConfig;
    private AssetBundle _configBundle;

    
    /// <summary>
    /// Stays null until InitGARRIVANConfig runs with non-empty JSON. It is set back to null when
    /// the parsed JSON has no top-level keys.
    /// </summary>
    private JObject _baseConfig;

    public void InitGARRIVANConfig()
    {
        var str = GameConst.Instance.BaseConfigJson;
        _initBaseConfigComplete(str);
    }

    private void _initBaseConfigComplete(string json)
    {
        // Null or empty input leaves _baseConfig exactly as it was.
        if (string.IsNullOrEmpty(json)) 
        {
            return;
        }
        var tempConfig = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(json);
        _baseConfig = new JObject();
        //把所有有配置的最近一次的配置保存下来
        if (tempConfig.Count <= 0)
        {
            _baseConfig = null;
            return;
        }
        // Copies every top-level entry of the parsed object into _baseConfig under the same key.
        foreach (var tempKey in tempConfig.Keys)
        {
            if (_baseConfig[tempKey] == null)
            {
                _baseConfig.Add(tempKey, tempConfig[tempKey]);
            }
            else
            {
                _baseConfig[tempKey] = tempConfig[tempKey];
            }
        }
    }
    
    public async Task initGameConfig()
    {
        // When LoadAB returns null, only an error is logged. _configBundle then keeps its previous
        // value, and the loads below read from that.
        var config = AssetBundlesManager.Instance.LoadAB("config");
        if (config != null)
        {
            _configBundle = await config;
        }
        else
        {
            Debug.LogError("Load Config Bundle Error");
        }
        // The tables are filled one after another in this order. Each call replaces its whole
        // dictionary with the text of the asset of that name.
        _gameLevelConfigComplete(_loadBundleConfig("GameLevelConfig"));
        _weaponConfigComplete(_loadBundleConfig("WeaponConfig"));
        _weaponRandomConfigComplete(_loadBundleConfig("WeaponRandomConfig"));
        _avatarConfigComplete(_loadBundleConfig("AvatarConfig"));
        _avatarRewardConfigComplete(_loadBundleConfig("AvatarRewardConfig"));
        _shopConfigComplete(_loadBundleConfig("ItemShopConfig"));
        _weaponShopConfigComplete(_loadBundleConfig("WeaponShopConfig"));
        _questInfoConfigComplete(_loadBundleConfig("QuestConfig"));
        _monopolyConfigComplete(_loadBundleConfig("MonopolyConfig"));
    }

    private string _loadBundleConfig(string name)
    {
       // Reads the named TextAsset from the loaded bundle and returns its raw text.
       return _configBundle.LoadAsset<TextAsset>(name).text;
    }
    
    private void _gameLevelConfigComplete(string json)
    {
        _gameLevelConfig = JsonConvert.DeserializeObject<Dictionary<string, ChapterConfig>>(json);
    }

    private void _weaponConfigComplete(string json)
    {
        _weaponConfig = JsonConvert.DeserializeObject<Dictionary<string, WeaponConfig>>(json);
    }

    private void _avatarConfigComplete(string json)
    {
        _avatarConfig = JsonConvert.DeserializeObject<Dictionary<string, AvatarConfig>>(json);
    }

    private void _avatarRewardConfigComplete(string json)
    {
        _avatarRewardConfig = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
    }

    private void _weaponRandomConfigComplete(string json)
    {
        _weaponRandomConfig = JsonConvert.DeserializeObject<Dictionary<string, int[]>>(json);
    }

    private void _shopConfigComplete(string json)
    {
        _shopConfig = JsonConvert.DeserializeObject<Dictionary<string, ShopConfig>>(json);
    }

    private void _weaponShopConfigComplete(string json)
    {
        _weaponShopConfig = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(json);
    }

    private void _questInfoConfigComplete(string json)
    {
        _questInfoConfig = JsonConvert.DeserializeObject<Dictionary<string, QuestConfig>>(json);
    }

    private void _monopolyConfigComplete(string json)
    {
        _monopolyConfig = JsonConvert.DeserializeObject<MonopolyConfig>(json);
    }

    /// <summary>
    /// Wraps the coroutine in a Task&lt;bool&gt; that completes with true once non-empty text has
    /// been received and passed to action. The lambda given to _loadConfig is never null, so the
    /// completion handler is always attached on this path.
    /// </summary>
    private Task<bool> _loadConfigTask(string nameUrl, Action<string> action = null)
    {
        var taskCompletionSource = new TaskCompletionSource<bool>();
        Task<bool> task = taskCompletionSource.Task;
        Action<bool> callback = taskCompletionSource.SetResult;
        Loom.Current.StartCoroutine(_loadConfig(nameUrl, json =>
        {
            action?.Invoke(json);
        }, callback));
        return task;
    }
    
    private IEnumerator _loadConfig(string nameUrl, Action<string> action = null, Action<bool> callback = null)
    {
        var url = nameUrl;
        // Anything that does not start with "http" is treated as relative to StreamingAssets, e.g.
        // "a.json" becomes streamingAssetsPath combined with "a.json".
        if (!nameUrl.StartsWith("http"))
        {
            url = Path.Combine(Application.streamingAssetsPath, nameUrl);
        }

        var www = UnityWebRequest.Get(url);
        var async = www.SendWebRequest();
        // The completion handler, and with it the retry and the callback, is attached only when an
        // action is supplied.
        if (action != null)
        {
            async.completed += asyncOperation =>
            {
                // Empty text counts as a miss. After a delay of 1, a new coroutine is started with
                // the same arguments, repeating until text arrives, and the task from
                // _loadConfigTask stays pending meanwhile.
                if (www.downloadHandler.text.Length > 0)
                {
                    action.Invoke(www.downloadHandler.text);
                    callback.Invoke(true);
                }
                else
                {
                    Loom.QueueOnMainThreadWithDely((() =>
                    {
                        Debug.LogError("重新加载" + nameUrl);
                        Loom.Current.StartCoroutine(_loadConfig(nameUrl, action, callback));
                    }), 1);
                }
            };
        }

        // Yielding the operation makes the coroutine wait for the request. The result itself is
        // handled in the completed handler above.
        yield return async;
    }
}
