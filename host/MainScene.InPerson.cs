// The IN-PERSON mission, T-04 (a walk to the aircraft and around it, the tilt-wing showcase beside it) and the game panel's person and vehicle controls.
using System.Collections.Generic;
using UnityEngine;

public static partial class MainScene
{
    public const string InPersonCode = "T-04";

    /// <summary>
    /// The IN-PERSON mission's objects: the person (the player) 2.4 m left of the parked aircraft,
    /// facing its cabin door; the aircraft (the player's second controllable), parked with its engine
    /// off and its cabin door open; the training module
    /// (the aircraft's id 1, mode 2: the walk-around, its doors closed, its engine running and the
    /// person at its controls; on a replay once unlocked, its walk box 0 forced past); the tilt-wing
    /// showcase 10 m to the person's right, its three spots ahead of the person's line (z 91, 88,
    /// 85). Its two triggers, which the module completes, are counted as the steps the mission is
    /// won by.
    /// </summary>
    private static void AddInPersonMission(MissionsManager mng)
    {
        Mission m = System.Array.Find(mng.Missions, x => x.MissionCode == InPersonCode);
        m.MissionObjects.Add(TrainingObj(0, "Person", new Vector3(-18f, 0.05f, 101f), (Mission.MsTypeParam.UserControlled, "0")));
        m.MissionObjects[0].EncodeLocation(new Vector3(-18f, 0.05f, 101f), new Vector3(0f, 90f, 0f));
        m.MissionObjects.Add(TrainingObj(1, "DoorTrainer", new Vector3(-15f, 1.325f, 100f), (Mission.MsTypeParam.UserControlled, "1"),
            (Mission.MsTypeParam.EnginesInitialRPM, "0"), (Mission.MsTypeParam.DoorsInitialStates, "0")));
        m.MissionObjects.Add(TrainingObj(2, "InPersonTraining", null, (Mission.MsTypeParam.ModMissionData, "1; 2; 0")));
        m.MissionObjects.Add(TrainingObj(3, "VTOLShowcase", new Vector3(-14.4f, 0f, 88f)));
        foreach (CheckpointTrigger trigger in Resources.Load<GameObject>("Missions/" + InPersonCode).GetComponentsInChildren<CheckpointTrigger>(true))
        {
            trigger.Visible = true;
        }
    }

