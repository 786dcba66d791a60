// Stands in for NGUI's UIButtonMessage: on a tap event it calls a named method on a target object.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger
    {
        Unknown,
        OnClick,
        // Sends on press and again on release, so a held button can tell both apart.
        OnPress,
        OnRelease,
    }

    /// <summary>
    /// Remembers, per button object, which operation sent its last message.
    /// </summary>
    public static class LatestRecordedOperation
    {
        private static readonly Dictionary<GameObject, Trigger> operations = new Dictionary<GameObject, Trigger>();

        internal static void Record(GameObject button, Trigger operation)
        {
            operations[button] = operation;
        }

        /// <summary>
        /// The operation behind the button's latest message: OnClick, OnPress or OnRelease; Unknown
        /// when the button has sent none.
        /// </summary>
        public static Trigger GetLastOperation(GameObject button)
        {
            Trigger op;
            if (button != null && operations.TryGetValue(button, out op))
                return op;
            return Trigger.Unknown;
        }
    }

    // The receiver; when none, the message goes to this object.
    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    private void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick)
            Send(Trigger.OnClick);
    }

    private void OnPress(bool isPressed)
    {
        if (!enabled)
            return;
        if (isPressed && trigger == Trigger.OnPress)
            Send(Trigger.OnPress);
        else if (!isPressed && (trigger == Trigger.OnPress || trigger == Trigger.OnRelease))
            Send(Trigger.OnRelease);
    }

    // The receiving method gets this button's object as its argument.
    private void Send(Trigger operation)
    {
        if (string.IsNullOrEmpty(functionName))
            return;
        GameObject receiver = target != null ? target : gameObject;
        LatestRecordedOperation.Record(gameObject, operation);
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
