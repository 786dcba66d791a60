/*
 * A vehicle carried as cargo. Its drop-out slides the vehicle on its proxy through
 * ChangePosOnProxy instead of moving this transform, and it leaves the bay release to FixedUpdate.
 * While the vehicle is immobilised it stays registered with its bay; once it is dropped out, it is
 * removed, freed and pushed with the bay's drop-out velocity and spin. Bay destruction leaves it
 * in place.
 */
using UnityEngine;

public class CargoItemVehicle : CargoItem
{
    [Space(5)]
    public VehiclePhysics Vehicle;
    [Space(5)]
    public Parachute Parachute;

    public override bool IsFullyDestroyed
    {
        get { return Vehicle.IsFullyDestroyed; }
    }

    protected void FixedUpdate()
    {
        if (Parachute != null && CanBeAirdropped)
        {
            Parachute.UpdateState(Time.fixedDeltaTime, 0f, 0f, 0f);
        }

        // Bay membership follows the vehicle's immobilised state: if the vehicle is immobilised it
        // is re-added to its bay, and if not it is removed.
        if (Vehicle.Mobility == PhysSystem.MobilityState.Immobilized)
        {
            if (InsideCargoBay == null && Vehicle.InsideCargoBay != null)
            {
                Vehicle.InsideCargoBay.AddCargoItem(this);
            }
            // Set by UpdateDropOut; it is cleared here, so the release, the push and the parachute
            // deployment happen once.
            if (droppedOut)
            {
                CargoBay cb = InsideCargoBay;
                cb.RemoveCargoItem(this);
                Vehicle.EndImmobilized(false);
                Vehicle.OwnRigid.AddForce(cb.DropOutFullVelocity, ForceMode.VelocityChange);
                Vehicle.OwnRigid.AddTorque(-cb.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);

                droppedOut = false;
                if (Parachute != null && CanBeAirdropped)
                {
                    Parachute.Deploy();
                }
            }
        }
        else if (InsideCargoBay != null)
        {
            InsideCargoBay.RemoveCargoItem(this);
        }
    }

    public override void StartDropOut(float delay)
    {
        base.StartDropOut(delay);
        // The immobilised collider is removed before the slide starts.
        Vehicle.RemoveImmobilizedCollider();
    }

    public override bool UpdateDropOut(float dt, Vector3 dirNormal)
    {
        transferDir.y -= dt;
        if (transferDir.y > 0.0f)
        {
            return false;
        }
        float distDelta = dt * CargoItem.SpeedDropOut;

        CrtLongitude -= distDelta;
        float fullDist = transferDir.z;
        if (fullDist > distDelta)
        {
            transferDir.z = fullDist - distDelta;
            Vehicle.ChangePosOnProxy(-distDelta, 0f, 0f);
        }
        else
        {
            float addDist;
            if (fullDist > 0.0f)
            {
                transferDir.z = -1.0f;
                addDist = distDelta - fullDist;
                transferDir.x = addDist;
            }
            else
            {
                addDist = distDelta;
                transferDir.x += addDist;
            }
            float angDelta = TiltingAngDropOut * addDist / HalfLength;

            // Example: TiltingAngDropOut 40, HalfLength 2, addDist and x both 0.14 give angDelta
            // 2.8 and angDeg (0.392 + 5.6) / 2 ≈ 3.0.
            float angDeg = (transferDir.x * angDelta + addDist * TiltingAngDropOut) * 0.5f;
            Vehicle.ChangePosOnProxy(-distDelta, -angDeg * Mathf.Deg2Rad, angDelta);

            if (transferDir.x > HalfLength)
            {
                transferDir.z = 0f;

                // Unlike the base class, nothing leaves the bay here; the next FixedUpdate removes
                // the item and releases the vehicle.
                DroppedOut = true;
                SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);

                return true;
            }
        }
        return false;
    }

    public override void NotifiedCargoBayMostlyDestroyed(CargoBay cargoBay)
    {
        // do nothing, vehicle remains grounded
    }
}
