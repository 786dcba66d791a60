/*
 * Darkens a vehicle's materials when it moves through trigger volumes tagged "Occ", and draws a
 * projected shadow mesh on the terrain under the main light. OnTriggerEnter picks the occluding
 * box and reads its levels from digits in the collider name. Each Update, UpdateOcclusion turns
 * the position along that box into a 0..1 factor, and ApplyOcclusion then hands light and ambient
 * multipliers to every Occluded part, which swaps in shared or per-object materials.
 * UpdateShadowMesh runs after that in the same frame and rebuilds the mesh from height-grid
 * triangles, using the occlusion factor to fade the vertex colours.
 */
using System.Collections.Generic;
using System;
using UnityEngine;




public class MatIllumOcc : MonoBehaviour
{
	public ShadowSlice[] ShadowSlices;
	/// <summary>
	/// Character positions in an occluder's name, each read as one digit; a non-digit character
	/// gives -1 through char.GetNumericValue.
	/// </summary>
	private const int IdxCharOccLevel = 4;
	private const int IdxCharBoostAmbLevel = 6;
	private const int IdxFirstCharCode = 7;
	[Space(5f)]  public GameObject PrefabShadowSurf;
	[Space(5f)]  public float MaxDistProj = 500f;
	public float RadiusProj = 50f;
	public float YOffsetMin = 0.05f;
	public float YOffsetMax = 10f;
	[Space(5f)]  public float HalfLengthOcc;
	public float MaxRadiusOcc;
	public float FullOccLightStrength = 0.2f;
	public float FullOccAmbientStrength = 0.4f;
	/// <summary>
	/// When positive, this overrides the level reported to children and makes CheckUsableOccluder
	/// ignore this object's own occluders.
	/// </summary>
	public int OwnLevelOcclusion;
	public int OwnLevelBoostAmbient;
	public List<Occluded> OccludedParts;
	private MeshFilter shadowMesh;
	private Renderer shadowRenderer;
	private Damageable damageable;
	private PhysSystem physSystem;
	private BoxCollider[] ownTriggerOcc;
	/// <summary>
	/// Starts at -1 so the first shadow update always sets the shadow material colour.
	/// </summary>
	private int lightModificationCount = -1;
	/// <summary>
	/// Runs from 0 (not occluded) to 1 (fully occluded) and is ramped in UpdateOcclusion.
	/// </summary>
	private float crtOcclusion;
	private int levelOcclusion;
	private int levelBoostAmbient;
	private BoxCollider triggerOcc;
	private static readonly Bounds StandardBounds = new Bounds(Vector3.zero, Vector3.one * 20000f);
	private static readonly string OcclusionTag = "Occ";
	/// <summary>
	/// Static scratch buffers shared by every instance and allocated by the first one that has a
	/// shadow prefab; uvs holds one buffer per mesh UV channel.
	/// </summary>
	private static ArrayR<Vector3> verts;
	private static ArrayR<Vector2>[] uvs;
	private static ArrayR<Color> colors;
	private static ArrayR<int> indices;
	private static ArrayR<Vector2> vec2D;




	[Serializable]
	public sealed class ShadowSlice
	{
		public Transform Trans;
		public Transform TransAux;
		public float DotMinLimit = 0.2f;




		/// <summary>
		/// With two candidate planes it keeps the one farther along the light direction from the
		/// light position, then returns null if the light grazes that plane.
		/// </summary>
		public Transform ChooseSliceTransform(Vector3 lightDir, Vector3 lightPos)
		{
			Transform t;
			if (TransAux != null)
			{
				float distToPlane = Vector3.Dot(Trans.position - lightPos, lightDir);
				float distToPlaneAux = Vector3.Dot(TransAux.position - lightPos, lightDir);
				t = (distToPlane > distToPlaneAux) ? Trans : TransAux;
			}
			else
			{
				if (Trans != null)
				{
					t = Trans;
				}
				else
				{
					return null;
				}
			}

			// Rejects planes nearly edge-on to the light; with DotMinLimit 0.2 a plane is dropped
			// once its normal is more than about 78 degrees from the light.
			float d = Mathf.Abs(Vector3.Dot(lightDir, t.forward));
			if (d <= DotMinLimit)
			{
				return null;
			}
			return t;
		}
	}




