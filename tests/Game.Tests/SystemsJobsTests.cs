// Jobs 9, 27, 35, 37, 40 and the floating origin, each run through the game's own entry points on the main scene.
using System;
using UnityEngine;
using Xunit;

public class SystemsJobsTests : EngineTest
{
    // The scene as the program loads it, booted to the main menu.
    private static UIManager Boot()
    {
        UIManager ui = MainScene.Build();
        EngineLoop.Frames(5);
        return ui;
    }

    // A restart: the prefs are written on quit, the engine is emptied, the prefs file is read again
    // and the scene is loaded anew.
    private UIManager Restart()
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        PlayerPrefs.FilePath = prefsFile;
        return Boot();
    }

    // T-03 (its unlock paid from the starting wings): the trainer on a long final, its landing light
    // switched on with the game panel's MAIN LIGHT button, then flown nose down into the ground: the
    // wreck's damage event breaks every bulb and puts the light out, the wing is torn off as loose
    // debris kept by the damaged-parts manager, and the wreck gets its box.
    [Fact]
    public void HardCrashTearsTheCraftApartAndBreaksItsLights()
    {
        UIManager ui = TestGame.BootDecliningAdsConsent(prefsFile);
        TestGame.Tap(ui, "T-03");
        TestGame.Tap(ui, "StartButton");
        AircraftPhysics phys = (AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;
        ObjectLights lights = phys.GetComponent<ObjectLights>();
        Assert.Contains("[MiscButton1] MAIN / LIGHT", ScreenPrinter.Print(ui));
        TestGame.Tap(ui, "MiscButton1");
        Assert.True(lights.LightSource.enabled);
        Assert.DoesNotContain(lights.Bulbs, b => b.IsBroken);

        TestGame.SetPitchAxis(-1f);
        Input.SetAxis("Roll", 1f);
        for (int i = 0; i < 500 && !phys.IsFullyDestroyed; i++)
            EngineLoop.Frame(0.02f);
        Input.ResetAll();
        Assert.True(phys.IsFullyDestroyed);
        Assert.All(lights.Bulbs, b => Assert.True(b.IsBroken));
        Assert.False(lights.LightSource.enabled);
        Transform wing = Useful.UseDamagedPartsMng.WrecksParent.Find("WingMesh");
        Assert.Equal(Useful.WrecksLayer, wing.gameObject.layer);
        Assert.NotNull(wing.GetComponent<Rigidbody>());
        Assert.NotNull(wing.GetComponent<DamagedPart>());
        Assert.NotNull(phys.transform.Find("AfterDestroyedBox"));
    }

    [Fact]
    public void MissionPresetsSetTheSkyTheLightsTheFogAndTheWind()
    {
        Boot();
        TimeWeatherManager weather = Useful.UseTimeWeatherMng;
        TimeWeatherManager.TimeOfDayPreset night = weather.TimeOfDayPresets.Find(p => !p.MainLightPerPixel);
        TimeWeatherManager.WeatherPreset windy = weather.WeatherPresets.Find(p => p.FogDensity > 0.0004f);

        // As Mission.PrepareBeforeMission applies them.
        weather.ApplyTimeOfDayPreset(night.UniqueId);
        weather.ApplyWeatherPreset(windy.UniqueId, true);
        EngineLoop.Frame();

        Assert.Same(Resources.Load<Texture2D>("DomeTextures/" + night.DomeTexName),
            weather.DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.Same(Resources.Load<Texture2D>("DomeTextures/" + night.DomeTexName + "L"),
            weather.WaterMaterial.GetTexture("_ReflectiveLum"));
        Assert.Equal(night.FogColor, RenderSettings.fogColor);
        Assert.Equal(Useful.MultiplyColorRGB(night.AmbientLightColor, night.AmbientLightIntensity), RenderSettings.ambientSkyColor);
        Assert.Equal(night.MainLightColor, weather.MainLight.color);
        Assert.Equal(night.MainLightIntensity, weather.MainLight.intensity);
        Assert.Equal(LightRenderMode.ForceVertex, weather.MainLight.renderMode);
        Assert.True(weather.IsNight);

        Assert.Equal(windy.FogDensity, RenderSettings.fogDensity);
        Assert.True(weather.IsFoggy);
        Assert.True(weather.LowLighting);
        // The wind: the preset's direction, its magnitude less one (a magnitude of 1 is calm).
        Vector3 expectedWind = windy.WindForce.normalized * (windy.WindForce.magnitude - 1f);
        Assert.True((weather.WindForceVector - expectedWind).magnitude < 1e-4f, "wind " + weather.WindForceVector);
        AudioSource windySound = Useful.FindSoundSourceByClip(weather.WindySoundClip);
        Assert.NotNull(windySound);
        Assert.True(windySound.isPlaying);

        // Back to a clear day: light per pixel, no fog, lighting no longer low.
        TimeWeatherManager.TimeOfDayPreset day = weather.TimeOfDayPresets.Find(p => p.MainLightPerPixel);
        TimeWeatherManager.WeatherPreset clear = weather.WeatherPresets.Find(p => p.FogDensity == 0f);
        weather.ApplyTimeOfDayPreset(day.UniqueId);
        weather.ApplyWeatherPreset(clear.UniqueId, true);
        Assert.Equal(LightRenderMode.ForcePixel, weather.MainLight.renderMode);
        Assert.Equal(0f, RenderSettings.fogDensity);
        Assert.False(weather.LowLighting);
    }

    [Fact]
    public void UnitsSliderSwitchesConversionsAndTextsAndIsKeptAcrossARestart()
    {
        UIManager ui = Boot();
        ui.SendMessage("OnShowSettings");
        EngineLoop.Frames(3);
        MenuSettings settings = ui.SettingsMenu;

        settings.UnitsMeasureSlider.sliderValue = 0.5f;
        Assert.Equal(Useful.UnitsStandard.Aviation, Useful.UnitsMeasureStandard);
        Assert.Equal("AVIATION STANDARD", settings.UnitsStandardLabel.text);
        Assert.Equal("knots  [kn]", settings.SpeedUnitLabel.text);
        Assert.Equal(194.384f, 100f * Useful.GetSpeedConversion(), 3);
        Assert.Equal(3280.84f, 1000f * Useful.GetAltitudeConversion(), 2);
        Assert.Equal("Fly 53 kn for 10 nmi", Useful.ReplaceSpeedAndFarDist("Fly 100 km/h for 20 km"));

        settings.UnitsMeasureSlider.sliderValue = 1f;
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Equal("miles  [mi]", settings.DistanceUnitLabel.text);
        Assert.Equal("Fly 62 mph for 12 mi", Useful.ReplaceSpeedAndFarDist("Fly 100 km/h for 20 km"));
        Assert.Equal(8046.5f, 5f * Useful.MItoM, 1);

        Useful.UnitsMeasureStandard = Useful.UnitsStandard.Metric;
        ui = Restart();
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Equal(1f, ui.SettingsMenu.UnitsMeasureSlider.sliderValue);

        ui.SendMessage("OnShowSettings");
        EngineLoop.Frames(3);
        ui.SettingsMenu.UnitsMeasureSlider.sliderValue = 0f;
        Assert.Equal("Fly 100 km/h for 20 km", Useful.ReplaceSpeedAndFarDist("Fly 100 km/h for 20 km"));
    }

    [Fact]
    public void AfterTheCamerasOriginShiftAPositionConvertsToTheContainerAndBackExactly()
    {
        UIManager ui = Boot();
        WorldContainer world = Useful.UseWorldContainer;
        FollowCams cams = ui.Cams;
        // The scene lists the container among the objects the camera moves back.
        Assert.Contains(world.transform, cams.RepositionObjects);
        Transform craft = ui.MissionsMng.CrtMission.CrtControllable.transform;

        // The craft is 1800 m out, over a landmark of the world (a child of the container): the
        // camera follows it past the 1000 m threshold and shifts the world back.
        Vector3 inContainer = new Vector3(1800.75f, 120.5f, -1250.25f);
        GameObject landmark = new GameObject("Landmark");
        landmark.transform.parent = world.transform;
        landmark.transform.localPosition = inContainer;
        craft.position = world.ConvertToWorldSpace(inContainer);
        EngineLoop.Frames(30);

        Assert.True(world.Origin.magnitude > 1000f, "origin " + world.Origin);
        Assert.True(cams.transform.position.magnitude < 1000f);
        Assert.Equal(inContainer, world.ConvertToWorldCont(landmark.transform.position));
        Assert.Equal(landmark.transform.position, world.ConvertToWorldSpace(inContainer));
        // An arbitrary world point comes back within the float step of its container coordinate.
        Vector3 worldPos = craft.position;
        Assert.True((world.ConvertToWorldSpace(world.ConvertToWorldCont(worldPos)) - worldPos).magnitude < 5e-4f);
        // The sea moved with the world: its level in the container is where the world sets it.
        Assert.Equal(world.WaterLevel, world.ConvertToWorldCont(new Vector3(0f, world.GetWaterY(worldPos), 0f)).y, 3);
    }

    [Fact]
    public void StoredCameraOrderDropsViewsTheCameraLacksAndExtraSeparators()
    {
        int[] defaults = Boot().Cams.GetFlavours();
        int first = defaults[0], second = defaults[1];
        Assert.NotEqual(255, second);

        // A saved order naming a view this camera has not (99) and two separators (255).
        PlayerPrefsX.SetIntArray("CamFlavours", new[] { second, 99, 255, 255, first });
        UIManager ui = Restart();

        var expected = new System.Collections.Generic.List<int> { second, 255, first };
        expected.AddRange(Array.FindAll(defaults, f => !expected.Contains(f)));
        Assert.Equal(expected.ToArray(), ui.Cams.GetFlavours());
        Assert.Equal(1, ui.Cams.NumActiveFlavours);
        Assert.Equal(expected.ToArray(), PlayerPrefsX.GetIntArray("CamFlavours"));
    }

    [Fact]
    public void WreckScoresForgiveImpactsAlongTheSafeDirectionOnlyBelowTheUnsafeSpeed()
    {
        var gear = new Damageable.WreckDetails
        {
            Damage = 10f, ImpactMinSpeed = 5f, ImpactUnsafeSpeed = 20f, ImpactSafeVector = Vector3.down,
            ImpactColliders = new Collider[0],
        };
        Assert.Equal(1, gear.Check(4f, new Vector3(0f, -4f, 0f), null));
        Assert.Equal(1, gear.Check(10f, new Vector3(0f, -10f, 0f), null));      // straight down: forgiven
        Assert.Equal(11, gear.Check(10f, new Vector3(10f, 0f, 0f), null));     // sideways
        Assert.Equal(11, gear.Check(10f, new Vector3(0f, 10f, 0f), null));     // against the safe way
        Assert.Equal(11, gear.Check(25f, new Vector3(0f, -25f, 0f), null));    // too fast even straight down

        // A negative unsafe speed: breaks above the minimum, or when the safe-way speed exceeds 8.
        var belly = new Damageable.WreckDetails
        {
            Damage = 10f, ImpactMinSpeed = 20f, ImpactUnsafeSpeed = -8f, ImpactSafeVector = Vector3.down,
            ImpactColliders = new Collider[0],
        };
        Assert.Equal(11, belly.Check(25f, new Vector3(25f, 0f, 0f), null));
        Assert.Equal(11, belly.Check(10f, new Vector3(0f, -10f, 0f), null));
        Assert.Equal(1, belly.Check(10f, new Vector3(10f, 0f, 0f), null));

        // Its own colliders only, and never a part with negative damage.
        Collider own = new GameObject("Wing").AddComponent<BoxCollider>();
        var wing = new Damageable.WreckDetails { Damage = 10f, ImpactMinSpeed = 5f, ImpactColliders = new[] { own } };
        Assert.Equal(12, wing.Check(9f, Vector3.forward * 9f, own));
        Assert.Equal(0, wing.Check(9f, Vector3.forward * 9f, new GameObject("Other").AddComponent<BoxCollider>()));
        wing.Damage = -1f;
        Assert.Equal(0, wing.Check(9f, Vector3.forward * 9f, own));
    }
}
