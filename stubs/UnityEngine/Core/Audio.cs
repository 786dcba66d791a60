// Stands in for the Unity engine's audio: AudioClip (a length), AudioSource (its settings, and playback
// that runs in unscaled time until the clip's length passes, or loops), AudioListener, AudioSettings
// (dspTime, the loop's unscaled clock), AudioVelocityUpdateMode, Audio.AudioMixerGroup and Audio.AudioMixer. No sound is made.
namespace UnityEngine.Audio
{
    // Exposed parameters by name.
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> m_Params =
            new System.Collections.Generic.Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned here, unlike Unity, which returns false when the
        /// mixer exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            m_Params[name] = value;
            return true;
        }
    }

    // A group of its own mixer.
    public class AudioMixerGroup : Object
    {
        readonly AudioMixer m_Mixer = new AudioMixer();

        public AudioMixer audioMixer
        {
            get { return m_Mixer; }
        }
    }
}

namespace UnityEngine
{
    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public sealed class AudioClip : Object
    {
        int samples;
        int frequency;

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>
        /// The channels and stream arguments are ignored here, unlike Unity, where channels sets
        /// the clip's channel count; only the name, sample count and frequency are kept, and these
        /// give length.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.frequency = frequency;
            return clip;
        }
    }

    public static class AudioSettings
    {
        public static double dspTime
        {
            get { return Time.s_UnscaledTime; }
        }
    }

    public class AudioListener : Behaviour
    {
        public static AudioVelocityUpdateMode velocityUpdateMode { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        double m_StartDsp;
        float m_PlayTime;

        public AudioClip clip { get; set; }

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public float volume { get; set; } = 1f;

        public float spatialBlend { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public float panStereo { get; set; }

        public int priority { get; set; } = 128;

        public bool playOnAwake { get; set; } = true;

        // True from Play (also while a delayed start waits) until the clip ends or Stop.
        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayDelayed(float delay)
        {
            PlayScheduled(AudioSettings.dspTime + delay);
        }

        public void PlayScheduled(double time)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (clip == null)
            {
                return;
            }
            m_Playing = true;
            m_StartDsp = time;
            m_PlayTime = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_PlayTime = 0f;
        }

        internal override void OnComponentCreated()
        {
            base.OnComponentCreated();
            EngineLoop.AddTicker(this);
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        // A copy starts silent.
        internal override void OnAfterClone(Object original)
        {
            m_Playing = false;
            m_PlayTime = 0f;
        }

        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (!m_Playing)
            {
                return;
            }
            if (!enabled || !gameObject.activeInHierarchy || clip == null)
            {
                Stop();
                return;
            }
            double now = AudioSettings.dspTime;
            if (now < m_StartDsp)
            {
                return;
            }
            // Only the part of this frame after the scheduled start counts.
            float played = (float)System.Math.Min(unscaledDeltaTime, now - m_StartDsp);
            m_PlayTime += played * Mathf.Abs(pitch);
            float length = clip.length;
            if (m_PlayTime >= length)
            {
                if (loop && length > 0f)
                {
                    m_PlayTime %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
