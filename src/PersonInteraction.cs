/*
 * Lets a person pick interactive parts of a vehicle by looking at them. Each InteractiveItem takes
 * its category and area from its item type, splits Params into a title and integer values, and
 * tests the camera's view ray against its spheres or a plane. Camera-move events drive
 * OnMainCamMoved, which every TimePile seconds picks the nearest hit item. That choice is capped
 * by an occlusion distance, which a shared static fixed-update raycast refreshes only after a
 * camera move. Subclasses supply Update and DetectArea, and they use CanTrySetNewInteraction and
 * the Validate helpers to push the selection to the game panel.
 */
using UnityEngine;
using System.Collections.Generic;


public abstract class PersonInteraction : ExplicitInitBehaviour
{
    public enum CategoryItem
    {
        Seat, Door, Flaps, Engine, Other
    }

    public enum TypeItem
    {
        CaptainSeat = 1,
        CopilotSeat,
        JumpSeat,

        FlightPanel = 6,

        Door = 10,
        ParaDoor, EmergencyDoor,
        CockpitDoor, InnerDoor,

        PassengerSeat = 20, PassengerBed,
        CargoRamp = 25,

        Wings = 28, Flaps = 30, Spoilers, Ailerons, Elevator, Rudder,
        Engine = 40, BladesAng = 42, BladesLen,
        Gear = 45, Strobes = 50,
        RefuelingProbe = 55, CargoHookIn = 60, CargoHookOut,

        Vehicle = 150, VehicleControls,
        Cargo = 180,
    }

    /// <summary>
    /// Flag values are combined with bitwise OR into an area mask, and CheckRay accepts an item
    /// when its mask shares any bit with the camera's mask.
    /// </summary>
    public enum TypeArea : byte
    {
        Undefined = 0,
        Outside = 1, Border = 2, Inside = 4,
        Cockpit = 8, CargoBay = 16
    }

    [System.Serializable]
    public sealed class InteractiveItem
    {
        /// <summary>
        /// Before Init this holds a title, with underscores for spaces, followed by integer tokens;
        /// after Init only the title remains, so the tokens Rear_Door, 3 and 4 give the title Rear
        /// Door and Values {3, 4}.
        /// </summary>
        public string Params;

        public TypeItem ItemType;
        [HideInInspector]
        public CategoryItem ItemCateg;
        public TypeArea AreaType;
        public Transform Container;

        /// <summary>
        /// Each xyz is a center in Container's local space and w is a radius; a w of zero or less
        /// turns the first such entry into a plane description instead.
        /// </summary>
        public Vector4[] Spheres;
        [HideInInspector]
        public int[] Values;
        [HideInInspector]
        public int UniqueId;

        public bool IsPilotingSeat
        {
            get
            {
                return ItemType == TypeItem.CaptainSeat ||
                    ItemType == TypeItem.CopilotSeat;
            }
        }

        private bool planarIntersection = false;

