// The cargo and gunship jobs as a player plays them from the start: the airdrop and sling-load missions, and the gunship's aim mode, zoom, fire and a target destroyed.
using UnityEngine;
using Xunit;
using static TestGame;

public class CargoWeaponsTests : EngineTest
{

    // The player's aim view: where the drags have turned it (elevation, traverse), from the mode's
    // default, and the point's elevation a frame ago.
    float aimElevation = -30f, aimTraverse = 0f, lastElevation = float.NaN;

    // The player, the mouse held down on the panning area, drags the aim view onto a point by the
    // angles still missing (a screen height of drag turns it by the view's field of view), leading
    // it by the view's easing (it closes a tenth of the gap a frame) as the point moves down.
    void AimAt(UIManager ui, Vector3 point)
    {
        CamPivot pivot = Useful.UseFollowCams.CrtCamPivot;
        Vector3 local = pivot.transform.parent.InverseTransformDirection(point - pivot.Position);
        float traverse = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        float elevation = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;
        float lead = float.IsNaN(lastElevation) ? 0f : 9f * (elevation - lastElevation);
        lastElevation = elevation;
        elevation += lead;
        float degPerUnit = Camera.main.fieldOfView;
        Input.SetMousePosition(Input.mousePosition + new Vector3(traverse - aimTraverse, elevation - aimElevation, 0f) / degPerUnit * Screen.height);
        aimTraverse = traverse;
        aimElevation = elevation;
    }

