// Flying and driving by touch on the touch platform: the aircraft's and vehicle's joysticks pressed at their screen points, and the device's tilt.
using UnityEngine;
using Xunit;
using static TestGame;

public class TouchControlsTests : EngineTest
{
    const float Dt = 1f / 50f;

    // The way the device is held as a mission starts: tilted back 30 degrees from lying flat.
    static readonly Vector3 Held = new Vector3(0f, -0.5f, -0.866f);

    // The touch platform from the start (no ads consent): the preset chosen on the CONTROLS screen,
    // the device held as it is, then T-01 started from its briefing.
    static UIManager StartT01(string prefsFile, string preset)
    {
        UIManager ui = Program.Start(prefsFile, RuntimePlatform.Android);
        Tap(ui, "NoButton");
        Tap(ui, "ControlsButton");
        Tap(ui, preset);
        Tap(ui, "BackButton");
        Input.SetAcceleration(Held);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        Assert.Equal("T-01", ui.MissionsMng.CrtMission.MissionCode);
        return ui;
    }

    // The device tilted from the way it was held: right (roll) and toward the player (pitch), in degrees.
    static void Tilt(float right, float back)
    {
        Vector3 tilt = Quaternion.Euler(back, -right, 0f) * Vector3.back;
        Input.SetAcceleration(Quaternion.FromToRotation(Vector3.back, Held) * tilt);
    }

    // The screen point of a joystick's middle, offset by that many of its pixels.
    static Vector3 Point(UIManager ui, string joystick, float x = 0f, float y = 0f)
    {
        return ScreenOf(ui, Program.FindActive(ui, joystick), new Vector3(x, y, 0f));
    }

    /// <summary>
    /// Flies T-01's trainer to its gates with the stick given (bank right and nose up, each -1 to 1):
    /// on the runway the nose raised past take-off speed, in the air a bank toward the current gate
    /// and the nose held for its height, until the mission is over or the time runs out.
    /// </summary>
    static void FlyToTheGates(MissionsManager mng, System.Action<float, float> stick, float maxSeconds)
    {
        AircraftPhysics phys = (AircraftPhysics)mng.CrtMission.CrtControllable.PhysSystem;
        Transform t = phys.transform;
        for (float time = 0f; time < maxSeconds && mng.MissionOver == 0; time += Dt)
        {
            Checkpoint cp = mng.CrtMission.FirstCrtCheckpoint;
            if (!phys.IsAirborne)
            {
                stick(-phys.RollAngle, phys.ForwardSpeed > phys.TakeOffSpeed ? Mathf.Clamp(3f * (0.1f + phys.PitchAngle), 0f, 0.3f) : 0f);
            }
            else
            {
                Vector3 target = (cp != null && cp.TypeCheckpoint == Checkpoint.CheckType.Normal) ? cp.Position : t.position + t.forward * 500f;
                Vector3 local = t.InverseTransformPoint(target);
                float heading = Mathf.Atan2(local.x, local.z);
                float climb = Mathf.Atan2(target.y - t.position.y, new Vector2(local.x, local.z).magnitude);
                stick(Mathf.Clamp(2f * (Mathf.Clamp(heading * 2f, -0.3f, 0.3f) - phys.RollAngle), -1f, 1f),
                    Mathf.Clamp(2f * (Mathf.Clamp(climb * 2f, -0.15f, 0.2f) + phys.PitchAngle), -1f, 1f));
            }
            EngineLoop.Frame(Dt);
        }
    }

    [Fact]
    public void T01_FlownToItsGatesByTheJoysticks_TheYawByItsOwn_APressBesideTheStickMovesNothing()
    {
        UIManager ui = StartT01(prefsFile, "FullJoystickPreset");
        MissionsManager mng = ui.MissionsMng;
        AircraftPhysics phys = (AircraftPhysics)mng.CrtMission.CrtControllable.PhysSystem;
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("RollPitchLabel: TILT OFF  |  JOYSTICK ON", screen);
        Assert.Contains("[HideShowJoystickButton] HIDE", screen);

        // A press just left of the stick, dragged right across it, is not the stick's.
        Drag(Point(ui, "RollPitchJoystick", -125f), new Vector3(120f, 0f, 0f));
        Assert.Equal(0f, phys.RollInputRaw);

        // The stick pushed right and up (nose up), the pedals right: each while held, centred when let go.
        UICamera.Press(Point(ui, "RollPitchJoystick"));
        Input.SetMousePosition(Point(ui, "RollPitchJoystick", 60f, 60f));
        EngineLoop.Frames(5, Dt);
        Assert.True(phys.RollInputRaw > 0.5f && phys.PitchInputRaw < -0.5f, "roll " + phys.RollInputRaw + ", pitch " + phys.PitchInputRaw);
        UICamera.Release();
        UICamera.Press(Point(ui, "YawJoystick"));
        Input.SetMousePosition(Point(ui, "YawJoystick", 120f));
        EngineLoop.Frames(5, Dt);
        Assert.InRange(phys.YawInput, 0.9f, 1f);
        UICamera.Release();
        EngineLoop.Frames(5, Dt);
        Assert.Equal(0f, phys.RollInputRaw, 2);
        Assert.Equal(0f, phys.PitchInputRaw, 2);
        Assert.Equal(0f, phys.YawInput, 2);

        // The throttle pushed from its foot to the top stays there; the stick held and moved.
        Drag(Point(ui, "Throttle1Joystick", 0f, -140f), new Vector3(0f, 280f, 0f));
        EngineLoop.Frames(100, Dt);
        Assert.Contains("ThrottleLabel: 100%", ScreenPrinter.Print(ui));
        Vector3 middle = Point(ui, "RollPitchJoystick");
        UICamera.Press(middle);
        FlyToTheGates(mng, (right, up) => Input.SetMousePosition(middle + new Vector3(right, up, 0f) * 110f), 90f);
        UICamera.Release();

        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(3, mng.NumCheckpointsReached);
        errors.AssertNone();
    }

