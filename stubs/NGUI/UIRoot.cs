// Stands in for NGUI's UIRoot: the top of a UI; it scales the pixel-sized widgets so the active height spans two units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    // Automatic: the UI is as high as the screen, within the limits; otherwise manualHeight.
    public bool automatic = true;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    public int activeHeight
    {
        get
        {
            if (!automatic)
                return manualHeight;
            return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
        }
    }

    private void Update()
    {
        // The UI camera sees two units of height, so the whole active height fits.
        float size = 2f / Mathf.Max(1, activeHeight);
        transform.localScale = new Vector3(size, size, size);
    }
}
