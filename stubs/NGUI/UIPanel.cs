// Stands in for NGUI's UIPanel: groups widgets under one alpha and an optional clip rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    private float mAlpha = 1f;

    // Clip rectangle in the panel's own space: x, y centre, z width, w height (0 = no clipping).
    public Vector4 clipRange;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Sets the alpha of this panel and every panel below it, inactive ones included. Nothing is
    /// drawn here, so there is no draw list to rebuild.
    /// </summary>
    public void SetAlphaRecursive(float val, bool rebuildList)
    {
        foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true))
            panel.alpha = val;
    }
}
