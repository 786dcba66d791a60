/*
 * Lays out one mission plan step under a parent at yPos, sizes its frame to the label's rendered
 * height plus 20, fits the collider and returns that height.
 */
using UnityEngine;

public class ItemPlanStep : MonoBehaviour
{
	private const float AddedHeight = 20;

	private const float ZOffset = -1;
	private const float ColliderBorder = 10;

	public Transform	Frame;
	public UILabel		Label;
	public BoxCollider	Box;

	public float Init(Transform parent, Mission.PlanSteps step, float yPos)
	{
		Label.text = step.Text;

		transform.parent = parent;
		transform.localPosition = new Vector3(0, yPos, ZOffset);
		transform.localEulerAngles = Vector3.zero;
		transform.localScale = Vector3.one;

		var heightFrame = Label.relativeSize.y * Label.transform.localScale.y +  AddedHeight;
		Useful.ChangeTransformLocalScale(Frame, Useful.ElemName.Y, heightFrame);
		// Centered half the height down, the collider spans downward from the origin, 10 units
		// taller than the frame.
		Box.center = Useful.ChangeVector3(Box.center, Useful.ElemName.Y, -heightFrame * 0.5f);
		Box.size = Useful.ChangeVector3(Box.size, Useful.ElemName.Y, heightFrame + ColliderBorder);

		return heightFrame;
	}
}
