/*
 * One quest row with three looks: a progress bar, a claim block, or a claimed mask. Without the
 * double toggle, claiming asks the quest manager for the reward directly. With the toggle on, the
 * button click only records itself, and the reward is claimed with a true second argument when the
 * reward video is verified. After either claim the row switches to the claimed look.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

//任务item
public class QuestItemController : MonoBehaviour
{
    public GameObject GetBlock;
    public GameObject ProgressBlock;
    public Button GetButton;
    public Image ProgressImage;
    public Text ProgressText;
    public Text ShowText;
    public Text RewardText;
    public GameObject Mask;
    public Toggle DoubleToggle;
    private QuestConfig _quest;
    private QuestDialogController _questDialogController;
    private bool click;
    
    private void Start()
    {
        if (this.DoubleToggle != null)
        {
            this.DoubleToggle.onValueChanged.AddListener(this.UpdateRewardText);
        }
        GetButton.onClick.AddListener(() =>
        {
            // click is set on every press and not cleared here, so a verified video counts only
            // after this row's button was pressed at least once.
            this.click = true;
            if ((null == this.DoubleToggle || !this.DoubleToggle.isOn) &&
                QuestManager.Instance.GetReward(this._quest))
            {
                this._questDialogController?.UpdateQuestSpUnlock();
                Mask.SetActive(true);
                GetBlock.SetActive(false);
                ProgressBlock.SetActive(false);
            }
        });
        var rewardVideoComponent = GetButton.GetComponent<RewardVideoComponent>();
        if (rewardVideoComponent != null)
        {
            rewardVideoComponent.OnVideoVerify += () =>
            {
                if (this.click && QuestManager.Instance.GetReward(this._quest, true))
                {
                    this._questDialogController?.UpdateQuestSpUnlock();
                    Mask.SetActive(true);
                    GetBlock.SetActive(false);
                    ProgressBlock.SetActive(false);
                    // After a video claim the text returns to the single reward count.
                    RewardText.text = $"+{this._quest.RewardCount}";
                }
            };
            rewardVideoComponent.OnVideoClose += () => { };
        }
    }

    public void UpdateRewardText(bool doubleReward)
    {
        if (doubleReward)
        {
            // The 2L factor makes the doubling use long arithmetic.
            RewardText.text = $"+{this._quest.RewardCount * 2L}";
        }
        else
        {
            RewardText.text = $"+{this._quest.RewardCount}";
        }
    }

    public void Init(QuestDialogController questDialogController, QuestConfig quest)
    {
        _quest = quest;
        _questDialogController = questDialogController;
        ShowText.text = quest.ShowText;
			if (quest.ReachedCount >= quest.Count)
			{
				if (quest.Got)
				{
					Mask.SetActive(true);
					GetBlock.SetActive(false);
					ProgressBlock.SetActive(false);
				}
				else
				{
					GetBlock.SetActive(true);
					Mask.SetActive(false);
					ProgressBlock.SetActive(false);
				}
			}
			else
			{
				Mask.SetActive(false);
				GetBlock.SetActive(false);
				ProgressBlock.SetActive(true);
				// The float cast keeps the fill fractional; for example, 3 of 5 gives 0.6 and
				// shows 3/5.
				ProgressImage.fillAmount = (float) quest.ReachedCount / quest.Count;
				ProgressText.text = $"{quest.ReachedCount}/{quest.Count}";
			}

        // The doubled amount shows only while the toggle is on and the claim block is active, so
        // rows still in progress or already claimed show the single amount.
        if (this.DoubleToggle != null && this.DoubleToggle.isOn && this.GetBlock.activeInHierarchy)
        {
            RewardText.text = $"+{quest.RewardCount * 2L}";
        }
        else
        {
            RewardText.text = $"+{quest.RewardCount}";
        }
    }
}
