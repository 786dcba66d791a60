using UnityEngine;

/// <summary>
/// Class representing a turret, with multiple guns
/// </summary>
public class Turret : MonoBehaviour {

    public float BaseAngularSpeed = 60.0f;    // in degrees per second
    public float BaseMinTraverse = -30.0f;    // in degrees
    public float BaseMaxTraverse = 30.0f;     // in degrees
    public float BarrelAngularSpeed = 50.0f;  // in degrees per second
    public float BarrelMinElevation = -40.0f; // in degrees
    public float BarrelMaxElevation;          // in degrees
    public float BarrelOffsetY;               // mean launch position

    public Gun[] Guns;                                          // references to all the guns
    /// <summary>
    /// Setting an index at or past the end of Guns wraps to 0, so incrementing the index cycles
    /// through the guns.
    /// </summary>
    public int CrtGunIdx { get { return crtGunIdx; } set { crtGunIdx = (value >= Guns.Length) ? 0 : value; } }
    public Gun CrtGun { get { return Guns[crtGunIdx]; } }       // current gun
    public Vector3 OwnSpeedOffset { get; private set; }         // offset for target position to account for own speed
    private int crtGunIdx;                                      // index of the current gun

    // current traverse angle of the base, in degrees
    public float CrtTraverseAngle { get { return Useful.ClampAngle180(Base.localEulerAngles.y); } }
    // current elevation angle of the barrel, in degrees
    public float CrtElevationAngle { get { return -Useful.ClampAngle180(Barrel.localEulerAngles.x); } }
    
    [Space(6.0f)]
    public Transform Base;                      // reference to the transform of the base
    [Space(6.0f)]
    public Transform Barrel;                    // reference to transform of barrel
    [Space(8.0f)]
    public Transform CrtTarget;                 // the instantaneous target
    public bool EstimateTargetPos;              // whether to consider own speed to compute the target chase position
    
    #region Ammo Curve
    [Space(6.0f)]
    public MeshFilter MeshAmmoCurve;            // shared mesh for the shape of the ammo curve trail
    public AmmoCurve[] AmmoCurves;              // list of ammo curves to blend for the best approximation of trail
    public Vector3[] SectionVectorsBarrel;      // reference directional vectors for a barrel section
    public Vector3[] SectionVectorsPlatform;    // reference directional vectors for the platform of the turret
    public float SectionLongHalfDim;            // half dimension of the section of the barrel along longitudinal axis
    public float SectionSmallHalfDim;           // half dimension of the section of the barrel along the other axis
    #endregion

    #region Aiming Targets
    // tolerance in Euclidean distance for firing on target
    [Space(6.0f)]
    [Range(0.1f, 3.0f)]
    public float ToleranceFire = 1.0f;
    // angle below which we forcefully approach the target rather than interpolate
    [Range(0.1f, 2.0f)]
    public float CorrectionBelowAngle = 0.5f;
    // max lerp factor to interpolate rotation at
    [Range(0.2f, 1.0f)]
    public float RotationLerpFactor = 0.5f;
    #endregion
    
    /// <summary>
    /// UV rectangle for the trail texture: U alternates between min and max around each section,
    /// and V runs from min to max along the trail.
    /// </summary>
    public float SectionUMin = 0.8875855f, SectionUMax = 0.90127075f, SectionVMin = 0.10654937f, SectionVMax = 0.21603128f;

    /// <summary>
    /// Checks are skipped while this is -1; once set to 0 or 1, ExplicitUpdate rewrites it every
    /// call.
    /// </summary>
    public int IsOnTarget = -1;                     // a bool to signify on target or not. -1 stands for standing by

    // bounding vectors for turret motion limits
    private Vector3 minTraverseVec, maxTraverseVec, sideTraverseVec;
    private Vector3 minElevationVec, maxElevationVec, sideElevationVec;
    // default aim ahead in case there is no target
    private Vector3 defaultAimAhead;
    // distance threshold to compare between Euclidean distances rather than computing them again and again by taking the square root
    private float toleranceFireSq;

