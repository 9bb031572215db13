/*
 * Controls the player in a shooting game: it owns two guns, reads fire input, spawns bullets,
 * draws a bouncing aim line, and tracks health, death, revive and kill counts. EnterAction and
 * LeaveAction switch the shooting phase on and off. While it is on, Update reads input and the
 * gun's ShotBullet event (wired to _shoot in ChangeWeapon) spawns bullets through _shootOnce. The
 * battle group, boss blood bar and bullet UI stay shown across actions until that group's enemies
 * are all dead. Death turns the body into a ragdoll, and Revive rewinds the timeline director to
 * the time saved by RecordDeathState. Init must run before any method that touches the game or UI
 * controller, and ChangeWeapon sets the clip size that Reset, Revive and ReloadAction refill from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerController : MonoBehaviour
{
    [Header("左手枪挂点")]
    public Transform LeftGunPoint;
    [Header("右手枪挂点")]
    public Transform RightGunPoint;
    [Header("子弹预设")]
    public GameObject BulletPrefab;
    [Header("弹夹预设")]
    [SerializeField]
    private GameObject ClipPrefab;
    [Header("射线检测范围")]
    public float RayCastDistance = 50.0f;
    [Header("射击瞄准线材质")]
    public GameObject LinePrefab;
    [Header("瞄准开始点")]
    public Transform AimStartTran;
    [Header("瞄准结束点")]
    public Transform AimEndTran;
    [Header("受击特效")]
    public GameObject HitEffectPrefab;
    public Animator PlayerAnimator;

    [Header("默认玩家动画控制器")]
    public RuntimeAnimatorController DefaultController;

    /// <summary>
    /// Gates input, the per-frame aim line and _shoot; EnterAction sets it and LeaveAction clears
    /// it.
    /// </summary>
    private bool _actionActive = false;
    /// <summary>
    /// Shots taken in the current action; when both guns exist its parity picks which gun fires
    /// next. EnterAction resets it.
    /// </summary>
    private int _actionShootCount = 0;
    /// <summary>
    /// Time.time of the last Fire call, used to rate-limit automatic weapons.
    /// </summary>
    private float _weaponLastTriggerTime = 0.0f;

    private WeaponController _leftWeaponController;
    private WeaponController _rightWeaponController;
    /// <summary>
    /// Rounds left in the clip. Each trigger pull uses exactly one, however many bullets it spawns;
    /// Reset, Revive and ReloadAction refill it from _bulletCount.
    /// </summary>
    private int _remainBulletCount = 5;

    public event System.Action<PlayerController> OnShoot;

    private bool _death = false;
    /// <summary>
    /// Every Rigidbody under the player. They are kept kinematic while the animator drives the body
    /// and released only in Death.
    /// </summary>
    private Rigidbody[] _ragdollRigidbodies;
    private Animator _animator;
    /// <summary>
    /// Damage passed to each bullet, set by ChangeWeapon.
    /// </summary>
    private float _damage = 1.0f;
    /// <summary>
    /// _hp starts and is refilled at _maxHP (1), so any hit of 1 or more damage outside
    /// invincibility kills.
    /// </summary>
    private float _hp = 1.0f;
    private float _maxHP = 1.0f;
    private LineRenderer _aimLineRender;
    /// <summary>
    /// Clip size from ChangeWeapon, 5 for the default pistol.
    /// </summary>
    private int _bulletCount;
    /// <summary>
    /// Seconds of damage immunity left after Revive. Any negative value means none, and Hurt
    /// ignores damage while it is above zero.
    /// </summary>
    private float invincibleTime = -1.0f;

    /// <summary>
    /// 发生枪口射击次数
    /// </summary>
    public int fireCount { get { return _fireCount; } }

    /// <summary>
    /// Shots since StartGame; it drives the guide-step reports in _shoot.
    /// </summary>
    private int _fireCount = 0;

    public BaseGameController gameController { get { return _gameController; } }

    public bool IsDeath()
    {
        return _death;
    }

    public int killEnemyCount { get { return _killEnemyCount; } }
    public int killEnemyHeadShotCount { get { return _killEnemyHeadShotCount; } }

    public float InvincibleTime { get { return invincibleTime; } }

    [Header("死亡模拟时的冲量大小")]
    public float DeathImpluse = 5.0f;
    [Header("死亡消失延时")]
    public float DestoryDely = 1.5f;

    [Header("死亡失败弹窗延时")]
    public float FailureDely = 1.5f;

    [Header("玩家SkinnedMeshRenderer")]
    public SkinnedMeshRenderer MeshRenderer;
    [Header("弹夹冲量")]
    [SerializeField]
    private float ClipImpulse = 50.0f;

    /// <summary>
    /// Group of the action in progress, cleared by LeaveAction.
    /// </summary>
    private string _currentGroup;
    /// <summary>
    /// Group whose battle UI is shown. It can outlive _currentGroup while that group still has
    /// living enemies.
    /// </summary>
    private string _battleGroup;
    private string _deathGroup;
    /// <summary>
    /// Director time saved at action entry; Revive rewinds to it.
    /// </summary>
    private double _enterTime;

    private int _killEnemyCount;
    private int _killEnemyHeadShotCount;

    private BaseGameController _gameController;
    private GameUIController _gameUIController;

    /// <summary>
    /// Local pose captured in Awake and restored by Reset.
    /// </summary>
    Vector3 _originalPosition;
    Quaternion _originalRoation;

    /// <summary>
    /// Caches renderer, animator and ragdoll bodies, and makes every body kinematic so the
    /// animation is not fought by physics before death.
    /// </summary>
    private void Awake()
    {
        _originalPosition = transform.localPosition;
        _originalRoation = transform.localRotation;
        if (null == this.MeshRenderer)
        {
            this.MeshRenderer = this.GetComponentInChildren<SkinnedMeshRenderer>();
        }
        this._ragdollRigidbodies = this.GetComponentsInChildren<Rigidbody>();
        this._animator = this.GetComponentInChildren<Animator>();
        foreach (Rigidbody r in this._ragdollRigidbodies)
        {
            r.isKinematic = true;
        }
    }
    private void Start()
    {
        // Inventory events swap avatar, weapon and skin live; OnDestroy removes the same handlers
        // so the singleton stops calling a destroyed player.
        InventoryManager.Instance.CurrentAvatarChanged += AvatarChanged;
        InventoryManager.Instance.CurrentWeaponChanged += WeaponChanged;
        InventoryManager.Instance.CurrentWeaponSkinChanged += WeaponSkinChanged;
    }

    private void OnDestroy()
    {
        InventoryManager.Instance.CurrentAvatarChanged -= AvatarChanged;
        InventoryManager.Instance.CurrentWeaponChanged -= WeaponChanged;
        InventoryManager.Instance.CurrentWeaponSkinChanged -= WeaponSkinChanged;
    }

    /// <summary>
    /// Returns the player to a fresh, alive, idle state with a full clip, no action, no battle UI
    /// and zeroed kill counts. It needs Init to have run first.
    /// </summary>
    public void Reset()
    {
        foreach (Rigidbody r in this._ragdollRigidbodies)
        {
            r.isKinematic = true;
        }
        ResetRuntimeAnimator();
        _animator.enabled = true;
        this._animator.CrossFade("idle",0.0f,0,0.0f);
        this._death = false;
        this._hp = this._maxHP;
        this.LeaveAction();
        // Hides the battle UI if a battle group is still set, then clears both group names.
        this._leaveBattle(this._battleGroup);
        this._battleGroup = null;
        this._currentGroup = null;
        this._remainBulletCount = this._bulletCount;
        _killEnemyCount = 0;
        _killEnemyHeadShotCount = 0;

        _weaponLastTriggerTime = 0.0f;
        // Both arguments are the full clip, so the UI shows it as full.
        this._gameUIController.RefreshBulletCount(this._remainBulletCount,this._remainBulletCount);

        if(this._leftWeaponController != null)
        {
            this._leftWeaponController.Reset();
        }
        if(this._rightWeaponController != null)
        {
            this._rightWeaponController.Reset();
        }

        // The pose is restored through the main-thread queue, and the transform check skips the
        // work if the player was destroyed before it ran.
        Loom.QueueOnMainThread(() =>
        {
            if (!this.transform)
                return;
            this.transform.localPosition = this._originalPosition;
            this.transform.localRotation = this._originalRoation;
        });
    }

    /// <summary>
    /// Removing the controller stops the animator's state machine; ResetRuntimeAnimator puts
    /// DefaultController back.
    /// </summary>
    public void StartGame()
    {
        _animator.runtimeAnimatorController = null;
        _fireCount = 0;
    }

    public void ResetRuntimeAnimator()
    {
        _animator.runtimeAnimatorController = DefaultController;
    }

    void Update()
    {
        // Counts down only while non-negative, so it settles just below zero and stays there.
        if (invincibleTime >= 0.0f)
        {
            invincibleTime -= Time.deltaTime;
        }
        _inputUpdate();
        if (this._actionActive)
        {
            // The aim path is recomputed every frame of an action. The renderer is made lazily
            // here and destroyed by _clearRayLine when the action ends.
            List<LineStatus> lineStatus = _calculateReflection();
            if(!_aimLineRender)
            {
                _aimLineRender = _createRayLine();
            }
            // There is one point per segment start plus the last segment's end, so N segments give
            // N+1 line points. This relies on _calculateReflection never returning an empty list.
            Vector3[] positions = new Vector3[lineStatus.Count + 1];
            for (int i = 0; i < lineStatus.Count; i++)
            {
                positions[i] = lineStatus[i].StartPos;
            }
            positions[positions.Length-1] = lineStatus[lineStatus.Count-1].EndPos;
            _aimLineRender.positionCount = positions.Length;
            _aimLineRender.SetPositions(positions);
        }
    }

    public void Init(BaseGameController gameController,GameUIController gameUIController)
    {
        this._gameController = gameController;
        this._gameUIController = gameUIController;
    }

    /// <summary>
    /// Fire input is taken only during an action and never while the pointer is over a UI object,
    /// so pressing buttons does not shoot.
    /// </summary>
    private void _inputUpdate()
    {
        if (!this._actionActive)
        {
            return;
        }

        if(!EventSystem.current.IsPointerOverGameObject())
        {
            WeaponController weaponController = GetShootWeaponController();
            if (weaponController.TriggerType == WeaponTriggerType.WeaponTriggerManual)
            {
                // A manual weapon fires once per press, however long the button is held.
                if(Input.GetButtonDown("Fire1"))
                {
                    weaponController.Fire();
                    _weaponLastTriggerTime = Time.time;
                }
            }else if(weaponController.TriggerType == WeaponTriggerType.WeaponTriggerAuto)
            {
                if(Input.GetButton("Fire1"))
                {
                    // An automatic weapon fires while the button is held, at most once every
                    // AutoTriggerDely seconds; a delay of 0.2 held for 1 second gives about five
                    // Fire calls.
                    if( (Time.time - _weaponLastTriggerTime) >= weaponController.AutoTriggerDely)
                    {
                        weaponController.Fire();
                        _weaponLastTriggerTime = Time.time;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one trigger pull: it checks pause and action state, uses up a round, updates
    /// counters and reports, spawns the weapon's bullet pattern and raises OnShoot.
    /// </summary>
    private void _shoot()
    {
        if (_gameController.IsPause)
            return;
        if (!this._actionActive)
            return;
        WeaponController weaponController = this.GetShootWeaponController();
        if (weaponController == null)
        {
            Debug.LogError("武器未初始化");
            return;
        }
        Transform bulletStartTrans = weaponController.BulletStart;

        

        // With an empty clip the pull only shows the no-ammo text and sound; nothing is counted or
        // fired.
        if (this._remainBulletCount <= 0)
        {
            if(bulletStartTrans)
            {
                _gameUIController.ShowNoAmmoText(bulletStartTrans.position);
            }
            AudioManager.Instance.PlaySoundOnce("NoAmmo",1.0f);
            return;
        }
        AudioManager.Instance.PlaySoundOnce("PlayerShoot",1.0f);

        _fireCount++;
        StorageManager.Instance.fireCount++;
        if (GameConst.Instance.gamepage_click_show == 1
            && GameConst.Instance.gamepage_click_times <= StorageManager.Instance.fireCount
            && StorageManager.Instance.fireCount % GameConst.Instance.gamepage_click_times == 0)
        {
            // The feed is shown each time the shot total reaches a multiple of gamepage_click_times.
            GARRIVAN.SDKUtils.showdrawfeed("original_gamepage_click", "fire");
        }
        // Reports guide steps on the first and second shots of fake level 1 and the second shot of
        // fake level 2; _fireCount is cleared only by StartGame.
        if (GameLevelManager.Instance.fakeLevelID == 1)
        {
            if (_fireCount == 1)
            {
                GARRIVAN.SDKUtils.ReportUserGuideAsync(10);
            }
            else if (_fireCount == 2)
            {
                GARRIVAN.SDKUtils.ReportUserGuideAsync(11);
            }
        }
        else if (GameLevelManager.Instance.fakeLevelID == 2 && _fireCount == 2)
        {
            GARRIVAN.SDKUtils.ReportUserGuideAsync(15);
        }

        // The gun was chosen above, before this increment, so the next pull goes to the other gun
        // when both are held.
        _actionShootCount++;

        if (bulletStartTrans)
        {
            // FireType 2 fans bullets in pairs: i runs 0, 2, 4…, i=0 gives one centre bullet and
            // each later i gives two at ±i*FireAngle/2. With FireBuletCount 5 and FireAngle 10
            // that is 0°, ±10° and ±20°, five bullets. Only the centre bullet shows a muzzle
            // effect, and it is passed area 0 while the side bullets get FireArea.
            if (weaponController.FireType == 2)
            {
                for (int i = 0; i < weaponController.FireBuletCount; i += 2)
                {
                    if (i == 0)
                    {
                        _shootOnce(weaponController,bulletStartTrans, 0, 0);
                    }
                    else
                    {
                        _shootOnce(weaponController,bulletStartTrans, 0, ((i) * weaponController.FireAngle / 2.0f), weaponController.FireArea,false);
                        _shootOnce(weaponController,bulletStartTrans, 0, -((i) * weaponController.FireAngle / 2.0f), weaponController.FireArea,false);
                    }
                }
            }
            else
            {
                // Other fire types send a straight burst, each bullet delayed i*FireDely; three
                // bullets with FireDely 0.1 leave at 0, 0.1 and 0.2 seconds.
                for (int i = 0; i < weaponController.FireBuletCount; i++)
                {
                    _shootOnce(weaponController,bulletStartTrans, i * weaponController.FireDely, 0, weaponController.FireArea);
                }
            }
            // Only a valid muzzle spends the round, updates the UI and raises OnShoot.
            this._remainBulletCount--;
            _gameUIController.UpdateBulletCount(this._remainBulletCount);
            _gameUIController.ShowPEWText(bulletStartTrans.position);
            if (OnShoot != null)
            {
                OnShoot(this);
            }
        }
        else
        {
            Debug.LogError("玩家射击起始位置为空");
        }

        // Vibration follows the settings toggle, and it happens even when no muzzle was found.
        if(SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Vibrate))
            GARRIVAN.SDKUtils.VibrateShort(20);
    }

    /// <summary>
    /// Queues one bullet after delay seconds. At that moment it skips if the player was destroyed
    /// or has died, so a burst stops on death. The bullet starts at AimStartTran, not at the gun,
    /// and flies from AimStartTran towards AimEndTran, turned by angle degrees about the world X
    /// axis.
    /// </summary>
    void _shootOnce(WeaponController weaponController,Transform shootStartTrans, float delay = 0.0f,float angle = 0.0f,float area = 0.0f,bool effect =true)
    {

        Loom.QueueOnMainThreadWithDely(() =>
        {
            if (!this)
            {
                return;
            }
            if (this._death)
            {
                return;
            }
            GameObject bullet = GameObject.Instantiate(BulletPrefab, _gameController.EffectContainer.transform);
            bullet.transform.position = AimStartTran.position;
            BasicBulletController bulletController = bullet.GetComponent<BasicBulletController>();

            Vector3 baseFireDir = (AimEndTran.position - AimStartTran.position).normalized;
            Vector3 fireDir = Quaternion.AngleAxis(angle, Vector3.right) * baseFireDir;
            bulletController.Init(this._gameController);
            bulletController.Fire(fireDir,_damage,this._gameController,area);

            if(effect)
            {
                // The muzzle effect is parented to the gun's BulletStart, placed at
                // shootStartTrans, faces the fire direction and is destroyed after 0.5 seconds.
                GameObject gunEffect = GameObject.Instantiate(weaponController.ShootEffect, weaponController.BulletStart);
                gunEffect.transform.position = shootStartTrans.position;
                gunEffect.transform.forward = fireDir;
                GameObject.Destroy(gunEffect, 0.5f);
            }
        },delay);
    }

    /// <summary>
    /// Returns null when no gun is held.
    /// </summary>
    public Transform GetShootStartTrans()
    {
        WeaponController weaponController = GetShootWeaponController();
        if(weaponController==null)
        {
            return null;
        }else
        {
            return weaponController.BulletStart;
        }
    }

    /// <summary>
    /// With both guns, even shot counts pick the right gun and odd counts the left, so shots 0, 1,
    /// 2 go right, left, right. With one gun that gun is used, and with none the result is null.
    /// </summary>
    public WeaponController GetShootWeaponController()
    {
        if(this._rightWeaponController && this._leftWeaponController)
        {
            if(this._actionShootCount%2==0)
            {
                return this._rightWeaponController;
            }
            else
            {
                return this._leftWeaponController;
            }
        }else if(this._rightWeaponController)
        {
            return this._rightWeaponController;
        } else
        {
            return this._leftWeaponController;
        }
    }

    /// <summary>
    /// Saves a checkpoint for Revive: the group, the director's current time, each enemy's own
    /// state and, when the director has a ComponseTimeline, its entry time.
    /// </summary>
    public void RecordDeathState(string groupName)
    {
        this._deathGroup = groupName;
        this._enterTime = this._gameController.GetCurrentDirector().time;
        List<EnemyController> enemyControllerList = this._gameController.GetGroupEnemy(groupName);
        foreach(EnemyController enemyController in enemyControllerList)
        {
            enemyController.RecordDeathState();
        }

        var componseTimeline = this._gameController.GetCurrentDirector().GetComponent<ComponseTimeline>();
        if(componseTimeline!=null)
        {
            componseTimeline.RecordEnterTime();
        }
    }
    /// <summary>
    /// 进入射击状态
    /// </summary>
    public void EnterAction(string groupName)
    {
        // Resets gun alternation, saves the checkpoint and opens the battle UI only if no battle
        // is open and the group has at least one living attackable. Audio time scale is lowered if
        // an AudioManager exists.
        Debug.Log("Enter Action: " + groupName);
        _actionShootCount = 0;

        this._actionActive = true;

        this._currentGroup = groupName;
        this.RecordDeathState(groupName);
        if (string.IsNullOrEmpty(this._battleGroup))
        {
            bool aliveEnemyExist = false;
            List<IAttackable> attackables = _gameController.GetGroupAttackable(groupName);
            foreach (IAttackable attackable in attackables)
            {
                if (attackable.isAlive())
                {
                    aliveEnemyExist = true;
                    break;
                }
            }
            if (aliveEnemyExist)
            {
                this._enterBattle(groupName);
            }
        }
        AudioManager.Instance?.AudioTimeScaleDown();
    }

    /// <summary>
    /// Does nothing if a battle is already open. The blood bar sums boss health only; bosses with
    /// max 100 and 50 and current 80 and 50 give ShowBloodUI(150, 130). With no boss the bar is not
    /// shown, but the bullet count always is.
    /// </summary>
    void _enterBattle(string groupName)
    {
        if (!string.IsNullOrEmpty(this._battleGroup))
            return;
        this._battleGroup = groupName;

        float totalHp = 0;
        float hp = 0;
        List<EnemyController> enemyControllerList = this._gameController.GetGroupEnemy(groupName);
        foreach (EnemyController enemyController in enemyControllerList)
        {
            if (enemyController.Boss)
            {
                totalHp += enemyController.maxHp;
                hp += enemyController.hp;
            }
        }
        if (totalHp > 0)
        {
            _gameUIController.ShowBloodUI(totalHp, hp);
        }

        _gameUIController.ShowBulletCount();
    }

    void _leaveBattle(string groupName)
    {
        // Works only from _battleGroup and does nothing when no battle is open.
        if (string.IsNullOrEmpty(this._battleGroup))
            return;
        this._battleGroup = null;

        _gameUIController.HideBulletCount();
        _gameUIController.HideBloodUI();
    }
    /// <summary>
    /// 离开射击状态
    /// </summary>
    public void LeaveAction()
    {
        // Ends shooting, but keeps the battle UI while any enemy of the battle group is alive, so
        // the next action in the same fight keeps it. With no battle group, bAllDeath stays true
        // and _leaveBattle does nothing.
        this._actionActive = false;
        bool bAllDeath = true;
        if (this._battleGroup != null)
        {
            List<EnemyController> enemyControllerList = this._gameController.GetGroupEnemy(this._battleGroup);
            foreach (EnemyController enemyController in enemyControllerList)
            {
                if (!enemyController.death)
                {
                    bAllDeath = false;
                    break;
                }
            }
        }
        if (bAllDeath)
        {
            this._leaveBattle(this._battleGroup);
        }
        this._currentGroup = null;
        // Restores the game's time scale and removes the aim line.
        Time.timeScale = gameController.m_timeScale;
        this._clearRayLine();
        AudioManager.Instance?.AudioTimeNormal();
    }

    /// <summary>
    /// Refills the clip, then drops a clip prop from each gun held.
    /// </summary>
    public void ReloadAction()
    {
        this._remainBulletCount = this._bulletCount;
        this._gameUIController.ReloadBulletCount();
        if (this._leftWeaponController != null)
        {
            this.DropClip(this._leftWeaponController);
        }
        if (this._rightWeaponController != null)
        {
            this.DropClip(this._rightWeaponController);
        }
        AudioManager.Instance.PlaySoundOnce("Reload",1.0f);
    }

    /// <summary>
    /// Skips a gun without a muzzle. The impulse is ClipImpulse along forward tilted downward:
    /// forward (0,0,1) gives (0,-0.8,1) normalised to about (0,-0.62,0.78). The prop is destroyed
    /// after 5 seconds.
    /// </summary>
    void DropClip(WeaponController weaponController)
    {
        if(null == weaponController || null == weaponController.BulletStart)
            return;

        GameObject clip = GameObject.Instantiate(ClipPrefab);
        clip.transform.position = weaponController.BulletStart.position;
        clip.GetComponent<Rigidbody>().AddForce(ClipImpulse * Vector3.Normalize(this.transform.forward + Vector3.down * 0.8f),ForceMode.Impulse);
        GameObject.Destroy(clip,5);
    }

    /// <summary>
    /// Runs only once until Revive or Reset clears _death. It disables the animator, releases the
    /// ragdoll and pushes the hit body if the collider has a Rigidbody.
    /// </summary>
    public void Death(Collider hitCollider = null, Vector3 hitVector = default(Vector3))
    {
        if (this._death)
        {
            return;
        }
        this._death = true;
        this._animator.enabled = false;
        Rigidbody hitRigidbody = null;
        if (hitCollider)
        {
            hitRigidbody = hitCollider.GetComponent<Rigidbody>();
        }
        foreach (Rigidbody rigidbody in this._ragdollRigidbodies)
        {
            rigidbody.isKinematic = false;
        }
        if (hitRigidbody)
        {
            hitRigidbody.AddForce(hitVector * DeathImpluse, ForceMode.Impulse);
        }
        // The group is read before LeaveAction clears it. m_timeScale is set to 1 first so
        // LeaveAction restores normal speed. _leaveBattle then closes any battle UI that
        // LeaveAction kept because enemies were alive.
        string battleGroup = this._currentGroup;
        gameController.m_timeScale = 1.0f;
        this.LeaveAction();
        this._leaveBattle(battleGroup);

        // Failure is shown after FailureDely only if the player has not been revived in the
        // meantime.
        Loom.QueueOnMainThreadWithDely(() =>
        {
            if (this._death)
            {
                this._gameController.Failure();
            }
        },FailureDely);

        if (this._leftWeaponController != null)
        {
            this._leftWeaponController.OnDeath(hitVector);
        }
        if (this._rightWeaponController != null)
        {
            this._rightWeaponController.OnDeath(hitVector);
        }


        if(SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Vibrate))
            GARRIVAN.SDKUtils.VibrateShort(80);
    }

    /// <summary>
    /// Undoes death, refills health and ammo, and rewinds the director to 0.1 seconds before the
    /// saved entry time, then resumes it. With a ComponseTimeline, that is resumed and the time is
    /// set exactly to the entry time. A 0.25-second immunity follows.
    /// </summary>
    public void Revive()
    {
        foreach(Rigidbody r in this._ragdollRigidbodies)
        {
            r.isKinematic = true;
        }
        ResetRuntimeAnimator();
        _animator.enabled = true;
        _animator.CrossFade("idle", 0.0f,0,0.0f);
        this._death = false;
        this._hp = this._maxHP;
        this._remainBulletCount = this._bulletCount;
        this._gameUIController.UpdateBulletCount(this._remainBulletCount);
        
        
        _gameController.GetCurrentDirector().time = this._enterTime - 0.1f;
        _gameController.GetCurrentDirector().Resume();

        if (this._leftWeaponController != null)
        {
            this._leftWeaponController.Reset();
        }
        if (this._rightWeaponController != null)
        {
            this._rightWeaponController.Reset();
        }

        var componseTimeline = this._gameController.GetCurrentDirector().GetComponent<ComponseTimeline>();
        if(componseTimeline!=null)
        {
            componseTimeline.Resume();
            this._gameController.GetCurrentDirector().time = this._enterTime;

        }
        invincibleTime = 0.25f;
    }

    /// <summary>
    /// Ignored while immune. The hit effect needs a collider and lasts 1 second. Reaching zero
    /// health kills the player and pauses the director; the hurt sound plays in every case that
    /// passes the immunity check.
    /// </summary>
    public void Hurt(float damage, Collider hitCollider, Vector3 hitVector, Vector3 hitPosition)
    {
        if (invincibleTime > 0.0f)
            return;
        this._hp -= damage;
        if (hitCollider != null)
        {
            GameObject effect = GameObject.Instantiate(HitEffectPrefab, _gameController.EffectContainer.transform);
            effect.transform.position = hitPosition;
            effect.transform.forward = hitVector;
            GameObject.Destroy(effect, 1.0f);
        }
        if (this._hp <= 0)
        {
            this.Death(hitCollider,hitVector);
            this._gameController.DirectorPause();


        }
        AudioManager.Instance?.PlaySoundOnce("PlayerHurt",1.0f);
    }

    /// <summary>
    /// Counts the kill and head shots, then checks the current group. The loop stops at the first
    /// living enemy, so it runs to the end only when every enemy is dead, and only then does
    /// bBossExist matter. With no group list the action stays open. A cleared group ends the
    /// action, and a cleared group with a boss also pauses the director and reports success.
    /// </summary>
    public void OnKillEnemy(EnemyController enemy,bool headShot)
    {
        List<EnemyController> enemyControllerList = this._gameController.GetGroupEnemy(this._currentGroup);
        bool bAllDeath = true;
        bool bBossExist = false;

        _killEnemyCount++;
        if(headShot)
        {
            _killEnemyHeadShotCount++;
        }

        if (enemyControllerList != null)
        {
            foreach (EnemyController ec in enemyControllerList)
            {
                if(ec.Boss)
                {
                    bBossExist = true;
                }
                if (!ec.death)
                {
                    bAllDeath = false;
                    break;
                }
            }
        }
        else
        {
            bAllDeath = false;
        }

        if (bAllDeath)
        {
            this.LeaveAction();
            if(bBossExist)
            {
                this._gameController.DirectorPause();
                this._gameController.Success();
            }

        }
    }

    /// <summary>
    /// Like OnKillEnemy but over any attackable and without success: the action ends once nothing
    /// in the current group is alive.
    /// </summary>
    public void CheckFinish()
    {
        bool bAllFinish = true;
        List<IAttackable> attackables = this._gameController.GetGroupAttackable(this._currentGroup);
        if (attackables != null)
        {
            foreach (IAttackable attackable in attackables)
            {
                if (attackable.isAlive())
                {
                    bAllFinish = false;
                    break;
                }
            }
        }
        else
        {
            bAllFinish = false;
        }
        if (bAllFinish)
        {
            this.LeaveAction();
        }
    }

    /// <summary>
    /// Any hostage kill fails the level at once.
    /// </summary>
    public void OnKillHostage(HostageController hostage)
    {
        this._gameController.DirectorPause();
        _gameController.Failure();
    }

    /// <summary>
    /// Draws the same bounced aim path in the editor whenever both aim points are set.
    /// </summary>
    void OnDrawGizmos()
    {
        if (this.AimStartTran && this.AimEndTran)
        {
            Gizmos.color = Color.red;
            List<LineStatus> lineStatus = this._calculateReflection();
            foreach (LineStatus line in lineStatus)
            {
                Gizmos.DrawLine(line.StartPos,line.EndPos);
            }
        }
    }

    struct LineStatus
    {
        public Vector3 StartPos;
        public Vector3 EndPos;
    }

    /// <summary>
    /// Casts from AimStartTran towards AimEndTran, bouncing off the Reflector layer, until
    /// RayCastDistance is used up. Each hit adds a segment, takes off its length and reflects the
    /// ray about the hit normal. A miss adds a final segment of the remaining length. With 50 and a
    /// hit at 20, the second segment starts at the hit point with 30 left. A positive
    /// RayCastDistance always gives at least one segment.
    /// </summary>
    List<LineStatus> _calculateReflection()
    {
        List<LineStatus> lineStatus = new List<LineStatus>();
        float distance = this.RayCastDistance;
        Vector3 rayStartPos = AimStartTran.position;
        Vector3 rayDir = (AimEndTran.position - AimStartTran.position).normalized;
        while (distance > 0.0f)
        {
            RaycastHit hit;
            if (Physics.Raycast(rayStartPos, rayDir, out hit, distance, LayerMask.GetMask("Reflector")))
            {
                lineStatus.Add(new LineStatus(){
                    StartPos = rayStartPos,
                    EndPos = hit.point
                });
                distance -= Vector3.Distance(hit.point, rayStartPos);
                rayStartPos = hit.point;
                rayDir = Vector3.Reflect(rayDir, hit.normal);
            }
            else
            {
                lineStatus.Add(new LineStatus(){
                    StartPos = rayStartPos,
                    EndPos = rayStartPos + rayDir * distance
                });

                distance = 0.0f;
            }
        }
        return lineStatus;
    }

    /// <summary>
    /// The line object is not parented, and LinePrefab must carry a LineRenderer.
    /// </summary>
    LineRenderer _createRayLine()
    {
        var line = GameObject.Instantiate(LinePrefab);
        line.name = "AimingLine";
        return line.GetComponent<LineRenderer>();
    }

    void _clearRayLine()
    {
        if(this._aimLineRender)
        {
            GameObject.Destroy(_aimLineRender.gameObject);
            _aimLineRender = null;
        }
    }

    public void AvatarChanged()
    {
        this.ChangeAvatar(InventoryManager.Instance.CurrentAvatar);
    }

    /// <summary>
    /// Ignores empty IDs and logs unknown ones. Otherwise it loads the configured avatar prefab and
    /// copies its SkinContainer mesh onto this player's skeleton.
    /// </summary>
    public void ChangeAvatar(string avatarID)
    {
        if(string.IsNullOrEmpty(avatarID))
        {
            return;
        }
        if (ConfigManager.Instance.avatarConfig.ContainsKey(avatarID))
        {
            AvatarConfig config = ConfigManager.Instance.avatarConfig[avatarID];
            GameObject avatarNode = ResourceManager.Instance.LoadResource(string.Format("Avatar/{0}.prefab", config.ScenePrefab));
            SkinContainer skinContainer = avatarNode.GetComponent<SkinContainer>();
            Mesh changeMesh = skinContainer.mesh;
            SkinnedMeshRenderer changeSkin = skinContainer.skinnedMeshRenderer;
            this.ChangeAvatar(changeMesh, changeSkin);
        }
        else
        {
            Debug.Log(string.Format("没有找到Avatar({0})", avatarID));
        }
    }

    /// <summary>
    /// Builds the bone array in the new skin's order from this renderer's own bones, matched by
    /// name, so the new mesh's bone indices point at the live skeleton. New bones [Hips, Spine]
    /// over current [Spine, Hips, Head] give [Hips, Spine]. Names with no match are dropped, and
    /// repeated names add every match.
    /// </summary>
    void ChangeAvatar(Mesh ChangeMesh, SkinnedMeshRenderer ChangeSkin)
    {
        Transform[] sourceBone = this.MeshRenderer.bones;
        Transform[] changeBone = ChangeSkin.bones;
        List<Transform> transformList = new List<Transform>();
        for(int i=0;i<changeBone.Length;i++)
        {
            for(int j=0;j<sourceBone.Length;j++)
            {
                if(changeBone[i].name.Equals(sourceBone[j].name))
                {
                    transformList.Add(sourceBone[j]);
                }
            }
        }
        this.MeshRenderer.bones = transformList.ToArray();
        this.MeshRenderer.sharedMesh = ChangeMesh;
    }

    public void WeaponChanged()
    {
        this.ChangeWeapon(InventoryManager.Instance.CurrentWeapon);
    }

    /// <summary>
    /// Replaces both guns with two copies of one prefab, one per hand, and hooks each to _shoot. An
    /// empty ID gives the default pistol: one bullet, damage 1, clip 5. A configured ID takes fire
    /// pattern, damage, clip size and the saved skin index (0 if none). An unknown ID only logs and
    /// keeps the current guns.
    /// </summary>
    public void ChangeWeapon(string weaponID)
    {
        if(string.IsNullOrEmpty(weaponID))
        {
            if (_leftWeaponController)
            {
                // Destroy takes effect at the end of the frame, but the fields are replaced right
                // away, so later code sees only the new guns.
                Destroy(_leftWeaponController.gameObject);
            }
            if (_rightWeaponController)
            {
                Destroy(_rightWeaponController.gameObject);
            }
            string prefab = "Pistol";


            GameObject leftWeaponNode = ResourceManager.Instance.LoadResource(string.Format("Gun/{0}.prefab", prefab));
            GameObject LeftWeaponObject = GameObject.Instantiate(leftWeaponNode, LeftGunPoint );
            _leftWeaponController = LeftWeaponObject.GetComponent<WeaponController>();
            // Each gun is a new object, so _shoot is subscribed once per gun.
            _leftWeaponController.ShotBullet += this._shoot;
            _leftWeaponController.FireBuletCount = 1;

            GameObject RightWeaponObject = GameObject.Instantiate(leftWeaponNode, RightGunPoint );
            _rightWeaponController = RightWeaponObject.GetComponent<WeaponController>();
            _rightWeaponController.ShotBullet += this._shoot;
            _rightWeaponController.FireBuletCount = 1;
            _damage = 1.0f;
            _bulletCount = 5;
        }
        else if(ConfigManager.Instance.weaponConfig.ContainsKey(weaponID))
        {
            if (_leftWeaponController)
            {
                Destroy(_leftWeaponController.gameObject);
            }
            if (_rightWeaponController)
            {
                Destroy(_rightWeaponController.gameObject);
            }
            var config = ConfigManager.Instance.weaponConfig[weaponID];
            GameObject originalWeaponNode = ResourceManager.Instance.LoadResource(string.Format("Gun/{0}.prefab", config.ScenePrefab));
            int skinIndex = 0;
            if (InventoryManager.Instance.CurrentWeaponSkin.ContainsKey(weaponID))
            {
                skinIndex = InventoryManager.Instance.CurrentWeaponSkin[weaponID];
            }
            GameObject LeftWeaponObject = GameObject.Instantiate(originalWeaponNode, LeftGunPoint );
            _leftWeaponController = LeftWeaponObject.GetComponent<WeaponController>();
            _leftWeaponController.ShotBullet += this._shoot;
            _leftWeaponController.FireBuletCount = config.FireCount;
            _leftWeaponController.FireDely = config.FireDely;
            _leftWeaponController.FireType = config.FireType;
            _leftWeaponController.FireAngle = config.FireAngle;
            _leftWeaponController.FireArea = config.FireArea;
            _leftWeaponController.WeaponMeshRenderer.material = _leftWeaponController.WeaponMaterials[skinIndex];



            GameObject RightWeaponObject = GameObject.Instantiate(originalWeaponNode, RightGunPoint );
            _rightWeaponController = RightWeaponObject.GetComponent<WeaponController>();
            _rightWeaponController.ShotBullet += this._shoot;
            _rightWeaponController.FireBuletCount = config.FireCount;
            _rightWeaponController.FireDely = config.FireDely;
            _rightWeaponController.FireType = config.FireType;
            _rightWeaponController.FireAngle = config.FireAngle;
            _rightWeaponController.FireArea = config.FireArea;
            _rightWeaponController.WeaponMeshRenderer.material = _leftWeaponController.WeaponMaterials[skinIndex];

            _damage = config.Damage;
            _bulletCount = config.BulletCount;
        }
        else
        {
            Debug.Log(string.Format("没有找到Weapon({0})", weaponID));
        }
    }

    public void WeaponSkinChanged()
    {
        // Uses the stored skin index of the currently equipped weapon.
        this.ChangeWeaponSkin(InventoryManager.Instance.CurrentWeaponSkin[InventoryManager.Instance.CurrentWeapon]);
    }

    /// <summary>
    /// The index selects from each gun's own WeaponMaterials.
    /// </summary>
    public void ChangeWeaponSkin(int skinIndex)
    {
        if(this._leftWeaponController!=null)
        {
            this._leftWeaponController.WeaponMeshRenderer.material = _leftWeaponController.WeaponMaterials[skinIndex];
        }
        if(this._rightWeaponController!=null)
        {
            this._rightWeaponController.WeaponMeshRenderer.material = _rightWeaponController.WeaponMaterials[skinIndex];
        }
    }

    /// <summary>
    /// Pauses the timeline and gives the animator its default controller back; LeaveShop removes it
    /// again and resumes the director.
    /// </summary>
    public void EnterShop()
    {
        _gameController.DirectorPause();
        ResetRuntimeAnimator();
    }

    public void LeaveShop()
    {
        _animator.runtimeAnimatorController = null;
        _gameController.DirectorResume();
    }
}