	[Serializable]
	public sealed class Occluded
	{
		[HideInInspector]  public Material OccMaterial;
		public Material SharedMaterial;
		public bool CanCreateCommonMaterial;
		public Renderer[] AffectedRenderers;




		/// <summary>
		/// A common material from the manager replaces the local copy; otherwise a local copy of
		/// SharedMaterial is created once and updated on each call, which is the cheap per-frame
		/// path used while the factor ramps.
		/// </summary>
		public void SetOcclusion(bool tryUseCommonMat, float lightOcc, float ambientOcc)
		{
			// Retrieve material from the material manager, if exists, or create local one
			Material ownMat = null;
			if (tryUseCommonMat)
			{
				ownMat = Useful.UseMatManager.GetOccludedMaterial(SharedMaterial, lightOcc, ambientOcc, CanCreateCommonMaterial);
				if (ownMat != null)
				{
					RemoveOccMaterial(ownMat);
				}
			}
			// Reached when the common material is refused or not requested and no local copy
			// exists yet.
			if ((OccMaterial == null) && (ownMat == null))
			{
				OccMaterial = new Material(SharedMaterial);
				Renderer rend;
				int nRend = AffectedRenderers.Length;
				for (int i = 0; i < nRend; i++)
				{
					rend = AffectedRenderers[i];
					rend.sharedMaterial = OccMaterial;
				}
			}

			// Apply occlusion
			if (OccMaterial != null)
			{
				CommonMatManager.SetMaterialOcclusion(OccMaterial, SharedMaterial, lightOcc, ambientOcc);
			}
		}




		/// <summary>
		/// Points every renderer back at the given material, or SharedMaterial by default, and
		/// destroys the per-object copy so the next SetOcclusion rebuilds it.
		/// </summary>
		public void RemoveOccMaterial(Material resetToMaterial = null)
		{
			if (resetToMaterial == null)
			{
				resetToMaterial = SharedMaterial;
			}
			Renderer rend;
			int nRend = AffectedRenderers.Length;
			for (int i = 0; i < nRend; i++)
			{
				rend = AffectedRenderers[i];
				rend.sharedMaterial = resetToMaterial;
			}
			if (OccMaterial != null)
			{
				UnityEngine.Object.Destroy(OccMaterial);
				OccMaterial = null;
			}
		}




		/// <summary>
		/// Dropping the old copy means the next occlusion is built from the new material.
		/// </summary>
		public void ReplaceSharedMaterial(Material newSharedMaterial)
		{
			SharedMaterial = newSharedMaterial;
			RemoveOccMaterial(newSharedMaterial);
		}




		public void EditorPopulateAffectedRenderers(MatIllumOcc matIllumOcc)
		{
			Renderer[] rends = matIllumOcc.GetComponentsInChildren<Renderer>(true);
			int nRend = rends.Length;
			// Swap-removes renderers that use another material, walking backwards so that each
			// swapped-in element has already been checked; for [A,B,A] with shared A the result is
			// [A,A], and order is not kept.
			for (int i = nRend - 1; i >= 0; --i)
			{
				if (rends[i].sharedMaterial != SharedMaterial)
				{
					rends[i] = rends[nRend - 1];
					--nRend;
				}
			}
			AffectedRenderers = new Renderer[nRend];
			// This copies only the first 'nRend' elements from 'rends' to 'AffectedRenderers' (assumes len(rends) >= nRend)
			Array.Copy(rends, AffectedRenderers, nRend);
		}




		public void EditorRefreshAffectedRenderersMaterial()
		{
			foreach (Renderer rnd in AffectedRenderers)
			{
				rnd.sharedMaterial = SharedMaterial;
			}
		}
	}




	/// <summary>
	/// A positive own level wins; otherwise the level taken from the current trigger is passed
	/// down.
	/// </summary>
	public int LevelOcclusionOnChildren
	{
		get
		{
			return (OwnLevelOcclusion <= 0) ? levelOcclusion : OwnLevelOcclusion;
		}
	}




	public int LevelBoostAmbientOnChildren
	{
		get
		{
			return (OwnLevelBoostAmbient <= 0) ? levelBoostAmbient : OwnLevelBoostAmbient;
		}
	}




