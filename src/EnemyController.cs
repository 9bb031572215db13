/*
 * Drives one enemy: aiming at the player with FinalIK, firing bullets, taking damage, ragdoll
 * death and restoring its start state. AimingStart sets the AimIK and LookAtIK targets and tweens
 * their weights in. Fire only raises a flag that the next Update turns into a shot, and LateUpdate
 * runs both IK solvers by hand while a target is set. Hurt subtracts hp and calls Death at zero or
 * below; Death switches the rigidbodies to physics, reports kills and hides the enemy after a
 * delay. Reset undoes this, and RecordDeathState and ResumeDeathState snapshot and restore hp and
 * aiming.
 */
using DG.Tweening;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// 敌人的实体
/// </summary>
public class EnemyController : MonoBehaviour, IAttackable
{
    /// <summary>
    /// Damage given to every bullet this enemy fires.
    /// </summary>
    private float _damage = int.MaxValue;
    private float _hp = 1;
    [SerializeField] private float _maxHp = 1;
    /// <summary>
    /// hp saved by RecordDeathState for ResumeDeathState; starts at _maxHp.
    /// </summary>
    private float _hpRecord = 1;

    public bool death
    {
        get { return this._death; }
    }

    public float hp
    {
        get { return this._hp; }
    }

    public float maxHp
    {
        get { return this._maxHp; }
    }

    /// <summary>
    /// Read through the player, so it needs the Player-tagged object found in Awake.
    /// </summary>
    public BaseGameController gameController
    {
        get { return _player.gameController; }
    }

    [Tooltip("Time of cross-fading from pose to pose.")]
    public float crossfadeTime = 0.2f;

    [Tooltip("Will keep the aim target at a distance.")]
    public float minAimDistance = 0.5f;

    public float WeightFadeTime = 0.25f;
    public float WeightFadeDely = 0.25f;
    /// <summary>
    /// True between AimingStart and the next Hurt, Death or Reset; gates Fire and stops AimingStart
    /// from running twice.
    /// </summary>
    private bool _aimingStart;
    private bool _aimingStartRecord;
    private PlayerController _player;
    private AimPoser _aimPoser;
    private AimIK _aimIK;
    private LookAtIK _lookAtIK;
    private Animator _enemyAnimator;
    private bool _death;
    private Rigidbody[] _ragdollRigidbodies;
    private Animator _animator;
    /// <summary>
    /// Set by Fire and consumed by the next Update, so each Fire call yields at most one shot.
    /// </summary>
    private bool _fireUpdate;
    private Vector3 _originalPosition;
    private Quaternion _originalRoation;
    private Transform _originalParent;
    /// <summary>
    /// Shared material of the first skinned mesh, so the hurt flash in Hurt tints every renderer
    /// that uses this material.
    /// </summary>
    private Material _enemyMaterial;

    private AimPoser.Pose _aimPose;
    private AimPoser.Pose _lastPose;

    private WeaponController _enemyWeaponController;

    [Header("敌人子弹预设")] public GameObject EnemyBullet;
    [Header("射击子弹起点")] public Transform BulletStart;

    [Header("死亡模拟时的冲量大小")] public float DeathImpluse = 5;
    [Header("死亡消失延时")] public float DestoryDely = 1.5f;
    [Header("预设固定瞄准点")] public Transform FixAimTarget;
    [Header("受击特效")] public GameObject HitEffectPrefab;
    [Header("这个敌人是否是BOSS")] public bool Boss = false;
    [Header("气球")] public BalloonController Balloon;

    [Header("延迟击杀")] public bool DelyKill;
    [Header("延迟击杀时间")] public float DelyKillTime;

    /// <summary>
    /// Caches components and the start pose. Ragdoll rigidbodies start kinematic so animation, not
    /// physics, moves the body; local position, world rotation and parent are saved for Reset.
    /// </summary>
    void Awake()
    {
        _enemyAnimator = GetComponent<Animator>();
        var playerCharacter = GameObject.FindGameObjectWithTag("Player");
        if (playerCharacter)
        {
            _player = playerCharacter.GetComponent<PlayerController>();
        }
        else
        {
            Debug.LogError("玩家实体丢失");
        }

        _aimIK = GetComponent<AimIK>();
        _lookAtIK = GetComponent<LookAtIK>();
        _aimPoser = GetComponent<AimPoser>();
        _ragdollRigidbodies = GetComponentsInChildren<Rigidbody>();
        _animator = GetComponentInChildren<Animator>();
        foreach (var item in _ragdollRigidbodies)
        {
            item.isKinematic = true;
        }

        _originalPosition = transform.localPosition;
        _originalRoation = transform.rotation;
        _hpRecord = _maxHp;
        _enemyMaterial = transform.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial;
        _originalParent = transform.parent;
        _enemyWeaponController = GetComponentInChildren<WeaponController>();
    }

