/*
 * Ammunition round kinds, numbered by caliber: 25mm from 60, 35mm at 80, 120mm from 200.
 */
using UnityEngine;

public enum RoundType
{
	Round25mmAP = 60,
	Round25mmAPI,
	Round25mmAB,
	Round35mmAPI = 80,
	Round120mmAP = 200,
	Round120mmEX
}
