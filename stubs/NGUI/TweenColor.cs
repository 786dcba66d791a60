// Stands in for NGUI's TweenColor: tweens the colour of the widget on the same object.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private UIWidget mWidget;
    private Color mColor = Color.white;

    /// <summary>
    /// The current colour: the widget's, or the tween's own when the object has no widget.
    /// </summary>
    public Color color
    {
        get
        {
            if (mWidget == null)
                mWidget = GetComponent<UIWidget>();
            return mWidget != null ? mWidget.color : mColor;
        }
        set
        {
            if (mWidget == null)
                mWidget = GetComponent<UIWidget>();
            if (mWidget != null)
                mWidget.color = value;
            mColor = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        color = Color.Lerp(from, to, factor);
    }
}
