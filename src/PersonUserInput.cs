/*
 * Turns player input into person movement and camera aim through a sub-state machine: Move,
 * PrepMove, Parachute and Seated. The Receive methods store clamped raw values and a one-shot jump
 * flag. Update aims the camera pivot from a smoothed tilt each frame. FixedUpdate smooths movement
 * and passes it to PersonPhysics.Move or Parachute.UpdateState, or holds the person kinematic when
 * seated or not active. Becoming Active from NoUserInput goes through PrepMove, which spends one
 * fixed step on PersonPhysics.PrepMove before Move. Seating re-parents the camera pivot into the
 * vehicle, sometimes through a temporary GameObject that ResetToSubState and OnDestroy must
 * remove.
 */
using UnityEngine;

[RequireComponent(typeof(PersonPhysics))]
public class PersonUserInput : Controllable
{
	public enum SubState { Move, PrepMove, Parachute, Seated };

	[Space(5)]
	public LayerMask CamHeightLimitMask;
	[Space(5)]
	public Parachute Parachute;

	PersonPhysics personPhys;

	SubState subState;
	PhysSystem physSystemSeatedIn;
	
	float devLateralSpecView;
	float devForwardSpecView;

	float move;
	float strafe;
	float turn;
	float tilt;
	float idleTilt;
	
	bool jump;
	
	/// <summary>
	/// Receive methods clamp each part to -1..1; w is added to idleTilt to give the target tilt.
	/// </summary>
	Vector4 rawValues; // strafeRaw, moveRaw, turnRaw, overridePitch

	CamViews camViews;
	Transform camPivot;
	/// <summary>
	/// Exists only while seated on a proxy vehicle; it is destroyed on any sub-state reset.
	/// </summary>
	GameObject tempCamPivotParent;
	Vector3 defaultCamPivotLocalPos;
	Quaternion defaultCamPivotLocalRot;
	Useful.AveragerVector3 camRightPara;
	int camLimitMask;
	
	Useful.EventReceivers evReceiverCamMove;
	

	public override ControlStatus State
	{
		get {
			return state;
		}
		set {

			if (value == ControlStatus.Active)
			{
				// Only the NoUserInput-to-Active change goes through PrepMove, so the physics is
				// set up again; Active to Active leaves the sub-state alone.
				if (state == ControlStatus.NoUserInput)
				{
					ResetToSubState(SubState.PrepMove);
				}
			}
			else if (value == ControlStatus.NoUserInput)
			{
				// Also restores the camera pivot parent and drops any seat, but keeps the pivot's
				// current local pose.
				ResetToSubState(SubState.Move);
			}
			state = value;
		}
	}

	public bool InSeatedMode
	{
		get {
			return subState == SubState.Seated;
		}
	}
	public bool InParachuteMode
	{
		get {
			return subState == SubState.Parachute;
		}
	}
	public PhysSystem SeatedInPhysSystem
	{
		get {
			return physSystemSeatedIn;
		}
	}
	public Transform CamPivotTransform
	{
		get {
			return camPivot;
		}
	}
    public override Useful.EventReceivers[] WarningEventReceivers
    {
        get {
			return null;
		}
    }
	
    public override void ExplicitInit()
	{
		if (!initialized)
		{
			camLimitMask = CamHeightLimitMask.value;
			initialized = true;
            camRightPara = new Useful.AveragerVector3();
		}
	}

