/*
 * Rapid-fire gun that spins its barrels and plays a repeating burst sound instead of one sound per
 * round. Update runs the Gun firing loop first, then spins Barrels at full speed while Shooting
 * and lets them slow to a stop afterwards.
 */
using UnityEngine;

public class Gatling : Gun
{
	[Space(6f)]
	public Transform Barrels;
	public float SpinSpeed;
	public float TimeBetweenSoundBursts;

	private float crtSpinSpeed;
	private float burstsSoundTimer;

	//======================
	public override void Start()
	{
		base.Start();
		// The inspector value is scaled once, here; the spin is applied as degrees about the local
		// z axis.
		this.SpinSpeed *= 6f;
		// Stops Gun.Fire from playing a sound for every round.
		this.playSoundDirectly = false;
	}

	//======================
	protected override void Update()
	{
		base.Update();
		float dt = Time.deltaTime;

		if(Shooting)
		{
			crtSpinSpeed = this.SpinSpeed;

			if(this.AmmoCount > 0)
			{
				this.burstsSoundTimer -= dt;
				// The next burst sound starts up to three frames early. The remaining time btwTime
				// is passed to the sound call and added to the next interval, so the period stays
				// TimeBetweenSoundBursts.
				if(this.burstsSoundTimer < dt * 3f)
				{
					float btwTime = Mathf.Max(0f, this.burstsSoundTimer);
					Useful.PlayOneSoundEffect(this.SoundClip, this.Muzzle.gameObject, Vector3.zero, this.SoundVolume, this.SoundPitch, 
						-99f, 0.1f, this.SoundMinDist, this.SoundMaxDist, btwTime);

					this.burstsSoundTimer = this.TimeBetweenSoundBursts + btwTime;
				}
			}
		}
		else
		{
			// Slows by SpinSpeed per second, so full speed comes to a stop in one second.
			crtSpinSpeed = Mathf.MoveTowards(this.crtSpinSpeed, 0f, this.SpinSpeed * dt);

			if(burstsSoundTimer > 0f)
			{
				burstsSoundTimer -= dt;
			}
		}

		if(this.crtSpinSpeed > 0f)
		{
			this.Barrels.Rotate(new Vector3 (0f, 0f, this.crtSpinSpeed * dt), Space.Self);
		}
	}
}
