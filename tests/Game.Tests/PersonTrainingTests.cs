// Jobs 18 (in-person training), 34 (switching controllables) and 24's showcase half (a person tilting the VTOL model) run through the game's own code: a scene mission started as the briefing's START does, its HUD buttons, the person UI and the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class PersonTrainingTests : EngineTest, IDisposable
{
    readonly ITestOutputHelper output;
    readonly ScriptErrors errors = new ScriptErrors();

    public PersonTrainingTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    void IDisposable.Dispose()
    {
        errors.Dispose();
        Input.ResetAll();
        Dispose();
    }

    // Frames until the condition holds (false if the time runs out first).
    static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        for (float t = 0f; t < maxSeconds; t += 1f / 60f)
        {
            if (done())
            {
                return true;
            }
            EngineLoop.Frame();
        }
        return done();
    }

    // ---------- job 18: in-person training ----------

    /// <summary>
    /// The door aircraft flown by the player: its cockpit's damage screen is the scene's (the one
    /// the cockpit creates when the aircraft becomes the current controllable).
    /// </summary>
    static GameObject DoorAircraft()
    {
        GameObject go = VehiclesRigs.BuildDoorAircraft("Aircraft");
        go.GetComponent<AircraftCockpit>().UIScreenDMGPrefabName = "Screens/DMG";
        return go;
    }

    /// <summary>
    /// The in-person training's module: its tutorial's first box (a walk to the aircraft) ends after
    /// half a second with the module's OnEnableInteraction; the second box is the one a player who
    /// already bought the in-person flights skips.
    /// </summary>
    static GameObject InPersonTrainingPrefab()
    {
        GameObject tutorialGo = new GameObject("InPersonTutorial");
        Tutorial tutorial = tutorialGo.AddComponent<Tutorial>();
        tutorial.ForMobiles = false;
        tutorial.SequenceBoxes = new List<Tutorial.TutorialBox>
        {
            Box(tutorialGo.transform, "WalkBox", "Walk to the aircraft.", "OnEnableInteraction", 2000),
            Box(tutorialGo.transform, "DoorBox", "Open the cabin door, close it, start the engine and take the seat.", "", 600000),
        };
        EngineLoop.MarkPrefab(tutorialGo);

        GameObject go = CargoRigs.Inactive("InPersonTraining");
        CargoRigs.Add<ModInPersonTraining>(go).PrefabTutorial = tutorialGo;
        return go;
    }

    static Tutorial.TutorialBox Box(Transform tutorial, string name, string text, string onExit, int exitAfterMs)
    {
        GameObject box = CargoRigs.Child(tutorial, name, Vector3.zero);
        box.SetActive(false);
        CargoRigs.Child(box.transform, Tutorial.NameInfoTextLabel, Vector3.zero).AddComponent<UILabel>().text = text;
        return new Tutorial.TutorialBox
        {
            MessageBox = box,
            Interaction = Tutorial.InteractionType.NoSlowdown,
            EventReceiver = new Useful.EventReceivers { CallbackFunction = onExit },
            EnterConditions = new List<Tutorial.Condition> { new Tutorial.Condition { Type = Tutorial.ConditionType.TimeWait_ms, Comp = Tutorial.ComparisonType.BiggerEqual, Value = 0 } },
            ExitConditions = new List<Tutorial.Condition> { new Tutorial.Condition { Type = Tutorial.ConditionType.TimeWait_ms, Comp = Tutorial.ComparisonType.BiggerEqual, Value = exitAfterMs } },
        };
    }

    /// <summary>
    /// The training scene: the person (the player) 2.4 m left of the parked door aircraft, facing its
    /// cabin door; the module (its data: the aircraft's id 2, the mode, the box to skip); two silent
    /// triggers the module completes; the in-person unlock on sale for the given wings.
    /// </summary>
    UIManager InPersonTraining(int mode, int unlockCost, out Mission mission, out ButtonGeneric[] buttons)
    {
        const string code = "TRAIN-INPERSON";
        UIManager ui = VehiclesRigs.Scene(code,
            new VehiclesRigs.Obj { Name = "Person", Prefab = VehiclesRigs.BuildPerson("Person"), Type = MissionsManager.PrefabType.Person, Position = new Vector3(-18f, 0.05f, 101f), Heading = 90f, Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Aircraft", Prefab = DoorAircraft(), Type = MissionsManager.PrefabType.Aircraft, Position = new Vector3(-15f, 1.325f, 100f), Params = new[] { VehiclesRigs.OtherControllable } },
            new VehiclesRigs.Obj { Name = "InPersonTraining", Prefab = InPersonTrainingPrefab(), Type = MissionsManager.PrefabType.Mod, Params = new[] { new Mission.MsParam(Mission.MsTypeParam.ModMissionData, "2; " + mode + "; 1") } });
        MissionsManager mng = ui.MissionsMng;
        GameObject route = new GameObject(code);
        Checkpoint previous = null;
        for (int id = 1; id <= 2; id++)
        {
            CheckpointTrigger cp = CargoRigs.Child(route.transform, "Cp0" + id, Vector3.zero).AddComponent<CheckpointTrigger>();
            cp.Id = id;
            cp.TypeCheckpoint = Checkpoint.CheckType.Trigger;
            cp.Previous = previous;
            previous = cp;
        }
        Resources.Add("Missions/" + code, route);
        // The scene's in-person unlock (free there) on sale for the given wings, coded as the
        // missions manager's Awake codes the listed costs.
        mng.FindUnlock(mng.InPersonUnlockId).Cost = mng.EncodeExternalW(unlockCost);
        EngineLoop.Frames(Program.FramesPerStep);
        buttons = VehiclesRigs.InteractButtons(ui.GamePanel.GetModule<ModulePersonUI>());
        Assert.Equal(200, mng.GetCrtNumW());
        mission = VehiclesRigs.Start(ui, code);
        return ui;
    }

    [Fact]
    public void InPersonTraining_PaysForTheUnlockWhenTheWingsSuffice_AndTheOpenedDoorCompletesTheWalkIn()
    {
        UIManager ui = InPersonTraining(1, 150, out Mission mission, out ButtonGeneric[] buttons);
        MissionsManager mng = ui.MissionsMng;
        Interior interior = VehiclesRigs.Find<Interior>(mission, "Aircraft");
        Assert.NotNull(mission.MissionObjects[2].GameObjReference.GetComponent<ModInPersonTraining>());
        Assert.Same(VehiclesRigs.Find<PersonUserInput>(mission, "Person"), mission.CrtControllable);

        // Walking up: the interaction is frozen, the door offers nothing yet, nothing is charged.
        EngineLoop.Frames(10);
        Assert.False(buttons[0].gameObject.activeInHierarchy);
        Assert.Equal(ActionUnlock.Locked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));

        // The walk box ends: the in-person flights are bought (150 of the 200 wings) and kept.
        Assert.True(RunUntil(() => buttons[0].gameObject.activeInHierarchy, 4f), "no door button");
        Assert.Equal(50, mng.GetCrtNumW());
        Assert.True(PlayerPrefs.HasKey(mng.InPersonUnlockId));
        Assert.Equal(ActionUnlock.Unlocked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));
        Assert.Equal("CABIN DOOR", ui.GamePanel.GetModule<ModulePersonUI>().InteractTitle.text);
        Assert.Equal(0, mng.NumCheckpointsReached);

        // The door opened through the person UI: both triggers are done, the training is won.
        Tap(ui, "InteractButton0");
        Assert.True(RunUntil(() => interior.CheckAnyDoorOpen(), 2f));
        Assert.True(RunUntil(() => mng.MissionOver != 0, 3f), "not ended, " + mng.NumCheckpointsReached + " reached");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(2, mng.NumCheckpointsReached);
        errors.AssertNone();
    }

    [Fact]
    public void InPersonTraining_WithTooFewWingsStaysLocked_AndTheWalkAroundWaitsForTheSeatTaken()
    {
        UIManager ui = InPersonTraining(2, 250, out Mission mission, out ButtonGeneric[] buttons);
        MissionsManager mng = ui.MissionsMng;
        AircraftPhysics aircraft = VehiclesRigs.Find<AircraftPhysics>(mission, "Aircraft");

        // The walk box ends: 200 wings do not buy a 250 unlock; nothing is charged or stored.
        EngineLoop.Frames(10);
        Assert.False(buttons[0].gameObject.activeInHierarchy);
        Assert.True(RunUntil(() => buttons[0].gameObject.activeInHierarchy, 4f), "no door button");
        Assert.Equal(200, mng.GetCrtNumW());
        Assert.False(PlayerPrefs.HasKey(mng.InPersonUnlockId));
        Assert.Equal(ActionUnlock.Locked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));

        // Walk-around: the doors are all closed, so the first trigger is done at once; the second
        // waits for the engines and for the player at the aircraft's controls.
        Assert.True(RunUntil(() => mng.NumCheckpointsReached == 1, 2f), "first trigger not done");
        EngineLoop.Frames(30);
        Assert.Equal(1, mng.NumCheckpointsReached);
        Assert.Contains("take the seat", ScreenPrinter.Print(ui));
        // (The parked aircraft's engine runs: what the module waits for is the player at its controls.)
        Assert.True(aircraft.EnginesActiveRatio >= 0.8f);

        // The player takes the aircraft (its mode button): the last trigger.
        Tap(ui, "ModeButton2");
        Assert.Same(aircraft.GetComponent<Controllable>(), mission.CrtControllable);
        Assert.True(RunUntil(() => mng.MissionOver != 0, 3f), "not ended, " + mng.NumCheckpointsReached + " reached");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(2, mng.NumCheckpointsReached);
        errors.AssertNone();
    }

    [Fact]
    public void InPersonTraining_ForAPlayerWhoBoughtItBefore_SkipsTheListedBoxAndChargesNothing()
    {
        PlayerPrefs.SetInt("FREE-FLIGHT-IN-PERSON", 1);
        UIManager ui = InPersonTraining(2, 150, out Mission mission, out ButtonGeneric[] buttons);
        MissionsManager mng = ui.MissionsMng;

        // The walk box ends: still unlocked, nothing charged; the listed box is forced past.
        Assert.True(RunUntil(() => buttons[0].gameObject.activeInHierarchy, 4f), "no door button");
        Assert.Equal(ActionUnlock.Unlocked, mng.CheckSavedUnlockStatus(mng.InPersonUnlockId, false));
        Assert.True(RunUntil(() => mng.NumCheckpointsReached == 1, 2f), "first trigger not done");
        EngineLoop.Frames(30);
        Assert.Equal(200, mng.GetCrtNumW());
        Assert.DoesNotContain("take the seat", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }

    // ---------- job 34: switching controllables ----------

    [Fact]
    public void ModeButtonsAndThePanelsSwitchesMoveInputCameraAndUIBetweenTheAircraftAndThePerson()
    {
        UIManager ui = VehiclesRigs.Boot("SWITCH",
            new VehiclesRigs.Obj { Name = "Aircraft", Prefab = DoorAircraft(), Type = MissionsManager.PrefabType.Aircraft, Position = new Vector3(-15f, 1.325f, 100f), Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Person", Prefab = VehiclesRigs.BuildPerson("Person"), Type = MissionsManager.PrefabType.Person, Position = new Vector3(-25f, 0.05f, 100f), Params = new[] { VehiclesRigs.OtherControllable } });
        Mission mission = VehiclesRigs.Start(ui, "SWITCH");
        PanelMainGame panel = (PanelMainGame)ui.GamePanel;
        ModulePersonUI personUI = panel.GetModule<ModulePersonUI>();
        AircraftUserInput aircraft = VehiclesRigs.Find<AircraftUserInput>(mission, "Aircraft");
        PersonUserInput person = VehiclesRigs.Find<PersonUserInput>(mission, "Person");
        FollowCams cams = Useful.UseFollowCams;

        // The aircraft is flown; one mode button per controllable, named after it.
        Assert.Same(aircraft, mission.CrtControllable);
        Assert.Equal(ControlStatus.Active, aircraft.State);
        Assert.True(panel.ModeButtons[0].Checkbox.gameObject.activeSelf && panel.ModeButtons[1].Checkbox.gameObject.activeSelf);
        Assert.False(panel.ModeButtons[2].Checkbox.gameObject.activeSelf);
        Assert.Equal(aircraft.name, panel.ModeButtons[0].Label.text);
        Assert.Equal(person.name, panel.ModeButtons[1].Label.text);
        Assert.False(cams.IsCrtPivotPerson);
        Assert.Null(personUI.RotateJoystick.eventReceiver);

        // The second mode button: the person walks, the camera is at its eyes, its UI takes the input.
        Tap(ui, "ModeButton2");
        Assert.Same(person, mission.CrtControllable);
        Assert.Equal(ControlStatus.Active, person.State);
        Assert.Equal(ControlStatus.NoUserInput, aircraft.State);
        Assert.True(cams.IsCrtPivotPerson);
        Assert.Same(person.transform, cams.CrtCamPivot.transform.parent);
        Assert.Equal(PanelGame.UIMechanism.PersonControl, panel.CrtUIMechanism);
        Assert.Same(person.gameObject, personUI.RotateJoystick.eventReceiver);

        // The stick now walks the person; the aircraft's throttle no longer listens.
        AircraftPhysics phys = (AircraftPhysics)aircraft.PhysSystem;
        float throttle = phys.Throttle;
        Vector3 start = person.transform.position;
        Input.SetAxis("Pitch", 1f);
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(60);
        Input.ResetAll();
        output.WriteLine("person {0} -> {1}, throttle {2} -> {3}", start, person.transform.position, throttle, phys.Throttle);
        Assert.True((person.transform.position - start).magnitude > 0.5f, "person did not walk");
        Assert.Equal(throttle, phys.Throttle);

        // Back to the aircraft as a seat does it (ChangeModeByPhysSystem): the first button checked.
        panel.StartCoroutine(panel.ChangeModeByPhysSystem(phys));
        EngineLoop.Frames(Program.FramesPerStep);
        Assert.Same(aircraft, mission.CrtControllable);
        Assert.True(panel.ModeButtons[0].Checkbox.isChecked);
        Assert.Equal(ControlStatus.Active, aircraft.State);
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.False(cams.IsCrtPivotPerson);
        Assert.Null(personUI.RotateJoystick.eventReceiver);
        // Flown again, the same throttle axis moves its lever.
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(60);
        Input.ResetAll();
        Assert.True(phys.Throttle > throttle + 0.2f, "throttle " + phys.Throttle);

        // And out again as leaving a vehicle does (SwitchToInPerson finds the person itself).
        panel.SwitchToInPerson();
        EngineLoop.Frames(Program.FramesPerStep);
        Assert.Same(person, mission.CrtControllable);
        Assert.True(panel.ModeButtons[1].Checkbox.isChecked);
        Assert.True(cams.IsCrtPivotPerson);

        // The first mode button takes the aircraft back.
        Tap(ui, "ModeButton1");
        Assert.Same(aircraft, mission.CrtControllable);
        Assert.False(cams.IsCrtPivotPerson);
        errors.AssertNone();
    }

    // ---------- job 24: the tilt-wing showcase, in person ----------

    /// <summary>
    /// The tilt-wing showcase model: a wing axle with two rotors (two blades each, extending along
    /// their local X and pitching about it), and three spots a person looks at, 3 m apart along its
    /// left side: the wings, the blades' length and their pitch.
    /// </summary>
    static GameObject BuildVTOLShowcase(string name)
    {
        GameObject root = CargoRigs.Inactive(name);
        root.layer = Useful.AircraftLayer;
        CargoRigs.Child(root.transform, "Body", new Vector3(0f, 1f, 0f)).AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 10f);
        VTOLDemo demo = CargoRigs.Add<VTOLDemo>(root);
        Transform axle = CargoRigs.Child(root.transform, "WingAxle", new Vector3(0f, 2.2f, 0f)).transform;
        demo.WingAxles = new[] { axle };
        demo.BladesPositiveExt = new Transform[2];
        demo.BladesNegativeExt = new Transform[2];
        demo.Blades = new Transform[4];
        for (int i = 0; i < 2; i++)
        {
            Transform hub = CargoRigs.Child(axle, "Rotor" + i, new Vector3(i == 0 ? -4f : 4f, 0f, 1.2f)).transform;
            demo.BladesPositiveExt[i] = CargoRigs.Child(hub, "BladePos", Vector3.zero).transform;
            demo.BladesNegativeExt[i] = CargoRigs.Child(hub, "BladeNeg", Vector3.zero).transform;
            demo.Blades[2 * i] = CargoRigs.Child(demo.BladesPositiveExt[i], "Blade", Vector3.zero).transform;
            demo.Blades[2 * i + 1] = CargoRigs.Child(demo.BladesNegativeExt[i], "Blade", Vector3.zero).transform;
        }
        PersonVTOLInteract interact = CargoRigs.Add<PersonVTOLInteract>(root);
        (string title, PersonInteraction.TypeItem type, float z)[] spots =
        {
            ("WINGS", PersonInteraction.TypeItem.Wings, 3f), ("BLADES_LENGTH", PersonInteraction.TypeItem.BladesLen, 0f), ("BLADES_PITCH", PersonInteraction.TypeItem.BladesAng, -3f),
        };
        interact.Items = Array.ConvertAll(spots, s => new PersonInteraction.InteractiveItem
        {
            Params = s.title, ItemType = s.type,
            Container = CargoRigs.Child(root.transform, s.title, new Vector3(-1.2f, 1.7f, s.z)).transform,
            Spheres = new[] { new Vector4(0f, 0f, 0f, 0.8f) },
        });
        return root;
    }

    [Fact]
    public void PersonAtTheTiltWingShowcaseTiltsItsWingsAndSetsItsBladesWithThePersonUIsSlider()
    {
        UIManager ui = VehiclesRigs.Boot("VTOL-SHOW",
            new VehiclesRigs.Obj { Name = "Person", Prefab = VehiclesRigs.BuildPerson("Person"), Type = MissionsManager.PrefabType.Person, Position = new Vector3(-18f, 0.05f, 103f), Heading = 90f, Params = new[] { VehiclesRigs.Player } },
            new VehiclesRigs.Obj { Name = "Showcase", Prefab = BuildVTOLShowcase("Showcase"), Type = MissionsManager.PrefabType.Misc, Position = new Vector3(-15f, 0f, 100f) });
        ModulePersonUI module = ui.GamePanel.GetModule<ModulePersonUI>();
        VehiclesRigs.InteractButtons(module);
        Mission mission = VehiclesRigs.Start(ui, "VTOL-SHOW");
        PersonPhysics person = VehiclesRigs.Find<PersonPhysics>(mission, "Person");
        VTOLDemo demo = VehiclesRigs.Find<VTOLDemo>(mission, "Showcase");
        UISlider slider = module.InteractSlider;
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);

        // Standing before a spot: its title and the slider at the model's value; sliding moves the model.
        Transform spot = new GameObject("Spot").transform;
        Action<float, string, string> lookAt = (z, title, label) =>
        {
            spot.position = new Vector3(-18f, 0.05f, z);
            spot.rotation = Quaternion.Euler(0f, 90f, 0f);
            person.ResetPos(spot);
            Assert.True(RunUntil(() => module.InteractTitle.gameObject.activeInHierarchy && module.InteractTitle.text == title, 2f), "not on " + title + ": " + module.InteractTitle.text);
            Assert.True(slider.gameObject.activeInHierarchy);
            Assert.Equal(label, module.InteractSliderLabel.text);
        };

        lookAt(103f, "WINGS", "WINGS ANGLE");
        Assert.Equal(0f, slider.sliderValue);
        slider.sliderValue = 0.5f;
        Assert.Equal(0.5f, demo.CrtWingsAngRelative);
        Assert.Equal(-45f, Useful.ClampAngle180(demo.WingAxles[0].localEulerAngles.x), 2);
        slider.sliderValue = 1f;
        Assert.Equal(-90f, Useful.ClampAngle180(demo.WingAxles[0].localEulerAngles.x), 2);

        lookAt(100f, "BLADES LENGTH", "BLADES LENGTH");
        slider.sliderValue = 0.5f;
        Assert.Equal(0.5f, demo.CrtBladesExtRelative);
        Assert.Equal(0.84f, demo.BladesPositiveExt[1].localPosition.x, 3);
        Assert.Equal(-0.84f, demo.BladesNegativeExt[1].localPosition.x, 3);
        Assert.Equal(1f, demo.CrtWingsAngRelative);

        lookAt(97f, "BLADES PITCH", "BLADES PITCH");
        slider.sliderValue = 0.25f;
        Assert.Equal(0.25f, demo.CrtBladesAngRelative);
        Assert.Equal(20f, Useful.ClampAngle180(demo.Blades[0].localEulerAngles.x), 2);
        Assert.Equal(0.5f, demo.CrtBladesExtRelative);

        // Back at the wings, the slider shows the model's angle again.
        lookAt(103f, "WINGS", "WINGS ANGLE");
        Assert.Equal(1f, slider.sliderValue);
        errors.AssertNone();
    }
}
