/*
 * Runs the level-failure dialog. Start picks the buttons by level type, wires rewarded-video
 * handlers, and decides whether and when to show feed or half-screen ads from the SDK delay value
 * and a level counter. A verified skip video advances the level and loads the next scene behind a
 * transition, and a verified revive resumes play. Restart and close reset the game to the main UI.
 * The handlers use the controllers stored by Init, so Init must run before any button can be
 * pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FailureDialogController : DialogBase
{
    public Button restartButton;
    
    public Button reviveButton;
    public Button skipButton;

    public Text levelText;

    public Button closeButton;

    public Sprite ReviveButtonWithVideoIcon;
    public Sprite SkipButtonWithVideoIcon;

    private GameController _gameController;
    private GameUIController _gameUIController;

    protected override void Start()
    {
        base.Start();
        // Boss levels offer revive and close, other levels offer skip, and restart is left as it
        // is on both.
        reviveButton.gameObject.SetActive(GameLevelManager.Instance.currentLevelConfig.IsBossLevel);
        skipButton.gameObject.SetActive(!GameLevelManager.Instance.currentLevelConfig.IsBossLevel);
        closeButton.gameObject.SetActive(GameLevelManager.Instance.currentLevelConfig.IsBossLevel);

        // With the video icon setting on, the revive and skip buttons get sprites that carry the
        // icon; a button without an Image keeps its look.
        if (GameConst.Instance.VideoIconState)
        {
            var reviveImage = reviveButton.GetComponent<Image>();
            if (reviveImage != null)
            {
                reviveImage.sprite = ReviveButtonWithVideoIcon;
            }

            var skipImage = skipButton.GetComponent<Image>(); 
            if (skipImage != null)
            {
                skipImage.sprite = SkipButtonWithVideoIcon;
            }
        }
        closeButton.onClick.AddListener(closeClick);
        restartButton.onClick.AddListener(OnRestartButtonClick);
        var skipButtonVerifier = skipButton.GetComponent<RewardVideoComponent>();
        if(skipButtonVerifier != null)
        {
            skipButtonVerifier.OnVideoVerify += () => {
                //放视频激励 过关
                GameLevelManager.Instance.LevelUp();

                GameLevelManager.Instance.LoadCurrentLevelScene(operation => {
                    // Activation is held off and released only from ShowTransition's callback, so
                    // the loaded scene does not switch in before that callback runs.
                    operation.allowSceneActivation = false;

                    GloablCanvasController.Instance.ShowTransition(0.65f, () =>
                    {
                        operation.allowSceneActivation = true;
                    });
                },operation => {
                    GloablCanvasController.Instance.HideTransition(0.5f, null);
                });

                GARRIVAN.SDKUtils.ReportUserGuideAsync(14);
                CloseDialog();
            };
            skipButtonVerifier.OnVideoClose += () => {
            };
        }
        
        var reviveButtonVerifier = reviveButton.GetComponent<RewardVideoComponent>();
        if (reviveButtonVerifier != null)
        {
            reviveButtonVerifier.OnVideoVerify += () => {
                // The Unity null check skips the revive if the dialog was destroyed before the
                // verification arrived.
                if(this)
                {
                    _gameController.Revive();
                    _gameUIController.InGameUI();
                    CloseDialog();
                }
                //放视频激励 复活
            };
            reviveButtonVerifier.OnVideoClose += () => {
            };
        }


        //打开原生的界面3
        GARRIVAN.SDKUtils.ReportUserGuideAsync(13);
        // totalLevel goes up by one each time this dialog starts, and the half-screen check below
        // uses the new value.
        GameLevelManager.Instance.totalLevel = GameLevelManager.Instance.totalLevel+1;
        int startLevel = GameConst.Instance.halfscreen_gameover_start_level;
        int halfscreenInterval = GameConst.Instance.halfscreen_gameover_interval;
        int totalLevel = GameLevelManager.Instance.totalLevel;
        // Half-screen shows from the start level on, once every interval levels: with start 3 and
        // interval 2, totals 3, 5 and 7 qualify, while 2, 4 and 6 do not.
        bool showHalfscreen = totalLevel>= startLevel&&(totalLevel - startLevel)% halfscreenInterval==0;
        float delayTime = GARRIVAN.SDKUtils.checkShowOverFeedAd();
        Debug.Log("打开原生的界面3 "+ delayTime + " "+ showHalfscreen);

        // With a feed delay and no half-screen, a delay above 1 hides restart for ButtonDelayed
        // seconds, then shows it and calls EndupShow delayTime seconds later. A delay of exactly 1
        // calls EndupShow as restart reappears. Both need AuditStatus 0 and a positive
        // ButtonDelayed; otherwise nothing extra is shown.
        if (delayTime > 0 && !showHalfscreen)
        {
            
            if (delayTime > 1 && GameConst.Instance.AuditStatus == 0)
            {
                if (GameConst.Instance.ButtonDelayed > 0 )
                {
                    restartButton.gameObject.SetActive(false);
                    Loom.QueueOnMainThreadWithDely(() =>
                    {
                        restartButton.gameObject.SetActive(true);
                        Invoke(nameof(EndupShow), delayTime);
                    }, GameConst.Instance.ButtonDelayed);
                }
            }
            else if (delayTime == 1 && GameConst.Instance.AuditStatus == 0 && GameConst.Instance.ButtonDelayed > 0)
            {
                restartButton.gameObject.SetActive(false);
                Loom.QueueOnMainThreadWithDely(() =>
                {
                    restartButton.gameObject.SetActive(true);
                    EndupShow();
                }, GameConst.Instance.ButtonDelayed);
            }

        }
        else
        {
            // Half-screen without a feed delay shows the interaction after
            // halfscreen_gameover_delayed seconds; when neither applies, no ad is scheduled.
            if (showHalfscreen && delayTime <= 0)
            {
                Loom.QueueOnMainThreadWithDely(() =>
                {
                    GARRIVAN.SDKUtils.showInteraction("halfscreen_gameover", null);
                }, GameConst.Instance.halfscreen_gameover_delayed);
            }
            else if (delayTime > 0 && showHalfscreen)
            {
                // When both apply, halfscreen_first_show of 1 gives the half-screen priority.
                // Otherwise the feed follows the same delayTime rules under AuditStatus 0, but
                // without hiding the restart button.
                if ( GameConst.Instance.halfscreen_first_show == 1)
                {
                    Loom.QueueOnMainThreadWithDely(() =>
                    {
                        GARRIVAN.SDKUtils.showInteraction("halfscreen_gameover", null);
                    },GameConst.Instance.halfscreen_gameover_delayed);
                }
                else if (delayTime > 1 && GameConst.Instance.AuditStatus == 0)
                {
                    Invoke(nameof(EndupShow), delayTime);
                }
                else if (delayTime == 1 && GameConst.Instance.AuditStatus == 0)
                {
                    EndupShow();
                }
            }
        }
    }

    /// <summary>
    /// Close resets the game and returns to the main UI without any ad handling, unlike restart.
    /// </summary>
    private void closeClick()
    {
        _gameController.ResetGame();
        _gameUIController.MainUI();
        CloseDialog();
    }

    //指定秒数调用endup
    public void EndupShow()
    {
        Debug.Log("打开原生的界面4 ");
        GARRIVAN.SDKUtils.showdrawfeed("endup_show_ad", "Mistake");
    }

    /// <summary>
    /// Stores the controllers the button handlers call and writes the displayed level, fakeLevelID,
    /// into the label.
    /// </summary>
    public void Init(GameController gameController, GameUIController gameUIController)
    {
        _gameController = gameController;
        _gameUIController = gameUIController;
        levelText.text = $@"第{GameLevelManager.Instance.fakeLevelID}关";
    }

    public void OnRestartButtonClick()
    {
        
        //restart_level_new
        

        GameConst.Instance.CounterRestartFullScreenParamTime++;

        // The full-screen video needs the time, switch and start keys set, switch at least 1, the
        // restart counter at time or more, the shown level at start or more, and the skip flag
        // off. With time 3, the third restart plays it and resets the counter to 0. Otherwise the
        // auto feed jump runs if the SDK check allows it.
        if(
            GameConst.Instance.RestartFullScreenParam["time"] != null &&
            GameConst.Instance.RestartFullScreenParam["switch"] != null &&
            GameConst.Instance.RestartFullScreenParam["start"] != null &&
            (int)GameConst.Instance.RestartFullScreenParam["switch"] >= 1 &&
            GameConst.Instance.CounterRestartFullScreenParamTime >= (int)GameConst.Instance.RestartFullScreenParam["time"] && GameLevelManager.Instance.fakeLevelID >= (int)GameConst.Instance.RestartFullScreenParam["start"] && !GameUIController.Instance.SkipRestartLevelFullScreenVideo
        )
        {
            GARRIVAN.UnityWrapper.showFullscreenVideo("restart_level_new", (int code, string msg, Newtonsoft.Json.Linq.JObject data, string strData) =>
            {
                Debug.Log("showFullscreenVideo restart_level_new succ code :" + code + ", data:" + strData);
            }, (int code, string msg) =>
            {
                Debug.Log("showFullscreenVideo restart_level_new fail code :" + code + ", msg:" + msg);
            });
            GameConst.Instance.CounterRestartFullScreenParamTime = 0;


        }
        else if (GARRIVAN.SDKUtils.checkShowAutoFeed())
        {
            GARRIVAN.SDKUtils.autoJumpFeed();
        }

        // Reset and the return to the main UI run after either ad path, and also when neither
        // runs.
        _gameController.ResetGame();
        _gameUIController.MainUI();
        CloseDialog();
    }
}
