// Tests of the camera views (FollowCams over CamViews) and the aircraft cockpit HUD and levers, run by engine frames.
using UnityEngine;
using Xunit;

public class CameraCockpitAimTests : EngineTest
{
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

    // The game panel's camera button goes through the trainer's views (outside, floating,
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

    // The order and the disabled views set in the settings menu (the camera rows' UP and
    // DOWN buttons) decide the next view: the captain's seat moved up, the floating view moved
    // down past the separator (disabled); the order kept after a restart.
    [Fact]
    public void CameraOrderFromSettingsDecidesTheNextViewAndSkipsDisabledOnes_AndIsKeptAfterARestart()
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

        // The order is kept for the next start.
        int[] order = ui.Cams.GetFlavours();
        ui = TestGame.Restart(prefsFile);
        Assert.Equal(order, ui.Cams.GetFlavours());
    }

    // M-04's GUNSHIP sub-mode puts the camera on the gunship's aim view (its AirGunship group): the
    // camera button switches only through that group's views, never to the gunship's outside or
    // cockpit views, and the camera stays on the aim view.
    [Fact]
    public void NextCameraInASpecialGroupSkipsPivotsOfOtherGroups()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        TestGame.Tap(ui, "M-04");
        TestGame.Tap(ui, "StartButton");
        TestGame.Tap(ui, "SubModeButton1");
        FollowCams cams = Useful.UseFollowCams;
        CamPivot aim = cams.CrtCamPivot;
        Assert.Equal(CamPivot.Grouping.AirGunship, aim.Group);
        Assert.Equal("1 / 1", ui.GamePanel.CamLabel.text);

        TestGame.Tap(ui, "CameraButton");
        Assert.Same(aim, cams.CrtCamPivot);
        Assert.Equal("1 / 1", ui.GamePanel.CamLabel.text);
        AssertNear(aim.Position, cams.transform.position);
    }

    // T-01 in the trainer's cockpit view (the camera button, twice).
    static AircraftCockpit StartT01InTheCockpit(string prefsFile, out UIManager ui)
    {
        ui = StartT01(prefsFile);
        AircraftCockpit cockpit = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftCockpit>();
        Assert.False(cockpit.IsInside);
        TestGame.Tap(ui, "CameraButton");
        TestGame.Tap(ui, "CameraButton");
        Assert.True(cockpit.IsInside);
        return cockpit;
    }

    // From the captain's seat the trainer's cockpit and its HUD are shown; the game panel's
    // HUD button folds the HUD away and back, through the slot's transient states; outside they go.
    [Fact]
    public void ToggleHUDFoldsTheHUDAwayAndBackInTheCockpitView()
    {
        AircraftCockpit cockpit = StartT01InTheCockpit(prefsFile, out UIManager ui);
        GameObject hud = cockpit.HUD.HUDContainer;
        Assert.True(cockpit.CockpitTransform.gameObject.activeSelf);
        Assert.Equal(SlotHUD.StateDeployed, cockpit.HUDCrtState);
        Assert.True(hud.activeInHierarchy);
        Assert.Equal("0", cockpit.HUD.SpeedLabel.text);

        TestGame.Tap(ui, "ToggleHUDButton");    // half a second of the slot's 90 degrees a second
        Assert.Equal(SlotHUD.StateRetracting, cockpit.HUDCrtState);
        Assert.False(hud.activeSelf);
        EngineLoop.Frames(40);
        Assert.Equal(SlotHUD.StateRetracted, cockpit.HUDCrtState);
        Assert.False(hud.activeSelf);

        TestGame.Tap(ui, "ToggleHUDButton");
        Assert.Equal(SlotHUD.StateDeploying, cockpit.HUDCrtState);
        EngineLoop.Frames(40);
        Assert.Equal(SlotHUD.StateDeployed, cockpit.HUDCrtState);
        Assert.True(hud.activeSelf);

        TestGame.Tap(ui, "CameraButton");
        Assert.False(cockpit.IsInside);
        Assert.False(hud.activeSelf);
        Assert.Null(Program.FindActive(ui, "ToggleHUDButton"));
    }

    // In the cockpit view the trainer's flaps lever moves to the flaps' position (10 degrees
    // a notch) at the levers' 60 degrees a second.
    [Fact]
    public void FlapsLeverFollowsTheFlapsPosition()
    {
        AircraftCockpit cockpit = StartT01InTheCockpit(prefsFile, out UIManager ui);
        AircraftPhysics phys = cockpit.GetComponent<AircraftPhysics>();

        TestGame.Tap(ui, "FlapsIncreaseButton");    // from auto flaps to the lever
        Assert.False(phys.AutoFlaps);
        Assert.Equal(0f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);
        UICamera.Tap(Program.FindActive(ui, "FlapsIncreaseButton"));
        Assert.Equal(1, phys.FlapsIndex);
        EngineLoop.Frames(5);
        Assert.Equal(5f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 1);
        EngineLoop.Frames(10);
        Assert.Equal(10f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);

        TestGame.Tap(ui, "FlapsIncreaseButton");
        TestGame.Tap(ui, "FlapsIncreaseButton");
        Assert.Equal(30f, Useful.ClampAngle180(cockpit.FlapsLever.localEulerAngles.x), 2);
    }
}
