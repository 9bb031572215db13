/*
 * Moves a projectile along its negative local right axis once StartEmitting is called, sweeping a
 * sphere ahead of it each frame and acting on whatever it touches on the Enemy, Hostage, Boom,
 * Balloon, IronBlock and ArrowEmitter layers. A coroutine counts down StopTime, narrows the trail
 * line, then parks the arrow far away and destroys the line. Update redraws a six-point trail from
 * the launch point to the current position, and _hitList stops any target from being struck twice
 * in one flight. Reset restores the pose captured in Start and clears the flight state so the
 * arrow can fire again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArrowController : MonoBehaviour
{
    /// <summary>
    /// Pose captured in Start and restored by Reset; the trail's first point is anchored at this
    /// position, so Start must run before StartEmitting.
    /// </summary>
    private Vector3 _originalPosition;
    private Quaternion _originalRoation;
    
    /// <summary>
    /// Only colliders on layers in this mask are reported by the sphere cast, even if a branch in
    /// Update handles their layer.
    /// </summary>
    public LayerMask HitMask;
    /// <summary>
    /// Radius of the sphere swept each frame, centred at the position plus OffsetVector;
    /// OnDrawGizmos draws the same sphere.
    /// </summary>
    public float CheckRadius = 3f;

    public Vector3 OffsetVector = Vector3.zero;

    public GameObject LinePrefab;

    public float StopTime = 5;
    public float Damage = 500;
    /// <summary>
    /// Units per second; the velocity is set once at launch and stays fixed for the whole flight.
    /// </summary>
    public float Speed = 10;

    /// <summary>
    /// Instance IDs of components already hit this flight; only Reset clears it.
    /// </summary>
    private List<int> _hitList = new List<int>(); 
       
    private bool _isEmit = false;
    public bool isEmit => _isEmit;
    private bool _isStop = false;
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Fixed buffer of eight for the non-allocating cast, so the cast reports at most eight hits
    /// per frame.
    /// </summary>
    private RaycastHit[] hits = new RaycastHit[8];
    
    /// <summary>
    /// Handle kept so Reset and OnDestroy can cancel a countdown that is still running.
    /// </summary>
    private Coroutine stopCoroutine;
    // Start is called before the first frame update
    void Start()
    {
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;
    }

    /// <summary>
    /// Cancels any running countdown and destroys the current trail, so the next StartEmitting
    /// creates a new one.
    /// </summary>
    public void Reset()
    {
        _hitList.Clear();
        _isEmit = false;
        _isStop = false;
        velocity = Vector3.zero;
        transform.position = _originalPosition;
        transform.rotation = _originalRoation;
        
        if (lineRenderer != null)
        {
            Destroy(lineRenderer.gameObject);}
        if (stopCoroutine != null)
            StopCoroutine(stopCoroutine);
    }

    private LineRenderer lineRenderer;
    
    public void StartEmitting()
    {
        _isEmit = true;
        stopCoroutine = StartCoroutine(StopCoroutine());
        // Direction comes from the facing at the moment of launch; for example Speed 10 with right
        // = (1,0,0) gives a velocity of (-10,0,0).
        velocity = -Speed * transform.right;
        // The trail is spawned as a child, and its six points match the six SetPosition calls in
        // Update.
        lineRenderer = Instantiate<GameObject>(LinePrefab,transform).GetComponent<LineRenderer>();
        lineRenderer.positionCount = 6;
    }

    IEnumerator StopCoroutine()
    {
        float time = StopTime;
        
        // Narrowing starts 0.6 s after launch: with StopTime 5, widthStartTime is 4.4, so at 2.2 s
        // left the multiplier is 0.8 * 2.2 / 4.4 = 0.4, and it reaches 0 at the end.
        float widthStartTime = StopTime - 0.6f;
        
        while (time > 0)
        {
            
            time -= Time.deltaTime;
            if (time <= widthStartTime)
            {
                lineRenderer.widthMultiplier = 0.8f * time / widthStartTime;
            }
            
            yield return null;
        }
        // Setting _isStop ends movement and hit checks in Update; moving to x = 1000 takes the
        // arrow out of play without deactivating it.
        _isStop = true;

        transform.position = new Vector3(1000, 0, 0);
        Destroy(lineRenderer.gameObject);
    }

    private void OnDrawGizmos()
    {
        if (_isEmit)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position + OffsetVector,CheckRadius);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_isEmit && !_isStop)
        {
            // Trail points sit at fixed fractions between the launch point and the current
            // position, so the line stretches as the arrow flies; the second point is 15% of the
            // way along.
            lineRenderer.SetPosition(0,_originalPosition);
            lineRenderer.SetPosition(1,0.85f * _originalPosition + 0.15f * transform.position);
            lineRenderer.SetPosition(2,0.55f * _originalPosition + 0.45f * transform.position);
            lineRenderer.SetPosition(3,0.45f * _originalPosition + 0.55f * transform.position);
            lineRenderer.SetPosition(4,0.15f * _originalPosition + 0.85f * transform.position);
            lineRenderer.SetPosition(5,transform.position);
            lineRenderer.enabled = true;
            // The cast length equals this frame's travel, so the sweep covers exactly the path to
            // newPosition before the move is applied.
            Vector3 velocityDistanceVector = velocity * Time.deltaTime;
            var newPosition = transform.position + velocityDistanceVector;
            int hitCount = Physics.SphereCastNonAlloc(transform.position + OffsetVector, CheckRadius,
                velocity.normalized, hits, velocityDistanceVector.magnitude, HitMask);

            if (hitCount > hits.Length)
            {
                Debug.LogWarning($"ArrowHitsCount > {hits.Length}");
            }
            for (int i = 0; i < Mathf.Min(hitCount,hits.Length); i++)
            {
                var hit = hits[i];
                if (null == hit.collider)
                {
                    continue;
                }

                // Each branch finds the handler for the collider's layer, skips it when it is
                // absent, already dead or used, or already in _hitList, then acts and records its
                // instance ID.
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    // Enemy, Hostage and Balloon lookups search parents, so a child collider
                    // reaches the controller above it; the Boom, IronBlock and ArrowEmitter
                    // branches need the component on the collider's own object.
                    var enemyController = hit.collider.GetComponentInParent<EnemyController>();
                    if (!enemyController || enemyController.death || _hitList.Contains(enemyController.GetInstanceID()))
                        continue;
                    enemyController.Hurt(Damage,hit.collider,velocity.normalized,transform.position);
                    // A collider tagged Head also fires the headshot callback after the damage is
                    // applied.
                    if (hit.collider.tag.Equals("Head"))
                    {
                        enemyController.OnHeadShoot();
                    }

                    // Recording the ID means other colliders of the same enemy, in this frame or
                    // later ones, are skipped.
                    _hitList.Add(enemyController.GetInstanceID());
                }
                else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Hostage"))
                {
                    var hostageController = hit.collider.GetComponentInParent<HostageController>();
                    if (!hostageController || hostageController.death || _hitList.Contains(hostageController.GetInstanceID()))
                        continue;
                    hostageController.Hurt(Damage,hit.collider,velocity.normalized,transform.position);
                    _hitList.Add(hostageController.GetInstanceID());
                }
                else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Boom"))
                {
                    var boomBucket = hit.collider.GetComponent<BoomBucketController>();
                    if (!boomBucket || boomBucket.isUsed || _hitList.Contains(boomBucket.GetInstanceID()))
                        continue;
                    boomBucket.boomHurt(Damage);
                    _hitList.Add(boomBucket.GetInstanceID());
                }
                else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Balloon"))
                {
                    var balloon = hit.collider.GetComponentInParent<BalloonController>();
                    if (!balloon || balloon.isUsed || _hitList.Contains(balloon.GetInstanceID()))
                        continue;
                    balloon.balloonBoom();
                    _hitList.Add(balloon.GetInstanceID());
                }
                else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("IronBlock"))
                {
                    var ironBlock = hit.collider.GetComponent<IronBlockController>();
                    if (!ironBlock || ironBlock.isDrop || _hitList.Contains(ironBlock.GetInstanceID()))
                        continue;
                    ironBlock.shootConnectLine();
                    _hitList.Add(ironBlock.GetInstanceID());
                }
                else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("ArrowEmitter"))
                {
                    var arrowEmitter = hit.collider.GetComponent<ArrowEmitterController>();
                    if (!arrowEmitter || arrowEmitter.isEmit || _hitList.Contains(arrowEmitter.GetInstanceID()))
                        continue;
                    // Hitting an emitter makes it fire its own arrows, so emitters can set each
                    // other off.
                    arrowEmitter.emitArrow();
                    _hitList.Add(arrowEmitter.GetInstanceID());
                }
            }

            // The move is applied after the hits are handled, so the next frame casts from the new
            // position.
            transform.position = newPosition;
        }
    }

    private void OnDestroy()
    {
        // Cancels the countdown if one was started.
        if (stopCoroutine != null)
            StopCoroutine(stopCoroutine);
    }
}
