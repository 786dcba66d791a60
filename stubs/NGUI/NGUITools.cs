// Stands in for NGUI's NGUITools: helpers the game calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// The first component of type T on the object or on one of its parents; null when none has one.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
                return comp;
        }
        return null;
    }
}
