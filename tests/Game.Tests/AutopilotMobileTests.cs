// The autopilot switched on and off from the game panel, its dials, buttons and a route set on the map; the touch platform's controls screen.
using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;
using static TestGame;

public class AutopilotMobileTests : EngineTest
{
    // Free flight earned and started in the Hopper at the home airport (high above it, or on its runway).
    private static UIManager FreeFlight(string prefsFile, string start)
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        StartFreeFlight(ui, "StartAIRPORT-HOME", start);
        return ui;
    }

    // A finger pressed on the middle of a dial and moved that many pixels, then lifted.
    private static void DragDial(UIManager ui, string dial, Vector2 pixels)
    {
        Drag(ScreenOf(ui, Program.FindActive(ui, dial)), pixels);
        EngineLoop.Frames(Program.FramesPerStep);
    }

    [Fact]
    public void Autopilot_SwitchedOnFromThePanel_LevelsABankedClimb_HoldsItsAltitudeAndHeading_AndIsSwitchedOff()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        AircraftPhysics aircraft = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();
        AircraftAIInput ai = aircraft.GetComponent<AircraftAIInput>();
        Assert.Contains("[SubModeButton1] ( ) AUTOPILOT", ScreenPrinter.Print(ui));
        // The pilot banks and climbs, then lets go of the stick.
        Input.SetAxis("Roll", 0.2f);
        SetPitchAxis(0.2f);
        EngineLoop.Frames(45);
        Input.SetAxis("Roll", 0f);
        SetPitchAxis(0f);
        Assert.True(aircraft.RollAngle > 0.3f && aircraft.Velocity.y > 1f);

        Tap(ui, "SubModeButton1");
        Assert.True(ai.AutoPilotModeInUse);
        Assert.Equal(ControlStatus.ExternalInput, ui.MissionsMng.CrtMission.CrtControllable.State);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("SpeedValLabel: ", screen);
        Assert.Contains("AltValLabel: ", screen);
        Assert.Contains("[APStabilizeButton] STABILIZE", screen);
        float altitude = ai.APAltitude, heading = ai.APHeading;
        EngineLoop.Frames(60 * 60);
        Assert.InRange(aircraft.Altitude, altitude - 3f, altitude + 3f);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, aircraft.Heading)) < 3f, "heading " + aircraft.Heading + ", held " + heading);
        Assert.True(Mathf.Abs(aircraft.RollAngle) < 0.02f);

        // Back to the pilot: the autopilot lets go and its dials are put away.
        Tap(ui, "ModeButton1");
        Assert.False(ai.Active);
        Assert.False(ai.AutoPilotMode);
        Assert.Equal(ControlStatus.Active, ui.MissionsMng.CrtMission.CrtControllable.State);
        Assert.DoesNotContain("APStabilizeButton", ScreenPrinter.Print(ui));
    }

    [Fact]
    public void Autopilot_Dials_TurnAndClimbToTheSetHeadingAndAltitude_AndHoldThem()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        AircraftPhysics aircraft = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();
        AircraftAIInput ai = aircraft.GetComponent<AircraftAIInput>();
        Tap(ui, "SubModeButton1");
        float startAltitude = ai.APAltitude, startHeading = ai.APHeading;

        // 22 pixels of 720: the heading dial 6 steps (30 degrees) right, the altitude dial 3 steps (300 m) up.
        DragDial(ui, "APHeadingDrag", new Vector2(22f, 0f));
        DragDial(ui, "APAltitudeDrag", new Vector2(0f, 22f));
        float heading = Useful.ClampAngle(startHeading + 30f);
        Assert.Equal(heading, ai.APHeading, 1);
        Assert.Contains("HeadingNumericLabel: " + ((int)(heading / 5f) * 5), ScreenPrinter.Print(ui));
        Assert.True(ai.APAltitude > startAltitude + 200f);

        // The floating origin moves the world (and the autopilot's path) back to the aircraft a few times on the way.
        EngineLoop.Frames(90 * 60);
        Assert.InRange(aircraft.Altitude, ai.APAltitude - 3f, ai.APAltitude + 3f);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, aircraft.Heading)) < 3f, "heading " + aircraft.Heading + ", set " + heading);
        Assert.InRange(aircraft.ForwardSpeed, ai.APSpeed - 1f, ai.APSpeed + 1f);
    }

    [Fact]
    public void Autopilot_FliesARouteSetOnThePauseMenusMap()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        Mission ff = ui.MissionsMng.CrtMission;
        AircraftPhysics aircraft = ff.CrtControllable.GetComponent<AircraftPhysics>();
        AircraftAIInput ai = aircraft.GetComponent<AircraftAIInput>();
        Tap(ui, "SubModeButton1");

        // SET ROUTE opens the pause menu's map: a point on the island's centre, 2.5 km east.
        Tap(ui, "APSetRouteButton");
        Assert.Contains("== PauseMenu ==", ScreenPrinter.Print(ui));
        Tap(ui, "FocusIslandButton");
        Tap(ui, "AddPointButton");
        Tap(ui, "MapArea");
        Tap(ui, "PauseMenuResume");
        Checkpoint point = ff.FirstCrtCheckpoint;
        Assert.NotNull(point);
        Assert.True(ai.AutoPilotModeInUse);

        Tap(ui, "APFollowRouteButton");
        Assert.True(ai.IsCheckpointPath);
        EngineLoop.Frames(90 * 60);
        Assert.True(point.IsCollected == Checkpoint.Collected.Yes, Vector3.Distance(point.Position, aircraft.transform.position) + " m to go");
        Assert.False(ai.IsCheckpointPath);
        Assert.True(ai.AutoPilotModeInUse);
    }

    [Fact]
    public void Autopilot_LandNear_FliesToTheNearestRunwayAndLandsOnIt()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        AircraftPhysics aircraft = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();
        Tap(ui, "SubModeButton1");
        Tap(ui, "APLandNearButton");
        Assert.True(aircraft.GetComponent<AircraftAIInput>().IsLandingPath);
        Assert.True(ui.GamePanel.GetModule<ModuleAutoPilotUI>().LandNearLightOn.enabled);

        // Down from high above the home airfield, out to an approach, and along it onto runway 36/18.
        for (int i = 0; i < 600 && !(aircraft.IsGrounded && aircraft.ForwardSpeed < 3f); i++)
        {
            EngineLoop.Frames(60);
        }
        Vector3 onRunway = GameObject.Find("Runway36").transform.InverseTransformPoint(aircraft.transform.position);
        Assert.True(aircraft.IsGrounded && aircraft.ForwardSpeed < 3f, "at " + onRunway + ", " + aircraft.ForwardSpeed + " m/s");
        Assert.InRange(onRunway.x, -20f, 20f);
        Assert.InRange(onRunway.z, -560f, 560f);
        Assert.True(aircraft.GearDown);
        Assert.False(aircraft.IsMostlyDestroyed);
    }

    [Fact]
    public void Autopilot_ARouteEndingOnALandingRunway_LandsThere()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        Mission ff = ui.MissionsMng.CrtMission;
        AircraftPhysics aircraft = ff.CrtControllable.GetComponent<AircraftPhysics>();
        Tap(ui, "SubModeButton1");

        // The map's landing runway: the runway end nearest the aircraft (the map's centre).
        Tap(ui, "APSetRouteButton");
        Tap(ui, "SetLandingRunwayButton");
        Tap(ui, "MapArea");
        Tap(ui, "PauseMenuResume");
        Checkpoint landing = ff.GetCheckpointByType(Checkpoint.CheckType.Landing);
        Tap(ui, "APFollowRouteButton");
        Assert.True(aircraft.GetComponent<AircraftAIInput>().IsLandingPath);
        for (int i = 0; i < 600 && !(aircraft.IsGrounded && aircraft.ForwardSpeed < 3f); i++)
        {
            EngineLoop.Frames(60);
        }
        Assert.True(aircraft.IsGrounded && aircraft.ForwardSpeed < 3f);
        Assert.Equal(Checkpoint.Collected.Yes, landing.IsCollected);
        errors.AssertNone();
    }

    [Fact]
    public void Autopilot_Loiter_CirclesWhereItWasTapped_AndStabilizeLeavesTheCircle()
    {
        UIManager ui = FreeFlight(prefsFile, "HighAbove");
        AircraftPhysics aircraft = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();
        AircraftAIInput ai = aircraft.GetComponent<AircraftAIInput>();
        Tap(ui, "SubModeButton1");
        Tap(ui, "APLoiterButton");
        Assert.True(ai.IsLoiterPath);

        // Two minutes on the circle: never far from the tapped place, all round the compass.
        Vector3 start = aircraft.transform.position - Useful.UseWorldContainer.Origin;
        float minHeading = 360f, maxHeading = 0f, farthest = 0f;
        for (int i = 0; i < 24; i++)
        {
            EngineLoop.Frames(5 * 60);
            farthest = Mathf.Max(farthest, Useful.GetPlanarVector(aircraft.transform.position - Useful.UseWorldContainer.Origin - start).magnitude);
            minHeading = Mathf.Min(minHeading, aircraft.Heading);
            maxHeading = Mathf.Max(maxHeading, aircraft.Heading);
        }
        Assert.True(farthest < 2f * ai.APTurnRadius + 100f, "went " + farthest + " m away");
        Assert.True(maxHeading - minHeading > 300f);

        Tap(ui, "APStabilizeButton");
        Assert.False(ai.IsLoiterPath);
    }

    [Fact]
    public void Autopilot_OnTheGround_CannotHoldAnything_AndWarnsSo()
    {
        UIManager ui = FreeFlight(prefsFile, "StandsEngOn");
        Tap(ui, "SubModeButton1");
        Tap(ui, "APStabilizeButton");
        Assert.Contains("CAN'T USE WHILE ON THE GROUND!", ScreenPrinter.Print(ui));
        ModuleAutoPilotUI module = ui.GamePanel.GetModule<ModuleAutoPilotUI>();
        Assert.False(module.AltLightOn.enabled);
        Assert.False(module.HeadingLightOn.enabled);
    }

    [Fact]
    public void DesktopStart_ControlsScreen_ShowsTheKeyboardOption_NotTheTouchOnes()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "ControlsButton");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[KeyboardPitchInvertCheckbox] (x) INVERT PITCH", screen);
        Assert.DoesNotContain("Preset", screen);
        Assert.False(Useful.UseTouchControls);
    }

    // The program run as the README starts it on the touch platform ("[prefs file] Android"), the
    // widgets typed in, one a line; the screen printed after the last.
    private string RunOnTouchPlatform(params string[] taps)
    {
        string dotnet = System.IO.Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
        ProcessStartInfo start = new ProcessStartInfo(dotnet)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        start.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add(prefsFile);
        start.ArgumentList.Add("Android");
        using Process program = Process.Start(start);
        program.StandardInput.Write(string.Join("\n", taps) + "\n");
        program.StandardInput.Close();
        program.StandardError.ReadToEndAsync();
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        return output.Substring(output.LastIndexOf("> "));
    }

    [Fact]
    public void TouchStart_ControlsScreen_ShowsThePresets_ACustomPresetSavedAndChosenIsAppliedAfterARestart()
    {
        string screen = RunOnTouchPlatform("NoButton", "ControlsButton");
        Assert.Contains("[BeginnerPreset] (x) BEGINNER", screen);
        Assert.Contains("[CustomPresetA] (off) ( ) CUSTOMA", screen);
        Assert.DoesNotContain("KeyboardPitchInvertCheckbox", screen);

        // Roll by joystick, pitch at half sensitivity, saved to custom A; the beginner preset, then custom A again.
        screen = RunOnTouchPlatform("ControlsButton", "RollJoystickCheckbox", "PitchSenseSlider", "SaveToPresetAButton", "BeginnerPreset", "CustomPresetA");
        Assert.Contains("[CustomPresetA] (x) CUSTOMA", screen);
        Assert.Contains("[RollJoystickCheckbox] (x) JOYSTICK", screen);

        // The next start takes the chosen preset's settings.
        screen = RunOnTouchPlatform("ControlsButton");
        Assert.Contains("[CustomPresetA] (x) CUSTOMA", screen);
        Assert.Contains("[RollJoystickCheckbox] (x) JOYSTICK", screen);
        Assert.Contains("[PitchSenseSlider] = 0.5", screen);
    }
}
