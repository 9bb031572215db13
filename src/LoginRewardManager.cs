/*
 * Decides whether a one-off login reward weapon can be claimed, based on loginRewardTimeStamp: 0
 * means the timer was never armed, a positive value is the next local midnight in seconds since
 * 1970, and -1 means the reward was already claimed. The first check arms the timer, so the reward
 * becomes available in a session after that midnight; GetLoginReward then grants and equips the
 * weapon.
 */
using System;

public class LoginRewardManager
{
    private static LoginRewardManager _instance;
    public static LoginRewardManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LoginRewardManager();
            }
            return _instance;
        }
    }

    private long loginRewardTimeStamp;

    /// <summary>
    /// Allows only one real check per session; every later call to CanGetLoginReward returns false.
    /// </summary>
    private bool first = true;

    public string RewardWeaponID
    {
        get { return (string)GameConst.Instance.LoginReward["reward"]; }
    }

    public bool ShouldShowLoginRewardPanel()
    {
        // After a claim the stored -1 makes this false permanently.
        return GameLevelManager.Instance.fakeLevelID >= (int)GameConst.Instance.LoginReward["start"] && loginRewardTimeStamp >= 0;
    }
    
    public bool CanGetLoginReward()
    {
        if (!ShouldShowLoginRewardPanel())
        {
            return false;
        }
        
        if (!first)
        {
            return false;
        }
        
        if (loginRewardTimeStamp == 0)
        {
            DateTime timeStamp = new DateTime(1970, 1, 1, 0, 0, 0);
            var nextDayZero = DateTime.Now.Date.AddDays(1);
            // Example: a first check on any afternoon stores the coming midnight, so a check in a
            // session after that midnight returns true.
            loginRewardTimeStamp = Convert.ToInt64((nextDayZero - timeStamp).TotalSeconds);
            first = false;
            return false;
        }
        else
        {
            var timeStamp = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(loginRewardTimeStamp);
            first = false;
            if (DateTime.Now >= timeStamp)
            {
                return true;
            }

            return false;
        }
    }

    public void GetLoginReward()
    {
        // 领取过赋值-1等于永久到期
        loginRewardTimeStamp = -1;
        InventoryManager.Instance.AddWeapon(RewardWeaponID);
        InventoryManager.Instance.ChangeWeapon(RewardWeaponID);
        GameUIController.Instance.ShowTips($"恭喜获得武器{ConfigManager.Instance.weaponConfig[RewardWeaponID].Name}!");
    }

    public void Init()
    {
        loginRewardTimeStamp = StorageManager.Instance.storage.LoginRewardTimeStamp;
    }

    public long SyncLoginRewardInfo()
    {
        return loginRewardTimeStamp;
    }
}
