/*
 * A persistent global canvas, reachable through Instance, which is set in Awake and kept across
 * scene loads. It owns the loading page and progress bar, a download-size readout, a full-screen
 * fade transition and the escape-key handler. Dialogs add close actions to ExitActions; each
 * escape press removes and runs the newest one. Only when that list is empty does escape go on to
 * the SDK exit prompt, with a fullscreen video first when config enables it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Collections.Generic;

public class GloablCanvasController : MonoBehaviour
{
    static GloablCanvasController _instance;
    
    public static GloablCanvasController Instance => _instance;
    
    public CanvasGroup LoadingPage;
    public Image LoadedBar;
    public Text DownloadTips;
    public Image TransitionImage;
    Tweener loadingTweener;
    float loadingTarget;
    Sequence tipsSequence;
    public GameObject Logo;
    public GameObject IOSLogo;

    public AnimationCurve TransitionFadeOutCurve;
    public AnimationCurve TransitionFadeInCurve;
    
    [Header("退出游戏弹窗")]
    public GameObject ExitConfirmDialog;
    ExitConfirmDialogController exitConfirmDialogController;

    /// <summary>
    /// Used as a stack: the last entry added is the first one escape runs.
    /// </summary>
    List<Action> exitActions = new List<Action>();
    public List<Action> ExitActions => exitActions;
    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Fixed to false, so the standard Logo shows and IOSLogo is hidden.
        bool isIos = false;
        
        Logo.SetActive(!isIos);
        IOSLogo.SetActive(isIos);
    }

    public void ShowLoadingPage()
    {
        LoadingPage.alpha = 1f;
    }

    public void HideLoadingPage()
    {
        LoadingPage.alpha = 0f;
    }


    public void SetLoadProgressBar(float fillAmount){
        // Runs on the main thread through Loom, so callers need not be on it.
        Loom.QueueOnMainThread(()=> {
            // The bar only moves forward; a value not above the bar or the target it moves to is
            // ignored, and a new target replaces the running tween.
            if(LoadedBar.fillAmount >= fillAmount || loadingTarget >= fillAmount)return;
            // Example: with the bar at 0.3 and tweening to 0.6, a call with 0.5 is ignored, while
            // a call with 0.8 replaces the tween and animates from the current fill to 0.8 over 1
            // s.
            loadingTarget = fillAmount;
            loadingTweener?.Kill();
            loadingTweener = DOTween.To(()=>LoadedBar.fillAmount,x=>LoadedBar.fillAmount = x,fillAmount,1f);
        });
    }

    public void UpdateDownloadTips(ulong completeBytes, ulong totalBytes){
        // Integer division gives whole kilobytes; 2560 of 10240 bytes reads "2 kb / 10 kb".
        DownloadTips.text = $"{(completeBytes / 1024)} kb / {(totalBytes / 1024)} kb";
    }
    
    public void DismissDownloadTips()
    {
        DownloadTips.text = "";
    }
    
    private void Update() {
        CheckEscape();
    }

    public void ShowTransition(float time = 0.3f,Action completeCallback = null)
    {
        TransitionImage.gameObject.SetActive(true);
        // Resets alpha to 0 before fading to 1, so the fade always starts from clear, even if an
        // earlier transition left the image opaque.
        TransitionImage.color = new Color(TransitionImage.color.r, TransitionImage.color.g, TransitionImage.color.b, 0);
        TransitionImage.DOFade(1f, time).OnComplete(()=>{
            completeCallback?.Invoke();
        }).SetEase(TransitionFadeOutCurve);
    }

    public void HideTransition(float time = 0.3f,Action completeCallback = null)
    {
        TransitionImage.DOFade(0f, time).OnComplete(()=>{
            completeCallback?.Invoke();
            // The image is deactivated only after the fade to 0 finishes and the callback has run.
            TransitionImage.gameObject.SetActive(false);
        }).SetEase(TransitionFadeInCurve);
    }
    
    public void CheckEscape(){
        if(Input.GetKeyDown(KeyCode.Escape)){
            // The newest open dialog closes first; the exit path runs only when none is open.
            if(exitActions.Count > 0){
                Action close = exitActions[exitActions.Count - 1];
                exitActions.RemoveAt(exitActions.Count - 1);
                close();
                return;
            }
            // The SDK exit prompt waits 0.1 s normally, or 1 s when the fullscreen video is shown
            // first.
            float exitDelay = 0.1f;
            // The video is shown only when ExitShowFullscreen is 1 and AuditStatus is 0.
            if(GameConst.Instance.ExitShowFullscreen == 1 && GameConst.Instance.AuditStatus == 0){
                exitDelay = 1f;
                GARRIVAN.UnityWrapper.showFullscreenVideo("exit_show_fullscreen",
                    (int code, string msg, Newtonsoft.Json.Linq.JObject data, string strData) => {
                    Debug.Log("showFullscreenVideo exit_show_fullscreen succ code :" + code + ", data:" + strData);
                    },
                    (int code, string msg) => {
                    Debug.Log("showFullscreenVideo exit_show_fullscreen fail code :" + code + ", msg:" + msg);
                    }
                );

            }
            Loom.QueueOnMainThreadWithDely(()=>{
                GARRIVAN.SDKUtils.showExit();
            },exitDelay);
        }
    }
}
