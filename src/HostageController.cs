/*
 * Models a hostage that stands animated until killed, then goes limp as a ragdoll and hides itself
 * after DestoryDely seconds. Death runs once, notifies the player's PlayerController and hides the
 * hostage help UI. Reset undoes all of it, restoring the start pose and showing the help again.
 */
using UnityEngine;
public class HostageController : MonoBehaviour
{
    [Header("死亡模拟时的冲量大小")]
    public float DeathImpluse = 5;

    [Header("死亡消失延时")]
    public float DestoryDely = 1.5f;

    [Header("受击特效")]
    public GameObject HitEffectPrefab;

    private bool _death = false;

    public bool death
    {
        get
        {
            return _death;
        }
    }

    private PlayerController _player;

    private Rigidbody[] _ragdollRigidbodies;

    private Animator _animator;

    private Vector3 _originalPosition;

    private Quaternion _originalRoation;

    private void Awake()
    {
        // The player is found by tag once here and is later called from Death.
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject)
        {
            _player = playerObject.GetComponent<PlayerController>();
        }
        else
        {
            Debug.LogError("玩家实体丢失");
        }

        _ragdollRigidbodies = GetComponentsInChildren<Rigidbody>();
        _animator = GetComponentInChildren<Animator>();
    }

    private void Start()
    {
        foreach (Rigidbody item in _ragdollRigidbodies)
        {
            item.isKinematic = true;
        }

        // Local position but world rotation are stored; Reset restores the same pair.
        _originalPosition = transform.localPosition;
        _originalRoation = transform.rotation;
    }



    public void Reset()
    {

        gameObject.SetActive(true);
        foreach (Rigidbody item in _ragdollRigidbodies)
        {
            item.isKinematic = true;
        }

        _animator.enabled = true;
        _death = false;
        // Cancels a hide still pending from Death, so a hostage reset within DestoryDely is not
        // switched off afterwards.
        CancelInvoke("_innerDisactive");
        transform.localPosition = _originalPosition;
        transform.rotation = _originalRoation;

        Loom.QueueOnMainThread(() =>
        {
            _animator.CrossFade("idle", 0, 0, 0f);
        });

        GameUIController.Instance.ShowHostageHelp(transform.position);
    }

    public void Hurt(float damage, Collider hitCollider, Vector3 hitVector, Vector3 hitPosition)
    {
        if (hitCollider)
        {
            //产生受击效果
            GameObject hitEffect = Instantiate<GameObject>(HitEffectPrefab);
            hitEffect.transform.position = hitPosition;
            hitEffect.transform.forward = hitVector;
            Destroy(hitEffect, 1f);
        }

        Death(hitCollider, hitVector);
    }


    public void Death(Collider hitCollider = null, Vector3 hitVector = default(Vector3))
    {
        // A second Death, e.g. from another hit, is ignored until Reset.
        if (_death)
            return;
        _death = true;
        _animator.enabled = false;

        Rigidbody hitRigidbody = null;
        if (hitCollider)
        {
            hitRigidbody = hitCollider.GetComponent<Rigidbody>();
        }


        // Physics is switched on only when the hit collider has a Rigidbody; otherwise the ragdoll
        // stays kinematic and the body freezes in its last pose once the Animator is off.
        if (hitRigidbody)
        {
            foreach (Rigidbody item in _ragdollRigidbodies)
            {
                item.isKinematic = false;
            }
            hitRigidbody.AddForce(hitVector * DeathImpluse, ForceMode.Impulse);
        }
        _player.OnKillHostage(this);
        Invoke("_innerDisactive", DestoryDely);
        GameUIController.Instance.HideHostageHelp();
    }
    private void _innerDisactive()
    {
        gameObject.SetActive(false);
    }
}
