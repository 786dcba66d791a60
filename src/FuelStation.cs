/*
 * Runs ground refuelling as a stepped state machine in transferStep, advanced by Time.deltaTime on
 * each ExecuteFuelTransfer call. The steps are: 0 idle; 0–1 deploy animation; 1 build the hose and
 * start flow; 2 flow until UpdateFuelFlowTransfer goes negative; 3–4 retract animation; 4 finish
 * and return to 0. PrepTransferFuelToNearest picks a receiver and PrepTransferFuelTo starts the
 * sequence. Starting freezes and control-limits both ends, and CleanupAfterFuelTransfer undoes
 * that and destroys the hose. StopFuelTransfer can jump into the retract phase from any step.
 */
using UnityEngine;

/// <summary>
/// Ground fuel supplier that transfers fuel to a nearby receiver through a hose drawn from its drum.
/// </summary>
public class FuelStation : FuelSupplier
{
    public Transform HoseDrum;
    public GameObject HoseFromDrum;
    public Transform FuelNozzle;

    /// <summary>hose length around drum</summary>
    public float DistHoseAround;
    [Space(5)]
    public float MaxRangeTransfer = 50f;
    /// <summary>bend hose from loader/drum M-curve</summary>
    public const float CurvedHoseLength = 0.25f;

    /// <summary>
    /// At 0.5 per second, each 0-to-1 animation phase lasts 2 seconds.
    /// </summary>
    protected const float AnimationDurationInv = 0.5f;  // inverse 2s: ~2 seconds
    /// <summary>
    /// The intake must be more than 2 units from the hose start in the plane, compared squared as
    /// 4.
    /// </summary>
    protected const float MinHoseLengthSq = 2.0f * 2.0f;

    /// <summary>
    /// Non-null from PrepTransferFuelTo until FinishTransfer; a null value while transferStep is
    /// not 0 ends the transfer.
    /// </summary>
    protected FuelSystem fuelReceiver;
    protected float transferStep = 0f;   /// Prep(1) - hook-up(2) - unhook(3)

    public float MaxRangeSq { get; protected set; }

    public override Vector3 Position => HoseDrum.position;

    public virtual bool DeployHoseAnim => false;


    public Vector3 NormalHoseFrom { get; protected set; }
    public Vector3 NormalHoseTo { get; protected set; }
    public float LengthHoseFrom { get; protected set; }
    public float LengthHoseTo { get; protected set; }

    public override void ExplicitInit()
    {
        base.ExplicitInit();
        // Squared once, so IsCloseEnough and the receiver search compare squared distances;
        // ExplicitInit must run before either is used.
        MaxRangeSq = MaxRangeTransfer * MaxRangeTransfer;
    }

    private void OnDestroy()
    {
        // Releases the receiver and removes the hose if the station is destroyed during a transfer.
        StopFuelTransfer(true);
        Useful.UseFuelingManager.DestroyHose(this, false);
    }

