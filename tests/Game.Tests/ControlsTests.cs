// The mouse reaching the screens (sliders, map, panning area) and the game panel's controls, played from the start.
using UnityEngine;
using Xunit;
using static TestGame;

public class ControlsTests : EngineTest
{
    static T Widget<T>(UIManager ui, string name) where T : Component
    {
        return Program.FindActive(ui, name).GetComponent<T>();
    }

    // ---------- a press at a screen point ----------

    [Fact]
    public void SliderPressedAtAPointTakesThatValue_ImperialUnitsAndTransparencyReached()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "SettingsButton");
        UISlider alarms = Widget<UISlider>(ui, "AlarmsVolumeSlider");
        Assert.Equal(0.5f, alarms.sliderValue, 2);

        // Three quarters along the 100-pixel bar.
        Click(ScreenOf(ui, alarms.gameObject, new Vector3(25f, 0f, 0f)));
        Assert.Equal(0.75f, alarms.sliderValue, 2);
        Assert.Equal(0.75f, ui.GamePanel.WarnDisplay.MasterWarningsVolume, 2);

        // The units slider's right end (of three steps): imperial units.
        Click(ScreenOf(ui, Program.FindActive(ui, "UnitsMeasureSlider"), new Vector3(45f, 0f, 0f)));
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Contains("[UnitsMeasureSlider] = 1", ScreenPrinter.Print(ui));

        // Dragged along the bar, from a quarter to near its left end.
        GameObject uiAlpha = Program.FindActive(ui, "UITransparencySlider");
        Drag(ScreenOf(ui, uiAlpha, new Vector3(-25f, 0f, 0f)), ScreenOf(ui, uiAlpha, new Vector3(-40f, 0f, 0f)) - ScreenOf(ui, uiAlpha, new Vector3(-25f, 0f, 0f)));
        Assert.Equal(0.1f, Useful.UseGamePanel.UIAlpha, 2);
        Click(ScreenOf(ui, Program.FindActive(ui, "HUDTransparencySlider"), new Vector3(-30f, 0f, 0f)));
        Assert.Equal(0.2f, Widget<UISlider>(ui, "HUDTransparencySlider").sliderValue, 2);
    }

    static Mission StartMission(UIManager ui, string code)
    {
        Tap(ui, code);
        Tap(ui, "StartButton");
        Assert.Equal(code, ui.MissionsMng.CrtMission.MissionCode);
        return ui.MissionsMng.CrtMission;
    }

    [Fact]
    public void MapTakesATapOffItsCentreAndPansWhenDragged()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Mission ff = StartFreeFlight(ui);
        Tap(ui, "PauseButton");
        MapDisplay map = ui.PauseMenu.Map;

        // A point added 200 pixels right of and 100 above the island's centre (the screen's), on the map's scale and zoom.
        Tap(ui, "FocusIslandButton");
        Tap(ui, "AddPointButton");
        Click(new Vector3(640f + 200f, 360f + 100f, 0f));
        Checkpoint free = ff.GetCheckpointByType(Checkpoint.CheckType.Free);
        Assert.NotNull(free);
        Vector3 expected = Useful.UseWorldContainer.Islands[0].Centroid + new Vector3(200f, 0f, 100f) / (map.ScaleFactor * map.CrtZoom);
        Assert.True(Vector3.Distance(Useful.GetPlanarVector(expected), Useful.GetPlanarVector(free.Position)) < 1f, "at " + free.Position + ", not " + expected);

        // Dragged 120 pixels right and 80 down: the map moves with the mouse.
        Vector3 before = map.ContainerMove.localPosition;
        Drag(new Vector3(300f, 360f, 0f), new Vector3(120f, -80f, 0f));
        Vector3 moved = (map.ContainerMove.localPosition - before) * map.CrtZoom;
        Assert.Equal(120f, moved.x, 0);
        Assert.Equal(-80f, moved.y, 0);
    }

    // ---------- the camera and pause buttons and the panning area ----------

    // The camera button shows the view's number and takes the trainer to the captain's seat; there
    // a drag on the panning area from the screen's centre, a tenth of the screen's height to the
    // right, turns the view right. PAUSE pressed where it is shows the pause menu, time stopped.
    [Fact]
    public void CameraButtonReachesTheCockpitViewWhereDraggingThePanningAreaTurnsIt()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        StartMission(ui, "T-01");
        FollowCams cams = Useful.UseFollowCams;
        Assert.Contains("[CameraButton] 1 / 3", ScreenPrinter.Print(ui));
        Tap(ui, "CameraButton");
        Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, cams.CrtCamPivot.Flavo);
        Assert.Contains("[CameraButton] 3 / 3", ScreenPrinter.Print(ui));

        Transform aircraft = ui.MissionsMng.CrtMission.CrtControllable.transform;
        float yawBefore = Useful.ClampAngle180(cams.transform.eulerAngles.y - aircraft.eulerAngles.y);
        Drag(new Vector3(640f, 360f, 0f), new Vector3(72f, 0f, 0f));
        EngineLoop.Frames(30);
        float turned = Useful.ClampAngle180(cams.transform.eulerAngles.y - aircraft.eulerAngles.y) - yawBefore;
        Assert.True(turned > 3f, "turned " + turned);
        Click(ScreenOf(ui, Program.FindActive(ui, "PauseButton")));
        Assert.True(ui.PauseMenu.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    // ---------- the aircraft controls on desktop ----------

    // T-03 flown as a pilot would: gear and flaps from their buttons, down the glide path with the
    // stick and throttle keys until the wheels touch the runway, throttle idle, then the brakes
    // button held with the mouse until the aircraft stands.
    [Fact]
    public void OnDesktopGearFlapsAndBrakesButtonsLandT03AndStopIt()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Mission mission = StartMission(ui, "T-03");
        AircraftPhysics phys = mission.CrtControllable.GetComponent<AircraftPhysics>();
        Transform runway = GameObject.Find("Runway").transform;
        Assert.Equal(0, phys.GearStateByAnimation);

        Tap(ui, "GearButton");
        Tap(ui, "FlapsIncreaseButton");
        Tap(ui, "FlapsIncreaseButton");
        Assert.Contains("FlapsLabel: 1 / 3", ScreenPrinter.Print(ui));

        // Down a glide path to 450 m before the runway's middle at about 38 m/s, no flare, until the wheels touch.
        Assert.True(RunUntil(() =>
        {
            float pathHeight = Mathf.Max(0f, 50f * (-450f - (phys.transform.position.z - runway.position.z)) / 900f);
            float noseUp = Mathf.Clamp(0.06f + 0.02f * (pathHeight - phys.GroundDist) + 0.05f * (-2.2f - phys.Velocity.y), -0.1f, 0.2f);
            SetPitchAxis(Mathf.Clamp(3f * (noseUp + phys.PitchAngle), -1f, 1f));
            Input.SetAxis("Throttle", phys.ForwardSpeed < 36f ? 1f : phys.ForwardSpeed > 40f ? -1f : 0f);
            return phys.IsGrounded;
        }, 60f), "no touchdown");
        Assert.True(phys.GearDown);
        float touchdown = phys.transform.position.z - runway.position.z;
        Assert.InRange(touchdown, -600f, 0f);

        Input.SetAxis("Throttle", -1f);
        SetPitchAxis(0f);
        UICamera.Press(ScreenOf(ui, Program.FindActive(ui, "BrakesButton")));
        EngineLoop.Frames(100, 0.02f);
        Assert.Equal(1f, phys.BrakesInput);
        Assert.True(RunUntil(() => ui.MissionsMng.MissionOver != 0, 30f), "not stopped");
        Assert.Equal(1, ui.MissionsMng.MissionOver);
        Assert.Contains("Msg: Landed safely.", ScreenPrinter.Print(ui));
        Assert.All(phys.GetComponentsInChildren<WheelCollider>(), wheel => Assert.True(wheel.isGrounded, wheel.name + " off the ground"));
        UICamera.Release();
        Assert.InRange(phys.transform.position.z - runway.position.z - touchdown, 0f, 300f);
    }

    // ---------- the tilt-wing's thrust angle ----------

    // The tilt-wing in free flight: the thrust-angle lever pressed at its foot asks for the VTOL
    // angle, the wings turning with it, and pushed back up for forward thrust; the VTOL button
    // asks for it too (and holds the altitude); its engine bars are drawn with no exception.
    [Fact]
    public void TiltWingThrustAngleFollowsItsLeverAndTheVTOLButton()
    {
        // Two rewarded videos pay the tilt-wing and the licence.
        UIManager ui = OpenFreeFlightMenu(prefsFile, 2);
        Mission ff = StartFreeFlight(ui, FreeFlightScene.TiltwingName);
        VTOLPhysics vtol = ff.CrtControllable.GetComponent<VTOLPhysics>();
        Assert.NotNull(vtol);
        Assert.Equal(0f, vtol.NormalizedTgtThrustAng);

        GameObject lever = Program.FindActive(ui, "ThrustAngleJoystick");
        Click(ScreenOf(ui, lever, new Vector3(0f, -100f, 0f)));
        Assert.InRange(vtol.NormalizedTgtThrustAng, 0.98f, 1f);
        // The wings turn with the thrust while it tilts.
        EngineLoop.Frames(30);
        Transform wing = Assert.IsType<TiltWingPhysics>(vtol).WingAxles[0];
        Assert.InRange(vtol.NormalizedCrtThrustAng, 0.05f, 0.95f);
        Assert.Equal(vtol.NormalizedCrtThrustAng * -90f, Useful.ClampAngle180(wing.localEulerAngles.x), 0);
        EngineLoop.Frames(300);
        Assert.InRange(vtol.NormalizedCrtThrustAng, 0.98f, 1f);
        Click(ScreenOf(ui, lever, new Vector3(0f, 100f, 0f)));
        Assert.Equal(0f, vtol.NormalizedTgtThrustAng, 2);

        Tap(ui, "VTOLThrustButton");
        Assert.Equal(1f, vtol.NormalizedTgtThrustAng);
        Assert.NotEqual(0, vtol.VTOLAutoThrustState);
        errors.AssertNoneFrom("ModuleAircraftCtrlsUI", "VTOLPhysics");
    }
}