        /// <summary>
        /// Must run only once per item, because it squares radii and halves plane extents in place;
        /// an Undefined AreaType is filled from the type, and any other value is kept.
        /// </summary>
        public void Init()
        {
            bool defineArea = AreaType == TypeArea.Undefined;

            // Type values 1 to 3 are the three cockpit seats.
            if ((int)ItemType <= (int)TypeItem.JumpSeat)
            {
                ItemCateg = CategoryItem.Seat;
                if (defineArea)
                {
                    AreaType = TypeArea.Cockpit;
                }
            }
            else if (ItemType == TypeItem.FlightPanel || ItemType == TypeItem.VehicleControls)
            {
                ItemCateg = CategoryItem.Other;
                if (defineArea)
                {
                    AreaType = TypeArea.Cockpit;
                }
            }
            else if ((int)ItemType < (int)TypeItem.EmergencyDoor)
            {
                ItemCateg = CategoryItem.Door;
                if (defineArea)
                {
                    AreaType = TypeArea.Border;
                }
            }
            else if ((int)ItemType <= (int)TypeItem.PassengerBed)
            {
                ItemCateg = (int)ItemType <= (int)TypeItem.InnerDoor
                    ? CategoryItem.Door : CategoryItem.Seat;
                if (defineArea)
                {
                    AreaType = TypeArea.Inside;
                }
            }
            else if (ItemType == TypeItem.CargoRamp)
            {
                ItemCateg = CategoryItem.Door;
                if (defineArea)
                {
                    AreaType = TypeArea.Border;
                }
            }
            else
            {
                // Wings, control surfaces, engine parts, gear and the remaining types default to
                // Outside, and only CargoHookIn switches to Inside.
                if (defineArea)
                {
                    AreaType = TypeArea.Outside;
                }

                if (ItemType == TypeItem.Flaps)
                {
                    ItemCateg = CategoryItem.Flaps;
                }
                else if (ItemType == TypeItem.Engine)
                {
                    ItemCateg = CategoryItem.Engine;
                }
                else
                {
                    ItemCateg = CategoryItem.Other;
                    if (ItemType == TypeItem.CargoHookIn)
                    {
                        if (defineArea)
                        {
                            AreaType = TypeArea.Inside;
                        }
                    }
                }
            }

            // Params must hold at least one non-separator token, since parsed[0] is read
            // unconditionally.
            string[] parsed = Params.Split(Useful.SeparatorChars,
                System.StringSplitOptions.RemoveEmptyEntries);
            Params = parsed[0].Replace('_', ' ');

            int nValues = parsed.Length - 1;
            Values = new int[nValues];
            for (int i = 0; i < nValues; ++i)
            {
                Values[i] = Useful.TryParseInt(parsed[i + 1]);
            }

            for (int i = 0; i < Spheres.Length; ++i)
            {
                var sphere = Spheres[i];
                float r = sphere.w;
                if (r > 0f)
                {
                    // Storing the squared radius lets CheckRay compare against squared distances
                    // without a square root; a radius of 0.5 becomes 0.25.
                    sphere.w = r * r;
                    Spheres[i] = sphere;
                }
                else
                {
                    // Switches CheckRay to the plane test using only this element; entries after
                    // it are not processed.
                    planarIntersection = true;
                    sphere.x *= 0.5f; sphere.y *= 0.5f; sphere.z *= 0.5f;
                    Spheres[i] = sphere;
                    break; // w is negative and only one array element is defined
                }
            }

            // Ids come from a static counter shared by all instances, so they differ across every
            // item created in a run.
            UniqueId = NextUniqueId++;
        }

        /// <summary>
        /// Returns the distance along the ray to the first sphere hit, in array order rather than
        /// the nearest, or to the plane; it returns -1 when the masks share no bit or nothing is
        /// hit within maxDist.
        /// </summary>
        public float CheckRay(Vector3 pos, Vector3 dir, TypeArea areaType, float maxDist)
        {
            // A Border item (2) against the camera mask Inside|Border (6) passes, while a Cockpit
            // item (8) against Outside|Border (3) gives 0 and is skipped.
            if ((AreaType & areaType) == 0) return -1f;
            if (!planarIntersection)
            {
                // Items whose area is exactly Outside get 1.5 extra reach, and every other area
                // gets 0.2.
                maxDist += AreaType == TypeArea.Outside ? MaxDistOutsidePadding : MaxDistInsidePadding;
                // Moving the ray into Container space lets the stored local sphere centers be used
                // directly.
                pos = Container.InverseTransformPoint(pos);
                dir = Container.InverseTransformDirection(dir);

                foreach (var sphere in Spheres)
                {
                    Vector3 center = new Vector3(sphere.x, sphere.y, sphere.z);
                    // Projects the center onto the ray, giving the distance to the point of
                    // closest approach; a negative value means the sphere lies behind the camera.
                    float dist = Vector3.Dot(center - pos, dir);
                    if (dist < 0f || dist > maxDist + sphere.w) continue;
                    // Compares the squared distance from that closest point to the center with the
                    // squared radius: pos at the origin, dir forward and center (0,0,2) with
                    // radius 0.5 give dist 2 and offset 0, so 2 is returned.
                    if (Vector3.SqrMagnitude(pos + dir * dist - center) < sphere.w)
                    {
                        return dist;
                    }
                }
                return -1f;
            }
            else
            {
                var sphere = Spheres[0];
                // The sign of the camera's offset along Container.forward tells which side of the
                // plane it is on, and it replaces w before the halved extents go to
                // Useful.IntersectPlane.
                float localSign = Vector3.Dot(pos - Container.position, Container.forward);
                sphere.w = Mathf.Sign(localSign);
                float dist = Useful.IntersectPlane(pos, dir, Container, sphere);
                return dist <= maxDist ? dist : -1f;
            }
        }
    }

