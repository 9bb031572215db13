/*
 * Pause dialog for a running game. Init must supply the controllers before Start runs, since Start
 * reads the game mode to decide whether the return button is wired or hidden. Resume unpauses and
 * restores the in-game UI. Return resets the game, switches to the main UI and may queue a
 * half-screen interaction ad.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 暂停页面
/// </summary>
public class PauseDialogController : DialogBase
{
    public Button resumeButton;
    public Button returnButton;

    private GameUIController _gameUIController;
    private BaseGameController _gameController;
	protected override void Start()
	{
		base.Start();

		//在非主游戏模式下的暂停页面隐藏返回主页面的按钮
		if(_gameController.gameMode == GameMode.Normal)
		{
			returnButton.onClick.AddListener(OnReturnButtonClick);
		}
		else
		{
			returnButton.gameObject.SetActive(false);	
		}
		 resumeButton.onClick.AddListener(OnResumeButtonClick);
	}

	public void Init(GameUIController gameUIController, BaseGameController gameController)
    {
		_gameUIController = gameUIController;
		_gameController = gameController;
	}

	// 点击“继续游戏”按钮
	public void OnResumeButtonClick()
	{
        _gameController.Pause(false);
		_gameUIController.InGameUI();
        CloseDialog();
	}

	// 返回主界面
	public void OnReturnButtonClick()
	{
		(_gameController as GameController)?.ResetGame();
		_gameUIController.MainUI(false);
		CloseDialog();

		//gameZone2: 退出时弹开屏： 若settings配置了上传(halfscreen_backhome_delayed) ，
		//加载停留3秒展示 ，5点    cd内不展示
		bool canShowClosePopAd = GameConst.Instance.halfscreen_backhome_delayed > 0 && GARRIVAN.SDKUtils.checkIntervalTimeShowCloseBtnInteraction();
		// The ad is queued only when the configured delay is positive and the SDK's interval check
		// allows it.
		if (canShowClosePopAd)
		{
			Loom.QueueOnMainThreadWithDely(() => {

				GARRIVAN.SDKUtils.showInteraction("halfscreen_backhome",null);

			}, GameConst.Instance.halfscreen_backhome_delayed);
		}
	}

    private void OnEnable()
    {
        // While enabled, resuming is registered with the global canvas exit actions; it is removed
        // on disable so a hidden dialog is not triggered.
        GloablCanvasController.Instance.ExitActions.Add(this.OnResumeButtonClick);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(this.OnResumeButtonClick);
    }
}
