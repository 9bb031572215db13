/*
 * Runs a board game in which each roll spends one stored roll, moves along the nodes array and
 * grants the reward of the node reached. Crossing the end wraps back to node 0 and counts a pass,
 * with extra rewards on the 5th, 10th and 25th pass. State is loaded from storage in Init and
 * written back through SyncMonopolyInfo. Once the UTC expiry passes, CheckExpired starts a new
 * week: it resets passes and position and picks a new reward for the 25th pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonopolyManager
{
    private static MonopolyManager _instance;

    public static MonopolyManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MonopolyManager();
            }
            return _instance;
        }
    }

    private int monopolyTimes;
    public int MonopolyTimes { get { return monopolyTimes; } }
    private bool autoRoll;
    public bool AutoRoll { get { return autoRoll; } set { autoRoll = value; } }
    private int currentPosition;
    public int CurrentPosition { get { return currentPosition; } }
    private int passFinalTimes;
    public int PassFinalTimes { get { return passFinalTimes; } }
    /// <summary>
    /// Reward for the 25th pass, picked for each week by getRandomFinalRewardItem.
    /// </summary>
    private Item finalReward;
    public Item FinalReward { get { return finalReward; } }
    /// <summary>
    /// UTC expiry in seconds since 1970; a stored 0 is already past, so CheckExpired starts a new
    /// week for it.
    /// </summary>
    private long expiredTimeStamp;
    public long ExpiredTimeStamp { get { return expiredTimeStamp; } }
    private bool firstForce;
    public bool FirstForce { get { return firstForce; } set {firstForce = value; }}

    private MonopolyController.MonopolyNode[] nodes;

    public event Action OnMonopolyTimesChanged;
    
    
    public MonopolyController.MonopolyNode[] Nodes
    {
        get { return nodes; }
        // Assigning a shorter board resets an out-of-range position to 0; the value must not be
        // null.
        set
        {
            nodes = value;
            if (currentPosition >= nodes.Length)
            {
                currentPosition = 0;
            }
        }
    }

    public void Init()
    {
        monopolyTimes = StorageManager.Instance.storage.MonopolyInfo.MonopolyTimes;
        autoRoll = StorageManager.Instance.storage.MonopolyInfo.AutoRoll;
        currentPosition = StorageManager.Instance.storage.MonopolyInfo.CurrentPosition;
        passFinalTimes = StorageManager.Instance.storage.MonopolyInfo.PassFinalTimes;
        finalReward = StorageManager.Instance.storage.MonopolyInfo.FinalReward;
        expiredTimeStamp = StorageManager.Instance.storage.MonopolyInfo.ExpiredTimeStamp;
        firstForce = StorageManager.Instance.storage.MonopolyInfo.FirstForce;
    }

    public MonopolyInfo SyncMonopolyInfo()
    {
        return new MonopolyInfo
        {
            MonopolyTimes = monopolyTimes,
            AutoRoll = autoRoll,
            CurrentPosition = currentPosition,
            PassFinalTimes = passFinalTimes,
            FinalReward = finalReward,
            ExpiredTimeStamp = expiredTimeStamp,
            FirstForce = firstForce
            
        };
    }

    public int Roll()
    {
        // Returns 0 without spending a roll when no rolls are left or no board is set, so a result
        // of 0 means there was no move.
        if (monopolyTimes <= 0)
        {
            return 0;
        }
        if (nodes == null || nodes.Length == 0)
        {
            return 0;
        }
        
        ChangeMonopolyTimes(-1);

        // The die is capped at the distance to the end, so a roll never goes past node 0; with 10
        // nodes at position 7 the distance is 3, a roll of 5 becomes 3, and the token reaches 10,
        // which wraps to 0 as a pass.
        var dice = getRandomDice(nodes.Length - currentPosition);
        int newPoint = currentPosition + dice;

        if (newPoint >= nodes.Length)
        {
            passFinalTimes++;
            // Pass rewards are granted before the reward of the node reached.
            getFinalReward();
        }
        currentPosition = newPoint % nodes.Length;
        // Reaching node 0 through a pass also grants node 0's own reward.
        getReward(nodes[currentPosition].rewardItem);
        return dice;
    }

    private void getFinalReward()
    {
        // 特殊奖励
        if (passFinalTimes == 5)
        {
            getReward(ConfigManager.Instance.monopolyConfig.FinalReward5);
        }
        else if (passFinalTimes == 10)
        {
            getReward(ConfigManager.Instance.monopolyConfig.FinalReward10);
        }
        else if (passFinalTimes == 25)
        {
            getReward(finalReward);
        }
    }

    private void createNewMonopolyWeek()
    {
        passFinalTimes = 0;
        currentPosition = 0;
        finalReward = getRandomFinalRewardItem();
        DateTime timeStamp = new DateTime(1970, 1, 1, 0, 0, 0);
        expiredTimeStamp = Convert.ToInt64((DateTime.UtcNow.AddDays(7) - timeStamp).TotalSeconds);
    }

    public bool CheckExpired()
    {
        var timeStamp = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(expiredTimeStamp);
        if (DateTime.UtcNow > timeStamp)
        {
            createNewMonopolyWeek();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Candidates are weapons and avatars not yet owned, plus any money or diamond entries; if none
    /// qualify, the configured diamond reward is used.
    /// </summary>
    private Item getRandomFinalRewardItem()
    {
        List<Item> list = new List<Item>();
        foreach (var item in ConfigManager.Instance.monopolyConfig.FinalReward25)
        {
            if (item.ItemType == (int)ItemType.Weapon && !InventoryManager.Instance.Weapons.Contains(item.ItemID))
            {
                list.Add(item);
            }
            else if (item.ItemType == (int)ItemType.Avatar && !InventoryManager.Instance.Avatars.Contains(item.ItemID))
            {
                list.Add(item);
            }
            else if (item.ItemType == (int)ItemType.Money || item.ItemType == (int)ItemType.Diamond)
            {
                list.Add(item);
            }
        }

        if (list.Count <= 0)
        {
            list.Add(ConfigManager.Instance.monopolyConfig.FinalReward25Diamond);
        }
        return GeneralUtils.RandomOne(list);
    }

    private int getRandomDice(int distance)
    {
        if (distance > 0 && distance <= 6)
        {
            // Random.Range with int arguments excludes the upper bound, so the roll is 1 to 6.
            return Mathf.Min(UnityEngine.Random.Range(1, 7), distance);
        }

        return UnityEngine.Random.Range(1, 7);
    }

    /// <summary>
    /// Weapon and avatar rewards are also equipped; item types other than these four are ignored.
    /// </summary>
    private void getReward(Item item)
    {
        if (item.ItemType == (int)ItemType.Money)
        {
            InventoryManager.Instance.ChangeMoney(item.ItemCount);
        }
        else if (item.ItemType == (int)ItemType.Diamond)
        {
            InventoryManager.Instance.ChangeDiamond(item.ItemCount);
        }
        else if (item.ItemType == (int)ItemType.Weapon)
        {
            InventoryManager.Instance.AddWeapon(item.ItemID);
            InventoryManager.Instance.ChangeWeapon(item.ItemID);
        }
        else if (item.ItemType == (int)ItemType.Avatar)
        {
            InventoryManager.Instance.AddAvatar(item.ItemID);
            InventoryManager.Instance.ChangeAvatar(item.ItemID);
        }
    }

    public void ChangeMonopolyTimes(int deltaTimes)
    {
        // No bound is applied here; Roll passes -1 only after checking that at least one roll is
        // left.
        monopolyTimes += deltaTimes;
        OnMonopolyTimesChanged?.Invoke();
    }

    public int RemainDays()
    {
        var startTime = new DateTime(1970, 1, 1, 0, 0, 0);
        var endTime = startTime.AddSeconds(expiredTimeStamp);
        // Counts a partial day as a whole one after subtracting an hour; 2 days 12 hours left
        // becomes 2 days 11 hours, Days is 2, and the result is 3, never below 0.
        return Mathf.Max((endTime - DateTime.UtcNow.AddHours(1)).Days + 1, 0);
    }
}
