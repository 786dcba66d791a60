/*
 * Turns NGUI press, drag, click and double-click events on this object into DragData messages for
 * Receiver. It tracks one primary touch and, while a second finger is down, a pinch. Distances are
 * divided by screen height, so drags come out as fractions of it. Pinch centres and clicks are
 * mapped to -aspect..aspect horizontally and -1..1 vertically. OnPress sets up the screen factors
 * and touch roles that OnDrag and OnClick later read, and it ends or hands over the pinch when
 * either finger lifts.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Ax Simple Drag")]
public class AxSimpleDrag : IgnoreTimeScale
{
	public enum DragFlag
	{
		/// <summary>
		/// Ended is sent on release, EndedBrief on click, EndedReset on double click, Normal while
		/// dragging, Pinch while two fingers move and Began when the first finger presses.
		/// </summary>
		Ended = 0, EndedBrief, EndedReset, Normal, Pinch, Began,
	}

	/// <summary>
	/// Fields mean different things per flag. Normal carries the offset from origin and the
	/// per-event delta. Pinch carries the centre in OffsetX/OffsetY and the previous and current
	/// finger distance in DeltaX/DeltaY. EndedBrief carries the click point.
	/// </summary>
	public struct DragData
	{
		public float OffsetX;
		public float OffsetY;
		public float DeltaX;
		public float DeltaY;
		public DragFlag Flag;

		public DragData( float offX, float offY, float dx, float dy, DragFlag flag )
		{
			OffsetX = offX;
			OffsetY = offY;
			DeltaX = dx;
			DeltaY = dy;
			Flag = flag;
		}

		public DragData( DragFlag flag ) : this( 0, 0, 0, 0, flag ) { }
	}

	//------------------------------------------------------------------------------------------------------------------
	// public members
	//------------------------------------------------------------------------------------------------------------------
	public Useful.EventReceivers Receiver;
	public float QuickTouchTime = 0.5f;

	//------------------------------------------------------------------------------------------------------------------
	// private members
	//------------------------------------------------------------------------------------------------------------------
	private int touchID;
	private int pinchID;
	private bool isPressed;
	/// <summary>
	/// Zero when not pinching. While pinching it counts drag events between 1 and 2, so the pinch
	/// is measured on every second drag.
	/// </summary>
	private int isPinchedFlag;

	private Vector2 origin;
	private float screenWidthInv;
	private float screenHeightInv;
	private float screenAspect;
	private float crtPinchDist;

	//------------------------------------------------------------------------------------------------------------------
	// properties
	//------------------------------------------------------------------------------------------------------------------
	private bool IsPinched { get { return isPinchedFlag > 0; } set { isPinchedFlag = value ? 1 : 0; } }

	protected override void OnEnable()
	{
		base.OnEnable();
		isPressed = false;
		IsPinched = false;
	}

	private void OnPress( bool pressed )
	{
		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		int curTouchID = UICamera.currentTouchID;

		if( pressed )
		{
			if( isPressed == false )
			{
				touchID = curTouchID;
				isPressed = true;

				// Cached at press and used by all later events of the gesture.
				screenWidthInv = 1f / Screen.width;
				screenHeightInv = 1f / Screen.height;
				screenAspect = Screen.width * screenHeightInv;

				origin = UICamera.currentTouch.pos;
				Receiver.SendMessage( new DragData( DragFlag.Began ) );
			}
			else if( IsPinched == false )
			{
				// A second finger while pressed starts a pinch. A third is ignored because
				// IsPinched is already true.
				UICamera.MouseOrTouch touch1 = UICamera.GetTouch( touchID, false );
				if( touch1 == null )
					return;

				pinchID = curTouchID;
				IsPinched = true;
				// dragZeroDelta is set on both touches for the length of the pinch.
				touch1.dragZeroDelta = true;

				Vector2 v1 = touch1.pos;
				Vector2 v2;

				UICamera.MouseOrTouch touch2 = UICamera.currentTouch;
				touch2.dragZeroDelta = true;
				v2 = touch2.pos;
				// Starting distance in screen heights, used as the base for the first Pinch
				// message.
				crtPinchDist = ( v2 - v1 ).magnitude * screenHeightInv;
			} // if-else-2
		}
		else
		{
			if( IsPinched )
			{
				// If the primary finger lifted, the pinch finger becomes primary. Either way, the
				// remaining finger's origin is reset so the next Normal offset starts from zero,
				// and no Ended is sent.
				if( touchID == curTouchID )
				{
					touchID = pinchID;
					IsPinched = false;
				}
				else if( pinchID == curTouchID )
				{
					IsPinched = false;
				}

				if( IsPinched == false )
				{
					UICamera.MouseOrTouch finger = UICamera.GetTouch( touchID, false );
					if( finger != null )
					{
						finger.dragZeroDelta = false;
						origin = finger.pos;
					}
				}
			}
			else
			{
				// Ended is sent only when the primary finger lifts while not pinching.
				if( isPressed && touchID == curTouchID )
				{
					isPressed = false;
					Receiver.SendMessage( new DragData( DragFlag.Ended ) );
				}
			} // if-else
		} // if-else
	}

	private void OnDrag( Vector2 delta )
	{
		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		int curTouchID = UICamera.currentTouchID;

		if( IsPinched )
		{
			if( touchID == curTouchID || pinchID == curTouchID )
			{
				// Prevent the drag from being cancelled
				UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

				// Each finger fires its own OnDrag, so the pinch is measured on every other event:
				// the flag goes from 1 to 2, then the next event measures and drops it back to 1.
				if( isPinchedFlag > 1 )
				{
					UICamera.MouseOrTouch touch1 = UICamera.GetTouch( touchID, false );
					UICamera.MouseOrTouch touch2 = UICamera.GetTouch( pinchID, false );
					if( touch1 != null && touch2 != null )
					{
						float baseDist = crtPinchDist;
						crtPinchDist = ( touch1.pos - touch2.pos ).magnitude * screenHeightInv;

						if( crtPinchDist != baseDist )
						{
							// center of two touches
							Vector2 center = 0.5f * ( touch1.pos + touch2.pos );
							// The centre is mapped so the screen middle is (0, 0). On 1920x1080, a
							// centre at (1440, 540) gives x = (1.5 - 1) * 1.78 ≈ 0.89 and y = 0.
							Receiver.SendMessage( new DragData( ( 2f * center.x * screenWidthInv - 1f ) * screenAspect,
																2f * center.y * screenHeightInv - 1f,
																baseDist,
																crtPinchDist,
																DragFlag.Pinch ) );
						}
					} // if-2

					isPinchedFlag = 1;
				}
				else
				{
					++isPinchedFlag;
				} // if-else
			} // if-2
		} // if-3 - IsPinched
		else
		{
			if( isPressed && touchID == curTouchID )
			{
				// Prevent the drag from being cancelled
				UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

				// Delta and offset are both in screen heights, so 108 pixels on a 1080-high screen
				// is 0.1.
				delta *= screenHeightInv;
				Vector2 dragAmount = ( UICamera.currentTouch.pos - origin ) * screenHeightInv;

				Receiver.SendMessage( new DragData( dragAmount.x, dragAmount.y, delta.x, delta.y, DragFlag.Normal ) );
			} // if-2
		} // if-4 - Normal drag
	}

	private void OnClick()
	{
		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		// Only clicks by the primary touch count. Double clicks below are not filtered by touch.
		if( touchID != UICamera.currentTouchID )
			return;

		Vector3 pos = UICamera.currentTouch.pos;
		Receiver.SendMessage( new DragData( ( 2f * pos.x * screenWidthInv - 1f ) * screenAspect, 2f * pos.y * screenHeightInv - 1f, 0, 0, DragFlag.EndedBrief ) );
	}

	private void OnDoubleClick()
	{
		if( enabled == false || gameObject.activeInHierarchy == false )
			return;

		Receiver.SendMessage( new DragData( DragFlag.EndedReset ) );
	}
} // end of class
