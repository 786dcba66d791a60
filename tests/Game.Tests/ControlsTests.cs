// The mouse reaching the screens (sliders, map, panning area, debug damage panel) and the game panel's controls, played from the start.
using UnityEngine;
using Xunit;
using static TestGame;

public class ControlsTests : EngineTest
{
    // The screen point of a point of a widget (in its own pixels), as the UI camera shows it.
    static Vector3 ScreenOf(UIManager ui, GameObject widget, Vector3 local = default)
    {
        return ui.GetComponentInChildren<Camera>().WorldToScreenPoint(widget.transform.TransformPoint(local));
    }

    // A click of the left mouse button at a screen point: down in one frame, up in the next.
    static void Click(Vector3 screen)
    {
        Input.SetMousePosition(screen);
        Input.SetMouseButtonDown(0);
        EngineLoop.Frames(3);
    }

    // The mouse pressed at a screen point, moved in steps by the offset, then released.
    static void Drag(Vector3 from, Vector3 by, int steps = 10)
    {
        UICamera.Press(from);
        for (int i = 1; i <= steps; i++)
        {
            Input.SetMousePosition(from + by * i / steps);
            EngineLoop.Frame();
        }
        UICamera.Release();
        EngineLoop.Frame();
    }

    static T Widget<T>(UIManager ui, string name) where T : Component
    {
        return Program.FindActive(ui, name).GetComponent<T>();
    }

    // ---------- item 1: a press at a screen point ----------

    [Fact]
    public void SliderPressedAtAPointTakesThatValue_ImperialUnitsAndTransparencyReached()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "SettingsButton");
        UISlider alarms = Widget<UISlider>(ui, "AlarmsVolumeSlider");
        Assert.Equal(0.5f, alarms.sliderValue, 2);

        // Three quarters along the 100-pixel bar.
        Click(ScreenOf(ui, alarms.gameObject, new Vector3(25f, 0f, 0f)));
        Assert.Equal(0.75f, alarms.sliderValue, 2);
        Assert.Equal(0.75f, ui.GamePanel.WarnDisplay.MasterWarningsVolume, 2);

        // The units slider's right end (of three steps): imperial units.
        Click(ScreenOf(ui, Program.FindActive(ui, "UnitsMeasureSlider"), new Vector3(45f, 0f, 0f)));
        Assert.Equal(Useful.UnitsStandard.Imperial, Useful.UnitsMeasureStandard);
        Assert.Contains("[UnitsMeasureSlider] = 1", ScreenPrinter.Print(ui));

        // Dragged along the bar, from a quarter to near its left end.
        GameObject uiAlpha = Program.FindActive(ui, "UITransparencySlider");
        Drag(ScreenOf(ui, uiAlpha, new Vector3(-25f, 0f, 0f)), ScreenOf(ui, uiAlpha, new Vector3(-40f, 0f, 0f)) - ScreenOf(ui, uiAlpha, new Vector3(-25f, 0f, 0f)));
        Assert.Equal(0.1f, Useful.UseGamePanel.UIAlpha, 2);
        Click(ScreenOf(ui, Program.FindActive(ui, "HUDTransparencySlider"), new Vector3(-30f, 0f, 0f)));
        Assert.Equal(0.2f, Widget<UISlider>(ui, "HUDTransparencySlider").sliderValue, 2);
    }
}
