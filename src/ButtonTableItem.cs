/*
 * Fills in and positions a table cell button. Init sets its text, message target and attached
 * object, and resets its transform under the parent. It also links dragging to the nearest
 * UIDraggablePanel above. SetLocalPosition lays items out row by row in a grid.
 */
using UnityEngine;

public class ButtonTableItem : MonoBehaviour
{
	public UILabel Label;
	public UISprite Image;
	public UIButtonMessage BttnMessage;

	[Space(5)]
	public UIButtonTween BttnTween;
	public Transform Expandable;

	[Space(5)]
	public UIDragPanelContents Drag;

	[HideInInspector]
	public MonoBehaviour Attachement;

	/// <summary>
	/// Null name, target or function name leaves the existing value unchanged.
	/// </summary>
	public void Init(string name, MonoBehaviour attachement, Transform parent, GameObject targetMessage = null, string funcName = null)
	{
		if(name != null)
			Label.text = name;

		if(targetMessage != null)
			BttnMessage.target = targetMessage;

		if(funcName != null)
			BttnMessage.functionName = funcName;

		Attachement = attachement;

		transform.parent = parent;
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;

		Drag.draggablePanel = parent.GetComponentInParent<UIDraggablePanel>();
	}

	/// <summary>
	/// The caller keeps pos and idxInRow across calls. Example: numPerRow 3, size.x 100, start x 0
	/// places items at 0, 100 and 200. It then returns x to 0 and moves y down by size.y.
	/// </summary>
	public void SetLocalPosition(ref Vector2 pos, Vector2 size, ref int idxInRow, int numPerRow)
	{
		transform.localPosition = new Vector3(pos.x, pos.y);

		++idxInRow;
		if(idxInRow < numPerRow)
			pos.x += size.x;
		else
		{
			idxInRow = 0;
			pos.x -= size.x * (numPerRow - 1);
			pos.y -= size.y;
		}
	}

	public void SetImage(string spriteName, bool pixelPerfect = true)
	{
		Image.spriteName = spriteName;
		Image.MakePixelPerfect();
	}
}
