/*
 * Asks before quitting the game: Confirm saves through StorageManager and then quits, while Close
 * and Cancel both just close the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitConfirmDialogController : DialogBase
{
    public Button CloseButton;
    public Button ConfirmButton;
    public Button CancelButton;

    protected override void Start()
    {
        base.Start();

        CloseButton.onClick.AddListener(Cancel);
        ConfirmButton.onClick.AddListener(Exit);
        CancelButton.onClick.AddListener(Cancel);
    }

    public void Cancel()
    {
        CloseDialog();
    }

    public void Exit() {
        // Saving comes first because the application ends at Quit.
        StorageManager.Instance.SyncData(true);
        Application.Quit();
    }


    /// <summary>
    /// Cancel sits in the shared ExitActions list only while the dialog is enabled; OnDisable
    /// removes it, so a closed dialog does not stay registered.
    /// </summary>
    private void OnEnable()
    {
        GloablCanvasController.Instance.ExitActions.Add(Cancel);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(Cancel);
    }
}
