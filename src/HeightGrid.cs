using UnityEngine;

/// <summary>Utility object that raycasts the static colliders to build a small ground quad, e.g. to visualize the sonar area.
/// </summary>
public class HeightGrid : MonoBehaviour
{
	public LayerMask Layers;

	private int layersMask;



	void Awake()
	{
		// The last HeightGrid to wake becomes the shared instance.
		Useful.UseHeightGrid = this;
		layersMask = Layers.value;
    }

    public bool GetTriangles(Vector3 pos, Vector3 dir, float dist, float radius, float yOffset, float yMin, ArrayR<Vector3> vertices, ArrayR<int> indices)     // mainly for visibility-enhancing of sonar area
    {
        // The ray starts half a unit behind pos so that a surface right at pos is still hit.
        if (Physics.Raycast(pos - dir * 0.5f, dir, out RaycastHit rch, dist, layersMask))
        {
            Vector3 pDown;
            // Steep or downward-facing hits fall back to an upward normal, so the quad never
            // stands upright.
            if (rch.normal.y < 0.1f)
            {
                pDown = Vector3.up;
            }
            else
            {
                pDown = rch.normal;
            }
            pos = rch.point + pDown * yOffset;
            if (pos.y < yMin)
            {
                pos.y = yMin;
            }
            // With the normal's y at least 0.1, it is never parallel to forward, so the cross
            // product is non-zero. On flat ground the quad is a square of side 2 × radius aligned
            // with world X and Z.
            Vector3 sideOffset = radius * Vector3.Cross(pDown, Vector3.forward).normalized;
            Vector3 approxRotSymmetry = radius * Vector3.Cross(sideOffset, pDown).normalized;

            vertices.ClearCount();
            vertices.Add(pos + approxRotSymmetry - sideOffset);    // current-sonar-pos + PD - y
            vertices.Add(pos - approxRotSymmetry - sideOffset);    // current-sonar-pos - PD - y
            vertices.Add(pos - approxRotSymmetry + sideOffset);    // current-sonar-pos - PD + y
            vertices.Add(pos + approxRotSymmetry + sideOffset);    // current-sonar-pos + PD + y
            // Two triangles sharing the 0–2 diagonal. On a miss the arrays are left untouched and
            // false is returned.
            indices.ClearCount();
            indices.Add(0);
            indices.Add(2);
            indices.Add(1);
            indices.Add(0);
            indices.Add(3);
            indices.Add(2);
            return true;
        }
        return false;
    }
}
