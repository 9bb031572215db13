/*
 * Shows a paged avatar picker. Init points the preview at a render texture, builds one tab dot per
 * Tabs sprite and calls UpdateItems for the current page. UpdateItems destroys the previous page's
 * items and spawns one AvatarItemUIController for each configured avatar whose Type equals the
 * page number, sorted owned first and then by descending Priority. After equipping, an item calls
 * UpdateItemsState, which redraws every live item without rebuilding the page. While the dialog is
 * enabled, CloseDialog is registered as an escape-key exit action on the global canvas.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AvatarDialogController : DialogBase
{
    public RawImage previewImage;
    List<AvatarItemUIController> avatarItemUIControllers = new List<AvatarItemUIController>();
    public Button closeButton;
    public GameObject AvatarUIItemPoint;
    public GameObject AvatarUIItemPrefab;
    public Sprite[] Tabs;
    public Image TabImage;
    public Button PreButton;
    public Button NextButton;
    public GameObject TabPoints;
    public GameObject TabPointPrefab;
    public Sprite TabPointSprite;
    public Sprite TabPointActiveSprite;
    List<Image> TabPointsImages = new List<Image>();
    RenderTexture _renderTexture;
    public Transform AvatarUI;
    public Transform AvatarUILocaltion;

    /// <summary>
    /// Page number, 1-based: page n uses Tabs[n-1] and TabPointsImages[n-1], and lists the avatars
    /// whose config Type is n.
    /// </summary>
    int type = 1;


    protected override void Start()
    {
        base.Start();

        closeButton.onClick.AddListener(()=>{
            GameUIController.Instance.BannerBlock.SetActive(true);
            CloseDialog();
            // The interstitial is queued only when a positive delay is configured and the SDK
            // interval check passes, and it runs that many seconds after the dialog closes.
            if(GameConst.Instance.halfscreen_backhome_delayed > 0 && GARRIVAN.SDKUtils.checkIntervalTimeShowCloseBtnInteraction()){
                Loom.QueueOnMainThreadWithDely(()=>{
                    GARRIVAN.SDKUtils.showInteraction("halfscreen_backhome",null);
                }, GameConst.Instance.halfscreen_backhome_delayed);
            }
        });
        PreButton.onClick.AddListener(()=>{
            // Pre and Next keep the page within 1..Tabs.Length; at either end the click does
            // nothing.
            if(type > 1)
            {
                type --;
                UpdateItems(type);
            }
        });
        NextButton.onClick.AddListener(()=>{
            if(type < Tabs.Length)
            {
                    type ++;
                    UpdateItems(type);
            }

        });

        // Slides the avatar panel to the anchor's local Y over 0.2 s, after a 0.1 s delay.
        AvatarUI.DOLocalMoveY(AvatarUILocaltion.localPosition.y, 0.2f).SetDelay(0.1f);
        
        Debug.Log("is auto show 1");
        if(GARRIVAN.SDKUtils.checkShowAutoFeed()){
            Debug.Log("is auto show 2");
            GARRIVAN.SDKUtils.autoJumpFeed();
        }
    }

    public void Init(RenderTexture renderTexture)
    {
        _renderTexture = renderTexture;
        previewImage.texture = renderTexture;
        GameUIController.Instance.HeroPreviewController.ChangeAvatar(InventoryManager.Instance.CurrentAvatar);
        for (int index = 0; index < Tabs.Length; index ++)
        {
            // Copies the loop index so each dot's click handler captures its own value rather than
            // the final one.
            var tabIndex = index;
            var point = Instantiate(TabPointPrefab, TabPoints.transform);
            TabPointsImages.Add(point.GetComponent<Image>());

            var button = point.GetComponent<Button>();
            if (button)
            {

            button.onClick.AddListener(()=>{
                type = tabIndex + 1;
                UpdateItems(type);
            });
            }
        }
        // TabPointsImages must be filled before UpdateItems runs, because it indexes the dot for
        // the current page.
        UpdateItems(type);
    }

    public void UpdateItems(int type)
    {

        // type must lie in 1..Tabs.Length; a value outside that range throws on Tabs or
        // TabPointsImages.
        TabImage.sprite = Tabs[type - 1];
        foreach (var image in TabPointsImages)
        {
            image.sprite = TabPointSprite;
        }
        TabPointsImages[type - 1].sprite = TabPointActiveSprite;

        // Old items are destroyed rather than reused, so every page switch rebuilds the whole
        // list.
        foreach (var item in avatarItemUIControllers)
        {
            Destroy(item.gameObject);
        }
        avatarItemUIControllers.Clear();

        var avatarIDs =
            ConfigManager.Instance.avatarConfig.Keys
        .Where(x => ConfigManager.Instance.avatarConfig[x].Type == type).ToList();

        // priority
        avatarIDs.Sort((x, y) =>
        {
            // Ownership term: -2 puts owned x first, 2 puts owned y first, and 0 when both or
            // neither are owned.
            var result = 0;
            var xContain = InventoryManager.Instance.Avatars.Contains(x);
            var yContain = InventoryManager.Instance.Avatars.Contains(y);
            if (xContain && !yContain)
            {
                result = -2;
            }
            if (yContain && !xContain)
            {
                result = 2;
            }

            // Combined result: owned x against unowned y gives -2 + (-1..1), always negative, so
            // ownership outranks priority.
            var priorityVal = ConfigManager.Instance.avatarConfig[y].Priority.CompareTo(ConfigManager.Instance.avatarConfig[x].Priority);
            // Example: both owned, x Priority 5 and y Priority 3 give 0 + 3.CompareTo(5) = -1, so
            // x sorts before y.
            return result + priorityVal;
        });


        foreach (var avatarID in avatarIDs)
        {
            var go = Instantiate(AvatarUIItemPrefab, AvatarUIItemPoint.transform);
            AvatarItemUIController avatarItemUIController = go.GetComponent<AvatarItemUIController>();
            avatarItemUIController.Init(this, avatarID);
            avatarItemUIControllers.Add(avatarItemUIController);
        }
    }

    /// <summary>
    /// Redraws the existing items in place, for example after one is equipped; it neither re-sorts
    /// nor rebuilds them.
    /// </summary>
    public void UpdateItemsState()
    {
        foreach(var item in avatarItemUIControllers)
        {
            item.UpdateItemState();
        }
    }

    private void OnEnable() {
        // Paired with OnDisable, so the escape key closes this dialog only while it is active.
        GloablCanvasController.Instance.ExitActions.Add(CloseDialog);
    }

    private void OnDisable() {
        GloablCanvasController.Instance.ExitActions.Remove(CloseDialog);
    }
}
