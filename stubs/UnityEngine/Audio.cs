// Stand-in for UnityEngine audio: AudioSource keeps clip, volume, mute, pitch, loop, time and the playing state that
// Play/Pause/UnPause/Stop set; PlayOneShot records the clips it was given. No sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying => m_Playing && !m_Paused;
        /// <summary>Stand-in only: every clip PlayOneShot was given, with its volume scale (for tests).</summary>
        public List<(AudioClip clip, float volumeScale)> OneShots { get; private set; } = new List<(AudioClip, float)>();

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            OneShots = new List<(AudioClip, float)>();
        }

        public void Play() { m_Playing = true; m_Paused = false; }
        public void Stop() { m_Playing = m_Paused = false; time = 0f; }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() => m_Paused = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => OneShots.Add((clip, volumeScale));
    }
}