    [Fact]
    public void T01_FlownToItsGatesByTheTilt_WithoutT02()
    {
        UIManager ui = StartT01(prefsFile, "FullTiltPreset");
        MissionsManager mng = ui.MissionsMng;
        AircraftPhysics phys = (AircraftPhysics)mng.CrtMission.CrtControllable.PhysSystem;
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("RollPitchLabel: TILT ON  |  JOYSTICK OFF", screen);
        Assert.DoesNotContain("HideShowJoystickButton", screen);

        // Held as it was at the start, the device asks for nothing; tilted right it rolls right,
        // tilted back it raises the nose.
        EngineLoop.Frames(5, Dt);
        Assert.Equal(0f, phys.RollInput);
        Assert.Equal(0f, phys.PitchInputRaw, 3);
        Tilt(20f, 0f);
        EngineLoop.Frames(5, Dt);
        Assert.True(phys.RollInput > 0.1f, "roll " + phys.RollInput);
        Tilt(0f, 20f);
        EngineLoop.Frames(5, Dt);
        Assert.True(phys.PitchInputRaw < -0.1f, "pitch " + phys.PitchInputRaw);
        Tilt(0f, 0f);

        Drag(Point(ui, "Throttle1Joystick", 0f, -140f), new Vector3(0f, 280f, 0f));
        FlyToTheGates(mng, (right, up) => Tilt(30f * right, 30f * up), 90f);

        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(3, mng.NumCheckpointsReached);
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlightTruck_DrivenAndSteeredByItsJoysticks_AndSteeredByTheTilt()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2, RuntimePlatform.Android);
        // IN-PERSON played up to its door lets the truck be bought.
        WalkUpInPerson(ui);
        Tap(ui, "ControlsButton");
        Assert.Contains("[SteerTiltCheckbox] (x) STEER TILT", ScreenPrinter.Print(ui));
        Tap(ui, "FreeFlightTab");
        Tap(ui, "Truck4x4");
        Tap(ui, "YesButton");
        Input.SetAcceleration(Held);
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        Tap(ui, "ModeButton3");
        VehiclePhysics truck = FindNamed<VehiclePhysics>("Truck4x4");
        Assert.Same(truck, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);

        // The throttle held up drives it forward; let go, it is off.
        Vector3 start = truck.transform.position;
        UICamera.Press(Point(ui, "ThrottleJoystick"));
        Input.SetMousePosition(Point(ui, "ThrottleJoystick", 0f, 140f));
        EngineLoop.Frames(180);
        Assert.True(Vector3.Distance(truck.transform.position, start) > 10f, "drove " + Vector3.Distance(truck.transform.position, start));
        UICamera.Release();
        EngineLoop.Frames(5);
        Assert.Equal(0f, truck.ThrottleInput);

        // The steering joystick pushed right turns the wheels right, and back when let go.
        UICamera.Press(Point(ui, "SteerJoystick"));
        Input.SetMousePosition(Point(ui, "SteerJoystick", 100f));
        EngineLoop.Frames(30);
        Assert.True(truck.CrtSteerAngle > 5f, "steer " + truck.CrtSteerAngle);
        UICamera.Release();
        EngineLoop.Frames(60);
        Assert.Equal(0f, truck.CrtSteerAngle, 1);

        // The device tilted left turns them left.
        Tilt(-20f, 0f);
        EngineLoop.Frames(30);
        Assert.True(truck.CrtSteerAngle < -5f, "steer " + truck.CrtSteerAngle);
        errors.AssertNone();
    }
}
