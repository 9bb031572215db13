/*
 * Shows a feedback dialog: Init puts a configured contact value into the link label, the close
 * button closes the dialog, and the policy button opens the policy dialog through the SDK helper.
 */
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine;


public class FeedbackDialogController : DialogBase
{
    public Button CloseButton;

    public Text DescText;

    public Text LinkText;

    public Button PolicyButton;

    protected override void Start()
    {
        base.Start();
        CloseButton.onClick.AddListener(OnCloseButtonClick);
        PolicyButton.onClick.AddListener(OnShowPolicyClick);
    }

    public void Init()
    {
        LinkText.text = GameConst.Instance.QQCode;
    }

    public void OnCloseButtonClick()
    {
        Debug.Log("FeedbackDialogController OnCloseButtonClick");
        CloseDialog();
    }

    public void OnShowPolicyClick()
    {
        Debug.Log("FeedbackDialogController OnCloseShowPolicy");
        GARRIVAN.SDKUtils.showPolicyDialog();
    }


    /// <summary>
    /// CloseDialog stays in the shared ExitActions list only while the dialog is enabled and is
    /// removed on disable, so whatever runs ExitActions can close this dialog only while it is
    /// shown.
    /// </summary>
    private void OnEnable()
    {
        GloablCanvasController.Instance.ExitActions.Add(CloseDialog);
    }

    private void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(CloseDialog);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
