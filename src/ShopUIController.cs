/*
 * Builds the shop panel for the current level. InitShop picks the title, asks ShopManager for the
 * level's regular or weapon shop items, spawns one ShopItemPrefab instance per item under
 * ShopItemPoint and fades them in one after another. The spawned item controllers are kept in
 * uiControllers so that OnCenterRandomButtonClick can later switch all of them at once. For the
 * regular shop it also picks the BestRewardIcon sprite from the items. Closing hands control back
 * to GameUIController.LeaveShop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShopUIController : MonoBehaviour
{
    public enum ShopType
    {
        Shop,
        WeaponShop
    }

    public Button CloseButton;
    public GameObject ShopItemPrefab;
    public Transform ShopItemPoint;
    public GameObject ShopTitle;
    public GameObject WeaponShopTitle;

    public Image BestRewardIcon;
    public Sprite MoneySprite;

    /// <summary>
    /// Filled by InitShop with one entry per spawned item, in the same order as the item array;
    /// read by the fade loop and by OnCenterRandomButtonClick.
    /// </summary>
    ShopItemUIController[] uiControllers;

    // Start is called before the first frame update
    void Start()
    {
        CloseButton.onClick.AddListener(OnCloseButtonClick);
    }

    public void OnCloseButtonClick()
    {
        GameUIController.Instance.LeaveShop();
    }

    public void InitShop(ShopType shopType)
    {
        ShopTitle.SetActive(shopType == ShopType.Shop);
        WeaponShopTitle.SetActive(shopType == ShopType.WeaponShop);
        ShopManager.ShopItem[] shopItems;
        if (shopType == ShopType.Shop)
        {
            shopItems = ShopManager.Instance.RequestShopItems(GameLevelManager.Instance.currentLevelConfig.LevelID);
        }
        else
        {
            shopItems = ShopManager.Instance.RequestWeaponShopItems(GameLevelManager.Instance.currentLevelConfig.LevelID);
        }
        if(shopItems != null && shopItems.Length > 0)
        {
            if (shopType == ShopType.Shop)
            {
                // Holds the count of the latest Money item seen before any non-Money item, and is
                // reset to 0 when a weapon or avatar item is found, so MoneySprite is used only
                // when every item is Money and the last one has a positive count. Example: [Money
                // 100, Weapon] sets 100, then 0, and shows the weapon sprite; [Money 50, Money 20]
                // ends at 20 and shows MoneySprite.
                long count = 0;
                for(int i = 0; i < shopItems.Length; i++)
                {
                    if(shopItems[i].type != ShopManager.ShopItemType.Money)
                    {
                        count = 0;
                        if(shopItems[i].type == ShopManager.ShopItemType.Weapon)
                        {
                            // Only the first non-Money item sets the icon, because of the break
                            // below; the path uses GunSprite for weapons and AvatarSprite for any
                            // other non-Money type.
                            BestRewardIcon.sprite = ResourceManager.Instance.LoadResource<Sprite>($"GunSprite/{ConfigManager.Instance.weaponConfig[shopItems[i].id].SpritePrefab}.png");
                        }
                        else
                        {
                            BestRewardIcon.sprite = ResourceManager.Instance.LoadResource<Sprite>($"AvatarSprite/{ConfigManager.Instance.avatarConfig[shopItems[i].id].SpritePrefab}.png");
                        }
                        break;
                    }
                    count = shopItems[i].count;
                }
                if(count > 0)
                {
                    BestRewardIcon.sprite = MoneySprite;
                }
            }

            if(shopType == ShopType.Shop)
            {
                uiControllers = new ShopItemUIController[shopItems.Length];
                for(int i = 0; i < shopItems.Length; i++)
                {
                    GameObject shopItem = GameObject.Instantiate(ShopItemPrefab, ShopItemPoint);
                    ShopItemUIController shopItemUIController = shopItem.GetComponent<ShopItemUIController>();
                    uiControllers[i] = shopItemUIController;
                    shopItemUIController.Init(this, shopItems[i], ShopItemUIController.ShopItemUIState.RandomIcon);
                }
            }
            else
            {
                uiControllers = new ShopItemUIController[shopItems.Length];
                // Random.Range with int arguments excludes the upper bound, so exactly one index
                // in 0..Length-1 gets ButtonCostMoney and every other weapon gets ButtonVideoFree.
                int randomIndex = Random.Range(0, shopItems.Length);
                for(int i = 0; i < shopItems.Length; i++)
                {
                    GameObject shopItem = GameObject.Instantiate(ShopItemPrefab, ShopItemPoint);
                    ShopItemUIController shopItemUIController = shopItem.GetComponent<ShopItemUIController>();
                    uiControllers[i] = shopItemUIController;
                    if(randomIndex.Equals(i))
                    {
                        shopItemUIController.Init(this, shopItems[i], ShopItemUIController.ShopItemUIState.ButtonCostMoney);
                    }
                    else
                    {
                        shopItemUIController.Init(this, shopItems[i], ShopItemUIController.ShopItemUIState.ButtonVideoFree);
                    }
                }
            }
        }
        if(uiControllers != null && uiControllers.Length > 0)
        {
            for(int i = 0; i< uiControllers.Length; i++)
            {
                CanvasGroup cg = uiControllers[i].GetComponent<CanvasGroup>();
                if(cg != null)
                {
                    cg.alpha = 0;
                    // Item i starts fading 0.2*i seconds later over 0.3 s, so the third item
                    // starts at 0.4 s; SetUpdate(true) runs the tween on unscaled time, so it
                    // still plays when Time.timeScale is 0.
                    cg.DOFade(1, 0.3f).SetDelay(0.2f * i).SetUpdate(true);
                }
            }
        }
    }

    public void OnCenterRandomButtonClick(ShopItemUIController shopItemUIController)
    {
        if(uiControllers != null && uiControllers.Length > 0)
        {
            for(int i = 0; i< uiControllers.Length; i++)
            {
                // Reference comparison: the controller passed in becomes Got and all others switch
                // to ButtonVideo.
                if(uiControllers[i] != shopItemUIController)
                {
                    uiControllers[i].SetShopItemUIState(ShopItemUIController.ShopItemUIState.ButtonVideo);
                }
                else
                {
                    uiControllers[i].SetShopItemUIState(ShopItemUIController.ShopItemUIState.Got);
                }
            }
        }
    }
}