	void Awake()
	{
		ExplicitInit();
		
		personPhys = GetComponent<PersonPhysics>();
		PhysSystem = personPhys;
		// The ExternalInput state set before Awake is kept; otherwise control starts without user
		// input.
		if (state != ControlStatus.ExternalInput) state = ControlStatus.NoUserInput;
		
		camViews = GetComponent<CamViews>();
		camPivot = camViews.Pivots[0].transform;
		defaultCamPivotLocalPos = camPivot.localPosition;
		defaultCamPivotLocalRot = camPivot.localRotation;


	}
	void Start()
	{
        evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(FollowCams.FollowCamEventType.MainMoved,
																	gameObject, "OnMainCamMoved");
	}
	void OnDestroy()
	{
		Useful.UseFollowCams.RemoveEventReceiver(FollowCams.FollowCamEventType.MainMoved, evReceiverCamMove);
		if (tempCamPivotParent != null)
		{
			// Returns the pivot to the person before its temporary parent is destroyed, so the
			// pivot is not destroyed with it.
			if (camPivot.parent == tempCamPivotParent.transform)
				camPivot.parent = transform;
			Destroy(tempCamPivotParent);
			tempCamPivotParent = null;
		}
	}

	public bool ToggleSeated(FollowCams cams, PhysSystem physSystem = null, Transform newCamPivotParent = null, int devLateralmm = 0, int devForwardmm = 0)
	{
		bool newIsSeated = false;
		if (subState == SubState.Move)
		{
			// When called in Move, physSystem and newCamPivotParent must be non-null.
			ProxyColliders exteriorColliders = physSystem.IsOnProxyCollider;
			if (exteriorColliders != null)
			{
				// On a proxy vehicle, a temporary parent is placed at the linked transform's pose,
				// and the pivot is given the seat's local offset under it. Both are then moved
				// under the linked transform, with the temporary parent copying the pivot's pose.
				// This keeps the seat pose while the person rides the linked body.
				tempCamPivotParent = new GameObject("TempCamPivotParent");
				Transform preattachTr = tempCamPivotParent.transform;
				physSystem.MoveTransformToPosOnProxy(preattachTr, true);
				camPivot.parent = preattachTr;	
				camPivot.localPosition = newCamPivotParent.localPosition;
				camPivot.localRotation = newCamPivotParent.localRotation;
				//the movable transform is linkedTransform instead of proxyTransform, because PersonPhysics does its transforms on the linked
				Transform interLinkedTrans = exteriorColliders.MainLinkedTrans;
				camPivot.parent = interLinkedTrans;
				preattachTr.parent = interLinkedTrans;
				preattachTr.localPosition = camPivot.localPosition;
				preattachTr.localRotation = camPivot.localRotation;
				newCamPivotParent = preattachTr;
			}
			camPivot.parent = newCamPivotParent;
			camPivot.localPosition = Vector3.zero;
			camPivot.localRotation = Quaternion.identity;
			physSystemSeatedIn = physSystem;
			// Millimetres to metres: 150 becomes 0.15.
			devLateralSpecView = devLateralmm * 0.001f;
			devForwardSpecView = devForwardmm * 0.001f;

			subState = SubState.Seated;
			newIsSeated = true;
		}
		else if (subState == SubState.Seated) ResetToSubState(SubState.PrepMove);
		
		cams.EnableDisableNearCamera(newIsSeated);

		if (newIsSeated && physSystem != null)
		{
			CamViews vehicleCamViews = physSystem.GetComponent<CamViews>();
			camViews.IsSeatingCloseToEnv = vehicleCamViews != null && vehicleCamViews.IsSeatingCloseToEnv;
		}
		else camViews.IsSeatingCloseToEnv = false;
		return newIsSeated;
	}
	void ResetToSubState(SubState newSubState)
	{
		camPivot.parent = transform;
		if (newSubState == SubState.PrepMove)
		{
			camPivot.localPosition = defaultCamPivotLocalPos;
			camPivot.localRotation = defaultCamPivotLocalRot;
		}
		if (tempCamPivotParent != null)
		{
			Destroy(tempCamPivotParent);
			tempCamPivotParent = null;
		}
		physSystemSeatedIn = null;
		subState = newSubState;
	}
	
	public override void DisableOnMissionEnded()
	{
	}

