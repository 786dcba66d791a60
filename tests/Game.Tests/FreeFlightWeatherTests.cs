// Free flight's weather, livery and colour as a player chooses them in its menu, seen in the running world; the menu's vehicle buttons.
using UnityEngine;
using Xunit;
using static TestGame;

public class FreeFlightWeatherTests : EngineTest
{
    [Fact]
    public void FreeFlight_StartsWithTheChosenWeatherLiveryAndColour()
    {
        UIManager ui = OpenFreeFlightMenu(prefsFile);

        // No vehicle chosen: its usage buttons are not offered.
        Assert.Null(Program.FindActive(ui, "VehicleInsideButton"));

        // The haze preset, its wind blown up and lightning added.
        Tap(ui, "PRESET-HAZE");
        Assert.Contains("[WindStrengthDrag] WIND", ScreenPrinter.Print(ui));
        Drag(ScreenOf(ui, Program.FindActive(ui, "WindStrengthDrag")), new Vector3(128f, 0f, 0f), 4);
        Drag(ScreenOf(ui, Program.FindActive(ui, "LightningDrag")), new Vector3(64f, 0f, 0f), 4);

        // The aircraft in red, its colour edited (saturation half way).
        Tap(ui, FreeFlightScene.HopperName);
        Tap(ui, "HopperRed");
        Tap(ui, "ModifyColorButton");
        Tap(ui, "ColorSatSlider");
        Tap(ui, "ColorBackButton");
        Assert.Contains("[HopperRed] RED", ScreenPrinter.Print(ui));

        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        MissionsManager mng = ui.MissionsMng;
        Assert.Equal(Mission.UniqueIdFreeFlight, mng.CrtMission.MissionCode);
        AircraftPhysics aircraft = mng.CrtMission.CrtControllable.GetComponent<AircraftPhysics>();

        // The haze's fog, its wind (from the same side) stronger, lightning on.
        Assert.Equal(0.0006f, RenderSettings.fogDensity);
        Assert.True(aircraft.WindForce.magnitude > 6f, "wind " + aircraft.WindForce);
        Assert.True(Vector3.Angle(aircraft.WindForce, new Vector3(3f, 0f, 4f)) < 1f);
        Assert.True(Useful.UseTimeWeatherMng.Lightning.gameObject.activeSelf);
        // The red livery in the edited colour (the menu's hue and brightness, saturation 0.5).
        Material livery = aircraft.GetComponent<MatIllumOcc>().GetLiveryMaterial();
        Assert.Equal("HopperRed", livery.name);
        Color expected = Useful.HSLToRGB(188f / 359f, 0.5f, 184f / 400f);
        Assert.Equal(expected.r, livery.color.r, 2);
        Assert.Equal(expected.g, livery.color.g, 2);
        Assert.Equal(expected.b, livery.color.b, 2);
        errors.AssertNone();
    }
}
