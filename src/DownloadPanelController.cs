/*
 * Shows a download prompt: Init writes the update size into the notify label, and each button
 * raises its own event and then destroys the panel, so subscribers hear the choice as the panel is
 * removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadPanelController : MonoBehaviour
{
    public Text NotifyLabel;
    public Button CloseButton;
    public Button ConfirmButton;

	public event System.Action OnCancel;
	public event System.Action OnComfirm;

	void Start ()
    {
		CloseButton.onClick.AddListener(() =>
		{
			OnCancel?.Invoke();
			Destroy(gameObject);
		});

		ConfirmButton.onClick.AddListener(() =>
		{
			OnComfirm?.Invoke();
			Destroy(gameObject);
		});
    }

    public void Init(ulong totalDownloadSize, string downloadNotify)
    {
        string tempDownloadNotify = null;
        // A null or empty custom message falls back to the built-in text, whose {0} receives the
        // size.
        if (string.IsNullOrEmpty(downloadNotify))
        {
            tempDownloadNotify = "游戏需要更新，下载大小 {0} MB";
        }
        else
        {
            tempDownloadNotify = downloadNotify;
        }
        // Integer division turns bytes into whole megabytes and drops the fraction: 5,767,168
        // bytes gives 5.
        NotifyLabel.text = string.Format(tempDownloadNotify, totalDownloadSize / 1024 / 1024);
    }
}
