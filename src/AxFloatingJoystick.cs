/*
 * Implements an on-screen joystick that appears where the finger lands. A press fixes the centre.
 * Each drag of that same touch projects the touch onto a plane through the press point, clamps it
 * to a rectangle of maxDisplacement around it and reports the offset. Release snaps the thumb back
 * and reports zero. OnPress and OnDrag feed SetTargetPosition, which sends the normalized,
 * optionally curved vector to eventReceiver and places the thumb and the arrow between the centre
 * and the thumb. ComputeParameters converts the limits to world units on the first press, and
 * pressPos and intersPlane must be set before SetTargetPosition runs.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Ax Floating Joystick")]
public class AxFloatingJoystick : IgnoreTimeScale
{
	//----------------------------------------------
	// public members
	//----------------------------------------------
	public float exponentialCoef = 1;
	public string functionName = "OnJoystickChange";
	public float thumbRadius = 40;
	public Vector2 maxDisplacement;
	public float arrowMinLength = 10;

	[Space( 5 )]
	public GameObject eventReceiver;

	[Space( 5 )]
	public Transform thumbSprite;

	public Transform arrowSprite;

	//----------------------------------------------
	// private members
	//----------------------------------------------
	private int touchID = 9999999;
	private Vector3 pressPos;
	private Plane intersPlane;
	private bool isPressed;
	private float maxDx, maxDy;
	private Vector2 factorNormalize;
	private float arrowScaleFactor;

	private const int InitialFlag = 9999999;

	//----------------------------------------------
	// methods
	//----------------------------------------------
	private void ComputeParameters()
	{
		// Converts the local displacement limits to world units through the parent's transform.
		// For example, maxDisplacement (100, 80) under a parent scaled 0.01 gives maxDx 1, maxDy
		// 0.8, and an arrowScaleFactor of 100 to turn world lengths back into local ones.
		Vector3 v = new Vector3( maxDisplacement.x, maxDisplacement.y );
		v = transform.parent.TransformVector( v );
		maxDx = v.x;
		maxDy = v.y;
		arrowScaleFactor = maxDisplacement.y / v.y;

		// Reciprocals let SetTargetPosition map the clamped offset to -1..1 on each axis with a
		// multiply.
		factorNormalize = new Vector2( 1 / maxDx, 1 / maxDy );
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		isPressed = false;
	}

	public void ShowHideSprites( bool show )
	{
		thumbSprite.gameObject.SetActive( show );

		// The arrow's parent is placed at the press point and hidden. SetTargetPosition shows it
		// only once the drag is long enough.
		Transform arrow = arrowSprite.parent;
		arrow.gameObject.SetActive( false );
		if( show )
			Useful.ChangeTransformPos( arrow, Useful.ElemName.XY, pressPos.x, pressPos.y );
	}

	#region EventSlot
	private void OnPress( bool pressed )
	{
		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		if( pressed )
		{
			// Only can be pressed once
			if( isPressed == false )
			{
				// compute parameters if appropriate
				if( touchID == InitialFlag )
					ComputeParameters();

				touchID = UICamera.currentTouchID;
				isPressed = true;
				pressPos = UICamera.lastHit.point;
				// The plane faces back from the joystick through the hit point. Drag rays are
				// intersected with it, so touches map to world points at the press depth.
				intersPlane = new Plane( transform.rotation * Vector3.back, pressPos );
				ShowHideSprites( true );

				// Send move command right away. The joystick won't be centered if 1 or more of its axes are inverted.
				SetTargetPosition( false );
			}
		}
		else if( isPressed && touchID == UICamera.currentTouchID )
		{
			// on release
			isPressed = false;
			ShowHideSprites( false );
			// With reset true the target is pressPos, so receivers get (0, 0) and the thumb
			// returns to the centre.
			SetTargetPosition( true );
		}
	}
	#endregion

	#region EventSlot
	private void OnDrag( Vector2 delta )
	{
		// Drags of any other touch are ignored, so a second finger cannot move this joystick.
		if( isPressed == false || touchID != UICamera.currentTouchID )
			return;

		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		// Prevent the drag from being cancelled
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		// Calculate the target position -- that which 'thumb' should be moving to
		SetTargetPosition( false );
	}
	#endregion

	private void SetTargetPosition( bool reset = false )
	{
		Vector3 target = pressPos;

		if( reset == false )
		{
			// Plane's normal works flawlessly if the pressPos is not absurd. (meaningful values are assigned to pressPos)
			Ray ray = UICamera.currentCamera.ScreenPointToRay( UICamera.currentTouch.pos );
			float dist = 0f;

			if( intersPlane.Raycast( ray, out dist ) )
			{
				target = ray.GetPoint( dist );
				target.x = Mathf.Clamp( target.x, pressPos.x - maxDx, pressPos.x + maxDx );
				target.y = Mathf.Clamp( target.y, pressPos.y - maxDy, pressPos.y + maxDy );
			} // if-2
		} // if		

		// event sending
		if( eventReceiver != null && string.IsNullOrEmpty( functionName ) == false )
		{
			// Offset from the centre, scaled to -1..1. For example, an x offset of 0.5 with maxDx
			// 1 gives 0.5.
			Vector2 v = ( Vector2 ) ( target - pressPos );
			v.x *= factorNormalize.x;
			v.y *= factorNormalize.y;

			// Apply exponential function if specified
			if( exponentialCoef != 1f )
			{
				float signX = Mathf.Sign( v.x );
				float signY = Mathf.Sign( v.y );
				// A coefficient of 2 uses v*|v| instead of Pow. Both keep the sign, so 0.5 gives
				// 0.25 and -0.5 gives -0.25. Other coefficients go through Pow, so with 3, 0.5
				// becomes 0.125.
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
		} // if

		// thumb(display)
		Vector3 delta = target - pressPos;
		// Arrow length in local units, shortened by the thumb radius so the arrow starts at the
		// thumb's edge. With the example scale, a world offset of 0.6 gives 60 - 40 = 20, which
		// meets the default minimum of 10 and shows the arrow. The reset case gives -thumbRadius.
		float arrowLength = delta.magnitude * arrowScaleFactor - thumbRadius;
		Transform arrowParent = arrowSprite.parent;

		if( arrowLength >= arrowMinLength )
		{
			arrowParent.gameObject.SetActive( true );
			// Vector3.Angle is unsigned (0..180), so it is negated below the centre to get a full
			// -180..180 rotation about Z.
			float rotAngle = Vector3.Angle( Vector3.right, delta );
			if( delta.y < 0f )
				rotAngle = -rotAngle;

			Useful.ChangeTransformLocalEulers( arrowSprite, Useful.ElemName.Z, rotAngle );
			Useful.ChangeTransformLocalScale( arrowSprite, Useful.ElemName.X, arrowLength );
		}
		else
		{
			arrowParent.gameObject.SetActive( false );
		} // if-else

		Useful.ChangeTransformPos( thumbSprite, Useful.ElemName.XY, target.x, target.y );
	} // SetTargetPosition()
} // end of class
