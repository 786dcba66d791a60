// Tests of the flying, driving, VTOL and fuel jobs: the game's own scripts on the code-built prefabs, stepped by EngineLoop frames.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FlightJobsTests : EngineTest, System.IDisposable
{
    const float Dt = 0.02f; // one frame, one fixed step

    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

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

    void System.IDisposable.Dispose()
    {
        errors.Dispose();
        Dispose();
    }

    // ---------- the scene around the tests ----------

    // A 3 km concrete strip on the runway layer, its top at y = 0.
    static GameObject Runway()
    {
        GameObject go = new GameObject("Runway");
        go.layer = LayerMask.NameToLayer(Useful.RunwayLayerName);
        go.transform.position = new Vector3(0f, -0.5f, 0f);
        go.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 3000f);
        return go;
    }

    // An instance made as Mission makes one from its (inactive) prefab: copied, placed, initialized while
    // still inactive, registered as the player's, switched on.
    static GameObject SpawnPlayer(ServicesWorld world, GameObject prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(prefab);
        go.transform.position = position;
        Prefabs.Init(go);
        world.SetPlayer(go);
        go.SetActive(true);
        return go;
    }

    // ---------- issue 15: flying, driving, checkpoints ----------

    // Counts the collisions of the collider on its object (the aircraft's fuselage parts).
    sealed class ContactCounter : MonoBehaviour
    {
        public int Count;
        void OnCollisionEnter(Collision c) { Count++; }
        void OnCollisionStay(Collision c) { Count++; }
    }

    [Fact]
    public void AircraftAtFullThrottleRotatesPastTakeOffSpeedLeavesTheRunwayOnItsWheelsAndClimbs()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildAircraft("Trainer"), new Vector3(0f, 1.325f, -1200f));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        AircraftUserInput input = go.GetComponent<AircraftUserInput>();
        ContactCounter fuselage = go.transform.Find("Colliders/Fuselage").gameObject.AddComponent<ContactCounter>();
        ContactCounter tailCone = go.transform.Find("Colliders/TailCone").gameObject.AddComponent<ContactCounter>();

        EngineLoop.Frames(50, Dt);
        Assert.True(phys.IsGrounded);
        Assert.True(phys.Velo < 0.1f, "parked aircraft creeps at " + phys.Velo);
        float restY = go.transform.position.y;

        // Full throttle; past take-off speed the pilot pulls back to 0.15 rad nose up and holds it (the
        // flight path follows an axis 3 deg below the nose). PitchAngle is positive nose down.
        input.State = ControlStatus.Active;
        Input.SetAxis("Throttle", 1f);
        float rotateAt = -1f, liftOffAt = -1f, liftOffSpeed = 0f, liftOffZ = 0f, maxNoseUp = 0f;
        float t = 0f;
        for (; t < 40f && (rotateAt < 0f || t < rotateAt + 12f); t += Dt)
        {
            if (rotateAt < 0f && phys.ForwardSpeed > phys.TakeOffSpeed)
            {
                rotateAt = t;
            }
            Input.SetAxis("Pitch", rotateAt < 0f ? 0f : Mathf.Clamp(3f * (0.15f + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            maxNoseUp = Mathf.Max(maxNoseUp, -phys.PitchAngle);
            if (liftOffAt < 0f && phys.IsAirborne)
            {
                liftOffAt = t;
                liftOffSpeed = phys.ForwardSpeed;
                liftOffZ = go.transform.position.z + 1200f;
            }
        }
        float climbed = go.transform.position.y - restY;
        output.WriteLine("rotated at {0:F1} s, airborne at {1:F1} s at {2:F1} m/s after {3:F0} m (take-off speed {4:F1} m/s), nose up at most {5:F3} rad",
            rotateAt, liftOffAt, liftOffSpeed, liftOffZ, phys.TakeOffSpeed, maxNoseUp);
        output.WriteLine("12 s after rotating: {0:F1} m up, climbing {1:F1} m/s at {2:F1} m/s; fuselage contacts {3}",
            climbed, phys.Velocity.y, phys.ForwardSpeed, fuselage.Count + tailCone.Count);

        Assert.True(rotateAt > 0f && liftOffAt > rotateAt, "never left the ground");
        Assert.True(liftOffSpeed >= phys.TakeOffSpeed);
        Assert.True(liftOffZ < 1500f, "ran off the runway");
        Assert.Equal(0, fuselage.Count + tailCone.Count);
        Assert.True(climbed > 25f && phys.Velocity.y > 2f, "climbed only " + climbed + " m");

        // Nose 3 deg up (AngleOfAttackInFlight): level flight.
        float levelY = 0f;
        for (int i = 0; i < 300; i++)
        {
            Input.SetAxis("Pitch", Mathf.Clamp(3f * (0.0524f + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);
            if (i == 100)
            {
                levelY = go.transform.position.y;
            }
        }
        output.WriteLine("nose 3 deg up: {0:F2} m in 4 s, {1:F1} m/s", go.transform.position.y - levelY, phys.ForwardSpeed);
        Assert.InRange(go.transform.position.y - levelY, -2f, 2f);
        AssertNoErrors();
    }

    // A normal checkpoint of four 6 x 6 m sectors (12 m across), facing +Z.
    static CheckpointNormal BuildCheckpoint(Vector3 position)
    {
        GameObject go = new GameObject("Cp01");
        go.SetActive(false);
        go.transform.position = position;
        CheckpointNormal cp = go.AddComponent<CheckpointNormal>();
        cp.Pieces = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject piece = new GameObject("Sector" + i);
            piece.transform.parent = go.transform;
            Mesh mesh = new Mesh();
            mesh.vertices = new Vector3[] { new Vector3(0f, 0f, -0.3f), new Vector3(6f, 6f, 0.3f) };
            piece.AddComponent<MeshFilter>().sharedMesh = mesh;
            piece.AddComponent<MeshRenderer>();
            cp.Pieces[i] = piece.transform;
        }
        go.SetActive(true);
        return cp;
    }

    [Fact]
    public void CheckpointFlownThroughIsCollected()
    {
        ServicesWorld world = new ServicesWorld();
        GameObject go = Prefabs.BuildAircraft("Trainer");
        Prefabs.Init(go);
        // As a mission's SetInFlight parameter places it: 300 m up, heading north at 180 km/h.
        go.GetComponent<AircraftPhysics>().SetInFlight(new Vector3(0f, 300f, -150f), Vector3.zero, 180f);
        world.SetPlayer(go);
        go.SetActive(true);
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        CheckpointNormal cp = BuildCheckpoint(new Vector3(0f, 300f, 0f));
        PhysSystem[] controllables = { phys };
        int mask = 1 << go.layer;

        Checkpoint.Collected status = Checkpoint.Collected.TBD;
        float zAtCollect = float.NaN;
        for (int i = 0; i < 300 && status == Checkpoint.Collected.TBD; i++)
        {
            EngineLoop.Frame(Dt);
            status = cp.CheckCollected(controllables, mask);
            zAtCollect = go.transform.position.z;
        }
        output.WriteLine("{0} at z {1:F1} (checkpoint at 0), height {2:F1}, speed {3:F1} m/s", status, zAtCollect,
            go.transform.position.y, phys.ForwardSpeed);
        Assert.Equal(Checkpoint.Collected.Yes, status);
        Assert.InRange(zAtCollect, -12f, 12f);

        // One that the aircraft passes 40 m aside is missed once it is behind.
        CheckpointNormal aside = BuildCheckpoint(go.transform.position + new Vector3(40f, 0f, 100f));
        Checkpoint.Collected asideStatus = Checkpoint.Collected.TBD;
        for (int i = 0; i < 300 && asideStatus == Checkpoint.Collected.TBD; i++)
        {
            EngineLoop.Frame(Dt);
            asideStatus = aside.CheckCollected(controllables, mask);
        }
        Assert.Equal(Checkpoint.Collected.No, asideStatus);
        AssertNoErrors();
    }

    // ---------- issue 6: the player's input ----------

    [Fact]
    public void ActiveUserInputReachesMoveEachFixedStepAndTrainingLimitsCutAxes()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildAircraft("Trainer"), new Vector3(0f, 1.325f, -1200f));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        AircraftUserInput input = go.GetComponent<AircraftUserInput>();
        EngineLoop.Frames(10, Dt);
        Assert.Equal(0f, phys.Throttle);

        input.State = ControlStatus.Active;
        Input.SetAxis("Roll", 0.5f);
        Input.SetAxis("Pitch", 0.4f);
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

    // ---------- issue 9: VTOL ----------

    [Fact]
    public void ThrustAngleInputTurnsTiltWingThrustFromForwardToUp()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildTiltWing("TiltWing"), new Vector3(0f, 1.325f, -1200f));
        TiltWingPhysics phys = go.GetComponent<TiltWingPhysics>();
        AircraftUserInput input = go.GetComponent<AircraftUserInput>();
        EngineLoop.Frames(25, Dt);

        // Full power against the wheel brakes: the thrust pushes forward.
        input.State = ControlStatus.Active;
        input.FullStop(true);
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(150, Dt);
        Vector3 thrustFwd = phys.DebugForces;
        output.WriteLine("forward: thrust acc {0}, angle {1}", thrustFwd, phys.NormalizedCrtThrustAng);
        Assert.Equal(0f, phys.NormalizedCrtThrustAng);
        Assert.True(thrustFwd.z > 3.5f && Mathf.Abs(thrustFwd.y) < 0.5f);

        // Throttle back to idle, then the thrust-angle joystick pushed fully down asks for the VTOL angle.
        Input.SetAxis("Throttle", -1f);
        EngineLoop.Frames(150, Dt);
        phys.ReceiveThrustAngleInput(new Vector2(0f, -1f));
        Assert.Equal(1f, phys.NormalizedTgtThrustAng);
        float prev = 0f;
        int stepsToFull = 0;
        while (phys.NormalizedCrtThrustAng < 1f && stepsToFull < 1000)
        {
            EngineLoop.Frame(Dt);
            Assert.True(phys.NormalizedCrtThrustAng > prev, "thrust angle stuck at " + prev);
            prev = phys.NormalizedCrtThrustAng;
            stepsToFull++;
        }
        output.WriteLine("VTOL angle after {0} fixed steps", stepsToFull);
        // 90 deg at 20 deg/s: 225 steps of 0.02 s.
        int expectedSteps = Mathf.RoundToInt(Mathf.Abs(phys.VTOLThrustAngle) / (phys.ThrustAngleSpeed * Dt));
        Assert.InRange(stepsToFull, expectedSteps, expectedSteps + 1);

        // Brakes off, full power again: the thrust now points up, leaning forward only by the wings'
        // in-flight angle of attack, and lifts it off.
        input.FullStop(false);
        Vector3 held = go.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(150, Dt);
        Vector3 thrustUp = phys.DebugForces;
        output.WriteLine("thrust acc {0}", thrustUp);
        Assert.True(thrustUp.y > Physics.gravity.magnitude && Vector3.Angle(Vector3.up, thrustUp) < 8f, "thrust not upward: " + thrustUp);
        // Off the ground and climbing far below the speed its wings would need.
        EngineLoop.Frames(100, Dt);
        Vector3 rise = go.transform.position - held;
        output.WriteLine("5 s later: rose {0:F1} m, moved {1:F1} m ahead, climbing {2:F1} m/s at {3:F1} m/s forward (stall {4:F1})",
            rise.y, rise.z, phys.Velocity.y, phys.ForwardSpeed, phys.StallSpeed);
        Assert.False(phys.IsGrounded);
        Assert.True(rise.y > 2f && phys.Velocity.y > 1f);
        Assert.True(phys.ForwardSpeed < 0.5f * phys.StallSpeed);
        AssertNoErrors();
    }

    // ---------- issue 10: fuel ----------

    [Fact]
    public void FuelFallsWhileTheEngineRunsAndStopsWhenItIsShutDown()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildAircraft("Trainer"), new Vector3(0f, 1.325f, -1200f));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        EngineLoop.Frame(Dt);
        Assert.True(phys.Engines[0].RPM >= phys.EngineIdleRPM, "engine not running");
        float full = fuel.CrtQuantity;
        Assert.True(full > fuel.Capacity - 0.001f);

        // 20 s at idle.
        EngineLoop.Frames(1000, Dt);
        float burnt = full - fuel.CrtQuantity;
        output.WriteLine("idle 20 s: {0:F4} l burnt", burnt);
        Assert.Equal(20f * fuel.ConsumptionRateMin, burnt, 2);

        // Engine shut down: the tank stays as it is.
        phys.ToggleEngineState(0, false);
        EngineLoop.Frame(Dt);
        float left = fuel.CrtQuantity;
        EngineLoop.Frames(500, Dt);
        Assert.Equal(left, fuel.CrtQuantity);
        AssertNoErrors();
    }

    // A ground fuel station (a fuel truck without its own tank): hose drum, hose and nozzle.
    static FuelStation BuildFuelStation(ServicesWorld world, Vector3 position)
    {
        GameObject go = new GameObject("FuelTruck");
        go.SetActive(false);
        go.transform.position = position;
        FuelStation station = go.AddComponent<FuelStation>();
        station.TransferRate = 10f;
        station.MaxRangeTransfer = 30f;
        station.DistHoseAround = 1.5f;
        station.HoseDrum = new GameObject("HoseDrum").transform;
        station.HoseDrum.parent = go.transform;
        station.HoseDrum.localPosition = new Vector3(0f, 1f, 0f);
        station.HoseFromDrum = new GameObject("HoseFromDrum");
        station.HoseFromDrum.transform.parent = station.HoseDrum;
        station.HoseFromDrum.transform.localPosition = Vector3.zero;
        Transform hoseStart = new GameObject("HoseStart").transform;
        hoseStart.parent = station.HoseFromDrum.transform;
        hoseStart.localPosition = Vector3.zero;
        station.FuelNozzle = new GameObject("Nozzle").transform;
        station.FuelNozzle.parent = station.HoseDrum;
        station.FuelNozzle.localPosition = new Vector3(0.3f, 0f, 0f);
        world.AddMissionObject(go);
        Prefabs.Init(go);
        go.SetActive(true);
        return station;
    }

    [Fact]
    public void RefuelFromFuelStationFillsTheTankThroughConnectedAndTransferringBackToNone()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = Prefabs.BuildAircraft("Trainer");
        go.transform.position = new Vector3(0f, 1.325f, 0f);
        Prefabs.Init(go);
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        fuel.CrtQuantityNormalized = 0.25f; // a mission's FuelQuantity parameter
        world.SetPlayer(go);
        go.SetActive(true);
        AircraftUserInput input = go.GetComponent<AircraftUserInput>();
        FuelStation station = BuildFuelStation(world, new Vector3(-8f, 0f, 0.3f));
        EngineLoop.Frames(25, Dt);
        Assert.False(fuel.IsOccupied);

        fuel.RequestRefuelFromNearest();
        Assert.True(fuel.IsOccupied, "no station took the request");
        Assert.True((input.Limited & LimitedControl.ForceStopByFuelReceive) != 0);

        List<FuelSystem.RefuelState> states = new List<FuelSystem.RefuelState>();
        FuelSystem.RefuelState last = (FuelSystem.RefuelState)(-1);
        float secs = 0f;
        float before = fuel.CrtQuantity;
        float maxSeen = 0f;
        for (; secs < 120f; secs += Dt)
        {
            FuelSystem.RefuelState now = RefuelStateOf(fuel);
            if (now != last)
            {
                states.Add(now);
                last = now;
            }
            if (now == FuelSystem.RefuelState.None && states.Count > 1)
            {
                break;
            }
            EngineLoop.Frame(Dt);
            maxSeen = Mathf.Max(maxSeen, fuel.CrtQuantity);
        }
        output.WriteLine("{0} -> {1} l in {2:F1} s through {3}", before, fuel.CrtQuantity, secs, string.Join(", ", states));
        Assert.Equal(new[]
        {
            FuelSystem.RefuelState.GndConnected, FuelSystem.RefuelState.GndTransferring, FuelSystem.RefuelState.GndDisconnected,
            FuelSystem.RefuelState.None
        }, states);
        Assert.Equal(fuel.Capacity, fuel.CrtQuantity, 3);
        Assert.True(maxSeen <= fuel.Capacity);
        // 150 l at the receiver's 5 l/s, after the 0.5 s hook-up.
        Assert.InRange(secs, 30f, 32f);
        Assert.Equal(FuelSystem.RefuelState.None, station.RefuelStatus);
        Assert.Equal(LimitedControl.Unlimited, input.Limited & LimitedControl.ForceStop);
        Assert.Equal(RigidbodyConstraints.None, go.GetComponent<Rigidbody>().constraints);
        AssertNoErrors();
    }

    static FuelSystem.RefuelState RefuelStateOf(FuelSystem fuel)
    {
        return (FuelSystem.RefuelState)typeof(FuelSystem).GetField("refuelStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fuel);
    }

    // ---------- the rules these rest on ----------

    [Fact]
    public void EmptyTankStopsTheEngineNeverGoesNegativeAndBlocksRestartUntilRefuelled()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = Prefabs.BuildAircraft("Trainer");
        go.transform.position = new Vector3(0f, 1.325f, -1200f);
        Prefabs.Init(go);
        AircraftFuelSystem fuel = go.GetComponent<AircraftFuelSystem>();
        fuel.CrtQuantityNormalized = 0.0002f; // 0.04 l: 13 s at idle
        world.SetPlayer(go);
        go.SetActive(true);
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();

        EngineLoop.Frame(Dt);
        Assert.True(phys.Engines[0].RPM >= phys.EngineIdleRPM, "engine not running");
        float minSeen = float.MaxValue;
        int frames = 0;
        while (phys.Engines[0].RPM != 0f && frames < 3000)
        {
            EngineLoop.Frame(Dt);
            minSeen = Mathf.Min(minSeen, fuel.CrtQuantity);
            frames++;
        }
        output.WriteLine("engine stopped after {0:F1} s, fuel {1}, lowest {2}", frames * Dt, fuel.CrtQuantity, minSeen);
        Assert.Equal(0f, phys.Engines[0].RPM);
        Assert.Equal(0f, fuel.CrtQuantity);
        Assert.True(minSeen >= 0f);
        Assert.False(phys.ToggleEngineState(0, false), "started with an empty tank");

        fuel.ModifyFuelQuantity(50f);
        EngineLoop.Frame(Dt);
        Assert.True(phys.ToggleEngineState(0, false), "refuelled engine refused to start");
        EngineLoop.Frames(200, Dt);
        Assert.Equal(1f, phys.EnginesActiveRatio);
        AssertNoErrors();
    }

    [Fact]
    public void ForceStopHoldsTheAircraftAgainstFullThrottleUntilLifted()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildAircraft("Trainer"), new Vector3(0f, 1.325f, -1200f));
        AircraftPhysics phys = go.GetComponent<AircraftPhysics>();
        AircraftUserInput input = go.GetComponent<AircraftUserInput>();
        EngineLoop.Frames(25, Dt);

        input.State = ControlStatus.Active;
        input.FullStop(true);
        Input.SetAxis("Throttle", 1f);
        // The first seconds the gear settles under the push; then it must not creep.
        EngineLoop.Frames(250, Dt);
        Vector3 start = go.transform.position;
        EngineLoop.Frames(250, Dt);
        float crept = (go.transform.position - start).magnitude;
        output.WriteLine("held 5 more s at throttle {0:F2}: crept {1:F3} m, speed {2:F3} m/s", phys.Throttle, crept, phys.Velo);
        Assert.Equal(1f, phys.Throttle);
        Assert.True(crept < 0.05f, "brakes gave way: " + crept + " m");

        input.FullStop(false);
        EngineLoop.Frames(250, Dt);
        float rolled = (go.transform.position - start).magnitude;
        output.WriteLine("released 5 s: rolled {0:F1} m", rolled);
        Assert.True(rolled > 20f, "brakes still on after release: " + rolled + " m");
        AssertNoErrors();
    }
}
