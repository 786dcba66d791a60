/*
 * Manages a row of sliding drawer shelves and a shared background shadow. Callers run
 * Step1ActivateShelves first, which clears everything and nests each requested shelf under the
 * previous active one. They then run Step2PopulateShelf per shelf, which either wires its fixed
 * buttons or lays out pooled generic buttons and sets the drawer's travel. LateUpdate keeps the
 * shadow stretched to the deepest active shelf, and a button under a drawer toggles that drawer
 * while retracting the others.
 */
using UnityEngine;

public class MultiDrawerShelves : MonoBehaviour
{
    public enum ShelfType
    {
        Cargo = 1,
        Devices = 2,
        Modes = 3,
        Hook = 4,
        ForwardGuns = 10
    }

    /// <summary>
    /// Ties one shelf type to its drawer and to the back and frame transforms that are resized when
    /// buttons are installed; the buttons' container is ContainerBack's parent.
    /// </summary>
    [System.Serializable]
    public sealed class ShelfData
    {
        public ShelfType TypeShelf;            // Cargo, ForwardGuns etc.
        public DrawerShelf Drawer;                  // Object with DrawerShelf script.
        public Transform ContainerBack;
        public Transform ContainerFrame;    // Transform of /Frame, for deform etc..
        [Space(5f)]
        public ButtonGeneric[] FixedBttns;  // If the items in shelf don't need user interactions. If empty, we need to fill up buttons before deploying shelf.
        [Space(5f)]
        public int DepthBttnsBack;          // Sorting depth given to dynamically installed buttons.

        public Transform Trans { get { return Drawer.transform; } }
        public Transform BttnsContainer { get { return ContainerBack.parent; } }
        public bool IsExtended { get { return Drawer.IsExtended; } }
        public bool IsRetracted { get { return Drawer.IsRetracted; } }
        public bool IsActive { get { return Drawer.gameObject.activeSelf; } }

        public void SetActive(bool active)
        {
            // Fixed buttons lose their target on activation and deactivation alike;
            // Step2PopulateShelf assigns it again.
            foreach (ButtonGeneric bttn in FixedBttns)
            {
                bttn.BttnMessage.target = null;
            }
            Drawer.gameObject.SetActive(active);
        }
        public void SetAsChildOf(Transform parent) { Drawer.transform.parent = parent; }
        public void SetAsChildOf(ShelfData shelf) { Drawer.transform.parent = shelf.Trans; }
    }

    [Space(5f)]
    public ShelfData[] Shelves;

    [Space(5f)]
    public ButtonGeneric[] GenericBttns;
    [Space(5f)]
    public Transform BackShadow;

    [Space(5f)]
    public float SignDeployDirection = -1f;

    /// <summary>
    /// A drawer step is twice DrawerBttnHalfDim, and a generic button slot is twice
    /// GenericBttnHalfDim.
    /// </summary>
    public float DrawerBttnHalfDim = 27f;       // net size/2. From borders of this thing on, deploying stuffs
    public float ContainerBackBorder = 13f;
    public float ContainerFrameBorder = 3f;

    public float GenericBttnHalfDim = 55f;      // net size/2. From borders of this thing on, deploying stuffs

    public float BackShadowBorder = 7f;

    private void LateUpdate()
    {
        if (BackShadow != null && BackShadow.gameObject.activeSelf)
        {
            // Find the deepest shelf that's active.
            Vector3 deepestShelfPos = Vector3.zero;
            // The last active shelf in array order is the deepest, since Step1ActivateShelves
            // nests active shelves in that order.
            for (int s = Shelves.Length - 1; s >= 0; s--)
            {
                if (Shelves[s].IsActive)
                {
                    deepestShelfPos = Shelves[s].Trans.position;
                    break;
                }
            }

            deepestShelfPos = transform.InverseTransformPoint(deepestShelfPos);
            float deepestShelfX = SignDeployDirection * deepestShelfPos.x;
            // Example: SignDeployDirection -1, DrawerBttnHalfDim 27 and the deepest shelf at local
            // x -108 give deepestShelfX 108, a shadow centre of -81 and a width of 108 + 54 + 14 =
            // 176.
            float backShadowPos = SignDeployDirection * (deepestShelfX + DrawerBttnHalfDim + DrawerBttnHalfDim) * 0.5f;
            float backShadowDim = deepestShelfX + DrawerBttnHalfDim + DrawerBttnHalfDim + BackShadowBorder * 2f;
            Useful.ChangeTransformLocalPos(BackShadow, Useful.ElemName.X, backShadowPos);
            Useful.ChangeTransformLocalScale(BackShadow, Useful.ElemName.X, backShadowDim);
        }
    }

