using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;		// for StringBuilder
using CnControls;

// "Useful" should always be called like "Useful._____"
public static class Useful {
	// ------------------------------------------------------------ CONSTANTS
	public const int		IgnoreRaycastLayer		= 2;
	public const int		PathsLayer 				= 17;
	public const float		SmallNumber				= 0.000001f;       // was 1e-6
	public const float		SecondsToMinutes		= 1f / 60f;
	// Tilt Roll and Pitch
	// -- Input / Output CURVES
	// - Maxes
	// - both Roll and Pitch have max input at 90 degrees
	// * the following parameters are fixed, not changing with input or sensitivity
	// ** the only thing that changes is the slope between medium and max
	private const float		RollMedInputFactor				= 0.4f;
	public const float		RollAngleMaxInput				= 90f;
	public const float   	RollMedOutput					= 90f;      // in this game all tilt roll outputs are exprimed in degrees in fact
	public const float		RollMaxOutput					= 150f;
	private const float		PitchMedInputFactor				= 0.2f;
	public const float		PitchAngleMaxInput				= 90f;
	public const float		PitchMaxOutput					= 90f;
	// STEERING WHEEL
	public const float		MinSteeringWheelAngle			= 45f;
	public const float		MaxSteeringWheelAngle			= 135f;
	// MATH
	public const float		PIp2							= Mathf.PI / 2f;
	// --------- OTHERS
	public const float		Not2DSound 					= -99f;
	/// <summary>
	/// Sentinels chosen outside the ranges these parameters take. Not3DSound makes a source 2D.
	/// Not2DSound leaves the stereo pan as it is.
	/// </summary>
	public const float		Not3DSound 					= 99f;
	// --------- UNITS MULTIPLIERS
	// - Distances
	public const float		MItoM			= 1609.3f;
	public const float		NMItoM			= 1852f;
	// - Speed
	public const float		MStoKMH			= 3.6f;
	public const float		MStoMPH			= 2.23694f;
	public const float		MStoKN			= 1.94384f;		// 1 nm/h = 1 knot
	// ** Converting
	public const float		MtoFT			= 3.28084f;
	public const float		MtoKM			= 1f / 1000f;
	public const float		MtoMI			= 1f / 1609.3f;
	public const float		MtoNMI			= 1f / 1852f;
	public const float		KMtoMI			= 0.62138814f;
	public const float		KMtoNMI			= 0.5399568f;
	public const float		KMHtoMS			= 1f / 3.6f;
	public const float		KMHtoMPH		= 0.6213722f;
	public const float		KMHtoKN			= 0.5399556f;
	/// <summary>
	/// 360 degrees per turn over 60 s, so 1000 rpm is 6000 deg/s.
	/// </summary>
	public const float		RPMtoDegS		= 6f;
	// --------- COLORS MULTIPLIERS
	public const float		ColorByteToFloat	= 1f / 255;
	// ------------------------------------------------------------ PUBLIC MEMBERS
	//	*** USEFUL REFERENCES TO ELEMENTS (used very often, to check only once)
	public static FollowCams						UseFollowCams;
	public static WorldContainer					UseWorldContainer;
	public static TimeWeatherManager				UseTimeWeatherMng;
	public static HeightGrid						UseHeightGrid;
	public static UIManager  						UseUIManager;
	public static PanelGame  						UseGamePanel;
	public static MissionsManager					UseMissionsMng;
	public static PathsManager						UsePathsManager;
	public static CommonSFXManager					UseSFXManager;
	public static CommonMatManager					UseMatManager;
	public static FuelingManager					UseFuelingManager;
	public static AmmoTargetsManager				UseAmmoTargetsMng;
	public static DamagedPartsManager				UseDamagedPartsMng;
	//	*** USEFUL VARIABLES
	public static float						UseScreenAspect;
	public static float						UseUIScreenHeight;
	public static float						Gravity;						// Gravity is the same throughout a scene
	public static Useful.UnitsStandard		UnitsMeasureStandard		= UnitsStandard.Metric;
	public static float						CollisionWarnTime;		// the time when we started showing the collision warning
	public static bool						BlobSahdows					= false;				// FOR MBSP
	public static bool						TerrainBump					= false;				// FOR MBSP
	// ---------------------------------------
	public static bool						IsRenderingInTexture	= false;
	// Stroke and shadows flashing animation - not public OUTSIDE THIS SCRIPT, but global USING THIS SCRIPT
	public static float						FlickerAnim;
	public static bool						FlickerOn;
	// ---------------------------------------
	public static bool						BreakpointTestFlag		= false;
	/// <summary>
	/// Shared by ReplaceSpeedAndFarDist and PrintCrashMarkersInfo, and both clear it first.
	/// </summary>
	public static StringBuilder				StrBuilder				= new StringBuilder(256);			// constructor sets a capacity
	// Update realDT script - very generic component, RealDTUpdate.cs
	private static RealDTUpdate				realDtUpdate			= null;
	// ------------------------------------------------------------ TAGS AND LAYERS
	public static string TagUntagged					= "Untagged";				// default
	public static string TagWreckNoDamageableCollisions	= "WNDC";
	public static string TagWreckMassColliderPrefix		= "WM";
	public static string TagStartsOff					= "SOFF";
	public static readonly string DefaultLayerName 					= "Default";
		static int		terrainLayer					= 0;
		public static readonly string TerrainsLayerName 				= "Terrains";
		static int		waterLayer						= 0;
		public static readonly string WaterLayerName					= "Water";
		static int		runwayLayer						= 0;
		public static readonly string RunwayLayerName 					= "Runway";
		static int		structuresLayer					= 0;
		public static readonly string StructuresLayerName 				= "Structures";
		static int		aircraftLayer					= 0;
		public static readonly string AircraftLayerName 				= "Aircraft";
		static int		vehiclesLayer					= 0;
		public static readonly string VehiclesLayerName 				= "Vehicles";
		static int		personsLayer					= 0;
		public static readonly string PersonsLayerName 					= "Persons";
		static int		proxyCollidersLayer				= 0;
		public static readonly string ProxyCollidersLayerName 			= "ProxyColliders";
		static int		proxyCollPersOnlyLayer			= 0;
		public static readonly string ProxyCollPersOnlyLayerName 		= "ProxyCollPersOnly";
		static int		cargoItemsLayer					= 0;
		public static readonly string CargoItemsLayerName 				= "CargoItems";
		static int		wrecksLayer						= 0;
		public static readonly string WrecksLayerName		 			= "Wrecks";
		static int		nearRenderLayer					= 0;
		static int		farRenderLayer					= 0;
		static int		ignoreCtrlLayer					= 0;
		static int		maskEnviro						= 0;
		static int		maskProxyFullPerson				= 0;
	// ------------------------------------------------------------ TOUCH CONTROLS
	public static readonly CultureInfo	CInfo			= CultureInfo.GetCultureInfo("en-US");
	public static readonly char[] SeparatorSpace 		= new char[] { ' ' };
	public static readonly char[] SeparatorSlash		= new char[] { '/' };
	public static readonly char[] SeparatorSemicolon 	= new char[] { ';' };
	public static readonly char[] SeparatorChars		= new char[] { ';', ',', '|', ' ', '\n' };
	public static MobileControlMethod	RollInputType;
	public static MobileControlMethod	RollOutputType;
	public static float		RollSmoothness;
	public static float		RollSensitivity;
	/// <summary>
	/// Filled by GenerateRollCurves. The array length sets the curve's resolution.
	/// </summary>
	public static Vector2[] RollInputOutput						= new Vector2[16];
	public static MobileControlMethod	PitchInputType;
	public static MobileControlMethod	PitchOutputType;
	public static bool		PitchInvert;
	public static float		PitchSmoothness;
	public static float		PitchSensitivity;
	public static Vector2[] PitchInputOutput					= new Vector2[16];
	public static MobileControlMethod	SteerInputType;
	public static bool		SteerDependsOnSpeed;
	public static bool		SteerSmooth;
	public static float		SteerSensitivity;
	public static float		MoveSensitivity;
	public static float		RotateSensitivity;
	// ------ tilt calibration
	public static bool					AutoCalibrate				= true;
	/// <summary>
	/// While this is identity, GetCalibratedTilt returns the raw acceleration.
	/// </summary>
	static Matrix4x4					tiltCalibrationMatrix		= Matrix4x4.identity;
	static float						averageElevationInput		= float.MinValue;
	// ------------------------------------------------------------ VOLUMES AND SOUND SOURCES
	// sound sources controlled from here (used to change volumes at the pause menu)
	static List<SoundData>				soundData 					= new List<SoundData>();
	/// <summary>
	/// Both start at 0 because the static constructor does not set them. Sources created before the
	/// first Change...MasterVolume call start silent.
	/// </summary>
	public static float					SoundMasterVolume			{ get; private set; }
	public static float					MusicMasterVolume			{ get; private set; }
	// --------------------
	// ------------------------------------------------------------ ALPHA FLASHING
	public static readonly Color 	ColorEmpty	= new Color(0f, 0f, 0f, 0f);
	// ------------------------------------------------------------ CRASH MONITORING
	static List<CrashMarker>		crashMarkers					= new List<CrashMarker>();
	public static bool				CrashMonitoringEnabled			= false;
	// --------------------
	// ------------------------------------------------------------ MAIN PROPS
	public static bool IsDesktopApp { get; private set; }							// FUNCTIONAL, only for INITIAL POINT OF VIEW
	public static bool UseTouchControls { get; set; }

	static Useful()
	{
		IsDesktopApp = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer ||
			Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXPlayer ||
			Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.OSXEditor;
		// Read once, the first time Useful is used. Later changes to Physics.gravity are not seen
		// here.
		Gravity = Physics.gravity.magnitude;
	}
	
