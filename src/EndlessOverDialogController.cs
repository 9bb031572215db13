using UnityEngine;
using UnityEngine.UI;

#if API_UNITY
using DG.Tweening;
#endif

public class EndlessOverDialogController : DialogBase
{
    public Text MoneyRewardCount;
    public Text DiamondRewardCount;
    public Text MonopolyTimesRewardCount;
    
    public Button GetButton;
    public RewardVideoComponent DoubleGetButton;

    public GameObject VideoIcon;

    private bool getReward=false;

    private long _moneyRewardCount = 0;
    private long _diamondRewardCount = 0;
    private int _monopolyTimesRewardCount = 0;
    protected override void Start()
    {
        base.Start();
        GetButton.onClick.AddListener(()=> {
            GetReward(1);
        });
        DoubleGetButton.OnVideoVerify+=()=> {
            GetReward(2);
        };
    }

    public void Init(long moneyRewardCount,long diamondRewardCount,int monopolyTimesRewardCount)
    {
        _moneyRewardCount = moneyRewardCount;
        _diamondRewardCount = diamondRewardCount;
        _monopolyTimesRewardCount = monopolyTimesRewardCount;
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);

        MoneyRewardCount.text =$@"+{moneyRewardCount}";
        DiamondRewardCount.text = $@"+{diamondRewardCount}";
        MonopolyTimesRewardCount.text = $@"+{monopolyTimesRewardCount}";

        Loom.QueueOnMainThreadWithDely(() =>
        {
            if (this && gameObject)
            {
#if API_UNITY

                if (!getReward && GetButton)
                {
                    GetButton.gameObject.SetActive(true);
                    var fadeCanvasGroup = GetButton.GetComponent<CanvasGroup>();
                    if (fadeCanvasGroup)
                    {
                        fadeCanvasGroup.alpha = 0;
                        fadeCanvasGroup.DOFade(1, 1);
                    }
                }
#endif
            }
        },2);
    }

    public void GetReward(int multiple) {
        if(getReward)
        {
            return;
        }
        getReward = true;
        InventoryManager.Instance.ChangeMoney(_moneyRewardCount * multiple, 1.5f);
        InventoryManager.Instance.ChangeDiamond(_diamondRewardCount * multiple, 1.5f);
        MonopolyManager.Instance.ChangeMonopolyTimes(_monopolyTimesRewardCount * multiple);

        CloseDialog();
        EndlessLevelManager.Instance.PassEndlessLevel();
        GameLevelManager.Instance.LoadCurrentLevelScene(null);
    }
}
