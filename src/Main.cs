using UnityEngine;
using System;
#if UNITY_IPHONE
using UnityEngine.iOS;
#endif
using DG.Tweening;
using ElreRel;
using GARRIVAN;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections;



public class Main : MonoBehaviour
{
    public GameObject DownloadPanel;
    public GameObject UpgradePanel;
    public Canvas GloablCanvas;

    private void Awake()
    {
        Input.multiTouchEnabled = false;
    }
        
    private void Start()
    {
        Debug.Log("进来游戏准备初始化sdk");
        
        GloablCanvasController.Instance.ShowLoadingPage();
        int isAgreePolicy = PlayerPrefs.GetInt("isAgree", 0);
        Debug.Log("isAgreePolicy :" + isAgreePolicy);
        if(isAgreePolicy == 0){
            SDKUtils.showPrivacyDialog(
                () => {
                    Debug.Log("showPrivacy show");
                },
                () => {
                    Debug.Log("showPrivacy agree");
                    PlayerPrefs.SetInt("isAgree", 1);
                    Init();
                },
                () => {
                    Debug.Log("showPrivacy disagree");
                }
            );
        }else{
            Init();
        }
    }
    
    public async void Init()
    {        
        UnityWrapper.recordLoadingTimeStart();
        
        DontDestroyOnLoad(gameObject);
        Loom.Initialize();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        GameLevelManager.Instance.registerTimestamp = 0;
        string gameVersion = "g33-1-androidmi";
        bool logEnabled = false;
        string url_sdk_server = "https://sdk.game.example";
        string url_sdk_server_beta = "https://beta.game.example";
        string url_app_server = "https://static.game.example";
        
        await UnityWrapper.init(
            gameVersion, 
            logEnabled, 
            url_sdk_server, 
            url_sdk_server_beta, 
            url_app_server
            );
        _sdkLogin();
        UpdateUtils.Init("YOUR_APP_ID");
    }

    private void _sdkLogin()
    {
        UnityWrapper.login((Int32 code, String msg, JObject data, String strData) => {
            SDKUtils.ReportUserGuideAsync(1);
            Debug.Log(code + ":" + (data.GetValue("token") != null));
            String session = data["session"].ToString();
            GameConfig.Instance.setHttpSession(session);
            GameConfig.Instance.Token = data["token"].ToString();
            GameConfig.Instance.Session = session;
            ClassifyConfManager.Instance.InitConf(data["conf"].ToString());
            Debug.Log("SDK登录成功");
            AnalysisManager.Instance.loginSuccess = true;
            ConfigManager.Instance.InitGARRIVANConfig();
            Loom.QueueOnMainThread(() => {
                if (data.GetValue("register_timestamp") != null)
                {
                    int registerTimestamp = (int)data.GetValue("register_timestamp");
                    GameLevelManager.Instance.registerTimestamp = registerTimestamp;
                }
                _checkBundle();
            });
            
            UnityWrapper.checkAndroidUpdate((Int32 updateCode, String updateMsg, JObject updateData, String updateStrData) => {
                Debug.Log("checkAndroidUpdate suc code :" + updateCode + ", data:" + updateData);
                string description = "有新版本，请更新！";
                bool forceUpdate = false;
                string url = "";
                if (updateData["description"] != null)
                {
                    description = (string)updateData["description"];
                }
                if (updateData["force_update"] != null)
                {
                    forceUpdate = ((int)updateData["force_update"]) > 0;
                }
                if (updateData["download_url"] != null)
                {
                    url = (string)updateData["download_url"];
                }
                if(url != "" && url != null){
                    _displayUpgradeConfirm(description, forceUpdate, url);
                }
            }, (Int32 updateCode, String updateMsg) => {
                Debug.Log("checkAndroidUpdate fail code :" + updateCode + ", msg:" + updateMsg);
            });

            SDKUtils.getPhoneSize();
            SDKUtils.gameStartShow();
            Invoke("delayXiaomiLogin", GameConst.Instance.enter_xiaomi_delay);
        }, (Int32 code, String msg) => {
            Debug.LogError("SDK登录失败");
            Loom.QueueOnMainThreadWithDely(() => {
                Debug.LogError("SDK登录重试");
                _sdkLogin();
            }, 10);
        });
    }

    private void delayXiaomiLogin(){
        UnityWrapper.onUserAgreed();
        UnityWrapper.onXiaomiLogin((Int32 code, String msg, JObject data, String strData) => {//使用小米账号登录
        }, (Int32 code, String msg) => {
        });
    }

    private async void _checkBundle()
    {
        DownloadManager.Instance.Init();
        var remoteInfo = await AssetBundlesManager.Instance.InitRemoteInfo();
        var downloadDict = await AssetBundlesManager.Instance.CalculateDownload(remoteInfo);
        if (downloadDict == null || downloadDict.Count == 0)
        {
            _loadConfig();
            return;
        }
        ulong totalDownloadSize = 0;
        foreach (var kp in downloadDict)
        {
            totalDownloadSize += (ulong)kp.Value.Size;
        }
        DownloadPanelController panel = Instantiate(DownloadPanel, GloablCanvas.transform).GetComponent<DownloadPanelController>();
        panel.Init(totalDownloadSize, remoteInfo.UpdateNotification);
        panel.OnCancel += _loadConfig;
        panel.OnComfirm += async () =>
        {
            await _downloadBundle(downloadDict);
            _loadConfig();
        };
    }

