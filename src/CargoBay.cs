/*
 * Holds cargo items in a bay laid out along a Pivot transform, where longitude runs along the
 * pivot's forward axis and latitude along its right axis. It drops items out through the rear flat
 * door and can move them to another bay that sits facing it. SetCargoItemInside keeps Items sorted
 * by descending longitude, so the drop code walks the list from the end, starting with the item
 * nearest the exit. Each LateUpdate advances running drop-outs, pulls following items in the same
 * row into the drop, and sets the flat door to Open or JammedOpen. Player orders arrive through
 * OnReceiveCargoDropOrder and OnReceiveCargoTransferOrder, and ExplicitInit must run before any of
 * this.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CargoBay : ExplicitInitBehaviour
{
	public Transform Pivot;
	public float DistFront;
	public float DistBack;
	public float Width;
	public float LengthRamp;
	public float LengthFlat;
	public Entrance Entry;
	[Space(5f)]
	public TransferMode HandleTransfer;
	/// <summary>
	/// State flag: 1 means Pivot was taken from the proxy colliders and its visibility follows the
	/// interior. 0 means idle, and -1 means a rigidbody parameter reset is due on the next
	/// LateUpdate; adding or removing an item only sets -1 from 0.
	/// </summary>
	private int cleanRigidParams;
	/// <summary>
	/// -1 means no count has been set yet; RefreshNumItemsCanDrop then substitutes Items.Count.
	/// </summary>
	private int numItemsToDrop = -1;
	/// <summary>
	/// One-shot flag set by a transfer order in CargoDirector mode and cleared when
	/// IsTransferOrdered reads it.
	/// </summary>
	private bool transferOrder;
	[Space(5f)]
	public PhysSystem PhysSystem;
	public Interior Interior;
	[Space(5f)]
	public List<CargoItem> Items;
	public enum Entrance { Front, Back, Both }
	public enum TransferMode { Unplanned, UnplannedNow, CargoDirector = 10 }
	public const float SpeedTransfer = 3f;
	const int FlagUnknownRowDrop = 10; // must be > Front(+1) and Back(-1) and 0 indexes
	const float DelayBetweenDrops = 0.4f;
	/// <summary>
	/// Subtracted along the pivot's forward axis, so dropped items leave backwards relative to the
	/// carrier's velocity.
	/// </summary>
	const float DropOutAccel = 8.333334f;
	public float DistTotal { get { return DistFront + DistBack; } }
	public string RouteFlag { get { return Entry != Entrance.Back ? "Forward" : "Reverse"; } }
	public Vector3 DropOutFullVelocity { get { return PhysSystem.Velocity - Pivot.forward*DropOutAccel; } }
	public int NumItemsToDrop { get { return numItemsToDrop; } }
	public WarningsDisplay.WarnType ExternallyDenied { get; set; }
	/// <summary>
	/// Reading this consumes the order: the first read after an order returns true and later reads
	/// return false until another order arrives.
	/// </summary>
	public bool IsTransferOrdered
	{
		get
		{
			if (transferOrder)
			{
				transferOrder = false;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Runs once, guarded by initialized. When ProxyColl is null, Pivot stays unassigned. Items is
	/// replaced with an empty list, so any items assigned beforehand are discarded.
	/// </summary>
	public override void ExplicitInit()
	{
		if (initialized)
			return;
		if (Pivot == null)
		{
			var prColl = PhysSystem.ProxyColl;
			if (prColl != null)
			{
				Pivot = prColl.FindExtraPivot(ProxyColliders.ExtraPivotType.CargoBay);
				cleanRigidParams = 1;
			}
		}
		Items = new List<CargoItem>();
		ExternallyDenied = WarningsDisplay.WarnType.None;
		initialized = true;
	}
	void Awake()
	{
		ExplicitInit();
	}

	void LateUpdate()
	{
		if (PhysSystem.IsMostlyDestroyed)
		{
			// Walks from the end, which still works if a notified item leaves Items; the rest of
			// the frame's cargo logic is skipped.
			for (int iit = Items.Count - 1; iit >= 0; iit--)
				Items[iit].NotifiedCargoBayMostlyDestroyed(this);
			return;
		}
		// The reset runs once, then the flag returns to 0 so the next add or remove can request it
		// again.
		if (cleanRigidParams < 0)
		{
			PhysSystem.ResetRigidbodyParams();
			cleanRigidParams = 0;
		}
		else if (cleanRigidParams == 1)
		{
			// Only a pivot found on the proxy colliders gets this treatment: its object is active
			// only while the interior is visible.
			bool visible = Interior.IsInteriorVisible;
			if (visible != Pivot.gameObject.activeSelf)
				Pivot.gameObject.SetActive(visible);
		}
		// Drop-outs are frozen while an unplanned transfer coroutine runs.
		if (HandleTransfer != TransferMode.UnplannedNow)
		{
			float tStep = Time.deltaTime;
			// 0 means nothing is dropping, 1 means every UpdateDropOut returned true, and 2 means
			// at least one returned false; Mathf.Max keeps the highest value seen.
			int doorOcurrence = 0;
			// Holds the row of the items already dropping. It stays at the flag until the first
			// dropping item is found, and becomes 0 once dropping items span different rows or a
			// centre-row item is met. A 0 makes every later item, which has a lower longitude and
			// so sits nearer the exit, start dropping. Example: rows +1 (dropping), +1, -1 give
			// lastUsacRow 1, so the second item starts and the third does not.
			float lastUsacRow = FlagUnknownRowDrop;
			for(int iit = 0; iit < Items.Count; iit++)
			{
				CargoItem citem = Items[iit];
				if (citem.InDropOut)
				{
					if (!citem.UpdateDropOut(tStep, -Pivot.forward))
						doorOcurrence = Mathf.Max(2, doorOcurrence);
					else
						doorOcurrence = Mathf.Max(1, doorOcurrence);
					float usacRow = citem.CrtRow;
					if (lastUsacRow == FlagUnknownRowDrop)
						lastUsacRow = usacRow;
					else if (lastUsacRow != usacRow) // if not the same row, don't bother checking which rows stopped being dropped out
						lastUsacRow = 0;
				}
				else if (lastUsacRow != FlagUnknownRowDrop)
				{
					float usacRow = citem.CrtRow;
					if (usacRow == 0)
						lastUsacRow = 0;
					if (usacRow == lastUsacRow || lastUsacRow == 0)
					{
						// Starts with no delay and is advanced within the same frame.
						citem.StartDropOut(0);
						if (!citem.UpdateDropOut(tStep, -Pivot.forward))
							doorOcurrence = Mathf.Max(2, doorOcurrence);
						else
							doorOcurrence = Mathf.Max(1, doorOcurrence);
					}
				}
			}
			// A result of 1 opens the flat door; a result of 2 jams it open, and the state is
			// written only when it changes.
			if (doorOcurrence > 0)
			{
				var usacFlat = GetFlatDoorStatus();
				if (usacFlat != null)
				{
					if (doorOcurrence == 1)
						usacFlat.CrtDoorState = Interior.DoorState.Open;
					else if (usacFlat.CrtDoorState != Interior.DoorState.JammedOpen)
						usacFlat.CrtDoorState = Interior.DoorState.JammedOpen;
				}
			}
		}
	}

	void SetCargoItemInside(CargoItem item, float longitude, float latitude, bool asChild)
	{
		item.InsideCargoBay = this;
		item.CrtLongitude = longitude;
		item.CrtLatitude = latitude;
		// The item is inserted before the first entry whose longitude is not larger, which keeps
		// the order descending; on equal longitudes the new item goes first. Example: longitudes
		// [5, 2] plus 3 gives [5, 3, 2].
		int cnt = Items.Count;
		for (int iit = 0; iit < cnt; iit++)
		{
			if (longitude >= Items[iit].CrtLongitude)
			{
				Items.Insert(iit, item);
				break;
			}
		}
		// If no slot was found, the count is unchanged and the item belongs at the end.
		if (cnt == Items.Count)
			Items.Add(item);
		if (asChild)
		{
			item.transform.parent = Pivot;
			item.transform.localPosition = new Vector3(latitude, 0f, longitude);
		}
	}

	public void AddCargoItem(CargoItem item, float longitude, float latitude, float direction = -1f)
	{
		SetCargoItemInside(item, longitude, latitude, true);
		// A negative direction snaps the item to 0 or 180 degrees, whichever is closer to its
		// current facing; otherwise direction is a yaw in degrees.
		if (direction < 0f)
		{
			if (Vector3.Dot(item.transform.forward, Pivot.forward) > 0f)
			{
				item.transform.localEulerAngles = Vector3.zero;
			}
			else
			{
				item.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			}
		}
		else
		{
			item.transform.localEulerAngles = new Vector3(0f, direction, 0f);
		}
		if (cleanRigidParams == 0)
			cleanRigidParams = -1;
	}
	public void AddCargoItem(CargoItemVehicle item)
	{
		// Vehicles are not parented to the pivot; their longitude and latitude are only projected
		// from the world position onto the pivot axes.
		Vector3 itemPos = item.Vehicle.GetPosOnProxy(true);
		Vector3 relPos = itemPos - Pivot.position;
		SetCargoItemInside(item, Vector3.Dot(Pivot.forward, relPos), Vector3.Dot(Pivot.right, relPos), false);
	}
	public void RemoveCargoItem(CargoItem item)
	{
		if (Items.Remove(item))
		{
			if (item.transform.parent == Pivot)
			{
				item.transform.parent = Useful.UseTempMissionTransform;
			}
			item.InsideCargoBay = null;
		}
		// The reset is requested even when the item was not in the list.
		if (cleanRigidParams == 0)
			cleanRigidParams = -1;
	}

	public Vector3 GetInsideBayPositionWS(float longitude, float latitude)
	{
		return Pivot.TransformPoint(new Vector3(latitude, 0f, longitude));
	}
	public Vector3 GetInsideBayDirection(CargoItem item)
	{
		var bayF = Pivot.forward;
		return Vector3.Dot(item.transform.forward, bayF) > 0f ? bayF : -bayF;
	}
	/// <summary>
	/// This is the distance the item travels before it clears the flat. Example: longitude 2,
	/// DistBack 3 and LengthFlat 4 give 9.
	/// </summary>
	public float GetDropOutDistance(CargoItem item)
	{
		return item.CrtLongitude + DistBack + LengthFlat;
	}
	/// <summary>
	/// The span runs from the lowest-longitude item to the highest, plus half lengths at both ends.
	/// Example: -1 (half 0.5) and 3 (half 1) give 0.5 + 1 + 4 = 5.5.
	/// </summary>
	public float GetTotalItemsLength()
	{
		if (Items.Count == 0)
			return 0f;
		CargoItem ifirst = Items[0], ilast = Items[0];
		// Index 0 is skipped because it seeds both ends.
		for (int iit = Items.Count - 1; iit > 0; iit--)
		{
			float iLong = Items[iit].CrtLongitude;
			if (iLong < ifirst.CrtLongitude)
				ifirst = Items[iit];
			else if (iLong > ilast.CrtLongitude)
				ilast = Items[iit];
		}
		return ifirst.HalfLength+ilast.HalfLength + (ilast.CrtLongitude - ifirst.CrtLongitude);
	}

	public Interior.DoorOperation GetFlatDoorStatus()
	{
		if (Interior == null)
			return null;
		return Interior.FindDoor(Interior.StandardFlatDoorName);
	}
	public Interior.DoorOperation GetRampDoorStatus()
	{
		if (Interior == null)
			return null;
		return Interior.FindDoor(Interior.StandardRampDoorName);
	}
	public Interior.DoorOperation GetHookDoorStatus()
	{
		if (Interior == null)
			return null;
		return Interior.FindDoor(Interior.StandardHookDoorName);
	}
	/// <summary>
	/// A missing flat door counts as open, a missing ramp door counts as closed, and the method
	/// returns false when neither door is checked.
	/// </summary>
	public bool IsRampOrFlatDoorOpen(bool includeOpeningNow, bool checkRamp = true, bool checkFlat = true)
	{
		if (checkFlat)
		{
			var flatDoor = GetFlatDoorStatus();
			if (flatDoor == null || flatDoor.CrtDoorState == Interior.DoorState.Open || flatDoor.CrtDoorState == Interior.DoorState.JammedOpen ||
					(includeOpeningNow && flatDoor.CrtDoorState == Interior.DoorState.Opening))
				return true;
		}
		if (checkRamp)
		{
			var rampDoor = GetRampDoorStatus();
			if (rampDoor == null)
				return false;
			return rampDoor.CrtDoorState == Interior.DoorState.Open || rampDoor.CrtDoorState == Interior.DoorState.JammedOpen ||
					(includeOpeningNow && rampDoor.CrtDoorState == Interior.DoorState.Opening);
		}
		return false;
	}
	/// <summary>
	/// Tests whether the physSystem's footprint, padded by half its z length, overlaps the ramp
	/// zone behind the bay.
	/// </summary>
	public bool CheckObstructingEntrance(PhysSystem physSystem)
	{
		Vector3 insidePos = physSystem.Position;
		float insideHalfDistF = 0.5f*physSystem.Dimensions.z;
		var pivotRight = Pivot.right;
		var pivotForward = Pivot.forward;
		var pivotPos = Pivot.position;

		float latInside = Mathf.Abs(Vector3.Dot(pivotRight, (insidePos - pivotPos)));
		if (latInside - insideHalfDistF > Width*0.5f)
			return false;
		// The sign is negated so that distances behind the pivot are positive; the ramp zone spans
		// DistBack to DistBack + LengthRamp.
		float lonInside = -Vector3.Dot(pivotForward, (insidePos - pivotPos));
		if (lonInside + insideHalfDistF < DistBack || lonInside - insideHalfDistF > DistBack + LengthRamp)
			return false;

		return true;
	}

	/// <summary>
	/// Coroutine that locks both controllables and jams both flat doors, then moves every item from
	/// one bay to the other. When the item counts are equal, the other bay is the source. Once all
	/// items arrive, it opens both doors, releases the locks and restores Unplanned mode.
	/// </summary>
	private IEnumerator ExecuteUnplannedTransfer(CargoBay otherCargoBay)
	{
		HandleTransfer = TransferMode.UnplannedNow; // disable any ordered transfer with cargo director
		var controlA = GetRelatedControllable();
		var controlB = otherCargoBay.GetRelatedControllable();
		if (controlA != null)
			controlA.Limited = controlA.Limited | LimitedControl.ForceStopByCargo; // prevent any drop until finished
		if (controlB != null)
			controlB.Limited = controlB.Limited | LimitedControl.ForceStopByCargo;
		var usacFlatA = GetFlatDoorStatus();
		if (usacFlatA != null)
			usacFlatA.CrtDoorState = Interior.DoorState.JammedOpen;
		var usacFlatB = otherCargoBay.GetFlatDoorStatus();
		if (usacFlatB != null)
			usacFlatB.CrtDoorState = Interior.DoorState.JammedOpen;
		CargoBay from, to;
		if (Items.Count > otherCargoBay.Items.Count) // depart from bay with highest number of items
		{
			from = this;
			to = otherCargoBay;
		}
		else
		{
			from = otherCargoBay;
			to = this;
		}
		var transferItems = new List<CargoItem>(from.Items.Count);
		for (int iit = from.Items.Count - 1; iit >= 0; iit--) // backwards as the origin list will erode
		{
			var citem = from.Items[iit];
			from.RemoveCargoItem(citem);
			// The target mirrors longitude and latitude because the two bays face opposite ways,
			// as CheckAlignedWith requires.
			citem.StartTransfer(to.GetInsideBayPositionWS(-citem.CrtLongitude, -citem.CrtLatitude), to.GetInsideBayDirection(citem));
			transferItems.Add(citem);
		}
		while (true)
		{
			yield return 0;
			// Progress advances by SpeedTransfer times the frame time; an item is re-added to the
			// destination once UpdateTransfer returns true.
			float tStep = SpeedTransfer * Time.deltaTime;
			for (int iit = transferItems.Count - 1; iit >= 0; iit--) // backwards as the transfer list will erode
			{
				var citem = transferItems[iit];
				if (citem.UpdateTransfer(tStep))
				{
					to.AddCargoItem(citem, -citem.CrtLongitude, -citem.CrtLatitude, -1f);
					transferItems.RemoveAt(iit);
				}
			}
			if (transferItems.Count <= 0)
				break;
		}
		// Only this bay's drop count is refreshed.
		RefreshNumItemsCanDrop(int.MaxValue); // free for dropping out
		if (usacFlatA != null)
			usacFlatA.CrtDoorState = Interior.DoorState.Open;
		if (usacFlatB != null)
			usacFlatB.CrtDoorState = Interior.DoorState.Open;
		if (controlA != null)
			controlA.Limited = controlA.Limited & ~LimitedControl.ForceStopByCargo;
		if (controlB != null)
			controlB.Limited = controlB.Limited & ~LimitedControl.ForceStopByCargo;
		HandleTransfer = TransferMode.Unplanned;
	}

	/// <summary>
	/// Falls back to the tractor's Controllable when this object has none and the physics system is
	/// a trailer.
	/// </summary>
	Controllable GetRelatedControllable()
	{
		var controllable = GetComponent<Controllable>();
		if (controllable == null && PhysSystem.TypeSystem == PhysTypeSystem.Trailer)
		{
			var tractor = ((TrailerPhysics)PhysSystem).TractorVehicle;
			if (tractor != null)
				controllable = tractor.GetComponent<Controllable>();
		}
		return controllable;
	}
	/// <summary>
	/// Requires a lateral offset within deviationLimit and bays that face opposite ways, back to
	/// back. Example: with lenboth 8 and pivots exactly opposite, the gap along the pivot axes must
	/// lie between 7.8 and 8.2.
	/// </summary>
	public bool CheckAlignedWith(CargoBay otherCargoBay, float deviationLimit = 1f)
	{
		var roffset = Pivot.position - otherCargoBay.Pivot.position;
		var cp = Vector3.Dot(Pivot.right, roffset);
		if (cp < -deviationLimit || cp > deviationLimit)
			return false;
		float lenboth = DistBack + LengthFlat + otherCargoBay.DistBack + otherCargoBay.LengthFlat;
		cp = Vector3.Dot(Pivot.forward, roffset);
		if (cp < 0f || cp > lenboth + 0.2f)
			return false;
		cp = Vector3.Dot(otherCargoBay.Pivot.forward, roffset);
		if (cp > -lenboth + 0.2f)
			return false;
		return true;
	}

	/// <summary>
	/// Allows as many items as are available, then plays the click only if a drop actually started.
	/// </summary>
	void OnReceiveCargoDropOrder()
	{
		RefreshNumItemsCanDrop(int.MaxValue);
		if (BeginCargoDrop())
			Useful.PlayClickButtonSound();
	}

	void OnReceiveCargoTransferOrder()
	{
		// In CargoDirector mode the order is only flagged for the director to read; a bay in
		// UnplannedNow mode ignores the order entirely.
		if (HandleTransfer == TransferMode.CargoDirector)
		{
			transferOrder = true;
			Useful.PlayClickButtonSound();
		}
		else if (HandleTransfer == TransferMode.Unplanned)
		{
			if (ExternallyDenied != WarningsDisplay.WarnType.None)
			{
				Useful.UseWarningMessage(ExternallyDenied);
				return;
			}
			if (PhysSystem.IsMostlyDestroyed)
			{
				Useful.UseWarningMessage(WarningsDisplay.WarnType.Malfunction);
				return;
			}
			var warningFallback = WarningsDisplay.WarnType.CantTransferNoOther;
			const float maxDist = 10f;
			if (IsRampOrFlatDoorOpen(false, false, true))
			{
				Vector3 bitPoint = Pivot.position - Pivot.forward*(DistBack + LengthFlat); // *APPROX*: cargo bay lat margins ignored
				// Every collider in range whose parent has a CargoBay other than this one is a
				// candidate.
				Collider[] foundBays = Physics.OverlapSphere(bitPoint, maxDist, (1<<Useful.AircraftLayer)|(1<<Useful.VehiclesLayer));
				bool hadCloseDoor = false;
				for (int iit = foundBays.Length - 1; iit >= 0; iit--)
				{
					var otherBay = foundBays[iit].GetComponentInParent<CargoBay>();
					if (otherBay == null || otherBay == this)
						continue;
					hadCloseDoor = true;
					// Exactly one of the two bays must hold items. The loaded bay must hold no
					// vehicle items, and its total item length must fit the other bay's DistTotal.
					if (Items.Count > 0)
					{
						if (otherBay.Items.Count > 0 || Items.Find(item => (item is CargoItemVehicle)) != null ||
								GetTotalItemsLength() > otherBay.DistTotal)
						{
							warningFallback = WarningsDisplay.WarnType.CantTransferNoSpace;
							continue;
						}
					}
					else if (otherBay.Items.Count > 0)
					{
						if (otherBay.Items.Find(item => (item is CargoItemVehicle)) != null || otherBay.GetTotalItemsLength() > DistTotal)
						{
							warningFallback = WarningsDisplay.WarnType.CantTransferNoSpace;
							continue;
						}
					}
					else
						continue;
					if (CheckAlignedWith(otherBay))
					{
						if (otherBay.IsRampOrFlatDoorOpen(false, false, true))
						{
							Useful.PlayClickButtonSound();
							StartCoroutine(ExecuteUnplannedTransfer(otherBay));
							return;
						}
						else
							warningFallback = WarningsDisplay.WarnType.CantTransferFlatClosed;
					}
					else
						warningFallback = WarningsDisplay.WarnType.CantTransferNotAligned;
				}
				// Candidates were found, but all were skipped because both bays were empty.
				// Otherwise the warning set by the last candidate checked is shown.
				if (hadCloseDoor && warningFallback == WarningsDisplay.WarnType.CantTransferNoOther)
					warningFallback = WarningsDisplay.WarnType.CantTransferNothing;
			}
			else
				warningFallback = WarningsDisplay.WarnType.CantTransferFlatClosed;
			Useful.UseWarningMessage(warningFallback);
		}
	}

	/// <summary>
	/// An explicit request is clamped to [0, Items.Count], and the default keeps the current value.
	/// The result is then capped by the number of items that can be airdropped and are neither
	/// dropping nor transferring. Example: a request of int.MaxValue with 5 items, 2 of them
	/// dropping, gives 3.
	/// </summary>
	public void RefreshNumItemsCanDrop(int preferredNumItems = int.MinValue)
	{
		if (preferredNumItems != int.MinValue)
			numItemsToDrop = Mathf.Clamp(preferredNumItems, 0, Items.Count);
		else if (numItemsToDrop < 0)
			numItemsToDrop = Items.Count;
		int noDrops = 0;
		foreach (var citem in Items)
		{
			if (!citem.CanBeAirdropped || citem.InDropOut || citem.InTransfer)
				continue;
			noDrops++;
		}
		numItemsToDrop = Mathf.Min(numItemsToDrop, noDrops);
	}

	public bool BeginCargoDrop(CargoItem specificItem = null)
	{
		if (specificItem == null) // drop all
		{
			// Dropping is refused below 2 units above the ground or when the flat door is not
			// open.
			if (PhysSystem.GroundDist < 2f)
			{
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
				return false;
			}
			if (IsRampOrFlatDoorOpen(false, false, true) == false)
			{
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
				return false;
			}
			float delayDrop = 0;
			int dropOut = 0;
			bool ckDropLeft = true;
			bool ckDropRight = true;
			// Starts up to numItemsToDrop items from the exit end, each 0.4 s after the previous
			// one (0, 0.4, 0.8…). Negative rows are the left side, positive rows the right, and
			// row 0 spans both sides.
			for (int iit = Items.Count - 1; iit >= 0 && dropOut < numItemsToDrop; iit--)
			{
				var citem = Items[iit];
				if (citem.InDropOut)
					continue; // do not restart
				float usacRow = citem.CrtRow;
				if (citem.CanBeAirdropped)
				{
					// A droppable centre item stops the loop once either side is blocked; a side
					// item is skipped when its own side is blocked.
					if (usacRow == 0)
					{
						if (ckDropLeft == false || ckDropRight == false)
							break;
					}
					else if (usacRow < 0)
					{
						if (ckDropLeft == false)
							continue;
					} else if (ckDropRight == false)
						continue;
					citem.StartDropOut(delayDrop);
					delayDrop += DelayBetweenDrops;
					dropOut++;
				}
				else
				{
					if (usacRow == 0)
					{
						ckDropLeft = false;
						ckDropRight = false;
						break; // the whole row is blocked, check no more
					}
					else if (usacRow < 0)
						ckDropLeft = false;
					else
						ckDropRight = false;
				}
			}
			// The warning appears only when drops were wanted but every candidate was blocked.
			if (dropOut == 0)
			{
				if (numItemsToDrop > 0)
					Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
				return false;
			}
			RefreshNumItemsCanDrop();
		}
		else // drop specific
		{
			if (CanItemBeDroppedNow(specificItem) == false)
				return false;
			// Starts the items between the exit end and the chosen item that share its row, or
			// every row if the chosen item is in the centre. The chosen item gets the last delay.
			float delayDrop = 0;
			float targetRow = specificItem.CrtRow;
			for (int iit = Items.Count - 1; iit >= 0; iit--)
			{
				var citem = Items[iit];
				if (citem == specificItem)
				{
					citem.StartDropOut(delayDrop);
					break; // all targets before up until specific item
				}
				if (citem.InDropOut)
					continue;
				float usacRow = citem.CrtRow;
				if (targetRow != 0 && usacRow != targetRow)
					continue; // skip other rows, no checks as case specificItem in row 0 would give false
				citem.StartDropOut(delayDrop);
				delayDrop += DelayBetweenDrops;
			}
		}
		return true;
	}
	/// <summary>
	/// Performs the same ground and door checks as BeginCargoDrop. Items nearer the exit that
	/// cannot be airdropped and are not already dropping block their side, and a blocking
	/// centre-row item blocks both sides.
	/// </summary>
	public bool CanItemBeDroppedNow(CargoItem itemToDrop)
	{
		if (PhysSystem.GroundDist < 2f)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
			return false;
		}
		if (IsRampOrFlatDoorOpen(false, false, true) == false)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
			return false;
		}
		bool ckDropLeft = true;
		bool ckDropRight = true;
		int ikDest;
		CargoItem citem;
		for (ikDest = Items.Count - 1; ikDest >= 0; ikDest--) // blocking items can be out of sight from the one being checked
		{
			citem = Items[ikDest];
			if (citem == itemToDrop) // blockers from INSIDE to OUTSIDE are ahead of it
				break; // check OKAY
			if (citem.CanBeAirdropped || citem.InDropOut)
				continue;
			float usacRow = citem.CrtRow;
			if (usacRow == 0)
			{
				ckDropLeft = false;
				ckDropRight = false;
				break; // the whole row is blocked, check BAD
			}
			else if (usacRow < 0)
				ckDropLeft = false;
			else
				ckDropRight = false;
		}
		bool dropObstructed;
		// A centre item needs both sides clear; a side item needs only its own side.
		float usacRowT = itemToDrop.CrtRow;
		if (usacRowT == 0)
			dropObstructed = !(ckDropLeft && ckDropRight);
		else if (usacRowT < 0)
			dropObstructed = !ckDropLeft;
		else
			dropObstructed = !ckDropRight;
		if (dropObstructed)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
			return false;
		}
		return true;
	}
}
