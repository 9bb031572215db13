/*
 * A barrel that, when boomHurt runs, damages each living enemy and hostage within BoomRage,
 * reading them from the controller's group dictionaries. A target takes damage only when a sphere
 * cast toward it hits something on HitMask. Then it plays a sound, spawns an effect, sends quest
 * events, vibrates if enabled, and deactivates after DestoryDely. Reset restores the pose captured
 * in Start and reactivates it, and Init must run before boomHurt.
 */
using UnityEngine;

/**
 *炸弹控制类
 */
public class BoomBucketController : MonoBehaviour
{
    [Header("爆炸范围")]
    public float BoomRage = 10f;

    [Header("伤害系数")]
    public float BoomDamage = 2f;

    [Header("爆炸特效")]
    public GameObject BoomEffect;

    [Header("碰撞Mask")]
    public LayerMask HitMask;

    [Header("消失延时")]
    public float DestoryDely;

    private BaseGameController _gameController;

    public bool isUsed
    {
        get
        {
            return _isUsed;
        }
    }

    private bool _isUsed = false;

    private Vector3 _originalPosition;

    private Quaternion _originalRoation;

    void Start()
    {
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;
    }

    public void Init(BaseGameController gameController)
    {
        _gameController = gameController;
    }

    public void Reset()
    {
        gameObject.SetActive(true);

        // Cancelling the pending deactivation keeps a barrel reset within DestoryDely of its
        // explosion from disappearing.
        CancelInvoke("_innerDisactive");

        _isUsed = false;

        transform.position = _originalPosition;

        transform.rotation = _originalRoation;
    }

    public void boomHurt(float damage)
    {
        // Set first and left true until Reset.
        _isUsed = true;
        float distance;
        foreach (var pair in this._gameController.enemyGroupDict)
        {
            foreach (var enemy in pair.Value)
            {
                distance = Vector3.Distance(transform.position, enemy.gameObject.transform.position);
                if (enemy && !enemy.death && distance <= BoomRage)
                {
                    RaycastHit hitInfo;
                    // The 0.5-radius cast runs up to 40 units toward the target. The collider and
                    // point passed to Hurt are whatever was hit first, which need not be the
                    // target.
                    if (Physics.SphereCast(new Vector3(transform.position.x, transform.position.y, transform.position.z), 0.5f, (enemy.gameObject.transform.position - transform.position).normalized, out hitInfo, 40f, HitMask))
                    {
                        // A kill is counted when remaining hp is at most the damage, checked
                        // before Hurt applies it.
                        if (enemy.hp <= damage)
                        {
                            QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.BoomBucketKill, 1);
                        }
                        enemy.Hurt(damage, hitInfo.collider, (enemy.gameObject.transform.position - transform.position).normalized, hitInfo.point);
                    }
                }
            }
        }
        foreach (var pair in this._gameController.hostageGroupDict)
        {
            foreach (var hostage in pair.Value)
            {
                distance = Vector3.Distance(transform.position, hostage.gameObject.transform.position);
                if (hostage && !hostage.death && distance <= BoomRage)
                {
                    RaycastHit hitInfo;
                    if (Physics.SphereCast(new Vector3(transform.position.x, transform.position.y, transform.position.z), 0.5f, (hostage.gameObject.transform.position - transform.position).normalized, out hitInfo, 40f, HitMask))
                    {
                        hostage.Hurt(damage, hitInfo.collider, (hostage.gameObject.transform.position - transform.position).normalized, hitInfo.point);
                    }
                }
            }
        }
        AudioManager.Instance.PlaySoundOnce("OilDrumBoom", 1f);
        // Invoke finds the method by its name string, so renaming _innerDisactive needs this
        // string changed too.
        Invoke("_innerDisactive", DestoryDely);
        if (BoomEffect)
        {
            // Requires the controller's EffectContainer; the effect removes itself after 5
            // seconds.
            var explosion = Instantiate(BoomEffect, this._gameController.EffectContainer.transform);
            explosion.transform.position = transform.position;
            Destroy(explosion, 5f);
        }

        QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.ShootBoomBucket, 1);

        if(SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Vibrate))
        {
            GARRIVAN.SDKUtils.VibrateShort(80);
        }
    }

    private void _innerDisactive()
    {
        gameObject.SetActive(false);
    }
}
