// The tilt-wing on foot and at its controls: an engine started at its wing, PILOT from its captain's seat, free flight in it after another aircraft's cockpit view, M-05's hook tilt-wing's cockpit view, its hook put out by a person standing in its cabin as it hovers.
using System;
using UnityEngine;
using Xunit;
using static TestGame;
using static PersonAircraftTests;

public class TiltWingPersonTests : EngineTest
{
    [Fact]
    public void FreeFlight_AtTheParkedTiltWing_ThePersonStartsAnEngineAtItsWing_SitsAndPilotsItFromItsCockpit()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        Tap(ui, "Tiltwing");
        Tap(ui, "YesButton");
        PersonUserInput person = OnFootAtTheParkedAircraft(ui, FreeFlightScene.TiltwingName);
        TiltWingPhysics phys = FindNamed<TiltWingPhysics>(FreeFlightScene.TiltwingName);

        // Back off beyond the left rotor's hub, then along the wing to it: STARTED starts that engine.
        Assert.True(Walk("Pitch", -1f, () => phys.transform.InverseTransformPoint(person.transform.position).x < -5.5f), "not beyond the wing tip");
        StepTo(ui, "ENGINE", 0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => phys.Engines[0].RPM >= phys.EngineIdleRPM, 20f), "engine at " + phys.Engines[0].RPM);

        // At the captain's seat: seated, PILOT takes the tilt-wing in its cockpit view, whose
        // levers follow both engines; the person's mode stays on the panel.
        StepTo(ui, "CAPTAIN SEAT", -0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => Facing(ui) == "FLIGHT PANEL", 2f), "seated facing " + Facing(ui));
        Tap(ui, "InteractButton1");
        EngineLoop.Frames(60);
        Assert.Same(phys, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, Useful.UseFollowCams.CrtCamPivot.Flavo);
        Assert.Contains("[ModeButton2] ( ) Person", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }

    [Fact]
    public void SlingLoad_TheHookTiltWingsCockpitView_FollowsBothEngines()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-05");
        Tap(ui, "StartButton");
        Tap(ui, "CameraButton");
        Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, Useful.UseFollowCams.CrtCamPivot.Flavo);
        EngineLoop.Frames(30);
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_InTheTiltWingAfterTheHoppersCockpitView_ThePersonBoardsItAndPutsItsHookOutWhileItHovers()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        StartFreeFlight(ui, "Hopper", "StartAIRPORT-HOME", "StandsEngOff");
        Tap(ui, "CameraButton");
        Tap(ui, "CameraButton");
        Assert.Contains("[CameraButton] 3 / 3", ScreenPrinter.Print(ui));
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        EngineLoop.Frames(Program.FramesPerStep);
        Tap(ui, "FreeFlightTab");
        StartFreeFlight(ui, "Tiltwing");
        TiltWingPhysics phys = Assert.IsType<TiltWingPhysics>(ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.Contains("[ModeButton2] ( ) Person", ScreenPrinter.Print(ui));
        errors.AssertNone();

        // On foot round its nose to its left side, and in through the open cabin door.
        Tap(ui, "ModeButton2");
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Func<Vector3> at = () => phys.transform.InverseTransformPoint(person.transform.position);
        Turn(-90f);
        Assert.True(Walk("Roll", -1f, () => at().z > 6f) && Walk("Pitch", -1f, () => at().x < -2.5f), "not beside it");
        Assert.True(Walk("Roll", 1f, () => at().z < 0.5f) && Walk("Pitch", 1f, () => at().x > 0f), "not in at " + at());
        Assert.NotNull(person.PhysSystem.IsOnProxyCollider);

        // Facing the flight panel, PILOT: the engines started, the thrust turned upward, up 20 m, the
        // autopilot's hover on.
        Turn(-90f);
        Assert.Equal("FLIGHT PANEL", Facing(ui));
        Tap(ui, "InteractButton0");
        Tap(ui, "Engine1Button");
        Tap(ui, "Engine2Button");
        EngineLoop.Frames(600);
        Tap(ui, "VTOLThrustButton");
        EngineLoop.Frames(300);
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() => phys.GroundDist > 20f, 30f), "not up: " + phys.GroundDist);
        Input.ResetAll();
        Tap(ui, "SubModeButton1");
        Tap(ui, "APHoverButton");

        // The person, standing in its cabin, turns to the door's side and steps aft to the hook's switch: out.
        Tap(ui, "ModeButton2");
        Turn(-90f);
        StepTo(ui, "CARGO HOOK", -0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => phys.GetComponent<CargoHook>().RopeExtendedState == 2, 5f), "hook not out");
        Assert.True(phys.GetComponent<VTOLAIInput>().IsInHoverFlightMode && phys.GroundDist > 20f);
        Assert.NotNull(person.PhysSystem.IsOnProxyCollider);
        errors.AssertNone();
    }
}
