/*
 * A timeline asset that holds the TimeScale and GroupName set on it and copies them into a new
 * PlayableInAction for each playable it creates.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class PlayableInActionTrack : PlayableAsset
{
    public float TimeScale = 1f;
    public string GroupName = "";

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        PlayableInAction playableAction = new PlayableInAction();
        playableAction.TimeScale = TimeScale;
        playableAction.GroupName = GroupName;
        return ScriptPlayable<PlayableInAction>.Create(graph, playableAction);
    }
}
