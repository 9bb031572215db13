/*
 * Keeps the player's save, a Storage object held as JSON in PlayerPrefs under "UserData".
 * GetStorage must run first: it loads and patches the save, or builds a new one with starting
 * values, and pushes some values into SDKUtils and its own counters. SyncData later gathers fresh
 * snapshots from the level, settings, inventory, quest, login reward, monopoly and endless
 * managers plus those counters, and writes the whole object back.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using GARRIVAN;

public class StorageManager
{
    private static StorageManager _instance;

    public static StorageManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StorageManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// 存档
    /// </summary>
    private Storage _storage;
    /// <summary>
    /// Null until GetStorage has run.
    /// </summary>
    public Storage storage { get { return _storage; } }

    /// <summary>
    /// The restart and fire counters live here between saves and reach the storage only when
    /// SyncData runs.
    /// </summary>
    private int _restartGameTimes;
    private int _fireCount;
    /// <summary>
    /// 保存存档
    /// </summary>
    /// <returns></returns>
    public bool SyncData(bool saveImmedia = false)
    {
        // Returns false without saving when no save has been loaded, and also when a manager's
        // sync or the serialisation throws, logging the exception. On success the string is set in
        // PlayerPrefs, but PlayerPrefs.Save runs only when saveImmedia is true.
        try
        {
            if (_storage == null)
            {
                return false;
            }

            _storage.LevelInfo = GameLevelManager.Instance.SyncLevelInfo();
            _storage.SettingsInfo = SettingsManager.Instance.SyncSettingsInfo();
            _storage.InventoryInfo = InventoryManager.Instance.SyncInventoryInfo();
            _storage.QuestInfo = QuestManager.Instance.SyncQuestInfos();
            _storage.LoginRewardTimeStamp = LoginRewardManager.Instance.SyncLoginRewardInfo();
            _storage.MonopolyInfo = MonopolyManager.Instance.SyncMonopolyInfo();
            _storage.EndlessInfo = EndlessLevelManager.Instance.SyncEndlessInfo();
            _storage.SaveInfo = SyncSaveInfo();
            _storage.restartGame = _restartGameTimes;
            _storage.fireCount = _fireCount;
            JObject data = JObject.FromObject(_storage);
            _saveStorage(data, saveImmedia);
            Debug.Log("Storage Save!");
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }

    }

    /// <summary>
    /// Copies the SDK click state; _initData copies it back on load.
    /// </summary>
    public SaveInfo SyncSaveInfo()
    {
        var result = new SaveInfo();
        result.FeedClickTime = SDKUtils.feedClickTime;
        result.ResidueClickNum = SDKUtils.residueClickNum;
        return result;
    }
    /// <summary>
    /// 初始化存档数据
    /// </summary>
    /// <param name="data"></param>
    private void _initData(Storage data, int version)
    {
        // A loaded save is patched in place: missing weapon or avatar lists become just item "1"
        // equipped, missing skin tables get skin 0 for each owned weapon, and an empty
        // RealWeaponID becomes "1".
        if (data != null)
        {
            _storage = data;

            //for version 0.0.2
            if (_storage.InventoryInfo.WeaponIDs == null || _storage.InventoryInfo.WeaponIDs.Length == 0)
            {
                _storage.InventoryInfo.WeaponIDs = new string[] { "1" };
                _storage.InventoryInfo.CurrentWeapon = "1";
            }
            //for version 0.0.10
            if (_storage.InventoryInfo.AvatarIDs == null || _storage.InventoryInfo.AvatarIDs.Length == 0)
            {
                _storage.InventoryInfo.AvatarIDs = new string[] { "1" };
                _storage.InventoryInfo.CurrentAvatar = "1";
            }
            //for version 0.0.13
            if (_storage.InventoryInfo.WeaponSkinIndexDic == null || _storage.InventoryInfo.WeaponSkinIndexDic.Count <= 0)
            {
                _storage.InventoryInfo.WeaponSkinIndexDic = new Dictionary<string, List<int>>();
                _storage.InventoryInfo.CurrentWeaponSkinIndexDic = new Dictionary<string, int>();
                // Runs after the weapon patch above, so WeaponIDs is not null here; a repeated
                // weapon id would make Add throw.
                for (int i = 0, iLen = _storage.InventoryInfo.WeaponIDs.Length; i < iLen; i++)
                {
                    _storage.InventoryInfo.WeaponSkinIndexDic.Add(_storage.InventoryInfo.WeaponIDs[i], new List<int> { 0 });
                    _storage.InventoryInfo.CurrentWeaponSkinIndexDic.Add(_storage.InventoryInfo.WeaponIDs[i], 0);
                }
            }
            if (string.IsNullOrEmpty(_storage.InventoryInfo.RealWeaponID))
            {
                _storage.InventoryInfo.RealWeaponID = "1";
            }
            // A null click time keeps SDKUtils' current value, while ResidueClickNum is copied
            // either way.
            if(_storage.SaveInfo.FeedClickTime != null)
            {
                SDKUtils.feedClickTime = _storage.SaveInfo.FeedClickTime;
            }
            SDKUtils.residueClickNum = _storage.SaveInfo.ResidueClickNum;
            _restartGameTimes = _storage.restartGame;
            _fireCount = _storage.fireCount;
        }
        else
        {
            // A new save starts at chapter 1, level 1, with weapon and avatar "1" owned and
            // equipped, skin 0 for that weapon, three monopoly rolls and both counters at zero.
            _storage = new Storage();
            _storage.LevelInfo.Chapter = 1;
            _storage.LevelInfo.Level = 1;
            _storage.LevelInfo.SmallLevel = 0;
            _storage.LevelInfo.TotalLevel = 0;
            _storage.LevelInfo.FakeLevelID = 1;
            _storage.SettingsInfo.Settings = -1;
            _storage.InventoryInfo.Money = 0;
            _storage.InventoryInfo.Diamond = 0;
            _storage.InventoryInfo.WeaponIDs = new string[] { "1" };
            _storage.InventoryInfo.CurrentWeapon = "1";
            _storage.InventoryInfo.RealWeaponID = "1";
            _storage.InventoryInfo.AvatarIDs = new string[] { "1" };
            _storage.InventoryInfo.CurrentAvatar = "1";
            //version 0.0.13
            _storage.InventoryInfo.WeaponSkinIndexDic = new Dictionary<string, List<int>>();
            _storage.InventoryInfo.WeaponSkinIndexDic.Add("1", new List<int> { 0 });
            _storage.InventoryInfo.CurrentWeaponSkinIndexDic = new Dictionary<string, int>();
            _storage.InventoryInfo.CurrentWeaponSkinIndexDic.Add("1", 0);
            _storage.MonopolyInfo.MonopolyTimes = 3;
            _storage.MonopolyInfo.AutoRoll = true;
            _storage.MonopolyInfo.CurrentPosition = 0;
            _storage.MonopolyInfo.PassFinalTimes = 0;
            _storage.MonopolyInfo.FirstForce = true;
            _storage.SaveInfo.FeedClickTime = "";
            _storage.restartGame = 0;
            _storage.fireCount = 0;
        }
    }

    /// <summary>
    /// 保存存档到本地
    /// </summary>
    /// <param name="data"></param>
    /// <param name="save"></param>
    private void _saveStorage(JObject data, bool save)
    {
        // The whole save is one JSON string under this key, the same key GetStorage reads.
        PlayerPrefs.SetString("UserData", JsonConvert.SerializeObject(data));
        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// 读取本地存档
    /// </summary>
    /// <returns></returns>
    public void GetStorage()
    {
        // With a null default, a missing key gives null, which makes _initData create a fresh
        // save.
        string json = PlayerPrefs.GetString("UserData",null);
        Storage storage = null;
        if (json != null)
        {
            storage = JsonConvert.DeserializeObject<Storage>(json);
        }
        _initData(storage,1);
    }

    public void setRestartGameTimes(int times)
    {
        _restartGameTimes = times;
    }

    public int getRestartGameTimes()
    {
        return _restartGameTimes;
    }

    /// <summary>
    /// Like the restart counter, changes here stay in memory until the next SyncData.
    /// </summary>
    public int fireCount{
        get { return _fireCount; }
        set{ _fireCount = value; }
    }
}
