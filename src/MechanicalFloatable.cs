/*
 * Extends Floatable with interior doors that flood the hull, and hides or shows the waterline mask
 * depending on whether the follow camera is inside AreaInside.
 */
using UnityEngine;
using System;




public class MechanicalFloatable : Floatable
{
    [Space(5f)]  public FloodDoor[] FloodDoors;
	public Useful.Area AreaInside;
	protected Interior interior;
	protected float timerChecks = 0f;
	protected float timerWaterline = 0f;
	protected float TimeCheck = 1.5f;
	protected float TimeWaterline = 0.2f;




	[Serializable]
	public struct FloodDoor
	{
		public int IdxDoor;
		public float SinkRate;
	}




	protected override void Awake()
	{
		base.Awake();
		interior = this.GetComponent<Interior>();
	}




	protected override void RefreshWaterlineMask(float dt)
	{
		// The camera is checked only once every TimeWaterline seconds, not every frame.
		if (timerWaterline <= 0f)
		{
			Vector3 camPnt = Useful.UseFollowCams.transform.position;
			WaterlineMask.gameObject.SetActive(AreaInside.CheckInside(camPnt));
			timerWaterline = TimeWaterline;
		}
		else
		{
			timerWaterline -= dt;
		}
		base.RefreshWaterlineMask(dt);
	}




	protected void SinkWhenFloodDoorsOpen()
	{
		if (interior == null)
		{
			return;
		}

		// The sign of SinkRate stores each door's state: positive means it has not been applied
		// yet, and negative means its rate is already included in additionalSinkRate.
		for (int i = 0; i < FloodDoors.Length; i++)
		{
			FloodDoor fd = FloodDoors[i];
			Interior.DoorOperation doorOp = interior.DoorsOperations[fd.IdxDoor];
			if (fd.SinkRate > 0f)
			{
				if (doorOp.IsOpenOrOpening)
				{
					// Open flood door
					additionalSinkRate += fd.SinkRate;
					fd.SinkRate = -fd.SinkRate;
					// fd is a copy of the struct, so the flipped sign has to be written back to
					// the array.
					FloodDoors[i] = fd;
				}
			}
			else
			{
				if (doorOp.IsClosedOrClosing)
				{
					// Close flood door
					fd.SinkRate = -fd.SinkRate;
					// The rate is positive again after the flip, and the total is clamped at zero;
					// for example, 0.3 is added when the door opens and removed when it closes.
					additionalSinkRate = Mathf.Max(0f, additionalSinkRate - fd.SinkRate);
					FloodDoors[i] = fd;
				}
			}
		}
	}
}
