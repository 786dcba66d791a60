// Stands in for NGUI's UIAtlas: a named set of sprites cut from one texture.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [System.Serializable]
    public class Sprite
    {
        public string name;
        // Full rectangle in the texture (pixels) and the inner part that is not border.
        public Rect outer;
        public Rect inner;
    }

    public List<Sprite> spriteList = new List<Sprite>();

    public Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        foreach (Sprite sprite in spriteList)
            if (sprite.name == name)
                return sprite;
        return null;
    }
}
