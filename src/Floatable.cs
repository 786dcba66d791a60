/*
 * Simulates buoyancy for a rigidbody from box floaters, each sized by its transform's localScale.
 * Each physics step estimates every floater's lowest corner and the corner diagonally across its
 * bottom face, turns the submerged part of that diagonal into a volume, and lifts the body between
 * the two corners. Water drag, impact damage that disables floaters, sinking through sink rates,
 * mask visibility, the entry sound and wreck hit colliders come from the same pass. ExplicitInit
 * must run before the first step, because it turns the scales into half-extents and sets
 * maxRadius.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Floatable : ExplicitInitBehaviour, IDamageReceiver
{
    [Serializable]
    public sealed class Floater
    {
        public Transform Trans;

        public float SinkRate;

        public Vector3 InclinesCos = new Vector3(0.18f, 0.18f, 0.18f);

        /// <summary>
        /// Share by which the lift point moves away from the lowest corner while that corner is
        /// rising.
        /// </summary>
        [Range(0f, 0.5f)]
        public float Attenuation = 0.4f;

        public Damageable.DamageType DamageType;

        [HideInInspector]
        public Vector3 Extents;

        [HideInInspector]
        public Vector3 DiagonalsLen;

        private float volume;

        private float sectionToVolume;

        /// <summary>
        /// Flooding level from 0 to 1; GetUnderwaterVolume scales the lift by 1 minus this value.
        /// </summary>
        private float sinkedStatus;

        public bool Disabled
        {
            get
            {
                // A negative sectionToVolume doubles as the disabled marker.
                return this.sectionToVolume < 0f;
            }
            set
            {
                this.sectionToVolume = -1f;
            }
        }

        public void Init()
        {
            this.Extents = this.Trans.localScale;
            this.volume = this.Extents.x * this.Extents.y * this.Extents.z;
            // Face diagonals: x is the diagonal of the y-z face, y of the x-z face and z of the
            // x-y face.
            this.DiagonalsLen = new Vector3(Mathf.Sqrt(this.Extents.y * this.Extents.y + this.Extents.z * this.Extents.z),
                                            Mathf.Sqrt(this.Extents.x * this.Extents.x + this.Extents.z * this.Extents.z),
                                            Mathf.Sqrt(this.Extents.x * this.Extents.x + this.Extents.y * this.Extents.y));
            // Converts an area measured along a diagonal into a volume: a 2 by 1 by 4 box has
            // volume 8 and section 1 * 4.47, so the ratio is 1.79.
            float section = this.Extents.y * this.DiagonalsLen.y;
            this.sectionToVolume = this.volume / section;
            // From here on, Extents holds half-extents, so Init must run only once per floater.
            this.Extents *= 0.5f;
        }

        public float RefreshSinking(float dt, float additionalSinkRate = 0f)
        {
            if (dt >= 0f)
            {
                // The extra rate applies only to these damage types: SinkRate 0.05 plus 0.1 over a
                // 0.02 step adds 0.003.
                if (additionalSinkRate > 0f &&
                    (this.DamageType == Damageable.DamageType.Full || this.DamageType == Damageable.DamageType.Back || this.DamageType == Damageable.DamageType.PartialButDead))
                {
                    this.sinkedStatus = Mathf.Clamp01(this.sinkedStatus + dt * (this.SinkRate + additionalSinkRate));
                }
                else
                {
                    this.sinkedStatus = Mathf.Clamp01(this.sinkedStatus + dt * this.SinkRate);
                }
            }
            else
            {
                this.sinkedStatus = 0f;
            }
            return sinkedStatus;
        }

        public float GetUnderwaterVolume(float underwaterSection)
        {
            // Capped at the box volume, so a deeper estimate never lifts more than the whole
            // floater.
            return Mathf.Min((1f - this.sinkedStatus) * underwaterSection * this.sectionToVolume, volume);
        }

        public void Rupture(float addSinkRate)
        {
            this.SinkRate += addSinkRate;
        }
    }

    public enum WaterDeviceType : byte
    {
        Rudder,
        Thruster,
        Propeller,

        BowFlap = 10
    }

    [Serializable]
    public sealed class WaterDevice
    {
        public WaterDeviceType DeviceType;

        public Transform Trans;

        public float Fraction;

        public float Param;

        public bool Deactivated
        {
            get
            {
                return this.Fraction < 0f;
            }
            // Only true has an effect; assigning false leaves Fraction as it is.
            set
            {
                if (value)
                {
                    this.Fraction = -1f;
                }
            }
        }
    }

    public Floatable.Floater[] Floaters;

    public Transform WaterMask;

    public Transform WaterlineMask;

    [Space(5f)]
    public float MaxVSpeed = 50f;

    public float MaxVDeceleration = 120f;

    [Space(5f)]
    public float MaxHSpeed = 250f;

    public float MaxHDeceleration = 40f;

    [Space(5f)]
    public float DepthOffsetHitCollider = 2f;

    public string WaterSFXParams = "WaterImpact";

    protected Rigidbody ownRigid;

    protected Damageable damageable;

    /// <summary>
    /// Radius around the transform position that holds every floater; FixedUpdate skips all
    /// buoyancy while the position is more than this above the water.
    /// </summary>
    protected float maxRadius;

    protected float crtWaterY;

    protected float timeAddedWreckHitCollider;

    protected float timeLastAddedSFX;

    private bool inWater;

    protected bool isFlooded;

    protected float additionalSinkRate;

    public bool InWater
    {
        get
        {
            return this.inWater;
        }
        // Leaving the water hides both masks; entering shows nothing, because FixedUpdate does
        // that.
        protected set
        {
            this.inWater = value;
            if (!value)
            {
                if (this.WaterMask != null)
                {
                    this.WaterMask.gameObject.SetActive(false);
                }
                if (this.WaterlineMask != null)
                {
                    this.WaterlineMask.gameObject.SetActive(false);
                }
            }
        }
    }

    public bool IsFlooded
    {
        get
        {
            return this.isFlooded;
        }
        // Flooding hides both masks; clearing it shows the water mask again but leaves the
        // waterline mask to FixedUpdate.
        protected set
        {
            this.isFlooded = value;
            if (this.WaterMask != null)
            {
                this.WaterMask.gameObject.SetActive(!value);
            }
            if (this.WaterlineMask != null && value)
            {
                this.WaterlineMask.gameObject.SetActive(false);
            }
        }
    }

    public override void ExplicitInit()
    {
        if (this.initialized)
        {
            return;
        }
        this.maxRadius = 0f;
        Vector3 position = base.transform.position;
        foreach (Floatable.Floater floater in this.Floaters)
        {
            floater.Init();
            // Distance to the floater centre plus half its space diagonal: 3 away with
            // half-extents 1, 0.5 and 2 gives 5.29.
            float floaterRadius = (floater.Trans.position - position).magnitude + floater.Extents.magnitude;
            if (this.maxRadius < floaterRadius)
            {
                this.maxRadius = floaterRadius;
            }
        }
        // Scaled once by Useful.KMHtoMS; the initialized guard keeps a repeated call from scaling
        // them again.
        this.MaxVSpeed *= Useful.KMHtoMS;
        this.MaxHSpeed *= Useful.KMHtoMS;
        this.initialized = true;
    }

    protected virtual void Awake()
    {
        this.ExplicitInit();
        this.ownRigid = base.GetComponent<Rigidbody>();
        this.damageable = base.GetComponent<Damageable>();
    }

    protected virtual void FixedUpdate()
    {
        Vector3 position = base.transform.position;
        this.crtWaterY = Useful.UseWorldContainer.GetWaterY(position);
        // Even the farthest floater is above the water. A body that was in water has every enabled
        // floater's sinking cleared and ends unflooded with both masks hidden, and no force is
        // applied.
        if (position.y - this.maxRadius > this.crtWaterY)
        {
            if (InWater)
            {
                foreach (Floatable.Floater floater in this.Floaters)
                {
                    if (!floater.Disabled)
                    {
                        floater.RefreshSinking(-1f);
                    }
                }
                this.IsFlooded = false;
                this.InWater = false;
            }
            return;
        }
        float dt = Time.fixedDeltaTime;
        bool damagingImpact = false;
        float vSpeed = 0f;
        float hSpeed = 0f;
        // Only the transform position is tested here; the floater loop also sets this when any
        // lowest corner is under the water.
        bool nowInWater = position.y <= this.crtWaterY;
        // Drag uses InWater from the previous step, so the first step of contact applies no drag
        // and cannot cause impact damage.
        if (this.InWater)
        {
            float vDeceleration;
            float hDeceleration;
            Vector3 velocity = this.ownRigid.velocity;
            float vSign = Mathf.Sign(velocity.y);
            vSpeed = vSign * velocity.y;
            // Vertical drag grows linearly with speed and horizontal drag with the square of
            // speed, both capped at their maximum; exceeding either limit flags a damaging impact.
            // MaxHSpeed 70 with 35 of horizontal speed gives ratio 0.25 and, with MaxHDeceleration
            // 40, a deceleration of 10.
            float speedRatio = vSpeed / this.MaxVSpeed;
            if (speedRatio > 1f)
            {
                vDeceleration = this.MaxVDeceleration;
                damagingImpact = true;
            }
            else
            {
                vDeceleration = this.MaxVDeceleration * speedRatio;
            }
            velocity.y = 0f;
            hSpeed = velocity.magnitude;
            speedRatio = hSpeed * hSpeed / (this.MaxHSpeed * this.MaxHSpeed);
            if (speedRatio > 1f)
            {
                hDeceleration = this.MaxHDeceleration;
                damagingImpact = true;
            }
            else
            {
                hDeceleration = this.MaxHDeceleration * speedRatio;
            }
            velocity = (hSpeed <= Useful.SmallNumber) ? Vector3.zero : (velocity / hSpeed);
            // ForceMode.Acceleration ignores mass, and the force opposes both the vertical motion
            // and the horizontal direction of travel.
            this.ownRigid.AddForce(-vSign * vDeceleration * Vector3.up - hDeceleration * velocity, ForceMode.Acceleration);
        }
        float deepestDamagedHeight = 0f;
        float totalSinkRate = this.additionalSinkRate;
        foreach (Floatable.Floater floater in this.Floaters)
        {
            if (floater.Disabled)
            {
                continue;
            }
            Transform trans = floater.Trans;
            Vector3 center = trans.position;
            Vector3 right = trans.right;
            // Each axis is flipped to point upwards, and its half-extent is scaled by
            // InverseLerp(0, InclinesCos, slope), so the corner estimate does not jump when an
            // axis crosses horizontal. With InclinesCos.x 0.18 and right.y 0.09, half of the x
            // half-extent is used.
            float axisSign = Mathf.Sign(right.y);
            float rightSlope = axisSign * right.y;
            float rightHalfExtent = floater.Extents.x * Mathf.InverseLerp(0f, floater.InclinesCos.x, rightSlope);
            right *= axisSign * rightHalfExtent;
            Vector3 up = trans.up;
            axisSign = Mathf.Sign(up.y);
            float upSlope = axisSign * up.y;
            float upHalfExtent = floater.Extents.y * Mathf.InverseLerp(0f, floater.InclinesCos.y, upSlope);
            up *= axisSign * upHalfExtent;
            Vector3 forward = trans.forward;
            axisSign = Mathf.Sign(forward.y);
            float forwardSlope = axisSign * forward.y;
            float forwardHalfExtent = floater.Extents.z * Mathf.InverseLerp(0f, floater.InclinesCos.z, forwardSlope);
            forward *= axisSign * forwardHalfExtent;
            // lowestCorner is the estimated lowest corner of the box.
            Vector3 lowestCorner = center - right - up - forward;
            float lowestCornerHeight = lowestCorner.y - this.crtWaterY;
            // totalSinkRate adds each submerged floater's SinkRate to additionalSinkRate; any
            // positive total floods the body below.
            if (lowestCornerHeight < 0f)
            {
                nowInWater = true;
                floater.RefreshSinking(dt, this.additionalSinkRate);
                totalSinkRate += floater.SinkRate;
                float diagonalLen;
                Vector3 highCorner;
                // The high corner lies on the bottom face perpendicular to the most vertical axis,
                // diagonally across from the lowest corner, and diagonalLen is that face's
                // diagonal.
                if (-right.y < -up.y)
                {
                    highCorner = center + up + ((-right.y >= -forward.y) ? (right - forward) : (forward - right));
                    diagonalLen = ((-right.y >= -forward.y) ? floater.DiagonalsLen.z : floater.DiagonalsLen.x);
                }
                else
                {
                    highCorner = center + right + ((-up.y >= -forward.y) ? (up - forward) : (forward - up));
                    diagonalLen = ((-up.y >= -forward.y) ? floater.DiagonalsLen.z : floater.DiagonalsLen.y);
                }
                float highCornerHeight = highCorner.y - this.crtWaterY;
                float underwaterSection;
                // With the high corner above water, the submerged part is a triangle: lowest -0.5,
                // high 1.5 and diagonal 4 give depthRatio 1/3, submergedLeg 1 and section 0.25.
                if (highCornerHeight > Useful.SmallNumber)
                {
                    float depthRatio = -lowestCornerHeight / highCornerHeight;
                    float submergedLeg = depthRatio * diagonalLen / (1f + depthRatio);
                    underwaterSection = -lowestCornerHeight * submergedLeg * 0.5f;
                }
                else
                {
                    // With both corners under water, the section is a trapezoid of mean depth
                    // times diagonal: -2 and -0.5 with diagonal 4 give 5.
                    underwaterSection = -(lowestCornerHeight + highCornerHeight) * diagonalLen * 0.5f;
                }
                float underwaterVolume = floater.GetUnderwaterVolume(underwaterSection);
                float pointVelocity = this.ownRigid.GetPointVelocity(lowestCorner).y;
                // While the lowest corner rises, the lift shifts toward the high corner by
                // Attenuation; while it sinks, the lift sits on the lowest corner.
                float lowestCornerWeight = (pointVelocity >= 0f) ? (1f - floater.Attenuation) : 1f;
                Vector3 liftPoint = Vector3.Lerp(highCorner, lowestCorner, lowestCornerWeight);
                // The lift is Useful.Gravity times the underwater volume with no density term,
                // applied as a normal force, so its effect depends on the body's mass.
                this.ownRigid.AddForceAtPosition(new Vector3(0f, Useful.Gravity * underwaterVolume, 0f), liftPoint);
                // deepestDamagedHeight keeps the deepest corner of any floater that took water damage this step.
                if (this.TryApplyDamage(floater, damagingImpact, vSpeed, hSpeed) &&
                    deepestDamagedHeight > lowestCornerHeight)
                {
                    deepestDamagedHeight = lowestCornerHeight;
                }
            }
            else
            {
                floater.RefreshSinking(-1f);
            }
        }
        // An unflooded body in water either floods, when some sink rate is positive, or shows its
        // masks and keeps the waterline mask at the water level.
        if (nowInWater && !this.isFlooded)
        {
            if (totalSinkRate > 0f)
            {
                this.IsFlooded = true;
            }
            else
            {
                if (this.WaterMask != null)
                {
                    this.WaterMask.gameObject.SetActive(true);
                }
                if (this.WaterlineMask != null)
                {
                    // Leaving the water hid the mask; it is shown again on re-entering.
                    if (!this.InWater)
                    {
                        this.WaterlineMask.gameObject.SetActive(true);
                    }
                    this.RefreshWaterlineMask(dt);
                }
            }
        }
        if (this.InWater != nowInWater)
        {
            if (nowInWater)
            {
                if (Time.time - this.timeLastAddedSFX > 1f)
                {
                    Useful.UseSFXManager.PlaySoundEffect(this.WaterSFXParams, base.gameObject, new Vector3(0f, -1f, 0f));
                    this.timeLastAddedSFX = Time.time;
                }
            }
            else
            {
                this.additionalSinkRate = 0f;
                this.IsFlooded = false;
            }
            this.InWater = nowInWater;
        }
        // A hit collider is placed DepthOffsetHitCollider below the deepest damaged corner, at
        // most once per second.
        if (deepestDamagedHeight < 0f && Time.time - this.timeAddedWreckHitCollider > 1f)
        {
            Vector3 wreckColliderPos = position;
            wreckColliderPos.y = this.crtWaterY + deepestDamagedHeight - this.DepthOffsetHitCollider;
            Useful.UseDamagedPartsMng.CreateWreckHitCollider(wreckColliderPos, base.transform.forward);
            this.timeAddedWreckHitCollider = Time.time;
        }
    }

    protected virtual void RefreshWaterlineMask(float dt)
    {
        if (this.WaterlineMask.gameObject.activeSelf)
        {
            Useful.ChangeTransformPos(this.WaterlineMask, Useful.ElemName.Y, new float[]
            {
                this.crtWaterY
            });
            Useful.GetPlanarVector(base.transform.forward);
            this.WaterlineMask.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(base.transform.forward));
        }
    }

    /// <summary>
    /// Returns true only for a damaging impact on a floater that has a damage type; that floater is
    /// disabled and gives no more lift.
    /// </summary>
    protected virtual bool TryApplyDamage(Floatable.Floater floater, bool damaged, float vSpeed, float hSpeed)
    {
        if (damaged && floater.DamageType != Damageable.DamageType.None)
        {
            floater.Disabled = true;
            if (this.damageable != null)
            {
                this.damageable.ApplyDamage(floater.DamageType, Damageable.DamageMsgParam.the_water, false);
            }
            return true;
        }
        return false;
    }

    public void RuptureFloaters(float addSinkRate)
    {
        for (int i = 0; i < this.Floaters.Length; i++)
        {
            var floater = this.Floaters[i];
            if (!floater.Disabled)
            {
                if (floater.DamageType == Damageable.DamageType.Full ||
                    floater.DamageType == Damageable.DamageType.Back ||
                    floater.DamageType == Damageable.DamageType.PartialButDead)
                {
                    floater.Rupture(addSinkRate);
                }
            }
        }
    }

    public virtual void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        switch (dmgData.DamageType)
        {
            case Damageable.DamageType.Full:
            case Damageable.DamageType.Back:
            case Damageable.DamageType.PartialButDead:
                // IsFlooded is set before the masks are dropped so that its setter can still hide
                // them; with the references null, no later step shows them again.
                this.IsFlooded = true;
                this.WaterMask = this.WaterlineMask = null;
                break;
        }
    }
}