    // The gunship mission M-04 bought (180 of the 200 wings) and started from its briefing.
    static UIManager StartGunship(string prefsFile, out GunshipFireCtrl gunship)
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-04");
        Tap(ui, "StartButton");
        Assert.Equal("M-04", ui.MissionsMng.CrtMission.MissionCode);
        gunship = Object.FindObjectOfType<GunshipFireCtrl>();
        return ui;
    }

    // The markers display's marker of that aim point type (its prefab is MarkerTarget + the type).
    static Transform AimMarker(UIManager ui, AimPoint.TypeAim type)
    {
        foreach (Transform marker in ui.GamePanel.MarkDisplay.ParentMarkers)
        {
            if (marker.name.StartsWith("MarkerTarget" + (int)type))
                return marker;
        }
        return null;
    }

    // The game panel's GUNSHIP sub-mode switches the gunship to its aim view (the
    // camera under the fuselage, the aim marker in the middle), the mouse wheel zooms it in, and
    // with the view dragged onto the truck the fire key's rounds wreck it.
    [Fact]
    public void GunshipAimModeZoomsFiresAndDestroysTheTruck()
    {
        UIManager ui = StartGunship(prefsFile, out GunshipFireCtrl gunship);
        Assert.Contains("[SubModeButton1] ( ) GUNSHIP", ScreenPrinter.Print(ui));
        Tap(ui, "SubModeButton1");
        FollowCams cams = Useful.UseFollowCams;
        Assert.Same(gunship, ui.GamePanel.InAimMode);
        Assert.Equal(CamPivot.Flavour.Weapon_Top, cams.CrtCamPivot.Flavo);
        Assert.Equal(30f, Useful.ClampAngle180(cams.CrtCamPivot.transform.localEulerAngles.x), 1);
        Transform marker = AimMarker(ui, AimPoint.TypeAim.Center);
        Assert.True(new Vector2(marker.localPosition.x, marker.localPosition.y).magnitude < 2f, "aim marker at " + marker.localPosition);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[Fire01] FIRE 1 | 300", screen);
        Assert.DoesNotContain("[CargoDropButton]", screen);

        // Two notches of the wheel: two zoom levels, a quarter of the view's 60 degrees.
        Input.SetAxis("Mouse ScrollWheel", 1f);
        EngineLoop.Frames(2);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        EngineLoop.Frames(60);
        Assert.InRange(Camera.main.fieldOfView, 14f, 16f);

        Damageable truck = GameObject.Find("TargetTruck").GetComponent<Damageable>();
        Input.SetAxis("Fire", 1f);
        UICamera.Press(new Vector3(400f, 300f, 0f));
        for (int i = 0; i < 600 && !truck.IsFullyDestroyed; i++)
        {
            AimAt(ui, truck.transform.position);
            EngineLoop.Frame();
        }
        UICamera.Release();
        Input.SetAxis("Fire", 0f);
        Assert.True(truck.IsFullyDestroyed);
        int ammo = gunship.Turrets[0].Guns[0].AmmoCount;
        Assert.InRange(ammo, 1, 290);
        EngineLoop.Frame();
        Assert.Contains("[Fire01] FIRE 1 | " + ammo, ScreenPrinter.Print(ui));
        errors.AssertNone();
    }

    // ORBIT circles the point the aim looks at (its marker shown), LINE flies on straight. A drag on
    // the aim view turns it no further than the mode's limits (60 degrees either side, 10 to 80
    // down). Back in the pilot's mode the aim mode ends: the aim markers go and the autopilot's
    // forced orbit roll is released.
    [Fact]
    public void OrbitAndLineTheAimStopsAtTheModeLimitsAndEndsInThePilotsMode()
    {
        UIManager ui = StartGunship(prefsFile, out GunshipFireCtrl gunship);
        Tap(ui, "SubModeButton1");
        AircraftAIInput ai = gunship.GetComponent<AircraftAIInput>();
        Assert.Equal(gunship.RollAngleInOrbit, ai.ForceRollAngle);
        Tap(ui, "SetOrbitButton");
        Assert.True(gunship.IsInOrbit);
        Assert.NotNull(AimMarker(ui, AimPoint.TypeAim.Orbit));
        Tap(ui, "SetLinearButton");
        Assert.False(gunship.IsInOrbit);
        Assert.Null(AimMarker(ui, AimPoint.TypeAim.Orbit));
        Transform pivot = Useful.UseFollowCams.CrtCamPivot.transform;
        Drag(new Vector3(400f, 300f, 0f), new Vector3(7200f, 7200f, 0f));
        EngineLoop.Frames(120);
        Assert.Equal(60f, Useful.ClampAngle180(pivot.localEulerAngles.y), 1);
        Assert.Equal(10f, Useful.ClampAngle180(pivot.localEulerAngles.x), 1);
        Drag(new Vector3(400f, 300f, 0f), new Vector3(-7200f, -7200f, 0f));
        EngineLoop.Frames(120);
        Assert.Equal(-60f, Useful.ClampAngle180(pivot.localEulerAngles.y), 1);
        Assert.Equal(80f, Useful.ClampAngle180(pivot.localEulerAngles.x), 1);
        Assert.NotNull(AimMarker(ui, AimPoint.TypeAim.Gun));

        Tap(ui, "ModeButton1");
        Assert.Null(ui.GamePanel.InAimMode);
        Assert.NotEqual(CamPivot.Flavour.Weapon_Top, Useful.UseFollowCams.CrtCamPivot.Flavo);
        Assert.Null(AimMarker(ui, AimPoint.TypeAim.Center));
        Assert.Null(AimMarker(ui, AimPoint.TypeAim.Gun));
        Assert.Equal(0f, ai.ForceRollAngle);
        errors.AssertNone();
    }

    // The airdrop mission M-03 bought (150 of the 200 wings) and started from its briefing: the
    // cargo plane with its two crates in the bay, front and rear.
    static UIManager StartAirdrop(string prefsFile, out CargoBay bay)
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-03");
        Tap(ui, "StartButton");
        Assert.Equal("M-03", ui.MissionsMng.CrtMission.MissionCode);
        bay = Object.FindObjectOfType<CargoBay>();
        Assert.Equal(2, bay.Items.Count);
        return ui;
    }

    // The cargo plane flies the airdrop mission: DROP is refused while the flat door is
    // shut; with it opened (the FLAT DOOR misc button) DROP sends both crates out the back, their
    // parachutes open and bring them down slowly onto the runway, and the plane flies on through
    // the gates to the mission's end.
    [Fact]
    public void CargoPlaneDropsItsCratesOnParachutesThatLandAndFliesTheMission()
    {
        UIManager ui = StartAirdrop(prefsFile, out CargoBay bay);
        Assert.Contains("[MiscButton1] FLAT DOOR", ScreenPrinter.Print(ui));
        Tap(ui, "CargoDropButton");
        Assert.Contains("CAN'T DROP CARGO!", ScreenPrinter.Print(ui));
        Assert.Equal(2, bay.Items.Count);

        Tap(ui, "MiscButton1");
        EngineLoop.Frames(60);
        Tap(ui, "CargoDropButton");
        CargoItemParachute[] crates = Object.FindObjectsOfType<CargoItemParachute>();
        EngineLoop.Frames(180);
        Assert.Empty(bay.Items);
        foreach (CargoItemParachute crate in crates)
        {
            Assert.Equal(Parachute.State.Gliding, crate.Parachute.CrtState);
            Assert.True(crate.Parachute.ParaContainer.gameObject.activeInHierarchy);
            // Under the canopy it falls at about its terminal speed (35 km/h).
            Assert.InRange(-crate.GetComponent<Rigidbody>().velocity.y, 3f, 35f / 3.6f * 1.5f);
        }

        for (int i = 0; i < 3000 && System.Array.Exists(crates, c => c.Parachute.CrtState != Parachute.State.Idle); i++)
            EngineLoop.Frame();
        foreach (CargoItemParachute crate in crates)
        {
            // Where it lies in the world (the origin floats with the camera).
            Vector3 pos = Useful.UseWorldContainer.ConvertToWorldCont(crate.transform.position);
            Assert.True(pos.y < 1f && Mathf.Abs(pos.x) < 20f && Mathf.Abs(pos.z) < 600f, "crate at " + pos);
            Assert.Equal(Parachute.State.Idle, crate.Parachute.CrtState);
        }
        MissionsManager mng = ui.MissionsMng;
        for (int i = 0; i < 1500 && mng.MissionOver == 0; i++)
            EngineLoop.Frame();
        Assert.Equal(1, mng.MissionOver);
        errors.AssertNone();
    }

    // TRANSFER needs the flat door open and another cargo bay behind it. The drop takes the crates
    // from the back: a crate that may not be dropped at the back blocks the one before it (a
    // warning, nothing goes); once it may, the back one goes out first.
    [Fact]
    public void TransferNeedsAnotherBayAndTheBackCrateGoesFirstUnlessItIsFixed()
    {
        UIManager ui = StartAirdrop(prefsFile, out CargoBay bay);
        CargoItem front = bay.Items[0], back = bay.Items[1];
        Tap(ui, "TransferCargoButton");
        Assert.Contains("CAN'T TRANSFER CARGO!", ScreenPrinter.Print(ui));
        Tap(ui, "MiscButton1");
        EngineLoop.Frames(60);
        Tap(ui, "TransferCargoButton");
        Assert.Contains("NO OTHER CARGO BAY", ScreenPrinter.Print(ui));
        Assert.Equal(2, bay.Items.Count);
        back.CanBeAirdropped = false;
        Tap(ui, "CargoDropButton");
        Assert.Contains("CAN'T DROP CARGO!", ScreenPrinter.Print(ui));
        Assert.False(front.InDropOut);

        back.CanBeAirdropped = true;
        Tap(ui, "CargoDropButton");
        EngineLoop.Frames(120);
        Assert.Empty(bay.Items);
        // Out first, it was left further behind the plane flying north.
        Assert.True(back.transform.position.z < front.transform.position.z - 5f, "back " + back.transform.position + " front " + front.transform.position);
        errors.AssertNone();
    }

    // The sling-load mission M-05 bought (150 of the 200 wings) and started from its briefing: the
    // hook tilt-wing on the runway, wings up, the crate 8 m to its right.
    static UIManager StartSlingLoad(string prefsFile, out CargoHook hook, out CargoItem crate)
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-05");
        Tap(ui, "StartButton");
        Assert.Equal("M-05", ui.MissionsMng.CrtMission.MissionCode);
        hook = Object.FindObjectOfType<CargoHook>();
        crate = GameObject.Find("SlingCrate").GetComponent<CargoItem>();
        return ui;
    }

    // The pilot holds the tilt-wing at a height with the throttle keys (more or less thrust), at
    // most 3 m/s up or down, for some frames.
    static void Hover(CargoHook hook, float height, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            float climb = Mathf.Clamp(0.3f * (height - hook.VTOLPhys.Position.y), -3f, 3f);
            Input.SetAxis("Throttle", Mathf.Clamp(0.3f * (climb - hook.VTOLPhys.Velocity.y), -1f, 1f));
            EngineLoop.Frame();
        }
    }

    // The tilt-wing lifts off beside the crate, HOOK lowers the rope, ATTACH hooks the
    // crate, the tilt-wing lifts it off the runway and carries it along, ATTACH again lets it go
    // and it falls back, and HOOK reels the rope in.
    [Fact]
    public void TiltWingHooksTheSlingLoadCarriesItAndLetsItGo()
    {
        UIManager ui = StartSlingLoad(prefsFile, out CargoHook hook, out CargoItem crate);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[HookButton] HOOK", screen);
        Assert.Contains("[HookAttachButton] ATTACH", screen);

        // Lift off with the throttle.
        for (int i = 0; i < 40 && hook.VTOLPhys.GroundDist < 5f; i++)
            Hover(hook, 12f, 15);
        Assert.False(hook.VTOLPhys.IsGrounded);
        Tap(ui, "HookButton");
        for (int i = 0; i < 40 && hook.RopeExtendedState != 2; i++)
            Hover(hook, 12f, 15);
        Assert.Equal(2, hook.RopeExtendedState);
        Tap(ui, "HookAttachButton");
        Assert.True(hook.HasHookedItem);
        Assert.Equal(9.5f, hook.VTOLPhys.AdditionalDragFactor, 3);

        // Climbing away (drifting north), the rope holds the crate a few metres over the ground
        // under the tilt-wing: it is carried along.
        Vector3 start = crate.transform.position;
        Hover(hook, 40f, 900);
        Vector3 carried = crate.transform.position, vtol = hook.VTOLPhys.Position;
        Assert.True(carried.y > 1.5f && (carried - start).magnitude > 50f, "crate from " + start + " to " + carried);
        Assert.True(new Vector2(carried.x - vtol.x, carried.z - vtol.z).magnitude < 15f, "crate " + carried + " under " + vtol);

        Tap(ui, "HookAttachButton");
        Assert.False(hook.HasHookedItem);
        Hover(hook, 60f, 600);
        Assert.InRange(crate.transform.position.y, -0.2f, 0.5f);
        Tap(ui, "HookButton");
        Hover(hook, 60f, 600);
        Assert.Equal(0, hook.RopeExtendedState);
        Assert.Equal(1f, hook.VTOLPhys.AdditionalDragFactor, 3);
        errors.AssertNone();
    }

    // HOOK is refused while the tilt-wing stands on the runway, and ATTACH does nothing without the
    // rope out; with the rope out 60 m up, the crate is out of the hook's reach.
    [Fact]
    public void TheHookIsRefusedOnTheGroundAndReachesOnlyNearbyLoads()
    {
        UIManager ui = StartSlingLoad(prefsFile, out CargoHook hook, out CargoItem crate);
        Tap(ui, "HookButton");
        Assert.Contains("CAN'T DEPLOY HOOK WHILE LANDED!", ScreenPrinter.Print(ui));
        Assert.Equal(0, hook.RopeExtendedState);
        Tap(ui, "HookAttachButton");
        Assert.False(hook.HasHookedItem);

        Hover(hook, 60f, 1200);
        Tap(ui, "HookButton");
        Hover(hook, 60f, 300);
        Assert.Equal(2, hook.RopeExtendedState);
        Tap(ui, "HookAttachButton");
        Assert.False(hook.HasHookedItem);
        Assert.Contains("HOOK TOO FAR FROM ANY ITEM!", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }
}
