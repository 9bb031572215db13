/*
 * Runs the level-complete dialog. Start counts the finished level and, from GameConst settings and
 * the SDK's feed-ad delay, decides whether and when an interstitial or feed ad is shown, possibly
 * holding back the next-level button meanwhile. Init plays a DOTween sequence that counts up the
 * money reward and, when an unowned avatar reward lies ahead, animates the progress bar toward it;
 * when the sequence ends it opens the avatar reward dialog or calls NextLevelButtonShow. Boss
 * levels offer a rewarded-video bonus first, and OnNextLevelButtonClick may show a video before
 * reloading the level scene behind a transition.
 */
using System.Linq;
using DG.Tweening;
using GARRIVAN;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using static GameController;

public class SuccessDialogController : DialogBase
{
    public Button nextLevelButton;
    public Text levelText;

    public Text MoneyRewardCount;

    public GameObject RandomAvatar;

    public Image ProgressImage;
    public Text ProgressText;
    public Text AvatarRemainText;
    public GameObject AvatarRewardDialogPrefab;

    public Button BossRewardButton;
    public Text BossRewardText;
    public Button BossRewardRejectButton;

    public GameObject VideoIcon;

    /// <summary>
    /// Backing values for the DOTween getters and setters in Init; MoneyTemp starts at 0, so on the
    /// first Init the money count rises from 0.
    /// </summary>
    long MoneyTemp;
    float progressTemp;

    bool _isBossLevel;

    /// <summary>
    /// Set when the boss reward video is verified; checked 2 seconds into NextLevelButtonShow to
    /// keep the reject button hidden.
    /// </summary>
    bool getReward;
    public Animator EffectAnimator;

    protected override void Start()
    {
        base.Start();
        nextLevelButton.onClick.AddListener(OnNextLevelButtonClick);
        BossRewardRejectButton.onClick.AddListener(OnNextLevelButtonClick);
        GARRIVAN.SDKUtils.ReportUserGuideAsync(12);
        GameLevelManager.Instance.totalLevel = GameLevelManager.Instance.totalLevel + 1;
        int startLevel = GameConst.Instance.halfscreen_gameover_start_level;
        int interval = GameConst.Instance.halfscreen_gameover_interval;
        int nowLevel = GameLevelManager.Instance.totalLevel;
        // True on startLevel and every interval-th level after it: with startLevel 3 and interval
        // 2, levels 3, 5 and 7 qualify and 4 does not. The modulo runs only once nowLevel reaches
        // startLevel, and from then on interval must be non-zero.
        bool isShow = nowLevel >= startLevel && ((nowLevel - startLevel) % interval) == 0;
        float delayTime = SDKUtils.checkShowOverFeedAd();
        Debug.Log("打开原生的界面1 " + delayTime + " " + isShow);
        // Cases: feed delay without the interval hit, the hit without a delay, both, or neither
        // (nothing shown). A delay strictly between 0 and 1 matches none of the inner branches,
        // and with ButtonDelayed at 0 or below the first branch shows nothing.
        if(delayTime > 0 && !isShow)
        {
            if(delayTime > 1 && GameConst.Instance.AuditStatus == 0)
            {
                if(GameConst.Instance.ButtonDelayed > 0)
                {
                    nextLevelButton.gameObject.SetActive(false);
                    Loom.QueueOnMainThreadWithDely(() => {
                        nextLevelButton.gameObject.SetActive(true);
                        // Invoke looks the method up by name, so renaming EndupShow silently stops
                        // this call and the one further down.
                        Invoke("EndupShow", delayTime);
                    }, GameConst.Instance.ButtonDelayed);
                }
            }
            else if(delayTime == 1 && GameConst.Instance.AuditStatus == 0)
            {
                if(GameConst.Instance.ButtonDelayed > 0)
                {
                    nextLevelButton.gameObject.SetActive(false);
                    Loom.QueueOnMainThreadWithDely(() => {
                        nextLevelButton.gameObject.SetActive(true);
                        EndupShow();
                    }, GameConst.Instance.ButtonDelayed);
                }
            }
        }
        else if (isShow && delayTime <= 0)
        {
            Loom.QueueOnMainThreadWithDely(() =>
            {
                SDKUtils.showInteraction("halfscreen_gameover",null);
            }, GameConst.Instance.halfscreen_gameover_delayed);
        }
        else if(delayTime > 0 && isShow)
        {
            // When both conditions hold, halfscreen_first_show set to 1 makes the interstitial win
            // over the feed ad.
            if(GameConst.Instance.halfscreen_first_show == 1)
            {
                Loom.QueueOnMainThreadWithDely(() =>
                {
                    SDKUtils.showInteraction("halfscreen_gameover",null);
                }, GameConst.Instance.halfscreen_gameover_delayed);
            }
            else if(delayTime > 1 && GameConst.Instance.AuditStatus == 0)
            {
                Invoke("EndupShow", delayTime);
            }
            else if(delayTime == 1 && GameConst.Instance.AuditStatus == 0)
            {
                EndupShow();
            }
        }
    }