	// -----------------------------------------------
	// ------------------ USEFUL PROPERTIES
	// - should always be used instead of UseMissionsMng.TempMissionObject.______
	// also UseMissionsMng.CrtMission.CrtControllable
	//
	// MISSIONS MANAGER
	public static GameObject	UseTempMissionObject
	{get{	return UseMissionsMng.TempMissionObject;}}
	public static Transform		UseTempMissionTransform
	{get{	return UseMissionsMng.TempMissionObject.transform;	}}
	public static Mission		UseCrtMission
	{get{	return UseMissionsMng.CrtMission;										}}
	public static Controllable	UseCrtControllable
	{get{	return UseMissionsMng.CrtMission.CrtControllable;						}}
	// GAME PANEL - Markers Display
	public static MarkersDisplay UseMarkDisplay
	{
		get
		{
			return UseGamePanel.MarkDisplay;
		}
	}
	// USEFUL FUNCTION FOR SHOWING WARNINGS ON GAME PANEL - warnings display
	public static void UseWarningMessage(WarningsDisplay.WarnType warnType)
	{
		UseGamePanel.WarnDisplay.OnDisplayWarning(warnType);
	}
	// USEFUL - Door for the infinite sky
	public static float  UseOriginY				// can test to see if it's set - OriginY>0, before FogControl.Start()
	{get{	return UseWorldContainer.OriginY;		}}
	public static float	 UseMaxViewingDistance
	{get{	return UseFollowCams.MaxViewingDistance;	}}
	// -----------------------------------------------
	// ------------------ USEFUL EVENTS
	public delegate void SimpleEventHandler();
	// -----------------------------------------------
	// ------------------ USEFUL METHODS
	// USEFUL - Should be used if EVERYTHING is important
	public static bool UseCustomItem(FFParamType itemType, GameObject gameObjReference = null)
	{
		// returns False if description is not to be changed
		string itemDescr = null;
		if (gameObjReference != null)
		{
			Mission.MsObj missionObj = UseCrtMission.GetMissionObject(gameObjReference);
			if (missionObj != null)
				itemDescr = missionObj.Description;
		}
		// itemDescr stays null when no object is passed or the object is not a mission object.
		return UseUIManager.UseCustomItem(itemType, itemDescr);
	}
	// USEFUL - for debugging in a nice way
	public static void UseDebugLabel(float debugValue)
	{
		UseGamePanel.DebugLabel.text = debugValue.ToString("F2");
	}
	// USEFUL - real dt
	public static float RealDT
	{get
	{
		// Unity's == reports a destroyed component as null. After the main camera is replaced, the
		// lookup runs again. There must be a main camera holding RealDTUpdate.
		if (realDtUpdate == null)
			realDtUpdate = Camera.main.GetComponent<RealDTUpdate>();		// the MAIN CAMERA, script called RealDTUpdate
		return realDtUpdate.RealDT;
	}}
	// USEFUL - mass extraction from the tags of colliders
	public static float ExtractMassFromCollidersTag(Collider coll)
	{
		string tag = coll.tag;
		if (tag.Length == 4)
			if (tag[0] == 'W' && tag[1] == 'M')
			{
				// OK
				int massIntPart = tag[2] - '0';
				int massFracPart = tag[3] - '0';
				// The tag must be "WM" followed by two digits. "WM25" reads as 2.5 and returns
				// 6.25. Any other tag returns -1.
				float mass = (float)massIntPart + 0.1f * (float)massFracPart;		// two digits mass, the first is the unit, the second, the 10th
				return mass * mass;																// the effect is exacerbated - more and more massive wrecks
			}
		return -1f;
	}
	// USEFUL - layer, tag extraction
	// *** LAYERS CACHING
	public static int TerrainsLayer
	{get
	{
		// A cached 0 means "not looked up yet". A name that maps to layer 0 is looked up on every
		// call, and an unknown name caches NameToLayer's -1.
		if (terrainLayer == 0)
			terrainLayer = LayerMask.NameToLayer(TerrainsLayerName);
		return terrainLayer;
	}}
	public static int WaterLayer
	{get
	{
		if (waterLayer == 0)
			waterLayer = LayerMask.NameToLayer(WaterLayerName);
		return waterLayer;
	}}
	public static int RunwayLayer
	{get
	{
		if (runwayLayer == 0)
			runwayLayer = LayerMask.NameToLayer(RunwayLayerName);
		return runwayLayer;
	}}
	public static int StructuresLayer
	{get
	{
		if (structuresLayer == 0)
			structuresLayer = LayerMask.NameToLayer(StructuresLayerName);
		return structuresLayer;
	}}
	public static int AircraftLayer
	{get
	{
		if (aircraftLayer == 0)
			aircraftLayer = LayerMask.NameToLayer(AircraftLayerName);
		return aircraftLayer;
	}}
	public static int VehiclesLayer
	{get
	{
		if (vehiclesLayer == 0)
			vehiclesLayer = LayerMask.NameToLayer(VehiclesLayerName);
		return vehiclesLayer;
	}}
	public static int PersonsLayer
	{get
	{
		if (personsLayer == 0)
			personsLayer = LayerMask.NameToLayer(PersonsLayerName);
		return personsLayer;
	}}
	public static int ProxyCollidersLayer
	{get
	{
		if (proxyCollidersLayer == 0)
			proxyCollidersLayer = LayerMask.NameToLayer(ProxyCollidersLayerName);
		return proxyCollidersLayer;
	}}
	public static int ProxyCollPersOnlyLayer
	{get
	{
		if (proxyCollPersOnlyLayer == 0)
			proxyCollPersOnlyLayer = LayerMask.NameToLayer(ProxyCollPersOnlyLayerName);
		return proxyCollPersOnlyLayer;
	}}
	public static int CargoItemsLayer
	{get
	{
		if (cargoItemsLayer == 0)
			cargoItemsLayer = LayerMask.NameToLayer(CargoItemsLayerName);
		return cargoItemsLayer;
	}}
	public static int WrecksLayer
	{get
	{
		if (wrecksLayer == 0)
			wrecksLayer = LayerMask.NameToLayer(WrecksLayerName);
		return wrecksLayer;
	}}
	public static int NearRenderLayer
	{get
	{
		if (nearRenderLayer == 0)
			nearRenderLayer = LayerMask.NameToLayer("NearRender");
		return nearRenderLayer;
	}}
	public static int FarRenderLayer
	{get
	{
		if (farRenderLayer == 0)
			farRenderLayer = LayerMask.NameToLayer("FarRender");
		return farRenderLayer;
	}}
	public static int IgnoreCtrlLayer
	{get
	{
		if (ignoreCtrlLayer == 0)
			ignoreCtrlLayer = LayerMask.NameToLayer("IgnoreControllables");
		return ignoreCtrlLayer;
	}}
	// ** masks, OR-ed layers, to use for collisions
	public static int MaskEnviro
	{get
	{
		// GetMask returns 0 when none of the names exist, and then it is rebuilt on every call.
		if (maskEnviro == 0)
			maskEnviro = LayerMask.GetMask(TerrainsLayerName, WaterLayerName, RunwayLayerName, StructuresLayerName);
		return maskEnviro;
	}}
	public static int MaskProxyFullPerson
	{get
	{
		if (maskProxyFullPerson == 0)
			maskProxyFullPerson = LayerMask.GetMask(ProxyCollidersLayerName, ProxyCollPersOnlyLayerName);
		return maskProxyFullPerson;
	}}
	// USEFUL - time string
	public static string TimeString(float timeInMinutes)
	{
		// calculate minutes and seconds
		int	minutes = Mathf.FloorToInt(timeInMinutes);
		// Seconds are truncated. 2.5 gives "02:30", 1.999 gives "01:59", and -0.5 gives "-01:30".
		// 100 minutes or more prints three digits.
		int	seconds = (int)((timeInMinutes - minutes) * 60);
		
		return string.Format("{0:00}:{1:00}", minutes, seconds);
	}
	// USEFUL - time string
	public static string TimeStringSec(float timeInSeconds)
	{
		return TimeString(timeInSeconds * SecondsToMinutes);
	}
	// USEFL ACCESSORS - set with "CalibrateTiltControl"
	public static bool IsTiltCalibrated
	{get; set;}
	
