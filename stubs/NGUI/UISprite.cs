// Stands in for NGUI's UISprite: a widget that shows one sprite of an atlas, optionally partly filled.
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    private float mFillAmount = 1f;

    /// <summary>
    /// Shown part of the sprite, 0 to 1.
    /// </summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// The atlas entry named by spriteName, or null when there is none.
    /// </summary>
    public UIAtlas.Sprite GetAtlasSprite()
    {
        return atlas != null ? atlas.GetSprite(spriteName) : null;
    }

    /// <summary>
    /// Sizes the widget to the sprite's pixel size, then snaps it to whole pixels.
    /// </summary>
    public override void MakePixelPerfect()
    {
        UIAtlas.Sprite sprite = GetAtlasSprite();
        if (sprite != null)
        {
            Vector3 scale = transform.localScale;
            transform.localScale = new Vector3(Mathf.Abs(sprite.outer.width), Mathf.Abs(sprite.outer.height), scale.z);
        }
        base.MakePixelPerfect();
    }
}
