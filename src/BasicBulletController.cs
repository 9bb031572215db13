/*
 * Moves a fired bullet each frame by velocity times deltaTime and checks for hits with two casts.
 * A sphere cast along the motion against VelCheckMask goes to OnVelCheckHit, which bounces off
 * Reflector-layer colliders and otherwise ends the bullet. A capsule cast swept along +X against
 * HitMask goes to the OnBulletHit hook. Fire sets the direction, speed, damage and explosion
 * radius, schedules destruction after LifeTime and ejects a shell into the controller's effect
 * container.
 */
using UnityEngine;

public class BasicBulletController : MonoBehaviour
{   
    [Header("子弹生存时间")]
    public float LifeTime = 5f;

    [Header("子弹移动速度")]
    public float BulletSpeed = 10f;

    [Header("碰撞Mask")]
    public LayerMask HitMask;

    [Header("速度方向碰撞检测Mash")]
    public LayerMask VelCheckMask;

    [Header("子弹碰撞半径")]
    public float HitColliderRadius = 0.5f;

    [Header("子弹主体")]
    public GameObject BulletContent;    

    [Header("弹壳")]
    public GameObject BulletShellPrefab;
    
    [Header("弹壳爆炸力")]
    public float BulletShellExplosionForce = 200f;

    [Header("弹壳爆炸范围")]
    public float BulletShellExplosionRadius = 65f;

    [Header("子弹爆炸特效")]
    public GameObject BulletExplosionEffect;

    public GameObject BulletHitEffect;
    
    private Vector3 _velocity;
    private bool _bulletFly = false;
    
    public bool bulletFly
    {
        get
        {
            return _bulletFly;
        }
        set
        {
            _bulletFly = value;
        }
    }

    public Vector3 velocity
    {
        get
        {
            return _velocity;
        }
        set
        {
            _velocity = value;
        }
    }

    protected float damage;
    protected float _fireExplosionRadius;

    protected BaseGameController _gameController;

    public void Init(BaseGameController gameController)
    {
        _gameController = gameController;
    }

    /// <summary>
    /// The controller passed here supplies the effect container for the shell; the one stored by
    /// Init is not used by Fire.
    /// </summary>
    public void Fire(Vector3 dir, float bulletDamage, BaseGameController controller, float fireExplosionRadius = 0f)
    {
        transform.forward = dir.normalized;
        _velocity = transform.forward * BulletSpeed;
        _bulletFly = true;
        _fireExplosionRadius = fireExplosionRadius;
        damage = bulletDamage;
        // 子弹根据生存时间自动销毁
        Destroy(gameObject, LifeTime);
        // 弹壳弹出
        BulletShell(controller);
        
    }

    protected void BulletShell(BaseGameController controller)
    {
        // 弹壳
        var shell = Instantiate(BulletShellPrefab, controller.EffectContainer.transform);
        shell.transform.position = transform.position - 0.5f * transform.forward;
        var r = shell.GetComponent<Rigidbody>();
        var v = new Vector3(Random.Range(-0.5f, 0.5f), 1f, 0f);
        // The impulse points mostly upward with a random sideways part, plus up to half of
        // forward. For example, (0.3,1,0) normalises to about (0.29,0.96,0); adding 0.4×forward
        // and normalising again gives the direction that is scaled by BulletShellExplosionForce.
        v = v.normalized + transform.forward * Random.Range(0f, 0.5f);
        r.AddForce(v.normalized * BulletShellExplosionForce, ForceMode.Impulse);
        Destroy(shell, 10f);
    }

    protected virtual void Update()
    {
        if (!_bulletFly)
        {
            return;
        }
        // 准星方向射线检测
        Vector3 beginOrigin = new Vector3(transform.position.x - 20f, transform.position.y, transform.position.z);
        // The capsule runs from 20 units toward -X to the bullet's next position and is swept 40
        // units along +X. Targets in that X band at the bullet's height and depth are found
        // whatever way the bullet is heading.
        var endOrigin = transform.position + velocity * Time.deltaTime;
        // 速度方向碰撞检测
        RaycastHit velHit;
        // 准星碰撞检测
        RaycastHit hitInfo;
        Vector3 vel = velocity * Time.deltaTime;

        // The sphere cast reaches only this frame's step and runs first, so a VelCheckMask hit
        // wins and the bullet does not advance that frame.
        if (Physics.SphereCast(transform.position, HitColliderRadius, velocity.normalized, out velHit, vel.magnitude, VelCheckMask))
        {
            OnVelCheckHit(velHit);
            return;
        }

        else if (Physics.CapsuleCast(beginOrigin, endOrigin, HitColliderRadius, new Vector3(1f, 0f, 0f), out hitInfo, 40f, HitMask))
        {            
            OnBulletHit(hitInfo);
            // The visible body goes at once and the root after 1 second, and clearing _bulletFly
            // stops any further casts.
            Destroy(BulletContent);
            Destroy(gameObject, 1f);
            _bulletFly = false;
            return;
        }      
        transform.position = endOrigin;
    }

    protected virtual void OnBulletHit(RaycastHit hit)
    {   

    }

    protected virtual void OnVelCheckHit(RaycastHit hit)
    {
        // A Reflector hit mirrors the velocity and the bullet keeps flying. For example, (10,0,0)
        // against normal (-1,0,0) becomes (-10,0,0).
        if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Reflector"))
        {
            velocity = Vector3.Reflect(velocity, hit.normal);
            transform.forward = velocity.normalized;
            return;
        }
        else if(_fireExplosionRadius > 0f)
        {
            Explosion();
        }
        if (BulletHitEffect)
        {
            // The effect is parented to the bullet, so it is destroyed with it one second later.
            Instantiate(BulletHitEffect, transform);
        }
        Destroy(BulletContent);
        Destroy(gameObject, 1f);
        bulletFly = false;
    }

    protected virtual void Explosion()
    {

    }
}
