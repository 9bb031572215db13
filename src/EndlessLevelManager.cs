/*
 * Tracks when the endless level can be played again as a stored timestamp. Init loads it from
 * storage, PassEndlessLevel sets it six hours after the current UTC time, SyncEndlessInfo packs it
 * for saving, and GetCDTime turns it into remaining seconds.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class EndlessLevelManager 
{
    private static EndlessLevelManager _instance;

    public static EndlessLevelManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EndlessLevelManager();
            }

            return _instance;
        }
    }
    
    public long NextChanceTimeStamp => nextChanceTimeStamp;
    
    private long nextChanceTimeStamp;
    
    public void Init()
    {
        nextChanceTimeStamp = StorageManager.Instance.storage.EndlessInfo.NextChanceTimeStamp;
    }
    
    public EndlessInfo SyncEndlessInfo()
    {
        return new EndlessInfo
        {
            NextChanceTimeStamp = NextChanceTimeStamp
        };
    }
    
    public long GetCDTime()
    {
        // A timestamp of 0 or less, or one already in the past, gives a cooldown of 0. Otherwise
        // the result is the seconds left, rounded to a whole number.
        if (nextChanceTimeStamp <= 0)
        {
            return 0;
        }
        var offset = GeneralUtils.GetDateTime(nextChanceTimeStamp) - DateTime.UtcNow;
        long time = Convert.ToInt64(offset.TotalSeconds);
        if (time <= 0)
        {
            return 0;
        }

        return time;
    }

    public void PassEndlessLevel()
    {
        nextChanceTimeStamp = GeneralUtils.GetTimeStamp(DateTime.UtcNow.AddHours(6));
    }
}
