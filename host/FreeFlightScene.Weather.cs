// The free-flight menu's weather, liveries and colour: the haze preset, the presets' wind and lightning drags, each aircraft's liveries and its colour editor.
using System.Collections.Generic;
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    /// <summary>
    /// What the free-flight menu's code handles beyond the start choices: a haze preset (weather 1)
    /// beside noon and night; in the presets' container the wind strength, wind direction and
    /// lightning drags; in the aircraft's container a choice per livery of each aircraft and the
    /// colour (on by default) with its editor's sliders and back button.
    /// </summary>
    private static void AddWeatherLiveriesAndColor(MenuFreeFlight menu)
    {
        Transform t = menu.transform;
        GameObject m = menu.gameObject;
        menu.TimeOfDayItems = Append(menu.TimeOfDayItems, Preset(t, m, "MORNING HAZE", "PRESET-HAZE", 1, 1, false));

        List<MenuFreeFlight.CustomItem> custom = new List<MenuFreeFlight.CustomItem>(menu.CustomItems);
        // The drags lie apart below the presets, so a press lands on one alone.
        Transform presetParams = menu.ParamsContainers[3].Container.transform;
        (string name, string text, FFParamType type, string handler)[] drags =
        {
            ("WindStrengthDrag", "WIND", FFParamType.PresetWindStrength, "OnWindStrength"),
            ("WindDirectionDrag", "WIND FROM", FFParamType.PresetWindDirection, "OnWindDirection"),
            ("LightningDrag", "LIGHTNING", FFParamType.PresetLightningFrequency, "OnLightningFreq"),
        };
        for (int i = 0; i < drags.Length; i++)
        {
            GameObject b = Button(presetParams, drags[i].name, drags[i].text, m, "OnSelectCustomItem");
            b.transform.localPosition = new Vector3(-200f + 200f * i, -250f, 0f);
            b.GetComponent<BoxCollider>().size = new Vector3(150f, 40f, 1f);
            b.SetActive(false);
            b.AddComponent<AxSimpleDrag>().Receiver = new Useful.EventReceivers { ReceiverObject = m, CallbackFunction = drags[i].handler };
            GameObject gauge = Child(b.transform, "Gauge", Vector3.zero);
            gauge.AddComponent<UISprite>();
            custom.Add(new MenuFreeFlight.CustomItem
            {
                Name = drags[i].text, UnlockId = "", Button = b.GetComponent<UIButtonMessage>(), ItemType = drags[i].type, Highlight = gauge, ValueSlider = true,
            });
        }

        // Each aircraft's liveries share one highlight; the colour shows with any aircraft.
        Transform aircraftParams = menu.ParamsContainers[0].Container.transform;
        GameObject liveryHighlight = Child(aircraftParams, "LiveryHighlight", Vector3.zero);
        liveryHighlight.SetActive(false);
        foreach (MenuFreeFlight.AircraftItem aircraft in menu.AircraftItems)
        {
            foreach (string livery in new[] { aircraft.Name + "White", aircraft.Name + "Red" })
            {
                GameObject b = Button(aircraftParams, livery, livery.Substring(aircraft.Name.Length).ToUpperInvariant(), m, "OnSelectCustomItem");
                b.SetActive(false);
                custom.Add(new MenuFreeFlight.CustomItem
                {
                    Name = aircraft.Name + " " + livery, UnlockId = livery, Button = b.GetComponent<UIButtonMessage>(), ItemType = FFParamType.ItemLivery,
                    PreventUncheck = true, Highlight = liveryHighlight,
                });
            }
            aircraft.Params = Append(aircraft.Params, new FFParam { PType = FFParamType.ItemLivery }, new FFParam { PType = FFParamType.ItemColor });
        }
        GameObject color = Button(aircraftParams, "CustomColor", "COLOR", m, "OnSelectCustomItem");
        color.SetActive(false);
        Button(color.transform, "ModifyColorButton", "MODIFY", m, "OnModifyColor");
        custom.Add(new MenuFreeFlight.CustomItem
        {
            Name = "COLOR", UnlockId = "COLOR", Button = color.GetComponent<UIButtonMessage>(), ItemType = FFParamType.ItemColor,
            PreventUncheck = true, ToUseByDefault = true, Highlight = Child(color.transform, "Highlight", Vector3.zero),
        });
        menu.CustomItems = custom.ToArray();

        // The colour editor: hue, saturation, brightness and gloss sliders, and BACK.
        (UISlider slider, string handler)[] sliders =
        {
            (menu.ColorHueSlider, "OnColorHueChange"), (menu.ColorSatSlider, "OnColorSatChange"),
            (menu.ColorBrightSlider, "OnColorBrightChange"), (menu.ColorGlossSlider, "OnColorGlossChange"),
        };
        // As the settings' sliders: 100 x 10 pixels, the bar from the left edge; one under the other in the editor's container.
        Transform colorParams = menu.ParamsContainers[4].Container.transform;
        for (int i = 0; i < sliders.Length; i++)
        {
            UISlider slider = sliders[i].slider;
            slider.transform.parent = colorParams;
            slider.transform.localPosition = new Vector3(0f, 100f - 40f * i, 0f);
            slider.gameObject.AddComponent<BoxCollider>().size = new Vector3(100f, 10f, 1f);
            slider.foreground = Child(slider.transform, "Foreground", new Vector3(-50f, 0f, 0f)).transform;
            slider.foreground.localScale = new Vector3(100f, 10f, 1f);
            slider.fullSize = new Vector2(100f, 10f);
            slider.eventReceiver = m;
            slider.functionName = sliders[i].handler;
        }
        UIButtonMessage back = menu.ColorItem.Button;
        back.name = "ColorBackButton";
        back.gameObject.AddComponent<BoxCollider>();
        back.target = m;
        back.functionName = "OnBackFromModifyColor";
        Label(back.transform, "Label", "BACK");
    }
}
