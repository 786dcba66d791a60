using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public abstract class PathItem : MonoBehaviour
{
    [HideInInspector]
    public int   OperationMarker;

    public static PathItem CrtSelectedInEditMode; // used to draw a different gizmo color on (in inspector) selected item

    public static bool  DrawGizmosAlways; // helper for derived classes


	public abstract Path  PathParent { get; }

    public Vector3  Position     { get{ return transform.position; } }
    public Vector3  LocalPosition{ get{ return transform.localPosition; } }
    public Vector3  Forward      { get{ return transform.forward; } }

    protected bool CanDrawGizmo()
    {
        if( DrawGizmosAlways )
            return true;        

        return  false;
    }

    protected abstract Color SelectedGizmoColor { get; }
    protected abstract Color NormalGizmoColor { get; }

    public Color GetCurrentGizmoColor()
    {
        return  ReferenceEquals(this,CrtSelectedInEditMode) ? SelectedGizmoColor : NormalGizmoColor;
    }

    public virtual bool  CanLinkTo( PathItem other )
    {
        return other != null  &&  PathParent == other.PathParent;
    }
}
