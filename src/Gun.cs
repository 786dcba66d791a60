/*
 * Fires rounds through the shared AmmoTargetsManager at a fixed rate while Shooting is set, and
 * tracks ammo and the firing sound. Update turns elapsed time into a whole number of Fire calls,
 * and subclasses override Fire to add effects after the base call succeeds. Start needs the
 * manager to have registered itself in its Awake.
 */
using UnityEngine;

public class Gun : MonoBehaviour
{
	public float    MaxRange = 6000f;
	public float    Dispersion = 10f;
	public float    RateOfFire = 10f;

	public Transform Muzzle;
	public RoundType RoundType;
	public int       AmmoCount = 100;
	public int       AmmoConsumptionDecrement = 1;

	[Space(6f)]
	public AudioClip SoundClip;
	public float     SoundVolume = 1f;
	public float     SoundPitch = 1f;
	public float     SoundMinDist = 100f;
	public float     SoundMaxDist = 1500f;

	[Space(6f)]
	public bool Shooting;

	protected Rigidbody ownRigid;
	protected float fireTime;
	protected float fireTimer;
	protected bool  playSoundDirectly;

	public float ProjectileSpeed { get; private set; }
	public Vector3 RigidVelocity
	{
		get
		{
			return this.ownRigid == null ? Vector3.zero : this.ownRigid.velocity;
		}
	}

	//======================
	public virtual void Start()
	{
		// fireTime stays 0 until this first run, so the setup runs only once even if Start is
		// called again.
		if(this.fireTime == 0f)
		{
			// RateOfFire is rounds per second; a value of 10 gives 0.1 s between rounds.
			this.fireTime = 1f / this.RateOfFire;

			AmmoData ammoData = Useful.UseAmmoTargetsMng.GetAmmoData(this.RoundType);
			if(ammoData != null)
			{
				// Stays 0 if no ammo type matches RoundType.
				this.ProjectileSpeed = ammoData.Speed;
			}

			this.ownRigid = base.GetComponent<Rigidbody>();
		}

		this.playSoundDirectly = true;
	}

	//======================
	protected virtual void Update()
	{
		float dt = Time.deltaTime;

		if(this.Shooting)
		{
			// Fires as many rounds as the frame's time covers and carries leftover time over.
			// Example: fireTime 0.1, fireTimer 0.02 and dt 0.25 fire at -0.23, -0.13 and -0.03,
			// then stop with fireTimer at 0.07.
			while(true)
			{
				this.fireTimer -= dt;
				if(this.fireTimer < 0f)
				{
					if(this.Fire())
					{
						dt = -this.fireTimer;
						this.fireTimer = this.fireTime;
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
		}
		else if(this.fireTimer > 0f)
		{
			// While idle the timer only counts down to 0, so the next shot fires on the first
			// frame Shooting is set.
			this.fireTimer = Mathf.Max(0, this.fireTimer - dt);
		}
	}

	//======================
	protected virtual bool Fire()
	{
		if(this.AmmoCount > 0)
		{
			Useful.UseAmmoTargetsMng.FireProjectile(this.RoundType, this.Muzzle.position, this.Muzzle.forward, 
				this.RigidVelocity, this.MaxRange, this.Dispersion);

			// Ammo never drops below 0, even when the decrement exceeds what is left.
			this.AmmoCount = Mathf.Max(0, this.AmmoCount - this.AmmoConsumptionDecrement);

			if(this.playSoundDirectly)
			{
			Useful.PlayOneSoundEffect(this.SoundClip, this.Muzzle.gameObject, Vector3.zero, this.SoundVolume, this.SoundPitch, 
				-99f, 0.1f, this.SoundMinDist, this.SoundMaxDist, 0f);
			}

			return true;
		}

		return false;
	}
}
