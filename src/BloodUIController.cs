/*
 * Drives a health bar: Show sets the maximum and current values and fades the bar in, UpdateBlood
 * subtracts damage, and Hide fades it out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BloodUIController : MonoBehaviour
{
    [SerializeField]
    Image bloodImage;
    float totalBlood;
    float currentBlood;

    CanvasGroup canvasGroup;
    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Show(float totalBlood,float currentBlood)
    {
        this.totalBlood = totalBlood;
        this.currentBlood = currentBlood;
        _updateBlood();
        // Killing the running fade first lets Show and Hide interrupt each other without an old
        // fade finishing afterwards.
        canvasGroup.DOKill();
        canvasGroup.DOFade(1, 0.5f);
    }

    public void Hide()
    {
        canvasGroup.DOKill();
        canvasGroup.DOFade(0, 0.5f);
    }

    public void UpdateBlood(float damage)
    {
        currentBlood -= damage;
        _updateBlood();
    }


    public void _updateBlood()
    {
        // Shows empty when health is spent or the maximum is not positive, which also avoids
        // dividing by zero; 30 of 120 gives a fill of 0.25.
        if(currentBlood <= 0 || totalBlood <= 0){
            bloodImage.fillAmount = 0;
            return;
        }
        bloodImage.fillAmount = currentBlood / totalBlood;
    }
}
