using UnityEngine;

namespace AnimationOrTween
{
	// Trigger condition -- when it will actually start playing an action
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}

	// Whether the animations will modify the "enabled" state of objects
	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
	}
	
	// Whether the objects will modify the "enabled" state of objects when an animation finishes
	public enum DisableCondition
	{
		DoNotDisable = 0,
		/// <summary>
		/// Signs match Direction: -1 pairs with Reverse and 1 with Forward.
		/// </summary>
		DisableAfterReverse = -1,
		DisableAfterForward = 1,
	}
	
	// Whether the animations will be stopped before playing, or if it's better to continue playing them
	public enum Direction
	{
		/// <summary>
		/// Toggle is 0 and the two play directions have opposite signs, the same as
		/// DisableCondition.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
