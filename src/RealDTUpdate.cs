using UnityEngine;

public class RealDTUpdate : MonoBehaviour
{
    float lastRealTime;

    /// <summary>
    /// Real seconds between the last two frames.
    /// </summary>
    public float RealDT { get; private set; }

    void Awake()
    {
        lastRealTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        float now = Time.realtimeSinceStartup;
        RealDT = now - lastRealTime;
        lastRealTime = now;
    }
}
