/*
 * Fires a weapon and handles its drop on death. With an animator, Fire sets the Fire trigger;
 * without one, Fire queues ShotBullet on the main thread, and OnAnimateShotBullet raises
 * ShotBullet directly. Start records the rigidbody's local pose and makes it kinematic, OnDeath
 * releases it with an impulse, and Reset puts it back.
 */
using System;
using UnityEngine;

public class WeaponController : MonoBehaviour
{
    public event Action ShotBullet;
    public Transform BulletStart;
    public float FireDely;
    public int FireBuletCount = 1;
    public int FireType = 0;
    public float FireAngle;

    public float FireArea;

    public WeaponTriggerType TriggerType;
    public float AutoTriggerDely;

    public Animator WeaponAnimator;

    public GameObject ShootEffect;

    public MeshRenderer WeaponMeshRenderer;

    public Material[] WeaponMaterials;

    public Rigidbody WeaponRigidbody;

    public float WeaponDropImpuse = 10f;

    private Vector3 _rigidbodyLocalPosition;
    private Quaternion _rigidbodyLocalRoation;

    private void Start()
    {
        if(WeaponRigidbody){
            _rigidbodyLocalPosition = WeaponRigidbody.transform.localPosition;
            _rigidbodyLocalRoation = WeaponRigidbody.transform.localRotation;
            // The rigidbody stays kinematic until death, so physics does not move the weapon
            // before then.
            WeaponRigidbody.isKinematic = true;
        }
    }
    public void Reset(){
        if(WeaponRigidbody){
            WeaponRigidbody.isKinematic = true;
            WeaponRigidbody.transform.localPosition = _rigidbodyLocalPosition;
            WeaponRigidbody.transform.localRotation = _rigidbodyLocalRoation;
        }
    }

    public void OnDeath(Vector3 impulseVector){
        if (WeaponRigidbody){
            WeaponRigidbody.isKinematic = false;
            // The impulse is the given vector scaled by WeaponDropImpuse; a unit vector with the
            // default of 10 applies an impulse of 10.
            WeaponRigidbody.AddForce(impulseVector * WeaponDropImpuse, ForceMode.Impulse);
        }
    }
    public void Fire()
    {
        if (WeaponAnimator)
        {
            WeaponAnimator.SetTrigger("Fire");
        }else
        {
            Loom.QueueOnMainThread(()=>{
                ShotBullet?.Invoke();
            });
        }
    }

    public void OnAnimateShotBullet()
    {
        ShotBullet?.Invoke();
    }
}
