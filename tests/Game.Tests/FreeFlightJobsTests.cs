// The hangar, free flight, its map and the ads consent as the program runs them: tapped widgets, the game's own loop.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class FreeFlightJobsTests : EngineTest
{
    private static Mission FreeFlight(UIManager ui)
    {
        return ui.MissionsMng.FindMission(Mission.UniqueIdFreeFlight);
    }

    [Fact]
    public void AircraftTab_ShowsTheViewerAircraftSpecs_OrbitsIt_WorksGearAndLiveries()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);

        Tap(ui, "AircraftTab");

        Assert.Equal(Mission.TypeGameplay.Viewer, ui.MissionsMng.CrtMission.TypeOfMission);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("== AircraftMenu ==", screen);
        Assert.Contains("Name: Hopper", screen);
        Assert.Contains("MaxSpeed: 260 km/h / 140 kn   162 mph", screen);
        Assert.Contains("TakeoffDist: 300 m / 984 ft", screen);
        Assert.Contains("[LiveryButton] 1/2", screen);
        AircraftPhysics hopper = ui.MissionsMng.CrtMission.GetComponentOfMissionObject<AircraftPhysics>(0);
        AircraftPhysics tiltwing = ui.MissionsMng.CrtMission.GetComponentOfMissionObject<AircraftPhysics>(1);
        Assert.False(tiltwing.gameObject.activeSelf);
        // The camera eases into an orbit of the shown aircraft at the menu's distance.
        EngineLoop.Frames(120);
        FollowCams cams = ui.Cams;
        Assert.Equal(CamPivot.Flavour.Free_Orbit, cams.CrtCamPivot.Flavo);
        Assert.Equal(ui.AircraftMenu.DefaultCamDist, Vector3.Distance(cams.transform.position, cams.CrtCamPivot.transform.position), 1);

        Assert.Equal(1, hopper.GearStateByAnimation);
        Tap(ui, "LandingGearButton");
        Assert.True(hopper.GearStateByAnimation < 0, "the gear moves");
        Assert.Equal(0, hopper.FlapsIndex);
        EngineLoop.Frames(180);
        Assert.Equal(0, hopper.GearStateByAnimation);
        // Lowering the gear again sets full flaps, as the specs' "gear & flaps" shows them.
        Tap(ui, "LandingGearButton");
        EngineLoop.Frames(180);
        Assert.Equal(1, hopper.GearStateByAnimation);
        Assert.Equal(hopper.IdxFlapsFull, hopper.FlapsIndex);

        Tap(ui, "LiveryButton");
        Assert.Equal("HopperRed", hopper.GetComponent<MatIllumOcc>().GetLiveryMaterial().name);
        Assert.Contains("[LiveryButton] 2/2", ScreenPrinter.Print(ui));

        Tap(ui, "TiltwingButton");
        screen = ScreenPrinter.Print(ui);
        Assert.Contains("Name: Tiltwing", screen);
        Assert.Contains("TWRatio: 1.12  (VTOL)", screen);
        Assert.True(tiltwing.gameObject.activeSelf);
        Assert.False(hopper.gameObject.activeSelf);
    }

    [Fact]
    public void FreeFlight_OpensWhenEarnedAndPaid_AndStartsWithTheChosenAircraftPlaceAndTime()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        int wings = ui.MissionsMng.GetCrtNumW();
        Assert.Equal(LockState.Locked, FreeFlight(ui).LockStatus);

        // Locked items ask first and are paid for on YES when the wings suffice.
        Tap(ui, "StartAIRPORT-EAST");
        Assert.Contains("MessageLabel: UNLOCK START LOCATION 'EAST AIRFIELD' FOR 120 WINGS?", ScreenPrinter.Print(ui));
        Tap(ui, "YesButton");
        Assert.Equal(wings - 120, ui.MissionsMng.GetCrtNumW());
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("ParamsCrtName: 'EAST AIRFIELD' START LOCATION", screen);
        Assert.Contains("[OnBackRunway] ON / 27", screen);
        Tap(ui, "OnBackRunway");
        Tap(ui, "PRESET-NIGHT");
        Tap(ui, "YesButton");
        Tap(ui, "Tiltwing");
        Tap(ui, "YesButton");
        Assert.Equal(wings - 120 - 100 - 300, ui.MissionsMng.GetCrtNumW());
        Assert.Null(ui.FreeFlightMenu.AircraftItems[1].Lock);

        // START wants the licence (250), more than is left: not bought, the menu stays.
        Tap(ui, "FreeFlightTab");
        Tap(ui, "StartFreeFlightButton");
        Assert.Equal(LockState.Locked, FreeFlight(ui).LockStatus);
        Assert.Contains("NOT ENOUGH WINGS", ScreenPrinter.Print(ui));
        Assert.Equal(Mission.TypeGameplay.Menu, ui.MissionsMng.CrtMission.TypeOfMission);

        // One more rewarded video pays it.
        Tap(ui, "CoinsTab");
        Assert.True(RunUntil(() => ui.AdsSystem.HasMobRewardedAd, 20f), "no rewarded ad");
        Tap(ui, "WatchRewardedAdButton");
        EngineLoop.Frames(4 * 60);
        Tap(ui, "FreeFlightTab");
        StartFreeFlight(ui);

        Mission ff = ui.MissionsMng.CrtMission;
        Assert.Equal(LockState.Unlocked, ff.LockStatus);
        Assert.Equal(wings - 120 - 100 - 300 + AdsSystem.RewardedAdsNumWings - 250, ui.MissionsMng.GetCrtNumW());
        Assert.True(ui.GamePanel.gameObject.activeInHierarchy);
        // The tilt-wing stands at the start of the east airfield's runway 27, heading west, at night.
        AircraftPhysics aircraft = ff.CrtControllable.GetComponent<AircraftPhysics>();
        Assert.Equal(FreeFlightScene.TiltwingName, aircraft.name);
        Airport east = Array.Find(Useful.UseWorldContainer.Airports, a => a.UnlockId == FreeFlightScene.EastAirportId);
        PathSegment firstSegment = east.Runways[0].BackDir.FirstPoint.SegmentsOut[0];
        Vector3 start = firstSegment.GetPosition(0.1f) + Vector3.down * PathPoint.HeightFromGround + Vector3.up * aircraft.GroundClearance;
        Assert.True(Vector3.Distance(start, aircraft.transform.position) < 2f, "at " + aircraft.transform.position + ", not " + start);
        Assert.Equal(270f, aircraft.Heading, 0);
        Assert.Equal(2, ff.TimeOfDayPreset);
        Assert.True(Useful.UseTimeWeatherMng.LowLighting);
    }

    [Fact]
    public void PauseMenuMap_ShowsTheAircraft_AndSetsALandingRunwayAndACustomCheckpoint()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Mission ff = StartFreeFlight(ui);
        AircraftPhysics aircraft = ff.CrtControllable.GetComponent<AircraftPhysics>();

        Tap(ui, "PauseButton");

        MapDisplay map = ui.PauseMenu.Map;
        Assert.True(map.gameObject.activeInHierarchy);
        Assert.Contains("[FocusPlayerButton] FOCUS ON / AIRCRAFT", ScreenPrinter.Print(ui));
        // The aircraft's marker, where the aircraft is on the map (world X/Z to map X/Y).
        Transform marker = map.ContainerMove.Find("MapAircraft(Clone)");
        Assert.NotNull(marker);
        Vector3 onMap = (aircraft.transform.position - Useful.UseWorldContainer.Origin) * map.ScaleFactor;
        Assert.Equal(onMap.x, marker.localPosition.x, 2);
        Assert.Equal(onMap.z, marker.localPosition.y, 2);

        // Landing runway: the runway end nearest the tapped place, the aircraft's (map centre).
        Tap(ui, "SetLandingRunwayButton");
        Tap(ui, "MapArea");
        Checkpoint landing = ff.GetCheckpointByType(Checkpoint.CheckType.Landing);
        Assert.NotNull(landing);
        Runway runway = Useful.UseWorldContainer.Airports[0].Runways[0];
        Vector3 centre = runway.MainDir.FirstPoint.Position + runway.MainDir.FirstPoint.Forward * (runway.Length + Runway.DistToTouchDownLoc) * 0.5f;
        Assert.True(Vector3.Distance(Useful.GetPlanarVector(centre), Useful.GetPlanarVector(landing.Position)) < 1f);

        // A custom checkpoint where the map is tapped: its centre, moved onto the island's centre
        // (between the home and the east airfields), 100 m above the ground.
        Tap(ui, "FocusIslandButton");
        Tap(ui, "AddPointButton");
        Tap(ui, "MapArea");
        Checkpoint free = ff.GetCheckpointByType(Checkpoint.CheckType.Free);
        Assert.NotNull(free);
        Vector3 islandCentre = Useful.UseWorldContainer.Islands[0].Centroid;
        Assert.True(Vector3.Distance(islandCentre + Vector3.up * 100f, free.Position) < 1f, "at " + free.Position);
        Assert.Equal(2, ff.NumCheckpoints);
        Assert.Contains("CrtPointLabel: 1 / 1", ScreenPrinter.Print(ui));

        // Back in flight, the route leads to the custom checkpoint, then to the landing.
        Tap(ui, "PauseMenuResume");
        Assert.Same(free, ff.FirstCrtCheckpoint);
        Assert.Same(free, landing.Previous);
    }

    [Fact]
    public void FirstRun_AsksForAdsConsent_YesLetsARewardedAdBeWatched_AndIsNotAskedAgain()
    {
        UIManager ui = Boot(prefsFile);
        Assert.Contains("== MessageBox ==", ScreenPrinter.Print(ui));
        // Unanswered, no ad is loaded.
        EngineLoop.Frames(12 * 60);
        Tap(ui, "CoinsTab");
        Assert.Contains("[WatchRewardedAdButton] (off)", ScreenPrinter.Print(ui));

        Tap(ui, "YesButton");
        Assert.Equal(3, PlayerPrefs.GetInt("GDPRConsent"));
        EngineLoop.Frames(12 * 60);
        Tap(ui, "MissionsTab");
        Tap(ui, "CoinsTab");
        Tap(ui, "WatchRewardedAdButton");
        EngineLoop.Frames(4 * 60);
        Assert.Equal(200 + AdsSystem.RewardedAdsNumWings, ui.MissionsMng.GetCrtNumW());

        ui = Restart(prefsFile);
        Assert.DoesNotContain("== MessageBox ==", ScreenPrinter.Print(ui));
        Assert.Equal(3, ui.AdsSystem.GDPRConsent);
    }

    [Fact]
    public void RunwayStartCode_CarriesToAOneRunwayAirfield_AndAnApproachStartsInFlightBeforeTheFarApproachPoint()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        // The approach of runway 18 (the home runway's back direction, code -10) ...
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "ApproachBack");
        Assert.Contains("[ApproachBack] APPROACH / 18", ScreenPrinter.Print(ui));
        // ... carried to the east airfield, whose only runway is runway 0 as well: its approach of 27.
        Tap(ui, "StartAIRPORT-EAST");
        Tap(ui, "YesButton");
        Assert.Equal("-10", ui.FreeFlightMenu.StartLocItems[2].Params[0].PValue);
        StartFreeFlight(ui);

        AircraftPhysics aircraft = ui.MissionsMng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();
        Airport east = Array.Find(Useful.UseWorldContainer.Airports, a => a.UnlockId == FreeFlightScene.EastAirportId);
        Path back = east.Runways[0].BackDir;
        PathPoint far = back.FirstPoint.SegmentsOut[0].PointEnd.SegmentsIn[1].PointStart.SegmentsIn[0].PointStart;
        Vector3 start = far.Position + Vector3.up * ui.FreeFlightMenu.ApproachAddedAltitude;
        // In flight at 400 m over the far approach point, a few seconds along the approach.
        Assert.True(aircraft.IsAirborne);
        Assert.InRange(aircraft.transform.position.y - start.y, -15f, 15f);
        Assert.True(Vector3.Distance(start, aircraft.transform.position) < 150f, "at " + aircraft.transform.position + ", not " + start);
        Assert.Equal(270f, aircraft.Heading, 0);
    }

    [Fact]
    public void Vehicles_CannotBeBoughtBeforeTheInPersonMission_ThenAreOfferedForTheirPrice()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        int wings = ui.MissionsMng.GetCrtNumW();

        Tap(ui, "Truck4x4");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("MessageLabel: To be able to unlock vehicles you must first play the 4-th mission called 'IN-PERSON'", screen);
        Assert.Contains("[OkButton] OK", screen);
        Tap(ui, "OkButton");
        Assert.Equal(wings, ui.MissionsMng.GetCrtNumW());

        // The in-person mission, walked up to its door, opens the vehicles.
        WalkUpInPerson(ui);
        Tap(ui, "FreeFlightTab");
        Tap(ui, "Truck4x4");
        Assert.Contains("MessageLabel: UNLOCK VEHICLE 'Truck4x4' FOR 150 WINGS?", ScreenPrinter.Print(ui));
        Tap(ui, "YesButton");
        Assert.Equal(wings - 150, ui.MissionsMng.GetCrtNumW());
        Assert.Null(ui.FreeFlightMenu.VehicleItems[0].Lock);
        Assert.True(ui.FreeFlightMenu.VehicleItems[0].IsUsed);
    }

    [Fact]
    public void BoughtLicenceAndItems_StayBoughtAfterARestart()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        int wings = ui.MissionsMng.GetCrtNumW() - 100 - 250;
        StartFreeFlight(ui, "PRESET-NIGHT");
        Assert.Equal(wings, ui.MissionsMng.GetCrtNumW());

        ui = Restart(prefsFile);

        Assert.Equal(LockState.Unlocked, FreeFlight(ui).LockStatus);
        Tap(ui, "FreeFlightTab");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[PRESET-NIGHT] NIGHT\n", screen.Replace("\r", ""));
        Assert.Contains("[StartAIRPORT-EAST] EAST AIRFIELD | LOCKED", screen);
        Assert.Equal(wings, ui.MissionsMng.GetCrtNumW());
        // START opens free flight without paying again.
        StartFreeFlight(ui);
        Assert.Equal(wings, ui.MissionsMng.GetCrtNumW());
    }
}
