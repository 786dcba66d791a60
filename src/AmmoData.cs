/*
 * Describes one ammunition type and, in Init, turns its settings into physics units and builds a
 * small projectile mesh as vertex, UV and index arrays. The mesh is a pointed body: a tip vertex,
 * a front ring and a back ring of NumDivs vertices each. Unless a blast particle prefab is set,
 * three crossed quads for the blast effect are added after the body. Init fills every public array
 * and count, so it must run before anything reads them.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class AmmoData
{
	const float DirUVLengthConical = 0.2f;
	const float DirUVLengthFull = 0.45f;

	public RoundType RoundType;
	
	[Space(5.0f)]
	public float Damage;
	public float DamageRadius;
	public float ImpartedBlastImpulse;
	
	[Space(5.0f)]
	public float Speed;
	
	[Space(5.0f)]
	public float Length;
	public float Radius;
	
	[Space(5.0f)]
	public float BlastEffectRadius;
	public float BlastEffectTime;
	public GameObject BlastParticlesPrefab;
	[Range(0.1f, 0.9f)]
	public float ConicalLengthRatio = DirUVLengthFull;

	public int NumDivs = 3;
	[HideInInspector]
	public Vector3[] Vertices;
	[HideInInspector]
	public Vector2[] UVs;
	[HideInInspector]
	public int[] Indices;
	
	[HideInInspector]
	public int NumVertices, NumIndices, NumBlastVertices, NumBlastIndices;

	/// <summary>
	/// Each call scales Speed and Radius in place, so the unit conversion is applied once per call.
	/// </summary>
	public void Init ()
	{
		bool useParticlesBlast = BlastParticlesPrefab != null;

		// Convert to meters / second
		Speed *= 10.0f / 36.0f;
		Radius /= 1000.0f;

		NumVertices = 1 + NumDivs * 2; // single dot at the front, two rings: front smaller one, back larger one
		// We use NumDivs squares for the ring zone (2 triangles each), and one cap triangle each
		NumIndices = 3 * (NumDivs * 3);
		// Three crossed quads, cross size = BlastEffectRadius
		NumBlastVertices = useParticlesBlast ? 0 : 12;
		NumBlastIndices = useParticlesBlast ? 0 : 18;

		// Blast quads are stored after the body, starting at index NumVertices.
		Vertices = new Vector3[NumVertices + NumBlastVertices];
		UVs = new Vector2[NumVertices + NumBlastVertices];
		Indices = new int[NumIndices + NumBlastIndices];

		Vertices[0] = Vector3.forward * Length;
		UVs[0] = new Vector2(0.5f, 0.5f);
		// Rotation about the forward axis by one division, so NumDivs steps take dir once around
		// the circle.
		var rot = Quaternion.Euler(0, 0, 360.0f / NumDivs);
		var dir = Vector3.up;
		// The front ring sits ConicalLengthRatio of Length back from the tip, and the back ring
		// sits at z = 0.
		var vertexForward = Length * (1.0f - ConicalLengthRatio);

		int i;
		for (i = 0; i < NumDivs; i++) {
			int idx = i + 1;
			Vertices[idx] = Vector3.forward * vertexForward + dir * Radius;
			// Front ring UVs lie on a circle of radius 0.2 around the UV centre, and back ring UVs
			// on one of radius 0.45, so the texture reads outward from the tip.
			UVs[idx] = new Vector2(0.5f + dir.x * DirUVLengthConical, 0.5f + dir.y * DirUVLengthConical);

			idx += NumDivs;
			Vertices[idx] = dir * Radius;
			UVs[idx] = new Vector2(0.5f + dir.x * DirUVLengthFull, 0.5f + dir.y * DirUVLengthFull);

			dir = rot * dir;
		}

		if (!useParticlesBlast) {
			for (i = 0 ; i < 3 ; i++) {
				Vector3 vecUpFwd, vecSide;
				// Quads 0 and 1 stand upright in the XY and YZ planes, and quad 2 lies flat in the
				// XZ plane.
				if (i < 2) {
					vecUpFwd = Vector3.up;
					vecSide = i == 0 ? Vector3.right : Vector3.forward;
				}
				else {
					vecUpFwd = Vector3.forward;
					vecSide = Vector3.right;
				}

				int idx = NumVertices + i * 4;
				Vertices[idx] = (vecUpFwd - vecSide) * BlastEffectRadius;
				Vertices[idx + 1] = (-vecUpFwd - vecSide) * BlastEffectRadius;
				Vertices[idx + 2] = (-vecUpFwd + vecSide) * BlastEffectRadius;
				Vertices[idx + 3] = (vecUpFwd + vecSide) * BlastEffectRadius;
				
				UVs[idx] = new Vector2(0.0f, 1.0f);
				UVs[idx + 1] = new Vector2(0.0f, 0.0f);
				UVs[idx + 2] = new Vector2(1.0f, 0.0f);
				UVs[idx + 3] = new Vector2(1.0f, 1.0f);
			}
		}

		i = 0;
		// Front ring vertices are 1..NumDivs and back ring vertices are NumDivs+1..2*NumDivs; this
		// loop joins each division j to j+1.
		for (int j = 1 ; j < NumDivs ; j++) {
			/// pivot to large corner B
			Indices[i] = 0;
			Indices[i + 1] = j + 1;
			Indices[i + 2] = j;

			/// pivot A to pivot C
			Indices[i + 3] = j;
			Indices[i + 4] = j + 1;
			Indices[i + 5] = j + NumDivs;

			/// pivot C to pivot B
			Indices[i + 6] = j + 1;
			Indices[i + 7] = j + NumDivs + 1;
			Indices[i + 8] = j + NumDivs;

			i += 9;
		}

		// last segment
		/// pivot to large corner B
		Indices[i] = 0;
		Indices[i + 1] = 1;
		Indices[i + 2] = NumDivs;

		/// pivot A to pivot C
		Indices[i + 3] = NumDivs + NumDivs;
		Indices[i + 4] = NumDivs;
		Indices[i + 5] = 1;

		/// pivot C to pivot B
		Indices[i + 6] = 1;
		Indices[i + 7] = NumDivs + 1;
		Indices[i + 8] = NumDivs + NumDivs;

		i += 9;

		if (!useParticlesBlast) {
			for (int j = 0 ; j < 3 ; j++) {
				int idx = NumVertices + j * 4;
				// Two triangles per quad: (0,2,1) and (0,3,2).
				Indices[i] = idx;
				Indices[i + 1] = idx + 2;
				Indices[i + 2] = idx + 1;

				Indices[i + 3] = idx;
				Indices[i + 4] = idx + 3;
				Indices[i + 5] = idx + 2;

				i += 6;
			}
		}
	}
}