    public override void ExecuteFuelTransfer()
    {
        if (fuelReceiver == null)
        {
            /// if in idle state, then return; otherwise finish
            if (transferStep != 0.0f)
            {
                CleanupAfterFuelTransfer();
                refuelStatus = FuelSystem.RefuelState.None;
                transferStep = 0.0f;
            }
            return;
        }
        // receiver may get destroyed while transfering
        if (!IsAbleToTransferFuel || (fuelReceiver.PhysSystem != null && fuelReceiver.PhysSystem.IsMostlyDestroyed))
        {
            StopFuelTransfer(true);
            return;
        }

        float dt = Time.deltaTime;
        if (transferStep < 1.0f)
        {
            // Example: dt 0.02 adds 0.01 per frame, so 100 frames reach 1.
            transferStep += dt * AnimationDurationInv;
            if (transferStep >= 1.0f)   // last iter
            {
                transferStep = 1.0f;
            }
            if (DeployHoseAnim)
            {
                AnimateDeployHose(transferStep);
            }
            if (fuelReceiver.ExposeIntakeAnim)
            {
                // The receiver's intake animation is driven by the same 0–1 progress.
                fuelReceiver.AnimateExposeIntake(transferStep, false);
            }
        }
        /// hose nozzle (or intake) already connected - prep fuel flow for transfer
        else if (transferStep == 1.0f)
        {
            PrepareBeforeFuelTransfer();
            ChangeRefuelStatus(FuelSystem.RefuelState.GndTransferring);
            transferStep = 2.0f;
        }
        else if (transferStep == 2.0f)
        {
            /// drains fuel from storage to transfer hose, then to fuelReceiver dest. node
            if (UpdateFuelFlowTransfer(dt, fuelReceiver, fuelReceiver.RefuelRateOnGnd) < 0)
            {
                CleanupAfterFuelTransfer();
                ChangeRefuelStatus(FuelSystem.RefuelState.GndDisconnected);
                // Without animations the retract phase starts at 3.99, so it ends within a few
                // frames (at dt 0.02 it reaches 4 in one).
                transferStep = (DeployHoseAnim || fuelReceiver.ExposeIntakeAnim) ? 3.0f : 3.99f;
            }
            return;
        }
        else if (transferStep < 4.0f)
        {
            transferStep += dt * AnimationDurationInv;
            if (transferStep >= 4.0f)
            {
                transferStep = 4.0f;
            }
            // rc counts down from 1 to 0, so the same animations play backwards; at 0 the receiver
            // is released and the station returns to idle.
            float rc = 4f - transferStep;
            if (DeployHoseAnim)
            {
                AnimateDeployHose(rc);
            }
            if (fuelReceiver.ExposeIntakeAnim)
            {
                fuelReceiver.AnimateExposeIntake(rc, false);
            }
            if (rc == 0.0f)
            {
                FinishTransfer();
            }
        }
    }

    public override void StopFuelTransfer(bool immediate = false)
    {
        // Does nothing while idle.
        if (transferStep == 0.0f)
        {   /// return if it hasn't already started refuelling
            return;
        }
        /// just in case it hasn't already entered de-commissioning
        if (transferStep < 3.0f)
        {
            CleanupAfterFuelTransfer();
            transferStep = 3.0f;
        }
        /// quit disconnect animation: finish it right away
        if (immediate)
        {
            // Otherwise the retract animation is left to run through later ExecuteFuelTransfer
            // calls.
            FinishTransfer();
        }
        else
        {
            /// changing indicatory logic:
            ChangeRefuelStatus(FuelSystem.RefuelState.GndDisconnected);
        }
    }

    private void ChangeRefuelStatus(FuelSystem.RefuelState rs)
    {
        // The receiver's status is kept in step with this station's.
        refuelStatus = rs;
        if (fuelReceiver != null)
        {
            fuelReceiver.ChangeRefuelStatus(rs);
        }
    }

    protected void PrepareBeforeFuelTransfer()
    {
        Useful.UseFuelingManager.ConstructHose(this, fuelReceiver);
    }

    protected void CleanupAfterFuelTransfer()
    {
        // Undoes the locks set in PrepTransferFuelTo on this station's side and then on the
        // receiver's side.
        Controllable del = GetComponent<Controllable>();
        if (del != null)
        {
            if (del.PhysSystem.IsMechanical)
            {
                del.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.None;
                ///(v1.02) ensure that mass becomes correct on vehicle/cargo-bay owned rigidbody
                del.PhysSystem.ResetRigidbodyParams();
            }
            del.Limited &= ~LimitedControl.ForceStopByFuelSupply;
        }
        if (fuelReceiver != null)
        {
            del = fuelReceiver.GetComponent<Controllable>();
            if (del != null)
            {
                if (del.PhysSystem.IsMechanical)
                {
                    del.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.None;
                    ///(v1.02) ensure that mass becomes correct on vehicle/cargo-bay owned rigidbody
                    del.PhysSystem.ResetRigidbodyParams();
                }
                del.Limited &= ~LimitedControl.ForceStopByFuelReceive;
            }
        }

        Useful.UseFuelingManager.DestroyHose(this, true);
    }

