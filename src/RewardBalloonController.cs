/*
 * A collectible reward balloon that counts as an attackable until it is collected. Awake records
 * the start pose and picks the reward visual: the first active of the money, diamond and dice
 * objects, in that order. Collect acts once per life: it reports the reward to the game
 * controller, hides the balloon, spawns an effect and flies the reward visual toward the player.
 * Reset restores the pose and visuals for reuse. Init must be called before Collect, which uses
 * the stored game controller.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RewardBalloonController : MonoBehaviour, IAttackable
{
    public enum RewardItemType{
        Money,
        Diamond,
        /// <summary>
        /// Collect sends the enum's integer as the item type, so Money is 0, Diamond 1 and
        /// MonopolyTimes 4.
        /// </summary>
        MonopolyTimes = 4,
    }
    public RewardItemType RewardType;
    public int Count;

    public GameObject MoneyGameObject;
    public GameObject DiamondGameObject;
    public GameObject DiceGameObject;

    public GameObject FlyingPart;
    public GameObject Effect;
    /// <summary>
    /// Seconds the reward visual takes to reach the player.
    /// </summary>
    private float followTime = 1;
    private BaseGameController _gameController;
    private bool _isCollected;
    private Vector3 _originalPosition;
    private Quaternion _originalRoation;

    private Vector3 _rewardGameObjectOriginalPosition;

    private GameObject RewardGameObject;

    private Tweener followTweener;
    public bool isCollected => _isCollected;

    private void Awake()
    {
        _originalPosition = transform.localPosition;
        _originalRoation = transform.rotation;
        // If none of the three objects is active, there is no visual to restore or fly.
        if(MoneyGameObject.activeSelf)
        {
            RewardGameObject = MoneyGameObject;
        }
        else if(DiamondGameObject.activeSelf)
        {
            RewardGameObject = DiamondGameObject;
        }
        else if(DiceGameObject.activeSelf)
        {
            RewardGameObject = DiceGameObject;
            
        }
        if(RewardGameObject != null)
        {
            _rewardGameObjectOriginalPosition = RewardGameObject.transform.localPosition;
        }
    }

    public void Init(BaseGameController gameController)
    {
        _gameController = gameController;
    }

    public void Reset()
    {
        gameObject.SetActive(true);
        FlyingPart.SetActive(true);
        _isCollected = false;
        transform.localPosition = _originalPosition;
        transform.rotation = _originalRoation;
        if (RewardGameObject != null)
        {
            RewardGameObject.transform.localPosition = _rewardGameObjectOriginalPosition;
            RewardGameObject.SetActive(true);
        }
    }
    
    public void Collect()
    {
        // Repeat calls do nothing until Reset clears the flag.
        if (!_isCollected)
        {
            _isCollected = true;
            Item item = new Item();
            item.ItemType = (int)RewardType;
            item.ItemCount = Count;
            
            _gameController.CollectReward(item);
            FlyingPart.SetActive(false);
            if (Effect)
            {
                var go = Instantiate(Effect,_gameController.EffectContainer.transform);
                go.transform.position = transform.position;
                // The effect copy is destroyed after 5 s.
                Destroy(go,5f);
            }
            if (RewardGameObject != null)
            {
                StartCoroutine(Follow());
            }
            // _isCollected is already set here, so isAlive returns false during CheckFinish.
            _gameController.player.CheckFinish();
        }
    }

    private IEnumerator Follow()
    {
        float time = 0;
        var startPosition = RewardGameObject.transform.position;

        while (RewardGameObject != null && _isCollected && time < followTime)
        {
            time += Time.deltaTime;
            var lerp = time / followTime;
            // Linear blend from the start point to 2.5 units above the player, whose position is
            // re-read every frame; at 0.5 s of 1 s the visual sits halfway.
            RewardGameObject.transform.position = startPosition * (1 - lerp) + (_gameController.player.transform.position + 2.5f * Vector3.up) * lerp;
            // Hides the visual early once it is within 3 units of that target.
            if(Vector3.Distance(RewardGameObject.transform.position, _gameController.player.transform.position + 2.5f * Vector3.up) < 3)
            {
                RewardGameObject.SetActive(false);
                yield break;
            }
            yield return null;
        }
        
        // If the second passes without the visual getting close, it is hidden anyway, unless Reset
        // has cleared the flag in the meantime.
        if (_isCollected)
        {
            RewardGameObject.SetActive(false);
        }
    }

    public bool isAlive()
    {
        return !_isCollected;
    }
}
