// The colour editor's sliders, the north island's terrain detail, shared unlock costs, the hangar's interior view and dimensions, and vehicle stats, played from the start.
using UnityEngine;
using Xunit;
using static TestGame;

public class MenuFaultsTests : EngineTest
{
    // ---------- sliders pressed at a point ----------

    [Fact]
    public void FreeFlight_TheColourEditorsSlidersPressedAtAPoint_TakeThoseValues()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        Tap(ui, FreeFlightScene.HopperName);
        Tap(ui, "ModifyColorButton");

        // The hue three quarters along its bar, the gloss a quarter along its own.
        Click(ScreenOf(ui, Program.FindActive(ui, "ColorHueSlider"), new Vector3(25f, 0f, 0f)));
        Click(ScreenOf(ui, Program.FindActive(ui, "ColorGlossSlider"), new Vector3(-25f, 0f, 0f)));
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[ColorHueSlider] = 0.75", screen);
        Assert.Contains("[ColorGlossSlider] = 0.25", screen);
        Assert.Contains("ColorHueNumeric: 269", screen);
        errors.AssertNone();
    }

    // ---------- the north island's terrain detail ----------

    [Fact]
    public void TerrainDetailOff_SwapsTheNorthIslandsMaterialToo()
    {
        UIManager ui = Boot(prefsFile);
        EngineLoop.Frames(5);
        Renderer terrain = FindNamed<IslandGrid>("NorthIsland").TerrainObjects[0].GetComponent<Renderer>();
        Assert.Equal("NorthIsland_0_3_Bump", terrain.sharedMaterial.name);

        Tap(ui, "SettingsButton");
        Tap(ui, "TerrainBumpCheckbox");
        Assert.Same(Resources.Load<Material>("Materials/NorthIsland_0_3_Diffuse"), terrain.sharedMaterial);
    }

    // ---------- a shared unlock's cost ----------

    [Fact]
    public void M03Bought_M05SharingItsLicenceShowsNoCostInTheList()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Assert.Contains("[M-05] M-05 | SLING LOAD | -150", ScreenPrinter.Print(ui));
        Tap(ui, "M-03");
        Tap(ui, "MissionsTab");
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("[M-05] M-05 | SLING LOAD\n", screen);
        Assert.Contains("WINGS | 50", screen);
    }

    // ---------- the hangar ----------

    [Fact]
    public void Hangar_SwitchingToTheTiltWing_LeavesTheInteriorViewOff_AndShowsItsOwnDimensions()
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        Tap(ui, "AircraftTab");
        Assert.Contains("Width: 10.0 m   32.8 ft", ScreenPrinter.Print(ui));
        Tap(ui, "InteriorButton");
        Assert.True(ui.Cams.NearCamera.enabled);

        Tap(ui, "TiltwingButton");
        Assert.False(ui.Cams.NearCamera.enabled, "the interior view stays on");
        Assert.False(Program.FindActive(ui, "InteriorButton").transform.Find("Front").GetComponent<UISprite>().enabled);
        string screen = ScreenPrinter.Print(ui);
        Assert.Contains("Width: 10.4 m   34.1 ft", screen);
        Assert.Contains("Height: 4.5 m   14.8 ft", screen);
    }

    // ---------- vehicle stats ----------

    [Fact]
    public void FreeFlight_AVehiclesStats_ShowInTheChosenUnits()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        // IN-PERSON played up to its door opens the vehicles.
        WalkUpInPerson(ui);
        Tap(ui, "SettingsButton");
        Tap(ui, "UnitsMeasureSlider");

        Tap(ui, "FreeFlightTab");
        Tap(ui, "Truck4x4");
        Tap(ui, "YesButton");
        // Its top speed in knots, as the aviation standard chosen in the settings gives it.
        Assert.Contains("Stats: Top speed: 75 kn / Mass: 2.5 t", ScreenPrinter.Print(ui));
        errors.AssertNone();
    }
}
