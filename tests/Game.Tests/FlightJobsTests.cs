// Tests of the flying, driving and input jobs: the game's own scripts on the code-built prefabs, stepped by EngineLoop frames.
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FlightJobsTests : EngineTest
{
    const float Dt = 0.02f; // one frame, one fixed step

    readonly ITestOutputHelper output;

    public FlightJobsTests(ITestOutputHelper output)
    {
        this.output = output;
        Useful.UseTouchControls = false;
        Useful.PitchInvert = false;
    }

    // Scripts' exceptions are logged by the engine loop, not thrown: none may have happened.
    void AssertNoErrors()
    {
        errors.AssertNone();
    }

    // ---------- issue 15: flying, driving, checkpoints ----------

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
        output.WriteLine("rotated at {0:F1} s, airborne at {1:F1} s at {2:F1} m/s at {3:F0} m from the runway's middle (take-off speed {4:F1} m/s), nose up at most {5:F3} rad",
            rotateAt, liftOffAt, liftOffSpeed, liftOffZ, phys.TakeOffSpeed, maxNoseUp);
        output.WriteLine("12 s after rotating: {0:F1} m up, climbing {1:F1} m/s at {2:F1} m/s", climbed, phys.Velocity.y, phys.ForwardSpeed);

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
        output.WriteLine("nose 3 deg up: {0:F2} m in 4 s, {1:F1} m/s", go.position.y - runway.position.y - levelY, phys.ForwardSpeed);
        Assert.InRange(go.position.y - runway.position.y - levelY, -2f, 2f);
        AssertNoErrors();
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
        output.WriteLine("reached {0}, missed {1}, at {2:F1} m from the gate, {3:F1} m up", mng.NumCheckpointsReached, mng.NumCheckpointsMissed, zAtCollect, phys.GroundDist);
        Assert.Equal(1, mng.NumCheckpointsReached);
        Assert.InRange(zAtCollect, -12f, 12f);

        Checkpoint second = mng.CrtMission.FirstCrtCheckpoint;
        Assert.NotSame(first, second);
        for (int i = 0; i < 1000 && mng.NumCheckpointsReached + mng.NumCheckpointsMissed == 1; i++)
        {
            Steer(phys, second.Position + new Vector3(60f, 0f, 0f));
            EngineLoop.Frame(Dt);
        }
        output.WriteLine("{0:F1} m aside, {1:F1} m past", phys.transform.position.x - second.Position.x, phys.transform.position.z - second.Position.z);
        Assert.Equal(1, mng.NumCheckpointsMissed);
        Assert.Equal(1, mng.NumCheckpointsReached);
        Assert.Contains("MISSED", ScreenPrinter.Print(ui));
        AssertNoErrors();
    }

    // ---------- issue 6: the player's input ----------

    // T-01's trainer, the player's (the mission makes its input active): the stick, pedals and throttle.
    [Fact]
    public void ActiveUserInputReachesMoveEachFixedStepAndTrainingLimitsCutAxes()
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
        output.WriteLine("{0} fixed steps, throttle {1:F3}, roll {2}, pitch {3}, yaw {4}", steps, phys.Throttle, phys.RollInputRaw,
            phys.PitchInputRaw, phys.YawInputRaw);
        Assert.Equal(25, steps);
        Assert.Equal(steps * phys.ThrottleChangeRate * Time.fixedDeltaTime, phys.Throttle, 4);
        Assert.Equal(0.5f, phys.RollInputRaw, 4);
        Assert.Equal(-0.4f, phys.PitchInputRaw, 4); // pulling back (axis up) is nose up, negative
        Assert.Equal(-0.3f, phys.YawInputRaw, 4);
        Assert.Equal(1f, phys.ThrottleInput);

        // The basic training's "yaw only" stage: roll and pitch held level, yaw and throttle still through.
        input.Limited = LimitedControl.RollPitch;
        EngineLoop.Frames(5, Dt);
        output.WriteLine("RollPitch: roll {0}, pitch {1}, yaw {2}", phys.RollInputRaw, phys.PitchInputRaw, phys.YawInputRaw);
        Assert.True(Mathf.Abs(phys.RollInputRaw) < 0.05f && Mathf.Abs(phys.PitchInputRaw) < 0.05f);
        Assert.Equal(-0.3f, phys.YawInputRaw, 4);
        Assert.Equal(1f, phys.ThrottleInput);

        // The "pitch" stage: everything but yaw.
        input.Limited = LimitedControl.NoYaw;
        EngineLoop.Frames(5, Dt);
        Assert.Equal(0.5f, phys.RollInputRaw, 4);
        Assert.Equal(-0.4f, phys.PitchInputRaw, 4);
        Assert.Equal(0f, phys.YawInputRaw);
        AssertNoErrors();
    }

    // ---------- the rules these rest on ----------

    // T-01's trainer on the runway, held by its input's full stop.
    [Fact]
    public void ForceStopHoldsTheAircraftAgainstFullThrottleUntilLifted()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartT01(ui, out Transform runway);
        Transform go = phys.transform;
        AircraftUserInput input = phys.GetComponent<AircraftUserInput>();

        input.FullStop(true);
        Input.SetAxis("Throttle", 1f);
        // The first seconds the gear settles under the push; then it must not creep.
        EngineLoop.Frames(250, Dt);
        Vector3 start = go.position - runway.position;
        EngineLoop.Frames(250, Dt);
        float crept = (go.position - runway.position - start).magnitude;
        output.WriteLine("held 5 more s at throttle {0:F2}: crept {1:F3} m, speed {2:F3} m/s", phys.Throttle, crept, phys.Velo);
        Assert.Equal(1f, phys.Throttle);
        Assert.True(crept < 0.05f, "brakes gave way: " + crept + " m");

        input.FullStop(false);
        EngineLoop.Frames(250, Dt);
        float rolled = (go.position - runway.position - start).magnitude;
        output.WriteLine("released 5 s: rolled {0:F1} m", rolled);
        Assert.True(rolled > 20f, "brakes still on after release: " + rolled + " m");
        AssertNoErrors();
    }
}
