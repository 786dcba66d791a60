// Stands in for NGUI's UIDraggablePanel: a clipped panel whose contents are dragged and kept inside the clip.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    // Axes along which the contents move (0 = fixed): vertical lists by default.
    public Vector3 scale = new Vector3(0f, 1f, 0f);
    // Pull the contents back inside the clip rectangle when a drag ends.
    public bool restrictWithinPanel = true;

    private UIPanel mPanel;
    private Bounds mBounds;
    private bool mBoundsValid;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
                mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>
    /// Bounds of the contents in the panel's space.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            if (!mBoundsValid)
            {
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
                mBoundsValid = true;
            }
            return mBounds;
        }
    }

    // Public as the game calls it to set the panel up while its object is inactive.
    public void Awake()
    {
        mPanel = GetComponent<UIPanel>();
    }

    /// <summary>
    /// There are no scroll bars here: this only measures the contents again when asked.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds = true)
    {
        if (recalculateBounds)
        {
            mBoundsValid = false;
            mBounds = bounds;
        }
    }

    /// <summary>
    /// Moves the contents so they fill the clip rectangle from its top-left along the drag axes.
    /// Returns whether they had to move. There is no spring: the move is always immediate.
    /// </summary>
    public bool RestrictWithinBounds(bool instant)
    {
        UIPanel p = panel;
        if (p == null)
            return false;

        Bounds b = bounds;
        Vector4 clip = p.clipRange;
        Vector3 offset = Vector3.zero;
        if (scale.x != 0f && clip.z > 0f)
            offset.x = ConstrainAxis(b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, true);
        if (scale.y != 0f && clip.w > 0f)
            offset.y = ConstrainAxis(b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, false);

        if (offset.sqrMagnitude < 1e-6f)
            return false;
        MoveRelative(offset);
        return true;
    }

    // Offset that brings [min, max] inside [clipMin, clipMax]; contents smaller than the clip align
    // to its start (left edge, or top edge for y).
    private static float ConstrainAxis(float min, float max, float clipMin, float clipMax, bool alignMin)
    {
        if (max - min <= clipMax - clipMin)
            return alignMin ? clipMin - min : clipMax - max;
        if (min > clipMin)
            return clipMin - min;
        if (max < clipMax)
            return clipMax - max;
        return 0f;
    }

    /// <summary>
    /// Moves the contents by an offset in the panel's space; the clip rectangle stays where it is.
    /// </summary>
    internal void MoveRelative(Vector3 relative)
    {
        transform.localPosition += transform.localRotation * Vector3.Scale(relative, transform.localScale);
        UIPanel p = panel;
        if (p != null)
        {
            Vector4 clip = p.clipRange;
            clip.x -= relative.x;
            clip.y -= relative.y;
            p.clipRange = clip;
        }
    }

    /// <summary>
    /// Drags the contents by a screen delta of the current touch, along the drag axes.
    /// </summary>
    internal void Drag(Vector2 delta)
    {
        Camera cam = UICamera.currentCamera;
        if (cam == null || UICamera.currentTouch == null)
            return;

        Plane plane = new Plane(transform.rotation * Vector3.back, transform.position);
        Vector2 pos = UICamera.currentTouch.pos;
        float d0, d1;
        Ray r0 = cam.ScreenPointToRay(pos - delta);
        Ray r1 = cam.ScreenPointToRay(pos);
        if (!plane.Raycast(r0, out d0) || !plane.Raycast(r1, out d1))
            return;

        Vector3 local = transform.InverseTransformVector(r1.GetPoint(d1) - r0.GetPoint(d0));
        MoveRelative(Vector3.Scale(local, scale));
    }

    /// <summary>
    /// A drag has ended: the contents go back inside the clip rectangle.
    /// </summary>
    internal void Release()
    {
        if (restrictWithinPanel)
            RestrictWithinBounds(false);
    }
}