    public void EndupShow()
    {
        Debug.Log("打开原生的界面2");
        GARRIVAN.SDKUtils.showdrawfeed("endup_show_ad","Mistake");
    }

    public void Init(long moneyRewardCount, bool isBossLevel)
    {
        _isBossLevel = isBossLevel;

        var level = GameLevelManager.Instance.fakeLevelID;

        var sequence = DOTween.Sequence();

        levelText.text = $"第{GameLevelManager.Instance.fakeLevelID}关";

        sequence.Insert(0, DOTween.To(() =>
        {
            return MoneyTemp;
        }, x =>
        {
            MoneyTemp = x;
            MoneyRewardCount.text = $"+{MoneyTemp}";
        }, moneyRewardCount, 1));


        // Reward levels are the config keys parsed as integers and sorted ascending; int.Parse
        // throws if a key is not a number.
        var avatarLevelReward = ConfigManager.Instance.avatarRewardConfig.Keys.ToList().Select(x => int.Parse(x)).ToList();
        avatarLevelReward.Sort((x, y) =>
        {
            return x.CompareTo(y);
        });

        if (avatarLevelReward.Count > 0 && level <= avatarLevelReward[avatarLevelReward.Count - 1])
        {
            // min becomes the largest reward level below the current level (0 if none) and max the
            // first reward level at or above it. Example: keys 5, 10, 20 and level 7 give min 5
            // and max 10.
            int min = 0;
            int max = avatarLevelReward[avatarLevelReward.Count - 1];
            for (int i = 0; i < avatarLevelReward.Count; ++i)
            {
                if (avatarLevelReward[i] < level)
                {
                    min = avatarLevelReward[i];
                }
                else
                {
                    max = avatarLevelReward[i];
                    break;
                }
            }
            if (!InventoryManager.Instance.Avatars.Contains(ConfigManager.Instance.avatarRewardConfig[max.ToString()]))
            {
                RandomAvatar.SetActive(true);
                var all = max - min;
                var remain = level - min;
                if(all == remain)
                {
                    AvatarRemainText.text = $"恭喜解锁新皮肤!";
                }
                else
                {
                    AvatarRemainText.text = $"还差<color=#FADD37>{(all - remain)}关</color>解锁新皮肤";
                }

                // The bar starts one level behind and animates to the current level at time 1,
                // after the money count. With min 5, max 10 and level 7: all 5, remain 2, so it
                // goes from 20% to 40% with 3 levels remaining; at level 10 it goes from 80% to
                // 100% with the completion text.
                progressTemp = (float)(remain - 1) / (float)all;
                ProgressImage.fillAmount = progressTemp;
                ProgressText.text = $"{Mathf.Round(progressTemp * 100)}%";

                sequence.Insert(1, DOTween.To(() =>
                    {
                        return progressTemp;
                    }, x =>
                    {
                        progressTemp = x;
                        ProgressImage.fillAmount = progressTemp;
                        ProgressText.text = $"{Mathf.Round(progressTemp * 100)}%";
                    }, (float)remain / (float)all, 1));
            }
        }

        sequence.onComplete += () =>
        {
            // Unity's destroyed-object check: if the dialog is gone when the sequence ends,
            // nothing happens.
            if(!this || !gameObject)
            {
                return;
            }
            // Only a level that is itself a reward key, with that avatar not yet owned, opens the
            // avatar dialog, which receives this controller; every other level goes straight to
            // NextLevelButtonShow.
            if(ConfigManager.Instance.avatarRewardConfig.ContainsKey(level.ToString()) && !InventoryManager.Instance.Avatars.Contains(ConfigManager.Instance.avatarRewardConfig[level.ToString()]))
            {
                var avatarDialog = GameObject.Instantiate(AvatarRewardDialogPrefab, GameUIController.Instance.transform).GetComponent<AvatarRewardDialogController>();
                avatarDialog.Init(this, ConfigManager.Instance.avatarRewardConfig[level.ToString()]);
            }
            else
            {
                NextLevelButtonShow();
            }
        };

        var video = BossRewardButton.GetComponent<RewardVideoComponent>();
        if (video != null)
        {
            // A verified boss video pays the bonus, sets AlreadyVideo (which skips the video check
            // in OnNextLevelButtonClick) and swaps the boss buttons for the regular next-level
            // button.
            video.OnVideoVerify += () =>
            {
                getReward = true;
                GameUIController.Instance.AlreadyVideo = true;
                InventoryManager.Instance.ChangeMoney(GameConst.Instance.BOSS_REWARD, 3f);
                GameUIController.Instance.ShowTips($"恭喜获得金钱{GameConst.Instance.BOSS_REWARD}!");
                BossRewardButton.gameObject.SetActive(false);
                BossRewardRejectButton.gameObject.SetActive(false);
                nextLevelButton.gameObject.SetActive(true);
            };
            video.OnVideoClose += () =>
            {

            };
        }
        

        //屏蔽底部的视频icon
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);
    }

    public void NextLevelButtonShow()
    {
        if(_isBossLevel)
        {
            BossRewardText.text = $"+{GameConst.Instance.BOSS_REWARD}";
            BossRewardButton.gameObject.SetActive(true);
            EffectAnimator.SetFloat("RotateSpeed", 1.5f);

            CanvasGroup cg = BossRewardButton.GetComponent<CanvasGroup>();
            if (cg)
            {
                cg.alpha = 0;
                cg.DOFade(1, 1f);
            }

            // The reject button appears 2 seconds after the boss reward button, only if the reward
            // was not taken meanwhile; the early return covers a dialog destroyed in those 2
            // seconds.
            Loom.QueueOnMainThreadWithDely(() => {
                if (!this)
                {
                    return;
                }
                if (!getReward)
                {
                    BossRewardRejectButton.gameObject.SetActive(true);
                }
          
                CanvasGroup rejectCanvasGroup = BossRewardRejectButton.GetComponent<CanvasGroup>();
                if (rejectCanvasGroup)
                {
                    rejectCanvasGroup.alpha = 0;
                    rejectCanvasGroup.DOFade(1, 1f);
                }
            }, 2);

        }
        else
        {
            nextLevelButton.gameObject.SetActive(true);
            CanvasGroup cg = nextLevelButton.GetComponent<CanvasGroup>();
            if (cg)
            {
                cg.alpha = 0;
                cg.DOFade(1, 1f);
            }
        }
    }

    public void OnNextLevelButtonClick()
    {
        // The counter grows on every click and resets only when a video is shown, so with num 3
        // the third click can show one; clicks that fail other conditions still count.
        GameConst.Instance.CounterLevelFullScreenParamNum++;
        // A missing JObject key indexes as null, so each key is checked before its int cast; an
        // earlier verified video, any skip flag or a boss level suppresses the video.
        if(!GameUIController.Instance.AlreadyVideo && GameConst.Instance.LevelFullScreenParam["num"]!= null &&
        GameConst.Instance.LevelFullScreenParam["switch"] != null && GameConst.Instance.LevelFullScreenParam["start"] != null
        && (int)GameConst.Instance.LevelFullScreenParam["switch"] >= 1 && GameConst.Instance.CounterLevelFullScreenParamNum >= (int)GameConst.Instance.LevelFullScreenParam["num"]
        && GameLevelManager.Instance.fakeLevelID >= (int)GameConst.Instance.LevelFullScreenParam["start"]
        && !GameUIController.Instance.SkipNextLevelFullScreenVideo && !GameUIController.Instance.SkipRestartLevelFullScreenVideo && !GameLevelManager.Instance.currentLevelConfig.IsBossLevel)
        {
            // A reward video replaces the full-screen video when its switch is on, the level is
            // past its start and a random draw in [0, 1] is at most rate.
            if(GameConst.Instance.LevelRewardAdSwitcher["switch"] != null && (int)GameConst.Instance.LevelRewardAdSwitcher["switch"] >= 1
            && GameConst.Instance.LevelRewardAdSwitcher["start"] != null && (int)GameConst.Instance.LevelRewardAdSwitcher["start"] < GameLevelManager.Instance.fakeLevelID
            && GameConst.Instance.LevelRewardAdSwitcher["rate"] != null && UnityEngine.Random.Range(0,1f) <= (float)GameConst.Instance.LevelRewardAdSwitcher["rate"])
            {
                GARRIVAN.UnityWrapper.showRewardVideo("next_level_reward_ad",(int code, string msg, JObject data,string dataStr)=>{
                    Debug.Log("showRewardVideo suc code: "+code + ", data: "+ dataStr);
                },(int code, string msg)=>{
                    Debug.Log("showRewardVideo fail code: "+code + ", msg: "+ msg);
                });
            }
            else
            {
                GARRIVAN.UnityWrapper.showFullscreenVideo("next_level_new",(int code,string msg,JObject data,string strData)=>{
                    Debug.Log("showFullscreenVideo next_level_new succ code :" + code + ", data:" + strData);
                },(int code,string msg)=>{
                    Debug.Log("showFullscreenVideo next_level_new fail code :" + code + ", msg:" + msg);
                });
            }
            GameConst.Instance.CounterLevelFullScreenParamNum = 0;
        }
        else if(GARRIVAN.SDKUtils.checkShowAutoFeed())
        {
            GARRIVAN.SDKUtils.autoJumpFeed();
        }

        GARRIVAN.SDKUtils.ReportUserGuideAsync(14);
        GameUIController.Instance.ShowLoadingMask();
        CloseDialog();
        GameLevelManager.Instance.LoadCurrentLevelScene((operation) => {
            // Scene activation waits until the 0.65 s transition has covered the screen; the
            // second callback then hides it over 0.5 s.
            operation.allowSceneActivation = false;

            GloablCanvasController.Instance.ShowTransition(0.65f, () =>
            {
                operation.allowSceneActivation = true;
            });
        }, (operation) =>
        {
            GloablCanvasController.Instance.HideTransition(0.5f);

        });
    }


}
