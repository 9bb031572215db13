/*
 * Runs an endless mode by chaining randomly chosen scene prefabs along the z axis, SCENE_SIZE
 * apart, each driven by its own PlayableDirector timeline. Start loads one scene and one
 * background, then defers ResetGame. StartGame calls PlayDirector; with no current scene yet, it
 * dequeues the loaded scene and loads another, so one scene always waits in sceneQueue ahead of
 * the one playing. When a director stops, _innerOnDirectorStop destroys the finished scene,
 * advances to the queued one and raises Time.timeScale with the scene count. Each scene's enemy,
 * hostage and balloon groups sit in the shared base dictionaries under keys prefixed with the
 * scene's Index.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndlessGameController : BaseGameController
{
    [Header("随机场景")] public GameObject[] RandomScenes;
    [Header("场景挂点")] public GameObject SceneGroup;
    [Header("随机背景")] public GameObject[] RandomBGs;
    [Header("背景挂点")] public GameObject BGGroup;
    [Header("主角偏移")] public Transform HeroOffset;

    /// <summary>
    /// Length along z of one scene slot; loadOffset, playOffset and background placement all step
    /// by this amount.
    /// </summary>
    private static float SCENE_SIZE = 240;
    /// <summary>
    /// Scenes instantiated ahead of play; NextRandomScene dequeues the next one to play and
    /// LoadRandomScene appends a replacement, so the count stays at one after the first play.
    /// </summary>
    private Queue<RandomSceneContainer> sceneQueue = new Queue<RandomSceneContainer>();
    private Queue<GameObject> bgQueue = new Queue<GameObject>();
    /// <summary>
    /// Scene whose timeline just finished; UnloadRandomScene strips its groups and destroys it when
    /// the next scene starts.
    /// </summary>
    private RandomSceneContainer passedSceneContainer;
    private RandomSceneContainer currentSceneContainer;
    private enum GameStatus
    {
        GAME_STATUS_NONE = 0,
        GAME_STATUS_OVER,
    }

    private GameStatus _gameStatus;

    /// <summary>
    /// loadOffset is the z of the next scene to instantiate, and playOffset is the z HeroOffset
    /// moves to when the next scene starts. Both begin at 0 and grow by SCENE_SIZE, so each scene
    /// is played at the same slot it was loaded into.
    /// </summary>
    private float loadOffset = 0;
    private float playOffset = 0;
    /// <summary>
    /// loadIndex numbers scenes in load order and becomes each container's Index; passedSceneCount
    /// counts finished timelines and drives the speed-up and background spawning.
    /// </summary>
    private int loadIndex = 0, passedSceneCount = 0;
    public bool alreadyRevive = false;

    private long getMoney, getDiamond;
    private int getMonopolyTimes;

    public long GetMoney
    {
        get { return getMoney; }
    }

    public long GetDiamond
    {
        get { return getDiamond; }
    }

    public int GetMonopolyTimes
    {
        get { return getMonopolyTimes; }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Saves HeroContainer's local pose so ResetGame can restore it after a timeline has moved it.
    /// ResetGame is queued through Loom instead of called here; no scene is current yet, so it
    /// stops no director.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _localContainerPosition = HeroContainer.transform.localPosition;
        _localContainerRoation = HeroContainer.transform.localRotation;
        LoadRandomScene();
        LoadRandomBG(0);
        Loom.QueueOnMainThread(() => { ResetGame(); });
    }

    /// <summary>
    /// Subscribed to the stopped event of every loaded scene's director. Returns when not in play
    /// mode, when this component is destroyed (Unity's null comparison), while paused, after player
    /// death or after game over, so only a timeline finishing during live play advances the run.
    /// </summary>
    public void _innerOnDirectorStop(UnityEngine.Playables.PlayableDirector director)
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (null == this)
        {
            return;
        }

        if (null == gameObject)
        {
            return;
        }

        if (isPause)
        {
            return;
        }

        if (_player.IsDeath())
        {
            return;
        }

        if (_gameStatus == GameStatus.GAME_STATUS_OVER)
        {
            return;
        }

        passedSceneCount++;
        // The finished scene becomes the passed one, so the unload inside NextRandomScene destroys
        // it right away.
        passedSceneContainer = currentSceneContainer;
        NextRandomScene();
        PlayDirector();
    }

    /// <summary>
    /// Starts the current timeline and recomputes speed. passedSceneCount / 2 is integer division,
    /// so speed steps every two scenes: 0 or 1 scenes give 1, 2 or 3 give 1.3, 4 gives 1.6, and
    /// from 28 scenes 1 + 14 * 0.3 = 5.2 is capped at 5.
    /// </summary>
    public void PlayDirector()
    {
        if (_player.IsDeath())
        {
            return;
        }

        // No scene is current before the first play, so the first queued scene is pulled in here.
        if (null == GetCurrentDirector())
        {
            NextRandomScene();
        }

        GetCurrentDirector().Play();
        var oldTimeScale = timeScale;
        timeScale = Mathf.Min(1 + passedSceneCount / 2 * 0.3f, 5f);
        if (timeScale != oldTimeScale)
        {
            gameUIController.ShowTips("开始加速!");
        }

        // Applies the speed to Unity's global clock, so everything running on scaled time speeds
        // up with it.
        Time.timeScale = timeScale;
    }

    /// <summary>
    /// Order matters: unload the passed scene, take the queued one as current, move HeroOffset to
    /// its slot and zero HeroGroupRoot's local z, then load a replacement so the next Dequeue has a
    /// scene to take.
    /// </summary>
    public void NextRandomScene()
    {
        UnloadRandomScene();
        currentSceneContainer = sceneQueue.Dequeue();
        HeroOffset.position = new Vector3(0, 0, playOffset);
        HeroGroupRoot.localPosition = new Vector3(HeroGroupRoot.localPosition.x, HeroGroupRoot.localPosition.y, 0);
        playOffset += SCENE_SIZE;
        LoadRandomScene();
    }

    /// <summary>
    /// Group keys carry the current scene's Index prefix, so lookups only see the playing scene's
    /// groups; with no current scene this throws.
    /// </summary>
    public override List<EnemyController> GetGroupEnemy(string groupName)
    {
        return base.GetGroupEnemy(currentSceneContainer.Index + groupName);
    }

    public override List<IAttackable> GetGroupAttackable(string groupName)
    {
        return base.GetGroupAttackable(currentSceneContainer.Index + groupName);
    }

    /// <summary>
    /// A targetIndex outside 0 to RandomScenes.Length - 1, including the default -1, picks a random
    /// prefab. The new scene goes at loadOffset, which then moves one slot ahead.
    /// </summary>
    public void LoadRandomScene(int targetIndex = -1)
    {
        int randomIndex = 0;
        if (targetIndex < 0 || targetIndex >= RandomScenes.Length)
        {
            randomIndex = Random.Range(0, RandomScenes.Length);
        }
        else
        {
            randomIndex = targetIndex;
        }

        GameObject newScene = GameObject.Instantiate(RandomScenes[randomIndex], SceneGroup.transform);
        newScene.transform.position = new Vector3(0, 0, loadOffset);
        loadOffset += SCENE_SIZE;
        RandomSceneContainer container = newScene.GetComponent<RandomSceneContainer>();
        container.Init(this);
        container.Index = loadIndex++;
        //Playables
        Dictionary<string, UnityEngine.Playables.PlayableBinding> DicBinding =
            new Dictionary<string, UnityEngine.Playables.PlayableBinding>();
        // Indexes the timeline's output tracks by stream name, keeping the first on duplicates,
        // for the four bindings below; a timeline lacking any of Hero, HeroContainer, HeroGroup or
        // Aim makes the indexer throw.
        foreach (var item in container.Director.playableAsset.outputs)
        {
            if (!DicBinding.ContainsKey(item.streamName))
            {
                DicBinding.Add(item.streamName, item);
            }
        }

        container.Director.SetGenericBinding(DicBinding["Hero"].sourceObject,
            _player.GetComponent<Animator>());
        container.Director.SetGenericBinding(DicBinding["HeroContainer"].sourceObject,
            HeroContainer.GetComponent<Animator>());
        container.Director.SetGenericBinding(DicBinding["HeroGroup"].sourceObject,
            HeroGroupRoot.GetComponent<Animator>());
        container.Director.SetGenericBinding(DicBinding["Aim"].sourceObject,
            _player.AimEndTran.GetComponent<Animator>());
        container.Director.stopped += _innerOnDirectorStop;
        //敌人分组
        if (container.EnemyGroupRoot && (container.EnemyGroupRoot.childCount > 0))
        {
            for (int i = 0; i < container.EnemyGroupRoot.childCount; i++)
            {
                Transform child = container.EnemyGroupRoot.GetChild(i);
                // Key is Index concatenated with the child name, e.g. Index 3 and child "A" give
                // "3A"; Add throws if two children of one root share a name.
                _enemyGroupDict.Add(container.Index + child.gameObject.name,
                    new List<EnemyController>(child.GetComponentsInChildren<EnemyController>()));
            }

            // Walks the whole dictionary, so groups of scenes loaded earlier are reset along with
            // the new ones.
            foreach (var item in _enemyGroupDict)
            {
                foreach (var enemy in item.Value)
                {
                    enemy.Reset();
                }
            }
        }

        //人质分组
        if (container.HostageGroupRoot && (container.HostageGroupRoot.childCount > 0))
        {
            for (int i = 0; i < container.HostageGroupRoot.childCount; i++)
            {
                Transform child = container.HostageGroupRoot.GetChild(i);
                _hostageGroupDict.Add(container.Index + child.gameObject.name,
                    new List<HostageController>(child.GetComponentsInChildren<HostageController>()));
            }

            foreach (var item in _hostageGroupDict)
            {
                foreach (var hostage in item.Value)
                {
                    hostage.Reset();
                }
            }
        }

        //财富气球分组
        if (container.RewardBalloonGroupRoot && (container.RewardBalloonGroupRoot.childCount > 0))
        {
            for (int i = 0; i < container.RewardBalloonGroupRoot.childCount; i++)
            {
                Transform child = container.RewardBalloonGroupRoot.GetChild(i);
                // Balloon groups are registered but not reset here; ResetGame resets them.
                _rewardBalloonGroupDict.Add(container.Index + child.gameObject.name,
                    new List<RewardBalloonController>(child.GetComponentsInChildren<RewardBalloonController>()));
            }
        }

        sceneQueue.Enqueue(container);
        // passedSceneCount values 1, 4, 7 and so on add a background every third scene. loadOffset
        // has already advanced, so LoadRandomBG subtracts SCENE_SIZE and lands on the scene just
        // loaded: with loadOffset 720 the background sits at 480.
        if (passedSceneCount % 3 == 1)
        {
            LoadRandomBG(loadOffset);
        }
    }

    /// <summary>
    /// Removes the passed scene's group keys by the same Index-plus-name rule used when loading,
    /// then destroys its object; does nothing before any scene has finished.
    /// </summary>
    public void UnloadRandomScene()
    {
        if (passedSceneContainer != null)
        {
            //敌人分组
            if (passedSceneContainer.EnemyGroupRoot && (passedSceneContainer.EnemyGroupRoot.childCount > 0))
            {
                for (int i = 0; i < passedSceneContainer.EnemyGroupRoot.childCount; i++)
                {
                    Transform child = passedSceneContainer.EnemyGroupRoot.GetChild(i);
                    if (_enemyGroupDict.ContainsKey(passedSceneContainer.Index + child.gameObject.name))
                    {
                        _enemyGroupDict.Remove(passedSceneContainer.Index + child.gameObject.name);
                    }
                }
            }

            //人质分组
            if (passedSceneContainer.HostageGroupRoot && (passedSceneContainer.HostageGroupRoot.childCount > 0))
            {
                for (int i = 0; i < passedSceneContainer.HostageGroupRoot.childCount; i++)
                {
                    Transform child = passedSceneContainer.HostageGroupRoot.GetChild(i);
                    if (_hostageGroupDict.ContainsKey(passedSceneContainer.Index + child.gameObject.name))
                    {
                        _hostageGroupDict.Remove(passedSceneContainer.Index + child.gameObject.name);
                    }
                }
            }

            if (passedSceneContainer.RewardBalloonGroupRoot &&
                (passedSceneContainer.RewardBalloonGroupRoot.childCount > 0))
            {
                for (int i = 0; i < passedSceneContainer.RewardBalloonGroupRoot.childCount; i++)
                {
                    Transform child = passedSceneContainer.RewardBalloonGroupRoot.GetChild(i);
                    // Dictionary.Remove returns false for a missing key rather than throwing, so
                    // this needs no ContainsKey check.
                    _rewardBalloonGroupDict.Remove(passedSceneContainer.Index + child.gameObject.name);
                }
            }

            GameObject.Destroy(passedSceneContainer.gameObject);
        }
    }

    /// <summary>
    /// Places a random background one slot behind offset; Start's call with 0 puts it at -240. Once
    /// three are queued the oldest is destroyed, so at most two stay alive.
    /// </summary>
    public void LoadRandomBG(float offset)
    {
        int randomIndex = Random.Range(0, RandomBGs.Length);
        GameObject newBG = GameObject.Instantiate(RandomBGs[randomIndex], BGGroup.transform);
        newBG.transform.position = new Vector3(0, 0, offset - SCENE_SIZE);
        bgQueue.Enqueue(newBG);
        if (bgQueue.Count >= 3)
        {
            GameObject.Destroy(bgQueue.Dequeue());
        }
    }

    /// <summary>
    /// Returns the run to a playable state: stops the current timeline and snaps HeroGroupRoot to
    /// the director's transform, clears pause and game-over, restores HeroContainer's saved local
    /// pose, and resets the player and every registered group and list.
    /// </summary>
    public void ResetGame()
    {
        //暂停目前正在运行的剧情
        var director = GetCurrentDirector();
        if (director != null)
        {
            director.Stop();
            HeroGroupRoot.transform.position = director.transform.position;
            HeroGroupRoot.transform.rotation = director.transform.rotation;
        }

        isPause = false;
        _gameStatus = GameStatus.GAME_STATUS_NONE;
        //复位Timeline的位置状态
        HeroContainer.transform.localPosition = _localContainerPosition;
        HeroContainer.transform.localRotation = _localContainerRoation;
        _player.Reset();
        gameUIController.HideHostageHelp();
        //敌人分组
        foreach (var item in _enemyGroupDict)
        {
            foreach (var enemy in item.Value)
            {
                enemy.Reset();
            }
        }

        //人质分组
        foreach (var item in _hostageGroupDict)
        {
            foreach (var hostage in item.Value)
            {
                hostage.Reset();
            }
        }

        foreach (var item in _rewardBalloonGroupDict)
        {
            foreach (var balloon in item.Value)
            {
                balloon.Reset();
            }
        }

        foreach (var item in _boomList)
        {
            item.Reset();
        }

        foreach (var item in _balloonList)
        {
            item.Reset();
        }

        foreach (var item in _ironBlockList)
        {
            item.Reset();
        }

        foreach (var item in _arrowEmitterList)
        {
            item.Reset();
        }

        // Object.Destroy takes effect at the end of the frame, so childCount does not shrink
        // during this loop and every effect child is visited.
        for (int i = 0; i < _effectContainer.transform.childCount; i++)
        {
            GameObject.Destroy(_effectContainer.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Starts the timeline, loading the first scene on the first call, and then the player.
    /// </summary>
    public override void StartGame()
    {
        PlayDirector();
        _player.StartGame();
    }

    public override UnityEngine.Playables.PlayableDirector GetCurrentDirector()
    {
        if (currentSceneContainer != null)
        {
            return currentSceneContainer.Director;
        }

        return null;
    }

    /// <summary>
    /// Failure and success end the run the same way.
    /// </summary>
    public override void Failure()
    {
        GameOver();
    }

    public override void Success()
    {
        GameOver();
    }

    /// <summary>
    /// Runs once per run: status flips to over and later calls return until ResetGame sets it back
    /// to none; director stops after this point are ignored too.
    /// </summary>
    public void GameOver()
    {
        if (_gameStatus != GameStatus.GAME_STATUS_NONE)
        {
            return;
        }

        _gameStatus = GameStatus.GAME_STATUS_OVER;
        gameUIController.OpenEndlessOverDialog();
    }

    /// <summary>
    /// Sums rewards for the end-of-run totals; item types other than money, diamonds and monopoly
    /// times are ignored, and the monopoly count is narrowed to int.
    /// </summary>
    public override void CollectReward(Item rewardItem)
    {
        if (rewardItem.ItemType == (int)ItemType.Money)
        {
            getMoney += rewardItem.ItemCount;
        }
        else if (rewardItem.ItemType == (int)ItemType.Diamond)
        {
            getDiamond += rewardItem.ItemCount;
        }
        else if (rewardItem.ItemType == (int)ItemType.MonopolyTimes)
        {
            getMonopolyTimes += (int)rewardItem.ItemCount;
        }
    }
}
