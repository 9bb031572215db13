/*
 * Fires the "open" or "close" trigger on both the shop and merchant animators, skipping any
 * animator that is not assigned.
 */
using UnityEngine;

public class GameShopController : MonoBehaviour
{
    [Header("商店动画Animator")]
    public Animator ShopAnimator;
    
    [Header("商店店员Animator")]
    public Animator MerchanrAnimator;

    public void ShopOpen()
    {
        if(ShopAnimator)
        {
            ShopAnimator.SetTrigger("open");
        }
        if(MerchanrAnimator)
        {
            MerchanrAnimator.SetTrigger("open");
        }
    }

    public void ShopClose()
    {
        if(ShopAnimator)
        {
            ShopAnimator.SetTrigger("close");
        }
        if(MerchanrAnimator)
        {
            MerchanrAnimator.SetTrigger("close");
        }
    }

}