    /// <summary>
    /// Upper bound of the occlusion raycast and of the recheck of the previous selection.
    /// </summary>
    protected const float MaxDistIntersect = 100f;
    protected const float MaxDistOutsidePadding = 1.5f, MaxDistInsidePadding = 0.2f;
    /// <summary>
    /// TimePile is the interval between selection passes and the minimum gap between occlusion
    /// raycasts; TimePileTrySame is how long a previous selection survives while blocked.
    /// </summary>
    private const float TimePile = 0.2f, TimePileTrySame = 1.1f;

    public InteractiveItem[] Items;

    [HideInInspector]
    public List<ButtonGeneric> Buttons;

    [HideInInspector]
    public UISlider Slider;
    [HideInInspector]
    public GameObject Lines; // for flight controls, slider lines

    protected PersonUserInput person;
    protected FollowCams cams;
    protected PanelGame gamePanel;

    protected TypeArea areaType;

    protected InteractiveItem selectedItem, prevSelectedItem;
    protected float distSelectedItem;

    protected string crtSeatedLabel;
    protected readonly string StrOnSeatLabel = "SEATED";
    protected readonly string StrInBedLabel = "RESTING";
    protected readonly string StrSeatedFunc = "OnSeatDown";

    protected Useful.EventReceivers evReceiverCamMove;

    private float dtPile, dtPileTrySame;
    /// <summary>
    /// These static flags and distances are shared by every instance, so one fixed-update raycast
    /// serves all of them.
    /// </summary>
    private static bool FixedUpdateCallbackAdded = false;
    private static bool ToComputeRaycast = false;
    protected static float CrtMaxDistInters;
    protected static float LatestTimeInters = 0f;

    protected static int NextUniqueId = 1;

    protected abstract void Update();

    public string SelectedItemTitle
    {
        get
        {
            // With no selected item, a seated person gets SEAT or BED depending on crtSeatedLabel,
            // and anyone else gets an empty title.
            return selectedItem != null ? selectedItem.Params :
                person.InSeatedMode ? crtSeatedLabel == StrOnSeatLabel ? "SEAT" : "BED" : string.Empty;
        }
    }

    public int SelectedItemUniqueId
    {
        get
        {
            // Returns int.MaxValue while seated with nothing selected, and -1 when nothing is
            // selected otherwise.
            return selectedItem == null ? person.InSeatedMode ? int.MaxValue : -1 :
                selectedItem.UniqueId;
        }
    }

    public float DistSelectedItem
    {
        get
        {
            return distSelectedItem;
        }
    }

    public bool FreezeInteraction
    {
        set
        {
            // float.MaxValue keeps the countdown in OnMainCamMoved from reaching zero, while false
            // sets it to 0 so the next camera move runs a selection pass.
            dtPile = value ? float.MaxValue : 0f;
        }
    }

    public override void ExplicitInit()
    {
        // The guard keeps Items from being initialized twice, which would square the radii again.
        if (initialized)
            return;

        cams = Useful.UseFollowCams;
        // Registered once for all instances because the callback and its state are static.
        if (!FixedUpdateCallbackAdded)
        {
            cams.AddFixedUpdateCallback(FixedUpdateCallback);
            FixedUpdateCallbackAdded = true;
        }

        gamePanel = Useful.UseGamePanel;

        crtSeatedLabel = StrOnSeatLabel;

        foreach (var item in Items)
        {
            item.Init();
        }

        initialized = true;
    }

    protected virtual void Start()
    {
        ExplicitInit();
        // Event id 1 delivers camera moves to OnMainCamMoved by method name, and OnDestroy removes
        // this receiver.
        evReceiverCamMove = cams.AddEventReceiver(1, gameObject, "OnMainCamMoved");
    }

    protected virtual void OnDestroy()
    {
        cams.RemoveEventReceiver(1, evReceiverCamMove);
    }

    private static void FixedUpdateCallback()
    {
        // Runs only after a camera move, and at most once per TimePile seconds.
        if (ToComputeRaycast && (Time.time - LatestTimeInters) > TimePile)
        {
            var t = Useful.UseFollowCams.transform;
            RaycastHit h;
            
            // The hit distance becomes the reach limit for selection, so items behind proxy
            // colliders are not picked; with no hit the limit is 100.
            if (Physics.Raycast(t.position, t.forward, out h,
                MaxDistIntersect, Useful.MaskProxyFullPerson))
            {
                CrtMaxDistInters = h.distance;
            }
            else
            {
                CrtMaxDistInters = MaxDistIntersect;
            }
            LatestTimeInters = Time.time;
            ToComputeRaycast = false; // do raycasts only when camera has moved/rotated            
        }
    }

