using UnityEngine;

#if API_UNITY
using DG.Tweening;
#endif

public class BulletItemUIController : MonoBehaviour {
    [SerializeField] GameObject bullet;

    public void Show(float fadeTime, float delayTime = 0f) {
#if API_UNITY
        bullet.transform.DOKill();
        bullet.transform.localScale = Vector3.zero;
        bullet.transform.DOScale(Vector3.one, fadeTime).SetDelay(delayTime).SetUpdate(true);
#endif
    }

    public void Hide(float fadeTime) {
#if API_UNITY
        bullet.transform.DOKill();
        bullet.transform.DOScale(Vector3.zero, fadeTime).SetUpdate(true);
#endif
    }
}
