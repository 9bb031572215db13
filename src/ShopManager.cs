/*
 * Builds shop offers from level-keyed config tables and grants what is bought. ShopManager is
 * created lazily as one shared instance; both request methods return three ShopItem slots, filling
 * gaps through GetRandomWeaponItem, which picks a rarity by weight, prefers weapons the inventory
 * lacks and falls back to a money item. GetShopItemReward then applies a chosen item to
 * InventoryManager and shows a tip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ShopManager
{
    private static ShopManager _instance;

    public static ShopManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ShopManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// 购买道具后给予相应的奖励
    /// </summary>
    /// <param name="shopItem">商品项</param>
    /// <param name="costMoney">消费的金钱数量</param>
    public void GetShopItemReward(ShopItem shopItem, long costMoney = 0)
    {
        if (shopItem.type == ShopItemType.Money)
        {
            InventoryManager.Instance.ChangeMoney(shopItem.count, 0f);
            GameUIController.Instance.ShowTips($"恭喜获得金钱{shopItem.count}!");
        }
        else if (shopItem.type == ShopItemType.Weapon)
        {
            // A bought weapon is equipped at once; avatars below follow the same rule.
            InventoryManager.Instance.AddWeapon(shopItem.id);
            InventoryManager.Instance.ChangeWeapon(shopItem.id);
            GameUIController.Instance.ShowTips($"恭喜获得武器{ConfigManager.Instance.weaponConfig[shopItem.id].Name}!");
        }
        else if (shopItem.type == ShopItemType.Avatar)
        {
            InventoryManager.Instance.AddAvatar(shopItem.id);
            InventoryManager.Instance.ChangeAvatar(shopItem.id);
            GameUIController.Instance.ShowTips($"恭喜获得皮肤{ConfigManager.Instance.avatarConfig[shopItem.id].Name}!");
        }
        
        // Cost is deducted after the reward whatever the item type; the default cost of 0 charges
        // nothing.
        InventoryManager.Instance.ChangeMoney(-costMoney, 0f);
    }

    /// <summary>
    /// 获取商店道具
    /// </summary>
    public ShopItem[] RequestShopItems(int level)
    {
        // ShopItem is a struct, so result[i].field writes into the array slot directly. With no
        // config for the level, all three slots keep their defaults: Money type, null id and count
        // 0.
        var result = new ShopItem[3];
        if (ConfigManager.Instance.shopConfig.ContainsKey(level.ToString()))
        {
            var config = ConfigManager.Instance.shopConfig[level.ToString()];
            if (!string.IsNullOrEmpty(config.AvatarID))
            {
                result[0].id = config.AvatarID;
                result[0].type = ShopItemType.Avatar;
            }
            else if (!string.IsNullOrEmpty(config.WeaponID))
            {
                // An owned configured weapon is swapped for a random unowned weapon from the whole
                // weapon table; only when every weapon is owned does the configured one stay.
                if (InventoryManager.Instance.Weapons.Contains(config.WeaponID))
                {
                    List<string> dst = ConfigManager.Instance.weaponConfig.Where(x => !InventoryManager.Instance.Weapons.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
                    if (dst.Count > 0)
                    {
                        result[0].id = GeneralUtils.RandomOne(dst);
                    }
                    else
                    {
                        result[0].id = config.WeaponID;
                    }
                }
                else
                {
                    result[0].id = config.WeaponID;
                }
                result[0].type = ShopItemType.Weapon;
            }
            else
            {
                // Without an avatar or weapon in the config, the first slot is a random weapon, or
                // Money[2] as cash when none qualifies.
                result[0] = GetRandomWeaponItem(level, true, config.Money[2]);
            }

            result[1].count = config.Money[0];
            result[1].type = ShopItemType.Money;
            result[2].count = config.Money[1];
            result[2].type = ShopItemType.Money;
            List<ShopItem> list = new List<ShopItem>();
            list.AddRange(result);
            // Shuffles the three slots so the special item is not always first.
            result = GeneralUtils.RandomSort(list).ToArray();
        }
        return result;
    }

    public ShopItem[] RequestWeaponShopItems(int level)
    {
        var result = new ShopItem[3];
        // Configured weapons take the first slots and left_count counts the rest. Example: one
        // configured weapon leaves left_count 2, filling slots 3 - 2 = 1 and 3 - 1 = 2 with random
        // weapons, or 100 money when none qualifies.
        var left_count = 3;
        if (ConfigManager.Instance.weaponShopConfig.ContainsKey(level.ToString()))
        {
            var weaponArr = ConfigManager.Instance.weaponShopConfig[level.ToString()];
            left_count -= weaponArr.Length;
            for (int i = 0; i < weaponArr.Length; i++)
            {
                result[i].type = ShopItemType.Weapon;
                result[i].id = weaponArr[i];
            }
        }
        while (left_count > 0)
        {
            result[3 - left_count] = GetRandomWeaponItem(level, false, 100);
            left_count--;
        }
        return result;
    }

    private ShopItem GetRandomWeaponItem(int level, bool exceptOwn, long money)
    {
        var result = new ShopItem();
        // Walks down from the given level to the nearest level with a weight table; if no level
        // down to 1 has one, the result is money.
        for (int true_level = level; true_level > 0;true_level--)
        {
            if (ConfigManager.Instance.weaponRandomConfig.ContainsKey(true_level.ToString()))
            {
                var weaponRandomWeights = ConfigManager.Instance.weaponRandomConfig[true_level.ToString()];
                int rare = 1;
                var totalWeights = 0;
                for (int j = 0; j < weaponRandomWeights.Length; j++)
                {
                    totalWeights += weaponRandomWeights[j];
                }
                // Weight index j maps to rarity j + 1. Example: weights 60, 30, 10 and a roll of
                // 75 pass the first (75 - 60 = 15) and stop at the second, giving rarity 2. If
                // every weight is zero, rare stays 1.
                int rareRandom = UnityEngine.Random.Range(0, totalWeights);
                for (int j = 0; j < weaponRandomWeights.Length; j++)
                {
                    if (rareRandom < weaponRandomWeights[j])
                    {
                        rare = j + 1;
                        break;
                    }
                    rareRandom -= weaponRandomWeights[j];
                }
                var config = ConfigManager.Instance.weaponConfig;
                // Candidates are unowned weapons of exactly that rarity; if there are none,
                // unowned weapons of lower rarity are tried, and only with exceptOwn false may
                // owned weapons up to that rarity be offered.
                var dst = config.Where(x => x.Value.Rare == rare).Where(x => !InventoryManager.Instance.Weapons.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
                if(dst.Count <=0)
                {
                    if (exceptOwn)
                    {
                        dst = config.Where(x => x.Value.Rare < rare).Where(x => !InventoryManager.Instance.Weapons.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
                    }
                    else
                    {
                        dst = config.Where(x => x.Value.Rare < rare).Where(x => !InventoryManager.Instance.Weapons.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
                        if (dst.Count <= 0)
                        {
                            dst = config.Where(x => x.Value.Rare <= rare).ToDictionary(x => x.Key, x => x.Value).Keys.ToList();
                        }
                    }
                    
                }
                // Nothing qualified, so the slot becomes money worth the caller's amount.
                if (dst.Count <= 0)
                {
                    result.type = ShopItemType.Money;
                    result.count = money;
                }
                else
                {
                    int rndWeaponIndex = UnityEngine.Random.Range(0, dst.Count);
                    result.type =  ShopItemType.Weapon;
                    result.id = dst[rndWeaponIndex];
                }
                return result;
            }
        }
        result.type = ShopItemType.Money;
        result.count = money;
        return result;

    }

    /// <summary>
    /// count is used for Money items and id for Weapon and Avatar items.
    /// </summary>
    public struct ShopItem
    {
        public ShopItemType type;
        public string id;
        public long count;
    }

    public enum ShopItemType
    {
        Money = 0,
        Weapon = 1,
        Avatar = 2
    }
}
