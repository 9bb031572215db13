/*
 * Reference-counts banner requests from screens. Each ShowBanner raises the count, and only the
 * step from 0 to 1 calls showBanner. Each HideBanner lowers the count, and the step from 1 to 0
 * schedules hideBanner after a 0.2 delay. A separate isHide flag, set by doHideBanner and cleared
 * by doShowBanner, holds the banner back without touching the count, so doShowBanner can bring it
 * back while screens still want it. showBanner skips the SDK call when the audit status is 1 or
 * higher.
 */
using ElreRel;
using UnityEngine;

public class BannerManager
{
    private static BannerManager _instance;

    public static BannerManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BannerManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Number of ShowBanner calls not yet matched by HideBanner. HideBanner never takes it below 0.
    /// </summary>
    private int showBannerCount;
    public int ShowBannerCount => showBannerCount;


    private bool isHide;


    /// <summary>
    /// 显示banner
    /// </summary>
    public void ShowBanner()
    {
        Debug.Log("ShowBannerCount: " + showBannerCount);
        showBannerCount++;
        // Example: two screens call ShowBanner and the count goes to 1, then 2. Only the first
        // call reaches the SDK, and if isHide is set at that moment the banner waits for
        // doShowBanner.
        if (showBannerCount == 1 && !isHide)
        {
            showBanner();
        }
    }


    private float _lwBannerHeight = 120;

    /// <summary>
    /// 隐藏banner
    /// </summary>
    public void HideBanner()
    {
        Debug.Log("HideBannerCount: " + showBannerCount);
        if (showBannerCount > 0) //计数大于0才减一，避免计时过程中调用过多次HideBanner导致计数变负数，下次无法ShowBanner
        {
            showBannerCount -= 1;
            if (showBannerCount == 0)
            {
                Loom.QueueOnMainThreadWithDely(() =>
                {
                    // The count is checked again when the delayed action runs, because a
                    // ShowBanner during the 0.2 delay can raise it again and keep the banner up.
                    if (showBannerCount <= 0)
                    {
                        hideBanner();
                    }
                }, 0.2f);
            }
        }
    }

    /// <summary>
    /// 隐藏banner，所有计数会清0（只能在确定一次界面都不会显示banner的情况下调用）
    /// </summary>
    public void HideAllBanner()
    {
        showBannerCount = 0;
        hideBanner();
    }

    /// <summary>
    /// 优化（主动）隐藏banner，调用一次过后需要调用doShowBanner才能再显示banner
    /// </summary>
    public void doHideBanner()
    {
        isHide = true;
        hideBanner();
    }

    /// <summary>
    /// 优化（主动）显示banner ，需要跟doHideBanner配合使用
    /// </summary>
    public void doShowBanner()
    {
        isHide = false;
        if (showBannerCount > 0)
        {
            showBanner();
        }
    }

    /// <summary>
    /// 显示banner
    /// </summary>
    public void showBanner(string targetPlatform = null)
    {
        Debug.Log("ShowBanner!!!!!!!!!!!!!!!!!!!!!");
        if (ClassifyConfManager.Instance.AuditStatus >= 1)
        {
            return;
        }
        GARRIVAN.SDKUtils.showBanner("generic_banner");
    }

    /// <summary>
    /// 隐藏banner
    /// </summary>
    public void hideBanner()
    {
        Debug.Log("HideBanner!!!!!!!!!!!!!!!!!!!!!");
        Loom.QueueInPlatfromMainThread(() => { GARRIVAN.SDKUtils.hideBanner(); });
    }
}
