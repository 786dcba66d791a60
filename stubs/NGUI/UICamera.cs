// Stands in for NGUI's UICamera: turns presses of the mouse/touches into OnPress, OnDrag and OnClick
// messages sent to the UI object under them, and keeps the state of the touch being handled.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification
    {
        None,
        Always,
        // Only when the touch moved less than the click threshold while pressed.
        BasedOnDelta,
    }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        // The object under the touch and the one the touch pressed.
        public GameObject current;
        public GameObject pressed;
        public ClickNotification clickNotification = ClickNotification.Always;
        // Keeps OnDrag coming every frame while pressed, even when this touch does not move.
        public bool dragZeroDelta;
    }

    // The mouse (left button) touch; taps use their own id.
    private const int MouseID = -1;
    private const int TapID = 0;
    // Screen pixels a touch may move and still click when its clickNotification is BasedOnDelta.
    private const float ClickThreshold = 10f;

    private static readonly List<UICamera> list = new List<UICamera>();
    private static readonly Dictionary<int, MouseOrTouch> touches = new Dictionary<int, MouseOrTouch>();

    /// <summary>
    /// The touch being handled, while its messages are sent.
    /// </summary>
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = MouseID;
    public static RaycastHit lastHit;
    public static Camera currentCamera;

    /// <summary>
    /// The touch with that id; when there is none, a new one if createIfMissing, else null.
    /// </summary>
    public static MouseOrTouch GetTouch(int id, bool createIfMissing)
    {
        MouseOrTouch touch;
        if (!touches.TryGetValue(id, out touch) && createIfMissing)
        {
            touch = new MouseOrTouch();
            touches[id] = touch;
        }
        return touch;
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    // The camera UI rays are cast from: the first enabled UICamera's, else the main camera.
    private static Camera FindCamera()
    {
        foreach (UICamera uiCam in list)
        {
            Camera cam = uiCam.GetComponent<Camera>();
            if (cam != null)
                return cam;
        }
        return Camera.main;
    }

    /// <summary>
    /// Stand-in only: the object whose collider is under a screen point (the nearest), or null.
    /// On a hit it sets lastHit and currentCamera.
    /// </summary>
    public static GameObject Raycast(Vector3 screenPos)
    {
        Camera cam = FindCamera();
        if (cam == null)
            return null;
        currentCamera = cam;

        Ray ray = cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (!Physics.Raycast(ray, out hit, Mathf.Infinity, cam.cullingMask))
            return null;
        lastHit = hit;
        return hit.collider.gameObject;
    }

    /// <summary>
    /// Stand-in only: a tap on the object as UICamera delivers it: OnPress(true), OnPress(false)
    /// and OnClick, sent to the object with the current touch pointing at it. A tap reaches only
    /// an active object whose collider (when it has one) is enabled, so disabled buttons ignore it.
    /// </summary>
    public static void Tap(GameObject target)
    {
        if (target == null || !target.activeInHierarchy)
            return;
        Collider col = target.GetComponent<Collider>();
        if (col != null && !col.enabled)
            return;

        Camera cam = FindCamera();
        Vector3 point = col != null ? col.bounds.center : target.transform.position;
        MouseOrTouch touch = GetTouch(TapID, true);
        touch.pos = ToScreen(cam, point);
        touch.delta = Vector2.zero;
        touch.totalDelta = Vector2.zero;
        touch.clickNotification = ClickNotification.Always;
        touch.current = target;
        touch.pressed = target;

        RaycastHit hit = new RaycastHit();
        hit.point = point;
        hit.distance = cam != null ? Vector3.Distance(cam.transform.position, point) : 0f;
        lastHit = hit;
        currentCamera = cam;

        Begin(TapID, touch);
        Notify(target, "OnPress", true);
        Notify(target, "OnPress", false);
        if (touch.clickNotification != ClickNotification.None)
            Notify(target, "OnClick");
        touch.pressed = null;
        touches.Remove(TapID);
        End();
    }

    /// <summary>
    /// Stand-in only: presses and holds the mouse at a screen point (and moves Input's mouse there).
    /// The object under it gets OnPress(true); while held, moves of Input.mousePosition send it
    /// OnDrag each frame (from a UICamera's Update) until Release. A click through Input
    /// (SetMouseButtonDown(0)) does the same for one frame.
    /// </summary>
    public static void Press(Vector3 screenPos)
    {
        Input.SetMousePosition(screenPos);
        PressMouse(screenPos);
    }

    private static void PressMouse(Vector3 screenPos)
    {
        MouseOrTouch touch = GetTouch(MouseID, true);
        if (touch.pressed != null)
            Release();

        GameObject go = Raycast(screenPos);
        touch.pos = screenPos;
        touch.delta = Vector2.zero;
        touch.totalDelta = Vector2.zero;
        touch.clickNotification = ClickNotification.Always;
        touch.current = go;
        touch.pressed = go;
        if (go == null)
            return;

        Begin(MouseID, touch);
        Notify(go, "OnPress", true);
        End();
    }

    /// <summary>
    /// Stand-in only: releases the mouse. The pressed object gets OnPress(false), and OnClick when
    /// the mouse is still over it and the touch's clickNotification allows it.
    /// </summary>
    public static void Release()
    {
        MouseOrTouch touch = GetTouch(MouseID, false);
        if (touch == null || touch.pressed == null)
            return;

        GameObject pressed = touch.pressed;
        touch.current = Raycast(Input.mousePosition);
        Begin(MouseID, touch);
        Notify(pressed, "OnPress", false);
        bool click = touch.current == pressed && (touch.clickNotification == ClickNotification.Always ||
            (touch.clickNotification == ClickNotification.BasedOnDelta && touch.totalDelta.magnitude < ClickThreshold));
        if (click)
            Notify(pressed, "OnClick");
        touch.pressed = null;
        End();
    }

    private void Update()
    {
        // One camera handles the mouse for all.
        if (list.Count == 0 || list[0] != this)
            return;

        // A click of Input's left mouse button presses in one frame and releases in the next.
        if (Input.GetMouseButtonDown(0))
            PressMouse(Input.mousePosition);

        MouseOrTouch touch = GetTouch(MouseID, true);
        Vector2 pos = Input.mousePosition;
        touch.delta = pos - touch.pos;
        touch.pos = pos;
        if (touch.pressed != null && (touch.delta != Vector2.zero || touch.dragZeroDelta))
        {
            touch.totalDelta += touch.delta;
            currentCamera = FindCamera();
            Begin(MouseID, touch);
            Notify(touch.pressed, "OnDrag", touch.delta);
            End();
        }

        if (Input.GetMouseButtonUp(0))
            Release();
    }

    private static void Begin(int id, MouseOrTouch touch)
    {
        currentTouchID = id;
        currentTouch = touch;
    }

    private static void End()
    {
        currentTouch = null;
    }

    private static void Notify(GameObject go, string message)
    {
        if (go != null)
            go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
    }

    private static void Notify(GameObject go, string message, object arg)
    {
        if (go != null)
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }

    private static Vector2 ToScreen(Camera cam, Vector3 world)
    {
        if (cam == null)
            return Vector2.zero;
        Vector3 vp = cam.WorldToViewportPoint(world);
        return new Vector2(vp.x * Screen.width, vp.y * Screen.height);
    }
}
