/*
 * Abstract base for Unity checkpoints: subclasses supply extents, scale, per-frame update, state
 * changes and visibility, while the base decides whether a physics system has passed through,
 * offers a ray-proximity test and draws editor gizmos. Start calls CalculateExtents, which must
 * fill extents, maxExtent and maxExtentSq before CheckCollected or DirectionIntersectApprox use
 * them. IsCollected stays TBD until CheckCollected settles it as Yes or No, after which that
 * method only returns the stored value.
 */
using UnityEngine;

public abstract class Checkpoint : MonoBehaviour
{
    public enum CheckType { Normal=0, Landing=100, Trigger=110, Damage=111, Free=112, Flag=150 };
    public enum State { Inactive, Active, Disabled };
    public enum Collected { TBD, Yes, No };

	public int Id;
	public CheckType TypeCheckpoint;
    public bool MultiDirectional;

    [Space(5f)]
	public Checkpoint Previous;

	public static readonly string MarkerObjName = "F";

	public Vector3 Position { get { return transform.position; } }
	public State CrtState { get; protected set; }
	public Collected IsCollected { get; set; }

    public bool Visible = true;
    public bool IsVisibleNow { get; protected set; }
    public virtual Transform FocalTrans
    {
        get { return transform; }
    }
    public virtual bool IsSilent
    {
        get { return false; }
    }

    protected Vector3 extents;
    protected float maxExtent;
    protected float maxExtentSq;
    public float MaxExtent
    {
        get { return maxExtent; }
    }

    public abstract float Scale { get; }

    protected static Color GizmoColor = new Color(0f, 1f, 0f);
    protected static Color GizmoLinkColor = new Color(1f, 0.5f, 0f);

    protected virtual void Start()
    {
        CalculateExtents();
    }
	
	protected abstract void CalculateExtents();
	protected abstract void Update();

    public void SetMarkerObject(GameObject prefab)
    {
        var go = (GameObject)Instantiate(prefab);
        go.name = MarkerObjName; 

        var tr = go.transform;
        tr.parent = FocalTrans;
        tr.localEulerAngles = Vector3.zero;
        tr.localScale = Vector3.one * Scale;
        // Landing markers sit two scales above the focal transform, e.g. Scale 1.5 gives y = 3;
        // all other types sit at its origin.
        tr.localPosition = TypeCheckpoint == CheckType.Landing ? new Vector3(0f, Scale * 2f, 0f) : Vector3.zero;
    }

    public abstract bool IsUsableBy(PhysTypeSystem physSystemType);

    /// <summary>
    /// Only the first non-Person entry is examined, because the loop breaks after it whatever the
    /// outcome.
    /// </summary>
    public virtual Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0)
    {
        if (IsCollected == Collected.TBD)
        {
            foreach (var ph in physSystems)
            {
                if (ph.TypeSystem == PhysTypeSystem.Person) continue;

                float radius = ph.Dimensions.x * 0.5f;
                var position = transform.position;
                var vecFw = transform.forward;
                var positionPh = position - ph.Position;

                float coord = Vector3.Dot(vecFw, positionPh);
                // coord is how far the checkpoint lies ahead of the system along forward; the test
                // passes once that is under radius plus half-depth, including anywhere behind.
                if (coord < radius + extents.z)
                {
                    var maxDist = maxExtent + radius;
                    if (positionPh.sqrMagnitude < maxDist * maxDist)
                    {
                        float radiusCapsule, axialOffset;
                        // The capsule runs along the longer of the x/y extents: extents (4, 1, z)
                        // give radius 1.2 and end points 3 units either side of centre along
                        // right.
                        if (extents.x > extents.y)
                        {
                            radiusCapsule = extents.y * 1.2f;
                            axialOffset = extents.x - extents.y;
                            vecFw = transform.right;
                        }
                        else
                        {
                            radiusCapsule = extents.x * 1.2f;
                            axialOffset = extents.y - extents.x;
                            vecFw = transform.up;
                        }

                        // A mask of 0 means test only the system's own layer.
                        if (layerMask == 0) layerMask = 1 << ph.gameObject.layer;

                        var hits = Physics.CapsuleCastAll(position + vecFw * axialOffset,
                            position - vecFw * axialOffset, radiusCapsule, Vector3.up, 0f, layerMask, QueryTriggerInteraction.Ignore);

                        if (hits.Length > 0)
                        {
                            foreach (var hit in hits)
                            {
                                // A hit counts only when the collider's nearest parent Rigidbody
                                // is the system's own.
                                if (hit.collider.GetComponentInParent<Rigidbody>() == ph.OwnRigid)
                                {
                                    IsCollected = Collected.Yes;
                                    SetCollectedData(ph);
                                    break;
                                }
                            }
                        }
                    }
                    // A one-directional checkpoint that lies more than radius plus half-depth
                    // behind the system without a hit is marked missed; multi-directional ones
                    // stay TBD.
                    if (IsCollected != Collected.Yes && !MultiDirectional && coord < -(radius + extents.z)) IsCollected = Collected.No;
                }
                break;
            }
        }
        return IsCollected;
	}
    public virtual void SetCollectedData(PhysSystem physSystem) { }

    public virtual float GetMessageText(bool after, out string title, out string msg)
    {
        // The base gives null strings and -1; subclasses override to supply text.
        title = msg = null;
        return -1f;
	}

    /// <summary>
    /// Tests whether a ray from origin along vectorNormal passes within maxExtent of the centre and
    /// nearer than minDist, shrinking minDist on success so repeated calls keep the nearest. With
    /// minDist 50, maxExtent 2 and the checkpoint 30 ahead and 1 aside, it returns true and sets
    /// minDist to 30.
    /// </summary>
    public bool DirectionIntersectApprox(Vector3 origin, Vector3 vectorNormal, ref float minDist)
    {
        Vector3 diff = transform.position - origin;
        float diffSqr = diff.sqrMagnitude;

        // Rejects checkpoints too far to beat minDist and origins inside the maxExtent sphere.
        if (diffSqr > (minDist + maxExtent) * (minDist + maxExtent) || diffSqr < maxExtentSq) return false;

        float coord = Vector3.Dot(diff, vectorNormal);

        if (coord <= 0f) return false;

        var projLine = origin + vectorNormal * coord;
        bool result = Vector3.SqrMagnitude(projLine - transform.position) < maxExtentSq;

        if (result) minDist = coord;

        return result;
    }

    /// <summary>
    /// Draws a green cube three scales wide, a forward line twenty scales long and an orange link
    /// to Previous.
    /// </summary>
    public virtual void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor;

        var pos = transform.position;
        float scale = Scale;
        Gizmos.DrawCube(pos, Vector3.one * scale * 3);
        Gizmos.DrawLine(pos, pos + transform.forward * scale * 20f);

        if (Previous != null)
        {
            Gizmos.color = GizmoLinkColor;
            Gizmos.DrawLine(pos, Previous.transform.position);
        }
    }
    public abstract void SetNextState(bool reset = false);
    public abstract void ChangeVisibility(bool trySetVisible);
}
