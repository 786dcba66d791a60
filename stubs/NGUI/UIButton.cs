// Stands in for NGUI's UIButton: a button that can be switched off; a switched-off button cannot be tapped.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    private bool mEnabled = true;

    /// <summary>
    /// Whether the button takes taps. It switches the object's collider, so touches pass through a
    /// disabled button.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            return col != null ? col.enabled : mEnabled;
        }
        set
        {
            mEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null)
                col.enabled = value;
        }
    }
}
