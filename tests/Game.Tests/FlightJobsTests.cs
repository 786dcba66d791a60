// Tests of the flying, driving and input jobs: the game's own scripts on the code-built prefabs, stepped by EngineLoop frames.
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

    [Fact]
    public void VehicleDrivesForwardOnRunway()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildVehicle("Truck"), new Vector3(0f, 0.825f, -1200f));
        VehiclePhysics phys = go.GetComponent<VehiclePhysics>();
        VehicleUserInput input = go.GetComponent<VehicleUserInput>();

        // Without a driver it is braked to a standstill and immobile, engine off.
        EngineLoop.Frames(50, Dt);
        Assert.Equal(PhysSystem.MobilityState.Immobile, phys.Mobility);
        Assert.Equal(VehiclePhysics.EngineState.OFF, phys.CrtEngineState);
        Vector3 start = go.transform.position;

        input.State = ControlStatus.Active;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(500, Dt);

        Vector3 moved = go.transform.position - start;
        output.WriteLine("after 10 s: {0:F1} m ahead, {1:F2} m aside, height change {2:F2} m, speed {3:F1} m/s, engine {4}",
            moved.z, moved.x, moved.y, phys.ForwardSpeed, phys.CrtEngineState);
        Assert.Equal(VehiclePhysics.EngineState.ON, phys.CrtEngineState);
        Assert.True(moved.z > 50f, "drove only " + moved.z + " m");
        Assert.True(phys.ForwardSpeed > 8f);
        Assert.True(Mathf.Abs(moved.x) < 1f && Mathf.Abs(moved.y) < 0.2f, "left its line: " + moved);
        Assert.True(go.transform.up.y > 0.99f);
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

    // ---------- the rules these rest on ----------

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

    [Fact]
    public void VehicleThrottleLimitHoldsTheBrakes()
    {
        ServicesWorld world = new ServicesWorld();
        Runway();
        GameObject go = SpawnPlayer(world, Prefabs.BuildVehicle("Truck"), new Vector3(0f, 0.825f, -1200f));
        VehicleUserInput input = go.GetComponent<VehicleUserInput>();
        EngineLoop.Frames(25, Dt);

        input.State = ControlStatus.Active;
        input.Limited = Controllable.Limits.ThottleSteadyGear;
        Input.SetAxis("Throttle", 1f);
        Vector3 start = go.transform.position;
        EngineLoop.Frames(250, Dt);
        float crept = (go.transform.position - start).magnitude;
        output.WriteLine("limited 5 s: crept {0:F3} m", crept);
        Assert.True(crept < 0.2f);

        input.Limited = LimitedControl.Unlimited;
        EngineLoop.Frames(250, Dt);
        Assert.True((go.transform.position - start).z > 10f);
        AssertNoErrors();
    }
}
