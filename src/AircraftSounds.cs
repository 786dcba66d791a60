using UnityEngine;

public class AircraftSounds : MonoBehaviour
{
    /// <summary>
    /// Doppler level the audio sources get while the effect is on.
    /// </summary>
    public float DopplerLevel = 1f;

    AudioSource[] sources;

    public void EnableDisableDoppler(bool enable)
    {
        if (sources == null)
            sources = GetComponentsInChildren<AudioSource>(true);

        float level = enable ? DopplerLevel : 0f;
        foreach (AudioSource source in sources)
            source.dopplerLevel = level;
    }
}