    void Start()
    {
    }

    /// <summary>
    /// Once the player is dead, clears both IK targets and turns the Animator off, leaving the
    /// enemy frozen in its current pose.
    /// </summary>
    void Update()
    {
        if (_player.IsDeath())
        {
            if (_aimIK.solver.target != null)
            {
                _aimIK.solver.target = null;
            }

            if (_lookAtIK.solver.target != null)
            {
                _lookAtIK.solver.target = null;
            }

            if (_enemyAnimator.enabled == true)
            {
                _enemyAnimator.enabled = false;
            }
        }

        // Cleared before firing so one Fire call yields one shot.
        if (_fireUpdate)
        {
            _fireUpdate = false;
            _innerFire();
        }
    }

    /// <summary>
    /// Repeated calls, a missing player or a dead enemy return early. Targets FixAimTarget when
    /// set, otherwise the player's head bone, then fades both IK weights to 1 over WeightFadeTime
    /// after WeightFadeDely; SetUpdate(false) keeps the tweens on scaled time, so they follow
    /// Time.timeScale.
    /// </summary>
    public void AimingStart()
    {
        if (_aimingStart)
        {
            return;
        }

        if (!_player)
        {
            return;
        }

        if (death)
        {
            return;
        }

        _aimingStart = true;
        _enemyAnimator.SetTrigger("Aim");
        if (FixAimTarget)
        {
            _aimIK.solver.target = FixAimTarget;
        }
        else
        {
            _aimIK.solver.target = _player.PlayerAnimator.GetBoneTransform(HumanBodyBones.Head);
        }

        DG.Tweening.DOTween.To(() => { return _aimIK.solver.GetIKPositionWeight(); },
            (v) => { _aimIK.solver.SetIKPositionWeight(v); }, 1, WeightFadeTime).SetDelay(WeightFadeDely).SetUpdate(false);
        DG.Tweening.DOTween.To(() => { return _lookAtIK.solver.GetIKPositionWeight(); },
            (v) => { _lookAtIK.solver.SetIKPositionWeight(v); }, 1, WeightFadeTime).SetDelay(WeightFadeDely).SetUpdate(false);
    }

    /// <summary>
    /// Ignored unless aiming has started; the bullet is spawned on the next Update.
    /// </summary>
    public void Fire()
    {
        if (!_aimingStart)
        {
            return;
        }

        _fireUpdate = true;
    }

    /// <summary>
    /// Spawns the bullet under the game controller's effect container, aimed along the normalized
    /// vector from BulletStart to the aim target. With DelyKill set and a positive delay, schedules
    /// _innerDelyKill; Death and Reset cancel it, so the player dies only if this enemy outlives
    /// the delay.
    /// </summary>
    private void _innerFire()
    {
        if (_death)
        {
            return;
        }

        if (_player.IsDeath())
        {
            return;
        }

        if (!_aimingStart)
        {
            return;
        }

        if (!BulletStart)
        {
            Debug.LogError("射击起始点不存在");
            return;
        }

        if (!_aimIK.solver.target)
        {
            Debug.LogError("瞄准目标不存在");
        }

        GameObject newBullet = GameObject.Instantiate(EnemyBullet, _player.gameController.EffectContainer.transform);
        newBullet.transform.position = BulletStart.transform.position;
        BasicBulletController bbController = newBullet.GetComponent<BasicBulletController>();
        bbController.Init(gameController);
        bbController.Fire((_aimIK.solver.target.transform.position - BulletStart.transform.position).normalized, _damage,
            _player.gameController, 0);
        AudioManager.Instance?.PlaySoundOnce("EnemyShoot", 0.8f);
        if (this.DelyKill && this.DelyKillTime > 0)
        {
            this.Invoke("_innerDelyKill", DelyKillTime);
        }
    }

    /// <summary>
    /// Kills the player and pauses the director if this enemy is still alive when the delayed kill
    /// fires.
    /// </summary>
    private void _innerDelyKill()
    {
        if (this._death)
        {
            return;
        }

        _player.Death(null, default(Vector3));
        _player.gameController.DirectorPause();
    }

