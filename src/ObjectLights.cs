/*
 * Drives a vehicle's main spot light and its bulb markers. The spot light's intensity and alpha
 * ease toward a target set by raycasting to the ground, and each bulb is one long-lived particle.
 * ExplicitInit must run before Start, because Start emits one particle per bulb in Bulbs order,
 * and UpdateBulbs later rewrites those particles by the same index. Button toggles, damage, wing
 * movement and flash sequences only set refresh flags. UpdateBulbs then applies colour and
 * position changes in one read–modify–write pass over a static particle buffer shared by every
 * instance.
 */
using System;
using UnityEngine;

public class ObjectLights : ExplicitInitBehaviour, IDamageReceiver
{
	[Range(0f, 1f)]
	public float LightMinAlpha = 18f / 255f;

	[Range(0f, 1f)]
	public float LightMaxAlpha = 80f / 255f;

	public float UpdateIntensityTime = 0.4f;

	[Space(5.0f)]
	public Light LightSource;

	public LayerMask CheckDistanceMask;

	/// <summary>
	/// Graph points: x is the distance to the ground, y is the light intensity. ExplicitInit reads
	/// the first point for the minimum intensity and the last point for the maximum range and
	/// intensity.
	/// </summary>
	public Vector2[] DistToIntensity;

	public bool StartEnabledAtNight;

	[Space(5.0f)]
	public ParticleSystem BulbsParticles;

	public ParticleSystem BulbsParticlesBack;

	public int NumBulbsLightSource = 1;

	public float BulbsDefaultSize = 1f;

	public BulbLight[] Bulbs;

	public FlashSequence[] FlashSequences;

	[Space(5.0f)]
	public Transform[] WingParents;

	private float minIntens;

	private float maxDist;

	private float maxIntens;

	private float timerUpdate;

	private float desiredIntens;

	private bool bulbsOn;

	private bool bulbsRefreshCol;

	private bool bulbsRefreshPos;

	private const float SizeParticlesBack = 1000f;

	private ButtonGeneric bttnLightAttached;

	private ButtonGeneric bttnBulbsAttached;

	/// <summary>
	/// Shared by all instances. It only ever grows, so it ends up as long as the largest Bulbs
	/// array initialised so far.
	/// </summary>
	private static ParticleSystem.Particle[] bufferParticles;

	public bool AreBulbsOn
	{
		get
		{
			return this.bulbsOn;
		}
	}

	public bool HasSignalLights
	{
		get
		{
			// Bulbs past the first NumBulbsLightSource follow bulbsOn rather than the main light,
			// so any such bulb counts as a signal light.
			return this.Bulbs.Length > this.NumBulbsLightSource;
		}
	}

	public override void ExplicitInit()
	{
		if (ObjectLights.bufferParticles == null || ObjectLights.bufferParticles.Length < this.Bulbs.Length)
		{
			ObjectLights.bufferParticles = new ParticleSystem.Particle[this.Bulbs.Length];
		}
		this.minIntens = this.DistToIntensity[0].y;
		this.maxDist = this.DistToIntensity[this.DistToIntensity.Length - 1].x;
		this.maxIntens = this.DistToIntensity[this.DistToIntensity.Length - 1].y;
		this.LightSource.range = this.maxDist;
		// A positive update time enables adaptive intensity, starting from the light's current
		// intensity. Otherwise the light is fixed at the graph's maximum intensity with full
		// alpha.
		if (this.UpdateIntensityTime > 0f)
		{
			this.desiredIntens = this.LightSource.intensity;
		}
		else
		{
			this.LightSource.intensity = this.maxIntens;
			this.LightSource.color = Useful.ChangeColorElements(this.LightSource.color, Useful.ColorElemName.A, new float[] { this.LightMaxAlpha });
		}
		this.LightSource.enabled = (this.StartEnabledAtNight && Useful.UseTimeWeatherMng.IsNight);
		// SetBulbsOffBeforeStart must be called after this and before Start, or this line
		// overrides it.
		this.bulbsOn = true;
	}

