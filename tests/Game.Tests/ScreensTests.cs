// What the screens show, played from the start program: a crash and the debug panel's damage on the flight model, the end message across missions, the pause map's markers, the FPS limits, the hangar's toggles and speeds, terrain detail and the camera view a mission starts in.
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// Each test boots the program on its prefs file and drives it by taps, clicks, axes and fixed
/// frames. It checks both the printed screen and component state, and most tests end by asserting
/// that the scripts logged no errors.
/// </summary>
public class ScreensTests : EngineTest
{
    /// <summary>
    /// One fixed step of 1/50 s, so a frame count times Dt is seconds. For example, Frames(25, Dt)
    /// is half a second.
    /// </summary>
    const float Dt = 1f / 50f;

    // T-03 (its unlock paid from the starting wings): the trainer on a long final, 60 m up at 150 km/h.
    static AircraftPhysics StartLanding(UIManager ui)
    {
        // Tap asserts that an active widget of that name exists, so a locked or missing T-03 fails
        // here with that widget's name.
        Tap(ui, "T-03");
        Tap(ui, "StartButton");
        // Confirms the tap started T-03 and not some other mission before the physics system is
        // cast to AircraftPhysics.
        Assert.Equal("T-03", ui.MissionsMng.CrtMission.MissionCode);
        return (AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;
    }

    static string[] WarningLines(UIManager ui)
    {
        // Keeps each label as its own entry, so DoesNotContain matches whole warning lines rather
        // than a substring of joined text.
        return ui.GamePanel.WarnDisplay.MessageLabels.Select(l => l.text).ToArray();
    }

    // T-03's trainer, its landing light on (the game panel's MAIN LIGHT), flown nose down into the
    // ground: the mission fails, every bulb breaks and the light goes out, the wing is torn off as
    // loose debris kept by the damaged-parts manager, the wreck gets its box; the engine spins
    // down and no flight warnings are left once the last ones fade.
    [Fact]
    public void ACrashIntoTheGround_TearsTheCraftApartBreaksItsLightsStopsTheEngineAndTheWarnings_AndFailsTheMission()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartLanding(ui);
        ObjectLights lights = phys.GetComponent<ObjectLights>();
        // The printed screen must list MiscButton1 with its MAIN / LIGHT label before it is tapped
        // to turn the landing light on.
        Assert.Contains("[MiscButton1] MAIN / LIGHT", ScreenPrinter.Print(ui));
        Tap(ui, "MiscButton1");
        Assert.True(lights.LightSource.enabled);
        Assert.DoesNotContain(lights.Bulbs, b => b.IsBroken);
        Input.SetAxis("Throttle", 1f);
        // 25 frames of full throttle is half a second, enough for the engine to pass 1000 RPM.
        EngineLoop.Frames(25, Dt);
        Assert.True(phys.Engines[0].AbsoluteRPM > 1000f);

        // Nose hard down and banked into the ground.
        SetPitchAxis(-1f);
        Input.SetAxis("Roll", 1f);
        // Capped at 500 frames (10 s), and it stops as soon as the craft counts as fully
        // destroyed, so the checks below see the first wrecked frame.
        for (int i = 0; i < 500 && !phys.IsFullyDestroyed; i++)
            EngineLoop.Frame(Dt);
        // Clears the pitch and roll axes so the later frames run with no stick input.
        Input.ResetAll();
        Assert.Equal(-1, ui.MissionsMng.MissionOver);
        Assert.Contains("LEVEL FAILED", ScreenPrinter.Print(ui));
        Assert.True(phys.IsFullyDestroyed);
        Assert.All(lights.Bulbs, b => Assert.True(b.IsBroken));
        Assert.False(lights.LightSource.enabled);
        // The wing is looked up under the damaged-parts manager's wrecks parent, not under the
        // aircraft, so finding it there shows it was detached.
        Transform wing = Useful.UseDamagedPartsMng.WrecksParent.Find("WingMesh");
        Assert.Equal(Useful.WrecksLayer, wing.gameObject.layer);
        Assert.NotNull(wing.GetComponent<Rigidbody>());
        Assert.NotNull(wing.GetComponent<DamagedPart>());
        Assert.NotNull(phys.transform.Find("AfterDestroyedBox"));

        // 400 frames (8 s) give the engine time to spin below 1 RPM and the last warnings time to
        // fade.
        EngineLoop.Frames(400, Dt);
        Assert.True(phys.Engines[0].AbsoluteRPM < 1f, "rpm " + phys.Engines[0].AbsoluteRPM);
        Assert.DoesNotContain("STALL!", WarningLines(ui));
        Assert.DoesNotContain("BANK ANGLE!", WarningLines(ui));
        errors.AssertNone();
    }