    #region Ammo Curve Temps
    private Vector3[] tempSections;
    private float[] tempDistances;
    /// <summary>
    /// The elevation seed lies far outside any elevation limit, so the first BlendAmmoCurves call
    /// never matches the cached angles and builds the mesh.
    /// </summary>
    private float prevTraverse = 0.0f, prevElevation = -1000.0f;
    #endregion

    /// <summary>
    /// First-time initialization.
    /// </summary>
    void Start() {
        // scale all angular speeds
        BaseAngularSpeed *= (Mathf.Deg2Rad / RotationLerpFactor); BarrelAngularSpeed *= (Mathf.Deg2Rad / RotationLerpFactor);
        // precompute rotation values for the turret to use later
        minTraverseVec = Quaternion.AngleAxis(BaseMinTraverse, Vector3.up) * Vector3.forward;
        maxTraverseVec = Quaternion.AngleAxis(BaseMaxTraverse, Vector3.up) * Vector3.forward;
        // Points 90 degrees past the middle of the traverse arc, e.g. limits -30..30 put it at 90;
        // its sign test tells which limit a target is nearer.
        sideTraverseVec = Quaternion.AngleAxis((BaseMinTraverse + BaseMaxTraverse) * 0.5f + 90.0f, Vector3.up) * Vector3.forward;
        // Rotating about Vector3.left makes positive elevation tilt up, matching the negated X
        // used by CrtElevationAngle.
        minElevationVec = Quaternion.AngleAxis(BarrelMinElevation, Vector3.left) * Vector3.forward;
        maxElevationVec = Quaternion.AngleAxis(BarrelMaxElevation, Vector3.left) * Vector3.forward;
        sideElevationVec = Quaternion.AngleAxis((BarrelMinElevation + BarrelMaxElevation) * 0.5f + 90.0f, Vector3.left) * Vector3.forward;

        // Default aim is 10 units ahead of the barrel at launch height; it is stored in turret
        // space so it moves with the turret.
        defaultAimAhead = Base.position + Base.up * (Barrel.localPosition.y + BarrelOffsetY) + Barrel.forward * 10.0f;
        defaultAimAhead = transform.InverseTransformPoint(defaultAimAhead);

        // Squared once so the on-target test can compare sqrMagnitude without a square root, e.g.
        // tolerance 2 becomes 4.
        toleranceFireSq = ToleranceFire * ToleranceFire;
    }

    /// <summary>
    /// To be called by an external controller explicitly to avoid multiple Update() methods and stack overflows.
    /// </summary>
    public void ExplicitUpdate() {
        float dt = Time.deltaTime;
        Vector3 posTarget, posChase;

        // determine the target's position
        if (CrtTarget != null) {
            if (EstimateTargetPos) {
                // Leads a moving target using the current gun's projectile speed.
                posTarget = Useful.ComputeInterceptionPos(Barrel.position, CrtGun.ProjectileSpeed, CrtTarget);
            } else {
                posTarget = CrtTarget.position;
            }
        } else {
            posTarget = transform.TransformPoint(defaultAimAhead);
        }

        float targetDistance = (posTarget - Barrel.position).magnitude;
        // Own velocity times flight time, e.g. 20 m/s over 300 m at 600 m/s gives 0.5 s and 10 m,
        // plus the launch height along the barrel's up.
        OwnSpeedOffset = Barrel.up * BarrelOffsetY + CrtGun.RigidVelocity * targetDistance / CrtGun.ProjectileSpeed;
        posChase = posTarget - OwnSpeedOffset;

        // The base turns first, so the barrel then aims from the base's updated pose in the same
        // frame.
        RotateTurretPart(Base, posChase, BaseAngularSpeed * dt, Useful.ElemName.Y, minTraverseVec, maxTraverseVec, sideTraverseVec);
        RotateTurretPart(Barrel, posChase, BarrelAngularSpeed * dt, Useful.ElemName.X, minElevationVec, maxElevationVec, sideElevationVec);

        // update the fire flag
        if (IsOnTarget >= 0) {
            if (CrtTarget != null) {
                Vector3 ori = Barrel.position, trajec = Barrel.forward, verVec = posChase - ori;

                //verify mean distance
                float projectedDistance = Vector3.Dot(trajec, verVec);

                if (projectedDistance < CrtGun.MaxRange) {        // only then does the target lie closer than the max range of projectiles
                    // Closest point on the barrel line to the chase point; the miss distance is
                    // measured from there.
                    Vector3 meanPoint = ori + trajec * projectedDistance;
                    IsOnTarget = ((posChase - meanPoint).sqrMagnitude < toleranceFireSq) ? 1 : 0;
                } else {
                    IsOnTarget = 0;
                }
            } else {
                IsOnTarget = 0;
            }
        }
    }

