/*
 * Shows the banner through BannerManager while this object is enabled, and hides it on disable.
 */
using UnityEngine;

public class BannerComponent : MonoBehaviour
{
    private void OnEnable()
    {
        BannerManager.Instance.ShowBanner();
    }

    private void OnDisable()
    {
        BannerManager.Instance.HideBanner();
    }
}
