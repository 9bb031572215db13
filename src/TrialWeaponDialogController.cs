/*
 * Offers a weapon trial in exchange for a rewarded video. Init stores the weapon ID and callback,
 * shows the weapon through a RenderTexture and picks the caption sprite by weapon type; Start
 * wires the reject button and the video events. The callback receives false on reject and true on
 * a verified video, and the dialog closes in both cases.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TrialWeaponDialogController : DialogBase
{
    public Button RejectButton;
    public GameObject VideoIcon;
    public RewardVideoComponent videoComponent;
    public RawImage WeaponIcon;
    public Image ShowText;
    public Sprite ShowText1;
    public Sprite ShowText2;

    private string _weaponID;
    private Action<bool> _callBack;

    protected override void Start()
    {
        base.Start();
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);
        // The reject button is revealed after ButtonDelayed seconds with a 1 s fade; the
        // this/gameObject check skips it if the dialog was destroyed first.
        Loom.QueueOnMainThreadWithDely(() => {
            if (this && gameObject)
            {
                RejectButton.gameObject.SetActive(true);
                CanvasGroup cgRect = RejectButton.GetComponent<CanvasGroup>();
                if (cgRect)
                {
                    cgRect.alpha = 0;
                    cgRect.DOFade(1, 1f);
                }
            }

        }, GameConst.Instance.ButtonDelayed);

        float show = GameConst.Instance.SkinShow;
        Debug.Log("TrialWeaponDialogController :" + show);
        if(show > 0)
        {
            // Invoke finds ShowFeedAd by name, half a second after the reject button appears.
            Invoke("ShowFeedAd", GameConst.Instance.ButtonDelayed + 0.5f);
        }

        RejectButton.onClick.AddListener(() =>
        {
            _callBack?.Invoke(false);
            CloseDialog();
            // With this switch on, rejecting shows the close-popup full-screen video, and
            // try_weapon_skip_ad also sets SkipRestartLevelFullScreenVideo, which suppresses the
            // next-level video in SuccessDialogController; otherwise the auto feed may run.
            if(GameConst.Instance.CloseFullScreen["switch"] != null && (int)GameConst.Instance.CloseFullScreen["switch"] >= 1)
            {
                GARRIVAN.UnityWrapper.showFullscreenVideo("close_pupop_fullscreen",(int code,string msg,JObject data,string strData)=>{
                    Debug.Log("showFullscreenVideo close_pupop_fullscreen succ code :" + code + ", data:" + strData);
                },(int code,string msg)=>{
                    Debug.Log("showFullscreenVideo close_pupop_fullscreen fail code :" + code + ", msg:" + msg);
                });
                if(GameConst.Instance.CloseFullScreen["try_weapon_skip_ad"] != null && (int)GameConst.Instance.CloseFullScreen["try_weapon_skip_ad"] >= 1)
                {
                    GameUIController.Instance.SkipRestartLevelFullScreenVideo = true;
                }
            }
            else if(GARRIVAN.SDKUtils.checkShowAutoFeed())
            {
                GARRIVAN.SDKUtils.autoJumpFeed();
            }
        });

        videoComponent.OnVideoVerify += OnVideoVerify;
        videoComponent.OnVideoClose += OnVideoClose;
    }

    public void ShowFeedAd()
    {
        GARRIVAN.SDKUtils.showdrawfeed("skin_try_ad","TrialWeaponDialogController");
    }

    public void Init(string weaponID, RenderTexture renderTexture, Action<bool> callBack = null)
    {
        _weaponID = weaponID;
        _callBack = callBack;
        WeaponIcon.texture = renderTexture;
        if(ConfigManager.Instance.weaponConfig[weaponID].Type == 1)
        {
            ShowText.sprite = ShowText1;
        }
        else
        {
            ShowText.sprite = ShowText2;
        }
    }
    
    public void OnVideoVerify()
    {
        // Relies on Init having set _weaponID. The analytics events run after CloseDialog inside
        // try/catch, so a failure there is only logged and the trial stays granted.
        _callBack?.Invoke(true);
        InventoryManager.Instance.TrialWeapon(_weaponID);
        GameUIController.Instance.ShowTips($"成功试用武器{ConfigManager.Instance.weaponConfig[_weaponID].Name}!");
        GameUIController.Instance.AlreadyVideo = true;
        CloseDialog();
        try
        {
            AnalysisManager.Instance.TriggerCustomEvent("try_weapon_level", new Dictionary<string,string>{{ "level", GameLevelManager.Instance.fakeLevelID.ToString()}});
            AnalysisManager.Instance.TriggerCustomEvent("try_weapon_type", new Dictionary<string,string>{{ "weapon_type", ConfigManager.Instance.weaponConfig[_weaponID].Type.ToString()}});
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void OnVideoClose()
    {

    }
}
