/*
 * Sets up a level scene and indexes its objects for other controllers. On Awake it creates the
 * audio manager from a prefab if none exists yet. On Start it finds the Player-tagged hero,
 * initialises it with this controller and the UI, and builds lookups from the children of each
 * assigned root: enemies, hostages and reward balloons grouped by child name, and flat lists of
 * bombs, iron blocks and emitters. Bullets and bombs reach the effect container and the group
 * dictionaries through this instance. Pausing zeroes Time.timeScale and later restores the saved
 * value, while subclasses fill in the director, start, success, failure and reward hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using UnityEngine.Playables;

/**
 *基础管理类
 */
public class BaseGameController : MonoBehaviour
{

    [Header("GameUIController")]
    public GameUIController gameUIController;

    [Header("敌人组挂点")]
    public Transform EnemyGroupRoot;

    [Header("人质挂组")]
    public Transform HostageGroupRoot;
    
    [Header("炸弹挂组")]
    public Transform BoomGroupRoot;
    
    [Header("铁块挂点")]
    public Transform IronBlockGroupRoot;

    [Header("发射器挂点")]
    public Transform ArrowEmitterGroupRoot;

    [Header("奖励气球挂点")]
    public Transform RewardBalloonGroupRoot;

    [Header("主角主节点挂点")]
    public Transform HeroGroupRoot;
        
    [Header("主角容器挂点")]
    public Transform HeroContainer;

    [Header("音效管理器预设")]
    public GameObject AudioManagerPrefab;

    /// 角色
    protected GameObject _heroGameObject;
    /// <summary>
    /// Assigned only in Start, and only when a Player-tagged object exists; until then it is null.
    /// </summary>
    protected PlayerController _player;
    public PlayerController player
    {
        get
        {
            return _player;
        }
    }

    /// 敌机组
    protected Dictionary<string, List<EnemyController>> _enemyGroupDict = new Dictionary<string, List<EnemyController>>();
    /// <summary>
    /// Keys are the names of the direct children of EnemyGroupRoot, and values hold the active
    /// EnemyControllers found under each child. It is filled once in Start, and the property hands
    /// out this same dictionary rather than a copy.
    /// </summary>
    public Dictionary<string, List<EnemyController>> enemyGroupDict
    {
        get
        {
            return _enemyGroupDict;
        }
    }

    /// 人质
    protected Dictionary<string, List<HostageController>> _hostageGroupDict = new Dictionary<string, List<HostageController>>();
    public Dictionary<string, List<HostageController>> hostageGroupDict
    {
        get
        {
            return _hostageGroupDict;
        }
    }

    /// 奖励气球
    protected Dictionary<string, List<RewardBalloonController>> _rewardBalloonGroupDict = new Dictionary<string, List<RewardBalloonController>>();

    public Dictionary<string, List<RewardBalloonController>> rewardBalloonGroupDict
    {
        get
        {
            return _rewardBalloonGroupDict;
        }
    }

    /// 炸弹
    protected List<BoomBucketController> _boomList = new List<BoomBucketController>();

    /// 异形气球
    protected List<BalloonController> _balloonList = new List<BalloonController>();

    /// 铁块
    protected List<IronBlockController> _ironBlockList = new List<IronBlockController>();

    /// 发射器
    protected List<ArrowEmitterController> _arrowEmitterList = new List<ArrowEmitterController>();

    /// effect容器
    protected GameObject _effectContainer;
    public GameObject EffectContainer
    {
        get
        {
            return _effectContainer;
        }
    }

    // 是否暂停
    protected bool isPause = false;
    public bool IsPause
    {
        get
        {
            return isPause;
        }
        set
        {
            isPause = value;
        }
    }

    /// <summary>
    /// Holds Time.timeScale as it was when pausing began, so Pause(false) restores a slowed scale
    /// such as 0.5 rather than forcing 1.
    /// </summary>
    protected float pausedTimeScale;

