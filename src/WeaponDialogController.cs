/*
 * Drives the weapon selection dialog, which shows a hero preview through a render texture, a
 * tabbed list of owned weapons filtered by weapon type, stats for the equipped weapon, and
 * stepping through that weapon's owned skins. Init must run before any tab change, because it
 * builds the tab dots that UpdateItems indexes. Each list entry is a WeaponItemUIController that
 * calls back into UpdateItemsState when clicked. Skin changes go out through
 * InventoryManager.ChangeWeaponSkin and come back through the CurrentWeaponSkinChanged event. The
 * field type is the shared 1-based tab index used by the arrow buttons, the tab dots and
 * UpdateItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WeaponDialogController : DialogBase
{
    public RawImage previewImage;
    public Button closeButton;

public GameObject WeaponUIItemPoint;
public GameObject WeaponUIItemPrefab;
public Sprite[] Tabs;

public Image TabImage;

public Button PreButton;
public Button NextButton;

public GameObject TabPoints;
public GameObject TabPointPrefab;
public Sprite TabPointSprite;
public Sprite TabPointActiveSprite;

public Transform WeaponUI;
public Transform WeaponUILocaltion;

public Text DamageText;
public Text BulletCountText;

public Text BulletOnceText;

public GameObject BulletOnceSingle;
public GameObject BulletOnceDouble;
public GameObject BulletOnceBurst;

public Text WeaponName;
public Button NextWeaponSkinButton;
public Button PreWeaponSkinButton;
public Text CurrentWeaponSkinName;

/// <summary>
/// Live entries for the current tab; UpdateItems destroys and rebuilds them on every tab change.
/// </summary>
private List<WeaponItemUIController> weaponItemUIControllers = new List<WeaponItemUIController>(); 
    private RenderTexture _renderTexture;

    protected override void Start()
    {
         base.Start();
        // Closing turns the banner block back on. When a positive delay is configured and the SDK
        // interval check passes, it then queues the "halfscreen_backhome" interaction to run on
        // the main thread after that delay.
        closeButton.onClick.AddListener(() => {
            GameUIController.Instance.BannerBlock.SetActive(true);
            CloseDialog();

            if(GameConst.Instance.halfscreen_backhome_delayed>0f && GARRIVAN.SDKUtils.checkIntervalTimeShowCloseBtnInteraction()){
                Loom.QueueOnMainThreadWithDely(()=>{
                        GARRIVAN.SDKUtils.showInteraction("halfscreen_backhome", null);
                }, GameConst.Instance.halfscreen_backhome_delayed);
            }

        });

        
        // The arrow buttons keep type within 1..Tabs.Length; at either end the click does nothing,
        // so there is no wrap-around.
        PreButton.onClick.AddListener(() => {
            if(type>1){
                type--;
                UpdateItems(type);
            }
        });
        NextButton.onClick.AddListener(() => {
            if(type<Tabs.Length){
                type++;
                UpdateItems(type);
            }
        });

        NextWeaponSkinButton.onClick.AddListener(OnWeaponSkinNextButtonClick);
        PreWeaponSkinButton.onClick.AddListener(OnWeaponSkinPreButtonClick);

        // Slides the weapon panel to the local y of WeaponUILocaltion over 0.2 seconds, after a
        // 0.1 second delay.
        WeaponUI.DOLocalMoveY(WeaponUILocaltion.localPosition.y, 0.2f).SetDelay(0.1f);
        // Subscribed here and removed in OnDestroy, so the inventory event does not call into a
        // destroyed dialog.
        InventoryManager.Instance.CurrentWeaponSkinChanged += OnWeaponSkinChanged;
    }

    void OnDestroy()
    {
        InventoryManager.Instance.CurrentWeaponSkinChanged -= OnWeaponSkinChanged;
    }

    public void Init(RenderTexture renderTexture) 
    {
        _renderTexture = renderTexture;
        previewImage.texture = renderTexture;

        GameUIController.Instance.HeroPreviewController.ChangeAvatar(InventoryManager.Instance.CurrentAvatar);

        // One tab dot per tab sprite, in the same order, so TabPointsImages[i] matches Tabs[i].
        // index is copied so each listener keeps its own value rather than the final loop count.
        for (int i = 0; i < Tabs.Length; i++)
        {
            int index = i;
            var go = GameObject.Instantiate(TabPointPrefab, TabPoints.transform);
            
            TabPointsImages.Add(go.GetComponent<Image>());

            var button = go.GetComponent<Button>();
            if (button)
            {
                button.onClick.AddListener(() => {
                    type = index + 1;
                    UpdateItems(type);
                });
            }
        }

        UpdateItems(type);
        UpdateItemParam();
    }

    /// <summary>
    /// Current tab, 1-based: the tab sprite and dot for a given type sit at index type - 1.
    /// </summary>
    int type = 1;
    
    List<Image> TabPointsImages = new List<Image>();

    /// <summary>
    /// The parameter shadows the field, and callers pass the field. This throws if type is outside
    /// 1..Tabs.Length or if Init has not built the dots.
    /// </summary>
    public void UpdateItems(int type)
    {

        TabImage.sprite = Tabs[type - 1];
        // Resets every dot, then marks only the selected one active.
        foreach(var image in TabPointsImages){
            image.sprite = TabPointSprite;
        }
        TabPointsImages[type - 1].sprite = TabPointActiveSprite;
        foreach (var weaponItemUIController in weaponItemUIControllers)
        {
            Destroy(weaponItemUIController.gameObject);
            
        }

        weaponItemUIControllers.Clear();
        // Lists weapons whose config Type equals the tab and that the inventory owns; a tab with
        // none leaves the list empty.
        foreach (var weaponID in ConfigManager.Instance.weaponConfig.Keys
            .Where(x => ConfigManager.Instance.weaponConfig[x].Type == type)
            .Where(x => InventoryManager.Instance.Weapons.Contains(x))
            .ToList())
        {
            var go = GameObject.Instantiate(WeaponUIItemPrefab, WeaponUIItemPoint.transform);
            var weaponItemUIController = go.GetComponent<WeaponItemUIController>();
            weaponItemUIController.Init(this, weaponID);
             weaponItemUIControllers.Add(weaponItemUIController);
        }
    }

    /// <summary>
    /// Called by an entry after it equips a weapon: refreshes each entry's background and the stats
    /// for the newly equipped weapon.
    /// </summary>
    public void UpdateItemsState()
    {
        foreach (var weaponItemUIController in weaponItemUIControllers)
        {
            weaponItemUIController.UpdateItemState();
        }

        UpdateItemParam();
    }

    public void UpdateItemParam()
    {
        // Stats describe the equipped weapon, not the tab being browsed.
        var weaponConfig = ConfigManager.Instance.weaponConfig[InventoryManager.Instance.CurrentWeapon];

        DamageText.text = weaponConfig.Damage.ToString();
        BulletCountText.text = weaponConfig.BulletCount.ToString();

     
        // Label by FireCount: 1 or less gets its own text, each count from 2 to 5 gets its own
        // text, and anything higher gets a generic burst label.
        if(weaponConfig.FireCount <= 1){
            BulletOnceText.text = "单发";
        }
        else if(weaponConfig.FireCount == 2){
            BulletOnceText.text = "两连";
        }
        else if(weaponConfig.FireCount == 3){
            BulletOnceText.text = "三连";
        }
        else if(weaponConfig.FireCount == 4){
            BulletOnceText.text = "四连";
        }
        else if(weaponConfig.FireCount == 5){
            BulletOnceText.text = "五连";
        }
        else{
            BulletOnceText.text = "连发";
        }

        // The icons use coarser buckets than the text: single at 1 or less, double at 2, burst
        // from 3 up.
        BulletOnceSingle.SetActive(weaponConfig.FireCount <= 1);
        BulletOnceDouble.SetActive(weaponConfig.FireCount == 2);
        BulletOnceBurst.SetActive(weaponConfig.FireCount > 2);

        WeaponName.text = weaponConfig.Name;

        // Skin values are indices. The next button is disabled at the largest owned index and the
        // previous button at the smallest. The label shows index + 1, so index 0 displays as skin
        // 1.
        int currentWeaponSkinIndex = InventoryManager.Instance.CurrentWeaponSkin[InventoryManager.Instance.CurrentWeapon];
        var currentWeaponSkins = InventoryManager.Instance.WeaponSkins[InventoryManager.Instance.CurrentWeapon];
        NextWeaponSkinButton.enabled = !(currentWeaponSkinIndex == Mathf.Max(currentWeaponSkins.ToArray()));
        PreWeaponSkinButton.enabled = !(currentWeaponSkinIndex == Mathf.Min(currentWeaponSkins.ToArray()));

        CurrentWeaponSkinName.text = string.Format("皮肤{0}", currentWeaponSkinIndex + 1);
    }

    public void OnWeaponSkinNextButtonClick()
    {
        string weapon = InventoryManager.Instance.CurrentWeapon;
        int currentWeaponSkinIndex = InventoryManager.Instance.CurrentWeaponSkin[weapon];
        var weaponSkins = InventoryManager.Instance.WeaponSkins[weapon];
        // Already at the highest owned skin, so there is nothing to step to.
        if (currentWeaponSkinIndex == Mathf.Max(weaponSkins.ToArray()))
            return;

        int newIndex = currentWeaponSkinIndex;
        bool noneFound = true;
        // Picks the smallest owned index above the current one. With owned {0, 2, 5} and current
        // 0, 2 is taken first, then 5 is rejected because it is not <= 2, giving 2.
        for (int i = 0, l = weaponSkins.Count; i < l; i++)
        {
            if (weaponSkins[i] > currentWeaponSkinIndex)
            {
                if (noneFound || weaponSkins[i] <= newIndex)
                {
                    newIndex = weaponSkins[i];
                    noneFound = false;
                }
            }
        }
        // Only the inventory changes here; the label and buttons update when
        // CurrentWeaponSkinChanged fires.
        if (newIndex != currentWeaponSkinIndex)
            InventoryManager.Instance.ChangeWeaponSkin(weapon, newIndex);
    }

    public void OnWeaponSkinPreButtonClick()
    {
        string weapon = InventoryManager.Instance.CurrentWeapon;
        int currentWeaponSkinIndex = InventoryManager.Instance.CurrentWeaponSkin[weapon];
        var weaponSkins = InventoryManager.Instance.WeaponSkins[weapon];
        if (currentWeaponSkinIndex == Mathf.Min(weaponSkins.ToArray()))
            return;

        int newIndex = currentWeaponSkinIndex;
        bool noneFound = true;
        // Mirrors the next search by picking the largest owned index below the current one, so
        // with {0, 2, 5} and current 5 the result is 2.
        for (int i = 0, l = weaponSkins.Count; i < l; i++)
        {
            if (weaponSkins[i] < currentWeaponSkinIndex)
            {
                if (noneFound || weaponSkins[i] >= newIndex)
                {
                    newIndex = weaponSkins[i];
                    noneFound = false;
                }
            }
        }
        if (newIndex != currentWeaponSkinIndex)
            InventoryManager.Instance.ChangeWeaponSkin(weapon, newIndex);
    }

    /// <summary>
    /// Repeats the skin button and label refresh from the end of UpdateItemParam, without touching
    /// the stats.
    /// </summary>
    public void OnWeaponSkinChanged()
    {
        int currentWeaponSkinIndex = InventoryManager.Instance.CurrentWeaponSkin[InventoryManager.Instance.CurrentWeapon];
        var currentWeaponSkins = InventoryManager.Instance.WeaponSkins[InventoryManager.Instance.CurrentWeapon];
        NextWeaponSkinButton.enabled = !(currentWeaponSkinIndex == Mathf.Max(currentWeaponSkins.ToArray()));
        PreWeaponSkinButton.enabled = !(currentWeaponSkinIndex == Mathf.Min(currentWeaponSkins.ToArray()));

        CurrentWeaponSkinName.text = string.Format("皮肤{0}", currentWeaponSkinIndex + 1);
    }

    private void OnEnable()
    {
        // CloseDialog stays in the global exit actions only while this dialog is enabled.
        GloablCanvasController.Instance.ExitActions.Add(CloseDialog);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(CloseDialog);
    }
}
