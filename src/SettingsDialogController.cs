/*
 * Settings dialog that binds the vibrate, sound and music toggles to SettingsManager options. Init
 * loads the stored values into the toggles, and Start adds listeners that write each change back
 * through UpdateSettings. The close button closes the dialog, and so do the global canvas exit
 * actions, but only while the dialog is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsDialogController : DialogBase
{
    public Button closeButton;
    public Toggle VibrateToggle;
    public Toggle SoundToggle;
    public Toggle MusicToggle;

    private GameUIController _gameUIController;

	protected override void Start()
	{
		base.Start();

		closeButton.onClick.AddListener(OnCloseButtonClick);
		VibrateToggle.onValueChanged.AddListener((bool value) => { UpdateSettings(SettingsManager.SettingsOption.Vibrate, value);});
		SoundToggle.onValueChanged.AddListener((bool value) => { UpdateSettings(SettingsManager.SettingsOption.Sound, value); });
		MusicToggle.onValueChanged.AddListener((bool value) => { UpdateSettings(SettingsManager.SettingsOption.Music, value); });
	}

	public void Init(GameUIController gameUIController)
	{
		_gameUIController = gameUIController;
        InitToggle();
	}

	public void InitToggle()
	{
		// If Start has already added listeners, setting isOn to a different value fires them and
		// writes the same value back.
		VibrateToggle.isOn = SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Vibrate);
		SoundToggle.isOn = SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Sound);
		MusicToggle.isOn = SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Music);
	}

	public void UpdateSettings(SettingsManager.SettingsOption option, bool value)
	{
		SettingsManager.Instance.UpdateSettingValue(option, value);
	}

	public void OnCloseButtonClick()
	{
		CloseDialog();
	}

    private void OnEnable()
    {
        GloablCanvasController.Instance.ExitActions.Add(this.CloseDialog);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(this.CloseDialog);
    }
}