    /// <summary>
    /// Kept apart from Time.timeScale: Pause neither reads nor writes this field.
    /// </summary>
    protected float timeScale = 1f;
    public float m_timeScale
    {
        get
        {
            return timeScale;
        }
        set
        {
            timeScale = value;
        }
    }

    protected Vector3 _localContainerPosition;

    protected Quaternion _localContainerRoation;

    public GameMode gameMode
    {
        get
        {
            // The as-cast yields null for any other type, so a plain BaseGameController or any
            // other subclass reports Endless.
            if(this as GameController != null)
            {
                return GameMode.Normal;
            }
            else
            {
                return GameMode.Endless;
            }
        }
    }

    protected virtual void Awake()
    {
        // An AudioManager is created only when none is registered yet. The null-conditional calls
        // skip Init and the music if the prefab lacks an AudioManager component.
        if (null == AudioManager.Instance)
        {
            GameObject audioManagerObject = GameObject.Instantiate(AudioManagerPrefab);
            AudioManager audioManager = audioManagerObject.GetComponent<AudioManager>();
            audioManager?.Init();
            audioManager?.PlayMusic("Music01", true, 0.35f);
        }     
    }

    protected virtual void Start()
    {
        _heroGameObject = GameObject.FindGameObjectWithTag("Player");

        // With no Player-tagged object, Start returns here: no group is built and EffectContainer
        // stays null.
        if(!_heroGameObject)
        {
            Debug.LogError("场景中主角丢失");
            return;
        }
        _player = _heroGameObject.GetComponent<PlayerController>();
        _player.Init(this, gameUIController);
        // Depends on InventoryManager.Instance already being available when Start runs.
        _player.ChangeWeapon(InventoryManager.Instance.CurrentWeapon);
        _player.ChangeAvatar(InventoryManager.Instance.CurrentAvatar);

        // 敌人分组管理
        if(EnemyGroupRoot && EnemyGroupRoot.childCount > 0)
        {
            for(int i = 0; i < EnemyGroupRoot.childCount; ++i)
            {
                Transform groupTransform = EnemyGroupRoot.GetChild(i);
                // GetComponentsInChildren without arguments finds only active objects, so enemies
                // that are disabled at Start never join a group.
                List<EnemyController> enemyList = new List<EnemyController>(groupTransform.GetComponentsInChildren<EnemyController>());
                // Dictionary.Add throws if two group children share a name, so group names under
                // one root must be unique.
                _enemyGroupDict.Add(groupTransform.gameObject.name, enemyList);
                foreach (var enemy in enemyList)
                {
                    // Balloons carried by enemies go into _balloonList, which is kept apart from
                    // the reward balloon groups.
                    if(enemy.Balloon)
                    {
                        _balloonList.Add(enemy.Balloon);
                    }
                }
            }
        }

        // 人质分组管理
        if(HostageGroupRoot && HostageGroupRoot.childCount > 0)
        {
            for(int i = 0; i < HostageGroupRoot.childCount; ++i)
            {
                Transform groupTransform = HostageGroupRoot.GetChild(i);
                List<HostageController> hostageList = new List<HostageController>(groupTransform.GetComponentsInChildren<HostageController>());
                _hostageGroupDict.Add(groupTransform.gameObject.name, hostageList);
            }
        }

        // 奖励气球分组管理
        if(RewardBalloonGroupRoot && RewardBalloonGroupRoot.childCount > 0)
        {
            for(int i = 0; i < RewardBalloonGroupRoot.childCount; ++i)
            {
                Transform groupTransform = RewardBalloonGroupRoot.GetChild(i);
                List<RewardBalloonController> balloonList = new List<RewardBalloonController>(groupTransform.GetComponentsInChildren<RewardBalloonController>());
                _rewardBalloonGroupDict.Add(groupTransform.gameObject.name, balloonList);
                foreach (var balloon in balloonList)
                {
                    balloon.Init(this);
                }
            }
        }
        
        // 炸弹分组管理
        if(BoomGroupRoot && BoomGroupRoot.childCount > 0)
        {
            for(int i = 0; i < BoomGroupRoot.childCount; ++i)
            {
                // Each direct child must carry a BoomBucketController on itself; otherwise
                // GetComponent returns null and Init throws.
                BoomBucketController boomBucket = BoomGroupRoot.GetChild(i).GetComponent<BoomBucketController>();
                boomBucket.Init(this);
                _boomList.Add(boomBucket);
            }
        }

        // 铁块管理
        if(IronBlockGroupRoot && IronBlockGroupRoot.childCount > 0)
        {
            for(int i = 0; i < IronBlockGroupRoot.childCount; ++i)
            {
                Transform ironBlockTransform = IronBlockGroupRoot.GetChild(i);
                // Only the first IronBlockController under each child is taken, and a child
                // without one adds a null entry.
                _ironBlockList.Add(ironBlockTransform.GetComponentInChildren<IronBlockController>());
            }
        }

        // 发射器管理
        if(ArrowEmitterGroupRoot && ArrowEmitterGroupRoot.childCount > 0)
        {
            for(int i = 0; i < ArrowEmitterGroupRoot.childCount; ++i)
            {
                Transform arrowEmitterGroupTransform = ArrowEmitterGroupRoot.GetChild(i);
                _arrowEmitterList.Add(arrowEmitterGroupTransform.GetComponentInChildren<ArrowEmitterController>());
            }           
        }

        // Created at the scene root; bullet shells and bomb explosions are parented under it.
        _effectContainer = new GameObject("EffectContainer");
    }

