/*
 * A timeline behaviour that slows the game while its clip plays. On play it scales Time.timeScale
 * and tells the player to enter the action for GroupName; on pause it restores the saved time
 * scale and tells the player to leave. During play mode, with a player and a non-empty GroupName,
 * it acts only if some attackable in that group is still alive.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableInAction : PlayableBehaviour
{
    public float TimeScale = 0.5f;
    public string GroupName = "";
    private float _originalTimeScale = 1;
    private PlayerController _player;

    public override void OnGraphStart(Playable playable)
    {
        // The player is looked up by its tag once each time the graph starts.
        var go = GameObject.FindGameObjectWithTag("Player");
        _player = go.GetComponent<PlayerController>();
    }

    public override void OnGraphStop(Playable playable)
    {
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info){
        bool isValidGroup = true;
        // Outside play mode, without a player, or with an empty GroupName, the clip always
        // applies; otherwise a group with nobody alive skips it.
        if(Application.isPlaying && _player && !string.IsNullOrEmpty(GroupName)){
            isValidGroup = false;
            foreach(var attackable in _player.gameController.GetGroupAttackable(GroupName)){
                if(attackable.isAlive()){
                    isValidGroup = true;
                    break;
                }

            }
        }
        if(isValidGroup){
            _originalTimeScale = Time.timeScale;
            
            // Scales on top of the game controller's own time scale, e.g. 0.5 × 1 gives 0.5; with
            // no player, on top of 1.
            Time.timeScale = TimeScale * (_player ? _player.gameController.m_timeScale : 1f);

            if(_player){
                _player.EnterAction(GroupName);
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info){
        // If the group check skipped play, this is the field's starting value of 1 or the value
        // saved by an earlier play.
        Time.timeScale = _originalTimeScale;
        
        if(_player){
            _player.LeaveAction();
        }
    }
    
    public override void PrepareFrame(Playable playable, FrameData info)
    {

    }
}