    protected void FinishTransfer()
    {
        // Detaches the supplier from the receiver before dropping it.
        if (fuelReceiver != null)
        {
            fuelReceiver.PrepRefuelFrom(null);
            fuelReceiver = null;
        }
        refuelStatus = FuelSystem.RefuelState.None;
        transferStep = 0.0f;
    }

    public override void PrepTransferFuelToNearest() // ref api
    {
        if (fuelReceiver != null)
        {
            return;
        }
        if (!HasEnoughFuel)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NotEnoughFuel);
            return;
        }
        if (!IsAbleToTransferFuel)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
            return;
        }
        if (!IsSlowEnoughForFuelOperation)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInMotion);
            return;
        }

        // Only systems inside MaxRangeTransfer are considered, compared as squared distances.
        float dstMin = MaxRangeSq;
        Vector3 posFuelTruck = HoseDrum.position;
        FuelSystem[] fuelingTargs = Useful.UseCrtMission.GetComponentsOfMissionObjects<FuelSystem>();
        for (int cc = fuelingTargs.Length - 1; cc >= 0; cc--)
        {
            FuelSystem fs = fuelingTargs[cc];
            // Skips this station's own fuel system, occupied systems, and any that cannot receive
            // or are moving.
            if (fs == this.FuelSystem || fs.IsOccupied || !fs.IsAbleToReceiveFuel || !fs.IsSlowEnoughForFuelOperation)
            {
                continue;
            }
            float distSq = Vector3.SqrMagnitude(posFuelTruck - fs.Intake.position);
            if (distSq < dstMin)
            {
                // The first in-range candidate is taken, but it tightens the distance limit only
                // if it is below 99%. A later candidate must be nearer than that limit and also
                // emptier. Example: A at 100 and 50%, then B at 80 and 30%, gives B; C at 60 and
                // 70% is not chosen.
                if (fuelReceiver == null)
                {
                    fuelReceiver = fs;
                    if (fs.CrtQuantityNormalized < 0.99f)
                    {
                        dstMin = distSq;
                    }
                }
                else if (fs.CrtQuantityNormalized < fuelReceiver.CrtQuantityNormalized)
                {
                    fuelReceiver = fs;
                    dstMin = distSq;
                }
            }
        }
        if (fuelReceiver == null)
        {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NothingToRefuelNear);
        }
        else if (fuelReceiver.CrtQuantityNormalized > 0.99f)
        {
            fuelReceiver = null;
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
        }
        else if (!PrepTransferFuelTo(fuelReceiver))
        {   // too close to lay the hose
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelTooClose);
        }
    }

    /// <summary>prep the act of refuelling in aim at `fuelReceiver`</summary>
    public override bool PrepTransferFuelTo(FuelSystem fuelReceiver) // ref api
    {
        // Set first because ChooseHoseDirections reads it; on failure FinishTransfer clears it
        // again.
        this.fuelReceiver = fuelReceiver;
        if (!ChooseHoseDirections())
        {
            FinishTransfer();
            return false;
        }
        fuelReceiver.PrepRefuelFrom(this);
        refuelStatus = FuelSystem.RefuelState.GndPreparing;
        // Without animations the sequence starts at 0.75, so the 0.25 left takes 0.5 s before the
        // hose is built.
        transferStep = (DeployHoseAnim || fuelReceiver.ExposeIntakeAnim) ? 0.0f : 0.75f;

        // lock-out both endpoints
        Controllable del = GetComponent<Controllable>();
        if (del != null)
        {
            del.Limited |= LimitedControl.ForceStopByFuelSupply;
            if (del.PhysSystem.IsMechanical)
            {
                // Mechanical bodies are fully frozen until CleanupAfterFuelTransfer unfreezes
                // them.
                del.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.FreezeAll;
            }
        }
        del = fuelReceiver.GetComponent<Controllable>();
        if (del != null)
        {
            del.Limited |= LimitedControl.ForceStopByFuelReceive;
            if (del.PhysSystem.IsMechanical)
            {
                del.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.FreezeAll;
            }
        }
        return true;
    }

    /// <summary>computes the two hose segments (from drum, to intake); false if the intake is too close</summary>
    protected virtual bool ChooseHoseDirections()
    {
        /// at drum local
        Transform hoseFromT = HoseFromDrum.transform.GetChild(0);
        Transform receiverT = fuelReceiver.transform;
        // Both ends go through GetPlanarVector, and all segment directions and lengths are worked
        // out from these points.
        Vector3 pos0 = Useful.GetPlanarVector(hoseFromT.position);
        Vector3 posN = Useful.GetPlanarVector(fuelReceiver.Intake.position);
        Vector3 diff = posN - pos0;
        if (diff.sqrMagnitude <= MinHoseLengthSq)
        {
            return false;
        }
        /// intake on the far side of the receiver, as seen from the drum?
        bool intakeOnFarSide = (Mathf.Sign(Vector3.Dot(receiverT.right, diff)) != Mathf.Sign(fuelReceiver.Intake.localPosition.x));
        // xz is 0 when the intake is ahead of the station and 1 when it is behind; len then
        // doubles as a flag and as a ±1 side sign.
        int xz = Vector3.Dot(transform.forward, diff) > 0f ? 0 : 1;
        /// at around-drum hose
        float len = xz;
        if (len != 0.0f)
        {
            len = Mathf.Sign(Vector3.Dot(transform.right, diff));
            // With the intake behind, the first segment leaves the drum sideways toward the
            // intake's side.
            NormalHoseFrom = Useful.GetPlanarVector(transform.right) * len;
            LengthHoseFrom = DistHoseAround - CurvedHoseLength;
        }
        if (intakeOnFarSide)
        {
            if (len == 0.0f)
            {   // straight line, split into two equal segments
                LengthHoseTo = diff.magnitude;
                diff /= LengthHoseTo;
                NormalHoseTo = diff;
                NormalHoseFrom = diff;
                // Example: a 10-unit gap gives two collinear segments of 10 × 0.35 − 0.25 = 3.25.
                float segLength = LengthHoseTo * 0.35f - CurvedHoseLength;
                LengthHoseTo = segLength;
                LengthHoseFrom = segLength;
            }
            else
            {   // from the end of the around-drum hose straight to the intake
                Vector3 pt1 = pos0 + NormalHoseFrom * (LengthHoseFrom + CurvedHoseLength);
                NormalHoseTo = posN - pt1;
                Vector3 diffNorm = NormalHoseTo;
                LengthHoseTo = diffNorm.magnitude;
                NormalHoseTo /= LengthHoseTo;
                // Example: 8.25 from the end of the around-drum segment to the intake gives (8.25
                // − 0.25) × 0.5 = 4.
                LengthHoseTo = (LengthHoseTo - CurvedHoseLength) * 0.5f;
            }
        }
        else
        {   // last segment leaves the intake sideways from the receiver
            Vector3 locIntake = fuelReceiver.Intake.localPosition;
            float x0 = locIntake.x;
            float sgn = Mathf.Sign(x0);
            NormalHoseTo = Useful.GetPlanarVector(sgn * receiverT.right);
            // Example: intake at local x −1.2 points the segment along −right with length 1.2 ×
            // 1.5 − 0.25 = 1.55.
            LengthHoseTo = sgn * x0 * 1.5f - CurvedHoseLength;
            if (len == 0.0f)
            {
                // With the intake ahead, the first segment runs from the hose start to where the
                // sideways segment begins, at half the remaining length less the curve.
                Vector3 pt1 = posN - NormalHoseTo * (LengthHoseTo + CurvedHoseLength);
                NormalHoseFrom = pt1 - pos0;
                LengthHoseFrom = NormalHoseFrom.magnitude;
                NormalHoseFrom /= LengthHoseFrom;
                LengthHoseFrom = (LengthHoseFrom - CurvedHoseLength) * 0.5f;
            }
        }
        return true;
    }

    public override bool IsCloseEnough(float distSq)
    {
        return (distSq <= MaxRangeSq);
    }

    /// <summary>
    /// Receives progress from 0 to 1 when deploying and from 1 back to 0 when retracting; this base
    /// version does nothing.
    /// </summary>
    public virtual void AnimateDeployHose(float f) // e.g. hose drum spin
    {
    }
}
