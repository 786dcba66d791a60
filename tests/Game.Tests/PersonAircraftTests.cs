// On foot at an aircraft: free flight's parked aircraft (door, engine, flaps, captain's seat, flying it, getting out) and tilt-wing (door ejected, wings, hook), T-04's walk-around and its replay, free flight's AutoReturn, a person leaving the flying transport on its parachute, and one walking out of the parked transport and Hopper through their opened cabin doors (the Hopper's shut one keeping it in).
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class PersonAircraftTests : EngineTest
{
    // The person turned by a press on the screen's right half moved sideways: 90 pixels turn it 170 degrees.
    internal static void Turn(float degrees)
    {
        UICamera.Press(new Vector3(1000f, 360f, 0f));
        Input.SetMousePosition(new Vector3(1000f + degrees * 90f / 170f, 360f, 0f));
        EngineLoop.Frames(30);
        UICamera.Release();
        EngineLoop.Frames(10);
    }

    // The stick held on an axis ("Pitch" forward/back, "Roll" sideways) until the condition holds, then let go.
    internal static bool Walk(string axis, float value, Func<bool> until, float seconds = 10f)
    {
        Input.SetAxis(axis, value);
        bool done = RunUntil(until, seconds);
        Input.SetAxis(axis, 0f);
        EngineLoop.Frames(10);
        return done;
    }

    // From beside the parked transport: back along it past its bay's side walls, then sideways into the bay to x.
    internal static void IntoTheTransportsBay(Func<Vector3> aboard, float x)
    {
        Assert.True(Walk("Pitch", -1f, () => aboard().z < -7.1f), "at " + aboard());
        Assert.True(Walk("Roll", 1f, () => aboard().x > x), "at " + aboard());
    }

    // Left to itself, the aircraft comes down to a stop on a runway, whole.
    static void LandsByItselfOnARunway(AircraftPhysics phys)
    {
        Assert.True(RunUntil(() => phys.IsGrounded && phys.Velo < 0.5f, 400f), "not landed: " + phys.GroundDist + " m up at " + phys.Velo + " m/s");
        Assert.False(phys.IsMostlyDestroyed);
        RaycastHit hit;
        Assert.True(Physics.Raycast(phys.transform.position, Vector3.down, out hit, 5f, 1 << Useful.RunwayLayer), "not on a runway");
    }

    // The title of the item the person faces ("" when none).
    internal static string Facing(UIManager ui)
    {
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();
        return module.InteractTitle.gameObject.activeInHierarchy ? module.InteractTitle.text : "";
    }

    // Sideways along the aircraft until the item is ahead (right: toward its tail).
    internal static void StepTo(UIManager ui, string title, float way)
    {
        Assert.True(Walk("Roll", way, () => Facing(ui) == title), "not at " + title + ": " + Facing(ui));
    }

    /// <summary>
    /// Free flight started with the chosen aircraft parked on the home airfield's stand, engines
    /// off; then on foot (ModeButton2): turned to face east and walked round its nose to 2.5 m off
    /// its left side, north of it.
    /// </summary>
    internal static PersonUserInput OnFootAtTheParkedAircraft(UIManager ui, string aircraft)
    {
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "StandsEngOff");
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        Tap(ui, "ModeButton2");
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Assert.Same(person, ui.MissionsMng.CrtMission.CrtControllable);
        Transform parked = FindNamed<AircraftPhysics>(aircraft).transform;
        Func<Vector3> at = () => parked.InverseTransformPoint(person.transform.position);
        Turn(-90f);
        Assert.True(Walk("Roll", -1f, () => at().z > 6f), "not past the nose");
        Assert.True(Walk("Pitch", -1f, () => at().x < -2.5f), "not beside it");
        return person;
    }

    [Fact]
    public void FreeFlight_AtTheParkedAircraft_ThePersonStartsItsEngineWorksItsDoorAndFlaps_SitsFliesItAndGetsOut()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, "Hopper");
        PersonUserInput person = OnFootAtTheParkedAircraft(ui, FreeFlightScene.HopperName);
        AircraftPhysics phys = FindNamed<AircraftPhysics>(FreeFlightScene.HopperName);
        Interior interior = phys.GetComponent<Interior>();
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();
        Assert.Equal(0f, phys.Engines[0].RPM);
        Assert.True(interior.CheckAnyDoorOpen(), "parked with its door shut");

        // At the propeller: STARTED starts the engine.
        StepTo(ui, "ENGINE", 0.3f);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[InteractButton0] STARTED", screen);
        Assert.Contains("BLADES PITCH", screen);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => phys.EnginesActiveRatio >= 0.8f && phys.Engines[0].RPM >= phys.EngineIdleRPM, 20f), "engine at " + phys.Engines[0].RPM);

        // At the cabin door (open when parked): OPENED shuts it, and opens it again.
        StepTo(ui, "CABIN DOOR", 0.3f);
        Assert.Contains("[InteractButton0] OPENED", ScreenPrinter.Print(ui));
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => interior.CheckAllDoorsClosed(), 3f), "not shut");
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => interior.CheckAnyDoorOpen(), 3f), "not opened");

        // At the left flap: the slider tapped at two thirds sets the landing flaps.
        StepTo(ui, "FLAPS", 0.3f);
        Assert.Contains("FLAPS POSITION", ScreenPrinter.Print(ui));
        Click(ScreenOf(ui, module.InteractSlider.gameObject, new Vector3(67f, 0f, 0f)));
        Assert.Equal(2, phys.FlapsIndex);

        // Back at the captain's seat: SEATED, then the flight panel ahead offers PILOT.
        StepTo(ui, "CAPTAIN SEAT", -0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => Facing(ui) == "FLIGHT PANEL", 2f), "seated facing " + Facing(ui));
        Assert.True(person.InSeatedMode);
        Assert.Contains("[InteractButton1] PILOT", ScreenPrinter.Print(ui));
        Tap(ui, "InteractButton1");
        EngineLoop.Frames(10);
        Assert.Same(phys, ui.MissionsMng.CrtMission.CrtControllable.PhysSystem);
        Assert.Contains("[Engine1Button] ENGINE 1", ScreenPrinter.Print(ui));

        // Flown: the throttle rolls it forward.
        Vector3 start = phys.transform.position;
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(200);
        Input.ResetAll();
        Assert.True(Vector3.Dot(phys.transform.position - start, phys.transform.forward) > 5f, "did not roll");

        // Out again: on foot, no longer seated, walking.
        Tap(ui, "ModeButton2");
        Assert.Same(person, ui.MissionsMng.CrtMission.CrtControllable);
        Assert.False(person.InSeatedMode);
        Assert.Contains("[JumpButton]", ScreenPrinter.Print(ui));
        start = person.transform.position;
        Assert.True(Walk("Pitch", 1f, () => (person.transform.position - start).magnitude > 2f, 2f), "not walking");
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_AtTheParkedTiltWing_ThePersonEjectsItsDoorTiltsItsWingsAndSwitchesItsHook()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        // The tilt-wing bought with a rewarded ad's wings.
        Tap(ui, "CoinsTab");
        Tap(ui, "WatchRewardedAdButton");
        EngineLoop.Frames(4 * 60);
        Tap(ui, "FreeFlightTab");
        Tap(ui, "Tiltwing");
        Tap(ui, "YesButton");
        OnFootAtTheParkedAircraft(ui, FreeFlightScene.TiltwingName);
        TiltWingPhysics phys = FindNamed<TiltWingPhysics>(FreeFlightScene.TiltwingName);
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();

        // At the cabin door (open when parked): shut, then EJECTED throws it off.
        StepTo(ui, "CABIN DOOR", 0.3f);
        Assert.Contains("[InteractButton1] EJECTED", ScreenPrinter.Print(ui));
        Interior interior = phys.GetComponent<Interior>();
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => interior.DoorsOperations[0].CrtDoorState == Interior.DoorState.Closed, 3f), "not shut");
        Tap(ui, "InteractButton1");
        Assert.Equal(Interior.DoorState.Removed, interior.DoorsOperations[0].CrtDoorState);

        // Behind the flap: the wings' slider, tapped at its middle, tilts them half way up.
        StepTo(ui, "WINGS", 0.3f);
        Assert.Contains("WINGS ANGLE", ScreenPrinter.Print(ui));
        Assert.Equal(0f, phys.NormalizedTgtThrustAng);
        Click(ScreenOf(ui, module.InteractSlider.gameObject, new Vector3(50f, 0f, 0f)));
        Assert.True(RunUntil(() => Mathf.Abs(Useful.ClampAngle180(phys.WingAxles[0].localEulerAngles.x) + 45f) < 1f, 6f),
            "wings at " + phys.WingAxles[0].localEulerAngles.x);

        // Further aft, the hook's switch: on the ground the hook stays in, with the warning.
        StepTo(ui, "CARGO HOOK", 0.3f);
        Tap(ui, "InteractButton0");
        EngineLoop.Frames(5);
        Assert.Contains("CAN'T DEPLOY HOOK WHILE LANDED!", ScreenPrinter.Print(ui));
        Assert.Equal(0, phys.GetComponent<CargoHook>().RopeExtendedState);
        errors.AssertNone();
    }

    [Fact]
    public void InPerson_EndsOnlyWithTheDoorClosedTheEngineRunningAndThePersonAtTheControls_AndAReplaySkipsTheWalk()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-04");
        Tap(ui, "StartButton");
        MissionsManager mng = ui.MissionsMng;
        AircraftPhysics phys = FindNamed<AircraftPhysics>("DoorTrainer");
        Interior interior = phys.GetComponent<Interior>();

        // Standing, nothing is offered and the vehicles stay locked; walking up to the aircraft
        // lifts their lock and its cabin door (open) answers.
        EngineLoop.Frames(150);
        Assert.Equal("", Facing(ui));
        Assert.Equal(ActionUnlock.Locked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));
        Assert.True(Walk("Pitch", 1f, () => Program.FindActive(ui, "InteractButton0") != null, 3f), "no door button");
        Assert.Equal(ActionUnlock.Unlocked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));
        Assert.Equal("CABIN DOOR", Facing(ui));
        Assert.Contains("MessageLabel: Keep its cabin door closed", ScreenPrinter.Print(ui));

        // At the controls (mode button) with the door open and the engine off: nothing done.
        Tap(ui, "ModeButton2");
        EngineLoop.Frames(60);
        Tap(ui, "ModeButton1");
        Assert.Equal(0, mng.NumCheckpointsReached);

        // The door shut: the first step.
        Assert.True(RunUntil(() => Facing(ui) == "CABIN DOOR", 2f));
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => mng.NumCheckpointsReached == 1, 3f), "door shut not counted");

        // The engine started: not yet over.
        StepTo(ui, "ENGINE", -0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => phys.EnginesActiveRatio >= 0.8f, 20f), "engine not started");
        EngineLoop.Frames(60);
        Assert.Equal(0, mng.MissionOver);

        // Seated in the captain's seat, PILOT: won.
        StepTo(ui, "CAPTAIN SEAT", 0.3f);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => Facing(ui) == "FLIGHT PANEL", 2f));
        Tap(ui, "InteractButton1");
        Assert.True(RunUntil(() => mng.MissionOver != 0, 3f), "not ended");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(2, mng.NumCheckpointsReached);

        // Played again: the walk box is passed at once, the door answering where the person stands.
        EngineLoop.Frames(60);
        Tap(ui, "EndPauseButton");
        Tap(ui, "EndMenuRestart");
        Assert.True(RunUntil(() => Facing(ui) == "CABIN DOOR", 1f), "walk box not skipped");
        Assert.DoesNotContain("Walk to the aircraft", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_TheAircraftWithAutoReturn_LeftInFlight_LandsByItself()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, "Hopper");
        Assert.Contains("[AutoReturn] AUTO RETURN", ScreenPrinter.Print(ui));
        Tap(ui, "AutoReturn");
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "HighAbove");
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        AircraftPhysics phys = FindNamed<AircraftPhysics>(FreeFlightScene.HopperName);
        Assert.True(phys.GroundDist > 1000f);

        // Left for the person on the ground: it flies itself down to a runway and stops there.
        Tap(ui, "ModeButton2");
        LandsByItselfOnARunway(phys);
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_ThePersonLeavingTheFlyingTransportByItsEjectedDoor_LandsOnTheParachute_WhileItLandsByItself()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, FreeFlightScene.TransportName);
        Tap(ui, FreeFlightScene.HopperName);
        Tap(ui, "AircraftNotUsedButton");
        Tap(ui, FreeFlightScene.TransportName);
        Tap(ui, "AutoReturn");
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "StandsEngOn");
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        PersonUserInput person = FindNamed<PersonUserInput>("Person");
        Func<Vector3> aboard = () => transport.transform.InverseTransformPoint(person.transform.position);

        // On foot beside the transport: back along it and sideways into its bay.
        Tap(ui, "ModeButton2");
        IntoTheTransportsBay(aboard, -0.3f);

        // Flown off and up; left with the person aboard, who walks up the bay to the cabin door.
        Tap(ui, "ModeButton1");
        Input.SetAxis("Throttle", 1f);
        Vector3 ahead = transport.transform.TransformPoint(new Vector3(0f, 300f, 3000f));
        Assert.True(RunUntil(() => { Steer(transport, ahead); return transport.GroundDist > 150f; }, 90f), "not up: " + transport.GroundDist);
        Input.ResetAll();
        Tap(ui, "ModeButton2");
        EngineLoop.Frames(30);
        Assert.True(Walk("Pitch", 1f, () => aboard().z > 0.3f), "at " + aboard());
        Turn(-90f);
        Interior interior = transport.GetComponent<Interior>();
        Assert.Equal(Interior.DoorState.Closed, interior.DoorsOperations[0].CrtDoorState);
        // The shut door keeps the person stepping toward it in.
        Assert.False(Walk("Pitch", 1f, () => aboard().x < -1.1f, 2f), "out through the shut door at " + aboard());
        Assert.NotNull(person.PhysSystem.IsOnProxyCollider);
        Assert.Equal("CABIN DOOR", Facing(ui));
        Tap(ui, "InteractButton1");
        Assert.Equal(Interior.DoorState.Removed, interior.DoorsOperations[0].CrtDoorState);

        // Out through the doorway: off the bay's floor, falling, the parachute offered and opened.
        Input.SetAxis("Pitch", 1f);
        Assert.True(RunUntil(() => Program.FindActive(ui, "ParachuteButton") != null, 5f), "not falling at " + aboard());
        Input.SetAxis("Pitch", 0f);
        Assert.Null(person.PhysSystem.IsOnProxyCollider);
        Assert.True(aboard().x < -1.1f);
        Tap(ui, "ParachuteButton");
        Assert.True(RunUntil(() => person.Parachute.CrtState == Parachute.State.Gliding, 3f), "no canopy");
        Assert.True(person.Parachute.ParaContainer.gameObject.activeSelf);

        // Down under the canopy, on its feet again (walking), while the transport still flies;
        // the transport then lands by itself on a runway.
        Assert.True(RunUntil(() => !person.InParachuteMode, 60f), "still under the canopy at " + person.transform.position);
        Assert.True(person.transform.up.y > 0.99f && person.PhysSystem.Velo < 0.5f);
        Assert.True(transport.IsAirborne);
        Vector3 landed = person.transform.position;
        Assert.True(Walk("Pitch", 1f, () => (person.transform.position - landed).magnitude > 2f, 2f), "not walking");
        LandsByItselfOnARunway(transport);
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_ThePersonInTheParkedTransport_OpensItsCabinDoorAndWalksOutThroughIt()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, FreeFlightScene.TransportName);
        Tap(ui, "StartAIRPORT-HOME");
        Tap(ui, "StandsEngOn");
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        AircraftPhysics transport = FindNamed<AircraftPhysics>(FreeFlightScene.TransportName);
        Interior.DoorOperation door = transport.GetComponent<Interior>().DoorsOperations[0];
        Func<Vector3> aboard = () => transport.transform.InverseTransformPoint(FindNamed<PersonUserInput>("Person").transform.position);

        // Into the bay from behind and up it to its front wall, then back to the shut cabin door and
        // turned to it: shut, it keeps the person in, the transport unmoved; opened, it slides forward
        // and lets the person out through the doorway.
        Tap(ui, "ModeButton2");
        IntoTheTransportsBay(aboard, -0.3f);
        Vector3 parked = transport.transform.position;
        Assert.False(Walk("Pitch", 1f, () => aboard().z > 3.6f, 6f), "past the bay's front at " + aboard());
        Assert.True(Walk("Pitch", -1f, () => aboard().z < 0.5f), "at " + aboard());
        Turn(-90f);
        Assert.Equal("CABIN DOOR", Facing(ui));
        Assert.Equal(Interior.DoorState.Closed, door.CrtDoorState);
        Assert.False(Walk("Pitch", 1f, () => aboard().x < -1.6f, 3f), "out through the shut door at " + aboard());
        Assert.True((transport.transform.position - parked).magnitude < 0.05f, "pushed to " + transport.transform.position);
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => door.CrtDoorState == Interior.DoorState.Open, 3f), "not opened");
        Assert.True(door.DoorCollider.transform.localPosition.z > 1.9f);
        Assert.True(Walk("Pitch", 1f, () => aboard().x < -1.6f, 3f), "not out at " + aboard());
        Assert.InRange(aboard().z, -0.2f, 1.2f);
        errors.AssertNone();
    }

    [Fact]
    public void FreeFlight_ThePersonInTheParkedHopper_IsKeptInByItsShutCabinDoor_AndWalksOutThroughItOpened()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, "Hopper");
        PersonUserInput person = OnFootAtTheParkedAircraft(ui, FreeFlightScene.HopperName);
        AircraftPhysics phys = FindNamed<AircraftPhysics>(FreeFlightScene.HopperName);
        Interior.DoorOperation door = phys.GetComponent<Interior>().DoorsOperations[0];
        Func<Vector3> at = () => phys.transform.InverseTransformPoint(person.transform.position);

        // In through the open cabin door, then turned back to it: shut, it keeps the person in; opened, it lets it out.
        Assert.True(Walk("Roll", 1f, () => at().z < 0.5f) && Walk("Pitch", 1f, () => at().x > 0f), "not in at " + at());
        Assert.NotNull(person.PhysSystem.IsOnProxyCollider);
        Turn(180f);
        Assert.Equal("CABIN DOOR", Facing(ui));
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => door.CrtDoorState == Interior.DoorState.Closed, 3f), "not shut");
        Assert.False(Walk("Pitch", 1f, () => at().x < -0.9f, 2f), "out through the shut door at " + at());
        // Slid aft along it, back to it.
        Assert.True(Walk("Roll", 1f, () => at().z > 0.4f) && Facing(ui) == "CABIN DOOR", Facing(ui) + " at " + at());
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => door.CrtDoorState == Interior.DoorState.Open, 3f), "not opened");
        Assert.True(Walk("Pitch", 1f, () => at().x < -1.5f), "not out at " + at());
        errors.AssertNone();
    }
}
