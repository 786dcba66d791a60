/*
 * Spins ObjTrans about its local Y axis at AngularSpeed degrees per second, one turn every ten
 * seconds by default.
 */
using UnityEngine;

public class Radar : MonoBehaviour
{
	public Transform ObjTrans;
	public float AngularSpeed = 36;

	protected virtual void Start() {}

	protected virtual void Update()
	{
		ObjTrans.Rotate(new Vector3(0, AngularSpeed * Time.deltaTime, 0), Space.Self);
	}
}
