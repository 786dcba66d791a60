/*
 * Single-shot gun that adds animation and a muzzle flash to the shared Gun firing logic. Start
 * assigns the recoil clip and the optional reload clip to their animation layers. Each successful
 * Fire plays the recoil, plays the reload while ammo remains, and emits one muzzle-flash particle.
 */
using UnityEngine;

public class Cannon : Gun
{
	[Space(6f)]
	public string RecoilAnimClip;
	public string ReloadAnimClip;
	public int    RecoilAnimLayer;
	public int    ReloadAnimLayer;

	[Space(6f)]
	public ParticleSystem MuzzleFlash;
	public float FlashFallBehindFactor = 0.2f;

	private Animation ownAnimation;

	//======================
	public override void Start()
	{
		base.Start();
		this.ownAnimation = base.GetComponent<Animation>();
		// Requires an Animation component with a clip named RecoilAnimClip; the reload clip is
		// optional.
		AnimationState state = this.ownAnimation[this.RecoilAnimClip];
		state.layer = this.RecoilAnimLayer;
		if(string.IsNullOrEmpty(this.ReloadAnimClip) == false)
		{
			state = this.ownAnimation[this.ReloadAnimClip];
			state.layer = this.ReloadAnimLayer;
		}
	}

	//======================
	protected override bool Fire()
	{
		if(base.Fire())
		{
			this.ownAnimation.Play(this.RecoilAnimClip);
			// No reload animation plays after the last round.
			if(this.AmmoCount > 0 && string.IsNullOrEmpty(this.ReloadAnimClip) == false)
			{
				this.ownAnimation.Play(this.ReloadAnimClip);
			}

			if(this.MuzzleFlash != null)
			{
				Vector3 pos = Vector3.zero;
				Vector3 fwd = Vector3.forward;
				float velo = this.MuzzleFlash.startSpeed;
				float size = this.MuzzleFlash.startSize;
				float life = this.MuzzleFlash.startLifetime;
				Color32 color = this.MuzzleFlash.startColor;
				// The carrier velocity in the flash's local space. Subtracting a share of it makes
				// the particle lag behind a moving gun: a factor of 0.2 and 100 units/s of forward
				// motion slow the particle by 20 units/s.
				Vector3 deltaVec = this.MuzzleFlash.transform.InverseTransformDirection(this.RigidVelocity);

				this.MuzzleFlash.Emit(pos, fwd * velo - deltaVec * this.FlashFallBehindFactor, size, life, color);
			}

			return true;
		}

		return false;
	}
}