    /// <summary>
    /// To be called by an external controller explicitly.
    /// </summary>
    /// <param name="traverseAngle">The calculated horizontal rotation to match target.</param>
    /// <param name="elevationAngle">The calculated vertical rotation to match target.</param>
    /// <param name="dt">Time interval.</param>
    /// <returns>A bool that specifies if rotation has been completed.</returns>
    public bool RotateTurretToward(float traverseAngle, float elevationAngle, float dt) {
        // Angles are in degrees. Each part moves at most its speed times dt, and the method
        // returns true only if both parts reach their targets this step. Elevation is positive
        // upward and is written as negative local X.
        bool isCompleted = true; // assume initially

        // traverse angle
        float initial = CrtTraverseAngle;
        float diff = traverseAngle - initial;
        float sign = Mathf.Sign(diff);

        // Start converted the speed to radians and divided it by RotationLerpFactor, so 60 deg/s
        // with factor 0.5 gives 120 degrees per second here.
        float rotation = BaseAngularSpeed * Mathf.Rad2Deg * dt;

        // reduce the rotation idf total amount exceeds
        if (rotation < sign * diff) {
            // e.g. from 10 toward 40 with a 5 degree step, the base stops at 15 and the rotation
            // is reported unfinished.
            traverseAngle = initial + sign * rotation;
            isCompleted = false;
        }

        // Convert angle to local
        Base.localEulerAngles = new Vector3(0.0f, traverseAngle, 0.0f);

        // elevation angle
        initial = CrtElevationAngle;
        diff = elevationAngle - initial;
        sign = Mathf.Sign(diff);

        rotation = BarrelAngularSpeed * Mathf.Rad2Deg * dt;

        // reduce the rotation idf total amount exceeds
        if (rotation < sign * diff) {
            elevationAngle = initial + sign * rotation;
            isCompleted = false;
        }

        // Convert angle to local
        Barrel.localEulerAngles = new Vector3(-elevationAngle, 0.0f, 0.0f);

        return isCompleted;
    }

    /// <summary>
    /// Runs after every Update of the frame, so the trail follows the rotations applied during
    /// them.
    /// </summary>
    private void LateUpdate() {
        BlendAmmoCurves();
    }