	/// <summary>
	/// Consumes one button, or two when signal lights exist and a button remains. idxStart and x
	/// are advanced past each button used, so several objects can lay out buttons in a row.
	/// </summary>
	public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
	{
		this.AssignButton(buttons[idxStart], true, "MAIN\nLIGHT");
		this.bttnLightAttached.SetNewPosAndHeight(x, y, -1f);
		idxStart++;
		x += xDist;
		if (this.HasSignalLights && idxStart < buttons.Length)
		{
			this.AssignButton(buttons[idxStart], false, "SIGNAL\nLIGHTS");
			this.bttnBulbsAttached.SetNewPosAndHeight(x, y, -1f);
			idxStart++;
			x += xDist;
		}
	}

	public void AssignButton(ButtonGeneric button, bool mainLight, string nameOverride = null)
	{
		// The button sends OnToggleLight or OnToggleBulbs as a message to this object.
		button.BttnMessage.target = base.gameObject;
		if (nameOverride != null)
		{
			button.Label.text = nameOverride;
		}
		if (mainLight)
		{
			this.bttnLightAttached = button;
			button.BttnMessage.functionName = "OnToggleLight";
			button.EnableDisableFrontSprites(this.LightSource.enabled);
		}
		else
		{
			this.bttnBulbsAttached = button;
			button.BttnMessage.functionName = "OnToggleBulbs";
			button.EnableDisableFrontSprites(this.bulbsOn);
		}
	}

	public void SetBulbsOffBeforeStart()
	{
		this.bulbsOn = false;
	}

	private void Start()
	{
		for (int i = 0; i < this.Bulbs.Length; i++)
		{
			ObjectLights.BulbLight bulbLight = this.Bulbs[i];
			bool isOn;
			float size;
			if (bulbLight.IsBroken)
			{
				isOn = false;
				size = 0f;
			}
			else
			{
				// The first NumBulbsLightSource bulbs mirror the main light; the rest follow the
				// signal-light switch.
				isOn = ((i < this.NumBulbsLightSource) ? this.LightSource.enabled : this.bulbsOn);
				size = ((bulbLight.Size <= 0f) ? this.BulbsDefaultSize : bulbLight.Size);
			}
			Color color = (!isOn) ? Useful.ChangeColorElements(bulbLight.Color, Useful.ColorElemName.A, new float[1]) : bulbLight.Color;
			Vector3 location = bulbLight.GetLocation(base.transform, this.WingParents);
			// The huge lifetime keeps each particle alive, so particle index j keeps matching
			// Bulbs[j] for UpdateBulbs.
			this.BulbsParticles.Emit(location, Vector3.zero, size, 1E+06f, color);
			if (this.BulbsParticlesBack != null)
			{
				this.BulbsParticlesBack.Emit(location, Vector3.zero, ObjectLights.SizeParticlesBack, 1E+06f, color);
			}
		}
	}

	private void Update()
	{
		this.UpdateLight();
		this.UpdateBulbs();
	}

	private void UpdateLight()
	{
		if (!this.LightSource.enabled || this.UpdateIntensityTime <= 0f)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		// Eases intensity at rate 2·dt and maps it onto alpha. For example, with minIntens 0.5,
		// maxIntens 2 and intensity 1.25, the InverseLerp gives 0.5, so alpha lands halfway
		// between 18/255 and 80/255, at 49/255.
		if (Mathf.Abs(this.LightSource.intensity - this.desiredIntens) > 0.01f)
		{
			this.LightSource.intensity = Mathf.Lerp(this.LightSource.intensity, this.desiredIntens, 2f * deltaTime);
			Color lightColor = this.LightSource.color;
			lightColor.a = Mathf.Lerp(this.LightMinAlpha, this.LightMaxAlpha, Mathf.InverseLerp(this.minIntens, this.maxIntens, this.LightSource.intensity));
			this.LightSource.color = lightColor;
		}
		this.timerUpdate -= deltaTime;
		if (this.timerUpdate > 0f)
		{
			return;
		}
		Vector3 forward = this.LightSource.transform.forward;
		Vector3 rayDir = forward + Vector3.down;
		// forward + down is near zero only when the light points straight up. Then the
		// cross-product axis is undefined, so the probe is skipped and retried after half the
		// interval.
		if (rayDir.sqrMagnitude > 0.001f)
		{
			this.timerUpdate = this.UpdateIntensityTime;
			// This axis is horizontal and perpendicular to the light's heading. Rotating forward
			// by half the spot angle about it aims the ray at the edge of the spot cone.
			rayDir = Vector3.Cross(rayDir.normalized, Vector3.down);
			rayDir = Quaternion.AngleAxis(this.LightSource.spotAngle * 0.5f, rayDir) * forward;
			RaycastHit raycastHit;
			if (Physics.Raycast(this.LightSource.transform.position, rayDir, out raycastHit, this.maxDist, this.CheckDistanceMask.value))
			{
				this.desiredIntens = Useful.GetOutputFromGraph(raycastHit.distance, this.DistToIntensity);
			}
			else
			{
				// With no hit within range, the light uses full intensity.
				this.desiredIntens = this.maxIntens;
			}
		}
		else
		{
			this.timerUpdate = this.UpdateIntensityTime * 0.5f;
		}
	}

