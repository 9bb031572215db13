/*
 * Plays a rewarded video when the required Button is clicked, then raises OnVideoVerify and
 * OnVideoClose after a successful play. PlayVideo blocks further clicks, requests the video for
 * VideoLoc and starts a coroutine that allows clicks again after one real-time second. The success
 * callback queues both events onto the main thread, and a failure is only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JKFrame;
using GARRIVAN;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class RewardVideoComponent : MonoBehaviour
{
    private bool _canClick = true;

    public string VideoLoc;

    public event Action OnVideoVerify;

    public event Action OnVideoClose;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(this.PlayVideo);
    }

    private void OnDestroy()
    {
    }

    private void PlayVideo()
    {
        Debug.Log("PlayVideo "+_canClick.ToString());
        if (!_canClick)
            return;

        Debug.Log("PlayVideo 2"+_canClick.ToString());
        // The click lock is released by the one-second coroutine or by a successful reward,
        // whichever runs first.
        _canClick = false;
        Debug.Log("PlayVideo 3"+_canClick.ToString());
        UnityWrapper.showRewardVideo(VideoLoc, 
            (code, msg, data, dataStr) =>
            {
                Debug.Log($"showRewardVideo suc code: {code}, data: {dataStr}");
                getReward();
                close();
            }, 
            (code, msg) =>
            {
                // Error
                Debug.Log($"showRewardVideo fail code: {code}, msg: {msg}");
            });
        
        StartCoroutine("resetClickState");
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores the time scale, so the lock lifts even while the game is
    /// paused.
    /// </summary>
    IEnumerator resetClickState()
    {
        // 点过后 1s 才可以点击
        yield return YieldHelper.WaitForSecondsRealtime(1);
        _canClick = true;
        Debug.Log("PlayVideo 4"+_canClick.ToString());
    }

    private void getReward()
    {
        // 为了确保播放视频的回调回到了主线程，套一层
        Loom.QueueOnMainThread(() =>
        {
            // 在这里更新领奖状态
            Debug.Log("领取成功");
            // Unlocking here allows a new click as soon as the reward is handled.
            _canClick = true;

            OnVideoVerify?.Invoke();
        });
    }

    private void close()
    {
        // Queued like the reward, so OnVideoClose handlers also run on the main thread.
        Loom.QueueOnMainThread(() => { OnVideoClose?.Invoke(); });
    }
}
