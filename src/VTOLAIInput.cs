using UnityEngine;

public class VTOLAIInput : AircraftAIInput
{
    [Space(5)]
    public float HoverMaxSpeed = 15f;           // m/s, horizontal speed toward the held position
    public float HoverPosGain = 0.3f;           // 1/s, horizontal speed wanted per metre off the position
    public float HoverMaxTiltAngle = 12f;       // degrees of pitch/roll used to move while hovering
    public float HoverTiltPerSpeed = 0.05f;     // radians of tilt per m/s of horizontal speed error
    public float HoverMaxVSpeed = 5f;           // m/s, vertical speed toward the AP altitude
    public float HoverHeightGain = 0.4f;        // 1/s, vertical speed wanted per metre off the altitude

    private VTOLPhysics vtolPhys;
    private bool hover;
    private Vector3 hoverPosWC;                 // held position, in world container space
    private float hoverThrottle;

    public bool IsInHoverFlightMode
    {
        get { return hover; }
        set
        {
            if (value == hover)
                return;
            hover = value;

            if (hover)
            {
                // Holds the place where hovering starts; the thrust turns fully upward.
                hoverPosWC = Useful.UseWorldContainer.ConvertToWorldCont(transform.position);
                hoverThrottle = aircraftPhys.Throttle;
                vtolPhys.ReceiveThrustAngleInput(new Vector2(0f, -1f));
            }
            else
            {
                // Back to forward thrust for path following.
                vtolPhys.ReceiveThrustAngleInput(Vector2.zero);
            }
        }
    }

    public override bool Active
    {
        get { return base.Active; }
        set
        {
            base.Active = value;
            if (!value)
                hover = false;
        }
    }

    public override void ExplicitInit()
    {
        if (initialized) return;

        base.ExplicitInit();
        vtolPhys = aircraftPhys as VTOLPhysics;
    }

    // Changing the speed or taking a route, loiter or landing path ends hovering; altitude and
    // heading changes keep it.
    public override void RefreshPathSpeed()
    {
        IsInHoverFlightMode = false;
        base.RefreshPathSpeed();
    }
    public override void SetCheckpointPath(Checkpoint cp)
    {
        IsInHoverFlightMode = false;
        base.SetCheckpointPath(cp);
    }
    public override void SetNearestLandingPath()
    {
        IsInHoverFlightMode = false;
        base.SetNearestLandingPath();
    }
    public override void SetLoiterPath(bool newLoiterPoint)
    {
        IsInHoverFlightMode = false;
        base.SetLoiterPath(newLoiterPoint);
    }

    protected override void ExecutePathFollowing(float dt)
    {
        if (hover)
            ExecuteHover(dt);
        else
            base.ExecutePathFollowing(dt);
    }

    protected override void ExecuteInertialMovement(float dt)
    {
        if (hover)
            ExecuteHover(dt);
        else
            base.ExecuteInertialMovement(dt);
    }

    private void ExecuteHover(float dt)
    {
        // Height: vertical speed wanted from the altitude error, throttle from a PI on the vertical speed.
        float vSpeedWanted = Mathf.Clamp((APAltitude - aircraftPhys.Altitude) * HoverHeightGain, -HoverMaxVSpeed, HoverMaxVSpeed);
        float vSpeedErr = vSpeedWanted - aircraftPhys.Velocity.y;
        hoverThrottle = Mathf.Clamp01(hoverThrottle + vSpeedErr * 0.1f * dt);
        float throttle = Mathf.Clamp01(hoverThrottle + vSpeedErr * 0.15f);

        // Position: horizontal speed wanted toward the held point; pitching the nose down (+) or
        // rolling right (+) tilts the thrust that way.
        Vector3 toPoint = Useful.GetPlanarVector(Useful.UseWorldContainer.ConvertToWorldSpace(hoverPosWC) - transform.position);
        Vector3 veloWanted = toPoint * HoverPosGain;
        if (veloWanted.magnitude > HoverMaxSpeed)
            veloWanted = veloWanted.normalized * HoverMaxSpeed;
        Vector3 veloErr = veloWanted - Useful.GetPlanarVector(aircraftPhys.Velocity);
        float maxTilt = HoverMaxTiltAngle * Mathf.Deg2Rad;
        float pitch = Mathf.Clamp(Vector3.Dot(veloErr, aircraftPhys.FlatForward) * HoverTiltPerSpeed, -maxTilt, maxTilt);
        float roll = Mathf.Clamp(Vector3.Dot(veloErr, aircraftPhys.FlatRight) * HoverTiltPerSpeed, -maxTilt, maxTilt);

        // Heading: yaw toward the AP heading, full input from 30 degrees off.
        float yaw = Mathf.Clamp(Mathf.DeltaAngle(aircraftPhys.Heading, APHeading) / 30f, -1f, 1f);

        aircraftPhys.Move(dt, roll, pitch, yaw, throttle, isGrounded ? 1f : 0f, true, 1, 2);
    }
}
