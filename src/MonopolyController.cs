using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DuloGames.UI;
using GARRIVAN;
using Plugins;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MonopolyController : MonoBehaviour
{
    #region 转盘相关

    [Header("转盘相关")] public MonopolyNode[] nodes;
    public GameObject Player;
    public PlayableDirector Director;
    
    #endregion
    
    #region 骰子相关
    
    [Header("骰子相关")] public GameObject DiceBlock;
    public GameObject RollDice;
    public GameObject[] FinalNumDice;
    public CanvasGroup DiceBG;

    #endregion

    #region 转圈奖励

    [Header("转圈奖励")] public Image FinalRewardImage;
    public RectTransform Progress;
    public Text ProgressText;
    public Text FinalRewardText;
    public GameObject[] Masks;
    public GameObject ProgressBlock;

    #endregion

    #region 倒计时

    [Header("倒计时")] public GameObject TimeClockBlock;
    public Text TimeClockText;
    public GameObject NearTimeClockBlock;

    #endregion

    #region 基础按钮

    [Header("基础按钮")] 
    public Toggle autoRollTogge;
    public Button CloseButton;

    #endregion

    #region 文本

    [Header("文本")] public Text MoneyText;
    public Text DiamondText;
    public Text MonopolyTimesText;
    public Text ExpiredText;

    #endregion

    #region 功能按钮

    [Header("功能按钮")]
    public RewardVideoComponent VideoGetTimesButton;
    public Button DiamondGetTimesButton;
    public Button RollButton;
    public CanvasGroup GetTimesBlock;
    public CanvasGroup RollBlock;
    public CanvasGroup ToggleBlock;
    public GameObject VideoIcon;

    #endregion

    
    #region 小提示

    [Header("Tips")] public Transform Tips;
    public Text TipsText;
    public CanvasGroup TipsCanvasGroup;

    #endregion

    #region 奖励UI

    [Header("奖励UI")] public Image RewardIcon;
    public Text RewardText;
    public CanvasGroup RewardCanvasGroup;
    public Transform RewardUITransform;
    public Transform RewardTransform;
    public Camera MonopolyCamera;
    public RectTransform MonopolyRenderTransform;
    public Sprite MoneySprite;
    public Sprite DiamondSprite;

    #endregion

    #region Banner

    [Header("Banner")] public GameObject BannerBlock;
    
    #endregion

    #region 私有变量

    private MonopolyState monopolyState;

    private Sequence tipsSequence;
    private Sequence rewardSequence;
    
    private bool closeClicked;

    private double _playTime;

    #endregion

    private void Awake()
    {
        MonopolyManager.Instance.CheckExpired();
        autoRollTogge.isOn = MonopolyManager.Instance.AutoRoll;
    }

    void Start()
    {
        //编辑器默认开启视频图标显示
#if UNITY_EDITOR
        VideoIcon.SetActive(true);
#else
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);
#endif
        
        monopolyState = MonopolyState.ReadyState;

        autoRollTogge.onValueChanged.AddListener(value =>
        {
            MonopolyManager.Instance.AutoRoll = value;
            if (value)
            {
                Roll();
            }
        });
        
        CloseButton.onClick.AddListener(() =>
        {
            closeClicked = true;
            if(monopolyState != MonopolyState.ReadyState)
                return;
            monopolyState = MonopolyState.ExitState;
            Exit();
            if (GameConst.Instance.halfscreen_backhome_delayed > 0 && SDKUtils.checkIntervalTimeShowCloseBtnInteraction())
            {
                Loom.QueueOnMainThreadWithDely(()=>
                {
                    SDKUtils.showInteraction("halfscreen_backhome", null);
                }, GameConst.Instance.halfscreen_backhome_delayed);   
            }
        });
        ////获取次数按钮相关
        VideoGetTimesButton.OnVideoVerify += () =>
        {
            MonopolyManager.Instance.ChangeMonopolyTimes(3);
            ShowTips("恭喜获得3次投掷次数!");
        };
        DiamondGetTimesButton.onClick.AddListener(() =>
        {
            if (InventoryManager.Instance.Diamond >= 100)
            {
                InventoryManager.Instance.ChangeDiamond(-100, 0);
                TweenTo(DiamondText, InventoryManager.Instance.Diamond);
                MonopolyManager.Instance.ChangeMonopolyTimes(3);
                ShowTips("恭喜获得3次投掷次数!");
            }
            else
            {
                ShowTips("钻石不足!");
            }
        });
        //投掷相关
        RollButton.onClick.AddListener(Roll);
        MonopolyTimesText.text = String.Format("{0}次", MonopolyManager.Instance.MonopolyTimes);
        MonopolyManager.Instance.OnMonopolyTimesChanged += OnMonopolyTimesChanged;
        UpdateButtonBlock();
        
        //初始化转盘
        InitMonopoly();
        
        if (SDKUtils.checkShowAutoFeed())
        {
            SDKUtils.autoJumpFeed();
        }
    }

    private void OnDestroy()
    {
        MonopolyManager.Instance.OnMonopolyTimesChanged -= OnMonopolyTimesChanged;
        tipsSequence?.Kill();
        rewardSequence?.Kill();
    }

    public void Exit()
    {
        SceneManager.UnloadSceneAsync("MonopolyScene", UnloadSceneOptions.UnloadAllEmbeddedSceneObjects).completed +=
            asyncOperation =>
            {
                AssetBundlesManager.Instance.UnloadAB("monopolyscene", true);
            };
    }

    #region 转盘相关
    
    private double timePerStage = (16.0d/3)/16;
    
    public void InitMonopoly()
    {
        if (nodes.Length > ConfigManager.Instance.monopolyConfig.RewardItems.Length)
        {
            Debug.LogError("奖励配置少于节点数!");
        }

        // 随机奖励
        for (int i = 0; i < nodes.Length; i++)
        {
            nodes[i].rewardItem = ConfigManager.Instance.monopolyConfig.RewardItems[i];
            remainNodeIndexList.Add(i);
        }

        MonopolyManager.Instance.Nodes = nodes;
        
        //先把骰子停在当前位置，根据建筑状态判断灰化与否
        for (int i = 0; i < nodes.Length; i++)
        {
            if (i != 0 && i <= MonopolyManager.Instance.CurrentPosition)
            {
                nodes[i].node.material.SetFloat("_GrayWeight", 1);
                remainNodeIndexList.Remove(i);
            }
            else
            {
                nodes[i].node.material.SetFloat("_GrayWeight", 0);
            }
        }

        Director.time = MonopolyManager.Instance.CurrentPosition * timePerStage;
        var currentNodePosition = nodes[MonopolyManager.Instance.CurrentPosition].node.transform.position;
        Player.transform.position = new Vector3(currentNodePosition.x, Player.transform.position.y, currentNodePosition.z);
        if(MonopolyManager.Instance.CurrentPosition <=3 )
            Player.transform.rotation = Quaternion.Euler(0, -90, 0); 
        else if (MonopolyManager.Instance.CurrentPosition <= 7)
            Player.transform.rotation = Quaternion.Euler(0, 0, 0); 
        else if(MonopolyManager.Instance.CurrentPosition <=11)
            Player.transform.rotation = Quaternion.Euler(0, 90, 0); 
        else
            Player.transform.rotation = Quaternion.Euler(0, 180, 0); 
        nodes[MonopolyManager.Instance.CurrentPosition].node.transform.localPosition = new Vector3(0,-2.75f,0);
        
        //进度条相关
        ProgressText.text = string.Format("{0}/25次", Mathf.Min(MonopolyManager.Instance.PassFinalTimes, 25));
        Progress.sizeDelta = new Vector2(MonopolyManager.Instance.PassFinalTimes/25f * 445,Progress.sizeDelta.y);
        
        //最终奖励
        if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Money)
        {
            FinalRewardImage.sprite = MoneySprite;
            FinalRewardText.text = string.Format("+{0}", MonopolyManager.Instance.FinalReward.ItemCount);
        }
        else if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Diamond)
        {
            FinalRewardImage.sprite = DiamondSprite;
            FinalRewardText.text = string.Format("+{0}", MonopolyManager.Instance.FinalReward.ItemCount);
        }
        else if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Weapon)
        {
            FinalRewardImage.sprite = ResourceManager.Instance.LoadResource<Sprite>(String.Format("GunSprite/{0}.png", ConfigManager.Instance.weaponConfig[MonopolyManager.Instance.FinalReward.ItemID].SpritePrefab));
            FinalRewardText.text = "+1";
        }
        else
        {
            FinalRewardImage.sprite = ResourceManager.Instance.LoadResource<Sprite>(String.Format("AvatarSprite/{0}.png", ConfigManager.Instance.avatarConfig[MonopolyManager.Instance.FinalReward.ItemID].SpritePrefab));
            FinalRewardText.text = "+1";
        }
        
        //货币
        MoneyText.text = InventoryManager.Instance.Money.ToString();
        DiamondText.text = InventoryManager.Instance.Diamond.ToString();
        ExpiredText.text = String.Format("还有{0}天结束", MonopolyManager.Instance.RemainDays().ToString());

        if (MonopolyManager.Instance.PassFinalTimes >= 5)
        {
            Masks[0].SetActive(true);
        }
        if (MonopolyManager.Instance.PassFinalTimes >= 10)
        {
            Masks[1].SetActive(true);
        }
        if (MonopolyManager.Instance.PassFinalTimes >= 25)
        {
            Masks[2].SetActive(true);
            ProgressBlock.SetActive(false);
            TimeClockBlock.SetActive(true);
            NearTimeClockBlock.SetActive(false);
        }
    }

    private List<int> remainNodeIndexList = new List<int>();

    public void Roll()
    {
        if(monopolyState != MonopolyState.ReadyState)
            return;
        int randomNumber = MonopolyManager.Instance.Roll();
        if (randomNumber <= 0)
        {
            return;
        }
        monopolyState = MonopolyState.RollState;
        StartCoroutine(PlayRollAnimation(randomNumber));
    }

    IEnumerator PlayRollAnimation(int randomNumber)
    {
        DiceBlock.SetActive(true);
        RollDice.gameObject.SetActive(true);
        DiceBG.DOKill();
        DiceBG.alpha = 0;
        DiceBG.DOFade(1, 0.3f);
        yield return YieldHelper.WaitForSeconds(0.7f);
        RollDice.gameObject.SetActive(false);
        for (int i = 0; i < FinalNumDice.Length; i++)
        {
            if (i + 1 == randomNumber)
            {
                FinalNumDice[i].SetActive(true);
            }
            else
            {
                FinalNumDice[i].SetActive(false);
            }
        }
        yield return YieldHelper.WaitForSeconds(0.3f);
        DiceBG.DOKill();
        DiceBG.DOFade(0, 0.2f);
        StartCoroutine(HideRollStage());
        monopolyState = MonopolyState.WalkState;
        StartCoroutine(PlayWalkAnimation(randomNumber));
    }

    IEnumerator HideRollStage()
    {
        yield return YieldHelper.WaitForSeconds(0.5f);
        DiceBlock.SetActive(false);
        for (int i = 0; i < FinalNumDice.Length; i++)
        {
            FinalNumDice[i].SetActive(false);
        }
    }

    IEnumerator PlayWalkAnimation(int randomNumber)
    {
        yield return Play(randomNumber * timePerStage);
        if (closeClicked)
        {
            monopolyState = MonopolyState.ExitState;
            yield return YieldHelper.WaitForSeconds(0.7f);
            Exit();
            yield break;
        }
        monopolyState = MonopolyState.ReadyState;
        Director.time = MonopolyManager.Instance.CurrentPosition * timePerStage;
        if (MonopolyManager.Instance.AutoRoll)
        {
            Loom.QueueOnMainThreadWithDely(() =>
            {
                if (this && this.gameObject)
                {
                    Roll();
                }
            }, 0.2f);
        }
    }

    IEnumerator Play(double playTime)
    {
        bool reachFinal = false;
        _playTime = playTime;
        Director.Play();
        while (_playTime > 0)
        {
            _playTime -= Time.deltaTime;
            if (remainNodeIndexList != null && remainNodeIndexList.Count > 0)
            {
                var index = -1;
                for (int i = 0, count = remainNodeIndexList.Count; i < count; i++)
                {
                    if (remainNodeIndexList[i] != 0 && Director.time > timePerStage * remainNodeIndexList[i] - timePerStage/2)
                    {
                        index = remainNodeIndexList[i];
                        break;
                    }
                }

                remainNodeIndexList.Remove(index);
                if (index > 0)
                {
                    Loom.QueueOnMainThreadWithDely(() =>
                    {
                        if (this && this.gameObject && nodes != null && nodes[index].node != null)
                        {
                            nodes[index].node.material.SetFloat("_GrayWeight", 1);
                            ReachAt(index);
                        }
                    }, (float)timePerStage/2);
                }

                if (remainNodeIndexList.Contains(0) && Director.time > timePerStage * 16 - timePerStage/2)
                {
                    remainNodeIndexList.Remove(0);
                    Loom.QueueOnMainThreadWithDely(() =>
                    {
                       if (this && this.gameObject && nodes != null && nodes[0].node != null)
                       {
                           nodes[0].node.material.SetFloat("_GrayWeight", 1);
                           ReachAt(0);
                       } 
                    }, (float)timePerStage/2);
                    reachFinal = true;
                }
            }
            yield return null;
        }

        Director.Pause();
        if (reachFinal)
        {
            yield return YieldHelper.WaitForSeconds(0.5f);
        }
    }
    
    public void ReachAt(int index)
    {
        if (MonopolyManager.Instance.CurrentPosition == index)
        {
            //到达建筑，奖励弹出
            ShowRewardUI(nodes[index].node.transform, (ItemType) nodes[index].rewardItem.ItemType,
                nodes[index].rewardItem.ItemCount);
            if (nodes[index].rewardItem.ItemType == (int) ItemType.Money)
            {
                TweenTo(MoneyText, InventoryManager.Instance.Money);
            }
            else
            {
                TweenTo(DiamondText, InventoryManager.Instance.Diamond);
            }
        }
        
        if (index == 0)
        {
            //特殊判断
            Loom.QueueOnMainThreadWithDely(() =>
            {
                if (this && this.gameObject && ProgressText != null)
                {
                    ProgressText.text = String.Format("{0}/25次", MonopolyManager.Instance.PassFinalTimes);
                    if (MonopolyManager.Instance.PassFinalTimes >= 25)
                    {
                        ProgressBlock.SetActive(false);
                        TimeClockBlock.SetActive(true);
                        NearTimeClockBlock.SetActive(false);
                    }
                    
                }
            },0.5f);
            
            Progress.DOSizeDelta(new Vector2(MonopolyManager.Instance.PassFinalTimes/25f * 445,Progress.sizeDelta.y), 0.5f);
            
            if (MonopolyManager.Instance.PassFinalTimes == 5)
            {
                ShowTips(string.Format("恭喜获得现金{0}!", 100));
                TweenTo(MoneyText, InventoryManager.Instance.Money);
                Masks[0].SetActive(true);
            }
            else if (MonopolyManager.Instance.PassFinalTimes == 10)
            {
                ShowTips(string.Format("恭喜获得钻石{0}!", 250));
                TweenTo(DiamondText, InventoryManager.Instance.Diamond);
                Masks[1].SetActive(true);
            }
            else if (MonopolyManager.Instance.PassFinalTimes == 25)
            {
                if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Money)
                {
                    ShowTips(string.Format("恭喜获得现金{0}!", MonopolyManager.Instance.FinalReward.ItemCount));
                    TweenTo(MoneyText, InventoryManager.Instance.Money);
                }
                else if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Diamond)
                {
                    ShowTips(string.Format("恭喜获得钻石{0}!", MonopolyManager.Instance.FinalReward.ItemCount));
                    TweenTo(DiamondText, InventoryManager.Instance.Diamond);
                }
                else if (MonopolyManager.Instance.FinalReward.ItemType == (int) ItemType.Weapon)
                {
                    ShowTips(string.Format("恭喜获得武器{0}!", 
                        ConfigManager.Instance.weaponConfig[MonopolyManager.Instance.FinalReward.ItemID].Name));
                }
                else
                {
                    ShowTips(string.Format("恭喜获得皮肤{0}!",
                        ConfigManager.Instance.avatarConfig[MonopolyManager.Instance.FinalReward.ItemID].Name));
                }

                Masks[2].SetActive(true);
            }

            ClearGray();
        }
    }

    public void ClearGray()
    {
        remainNodeIndexList.Clear();
        for (int i = 0; i < nodes.Length; i++)
        {
            remainNodeIndexList.Add(i);
            if (i != 0)
            {
                int j = i;
                Loom.QueueOnMainThreadWithDely(() =>
                {
                    if (this && this.gameObject && nodes != null && nodes[j].node != null)
                    {
                        nodes[j].node.material.SetFloat("_GrayWeight", 0);
                    }
                }, i * 0.035f);
            }
        }

        Loom.QueueOnMainThreadWithDely(() =>
        {
            if (this && this.gameObject && nodes != null && nodes[0].node != null)
            {
                nodes[0].node.material.SetFloat("_GrayWeight", 0);
            }
        },  0.56f);
    }

    #endregion

    #region 次数按钮相关

    public void OnMonopolyTimesChanged()
    {
        MonopolyTimesText.text = String.Format("{0}次", MonopolyManager.Instance.MonopolyTimes);
        UpdateButtonBlock();
    }

    public void UpdateButtonBlock()
    {
        if (MonopolyManager.Instance.MonopolyTimes > 0)
        {
            var _isRollFirstShow = !RollBlock.gameObject.activeInHierarchy;
            var _isToggleFirstShow = !ToggleBlock.gameObject.activeInHierarchy;
            
            GetTimesBlock.gameObject.SetActive(false);
            RollBlock.gameObject.SetActive(true);
            ToggleBlock.gameObject.SetActive(true);

            if (_isRollFirstShow)
            {
                RollBlock.alpha = 0;
                RollBlock.DOFade(1, 1);
            }
            if (_isToggleFirstShow)
            {
                ToggleBlock.alpha = 0;
                ToggleBlock.DOFade(1, 1);
            }
        }
        else
        {
            var _isFirstShow = !GetTimesBlock.gameObject.activeInHierarchy;
            GetTimesBlock.gameObject.SetActive(true);
            RollBlock.gameObject.SetActive(false);
            ToggleBlock.gameObject.SetActive(false);
            if (_isFirstShow)
            {
                GetTimesBlock.alpha = 0;
                GetTimesBlock.DOFade(1, 1);
            }
        }
    }

    #endregion

    #region 小提示

    
    public void ShowTips(string tips)
    {
        TipsText.text = tips;
        TipsCanvasGroup.alpha = 0;
        Tips.localPosition = Vector3.zero;
        
        if (tipsSequence != null)
        {
            tipsSequence.Restart();
            return;
        }
        tipsSequence = DOTween.Sequence();
        tipsSequence.Append(
                DOTween.To(() => TipsCanvasGroup.alpha, x => TipsCanvasGroup.alpha = x, 1, 0.5f))
            .Insert(0, Tips.DOLocalMoveY(50, 1.6f));
        tipsSequence.AppendInterval(0.8f);
        tipsSequence.Insert(1.3f,
            DOTween.To(() => TipsCanvasGroup.alpha, x => TipsCanvasGroup.alpha = x, 0, 0.5f));
        tipsSequence.SetUpdate(true);
        tipsSequence.SetAutoKill(false);
        return;
    }
    #endregion

    #region 奖励UI

    public void ShowRewardUI(Transform transform, ItemType itemType, long itemCount)
    {
        Vector3 pos = MonopolyCamera.WorldToViewportPoint(transform.position);
        RewardTransform.localPosition = new Vector3(
            MonopolyRenderTransform.localPosition.x + MonopolyRenderTransform.sizeDelta.x * (pos.x - 0.5f),
            MonopolyRenderTransform.localPosition.y + MonopolyRenderTransform.sizeDelta.y * (pos.y - 0.5f) + 130);
        RewardText.text = String.Format("+{0}", itemCount);
        if (itemType == ItemType.Money)
        {
            RewardIcon.sprite = MoneySprite;
        }
        else if (itemType == ItemType.Diamond)
        {
            RewardIcon.sprite = DiamondSprite;
        }
        RewardCanvasGroup.alpha = 0;
        RewardUITransform.localPosition = Vector3.zero;
        if (rewardSequence != null)
        {
            rewardSequence.Restart();
            return;
        }
        rewardSequence = DOTween.Sequence();
        rewardSequence.Append(
                DOTween.To(() => RewardCanvasGroup.alpha, x => RewardCanvasGroup.alpha = x, 1, 0.25f))
            .Insert(0, RewardUITransform.DOLocalMoveY(25, 0.8f));
        rewardSequence.AppendInterval(0.4f);
        rewardSequence.Insert(0.95f,
            DOTween.To(() => RewardCanvasGroup.alpha, x => RewardCanvasGroup.alpha = x, 0, 0.25f));
        rewardSequence.SetUpdate(true);
        rewardSequence.SetAutoKill(false);
        return;
    }

    private void TweenTo(Text text, long value)
    {
        text.DOKill();
        DOTween.To(() => Int64.Parse(text.text), x => text.text = x.ToString(), value, 1);
    }
    #endregion

    private void Update()
    {
        DateTime startDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        DateTime expiredTime = startDateTime.AddSeconds((double) MonopolyManager.Instance.ExpiredTimeStamp);
        DateTime nowTime = DateTime.UtcNow;
        if (expiredTime <= nowTime)
        {
            TimeClockText.text = "重新打开刷新";
            return;
        }
        
        TimeSpan timeSpan = expiredTime - nowTime;
        TimeClockText.text = String.Format("{0}天{1}时{2}分{3}秒", timeSpan.Days.ToString(), timeSpan.Hours.ToString().PadLeft(2,'0'), timeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.Seconds.ToString().PadLeft(2, '0'));
    }

    public enum MonopolyState
    {
        ReadyState,
        RollState,
        WalkState,
        ExitState
    }
    
    [Serializable]
    public struct MonopolyNode
    {
        public MeshRenderer node;
        public Item rewardItem;
    }
}
