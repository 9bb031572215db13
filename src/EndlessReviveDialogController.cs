using UnityEngine;
using UnityEngine.UI;

#if API_UNITY
using DG.Tweening;
#endif

public class EndlessReviveDialogController : DialogBase
{
    public RewardVideoComponent ReviveButton;
    public Button FailureButton;

    public GameObject VideoIcon;

    private System.Action<bool> _resultAction;


    private bool selected = false;

    protected override void Start()
    {
        base.Start();
        VideoIcon.SetActive(GameConst.Instance.VideoIconState);
        ReviveButton.OnVideoVerify+=()=> {
            if(selected) {
                return;
            }
            selected = true;
            _resultAction?.Invoke(true);
            CloseDialog();
        };
        FailureButton.onClick.AddListener(()=> {
            if (selected)
            {
                return;
            }
            selected = true;
            _resultAction?.Invoke(false);
            CloseDialog();
        });
    }

    public void Init(System.Action<bool> resultAction)
    {
        _resultAction = resultAction;
    }
}
