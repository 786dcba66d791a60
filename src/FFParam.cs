using System;
using UnityEngine;

[Serializable]
public class FFParam
{
    public FFParamType PType;
    public string PValue = string.Empty;

    public bool HasValue
    {
        get { return !string.IsNullOrEmpty(PValue); }
    }

    /// <summary>Stores a location in the mission format read back by Mission.MsObj.ParseLocation.</summary>
    public void StoreLocation(Vector3 pos, Vector3 euler)
    {
        Mission.MsObj.EncodeLocation(out PValue, pos, euler);
    }

    public void StoreLocation(FFParamType locType, Vector3 pos, Vector3 euler)
    {
        PType = locType;
        StoreLocation(pos, euler);
    }

    /// <summary>Stores hue, saturation, brightness and gloss (0..1 each) as four numbers.</summary>
    public void StoreColor(Vector4 colorHSBG)
    {
        PValue = string.Format(Useful.CInfo, "{0:F4} {1:F4} {2:F4} {3:F4}", colorHSBG.x, colorHSBG.y, colorHSBG.z, colorHSBG.w);
    }
}