	private void UpdateBulbs()
	{
		float deltaTime = Time.deltaTime;
		FlashSequence[] flashSequences = this.FlashSequences;
		for (int i = 0; i < flashSequences.Length; i++)
		{
			if (flashSequences[i].UpdateChanged(deltaTime))
			{
				this.bulbsRefreshCol = true;
			}
		}
		if (!this.bulbsRefreshCol && !this.bulbsRefreshPos)
		{
			return;
		}
		// Particles are read, modified and written back as a whole. The particle count bounds the
		// loops, so bulbs beyond the particles present are ignored.
		int particleCount = this.BulbsParticles.GetParticles(ObjectLights.bufferParticles);
		if (this.bulbsRefreshCol)
		{
			for (int j = 0; j < particleCount; j++)
			{
				ObjectLights.bufferParticles[j].color = this.Bulbs[j].CurrentColor((j < this.NumBulbsLightSource) ? this.LightSource.enabled : this.bulbsOn, this.FlashSequences);
			}
			this.bulbsRefreshCol = false;
		}
		if (this.bulbsRefreshPos)
		{
			for (int k = 0; k < particleCount; k++)
			{
				ObjectLights.bufferParticles[k].position = this.Bulbs[k].GetLocation(base.transform, this.WingParents);
			}
			this.bulbsRefreshPos = false;
		}
		this.BulbsParticles.SetParticles(ObjectLights.bufferParticles, particleCount);
		if (this.BulbsParticlesBack != null)
		{
			for (int l = 0; l < particleCount; l++)
			{
				// The back system reuses the same buffer, overwriting only the size. That is why
				// the front system is written first.
				ObjectLights.bufferParticles[l].size = ObjectLights.SizeParticlesBack;
			}
			this.BulbsParticlesBack.SetParticles(ObjectLights.bufferParticles, particleCount);
		}
	}

	private void EnableDisableButtonSprites(int light1Bulbs2, bool enable)
	{
		ButtonGeneric buttonGeneric = (light1Bulbs2 != 1) ? this.bttnBulbsAttached : this.bttnLightAttached;
		// Skips the update when the button has since been reassigned to another object's messages.
		if (buttonGeneric != null && buttonGeneric.BttnMessage.target == base.gameObject)
		{
			buttonGeneric.EnableDisableFrontSprites(enable);
		}
	}

	public void TurnLightOff()
	{
		if (this.LightSource.enabled)
		{
			this.LightSource.enabled = false;
			this.EnableDisableButtonSprites(1, false);
			this.bulbsRefreshCol = true;
		}
	}

	public void OnToggleLight(GameObject sender)
	{
		// Bulb 0 stands for the main light; once it is broken, the light can no longer be toggled.
		if (!this.Bulbs[0].IsBroken)
		{
			bool enabled = !this.LightSource.enabled;
			this.LightSource.enabled = enabled;
			this.EnableDisableButtonSprites(1, enabled);
			this.bulbsRefreshCol = true;
			// A null sender means a call from code, so no click sound plays.
			if (sender != null)
			{
				Useful.PlayClickButtonSound();
			}
		}
	}

	public void OnToggleBulbs(GameObject sender)
	{
		this.bulbsOn = !this.bulbsOn;
		this.EnableDisableButtonSprites(2, this.bulbsOn);
		// Positions are refreshed as well, since wing bulbs may have moved while they were not
		// being redrawn.
		this.bulbsRefreshCol = this.bulbsRefreshPos = true;
		if (sender != null)
		{
			Useful.PlayClickButtonSound();
		}
	}

