// The main scene's trainings: their missions listed after the others, their prefabs and checkpoint sets, and the landing training's module.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class MainScene
{
    // The trainings, after the missions: taxi, stall and engine failure open one after the other, and
    // the formation flight opens the search and the autopilot taxi.
    private static readonly MissionData[] TrainingsData =
    {
        new MissionData { Code = "TRAIN-TAXI", Title = "TAXI AND TAKE-OFF", Lock = LockState.Unlocked, Rewards = new[] { "30; TRAIN-STALL" },
            Briefing = "Taxi through the two gates, line up on the runway, take off and climb out through the gates ahead." },
        new MissionData { Code = "TRAIN-STALL", Title = "STALL RECOVERY", Lock = LockState.LockedAway, Rewards = new[] { "40; TRAIN-EMERGENCY" },
            Briefing = "Slow down until the wings stall, then recover: nose down and full power." },
        new MissionData { Code = "TRAIN-EMERGENCY", Title = "ENGINE FAILURE", Lock = LockState.LockedAway, Rewards = new[] { "80" },
            Briefing = "The engine has quit. Glide to the runway and land within 500 m of it." },
        new MissionData { Code = "TRAIN-FOLLOW", Title = "FORMATION", Lock = LockState.Unlocked, Rewards = new[] { "40; TRAIN-SIGNAL; TRAIN-AIROUTE" },
            Briefing = "Follow the leader along its route, staying within 200 m of it." },
        new MissionData { Code = "TRAIN-SIGNAL", Title = "SEARCH AND RESCUE", Lock = LockState.LockedAway, Rewards = new[] { "60" },
            Briefing = "Find the distress signal with the detector: fly over its source." },
        new MissionData { Code = "TRAIN-AIROUTE", Title = "AUTOPILOT TAXI", Lock = LockState.LockedAway, Rewards = new[] { "30" },
            Briefing = "Taxi through the gate; the autopilot then taxis on to the end of the route." },
    };

    // The scene's missions, the trainings last.
    private static IEnumerable<MissionData> AllMissionsData => MissionsData.Concat(TrainingsData);

    // The prefabs the trainings and IN-PERSON name, registered after the missions' ones (MissionPrefabs).
    private static readonly (string Name, string Asset, MissionsManager.PrefabType Type, Func<GameObject> Build)[] TrainingPrefabs =
    {
        ("TaxiTrainer", "Aircraft/TaxiTrainer", MissionsManager.PrefabType.Aircraft, BuildTaxiTrainer),
        ("AutoTrainer", "Aircraft/AutoTrainer", MissionsManager.PrefabType.Aircraft, BuildAutoTrainer),
        ("TaxiTakeoff", "Mods/TaxiTakeoff", MissionsManager.PrefabType.Mod, BuildTaxiTakeoffTraining),
        ("StallTraining", "Mods/StallTraining", MissionsManager.PrefabType.Mod, BuildStallTraining),
        ("LandingTraining", "Mods/LandingTraining", MissionsManager.PrefabType.Mod, BuildLandingTraining),
        ("EmergencyLanding", "Mods/EmergencyLanding", MissionsManager.PrefabType.Mod, BuildEmergencyLanding),
        ("FollowTraining", "Mods/FollowTraining", MissionsManager.PrefabType.Mod, BuildFollowTraining),
        ("SignalDetector", "Mods/SignalDetector", MissionsManager.PrefabType.Mod, BuildSignalDetector),
        ("AIRoute", "Mods/AIRoute", MissionsManager.PrefabType.Mod, () => new GameObject("AIRoute").AddComponent<ModAIRoute>().gameObject),
        ("SignalSource", "Misc/SignalSource", MissionsManager.PrefabType.Misc, () => new GameObject("SignalSource")),
        ("Person", "Persons/Person", MissionsManager.PrefabType.Person, () => Prefabs.BuildPerson("Person")),
        ("DoorTrainer", "Aircraft/DoorTrainer", MissionsManager.PrefabType.Aircraft, () => Prefabs.BuildDoorAircraft("DoorTrainer", TrainerDMGScreen)),
        ("InPersonTraining", "Mods/InPersonTraining", MissionsManager.PrefabType.Mod, BuildInPersonTraining),
        ("VTOLShowcase", "Misc/VTOLShowcase", MissionsManager.PrefabType.Misc, () => Prefabs.BuildVTOLShowcase("VTOLShowcase")),
        ("FollowRoute", "Paths/FollowRoute", MissionsManager.PrefabType.Path, () => BuildTrainingPath("FollowRoute",
            new[] { new PathSegment.Param(PathSegment.ParamKind.Flight, "180"), new PathSegment.Param(PathSegment.ParamKind.ExtendPath, "1000") },
            new Vector3(0f, 400f, -600f), new Vector3(0f, 400f, 900f), new Vector3(0f, 400f, 2400f))),
        ("TaxiRoute", "Paths/TaxiRoute", MissionsManager.PrefabType.Path, () => BuildTrainingPath("TaxiRoute",
            new[] { new PathSegment.Param(PathSegment.ParamKind.Taxiway) },
            new Vector3(0f, PathPoint.HeightFromGround, -490f), new Vector3(0f, PathPoint.HeightFromGround, -150f))),
    };

    /// <summary>
    /// The trainings' prefabs after the missions' ones, and the engine failure's reward, which asks
    /// for the landing within 500 m of the runway (the module's distance, Param01Mission).
    /// </summary>
    private static void AddTrainingPrefabs(MissionsManager mng)
    {
        List<MissionsManager.PrefabData> prefabs = new List<MissionsManager.PrefabData>(mng.Prefabs);
        foreach ((string name, string asset, MissionsManager.PrefabType type, Func<GameObject> build) in TrainingPrefabs)
        {
            prefabs.Add(new MissionsManager.PrefabData { Name = name, AssetName = asset, TypePrefab = type, DescriptionColor = Color.white });
            Resources.Add(asset, build());
        }
        mng.Prefabs = prefabs.ToArray();
        Mission.Reward landing = Array.Find(mng.Missions, m => m.MissionCode == "TRAIN-EMERGENCY").Rewards[0];
        landing.Description = "Land within 500 m of the runway";
        landing.Conditions |= Mission.Reward.TypeCondition.Special1;
        landing.CondParams = "500";
    }

    // The missions menu's icons of the trainings' own aircraft.
    private static void AddTrainingIcons(UIAtlas icons)
    {
        foreach ((string name, string asset, MissionsManager.PrefabType type, Func<GameObject> build) in TrainingPrefabs)
        {
            if (type == MissionsManager.PrefabType.Aircraft)
            {
                Rect rect = new Rect(0f, 0f, 120f, 60f);
                icons.spriteList.Add(new UIAtlas.Sprite { name = "Icon" + name, outer = rect, inner = rect });
            }
        }
    }

    // A mission object of a training prefab.
    private static Mission.MsObj TrainingObj(int id, string prefab, Vector3? position, params (Mission.MsTypeParam Type, string Value)[] prms)
    {
        Mission.MsObj mo = MsObj(id, prefab, position, 0f, prms);
        mo.PrefabIdx = MissionPrefabs.Length + Array.FindIndex(TrainingPrefabs, p => p.Name == prefab);
        return mo;
    }

    /// <summary>
    /// A training's mission objects: the player's aircraft, any other one and what it flies, and
    /// the module that drives the training.
    /// </summary>
    private static List<Mission.MsObj> TrainingObjectsOf(string code)
    {
        List<Mission.MsObj> objs = new List<Mission.MsObj>();
        switch (code)
        {
            case "TRAIN-TAXI":
                // On the runway's south end with the module's tutorial (trigger 3 is the line-up point).
                objs.Add(TrainingObj(0, "TaxiTrainer", new Vector3(0f, 1.325f, -500f), (Mission.MsTypeParam.UserControlled, "0")));
                objs.Add(TrainingObj(1, "TaxiTakeoff", null, (Mission.MsTypeParam.ModMissionData, "3")));
                break;
            case "TRAIN-STALL":
                // Cruising 400 m up at 150 km/h; the module closes the stall checkpoint in below
                // 130 km/h, then has the recovery trigger, then the last trigger ends the training.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 400f, -700f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "150")));
                objs.Add(TrainingObj(1, "StallTraining", null, (Mission.MsTypeParam.ModMissionData, "130; 150\r\n1; 2; 300; 0.5; 1")));
                break;
            case "TRAIN-EMERGENCY":
                // Gliding in 300 m up, 2 km south of the runway, the tank empty: the engine stops.
                // Landing anywhere stopped (the trigger at the runway) ends it.
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 300f, -2000f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "150"),
                    (Mission.MsTypeParam.FuelQuantity, "0")));
                objs.Add(TrainingObj(1, "EmergencyLanding", null, (Mission.MsTypeParam.ModMissionData, "0; 1")));
                break;
            case "TRAIN-FOLLOW":
                // Cruising north 400 m up at 180 km/h, 100 m behind the leader, whose autopilot flies
                // the 3 km route (path 900, listed first so it is there when the leader wakes); the
                // module wants 60 % of it flown within 200 m and ends it (the trigger is never done).
                objs.Add(TrainingObj(1, "FollowRoute", null, (Mission.MsTypeParam.None, "900")));
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 400f, -700f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "180")));
                objs.Add(TrainingObj(2, "AutoTrainer", new Vector3(0f, 400f, -600f), (Mission.MsTypeParam.UserControlled, "1"), (Mission.MsTypeParam.SetInFlight, "180"),
                    (Mission.MsTypeParam.RoutePoints, "900 StartPoint")));
                objs.Add(TrainingObj(3, "FollowTraining", null, (Mission.MsTypeParam.ModMissionData, "0; 2; 200; 1; 60")));
                break;
            case "TRAIN-SIGNAL":
                // Cruising north 400 m up at 180 km/h; the S.O.S. source lies on the ground 2.5 km
                // ahead. The module ends it once found (the trigger is never done).
                objs.Add(MsObj(0, "Trainer", new Vector3(0f, 400f, -700f), 0f, (Mission.MsTypeParam.UserControlled, "0"), (Mission.MsTypeParam.SetInFlight, "180")));
                objs.Add(TrainingObj(1, "SignalSource", new Vector3(0f, 0f, 1800f)));
                objs.Add(TrainingObj(2, "SignalDetector", null, (Mission.MsTypeParam.ModMissionData, "0; 1")));
                break;
            case "TRAIN-AIROUTE":
                // On the runway's south end: taxi through the gate (checkpoint 1), then the autopilot
                // taxis the aircraft along path 901 (its route postponed until then) to the path's end
                // and stops; at the full stop the module has trigger 2 done.
                objs.Add(TrainingObj(1, "TaxiRoute", null, (Mission.MsTypeParam.None, "901")));
                objs.Add(TrainingObj(0, "AutoTrainer", new Vector3(0f, 1.325f, -500f), (Mission.MsTypeParam.UserControlled, "0"),
                    (Mission.MsTypeParam.RoutePoints, "901 StartPoint\r\nPostpone")));
                objs.Add(TrainingObj(2, "AIRoute", null, (Mission.MsTypeParam.ModMissionData, "0; 1; 2")));
                break;
        }
        return objs;
    }

    // A training's checkpoints, as RouteOf gives them.
    private static (int Id, char Kind, Vector3 Pos, float Scale)[] TrainingRouteOf(string code)
    {
        switch (code)
        {
            case "TRAIN-TAXI":
                // Two taxi gates on the ground, the line-up point, then the climb-out gates.
                return new[]
                {
                    (1, 'N', new Vector3(0f, 3f, -470f), 3f), (2, 'N', new Vector3(0f, 3f, -420f), 3f), (3, 'P', new Vector3(0f, 0f, -300f), 1f),
                    (4, 'N', new Vector3(0f, 40f, 500f), 3f), (5, 'N', new Vector3(0f, 60f, 900f), 3f),
                };
            case "TRAIN-STALL":
                return new[] { (1, 'N', new Vector3(0f, 420f, -400f), 2f), (2, 'T', Vector3.zero, 1f), (3, 'T', Vector3.zero, 1f) };
            case "TRAIN-EMERGENCY":
                return new[] { (1, 'L', Vector3.zero, 1f) };
            case "TRAIN-FOLLOW":
            case "TRAIN-SIGNAL":
                return new[] { (1, 'T', Vector3.zero, 1f) };
            case InPersonCode:
                return new[] { (1, 'T', Vector3.zero, 1f), (2, 'T', Vector3.zero, 1f) };
            case "TRAIN-AIROUTE":
                return new[] { (1, 'N', new Vector3(0f, 3f, -470f), 3f), (2, 'T', Vector3.zero, 1f) };
        }
        return null;
    }

    /// <summary>
    /// The landing training and its tutorial: throttle back on final (the approach trigger is then
    /// done and the landing one shows), flare over the runway, and after the touchdown FINISH (button
    /// event 1000) ends it, as the full stop on the runway does.
    /// </summary>
    private static GameObject BuildLandingTraining()
    {
        GameObject go = new GameObject("LandingTraining");
        go.AddComponent<ModLandingTraining>().PrefabTutorial = TutorialPrefab("LandingTutorial", t =>
        {
            Tutorial.TutorialBox finish = TutorialBox(t, "TouchdownBox", "Touchdown! Brake to a stop, or tap FINISH.", false,
                Tutorial.InteractionType.NoSlowdown, "",
                new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                new[] { Cond(Tutorial.ConditionType.Button, Tutorial.ComparisonType.Always, 0) });
            Button(finish.MessageBox.transform, "FinishButton", "FINISH", null, "OnButtonPressFinish");
            return new[]
            {
                TutorialBox(t, "ApproachBox", "On final: throttle back to idle and keep the runway ahead.", false,
                    Tutorial.InteractionType.NoSlowdown, "OnGoToRouteCheckpoints",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 500) },
                    new[] { Cond(Tutorial.ConditionType.Throttle_percent, Tutorial.ComparisonType.SmallerEqual, 10) }),
                TutorialBox(t, "FlareBox", "Hold the glide; just above the runway, pull back gently to flare.", false,
                    Tutorial.InteractionType.NoSlowdown, "",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                    new[] { Cond(Tutorial.ConditionType.GndDist_m, Tutorial.ComparisonType.SmallerEqual, 1) }),
                finish,
            };
        });
        return go;
    }

    // The emergency landing module (all it needs comes from the mission data).
    private static GameObject BuildEmergencyLanding()
    {
        GameObject go = new GameObject("EmergencyLanding");
        go.AddComponent<ModEmergencyLanding>();
        return go;
    }

    // The trainer with the autopilot that flies (or taxis) mission routes.
    private static GameObject BuildAutoTrainer()
    {
        GameObject go = BuildTrainer();
        FreeFlightScene.AddAutoPilot(go);
        return go;
    }

    /// <summary>
    /// A mission route as a path prefab: straight segments through the points, each with the same
    /// parameters (its id is the mission object's).
    /// </summary>
    private static GameObject BuildTrainingPath(string name, PathSegment.Param[] prms, params Vector3[] points)
    {
        GameObject go = Root(name);
        Path path = go.AddComponent<Path>();
        PathPoint previous = null;
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 dir = (i + 1 < points.Length) ? points[i + 1] - points[i] : points[i] - points[i - 1];
            GameObject pointGo = Child(go.transform, "Point" + i);
            pointGo.transform.position = points[i];
            pointGo.transform.rotation = Quaternion.LookRotation(dir);
            PathPoint point = pointGo.AddComponent<PathPoint>();
            point.Path = path;
            point.PointId = i;
            point.SegmentsIn = new PathSegment[0];
            point.SegmentsOut = new PathSegment[0];
            if (previous == null)
            {
                path.FirstPoint = point;
            }
            else
            {
                PathSegment seg = Child(go.transform, "Segment" + (i - 1)).AddComponent<PathSegment>();
                seg.SegmentId = i - 1;
                seg.PointStart = previous;
                seg.PointEnd = point;
                seg.StartRelLength = seg.EndRelLength = PathSegment.DefaultStraightRelLengths;
                seg.Params = (PathSegment.Param[])prms.Clone();
                previous.AddSegment(seg, false);
                point.AddSegment(seg, true);
            }
            previous = point;
        }
        path.NumPoints = path.NextPointId = points.Length;
        path.NextSegmentId = points.Length - 1;
        return go;
    }

    // The follow training module; its tutorial has no boxes (the marker and the progress are the module's).
    private static GameObject BuildFollowTraining()
    {
        GameObject go = new GameObject("FollowTraining");
        go.AddComponent<ModFollowTraining>().PrefabTutorial = TutorialPrefab("FollowTutorial", t => new Tutorial.TutorialBox[0]);
        return go;
    }

    // The S.O.S. detector module: its UI (range label, beep light) and beep sound.
    private static GameObject BuildSignalDetector()
    {
        GameObject ui = new GameObject("DetectorUI");
        Label(ui.transform, "RangeLabel", "");
        Child(ui.transform, "BeepSprite").AddComponent<UISprite>();
        EngineLoop.MarkPrefab(ui);

        GameObject go = new GameObject("SignalDetector");
        ModSignalDetector mod = go.AddComponent<ModSignalDetector>();
        mod.PrefabDetectorUI = ui;
        mod.BeepClip = AudioClip.Create("Beep", 4410, 1, 44100, false);
        return go;
    }

    // The stall training module: the mod's own defaults (its series come from the mission data).
    private static GameObject BuildStallTraining()
    {
        GameObject go = new GameObject("StallTraining");
        go.AddComponent<ModStallTraining>();
        return go;
    }

    // The trainer with the two attached views the taxi training switches to.
    private static GameObject BuildTaxiTrainer()
    {
        GameObject go = BuildTrainer();
        Transform pivots = go.transform.Find("CamPivots");
        foreach ((string name, CamPivot.Flavour flavour, Vector3 pos, Vector3 eulers) in new[]
        {
            ("PivotForwardAttached", CamPivot.Flavour.Forward_Attached, new Vector3(0f, 2f, -9f), Vector3.zero),
            ("PivotLeftAttached", CamPivot.Flavour.Left_Attached, new Vector3(-9f, 1f, 0f), new Vector3(0f, 90f, 0f)),
        })
        {
            GameObject p = Child(pivots, name);
            p.transform.localPosition = pos;
            p.transform.localEulerAngles = eulers;
            CamPivot pivot = p.AddComponent<CamPivot>();
            pivot.Flavo = flavour;
            pivot.Categ = CamPivot.Category.Undefined;
            pivot.Group = CamPivot.Grouping.AircraftDefault;
            pivot.IsAttached = true;
        }
        return go;
    }

    /// <summary>
    /// The taxi and take-off training: taxi through two gates (the camera on the next one), line up
    /// (ALIGN points the camera at the runway, the view attaches and the stick locks), full throttle (hands the stick over), rolling (the runway trigger is done, the gates
    /// follow), lift-off, and the climb-out (the trainer's gear is fixed: the box waits for 30 m).
    /// </summary>
    private static GameObject BuildTaxiTakeoffTraining()
    {
        GameObject go = new GameObject("TaxiTakeoff");
        go.AddComponent<ModTaxiTakeoffTraining>().PrefabTutorial = TutorialPrefab("TaxiTakeoffTutorial", t =>
        {
            Tutorial.TutorialBox align = TutorialBox(t, "AlignBox", "Line up on the runway centre line, then tap ALIGN.", false,
                Tutorial.InteractionType.ContinueAndExit, "OnAlignedWithRunway",
                new[] { Cond(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 2) },
                new[] { Cond(Tutorial.ConditionType.Button, Tutorial.ComparisonType.Always, 0) });
            Button(align.MessageBox.transform, "AlignButton", "ALIGN", null, "OnButtonPress01");
            return new[]
            {
                TutorialBox(t, "TaxiBox", "Taxi slowly through the two gates to the runway.", false,
                    Tutorial.InteractionType.NoSlowdown, "",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 500) },
                    new[] { Cond(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 2) }),
                align,
                TutorialBox(t, "ThrottleBox", "Throttle up to full power.", false,
                    Tutorial.InteractionType.NoSlowdown, "OnStartTakeoff",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                    new[] { Cond(Tutorial.ConditionType.Throttle_percent, Tutorial.ComparisonType.BiggerEqual, 90) }),
                TutorialBox(t, "RollBox", "Keep her on the centre line as the speed builds.", false,
                    Tutorial.InteractionType.NoSlowdown, "OnGoToRouteCheckpoints",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                    new[] { Cond(Tutorial.ConditionType.SpeedFwd_kmh, Tutorial.ComparisonType.BiggerEqual, 40) }),
                TutorialBox(t, "RotateBox", "Past take-off speed, pull back gently to lift off.", false,
                    Tutorial.InteractionType.NoSlowdown, "OnLiftOff",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                    new[] { Cond(Tutorial.ConditionType.GndDist_m, Tutorial.ComparisonType.BiggerEqual, 3) }),
                TutorialBox(t, "ClimbBox", "Positive climb: the gear is fixed, climb on to 30 m.", false,
                    Tutorial.InteractionType.NoSlowdown, "OnGearUp",
                    new[] { Cond(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 0) },
                    new[] { Cond(Tutorial.ConditionType.GndDist_m, Tutorial.ComparisonType.BiggerEqual, 30) }),
            };
        });
        return go;
    }

    // A training module's tutorial prefab: its boxes (made under it) shown on desktop, in order.
    private static GameObject TutorialPrefab(string name, Func<Transform, Tutorial.TutorialBox[]> boxes)
    {
        GameObject go = new GameObject(name);
        Tutorial tutorial = go.AddComponent<Tutorial>();
        tutorial.ForMobiles = false;
        tutorial.SequenceBoxes = new List<Tutorial.TutorialBox>(boxes(go.transform));
        return EngineLoop.MarkPrefab(go);
    }
}
