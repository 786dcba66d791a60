// Tests of the flying, driving and input jobs: the game's own scripts on the code-built prefabs, stepped by EngineLoop frames.
using UnityEngine;
using Xunit;

public class FlightJobsTests : EngineTest
{
    const float Dt = 0.02f; // one frame, one fixed step

    public FlightJobsTests()
    {
        Useful.UseTouchControls = false;
        Useful.PitchInvert = false;
    }

    // ---------- flying, driving, checkpoints ----------

    // T-01 from the missions list: the trainer lined up on the runway 500 m before its middle, engine
    // running, the player's. Heights and distances are taken from the runway (the origin floats).
    static AircraftPhysics StartT01(UIManager ui, out Transform runway)
    {
        TestGame.Tap(ui, "T-01");
        TestGame.Tap(ui, "StartButton");
        runway = GameObject.Find("Runway").transform;
        return (AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;
    }

    [Fact]
    public void AircraftAtFullThrottleRotatesPastTakeOffSpeedLeavesTheRunwayOnItsWheelsAndClimbs()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartT01(ui, out Transform runway);
        Transform go = phys.transform;

        EngineLoop.Frames(50, Dt);
        Assert.True(phys.IsGrounded);
        Assert.True(phys.Velo < 0.1f, "parked aircraft creeps at " + phys.Velo);
        float restY = go.position.y - runway.position.y;

        // Full throttle; past take-off speed the pilot pulls back to 0.15 rad nose up and holds it (the
        // flight path follows an axis 3 deg below the nose). PitchAngle is positive nose down.
        Input.SetAxis("Throttle", 1f);
        float rotateAt = -1f, liftOffAt = -1f, liftOffSpeed = 0f, liftOffZ = 0f, maxNoseUp = 0f;
        float t = 0f;
        for (; t < 40f && (rotateAt < 0f || t < rotateAt + 12f); t += Dt)
        {
            if (rotateAt < 0f && phys.ForwardSpeed > phys.TakeOffSpeed)
            {
                rotateAt = t;
            }
            TestGame.SetPitchAxis(rotateAt < 0f ? 0f : Mathf.Clamp(3f * (0.15f + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            maxNoseUp = Mathf.Max(maxNoseUp, -phys.PitchAngle);
            if (liftOffAt < 0f && phys.IsAirborne)
            {
                liftOffAt = t;
                liftOffSpeed = phys.ForwardSpeed;
                liftOffZ = go.position.z - runway.position.z;
            }
        }
        float climbed = go.position.y - runway.position.y - restY;

        Assert.True(rotateAt > 0f && liftOffAt > rotateAt, "never left the ground");
        Assert.True(liftOffSpeed >= phys.TakeOffSpeed);
        Assert.True(liftOffZ < 600f, "ran off the runway");
        Assert.True(climbed > 25f && phys.Velocity.y > 2f, "climbed only " + climbed + " m");
        Assert.False(phys.GetComponent<Damageable>().WreckTypes[0].IsAppliedAlready);

        // Nose 3 deg up (AngleOfAttackInFlight): level flight.
        float levelY = 0f;
        for (int i = 0; i < 300; i++)
        {
            TestGame.SetPitchAxis(Mathf.Clamp(3f * (0.0524f + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            if (i == 100)
            {
                levelY = go.position.y - runway.position.y;
            }
        }
        Assert.InRange(go.position.y - runway.position.y - levelY, -2f, 2f);
        errors.AssertNone();
    }

    // Banks (at most 0.6 rad) toward the target and pitches for its height (nose up at most 0.2 rad).
    static void Steer(AircraftPhysics phys, Vector3 target)
    {
        Vector3 local = phys.transform.InverseTransformPoint(target);
        float heading = Mathf.Atan2(local.x, local.z);
        float climb = Mathf.Atan2(target.y - phys.transform.position.y, new Vector2(local.x, local.z).magnitude);
        Input.SetAxis("Roll", Mathf.Clamp(2f * (Mathf.Clamp(heading * 2f, -0.6f, 0.6f) - phys.RollAngle), -1f, 1f));
        TestGame.SetPitchAxis(Mathf.Clamp(2f * (Mathf.Clamp(climb * 2f, -0.15f, 0.2f) + phys.PitchAngle), -1f, 1f));
    }

    // T-01's gates as its trainer takes off along the runway: the first, flown through, is collected
    // as the trainer passes it; the second, passed 40 m aside, is missed once it is behind.
    [Fact]
    public void CheckpointFlownThroughIsCollected()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartT01(ui, out Transform runway);
        MissionsManager mng = ui.MissionsMng;
        Checkpoint first = mng.CrtMission.FirstCrtCheckpoint;
        Input.SetAxis("Throttle", 1f);
        float zAtCollect = float.NaN;
        for (int i = 0; i < 3000 && mng.NumCheckpointsReached + mng.NumCheckpointsMissed == 0; i++)
        {
            TestGame.SetPitchAxis(phys.ForwardSpeed < phys.TakeOffSpeed ? 0f : Mathf.Clamp(3f * (0.1f + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            zAtCollect = phys.transform.position.z - first.Position.z;
        }
        Assert.Equal(1, mng.NumCheckpointsReached);
        Assert.InRange(zAtCollect, -12f, 12f);

        Checkpoint second = mng.CrtMission.FirstCrtCheckpoint;
        Assert.NotSame(first, second);
        for (int i = 0; i < 1000 && mng.NumCheckpointsReached + mng.NumCheckpointsMissed == 1; i++)
        {
            Steer(phys, second.Position + new Vector3(60f, 0f, 0f));
            EngineLoop.Frame(Dt);
        }
        Assert.Equal(1, mng.NumCheckpointsMissed);
        Assert.Equal(1, mng.NumCheckpointsReached);
        Assert.Contains("MISSED", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }

    // ---------- the player's input ----------

    // T-01's trainer, the player's (the mission makes its input active): the stick, pedals and throttle.
    [Fact]
    public void ActiveUserInputReachesMoveEachFixedStep()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartT01(ui, out Transform runway);
        AircraftUserInput input = phys.GetComponent<AircraftUserInput>();
        Assert.Equal(ControlStatus.Active, input.State);
        Assert.Equal(0f, phys.Throttle);

        Input.SetAxis("Roll", 0.5f);
        TestGame.SetPitchAxis(0.4f);
        Input.SetAxis("Yaw", -0.3f);
        Input.SetAxis("Throttle", 1f);

        // 30 frames of 1/60 s hold 25 fixed steps: the throttle climbs by ThrottleChangeRate per fixed step.
        double fixedBefore = Time.fixedTime;
        EngineLoop.Frames(30, 1f / 60f);
        int steps = Mathf.RoundToInt((float)((Time.fixedTime - fixedBefore) / Time.fixedDeltaTime));
        Assert.Equal(25, steps);
        Assert.Equal(steps * phys.ThrottleChangeRate * Time.fixedDeltaTime, phys.Throttle, 4);
        Assert.Equal(0.5f, phys.RollInputRaw, 4);
        Assert.Equal(-0.4f, phys.PitchInputRaw, 4); // pulling back (axis up) is nose up, negative
        Assert.Equal(-0.3f, phys.YawInputRaw, 4);
        Assert.Equal(1f, phys.ThrottleInput);
        errors.AssertNone();
    }
}
