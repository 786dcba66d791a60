// Tests of the camera views (FollowCams over CamViews) and the aircraft cockpit HUD and levers, run by engine frames.
using UnityEngine;
using Xunit;

public class CameraCockpitAimTests : EngineTest
{
    static readonly CamPivot.Flavour[] VehicleOrder =
    {
        CamPivot.Flavour.Forward_Floating, CamPivot.Flavour.Forward_Attached,
        CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Free_Orbit, CamPivot.Flavour.Invalid
    };

    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + " got " + actual);
    }

    // T-01 started from the missions list: the trainer on the runway, the scene's camera on its views.
    static UIManager StartT01(string prefsFile)
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        TestGame.Tap(ui, "T-01");
        TestGame.Tap(ui, "StartButton");
        return ui;
    }

    // issue 7: the game panel's camera button goes through the trainer's views (outside, floating,
    // the captain's seat) and back, and the camera follows the chosen pivot as the trainer rolls.
    [Fact]
    public void NextCameraSwitchesThroughTheViewsAndTheCameraFollowsThePivot()
    {
        UIManager ui = StartT01(prefsFile);
        FollowCams cams = Useful.UseFollowCams;
        Assert.Equal(CamPivot.Flavour.Exterior, cams.CrtCamPivot.Flavo);

        TestGame.Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Forward_Floating, cams.CrtCamPivot.Flavo);
        Assert.Equal("2 / 3", ui.GamePanel.CamLabel.text);
        TestGame.Tap(ui, "CameraButton");
        CamPivot cockpit = cams.CrtCamPivot;
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, cockpit.Flavo);
        Assert.True(cams.IsCrtPivotInside);

        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(300);
        Assert.True(((AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem).ForwardSpeed > 5f);
        AssertNear(cockpit.Position, cams.transform.position);
        Assert.True(Quaternion.Angle(cockpit.Rotation, cams.transform.rotation) < 0.1f);

        TestGame.Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Exterior, cams.CrtCamPivot.Flavo);
        Assert.Equal("1 / 3", ui.GamePanel.CamLabel.text);
    }

    // issue 7: the order and the disabled views set in the settings menu (the camera rows' UP and
    // DOWN buttons) decide the next view: the captain's seat moved up, the floating view moved
    // down past the separator (disabled).
    [Fact]
    public void CameraOrderFromSettingsDecidesTheNextViewAndSkipsDisabledOnes()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        TestGame.Tap(ui, "SettingsButton");
        TestGame.Tap(ui, "Up3");
        TestGame.Tap(ui, "Down3");
        FollowCams cams = Useful.UseFollowCams;
        Assert.Equal(2, cams.NumActiveFlavours);
        TestGame.Tap(ui, "BackButton");
        TestGame.Tap(ui, "T-01");
        TestGame.Tap(ui, "StartButton");
        Assert.Equal(CamPivot.Flavour.Exterior, cams.CrtCamPivot.Flavo);

        TestGame.Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, cams.CrtCamPivot.Flavo);
        Assert.Equal("2 / 2", ui.GamePanel.CamLabel.text);
        TestGame.Tap(ui, "CameraButton");
        Assert.Equal(CamPivot.Flavour.Exterior, cams.CrtCamPivot.Flavo);
    }

    // FollowCams in a special group (the gunship's aim views) switches only through that group's
    // pivots, in their order, and wraps round.
    [Fact]
    public void NextCameraInASpecialGroupSkipsPivotsOfOtherGroups()
    {
        FollowCams cams = Rigs.MainCamera(VehicleOrder);
        PanelGame panel = Rigs.GamePanel();
        CamViews views = Rigs.Vehicle();
        CamPivot top = Rigs.AddPivot(views.gameObject, CamPivot.Flavour.Weapon_Top, CamPivot.Category.Undefined, CamPivot.Grouping.AirGunship, new Vector3(0f, 3f, 0f), true);
        Rigs.AddPivot(views.gameObject, CamPivot.Flavour.Weapon_Near, CamPivot.Category.Undefined, CamPivot.Grouping.AirWeapon, new Vector3(0f, 2f, 1f), true);
        CamPivot near = Rigs.AddPivot(views.gameObject, CamPivot.Flavour.Cockpit_Instruments, CamPivot.Category.Undefined, CamPivot.Grouping.AirGunship, new Vector3(1f, 0f, 0f), true);
        cams.ResetCamViews(views, CamPivot.Flavour.Invalid, CamPivot.Grouping.AirGunship);
        Assert.Same(top, cams.CrtCamPivot);

        panel.OnNextCamera();
        Assert.Same(near, cams.CrtCamPivot);
        Assert.Equal("2 / 2", panel.CamLabel.text);
        panel.OnNextCamera();
        Assert.Same(top, cams.CrtCamPivot);
        EngineLoop.Frame();
        AssertNear(top.Position, cams.transform.position);
    }

    // issue 8: from the captain's seat the cockpit, its HUD and its preset screens are shown; the
    // HUD button (OnToggleHUD) folds the HUD away and back, through HUDCrtState's transient states.
    [Fact]
    public void ToggleHUDFoldsTheHUDAwayAndBackInTheCockpitView()
    {
        Rigs.World();
        FollowCams cams = Useful.UseFollowCams;
        CamViews views;
        AircraftCockpit cockpit = Rigs.CockpitAircraft(out views);
        cams.ResetCamViews(views, CamPivot.Flavour.Forward_Floating);
        EngineLoop.Frame();
        Assert.False(cockpit.IsInside);
        Assert.False(cockpit.CockpitTransform.gameObject.activeSelf);

        Assert.True(cams.SelectCamPivot(CamPivot.Flavour.Cockpit_Captain));
        EngineLoop.Frame();
        Transform screenSlot = cockpit.ScreensPivots[0];
        Assert.True(cockpit.IsInside);
        Assert.True(cockpit.CockpitTransform.gameObject.activeSelf);
        Assert.Equal(1, screenSlot.childCount);
        Assert.True(screenSlot.GetChild(0).gameObject.activeSelf);
        Assert.Equal(1, cockpit.HUDCrtState);
        Assert.True(cockpit.HUD.HUDContainer.activeSelf);

        // The HUD button of the cockpit panel, as ModuleMechanicalCommonUI targets it.
        UIButtonMessage button = new GameObject("ToggleHUD").AddComponent<UIButtonMessage>();
        button.target = cockpit.gameObject;
        button.functionName = "OnToggleHUD";
        button.SendMessage("OnClick");
        Assert.Equal(SlotHUD.StateRetracting, cockpit.HUDCrtState);
        Assert.False(cockpit.HUD.HUDContainer.activeSelf);
        EngineLoop.Frames(70);
        Assert.Equal(SlotHUD.StateRetracted, cockpit.HUDCrtState);
        Assert.False(cockpit.HUD.HUDContainer.activeSelf);

        button.SendMessage("OnClick");
        Assert.Equal(SlotHUD.StateDeploying, cockpit.HUDCrtState);
        EngineLoop.Frames(70);
        Assert.Equal(SlotHUD.StateDeployed, cockpit.HUDCrtState);
        Assert.True(cockpit.HUD.HUDContainer.activeSelf);

        // Back outside: cockpit, HUD and screens go.
        Assert.True(cams.SelectCamPivot(CamPivot.Flavour.Forward_Floating));
        Assert.False(cockpit.IsInside);
        Assert.False(cockpit.HUD.HUDContainer.activeSelf);
        EngineLoop.Frame();
        Assert.Equal(0, screenSlot.childCount);
    }

    // issue 8: in the cockpit view the flaps lever moves to the flaps' position, at the levers' speed.
    [Fact]
    public void FlapsLeverFollowsTheFlapsPosition()
    {
        Rigs.World();
        CamViews views;
        AircraftCockpit cockpit = Rigs.CockpitAircraft(out views);
        AircraftPhysics phys = cockpit.GetComponent<AircraftPhysics>();
        Useful.UseFollowCams.ResetCamViews(views, CamPivot.Flavour.Cockpit_Captain);
        EngineLoop.Frame();
        Assert.Equal(0f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);

        Assert.True(phys.ChangeFlapsState(0.5f));
        EngineLoop.Frames(15);     // 0.25 s at 60 deg/s: 15 of the 20 degrees
        Assert.Equal(15f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 1);
        EngineLoop.Frames(30);
        Assert.Equal(20f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);

        Assert.True(phys.ChangeFlapsState(1f));
        EngineLoop.Frames(30);
        Assert.Equal(40f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);
    }
}
