/*
 * Hangs as a kinematic body until StartFalling hands it to physics. From then on, every frame, it
 * kills each living enemy inside a sphere around it and counts each such kill as an IronBlockKill
 * quest event.
 */
using UnityEngine;

public class IronHammerController : MonoBehaviour
{
    public float CheckRadius = 3;
    
    public Vector3 OffsetVector = Vector3.zero;

    private Vector3 _originalPosition;

    private Quaternion _originalRoation;

    private Rigidbody _rigidbody;

    private bool _isDrop = false;

    public bool isDrop
    {
        get
        {
            return _isDrop;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
        _rigidbody = GetComponent<Rigidbody>();
        // Kinematic, so the hammer stays in place until StartFalling.
        _rigidbody.isKinematic = true;
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;
    }

    public void Reset()
    {
        _isDrop = false;
        _rigidbody.isKinematic = true;
        transform.position = _originalPosition;
        transform.rotation = _originalRoation;
    }

    public void StartFalling()
    {
        _isDrop = true;
        _rigidbody.isKinematic = false;
    }

    private void OnDrawGizmos() {
        if(_isDrop)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position + OffsetVector, CheckRadius);
        }
    }

    private void Update() {
        if(_isDrop)
        {
            // The sphere is centred at position plus OffsetVector; e.g. an offset of (0, -1, 0)
            // with CheckRadius 3 covers 3 units around a point 1 unit below the pivot. The check
            // keeps running after landing, since only Reset clears _isDrop.
            Collider[] colliders = Physics.OverlapSphere(transform.position + OffsetVector, CheckRadius, LayerMask.GetMask("Enemy"));
            foreach (var item in colliders)
            {
                EnemyController enemyController = item.GetComponentInParent<EnemyController>();
                if(enemyController && !enemyController.death)
                {
                    enemyController.Death();
                    QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.IronBlockKill, 1);
                }
            }
        }
    }


}
