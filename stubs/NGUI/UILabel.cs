// Stands in for NGUI's UILabel: a widget that shows a text.
using UnityEngine;

public class UILabel : UIWidget
{
    // No font here: each glyph is taken as half a line high in width.
    private const float GlyphWidth = 0.5f;

    public string text = "";
    // Wrap width in pixels; 0 keeps every line on one row.
    public int lineWidth;

    /// <summary>
    /// Width in glyph units of the longest row, height in rows (one unit per row).
    /// </summary>
    public override Vector2 relativeSize
    {
        get
        {
            string[] lines = (text ?? "").Split('\n');
            int maxChars = 0;
            float scaleX = transform.localScale.x;
            if (lineWidth > 0 && scaleX > 0f)
                maxChars = Mathf.Max(1, Mathf.FloorToInt(lineWidth / (scaleX * GlyphWidth)));

            int rows = 0;
            int longest = 0;
            foreach (string line in lines)
            {
                if (maxChars > 0 && line.Length > maxChars)
                {
                    rows += Mathf.CeilToInt((float)line.Length / maxChars);
                    longest = Mathf.Max(longest, maxChars);
                }
                else
                {
                    rows++;
                    longest = Mathf.Max(longest, line.Length);
                }
            }
            return new Vector2(longest * GlyphWidth, rows);
        }
    }
}
