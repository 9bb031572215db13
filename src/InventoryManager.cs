/*
 * Holds the player's money, diamonds, owned weapons, avatars and weapon skins, and the current
 * choice of each, in one lazily created instance. Init copies the stored InventoryInfo into the
 * fields, and SyncInventoryInfo builds a new InventoryInfo from them, so Init must run before any
 * change and Sync after changes so they can be saved. Each change method updates the fields, may
 * dispatch a QuestManager event, and then raises the matching C# event for listeners. Trial
 * weapons are equipped without being owned, and realWeaponID remembers the owned weapon that
 * RevertWeapon goes back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryManager
{
    private static InventoryManager _instance;
    /// <summary>
    /// Created on first access with no locking; the new instance stays empty until Init is called.
    /// </summary>
    public static InventoryManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new InventoryManager();
            }
            return _instance;
        }
    }

    private long money;
    public long Money { get { return money; } }
    private long diamond;
    public long Diamond { get { return diamond; } }
    private List<string> weapons = new List<string>();
    public List<string> Weapons { get { return weapons; } }
    private string currentWeapon;
    public string CurrentWeapon { get { return currentWeapon; } }
    private List<string> avatars = new List<string>();
    public List<string> Avatars { get { return avatars; } }
    private string currentAvatar;
    public string CurrentAvatar { get { return currentAvatar; } }
    /// <summary>
    /// Maps each weapon ID to the skin indexes owned for it; AddWeapon and TrialWeapon add index 0
    /// for their weapon.
    /// </summary>
    private Dictionary<string, List<int>> weaponSkins = new Dictionary<string, List<int>>();
    public Dictionary<string, List<int>> WeaponSkins { get { return weaponSkins; } }
    /// <summary>
    /// Maps each weapon ID to the skin index currently equipped on it.
    /// </summary>
    private Dictionary<string, int> currentWeaponSkin = new Dictionary<string, int>();
    public Dictionary<string, int> CurrentWeaponSkin { get { return currentWeaponSkin; } }

    /// <summary>
    /// CheckReward sets this to 1 so that the level-based avatar grant runs at most once; any value
    /// of 1 or more skips the grant.
    /// </summary>
    public int checkReward;

    /// <summary>
    /// Last owned weapon that was equipped before a trial started; RevertWeapon also uses the ID
    /// "1" as its fallback.
    /// </summary>
    private string realWeaponID = "1";
    public string RealWeaponID {get { return realWeaponID; }}
    
    
    /// <summary>
    /// The float is the tween value given to ChangeMoney, so listeners can decide how to animate
    /// the change.
    /// </summary>
    public event Action<float> MoneyChanged;
    public event Action<float> DiamondChanged;
    public event Action WeaponInventoryChanged;
    public event Action CurrentWeaponChanged;
    public event Action AvatarInventoryChanged;
    public event Action CurrentAvatarChanged;
    public event Action WeaponSkinInventoryChanged;
    public event Action CurrentWeaponSkinChanged;
    
    public void Init()
    {
        // The lists are appended to, while the two skin dictionaries are taken by reference, so
        // later edits here also change the objects held in StorageManager's storage.
        money = StorageManager.Instance.storage.InventoryInfo.Money;
        diamond = StorageManager.Instance.storage.InventoryInfo.Diamond;
        weapons.AddRange(StorageManager.Instance.storage.InventoryInfo.WeaponIDs);
        currentWeapon = StorageManager.Instance.storage.InventoryInfo.CurrentWeapon;
        realWeaponID = StorageManager.Instance.storage.InventoryInfo.RealWeaponID;
        avatars.AddRange(StorageManager.Instance.storage.InventoryInfo.AvatarIDs);
        currentAvatar = StorageManager.Instance.storage.InventoryInfo.CurrentAvatar;
        weaponSkins = StorageManager.Instance.storage.InventoryInfo.WeaponSkinIndexDic;
        currentWeaponSkin = StorageManager.Instance.storage.InventoryInfo.CurrentWeaponSkinIndexDic;
        checkReward = StorageManager.Instance.storage.InventoryInfo.CheckReward;
    }

    public InventoryInfo SyncInventoryInfo()
    {
        // The weapon and avatar lists are copied into new arrays, but the skin dictionaries are
        // passed as the same instances this manager keeps editing.
        return new InventoryInfo
        {
            Money = money,
            Diamond = diamond,
            WeaponIDs = weapons.ToArray(),
            CurrentWeapon = currentWeapon,
            RealWeaponID = realWeaponID,
            AvatarIDs = avatars.ToArray(),
            CurrentAvatar = currentAvatar,
            WeaponSkinIndexDic = weaponSkins,
            CurrentWeaponSkinIndexDic = currentWeaponSkin,
            CheckReward = checkReward
        };
    }

    public void ChangeMoney(long deltaMoney, float tween = 0)
    {
        // The delta may be negative for spending; no floor is applied.
        money += deltaMoney;
        // The quest event receives the delta narrowed to int.
        QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.GetMoney, (int)deltaMoney);
        MoneyChanged?.Invoke(tween);
    }
    
    public void ChangeDiamond(long deltaDiamond, float tween = 0)
    {
        diamond += deltaDiamond;
        DiamondChanged?.Invoke(tween);
    }

    public void AddWeapon(string weaponID)
    {
        if (!weapons.Contains(weaponID))
        {
            weapons.Add(weaponID);
            // A new weapon always owns skin 0 and equips it if no skin is chosen yet, so later
            // skin lookups by this weapon ID find an entry.
            if (weaponSkins.ContainsKey(weaponID))
            {
                if (!weaponSkins[weaponID].Contains(0))
                {
                    weaponSkins[weaponID].Add(0);
                }
            }
            else
            {
                weaponSkins.Add(weaponID, new List<int> { 0 });
            }

            if (!currentWeaponSkin.ContainsKey(weaponID))
            {
                currentWeaponSkin.Add(weaponID, 0);
            }
            // The quest and inventory events fire only for a weapon that was not owned before; a
            // duplicate only logs.
            QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.GetNewWeapon, 1);
            WeaponInventoryChanged?.Invoke();
        }
        else
        {
            Debug.Log($"已经拥有武器: {weaponID}");
        }
    }

    public void ChangeWeapon(string weaponID)
    {
        if (weapons.Contains(weaponID))
        {
            currentWeapon = weaponID;
            CurrentWeaponChanged?.Invoke();
        }
        else
        {
            Debug.Log($"试图装备未拥有武器: {weaponID}");
        }
    }

    /// <summary>
    /// Grants a skin and equips it at once; the weapon itself does not need to be owned.
    /// </summary>
    public void AddWeaponSkin(string weaponID, int skinIndex)
    {
        if (weaponSkins.ContainsKey(weaponID))
        {
            if (!weaponSkins[weaponID].Contains(skinIndex))
            {
                weaponSkins[weaponID].Add(skinIndex);
                // The inventory event fires only when the index is new, but the equip below and
                // CurrentWeaponSkinChanged also happen for a duplicate.
                WeaponSkinInventoryChanged?.Invoke();
            }
        }
        else
        {
            weaponSkins.Add(weaponID, new List<int> { skinIndex });
            WeaponSkinInventoryChanged?.Invoke();
        }

        if (currentWeaponSkin.ContainsKey(weaponID))
        {
            currentWeaponSkin[weaponID] = skinIndex;
        }
        else
        {
            currentWeaponSkin.Add(weaponID, skinIndex);
        }
        CurrentWeaponSkinChanged?.Invoke();
    }

    public void ChangeWeaponSkin(string weaponID, int skinIndex)
    {
        // Only equips a skin that is already in weaponSkins; a missing weapon entry or a missing
        // index only logs.
        if (weaponSkins.ContainsKey(weaponID))
        {
            if (weaponSkins[weaponID].Contains(skinIndex))
            {
                if (currentWeaponSkin.ContainsKey(weaponID))
                {
                    currentWeaponSkin[weaponID] = skinIndex;
                }
                else
                {
                    currentWeaponSkin.Add(weaponID, skinIndex);
                }
                
                CurrentWeaponSkinChanged?.Invoke();
            }
            else
            {
                Debug.Log($"试图装备未拥有的武器皮肤: {weaponID}: {skinIndex}");
            }
        }
        else
        {
            Debug.Log($"试图装备未拥有的武器皮肤: {weaponID}: {skinIndex}");
        }
        
    }
    
    public void AddAvatar(string avatarID)
    {
        if (!avatars.Contains(avatarID))
        {
            avatars.Add(avatarID);
            AvatarInventoryChanged?.Invoke();
        }
        else
        {
            Debug.Log($"已经拥有皮肤: {avatarID}");
        }
    }

    public void ChangeAvatar(string avatarID)
    {
        if (avatars.Contains(avatarID))
        {
            // The quest event counts only real switches, while CurrentAvatarChanged also fires
            // when the same avatar is equipped again.
            if (!CurrentAvatar.Equals(avatarID))
            {
                QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.ChangeAvatar, 1);
            }
            currentAvatar = avatarID;
            CurrentAvatarChanged?.Invoke();
        }
        else
        {
            Debug.Log($"试图装备未拥有皮肤: {avatarID}");
        }
    }

    /// <summary>
    /// Grants, once only, every avatar whose config key, parsed as a level number, is below the
    /// current fakeLevelID; with fakeLevelID 5, keys "3" and "4" grant their avatars and key "5"
    /// does not.
    /// </summary>
    public void CheckReward()
    {
        if (checkReward >= 1)
        {
            return;
        }

        Debug.Log("CheckReward");
        // The flag is set before the loop, so the grant counts as done even when nothing is
        // unlocked.
        checkReward = 1;
        bool unlock = false;
        var rewardConfig = ConfigManager.Instance.avatarRewardConfig;
        foreach (var v in rewardConfig)
        {
            // int.Parse throws if a key is not a plain integer.
            if (int.Parse(v.Key) < GameLevelManager.Instance.fakeLevelID)
            {
                if(!Instance.avatars.Contains(v.Value))
                {
                    Instance.AddAvatar(v.Value);
                    unlock = true;
                }
            }
        }

        // One tip is shown however many avatars were granted.
        if (unlock)
        {
            GameUIController.Instance.ShowTips("获得了新的皮肤奖励!");
        }
    }

    
    /// <summary>
    /// Equips a weapon without adding it to the weapons list.
    /// </summary>
    public void TrialWeapon(string weaponID)
    {
        // Only an owned current weapon is saved, so trying several weapons in a row keeps the last
        // owned one in realWeaponID.
        if (weapons.Contains(currentWeapon))
        {
            realWeaponID = currentWeapon;
        }

        currentWeapon = weaponID;
        // The trial weapon gets skin 0 in weaponSkins and currentWeaponSkin so skin lookups work,
        // even though the weapons list does not include it.
        if (weaponSkins.ContainsKey(currentWeapon))
        {
            if (!weaponSkins[currentWeapon].Contains(0))
            {
                weaponSkins[currentWeapon].Add(0);
            }
        }
        else
        {
            weaponSkins.Add(currentWeapon, new List<int> { 0 });
        }

        if (!currentWeaponSkin.ContainsKey(currentWeapon))
        {
            currentWeaponSkin[currentWeapon] = 0;
        }
        CurrentWeaponChanged?.Invoke();
    }

    /// <summary>
    /// Does nothing while an owned weapon is equipped; otherwise it goes back to realWeaponID if
    /// that is still owned, else to "1".
    /// </summary>
    public void RevertWeapon()
    {
        if (!weapons.Contains(currentWeapon))
        {
            if (string.IsNullOrEmpty(realWeaponID) || !weapons.Contains(realWeaponID))
            {
                currentWeapon = "1";
            }
            else
            {
                currentWeapon = realWeaponID;
            }
            CurrentWeaponChanged?.Invoke();
        }
    }
}
