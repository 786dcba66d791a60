/*
 * Under low lighting, ExplicitInit adds one signal light per bulb at its world position shifted by
 * -world.Origin, using BulbsDefaultSize when Size is not positive.
 */
using System;
using UnityEngine;

public class Structure : ExplicitInitBehaviour
{
	[Space(5f)]
	public BulbLight[] Bulbs; // light positions
	public float BulbsDefaultSize = 4f;

	public override void ExplicitInit()
	{
		if (Useful.UseTimeWeatherMng.LowLighting) {
			WorldContainer world = Useful.UseWorldContainer;
			Vector3 offset = -world.Origin;
			foreach (BulbLight bulb in Bulbs) {
				world.AddSignalLight(transform.TransformPoint(bulb.Location) + offset, bulb.Size > 0 ? bulb.Size : BulbsDefaultSize, bulb.Color, bulb.BackColor);
			}
		}
	}


	[Serializable]
	public sealed class BulbLight
	{
		public Vector3 Location;
		public Color Color = Color.red;
		public Color BackColor = Color.red;
		public float Size = -1;
	}
}
