using UnityEngine;

public class FuelSystem : ExplicitInitBehaviour
{
    /// <summary>
    /// Ground states come before air states: suppliers treat states after GndConnected as a
    /// transfer in progress, and AircraftFuelSystem treats AirPreparing and later as mid-air.
    /// </summary>
    public enum RefuelState
    {
        None,
        GndPreparing,
        GndConnected,
        GndTransferring,
        GndDisconnected,
        AirPreparing,
        AirTransferring,
        AirFinishing,
        AirDisconnected,
        AirDestroyed
    }

    private const float FiveMinutes = 300f;
    private const float TenMinutes = 600f;

    /// <summary>Tank size, in the same units as the rates (per second).</summary>
    public float Capacity = 1000f;
    /// <summary>Consumption per second at zero and at full throttle.</summary>
    [Space(5)]
    public float ConsumptionRateMin = 0.1f;
    public float ConsumptionRateMax = 1f;
    /// <summary>Consumption factor at maximum altitude (1 at sea level).</summary>
    public float ConsRateMaxAltCoef = 0.7f;
    [Space(5)]
    public Transform Intake;
    /// <summary>Fuel received per second from a ground supplier.</summary>
    public float RefuelRateOnGnd = 40f;
    /// <summary>Fastest speed (m/s) at which a ground fuel operation may start.</summary>
    public float MaxSpeedFuelOperation = 0.5f;
    /// <summary>Optional animation that opens the intake cover; f 0 is closed, 1 open.</summary>
    [Space(5)]
    public Animation IntakeAnimation;
    public string IntakeAnimClipName;

    protected FuelSupplier fuelSupplier;
    protected RefuelState refuelStatus;

    private float crtQuantity;
    private PhysSystem physSystem;

    /// <summary>The owner's physics, found on first use.</summary>
    public PhysSystem PhysSystem
    {
        get
        {
            if (physSystem == null)
            {
                physSystem = GetComponent<PhysSystem>();
            }
            return physSystem;
        }
    }

    public float CrtQuantity
    {
        get { return crtQuantity; }
    }

    public float CrtQuantityNormalized
    {
        get { return Capacity > 0f ? crtQuantity / Capacity : 0f; }
        set { crtQuantity = Mathf.Clamp01(value) * Capacity; }
    }

    /// <summary>What is left after keeping five minutes of full-throttle consumption.</summary>
    public float CrtQuantityMinusFiveMinReserve
    {
        get { return Mathf.Max(0f, crtQuantity - FiveMinutes * ConsumptionRateMax); }
    }

    public bool HasTenMinReserveFuel
    {
        get { return crtQuantity >= TenMinutes * ConsumptionRateMax; }
    }

    public bool ExposeIntakeAnim
    {
        get { return IntakeAnimation != null && !string.IsNullOrEmpty(IntakeAnimClipName); }
    }

    public bool IsOccupied
    {
        get { return refuelStatus != RefuelState.None; }
    }

    public bool IsAbleToReceiveFuel
    {
        get { return Capacity > 0f && Intake != null && (PhysSystem == null || !PhysSystem.IsMostlyDestroyed); }
    }

    public bool IsSlowEnoughForFuelOperation
    {
        get
        {
            Rigidbody rb = PhysSystem != null ? PhysSystem.OwnRigid : null;
            return rb == null || rb.velocity.sqrMagnitude <= MaxSpeedFuelOperation * MaxSpeedFuelOperation;
        }
    }

    public override void ExplicitInit()
    {
        // The tank starts full; mission parameters may set another level afterwards.
        if (!initialized)
        {
            crtQuantity = Capacity;
        }
        initialized = true;
    }

    /// <summary>Consumption per second for a throttle-like t in 0..1.</summary>
    public float LerpConsumptionRate(float t)
    {
        return Mathf.Lerp(ConsumptionRateMin, ConsumptionRateMax, t);
    }

    /// <summary>Adds (or, when negative, removes) fuel, kept within 0..Capacity.</summary>
    public void ModifyFuelQuantity(float delta)
    {
        crtQuantity = Mathf.Clamp(crtQuantity + delta, 0f, Capacity);
    }

    /// <summary>Set by the supplier as the transfer moves on.</summary>
    public void ChangeRefuelStatus(RefuelState rs)
    {
        refuelStatus = rs;
    }

    /// <summary>Connects this receiver to a ground supplier, or releases it when null.</summary>
    public void PrepRefuelFrom(FuelSupplier supplier)
    {
        fuelSupplier = supplier;
        refuelStatus = supplier != null ? RefuelState.GndConnected : RefuelState.None;
    }

    /// <summary>Poses the intake animation at f (0 closed, 1 open); it holds there unless keepPlaying.</summary>
    public void AnimateExposeIntake(float f, bool keepPlaying)
    {
        AnimationState state = IntakeAnimation[IntakeAnimClipName];
        state.speed = keepPlaying ? 1f : 0f;
        state.normalizedTime = f;
        IntakeAnimation.Play(IntakeAnimClipName);
    }

    protected virtual void Update()
    {
        if (!initialized)
        {
            return;
        }
        if (PhysSystem != null)
        {
            // Called every frame, also when empty: the physics clears or sets its out-of-fuel
            // state here.
            float rate = PhysSystem.GetConsumptionRate(this);
            if (rate > 0f)
            {
                ModifyFuelQuantity(-rate * Time.deltaTime);
            }
        }
        // A ground supplier destroyed mid-transfer leaves nothing to finish the transfer.
        if (refuelStatus != RefuelState.None && refuelStatus < RefuelState.AirPreparing && fuelSupplier == null)
        {
            refuelStatus = RefuelState.None;
        }
    }

    /// <summary>Asks the nearest free ground fuel station in range to refuel this tank.</summary>
    public virtual void RequestRefuelFromNearest()
    {
        if (IsOccupied)
        {
            return;
        }
        if (CrtQuantityNormalized > 0.99f)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
            return;
        }
        if (!IsAbleToReceiveFuel)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
            return;
        }
        if (!IsSlowEnoughForFuelOperation)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInMotion);
            return;
        }

        FuelStation nearest = null;
        float dstMin = float.MaxValue;
        Vector3 posIntake = Intake.position;
        foreach (FuelStation station in Useful.UseCrtMission.GetComponentsOfMissionObjects<FuelStation>())
        {
            if (station.FuelSystem == this || station.RefuelStatus != RefuelState.None || !station.IsAbleToTransferFuel)
            {
                continue;
            }
            float distSq = Vector3.SqrMagnitude(station.Position - posIntake);
            if (station.IsCloseEnough(distSq) && distSq < dstMin)
            {
                nearest = station;
                dstMin = distSq;
            }
        }

        if (nearest == null)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NoFuelSupplierNear);
        }
        else if (!nearest.HasEnoughFuel)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NotEnoughFuel);
        }
        else if (!nearest.IsSlowEnoughForFuelOperation)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInMotion);
        }
        else if (!nearest.PrepTransferFuelTo(this))
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelTooClose);
        }
    }

    /// <summary>Ends a ground refuel through its supplier (which releases this tank).</summary>
    public virtual void StopRefuel(bool immediate = false)
    {
        if (fuelSupplier != null)
        {
            fuelSupplier.StopFuelTransfer(immediate);
        }
        else
        {
            refuelStatus = RefuelState.None;
        }
    }
}