    #region Edit Turret's orientation
    /// <summary>
    /// To rotate the base and barrel of the turret to face towards the target and to constrain axial rotation
    /// while maintain orthogonality between quaternion variables along the axes.
    /// </summary>
    /// <param name="part">The transform of the part to rotate, cached globally.</param>
    /// <param name="posTarget">The target's position.</param>
    /// <param name="deltaRadians">The radians by which to apply the rotation in the update step.</param>
    /// <param name="axis">The axis of rotation. (X for Barrel, Y for Base)</param>
    /// <param name="minLim">The min. limit while traversing the specified axis.</param>
    /// <param name="maxLim">The max. limit while traversing the specified axis.</param>
    /// <param name="sideVec">The vector perpendicular to the plane.</param>
    private void RotateTurretPart(Transform part, Vector3 posTarget, float deltaRadians, Useful.ElemName axis, Vector3 minLim, Vector3 maxLim, Vector3 sideVec) {
        Vector3 target = posTarget - part.position;
        
        // flatten the target's vector to rotate the about the axis
        if (axis == Useful.ElemName.X) {
            // Removes the component along the rotation axis, leaving a target in the plane the
            // part can turn in.
            target = posTarget - part.right * Vector3.Dot(part.right, target) - part.position;
        } else {
            target = posTarget - part.up * Vector3.Dot(part.up, target) - part.position;
        }

        bool isCorrect = false;

        // if the difference is considerable, interpolate
        if (Vector3.Angle(target, part.forward) > CorrectionBelowAngle) {
            target = Vector3.RotateTowards(part.forward, target, deltaRadians, 0.0f);
        } else {
            isCorrect = true;   // the angle has been nearly corrected
        }

        // The limit and side vectors are in the parent's frame, so clamping happens there.
        target = part.parent.InverseTransformDirection(target);

        // clamp for base and elevation simultaneously along with orthogonality
        if (axis == Useful.ElemName.X) {
            // traverse on YZ plane
            Vector2 truncTarget = To2D(target, axis), sideVec2 = To2D(sideVec, axis);
            float dotSide = Vector2.Dot(truncTarget, sideVec2);

            // The sign of dotSide picks the half of the arc nearest the min or max limit; within
            // ±0.001 nothing is clamped.
            if (dotSide < -0.001f) {
                if (Useful.Cross2D(truncTarget, To2D(minLim, axis)) < 0.0f) {
                    target = minLim;
                }
            } else if (dotSide > 0.001f) {
                if (Useful.Cross2D(To2D(maxLim, axis), truncTarget) < 0.0f) {
                    target = maxLim;
                }
            }
            // Zeroing X keeps the barrel rotating only about its parent's X axis.
            target.x = 0.0f;    // maintain orthogonality
        } else {
            // traverse on XZ plane
            Vector2 truncTarget = To2D(target, axis), sideVec2 = To2D(sideVec, axis);
            float dotSide = Vector2.Dot(truncTarget, sideVec2);

            if (dotSide < -0.001f) {
                if (Useful.Cross2D(To2D(minLim, axis), truncTarget) < 0.0f) {
                    target = minLim;
                }
            } else if (dotSide > 0.001f) {
                if (Useful.Cross2D(truncTarget, To2D(maxLim, axis)) < 0.0f) {
                    target = maxLim;
                }
            }
            // Zeroing Y keeps the base rotating only about its parent's Y axis.
            target.y = 0.0f;
        }

        target = part.parent.TransformDirection(target);

        if (!isCorrect) {
            // Moves only a fraction of the way each frame, e.g. half with factor 0.5, which the
            // speed scaling in Start makes up for.
            target = Vector3.Lerp(part.forward, target, RotationLerpFactor);
        }

        // Passing part.up keeps the part's current roll.
        part.rotation = Quaternion.LookRotation(target, part.up);
    }

    /// <summary>
    /// The component order sets the sign of Cross2D in the limit tests, so both axes must keep this
    /// order.
    /// </summary>
    private Vector2 To2D(Vector3 vec, Useful.ElemName axis) {
        if (axis == Useful.ElemName.X) {
            return new Vector2(vec.z, vec.y);
        } else {
            return new Vector2(vec.x, vec.z);
        }
    }
    #endregion
    
    #region Ammo Curve
    [System.Serializable]
    public sealed class AmmoCurve {
        public float AngleTraverse, AngleElevation;
        /// <summary>
        /// Stored as triples: position, direction across the long side, direction across the short
        /// side.
        /// </summary>
        public Vector3[] SectionVectors;            // list of directional vectors and absolute position for each section
        private float lerpFactor;
        
