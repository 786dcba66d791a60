// Stands in for NGUI's UIDragPanelContents: passes drags on the object to its draggable panel.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    private void Start()
    {
        if (draggablePanel == null)
            draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }

    private void OnPress(bool pressed)
    {
        if (enabled && draggablePanel != null && !pressed)
            draggablePanel.Release();
    }

    private void OnDrag(Vector2 delta)
    {
        if (enabled && draggablePanel != null)
            draggablePanel.Drag(delta);
    }
}