    [Fact]
    public void TheDebugPanelsLeftWingDamage_RollsTheAircraftLeft()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        AircraftPhysics phys = StartLanding(ui);
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(50, Dt);
        // After one second of throttle the roll must lie within ±5°, a level baseline so that the
        // later roll comes from the damage.
        Assert.InRange(phys.RollAngle * Mathf.Rad2Deg, -5f, 5f);

        // "Left Wing": the panel's first column, second row at 1280 x 720.
        Click(new Vector3(300f, 720f - 440f, 0f));
        // Polls for up to 2 s (100 frames), and the failure message reports the reached roll in
        // degrees.
        Assert.True(RunUntil(() => Mathf.Abs(phys.RollAngle) * Mathf.Rad2Deg > 10f, 2f), "roll " + phys.RollAngle * Mathf.Rad2Deg);
    }

    [Fact]
    public void TheEndMessage_IsGoneAfterARestart_AndInTheNextMission()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        // 20 frames let the mission settle before the debug panel is clicked.
        EngineLoop.Frames(20, Dt);
        // The debug panel's "Full Fuselage" wrecks the aircraft.
        Click(new Vector3(440f, 720f - 590f, 0f));
        // Two frames are enough for the end message with its cause line to appear.
        EngineLoop.Frames(2, Dt);
        Assert.Contains("CAUSE: Aircraft destroyed", ScreenPrinter.Print(ui));

        Tap(ui, "EndPauseButton");
        Tap(ui, "EndMenuRestart");
        EngineLoop.Frames(10, Dt);
        string screen = ScreenPrinter.Print(ui);
        // After the restart neither the failure title nor the cause line may still be printed.
        Assert.DoesNotContain("LEVEL FAILED", screen);
        Assert.DoesNotContain("CAUSE:", screen);

        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        EngineLoop.Frames(10, Dt);
        Assert.DoesNotContain("LEVEL FAILED", ScreenPrinter.Print(ui));
        // The message title's object itself must be inactive, not just empty of text.
        Assert.False(ui.GamePanel.MsgDisplay.Title.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ThePauseMap_ShowsTheAircraftAndTheCheckpointsWhereTheyAre()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        EngineLoop.Frames(20, Dt);
        Tap(ui, "PauseButton");

        MapDisplay map = ui.PauseMenu.Map;
        // Markers sit at (world position − origin) × ScaleFactor, with world z becoming the
        // marker's local y. For example, 100 m north of the origin at ScaleFactor 0.01 gives local
        // y = 1.
        Vector3 origin = Useful.UseWorldContainer.Origin;
        Transform aircraft = map.ContainerMove.Find("MapAircraft(Clone)");
        Assert.True(aircraft.gameObject.activeInHierarchy);
        Vector3 onMap = (ui.MissionsMng.CrtMission.CrtControllable.transform.position - origin) * map.ScaleFactor;
        Assert.Equal(onMap.x, aircraft.localPosition.x, 2);
        Assert.Equal(onMap.z, aircraft.localPosition.y, 2);

        // Cast<Transform> enumerates the direct children of ContainerMove, so only marker clones
        // placed straight under it are counted.
        Transform[] cps = map.ContainerMove.Cast<Transform>().Where(t => t.name == "MapCheckpoint(Clone)").ToArray();
        Checkpoint[] gates = ui.MissionsMng.CrtMission.GetComponentsInChildren<Checkpoint>();
        // T-01 has exactly three checkpoints.
        Assert.Equal(3, gates.Length);
        foreach (Checkpoint gate in gates)
        {
            Vector3 at = (gate.FocalTrans.position - origin) * map.ScaleFactor;
            // Each gate needs some active marker within 0.01 in x and in z (as local y). The
            // markers may appear in any order.
            Assert.Contains(cps, t => t.gameObject.activeInHierarchy && Mathf.Abs(t.localPosition.x - at.x) < 0.01f && Mathf.Abs(t.localPosition.y - at.z) < 0.01f);
        }
    }

    [Fact]
    public void TheFPSLimits_AreOneAtATimeOrNone_AndKeptAfterARestart()
    {
        UIManager ui = Boot(prefsFile);
        Tap(ui, "SettingsButton");
        Tap(ui, "FPSLimit30Checkbox");
        // Ticking 40 while 30 is ticked must untick 30: only one limit at a time.
        Tap(ui, "FPSLimit40Checkbox");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[FPSLimit30Checkbox] ( )", screen);
        Assert.Contains("[FPSLimit40Checkbox] (x)", screen);
        Assert.Equal(40, Application.targetFrameRate);
        Tap(ui, "FPSLimit40Checkbox");
        // -1 is Unity's value for no frame-rate limit.
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.Contains("[FPSLimit40Checkbox] ( )", ScreenPrinter.Print(ui));
        // 30 is left ticked so that the restart can show the choice was saved.
        Tap(ui, "FPSLimit30Checkbox");

        // Quits (saving prefs) and boots again on the same prefs file.
        ui = Restart(prefsFile);
        Tap(ui, "SettingsButton");
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("[FPSLimit30Checkbox] (x)", screen);
        Assert.Contains("[FPSLimit40Checkbox] ( )", screen);
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void TheHangarsToggles_LightWhenOn_AndInteriorTurnsTheNearCameraOnAndOff()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "AircraftTab");
        EngineLoop.Frames(5);
        UISprite gear = Program.FindActive(ui, "LandingGearButton").transform.Find("Front").GetComponent<UISprite>();
        // A lit toggle is shown by its Front sprite being enabled. The gear starts down, so it is
        // lit.
        Assert.True(gear.enabled, "the gear is down");

        Tap(ui, "InteriorButton");
        Assert.True(ui.Cams.NearCamera.enabled);
        Tap(ui, "InteriorButton");
        Assert.False(ui.Cams.NearCamera.enabled);

        Tap(ui, "DoorsButton");
        // 120 frames give the door time to open before its toggle is checked.
        EngineLoop.Frames(120);
        Assert.True(Program.FindActive(ui, "DoorsButton").transform.Find("Front").GetComponent<UISprite>().enabled, "the door is open");
    }

    [Fact]
    public void TheHangarsSpeeds_ReadInKnotsInAviationUnits()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "SettingsButton");
        Tap(ui, "UnitsMeasureSlider");
        Tap(ui, "AircraftTab");
        // 260 km/h is 140 kn (260 / 1.852 ≈ 140.4) and 162 mph (260 / 1.609 ≈ 161.6).
        Assert.Contains("MaxSpeed: 260 km/h / 140 kn   162 mph", ScreenPrinter.Print(ui));
    }

    [Fact]
    public void TerrainDetailOff_SwapsTheIslandsMaterial()
    {
        UIManager ui = Boot(prefsFile);
        EngineLoop.Frames(5);
        Renderer terrain = Useful.UseWorldContainer.Islands[0].TerrainObjects[0].GetComponent<Renderer>();
        Assert.Equal("HomeIsland_0_3_Bump", terrain.sharedMaterial.name);

        Tap(ui, "SettingsButton");
        Tap(ui, "TerrainBumpCheckbox");
        Assert.Equal("HomeIsland_0_3_Diffuse", terrain.sharedMaterial.name);
        // Same checks that the swapped material is the very asset loaded from Resources, not a
        // copy with the same name.
        Assert.Same(Resources.Load<Material>("Materials/HomeIsland_0_3_Diffuse"), terrain.sharedMaterial);
    }

    [Fact]
    public void AViewDisabledInTheSettings_IsNotTheOneTheNextMissionStartsIn()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        // The camera key twice: the cockpit view, the third of three (the camera button reads it).
        for (int i = 0; i < 2; i++)
        {
            Input.SetButtonDown("Camera");
            // Two frames after each press let the camera switch before the next press.
            EngineLoop.Frames(2, Dt);
        }
        Assert.Equal(CamPivot.Flavour.Cockpit_Captain, ui.Cams.CrtCamPivot.Flavo);
        Assert.Contains("[CameraButton] 3 / 3", ScreenPrinter.Print(ui));
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");

        // The cockpit moved below the separator: disabled.
        Tap(ui, "SettingsButton");
        // Down3 moves the third view, the cockpit, below the separator, which disables it.
        Tap(ui, "Down3");
        Tap(ui, "MissionsTab");
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        EngineLoop.Frames(5, Dt);
        Assert.Equal(CamPivot.Flavour.Exterior, ui.Cams.CrtCamPivot.Flavo);
        // With the cockpit disabled only two views remain, and the mission starts in the exterior
        // one, the first of them.
        Assert.Contains("[CameraButton] 1 / 2", ScreenPrinter.Print(ui));
    }
}
