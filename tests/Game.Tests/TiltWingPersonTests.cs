// The tilt-wing on foot and at its controls: an engine started at its wing, PILOT from its captain's seat, free flight in it after another aircraft's cockpit view.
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
    public void FreeFlight_InTheTiltWingAfterTheHoppersCockpitView_ThePersonsModeIsOffered()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        StartFreeFlight(ui, "Hopper", "StartAIRPORT-HOME", "StandsEngOn");
        Tap(ui, "CameraButton");
        Tap(ui, "CameraButton");
        Assert.Contains("[CameraButton] 3 / 3", ScreenPrinter.Print(ui));
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        EngineLoop.Frames(Program.FramesPerStep);
        Tap(ui, "FreeFlightTab");
        Tap(ui, "Tiltwing");
        Tap(ui, "YesButton");
        StartFreeFlight(ui);
        Assert.IsType<TiltWingPhysics>(ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.Contains("[ModeButton2] ( ) Person", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }
}
