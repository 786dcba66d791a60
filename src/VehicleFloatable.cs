/*
 * Each physics step, after the base floating update, this copies the in-water flag to the vehicle
 * and marks a running engine defective once the object sinks deeper than DepthStopEngine below the
 * water surface.
 */
using UnityEngine;

public class VehicleFloatable : MechanicalFloatable
{
    protected VehiclePhysics vehicle;

    [Space(5)]
    public float DepthStopEngine = 1;

    protected override void Awake()
    {
        base.Awake();
        vehicle = GetComponent<VehiclePhysics>();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        InWaterFixedUpdate();
    }

    protected virtual void InWaterFixedUpdate()
    {
        bool inWater = InWater;
        // Writes only on change.
        if (vehicle.InWater != inWater) vehicle.InWater = inWater;

        if (inWater == false) return;

        // engine stopping (defective)
        if (transform.position.y < (crtWaterY - DepthStopEngine) && vehicle.CrtEngineState == VehiclePhysics.EngineState.ON)
        {
            // Nothing here restores the engine state afterwards.
            vehicle.CrtEngineState = VehiclePhysics.EngineState.DEFECTIVE;
        }
    }
}
