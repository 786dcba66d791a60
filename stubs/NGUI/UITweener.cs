// Stands in for NGUI's UITweener: plays a value from 'from' to 'to' over 'duration', forward or back.
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public Style style = Style.Once;
    public float duration = 1f;
    // When set, the tween runs on real time and keeps going while the game is slowed or paused.
    public bool ignoreTimeScale = true;
    // Told through callWhenFinished (with this tweener as argument) when a Once tween reaches its end.
    public GameObject eventReceiver;
    public string callWhenFinished;

    private float mFactor;
    private float mSign = 1f;

    /// <summary>
    /// Progress from 0 (at 'from') to 1 (at 'to').
    /// </summary>
    public float tweenFactor { get { return mFactor; } }

    /// <summary>
    /// The way the tween plays (or last played).
    /// </summary>
    public Direction direction { get { return mSign < 0f ? Direction.Reverse : Direction.Forward; } }

    protected virtual void Update()
    {
        float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
        float step = duration > 0f ? delta / duration : 1f;
        mFactor += step * mSign;

        if (style == Style.Loop)
        {
            if (mFactor > 1f || mFactor < 0f)
                mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            // Bounce off either end and play back the other way.
            if (mFactor > 1f)
            {
                mFactor = 2f - mFactor;
                mSign = -mSign;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mSign = -mSign;
            }
        }

        if (style == Style.Once && (mSign > 0f ? mFactor >= 1f : mFactor <= 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;

            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    /// <summary>
    /// Applies the tweened value at the given factor (0 = from, 1 = to).
    /// </summary>
    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>
    /// Plays towards 'to' (forward) or towards 'from' from where the tween is now.
    /// </summary>
    public void Play(bool forward)
    {
        mSign = forward ? 1f : -1f;
        enabled = true;
    }

    /// <summary>
    /// At either end the tween plays towards the other end; midway it turns back.
    /// </summary>
    public void Toggle()
    {
        if (mFactor >= 1f)
            mSign = -1f;
        else if (mFactor <= 0f)
            mSign = 1f;
        else
            mSign = -mSign;
        enabled = true;
    }

    /// <summary>
    /// Stops the tween and jumps to the given factor; the direction becomes the one that ends there.
    /// </summary>
    public void Reset(float factor)
    {
        mFactor = Mathf.Clamp01(factor);
        mSign = mFactor >= 0.5f ? 1f : -1f;
        Sample(mFactor, false);
        enabled = false;
    }
}