    /// <summary>
    /// Restores the state from Awake: active, kinematic ragdoll, IK cleared with weights at 0,
    /// animator on, full hp, and the pending disable and delayed kill cancelled.
    /// </summary>
    public void Reset()
    {
        gameObject.SetActive(true);
        foreach (var item in _ragdollRigidbodies)
        {
            item.isKinematic = true;
        }

        _aimIK.solver.target = null;
        _aimIK.solver.SetIKPositionWeight(0f);
        _aimIK.enabled = false;
        _lookAtIK.solver.target = null;
        _lookAtIK.solver.SetIKPositionWeight(0);
        _lookAtIK.enabled = false;
        _aimingStart = false;
        _animator.enabled = true;
        _death = false;
        _hp = _maxHp;
        this.CancelInvoke("_innerDisactive");
        this.CancelInvoke("_innerDelyKill");
        transform.rotation = _originalRoation;
        // Reparents before writing localPosition, since Death detached the enemy and the saved
        // position is local to the original parent.
        this.transform.SetParent(_originalParent, true);
        transform.localPosition = _originalPosition;
        if (_enemyWeaponController)
        {
            _enemyWeaponController.Reset();
        }

        // The idle crossfade goes through Loom's main-thread queue instead of running inline.
        Loom.QueueOnMainThread(() => { _animator.CrossFade("idle", 0, 0, 0); });
    }

    /// <summary>
    /// Returns at once if already dead. Turns off the animator and makes every ragdoll body
    /// dynamic, then pushes the hit body with hitVector * DeathImpluse as an impulse.
    /// </summary>
    public void Death(Collider hitCollider = null, Vector3 hitVector = default(Vector3))
    {
        if (_death)
        {
            return;
        }

        _death = true;
        _animator.enabled = false;
        Rigidbody newRigidbody = null;
        _aimIK.solver.target = null;
        _aimIK.solver.SetIKPositionWeight(0f);
        _aimIK.enabled = false;
        _lookAtIK.solver.target = null;
        _lookAtIK.solver.SetIKPositionWeight(0);
        _lookAtIK.enabled = false;
        _aimingStart = false;
        bool headShot = false;
        foreach (var item in _ragdollRigidbodies)
        {
            item.isKinematic = false;
        }

        if (hitCollider)
        {
            newRigidbody = hitCollider.GetComponent<Rigidbody>();
        }

        // Quest events fire only when the hit collider has its own Rigidbody; a death without one
        // still notifies the player but counts no kill, boss kill or headshot.
        if (newRigidbody)
        {
            newRigidbody.AddForce(hitVector * DeathImpluse, ForceMode.Impulse);
            //任务异动派发
            QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.KillEnemy, 1);
            if (Boss)
            {
                QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.KillBoss, 1);
            }

            if (hitCollider.gameObject.tag.Equals("Head"))
            {
                GameUIController.Instance.ShowHeadShotText(hitCollider.transform.position);
                headShot = true;
            }

