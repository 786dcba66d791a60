// Stands in for NGUI's NGUIMath: widget corners and bounds.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>
    /// The widget's four corners in its own space: bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    private static Vector3[] LocalCorners(UIWidget w)
    {
        Vector2 size = w.relativeSize;
        Vector2 po = w.pivotOffset;
        float x0 = -po.x * size.x;
        float y0 = -po.y * size.y;
        float x1 = x0 + size.x;
        float y1 = y0 + size.y;
        return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
    }

    /// <summary>
    /// The widget's four corners in world space: bottom-left, top-left, top-right, bottom-right.
    /// </summary>
    public static Vector3[] CalculateWidgetCorners(UIWidget w)
    {
        Vector3[] corners = LocalCorners(w);
        for (int i = 0; i < 4; i++)
            corners[i] = w.transform.TransformPoint(corners[i]);
        return corners;
    }

    /// <summary>
    /// World bounds of every widget under trans (trans included); inactive or disabled widgets only
    /// when considerInactive is set. With no widget the bounds are empty at trans.
    /// </summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans, bool considerInactive)
    {
        return CalculateBounds(trans, considerInactive, null);
    }

    /// <summary>
    /// Bounds of the active widgets under child, in the space of root.
    /// </summary>
    internal static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        return CalculateBounds(child, false, root);
    }

    private static Bounds CalculateBounds(Transform trans, bool considerInactive, Transform space)
    {
        bool any = false;
        Bounds b = new Bounds(space != null ? Vector3.zero : trans.position, Vector3.zero);
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled)
                continue;
            foreach (Vector3 corner in CalculateWidgetCorners(w))
            {
                Vector3 p = space != null ? space.InverseTransformPoint(corner) : corner;
                if (!any)
                {
                    b = new Bounds(p, Vector3.zero);
                    any = true;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        return b;
    }
}