    private async Task _downloadBundle(Dictionary<string, AssetBundleInfo> downloadDict)
    {
        var downloadTask = new TaskCompletionSource<bool>();
        ulong totalDownloadSize = 0;
        ulong currentDownloadSize = 0;
        Queue<AssetBundleInfo> downloadQueue = new Queue<AssetBundleInfo>();
        foreach (var kp in downloadDict)
        {
            totalDownloadSize += (ulong)kp.Value.Size;
            downloadQueue.Enqueue(kp.Value);
        }
        GloablCanvasController.Instance.SetLoadProgressBar(0);
        GloablCanvasController.Instance.UpdateDownloadTips(0, totalDownloadSize);
        while (downloadQueue.Count > 0 && Application.isPlaying)
        {
            var info = downloadQueue.Dequeue();
            ulong lastDownloadBytes = 0;
            var lastCurrentDownloadByte = currentDownloadSize;
            var returnMessage = await DownloadManager.Instance.DownloadAssetBundle(
                info,
                (ulong downloadByte) =>
                {
                    var deltaDownloadByte = downloadByte - lastDownloadBytes;
                    lastDownloadBytes = downloadByte;
                    currentDownloadSize += deltaDownloadByte;
                    GloablCanvasController.Instance.UpdateDownloadTips(currentDownloadSize, totalDownloadSize);
                    GloablCanvasController.Instance.SetLoadProgressBar((float)currentDownloadSize / totalDownloadSize);
                }
            );
            if (string.IsNullOrEmpty(returnMessage))
            {
                currentDownloadSize = lastCurrentDownloadByte;
                GloablCanvasController.Instance.UpdateDownloadTips(currentDownloadSize, totalDownloadSize);
                downloadQueue.Enqueue(info);
            }
        }
    }

    private async void _loadConfig(){
        SDKUtils.ReportUserGuideAsync(2);
        GloablCanvasController.Instance.DismissDownloadTips();
        GloablCanvasController.Instance.SetLoadProgressBar(0);
        await AssetBundlesManager.Instance.LoadABManifest();
        await ConfigManager.Instance.initGameConfig();
        // 初始化配置
        // 初始化module controller
        GloablCanvasController.Instance.SetLoadProgressBar(0.2f);
        StorageManager.Instance.GetStorage();
        GloablCanvasController.Instance.SetLoadProgressBar(0.3f);
        GameLevelManager.Instance.Init();
        SettingsManager.Instance.Init();
        InventoryManager.Instance.Init();
        QuestManager.Instance.Init();
        LoginRewardManager.Instance.Init();
        MonopolyManager.Instance.Init();
        EndlessLevelManager.Instance.Init();
        GloablCanvasController.Instance.SetLoadProgressBar(0.4f);
        //获取重启游戏次数
        int restartGameTimes = StorageManager.Instance.getRestartGameTimes() + 1;//该次也要加进去
        StorageManager.Instance.setRestartGameTimes(restartGameTimes);
        _loadScene();
        GloablCanvasController.Instance.SetLoadProgressBar(0.9f);
    }
    private void _loadScene(){
        GameLevelManager.Instance.LoadCurrentLevelScene(null, (op) =>
        {
            Debug.Log("_loadScene");
            int first_load = PlayerPrefs.GetInt("first_load", 0);
            bool first = false;
            if(first_load == 0){
                first = true;
                PlayerPrefs.SetInt("first_load", 1);
            }
            UnityWrapper.recordLoadingTimeEnd(first, 0, 0, (Int32 code, String msg, JObject data, String strData) => {
                Debug.Log("耗时登录成功：" + code + " " + msg);
            }, (Int32 code, String msg) => {
                Debug.Log("耗时登录失败：" + code + " " + msg);
            });
            if(StorageManager.Instance.getRestartGameTimes() >= GameConst.Instance.loading_start_times && GameConst.Instance.AuditStatus != 1){
                UnityWrapper.showRecommendList("test_position");
            }
        });
    }

    public void _displayUpgradeConfirm(string desc, bool forceUpgrade, string downloadUrl) {
        Debug.Log("_displayUpgradeConfirm " + desc + ", isForce:" + forceUpgrade + ", url:" + downloadUrl);
        UpgradeConfirmPanelController panel = Instantiate(UpgradePanel, GloablCanvas.transform).GetComponent<UpgradeConfirmPanelController>();
        panel.Init(desc, forceUpgrade);
        panel.OnComfirm += () =>
        {
            UpdateUtils.UpdateNewVersion(downloadUrl);
        };
    }
    
    private void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus " + focus);
        if (!focus)
        {
            StorageManager.Instance.SyncData(false);
        }
    }

    private void OnApplicationPause(bool pause)
    {       
        Debug.Log("OnApplicationPause " + pause);
    }

    private void OnApplicationQuit()
    {
    }
}
