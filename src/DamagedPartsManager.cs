/*
 * Keeps the list of debris parts and the temporary wrecks object under which parts and wreck hit
 * colliders are parented. Update refreshes the parts in batches every UpdateInterval, while their
 * physics-step detach runs through a callback registered with the follow cameras. A part that
 * reports removal is unregistered as a target, deactivated and dropped from the list.
 */
using System;
using UnityEngine;

public class DamagedPartsManager : MonoBehaviour
{
    public Transform WrecksParent;

    [Space(5f)]
    public GameObject PrefabWreckHitCollider;

    public float PartsDefaultTimeAlive = 120f;

    public float PartsRandomAddedTimeAlive = 20f;

    public float UpdateInterval = 0.5f;
    
    private ArrayR<DamagedPart> parts;

    private float dtPile;

    public float YBelowTheMap
    {
        get
        {
            return Useful.UseOriginY - 100f;
        }
    }

    private void Awake()
    {
        Useful.UseDamagedPartsMng = this;
        this.parts = new ArrayR<DamagedPart>(0, 64);
    }

    private void Start()
    {
        Useful.UseFollowCams.AddFixedUpdateCallback(FixedUpdateCallback);
    }

    private void Update()
    {
        float deltaTime = Time.deltaTime;
        // dtPile counts down to the next batch; each batch passes the full UpdateInterval as the
        // elapsed time rather than the frame delta.
        this.dtPile -= deltaTime;
        if (this.dtPile > 0f)
        {
            return;
        }
        float yBelowTheMap = this.YBelowTheMap;
        // Walks backwards so that RemAt does not skip the element that moves into slot i.
        for (int i = this.parts.Count - 1; i >= 0; i--)
        {
            var crt = this.parts[i];
            int status = crt.RefreshStatus(this.UpdateInterval, yBelowTheMap);
            if (status < 0)
            {
                Useful.UseAmmoTargetsMng.RemTarget(crt.IdxTarget);
                crt.IdxTarget = -1;
                crt.gameObject.SetActive(false);
                this.parts.RemAt(i);
            }
            else if (status == 1)
            {
                crt.IdxTarget = Useful.UseAmmoTargetsMng.AddTarget(crt.gameObject, 0.1f);
            }
        }
        this.dtPile = this.UpdateInterval;
    }

    public void FixedUpdateCallback()
    {
        for (int i = this.parts.Count - 1; i >= 0; i--)
        {
            this.parts[i].RefreshOnFixedUpdate();
        }
    }

    public void Clear()
    {
        if (this.WrecksParent != null)
        {
            this.parts.Clear(true, true);
            // Destroying the wrecks object also destroys every part and hit collider parented
            // under it; clearing the reference lets the next add create a new one.
            GameObject.Destroy(this.WrecksParent.gameObject);
            this.WrecksParent = null;
        }
    }

    public DamagedPart AddDamagedPart(GameObject objPart)
    {
        DamagedPart part = objPart.AddComponent<DamagedPart>();
        part.TimeAlive = this.PartsDefaultTimeAlive;
        AddDamagedPart(part);
        return part;
    }

    public void AddDamagedPart(DamagedPart part)
    {
        this.CreateWrecksParent();
        this.parts.Add(part);
        // The time offset is the time already elapsed in the current batch. With UpdateInterval
        // 0.5 and dtPile 0.2 the part gains 0.3, so the 0.5 charged at the next batch, 0.2 later,
        // nets out.
        part.Register(this.WrecksParent, this.UpdateInterval - this.dtPile,
                          UnityEngine.Random.Range(0f, this.PartsRandomAddedTimeAlive));
    }

    public void CreateWreckHitCollider(Vector3 position, Vector3 forward)
    {
        this.CreateWrecksParent();

        GameObject hitColliderObj = UnityEngine.Object.Instantiate<GameObject>(this.PrefabWreckHitCollider);
        Transform hitColliderTransform = hitColliderObj.transform;
        hitColliderTransform.position = position;
        hitColliderTransform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(forward));
        // Parenting after the position and rotation are set keeps them in world space.
        hitColliderTransform.parent = this.WrecksParent;
    }

    private void CreateWrecksParent()
    {
        if (this.WrecksParent == null)
        {
            GameObject wrecksParentObj = new GameObject("WRECKS_TEMP_OBJECT");
            this.WrecksParent = wrecksParentObj.transform;
            this.WrecksParent.transform.parent = base.transform;
            this.WrecksParent.transform.localPosition = Vector3.zero;
        }
    }
}
