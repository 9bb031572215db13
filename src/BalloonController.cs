/*
 * A popped balloon kills the enemy it carries. balloonBoom marks the balloon used, calls Death on
 * the enemy, spawns the optional effect at EffectPosition under the game controller's effect
 * container for 5 s, deactivates itself and sends a ShootBalloon quest event with a count of 1.
 * balloonLoosen only marks the balloon used, so callers that check isUsed skip it. Reset
 * reactivates it and restores its pose.
 */
using UnityEngine;

public class BalloonController:MonoBehaviour
{
    [Header("挂载敌人")]
    public GameObject Enemy;
    
    [Header("气球爆炸特效")]
    public GameObject BalloonBoomEffect;

    public Transform EffectPosition;

    private EnemyController _enemy;

    private Vector3 _originalPosition;
    private Quaternion _originalRoation;

    private bool _isUsed = false;

    public bool isUsed => _isUsed;

    void Start()
    {
        // The EnemyController is fetched once here, so balloonBoom needs the Enemy field assigned
        // before Start.
        _enemy = Enemy.GetComponent<EnemyController>();
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;
    }

    public void Reset()
    {
        gameObject.SetActive(true);
        _isUsed = false;
        transform.position = _originalPosition;
        transform.rotation = _originalRoation;
    }

    public void balloonBoom()
    {
        _isUsed = true;
        _enemy.Death();
        if (BalloonBoomEffect)
        {
            //爆炸特效
            var go = Instantiate(BalloonBoomEffect,_enemy.gameController.EffectContainer.transform);
            //爆炸特效的位置
            go.transform.position = EffectPosition.position;
            Destroy(go, 5f);
           
        }
        _innerDisactive();
        QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.ShootBalloon, 1);
    }

    public void balloonLoosen()
    {
        _isUsed = true;
    }
    
    private void _innerDisactive()
    {
        gameObject.SetActive(false);
       
    }
}
