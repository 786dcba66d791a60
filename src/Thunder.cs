/*
 * Plays a thunder clip after a distance-based delay, then destroys its object. InitThunder parents
 * it to the temporary mission object and sets volume, pitch and pan from the difference between
 * the given factors and the sound's own. Update counts the delay down, starts playback, then waits
 * for the clip to end; OnDestroy releases the source.
 */
using UnityEngine;

public class Thunder : MonoBehaviour
{
	private const float ArcadeSpeedOfSoundInv = 1f / 4000f; // inverse of meters/sec

	private AudioSource audioSource;
	private float delay;


	public void InitThunder(TimeWeatherManager.ThunderSound thunderSound, int distFactor, int sideFactor, float range)
	{
		GameObject objTempParent = Useful.UseTempMissionObject;
		if (objTempParent != null) {
			transform.parent = objTempParent.transform;

			// E.g. distFactor one above the sound's gives volume ×0.9 and pitch ×0.75.
			float volFactor = 1f - 0.1f * (distFactor - thunderSound.DistFactor);
			float pitchFactor = 1f - 0.25f * (distFactor - thunderSound.DistFactor);
			float panFactor = 0.25f * (sideFactor - thunderSound.SideFactor);

			audioSource = Useful.AddSoundEffect(gameObject, thunderSound.Clip, false, thunderSound.Volume * volFactor, pitchFactor, false, panFactor);
			audioSource.outputAudioMixerGroup = Useful.UseSFXManager.InsideMixerGroup;

			// E.g. range 8000 and buildup 0.5 give 2 - 0.5 = 1.5 seconds.
			delay = Mathf.Max(0, range * ArcadeSpeedOfSoundInv - thunderSound.BuildupTime);
		} else {
			Debug.Log("NoTempParent");
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		if (audioSource != null) {
			Useful.RemoveSoundSource(audioSource);
			audioSource = null;
		}
	}

	private void Update()
	{
		if (audioSource == null) {
			return;
		}
		// A delay of 0 still counts as waiting; playback starts on the frame it drops below zero,
		// after which the other branch watches for the end.
		if (delay >= 0) {
			delay -= Time.deltaTime;
			if (delay < 0) {
				audioSource.Play();
			}
		} else {
			if (!audioSource.isPlaying) {
				Destroy(gameObject);
			}
		}
	}
}
