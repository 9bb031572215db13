/*
 * Handles enemy bullet impacts: a collider under a PlayerController hurts that player with the
 * bullet's damage and direction; anything else only spawns the hit effect, parented to the bullet.
 */
using UnityEngine;

/// <summary>
/// 敌活子弹控制脚本
/// </summary>
public class EnemyBulletController : BasicBulletController
{
    protected override void OnBulletHit(RaycastHit hit)
    {
        var component = hit.collider.GetComponentInParent<PlayerController>();
        if (component)
        {
            component.Hurt(damage, hit.collider, velocity.normalized, transform.position);
        }
        else
        {
            if (BulletHitEffect)
            {
                Instantiate(BulletHitEffect, transform);
            }
        }
    }
}
