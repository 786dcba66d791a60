/*
 * Destroys its own game object once Timer seconds of scaled time have passed.
 */
using UnityEngine;

public class WreckHitCollider : MonoBehaviour
{
	public float Timer = 2;

	void Update()
	{
		Timer -= Time.deltaTime;
		if(Timer < 0)
			Destroy(this.gameObject);
	}
}
