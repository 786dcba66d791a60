/*
 * Drives a tanker aircraft's drogue refuelling pods through a per-frame state machine held in
 * refuelStatus: PrepTransferFuelToNearest unstows the drogues, AirPreparing extends them,
 * AirDisconnected steers a drogue onto an assigned receiver's probe tip, AirTransferring keeps it
 * attached while fuel flows, and AirFinishing reels everything back in. PrepTransferFuelTo pairs a
 * receiver with a free pod, which ExecuteFuelTransfer then acts on. ExplicitInit must run before
 * simulation, since it derives the normalisation factors and records each drogue's lateral offset.
 * After each step every visible drogue's hose mesh is rebuilt from shared section locators, and
 * damage can strip pods until refuelling is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class AircraftTanker : FuelSupplier, IDamageReceiver
{
    /// <summary>
    /// Per-pod state: the drogue transform, its runtime hose mesh and the receiver currently paired
    /// with it, or null when free.
    /// </summary>
    [System.Serializable]
    public sealed class RefuelingPod
    {
        public Transform Drogue;

        public MeshFilter ProceduralHose;

        [HideInInspector]
        public float DroguePosX; //original local pos

        [HideInInspector]
        public AircraftFuelSystem FuelReceiver;

        /// <summary>
        /// Layer captured at Init and restored on disconnect or stow, because a connected drogue
        /// borrows the receiver's body layer.
        /// </summary>
        private int defaultDrogueLayer;

        /// <summary>
        /// A drogue counts as stowed exactly when its GameObject is inactive; Stow and UnStow
        /// toggle it.
        /// </summary>
        public bool IsStowed
        {
            get { return !Drogue.gameObject.activeSelf; }
        }

        /// <summary>
        /// Must run before the first Stow so that DroguePosX and the default layer come from the
        /// authored transform rather than a moved one.
        /// </summary>
        public void Init(AircraftTanker airTanker)
        {
            DroguePosX = Drogue.localPosition.x;
            defaultDrogueLayer = Drogue.gameObject.layer;
            Stow(airTanker);
        }

        public void DestroyProceduralHose()
        {
            // The mesh is created at runtime by FillProceduralHoseMesh and is not released with
            // the GameObject, so it is destroyed explicitly.
            if (ProceduralHose.sharedMesh != null) Destroy(ProceduralHose.sharedMesh);
        }

        public void Stow(AircraftTanker airTanker)
        {
            float scale = airTanker.StowedDroguesScaleXY;
            RefreshPosAndScale(airTanker.StowedDroguesPos, new Vector3(scale, scale, 1));

            Drogue.gameObject.layer = defaultDrogueLayer;
            Drogue.gameObject.SetActive(false);
            ProceduralHose.gameObject.SetActive(false);
            // Clearing the receiver frees the pod for a later PrepTransferFuelTo pairing.
            FuelReceiver = null;
        }

        public void UnStow()
        {
            Drogue.gameObject.SetActive(true);
            ProceduralHose.gameObject.SetActive(true);
        }

        public void RefreshPos(Vector3 pos)
        {
            pos.x = DroguePosX;
            Drogue.localPosition = pos;
        }

        public void RefreshPosAndScale(Vector3 pos, Vector3 scale)
        {
            pos.x = DroguePosX;
            Drogue.localPosition = pos;
            Drogue.localScale = scale;
        }

        /// <summary>
        /// Returns true while attached. The drogue is snapped to the probe tip first, so
        /// IsWithinLimits judges the tip's position, and on failure the pairing is dropped and the
        /// drogue straightened.
        /// </summary>
        public bool RefreshConnection(AircraftTanker airTanker)
        {
            if (FuelReceiver != null)
            {
                var aircraftTip = FuelReceiver.ProbeTip;
                Drogue.position = aircraftTip.position;
                if (IsWithinLimits(airTanker))
                {
                    Drogue.rotation = aircraftTip.rotation;
                    Drogue.gameObject.layer = FuelReceiver.AircraftBodyLayer;
                    return true;
                }
                else
                {
                    FuelReceiver = null;
                    Drogue.localRotation = Quaternion.identity;

                    Drogue.gameObject.layer = defaultDrogueLayer;
                }
            }

            return false;
        }

        /// <summary>
        /// Bounds are relative to the drogue's own lateral offset and the stowed and deployed
        /// positions. With the defaults, x may stray 14 either way, y may go from 20 below to 1
        /// above stowed height, and z may reach 20 beyond the deployed point but must stay at least
        /// DeployDroguesDistRescale behind the stowed point.
        /// </summary>
        public bool IsWithinLimits(AircraftTanker airTanker)
        {
            Vector3 pos = Drogue.localPosition;
            float dist = pos.x - DroguePosX;

            if (dist < -airTanker.LimitLateral || dist > airTanker.LimitLateral) return false;

            dist = pos.y - airTanker.StowedDroguesPos.y;
            if (dist < airTanker.LimitDown || dist > 1) return false;

            dist = pos.z - airTanker.DeployedDroguesPos.z;
            if (dist < airTanker.LimitZ) return false;

            dist = pos.z - airTanker.StowedDroguesPos.z;
            if (dist > -airTanker.DeployDroguesDistRescale) return false;

            return true;
        }

        public Vector3 GetStowedPos(AircraftTanker airTanker)
        {
            var localPos = airTanker.StowedDroguesPos;
            localPos.x = DroguePosX;
            return localPos;
        }

        public Vector3 GetDeployedPos(AircraftTanker airTanker)
        {
            var localPos = airTanker.DeployedDroguesPos;
            localPos.x = DroguePosX;
            return localPos;
        }

        public Vector3 GetHoseSectionPodSide(AircraftTanker airTanker)
        {
            var localPos = airTanker.StowedDroguesPos;
            localPos.x = DroguePosX;
            localPos.z += airTanker.PodHoseSectionZOffset;
            return localPos;
        }

        /// <summary>
        /// World-space point a little behind the drogue along its forward axis, used as the
        /// drogue-side end of the hose.
        /// </summary>
        public Vector3 GetHoseSectionDrogueSideWS(AircraftTanker airTanker)
        {
            return Drogue.position + Drogue.forward * airTanker.DrogueHoseSectionZOffset;
        }

        /// <summary>
        /// The drogue's parent is treated as the pod body, and a pod counts as wrecked once that
        /// body is inactive or moved onto the wrecks layer.
        /// </summary>
        public bool CheckWrecked()
        {
            var armaturaGo = Drogue.parent.gameObject;
            return !armaturaGo.activeSelf || armaturaGo.layer == Useful.WrecksLayer;
        }
    }

    /// <summary>
    /// Each hose section is a ring of six vertices.
    /// </summary>
    private const int NumVertsPerSection = 6;

    public float StowedDroguesScaleXY = 0.4f;
    public float DeployDroguesDistRescale = 1.6f;
    public float SpeedDeployDrogues = 7f;

    [Space(5)]
    public float ToleranceZ = 2f;
    public float ToleranceSideUp = 1f;
    public float LimitZ = -20f;
    public float LimitDown = -20f;
    public float LimitLateral = 14f;

    [Space(5)]
    public Transform PodsParent;
    public List<RefuelingPod> Pods;

    [Space(4)]
    public Vector3 StowedDroguesPos;
    public Vector3 DeployedDroguesPos;

    [Space(5)]
    public Transform SectionProcHose;

    [Space(3)]
    public Vector2 UVProceduralHose;
    public float RadProceduralHose = 0.04f;
    public float PodHoseSectionZOffset = -0.6f;
    public float DrogueHoseSectionZOffset = -0.2f;
    public Transform[] LocatorsSectionsProcHose;

    /// <summary>
    /// Cached by ExplicitInit from the public tuning values so the per-frame code can multiply
    /// instead of divide.
    /// </summary>
    private float fullDeployedDistInv;
    private float distStartRescaleNormalized;
    private float distEndRescaleNormalized;
    private float limitLateralSqInv;

    private int numSections;

    /// <summary>
    /// Shared by all tankers and built once from the radius of the first tanker that builds a hose.
    /// </summary>
    private static Vector3[] VertsSectionProceduralHose;
    private static Vector3[] NormsSectionProceduralHose;

    public AircraftPhysics AircraftPhys
    {
        get { return FuelSystem.PhysSystem as AircraftPhysics; }
    }

    public override bool IsAbleToTransferFuel
    {
        get
        {
            // Transfer is refused only after damage has marked the tanker destroyed.
            if (refuelStatus == global::FuelSystem.RefuelState.AirDestroyed) return false;

            return true;
        }
    }

    public override void ExplicitInit()
    {
        if (initialized) return;

        // Example: with stowed z = -2 and deployed z = -30 the factor is -1/28, so normalised z
        // runs 0 at stowed to 1 at deployed. The rescale window then spans about 0.057 to 0.171,
        // meaning the drogue grows from StowedDroguesScaleXY to full size between 1.6 and 4.8
        // units out.
        fullDeployedDistInv = 1 / (DeployedDroguesPos.z - StowedDroguesPos.z);
        distStartRescaleNormalized = -fullDeployedDistInv * DeployDroguesDistRescale;
        distEndRescaleNormalized = -fullDeployedDistInv * DeployDroguesDistRescale * 3;
        limitLateralSqInv = 1 / (LimitLateral * LimitLateral);

        // One section sits at the pod, plus one per locator.
        numSections = LocatorsSectionsProcHose.Length + 1;

        foreach (var pod in Pods)
        {
            pod.Init(this);
        }

        initialized = true;
    }

    private void OnDestroy()
    {
        foreach (var pod in Pods)
        {
            pod.DestroyProceduralHose();
        }
    }

    #region Simulation

    public override void PrepTransferFuelToNearest()
    {
        refuelStatus = global::FuelSystem.RefuelState.AirPreparing;

        foreach (var pod in Pods)
        {
            pod.UnStow();
        }
    }

    public override void ExecuteFuelTransfer()
    {
        // None and AirDestroyed do nothing, not even the hose refresh at the end.
        if (refuelStatus == global::FuelSystem.RefuelState.None || refuelStatus == global::FuelSystem.RefuelState.AirDestroyed) return;

        float deltaTime = Time.deltaTime;

        if (refuelStatus == global::FuelSystem.RefuelState.AirDisconnected)
        {
            foreach (var pod in Pods)
            {
                // A pod stays in fake-connected mode, simply trailing toward its deployed
                // position, unless a receiver's tip is close enough to home on.
                var fakeConnected = true;

                Vector3 currLocalPos = pod.Drogue.localPosition;
                Vector3 podDeployedPos = pod.GetDeployedPos(this);

                if (pod.FuelReceiver != null)
                {
                    var receiverTipLocalPos = PodsParent.InverseTransformPoint(pod.FuelReceiver.ProbeTip.position);
                    var podStowedPos = pod.GetStowedPos(this);

                    // proportionalPos is the point on the stowed-to-deployed line at the drogue's
                    // current z fraction, so the tolerance test measures the tip against where the
                    // drogue would trail.
                    float distNormalized = Mathf.InverseLerp(podStowedPos.z, podDeployedPos.z, currLocalPos.z);
                    var proportionalPos = Vector3.Lerp(podStowedPos, podDeployedPos, distNormalized);

                    if (Mathf.Abs(proportionalPos.z - receiverTipLocalPos.z) < ToleranceZ &&
                        Mathf.Abs(proportionalPos.x - receiverTipLocalPos.x) < ToleranceSideUp &&
                        Mathf.Abs(proportionalPos.y - receiverTipLocalPos.y) < ToleranceSideUp)
                    {
                        fakeConnected = false;

                        pod.Drogue.localPosition = currLocalPos = Vector3.MoveTowards(currLocalPos, receiverTipLocalPos, SpeedDeployDrogues * deltaTime);
                        // Within about 0.32 units of the tip the whole tanker switches to
                        // AirTransferring. The remaining pods still finish this pass of the
                        // AirDisconnected branch.
                        if ((currLocalPos - receiverTipLocalPos).sqrMagnitude < 0.1f)
                        {
                            refuelStatus = global::FuelSystem.RefuelState.AirTransferring;
                            pod.FuelReceiver.ChangeRefuelStatus(refuelStatus);
                        }
                    }
                    else
                    {
                        // Z grows toward the pod here, so this holds when the drogue is behind the
                        // tip or less than 2 units in front of it.
                        if (currLocalPos.z < receiverTipLocalPos.z + 2) //dragged by current velocity overtaken the aircraft - stop fake deployment
                        {
                            fakeConnected = false;
                            var vecDist = new Vector2(currLocalPos.x - receiverTipLocalPos.x, currLocalPos.y - receiverTipLocalPos.y);
                            // Squared lateral offset divided by LimitLateral squared. Example:
                            // offset 7 with limit 14 gives 49/196 = 0.25, so the target z is a
                            // quarter of the way from 1.2 ahead of the tip back to the drogue's
                            // current z. Small offsets pull the drogue just ahead of the probe,
                            // while offsets near the limit leave it where it is.
                            var lateralNormalized = vecDist.sqrMagnitude * limitLateralSqInv;
                            distNormalized = Mathf.InverseLerp(podStowedPos.z, podDeployedPos.z, 
                                                               Mathf.Lerp(receiverTipLocalPos.z + 1.2f, currLocalPos.z, lateralNormalized));
                            pod.Drogue.localPosition = Vector3.MoveTowards(currLocalPos, Vector3.Lerp(podStowedPos, podDeployedPos, distNormalized), 
                                                                           SpeedDeployDrogues * deltaTime);
                        }

                        // The pairing is dropped whether or not the drogue moved, so the receiver
                        // has to be paired again through PrepTransferFuelTo.
                        pod.FuelReceiver = null;
                    }
                }

                if (fakeConnected && (currLocalPos - podDeployedPos).sqrMagnitude > 0.01f)
                {
                    pod.Drogue.localPosition = Vector3.MoveTowards(currLocalPos, podDeployedPos, SpeedDeployDrogues * deltaTime);
                }
            }
        }
        else if (refuelStatus == global::FuelSystem.RefuelState.AirPreparing)
        {
            // Pods[0] leads all drogues because every pod is moved together in this state. Its z
            // decreases each frame until it passes the deployed z.
            var currZ = Pods[0].Drogue.localPosition.z - SpeedDeployDrogues * deltaTime;
            // Equivalent to currZ > DeployedDroguesPos.z, meaning the drogue has not yet reached
            // the deployed point.
            if (-currZ < -DeployedDroguesPos.z)
            {
                var posZNormalized = (currZ - StowedDroguesPos.z) * fullDeployedDistInv;
                // Height is interpolated along the same 0..1 fraction as z, so the drogue follows
                // a straight line from the stowed to the deployed point.
                var newY = Mathf.Lerp(StowedDroguesPos.y, DeployedDroguesPos.y, posZNormalized);

                posZNormalized = Mathf.InverseLerp(distStartRescaleNormalized, distEndRescaleNormalized, posZNormalized);
                var scale = Mathf.Lerp(StowedDroguesScaleXY, 1, posZNormalized);

                var scaleVec = new Vector3(scale, scale, 1);
                var pos = new Vector3(0, newY, currZ);

                foreach (var pod in Pods)
                {
                    pod.RefreshPosAndScale(pos, scaleVec);
                }
            }
            else
            {
                foreach (var pod in Pods)
                {
                    // Snaps exactly onto the deployed point and full scale before the disconnected
                    // state starts comparing against it.
                    pod.RefreshPosAndScale(DeployedDroguesPos, Vector3.one);
                }

                refuelStatus = global::FuelSystem.RefuelState.AirDisconnected;
            }
        }
        else if (refuelStatus == global::FuelSystem.RefuelState.AirTransferring)
        {
            // Overwritten by each connected pod, so the last connected pod's result decides the
            // outcome. If no pod is connected it stays 0 and the tanker falls back to
            // AirDisconnected.
            int stopRefuelAnyway = 0;

            foreach (var pod in Pods)
            {
                if (pod.RefreshConnection(this))
                {
                    stopRefuelAnyway = UpdateFuelFlowTransfer(deltaTime, pod.FuelReceiver, pod.FuelReceiver.RefuelRateMidAir);
                    // A negative result from the flow update tells this receiver to stop
                    // refuelling.
                    if (stopRefuelAnyway < 0) pod.FuelReceiver.StopRefuel(false);
                }
            }

            if (stopRefuelAnyway == 0)
            {
                refuelStatus = global::FuelSystem.RefuelState.AirDisconnected;
            }
        }
        else if (refuelStatus == global::FuelSystem.RefuelState.AirFinishing)
        {
            bool allStowed = true;
            foreach (var pod in Pods)
            {
                if (!pod.IsStowed)
                {
                    var podTransform = pod.Drogue;

                    var stowedPos = pod.GetStowedPos(this);
                    var movedPos = Vector3.MoveTowards(podTransform.localPosition, stowedPos, SpeedDeployDrogues * deltaTime);

                    // Scale follows the same rescale window as during deployment, shrinking the
                    // drogue back as it nears the pod.
                    float distNormalized = (movedPos.z - StowedDroguesPos.z) * fullDeployedDistInv;
                    distNormalized = Mathf.InverseLerp(distStartRescaleNormalized, distEndRescaleNormalized, distNormalized);
                    var scale = Mathf.Lerp(StowedDroguesScaleXY, 1, distNormalized);
                    podTransform.localScale = new Vector3(scale, scale, 1);

                    // Once within 0.1 units the drogue is placed exactly and deactivated, so
                    // IsStowed skips it next frame.
                    if ((movedPos - stowedPos).sqrMagnitude < 0.01f)
                    {
                        podTransform.localPosition = stowedPos;
                        pod.Stow(this);
                    }
                    else
                    {
                        podTransform.localPosition = movedPos;
                        allStowed = false;
                    }
                }
            }

            // Only when no drogue is still moving does refuelling end.
            if (allStowed) refuelStatus = global::FuelSystem.RefuelState.None;
        }

        foreach (var pod in Pods)
        {
            if (!pod.IsStowed)
            {
                // Locators are shared by all pods. Only the last one is moved to each drogue's
                // hose end before that pod's mesh is rebuilt.
                LocatorsSectionsProcHose[numSections - 2].position = pod.GetHoseSectionDrogueSideWS(this);
                LocatorsSectionsProcHose[numSections - 2].rotation = pod.Drogue.rotation;
                FillProceduralHoseMesh(pod.ProceduralHose, pod.GetHoseSectionPodSide(this));
            }
        }
    }

    public override void StopFuelTransfer(bool immediate)
    {
        // A destroyed tanker keeps its state, so damage cannot be undone by stopping.
        if (refuelStatus != global::FuelSystem.RefuelState.AirDestroyed)
        {
            if (immediate)
            {
                foreach (var pod in Pods)
                {
                    pod.Stow(this);
                }

                // Immediate stops hide the drogues at once, while the other path animates them
                // home through AirFinishing.
                refuelStatus = global::FuelSystem.RefuelState.None;
            }
            else
            {
                foreach (var pod in Pods)
                {
                    pod.FuelReceiver = null;
                }

                refuelStatus = global::FuelSystem.RefuelState.AirFinishing;
            }
        }
    }

    #endregion Simulation

    #region Connection

    public override bool PrepTransferFuelTo(FuelSystem fuelReceiver)
    {
        // Receivers more than 100 units away, 10000 squared, are rejected.
        if ((fuelReceiver.transform.position - PodsParent.position).sqrMagnitude > 10000) return false; //outside range

        AircraftFuelSystem aircraftFuelSystem = fuelReceiver as AircraftFuelSystem;
        var relativeToTankerPos = aircraftFuelSystem.ProbeTip.position - PodsParent.position;

        // Signed sideways offset of the probe tip along the pod assembly's right axis, compared
        // against each pod's own offset.
        var lateralDist = Vector3.Dot(PodsParent.right, relativeToTankerPos);

        foreach (var pod in Pods)
        {
            // The first free pod close enough laterally takes the receiver, and at most one pod is
            // paired per call.
            if (pod.FuelReceiver != null) continue;

            if (Mathf.Abs(pod.DroguePosX - lateralDist) < LimitLateral)
            {
                pod.FuelReceiver = aircraftFuelSystem;
                return true;
            }
        }

        return false;
    }

    #endregion Connection

    #region Procedural Hose

    private void FillProceduralHoseMesh(MeshFilter proceduralHose, Vector3 hoseFixedSectionLocalPos)
    {
        Vector3[] verts;
        Vector3[] norms;
        Mesh hoseMesh;

        // A hose without a mesh gets full topology once; later frames only rewrite the moving
        // sections' vertices and normals.
        if (proceduralHose.sharedMesh == null)
        {
            if (VertsSectionProceduralHose == null) //one time in the game, for all instances
            {
                VertsSectionProceduralHose = new Vector3[NumVertsPerSection];
                NormsSectionProceduralHose = new Vector3[NumVertsPerSection];

                float angle = 0;
                var normalStartPoint = Vector2.up;
                for (int i = 0; i < NumVertsPerSection; i++)
                {
                    var pointIn2dCircle = Useful.RotateVector2D(normalStartPoint, -angle);
                    var norm = new Vector3(pointIn2dCircle.x, pointIn2dCircle.y, 0);
                    VertsSectionProceduralHose[i] = norm * RadProceduralHose;
                    NormsSectionProceduralHose[i] = norm;
                    // Integer division gives 60 degrees, so six steps complete the circle.
                    angle += 360 / NumVertsPerSection;
                }
            }

            hoseMesh = new Mesh();
            proceduralHose.mesh = hoseMesh;

            verts = new Vector3[numSections * NumVertsPerSection];
            norms = new Vector3[numSections * NumVertsPerSection];

            for (int i = NumVertsPerSection - 1; i >= 0; i--) //first section move relative (local) - fixed by owner that moving this
            {
                // Section 0 is baked in the hose object's local space at creation and never
                // rewritten afterwards, so it moves with its owner.
                verts[i] = VertsSectionProceduralHose[i] + hoseFixedSectionLocalPos;
                norms[i] = NormsSectionProceduralHose[i];
            }

            FillHoseSections(proceduralHose, verts, norms);

            var uvs = new Vector2[numSections * NumVertsPerSection];
            for (int i = uvs.Length - 1; i >= 0; i--)
            {
                uvs[i] = UVProceduralHose; //we dont need different uvs to rotate a part of visible texture
            }

            // Each pair of neighbouring rings is joined by six quads, each made of two triangles
            // with three indices.
            int numIndices = (numSections - 1) * NumVertsPerSection * 6;
            var tris = new int[numIndices];

            int currSection = 1;
            int currTri = 0;
            int startVertexIndex = 0;

            //Q complexity - its fast and simple for 6 vertices per sector and few section
            while (currSection < numSections)
            {
                int startVertexOfPrevSectionIndex = startVertexIndex;

                // Five quads join vertices j and j+1 of this ring to the next ring.
                for (int j = 0; j < NumVertsPerSection - 1; j++)
                {
                    tris[currTri] = startVertexIndex + 0;
                    tris[currTri + 1] = startVertexIndex + NumVertsPerSection + 0;
                    tris[currTri + 2] = startVertexIndex + NumVertsPerSection + 1;

                    tris[currTri + 3] = startVertexIndex + 0;
                    tris[currTri + 4] = startVertexIndex + NumVertsPerSection + 1;
                    tris[currTri + 5] = startVertexIndex + 1;

                    startVertexIndex++;
                    currTri += 6;
                }

                // Closing quad that joins ring vertex 5 back to vertex 0.
                tris[currTri + 0] = startVertexIndex;
                tris[currTri + 1] = startVertexIndex + NumVertsPerSection;
                tris[currTri + 2] = startVertexOfPrevSectionIndex + NumVertsPerSection;

                tris[currTri + 3] = startVertexIndex;
                tris[currTri + 4] = startVertexOfPrevSectionIndex + NumVertsPerSection;
                tris[currTri + 5] = startVertexOfPrevSectionIndex;

                currSection++;
                currTri += 6;

                // Brings the index to the first vertex of the next ring: five steps in the loop
                // plus this one makes six.
                startVertexIndex++;
            }

            hoseMesh.vertices = verts;
            hoseMesh.normals = norms;
            hoseMesh.uv = uvs;
            hoseMesh.triangles = tris;
            // Large fixed bounds are set because vertices are rewritten every frame without
            // recalculating bounds, which keeps the hose from being culled.
            hoseMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 200);
        }
        else
        {
            hoseMesh = proceduralHose.sharedMesh;
            // Unity's vertices and normals getters return copies, hence the writes back below.
            verts = hoseMesh.vertices;
            norms = hoseMesh.normals;

            FillHoseSections(proceduralHose, verts, norms);

            hoseMesh.vertices = verts;
            hoseMesh.normals = norms;
        }
    }

    private void FillHoseSections(MeshFilter proceduralHose, Vector3[] vertices, Vector3[] normals)
    {
        // Target space is the hose MeshFilter's local space.
        var tankerRoot = proceduralHose.transform;
        var tankerToHoseSpace = tankerRoot.worldToLocalMatrix;

        int section = 1;
        int vBase = NumVertsPerSection; //first section is fixed
       
        while (section < numSections)
        {
            // SectionProcHose is reused as a scratch transform posed at each locator, with section
            // i taking locator i-1.
            SectionProcHose.position = LocatorsSectionsProcHose[section - 1].position;
            SectionProcHose.rotation = LocatorsSectionsProcHose[section - 1].rotation;

            // Combined matrix maps the unit ring from section space through world space into hose
            // space.
            var sectionToHoseSpace = tankerToHoseSpace * SectionProcHose.localToWorldMatrix;

            for (int v = 0; v < NumVertsPerSection; v++)
            {
                vertices[vBase + v] = sectionToHoseSpace.MultiplyPoint3x4(VertsSectionProceduralHose[v]);
                normals[vBase + v] = sectionToHoseSpace.MultiplyVector(NormsSectionProceduralHose[v]);
            }

            section++;
            vBase += NumVertsPerSection;
        }
    }

    #endregion Procedural Hose

    #region Damage

    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        // Full damage removes every pod; other damage removes only pods whose bodies are wrecked.
        if(dmgData.DamageType == Damageable.DamageType.Full)
        {
            foreach (var pod in Pods)
            {
                pod.DestroyProceduralHose();
            }
            Pods.Clear();
            refuelStatus = global::FuelSystem.RefuelState.AirDestroyed;
        }
        else
        {
            // Iterating backward keeps indices valid while RemoveAt shifts later pods down.
            for (int i = Pods.Count - 1; i >= 0; i--)
            {
                if (Pods[i].CheckWrecked())
                {
                    Pods[i].DestroyProceduralHose();
                    Pods.RemoveAt(i);
                }
            }

            // Losing the last pod disables refuelling, as IsAbleToTransferFuel then reports false.
            if (Pods.Count == 0)
            {
                refuelStatus = global::FuelSystem.RefuelState.AirDestroyed;
            }
        }
    }

    #endregion Damage
}