        /// <summary>
        /// Editor-only initializer to load directional vectors from a reference mesh.
        /// </summary>
        /// <param name="referenceMesh">The reference mesh to load directional vectors from (Mesh.vertices and Mesh.normals).</param>
        public void EditorSetSectionVectors(Mesh referenceMesh) {
            Vector3[] vertices = referenceMesh.vertices;
            // The reference mesh holds four vertex rows, e.g. 48 vertices give 10 sections, 30
            // entries and a row stride of 11.
            int length = vertices.Length / 4 - 2, length3 = length * 3;
            SectionVectors = new Vector3[length3];  // 3 entries for each tessellation section along the barrel

            // fetch section information from the reference
            int k = 0, i = 4, vertOffset = length + 1;

            while (k < length3) {
                // avg position, u, v
                Vector3 pos1 = vertices[i], pos2 = vertices[i + vertOffset];   // inner and outer tail on first section
                Vector3 pos3 = vertices[i + vertOffset * 2], pos4 = vertices[i + vertOffset * 3];   // inner and outer on second section

                SectionVectors[k] = (pos1 + pos2 + pos3 + pos4) / 4.0f;
                // Built the same way as EditorConstructStaticSection, so curve sections and the
                // fixed end sections line up.
                SectionVectors[k + 1] = (pos3 - pos2).normalized;
                SectionVectors[k + 2] = (pos2 - pos1).normalized;

                k += 3;
                i++;
            }
        }

        /// <summary>
        /// Compute the interpolation factor for blending.
        /// </summary>
        public void SetLerpFactors(float crtAngTraverse, float crtAngElevation, float totalTraverse, float totalElevation) {
            // Weight is 1 at the curve's own angles and drops linearly with distance, e.g. range
            // 60 and 30 degrees off gives 0.5 on that axis.
            lerpFactor = (1.0f - Mathf.Abs((AngleTraverse - crtAngTraverse) / totalTraverse)) *
                (1.0f - Mathf.Abs((AngleElevation - crtAngElevation) / totalElevation));
        }

        /// <summary>
        /// Fetches information about the SectionVectors of the current ammo trail curve, weighted by contribution to current barrel orientation.
        /// </summary>
        /// <param name="idx">The index to fetch from.</param>
        /// <returns>The interpolated vector 'v' in the direction u.v</returns>
        public Vector3 GetWeightedSectionVector(int idx) {
            return SectionVectors[idx] * lerpFactor;
        }
    }

