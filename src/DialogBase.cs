using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogBase : MonoBehaviour
{
#if API_UNITY
    [Header("缩放主体")]
    public Transform ScaleContent;
    [Header("目标透明度")]
    public float TargetAlpha = 0.7f;
    [Header("需要呼吸效果的图片")]
    public Image targetImage;
    
    private float _startAlpha;
    protected virtual void Start()
    {
        OpenDialog();
    }
    public void OpenDialog()
    {
        targetImage.color = new Color(targetImage.color.r, targetImage.color.g, targetImage.color.b, _startAlpha);

        targetImage.DOFade(TargetAlpha, 0.3f).SetUpdate(true);
        if(ScaleContent)
        {
            ScaleContent.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            var mySequence = DOTween.Sequence();
            mySequence.SetTarget(ScaleContent);
            mySequence.SetUpdate(true);
            mySequence.Append(ScaleContent.DOScale(new Vector3(1.15f, 1.15f, 1.15f), 0.08f))
            .AppendInterval(0f)
            .Append(ScaleContent.DOScale(new Vector3(1f, 1f, 1f), 0.18f).SetLoops(-1, LoopType.Yoyo));
        }

        AudioManager.Instance?.MusicDown();
    }

    public void CloseDialog()
    {
        targetImage.DOFade(_startAlpha, 0.3f).SetUpdate(true);
        if (ScaleContent)
        {
            
            ScaleContent.DOScale(new Vector3(0.5f, 0.5f, 0.5f), 0.2f).SetEase(Ease.InBack).OnComplete(()=> {
                Destroy(gameObject);
            }).SetUpdate(true);
        }
        else {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        AudioManager.Instance?.MusicUp();
    }
#endif
}