	private void Start()
	{
		damageable = this.GetComponent<Damageable>();
		physSystem = this.GetComponent<PhysSystem>();
		if (PrefabShadowSurf != null)
		{
			GameObject go = UnityEngine.Object.Instantiate(PrefabShadowSurf);
			go.transform.parent = Useful.UseTempMissionTransform;

			shadowMesh = go.GetComponent<MeshFilter>();
			shadowMesh.mesh = new Mesh();
			shadowRenderer = go.GetComponent<Renderer>();
			// The shared buffers are created only once, by the first instance that has a prefab.
			if (verts == null)
			{
				verts = new ArrayR<Vector3>(0, 64);
				uvs = new ArrayR<Vector2>[4] { new ArrayR<Vector2>(0, 64), new ArrayR<Vector2>(0, 64), new ArrayR<Vector2>(0, 64), new ArrayR<Vector2>(0, 64) };
				colors = new ArrayR<Color>(0, 64);
				indices = new ArrayR<int>(0, 128);
				vec2D = new ArrayR<Vector2>(0, 64);
			}
		}

		// Keeps the release distance at least as large as the ramp, so a trigger is only cleared
		// once the factor has reached 0 or 1.
		if (MaxRadiusOcc < HalfLengthOcc)
		{
			MaxRadiusOcc = HalfLengthOcc;
		}
	}




	private void OnDestroy()
	{
		if (shadowMesh != null)
		{
			if (shadowMesh.sharedMesh != null)
			{
				UnityEngine.Object.Destroy(shadowMesh.sharedMesh);
			}
			// The shadow object is parented under the mission transform rather than under this
			// object, so it must be destroyed here together with its mesh.
			UnityEngine.Object.Destroy(shadowMesh.gameObject);
			shadowMesh = null;
		}
	}




	private void Update()
	{
		// Occlusion is updated first so the shadow alpha uses this frame's factor.
		UpdateOcclusion();

		if (shadowMesh != null)
		{
			if ((damageable != null) && damageable.IsDestroyed)
			{
				shadowMesh.gameObject.SetActive(false);
				this.enabled = false;
			}
			else
			{
				UpdateShadowMesh();
			}
		}
	}




