// The main scene as the engine would load it: its root objects built with the game's real classes, plain placeholder objects in place of art.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class MainScene
{
    // Mission data of the scene: code, title, briefing, lock state, unlock ids, rewards ("wings; ids").
    private sealed class MissionData
    {
        public string Code, Title, Briefing;
        public LockState Lock;
        public string[] UnlocksIds;
        public string[] Rewards;
        public int TimeOfDay, Weather;
    }

    private static readonly MissionData[] MissionsData =
    {
        new MissionData { Code = "MENU", Title = "Main menu", Briefing = "", Lock = LockState.Unlocked },
        new MissionData { Code = "VIEWER", Title = "Hangar", Briefing = "", Lock = LockState.Unlocked },
        new MissionData { Code = "FREE-FLIGHT", Title = "Free flight", Briefing = "", Lock = LockState.LockedAway },
        new MissionData { Code = "T-01", Title = "FIRST TAKEOFF", Lock = LockState.Unlocked, Rewards = new[] { "40; T-02" },
            Briefing = "Line up on the runway, take off and climb to 300 meters." },
        new MissionData { Code = "T-02", Title = "TURNS AND HEADINGS", Lock = LockState.LockedAway, Rewards = new[] { "60; T-03" }, TimeOfDay = 1,
            Briefing = "Fly the three headings called out by the tower, holding your altitude." },
        new MissionData { Code = "T-03", Title = "LANDING", Lock = LockState.Locked, UnlocksIds = new[] { "RUNWAY-SOUTH" }, Rewards = new[] { "80; FREE-FLIGHT" },
            Briefing = "Join the circuit, line up with the south runway and land." },
        new MissionData { Code = "M-01", Title = "ISLAND HOPPER", Lock = LockState.Locked, UnlocksIds = new[] { "ISLAND-NORTH" }, Rewards = new[] { "120; M-02" }, Weather = 1,
            Briefing = "Carry the mail to the north island before the weather closes in." },
        new MissionData { Code = "M-02", Title = "NIGHT DELIVERY", Lock = LockState.LockedAway, Rewards = new[] { "150" }, TimeOfDay = 2,
            Briefing = "Bring the spare parts to the airfield across the bay after dark." },
    };

    // The camera views the main camera offers, in the settings' order; Invalid separates the disabled ones.
    private static readonly CamPivot.Flavour[] CamFlavours =
    {
        CamPivot.Flavour.Exterior, CamPivot.Flavour.Forward_Floating, CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Invalid,
    };

    // Unlocks the missions ask for: id, description, cost in wings.
    private static readonly (string Id, string Descr, int Cost)[] UnlocksData =
    {
        ("RUNWAY-SOUTH", "South runway", 150),
        ("ISLAND-NORTH", "North island", 400),
    };

    /// <summary>
    /// Creates the scene's root objects, each built inactive and switched on at the end as the engine
    /// does after loading: the world services first, then the camera, the showcase aircraft, the
    /// missions, the ads and the UI. Awake runs as each comes alive; Start on the next frame.
    /// </summary>
    public static UIManager Build()
    {
        GameObject world = Root("WorldContainer");
        Fill(world.AddComponent<WorldContainer>());

        GameObject sfx = Root("CommonSFXManager");
        Fill(sfx.AddComponent<CommonSFXManager>());
        GameObject mat = Root("CommonMatManager");
        Fill(mat.AddComponent<CommonMatManager>());
        GameObject fueling = Root("FuelingManager");
        Fill(fueling.AddComponent<FuelingManager>());

        TimeWeatherManager timeWeather = BuildTimeWeather();
        FollowCams cams = BuildMainCamera();

        GameObject paths = Root("PathsManager");
        Fill(paths.AddComponent<PathsManager>());
        GameObject ammo = Root("AmmoTargetsManager");
        Fill(ammo.AddComponent<AmmoTargetsManager>());
        GameObject damaged = Root("DamagedPartsManager");
        Fill(damaged.AddComponent<DamagedPartsManager>());

        // What the scene lists on the camera: the world moved back with the floating origin, and
        // those told of the repositioning and of the camera's moves.
        cams.RepositionObjects.Add(world.transform);
        cams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved, timeWeather.gameObject, "OnMainCameraMoved");
        cams.AddEventReceiver(Useful.EventReceiverMessage.WOR, timeWeather.gameObject, "OnWorldRepositioned");
        cams.AddEventReceiver(Useful.EventReceiverMessage.WOR, ammo, "OnWorldRepositioned");

        GameObject aircraft = BuildShowcaseAircraft(out GameObject runway);

        MissionsManager missionsMng = BuildMissionsManager(cams);
        GameObject adsObj = Root("AdsSystem");
        AdsSystem ads = adsObj.AddComponent<AdsSystem>();
        Fill(ads);

        UIManager ui = BuildUI(missionsMng, ads);
        missionsMng.UIMng = ui;

        foreach (GameObject go in new[] { world, sfx, mat, fueling, timeWeather.gameObject, cams.gameObject, paths, ammo, damaged,
            runway, aircraft, missionsMng.gameObject, adsObj, ui.gameObject })
        {
            go.SetActive(true);
        }
        return ui;
    }

    #region World services
    private static TimeWeatherManager BuildTimeWeather()
    {
        GameObject go = Root("TimeWeatherManager");
        TimeWeatherManager twm = go.AddComponent<TimeWeatherManager>();

        Transform lightContainer = Child(go.transform, "LightContainer").transform;
        twm.MainLight = Child(lightContainer, "MainLight").AddComponent<Light>();
        twm.LimitedLightDir = Child(lightContainer, "LimitedLightDir").transform;

        Transform domePivot = Child(go.transform, "Dome").transform;
        twm.DomeMesh = MeshObject(domePivot, "DomeMesh");
        twm.WaterMesh = MeshObject(go.transform, "WaterMesh");
        twm.Lightning = Child(go.transform, "Lightning", false).AddComponent<ParticleSystem>();

        twm.TimeOfDayPresets = new List<TimeWeatherManager.TimeOfDayPreset>
        {
            DayPreset(0, "Noon", "DomeNoon", 180f, 60f, true),
            DayPreset(1, "Morning", "DomeMorning", 220f, 25f, true),
            DayPreset(2, "Night", "DomeNight", 90f, 10f, false),
        };
        twm.WeatherPresets = new List<TimeWeatherManager.WeatherPreset>
        {
            new TimeWeatherManager.WeatherPreset(0, "Clear") { WindForce = new Vector3(0f, 0f, 2f) },
            new TimeWeatherManager.WeatherPreset(1, "Haze") { FogDensity = 0.0006f, WindForce = new Vector3(3f, 0f, 4f) },
        };
        // The dome textures (and their luminance twins) are art: blank stand-ins under the names the presets give.
        foreach (TimeWeatherManager.TimeOfDayPreset preset in twm.TimeOfDayPresets)
        {
            Resources.Add("DomeTextures/" + preset.DomeTexName, Blank(preset.DomeTexName));
            Resources.Add("DomeTextures/" + preset.DomeTexName + "L", Blank(preset.DomeTexName + "L"));
        }
        Fill(twm);
        return twm;
    }

    private static TimeWeatherManager.TimeOfDayPreset DayPreset(int id, string descr, string dome, float azimuth, float elevation, bool daylight)
    {
        Color light = daylight ? new Color(1f, 0.95f, 0.85f) : new Color(0.3f, 0.35f, 0.5f);
        return new TimeWeatherManager.TimeOfDayPreset(id, descr)
        {
            DomeTexName = dome,
            FogColor = light * 0.8f,
            AmbientLightColor = light,
            AmbientEquatorLightColor = light * 0.8f,
            AmbientGroundLightColor = light * 0.5f,
            AmbientLightIntensity = daylight ? 1f : 0.3f,
            LightContainerAzimuth = azimuth,
            MainLightElevation = elevation,
            MainLightColor = light,
            MainLightIntensity = daylight ? 1f : 0.2f,
            MainLightShadow = 0.8f,
            MainLightPerPixel = daylight,
            WaterHorizonColor = new Color(0.3f, 0.5f, 0.6f),
            WaterReflectiveRadius = 0.5f,
            WaterShadowColor = Color.black,
            WaterShadowIntensity = 0.5f,
        };
    }

    private static FollowCams BuildMainCamera()
    {
        GameObject go = Root("Main Camera");
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        FollowCams cams = go.AddComponent<FollowCams>();
        go.AddComponent<RealDTUpdate>();
        cams.AudioListener = go.AddComponent<AudioListener>();
        cams.NearCamera = Child(go.transform, "NearCamera").AddComponent<Camera>();
        cams.CamFlavours = (CamPivot.Flavour[])CamFlavours.Clone();
        Fill(cams);
        return cams;
    }

    /// <summary>
    /// The aircraft the main menu shows (the menu mission takes the scene's Controllable), parked on
    /// its wheels on a runway strip.
    /// </summary>
    private static GameObject BuildShowcaseAircraft(out GameObject runway)
    {
        runway = Root("Runway");
        runway.layer = LayerMask.NameToLayer(Useful.RunwayLayerName);
        BoxCollider strip = runway.AddComponent<BoxCollider>();
        strip.center = new Vector3(0f, -0.5f, 0f);
        strip.size = new Vector3(45f, 1f, 1200f);

        GameObject go = Prefabs.BuildAircraft("ShowcaseAircraft");
        go.SetActive(false);
        go.transform.position = new Vector3(0f, go.GetComponent<AircraftPhysics>().GroundClearance, 0f);
        return go;
    }
    #endregion

    #region Missions
    private static MissionsManager BuildMissionsManager(FollowCams cams)
    {
        GameObject go = Root("MissionsManager");
        MissionsManager mng = go.AddComponent<MissionsManager>();
        mng.Cams = cams;
        mng.DefaultStartFunds = 200;
        mng.SkipMissionFee = 100;
        mng.TempMissionObject = Child(go.transform, "TempMissionObject");
        mng.CpHighlight = Child(go.transform, "CpHighlight", false);

        List<UnlockAcquisition> unlocks = new List<UnlockAcquisition>();
        foreach ((string id, string descr, int cost) in UnlocksData)
        {
            unlocks.Add(new UnlockAcquisition { UniqueId = id, Description = descr, Cost = cost, DependOnId = "" });
        }
        mng.Unlocks = unlocks.ToArray();

        List<Mission> missions = new List<Mission>();
        foreach (MissionData data in MissionsData)
        {
            GameObject mGo = Child(go.transform, data.Code);
            Mission m = mGo.AddComponent<Mission>();
            m.MissionCode = data.Code;
            m.MissionTitle = data.Title;
            m.MissionBriefing = data.Briefing;
            m.LockStatus = data.Lock;
            m.UnlocksIds = data.UnlocksIds ?? new string[0];
            m.TimeOfDayPreset = data.TimeOfDay;
            m.WeatherPreset = data.Weather;
            m.MissionPlan = new[] { new Mission.PlanSteps { Text = data.Briefing } };
            m.MissionObjects = new List<Mission.MsObj>();
            List<Mission.Reward> rewards = new List<Mission.Reward>();
            foreach (string reward in data.Rewards ?? new string[0])
            {
                rewards.Add(new Mission.Reward
                {
                    Description = "Complete the mission",
                    Conditions = Mission.Reward.TypeCondition.Complete_Mission,
                    CondParams = "",
                    RewardParams = reward,
                });
            }
            m.Rewards = rewards.ToArray();
            Fill(m);
            missions.Add(m);
        }
        mng.Missions = missions.ToArray();
        Fill(mng);
        return mng;
    }
    #endregion

    #region UI
    private static UIManager BuildUI(MissionsManager missionsMng, AdsSystem ads)
    {
        GameObject root = Root("UI Root");
        root.transform.position = new Vector3(0f, 10000f, 0f);
        UIRoot uiRoot = root.AddComponent<UIRoot>();
        UIManager ui = root.AddComponent<UIManager>();
        ui.MissionsMng = missionsMng;
        ui.AdsSystem = ads;

        GameObject camGo = Child(root.transform, "Camera");
        camGo.transform.localPosition = new Vector3(0f, 0f, -10f);
        camGo.AddComponent<Camera>().depth = 10f;
        camGo.AddComponent<UICamera>();

        // Menus: tabs, back button and the main and overlay menus.
        GameObject menusGo = Child(root.transform, "PanelMenus");
        menusGo.AddComponent<UIPanel>();
        PanelMenus menus = menusGo.AddComponent<PanelMenus>();
        menus.Root = uiRoot;
        ui.MenusPanel = menus;

        Transform tabs = Child(menusGo.transform, "Tabs").transform;
        UICheckbox missionsTab = Tab(tabs, "MissionsTab", "MISSIONS", root);
        UICheckbox briefingTab = Tab(tabs, "BriefingTab", "BRIEFING", root);
        UICheckbox aircraftTab = Tab(tabs, "AircraftTab", "AIRCRAFT", root);
        UICheckbox freeFlightTab = Tab(tabs, "FreeFlightTab", "FREE FLIGHT", root);
        UICheckbox coinsTab = Tab(tabs, "CoinsTab", "WINGS", root);
        UILabel fundsOnBttn = Label(coinsTab.transform, "FundsLabelOnBttn", "");
        Button(menusGo.transform, "SettingsButton", "SETTINGS", root, "OnShowSettings");
        Button(menusGo.transform, "ControlsButton", "CONTROLS", root, "OnShowControls");

        GameObject back = Button(menusGo.transform, "BackButton", null, root, "OnBack").gameObject;
        ui.BackButton = back;
        ui.BackLabelLarge = Label(back.transform, "BackLabelLarge", "BACK");
        ui.BackLabelSmall = Label(back.transform, "BackLabelSmall", "BACK");

        ui.MissionsMenu = BuildMissionsMenu(menusGo.transform, missionsTab, missionsMng);
        ui.BriefingMenu = BuildBriefingMenu(menusGo.transform, root, briefingTab);
        ui.AircraftMenu = BuildAircraftMenu(menusGo.transform, aircraftTab);
        ui.FreeFlightMenu = BuildFreeFlightMenu(menusGo.transform, root, freeFlightTab);
        ui.SettingsMenu = BuildSettingsMenu(menusGo.transform);
        ui.ControlsMenu = BuildControlsMenu(menusGo.transform);
        ui.CoinsMenu = BuildCoinsMenu(menusGo.transform, coinsTab, fundsOnBttn, ads);
        Fill(menus);

        // In-game panel, pause and end menus, the offer, the message box and the fade stay outside the menus.
        ui.GamePanel = BuildGamePanel(root.transform, uiRoot);
        ui.PauseMenu = BuildPauseMenu<MenuPauseMission>(root.transform, "PauseMenu", root, 3);
        ui.EndMenu = BuildPauseMenu<MenuEndMission>(root.transform, "EndMenu", root, 5);
        ui.RewardedAds = BuildRewardedOffer(root.transform);

        GameObject box = Child(root.transform, "MessageBox");
        ui.MessageBox = box;
        ui.MessageLabel = Label(box.transform, "MessageLabel", "");
        GameObject yesNo = Child(box.transform, "MessageYesNo");
        Button(yesNo.transform, "YesButton", "YES", root, "OnMessageYes");
        Button(yesNo.transform, "NoButton", "NO", root, "OnMessageNo");
        ui.MessageYesNo = yesNo;
        GameObject ok = Child(box.transform, "MessageOk");
        Button(ok.transform, "OkButton", "OK", root, "OnMessageNo");
        ui.MessageOk = ok;

        ui.AdsErrorLabel = Label(root.transform, "AdsErrorLabel", "");
        ui.AdsErrorLabel.gameObject.SetActive(false);
        UISprite fade = Child(root.transform, "FadeWidget").AddComponent<UISprite>();
        fade.color = Color.black;
        ui.FadeWidget = fade;
        Fill(ui);
        return ui;
    }

    private static MenuMissions BuildMissionsMenu(Transform parent, UICheckbox tab, MissionsManager missionsMng)
    {
        GameObject go = Child(parent, "MissionsMenu", false);
        MenuMissions menu = go.AddComponent<MenuMissions>();
        menu.MenuCheckbox = tab;
        menu.CodeFirstMission = "T-01";
        menu.BackFunction = "";
        menu.ProgressLabel = Label(go.transform, "ProgressLabel", "");

        // Tutorials are listed on mission buttons, missions on level buttons.
        List<ButtonMission> missionButtons = new List<ButtonMission>();
        List<ButtonLevel> levelButtons = new List<ButtonLevel>();
        foreach (Mission m in missionsMng.Missions)
        {
            if (m.MissionCode.StartsWith("T-"))
            {
                GameObject b = TapTarget(go.transform, m.MissionCode, go, "OnMissionSelect");
                ButtonMission bm = b.AddComponent<ButtonMission>();
                bm.Mission = m;
                bm.CodeLabel = Label(b.transform, "CodeLabel", "");
                bm.TitleLabel = Label(b.transform, "TitleLabel", "");
                bm.RewardLabel = Label(b.transform, "RewardLabel", "");
                bm.Lock = Child(b.transform, "Lock");
                bm.WingUnlock = Child(bm.Lock.transform, "WingUnlock").AddComponent<UISprite>();
                bm.CostUnlockLabel = Label(bm.Lock.transform, "CostUnlockLabel", "");
                bm.Arrows = new UISprite[0];
                Fill(bm);
                missionButtons.Add(bm);
            }
            else if (m.MissionCode.StartsWith("M-"))
            {
                GameObject b = TapTarget(go.transform, m.MissionCode, go, "OnMissionSelect");
                ButtonLevel bl = b.AddComponent<ButtonLevel>();
                bl.Mission = m;
                Label(b.transform, "CodeLabel", m.MissionCode);
                bl.TitleLabel = Label(b.transform, "TitleLabel", "");
                bl.RewardLabel = Label(b.transform, "RewardLabel", "");
                bl.Lock = Child(b.transform, "Lock");
                bl.WingsUnlock = Child(bl.Lock.transform, "WingsUnlock").AddComponent<UISprite>();
                bl.CostUnlockLabel = Label(bl.Lock.transform, "CostUnlockLabel", "");
                bl.Arrows = new UISprite[0];
                Fill(bl);
                levelButtons.Add(bl);
            }
        }
        menu.MissionButtons = missionButtons.ToArray();
        menu.LevelButtons = levelButtons.ToArray();
        Fill(menu);
        return menu;
    }

    private static MenuBriefing BuildBriefingMenu(Transform parent, GameObject uiRoot, UICheckbox tab)
    {
        GameObject go = Child(parent, "BriefingMenu", false);
        MenuBriefing menu = go.AddComponent<MenuBriefing>();
        menu.MenuCheckboxes = new[] { tab };
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        menu.TitleLabel = Label(go.transform, "TitleLabel", "");
        menu.BriefText = Label(go.transform, "BriefText", "");
        menu.CondText = Label(go.transform, "CondText", "");
        menu.PlanPanel = ListPanel(go.transform, "PlanPanel");
        menu.ReqPanel = ListPanel(go.transform, "ReqPanel");
        menu.RewardsPanel = ListPanel(go.transform, "RewardsPanel");
        menu.PrefabItemPlan = ItemPrefab<ItemPlanStep>("ItemPlanStep", null);
        // The cost and the wings reward sit in their own containers, which the items show and hide.
        menu.PrefabItemReq = ItemPrefab<ItemReqUnlock>("ItemReqUnlock",
            item => item.WingsCostLabel = Label(Child(item.transform, "WingsCost").transform, "WingsCostLabel", ""));
        menu.PrefabItemRewards = ItemPrefab<ItemReward>("ItemReward",
            item => item.WingsRewardLabel = Label(Child(item.transform, "WingsReward").transform, "WingsRewardLabel", ""));
        Button(go.transform, "StartButton", "START", uiRoot, "OnStartMission");
        Button(go.transform, "SkipButton", "SKIP", uiRoot, "OnSkipMission");
        Fill(menu);
        return menu;
    }

    private static MenuAircraft BuildAircraftMenu(Transform parent, UICheckbox tab)
    {
        GameObject go = Child(parent, "AircraftMenu", false);
        MenuAircraft menu = go.AddComponent<MenuAircraft>();
        menu.MenuCheckbox = tab;
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        menu.Data = new MenuAircraft.AircraftData[0];
        string[] names = { "LandingGearButton", "DoorsButton", "InteriorButton", "LiveryButton" };
        menu.Buttons = new ButtonGeneric[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            GameObject b = TapTarget(go.transform, names[i], go, "");
            ButtonGeneric bg = b.AddComponent<ButtonGeneric>();
            bg.BttnMessage = b.GetComponent<UIButtonMessage>();
            bg.BttnCollider = b.GetComponent<BoxCollider>();
            bg.Sprites = new UIWidget[] { Child(b.transform, "Back").AddComponent<UISprite>() };
            Fill(bg);
            menu.Buttons[i] = bg;
        }
        Fill(menu);
        return menu;
    }

    private static MenuFreeFlight BuildFreeFlightMenu(Transform parent, GameObject uiRoot, UICheckbox tab)
    {
        GameObject go = Child(parent, "FreeFlightMenu", false);
        MenuFreeFlight menu = go.AddComponent<MenuFreeFlight>();
        menu.MenuCheckbox = tab;
        menu.BackFunction = "OnBackToMissions";
        menu.BackButtonTextLarge = "MISSIONS";
        menu.BackButtonTextSmall = "BACK";
        Button(go.transform, "StartFreeFlightButton", "START", uiRoot, "OnStartFreeFlight");
        Fill(menu);
        return menu;
    }

    private static MenuSettings BuildSettingsMenu(Transform parent)
    {
        GameObject go = Child(parent, "SettingsMenu", false);
        MenuSettings menu = go.AddComponent<MenuSettings>();
        menu.MasterVolumeSlider = Slider(go.transform, "MasterVolumeSlider", go, "OnMasterVolumeChanged", 0);
        menu.AlarmsVolumeSlider = Slider(go.transform, "AlarmsVolumeSlider", go, "OnAlarmsVolumeChanged", 0);
        menu.CollisionWarnTimeSlider = Slider(go.transform, "CollisionWarnTimeSlider", go, "OnCollisionWarnTimeChanged", 0);
        menu.UnitsMeasureSlider = Slider(go.transform, "UnitsMeasureSlider", go, "OnUnitsMeasureChanged", 3);
        menu.UnitsStandardLabel = Label(go.transform, "UnitsStandardLabel", "");
        menu.SpeedUnitLabel = Label(go.transform, "SpeedUnitLabel", "");
        menu.AltitudeUnitLabel = Label(go.transform, "AltitudeUnitLabel", "");
        menu.DistanceUnitLabel = Label(go.transform, "DistanceUnitLabel", "");
        menu.UITransparencySlider = Slider(go.transform, "UITransparencySlider", go, "OnUITransparencyChange", 0);
        menu.UIHUDTransparencySlider = Slider(go.transform, "UIHUDTransparencySlider", go, "OnUIHUDTransparencyChange", 0);
        menu.UIHUDGlasses = new[] { Child(go.transform, "HUDGlass").AddComponent<UISprite>() };
        menu.HUDTransparencySlider = Slider(go.transform, "HUDTransparencySlider", go, "OnHUDTransparencyChange", 0);
        menu.HUDMaterial = new Material(Shader.Find("HUD")) { name = "HUD" };
        menu.HUDsColorSlider = Slider(go.transform, "HUDsColorSlider", go, "OnHUDsColorChange", 5);
        menu.HUDColors = new[] { Color.green, new Color(0f, 1f, 1f), Color.white, Color.yellow, new Color(1f, 0.5f, 0f) };
        menu.FPSLimit30Checkbox = Checkbox(go.transform, "FPSLimit30Checkbox", "LIMIT 30 FPS", go, "OnFPSLimit30Checked");
        menu.FPSLimit40Checkbox = Checkbox(go.transform, "FPSLimit40Checkbox", "LIMIT 40 FPS", go, "OnFPSLimit40Checked");
        menu.TerrainBumpCheckbox = Checkbox(go.transform, "TerrainBumpCheckbox", "TERRAIN DETAIL", go, "OnTerrainBumpChecked");
        menu.BlobShadowCheckbox = Checkbox(go.transform, "BlobShadowCheckbox", "SHADOWS", go, "OnBlobShadowChecked");
        menu.AutoLevelCheckbox = Checkbox(go.transform, "AutoLevelCheckbox", "AUTO LEVEL", go, "");
        menu.AutoLevelCheckbox.gameObject.SetActive(false);

        // One camera-order row per camera flavour the main camera can hold.
        GameObject camPanel = Child(go.transform, "CamFlavoursPanel");
        menu.CamFlavoursPanel = camPanel.AddComponent<UIPanel>();
        for (int i = 0; i < CamFlavours.Length; i++)
        {
            GameObject row = Child(camPanel.transform, "CamFlavour" + (i + 1));
            CamFlavourItem item = row.AddComponent<CamFlavourItem>();
            item.FlavourLabel = Label(row.transform, "FlavourLabel", "");
            item.UpBttnArrow = Button(row.transform, "Up" + (i + 1), "UP", go, "OnCamFlavourMoveUp").gameObject.AddComponent<UISprite>();
            item.DownBttnArrow = Button(row.transform, "Down" + (i + 1), "DOWN", go, "OnCamFlavourMoveDown").gameObject.AddComponent<UISprite>();
        }
        Fill(menu);
        return menu;
    }

    private static MenuControls BuildControlsMenu(Transform parent)
    {
        GameObject go = Child(parent, "ControlsMenu", false);
        MenuControls menu = go.AddComponent<MenuControls>();
        menu.GroupDesktop = Child(go.transform, "GroupDesktop");
        menu.GroupMobile = Child(go.transform, "GroupMobile");
        menu.KeyboardPitchInvertCheckbox = Checkbox(menu.GroupDesktop.transform, "KeyboardPitchInvertCheckbox", "INVERT PITCH", go, "OnPitchInvertedKeyboard");
        menu.KeyboardUpLabels = new[] { Label(menu.GroupDesktop.transform, "KeyUpLabel", "") };
        menu.KeyboardDownLabels = new[] { Label(menu.GroupDesktop.transform, "KeyDownLabel", "") };

        // The six control presets: beginner tilt, full tilt, full joystick, mixed, custom A and B.
        (string name, string func)[] presets =
        {
            ("BeginnerPreset", "OnBeginnerTiltPreset"), ("FullTiltPreset", "OnFullTiltPreset"),
            ("FullJoystickPreset", "OnFullJoystickPreset"), ("MixedPreset", "OnMixedPreset"),
            ("CustomPresetA", "OnCustomPresetA"), ("CustomPresetB", "OnCustomPresetB"),
        };
        Transform presetsGroup = Child(menu.GroupMobile.transform, "Presets").transform;
        menu.Presets = new MenuControls.MobileControlPreset[presets.Length];
        for (int i = 0; i < presets.Length; i++)
        {
            UICheckbox box = Checkbox(presetsGroup, presets[i].name, presets[i].name.Replace("Preset", "").ToUpperInvariant(), go, presets[i].func);
            box.radioButtonRoot = presetsGroup;
            box.gameObject.AddComponent<UIButton>();
            bool tiltRoll = i < 2;
            menu.Presets[i] = new MenuControls.MobileControlPreset
            {
                Checkbox = box,
                RollInputType = tiltRoll ? Useful.MobileControlMethod.Tilt : Useful.MobileControlMethod.Joystick,
                RollOutputType = Useful.MobileControlMethod.TiltAndCircular,
                RollSensitivity = 0.5f,
                RollSmoothness = 0.5f,
                PitchInputType = i == 0 || i == 1 ? Useful.MobileControlMethod.Tilt : Useful.MobileControlMethod.Joystick,
                PitchOutputType = Useful.MobileControlMethod.TiltAndCircular,
                PitchSensitivity = 0.8f,
                PitchSmoothness = 0.5f,
                SteerInputType = Useful.MobileControlMethod.Tilt,
                SteerSensitivity = 0.5f,
                MoveSensitivity = 0.5f,
                RotateSensitivity = 0.5f,
            };
        }
        menu.RollGraphDots = Dots(menu.GroupMobile.transform, "RollDot");
        menu.PitchGraphDots = Dots(menu.GroupMobile.transform, "PitchDot");
        // The touch controls' widgets sit in the mobile group, hidden on desktop.
        FillObject(menu, menu.GroupMobile.transform, 0);
        return menu;
    }

    private static MenuCoins BuildCoinsMenu(Transform parent, UICheckbox tab, UILabel fundsOnBttn, AdsSystem ads)
    {
        GameObject go = Child(parent, "CoinsMenu", false);
        MenuCoins menu = go.AddComponent<MenuCoins>();
        menu.MenuCheckbox = tab;
        menu.FundsLabelOnBttn = fundsOnBttn;
        Label(go.transform, "Caption", "YOUR WINGS");
        menu.FundsLabel = Label(go.transform, "FundsLabel", "");
        menu.NotEnoughFunds = Child(go.transform, "NotEnoughFunds", false);
        Label(menu.NotEnoughFunds.transform, "NotEnoughFundsLabel", "NOT ENOUGH WINGS! Watch an ad to earn more.");

        // Regular ads: a static ad and a video ad, each watched for wings; a toggle for the ads between missions.
        menu.ContainerRegulars = Child(go.transform, "ContainerRegulars");
        GameObject stat = Button(menu.ContainerRegulars.transform, "WatchStaticAdButton", "WATCH AN AD", ads.gameObject, "OnWatchStaticAd").gameObject;
        Label(stat.transform, "StaticRewardLabel", "+" + AdsSystem.StaticAdsNumWings);
        GameObject video = Button(menu.ContainerRegulars.transform, "WatchVideoAdButton", "WATCH A VIDEO", ads.gameObject, "OnWatchVideoAd").gameObject;
        menu.RegularRewardLabel = Label(video.transform, "RegularRewardLabel", "+" + AdsSystem.RegularNumWings);
        menu.RegularWingsSprite = Child(video.transform, "RegularWingsSprite").AddComponent<UISprite>();
        GameObject toggle = Button(menu.ContainerRegulars.transform, "RegularAdsButton", "ADS BETWEEN MISSIONS", go, "OnShowRegularAds").gameObject;
        menu.RegularAdsLabel = Label(toggle.transform, "RegularAdsLabel", "");
        menu.RegularAdsLabel.alpha = 0.5f;
        menu.ContainerAdsPacks = Child(go.transform, "ContainerAdsPacks");
        // The developer tools are off in a release scene.
        menu.DevContainer = Child(go.transform, "DevContainer", false);
        menu.DevSampleAds = Child(menu.DevContainer.transform, "DevSampleAds").AddComponent<UISprite>();
        Fill(menu);
        return menu;
    }

    private static PanelGame BuildGamePanel(Transform parent, UIRoot uiRoot)
    {
        GameObject go = Child(parent, "PanelGame", false);
        PanelMainGame panel = go.AddComponent<PanelMainGame>();
        panel.OwnUIPanel = go.AddComponent<UIPanel>();
        panel.Root = uiRoot;
        // The HUD modules, each in its own container of the in-play sub-panel.
        Type[] modules =
        {
            typeof(ModuleCommonUI), typeof(ModuleMechanicalCommonUI), typeof(ModuleAircraftCtrlsUI), typeof(ModuleAutoPilotUI),
            typeof(ModuleAircraftScreensUI), typeof(ModuleAimCtrlsUI), typeof(ModuleVehicleUI), typeof(ModulePersonUI),
        };
        panel.SubPanel = Child(go.transform, "SubPanel");
        panel.Modules = new ModuleGameUI[modules.Length];
        for (int i = 0; i < modules.Length; i++)
        {
            panel.Modules[i] = (ModuleGameUI)Child(panel.SubPanel.transform, modules[i].Name).AddComponent(modules[i]);
        }
        // The cockpit screens display the common and screens modules share (no screen prefabs: no art).
        HUDScreensDisplay screens = Child(panel.SubPanel.transform, "HUDScreensDisplay").AddComponent<HUDScreensDisplay>();
        Fill(screens);
        ((ModuleCommonUI)panel.Modules[0]).ScreensDisplay = screens;
        ((ModuleAircraftScreensUI)panel.Modules[4]).ScreensDisplay = screens;
        // The heads-up display; its tapes are drawn with a tick character.
        HeadsUpDisplay hud = Child(panel.Modules[4].transform, "HeadsUpDisplay").AddComponent<HeadsUpDisplay>();
        Fill(hud);
        hud.AltTape.text = "|";
        ((ModuleAircraftScreensUI)panel.Modules[4]).HUD = hud;
        panel.WarnDisplay = Child(go.transform, "WarningsDisplay").AddComponent<WarningsDisplay>();
        panel.MarkDisplay = Child(go.transform, "MarkersDisplay").AddComponent<MarkersDisplay>();
        panel.MsgDisplay = Child(go.transform, "MessageDisplay").AddComponent<MessageDisplay>();
        panel.PaningArea = Child(go.transform, "PaningArea").AddComponent<AxSimpleDrag>();
        panel.EndContainer = Child(go.transform, "EndContainer", false);
        panel.FinishLabel = Label(panel.EndContainer.transform, "FinishLabel", "");
        Button(panel.EndContainer.transform, "EndPauseButton", "CONTINUE", parent.gameObject, "OnPause");
        Button(panel.SubPanel.transform, "PauseButton", "PAUSE", parent.gameObject, "OnPause");
        panel.UIBlocks = new GameObject[Enum.GetValues(typeof(PanelGame.UIBlock)).Length - 1];
        for (int i = 0; i < panel.UIBlocks.Length; i++)
        {
            panel.UIBlocks[i] = Child(panel.SubPanel.transform, "Block" + (PanelGame.UIBlock)i);
        }
        // Three mode buttons (one per controllable of a mission) in the modes drawer.
        Transform modes = Child(panel.SubPanel.transform, "ModesDrawer").transform;
        panel.ModeButtons = new PanelMainGame.ModeButton[3];
        string[] modeHandlers = { "OnModeButtonOne", "OnModeButtonTwo", "OnModeButtonThree" };
        for (int i = 0; i < panel.ModeButtons.Length; i++)
        {
            UICheckbox box = Checkbox(modes, "ModeButton" + (i + 1), "", go, modeHandlers[i]);
            box.radioButtonRoot = modes;
            panel.ModeButtons[i] = new PanelMainGame.ModeButton { Checkbox = box, Label = box.GetComponentInChildren<UILabel>(true) };
        }
        panel.SubModeButtons = new PanelMainGame.SubModeButton[0];
        panel.CtrlsGroups = new PanelMainGame.CtrlsGroup[0];
        foreach (ModuleGameUI module in panel.Modules)
        {
            Fill(module);
        }
        Fill(panel.WarnDisplay);
        Fill(panel.MarkDisplay);
        Fill(panel.MsgDisplay);
        Fill(panel.PaningArea);
        Fill(panel);
        return panel;
    }

    private static T BuildPauseMenu<T>(Transform parent, string name, GameObject uiRoot, int rows) where T : MenuPauseMission
    {
        GameObject go = Child(parent, name, false);
        T menu = go.AddComponent<T>();
        menu.GeneralInfoLabel = Label(go.transform, "GeneralInfoLabel", "");
        menu.ProgressDescrLabels = new UILabel[rows];
        menu.ProgressValLabels = new UILabel[rows];
        for (int i = 0; i < rows; i++)
        {
            menu.ProgressDescrLabels[i] = Label(go.transform, "ProgressDescr" + (i + 1), "");
            menu.ProgressValLabels[i] = Label(go.transform, "ProgressVal" + (i + 1), "");
        }
        Button(go.transform, name + "Resume", "RESUME", uiRoot, "OnResume");
        Button(go.transform, name + "Restart", "RESTART", uiRoot, "OnRestart");
        Button(go.transform, name + "BackToMenu", "MENU", uiRoot, "OnBackToMenu");
        Fill(menu);
        return menu;
    }

    private static RewardedAdsOffer BuildRewardedOffer(Transform parent)
    {
        GameObject go = Child(parent, "RewardedAdsOffer", false);
        RewardedAdsOffer offer = go.AddComponent<RewardedAdsOffer>();
        GameObject watch = TapTarget(go.transform, "WatchRewardedAdButton", null, "");
        Label(watch.transform, "Label", "WATCH A REWARDED VIDEO");
        offer.WatchButton = watch.GetComponent<UIButtonMessage>();
        offer.RewardLabel = Label(watch.transform, "RewardLabel", "");
        return offer;
    }
    #endregion

    #region Placeholders
    private static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.SetActive(active);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    private static UILabel Label(Transform parent, string name, string text)
    {
        UILabel label = Child(parent, name).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    // A tappable widget: collider, button and a message to its target.
    private static GameObject TapTarget(Transform parent, string name, GameObject target, string function)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        UIButtonMessage msg = go.AddComponent<UIButtonMessage>();
        msg.target = target;
        msg.functionName = function;
        return go;
    }

    private static UIButtonMessage Button(Transform parent, string name, string text, GameObject target, string function)
    {
        GameObject go = TapTarget(parent, name, target, function);
        if (text != null)
        {
            Label(go.transform, "Label", text);
        }
        return go.GetComponent<UIButtonMessage>();
    }

    private static UICheckbox Checkbox(Transform parent, string name, string text, GameObject receiver, string function)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        UICheckbox box = go.AddComponent<UICheckbox>();
        box.eventReceiver = receiver;
        box.functionName = function;
        Label(go.transform, "Label", text);
        return box;
    }

    private static UICheckbox Tab(Transform tabs, string name, string text, GameObject uiRoot)
    {
        UICheckbox tab = Checkbox(tabs, name, text, uiRoot, "OnMenuTab");
        tab.radioButtonRoot = tabs;
        return tab;
    }

    // A slider 100 pixels wide, its bar starting at the left edge; steps 0 for any value.
    private static UISlider Slider(Transform parent, string name, GameObject receiver, string function, int steps)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        UISlider slider = go.AddComponent<UISlider>();
        Transform fg = Child(go.transform, "Foreground").transform;
        fg.localPosition = new Vector3(-50f, 0f, 0f);
        fg.localScale = new Vector3(100f, 10f, 1f);
        slider.foreground = fg;
        slider.fullSize = new Vector2(100f, 10f);
        slider.numberOfSteps = steps;
        slider.eventReceiver = receiver;
        slider.functionName = function;
        return slider;
    }

    private static UIDraggablePanel ListPanel(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 400f, 200f);
        return go.AddComponent<UIDraggablePanel>();
    }

    // A briefing list item prefab: the item script with its widgets.
    private static GameObject ItemPrefab<T>(string name, Action<T> layout) where T : MonoBehaviour
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        T item = go.AddComponent<T>();
        layout?.Invoke(item);
        Fill(item);
        go.SetActive(true);
        return EngineLoop.MarkPrefab(go);
    }

    private static Transform[] Dots(Transform parent, string name)
    {
        Transform[] dots = new Transform[5];
        for (int i = 0; i < dots.Length; i++)
        {
            dots[i] = Child(parent, name + (i + 1)).transform;
        }
        return dots;
    }

    private static MeshFilter MeshObject(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.sharedMesh = new Mesh();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name)) { name = name };
        return mf;
    }

    private static Texture2D Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    /// <summary>
    /// Gives the fields a saved scene leaves set: blank strings, empty arrays and lists, data objects,
    /// and for each unset widget or object reference a plain child object named after the field (a
    /// placeholder material, texture or sound for asset references). References to the game's own
    /// scripts stay as set.
    /// </summary>
    private static void Fill(Component c)
    {
        FillObject(c, c.transform, 0);
    }

    private static void FillObject(object obj, Transform owner, int depth)
    {
        for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly;
                if (!serialized || f.GetValue(obj) != null)
                {
                    continue;
                }
                object value = Placeholder(f, owner, depth);
                if (value != null)
                {
                    f.SetValue(obj, value);
                }
            }
        }
    }

    private static object Placeholder(FieldInfo f, Transform owner, int depth)
    {
        Type ft = f.FieldType;
        if (ft == typeof(string))
        {
            return "";
        }
        if (ft.IsArray)
        {
            return Array.CreateInstance(ft.GetElementType(), 0);
        }
        if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(ft);
        }
        if (f.IsDefined(typeof(HideInInspector), false))
        {
            return null;
        }
        if (ft == typeof(Material))
        {
            return new Material(Shader.Find(f.Name)) { name = f.Name };
        }
        if (ft == typeof(Texture2D) || ft == typeof(Texture))
        {
            return Blank(f.Name);
        }
        if (ft == typeof(AudioClip))
        {
            return AudioClip.Create(f.Name, 4410, 1, 44100, false);
        }
        if (ft == typeof(GameObject))
        {
            return Child(owner, f.Name);
        }
        if (ft == typeof(Transform))
        {
            return Child(owner, f.Name).transform;
        }
        Type widget = WidgetType(ft);
        if (widget != null)
        {
            GameObject go = Child(owner, f.Name);
            if (widget == typeof(UIButton))
            {
                go.AddComponent<BoxCollider>();
            }
            return go.AddComponent(widget);
        }
        // The game's own touch widgets (joysticks, drag areas) with their parts.
        if (depth < 2 && (ft == typeof(AxJoystick) || ft == typeof(AxFloatingJoystick) || ft == typeof(AxSimpleDrag)))
        {
            Component w = Child(owner, f.Name).AddComponent(ft);
            AxJoystick joystick = w as AxJoystick;
            if (joystick != null)
            {
                joystick.thumb = Child(w.transform, "thumb").AddComponent<UISprite>().transform;
            }
            FillObject(w, w.transform, depth + 1);
            return w;
        }
        if (depth < 2 && ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
            && ft.GetConstructor(Type.EmptyTypes) != null)
        {
            object data = Activator.CreateInstance(ft);
            FillObject(data, owner, depth + 1);
            return data;
        }
        return null;
    }

    // Widget references get the NGUI widget (abstract ones a sprite) or a plain collider.
    private static Type WidgetType(Type ft)
    {
        if (ft == typeof(UIWidget))
        {
            return typeof(UISprite);
        }
        Type[] widgets =
        {
            typeof(UILabel), typeof(UISprite), typeof(UICheckbox), typeof(UISlider), typeof(UIButton), typeof(UIButtonMessage),
            typeof(UIPanel), typeof(UIDraggablePanel), typeof(BoxCollider), typeof(TweenPosition), typeof(TweenColor),
            typeof(MeshFilter), typeof(MeshRenderer), typeof(Camera), typeof(Light),
        };
        return Array.IndexOf(widgets, ft) >= 0 ? ft : null;
    }
    #endregion
}
