/*
 * Drives a cockpit screen's engine and flaps gauges from the aircraft's engines each frame: a
 * power needle and percentage, an N RPM readout, and a temperature needle and label. ExplicitInit
 * seeds each engine's displayed temperature, and Update then eases that stored value toward a
 * throttle-based target, so the temperature lags behind power changes. Display entries are matched
 * to engines by index, so EnginesDispPrms needs at least as many entries as the aircraft has
 * engines.
 */
using UnityEngine;

/// <summary>
/// Screen ECAM on cockpit.
/// </summary>
public class ScreenECAM : ScreenCockpit
{
	// Inner class
	#region Serializable Classes
	
	[System.Serializable]
	public sealed class EngineDisplayParams
	{
		public Transform PowerNeedle;
		public UILabel PowerLabel;
		public UISprite PowerBackDial;

		[Space(4f)]
		public UILabel NPRPMLabel;

		[Space(4f)]
		public Transform TempNeedle;
		public UILabel TempLabel;

		[HideInInspector]
		public float CrtTemperature;
	}
	
	#endregion
	
	// Actual class
	#region Fields

	[Space(5f)]
	public float NPRPMIdle = 625f;
	public float NPRPMFull = 884f;

	public float AmbientTemperature = 15f;
	public float IdleTemperature = 472f;
	public float FullTemperature = 1064f;
	public float LerpTemperature = 0.0008f;
	
	[Space(5f)]
	public EngineDisplayParams[] EnginesDispPrms;
	[Space(5f)]
	public float PowerNeedleIdleAngle;
	public float PowerNeedleFullAngle;
	public float TempNeedleMinAngle, TempNeedleMaxAngle;
	
	[Space(5f)]
	public Color ONColor, OFFColor;

	[Space(5f)]
	public Transform Flaps;
	
	private AircraftPhysics aircraft;
	
	#endregion



	public override void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);

		aircraft = physSystem as AircraftPhysics;
		
		// init all
		for (int i = aircraft.Engines.Length-1; i >= 0; --i)
		{
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
			float engineThrottle = engine.GetThrottle(aircraft.EngineIdleRPM, aircraft.EngineFullRPM);
			
			EnginesDispPrms[i].CrtTemperature = (engine.RPM != 0f)?
				Mathf.Lerp(IdleTemperature, FullTemperature, engineThrottle) : AmbientTemperature;  // temperature is already an archieved value
		}
	}

	/// <summary>
	/// <seealso cref="ScreenHUD"/>.UpdateDispFlapsDegrees.
	/// </summary>
	void Update()
	{
		float aircraftEngineIdleRPM = aircraft.EngineIdleRPM;
		
		for (int i = aircraft.Engines.Length-1; i >= 0; --i)
		{
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
			EngineDisplayParams engineDispPrms = EnginesDispPrms[i];
			
			float interpRPM = engine.RPM;
			
			float interpTemp;
			
			if (interpRPM != 0f)
			{
				float engineThrottle = engine.GetThrottle(aircraftEngineIdleRPM, aircraft.EngineFullRPM);
				interpTemp = Mathf.Lerp(IdleTemperature, FullTemperature, engineThrottle);
				
				Useful.ChangeTransformLocalEulers(engineDispPrms.PowerNeedle, Useful.ElemName.Z,
					Mathf.Lerp(PowerNeedleIdleAngle, PowerNeedleFullAngle, engineThrottle));

				engineDispPrms.PowerLabel.text = (engineThrottle * 100f).ToString("F1");

				// At or above idle RPM the readout follows throttle from NPRPMIdle to NPRPMFull;
				// below idle it scales RPM against idle, e.g. 40% of idle RPM with defaults shows
				// 0.4 × 625 = 250.
				if (interpRPM >= aircraftEngineIdleRPM)
				{
					engineDispPrms.NPRPMLabel.text = Mathf.Lerp(NPRPMIdle, NPRPMFull, engineThrottle).ToString("F0");
				}
				else
				{
					engineDispPrms.NPRPMLabel.text = Mathf.Lerp(0f, NPRPMIdle, interpRPM / aircraftEngineIdleRPM).ToString("F0");
				}

				// The label shows the smoothed temperature, not the target computed above.
				engineDispPrms.TempLabel.text = engineDispPrms.CrtTemperature.ToString("F0");
				
			}
			else
			{
				interpTemp = AmbientTemperature;

				engineDispPrms.PowerLabel.text = "XX";
				engineDispPrms.TempLabel.text = "XX";
				engineDispPrms.NPRPMLabel.text = "XX";
			}
			
			// Closes 0.08% of the remaining gap each frame, so the approach depends on frame rate;
			// going from 472 toward 1064, the first step adds about 0.47.
			engineDispPrms.CrtTemperature = Mathf.Lerp(engineDispPrms.CrtTemperature, interpTemp, LerpTemperature);

			// InverseLerp clamps to 0..1, so temperatures outside the ambient..full range pin the
			// needle at its end angles.
			float tempEngineRatio = Mathf.InverseLerp(AmbientTemperature, FullTemperature, engineDispPrms.CrtTemperature);
			
			Useful.ChangeTransformLocalEulers(engineDispPrms.TempNeedle, Useful.ElemName.Z,
				Mathf.Lerp(TempNeedleMinAngle, TempNeedleMaxAngle, tempEngineRatio));
			
			// hide unnecessary screen when engine is off
			Color expectedColor = (interpRPM == 0f)? OFFColor : ONColor;
			// Comparing against the current color toggles the needles and dial only when an engine
			// switches between running and stopped, not every frame.
			if (engineDispPrms.PowerLabel.color != expectedColor)
			{
				engineDispPrms.PowerLabel.color = expectedColor;
				engineDispPrms.TempLabel.color = expectedColor;
				engineDispPrms.NPRPMLabel.color = expectedColor;

				bool showNotHideScreen = expectedColor == ONColor;
				engineDispPrms.PowerNeedle.gameObject.SetActive(showNotHideScreen);
				engineDispPrms.PowerBackDial.enabled = showNotHideScreen;
				engineDispPrms.TempNeedle.gameObject.SetActive(showNotHideScreen);
			}
		}

		Useful.ChangeTransformLocalEulers(Flaps, Useful.ElemName.Z, -aircraft.FlapsPosition * aircraft.FlapsMaxAngle);
	}
}
