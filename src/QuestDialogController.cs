/*
 * Daily quest dialog. QuestStorage is read as DailyCount daily quests followed by one special
 * quest at index DailyCount, so it needs at least DailyCount + 1 entries. Init checks expiry,
 * clears the new-quests flag and fills each quest block. The special quest shows its pre-start or
 * after-start block depending on whether quests have started. Every frame, Update counts down to
 * the stored expiry and refreshes the rows once a recheck reports a change.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 任务页面
/// </summary>
public class QuestDialogController : DialogBase
{
    public GameObject[] QuestBlocks;
    public Button CloseButton;
    public Text ProgressText;
    public Text TimeText;
    private float[] yLocation = new[] { 170f, 0f, -170f };
    public CanvasGroup QuestsBlock;
    public GameObject StartBlock;
    public Button StartButton;
    public GameObject PreStartBlock;
    public GameObject AfterStartBlock;
    public QuestItemController QuestSp;

    private QuestConfig[] questStorage;
    private DateTime expiredDateTime;

    protected override void Start()
    {
        base.Start();

        CloseButton.onClick.AddListener(this.CloseDialog);
        // Starting from the dialog closes it right after the game UI handles the start.
        StartButton.onClick.AddListener(() =>
        {
            GameUIController.Instance.OnStartButtonClick();
            CloseDialog();
        });
    }

    public void Init()
    {
        QuestManager.Instance.CheckQuestExpired();
        QuestManager.Instance.NewQuests = false;

        UpdateQuestState();
    }

    // Update once quest state change event occurs
    // e.g. quest reset (ReachedCount and Got)
    private void UpdateQuestState()
    {
        questStorage = QuestManager.Instance.QuestStorage;
        for (var i = 0; i < QuestManager.DailyCount; i++)
        {
            // Blocks without a QuestItemController are skipped, but QuestBlocks still needs
            // DailyCount entries.
            var questItemController = QuestBlocks[i].GetComponent<QuestItemController>();
            if (questItemController != null)
            {
                questItemController.Init(this, questStorage[i]);
            }
        }

        UpdateQuestSpUnlock();

        // ExpiredTime is read as seconds since the Unix epoch; the result is compared with
        // DateTime.UtcNow, so it is treated as UTC.
        expiredDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(QuestManager.Instance.ExpiredTime);
    }

    // Update once quest sp state change event occurs
    // e.g. quest unlock (started)
    public void UpdateQuestSpUnlock()
    {
        if (QuestManager.Instance.isStarted())
        {
            // hasSwitch is true only when the after-start block was hidden, so the half-second
            // fade plays on the transition and not on each refresh.
            var hasSwitch = !AfterStartBlock.activeSelf;
            PreStartBlock.SetActive(false);
            AfterStartBlock.SetActive(true);
            if (hasSwitch)
            {
                var cvs = AfterStartBlock.GetComponent<CanvasGroup>();
                if (cvs != null)
                {
                    cvs.alpha = 0;
                    cvs.DOFade(1, .5f);
                }
            }

            UpdateQuestSpState();
        }
        else
        {
            var hasSwitch = !PreStartBlock.activeSelf;
            PreStartBlock.SetActive(true);
            AfterStartBlock.SetActive(false);
            if (hasSwitch)
            {
                var cvs = PreStartBlock.GetComponent<CanvasGroup>();
                if (cvs != null)
                {
                    cvs.alpha = 0;
                    cvs.DOFade(1, .5f);
                }
            }

            // Progress counts claimed daily quests; for example, two of three claimed shows 2/3.
            var count = 0;
            for (var i = 0; i < QuestManager.DailyCount; i++)
            {
                if (questStorage[i].Got)
                {
                    count++;
                }
            }

            ProgressText.text = $"{count}/{QuestManager.DailyCount}";
        }
    }

    // Update once quest sp state change event occurs
    // e.g. start quest change state
    public void UpdateQuestSpState()
    {
		// The start button stays visible while the special quest's reached count is below its
		// target.
		StartButton.gameObject.SetActive(questStorage[QuestManager.DailyCount].ReachedCount < questStorage[QuestManager.DailyCount].Count);
		// The special quest row gets no dialog reference, so claiming it does not call back into
		// UpdateQuestSpUnlock.
		QuestSp.Init(null, QuestManager.Instance.QuestStorage[QuestManager.DailyCount]);
    }

    private void OnEnable()
    {
        GloablCanvasController.Instance.ExitActions.Add(this.CloseDialog);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(this.CloseDialog);
    }

    // Update is called once per frame
    private void Update()
    {
        var now = DateTime.UtcNow;
        if (expiredDateTime <= now)
        {
            // While the expiry has passed, this branch runs every frame and calls
            // CheckQuestExpired each time. It rebuilds the rows only when that returns true, which
            // also reads the new expiry time.
            TimeText.text = "00:00:00";

            // Check quest expired
            if (QuestManager.Instance.CheckQuestExpired())
            {
                UpdateQuestState();
            }
        }
        else
        {
            // For example, 3725 seconds left shows 01:02:05.
            var countDownTime = expiredDateTime - now;
            TimeText.text =
                $"{countDownTime.Hours.ToString().PadLeft(2, '0')}:{countDownTime.Minutes.ToString().PadLeft(2, '0')}:{countDownTime.Seconds.ToString().PadLeft(2, '0')}";
        }
    }
}
