// Stands in for NGUI's UIButtonTween: plays the tweens of a target object when the button is tapped.
using AnimationOrTween;
using UnityEngine;

public class UIButtonTween : MonoBehaviour
{
    // The object whose tweens play; when none, this object's.
    public GameObject tweenTarget;
    public Trigger trigger = Trigger.OnClick;
    public Direction playDirection = Direction.Forward;
    public bool includeChildren;

    private void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick)
            Play(true);
    }

    private void OnPress(bool isPressed)
    {
        if (!enabled)
            return;
        if (trigger == Trigger.OnPress)
            Play(isPressed);
        else if ((trigger == Trigger.OnPressTrue && isPressed) || (trigger == Trigger.OnPressFalse && !isPressed))
            Play(true);
    }

    /// <summary>
    /// Plays in playDirection, or the opposite way when forward is false; Toggle turns each tween round.
    /// </summary>
    public void Play(bool forward)
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
        int dir = forward ? (int)playDirection : -(int)playDirection;
        foreach (UITweener tw in tweens)
        {
            if (dir == (int)Direction.Toggle)
                tw.Toggle();
            else
                tw.Play(dir == (int)Direction.Forward);
        }
    }
}