    /// <summary>
    /// The in-person training's module: its tutorial's first box (the walk up) ends once the person
    /// has walked 1.5 m, up to the aircraft, with the module's OnEnableInteraction; the second asks
    /// for the walk-around (door closed, engine started, the controls taken) until both triggers
    /// are done.
    /// </summary>
    private static GameObject BuildInPersonTraining()
    {
        GameObject tutorialGo = new GameObject("InPersonTutorial");
        Tutorial tutorial = tutorialGo.AddComponent<Tutorial>();
        tutorial.ForMobiles = false;
        tutorial.SequenceBoxes = new List<Tutorial.TutorialBox>
        {
            TutorialBox(tutorialGo.transform, "WalkBox", "Walk to the aircraft. The tilt-wing model to your right shows its wings and blades.", false,
                Tutorial.InteractionType.NoSlowdown, "OnEnableInteraction",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.DistTraveled_mm, Tutorial.ComparisonType.Countdown, 1500) }),
            TutorialBox(tutorialGo.transform, "WalkAroundBox", "Keep its cabin door closed, start its engine at the propeller, then sit in the captain's seat and take the controls.", false,
                Tutorial.InteractionType.NoSlowdown, "",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 2) }),
        };
        EngineLoop.MarkPrefab(tutorialGo);

        GameObject go = new GameObject("InPersonTraining");
        go.AddComponent<ModInPersonTraining>().PrefabTutorial = tutorialGo;
        return go;
    }

    /// <summary>
    /// The person's and the vehicle's controls as the HUD prefab has them: each control module's
    /// widgets in one container it shows only for its own kind of controllable, the hidden misc
    /// buttons' parent hidden, the person's three interaction buttons ("InteractButton0".."2") and
    /// slider ("InteractSlider"),
    /// the vehicle's buttons joined to their handlers and its "LeaveVehicleButton".
    /// </summary>
    private static void AddPersonAndVehicleControls(UIManager ui)
    {
        PanelGame panel = ui.GamePanel;
        ModulePersonUI person = panel.GetModule<ModulePersonUI>();
        person.InteractButtons = new ButtonGeneric[3];
        for (int i = 0; i < person.InteractButtons.Length; i++)
        {
            GameObject go = Child(person.transform, "InteractButton" + i, false);
            go.AddComponent<BoxCollider>();
            ButtonGeneric button = go.AddComponent<ButtonGeneric>();
            UISprite back = Child(go.transform, "Back").AddComponent<UISprite>();
            back.transform.localScale = new Vector3(80f, 60f, 1f);
            button.Sprites = new UIWidget[] { back, Child(go.transform, "Light").AddComponent<UISprite>() };
            button.IdxFirstFrontSprite = 1;
            button.Label = Label(go.transform, "Label", "");
            button.BttnMessage = go.AddComponent<UIButtonMessage>();
            button.BttnCollider = go.GetComponent<BoxCollider>();
            person.InteractButtons[i] = button;
        }
        // The interaction's slider as the settings' sliders, its bar from its place (the module packs
        // it from the left), in front of the joysticks' areas so a press reaches it; its label above it.
        UISlider slider = person.InteractSlider;
        slider.transform.localPosition = new Vector3(0f, 0f, -1f);
        BoxCollider bar = slider.gameObject.AddComponent<BoxCollider>();
        bar.center = new Vector3(50f, 0f, 0f);
        bar.size = new Vector3(100f, 10f, 1f);
        slider.foreground = Child(slider.transform, "Foreground").transform;
        slider.foreground.localScale = new Vector3(100f, 10f, 1f);
        slider.fullSize = new Vector2(100f, 10f);
        person.InteractSliderLabel.transform.parent = slider.transform;
        person.InteractSliderLabel.transform.localPosition = new Vector3(50f, 20f, 0f);
        person.RotateJoystick.functionName = "ReceiveRotateInput";
        person.MoveJoystick.functionName = "ReceiveMoveInput";
        // The floating joysticks take the left (move) and right (rotate) halves of the screen; a drag
        // of 90 pixels is full deflection; the arrow turns and stretches on its own pivot.
        foreach (AxFloatingJoystick joystick in new[] { person.MoveJoystick, person.RotateJoystick })
        {
            BoxCollider area = joystick.gameObject.AddComponent<BoxCollider>();
            area.center = new Vector3(joystick == person.MoveJoystick ? -320f : 320f, 0f, 0f);
            area.size = new Vector3(640f, 720f, 1f);
            joystick.maxDisplacement = new Vector2(90f, 90f);
            joystick.arrowSprite.parent = Child(joystick.transform, "Arrow").transform;
        }
        person.JumpButton.functionName = "ReceiveJumpInput";
        person.ParachuteButton.functionName = "ReceiveParaInput";

        ModuleVehicleUI vehicle = panel.GetModule<ModuleVehicleUI>();
        vehicle.SteerJoystick.functionName = "ReceiveSteerInput";
        vehicle.ThrottleJoystick.functionName = "ReceiveThrottleInput";
        vehicle.BrakesButton.functionName = "ReceiveBrakesInput";
        vehicle.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
        vehicle.AutoBrakesButton.functionName = "ReceiveAutoBrakesInput";
        vehicle.ReverseButton.functionName = "ReceiveReverseInput";
        vehicle.TrailerCouplingButton.target = vehicle.gameObject;
        vehicle.TrailerCouplingButton.functionName = "OnReceiveCouplingOrder";
        Button(vehicle.transform, "LeaveVehicleButton", "LEAVE", vehicle.gameObject, "OnSwitchVehicleToInPerson");

        panel.GetModule<ModuleMechanicalCommonUI>().HiddenMiscButtonsParent.gameObject.SetActive(false);
        foreach (ModuleGameUI module in new ModuleGameUI[] { panel.GetModule<ModuleMechanicalCommonUI>(), panel.GetModule<ModuleAircraftCtrlsUI>(), panel.GetModule<ModuleAircraftScreensUI>(), vehicle, person })
        {
            Transform controls = Child(module.transform, "Controls").transform;
            foreach (Transform t in new List<Transform>(module.transform.GetComponentsInChildren<Transform>(true)))
            {
                if (t.parent == module.transform && t != controls)
                {
                    t.parent = controls;
                }
            }
            module.UIContainers = new[] { controls.gameObject };
        }
    }
}
