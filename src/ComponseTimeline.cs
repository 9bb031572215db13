/*
 * Keeps a set of child timelines in step with the PlayableDirector on the same object: pausing or
 * stopping that director pauses or stops each child. RecordEnterTime saves the time of the first
 * child found mid-playback. Resume later rewinds a mid-playback child to just before that time and
 * resumes it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using DG.Tweening;

[RequireComponent(typeof(PlayableDirector))]
public class ComponseTimeline : MonoBehaviour
{
    public PlayableDirector[] ComponseDirectors;
    public PlayableDirector MainDirector;
    private double _enterTime;
    private void Start() {
        PlayableDirector playableDirector = GetComponent<PlayableDirector>();
        playableDirector.paused += delegate(PlayableDirector playerDirector) {
            foreach (var director in ComponseDirectors)
            {
                director.Pause();
            }
        };
        playableDirector.stopped += delegate (PlayableDirector playerDirector){
            foreach(var director in ComponseDirectors){
                director.Stop();
            }
        };
        
    }
    
    public void RecordEnterTime()
    {
        foreach (var director in ComponseDirectors)
        {
            // The first child strictly between 0 and its duration wins; children checked before it
            // are paused, and those after it are left alone.
            if (director.time > 0 && director.time < director.duration)
            {
                _enterTime = director.time;
                return;
            }
            else
            {
                director.Pause();
            }
        }
    }

    public void Resume(){
        foreach(var director in ComponseDirectors){
            if(director.time > 0 && director.time < director.duration){
                // Resumes 0.1 s before the recorded time, on the first child found mid-playback
                // now, which need not be the one recorded.
                director.time = _enterTime - 0.1f;
                director.Resume();
                return;
            }
        }
    }
}