    /// <summary>
    /// Returns the first shelf of that type, or null when none has it.
    /// </summary>
    public ShelfData FindDrawerShelf(ShelfType shelfType) { return System.Array.Find(Shelves, sd => sd.TypeShelf == shelfType); }

    public void Step1ActivateShelves(ArrayR<ShelfType> shelvesTypes)
    {
        DeactivateAllShelves();

        // Requesting a type twice just activates and resets the same shelf again.
        foreach (ShelfType st in shelvesTypes)
        {
            ShelfData shelf = FindDrawerShelf(st);
            shelf.SetActive(true);
            shelf.Drawer.Reset(true);
        }

        Transform parent = transform;
        // Each active shelf becomes a child of the previous one, one drawer step further along
        // SignDeployDirection, so moving a drawer carries every shelf after it.
        foreach (ShelfData shelf in Shelves)
        {
            if (shelf.IsActive)
            {
                shelf.SetAsChildOf(parent);
                Useful.ChangeTransformLocalPos(shelf.Trans, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2f);
                parent = shelf.Trans;
            }
        }

        if (shelvesTypes.Count > 0)
        {
            BackShadow.gameObject.SetActive(true);
        }
    }

    public void Step2PopulateShelf(ShelfType shelfType, GameObject eventReceiver, ArrayR<ButtonGeneric> buttons)
    {
        ShelfData shelf = FindDrawerShelf(shelfType);

        // Shelves with fixed buttons only receive the event target; the buttons list is ignored
        // for them.
        if (shelf.FixedBttns.Length > 0)
        {
            foreach (ButtonGeneric bttn in shelf.FixedBttns)
            {
                bttn.BttnMessage.target = eventReceiver;
            }
        }
        else
        {
            Transform container = shelf.BttnsContainer;

            int n_bttns = buttons.Count;
            // Example with three buttons, GenericBttnHalfDim 55, ContainerBackBorder 13 and
            // SignDeployDirection -1: backDim is 343, the container sits at x 198.5, the frame is
            // 333 wide, and the buttons sit at -110, 0 and 110.
            float backDim = n_bttns * (GenericBttnHalfDim * 2f) + ContainerBackBorder;
            Useful.ChangeTransformLocalPos(container, Useful.ElemName.X,
                -SignDeployDirection * (backDim * 0.5f + DrawerBttnHalfDim));
            Useful.ChangeTransformLocalScale(shelf.ContainerBack, Useful.ElemName.X, backDim);
            Useful.ChangeTransformLocalScale(shelf.ContainerFrame, Useful.ElemName.X, backDim - ContainerBackBorder + ContainerFrameBorder);

            float localPosX = -(n_bttns - 1) * GenericBttnHalfDim;
            int i = 0;
            for (; i < n_bttns; i++)
            {
                ButtonGeneric bttn = buttons[i];
                bttn.transform.parent = container;
                Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.X, localPosX);
                bttn.SetInteraction(eventReceiver, string.Empty, string.Empty);
                bttn.SetDepths(shelf.DepthBttnsBack);
                localPosX += GenericBttnHalfDim * 2f;
            }

            // The drawer's tweener is used as a TweenPosition. It travels from one drawer step to
            // one step plus the back width along the deploy direction, so the example above gives
            // -54 to -397.
            TweenPosition tp = shelf.Drawer.Tweener as TweenPosition;
            tp.from = Useful.ChangeVector3(tp.from, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2f);
            tp.to = Useful.ChangeVector3(tp.to, Useful.ElemName.X, SignDeployDirection * (DrawerBttnHalfDim * 2f + backDim));
        }
    }


    public void DeactivateAllShelves()
    {
        // Returns every generic button to this object and clears its interaction, so
        // Step2PopulateShelf can hand the buttons out again.
        foreach (ButtonGeneric bttn in GenericBttns)
        {
            bttn.transform.parent = transform;
            bttn.SetInteraction(null, string.Empty, string.Empty);
        }

        foreach (ShelfData shelf in Shelves)
        {
            shelf.SetActive(false);
            shelf.SetAsChildOf(transform);
        }

        BackShadow.gameObject.SetActive(false);
    }

    private void OnExtendRetractShelf(GameObject sender)
    {
        // The sender must be a direct child of a shelf's drawer; any other sender is ignored.
        ShelfData crtShelf = System.Array.Find(Shelves, sd => sd.Trans == sender.transform.parent);
        if (crtShelf != null)
        {
            crtShelf.Drawer.OnExtendRetract();

            // Every other active shelf is retracted when one shelf's drawer is toggled.
            foreach (ShelfData shelf in Shelves)
            {
                if (shelf != crtShelf && shelf.IsActive)
                {
                    shelf.Drawer.ExtendRetract(false);
                }
            }
        }
    }
}
