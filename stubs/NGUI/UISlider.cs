// Stands in for NGUI's UISlider: a horizontal 0..1 value set by touch or code and reported to a receiver.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    // The bar that grows with the value; it starts at its local position and is fullSize.x wide when full.
    public Transform foreground;
    // Size of the full bar; taken from the foreground's scale when left at zero.
    public Vector2 fullSize = Vector2.zero;
    // 0 or 1: any value; otherwise the value snaps to that many evenly spaced steps.
    public int numberOfSteps;
    // Receiver of functionName (called with the value as a float); when none, nothing is sent.
    public GameObject eventReceiver;
    public string functionName;

    private float mValue = 1f;
    private bool mStarted;

    /// <summary>
    /// Setting it reports the new value when it changes; before the slider has started, the value
    /// is only stored and is reported once at start.
    /// </summary>
    public float sliderValue
    {
        get { return mValue; }
        set { Set(value, false); }
    }

    private void Awake()
    {
        if (fullSize == Vector2.zero && foreground != null)
            fullSize = foreground.localScale;
    }

    private void Start()
    {
        mStarted = true;
        Set(mValue, true);
    }

    private void Set(float value, bool force)
    {
        value = Mathf.Clamp01(value);
        if (numberOfSteps > 1)
            value = Mathf.Round(value * (numberOfSteps - 1)) / (numberOfSteps - 1);

        bool changed = value != mValue;
        mValue = value;
        if (!mStarted || (!changed && !force))
            return;

        if (foreground != null)
        {
            Vector3 scale = foreground.localScale;
            foreground.localScale = new Vector3(fullSize.x * value, scale.y, scale.z);
        }
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, mValue, SendMessageOptions.DontRequireReceiver);
    }

    private void OnPress(bool pressed)
    {
        if (enabled && pressed)
            UpdateFromTouch();
    }

    private void OnDrag(Vector2 delta)
    {
        if (enabled)
            UpdateFromTouch();
    }

    // The value is where the touch meets the slider's plane, along the bar.
    private void UpdateFromTouch()
    {
        if (fullSize.x == 0f)
            return;

        Vector3 point = UICamera.lastHit.point;
        Camera cam = UICamera.currentCamera;
        if (cam != null && UICamera.currentTouch != null)
        {
            Plane plane = new Plane(transform.rotation * Vector3.back, transform.position);
            Ray ray = cam.ScreenPointToRay(UICamera.currentTouch.pos);
            float dist;
            if (plane.Raycast(ray, out dist))
                point = ray.GetPoint(dist);
        }

        Vector3 local = transform.InverseTransformPoint(point);
        float start = foreground != null ? foreground.localPosition.x : 0f;
        Set((local.x - start) / fullSize.x, false);
    }
}