	protected override void Update()
	{
		if (state == ControlStatus.Active)
		{
			base.Update();
			
			// Tilt eases 10% per frame toward idleTilt plus the raw pitch, limited to ±1.2.
			tilt = Mathf.Clamp(Mathf.Lerp(tilt, idleTilt + rawValues.w, 0.1f), -1.2f, 1.2f);
			if (subState == SubState.Parachute)
			{
				if (Parachute.CrtState >= Parachute.State.Deploying)
				{
					// Averages the right vector over 5 samples, so the parachute sway is smoothed
					// in the camera.
					camRightPara.AddDataPoint(transform.right, 5);
					Vector3 planarRightPara = camRightPara.CrtAverage;
					Vector3 planarForwPara = Vector3.Cross(planarRightPara, Vector3.up);
					Vector3 planarForwParaNormd = planarForwPara.normalized;
					// Pitches the camera down by 64° per unit of tilt; positive tilt is capped at
					// 64° below the body's forward.
					Vector3 forwCrt = Quaternion.AngleAxis(-tilt*64f, planarRightPara) * planarForwParaNormd;
					if (tilt > 0f && Vector3.Angle(transform.forward, forwCrt) > 64f)
						forwCrt = Quaternion.AngleAxis(-64f, planarRightPara) * transform.forward;
					Vector3 upCrt = Vector3.Cross(forwCrt, planarRightPara);
					camPivot.rotation = Quaternion.LookRotation(forwCrt, upCrt);
				}
				else
				{
					Vector3 planarRightPara = camRightPara.CrtAverage;
					Vector3 planarForwPara = Vector3.Cross(planarRightPara, Vector3.up);
					Vector3 planarForwParaNormd = planarForwPara.normalized;
					// The planar forward has length 1, so tilt 0.5 gives y = 1, a 45° upward look;
					// LookRotation normalizes it.
					planarForwParaNormd.y = 2f*tilt;
					camPivot.rotation = Quaternion.LookRotation(planarForwParaNormd);
				}
			}
			else if (subState == SubState.Seated)
			{
				Vector3 camLocalForw = Useful.GetPlanarVector(camPivot.parent.InverseTransformVector(camPivot.forward), true);
				// Applies only the change in turn since the last frame, at 170° per unit, then
				// records the new turn.
				camLocalForw = Quaternion.AngleAxis((rawValues.z-turn) * PersonPhysics.MaxTurnAngle, Vector3.up) * camLocalForw;
				// The lateral and forward offsets grow as the view turns toward the side of the
				// lateral offset. Example: 0.15 lateral with a local x of 0.6 moves 0.09 sideways.
				float scaleFactor = Mathf.Clamp01(camLocalForw.x * Mathf.Sign(devLateralSpecView));
				Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.XZ, new float[] {scaleFactor*devLateralSpecView, scaleFactor*devForwardSpecView});
				turn = rawValues.z;
				camLocalForw.y = 2f*tilt;
				camPivot.localRotation = Quaternion.LookRotation(camLocalForw);
			}
			else 
			{
				camPivot.localRotation = Quaternion.LookRotation(new Vector3(0f, 2f*tilt, 1f));
			}
		}
	}

	void FixedUpdate()
	{
		if (state == ControlStatus.Active)
		{
			if (subState == SubState.Seated)
			{
				if (physSystemSeatedIn != null && physSystemSeatedIn.IsBodyDestroyed)
				{
					// With no arguments, this takes the seated branch only: it stands up and turns
					// the near camera off.
					ToggleSeated(Useful.UseFollowCams);
				}
				else
				{
					// Once the vehicle has left its proxy, the pivot is re-parented straight to
					// the vehicle and the temporary parent is removed.
					if (tempCamPivotParent != null && physSystemSeatedIn != null && ! physSystemSeatedIn.IsOnProxyCollider)
					{
						camPivot.parent = physSystemSeatedIn.transform;
						Destroy(tempCamPivotParent);
						tempCamPivotParent = null;
					}
					personPhys.MaintainPos();
				}
			}
			else if (subState == SubState.PrepMove)
			{
				personPhys.PrepMove();
				subState = SubState.Move;
			}
			else
			{
				float dt = Time.fixedDeltaTime;
				if (Useful.UseTouchControls)
				{
					// Each fixed step closes half the gap to the raw input, so a full press
					// reaches 0.5, then 0.75, then 0.875.
					move = Mathf.Lerp(move, rawValues.y, 0.5f);
					strafe = Mathf.Lerp(strafe, rawValues.x, 0.5f);
				}
				else
				{
					move = Mathf.Lerp(move, Input.GetAxis("Pitch"), 0.5f);
					strafe = Mathf.Lerp(strafe, Input.GetAxis("Roll"), 0.5f);
				}
				turn = Mathf.Lerp(turn, rawValues.z, 0.5f);
				if (subState == SubState.Move)
				{
					personPhys.Move(dt, move, strafe, turn, jump);
					LimitCamPos(dt);
				}
				else
				{
					// Returns true when the parachute phase ends, handing control back to walking.
					if (Parachute.UpdateState(dt, move, strafe, turn))
						subState = SubState.Move;	
				}
			}
			// Cleared after every active step, so one press gives at most one jump attempt.
			jump = false;
		}
		else if (state == ControlStatus.NoUserInput)
		{
			personPhys.MaintainPos();
		}	
	}
	
	void OnMainCamMoved(Camera mainCamera)
	{
		if (State == ControlStatus.Active && subState == SubState.Move)
		{
		}
	}
	void LimitCamPos(float dt)
	{
		float newLocalUp = 2.2f;
		RaycastHit hit;
		// A 0.1 sphere cast up to 2.2 above the person finds the ceiling height.
		if (Physics.SphereCast(transform.position, 0.1f, transform.up, out hit, newLocalUp, camLimitMask, QueryTriggerInteraction.Ignore))
			newLocalUp = hit.distance;
		// Keeps the pivot 0.2 below the hit, never above its default height. Example: a ceiling at
		// 1.6 gives 1.4.
		newLocalUp = Mathf.Min(newLocalUp - 0.2f, defaultCamPivotLocalPos.y);
		float crtLocalUp = camPivot.localPosition.y;
		if (crtLocalUp != newLocalUp)
		{
			// Lowering under a ceiling is immediate, while rising back is limited to 1.5 m/s.
			if (crtLocalUp < newLocalUp)
				newLocalUp = Mathf.MoveTowards(crtLocalUp, newLocalUp, 1.5f * dt);
			Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.Y, new float[] {newLocalUp});
		}
	}

    private void ReceiveMoveInput(Vector2 data)
    {
        // Sensitivity boosts the input before clamping: with 0.5, an input of 0.8 becomes 1.2,
        // clamped to 1.
        rawValues.x = Mathf.Clamp(data.x * (1f + Useful.MoveSensitivity), -1f, 1f);
        rawValues.y = Mathf.Clamp(data.y * (1f + Useful.MoveSensitivity), -1f, 1f);
    }
    private void ReceiveRotateInput(Vector2 data)
    {
        // Letting go of yaw zeroes the smoothed turn at once; letting go of pitch keeps the
        // current tilt as the resting tilt.
        if (data.x == 0f) turn = rawValues.z = 0f;
        else rawValues.z = Mathf.Clamp(data.x * (1f + Useful.RotateSensitivity), -1f, 1f);
        if (data.y == 0f)
        {
            rawValues.w = 0f;
            idleTilt = tilt;
        }
        else rawValues.w = Mathf.Clamp(data.y * (1f + Useful.RotateSensitivity), -1f, 1f);
    }
    private void ReceiveJumpInput()
    {
        jump = true;
        Useful.PlayClickButtonSound();
    }
    private void ReceiveParaInput()
    {
        subState = SubState.Parachute;
        Parachute.Deploy();
        // Seeds the averager with the current right vector as if 5 samples were already in, so the
        // camera starts facing the current heading.
        camRightPara.CrtAverage = transform.right;
        camRightPara.CrtNumDataPoints = 5;
        Useful.PlayClickButtonSound();
    }
}
