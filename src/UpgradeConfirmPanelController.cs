/*
 * Cancelling raises OnCancel and destroys the panel, while confirming raises OnComfirm and leaves
 * it open; forceUpgrade hides the close button so only confirm remains.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeConfirmPanelController : MonoBehaviour
{
    public Text NotifyLabel;
    public Button CloseButton;
    public Button ConfirmButton;

    public event Action OnCancel;
    public event Action OnComfirm;

    void Start()
    {
        CloseButton.onClick.AddListener(() =>
        {
            OnCancel?.Invoke();
            Destroy(gameObject);
        });

        ConfirmButton.onClick.AddListener(() =>
        {
            OnComfirm?.Invoke();
        });
    }

    public void Init(string desc, bool forceUpgrade)
    {
        NotifyLabel.text = desc;
        if (forceUpgrade)
        {
            CloseButton.gameObject.SetActive(false);
        }
    }
}
