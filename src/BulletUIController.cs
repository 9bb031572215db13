using UnityEngine;
using UnityEngine.UI;

#if API_UNITY
using DG.Tweening;
#endif

public class BulletUIController : MonoBehaviour {
    public Sprite bulletLightSprite;
    public Sprite bulletDarkSprite;
    
    public GameObject bulletPrefab;

    public float fadeTime;
    public float intervalTime;


#if API_UNITY
    private CanvasGroup canvasGroup;
#endif

    private BulletItemUIController [] bullets;
    private int _remainBulletCount;

    public void Awake() {
        if (null == bulletLightSprite || null == bulletDarkSprite) {
            Debug.LogWarning($"UI:Bullet: null Sprite reference");
        }

        if (null == bulletPrefab) {
            Debug.LogWarning($"UI:Bullet: null Prefab reference");
        }

#if API_UNITY
        canvasGroup = GetComponent<CanvasGroup>();
        if (null == canvasGroup) {
            Debug.LogWarning($"UI:Bullet: null CanvasGroup reference");
        }
#endif
    }

    public void Refresh(int totalBulletCount, int remainBulletCount) {
        _remainBulletCount = remainBulletCount;
        if (null != bullets && 0 != bullets.Length) {
            for (int index = 0, count = bullets.Length; index < count; index++) {
                if (null != bullets[index]) {
                    Destroy(bullets[index].gameObject);
                }
            }
            bullets = null;
        }

        if (totalBulletCount > 0)
        {
            bullets = new BulletItemUIController[totalBulletCount];
            for (int index = 0; index < totalBulletCount; index++) {
                var item = Instantiate(bulletPrefab, transform);
                bullets[totalBulletCount - index - 1] = item.GetComponent<BulletItemUIController>();
            }
        }
    }

    /// <summary>
    /// 更新子弹数量
    /// </summary>
    /// <param name="remainBulletCount"></param>
    public void UpdateBulletCount(int remainBulletCount) {
        _remainBulletCount = remainBulletCount;
        if (null != bullets && bullets.Length > remainBulletCount) {
            bullets[remainBulletCount].Hide(fadeTime);
        }
    }

    /// <summary>
    /// 重装子弹
    /// </summary>
    public void Reload() {
        if (null != bullets && 0 != bullets.Length) {
            foreach (var item in bullets) {
                if (null != item) {
                    item.Show(0, 0);
                }
            }
            _remainBulletCount = bullets.Length;
        }
    }

    /// <summary>
    /// 显示子弹
    /// </summary>
    public void Show() {
#if API_UNITY
        if (canvasGroup)
        {
            canvasGroup.DOKill();
            canvasGroup.DOFade(1, 0.2f).SetUpdate(true);
        }
#endif
        if (null == bullets || bullets.Length == 0) {
            return;
        }

        float total = bullets.Length * intervalTime;
        for (int index = 0, count = bullets.Length; index < count; index++) {
            total -= intervalTime;
            if (_remainBulletCount - index > 0) {
                bullets[index].Show(fadeTime, total);
            }
        }
    }

    public void Hide() {
#if API_UNITY
        if (canvasGroup)
        {
            canvasGroup.DOKill();
            canvasGroup.DOFade(0, 0.2f).SetUpdate(true);
        }
#endif
    }
}
