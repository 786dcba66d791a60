// Prints what the screen shows: each active screen with its visible labels and tappable widgets, in hierarchy order.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class ScreenPrinter
{
    /// <summary>
    /// One section per active screen (a menu, the game panel or the message box), nested as in the
    /// hierarchy. A tappable widget prints as [Name] with its state and the texts on it; other
    /// visible labels print as Name: text.
    /// </summary>
    public static string Print(UIManager ui)
    {
        StringBuilder sb = new StringBuilder();
        Walk(ui.transform, ui, 0, sb);
        return sb.ToString();
    }

    public static void Print(UIManager ui, TextWriter output)
    {
        output.Write(Print(ui));
        output.WriteLine();
    }

    private static void Walk(Transform t, UIManager ui, int indent, StringBuilder sb)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy)
        {
            return;
        }
        if (go.GetComponent<MenuBase>() != null || go == ui.MessageBox)
        {
            sb.Append(' ', indent * 2).Append("== ").Append(go.name).AppendLine(" ==");
            indent++;
        }
        if (IsTappable(go))
        {
            sb.Append(' ', indent * 2).AppendLine(Describe(go));
            return;
        }
        UILabel label = go.GetComponent<UILabel>();
        if (IsVisible(label))
        {
            sb.Append(' ', indent * 2).Append(go.name).Append(": ").AppendLine(OneLine(label.text));
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Walk(t.GetChild(i), ui, indent, sb);
        }
    }

    private static bool IsTappable(GameObject go)
    {
        return go.GetComponent<UIButtonMessage>() != null || go.GetComponent<UICheckbox>() != null || go.GetComponent<UISlider>() != null;
    }

    // [Name] state | texts; "(off)" when a disabled button would refuse the tap.
    private static string Describe(GameObject go)
    {
        StringBuilder sb = new StringBuilder("[").Append(go.name).Append(']');
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled)
        {
            sb.Append(" (off)");
        }
        UICheckbox box = go.GetComponent<UICheckbox>();
        if (box != null)
        {
            sb.Append(box.isChecked ? " (x)" : " ( )");
        }
        UISlider slider = go.GetComponent<UISlider>();
        if (slider != null)
        {
            sb.Append(" = ").Append(slider.sliderValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        }
        List<string> texts = new List<string>();
        foreach (UILabel label in go.GetComponentsInChildren<UILabel>(false))
        {
            if (IsVisible(label))
            {
                texts.Add(OneLine(label.text));
            }
        }
        if (texts.Count > 0)
        {
            sb.Append(' ').Append(string.Join(" | ", texts));
        }
        return sb.ToString();
    }

    private static bool IsVisible(UILabel label)
    {
        return label != null && label.enabled && label.gameObject.activeInHierarchy && !string.IsNullOrEmpty(label.text);
    }

    private static string OneLine(string text)
    {
        return text.Trim().Replace("\r", "").Replace("\n", " / ");
    }
}