	private void UpdateShadowMesh()
	{
		// Compute shadow distance factor (if there is no PhysSystem, the distance above ground is YOffsetMin)
		float crtHeight;
		if (physSystem != null)
		{
			// The offset grows with ground distance; with MaxDistProj 500 and GroundDist 250.5, t
			// is 0.5 and the height is lerp(0.05, 10, 0.5) = 5.025.
			float t = Mathf.InverseLerp(1f, MaxDistProj, physSystem.GroundDist);
			crtHeight = Mathf.Lerp(YOffsetMin, YOffsetMax, t);
		}
		else
		{
			crtHeight = YOffsetMin;
		}

		// Get shadow limited light direction and affected heightgrid triangles
		TimeWeatherManager twMgr = Useful.UseTimeWeatherMng;
		Transform lightDirTransf = twMgr.LimitedLightDir;
		Vector3 lightDir = lightDirTransf.forward;
		// On success the shared verts and indices buffers hold this frame's triangles; on failure
		// the shadow is hidden.
		if (Useful.UseHeightGrid.GetTriangles(this.transform.position, lightDir, MaxDistProj, RadiusProj, crtHeight, float.MinValue, verts, indices))
		{
			Vector3 lightPos = lightDirTransf.position;
			shadowMesh.gameObject.SetActive(true);
			// Vertices are given as world positions, so the shadow object sits at the origin.
			shadowMesh.transform.position = Vector3.zero;
			int currentModCount = twMgr.LightModificationCount;
			// The material colour is recomputed only when the light changes; a shadow strength of
			// 1 gives alpha 0.75.
			if (lightModificationCount != currentModCount)
			{
				lightModificationCount = currentModCount;
				float shadowStrength = Mathf.Lerp(0f, 0.75f, twMgr.MainLight.shadowStrength);
				Color faded = Useful.ChangeColorElements(twMgr.GetAmbientLightColorScaled(0.2f), Useful.ColorElemName.A, new float[] { shadowStrength });
				shadowRenderer.sharedMaterial.color = faded;
			}

			// Set mesh on surface
			Mesh ownMesh = shadowMesh.sharedMesh;
			ownMesh.Clear();
			ownMesh.vertices = verts.GetDataCopy();

			// Set texture coordinates, color and indices
			Color crtColor = new Color(1f, 1f, 1f, 1.0f - crtOcclusion * 0.9f);
			colors.ClearCount();
			vec2D.ClearCount();
			foreach (Vector3 pt in verts)
			{
				// Each vertex is flattened to the light's local x/y plane, dropping its depth
				// along the light.
				Vector3 relPt = lightDirTransf.InverseTransformPoint(pt);
				vec2D.Add(new Vector2(relPt.x, relPt.y));
				colors.Add(crtColor);
			}
			for (int i = 0; i < ShadowSlices.Length; ++i)
			{
				ArrayR<Vector2> slice = uvs[i];
				slice.ClearCount();
				Transform planeTransf = ShadowSlices[i].ChooseSliceTransform(lightDir, lightPos);
				if (planeTransf != null)
				{
					Vector3 relCoords = lightDirTransf.InverseTransformPoint(planeTransf.position);
					Vector2 planeCenter = new Vector2(relCoords.x, relCoords.y);
					relCoords = lightDirTransf.InverseTransformDirection(planeTransf.right);
					// Axes are scaled by the plane's local scale, so UVs 0..1 span its scaled
					// extent.
					Vector2 uAxis = new Vector2(relCoords.x, relCoords.y) * planeTransf.localScale.x;
					relCoords = lightDirTransf.InverseTransformDirection(planeTransf.up);
					Vector2 vAxis = new Vector2(relCoords.x, relCoords.y) * planeTransf.localScale.y;
					ComputeShadowSliceUVs(slice, uAxis, vAxis, planeCenter);
				}
				else
				{
					// Zeros keep each UV array as long as the vertex list, which a Mesh requires.
					for (int nVs = verts.Count - 1; nVs >= 0; --nVs)
					{
						slice.Add(Vector2.zero);
					}
				}
				Vector2[] dataArr = slice.GetDataCopy();
				if (i == 0)
				{
					ownMesh.uv = dataArr;
				}
				else if (i == 1)
				{
					ownMesh.uv2 = dataArr;
				}
				else if (i == 2)
				{
					ownMesh.uv3 = dataArr;
				}
				else
				{
					ownMesh.uv4 = dataArr;
				}
			}
			ownMesh.colors = colors.GetDataCopy();
			ownMesh.triangles = indices.GetDataCopy();

			// Set standard bounds
			ownMesh.bounds = StandardBounds;
		}
		else
		{
			shadowMesh.gameObject.SetActive(false);
		}
	}




