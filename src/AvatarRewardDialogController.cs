/*
 * Offers one avatar as a reward for watching a video. Init must run before the player acts: it
 * stores the avatar id and the success dialog, and points the preview at the shared hero render
 * texture. A verified video adds and equips the avatar, shows a tip and reopens the success
 * dialog's next-level button. Declining also reopens that button, then may show a fullscreen video
 * or jump to the feed, depending on remote config.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AvatarRewardDialogController : DialogBase
{
    public Image GetButtonImage;
    public Button RejectButton;
    public RewardVideoComponent videoComponent;
    public RawImage AvatarPreview;
    
    public Sprite ButtonImage;
    public Sprite ButtonImageWithVideoIcon;
    
    string _avatarID;
    SuccessDialogController _successDialogController;

    protected override void Start()
    {
        base.Start();
        
        // Chooses the button sprite with or without the video icon, following the VideoIconState
        // flag.
        if(GameConst.Instance.VideoIconState) {
            GetButtonImage.sprite = ButtonImageWithVideoIcon;
        } else {
            GetButtonImage.sprite = ButtonImage;
        }
        Loom.QueueOnMainThreadWithDely(()=>{
            // The reject button appears only after 2 s; this check skips the work if the dialog
            // has been destroyed in the meantime.
            if (this && gameObject)
            {
                RejectButton.gameObject.SetActive(true);
                var canvasGroup = RejectButton.GetComponent<CanvasGroup>();
                if (canvasGroup)
                {
                    // Starts the button fully transparent and fades it in over 1 s.
                    canvasGroup.alpha = 0;
                    canvasGroup.DOFade(1,1f);
                }
            }

        },2f);

        RejectButton.onClick.AddListener(()=>{
            _successDialogController.NextLevelButtonShow();
            CloseDialog();
            // Both CloseFullScreen keys are checked for null before the int cast. A switch value
            // of 1 or more shows the fullscreen video, and get_skin_skip_ad of 1 or more also
            // marks the next-level fullscreen video to be skipped.
            if(GameConst.Instance.CloseFullScreen["switch"] != null && (int)GameConst.Instance.CloseFullScreen["switch"] >= 1) {
                GARRIVAN.UnityWrapper.showFullscreenVideo("close_pupop_fullscreen",
                    (int code, string msg, Newtonsoft.Json.Linq.JObject data, string strData) => {
                    Debug.Log("showFullscreenVideo close_pupop_fullscreen succ code :" + code + ", data:" + strData);
                    },
                    (int code, string msg) => {
                    Debug.Log("showFullscreenVideo close_pupop_fullscreen fail code :" + code + ", msg:" + msg);
                    }
                );
                if(GameConst.Instance.CloseFullScreen["get_skin_skip_ad"] != null && (int)GameConst.Instance.CloseFullScreen["get_skin_skip_ad"] >= 1) {
                    GameUIController.Instance.SkipNextLevelFullScreenVideo = true;
                }
            } else if(GARRIVAN.SDKUtils.checkShowAutoFeed()){
                GARRIVAN.SDKUtils.autoJumpFeed();
            }
        });

        // The handlers are subscribed in Start, so the dialog reacts to video results only after
        // it has started.
        videoComponent.OnVideoVerify += OnVideoVerify;
        videoComponent.OnVideoClose += OnVideoClose;
    }

    public void Init(SuccessDialogController successDialogController,string avatarID)
    {
        _avatarID = avatarID;
        _successDialogController = successDialogController;
        GameUIController.Instance.HeroPreviewController.ChangeAvatar(avatarID);
        AvatarPreview.texture = GameUIController.Instance.RenderTexture;
    }

    public void OnVideoVerify()
    {
        // Grants and equips the avatar, then hands control back to the success dialog's next-level
        // button before closing.
        InventoryManager.Instance.AddAvatar(_avatarID);
        InventoryManager.Instance.ChangeAvatar(_avatarID);
        GameUIController.Instance.ShowTips($"恭喜获得皮肤{ConfigManager.Instance.avatarConfig[_avatarID].Name}!");
        GameUIController.Instance.AlreadyVideo = true;
        _successDialogController.NextLevelButtonShow();
        CloseDialog();
    }

    public void OnVideoClose()
    {
    }
}
