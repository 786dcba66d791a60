/*
 * Couples a tractor to a nearby trailer and uncouples it, acting as the tractor's half of the
 * link. ExecuteCoupling works as a toggle: with no trailer it searches the vehicles layer around
 * PivotCoupling and attaches to the first intact trailer whose pivot is within tolerance, and with
 * a trailer it detaches only where that trailer allows it. Attaching and detaching both go through
 * TrailerPhysics.AttachDetach, after which the tractor's rigidbody parameters are reset.
 */
using UnityEngine;

public class TrailerCoupling : MonoBehaviour, IDamageReceiver
{
    public Transform PivotCoupling;
    public VehiclePhysics Vehicle;

    public float SearchTrailerRad = 3f;
    /// <summary>
    /// Compared against a squared distance, so 0.010 allows the two pivots to be up to 0.1 units
    /// apart.
    /// </summary>
    public float ToleranceSquared = 0.010f;

    private TrailerPhysics trailer;

    public TrailerPhysics Trailer
    { get { return trailer; } }

    /// <summary>
    /// Returns 1 after coupling and 0 after uncoupling. It returns -1 when nothing changed, having
    /// shown a warning that explains why.
    /// </summary>
    public int ExecuteCoupling()
    {
        if (trailer == null)
        {
            bool found = false;
            Collider[] allTrailers = Physics.OverlapSphere(PivotCoupling.position, SearchTrailerRad, 1 << Useful.VehiclesLayer);

            for (int i = allTrailers.Length - 1; i >= 0; i--)
            {
                TrailerPhysics trPhys = allTrailers[i].GetComponentInParent<TrailerPhysics>();

                if (trPhys != null && !trPhys.IsMostlyDestroyed)
                {
                    // Set for any intact trailer in range, even one too far to couple, so the
                    // warning can tell "no trailer" apart from "not close enough".
                    found = true;

                    if ((PivotCoupling.position - trPhys.PivotCoupling.position).sqrMagnitude <= ToleranceSquared)
                    {
                        trailer = trPhys;
                        trailer.AttachDetach(this);
                        Vehicle.ResetRigidbodyParams();
                        return 1;
                    }
                }
            }

            if (!found)
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantCoupleNoTrailer);
            else
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantCoupleNotClose);
        }
        else if (trailer.CanBeLeftHere)
        {
            Detach();
            return 0;
        }
        else
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDecoupleHere);

        return -1;
    }

    /// <summary>
    /// Clears the link on both sides and does nothing when no trailer is attached, so repeated
    /// calls are harmless.
    /// </summary>
    public void Detach()
    {
        if (trailer != null)
        {
            trailer.AttachDetach(null);
            trailer = null;
            Vehicle.ResetRigidbodyParams();
        }
    }

    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        // Full or Back damage drops the trailer, while other damage types leave the link in place.
        if (dmgData.DamageType == Damageable.DamageType.Full || dmgData.DamageType == Damageable.DamageType.Back)
            Detach();
    }
}
