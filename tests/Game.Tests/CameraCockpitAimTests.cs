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

    // issue 7: the HUD's next-camera button goes through the vehicle's views, and the camera follows
    // the chosen pivot.
    [Fact]
    public void NextCameraSwitchesThroughTheViewsAndTheCameraFollowsThePivot()
    {
        FollowCams cams = Rigs.MainCamera(VehicleOrder);
        PanelGame panel = Rigs.GamePanel();
        CamViews views = Rigs.Vehicle();
        cams.ResetCamViews(views);      // as Mission links its controllable
        EngineLoop.Frame();
        Assert.Equal(CamPivot.Flavour.Forward_Floating, cams.CrtCamPivot.Flavo);

        panel.OnNextCamera();
        CamPivot attached = cams.CrtCamPivot;
        Assert.Equal(CamPivot.Flavour.Forward_Attached, attached.Flavo);
        Assert.Equal("2 / 4", panel.CamLabel.text);

        views.transform.position = new Vector3(100f, 5f, -30f);
        views.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        EngineLoop.Frame();
        AssertNear(attached.Position, cams.transform.position);
        Assert.True(Quaternion.Angle(attached.Rotation, cams.transform.rotation) < 0.1f);

        panel.OnNextCamera();
        CamPivot cockpit = cams.CrtCamPivot;
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, cockpit.Flavo);
        Assert.True(cams.IsCrtPivotInside);
        views.transform.position += new Vector3(0f, 0f, 20f);
        EngineLoop.Frame();
        AssertNear(cockpit.Position, cams.transform.position);

        panel.OnNextCamera();
        panel.OnNextCamera();
        Assert.Equal(CamPivot.Flavour.Forward_Floating, cams.CrtCamPivot.Flavo);
        Assert.Equal("1 / 4", panel.CamLabel.text);
    }

    // issue 7: the order and the disabled views set in the settings menu (FollowCams.SetFlavours, as
    // MenuSettings calls it) decide the next view.
    [Fact]
    public void CameraOrderFromSettingsDecidesTheNextViewAndSkipsDisabledOnes()
    {
        FollowCams cams = Rigs.MainCamera(VehicleOrder);
        PanelGame panel = Rigs.GamePanel();
        cams.ResetCamViews(Rigs.Vehicle(), CamPivot.Flavour.Forward_Floating);
        cams.SetFlavours(new int[]
        {
            (int)CamPivot.Flavour.Cockpit_Captain, (int)CamPivot.Flavour.Forward_Floating,
            (int)CamPivot.Flavour.Invalid, (int)CamPivot.Flavour.Forward_Attached, (int)CamPivot.Flavour.Free_Orbit
        });
        Assert.Equal(2, cams.NumActiveFlavours);

        panel.OnNextCamera();
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, cams.CrtCamPivot.Flavo);
        panel.OnNextCamera();
        Assert.Equal(CamPivot.Flavour.Forward_Floating, cams.CrtCamPivot.Flavo);
        Assert.Equal("2 / 2", panel.CamLabel.text);
    }

    // issue 7: Useful.RealDT (RealDTUpdate on the main camera) keeps the real frame time while the
    // game is paused with Time.timeScale 0.
    [Fact]
    public void RealDTGivesTheRealFrameTimeWhilePaused()
    {
        Rigs.MainCamera(VehicleOrder);
        EngineLoop.Frame();
        Time.timeScale = 0f;
        EngineLoop.Frame(0.05f);
        Assert.Equal(0f, Time.deltaTime);
        Assert.Equal(0.05f, Useful.RealDT, 4);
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