	/// <summary>
	/// When we transform 'orig' on 'uAxis' and 'vAxis', coordinates u and v must range in [-0.5, 0.5]
	/// </summary>
	private void ComputeShadowSliceUVs(ArrayR<Vector2> uvArr, Vector2 uAxis, Vector2 vAxis, Vector2 center)
	{
		// Compute inverse matrix
		float a = uAxis.x;
		// Columns uAxis=(a,c) and vAxis=(b,d) form the matrix; the loops solve s*uAxis + t*vAxis =
		// offset for each vertex.
		float b = vAxis.x;
		float c = uAxis.y;
		float d = vAxis.y;
		float k1 = Mathf.Sign(a * c);
		float e = c * k1;
		float f = -a * k1;
		// Since k1 and k2 are ±1, abedf and acgh both have magnitude |ad - bc|; each branch
		// eliminates one unknown and then back-substitutes.
		float abedf = b * e + d * f;
		float k2 = Mathf.Sign(b * d);
		float g = d * k2;
		float h = -b * k2;
		float acgh = a * g + c * h;

		// Set u and v (center is already subtracted)
		float idetP1 = 1f;
		float idetP2 = 0f;
		bool u1ZeroFirst = false;
		if (Mathf.Abs(abedf) >= Mathf.Abs(acgh))
		{
			// A degenerate basis zeroes every factor, putting all vertices at UV (0.5, 0.5).
			if (Mathf.Abs(abedf) > 1e-6f)
			{
				e /= abedf;
				f /= abedf;
				// The larger of |a| and |c| is used as the divisor for back-substitution;
				// u1ZeroFirst records that the x row was chosen.
				if (Mathf.Abs(a) > Mathf.Abs(c))
				{
					if (Mathf.Abs(a) > 1e-6f)
					{
						idetP1 = 1f / a;
						idetP2 = b * idetP1;
						u1ZeroFirst = true;
					}
					else
					{
						idetP1 = idetP2 = 0f;
					}
				}
				else
				{
					if (Mathf.Abs(c) > 1e-6f)
					{
						idetP1 = 1f / c;
						idetP2 = d * idetP1;
					}
					else
					{
						idetP1 = idetP2 = 0f;
					}
				}
			}
			else
			{
				g = h = e = f = idetP1 = idetP2 = 0f;
			}
			foreach (Vector2 vec in vec2D)
			{
				float x2 = vec.x - center.x;
				float y2 = vec.y - center.y;
				float u = x2 * e + y2 * f;
				float v = ((u1ZeroFirst) ? x2 : y2) * idetP1 - idetP2 * u;
				// Here u is the vAxis coordinate and v the uAxis one; with uAxis (2,0), vAxis
				// (0,4) and offset (1,-2) this gives u = -0.5, v = 0.5, so the UV is (1, 0).
				uvArr.Add(new Vector2(v + 0.5f, u + 0.5f));
			}
		}
		else
		{
			// The same solve, but the uAxis coordinate is found first and the vAxis coordinate
			// back-substituted.
			if (Mathf.Abs(acgh) > 1e-6f)
			{
				g /= acgh;
				h /= acgh;
				if (Mathf.Abs(b) > Mathf.Abs(d))
				{
					if (Mathf.Abs(b) > 1e-6f)
					{
						idetP1 = 1f / b;
						idetP2 = a * idetP1;
						u1ZeroFirst = true;
					}
					else
					{
						idetP1 = idetP2 = 0f;
					}
				}
				else
				{
					if (Mathf.Abs(d) > 1e-6f)
					{
						idetP1 = 1f / d;
						idetP2 = c * idetP1;
					}
					else
					{
						idetP1 = idetP2 = 0f;
					}
				}
			}
			else
			{
				e = f = h = g = idetP1 = idetP2 = 0f;
			}
			foreach (Vector2 vec in vec2D)
			{
				float x2 = vec.x - center.x;
				float y2 = vec.y - center.y;
				float v = x2 * g + y2 * h;
				float u = ((u1ZeroFirst) ? x2 : y2) * idetP1 - idetP2 * v;
				uvArr.Add(new Vector2(v + 0.5f, u + 0.5f));
			}
		}
	}




	/// <summary>
	/// The first occluded part is treated as the livery surface.
	/// </summary>
	public Material GetLiveryMaterial()
	{
		return OccludedParts[0].SharedMaterial;
	}




	public void SetNewLiveryMaterial(string nameLivery)
	{
		Material mat = Useful.UseMatManager.GetLiveryMaterial(nameLivery);
		if (mat != null)
		{
			OccludedParts[0].ReplaceSharedMaterial(mat);
		}
	}




	public void SetNewColoredMaterial(float[] hsbg)
	{
		Material mat = Useful.UseMatManager.GetColoredMaterial(OccludedParts[0].SharedMaterial, hsbg);
		if (mat != null)
		{
			OccludedParts[0].ReplaceSharedMaterial(mat);
		}
	}




	/// <summary>
	/// Jumps straight to no occlusion or full occlusion and tries the common material.
	/// </summary>
	public void SetOccluded(int levelOcclusion, int levelBoostAmbient = 0)
	{
		this.levelOcclusion = levelOcclusion;
		this.levelBoostAmbient = levelBoostAmbient;
		this.crtOcclusion = (levelOcclusion == 0) ? 0 : 1;
		ApplyOcclusion(true);
	}




	private void OnOutOfProxyParent()
	{
		SetOccluded(0, 0);
	}




	private void OnTriggerEnter(Collider collider)
	{
		if ((collider == triggerOcc) || !CheckUsableOccluder(collider))
		{
			return;
		}

		// Lower digits win: a new trigger replaces the current one only if none is set or its
		// level is less than or equal to the current level.
		int levelOcclusion = (int)char.GetNumericValue(collider.name, IdxCharOccLevel);
		if ((this.levelOcclusion == 0) || (this.levelOcclusion >= levelOcclusion))
		{
			this.levelOcclusion = levelOcclusion;
			levelBoostAmbient = (int)char.GetNumericValue(collider.name, IdxCharBoostAmbLevel);
			triggerOcc = collider as BoxCollider;
		}
	}




