using System.Collections.Generic;
using UnityEngine;

public static class YieldHelper
{
    /// <summary>
    /// One wait object per exact float duration, reused so each wait does not allocate. Entries are
    /// never removed, so every distinct duration adds one for good.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> waitForSecondsDict = new Dictionary<float, WaitForSeconds>();

    public static WaitForSeconds WaitForSeconds(float waitTime)
    {
        if (!waitForSecondsDict.TryGetValue(waitTime, out var waitTimeInstance))
        {
            waitTimeInstance = new WaitForSeconds(waitTime);
            waitForSecondsDict.Add(waitTime, waitTimeInstance);
        }

        return waitTimeInstance;
    }

    /// <summary>
    /// A realtime wait keeps its own deadline while it is waited on, so each call gets a new one.
    /// </summary>
    public static WaitForSecondsRealtime WaitForSecondsRealtime(float waitTime)
    {
        return new WaitForSecondsRealtime(waitTime);
    }
}
