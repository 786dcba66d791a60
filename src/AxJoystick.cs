/*
 * Drives a fixed joystick whose thumb is dragged inside the bounds of this widget and reports the
 * thumb's normalized offset from its resting place through SendMessage. The first press, SetAxis
 * or CalculateAndSetThumbPos runs ComputeOriginalValues, which records the rest position, the
 * travel limits and the normalization factors that later moves rely on. OnPress and OnDrag for the
 * owning touch call SetTargetPosition to move and report the thumb, and on release it can snap
 * back on one or both axes. CalculateAndSetThumbPos takes the inverse path, turning a reported
 * value back into a thumb position, and Update makes any driven thumbs trail the main one.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Ax Joystick")]
public class AxJoystick : IgnoreTimeScale
{
	/// <summary>
	/// The values line up as bit flags (Both = XAxis | YAxis), but SetTargetPosition compares them
	/// one at a time.
	/// </summary>
	public enum ResetOnRelease
	{
		None = 0, XAxis = 1, YAxis = 2, Both = 3,
	}

	/// <summary>
	/// A transform that follows the thumb in Update. When Active is false it drifts back to the
	/// thumb's rest position instead.
	/// </summary>
	[Serializable]
	public class DrivenThumb
	{
		public Transform Trans;
		public bool Active = true;
	}

	//------------------------------------------------------------------------------------------------------------------
	// public members
	//------------------------------------------------------------------------------------------------------------------
	public Transform thumb;
	public float thumbPaddingX;
	public float thumbPaddingY;
	/// <summary>
	/// Largest world distance a driven thumb moves per frame.
	/// </summary>
	public float drivenThumbsDelta = 0.02f;
	public DrivenThumb[] drivenThumbs;

	[Space( 4 )]
	public bool xAxis = true;
	public bool yAxis = true;
	public ResetOnRelease resetOnRelease = ResetOnRelease.Both;
	public float exponentialCoef = 1f;
	public string functionName = "OnJoystickChange";
	public GameObject eventReceiver;

	//------------------------------------------------------------------------------------------------------------------
	// private members
	//------------------------------------------------------------------------------------------------------------------
	private int touchID = 9999999;
	private Plane intersPlane;
	private bool isPressed;
	private Vector3 originalThumbPos;
	/// <summary>
	/// World-space range for the thumb centre: this widget's bounds shrunk by the thumb's half-size
	/// plus padding.
	/// </summary>
	private Vector2 minBounds;
	private Vector2 maxBounds;
	private Vector2 factorNormalize;
	private bool hasDrivenThumbs;

	//------------------------------------------------------------------------------------------------------------------
	// properties
	//------------------------------------------------------------------------------------------------------------------
	public bool IsPressed { get { return isPressed; } }

	//------------------------------------------------------------------------------------------------------------------
	// methods
	//------------------------------------------------------------------------------------------------------------------
	public void ResetThumbPos()
	{
		// Before ComputeOriginalValues has run, originalThumbPos holds no rest position, so there
		// is nothing to reset to.
		if( touchID == InitialFlag )
			return;

		SetTargetPosition( ResetOnRelease.Both );
	}

	public void SetAlpha( float alpha )
	{
		// When driven thumbs are present they are the ones faded. Each of them, or the thumb
		// itself, needs a UISprite.
		if( drivenThumbs.Length == 0 )
		{
			thumb.GetComponent<UISprite>().alpha = alpha;
		}
		else
		{
			foreach( DrivenThumb dt in drivenThumbs )
				dt.Trans.GetComponent<UISprite>().alpha = alpha;
		}
	}
	
	public void SetAxis( bool xAxis, bool yAxis )
	{
		// Runs first so that originalThumbPos is valid before a disabled axis is snapped back to
		// it.
		ComputeOriginalValues();

		this.xAxis = xAxis;
		if( xAxis == false )
			Useful.ChangeTransformPos( thumb, Useful.ElemName.X, originalThumbPos.x );

		this.yAxis = yAxis;
		if( yAxis == false )
			Useful.ChangeTransformPos( thumb, Useful.ElemName.Y, originalThumbPos.y );
	}

	const int DummyFlag = 9999998;
	const int InitialFlag = 9999999;
	private void ComputeOriginalValues()
	{
		// Runs once: every later call leaves here, because the flag has changed to DummyFlag or to
		// a touch ID.
		if( touchID != InitialFlag )
			return;
		touchID = DummyFlag;

		originalThumbPos = thumb.position;

		UIRoot root = NGUITools.FindInParents<UIRoot>( thumb.gameObject );
		Vector3[] worldCorners = NGUIMath.CalculateWidgetCorners( thumb.GetComponent<UIWidget>() );
		// Half the thumb's world size plus padding. Padding is in UI units, so it is scaled by
		// UIRoot's localScale.
		Vector2 halfSize = new Vector2( Mathf.Abs( worldCorners[2].x - worldCorners[0].x ) * 0.5f + thumbPaddingX * root.transform.localScale.x,
										Mathf.Abs( worldCorners[2].y - worldCorners[0].y ) * 0.5f + thumbPaddingY * root.transform.localScale.y );

		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds( transform, true );
		minBounds = ( Vector2 ) bounds.min + halfSize;
		maxBounds = ( Vector2 ) bounds.max - halfSize;

		// Uses the farther of the two limits on each axis, so the far side reaches ±1 and the near
		// side less. For example, rest x 0 with limits -1 and 2 gives a factor of 0.5, so full
		// left reports -0.5 and full right reports 1.
		factorNormalize = new Vector2( 1 / Mathf.Max( originalThumbPos.x - minBounds.x, maxBounds.x - originalThumbPos.x ),
									   1 / Mathf.Max( originalThumbPos.y - minBounds.y, maxBounds.y - originalThumbPos.y ) );

		// Cached so Update can skip its loop. Update does nothing until this method has run.
		hasDrivenThumbs = drivenThumbs.Length > 0;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		isPressed = false;
	}

	#region EventSlot
	private void OnPress( bool pressed )
	{
		if( enabled == false || gameObject.activeInHierarchy == false || thumb == null )
			return;

		if( pressed )
		{
			// Only can be pressed once
			if( isPressed == false )
			{
				// compute onetime values
				ComputeOriginalValues();

				touchID = UICamera.currentTouchID;
				isPressed = true;
				// The plane faces back from the joystick through the touch's hit point, so drag
				// rays give world points at the thumb's depth.
				intersPlane = new Plane( transform.rotation * Vector3.back, UICamera.lastHit.point );

				// Send move command right away. The joystick won't be centered if 1 or more of its axes are inverted.
				SetTargetPosition( ResetOnRelease.None );
			}
		}
		else if( isPressed && touchID == UICamera.currentTouchID )
		{
			// on release
			isPressed = false;

			// With None the thumb stays where it was released and nothing is sent.
			if( resetOnRelease != ResetOnRelease.None )
				SetTargetPosition( resetOnRelease );
		}
	}
	#endregion

	#region EventSlot
	private void OnDrag( Vector2 delta )
	{
		if( isPressed == false || touchID != UICamera.currentTouchID )
			return;

		if( enabled == false || gameObject.activeInHierarchy == false || thumb == null )
			return;

		// Prevent the drag from being cancelled
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		// Calculate the target position -- that which 'thumb' should be moving to
		SetTargetPosition( ResetOnRelease.None );
	}
	#endregion

	private void SetTargetPosition( ResetOnRelease reset = ResetOnRelease.None )
	{
		// None means follow the touch. Only enabled axes take the clamped touch point; the others
		// keep the thumb's current value.
		if( reset == ResetOnRelease.None )
		{
			Ray ray = UICamera.currentCamera.ScreenPointToRay( UICamera.currentTouch.pos );
			float dist = 0f;
			if( intersPlane.Raycast( ray, out dist ) )
			{
				Vector3 v1 = thumb.position;
				Vector3 v2 = ray.GetPoint( dist );
				if( xAxis )
					v1.x = Mathf.Clamp( v2.x, minBounds.x, maxBounds.x );
				if( yAxis )
					v1.y = Mathf.Clamp( v2.y, minBounds.y, maxBounds.y );

				thumb.position = v1;
			}
		}
		else if( reset == ResetOnRelease.Both )
		{
			thumb.position = originalThumbPos;
		}
		else if( reset == ResetOnRelease.XAxis )
		{
			Useful.ChangeTransformPos( thumb, Useful.ElemName.X, originalThumbPos.x );
		}
		else
		{
			// This last branch covers YAxis, since None is handled first.
			Useful.ChangeTransformPos( thumb, Useful.ElemName.Y, originalThumbPos.y );
		} // if-else

		if( eventReceiver == null || string.IsNullOrEmpty( functionName ) )
			return;

		// Messages are sent only in play mode.
		if( Application.isPlaying == false )
			return;

		//-- event sending
		Vector2 v = ( Vector2 ) ( thumb.position - originalThumbPos );
		v.x *= factorNormalize.x;
		v.y *= factorNormalize.y;

		// Apply exponential function if specified
		if( exponentialCoef != 1f )
		{
			float signX = Mathf.Sign( v.x );
			float signY = Mathf.Sign( v.y );
			// A coefficient of 2 squares the magnitude and keeps the sign, so -0.5 gives -0.25.
			if( exponentialCoef == 2f )
			{
				v.x *= ( v.x * signX );
				v.y *= ( v.y * signY );
			}
			else
			{
				v.x = Mathf.Pow( Mathf.Abs( v.x ), exponentialCoef ) * signX;
				v.y = Mathf.Pow( Mathf.Abs( v.y ), exponentialCoef ) * signY;
			} // if-2
		} // if

		eventReceiver.SendMessage( functionName, v, SendMessageOptions.DontRequireReceiver );
	} // SetTargetPosition()

	// called when an outer source drives the joystick manually to a certain position
	// ex) by pooled joystick, which needs to drive the man controlled by joystick with ResetOnRelease enabled
	public void CalculateAndSetThumbPos( float valX, float valY, bool sendMessage = false )
	{
		// Needed so the factors and bounds exist even if the joystick was never pressed.
		ComputeOriginalValues();

		// exponential factors restoration
		if( exponentialCoef != 1f )
		{
			float signX = Mathf.Sign( valX );
			float signY = Mathf.Sign( valY );
			if( exponentialCoef == 2f )
			{
				valX = signX * Mathf.Sqrt( valX * signX );
				valY = signY * Mathf.Sqrt( valY * signY );
			}
			else
			{
				valX = Mathf.Pow( signX * valX, 1f / exponentialCoef ) * signX;
				valY = Mathf.Pow( signY * valY, 1f / exponentialCoef ) * signY;
			} // if-2
		} // if

		// Turns the normalized value back into a world offset. With a factor of 0.5, 0.5 becomes
		// 1.
		valX = valX / factorNormalize.x;
		valY = valY / factorNormalize.y;

		float x = valX + originalThumbPos.x;
		float y = valY + originalThumbPos.y;

		// A disabled axis keeps the thumb's current coordinate, while enabled axes are clamped to
		// the travel limits.
		if( xAxis == false )
		{
			x = thumb.position.x;
		}
		else
		{
			x = Mathf.Clamp( x, minBounds.x, maxBounds.x );
		} // if-else

		if( yAxis == false )
		{
			y = thumb.position.y;
		}
		else
		{
			y = Mathf.Clamp( y, minBounds.y, maxBounds.y );
		} // if-else

		Useful.ChangeTransformPos( thumb, Useful.ElemName.XY, x, y );

		if( sendMessage && eventReceiver != null )
		{
			// The reported value is recomputed from the clamped position, so it can be smaller
			// than the input when clamping applied.
			Vector2 v = ( Vector2 ) ( thumb.position - originalThumbPos );
			v.x *= factorNormalize.x;
			v.y *= factorNormalize.y;
			if( exponentialCoef != 1f )
			{
				v.x = Mathf.Pow( Mathf.Abs( v.x ), exponentialCoef ) * Mathf.Sign( v.x );
				v.y = Mathf.Pow( Mathf.Abs( v.y ), exponentialCoef ) * Mathf.Sign( v.y );
			}
			eventReceiver.SendMessage( functionName, v, SendMessageOptions.DontRequireReceiver );
		}
	}

	//------------------------------------------------------------------------------------------------------------------	
	// Framework methods
	//------------------------------------------------------------------------------------------------------------------	
	private void Update()
	{
		if( hasDrivenThumbs == false )
			return;

		for(int i = 0; i < drivenThumbs.Length; ++i )
		{
			DrivenThumb dt = drivenThumbs[i];
			// MoveTowards caps each step at drivenThumbsDelta world units per frame, so driven
			// thumbs lag behind fast moves.
			Vector3 v = dt.Active ? thumb.position : originalThumbPos;
			v = Vector3.MoveTowards( dt.Trans.position, v, drivenThumbsDelta );

			// Only enabled axes are written. When x is disabled, only y is written.
			if( xAxis )
			{
				if( yAxis )
				{
					Useful.ChangeTransformPos( dt.Trans, Useful.ElemName.XY, v.x, v.y );
				}
				else
				{
					Useful.ChangeTransformPos( dt.Trans, Useful.ElemName.X, v.x );
				}
			}
			else
			{
				Useful.ChangeTransformPos( dt.Trans, Useful.ElemName.Y, v.y );
			} // if-else
		} // for
	}
} // end of class
