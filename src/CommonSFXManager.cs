using System;
using UnityEngine;
using UnityEngine.Audio;

public class CommonSFXManager : MonoBehaviour
{
    /// <summary>A named effect; one of its clips is picked at random each time it plays.</summary>
    [Serializable]
    public sealed class SoundEffect
    {
        public string Name;
        public AudioClip[] Clips;
        public float Volume = 1f;
        public float PitchMin = 1f;
        public float PitchMax = 1f;
        public float DopplerLevel = 1f;
        public float MinDist = 5f;
        public float MaxDist = 500f;
    }

    /// <summary>Group of the 3D world sounds, damped while the camera is inside.</summary>
    public AudioMixerGroup InsideMixerGroup;
    /// <summary>Exposed mixer parameter (dB) of the inside group's volume.</summary>
    public string AttenuationParam = "InsideAttenuation";
    /// <summary>Volume change (dB) at attenuation 1; attenuation 0 leaves the sounds as they are.</summary>
    public float FullAttenuationDb = -20f;
    [Space(5)]
    public SoundEffect[] SoundEffects;

    private float crtAttenuation;
    private float targetAttenuation;
    private float fadeSpeed;
    private float appliedAttenuation = -1f;

    private void Awake()
    {
        Useful.UseSFXManager = this;
    }

    /// <summary>
    /// Plays an effect once, at `offset` in `target`'s local space. sfxParams is the effect's name,
    /// optionally followed by a volume factor and a pitch factor (e.g. "Crash 0.8 1.1").
    /// </summary>
    public void PlaySoundEffect(string sfxParams, GameObject target, Vector3 offset)
    {
        string[] prms = sfxParams.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
        SoundEffect sfx = prms.Length == 0 ? null : Array.Find(SoundEffects, s => s.Name == prms[0]);
        if (sfx == null || sfx.Clips.Length == 0)
        {
            Debug.LogWarning("CommonSFXManager: no sound effect for " + sfxParams);
            return;
        }
        float volume = sfx.Volume * (prms.Length > 1 ? Useful.TryParseFloat(prms[1]) : 1f);
        float pitch = UnityEngine.Random.Range(sfx.PitchMin, sfx.PitchMax) * (prms.Length > 2 ? Useful.TryParseFloat(prms[2]) : 1f);
        AudioClip clip = sfx.Clips[UnityEngine.Random.Range(0, sfx.Clips.Length)];
        Useful.PlayOneSoundEffect(clip, target, offset, volume, pitch, Useful.Not2DSound, sfx.DopplerLevel, sfx.MinDist, sfx.MaxDist);
    }

    /// <summary>
    /// Asks for an inside attenuation (0 outside .. 1 fully inside), reached over fadeTime seconds
    /// (at once when 0).
    /// </summary>
    public void TrySetInsideAttenuation(float attenuation, float fadeTime = 0f)
    {
        targetAttenuation = Mathf.Clamp01(attenuation);
        if (fadeTime <= 0f)
        {
            crtAttenuation = targetAttenuation;
            ApplyAttenuation();
        }
        else
        {
            fadeSpeed = 1f / fadeTime;
        }
    }

    /// <summary>An outside camera (inside false) drops the attenuation at once.</summary>
    public void TrySetInsideAttenuation(bool inside)
    {
        if (!inside)
        {
            TrySetInsideAttenuation(0f);
        }
    }

    /// <summary>Called every frame after the camera moved: advances a fade in progress.</summary>
    public void RefreshInsideAttenuation()
    {
        if (crtAttenuation != targetAttenuation)
        {
            crtAttenuation = Mathf.MoveTowards(crtAttenuation, targetAttenuation, fadeSpeed * Time.deltaTime);
        }
        ApplyAttenuation();
    }

    private void ApplyAttenuation()
    {
        if (crtAttenuation == appliedAttenuation || InsideMixerGroup == null)
        {
            return;
        }
        InsideMixerGroup.audioMixer.SetFloat(AttenuationParam, crtAttenuation * FullAttenuationDb);
        appliedAttenuation = crtAttenuation;
    }
}