	// -----------------------------------------------
	// ------------------ TOUCH CONTROLS
	// --------------[   ROLL
	public static float GetRollOutput(float input)
	{
		// Mathf.Sign returns 1 for zero, so the graph only ever receives a value of zero or more.
		// The result then takes the sign of the input.
		float sign = Mathf.Sign(input);
		return sign * GetOutputFromGraph(sign * input, RollInputOutput);
	}
	// --------------[   PITCH
	public static float GetPitchOutput(float input)
	{
		float sign = Mathf.Sign(input);
		// PitchInvert flips only the final sign. The curve lookup is the same either way.
		return GetOutputFromGraph(sign * input, PitchInputOutput) * (PitchInvert ? -sign : sign);
	}
	public static float GetAverageElevationInput(float elevationInput, float lerp)
	{
		// float.MinValue means there is no previous value, so the first call returns the input
		// unchanged. After that, a previous 10, an input of 20 and lerp 0.25 give 12.5.
		if (averageElevationInput != float.MinValue)
			elevationInput = Mathf.Lerp(averageElevationInput, elevationInput, lerp);
		averageElevationInput = elevationInput;
		
		return elevationInput;
	}
	public static void ResetAverageElevationInput()
	{
		averageElevationInput = float.MinValue;
	}
	/// <summary>
	/// Builds a quadratic Bezier from (0,0) through graphPoint2 to graphPoint3 and samples it into
	/// RollInputOutput. For tilt input with a Circular output, sensitivity works in two halves.
	/// From 0 to 0.5 the end point rises from (90,90) to (90,150). From 0.5 to 1 it moves in from
	/// (90,150) to (36,150).
	/// </summary>
	public static void GenerateRollCurves()
	{
		
		Vector2 graphPoint3 = Vector2.zero;				// at input max
		float graphFactor = RollInputType != MobileControlMethod.Joystick ? RollAngleMaxInput : 1f;
		if (RollOutputType == MobileControlMethod.Circular)
		{
			float clamp1 = Mathf.InverseLerp(0.5f, 1f, RollSensitivity);
			float clamp2 = Mathf.InverseLerp(0f, 0.5f, RollSensitivity);
			graphPoint3 = new Vector2(Mathf.Lerp(1f, RollMedInputFactor, clamp1) * graphFactor, Mathf.Lerp(RollAngleMaxInput, RollMaxOutput, clamp2));
		}
		else
			graphPoint3 = new Vector2(Mathf.Lerp(1f, RollMedInputFactor, RollSensitivity) * graphFactor, 1f);
		
		Vector2 graphPoint1 = Vector2.zero;
		Vector2 graphPoint2 = Vector2.Lerp(graphPoint1, graphPoint3, RollMedInputFactor);
		// RollSmoothness 0 keeps the middle point on the straight line, at 0.4 of the way to the
		// end point. At 1 the middle point sits on the x axis at 0.4*graphFactor, which flattens
		// the start of the curve. Its x never passes graphPoint3.x, so the sampled x values keep
		// rising.
		graphPoint2 = graphPoint1 + Vector2.Lerp(graphPoint2 - graphPoint1, new Vector2(RollMedInputFactor * graphFactor, 0f), RollSmoothness);
		// -------- clean store
		for (int i = 0, iCnt = RollInputOutput.Length; i < iCnt; i++)
		{
			// i=0 gives (0,0) and the last index gives graphPoint3 exactly. The sample count comes
			// from the array length, which must be at least 2.
			float lerp = (float)i / (float)(iCnt - 1);
			RollInputOutput[i] = Vector2.Lerp(Vector2.Lerp(graphPoint1, graphPoint2, lerp), Vector2.Lerp(graphPoint2, graphPoint3, lerp), lerp);
		}
	}
	/// <summary>
	/// Same Bezier scheme as roll, but the middle point uses the roll factor 0.4 while the end
	/// point uses 0.2. With tilt input and sensitivity 1, graphPoint3.x is 0.2*90 = 18.
	/// </summary>
	public static void GeneratePitchCurves()
	{
		Vector2 graphPoint1 = Vector2.zero;				// center of the joystick / horizon
		Vector2 graphPoint2 = Vector2.zero;				// in relation with roll
		Vector2 graphPoint3 = Vector2.zero;				// at input max
		
		// pitch uses the same parameters for input-output, one type only allowed - the circular one
		float graphFactor = PitchInputType != MobileControlMethod.Joystick ? PitchAngleMaxInput : 1f;
		float graphFactorY = PitchOutputType != MobileControlMethod.TiltAndCircular ? PitchMaxOutput : 1f;
		graphPoint3 = new Vector2(Mathf.Lerp(1f, PitchMedInputFactor, PitchSensitivity) * graphFactor, graphFactorY);

		graphPoint2 = Vector2.Lerp(graphPoint1, graphPoint3, RollMedInputFactor); // force to be the same as the one for roll
		// The Min keeps the middle x at or below graphPoint3.x. With the 18 from the example above
		// it caps 36 down to 18, so x values stay ascending for GetOutputFromGraph.
		graphPoint2 = graphPoint1 + Vector2.Lerp(graphPoint2 - graphPoint1, new Vector2(Mathf.Min(graphPoint3.x, RollMedInputFactor * graphFactor), 0f), PitchSmoothness);
		// ------- clean store
		for (int i = 0, iCnt = PitchInputOutput.Length; i < iCnt; i++)
		{
			float lerp = (float)i / (float)(iCnt - 1);
			PitchInputOutput[i] = Vector2.Lerp(Vector2.Lerp(graphPoint1, graphPoint2, lerp), Vector2.Lerp(graphPoint2, graphPoint3, lerp), lerp);
		}
	}
	// --------------[   STEER
	public static float GetSteerOutput(float input, bool fromTilt = false)
	{
		// Tilt usually has a limited range, so we boost sensitivity a little bit
		float baseline = !fromTilt ? 1 : 2;
		// Example: input 0.3 with sensitivity 0.5 gives 0.45, or 0.2025 with SteerSmooth. From
		// tilt it gives 0.75, or 0.5625 with SteerSmooth.
		float sign = Mathf.Clamp(input * (baseline + SteerSensitivity), -1f, 1f);
		return !SteerSmooth ? sign : Mathf.Sign(input) * sign * sign;		// input < 0 => "-sign * sign", nonlinear - added smoothness
	}
	public static float GetMaxSteeringWheelAngle()
	{
		// Sensitivity 0 gives 135 degrees, 0.5 gives 90 and 1 gives 45. Higher sensitivity needs
		// less wheel turn.
		return Mathf.Lerp(MaxSteeringWheelAngle, MinSteeringWheelAngle, SteerSensitivity);
	}
	// --------------[   OTHER METHODS
	public static void InitiateGyro()
	{
	}
	public static void CalibrateTiltControl()
	{
		// -- from our g VECTOR (acceleration), create a plane normal vector
		Quaternion baseOrientation = Quaternion.FromToRotation(Vector3.back, Input.acceleration);
		// The inverse rotation maps the acceleration read now back onto Vector3.back. Holding the
		// device in this pose afterwards reads as (0,0,-|a|).
		tiltCalibrationMatrix = Matrix4x4.TRS(Vector3.zero, baseOrientation, Vector3.one).inverse;
		
		IsTiltCalibrated = true;
		
		// Clears the smoothing so values from before calibration are not blended in.
		ResetAverageElevationInput();
	}
	/// <summary>
	/// MultiplyVector applies only the rotation. Translation is ignored.
	/// </summary>
	public static Vector3 GetCalibratedTilt(ref bool getGyro)
	{
		// -- rotate our g VECTOR, as it acts as a plane normal vector - normals are not to be scaled - they transformed differently
		return tiltCalibrationMatrix.MultiplyVector(Input.acceleration);
	}
	// ------------------------------------------------------------ GENERAL CALCULATIONS
	public static bool IsOdd(int number)			// '%' (modulo) will not work with negative numbers
	{
		// The bit test also works for negatives: -3 & 1 is 1.
		return (number & 1) == 0 ? false : true;
	}
	public static int Sign(int number)
	{
		return (number < 0) ? -1 : 1;
	}
	public static int Sign(float number)
	{
		return (number >= 0) ? 1 : -1;
	}
	// Locale correct parsing stuff
	public static float TryParseFloat(string str)
	{
		float flVal;
		// The fixed en-US format reads '.' as the decimal point on any device locale. Thousands
		// separators are not allowed, so "1,000" fails. Any failure returns 0, the same as a real
		// "0".
		float.TryParse(str, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowExponent, CInfo.NumberFormat, out flVal);
		return flVal;
	}
	public static int TryParseInt(string str)
	{
		int val;
		// Uses the current culture, and returns 0 on failure or overflow.
		int.TryParse(str, out val);
		return val;
	}
	public static float Cross2D(Vector2 lhs, Vector2 rhs)
	{
		// Opposite sign to the usual lhs.x*rhs.y - lhs.y*rhs.x. (1,0) with (0,1) gives -1.
		return lhs.y * rhs.x - lhs.x * rhs.y;
	}
	public static float CrossInPlane(Vector3 lhs, Vector3 rhs)
	{
		// Equal to Vector3.Cross(lhs, rhs).y.
		return lhs.z * rhs.x - lhs.x * rhs.z;
	}
	// from a 3D vector (X, Y, Z), it returns another one (X, Z), useful for movements in the horizontal plane
	public static Vector2 GetPlanarVector2D(Vector3 vector, bool normalize = false)
	{
		if (normalize)
		{
			Vector2 vectorNorm = new Vector2(vector.x, vector.z);
			vectorNorm.Normalize();
			return vectorNorm;
		}
		return new Vector2(vector.x, vector.z);
	}
	public static Vector3 GetPlanarVector(Vector3 vector)
	{
		vector.y = 0;
		return vector;
	}
	public static Vector3 GetPlanarVector(Vector3 vector, bool normalize)
	{
		vector.y = 0;
		vector.Normalize();
		return vector;
	}
	public static float GetVectorHeading(Vector3 vector)
	{
		// Vector3.Angle gives 0..180, and negative x mirrors it to 180..360. (1,0,0) gives 90,
		// (-1,0,0) gives 270 and (0,0,-1) gives 180. A vertical vector gives 0.
		float cmpHeading = Vector3.Angle(Vector3.forward, GetPlanarVector(vector));	// use normal Angle function, not SignedAngle
		return vector.x >= 0 ? cmpHeading : 360 - cmpHeading;
	}
	// fast method for rotating a 90 deg vector in the horizontal plane, positive - clockwise, negative - counter-clicwise
	public static Vector3 RotateVectorInPlane90(Vector3 vector, float signTurn)
	{
		// A positive signTurn turns forward (0,0,1) into right (1,0,0), clockwise seen from above.
		// Zero returns the vector unchanged.
		if (signTurn < 0)
			return new Vector3(-vector.z, vector.y, vector.x);
		if (signTurn > 0)
			return new Vector3(vector.z, vector.y, -vector.x);
		return vector;
	}
	// rotate a vector about Y axis a certain angle (+ or -)
	public static Vector3 RotateVectorInPlane(Vector3 vector, float angle)
	{
		// method is bulletproof, for 2f*Vector most probably is faster
		float rotRad = -angle * Mathf.Deg2Rad;
		float sin = Mathf.Sin(rotRad);
		float cos = Mathf.Cos(rotRad);
		// The angle is negated so a positive angle turns clockwise seen from above, like a Unity Y
		// rotation. 90 turns (0,0,1) into (1,0,0).
		return new Vector3(cos * vector.x - sin * vector.z, vector.y, sin * vector.x + cos * vector.z);
	}
	// rotate a 2d vector an angle
	public static Vector2 RotateVector2D(Vector2 vector, float angle)
	{
		float rotRad = -angle * Mathf.Deg2Rad;
		float sin = Mathf.Sin(rotRad);
		float cos = Mathf.Cos(rotRad);
		// A positive angle turns clockwise in x-right, y-up axes. 90 turns (0,1) into (1,0).
		return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
	}
	// clamp an angle to a certain interval
	public static float ClampAngle(float angle, float lowerLimit = -360f)					// default value -> upperLimit = 360
	{
		// The result lies in [lowerLimit, 360], not in a symmetric range. -400 becomes -40 and 725
		// becomes 5. The number of loops grows with the size of the angle.
		while (angle < lowerLimit)
			angle += 360f;
		while (angle > 360)
			angle -= 360f;
		return angle;
	}
	// clamp an angle to (-180..180)
	public static float ClampAngle180(float angle)							// default value -> upperLimit = 360
	{
		// -190 becomes 170 and 270 becomes -90.
		angle = ClampAngle(angle);
		if (angle > 180)
			return angle - 360f;
		if (angle < -180)
			return 360f + angle;
		return angle;
	}
	// clamp an angle to a certain interval
	public static float ClampAngle(float angle, float min, float max)
	{
		// The angle is not brought into ±180 before clamping. 350 with limits -30..30 clamps to
		// 30, not -10.
		angle = ClampAngle(angle);
		return Mathf.Clamp(angle, min, max);
	}
	// from an array of probabilities, moving sum, choose a random bin
	public static int ChooseRandomFromArray(float[] arrayProbabilities, float sum = -1f)
	{
		// ** can send sum
		if (sum < 0f)
		{
			// need to calculate sum
			sum = 0;
			// A negative sum means "compute it here". Weights need not add up to 1; with {1,3},
			// bin 1 is picked about 3 times in 4.
			foreach (float probability in arrayProbabilities)
				sum += probability;
		}
		
		// ** method
		float aleaSelector = UnityEngine.Random.Range(0f, sum);			// always START from zero, could reach the upper END
		sum = 0;
		for (int i = 0; i < arrayProbabilities.Length; i++)
		{
			sum += arrayProbabilities[i];
			if (aleaSelector < sum)
				return i;							// found
		}
		// Also reached for an empty array or a sum larger than the weights, whatever weight bin 0
		// has.
		return 0;							// continue for not block case
		
	}
	// *** READABLE standard functions - not using dot product, for speed - maybe use float functions only for both String and Float?
	public static string HeadingString(float angle)
	{
		// Eight 45-degree sectors around N = 0 and E = +90, matching GetVectorHeading. Exactly
		// ±22.5 reads N, and 200 wraps to -160 and reads S.
		angle = ClampAngle180(angle);
		if (angle < -22.5f)
		{
			if (angle > -67.5f)			// -90 + 22.5
				return "N-W";
			if (angle > -112.5f)		// -90 - 22.5
				return "W";
			if (angle > -157.5f)		// -180 + 22.5
				return "S-W";
			else
				return "S";
		}
		else if (angle > 22.5f)
		{
			if (angle < 67.5f)			// 90 - 22.5
				return "N-E";
			if (angle < 112.5f)			// 90 + 22.5
				return "E";
			if (angle < 157.5f)			// 180 - 22.5
				return "S-E";
			else
				return "S";
		}
		return "N";
	}
	/// <summary>
	/// Graph x values must be ascending. Inputs past the last point return the last y, and inputs
	/// below the first point return graph[0].y. For points (0,0),(10,5),(20,20), x=15 gives 12.5
	/// and x=25 gives 20.
	/// </summary>
	public static float GetOutputFromGraph (float xInput, Vector2[] graph)
	{
		int index = graph.Length - 1;
		if (xInput >= graph[index].x)
			return graph[index].y;

		for (; index > 0; index--)
		{
			if (xInput >= graph[index-1].x)
			{
				float lerp = Mathf.InverseLerp(graph[index-1].x, graph[index].x, xInput);
				return Mathf.Lerp(graph[index-1].y, graph[index].y, lerp);
			}
		}
		return graph[0].y;
	}
	// *** SYSTEMS OF LINEAR EQUATIONS
	// ax * X + ay * Y = ac
	// bx * X + by * Y = bc
	public static Vector2 SolveTwoEquationsTwoUnknowns (float ax, float ay, float ac, float bx, float by, float bc)
	{
		// Both dividers below equal plus or minus the determinant ax*by - ay*bx. If its magnitude
		// is at or below SmallNumber, the result is (0,0), which looks the same as a real zero
		// solution. For x+y=3 and x-y=1 the result is (2,1).
		float solX, solY;
		// eliminate X - multipliers for both equations
		float signX = Mathf.Sign(ax * bx);
		float elimXMulA = bx * signX;
		float elimXMulB = -ax * signX;
		float dividerY = ay * elimXMulA + by * elimXMulB;
		// eliminate Y - multipliers for both equations
		float signY = Mathf.Sign(ay * by);
		float elimYMulA = by * signY;
		float elimYMulB = -ay * signY;
		float dividerX = ax * elimYMulA + bx * elimYMulB;
		// use the elimination with the largest divider
		if (Mathf.Abs(dividerY) >= Mathf.Abs(dividerX))
		{
			if (Mathf.Abs(dividerY) > SmallNumber)
			{
				solY = (ac * elimXMulA + bc * elimXMulB) / dividerY;
				// back substitute into the equation with the largest X coefficient
				if (Mathf.Abs(ax) > Mathf.Abs(bx))
					solX = Mathf.Abs(ax) > SmallNumber ? (ac - ay * solY) / ax : 0f;
				else
					solX = Mathf.Abs(bx) > SmallNumber ? (bc - by * solY) / bx : 0f;
			}
			else
				solX = solY = 0f;
		}
		else if (Mathf.Abs(dividerX) > SmallNumber)
		{
			solX = (ac * elimYMulA + bc * elimYMulB) / dividerX;
			// back substitute into the equation with the largest Y coefficient
			if (Mathf.Abs(ay) > Mathf.Abs(by))
				solY = Mathf.Abs(ay) > SmallNumber ? (ac - ax * solX) / ay : 0f;
			else
				solY = Mathf.Abs(by) > SmallNumber ? (bc - bx * solX) / by : 0f;
		}
		else
			solX = solY = 0f;
		return new Vector2(solX, solY);
	}
	// --------------[   Double precision
	public static Vector2 SolveTwoEquationsTwoUnknownsDouble (float ax, float ay, float ac, float bx, float by, float bc)
	{
		double solX, solY;
		// eliminate X - multipliers for both equations
		int signX = Math.Sign(ax * bx);
		double elimXMulA = bx * signX;
		double elimXMulB = -ax * signX;
		double dividerY = ay * elimXMulA + by * elimXMulB;
		// eliminate Y - multipliers for both equations
		int signY = Math.Sign(ay * by);
		double elimYMulA = by * signY;
		double elimYMulB = -ay * signY;
		double dividerX = ax * elimYMulA + bx * elimYMulB;
		// use the elimination with the largest divider
		if (Math.Abs(dividerY) >= Math.Abs(dividerX))
		{
			if (Math.Abs(dividerY) > SmallNumber)
			{
				solY = (ac * elimXMulA + bc * elimXMulB) / dividerY;
				// back substitute into the equation with the largest X coefficient
				if (Math.Abs(ax) > Math.Abs(bx))
					solX = Math.Abs(ax) > SmallNumber ? (ac - ay * solY) / ax : 0d;
				else
					solX = Math.Abs(bx) > SmallNumber ? (bc - by * solY) / bx : 0d;
			}
			else
				solX = solY = 0d;
		}
		else if (Math.Abs(dividerX) > SmallNumber)
		{
			solX = (ac * elimYMulA + bc * elimYMulB) / dividerX;
			// back substitute into the equation with the largest Y coefficient
			if (Math.Abs(ay) > Math.Abs(by))
				solY = Math.Abs(ay) > SmallNumber ? (ac - ax * solX) / ay : 0d;
			else
				solY = Math.Abs(by) > SmallNumber ? (bc - bx * solX) / by : 0d;
		}
		else
			solX = solY = 0d;
		return new Vector2((float)solX, (float)solY);
	}
	// ------------------------------------------------------------ DIMENSIONAL ANALYSIS
	// *** POSITION - Changing coordinates, including local position
	public static void ChangeTransformPos(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.position = ChangeVector3(transform.position, elemName, vals);
	}
	public static void ChangeTransformLocalPos(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.localPosition = ChangeVector3(transform.localPosition, elemName, vals);
	}
	// *** ROTATION
	public static void ChangeTransformForward(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.forward = ChangeVector3(transform.forward, elemName, vals);
	}
	public static void ChangeTransformEulers(Transform transform, ElemName elemName, params float[] vals)
	{
		// eulerAngles reads back in 0..360, so the elements left alone are rewritten in that form.
		// -10 becomes 350, which is the same rotation.
		transform.eulerAngles = ChangeVector3(transform.eulerAngles, elemName, vals);
	}
	public static void ChangeTransformLocalEulers(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.localEulerAngles = ChangeVector3(transform.localEulerAngles, elemName, vals);
	}
	// *** SCALE
	public static void ChangeTransformLocalScale(Transform transform, ElemName elemName, params float[] vals)
	{
		transform.localScale = ChangeVector3(transform.localScale, elemName, vals);
	}
	// *** 2D VECTOR, maybe RectTransform's
	public static Vector2 ChangeVector2(Vector2 p, ElemName elemName, params float[] vals)
	{
		// Z, XZ, YZ and XYZ leave the vector unchanged.
		switch (elemName)
		{
		case ElemName.X:
			p.x = vals[0];
			break;
		case ElemName.Y:
			p.y = vals[0];
			break;
		case ElemName.XY:
			p.x = vals[0];
			p.y = vals[1];
			break;
		}
		return p;
	}
	// *** 3D VECTOR (don't want to extend Vector3 - memory)
	public static Vector3 ChangeVector3(Vector3 p, ElemName elemName, params float[] vals)
	{
		// vals must hold one value per named element, so XZ with (5,7) sets x=5 and z=7.
		switch (elemName)
		{
		case ElemName.X:
			p.x = vals[0];
			break;
		case ElemName.Y:
			p.y = vals[0];
			break;
		case ElemName.Z:
			p.z = vals[0];
			break;
		case ElemName.XY:
			p.x = vals[0];
			p.y = vals[1];
			break;
		case ElemName.XZ:
			p.x = vals[0];
			p.z = vals[1];
			break;
		case ElemName.YZ:
			p.y = vals[0];
			p.z = vals[1];
			break;
		case ElemName.XYZ:
			p.x = vals[0];
			p.y = vals[1];
			p.z = vals[2];
			break;
		}
		return p;
	}
	// ------------------------------------------------------------ COORDINATE SYSTEM transformations
	//
	// *** TO AXIS SYSTEM
	public static void CreateAxisSystem(Quaternion rot, out Vector3 axisFwd, out Vector3 axisUp, out Vector3 axisRight)
	{
		axisFwd = rot * Vector3.forward;
		axisUp = rot * Vector3.up;
		axisRight = rot * Vector3.right;
	}
	// transform a WS world
	public static Vector3 TransformIntoAxisSystem(Vector3 posWS, Vector3 originWS, Vector3 axisFwd, Vector3 axisUp, Vector3 axisRight)
	{
		// Assumes orthonormal axes, as from CreateAxisSystem. The result is local (x,y,z) in the
		// order right, up, forward.
		Vector3 pos = posWS - originWS;
		return new Vector3(Vector3.Dot(pos, axisRight), Vector3.Dot(pos, axisUp), Vector3.Dot(pos, axisFwd));
	}
	// *** QUATERNION - available in Unity - do not need to create a system
	// TO COORDINATE system
	public static Vector3 TransformIntoQuaternionSystem(Vector3 posWS, Vector3 originWS, Quaternion rot)
	{
		Vector3 pos = posWS - originWS;
		return new Vector3(Vector3.Dot(pos, rot * Vector3.right),
		                   Vector3.Dot(pos, rot * Vector3.up),
		                   Vector3.Dot(pos, rot * Vector3.forward));
	}
	// FROM COORDINATE SYSTEM back
	public static Vector3 TransformOutOfQuaternionSystem(Vector3 posLocal, Vector3 originWS, Quaternion rot)
	{
		// Reverses TransformIntoQuaternionSystem. With origin (10,0,0) and rot 90 degrees about Y,
		// world (10,0,5) maps to (-5,0,0) and back.
		return originWS + rot * posLocal;
	}
	// -------------------------------- PIVOT MOVEMENTS, ROTATIONS IN AXIS SYSTEM
	// TRAVERSE - horizontal diff between pivot mobile axis, its parent, line of fire; negative - left
	public static float GetTraverseAngle(Transform pivot, Transform pivotParent = null)
	{
		if (pivotParent == null) pivotParent = pivot.parent;										// for some pivots, it may be useful to pass the pivot ancestor (if we have a chain of pivots)
		// The size comes from the right axes and the sign is positive when forward leans to the
		// parent's right. Aligned axes give +0. With no pivotParent the pivot must have a parent.
		return Vector3.Angle(pivot.right, pivotParent.right) * Mathf.Sign(Vector3.Dot(pivot.forward, pivotParent.right));		// negative - left, rotate pivot to align with its parent forward
	}
	// ELEVATION - vertical diff between pivot mobile axis, its parent; positive - up
	public static float GetElevationAngle(Transform pivot, Transform pivotParent = null)
	{
		if (pivotParent == null) pivotParent = pivot.parent;
		// Positive when forward leans toward the parent's up.
		return Vector3.Angle(pivot.up, pivotParent.up) * Mathf.Sign(Vector3.Dot(pivot.forward, pivotParent.up));
	}
	// ------------------------------ INTERSECTION - RAY PLANE
	public static float IntersectPlane(Vector3 pos, Vector3 dir, Transform planeTr, Vector4 extents)
	{
		// The sign of extents.w picks which side of the plane faces the ray. w also scales the
		// offset extents.z along planeTr.forward. extents.x and extents.y are half-sizes along
		// right and up.
		Vector3 normalPlane = planeTr.forward * extents.w;
		float divider = Vector3.Dot(dir, normalPlane);
		// Rays that are parallel to the plane, or travel the same way as the normal, return -1.
		if (divider > -0.000001f)
			return -1;
		Vector3 posPlane = planeTr.position + normalPlane * extents.z;
		// The distance is measured in multiples of dir's length. A plane behind pos gives a
		// negative value as well.
		float distance = -(Vector3.Dot(posPlane, -normalPlane) + Vector3.Dot(pos, normalPlane)) / divider;
		Vector3 intersect = (pos + distance * dir) - posPlane;
		divider = Vector3.Dot(intersect, planeTr.right);
		if (divider < -extents.x || divider > extents.x)
			return -1;
		divider = Vector3.Dot(intersect, planeTr.up);
		if (divider < -extents.y || divider > extents.y)
			return -1;
	
		return distance;
	}
	// ------------------------------ INTERCEPTION - RAY SPHERE
	public static Vector3 ComputeInterceptionPos(Vector3 ownPos, float ownSpeed, Transform target, Vector3 targetPos = default(Vector3))
	{
		// ** if we don't send a target position, it's the simplest one
		if (targetPos == default(Vector3))
			targetPos = target.position;
		// ** if the target is kinematic, no sure interception
		Rigidbody rb = target.GetComponent<Rigidbody>();													// will have root - PhysicalBehavior, with a non kinematic
		// By this point a zero targetPos has already been replaced by target.position. A real
		// target at the world origin is therefore treated as if no position was given. A target
		// with no Rigidbody, or a kinematic one, gets no lead.
		if (rb == null || rb.isKinematic)
			return targetPos;
		// ** else								// corrolary - if (2f * perpendicularRev > 0)
		Vector3 targetVelocity = rb.velocity;
		float targetSpeed = targetVelocity.magnitude;
		if (targetSpeed > 0.01f)
		{
			// ------------------------------------ interception possible (ownSpeed > 0)
			float speedRatio = ownSpeed / targetSpeed;
			Vector3 ownVector_wv = targetPos - ownPos;
			Vector3 ownVector_wv_n = targetVelocity / targetSpeed;
			float reverseProjModulus = Vector3.Dot(ownVector_wv, ownVector_wv_n);
			float perpendicularRev = ownVector_wv.sqrMagnitude - reverseProjModulus * reverseProjModulus;
			float sign = Mathf.Sign(reverseProjModulus);
			reverseProjModulus *= sign;			// never negative
			// ** choose an equation, ** NORMALLY THERE WILL BE TWO SOLUTIONS - when fired, we will see that, and will improve
			float a = speedRatio * speedRatio - 1f;
			float b = -2f * reverseProjModulus * sign;
			float c = -perpendicularRev - reverseProjModulus * reverseProjModulus;
			float d = (b * b) - (4 * a * c);
			// ** COEFFICIENTS ARE NEVER 0, ROOTS EXIST ONLY IF DISCRIMINANT IS >= 0
			float sqrd = (d > 0) ? Mathf.Sqrt(d) : 0;
			float sol1 = (-b + sqrd) / (2 * a);
			float sol2 = (-b - sqrd) / (2 * a);
			float timeDist = Mathf.Max(sol1, sol2);
			return targetPos + ownVector_wv_n * timeDist;
		}
		return targetPos;
	}
	// ------------------------------------------------------------ events STUFF
	// Values of FollowCams.AddEventReceiver's pos1Repos2 argument.
	public static class EventReceiverMessage
	{
		public const int WOR = 2; // world repositioned
	}
	// EVENT
	[Serializable]
	public struct EventReceivers
	{
		// Values sent to door-state receivers (read as cam1Doors2).
		public enum EventType
		{
			CockpitCanopyChanged = 1,
			DoorsChanged = 2
		}
		public GameObject ReceiverObject;
		// *** if the field is inactive, no event is send, and no receiver object is found
		public string CallbackFunction;
		// *** CONVENIENCE
		public bool IsInactive
		{get {return string.IsNullOrEmpty(CallbackFunction);}}
		public void SetObjectAndFunc(GameObject receiver, string function)
		{
			ReceiverObject = receiver;
			CallbackFunction = function;
		}
		// *** UTILITY
		public void SendMessage(object value = null, GameObject senderObject = null)
		{
			// directly send messages
			if (IsInactive)
				return;
			// A null value uses the overload with no argument, so the callback must take no
			// parameter. ReceiverObject falls back to senderObject, and with both null nothing is
			// sent.
			if (value != null)
			{
				if (ReceiverObject != null)
					ReceiverObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
				else if (senderObject != null)
					senderObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				if (ReceiverObject != null)
					ReceiverObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
				else if (senderObject != null)
					senderObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	public static int FindReceiverByFunctionName(EventReceivers[] evReceivers, string funcNameSearch)
	{
		for (int i = 0; i < evReceivers.Length; i++)
		{
			// Returns the first match only. A null or empty search matches an inactive entry.
			if (evReceivers[i].CallbackFunction == funcNameSearch)
			{
				return i;
			}
		}
		return -1;
	}
	public static int FindAndSetReceiver(EventReceivers[] evReceivers, string funcNameSearch, GameObject newReceiver, string newFunc)
	{
		for (int i = 0; i < evReceivers.Length; i++)
		{
			// Only the first matching entry is replaced.
			if (evReceivers[i].CallbackFunction == funcNameSearch)
			{
				evReceivers[i].SetObjectAndFunc(newReceiver, newFunc);
				return i;
			}
		}
		return -1;
	}
	// ------------------------------------------------------------ SOUNDS STUFF
	public static void PlayClickButtonSound()
	{
		UseUIManager.PlayClickButtonSound();
	}
	
	/// <summary>
	/// The temp source is parented, so it follows parentObj. It is never added to soundData, so its
	/// volume is fixed when it is created and later master volume changes do not reach it.
	/// </summary>
	public static void PlayOneSoundEffect(AudioClip clip, GameObject parentObj, Vector3 localPos,
		float volumeSelf, float pitch = 1f, float pan2D = Useful.Not2DSound,
		float dopplerLevel = Useful.Not3DSound, float minDist = 1f, float maxDist = 500, float delay = 0)
	{
		// Clears up memory after it
		GameObject tempGameObj = new GameObject("TempSFX");
		tempGameObj.transform.parent = parentObj.transform;
		tempGameObj.transform.localPosition = localPos;
		AudioSource tempAudioSource = tempGameObj.AddComponent<AudioSource>();
		tempAudioSource.clip = clip;
		tempAudioSource.loop = false;
		tempAudioSource.volume = volumeSelf * SoundMasterVolume;
		tempAudioSource.pitch = pitch;
		if (dopplerLevel != Useful.Not3DSound)
		{
			tempAudioSource.spatialBlend = 1f;
			tempAudioSource.dopplerLevel = dopplerLevel;
			tempAudioSource.minDistance = minDist;
			tempAudioSource.maxDistance = maxDist;
			tempAudioSource.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
			// Added 2D stereo sounds for UI and basic stuff
			tempAudioSource.outputAudioMixerGroup = UseSFXManager.InsideMixerGroup;
		}
		else
		{
			tempAudioSource.spatialBlend = 0f;
			if (pan2D != Useful.Not2DSound)
				tempAudioSource.panStereo =  pan2D;
		}
		if (delay == 0f)
			tempAudioSource.Play();
		else
		{
			// In Unity a lower priority number wins. Scheduled playback uses the DSP clock, so the
			// delay is not affected by Time.timeScale.
			tempAudioSource.priority = 10;
			tempAudioSource.PlayScheduled(AudioSettings.dspTime + delay);
		}
		// The lifetime covers the clip, the delay and a 0.1 s margin. It uses clip.length whatever
		// the pitch.
		GameObject.Destroy(tempGameObj, clip.length + delay + 0.1f);
	}
	
	public static AudioSource AddSoundEffect(GameObject owner, AudioClip clip, bool loop,
		float startVolumeSelf = 1, float startPitch = 1, bool playOnAwake = false, float pan2D = Useful.Not2DSound,
		float dopplerLevel = Useful.Not3DSound, float minDist = 1f, float maxDist = 500f)
	{
		AudioSource audioSrc = owner.AddComponent<AudioSource>();
		audioSrc.clip = clip;
		audioSrc.loop = loop;
		audioSrc.volume = startVolumeSelf * SoundMasterVolume;
		audioSrc.pitch = startPitch;
		audioSrc.playOnAwake = playOnAwake;
		if (dopplerLevel != Useful.Not3DSound)
		{
			audioSrc.spatialBlend = 1f;
			audioSrc.dopplerLevel = dopplerLevel;
			audioSrc.minDistance = minDist;
			audioSrc.maxDistance = maxDist;
			audioSrc.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
			// Added 2D stereo sounds for UI and basic stuff
			audioSrc.outputAudioMixerGroup = UseSFXManager.InsideMixerGroup;
		}
		else
		{
			audioSrc.spatialBlend = 0f;
			if (pan2D != Useful.Not2DSound)
				audioSrc.panStereo =  pan2D;
		}
		soundData.Add(new SoundData(audioSrc, startVolumeSelf));
		return audioSrc;
	}
	// --------------[   Music Sources
	public static AudioSource AddMusicSource(GameObject owner, AudioClip clip, float startVolumeSelf)
	{
		AudioSource audioSrc = owner.AddComponent<AudioSource>();
		audioSrc.clip = clip;
		audioSrc.loop = true;
		audioSrc.volume = startVolumeSelf * MusicMasterVolume;
		audioSrc.playOnAwake = false;
		audioSrc.spatialBlend = 0f;
		soundData.Add(new SoundData(audioSrc, startVolumeSelf, true));
		return audioSrc;
	}
	// ------------------------------------------------------------ AudioSources Manipulation
	// *** can remove based on references or clips
	public static void RemoveSoundSource(AudioSource audioSrc = null, AudioClip clip = null)
	{
		// delete from the soundData list and also destroy its AudioSource
		if (audioSrc != null)
		{
			// Only the AudioSource component is destroyed, not its GameObject. A null clip and a
			// null source together do nothing.
			int index = soundData.FindIndex(data => data.Source == audioSrc);
			if (index >= 0)
			{
				UnityEngine.Object.Destroy(soundData[index].Source);
				soundData.RemoveAt(index);
			}
		}
		else if (clip != null)
		{
			// Takes the first registered source using this clip.
			int index = soundData.FindIndex(data => data.Source.clip == clip);
			if (index >= 0)
			{
				UnityEngine.Object.Destroy(soundData[index].Source);
				soundData.RemoveAt(index);
			}
		}
	}
	// *** can add and remove free-standing AudioSources
	public static void RegisterSoundSource(AudioSource audioSrc)
	{
		// The current volume becomes VolumeSelf and the source is registered as non-music. Each
		// call scales the volume again and adds another entry.
		float vol = audioSrc.volume;
		audioSrc.volume *= Useful.SoundMasterVolume;
		soundData.Add(new SoundData(audioSrc, vol));
	}
	public static void UnregisterSoundSource(AudioSource audioSrc)
	{
		// The source keeps its scaled volume and is not destroyed.
		int index = soundData.FindIndex(data => data.Source == audioSrc);
		if (index >= 0)
			soundData.RemoveAt(index);
	}
	// *** Finding AudioSources
	public static AudioSource FindSoundSourceByClip(AudioClip clip)
	{
		int index = soundData.FindIndex(data => data.Source.clip == clip);
		return (index < 0) ? null : soundData[index].Source;
	}
	// ------------------------------------------------------------ VOLUMES
	public static void ChangeSoundSourceVolumeSelf(AudioSource audioSrc, float volumeSelf)
	{
		// Unregistered sources get volumeSelf * SoundMasterVolume without being stored.
		int index = soundData.FindIndex(data => data.Source == audioSrc);
		if (index >= 0)
		{
			float masterVolume = (!soundData[index].IsMusic) ? Useful.SoundMasterVolume : Useful.MusicMasterVolume;
			soundData[index].Source.volume = volumeSelf * masterVolume;
			soundData[index].VolumeSelf = volumeSelf;
		}
		else
			audioSrc.volume = volumeSelf * Useful.SoundMasterVolume;
	}
	
	public static void ChangeSoundSourceVolumeSelf(AudioClip clip, float volumeSelf)
	{
		// Only the first registered source using this clip is changed. An unknown clip does
		// nothing.
		int index = soundData.FindIndex(data => data.Source.clip == clip);
		if (index >= 0)
		{
			float masterVolume = (!soundData[index].IsMusic) ? Useful.SoundMasterVolume : Useful.MusicMasterVolume;
			soundData[index].Source.volume = volumeSelf * masterVolume;
			soundData[index].VolumeSelf = volumeSelf;
		}
	}
	
	public static void FadeOutSoundSourceVolumeSelf(AudioSource audioSrc, float lerp)
	{
		float vol;
		int index = soundData.FindIndex(data => data.Source == audioSrc);
		if (index >= 0)
		{
			// Each call moves VolumeSelf a fraction lerp toward 0. Per frame with lerp 0.1 that is
			// 1, 0.9, 0.81 and so on.
			vol = Mathf.Lerp(soundData[index].VolumeSelf, 0f, lerp);
			soundData[index].VolumeSelf = vol;
			vol *= (!soundData[index].IsMusic) ? Useful.SoundMasterVolume : Useful.MusicMasterVolume;
		}
		else
			vol = Mathf.Lerp(audioSrc.volume, 0f, lerp);
		audioSrc.volume = vol;
		
		// The test uses the volume after the master volume is applied, so a lower master volume
		// stops the sound sooner. VolumeSelf stays low after the stop.
		if (vol < 0.05f)
			audioSrc.Stop();
	}
	
	public static float GetSoundSourceVolumeSelf(AudioSource audioSrc)
	{
		int index = soundData.FindIndex(data => data.Source == audioSrc);
		// Unregistered sources return 0, not their actual volume.
		return (index < 0) ? 0f : soundData[index].VolumeSelf;
	}
	// ********* MASTER VOLUMES
	public static void ChangeSoundMasterVolume(float volume)
	{
		Useful.SoundMasterVolume = volume;
		// Music entries are skipped. They follow ChangeMusicMasterVolume.
		foreach (SoundData data in soundData)
			if (!data.IsMusic)
				data.Source.volume = data.VolumeSelf * volume;
	}
	
	public static void ChangeMusicMasterVolume(float volume)
	{
		Useful.MusicMasterVolume = volume;
		foreach (SoundData data in soundData)
			if (data.IsMusic)
				data.Source.volume = data.VolumeSelf * volume;
	}
	// ------------------------------------------------------------ UNITS STUFF
	public static float GetSpeedConversion()
	{
		// Multiplier from m/s: 100 m/s is 360 km/h, 223.7 mph or 194.4 kn. None falls to the
		// default branch, like the other switches here.
		switch (UnitsMeasureStandard)
		{
			case UnitsStandard.Metric:
				return MStoKMH;
			case UnitsStandard.Imperial:
				return MStoMPH;
			case UnitsStandard.Aviation:
			default:
				return MStoKN;
		}
	}
	public static float GetSpeedConversionFromKMH()
	{
		switch (UnitsMeasureStandard)
		{
			case UnitsStandard.Metric:
				return 1f;
			case UnitsStandard.Imperial:
				return KMHtoMPH;
			case UnitsStandard.Aviation:
			default:
				return KMHtoKN;
		}
	}
	/// <summary>
	/// Imperial and Aviation both use feet.
	/// </summary>
	public static float GetAltitudeConversion()
	{
		switch (UnitsMeasureStandard)
		{
			case UnitsStandard.Metric:
				return 1f;
			default:
				return MtoFT;
		}
	}
	/// <summary>
	/// close gives m or ft. Otherwise metres go to km, mi or nmi, so 5000 m is 5 km, 3.1 mi or 2.7
	/// nmi.
	/// </summary>
	public static float GetDistanceConversion(bool close = false)
	{
		if (!close)
		{
			switch (UnitsMeasureStandard)
			{
				case UnitsStandard.Metric:
					return MtoKM;
				case UnitsStandard.Imperial:
					return MtoMI;
				case UnitsStandard.Aviation:
				default:
					return MtoNMI;
			}
		}
		else
		{
			switch (UnitsMeasureStandard)
			{
				case UnitsStandard.Metric:
					return 1f;
				default:
					return MtoFT;
			}
		}
	}
	public static float GetDistanceConversionFromKM()
	{
		switch (UnitsMeasureStandard)
		{
			case UnitsStandard.Metric:
				return 1f;
			case UnitsStandard.Imperial:
				return KMtoMI;
			case UnitsStandard.Aviation:
			default:
				return KMtoNMI;
		}
	}
	/// <summary>
	/// None here means the current UnitsMeasureStandard.
	/// </summary>
	public static string GetSpeedUnitString(Useful.UnitsStandard units = Useful.UnitsStandard.None)
	{
		if (units == UnitsStandard.None)
			units = UnitsMeasureStandard;
		switch (units)
		{
			case UnitsStandard.Metric:
				return "km/h";
			case UnitsStandard.Imperial:
				return "mph";
			case UnitsStandard.Aviation:
			default:
				return "kn";
		}
	}
	public static string GetAltitudeUnitString()
	{
		switch (UnitsMeasureStandard)
		{
			case UnitsStandard.Metric:
				return "m";
			default:
				return "ft";
		}
	}
	public static string GetDistanceUnitString(bool close = false, Useful.UnitsStandard units = Useful.UnitsStandard.None)
	{
		if (units == UnitsStandard.None)
			units = UnitsMeasureStandard;
		if (!close)
		{
			switch (units)
			{
				case UnitsStandard.Metric:
					return "km";
				case UnitsStandard.Imperial:
					return "mi";
				case UnitsStandard.Aviation:
				default:
					return "nmi";
			}
		}
		else
		{
			switch (units)
			{
				case UnitsStandard.Metric:
					return "m";
				default:
					return "ft";
			}
		}
	}
	/// <summary>
	/// Non-metric standards only. Each "km" is read as a number only when digits sit right before
	/// it with exactly one space between. A following "/h" makes it a speed. In Imperial, "Fly 100
	/// km/h for 20 km" becomes "Fly 62 mph for 12 mi". "5km" and "5  km" are copied through
	/// unchanged.
	/// </summary>
	public static string ReplaceSpeedAndFarDist(string text)
	{
		// No need of logic for non-Metric systems
		if (UnitsMeasureStandard == UnitsStandard.Metric)
			return text;
		// For other measures, it's more complicated
		ArrayR<char> charValues = new ArrayR<char>(0, 4);
		ArrayR<string> substrElems = new ArrayR<string>(0, 8);
		int cursor = 0;
		int lastSubstrPos = 0;
		int textLength = text.Length;
		while (cursor < textLength)
		{
			// find an occurrence of " km", could be "km/h" as well
			cursor = text.IndexOf("km", cursor);
			// not found means we stop, but add the remainder substring if not empty as well
			if (cursor < 0)
			{
				substrElems.Add(text.Substring(lastSubstrPos, text.Length - lastSubstrPos));  
				break;
			}
			// get the char values backwards (caller can mix them)
			charValues.ClearCount();
			int beginDigits = cursor - 1;
			if (beginDigits >= 0 && text[beginDigits] == ' ')
			{
				beginDigits--;
				while (beginDigits >= 0)
				{
					if (Char.IsDigit(text[beginDigits]))
						charValues.Add(text[beginDigits]);
					else
						break;
					beginDigits--;
				}
			}
			// check for /h as well
			bool isSpeed = false;
			int checkCursor = cursor + 2;
			if (checkCursor < textLength)
			{
				if (text[checkCursor] == '/')
				{
					checkCursor++;
					if (checkCursor < textLength)
					{
						if (text[checkCursor] == 'h')
						{
							checkCursor++;
							isSpeed = true;
						}
					}
				}
			}
			cursor = checkCursor;
			// we found digits, so we modify it and store tge converted value
			if (charValues.Count > 0)
			{
				// first get a number
				StrBuilder.Remove(0, StrBuilder.Length);
				for (int i = charValues.Count - 1; i >= 0; i--)
				{
					StrBuilder.Append(charValues[i]);
				}
				// The digits were collected backwards, so the loop above reverses them. Passing
				// Count to ToString keeps any leftover buffer text out of the number.
				int cnvVal = Useful.TryParseInt(StrBuilder.ToString(0, charValues.Count));
				string units;
				if (isSpeed)
				{
					// The cast truncates toward zero, so 20 km gives 12.43 mi and is written as
					// 12.
					cnvVal = (int)(cnvVal * Useful.GetSpeedConversionFromKMH());
					units = Useful.GetSpeedUnitString();
				}
				else
				{
					cnvVal = (int)(cnvVal * Useful.GetDistanceConversionFromKM());
					units = Useful.GetDistanceUnitString();
				}
				// write converted value + units
				StrBuilder.Remove(0, StrBuilder.Length);
				StrBuilder.Append(cnvVal.ToString());
				StrBuilder.Append(" ");
				StrBuilder.Append(units);
				// store previous unmatched substring, even if null, plus the converted substring
				if (lastSubstrPos < beginDigits)
					substrElems.Add(text.Substring(lastSubstrPos, beginDigits - lastSubstrPos + 1));
				substrElems.Add(StrBuilder.ToString());
			}
			// no digits preceded our match, store the non-converted substring
			else
			{
				if (lastSubstrPos < cursor - 1)         // leaving space
					substrElems.Add(text.Substring(lastSubstrPos, cursor - lastSubstrPos));
			}
			// advance in the text
			lastSubstrPos = cursor;
		}
		// concatenate all the substrings
		StrBuilder.Remove(0, StrBuilder.Length);
		foreach (string s in substrElems)
		{
			StrBuilder.Append(s);
		}
		return StrBuilder.ToString();
	}
	// ------------------------------------------------------------ COLORS!
	// sources in RGB for input
	public static Color ColorFromInt(int r, int g, int b)
	{
		// Values are not clamped. (255,128,0) gives (1, 0.502, 0).
		return new Color((float)r * ColorByteToFloat, (float)g * ColorByteToFloat, (float)b * ColorByteToFloat);
	}
	public static Color ColorFromInt(int r, int g, int b, int a)
	{
		return new Color((float)r * ColorByteToFloat, (float)g * ColorByteToFloat, (float)b * ColorByteToFloat, (float)a * ColorByteToFloat);
	}
	public static Color ChangeColorElements(Color color, ColorElemName elemName, params float[] vals)
	{
		switch (elemName)
		{
			case ColorElemName.A:
				color.a = vals[0];
				break;
			case ColorElemName.R:
				color.r = vals[0];
				break;
			case ColorElemName.G:
				color.g = vals[0];
				break;
			case ColorElemName.B:
				color.b = vals[0];
				break;
			case ColorElemName.RGB:
				color.r = vals[0];
				color.g = vals[1];
				color.b = vals[2];
				break;
		}
		return color;
	}
	/// <summary>
	/// An int argument picks this overload, even for a literal. ChangeColorElements(c,
	/// ColorElemName.A, 1) sets alpha to 1/255, not 1.
	/// </summary>
	public static Color ChangeColorElements(Color color, ColorElemName elemName, params int[] vals)
	{
		switch (elemName)
		{
			case ColorElemName.A:
				color.a = vals[0] * ColorByteToFloat;
				break;
			case ColorElemName.R:
				color.r = vals[0] * ColorByteToFloat;
				break;
			case ColorElemName.G:
				color.g = vals[0] * ColorByteToFloat;
				break;
			case ColorElemName.B:
				color.b = vals[0] * ColorByteToFloat;
				break;
			case ColorElemName.RGB:
				color.r = vals[0] * ColorByteToFloat;
				color.g = vals[1] * ColorByteToFloat;
				color.b = vals[2] * ColorByteToFloat;
				break;
		}
		return color;
	}
	// multiply by a factor, like brighter and dimmer colors
	public static Color MultiplyColorRGB(Color color, float factor)
	{
		// Alpha is left as it is. No clamp is applied, so 0.8 * 1.5 gives 1.2.
		color.r = color.r * factor;
		color.g = color.g * factor;
		color.b = color.b * factor;
		return color;
	}
	// HSL to RGB
	public static Color HSLToRGB(float h, float s, float l)
	{
		// h, s and l are in 0..1. h=0, s=1, l=0.5 gives pure red (1,0,0).
		if (s == 0f)
			return new Color(l, l, l);
		if (l == 0f)
			return Color.black;
		float temp1 = (l < 0.5f) ? l * (1f + s) : l + s - l * s;
		float temp2 = 2 * l - temp1;
		// return
		return new Color(HueTransform(temp2, temp1, h + 0.33333f),
				HueTransform(temp2, temp1, h),
				HueTransform(temp2, temp1, h - 0.33333f));
	}
	private static float HueTransform (float p, float q, float t)
	{
		// t is wrapped at most once, so only h within one unit of 0..1 is brought back into range.
		if (t < 0) t++;
		else if (t > 1) t--;
		if (t < 0.166666f) return p + (q - p) * 6 * t;
		if (t < 1/2f) return q;
		if (t < 0.666666f) return p + (q - p) * (0.666666f - t) * 6;
		return p;
	}
	// alternate RGB conversion - from Wikipedia
	public static Color HSLToRGB2(float h, float s, float l)
	{
		// Gives the same red as HSLToRGB for h=0, s=1, l=0.5.
		float a = s * Mathf.Min(l, 1f - l);
		return new Color(HSLFunc((0 + h * 12) % 12, a, l),
			HSLFunc((8 + h * 12) % 12, a, l),
			HSLFunc((4 + h * 12) % 12, a, l));
	}
	private static float HSLFunc (float k, float a, float l)
	{
		return l - a * Mathf.Max(-1, Mathf.Min(new float[] { k - 3, 9 - k, 1 }));
	}
	// ------------------------------------------------------------ CRASH MONITORING
	// Instead of using Debug.Break to see in which part the scripts crash or behave strange, we use markers
	// - markers have a name, a branch and an iteration - to see what part of the code we are in, numerically,
	// in a debug way
	//
	// - IMPORTANT - scripts must call Useful.ResetAllCrashMarkersIterations() at their Update - to see if we
	// entered the debugged branch in iteration x = <number calls till Update>
	private class CrashMarker
	{
		public string						Name;
		public int							Branch;				// debug branch number
		public int							Iteration;
	}
	public static void ResetAllCrashMarkersIterations()
	{
		// Iteration counts hits since the last reset. While monitoring is off nothing is reset.
		if (Useful.CrashMonitoringEnabled)
			foreach (CrashMarker cm in crashMarkers)
				cm.Iteration = 0;
	}
	public static void SetCrashMarker(string name, int branch, bool printHere = false)
	{
		if (!Useful.CrashMonitoringEnabled)
			return;
		// Find it - "name" is unique (not "branch")
		int index = crashMarkers.FindIndex(cm => cm.Name == name);
		// Names are unique. A marker that is hit again moves to the end, so the most recent one
		// prints last.
		if (index >= 0)
		{
			// Exists, but move it at the bottom, so we won't waste searching if we found the marker iteration we want in a different branch
			CrashMarker cm = crashMarkers[index];
			cm.Branch = branch;
			cm.Iteration++;
			crashMarkers.RemoveAt(index);
			crashMarkers.Add(cm);
		}
		else
		{
			// New marker
			CrashMarker cm = new CrashMarker();
			cm.Name = name;
			cm.Branch = branch;
			cm.Iteration = 1;
			crashMarkers.Add(cm);
		}
		if (printHere)
			PrintCrashMarkersInfo();
	}
	public static void PrintCrashMarkersInfo()
	{
		StrBuilder.Remove(0, StrBuilder.Length);
		foreach (CrashMarker cm in crashMarkers)
			StrBuilder.AppendFormat("{0} | B:{1} | I:{2}\n", cm.Name, cm.Branch, cm.Iteration);
		Debug.Log(StrBuilder.ToString());
	}
	// ------------------------------------------------------------ INNER STRUCTURES
	// ------------------------------------ Value averager struct
	[Serializable]
	public sealed class Averager
	{
		// average of all points received
		public float CrtAverage;
		// Reset function with initialization options using start value
		public void Reset()
		{
			CrtAverage = 0f;
			CrtNumDataPoints = 0;
		}
		
		public void Reset(float startValue)
		{
			CrtAverage = startValue;
			CrtNumDataPoints = 1;
		}
		// *** AddDataPoint function with option to send a maximum number of data points
		public void AddDataPoint(float dataPoint)
		{
			// After Reset() the first point has weight 1/1 and becomes the average outright. After
			// Reset(10), adding 20 gives 15, and then adding 30 gives 20.
			CrtAverage += (dataPoint - CrtAverage) / ++CrtNumDataPoints;
		}
		
		/// <summary>
		/// The count stops rising at limitDataPoints-1, so after that every new point weighs
		/// 1/(limit-1). With limit 4 each point moves the average a third of the way, and old data
		/// fades away.
		/// </summary>
		public void AddDataPoint(float dataPoint, int limitDataPoints)
		{
			if (CrtNumDataPoints + 1 < limitDataPoints) CrtNumDataPoints++;
			CrtAverage += (dataPoint - CrtAverage) / CrtNumDataPoints;
		}
		// Number of data points calculated
		public int CrtNumDataPoints;
	}
	// ------------------------------------ Vector3 averager struct
	[Serializable]
	public sealed class AveragerVector3
	{
		// average of all points received
		public Vector3 CrtAverage;
		// Reset function with initialization options using start value
		public void Reset()
		{
			CrtAverage = Vector3.zero;
			CrtNumDataPoints = 0;
		}
		
		public void Reset(Vector3 startValue)
		{
			CrtAverage = startValue;
			CrtNumDataPoints = 1;
		}
		// *** AddDataPoint function with option to send a maximum number of data points
		public void AddDataPoint(Vector3 dataPoint)
		{
			float weight = 1f / ++CrtNumDataPoints;
			CrtAverage += (dataPoint - CrtAverage) * weight;
		}
		
		public void AddDataPoint(Vector3 dataPoint, int limitDataPoints)
		{
			if (CrtNumDataPoints + 1 < limitDataPoints) CrtNumDataPoints++;
			float weight = 1f / CrtNumDataPoints;
			CrtAverage += (dataPoint - CrtAverage) * weight;
		}
		// Number of data points calculated
		public int CrtNumDataPoints;
	}
	// ------------------------------------ Area struct
	[Serializable]
	public sealed class Area
	{
		public Transform CenterTrans;
		public Vector3 Extents;
		public bool CheckInside(Vector3 worldPos)
		{
			if (CenterTrans == null)
				return false;
			// The point is taken into local space with scale included, so Extents are in the
			// transform's own units. Points on the boundary count as inside.
			Vector3 refPoint = CenterTrans.InverseTransformPoint(worldPos);
			if (refPoint.x < -Extents.x || refPoint.x > Extents.x ||
			    refPoint.y < -Extents.y || refPoint.y > Extents.y ||
			    refPoint.z < -Extents.z || refPoint.z > Extents.z)
				return false;
			return true;
		}
	}
	// ------------------------------------ VOLUME sound data
	private sealed class SoundData
	{
		public AudioSource						Source;
		public float							VolumeSelf;				// store this, so we don't need to dive down into components - if(!) we change manually volumes
		public bool								IsMusic;				// use different master volumes for extremes

		public SoundData(AudioSource source, float volumeSelf, bool isMusic = false)
		{
			Source = source;
			// for audio sources modified by designer
			VolumeSelf = volumeSelf;
			IsMusic = isMusic;
		}
	}
	// ------------------------------------ Colors
	public enum ColorElemName
	{
		A, R, G, B, RGB
	}
	
	// ------------------------------------ DIMENSIONAL ANALYSIS
	// "elemName" WILL REPRESENT PROMPTS USED TO CHANGE PARTS OF A VECTOR
	public enum ElemName
	{
		X, Y, Z, XY, XZ, YZ, XYZ
	}
	// ------------------------------------ MOBILE INPUT SCHEMES
	public enum MobileControlMethod
	{
		// Roll and Steer - Joystick, Tilt, TiltAndJoystick
		// Roll and Pitch - Circular, TiltAndCircular
		Joystick,
		Tilt,
		/// <summary>
		/// TiltAndJoystick equals Tilt, so the next members are Circular = 2, TiltAndCircular = 3
		/// and Elevation = 4. Aliases share values and cannot have separate case labels.
		/// </summary>
		TiltAndJoystick = Tilt,
		Circular,
		TiltAndCircular,
		// Pitch
		Elevation,
		// Alternate names
		Angle = Circular,
		AngSpeed = TiltAndCircular
	}
	// units of measure
	public enum UnitsStandard
	{
		Metric, Aviation, Imperial,
		/// <summary>
		/// None only marks "use the current standard" in the unit-string methods.
		/// </summary>
		None = 99
	}
}
