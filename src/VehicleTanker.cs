/*
 * A fuel station on a tanker vehicle that swings a hose drum towards the side where the receiver's
 * intake is, then sets hose directions and lengths. ExplicitInit records the drum's starting
 * angles. ChooseHoseDirections picks the drum angle and segment layout, and AnimateDeployHose
 * turns the drum from its starting angle to the chosen one.
 */
using UnityEngine;

public sealed class VehicleTanker : FuelStation
{
	public float AngleDrumLeft = 90.0f;
	public float AngleDrumRight = -90.0f;
	public float AngleDrumUp;

	float angleDrum;
	Vector3 initialAnglesDrum;

	public override bool IsAbleToTransferFuel {
		get {
			// Transfer is refused when the vehicle is mostly destroyed or CheckOnProxy returns
			// anything.
			if (FuelSystem.PhysSystem.IsMostlyDestroyed)
				return false;
			return FuelSystem.PhysSystem.CheckOnProxy() == null;
		}
	}

	public override bool DeployHoseAnim {
		get { return true; }
	}

	public override void ExplicitInit()
	{
		base.ExplicitInit();
		// AnimateDeployHose interpolates from these angles, so this must run first.
		initialAnglesDrum = HoseDrum.localEulerAngles;
	}

	protected override bool ChooseHoseDirections ()
	{
		// A negative dot product puts the intake to the tanker's left, so the drum swings left and
		// the hose is flipped half a turn.
		if (Vector3.Dot(transform.right, fuelReceiver.Intake.position - HoseDrum.position) < 0.0f) {
			angleDrum = AngleDrumLeft;
			HoseFromDrum.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
		} else {
			angleDrum = AngleDrumRight;
			HoseFromDrum.transform.localEulerAngles = Vector3.zero;
		}

		var hoseDrumDrip = HoseFromDrum.transform.GetChild(0);
		var destReceiverTF = ((Component)fuelReceiver).transform;
		var planarFrom = Useful.GetPlanarVector(hoseDrumDrip.position);
		var planarTo = Useful.GetPlanarVector(fuelReceiver.Intake.position);
		var vecFromTo = planarTo - planarFrom;
		// Within 2 units on the horizontal plane no layout is made and false is returned.
		if (vecFromTo.sqrMagnitude > (2.0f * 2.0f)) {
			// True when the hose approaches from the receiver's side opposite to its intake.
			bool isFromDirOpposite = Mathf.Sign(Vector3.Dot(destReceiverTF.right, vecFromTo)) != Mathf.Sign(fuelReceiver.Intake.localPosition.x);
			if (isFromDirOpposite) {
				LengthHoseTo = vecFromTo.magnitude;
				vecFromTo /= LengthHoseTo;

				NormalHoseTo = vecFromTo;
				NormalHoseFrom = vecFromTo;

				// With a 10 unit gap and CurvedHoseLength 1, each segment is 10 * 0.35 - 1 = 2.5.
				var reducedLen = LengthHoseTo * 0.35f - CurvedHoseLength;

				LengthHoseTo = reducedLen;
				LengthHoseFrom = reducedLen;
			}
			else {
				var vecIntake = fuelReceiver.Intake.localPosition;
				float isideLen = vecIntake.x;
				float side = Mathf.Sign(isideLen);


				var vecSide = Useful.GetPlanarVector(side * destReceiverTF.right);
				
				NormalHoseTo = vecSide;
				// The To segment leaves the intake sideways, 1.5 times the intake's lateral offset
				// minus the curved part.
				LengthHoseTo = side * isideLen * 1.5f - CurvedHoseLength;
				var intakeBasePos = planarTo - vecSide * (LengthHoseTo + CurvedHoseLength);
				NormalHoseFrom = intakeBasePos - planarFrom;
				LengthHoseFrom = NormalHoseFrom.magnitude;
				NormalHoseFrom /= LengthHoseFrom;
				// The From segment runs to that base point and uses half of the remaining length
				// after the curve.
				LengthHoseFrom = (LengthHoseFrom - CurvedHoseLength) * 0.5f;
			}
			
			return true;
		}

		return false;
	}

	public override void AnimateDeployHose(float f)
	{
		var tempAngles = initialAnglesDrum;
		// At f = 0 the drum keeps its starting angle and at f = 1 it reaches the chosen angle.
		tempAngles.z = Mathf.LerpAngle(tempAngles.z, angleDrum, f);
		HoseDrum.localEulerAngles = tempAngles;
	}
}
