/*
 * Base for a fuel source whose transfer runs every frame through ExecuteFuelTransfer, with
 * subclasses moving fuel through UpdateFuelFlowTransfer. A null FuelSystem acts as an unlimited
 * source: 1000000 can be transferred, and it always has enough fuel and is always slow enough.
 */
using UnityEngine;

public abstract class FuelSupplier : ExplicitInitBehaviour
{
    [Space(5f)]
    public FuelSystem FuelSystem;

    [Space(5f)]
    public float TransferRate;

    protected FuelSystem.RefuelState refuelStatus;

    public float CrtFuelQtyCanTransfer
    {
        get
        {
            return (this.FuelSystem == null) ? 1000000f : this.FuelSystem.CrtQuantityMinusFiveMinReserve;
        }
    }

    public bool IsOccupied
    {
        get
        {
            // Relies on enum order: any state after GndConnected counts as occupied.
            return this.refuelStatus > FuelSystem.RefuelState.GndConnected;
        }
    }

    public bool IsStoppingFuelTransfer
    {
        get
        {
            return this.refuelStatus == FuelSystem.RefuelState.GndDisconnected;
        }
    }

    public bool HasEnoughFuel
    {
        get
        {
            return this.FuelSystem == null || this.FuelSystem.HasTenMinReserveFuel;
        }
    }

    public bool IsSlowEnoughForFuelOperation
    {
        get
        {
            return this.FuelSystem == null || this.FuelSystem.IsSlowEnoughForFuelOperation;
        }
    }

    public virtual bool IsAbleToTransferFuel
    {
        get
        {
            return true;
        }
    }

    public virtual Vector3 Position
    {
        get
        {
            return base.transform.position;
        }
    }

    public FuelSystem.RefuelState RefuelStatus
    {
        get
        {
            return this.refuelStatus;
        }
    }

    private void Update()
    {
        this.ExecuteFuelTransfer();
    }

    public override void ExplicitInit()
    {
        this.initialized = true;
    }

    public virtual bool PrepTransferFuelTo(FuelSystem fuelReceiver)
    {
        return true;
    }

    public abstract void ExecuteFuelTransfer();

    public abstract void StopFuelTransfer(bool immediate = false);

    /// <summary>
    /// Moves min(TransferRate, receiverFuelRate) * dt, capped first by what the supplier may give
    /// (result -2) and then by the receiver's free space (result -1, which overrides -2); otherwise
    /// it returns 1. Rates 10 and 8 with dt 0.5 ask for 4, and a supplier limit of 3 with receiver
    /// space 2 leaves 2 with result -1.
    /// </summary>
    protected int UpdateFuelFlowTransfer(float dt, FuelSystem fuelReceiver, float receiverFuelRate)
    {
        int result = 1;
        float crtFuelQtyCanTransfer = this.CrtFuelQtyCanTransfer;
        float receiverSpace = fuelReceiver.Capacity - fuelReceiver.CrtQuantity;
        float transferQty = Mathf.Min(this.TransferRate, receiverFuelRate) * dt;
        if (transferQty > crtFuelQtyCanTransfer)
        {
            transferQty = crtFuelQtyCanTransfer;
            result = -2;
        }
        if (transferQty > receiverSpace)
        {
            transferQty = receiverSpace;
            result = -1;
        }
        // Nothing moves when the amount is zero or negative, as with a full receiver; the supplier
        // is debited only when it has a FuelSystem.
        if (transferQty > 0f)
        {
            if (this.FuelSystem != null)
            {
                this.FuelSystem.ModifyFuelQuantity(-transferQty);
            }
            fuelReceiver.ModifyFuelQuantity(transferQty);
        }
        return result;
    }

    public abstract void PrepTransferFuelToNearest();

    public virtual bool IsCloseEnough(float distSq)
    {
        return true;
    }
}