    /// <summary>
    /// Blends between the known ammo curves to compute the current trajectory. Blending factors computed via Lerp
    /// and transformed to local space to match the turret's orientation.
    /// </summary>
    public void BlendAmmoCurves() {
        if (MeshAmmoCurve == null) { return; }
        
        // compare previous angles of the turret to minimize number of executions of this method
        float currentTraverse = CrtTraverseAngle, currentElevation = CrtElevationAngle;
        // Exact comparison: the mesh is rebuilt only when the turret has actually moved.
        if (currentTraverse == prevTraverse && currentElevation == prevElevation) { return; }
        prevTraverse = currentTraverse; prevElevation = currentElevation;

        // compute a combined trajectory
        int lengthCurve, lengthSections;   // length of curves excluding 2 turret points, length of temporary buffers (incl. turret points)
        // Every curve must have as many sections as the first one.
        lengthCurve = AmmoCurves[0].SectionVectors.Length / 3;  // read lengthCurve from the first curve
        // One barrel section, the blended sections and one platform section, e.g. 10 curve
        // sections give 12.
        lengthSections = 1 + lengthCurve + 1;

        // allocate temporaries
        if (tempSections == null || tempSections.Length < 3 * lengthSections) {
            // Grows only and is reused across frames to avoid per-frame allocation.
            tempSections = new Vector3[3 * lengthSections];
            tempDistances = new float[lengthSections];
        }

        // cash the local transform
        Transform localTransform = MeshAmmoCurve.transform;

        // write the turret points first
        tempSections[0] = localTransform.InverseTransformPoint(Barrel.TransformPoint(SectionVectorsBarrel[0]));  // position
        // Barrel-local vectors are moved into the trail mesh's own space, where the vertices live.
        tempSections[1] = localTransform.InverseTransformDirection(Barrel.TransformDirection(SectionVectorsBarrel[1])); //right
        tempSections[2] = localTransform.InverseTransformDirection(Barrel.TransformDirection(SectionVectorsBarrel[2])); // up
        tempDistances[0] = 0.0f;

        // update the lerp factors of the ammo curves
        foreach (AmmoCurve curve in AmmoCurves) {
            curve.SetLerpFactors(currentTraverse, currentElevation, BaseMaxTraverse - BaseMinTraverse, BarrelMaxElevation - BarrelMinElevation);
        }

        // integrate the four ammo curves to compute a combined curve
        for (int i = 0, k = 0; i < lengthCurve; i++, k += 3) {
            // Exactly four curves are blended, so AmmoCurves needs at least four entries.
            Vector3 pos = AmmoCurves[0].GetWeightedSectionVector(k);
            Vector3 right = AmmoCurves[0].GetWeightedSectionVector(k + 1);
            Vector3 up = AmmoCurves[0].GetWeightedSectionVector(k + 2);

            for (int j = 1; j < 4; j++) {
                pos += AmmoCurves[j].GetWeightedSectionVector(k);
                right += AmmoCurves[j].GetWeightedSectionVector(k + 1);
                up += AmmoCurves[j].GetWeightedSectionVector(k + 2);
            }

            // Offset by three because the first triple holds the barrel section.
            tempSections[k + 3] = pos;
            // A weighted sum of unit vectors is not unit length, so it is normalized again.
            tempSections[k + 4] = right.normalized;
            tempSections[k + 5] = up.normalized;

            // estimate the lengths
            float d = (pos - tempSections[k]).magnitude;
            // Cumulative length along the trail; tempSections[k] is the previous section's
            // position because of the three-entry shift.
            tempDistances[i + 1] = tempDistances[i] + d;
        }

        // all distances known, insert the platform data and build the mesh
        int lastCurveIdx = tempSections.Length - 3;
        tempSections[lastCurveIdx] = SectionVectorsPlatform[0];
        tempSections[lastCurveIdx + 1] = SectionVectorsPlatform[1];
        tempSections[lastCurveIdx + 2] = SectionVectorsPlatform[2];
        float d0 = (tempSections[lastCurveIdx] - tempSections[lastCurveIdx - 3]).magnitude;
        // The total length becomes the divisor that maps V onto the full trail.
        tempDistances[lengthSections - 1] = tempDistances[lengthSections - 2] + d0;

        // Generate mesh to use with fire trails
        #region Prepare To Write
        int nVertices = lengthSections * 8;
        // Eight vertices per section: each corner appears twice so adjacent side faces get
        // separate normals and hard edges.
        Vector3[] vertices = new Vector3[nVertices], normals = new Vector3[nVertices];
        Vector2[] uvs = new Vector2[nVertices];

        #region UVs Computation
        float invLength = 1.0f / tempDistances[lengthSections - 1];
        for (int j = 0, h = 0, theta1 = 0; j < lengthSections; j++, h += 3, theta1 += 8) {
            Vector3 pos2 = tempSections[h], unitU = tempSections[h + 1], unitV = tempSections[h + 2];
            Vector3 u = unitU * SectionLongHalfDim, v = unitV * SectionSmallHalfDim;

            vertices[theta1] = vertices[theta1 + 1] = pos2 - u - v;
            vertices[theta1 + 2] = vertices[theta1 + 3] = pos2 - u + v;
            vertices[theta1 + 4] = vertices[theta1 + 5] = pos2 + u + v;
            vertices[theta1 + 6] = vertices[theta1 + 7] = pos2 + u - v;

            // Each duplicated corner takes the normal of the face it belongs to.
            normals[theta1] = normals[theta1 + 7] = -unitV;
            normals[theta1 + 1] = normals[theta1 + 2] = -unitU;
            normals[theta1 + 3] = normals[theta1 + 4] = unitV;
            normals[theta1 + 5] = normals[theta1 + 6] = unitU;

            // uvs
            float vDist = Mathf.Lerp(SectionVMin, SectionVMax, tempDistances[j] * invLength);
            // V grows with distance along the trail, from SectionVMin at the barrel to SectionVMax
            // at the platform.
            uvs[theta1] = uvs[theta1 + 4] = new Vector2(SectionUMin, vDist);
            uvs[theta1 + 1] = uvs[theta1 + 5] = new Vector2(SectionUMax, vDist);
            uvs[theta1 + 2] = uvs[theta1 + 6] = new Vector2(SectionUMin, vDist);
            uvs[theta1 + 3] = uvs[theta1 + 7] = new Vector2(SectionUMax, vDist);
        }
        #endregion

        Mesh mesh = MeshAmmoCurve.sharedMesh;
        // Triangles are built only when the mesh is first created, so the section count must not
        // change afterwards.
        if (mesh == null) { // this is executed only for the first time
            // Four faces of two triangles each, 24 indices per segment, e.g. 12 sections give 11
            // segments and 264 indices.
            int nTriangles = (lengthSections - 1) * 24;
            int[] triangles = new int[nTriangles];
            for (int i = 1, h = 0, theta2 = 0; i < lengthSections; i++) {
                // theta3 starts at 7 so the first face joins vertices 0 and 7; each later face
                // joins j with j - 1, a pair sharing one normal.
                for (int j = 0, theta3 = 7; j < 8; j += 2) {
                    triangles[h] = theta2 + j;
                    triangles[h + 1] = theta2 + theta3 + 8;
                    triangles[h + 2] = theta2 + j + 8;

                    triangles[h + 3] = theta2 + j;
                    triangles[h + 4] = theta2 + theta3;
                    triangles[h + 5] = theta2 + theta3 + 8;

                    theta3 = j + 1;
                    h += 6;
                }

                theta2 += 8;
            }

            // Assigning .mesh installs a new mesh, which sharedMesh then returns. Vertices are set
            // before triangles so the indices are valid when assigned.
            MeshAmmoCurve.mesh = new Mesh();
            mesh = MeshAmmoCurve.sharedMesh;
            mesh.vertices = vertices; mesh.normals = normals; mesh.uv = uvs; mesh.triangles = triangles;
        } else {
            // Vertex count is unchanged, so the existing triangles stay valid.
            mesh.vertices = vertices; mesh.normals = normals; mesh.uv = uvs;
        }
        #endregion
    }
    #endregion

    #region Editor Construct
    /// <summary>
    /// Turrets can be manufactured with built-in reference model. But the generalized turrets may need a reference to an explicit model
    /// to compute the directional vectors for the tessellating sections. Instead of saving it as an asset, can save as arrays.
    /// </summary>
    /// <param name="barrel">Construct from a barrel's parameters, otherwise from platform</param>
    /// <param name="points">The metadata</param>
    public void EditorConstructStaticSection(bool barrel, Vector3[] points) {
        // Expects four corners in order; uses the same layout as EditorSetSectionVectors.
        Vector3[] vectors = new Vector3[3];
        vectors[0] = (points[0] + points[1] + points[2] + points[3]) / 4.0f;
        vectors[1] = (points[2] - points[1]).normalized;
        vectors[2] = (points[1] - points[0]).normalized;
        
        if (barrel) {
            SectionVectorsBarrel = vectors;
            // Half of each edge length, e.g. an edge of 0.4 gives 0.2.
            SectionLongHalfDim = ((points[2] - points[1])).magnitude / 2.0f;
            SectionSmallHalfDim = ((points[1] - points[0])).magnitude / 2.0f;
        } else {
            SectionVectorsPlatform = vectors;
        }
    }
    #endregion
}
