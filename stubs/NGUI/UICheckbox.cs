// Stands in for NGUI's UICheckbox: a toggle, or one of a radio group, that reports its state to a receiver.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    /// <summary>
    /// The checkbox whose message is being sent, while it is sent.
    /// </summary>
    public static UICheckbox current;

    public bool startsChecked;
    // Checkboxes under the same root form a radio group: checking one unchecks the others.
    public Transform radioButtonRoot;
    // Lets a tap uncheck the checked box of a radio group, leaving none checked.
    public bool optionCanBeNone;
    // Receiver of functionName; when none, the message goes to this object.
    public GameObject eventReceiver;
    public string functionName;
    // Set when the next change comes from the player (a tap); cleared by the next change or no-change.
    public bool isClicked;

    private bool mChecked;
    private bool mStarted;

    /// <summary>
    /// Changing it reports the new state to the receiver as an int: 2 / -2 for a change by the player
    /// (isClicked), 1 / 0 for a change by code, -1 for a box unchecked because another of its
    /// radio group was checked. Before the box has started, it only sets the starting state.
    /// </summary>
    public bool isChecked
    {
        get { return mChecked; }
        set
        {
            if (!mStarted)
            {
                startsChecked = value;
                mChecked = value;
            }
            else
            {
                Set(value);
            }
        }
    }

    private void Start()
    {
        ForceAwakeAndStart();
    }

    /// <summary>
    /// Takes the starting state now (silently), so later changes are reported even if the object
    /// has not run Start yet.
    /// </summary>
    public void ForceAwakeAndStart()
    {
        if (mStarted)
            return;
        mStarted = true;
        mChecked = startsChecked;
    }

    private void OnClick()
    {
        if (!enabled)
            return;
        ForceAwakeAndStart();
        if (mChecked && radioButtonRoot != null && !optionCanBeNone)
            return;
        isClicked = true;
        Set(!mChecked);
    }

    private void Set(bool state)
    {
        if (mChecked == state)
        {
            isClicked = false;
            return;
        }
        mChecked = state;

        if (state && radioButtonRoot != null)
        {
            foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
            {
                if (other == this || !other.mChecked)
                    continue;
                other.mChecked = false;
                if (other.mStarted)
                    other.Notify(-1);
                else
                    other.startsChecked = false;
            }
        }

        int value = isClicked ? (state ? 2 : -2) : (state ? 1 : 0);
        isClicked = false;
        Notify(value);
    }

    private void Notify(int value)
    {
        if (string.IsNullOrEmpty(functionName))
            return;
        GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
        UICheckbox previous = current;
        current = this;
        receiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
        current = previous;
    }
}
