/*
 * Each time the object is enabled, passes the location and display string to the SDK feed call,
 * putting back defaults for empty values.
 */
using GARRIVAN;
using UnityEngine;

public class FeedAdComponent : MonoBehaviour
{
    public string FeedAdLoc = "infor_flow_stay";
    public string showStr = "Mistake";
    public bool IsBot = true;

    private void OnEnable()
    {
        if (FeedAdLoc == null || FeedAdLoc == "")
        {
            FeedAdLoc = "infor_flow_stay";
        }
        // When IsBot is set, the display string is always replaced with the default, whatever it
        // held.
        if (IsBot || showStr == null || showStr == "")
        {
            showStr = "Mistake";
        }
        
        SDKUtils.showdrawfeed(FeedAdLoc, showStr);
    }

    private void OnDisable()
    {
    }
}
