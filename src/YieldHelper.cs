using System.Collections.Generic;
using UnityEngine;

public static class YieldHelper
{
    /// <summary>
    /// One wait object per exact float duration, reused so each wait does not allocate. Entries are
    /// never removed, so every distinct duration adds one for good.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> waitForSecondsDict = new Dictionary<float, WaitForSeconds>();

    private static Dictionary<float, WaitForSecondsRealtime> waitForSecondsRealtimeDict =
        new Dictionary<float, WaitForSecondsRealtime>();

    public static WaitForSeconds WaitForSeconds(float waitTime)
    {
        if (!waitForSecondsDict.TryGetValue(waitTime, out var waitTimeInstance))
        {
            waitTimeInstance = new WaitForSeconds(waitTime);
            waitForSecondsDict.Add(waitTime, waitTimeInstance);
        }

        return waitTimeInstance;
    }

    public static WaitForSecondsRealtime WaitForSecondsRealtime(float waitTime)
    {
        if (!waitForSecondsRealtimeDict.TryGetValue(waitTime, out var waitTimeInstance))
        {
            waitTimeInstance = new WaitForSecondsRealtime(waitTime);
            waitForSecondsRealtimeDict.Add(waitTime, waitTimeInstance);
        }

        return waitTimeInstance;
    }
}
