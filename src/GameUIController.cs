/*
 * Runs the game's menu and in-game UI. It wires the buttons, switches between three layouts (main
 * menu, in game and dialog) by toggling inspector-set object lists, and spawns dialog prefabs
 * under its own transform. Starting a run goes from StartGame to an optional awaited tutorial,
 * then an optional trial-weapon dialog, then innerStartGame, which starts gameController and
 * switches to the in-game layout. The coin and diamond labels follow InventoryManager events, and
 * moneyTemp and diamondTemp keep the last shown values so tweens count on from them. The hero and
 * weapon preview containers are found or created in Awake and kept across scene loads, and their
 * camera render textures are handed to the avatar, weapon and trial dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cinemachine;
using DG.Tweening;
using GARRIVAN;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI控制器
/// </summary>
public class GameUIController : MonoBehaviour
{
    [Header("设置按钮")] public Button settingButton;

    [Header("开始按钮")] public Button startButton;

    [Header("更多好玩按钮")] public Button recommendButton;

    [Header("暂停按钮")] public Button pauseButton;

    [Header("武器库按钮")] public Button weaponButton;

    [Header("皮肤库按钮")] public Button avatarButton;

    [Header("任务按钮")] public Button questButton;

    [Header("基地按钮")] public Button baseButton;

    [Header("转盘按钮")] public Button monopolyButton;

    [Header("头条伪支付按钮")] public Button fadePurchaseButton;

    [Header("金钱文本")] public Text moneyText;

    [Header("钻石文本")] public Text diamondText;

    [Header("关卡文本")] public Text levelText;

    [Header("GameController")] public BaseGameController gameController;

    [Header("SubLevelUIController")] public SubLevelUIController subLevelUIController;

    [Header("BulletUIController")] public BulletUIController bulletUIController;

    [Header("BloodUIController")] public BloodUIController bloodUIController;

    [Header("过关弹窗")] public GameObject successDialogPrefab;

    [Header("失败弹窗")] public GameObject failureDialogPrefab;

    [Header("暂停弹窗")] public GameObject pauseDialogPrefab;

    [Header("设置弹窗")] public GameObject settingsDialogPrefab;

    [Header("反馈弹窗")] public GameObject feedbackDialogPrefab;

    [Header("教程弹窗")] public GameObject tutorialDialogPrefab;
    
    [Header("皮肤弹窗")] public GameObject avatarDialogPrefab;
    
    [Header("武器弹窗")] public GameObject weaponDialogPrefab;
    
    [Header("任务弹窗")] public GameObject questDialogPrefab;
    
    [Header("武器试用弹窗")] public GameObject trialWeaponDialogPrefab;
    
    [Header("Boss武器试用弹窗")] public GameObject bossTrialWeaponDialogPrefab;
    
    [Header("无尽模式结算弹窗")] public GameObject EndlessOverDialog;
    
    [Header("无尽模式复活弹窗")] public GameObject EndlessReviveDialog;
    
    [Header("爆头文本")] public GameObject HeadShotTextPrefab;

    [Header("开枪文本")] public GameObject PEWTextPrefab;

    [Header("弹药耗尽文本")] public GameObject NoAmmoTextPrefab;

    [Header("存档点文本")] public GameObject CheckPointTextPrefab;

    [Header("人质呼救文本")] public GameObject HostageHelpTextPrefab;

    /// <summary>
    /// Each layout method hides its Hide list before showing its Show list, so an object placed in
    /// both lists of one pair ends up active. Null entries are skipped, and null or empty lists are
    /// allowed.
    /// </summary>
    [Header("开始游戏时显示")] public System.Collections.Generic.List<GameObject> ShowInGameUIs;

    [Header("开始游戏时隐藏")] public System.Collections.Generic.List<GameObject> HideInGameUIs;

    [Header("暂停和结算时显示")] public System.Collections.Generic.List<GameObject> ShowDialogUIs;

    [Header("暂停和结算时隐藏")] public System.Collections.Generic.List<GameObject> HideDialogUIs;

    [Header("开始前显示")] public System.Collections.Generic.List<GameObject> ShowMainUIs;

    [Header("开始前隐藏")] public System.Collections.Generic.List<GameObject> HideMainUIs;

    [Header("小关卡UI")] public GameObject SubLevelsBlock;

    [Header("UI摄像机")] public Camera UICamera;

    [Header("世界UI")] public Canvas WorldCanvas;

    [Header("Boss警告")] public CanvasGroup BossWarning;

    [Header("商店UI")] public GameObject ShopUI;

    [Header("商店UI控制器")] public ShopUIController ShopUIController;

    [Header("Banner")] public GameObject BannerBlock;

    /// <summary>
    /// ShowTips animates these three together: the text is set, the group fades, and the transform
    /// slides up from its local origin.
    /// </summary>
    [Header("Tips")] public Transform Tips;
    public Text TipsText;
    public CanvasGroup TipsCanvasGroup;

    [Header("角色预览预设")] public GameObject PreviewContainnerPrefab;

    [Header("武器预览预设")] public GameObject WeaponPreviewContainnerPrefab;

    [Header("Logo")] public GameObject Logo;

    [Header("iOSLogo")] public GameObject IOSLogo;

    [Header("加载中预设")] public GameObject LoadingMaskPrefab;

    [Header("登录奖励面板")] public GameObject LoginRewardPanel;

    [Header("登录奖励还不能领取")] public GameObject LoginRewardCantGet;

    [Header("登录奖励领取按钮")] public RewardVideoComponent LoginRewardGetButton;

    [Header("无尽模式面板")] public GameObject EndlessPanel;

    [Header("无尽模式按钮")] public Button EndlessButton;

    [Header("无尽模式倒计时")] public Text EndlessTimeClockText;


    /// <summary>
    /// Set in Awake by the first instance and null before that, so callers running earlier than
    /// Awake get null.
    /// </summary>
    public static GameUIController Instance => s_instance;

    private static GameUIController s_instance;
    /// <summary>
    /// Last value written to the money label. DOTween counts from here to the new total, so it must
    /// match what the label currently shows.
    /// </summary>
    private long moneyTemp = 0;
    private long diamondTemp = 0;
    private HeroPreviewController heroPreviewController;
    public HeroPreviewController HeroPreviewController => heroPreviewController;
    private WeaponPreviewController weaponPreviewController;
    public WeaponPreviewController WeaponPreviewController => weaponPreviewController;

    public bool AlreadyVideo = false;
    
    public bool SkipNextLevelFullScreenVideo = false;
    
    public bool SkipRestartLevelFullScreenVideo = false;

    /// <summary>
    /// Cleared the first time the tutorial opens, so each instance of this controller shows it at
    /// most once.
    /// </summary>
    private bool firstPlay = true; 

    /// <summary>
    /// Written only by MainUI, InGameUI and DialogUI, so it names whichever layout was switched to
    /// last.
    /// </summary>
    private GameUIState _gameUIState;
    public GameUIState gameUIState => _gameUIState;

    public void Awake()
    {
        // A second instance logs an error and destroys its own GameObject, leaving the first one
        // registered. The return stops it from touching the preview containers.
        if (s_instance != null)
        {
            Debug.LogError("There are more than 1 GameUIController");
            Destroy(gameObject);
            return;
        }

        s_instance = this;

        // Previews are set up in Awake so RenderTexture and WeaponRenderTexture already exist
        // before Start or any button handler passes them to a dialog.
        InitHeroPreview();
        InitWeaponPreview();

        // With the flag false, the regular logo is shown and the iOS logo is hidden.
        var iosEnable = false;
        Logo.SetActive(!iosEnable);
        IOSLogo.SetActive(iosEnable);
    }

    /// <summary>
    /// Holds the most recent pause dialog. PauseDialogClose tests it with Unity's null check, so a
    /// dialog that has already been destroyed counts as absent.
    /// </summary>
    private PauseDialogController pauseDialogController;

    /// <summary>
    /// Built on the first ShowTips call and kept alive with auto-kill off, so later calls restart
    /// the same sequence instead of building a new one.
    /// </summary>
    private Sequence tipsSequence;

    public void Start()
    {
        // The true flag skips the recommend-list check that later returns to the main menu
        // perform.
        MainUI(true);

        //更新金币钻石文本
        UpdateMoneyText();
        UpdateDiamondText();
        UpdateLevelText();

        settingButton.onClick.AddListener(OnSettingButtonClick);

        startButton.onClick.AddListener(OnStartButtonClick);
        pauseButton.onClick.AddListener(OnPauseButtonClick);
        avatarButton.onClick.AddListener(ShowAvatarDialog);
        weaponButton.onClick.AddListener(ShowWeaponDialog);
        questButton.onClick.AddListener(ShowQuestDialog);
        monopolyButton.onClick.AddListener(OnMonopolyButtonClick);
        recommendButton.onClick.AddListener(OnRecommendButtonClick);

        // The floating texts spawned on this world-space canvas are placed through the main
        // camera.
        WorldCanvas.worldCamera = Camera.main;

        // Both handlers are removed again in OnDestroy, so later inventory changes do not reach a
        // destroyed controller.
        InventoryManager.Instance.MoneyChanged += UpdateMoneyText;

        InventoryManager.Instance.DiamondChanged += UpdateDiamondText;

        fadePurchaseButton.gameObject.SetActive(false);

        // Each feature unlocks once fakeLevelID reaches its GameConst threshold. For example, a
        // threshold of 5 shows the button from level 5 onward.
        questButton.gameObject.SetActive(GameLevelManager.Instance.fakeLevelID >=
                                         GameConst.Instance.UnlockQuestFeature);

        if (GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.UnlockMonopolyFeature)
        {
            monopolyButton.gameObject.SetActive(true);
            // FirstForce opens the monopoly scene automatically, only once, and is then cleared so
            // later menu visits do not open it again.
            if (MonopolyManager.Instance.FirstForce)
            {
                OnMonopolyButtonClick();
                MonopolyManager.Instance.FirstForce = false;
            }
        }
        else
        {
            monopolyButton.gameObject.SetActive(false);
        }

        baseButton.gameObject.SetActive(GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.UnlockBaseFeature);
        
        LoginRewardPanel.SetActive(LoginRewardManager.Instance.ShouldShowLoginRewardPanel());
        if (LoginRewardManager.Instance.CanGetLoginReward())
        {
            LoginRewardCantGet.SetActive(false);
            LoginRewardGetButton.gameObject.SetActive(true);
            // The handler is attached only when a reward can be claimed. The panel closes and the
            // reward is granted only after the video verify event fires.
            LoginRewardGetButton.OnVideoVerify += () =>
            {
                LoginRewardPanel.SetActive(false);
                LoginRewardManager.Instance.GetLoginReward();
            };
        }
        else
        {
            LoginRewardCantGet.SetActive(true);
            LoginRewardGetButton.gameObject.SetActive(false);
        }

        // The endless entry is offered only outside endless mode and from its feature level on.
        // Otherwise the whole panel is hidden and the button gets no listener.
        if (gameController.gameMode != GameMode.Endless && GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.EndlessFeature)
        {
            UpdateEndlessTime();

            EndlessButton.onClick.AddListener(() =>
            {
                // The cooldown is checked again at click time rather than read from the countdown
                // label, so a click before it reaches zero only shows a tip.
                if (EndlessLevelManager.Instance.GetCDTime() <= 0)
                {
                    // The loading mask covers the UI until the endless scene's load callback
                    // destroys it.
                    var loadingMask = Instantiate(LoadingMaskPrefab, transform);
                    GameLevelManager.Instance.LoadEndlessScene(() =>
                    {
                        Destroy(loadingMask);
                        
                        SDKUtils.ReportUserGuideAsync(4002);
                        
                        // An analytics failure is logged and swallowed so it cannot break the rest
                        // of the load callback.
                        try
                        {
                            AnalysisManager.Instance.TriggerCustomEvent("enter_endless_level", new System.Collections.Generic.Dictionary<string, string>{
                                { "level", GameLevelManager.Instance.fakeLevelID.ToString() },
                            });
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    });
                }
                else
                {
                    ShowTips("还没有准备好!");
                }
            });
        }
        else
        {
            EndlessPanel.SetActive(false);
        }
        
        SDKUtils.setGameController(gameController);
    }

    public void OnDestroy()
    {
        InventoryManager.Instance.MoneyChanged -= UpdateMoneyText;

        InventoryManager.Instance.DiamondChanged -= UpdateDiamondText;
    }

    public void OnSettingButtonClick()
    {
        Instantiate(settingsDialogPrefab, transform).GetComponent<SettingsDialogController>().Init(this);
    }

    public void OnFeedbackButtonClick()
    {
        Instantiate(feedbackDialogPrefab, transform).GetComponent<FeedbackDialogController>().Init();
    }

    private void OnRecommendButtonClick()
    {
        UnityWrapper.showRecommendList("test_position");
    }

    public void OnStartButtonClick()
    {
        // Start and recommend are hidden before StartGame runs, so the menu cannot start a second
        // run while the tutorial or trial dialog is open.
        startButton.gameObject.SetActive(false);
        recommendButton.gameObject.SetActive(false);
        SDKUtils.ReportUserGuideAsync(7);
        StartGame();
    }

    public void OnMonopolyButtonClick()
    {
        // Same pattern as the endless entry: the mask stays up until the monopoly scene's load
        // callback removes it.
        var loadingMask = Instantiate(LoadingMaskPrefab, transform);
        GameLevelManager.Instance.LoadMonopolyScene(() =>
        {
            Destroy(loadingMask);
            SDKUtils.ReportUserGuideAsync(4001);
        });
    }

    public Task<bool> ShowTutorial()
    {
        // A tutorial is due only when the tutorial switch is on, this instance has not shown it
        // yet, fakeLevelID is 1, smallLevel is 0 and the mode is Normal.
        if (GameConst.Instance.TutorialState && firstPlay && GameLevelManager.Instance.fakeLevelID == 1 && (GameLevelManager.Instance.smallLevel == 0)&& gameController.gameMode == GameMode.Normal)
        {
            firstPlay = false;
            var tutorialTaskCompletionSource = new TaskCompletionSource<bool>();
            var task = tutorialTaskCompletionSource.Task;
            // The dialog's callback is TaskCompletionSource.SetResult, which throws if it is
            // called a second time, so the dialog must invoke it once. Its bool becomes the task's
            // result.
            System.Action<bool> callback = tutorialTaskCompletionSource.SetResult;
            // The dialog is created from Loom's main-thread queue, so it appears when that queue
            // runs rather than during this call.
            Loom.QueueOnMainThread(() =>
            {
                Instantiate(tutorialDialogPrefab, transform).GetComponent<TutorialDialogController>().Init(callback);
            });
            return task;   
        }
        else
        {
            // No tutorial is due, so callers receive null instead of a completed task and must
            // check for it, as StartGame does.
            return null;
        }
    }

    public async void StartGame()
    {
        // Awaiting the tutorial task holds everything after this point until the tutorial dialog
        // reports back.
        var tutorialTask = ShowTutorial();
        if (tutorialTask != null)
        {
            await tutorialTask;   
        }

        //Boss第一小关弹出试用武器
        if (GameLevelManager.Instance.currentLevelConfig.IsBossLevel)
        {
            // Boss levels offer a random weapon of type 4 other than the current one. For example,
            // with configs {A:4, B:4, C:2} and current weapon A, only B is a candidate.
            var configs = ConfigManager.Instance.weaponConfig;
            var weaponTypes = new List<string>();
            // An exception while scanning is logged and keeps whatever was gathered. An empty list
            // starts the game without a dialog.
            try
            {
                foreach (var item in configs)
                {
                    if (item.Value.Type == 4 && item.Key != InventoryManager.Instance.CurrentWeapon)
                    {
                        weaponTypes.Add(item.Key);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (weaponTypes.Count > 0)
            {
                var currentWeapon = GeneralUtils.RandomOne<string>(weaponTypes);
                // The preview switches first so WeaponRenderTexture already shows the offered gun
                // when the dialog opens.
                weaponPreviewController.ChangeGun(currentWeapon);
                // Either result from the dialog continues to innerStartGame.
                Instantiate(bossTrialWeaponDialogPrefab, transform).GetComponent<BossTrialWeaponDialogController>().Init(currentWeapon, WeaponRenderTexture, result =>
                {
                    if (result)
                    {
                        innerStartGame();
                    }
                    else
                    {
                        innerStartGame();
                    }
                });
            }
            else
            {
                innerStartGame();
            }
        }
        else
        {
            // Normal levels offer a weapon whose type differs from the current weapon's type and
            // is not 4. For example, current type 1 with configs {A:1, B:2, C:4} leaves only B. If
            // the current weapon has no config entry, the indexer throws KeyNotFoundException,
            // which is logged; the list stays empty and the game starts directly.
            var configs = ConfigManager.Instance.weaponConfig;
            var weaponTypes = new List<string>();
            try
            {
                var currentWeaponConfig = configs[InventoryManager.Instance.CurrentWeapon];
                foreach (var item in configs)
                {
                    if (item.Key != InventoryManager.Instance.CurrentWeapon && currentWeaponConfig.Type != item.Value.Type
                    && item.Value.Type != 4)
                    {
                        weaponTypes.Add(item.Key);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (weaponTypes.Count > 0)
            {
                var currentWeapon = GeneralUtils.RandomOne<string>(weaponTypes);
                weaponPreviewController.ChangeGun(currentWeapon);
                Instantiate(trialWeaponDialogPrefab, transform).GetComponent<TrialWeaponDialogController>().Init(currentWeapon, WeaponRenderTexture, result =>
                {
                    if (result)
                    {
                        innerStartGame();
                    }
                    else
                    {
                        innerStartGame();
                    }
                });
            }
            else
            {
                innerStartGame();   
            }
        }
    }

    /// <summary>
    /// Every start path ends here. gameController.StartGame and InGameUI run together in one action
    /// queued through Loom, in that order.
    /// </summary>
    private void innerStartGame()
    {
        //游戏开始
        Loom.QueueOnMainThread(() =>
        {
            gameController.StartGame();
            InGameUI();
        });
    }

    public void OnPauseButtonClick()
    {
        //死亡状态不能点击暂停
        if (gameController.player.IsDeath())
        {
            // A dead player cannot pause, so the failure flow is not covered by a pause dialog.
            return;
        }

        //暂停检测UI显示
        if (!pauseButton.gameObject.activeInHierarchy)
        {
            // The button can be clicked through code or while its object is hidden, for example
            // during the shop, so a pause only happens while it is visible.
            return;
        }

        // The game is paused before the dialog layout and dialog appear. The dialog receives this
        // controller and gameController so it can resume or leave through them.
        gameController.Pause(true);
        DialogUI();

        //弹出暂停窗口
        pauseDialogController = Instantiate(pauseDialogPrefab, transform).GetComponent<PauseDialogController>();
        pauseDialogController.Init(this, gameController);
    }

    public void PauseDialogClose()
    {
        // Resumes the game only when a pause dialog still exists, so calling this with nothing
        // open leaves the pause state untouched.
        if (pauseDialogController)
        {
            pauseDialogController.CloseDialog();
            gameController.Pause(false);
        }
    }

    public void UpdateMoneyText(float tween = 0f)
    {
        // With tween above 0, the label counts from moneyTemp to the current money over tween
        // seconds; for example, 100 to 250 over 0.5 seconds shows the values in between. With 0 or
        // less, the label jumps straight to the total and moneyTemp is reset to it.
        if (tween > 0)
        {
            DOTween.To(() => moneyTemp, x =>
            {
                moneyTemp = x;
                moneyText.text = GeneralUtils.formatToMoneyString(x);
            }, InventoryManager.Instance.Money, tween);
        }
        else
        {
            moneyText.text = GeneralUtils.formatToMoneyString(InventoryManager.Instance.Money);
            moneyTemp = InventoryManager.Instance.Money;
        }
    }

    public void UpdateDiamondText(float tween = 0f)
    {
        // Same scheme as the money label, using diamondTemp as the starting point of the count.
        if (tween > 0)
        {
            DOTween.To(() => diamondTemp, x =>
            {
                diamondTemp = x;
                diamondText.text = GeneralUtils.formatToMoneyString(x);
            }, InventoryManager.Instance.Diamond, tween);
        }
        else
        {
            diamondText.text = GeneralUtils.formatToMoneyString(InventoryManager.Instance.Diamond);
            diamondTemp = InventoryManager.Instance.Diamond;
        }
    }

    public void UpdateLevelText()
    {
        // Normal mode shows the fakeLevelID number in the level label, and every other mode shows
        // a fixed mode title instead.
        if (gameController.gameMode == GameMode.Normal)
        {
            levelText.text = string.Format("第{0}关", GameLevelManager.Instance.fakeLevelID);
        }
        else
        {
            levelText.text = "限时任务";
        }
    }

    public void UpdateSubLevel()
    {
        // These methods only forward to the sub-level, bullet and blood controllers, so gameplay
        // code can reach those widgets through Instance.
        subLevelUIController.UpdateSubLevel();
    }

    //总子弹数更新
    public void RefreshBulletCount(int totalBulletCount, int remainBulletCount)
    {
        bulletUIController.Refresh(totalBulletCount, remainBulletCount);
    }

    //剩余子弹数更新
    public void UpdateBulletCount(int remainBulletCount)
    {
        bulletUIController.UpdateBulletCount(remainBulletCount);
    }

    public void ReloadBulletCount()
    {
        bulletUIController.Reload();
    }

    public void ShowBulletCount()
    {
        bulletUIController.Show();
    }

    public void HideBulletCount()
    {
        bulletUIController.Hide();
    }

    public void UpdateBlood(float damage)
    {
        bloodUIController.UpdateBlood(damage);
    }

    public void ShowBloodUI(float totalBlood, float currentBlood)
    {
        bloodUIController.Show(totalBlood, currentBlood);
    }

    public void HideBloodUI()
    {
        bloodUIController.Hide();
    }

    public void ShowBossWarning()
    {
        Debug.Log("ShowBossWarning");
        // Four 0.25-second fades make a one-second pulse: up to full, down to 0.35, up to full
        // again, then out to 0.
        var sequence = DOTween.Sequence();
        sequence.Append(BossWarning.DOFade(1f, 0.25f));
        sequence.Append(BossWarning.DOFade(0.35f, 0.25f));
        sequence.Append(BossWarning.DOFade(1f, 0.25f));
        sequence.Append(BossWarning.DOFade(0f, 0.25f));
        // Runs on unscaled time, so the warning still plays while Time.timeScale is zero.
        sequence.SetUpdate(true);
        sequence.Play();
    }

    //商店
    public void ShowShop(ShopUIController.ShopType shopType)
    {
        // Shop types other than Shop and WeaponShop open nothing, but the pause button is hidden
        // for any type.
        if (shopType == ShopUIController.ShopType.Shop)
        {
            ShowShop();
        }
        else if (shopType == ShopUIController.ShopType.WeaponShop)
        {
            ShowWeaponShop();
        }
        pauseButton.gameObject.SetActive(false);
    }

    public void ShowShop()
    {
        showShopUI(ShopUIController.ShopType.Shop);
    }

    public void ShowWeaponShop()
    {
        showShopUI(ShopUIController.ShopType.WeaponShop);
    }

    private void showShopUI(ShopUIController.ShopType shopType)
    {
        ShopUI.SetActive(true);

        // Alpha is reset to 0 before a one-second fade, so every opening fades in from
        // transparent. Without a CanvasGroup the shop just appears.
        var shopCanvasGroup = ShopUIController.GetComponent<CanvasGroup>();
        if (shopCanvasGroup != null)
        {
            shopCanvasGroup.alpha = 0;
            shopCanvasGroup.DOFade(1, 1);
        }

        ShopUIController.InitShop(shopType);
    }

    public void LeaveShop()
    {
        (gameController as GameController)?.LeaveShop();
        ShopUI.SetActive(false);
    }

    public void ShowAvatarDialog()
    {
        SDKUtils.ReportUserGuideAsync(8);
        // The avatar and weapon dialogs both receive the hero preview's RenderTexture, and the
        // banner is hidden while they open.
        Instantiate(avatarDialogPrefab, transform).GetComponent<AvatarDialogController>().Init(RenderTexture);
        BannerBlock.SetActive(false);
    }

    public void ShowWeaponDialog()
    {
        SDKUtils.ReportUserGuideAsync(9);
        Instantiate(weaponDialogPrefab, transform).GetComponent<WeaponDialogController>().Init(RenderTexture);
        BannerBlock.SetActive(false);
    }

    public void ShowQuestDialog()
    {
        Instantiate(questDialogPrefab, transform).GetComponent<QuestDialogController>().Init();
    }

    public void ShowLoadingMask()
    {
        Instantiate(LoadingMaskPrefab, transform);
    }

    public void InGameUI()
    {
        if (HideInGameUIs != null && HideInGameUIs.Count > 0)
        {
            foreach (var ui in HideInGameUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(false);
                }
            }
        }

        if (ShowInGameUIs != null && ShowInGameUIs.Count > 0)
        {
            foreach (var ui in ShowInGameUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(true);
                }
            }
        }

        // The sub-level strip is switched on only for non-boss Normal levels; this method never
        // switches it off.
        if (gameController.gameMode == GameMode.Normal && !GameLevelManager.Instance.currentLevelConfig.IsBossLevel)
        {
            SubLevelsBlock.SetActive(true);
        }

        _gameUIState = GameUIState.InGameUI;
    }

    public void DialogUI()
    {
        if (HideDialogUIs != null && HideDialogUIs.Count > 0)
        {
            foreach (var ui in HideDialogUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(false);
                }
            }
        }

        if (ShowDialogUIs != null && ShowDialogUIs.Count > 0)
        {
            foreach (var ui in ShowDialogUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(true);
                }
            }
        }

        _gameUIState = GameUIState.DialogUI;
    }

    public void MainUI(bool isFirstOpen = false)
    {
        // When returning from a run, the recommend list shows once totalLevel reaches
        // backhome_start and then every backhome_interval levels, unless AuditStatus is 1. For
        // example, start 5 with interval 3 fires at 5, 8 and 11. backhome_interval must not be 0
        // because it is the divisor.
        if (!isFirstOpen)
        {
            int level = GameConst.Instance.backhome_start;
            int backhome_interval = GameConst.Instance.backhome_interval;
            int current_level = GameLevelManager.Instance.totalLevel;
            if (current_level >= level && (current_level - level) % backhome_interval == 0 &&
                GameConst.Instance.AuditStatus != 1)
            {
                SDKUtils.showRecommend("test_position");
            }
        }

        if (HideMainUIs != null && HideMainUIs.Count > 0)
        {
            foreach (var ui in HideMainUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(false);
                }
            }
        }

        if (ShowMainUIs != null && ShowMainUIs.Count > 0)
        {
            foreach (var ui in ShowMainUIs)
            {
                if (ui != null)
                {
                    ui.SetActive(true);
                }
            }
        }

        _gameUIState = GameUIState.MainUI;

        // Once quests are unlocked and loaded, completion is checked first so the quest dialog
        // opens by itself when there are new or finished quests.
        if (GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.UnlockQuestFeature &&
            QuestManager.Instance.Initialized)
        {
            QuestManager.Instance.CheckComplete();
            if (QuestManager.Instance.NewQuests || QuestManager.Instance.QuestComplete)
            {
                ShowQuestDialog();
            }
        }

        // The recommend button shows unless the remote switch is 0 or the audit status is 1.
        if (GameConst.Instance.homepage_button_show == 0 || GameConst.Instance.AuditStatus == 1)
        {
            recommendButton.gameObject.SetActive(false);
        }
        else
        {
            recommendButton.gameObject.SetActive(true);
        }
    }

    public enum GameUIState
    {
        MainUI,
        InGameUI,
        DialogUI
    }

    public void OpenSuccessDialog()
    {
        // The reward comes from gameController cast to GameController and is passed to the dialog
        // together with the boss flag at opening time.
        DialogUI();
        Instantiate(successDialogPrefab, transform).GetComponent<SuccessDialogController>()
            .Init((gameController as GameController).CalReward(), GameLevelManager.Instance.currentLevelConfig.IsBossLevel);
    }

    public void OpenFailureDialog()
    {
        // An open pause dialog is closed first, which also resumes the game, before the failure
        // layout and dialog appear.
        PauseDialogClose();
        DialogUI();
        Instantiate(failureDialogPrefab, transform).GetComponent<FailureDialogController>()
            .Init(gameController as GameController, this);
    }

    public void OpenEndlessOverDialog()
    {
        // The first end of an endless run offers a revive. Accepting sets alreadyRevive, resets
        // the game and returns to the main layout, so the next end goes straight to the results. A
        // controller that is not an EndlessGameController gets the dialog layout but no dialog.
        DialogUI();
        var endlessGameController = gameController as EndlessGameController;
        if (endlessGameController != null)
        {
            if (!endlessGameController.alreadyRevive)
            {
                Instantiate(EndlessReviveDialog, transform).GetComponent<EndlessReviveDialogController>()
                    .Init(result =>
                    {
                        if (result)
                        {
                            endlessGameController.alreadyRevive = true;
                            endlessGameController.ResetGame();
                            MainUI();
                        }
                        else
                        {
                            Instantiate(EndlessOverDialog, transform).GetComponent<EndlessOverDialogController>()
                                .Init(endlessGameController.GetMoney, endlessGameController.GetDiamond, endlessGameController.GetMonopolyTimes);  
                        }
                    });
            }
            else
            {
                Instantiate(EndlessOverDialog, transform).GetComponent<EndlessOverDialogController>()
                    .Init(endlessGameController.GetMoney, endlessGameController.GetDiamond, endlessGameController.GetMonopolyTimes);
            }
        }
    }

    public void ShowText(Vector3 position, GameObject textPrefab)
    {
        // The text spawns 3 units right of the hit point and rises 3 units in 0.5 seconds. It then
        // fades over the next 0.5 seconds and is destroyed after 3 seconds. All tweens use
        // unscaled time, so they play during a pause.
        var text = Instantiate(textPrefab, WorldCanvas.transform);
        text.transform.position = position + 3 * Vector3.right;
        text.transform.DOMoveY(text.transform.position.y + 3, 0.5f).SetUpdate(true);
        var textCanvasGroup = text.GetComponent<CanvasGroup>();
        if (textCanvasGroup != null)
        {
            textCanvasGroup.DOFade(0, 0.5f).SetUpdate(true).SetDelay(0.5f);
        }

        Destroy(text, 3f);
    }

    public void ShowHeadShotText(Vector3 position)
    {
        ShowText(position, HeadShotTextPrefab);
    }

    public void ShowPEWText(Vector3 position)
    {
        ShowText(position, PEWTextPrefab);
    }

    public void ShowNoAmmoText(Vector3 position)
    {
        ShowText(position, NoAmmoTextPrefab);
    }

    public void ShowCheckPointText(Vector3 position)
    {
        ShowText(position, CheckPointTextPrefab);
    }

    /// <summary>
    /// Keeps every hostage call-out spawned since the last HideHostageHelp, so one call removes
    /// them all. These texts have no timed destroy.
    /// </summary>
    private List<GameObject> HostageHelpTexts = new List<GameObject>();
    
    public void ShowHostageHelp(Vector3 position)
    {
        var text = Instantiate(HostageHelpTextPrefab, WorldCanvas.transform);
        // Placed 6 units above the given position and left in place until HideHostageHelp runs.
        text.transform.position = position + 6 * Vector3.up;
        HostageHelpTexts.Add(text);
    }

    public void HideHostageHelp()
    {
        if (HostageHelpTexts.Count <= 0) { return; }
        foreach (var text in HostageHelpTexts)
        {
            Destroy(text);
        }
        HostageHelpTexts.Clear();
    }

    public void ShowTips(string tips)
    {
        TipsText.text = tips;
        // Alpha and position are reset before each play, so a new tip interrupts the previous one
        // and starts over from the origin.
        TipsCanvasGroup.alpha = 0;
        Tips.localPosition = Vector3.zero;

        if (tipsSequence != null)
        {
            tipsSequence.Restart();
        }
        else
        {
            tipsSequence = DOTween.Sequence();
            // The fade-in lasts 0.5 seconds while the slide to y = 50 runs for 1.6 seconds from
            // time 0. The interval lengthens the sequence to 2.4 seconds, and the fade-out runs
            // from 1.3 to 1.8 seconds, so the tip is invisible for the last 0.6 seconds.
            tipsSequence.Append(DOTween.To(() => TipsCanvasGroup.alpha, x => TipsCanvasGroup.alpha = x, 1f, 0.5f));
            tipsSequence.Insert(0, Tips.DOLocalMoveY(50, 1.6f));
            tipsSequence.AppendInterval(0.8f);
            tipsSequence.Insert(1.3f, DOTween.To(() => TipsCanvasGroup.alpha, x => TipsCanvasGroup.alpha = x, 0f, 0.5f));
            tipsSequence.SetUpdate(true);
            tipsSequence.SetAutoKill(false);
        }
    }

    void OnApplicationPause(bool paused)
    {
        // Sleeping the app schedules local notifications: one after 2 hours in every case, and,
        // once quests are unlocked, one after 12 hours if a reward is waiting and one after 4
        // hours if any quest is unfinished.
        if (paused)
        {
            NotificationsManager.Instance.Notify("大佬,这个世界需要你!", "[点击进入营救]", DateTime.Now.AddHours(2));
            if (GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.UnlockQuestFeature && QuestManager.Instance.existRewardCanGet())
            {
                NotificationsManager.Instance.Notify("你有现金尚未领取!", "[点击领取任务报酬]", DateTime.Now.AddHours(12));
            }

            if (GameLevelManager.Instance.fakeLevelID >= GameConst.Instance.UnlockQuestFeature && !QuestManager.Instance.isCompleteAll())
            {
                NotificationsManager.Instance.Notify("大神大神,快来救人啊!", "[点击直接领取现金]", DateTime.Now.AddHours(4));
            }
        }
    }

    private Camera heroPreviewCamera;
    private GameObject previewContainner;
    private RenderTexture renderTexture;

    public RenderTexture RenderTexture => renderTexture;

    public void InitHeroPreview()
    {
        // Reuses a container found by its tag, or instantiates the prefab and marks it
        // DontDestroyOnLoad. Later scenes then find that same object instead of creating another.
        if (null == previewContainner)
        {
            previewContainner = GameObject.FindGameObjectWithTag("PreviewContainner");
            if (null == previewContainner)
            {
                previewContainner = Instantiate(PreviewContainnerPrefab);
                DontDestroyOnLoad(previewContainner);
            }
        }

        // The render texture is taken from the first child camera's targetTexture, so the prefab's
        // camera must have one assigned.
        heroPreviewCamera = previewContainner.GetComponentInChildren<Camera>();
        renderTexture = heroPreviewCamera.targetTexture;

        heroPreviewController = previewContainner.GetComponentInChildren<HeroPreviewController>();
    }

    private Camera weaponPreviewCamera;
    private GameObject weaponPreviewContainner;
    private RenderTexture weaponRenderTexture;

    public RenderTexture WeaponRenderTexture => weaponRenderTexture;

    public void InitWeaponPreview()
    {
        if (null == weaponPreviewContainner)
        {
            // Same find-or-create scheme as the hero preview, under its own tag, so both
            // containers survive scene loads independently.
            weaponPreviewContainner = GameObject.FindGameObjectWithTag("WeaponPreviewContainner");
            if (null == weaponPreviewContainner)
            {
                weaponPreviewContainner = Instantiate(WeaponPreviewContainnerPrefab);
                DontDestroyOnLoad(weaponPreviewContainner);
            }
        }

        weaponPreviewCamera = weaponPreviewContainner.GetComponentInChildren<Camera>();
        weaponRenderTexture = weaponPreviewCamera.targetTexture;

        weaponPreviewController =
            weaponPreviewContainner
                .GetComponentInChildren<WeaponPreviewController>();
    }


    // --------------------------------------------------------
    //                          无尽模式
    // --------------------------------------------------------
    
    public void UpdateEndlessTime()
    {
        // At zero or less the label invites entry and no countdown starts. Otherwise the remaining
        // seconds are copied into endlessCDTime and the coroutine takes over.
        if (EndlessLevelManager.Instance.GetCDTime() <= 0)
        {
            EndlessTimeClockText.text = "点击进入!";
        }
        else
        {
            endlessCDTime = EndlessLevelManager.Instance.GetCDTime();
            // TimeSpan splits the seconds and each part is padded to two digits; for example, 3725
            // seconds shows 01:02:05.
            var ts = new TimeSpan(0, 0, (int)endlessCDTime);
            EndlessTimeClockText.text = string.Format("{0}:{1}:{2}", ts.Hours.ToString().PadLeft(2, '0'), ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
            StartCoroutine("CountDownEndlessTime");
        }
    }

    /// <summary>
    /// Local copy of the cooldown that the coroutine decrements once per second for display.
    /// </summary>
    private long endlessCDTime = 0;

    private IEnumerator CountDownEndlessTime()
    {
        while (true)
        {
            // Real-time waits keep the countdown running while Time.timeScale is zero.
            yield return YieldHelper.WaitForSecondsRealtime(1);
            // The stop condition asks EndlessLevelManager rather than the local copy, so the loop
            // ends when the manager's cooldown reaches zero even if endlessCDTime has drifted.
            if (EndlessLevelManager.Instance.GetCDTime() <= 0)
            {
                EndlessTimeClockText.text = "点击进入!";
                break;
            }
            else
            {
                endlessCDTime--;
                var ts = new TimeSpan(0, 0, (int)endlessCDTime);
                EndlessTimeClockText.text = string.Format("{0}:{1}:{2}", ts.Hours.ToString().PadLeft(2, '0'), ts.Minutes.ToString().PadLeft(2, '0'), ts.Seconds.ToString().PadLeft(2, '0'));
            }
        }
    }
}