            if (headShot)
            {
                QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.HeadShot, 1);
            }
        }

        _player.OnKillEnemy(this, headShot);
        // Detached keeping its world pose, then deactivated after DestoryDely seconds.
        this.transform.SetParent(null, true);
        Invoke("_innerDisactive", DestoryDely);
        this.CancelInvoke("_innerDelyKill");
        if (Balloon)
        {
            Balloon.balloonLoosen();
        }

        if (_enemyWeaponController)
        {
            _enemyWeaponController.OnDeath(hitVector);
        }
    }

    private void _innerDisactive()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Damage is applied even to a dead enemy, but Death ignores repeat calls. For a boss the shown
    /// damage excludes overkill: hp 30 hit for 50 leaves -20 and shows 50 + -20 = 30.
    /// </summary>
    public void Hurt(float damage, Collider hitCollider, Vector3 hitVector, Vector3 hitPosition)
    {
        _hp -= damage;
        if (Boss)
        {
            float displayDamage = _hp < 0 ? damage + _hp : damage;
            GameUIController.Instance.UpdateBlood(displayDamage);
            AudioManager.Instance?.PlayBossHurtSound();
        }
        else
        {
            AudioManager.Instance?.PlayEnemyHurtSound();
        }

        // Any hit cancels aiming, so the enemy needs AimingStart again before it can fire.
        _aimingStart = false;
        _aimIK.solver.target = null;
        _aimIK.solver.SetIKPositionWeight(0f);
        _lookAtIK.solver.target = null;
        _lookAtIK.solver.SetIKPositionWeight(0f);
        _aimIK.enabled = false;
        _lookAtIK.enabled = false;

        // The hit effect is spawned only when a collider is given and lasts one second.
        if (hitCollider)
        {
            GameObject newHitEffect =
                GameObject.Instantiate(HitEffectPrefab, _player.gameController.EffectContainer.transform);
            newHitEffect.transform.position = hitPosition;
            newHitEffect.transform.forward = hitVector;
            GameObject.Destroy(newHitEffect, 1);
        }

        if (_hp <= 0)
        {
            Death(hitCollider, hitVector);
        }
        else
        {
            // A boss that survives sets Time.timeScale back to the controller's m_timeScale.
            if (Boss)
            {
                Time.timeScale = gameController.m_timeScale;
            }
            _animator.SetTrigger("Hurt");
            // Flashes _AddtionColor to white and then back to black, 0.05 seconds each.
            _enemyMaterial.DOColor(new Color(1, 1, 1, 0), "_AddtionColor", 0.05f).OnComplete(() =>
            {
                _enemyMaterial.DOColor(new Color(0, 0, 0, 0), "_AddtionColor", 0.05f);
            });
        }
    }

    public void OnHeadShoot()
    {
    }

    public void RecordDeathState()
    {
        _aimingStartRecord = _aimingStart;
        _hpRecord = _hp;
    }

    /// <summary>
    /// Only a living enemy is restored. Reset runs first because it clears _aimingStart and sets hp
    /// to max; AimingStart would return early if _aimingStart were still true, and hp is written
    /// last so the recorded value wins.
    /// </summary>
    public void ResumeDeathState()
    {
        if (!death)
        {
            Reset();
            if (_aimingStartRecord)
            {
                AimingStart();
            }

            _hp = _hpRecord;
        }
    }

    /// <summary>
    /// Runs the solvers by hand after animation has posed the skeleton, only while a target is set;
    /// the pose blend runs before AimIK so the solver starts from the chosen pose.
    /// </summary>
    void LateUpdate()
    {
        if (_aimIK.solver.target)
        {
            _pose();
            _aimIK.solver.Update();
        }

        if (_lookAtIK.solver.target)
        {
            _lookAtIK.solver.Update();
        }
    }

    /// <summary>
    /// Picks the aim pose for the direction from the first AimIK bone to the target in the enemy's
    /// local space, and activates it when it changes. Then blends each pose's same-named Animator
    /// float toward 1 for the chosen pose and 0 for the rest.
    /// </summary>
    void _pose()
    {
        LimitAimTarget();
        Vector3 aimDirection = _aimIK.solver.target.position - _aimIK.solver.bones[0].transform.position;
        Vector3 localAimDirection = transform.InverseTransformDirection(aimDirection);
        _aimPose = _aimPoser.GetPose(localAimDirection);
        if (_aimPose != _lastPose)
        {
            _aimPoser.SetPoseActive(_aimPose);
            _lastPose = _aimPose;
        }

        foreach (var p in _aimPoser.poses)
        {
            if (p == _aimPose)
            {
                DirectCrossFade(p.name, 1);
            }
            else
            {
                DirectCrossFade(p.name, 0);
            }
        }
    }

    // Keep the aim target at minDistance to prevent bone jittering.
    void LimitAimTarget()
    {
        // Writes to the target transform itself, which is the player's head bone or FixAimTarget.
        // A target 0.2 away with minAimDistance 0.5 is moved out to 0.5 along the same line; a
        // target exactly on the root stays there, as a zero vector normalizes to zero.
        Vector3 rootPosition = _aimIK.solver.bones[0].transform.position;
        Vector3 dir = _aimIK.solver.target.position - rootPosition;
        dir = dir.normalized * Mathf.Max(dir.magnitude, minAimDistance);

        _aimIK.solver.target.position = rootPosition + dir;
    }

    /// <summary>
    /// Moves the float at 1 / crossfadeTime per second of scaled time: with 0.2 that is 5 per
    /// second, so 0 to 1 takes 0.2 seconds. A crossfadeTime of 0 or below sets the value at once.
    /// </summary>
    private void DirectCrossFade(string state, float target)
    {
        if (crossfadeTime > 0)
        {
            float f = Mathf.MoveTowards(_enemyAnimator.GetFloat(state), target, Time.deltaTime * (1 / crossfadeTime));
            _enemyAnimator.SetFloat(state, f);
        }
        else _enemyAnimator.SetFloat(state, target);
    }

    public bool isAlive()
    {
        return !death;
    }
}
