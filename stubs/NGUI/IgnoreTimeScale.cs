// Stands in for NGUI's IgnoreTimeScale: a behaviour that measures its own real (unscaled) frame time.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
    private float mLastRealTime;
    private float mRealTimeDelta;

    protected virtual void OnEnable()
    {
        mLastRealTime = Time.realtimeSinceStartup;
        mRealTimeDelta = 0f;
    }

    /// <summary>
    /// Measures the real time since the previous call (at most one second, so a stall does not jump).
    /// </summary>
    protected float UpdateRealTimeDelta()
    {
        float now = Time.realtimeSinceStartup;
        mRealTimeDelta = Mathf.Clamp(now - mLastRealTime, 0f, 1f);
        mLastRealTime = now;
        return mRealTimeDelta;
    }
}