    /// <summary>
    /// For a known group this returns the stored list itself, so changes to it affect the
    /// dictionary. A null, empty or unknown name gets a fresh empty list, so callers never receive
    /// null.
    /// </summary>
    public virtual List<EnemyController> GetGroupEnemy(string groupName)
    {
        if(string.IsNullOrEmpty(groupName))
        {
            return new List<EnemyController>();
        }
        if(_enemyGroupDict.ContainsKey(groupName))
        {
            return _enemyGroupDict[groupName];
        }
        return new List<EnemyController>();
    }

    /// <summary>
    /// Enemy groups are checked before reward balloon groups, so a name present in both yields only
    /// the enemies. The result is always a new list.
    /// </summary>
    public virtual List<IAttackable> GetGroupAttackable(string groupName)
    {
        if(string.IsNullOrEmpty(groupName))
        {
            return new List<IAttackable>();
        }
        if(_enemyGroupDict.ContainsKey(groupName))
        {
            List<IAttackable> attackableList = new List<IAttackable>();
            foreach (var item in _enemyGroupDict[groupName])
            {
                attackableList.Add(item);
            }
            return attackableList;
        }
        if (_rewardBalloonGroupDict.ContainsKey(groupName))
        {
            List<IAttackable> attackableList = new List<IAttackable>();
            foreach (var item in _rewardBalloonGroupDict[groupName])
            {
                attackableList.Add(item);
            }         
            return attackableList;
        }        
        
        return new List<IAttackable>();
    }

    /// <summary>
    /// DirectorPause and DirectorResume call methods on this result directly, so they need a
    /// subclass that returns a real director.
    /// </summary>
    public virtual PlayableDirector GetCurrentDirector()
    {
        return null;
    }

    public virtual void DirectorPause()
    {
        GetCurrentDirector().Pause();
    }

    public virtual void DirectorResume()
    {
        GetCurrentDirector().Resume();
    }

    public virtual void StartGame()
    {
    }

    public void Pause(bool pause)
    {
        // Ignoring a repeated request keeps a second Pause(true) from overwriting pausedTimeScale
        // with 0.
        if (pause == isPause)
        {
            return;
        }
        isPause = pause;
        if (pause)
        {
            // 暂停
            pausedTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = pausedTimeScale;
        }
    }

    /// <summary>
    /// Empty hooks; the outcome and reward logic comes from subclasses.
    /// </summary>
    virtual public void Success()
    {
    }

    virtual public void Failure()
    {        
    }

    virtual public void CollectReward(Item rewardItem)
    {

    }

}

public enum GameMode
{
    Normal,
    Endless
}
