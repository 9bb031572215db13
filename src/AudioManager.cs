/*
 * Routes all game audio through one persistent instance with two sources, one for music and one
 * for overlapping one-shot sound effects. Init must run first: it hooks the settings mute events,
 * applies the current mute state and fills the name-to-clip lookups, and until then the playback
 * methods return silently. Volume and pitch changes run as DOTween tweens on unscaled time, and
 * each new tween kills the previous one on the same property. musicVolume keeps the base music
 * level that dialog mixing scales.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{

    [System.Serializable]
    public struct AudioName
    {
        public string name;
        public AudioClip audioClip;
    }

    /// <summary>
    /// Set by the first Awake and kept across scene loads.
    /// </summary>
    private static AudioManager _instance;
    [Range(0, 1)]
    public float dialogMusicVolumeMix = 1;
    [Range(0, 1)]
    public float musicTimeScaleDown = 1;
    [Range(0, 1)]
    public float soundTimeScaleDown = 1;
    public AudioName[] musicNames;
    public AudioName[] soundNames;
    public AudioClip[] enemyHurtAudioSources;
    public AudioClip[] bossHurtAudioSources;
    /// <summary>
    /// Filled by Init; with duplicate names only the first entry is kept.
    /// </summary>
    private Dictionary<string, AudioClip> MusicClips = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> SoundClips = new Dictionary<string, AudioClip>();
    public AudioSource musicAudioSource;
    public AudioSource soundAudioSource;
    private bool initialized = false;
    /// <summary>
    /// Base level set by TweenMusicVolume; the mix tweens scale it but never change it.
    /// </summary>
    private float musicVolume;
    private Tweener musicVolumeTweener;
    private Tweener musicTimeScaleTweener;
    private Tweener soundTimeScaleTweener;
    private string currentMusicName;

    public static AudioManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool IsMusicOn => !musicAudioSource.mute;

    public float MusicVolume
    {
        get
        {
            return musicVolume;
        }

        set
        {
            // Changes only the stored base, not the source, so it takes effect at the next mix
            // tween.
            musicVolume = value;
        }
    }

    public string CurrentMusicName
    {
        get
        {
            return currentMusicName;
        }
    }

    void Awake()
    {
        // A later copy destroys its whole GameObject, not just this component.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Needs SettingsManager.Instance to exist; entries with an empty name or a null clip are
    /// skipped.
    /// </summary>
    public void Init()
    {
        SettingsManager.Instance.MusicSettingChanged += MusicSettingChanged;
        SettingsManager.Instance.SoundSettingChanged += SoundSettingChanged;
        musicAudioSource.mute = !SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Music);
        soundAudioSource.mute = !SettingsManager.Instance.GetSettingValue(SettingsManager.SettingsOption.Sound);
        if (musicNames.Length != 0)
        {
            for (int i = 0; i < musicNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(musicNames[i].name) && null != musicNames[i].audioClip && !MusicClips.ContainsKey(musicNames[i].name))
                {
                    MusicClips.Add(musicNames[i].name, musicNames[i].audioClip);
                }
            }
        }
        if (soundNames.Length != 0)
        {
            for (int i = 0; i < soundNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(soundNames[i].name) && null != soundNames[i].audioClip && !SoundClips.ContainsKey(soundNames[i].name))
                {
                    SoundClips.Add(soundNames[i].name, soundNames[i].audioClip);
                }
            }
        }
        initialized = true;
    }

    public void MusicSettingChanged(bool value)
    {
        musicAudioSource.mute = !value;
    }

    public void SoundSettingChanged(bool value)
    {
        soundAudioSource.mute = !value;
    }

    public void AudioTimeScaleDown()
    {
        musicTimeScaleTweener?.Kill();
        // SetUpdate(true) runs the tween on unscaled time, so the pitch still changes while
        // Time.timeScale is slowed or zero.
        musicTimeScaleTweener = DOTween.To(() => { return musicAudioSource.pitch; }, x => musicAudioSource.pitch = x, musicTimeScaleDown, 0.5f).SetUpdate(true); ;
        soundTimeScaleTweener?.Kill();
        soundTimeScaleTweener = DOTween.To(() => { return soundAudioSource.pitch; }, x => soundAudioSource.pitch = x, soundTimeScaleDown, 0.5f).SetUpdate(true);
    }

    public void AudioTimeNormal()
    {
        musicTimeScaleTweener?.Kill();
        musicTimeScaleTweener = DOTween.To(() => { return musicAudioSource.pitch; }, x => musicAudioSource.pitch = x, 1, 0.5f).SetUpdate(true);
        soundTimeScaleTweener?.Kill();
        soundTimeScaleTweener = DOTween.To(() => { return soundAudioSource.pitch; }, x => soundAudioSource.pitch = x, 1, 0.5f).SetUpdate(true);
    }

    /// <summary>
    /// A different name loads its clip and plays from the start; the same name either resumes with
    /// UnPause or, with unPause false, restarts at time 0.
    /// </summary>
    public void PlayMusic(string name, bool unPause = true, float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        musicVolumeTweener?.Kill();
        // The fade always starts at 30% of the target, e.g. volume 1 starts at 0.3 and rises to 1
        // over 2 seconds.
        musicAudioSource.volume = 0.3f * volume;
        TweenMusicVolume(volume, 2f);
        if (string.IsNullOrEmpty(currentMusicName) || !currentMusicName.Equals(name))
        {
            AudioClip clip;
            // An unknown name leaves the previous clip on the source.
            MusicClips.TryGetValue(name, out clip);
            if (null != clip)
            {
                musicAudioSource.clip = clip;
            }
        }
        else
        {
            if (unPause)
            {
                musicAudioSource.UnPause();
                return;
            }
            else
            {
                musicAudioSource.time = 0;
            }
        }
        if (null != musicAudioSource.clip)
        {
            musicAudioSource.Play();
            currentMusicName = name;
        }
    }

    public void PauseMusic()
    {
        if (!initialized)
        {
            return;
        }
        musicAudioSource.Pause();
    }

    public void StopMusic()
    {
        if (!initialized)
        {
            return;
        }
        // currentMusicName is kept, so a later PlayMusic with the same name takes the resume
        // branch.
        musicAudioSource.Stop();
    }

    public void TweenMusicVolume(float volume, float duration)
    {
        musicVolumeTweener?.Kill();
        // Storing the target here makes it the base that MusicDown and MusicUp scale.
        musicVolume = volume;
        musicVolumeTweener = DOTween.To(() => { return musicAudioSource.volume; }, x => musicAudioSource.volume = x, volume, duration).SetUpdate(true);
    }

    public void TweenMusicVolumeMix(float volume, float duration)
    {
        musicVolumeTweener?.Kill();
        // MusicUp passes 1, so the volume returns to the stored base.
        musicVolumeTweener = DOTween.To(() => { return musicAudioSource.volume; }, x => musicAudioSource.volume = x, volume * musicVolume, duration).SetUpdate(true);
    }

    public void MusicDown()
    {
        TweenMusicVolumeMix(dialogMusicVolumeMix, 0.5f);
    }

    public void MusicUp()
    {
        TweenMusicVolumeMix(1, 0.5f);
    }

    public void PlaySoundOnce(string name, float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        // A null or empty name is ignored without a warning.
        if (!string.IsNullOrEmpty(name))
        {
            AudioClip clip;
            SoundClips.TryGetValue(name, out clip);
            if (null != clip)
            {
                PlaySoundOnce(clip, volume);
            }
            else
            {
                Debug.LogWarning(string.Format("AudioManager: no such AudioClip named {0}", name));
            }
        }
    }

    public void PlaySoundOnce(AudioClip audioClip, float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        if (null != audioClip)
        {
            // PlayOneShot lets several clips overlap on the one source; volume scales this clip
            // only.
            soundAudioSource.PlayOneShot(audioClip, volume);
        }
    }

    public void PlaySoundOnce(string[] names, float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        if (null != names && names.Length > 0)
        {
            // The integer Random.Range excludes its upper bound, so every index from 0 to Length-1
            // can be picked.
            PlaySoundOnce(names[Random.Range(0, names.Length)], volume);
        }
    }

    public void PlaySoundOnce(AudioClip[] audioClips, float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        if (null != audioClips && audioClips.Length > 0)
        {
            PlaySoundOnce(audioClips[Random.Range(0, audioClips.Length)], volume);
        }
    }

    public void PlayEnemyHurtSound(float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        // An unset or empty array plays nothing.
        PlaySoundOnce(enemyHurtAudioSources, volume);
    }

    public void PlayBossHurtSound(float volume = 1f)
    {
        if (!initialized)
        {
            return;
        }
        PlaySoundOnce(bossHurtAudioSources, volume);
    }
}
