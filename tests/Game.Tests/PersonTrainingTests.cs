// The IN-PERSON training (T-04)'s walk up, switching between the person and the aircraft, and the tilt-wing showcase a person meets there, played from the program's start.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class PersonTrainingTests : EngineTest
{
    // T-04 started from its briefing.
    static UIManager StartInPerson(string prefsFile)
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-04");
        Tap(ui, "StartButton");
        return ui;
    }

    [Fact]
    public void InPerson_TheWalkUpOpensTheVehicles_AndTheCabinDoorAnswers()
    {
        UIManager ui = StartInPerson(prefsFile);
        MissionsManager mng = ui.MissionsMng;
        Mission mission = mng.CrtMission;
        Assert.Equal("T-04", mission.MissionCode);
        Assert.IsType<PersonUserInput>(mission.CrtControllable);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);
        Assert.Contains("MessageLabel: Walk to the aircraft.", ScreenPrinter.Print(ui));

        // Standing, the door offers nothing and the vehicles stay locked.
        EngineLoop.Frames(150);
        Assert.Null(Program.FindActive(ui, "InteractButton0"));
        Assert.Equal(ActionUnlock.Locked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));

        // Walked up to the aircraft: the vehicles' unlock is kept; facing the cabin door (open), its button.
        Input.SetAxis("Pitch", 1f);
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 3f), "no door button");
        Input.SetAxis("Pitch", 0f);
        Assert.Equal(ActionUnlock.Unlocked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("CABIN DOOR", screen);
        Assert.Contains("[InteractButton0] OPENED", screen);

        // The door shuts through the person UI: the walk-around's first step; the training goes on.
        Interior interior = FindNamed<Interior>("DoorTrainer");
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => interior.CheckAllDoorsClosed(), 2f));
        Assert.True(RunUntil(() => mng.NumCheckpointsReached == 1, 3f), mng.NumCheckpointsReached + " reached");
        Assert.Equal(0, mng.MissionOver);
        errors.AssertNone();
    }

    [Fact]
    public void InPerson_ThePersonTurnsByDraggingOnTheScreensRightHalf_AndWalksOnTheStick()
    {
        UIManager ui = StartInPerson(prefsFile);
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Assert.Equal(90f, person.transform.eulerAngles.y, 1);

        // Pressing on the right half of the screen and dragging right (half way) turns the person
        // right by about 85 degrees in half a second; letting go stops the turn.
        UICamera.Press(new Vector3(1000f, 360f, 0f));
        Input.SetMousePosition(new Vector3(1046f, 360f, 0f));
        EngineLoop.Frames(30);
        UICamera.Release();
        EngineLoop.Frames(30);
        Assert.InRange(person.transform.eulerAngles.y, 170f, 185f);

        // The stick forward for a second: about 5.6 m (20 km/h) south, the way the person now faces;
        // released, the person stops.
        Vector3 start = person.transform.position;
        Input.SetAxis("Pitch", 1f);
        EngineLoop.Frames(60);
        Input.SetAxis("Pitch", 0f);
        EngineLoop.Frames(30);
        Vector3 walked = person.transform.position - start;
        Assert.InRange(walked.z, -7f, -4f);
        Assert.InRange(Mathf.Abs(walked.x), 0f, 0.5f);
        Assert.True(person.PhysSystem.Velo < 0.2f, "still moving at " + person.PhysSystem.Velo);
        errors.AssertNone();
    }

    [Fact]
    public void InPerson_ModeButtonsMoveTheInputCameraAndPanelBetweenThePersonAndTheAircraft()
    {
        UIManager ui = StartInPerson(prefsFile);
        Mission mission = ui.MissionsMng.CrtMission;
        PanelMainGame panel = (PanelMainGame)ui.GamePanel;
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        AircraftUserInput aircraft = FindNamed<AircraftUserInput>("DoorTrainer");
        FollowCams cams = Useful.UseFollowCams;
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[ModeButton1] (x) Person", screen);
        Assert.Contains("[ModeButton2] ( ) DoorTrainer", screen);
        Assert.Contains("[JumpButton]", screen);
        Assert.DoesNotContain("Engine1Button", screen);

        // The stick walks the person; the aircraft's throttle does not listen.
        AircraftPhysics phys = (AircraftPhysics)aircraft.PhysSystem;
        float throttle = phys.Throttle;
        Vector3 start = person.transform.position;
        Input.SetAxis("Pitch", 1f);
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(30);
        Input.ResetAll();
        Assert.True((person.transform.position - start).magnitude > 0.5f, "person did not walk");
        Assert.Equal(throttle, phys.Throttle);

        // The aircraft's mode button: it is flown, the camera leaves the person, its panel is up.
        Tap(ui, "ModeButton2");
        Assert.Same(aircraft, mission.CrtControllable);
        Assert.Equal(ControlStatus.Active, aircraft.State);
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.False(cams.IsCrtPivotPerson);
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("[Engine1Button]", screen);
        Assert.DoesNotContain("JumpButton", screen);
        // Parked with its engine off: started from the panel, the throttle then answers.
        Tap(ui, "Engine1Button");
        Assert.True(RunUntil(() => phys.EnginesActiveRatio >= 0.8f, 20f), "engine not started");
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(60);
        Input.ResetAll();
        Assert.True(phys.Throttle > throttle + 0.2f, "throttle " + phys.Throttle);

        // Back on foot.
        Tap(ui, "ModeButton1");
        Assert.Same(person, mission.CrtControllable);
        Assert.True(cams.IsCrtPivotPerson);
        Assert.Same(person.transform, cams.CrtCamPivot.transform.parent);
        errors.AssertNone();
    }

    [Fact]
    public void InPerson_TheShowcaseOnTheRightTiltsItsWingsAndSetsItsBladesWithThePersonUIsSlider()
    {
        UIManager ui = StartInPerson(prefsFile);
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();
        VTOLDemo demo = FindNamed<VTOLDemo>("VTOLShowcase");
        UISlider slider = module.InteractSlider;

        // Stepping sideways (to the right) along the model until a spot is ahead: its title, the slider
        // at the model's value; a click along its 100-pixel bar sets it.
        Action<string, string> stepTo = (title, label) =>
        {
            Input.SetAxis("Roll", 0.4f);
            bool found = RunUntil(() => module.InteractTitle.gameObject.activeInHierarchy && module.InteractTitle.text == title, 8f);
            Input.SetAxis("Roll", 0f);
            EngineLoop.Frames(10);
            Assert.True(found, "not on " + title + ": " + module.InteractTitle.text);
            Assert.Equal(title, module.InteractTitle.text);
            Assert.True(slider.gameObject.activeInHierarchy);
            Assert.Equal(label, module.InteractSliderLabel.text);
        };

        stepTo("WINGS", "WINGS ANGLE");
        Assert.Equal(0f, slider.sliderValue);
        Click(ScreenOf(ui, slider.gameObject, new Vector3(50f, 0f, 0f)));
        Assert.Equal(0.5f, demo.CrtWingsAngRelative, 3);
        Assert.Equal(-45f, Useful.ClampAngle180(demo.WingAxles[0].localEulerAngles.x), 2);
        Click(ScreenOf(ui, slider.gameObject, new Vector3(100f, 0f, 0f)));
        Assert.Equal(-90f, Useful.ClampAngle180(demo.WingAxles[0].localEulerAngles.x), 2);

        stepTo("BLADES LENGTH", "BLADES LENGTH");
        Click(ScreenOf(ui, slider.gameObject, new Vector3(50f, 0f, 0f)));
        Assert.Equal(0.5f, demo.CrtBladesExtRelative, 3);
        Assert.Equal(0.84f, demo.BladesPositiveExt[1].localPosition.x, 3);
        Assert.Equal(-0.84f, demo.BladesNegativeExt[1].localPosition.x, 3);
        Assert.Equal(1f, demo.CrtWingsAngRelative, 3);

        stepTo("BLADES PITCH", "BLADES PITCH");
        Click(ScreenOf(ui, slider.gameObject, new Vector3(25f, 0f, 0f)));
        Assert.Equal(0.25f, demo.CrtBladesAngRelative, 3);
        Assert.Equal(20f, Useful.ClampAngle180(demo.Blades[0].localEulerAngles.x), 2);
        Assert.Equal(0.5f, demo.CrtBladesExtRelative, 3);
        errors.AssertNone();
    }
}
