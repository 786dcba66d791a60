/*
 * Moves menu items outward to fill screens wider than 4:3. For example, with activeHeight 720 and
 * aspect 16:9, half the width is 640 and half the 4:3 base is 480. The left items therefore move
 * by -160 and the right items by +160. Bottom items rise by 12 only when the aspect exceeds 2.1.
 */
using UnityEngine;

public class PanelMenus : MenuBase
{
	public UIRoot Root;
	
	[Space(5)]
	public Transform[] ItemsLeftAnchor;	
	public Transform[] ItemsRightAnchor;
	[Space(5)]
	public Transform[] ItemsBottomAnchor;
	
	public void OneTimeInit()
	{
		float baseWidth = this.Root.activeHeight * (4.0f / 3.0f);	
		float aspect    = Useful.UseScreenAspect;
		float halfWidth = this.Root.activeHeight * aspect * 0.5f;

		float toMove = halfWidth - (baseWidth * 0.5f);
		
		foreach (Transform item in ItemsLeftAnchor)
			Useful.ChangeTransformLocalPos(item, Useful.ElemName.X,
								           item.localPosition.x - toMove);
			
		foreach (Transform item in ItemsRightAnchor)
			Useful.ChangeTransformLocalPos(item, Useful.ElemName.X,
								           item.localPosition.x + toMove);
		
		
		if (aspect > 2.1f) // i.e. 18:9, like new phones are: 400 dpi; 1080 x 2160 pixels.
		{
			foreach (Transform item in ItemsBottomAnchor)
				Useful.ChangeTransformLocalPos(item, Useful.ElemName.Y,
							          item.localPosition.y + 12.0f);
		}
			
	}
	
	public override UICheckbox GetMenuCheckbox() { return null; }
}