    protected void OnMainCamMoved(Camera mainCamera)
    {
        // An Undefined area means the subclass has ended the interaction or not yet started it.
        if (areaType == TypeArea.Undefined) return;
        ToComputeRaycast = true;

        var camPos = cams.transform.position;
        DetectArea(camPos);

        bool isSeated = person.InSeatedMode;
        if (isSeated)
        {
            var phy = person.SeatedInPhysSystem;
            // A person seated in another vehicle's system leaves this vehicle's selection
            // untouched.
            if (phy != null && phy.gameObject != gameObject) return;
        }

        // The countdown advances only on camera-move events, not every frame.
        dtPile -= Time.deltaTime;
        if (dtPile <= 0f)
        {
            Vector3 viewDir = cams.transform.forward;

            var selOrig = selectedItem;
            float distOrig = -1f;
            if (selOrig != null)
            {
                // The previous item is rechecked with the full 100 reach, so that a now-occluded
                // item still yields a distance for the grace logic below; seats are skipped while
                // seated, leaving distOrig at -1.
                if (!isSeated || selOrig.ItemCateg != CategoryItem.Seat)
                {
                    distOrig = selOrig.CheckRay(camPos, viewDir, areaType, MaxDistIntersect);
                }
            }
            selectedItem = null;
            distSelectedItem = float.MaxValue;

            foreach (var item in Items)
            {
                if (isSeated && item.ItemCateg == CategoryItem.Seat) continue;
                // The previous item is accepted if it lies within the occlusion limit plus 0.2,
                // and the other items are tested against that limit directly.
                float thisItemDist = (item != selOrig) ? item.CheckRay(camPos, viewDir, areaType, CrtMaxDistInters) :
                    (distOrig <= CrtMaxDistInters + MaxDistInsidePadding ? distOrig : -1f);
                // Because the test is strictly greater, an equal distance lets the later item win.
                if (thisItemDist < 0f || thisItemDist > distSelectedItem)
                    continue;

                selectedItem = item;
                distSelectedItem = thisItemDist;
                // Any hit restores the full grace time.
                dtPileTrySame = TimePileTrySame;
            }
            // A blocked previous item keeps the selection while grace lasts; each pass past the
            // limit subtracts 0.2 from 1.1, so the item is dropped on about the sixth pass.
            if (selectedItem == null && distOrig >= 0f)
            {
                dtPileTrySame = distOrig > CrtMaxDistInters + MaxDistInsidePadding ?
                    dtPileTrySame - TimePile : TimePileTrySame;
                if (dtPileTrySame > 0f)
                {
                    selectedItem = selOrig;
                    distSelectedItem = distOrig;
                }
            }
            dtPile = TimePile;
        }
    }

    /// <summary>
    /// Default for subclasses without area logic, where everything counts as Outside.
    /// </summary>
    protected virtual void DetectArea(Vector3 camPos, bool reset = false) { areaType = TypeArea.Outside; }

    /// <summary>
    /// Returns true when the selection changed; for an unchanged item it returns true only if the
    /// panel shows a different item and reports either no distance or a farther one.
    /// </summary>
    protected bool CanTrySetNewInteraction()
    {
        if (selectedItem != prevSelectedItem) return true;
        if (selectedItem == null) return false;

        float interDist;
        int itemId = gamePanel.GetCrtInteractionItemId(out interDist);
        if (itemId == selectedItem.UniqueId) return false;
        return interDist < 0f || distSelectedItem < interDist;
    }

    protected bool ValidateSelectedItem(CategoryItem categ, int valIdx = -1)
    {
        // A valIdx of -1 accepts any Values length, including zero, while a valIdx of n requires
        // at least n + 1 values.
        return selectedItem != null && selectedItem.ItemCateg == categ && valIdx < selectedItem.Values.Length;
    }

    protected bool ValidateSelectedItemByType(TypeItem itemType)
    {
        return selectedItem != null && selectedItem.ItemType == itemType;
    }
}
