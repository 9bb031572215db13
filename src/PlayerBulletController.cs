/*
 * A player-fired bullet that moves itself each frame and applies effects to whatever it passes
 * through. Update first sweeps a sphere along the frame's movement against VelCheckMask and hands
 * any hit to OnVelCheckHit. Otherwise it sweeps a capsule against HitMask and routes each hit to
 * OnBulletHit, which dispatches on the collider's layer. _hitDict makes each target react at most
 * once per bullet. Explosion separately hurts living enemies and hostages within
 * _fireExplosionRadius and plays a sound.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PlayerBulletController : BasicBulletController
{
    #region Scripts

    #endregion

    #region Variable

    /// <summary>
    /// Reusable buffer for CapsuleCastNonAlloc, so at most 8 hits are handled per frame.
    /// </summary>
    private RaycastHit[] hits = new RaycastHit[8];

    /// <summary>
    /// Instance IDs of targets already affected by this bullet; only the keys are read. Because the
    /// capsule starts 20 units behind the bullet, targets it has already passed are found again
    /// every frame, and this set keeps them from being hurt or triggered again.
    /// </summary>
    private Dictionary<int, bool> _hitDict = new Dictionary<int, bool>();

    #endregion

    #region Unity

    #endregion

    #region Private Variable

    #endregion

    #region Private Function

    /// <summary>
    /// Each branch looks up the target's controller, skips it if it is missing or already spent
    /// (dead, used, dropped, emitted, collected), and records its ID after acting. Enemy, hostage
    /// and balloon lookups search parents, so child colliders resolve to the root controller; the
    /// other branches need the controller on the collider's own object.
    /// </summary>
    protected override void OnBulletHit(RaycastHit hit)
    {
        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            var enemy = hit.collider.GetComponentInParent<EnemyController>();
            if (enemy && !enemy.death)
            {
                if (!_hitDict.ContainsKey(enemy.GetInstanceID()))
                {
                    enemy.Hurt(damage, hit.collider, velocity.normalized, transform.position);
                    // The head check runs only on the first collider of this enemy that the bullet
                    // processes. If a body collider comes first, the enemy's ID is already
                    // recorded and a later head collider gets no headshot.
                    if (hit.collider.tag.Equals("Head"))
                    {
                        //暴击计算
                        enemy.OnHeadShoot();
                    }

                    _hitDict.Add(enemy.GetInstanceID(), true);
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Hostage"))
        {
            var hostage = hit.collider.GetComponentInParent<HostageController>();
            if (hostage && !hostage.death)
            {
                if (!_hitDict.ContainsKey(hostage.GetInstanceID()))
                {
                    hostage.Hurt(damage, hit.collider, velocity.normalized, transform.position);
                    _hitDict.Add(hostage.GetInstanceID(), true);
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Boom"))
        {
            var boomBucket = hit.collider.GetComponent<BoomBucketController>();
            if (boomBucket && !boomBucket.isUsed)
            {
                if (!_hitDict.ContainsKey(boomBucket.GetInstanceID()))
                {
                    boomBucket.boomHurt(damage);
                    _hitDict.Add(boomBucket.GetInstanceID(), true);
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Balloon"))
        {
            var balloonController = hit.collider.GetComponentInParent<BalloonController>();
            if (balloonController && !balloonController.isUsed)
            {
                if (!_hitDict.ContainsKey(balloonController.GetInstanceID()))
                {
                    balloonController.balloonBoom();
                    _hitDict.Add(balloonController.GetInstanceID(), true);
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("IronBlock"))
        {
            var ironBlockController = hit.collider.GetComponent<IronBlockController>();
            if (ironBlockController && !ironBlockController.isDrop)
            {
                if (!_hitDict.ContainsKey(ironBlockController.GetInstanceID()))
                {
                    ironBlockController.shootConnectLine();
                    _hitDict.Add(ironBlockController.GetInstanceID(), true);
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("ArrowEmitter"))
        {
            var arrowEmitterController = hit.collider.GetComponent<ArrowEmitterController>();
            if (arrowEmitterController && !arrowEmitterController.isEmit)
            {
                if (!_hitDict.ContainsKey(arrowEmitterController.GetInstanceID()))
                {
                    arrowEmitterController.emitArrow();
                    _hitDict.Add(arrowEmitterController.GetInstanceID(), true);
                    // Hitting an arrow emitter stops the bullet: its visual content is removed,
                    // the object is destroyed after one second, and Update returns early from the
                    // next frame. Remaining hits in this frame's buffer are still processed.
                    Destroy(BulletContent);
                    Destroy(gameObject, 1);
                    bulletFly = false;
                }
            }
        }
        else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("RewardBalloon"))
        {
            var balloonController = hit.collider.GetComponent<RewardBalloonController>();
            if (balloonController && !balloonController.isCollected)
            {
                if (!_hitDict.ContainsKey(balloonController.GetInstanceID()))
                {
                    balloonController.Collect();
                    _hitDict.Add(balloonController.GetInstanceID(), true);
                }
            }
        }
    }

    protected override void Update()
    {
        if (!bulletFly) return;
        //我们让射线往回偏移 20m再开始进行射线检测, 忽略射线穿过了角色再开始进行射线检测
        Vector3 hitDetectionShootStart = new Vector3(transform.position.x - 20, transform.position.y, transform.position.z);

        //用速度来判断下一帧会离开此位置多远
        RaycastHit hitInfo;
        // At 100 units/s and 0.02 s per frame, the bullet moves 2 units this frame, which is also
        // the sphere cast's length.
        Vector3 moveDisp = velocity * Time.deltaTime;
        Vector3 moveTarget = transform.position + moveDisp;

        if (Physics.SphereCast(transform.position, HitColliderRadius, velocity.normalized, out hitInfo,
            moveDisp.magnitude, (int)VelCheckMask))
        {
            //子弹进入了碰撞面
            OnVelCheckHit(hitInfo);
            return;
        }
        else
        {
            //射线从角色背后开始检测
            int count = Physics.CapsuleCastNonAlloc(hitDetectionShootStart, moveTarget, HitColliderRadius, Vector3.right,
                hits, 40.0f,
                (int)HitMask);
            if ((count > hits.Length))
            {
                Debug.LogWarning($"BulletHitsCount > {hits.Length}");
            }

            //处理射线碰撞
            for (int i = 0; i < Mathf.Min(count, hits.Length); ++i)
            {
                // Hits are handled in buffer order, which sets which of an enemy's colliders
                // counts, head or body.
                OnBulletHit(hits[i]);
            }
        }

        // Position is advanced unless a solid surface was hit, so the next frame's sweep starts
        // from moveTarget; a reflected bullet moves on along its new velocity next frame.
        transform.position = moveTarget;
    }

    #endregion

    #region Public Function

    /// <summary>
    /// Every living enemy and hostage within the radius takes the full damage, with no falloff by
    /// distance.
    /// </summary>
    protected override void Explosion()
    {
        if (BulletExplosionEffect)
        {
            var hitBoom = Instantiate(BulletExplosionEffect, _gameController.EffectContainer.transform);
            hitBoom.transform.position = transform.position;
            Destroy(hitBoom, 5f);
        }

        foreach (var kvp in _gameController.enemyGroupDict)
        {
            foreach (var enemyController in kvp.Value)
            {
                float distance = Vector3.Distance(transform.position, enemyController.gameObject.transform.position);
                if (enemyController && !enemyController.death && distance <= _fireExplosionRadius)
                {
                    // A 0.5-radius sphere is cast from the blast toward the target, up to 40
                    // units. The target is hurt only if something in HitMask is struck, and the
                    // first collider struck is passed to Hurt, whichever object it belongs to.
                    if (Physics.SphereCast(
                            new Vector3(transform.position.x, transform.position.y, transform.position.z), 0.5f,
                            (enemyController.gameObject.transform.position - transform.position).normalized,
                            out var hitInfo, 40f,
                            (int) HitMask))
                    {
                        enemyController.Hurt(
                            damage,
                            hitInfo.collider,
                            (enemyController.gameObject.transform.position - transform.position).normalized,
                            hitInfo.point);
                    } 
                }
            }
        }

        foreach (var kvp in _gameController.hostageGroupDict)
        {
            foreach (var hostageController in kvp.Value)
            {
                float distance = Vector3.Distance(transform.position, hostageController.gameObject.transform.position);
                if (hostageController && !hostageController.death && distance <= _fireExplosionRadius)
                {
                    if (Physics.SphereCast(
                            new Vector3(transform.position.x, transform.position.y, transform.position.z), 0.5f,
                            (hostageController.gameObject.transform.position - transform.position).normalized,
                            out var hitInfo, 40f,
                            (int) HitMask))
                    {
                        hostageController.Hurt(
                            damage,
                            hitInfo.collider,
                            (hostageController.gameObject.transform.position - transform.position).normalized,
                            hitInfo.point);
                    }
                }
            }
        }

        // Plays once per explosion, whether or not anything was hurt.
        AudioManager.Instance.PlaySoundOnce("OilDrumBoom", 1f);
    }

    #endregion
}
