/*
 * Abstract Unity base for menus, which supply a checkbox and show or hide their GameObject.
 */
using UnityEngine;

public abstract class MenuBase : MonoBehaviour
{
    public abstract UICheckbox GetMenuCheckbox();

    public bool ActiveSelf
    {
        // Reads only this object's own flag, so it can be true under an inactive parent.
        get { return gameObject.activeSelf; }
    }

    public virtual void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }
}