	private bool CheckUsableOccluder(Collider collider)
	{
		// Check tag of collider and that it isn't one of its children's occluders
		if (collider.tag != OcclusionTag)
		{
			return false;
		}
		// Own occluders come from the PhysSystem's proxy collider, so physSystem must be present
		// whenever OwnLevelOcclusion is positive.
		if (OwnLevelOcclusion > 0)
		{
			// Retrieve (once) the occluders of this object (this object and its children have potentially multiple instances of MatIllumOcc)
			if (ownTriggerOcc == null)
			{
				BoxCollider[] tOccs = physSystem.ProxyColl.Occluders;
				int nOccs = tOccs.Length;
				ownTriggerOcc = new BoxCollider[nOccs];
				tOccs.CopyTo(ownTriggerOcc, 0);
			}
			// Search the "new" collider in the above list
			for (int i = 0; i < ownTriggerOcc.Length; ++i)
			{
				if (ownTriggerOcc[i] == collider)
				{
					return false;
				}
			}
		}
		return true;
	}




	private void ApplyOcclusion(bool tryUseCommonMat = false)
	{
		if (crtOcclusion <= 0f)
		{
			foreach (Occluded occ in OccludedParts)
			{
				occ.RemoveOccMaterial();
			}
		}
		else
		{
			// The level maps over 0..4 and clamps above that; level 2 gives lerp(1, 0.2, 0.5) =
			// 0.6, and a factor of 0.5 then gives 0.8.
			float lightOcc = Mathf.Lerp(1f, FullOccLightStrength, Mathf.InverseLerp(0f, 4f, levelOcclusion));
			float lightOccCrt = Mathf.Lerp(1f, lightOcc, crtOcclusion);
			float ambientOcc;
			if (levelBoostAmbient == 0)
			{
				// Level 5 maps to lerp(1, 0.4, 0.5) = 0.7 ambient.
				ambientOcc = Mathf.Lerp(1f, FullOccAmbientStrength, Mathf.InverseLerp(1f, 9f, levelOcclusion));
			}
			else
			{
				// A nonzero boost digit is used directly as the multiplier.
				ambientOcc = levelBoostAmbient;
			}
			float ambientOccCrt = Mathf.Lerp(1f, ambientOcc, crtOcclusion);

			foreach (Occluded occ in OccludedParts)
			{
				occ.SetOcclusion(tryUseCommonMat, lightOccCrt, ambientOccCrt);
			}
		}
	}




	/// <summary>
	/// The factor is only recomputed while a trigger is held and the vehicle can move.
	/// </summary>
	private void UpdateOcclusion()
	{
		// Nothing to do without an occluder or while immobilized
		if ((triggerOcc == null) || ((physSystem != null) && (physSystem.Mobility == PhysSystem.MobilityState.Immobilized)))
		{
			return;
		}

		// Control crt Occlusion cases
		float prevOcc = crtOcclusion;
		float triggerOccZ = triggerOcc.size.z * 0.5f;
		Transform triggerOccTransf = triggerOcc.transform;
		float zDist = Vector3.Dot(triggerOccTransf.forward, this.transform.position - triggerOccTransf.position);
		// This is a signed distance along the trigger's forward axis; with size.z 10 and
		// HalfLengthOcc 2 the ramp runs from -7 to 7, so the centre gives 0.5.
		crtOcclusion = Mathf.InverseLerp(-HalfLengthOcc - triggerOccZ, HalfLengthOcc + triggerOccZ, zDist);

		// If after occlusion is calculated, distance is too great, we restart our triggerOcc (clear it)
		bool tooFar = Mathf.Abs(zDist) > MaxRadiusOcc + triggerOccZ;
		if (tooFar)
		{
			// Leaving by the entry side clears the levels, while leaving by the far side keeps
			// them, so full occlusion stays applied.
			if (crtOcclusion <= 0f)
			{
				levelOcclusion = 0;
				levelBoostAmbient = 0;
			}
			triggerOcc = null;
			ApplyOcclusion(true);
		}
		else
		{
			// Only the local material is refreshed during the ramp, and only when the factor
			// actually changed.
			if (crtOcclusion != prevOcc)
			{
				ApplyOcclusion();
			}
		}
	}
}
