/*
 * Holds one scene's timeline director and its enemy, hostage and balloon roots. Init passes the
 * game controller to every reward balloon under the balloon root, skipping when the root is
 * missing or has no children.
 */
using UnityEngine;
using UnityEngine.Playables;

public class RandomSceneContainer : MonoBehaviour
{
    public int Index;
    public PlayableDirector Director;
    public Transform EnemyGroupRoot;
    public Transform HostageGroupRoot;
    public Transform RewardBalloonGroupRoot;

    public void Init(BaseGameController gameController)
    {
        if(RewardBalloonGroupRoot && RewardBalloonGroupRoot.childCount>0)
        {
            RewardBalloonController[] rewardBalloonControllers = RewardBalloonGroupRoot.GetComponentsInChildren<RewardBalloonController>();
            foreach(var rbc in rewardBalloonControllers)
            {
                rbc.Init(gameController);
            }
        }
    }
}