	public void OnApplyDamageEffect(Damageable.DamageData dmgData)
	{
		int numBroken = 0;
		foreach (ObjectLights.BulbLight bulbLight in this.Bulbs)
		{
			if (!bulbLight.IsBroken && dmgData.IsAffectingOther(bulbLight.Placement))
			{
				bulbLight.IsBroken = true;
				numBroken++;
			}
		}
		if (numBroken > 0)
		{
			this.bulbsRefreshCol = true;
			if (this.Bulbs[0].IsBroken && this.LightSource.enabled)
			{
				this.LightSource.enabled = false;
				this.EnableDisableButtonSprites(1, false);
			}
			// Signal lights switch off only if this one hit broke every bulb.
			if (numBroken == this.Bulbs.Length && this.bulbsOn)
			{
				this.bulbsOn = false;
				this.EnableDisableButtonSprites(2, false);
			}
		}
	}

	private void OnWingsPositionChanged()
	{
		foreach (ObjectLights.BulbLight bulbLight in this.Bulbs)
		{
			// Only intact wing bulbs change position when the wings move.
			if (!bulbLight.IsBroken && bulbLight.IsOnWing)
			{
				this.bulbsRefreshPos = true;
				break;
			}
		}
	}

	[Serializable]
	public sealed class BulbLight
	{
		public bool IsBroken
		{
			get
			{
				// A broken bulb is marked by a Size of float.MaxValue; the setter stores that
				// marker.
				return this.Size == float.MaxValue;
			}
			set
			{
				this.Size = float.MaxValue;
			}
		}

		public bool IsOnWing
		{
			get
			{
				// Relies on the wing-related DamageType values lying between LeftWingTip and
				// RightWingTip in declaration order.
				return this.Placement >= Damageable.DamageType.LeftWingTip && this.Placement <= Damageable.DamageType.RightWingTip;
			}
		}

		/// <summary>
		/// flashes must be given whenever IdxFlashSequence is 0 or more. An "off" bulb keeps its
		/// colour but has alpha 0.
		/// </summary>
		public Color CurrentColor(bool isOn, ObjectLights.FlashSequence[] flashes = null)
		{
			if (isOn)
			{
				if (this.IsBroken)
				{
					isOn = false;
				}
				else if (this.IdxFlashSequence >= 0)
				{
					isOn = flashes[this.IdxFlashSequence].IsOn;
				}
			}
			return (!isOn) ? Useful.ChangeColorElements(this.Color, Useful.ColorElemName.A, new float[1]) : this.Color;
		}

		public Vector3 GetLocation(Transform compTransform, Transform[] wingParents)
		{
			// Location is in this object's local space, except for intact wing bulbs with two wing
			// parents. For those, Location is local to the wing (index 0 for the left wing or tip,
			// 1 otherwise) and is converted into this object's space.
			if (wingParents.Length < 2 || this.IsBroken || !this.IsOnWing)
			{
				return this.Location;
			}
			int wingIdx;
			if (this.Placement == Damageable.DamageType.LeftWing || this.Placement == Damageable.DamageType.LeftWingTip)
			{
				wingIdx = 0;
			}
			else
			{
				wingIdx = 1;
			}
			Vector3 position = wingParents[wingIdx].TransformPoint(this.Location);
			return compTransform.InverseTransformPoint(position);
		}

		public Vector3 Location;

		public Color Color = Color.red;

		public Damageable.DamageType Placement;

		/// <summary>
		/// A value of 0 or less means BulbsDefaultSize is used.
		/// </summary>
		public float Size = -1f;

		public int IdxFlashSequence = -1;
	}

	[Serializable]
	public sealed class FlashSequence
	{
		public bool IsOn { get; private set; }

		public bool UpdateChanged(float dt)
		{
			bool isOn = this.IsOn;
			this.crtTime += dt;
			// Each elapsed interval flips the state, so one large dt can cross several intervals.
			// For example, with Intervals {0.5, 0.2}, crtTime 0.45 and dt 0.3: 0.75 passes 0.5,
			// leaving 0.25 at index 1 and a flip; 0.25 passes 0.2, leaving 0.05 at index 0 and a
			// flip back. The net state is unchanged, so it returns false.
			while (this.Intervals[this.crtIdx] < this.crtTime)
			{
				this.crtTime -= this.Intervals[this.crtIdx];
				this.crtIdx = (this.crtIdx + 1) % this.Intervals.Length;
				isOn = !isOn;
			}
			if (isOn != this.IsOn)
			{
				this.IsOn = isOn;
				return true;
			}
			return false;
		}

		public float[] Intervals;

		private int crtIdx;

		private float crtTime;
	}
}
