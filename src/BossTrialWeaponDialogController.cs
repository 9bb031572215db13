using UnityEngine;
using UnityEngine.UI;

#if API_UNITY
using DG.Tweening;
#endif

/// <summary>
/// boss前试用武器
/// </summary>
public class BossTrialWeaponDialogController : DialogBase
{

    public Button RejectButton;
    public GameObject VideoIcon;
    public RewardVideoComponent videoComponent;
    public RawImage WeaponIcon;
    private string _weaponID;
    private System.Action<bool> _callBack;
    protected override void Start()
    {
        base.Start();
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);

        Loom.QueueOnMainThreadWithDely(() =>
        {
            if(this && gameObject)
            {
#if API_UNITY
                RejectButton.gameObject.SetActive(true);
                var fadeCanvasGroup = RejectButton.GetComponent<CanvasGroup>();
                if (fadeCanvasGroup)
                {
                    fadeCanvasGroup.alpha = 0;
                    fadeCanvasGroup.DOFade(1, 1);
                }
                
#endif    
            }
        },GameConst.Instance.ButtonDelayed);

        RejectButton.onClick.AddListener(() =>
        {
            _callBack?.Invoke(false);
            CloseDialog();
        });
        videoComponent.OnVideoVerify += OnVideoVerify;
        videoComponent.OnVideoClose += OnVideoClose;
        // 0.5s 的时间给boss前拿奖励的动画
        Invoke(nameof(SkinShow), GameConst.Instance.ButtonDelayed + 0.5f);
    }

    public void SkinShow() {
        if (GameConst.Instance.SkinShow > 0)
        {
            GARRIVAN.SDKUtils.showdrawfeed("skin_try_ad", "BossTrialWeaponDialogController");
        }
    }

    public void Init(string weaponID,RenderTexture renderTexture, System.Action<bool> callBack = null)
    {
        _weaponID = weaponID;
        _callBack = callBack;
        WeaponIcon.texture = renderTexture;
    }

    public void OnVideoVerify()
    {
        _callBack?.Invoke(true);
        InventoryManager.Instance.TrialWeapon(_weaponID);
        GameUIController.Instance.ShowTips($@"成功试用武器{ConfigManager.Instance.weaponConfig[_weaponID].Name}!");
        GameUIController.Instance.AlreadyVideo = true;
        CloseDialog();
    }
    public void OnVideoClose() { }
}
