// Stands in for NGUI's UIWidget: the base of UILabel and UISprite (colour, alpha, depth, pivot, size).
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    // A widget is drawn one unit wide and high in its own space; the transform's scale gives its pixel size.
    public Color color = Color.white;
    public int depth;
    public Pivot pivot = Pivot.Center;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    /// <summary>
    /// The widget's size in its own space, before the transform's scale.
    /// </summary>
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    /// <summary>
    /// Where the pivot lies inside the widget: x 0 left, 1 right; y 0 bottom, 1 top.
    /// </summary>
    internal Vector2 pivotOffset
    {
        get
        {
            int p = (int)pivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    /// <summary>
    /// Snaps position and size to whole pixels.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);

        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), scale.z);
    }
}
