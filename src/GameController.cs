/*
 * Runs a level made of consecutive timeline sections, one PlayableDirector per section, and moves
 * to the next section when a director stops after reaching 90% of its length. StartGame resets
 * every hazard and hostage, then plays the current director. On each stop, _innerOnDirectorStop
 * lights a checkpoint, raises the index and calls _switchDirector, which calls Success once the
 * index passes the last director. Success and Failure share _gameStatus, so whichever fires first
 * ends the attempt, and Revive returns from failure to play without restarting the section. Money
 * collected during the attempt builds up in _levelRewardCash and is paid out on success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Cinemachine;
using DG.Tweening;

public class GameController : BaseGameController
{

    /// <summary>
    /// Outcome of the current attempt; Success, Failure and Revive each act only from the state
    /// they check, so an attempt ends at most once.
    /// </summary>
    private enum GameStatus
    {
        GAME_STATUS_NONE,       //未开始
        GAME_STATUS_SUCCESS,    //成功
        GAME_STATUS_FAILD,      //失败
    }

    [Header("关卡的Director")]
    public PlayableDirector[] Director;

    [Header("胜利时的摄像机位置")]
    public Transform SuccessCameraTrans;
    public float SuccesCameraAnimationTime;

    [Header("胜利UI延迟时间")]
    public float SuccessUIDely;

    [Header("CheckPointOffPrefab")]
    public GameObject CheckPointOffPrefab;
    [Header("CheckPointOnPrefab")]
    public GameObject CheckPointOnPrefab;

    public System.Action OnSmallLevelChange;

    public GameObject StandbyVirtualCamera;

    /// <summary>
    /// Set by Update once the current director passes 90% of its duration; a stop event advances
    /// the section only while this is true.
    /// </summary>
    private bool isPlayableOver = false;

    private GameStatus _gameStatus = GameStatus.GAME_STATUS_NONE;

    /// <summary>
    /// Time.time at StartGame, used to report whole seconds played; e.g. start at 12.0 and success
    /// at 57.8 reports 45.
    /// </summary>
    private float _levelStartTime;

    /// <summary>
    /// Reset to the configured RewardCash in StartGame, then raised by CollectReward; CalReward
    /// returns it.
    /// </summary>
    private int _levelRewardCash;

    private int _currentSmallLevel = 0;
    /// <summary>
    /// Setting this changes only the field; GameLevelManager.smallLevel is written back in
    /// _switchDirector when a director starts.
    /// </summary>
    public int currentSmallLevel
    {
        get
        {
            return _currentSmallLevel;
        }
        set
        {
    
            _currentSmallLevel = value;
        }
    }

    /// <summary>
    /// Failures so far for this controller; it is incremented after the failure report, so the
    /// first failure reports 0 and a success after two failures reports 2.
    /// </summary>
    private int continueTimes = 0;

    /// <summary>
    /// Checkpoint marker instances in the same order as the z-sorted checkpoints, so index n is lit
    /// when section n finishes.
    /// </summary>
    private List<GameObject> CheckPointFXs = new List<GameObject>();

    protected override void Awake()
    {
        base.Awake();
        // Resumes at the stored section; GetCurrentDirector and InitCheckPoints both read this
        // value.
        _currentSmallLevel = GameLevelManager.Instance.smallLevel;
    }
    
    protected override void Start()
    {
        base.Start();
        GameLevelManager.Instance.ReportRopenLevel();
        InventoryManager.Instance.CheckReward();
        
        foreach (var item in Director)
        {
            item.stopped += _innerOnDirectorStop;
        }

        // ResetGame reads the HeroContainer pose captured at the end of Start, so it must not run
        // before those two assignments.
        Loom.QueueOnMainThread(() => {
            ResetGame();
        });

        InitCheckPoints();
        _localContainerPosition = HeroContainer.transform.localPosition;
        _localContainerRoation = HeroContainer.transform.localRotation;
    }
    
    public void ResetGame()
    {
        PlayableDirector playableDirector = GetCurrentDirector();
        // Stopping the director fires _innerOnDirectorStop; isPlayableOver is cleared first, so
        // that handler does not advance the level.
        isPlayableOver = false;
        playableDirector.Stop();
        isPause = false;
        _gameStatus = GameStatus.GAME_STATUS_NONE;
        // The hero root is placed at the director's own transform, so each section starts from its
        // director's pose.
        HeroGroupRoot.transform.position = playableDirector.transform.position;
        HeroGroupRoot.transform.rotation = playableDirector.transform.rotation;
        HeroContainer.transform.localPosition = _localContainerPosition;
        HeroContainer.transform.localRotation = _localContainerRoation;
        _player.Reset();
        if(StandbyVirtualCamera)
        {
            StandbyVirtualCamera.SetActive(true);
        }
        Camera.main.GetComponent<CameraController>().AimToPlayer();
        gameUIController.HideHostageHelp();
        //Reset Enemey
        foreach (var enemys in _enemyGroupDict)
        {
            foreach (var item in enemys.Value)
            {
                item.Reset();
            }
        }
        //Reset Hostage
        foreach (var hostages in _hostageGroupDict)
        {
            foreach (var item in hostages.Value)
            {
                item.Reset();
            }
        }
        //Reset Reward Ballon
        foreach (var ballons in _rewardBalloonGroupDict)
        {
            foreach (var item in ballons.Value)
            {
                item.Reset();
            }
        }
        //Reset Boom
        foreach (var item in _boomList)
        {
            item.Reset();
        }
        //Reset Balloon
        foreach (var item in _balloonList)
        {
            item.Reset();
        }
        //Reset IronBlock
        foreach (var item in _ironBlockList)
        {
            item.Reset();
        }
        //Reset ArrowEmitter
        foreach (var item in _arrowEmitterList)
        {
            item.Reset();
        }
        //Destroy all Effects
        for (int index = 0; index < _effectContainer.transform.childCount; index++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed during the
            // loop and every effect child is visited.
            Destroy(_effectContainer.transform.GetChild(index).gameObject);
        }
    }
    public override void StartGame()
    {
        // ResetGame stops the director first, so StartGame always begins the current section from
        // a stopped director and a fresh hero pose.
        ResetGame();
        _switchDirector();
        _player.StartGame();
        _levelStartTime = Time.time;
        if(StandbyVirtualCamera)
        {
            StandbyVirtualCamera.SetActive(false);
        }
        AnalysisManager.Instance.ReportEnterLevel(GameLevelManager.Instance.fakeLevelID);
        // Money collected in an earlier attempt is discarded here; only what CollectReward adds
        // after this point counts.
        _levelRewardCash = GameLevelManager.Instance.currentLevelConfig.RewardCash;
    }

    public override PlayableDirector GetCurrentDirector() {
        // The index is clamped to the last director, so after the final section (e.g. index 3 with
        // three directors) callers still get Director[2] instead of an out-of-range error.
        return Director[Mathf.Min(_currentSmallLevel, Director.Length - 1)];
    }

    private void Update() {
        // With a 20-second timeline the flag is set from 18 seconds on; only ResetGame and
        // _innerOnDirectorStop clear it.
        if(GetCurrentDirector().time >= GetCurrentDirector().duration * 0.9)
        {
            isPlayableOver = true;
        }        
    }

    private void _innerOnDirectorStop(PlayableDirector director)
    {
        if (!Application.isPlaying)
            return;
        // Unity's overloaded == treats a destroyed controller as null, so a stop event that
        // arrives after destruction is dropped.
        if (null == this)
            return;
        if (null == gameObject)
            return;
        // Stops that come before the 90% mark, or while paused, dead or failed, do not advance the
        // section.
        if (!isPlayableOver)
            return;
        if(isPause)
            return;
        if(_player.IsDeath())
            return;
        if(_gameStatus == GameStatus.GAME_STATUS_FAILD)
            return;
        
        // Cleared before advancing, so the next director must itself reach 90% before its stop
        // counts.
        isPlayableOver = false;
        // Runs before the increment, so it lights the checkpoint of the section just finished.
        UpdateCheckPoint();
        _currentSmallLevel ++;
        OnSmallLevelChange?.Invoke();
        _switchDirector();
    }

    private void _switchDirector()
    {
        // After death neither the next director nor Success is started.
        if(_player.IsDeath())
            return;
        // E.g. with three directors, finishing section 2 makes the index 3, which is out of range
        // and ends the level with Success.
        if(_currentSmallLevel < Director.Length)
        {
            GameLevelManager.Instance.smallLevel = _currentSmallLevel;
            GetCurrentDirector().Play();
        }
        else
        {
            _player.ResetRuntimeAnimator();
            Debug.Log("Level Director End: " + GameLevelManager.Instance.level);
            Success();
        }

        if(gameMode == GameMode.Normal)
            gameUIController.UpdateSubLevel();
    }
    public override void Success()
    {    
        // Only the first of Success or Failure in an attempt takes effect.
        if(_gameStatus != GameStatus.GAME_STATUS_NONE)
            return;
        _gameStatus = GameStatus.GAME_STATUS_SUCCESS;
        Debug.Log("游戏胜利");
        //摄像机飞到胜利指定位置
        if(SuccessCameraTrans && SuccesCameraAnimationTime > 0)
        {
            // The Cinemachine brain drives the main camera every frame, so it is disabled to let
            // the tweens move the camera to SuccessCameraTrans.
            CinemachineBrain mainCameraFollow = Camera.main.GetComponent<CinemachineBrain>();
            if(mainCameraFollow != null)
            {
                mainCameraFollow.enabled = false;
            }
            Camera.main.transform.DOMove(SuccessCameraTrans.transform.position,SuccesCameraAnimationTime);
            Camera.main.transform.DORotateQuaternion(SuccessCameraTrans.transform.rotation,SuccesCameraAnimationTime);
        }
        //延迟指定时间弹出成功UI
        Loom.QueueOnMainThreadWithDely(() => {
            // Runs with SuccessUIDely as its delay; the brain is disabled here as well, even when
            // no camera flight ran, before the dialog opens and the level is advanced.
            CinemachineBrain mainCameraFollow = Camera.main.GetComponent<CinemachineBrain>();
            if(mainCameraFollow != null)
            {
                mainCameraFollow.enabled = false;
            }
            gameUIController.OpenSuccessDialog();
            GameLevelManager.Instance.LevelUp();
        }, SuccessUIDely);
        // The reward is the configured RewardCash captured in StartGame plus the reward balloons' money.
        InventoryManager.Instance.ChangeMoney(CalReward(), 1f);
        InventoryManager.Instance.RevertWeapon();
        QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.CompleteLevel, 1);
        // A no-death completion is reported only if no Failure has set LevelWithDie since it was
        // last cleared below.
        if(!QuestManager.Instance.LevelWithDie)
        {
            QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.CompleteLevelWithoutDie, 1);
        }
        QuestManager.Instance.LevelWithDie = false;
        AnalysisManager.Instance.ReportLeaveLevel(GameLevelManager.Instance.fakeLevelID, true, continueTimes, _player.fireCount, (int)(Time.time - _levelStartTime));
    }

    public override void Failure()
    {
        if(_gameStatus !=  GameStatus.GAME_STATUS_NONE)
            return;
        _gameStatus = GameStatus.GAME_STATUS_FAILD;
        gameUIController.OpenFailureDialog();
        QuestManager.Instance.LevelWithDie = true;
        AnalysisManager.Instance.ReportLeaveLevel(GameLevelManager.Instance.fakeLevelID, false, continueTimes, _player.fireCount, (int)(Time.time - _levelStartTime));
        continueTimes ++;
    }
    
    public void Revive()
    {
        // Only a failed attempt can be revived; it goes back to GAME_STATUS_NONE, so Success and
        // Failure can fire again.
        if(_gameStatus != GameStatus.GAME_STATUS_FAILD)
            return;
        _gameStatus = GameStatus.GAME_STATUS_NONE;
        //Reset Enemey
        foreach (var enemys in _enemyGroupDict)
        {
            foreach (var item in enemys.Value)
            {
                // Unlike ResetGame, this leaves the director, hero pose, camera and section index
                // alone, and enemies get ResumeDeathState instead of Reset.
                item.ResumeDeathState();
            }
        }
        //Reset Hostage
        foreach (var hostages in _hostageGroupDict)
        {
            foreach (var item in hostages.Value)
            {
                item.Reset();
            }
        }
        //Reset Reward Ballon
        foreach (var ballons in _rewardBalloonGroupDict)
        {
            foreach (var item in ballons.Value)
            {
                item.Reset();
            }
        }
        //Reset Boom
        foreach (var item in _boomList)
        {
            item.Reset();
        }
        //Reset Balloon
        foreach (var item in _balloonList)
        {
            item.Reset();
        }
        //Reset IronBlock
        foreach (var item in _ironBlockList)
        {
            item.Reset();
        }
        //Reset ArrowEmitter
        foreach (var item in _arrowEmitterList)
        {
            item.Reset();
        }
        //Destroy all Effects
        for (int index = 0; index < _effectContainer.transform.childCount; index++)
        {
            Destroy(_effectContainer.transform.GetChild(index).gameObject);
        }
        _player.Revive();
    }

    public void InitCheckPoints()
    {
        // Checkpoints before the current section are shown as already reached.
        var startIndex = _currentSmallLevel;

        CheckPointFXs.Clear();
        System.Collections.Generic.List<GameObject> checkPointsList = new System.Collections.Generic.List<GameObject>();
        checkPointsList.AddRange(GameObject.FindGameObjectsWithTag("CheckPoint"));

        if (checkPointsList.Count <= 0)
            return;

        // Order along world z decides which checkpoint belongs to which section.
        checkPointsList.Sort((x, y) => x.transform.position.z.CompareTo(y.transform.position.z));

        for (int index = 0; index < checkPointsList.Count; index++)
        {
            // E.g. at section 2 with five checkpoints, indexes 0 and 1 get the On prefab and
            // indexes 2 to 4 the Off prefab.
            if(startIndex > index)
            {
                CheckPointFXs.Add(GameObject.Instantiate(CheckPointOnPrefab, checkPointsList[index].transform));
            }
            else
            {
                CheckPointFXs.Add(GameObject.Instantiate(CheckPointOffPrefab, checkPointsList[index].transform));
            }
        }
    }

    public void UpdateCheckPoint()
    {
        //更新当前检查点的光效
        var currentIndex = _currentSmallLevel ;
        // Sections beyond the last checkpoint light nothing.
        if (CheckPointFXs.Count <= currentIndex)
            return;

        // The new marker goes under the old marker's parent, the checkpoint object, and takes the
        // old marker's place in the list.
        GameObject newFx = GameObject.Instantiate(CheckPointOnPrefab, CheckPointFXs[currentIndex].transform.parent);
        GameObject.Destroy(CheckPointFXs[currentIndex]);
        CheckPointFXs[currentIndex] = newFx;
        // The text is shown 4 units above the marker.
        gameUIController.ShowCheckPointText(newFx.transform.position + new Vector3(0, 4, 0));
    }

    public void EnterItemShop()
    {
        _innerEnterShop();
        gameUIController.ShowShop(ShopUIController.ShopType.Shop);
    }

    public void EnterWeaponShop()
    {
        _innerEnterShop();
        gameUIController.ShowShop(ShopUIController.ShopType.WeaponShop);
    }

    private void _innerEnterShop()
    {
        _player.EnterShop();
        // The shop scene object is looked up on every call and may be missing; without it only the
        // player and the UI change.
        GameShopController gameShopController = FindObjectOfType<GameShopController>();
        if(gameShopController != null)
        {
            gameShopController.ShopOpen();
        }

    }

    public void LeaveShop()
    {
        _player.LeaveShop();
        GameShopController gameShopController = FindObjectOfType<GameShopController>();
        if(gameShopController != null)
        {
            gameShopController.ShopClose();
        }
    }

    public long CalReward()
    {
        return _levelRewardCash ;
    }

    public override void CollectReward(Item rewardItem)
    {
        // Money joins the level's reward, paid on success; diamonds and spins are credited at once.
        if (rewardItem.ItemType == (int)ItemType.Money)
        {
            // ItemCount is narrowed to int here and for spins; item types other than these three
            // are ignored.
            _levelRewardCash += (int)rewardItem.ItemCount;
        }
        else if (rewardItem.ItemType == (int)ItemType.Diamond)
        {
            InventoryManager.Instance.ChangeDiamond(rewardItem.ItemCount);
        }
        else if (rewardItem.ItemType == (int)ItemType.MonopolyTimes)
        {
            MonopolyManager.Instance.ChangeMonopolyTimes((int)rewardItem.ItemCount);
        }
    }
}
