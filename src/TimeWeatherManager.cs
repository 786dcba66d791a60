/*
 * Drives a scene's sky, lighting, fog, water and weather from two lists of presets, one for time
 * of day and one for weather. Applying a time-of-day preset sets the dome texture, fog colour,
 * ambient light, main light and water materials, then rebuilds the dome and water meshes. Applying
 * a weather preset sets fog density, the lightning particle system and the wind transform. Each
 * frame the water wave offsets are advanced and, while the weather has lightning, flashes are
 * emitted with thunder sounds, after which the lights are restored from the current time-of-day
 * preset. The current presets `crtTDPreset` and `crtWPreset` are shared by all properties and
 * updates, so a preset of each kind must be applied (Start does this) before they are read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Unity also runs this component's callbacks in the editor, so Update and the wave animation run
/// outside play mode; Awake only destroys the editor collider when the application is playing.
/// </summary>
[ExecuteInEditMode]
public class TimeWeatherManager : MonoBehaviour
{
    /// <summary>
    /// Picked from fog density by GetVisibilityDescription, from densest (Low) to clearest
    /// (Optimal).
    /// </summary>
    public enum VisibilityDescr
    {
        Low,
        Limited,
        Moderate,
        Optimal
    }

    /// <summary>
    /// Picked by GetTimeOfDayDescription from the preset's light azimuth, elevation and render
    /// mode.
    /// </summary>
    public enum TimeOfDayDescr
    {
        Sunrise,
        Morning,
        Noon,
        Day,
        Evening,
        Sunset,
        Night
    }

    public enum Season
    {
        Summer,
        Autumn,
        Winter,
        Sprimg
    }

    /// <summary>
    /// Values are distinct powers of two so they can be OR-ed together; Clear is 0, meaning no flag
    /// is set.
    /// </summary>
    [Flags]
    public enum WeatherDescr
    {
        Clear = 0,
        Rain = 1,
        Snow = 2,
        Wind = 4,
        Lightning = 8,
        Light = 16,
        Heavy = 32,
        Mild = 64,
        Strong = 128
    }


    #region Presets
    /// <summary>
    /// A snapshot of the sky and lighting state. EditorModifyTimeOfDayPreset fills it from the
    /// scene and ApplyTimeOfDayPreset writes it back; UniqueId is the lookup key.
    /// </summary>
    [Serializable]
    public sealed class TimeOfDayPreset
    {
        public string Description;
        public int UniqueId;
        /// <summary>
        /// Name of a texture loaded from Resources under the DomeTextures folder; the same name
        /// with "L" appended is loaded as the water's luminance reflection texture.
        /// </summary>
        public string DomeTexName;
        /// <summary>
        /// Degrees around Y applied to the dome's parent; the water receives the same angle as sine
        /// and cosine in its shader.
        /// </summary>
        public float DomeAndWaterRotation;

        public Color FogColor;
        public Color AmbientLightColor;
        public Color AmbientEquatorLightColor;
        public Color AmbientGroundLightColor;
        public float AmbientLightIntensity;

        /// <summary>
        /// Y rotation in degrees of the main light's parent; GetTimeOfDayDescription reads time of
        /// day from it with thresholds at 120, 160, 200 and 250.
        /// </summary>
        public float LightContainerAzimuth;
        public float MainLightElevation;
        public Color MainLightColor;
        public float MainLightIntensity;
        public float MainLightShadow;
        /// <summary>
        /// True means the main light is forced per-pixel, false per-vertex; false is also what
        /// IsNight and GetTimeOfDayDescription treat as night.
        /// </summary>
        public bool MainLightPerPixel;

        public Color WaterHorizonColor;
        public float WaterReflectiveRadius;
        public Color WaterShadowColor;
        public float WaterShadowIntensity;


        public TimeOfDayPreset()
        {
        }

        public TimeOfDayPreset(int uniqueId, string description)
        {
            UniqueId = uniqueId;
            Description = description;
        }
    }

    /// <summary>
    /// Weather snapshot. Fog density goes to RenderSettings, Lightning enables flashes and sets how
    /// often they come, and WindForce drives the Wind transform.
    /// </summary>
    [Serializable]
    public sealed class WeatherPreset
    {
        public string Description;
        public int UniqueId;
        
        public float FogDensity;
        public float Rain;
        public float Snow;
        /// <summary>
        /// Above 0 enables lightning; it is also the Lerp factor between the longest and shortest
        /// interval between flashes, so 1 gives the most frequent strikes.
        /// </summary>
        public float Lightning;
        /// <summary>
        /// Its direction becomes the Wind transform's forward and its magnitude the transform's X
        /// scale; strength is taken as magnitude minus 1, so (0, 0, 5) gives strength 4.
        /// </summary>
        public Vector3 WindForce;
        
        public WeatherPreset()
        {
        }

        public WeatherPreset(int uniqueId, string description)
        {
            UniqueId = uniqueId;
            Description = description;
        }

        public float GetWindHeading()
        {
            return Useful.GetVectorHeading(WindForce);
        }

        public float GetWindStrengthNormalized()
        {
            // InverseLerp clamps to 0..1. A magnitude of 1 or less gives 0, and 10 or more gives
            // 1; magnitude 5 gives 4 / 9, about 0.44.
            return Mathf.InverseLerp(0.0f, TimeWeatherManager.MaxWindStrength, WindForce.magnitude - 1.0f);
        }
    }

    /// <summary>
    /// One thunder clip that UpdateLightning can pick; the chosen instance is handed to the Thunder
    /// component of a newly spawned prefab.
    /// </summary>
    [Serializable]
    public class ThunderSound
    {
        public AudioClip Clip;
        [Range(0.0f, 1.0f)]
        public float Volume;
        [Range(0.0f, 2.0f)]
        public float BuildupTime;
        [Range(-1, 1)]
        public int SideFactor;
        [Range(0, 2)]
        public int DistFactor;

        /// <summary>
        /// Counts how often this sound has been picked; UpdateLightning prefers the sounds with the
        /// fewest plays so the clips take turns.
        /// </summary>
        [HideInInspector]
        public int NumPlays;
    }
    #endregion


    /// <summary>
    /// Radius of the water mesh's inner ring; the outer ring lies at MaxRadius.
    /// </summary>
    private const float WaterMinRadius = 2000.0f;
    /// <summary>
    /// How far the dome's outer ring is lowered below the horizon plane.
    /// </summary>
    private const float DownOffset = 100.0f;

    /// <summary>
    /// Number of radial segments in both generated meshes; each mesh has 2 * 36 + 1 = 73 vertices.
    /// </summary>
    private const int NumDivisions = 36;
    private const int AngDivision = 10;

    /// <summary>
    /// Radial UV distances from the texture centre (0.5, 0.5) for the dome's outer and inner rings;
    /// 0.495 keeps the outer ring just inside the 0..1 range.
    /// </summary>
    private const float DirUVLengthFull = 0.495f;
    private const float DirUVLengthHalf = 0.2475f;

    /// <summary>
    /// Deepest the underwater object is kept below the water surface while the camera dives
    /// further; see OnMainCameraMoved.
    /// </summary>
    private const float UnderwaterDepthMove = 50.0f;

    /// <summary>
    /// Wind strength mapped to 1 when normalised, which is a Wind X scale or WindForce magnitude of
    /// 10.
    /// </summary>
    public const float MaxWindStrength = 9.0f;

    /// <summary>
    /// Dome radius, water outer radius and the distance at which the lights are placed from their
    /// container; InstantDomeModification also divides by it.
    /// </summary>
    private static float MaxRadius = 28000.0f;

    /// <summary>
    /// Tangent along +X with handedness 1, given to every water vertex.
    /// </summary>
    private static readonly Vector4 TangentWater = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
    private static readonly string SubFolderDomeTextures = "DomeTextures/";


    #region EditorVariables

    /// <summary>
    /// Its parent serves as the azimuth container, so the light must have a parent.
    /// </summary>
    public Light MainLight;
    /// <summary>
    /// Second directional transform that follows the main light's azimuth but never drops below 25
    /// degrees of elevation.
    /// </summary>
    public Transform LimitedLightDir;

    public MeshFilter DomeMesh;

    public MeshFilter WaterMesh;
    public Material WaterMaterial;
    public Material ShadowOnWaterMaterial;
    /// <summary>
    /// Used only in the editor; Awake deactivates and destroys it when the application is playing.
    /// </summary>
    public GameObject EditorWaterCollider;

    public Transform Underwater;
    public Material UnderwaterMaterial;
    public Material UnderwaterCapMaterial;
    public Color DefaultUnderwaterColor;

    /// <summary>
    /// Its forward is the wind direction and its local X scale is the strength plus 1; the
    /// properties below read both.
    /// </summary>
    public Transform Wind;
    public AudioClip WindySoundClip;
    public float WindySoundMaxVolume;

    /// <summary>
    /// Range of distances from the camera at which lightning flashes are placed.
    /// </summary>
    public float LgtnMinRange = 2000f;
    public float LgtnMaxRange = 20000f;
    public float LgtnMinTimespan = 1.0f;
    public float LgtnMaxTimespan = 10.0f;
    /// <summary>
    /// Random amount, plus or minus, added to each interval between flashes.
    /// </summary>
    public float LgtnVarTimespan = 0.9f;
    public float LgtnPartLifetimeMin = 0.2f;
    public float LgtnPartLifetimeMax = 0.4f;
    /// <summary>
    /// Range of particle sizes for a flash; the size also raises the particle, whose centre sits
    /// 0.45 times the size above the world origin's Y.
    /// </summary>
    public float LgtnPartSizeMin = 4000f;
    public float LgtnPartSizeMax = 6000f;

    public ParticleSystem Lightning;
    public ThunderSound[] ThunderSounds;
    public GameObject ThunderPrefab;

    [Space(5f)] public List<TimeOfDayPreset> TimeOfDayPresets;
    [Space(5f)] public List<WeatherPreset> WeatherPresets;

    /// <summary>
    /// The presets currently applied; properties and UpdateLightning read them, so they must be set
    /// before those run.
    /// </summary>
    [HideInInspector] [SerializeField] private TimeOfDayPreset crtTDPreset;
    [HideInInspector] [SerializeField] private WeatherPreset crtWPreset;
    /// <summary>
    /// Read only in ConstructMeshes: the per-segment rotation and the start directions of the
    /// water/outer ring and the dome's inner ring, so their stored values set the mesh shape.
    /// </summary>
    [HideInInspector] [SerializeField] private Quaternion rotDivision;
    [HideInInspector] [SerializeField] private Vector3 dir45H;
    [HideInInspector] [SerializeField] private Vector3 dir45Up;
    #endregion

    #region Properties

    public float WindStrength
    {
        get
        {
            // The Wind transform's X scale minus 1, matching how WeatherPreset measures strength;
            // not clamped, so a scale below 1 gives a negative value.
            return Wind.localScale.x - 1.0f;
        }
    }

    public float WindStrengthNormalized
    {
        get
        {
            return Mathf.InverseLerp(0.0f, MaxWindStrength, WindStrength);
        }
    }

    public Vector3 WindDirection
    {
        get
        {
            return Wind.forward;
        }
    }

    public Vector3 WindForceVector
    {
        get
        {
            // Its length is the strength, not the raw WindForce magnitude: a preset WindForce of
            // (0, 0, 5) gives a vector of length 4.
            return WindDirection * WindStrength;
        }
    }

    public float PerceivedLightIntens
    {
        get
        {
            Color mainColor = crtTDPreset.MainLightColor;
            float mainInt = crtTDPreset.MainLightIntensity;
            Color ambColor = crtTDPreset.AmbientLightColor;
            float ambInt = crtTDPreset.AmbientLightIntensity;
            // Sums the RGB channels of each colour, multiplies each sum by its intensity and
            // divides by 6, so white main and ambient lights at intensity 1 give (3 + 3) / 6 = 1.
            return (mainInt * (mainColor.r + mainColor.g + mainColor.b) + ambInt * (ambColor.r + ambColor.g + ambColor.b)) / 6.0f;
        }
    }

    public bool IsNight
    {
        get
        {
            // A main light that is not forced per-pixel counts as night.
            return !crtTDPreset.MainLightPerPixel;
        }
    }

    public bool IsFoggy
    {
        get
        {
            // Same threshold at which GetVisibilityDescription drops from Moderate to Limited.
            return crtWPreset.FogDensity > 0.0004f;
        }
    }

    /// <summary>
    /// Updated only by ApplyWeatherPreset when it is called with isMission set.
    /// </summary>
    public bool LowLighting
    {
        get;
        private set;
    }

    /// <summary>
    /// Reset to 0 on each time-of-day apply and increased on each lightning flash and each light
    /// restore that follows it, so it counts light changes since the last apply.
    /// </summary>
    public int LightModificationCount
    {
        get;
        private set;
    }

    #endregion


    #region UnityMethods

    /// <summary>
    /// Half-width in degrees of the azimuth window, around the camera's forward, in which flashes
    /// appear; UpdateLightning narrows it after side flashes and resets it after frontal ones.
    /// </summary>
    private float angHalfRangeLightning = 160f;

    /// <summary>
    /// Registers this instance with Useful before other components use it.
    /// </summary>
    private void Awake()
    {
        Useful.UseTimeWeatherMng = this;
        if (Application.isPlaying)
        {
            EditorWaterCollider.SetActive(false);
            Destroy(EditorWaterCollider);
        }
    }

    /// <summary>
    /// Applies the presets with id 0, or the first entry of each list when no preset has that id;
    /// the weather is applied without isMission, so neither LowLighting nor the wind sound is set
    /// here.
    /// </summary>
    private void Start()
    {
        ApplyTimeOfDayPreset(0);
        ApplyWeatherPreset(0, false);
    }

    #endregion


    #region TimeOfDayMethods

    /// <summary>
    /// Trovo il preset corrispondente al Id specificato
    /// </summary>
    /// <param name="uniqueId">Id Univoco del preset da ricercare</param>
    /// <returns>Il preset richiesto; se non trovato restituisce il primo preset</returns>
    public TimeOfDayPreset GetTimeOfDayPreset(int uniqueId)
    {
        // List.Find returns null when no id matches, so the first preset is used instead; an empty
        // list throws on the index.
        TimeOfDayPreset preset = TimeOfDayPresets.Find(p => p.UniqueId == uniqueId);
        if (preset == null)
        {
            preset = TimeOfDayPresets[0];
        }
        return preset;
    }

    /// <summary>
    /// Applico il preset temporale corrispondente al Id specificato
    /// </summary>
    /// <param name="uniqueId">Id Univoco del preset da applicare</param>
    public void ApplyTimeOfDayPreset(int uniqueId)
    {
        // Resets the dome scale to 1 before the new preset is applied.
        InstantDomeModification();

        crtTDPreset = GetTimeOfDayPreset(uniqueId);

        Texture2D domeTex = Resources.Load<Texture2D>(SubFolderDomeTextures + crtTDPreset.DomeTexName);
        DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture = domeTex;
        // Rotates only the dome's parent around Y; the water gets the same angle through its
        // shader in SetLightParamsFromPreset.
        Useful.ChangeTransformEulers(DomeMesh.transform.parent, Useful.ElemName.Y, new [] { crtTDPreset.DomeAndWaterRotation });

        RenderSettings.fogColor = crtTDPreset.FogColor;

        float ambIntens = crtTDPreset.AmbientLightIntensity;
        // Ambient colours are multiplied by the intensity and ambientIntensity is then fixed at 1,
        // so the intensity is applied once. EditorModifyTimeOfDayPreset reads these values back,
        // so a captured preset holds the multiplied colours and an intensity of 1.
        RenderSettings.ambientSkyColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientLightColor, ambIntens);
        RenderSettings.ambientEquatorColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientEquatorLightColor, ambIntens);
        RenderSettings.ambientGroundColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientGroundLightColor, ambIntens);
        RenderSettings.ambientIntensity = 1.0f;

        // Passes the dome texture so the water reflects the same image.
        SetLightParamsFromPreset(true, domeTex);

        // underwater
        Color underColor = DefaultUnderwaterColor * PerceivedLightIntens;
        // Multiplying a Color by a float also scales its alpha, so alpha is set back to 1 for the
        // underwater materials.
        underColor = Useful.ChangeColorElements(underColor, Useful.ColorElemName.A, new[] { 1f });
        UnderwaterMaterial.SetColor("_Color", underColor);
        UnderwaterCapMaterial.SetColor("_Color", underColor);

        // forced
        ConstructMeshes();
    }

    /// <summary>
    /// Sets the main and limited lights from crtTDPreset. Called with true from
    /// ApplyTimeOfDayPreset, which also loads the water textures and resets the modification
    /// counter; called with false by UpdateLightning to restore the lights after a flash.
    /// </summary>
    private void SetLightParamsFromPreset(bool onApplyTimeOfDay, Texture2D domeTex = null)
    {
        Transform mainLightTrans = MainLight.transform;

        // main light container rotation (azimuth)
        mainLightTrans.parent.rotation = Quaternion.Euler(0.0f, crtTDPreset.LightContainerAzimuth, 0.0f);

        // main light elevation
        mainLightTrans.localRotation = Quaternion.AngleAxis(crtTDPreset.MainLightElevation, Vector3.right);
        // Places the light at dome radius behind its facing direction, as seen from the container.
        mainLightTrans.position = mainLightTrans.parent.position - mainLightTrans.forward * MaxRadius;

        // main light data
        MainLight.color = crtTDPreset.MainLightColor;
        MainLight.intensity = crtTDPreset.MainLightIntensity;
        MainLight.shadowStrength = crtTDPreset.MainLightShadow;
        MainLight.renderMode = crtTDPreset.MainLightPerPixel ? LightRenderMode.ForcePixel : LightRenderMode.ForceVertex;

        // limitedvis dir light
        LimitedLightDir.localRotation = Quaternion.AngleAxis(Mathf.Max(25.0f, crtTDPreset.MainLightElevation), Vector3.right);
        // Clamped to at least 25 degrees: with the sun at 10 degrees this light stays at 25.
        LimitedLightDir.position = mainLightTrans.parent.position - LimitedLightDir.forward * MaxRadius;

        // water
        if (onApplyTimeOfDay)
        {
            LightModificationCount = 0;

            // water material data
            float radRotation = crtTDPreset.DomeAndWaterRotation * Mathf.Deg2Rad;
            // x and y hold the sine and cosine of the water rotation and z the reflective radius;
            // a rotation of 90 degrees gives (1, about 0, radius, 0).
            Vector4 reflectData = new Vector4(Mathf.Sin(radRotation), Mathf.Cos(radRotation), crtTDPreset.WaterReflectiveRadius);

            // The luminance texture shares the dome texture's name with "L" added, so a dome
            // texture "Dusk" needs a "DuskL" beside it.
            string reflLumFileName = crtTDPreset.DomeTexName + "L";
            Texture2D domeLumiTex = Resources.Load<Texture2D>(SubFolderDomeTextures + reflLumFileName);
            WaterMaterial.SetColor("_Color", crtTDPreset.WaterHorizonColor);
            WaterMaterial.SetTexture("_ReflectiveTex", domeTex);
            WaterMaterial.SetTexture("_ReflectiveLum", domeLumiTex);
            WaterMaterial.SetVector("_ReflectSinCosRad", reflectData);
        }
        else
        {
            ++LightModificationCount;
        }

        // shadow water material data
        ShadowOnWaterMaterial.SetColor("_ShadowColor", crtTDPreset.WaterShadowColor);
        ShadowOnWaterMaterial.SetFloat("_ShadowIntens", crtTDPreset.WaterShadowIntensity);
    }

    /// <summary>
    /// Points the main light away from a lightning flash and sets it to fixed flash values: white,
    /// intensity 2, full shadow, per-pixel, with a black water shadow at 0.8.
    /// </summary>
    private void SetLightParamsForLightning(Vector3 lightNormal)
    {
        Transform mainLightTrans = MainLight.transform;

        // main light container rotation (azimuth)
        mainLightTrans.rotation = Quaternion.LookRotation(lightNormal);
        // Local angles depend on the parent, so the X angle is read before the parent's rotation
        // is overwritten on the next line.
        float curEl = mainLightTrans.localEulerAngles.x;
        mainLightTrans.parent.rotation = mainLightTrans.rotation;

        // main light elevation
        mainLightTrans.localRotation = Quaternion.AngleAxis(curEl, Vector3.right);
        mainLightTrans.position = mainLightTrans.parent.position - mainLightTrans.forward * MaxRadius;

        // main light data
        MainLight.color = Color.white;
        MainLight.intensity = 2.0f;
        MainLight.shadowStrength = 1.0f;
        MainLight.renderMode = LightRenderMode.ForcePixel;

        // limitedvis dir light
        LimitedLightDir.localRotation = Quaternion.AngleAxis(Mathf.Max(25.0f, curEl), Vector3.right);
        LimitedLightDir.position = mainLightTrans.parent.position - LimitedLightDir.forward * MaxRadius;

        // shadow water material data
        ShadowOnWaterMaterial.SetColor("_ShadowColor", Color.black);
        ShadowOnWaterMaterial.SetFloat("_ShadowIntens", 0.8f);

        ++LightModificationCount;
    }

    /// <summary>
    /// Inverse of ApplyTimeOfDayPreset: copies the current scene, light and material state into the
    /// given preset.
    /// </summary>
    public void EditorModifyTimeOfDayPreset(TimeOfDayPreset preset)
    {
        preset.DomeTexName = DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture.name;
        preset.DomeAndWaterRotation = DomeMesh.transform.parent.eulerAngles.y;

        preset.FogColor = RenderSettings.fogColor;
        preset.AmbientLightColor = RenderSettings.ambientSkyColor;
        preset.AmbientEquatorLightColor = RenderSettings.ambientEquatorColor;
        preset.AmbientGroundLightColor = RenderSettings.ambientGroundColor;
        preset.AmbientLightIntensity = RenderSettings.ambientIntensity;

        preset.LightContainerAzimuth = MainLight.transform.parent.eulerAngles.y;
        preset.MainLightElevation = MainLight.transform.localEulerAngles.x;
        preset.MainLightColor = MainLight.color;
        preset.MainLightIntensity = MainLight.intensity;
        preset.MainLightShadow = MainLight.shadowStrength;
        preset.MainLightPerPixel = MainLight.renderMode == LightRenderMode.ForcePixel;

        preset.WaterHorizonColor = WaterMaterial.GetColor("_Color");
        // Only the radius is stored; the sine and cosine are recomputed from DomeAndWaterRotation
        // on apply.
        preset.WaterReflectiveRadius = WaterMaterial.GetVector("_ReflectSinCosRad").z;
        preset.WaterShadowColor = ShadowOnWaterMaterial.GetColor("_ShadowColor");
        preset.WaterShadowIntensity = ShadowOnWaterMaterial.GetFloat("_ShadowIntens");
    }
    #endregion


    #region WeatherMethods

    /// <summary>
    /// Trovo il preset corrispondente al Id specificato
    /// </summary>
    /// <param name="uniqueId">Id Univoco del preset da ricercare</param>
    /// <returns>Il preset richiesto; se non trovato restituisce il primo preset</returns>
    public WeatherPreset GetWeatherPreset(int uniqueId)
    {
        WeatherPreset preset = WeatherPresets.Find(p => p.UniqueId == uniqueId);
        if (preset == null)
        {
            preset = WeatherPresets[0];
        }
        return preset;
    }

    /// <summary>
    /// Applico il preset climatico corrispondente al Id specificato
    /// </summary>
    /// <param name="uniqueId">identificatore del preset da applicare</param>
    public void ApplyWeatherPreset(int uniqueId, bool isMission = false)
    {
        // Falls back to the first weather preset when the id is not found.
        crtWPreset = GetWeatherPreset(uniqueId);

        RenderSettings.fogDensity = crtWPreset.FogDensity;

        ParticleSystem lightning = Lightning;
        // The particle system is activated and played when the preset has lightning; otherwise it
        // is cleared, stopped and deactivated, but only if it is active.
        if (crtWPreset.Lightning > 0.0f)
        {
            if (!lightning.gameObject.activeSelf)
            {
                lightning.gameObject.SetActive(true);
            }
            lightning.Play();
        }
        else if (lightning.gameObject.activeSelf)
        {
            lightning.Clear();
            lightning.Stop();
            lightning.gameObject.SetActive(false);
        }

        // The first flash comes one second after the change, and any running flash timer is
        // cleared.
        coolOffLightningTimer = 1.0f;
        flashLightningTimer = 0.0f;

        Wind.forward = crtWPreset.WindForce;
        // The X scale carries the wind magnitude; the properties subtract 1 to get the strength.
        Useful.ChangeTransformLocalScale(Wind, Useful.ElemName.X, new[] { crtWPreset.WindForce.magnitude });

        if (isMission)
        {
            // Low lighting means night, fog density above 0.0004, or perceived light below 0.5.
            LowLighting = IsNight || IsFoggy || PerceivedLightIntens < 0.5f;
            float windFact = WindStrengthNormalized;
            // Positive only when the wind magnitude exceeds 1.
            if (windFact > 0.0f)
            {
                // An existing source that is playing the wind clip is reused and only its volume
                // is changed, so repeated applies do not stack sources.
                AudioSource source = Useful.FindSoundSourceByClip(WindySoundClip);
                if (source == null)
                {
                    // Volume scales with the normalised strength; strength 4 gives 4 / 9 of
                    // WindySoundMaxVolume.
                    source = Useful.AddSoundEffect(gameObject, WindySoundClip, true, windFact * WindySoundMaxVolume, 1f, false, -99f, 99f, 1f, 500f);
                    source.Play();
                }
                else
                {
                    Useful.ChangeSoundSourceVolumeSelf(source, windFact * WindySoundMaxVolume);
                }
            }
            else
            {
                // Without wind the looping wind source is removed.
                Useful.RemoveSoundSource(null, WindySoundClip);
            }
        }
    }

    public void EditorModifyWeatherPreset(WeatherPreset preset)
    {
        preset.FogDensity = RenderSettings.fogDensity;
        // Lightning is captured only as on (0.5) or off (0), so an applied 0.5 gives the middle
        // flash interval.
        preset.Lightning = Lightning.gameObject.activeSelf ? 0.5f : 0.0f;
        // Inverse of the apply step: direction times X scale gives back the WindForce.
        preset.WindForce = Wind.forward * Wind.localScale.x;
    }
    #endregion


    #region Interface

    /// <summary>
    /// A null preset means the current one. Non-per-pixel light is Night; otherwise azimuth picks
    /// the phase, e.g. 180 is Noon, and azimuths of 120 or less are Evening above 16 degrees of
    /// elevation and Sunset at or below it.
    /// </summary>
    public TimeOfDayDescr GetTimeOfDayDescription(TimeOfDayPreset preset)
    {
        if (preset == null)
        {
            preset = crtTDPreset;
        }

        if (!preset.MainLightPerPixel)
        {
            return TimeOfDayDescr.Night;
        }

        float azimuth = preset.LightContainerAzimuth;
        if (azimuth > 250f)
        {
            return TimeOfDayDescr.Sunrise;
        }

        if (azimuth > 200f)
        {
            return TimeOfDayDescr.Morning;
        }

        if (azimuth > 160f)
        {
            return TimeOfDayDescr.Noon;
        }

        if (azimuth > 120f)
        {
            return TimeOfDayDescr.Day;
        }

        return preset.MainLightElevation > 16f ? TimeOfDayDescr.Evening : TimeOfDayDescr.Sunset;
    }

    public TimeOfDayDescr GetTimeOfDayDescription(int uniqueId)
    {
        TimeOfDayPreset preset = GetTimeOfDayPreset(uniqueId);
        return GetTimeOfDayDescription(preset);
    }

    /// <summary>
    /// A null preset means the current one. Fog density picks the band: 0.00005 is Optimal, 0.0002
    /// Moderate, 0.001 Limited and 0.003 or more Low.
    /// </summary>
    public VisibilityDescr GetVisibilityDescription(WeatherPreset preset)
    {
        if (preset == null)
        {
            preset = crtWPreset;
        }

        float fogDens = preset.FogDensity;
        if (fogDens < 0.0001f)
        {
            return VisibilityDescr.Optimal;
        }

        if (fogDens < 0.0004f)
        {
            return VisibilityDescr.Moderate;
        }

        if (fogDens < 0.003f)
        {
            return VisibilityDescr.Limited;
        }

        return VisibilityDescr.Low;
    }

    public VisibilityDescr GetVisibilityDescription(int uniqueId)
    {
        WeatherPreset preset = GetWeatherPreset(uniqueId);
        return GetVisibilityDescription(preset);
    }

    public WeatherDescr GetWeatherDescription(WeatherPreset preset)
    {
        WeatherDescr mask = WeatherDescr.Clear;

        return mask;
    }

    public WeatherDescr GetWeatherDescription(int uniqueId)
    {
        WeatherPreset preset = GetWeatherPreset(uniqueId);
        return GetWeatherDescription(preset);
    }

    public Color GetAmbientLightColorScaled(float factor = 1.0f)
    {
        // Scales the preset's own ambient colour, not the intensity-multiplied colour stored in
        // RenderSettings.
        return Useful.MultiplyColorRGB(crtTDPreset.AmbientLightColor, factor);
    }

    #endregion


    #region Dynamics
    /// <summary>
    /// The water waves advance every frame; lightning runs only while the current weather has it.
    /// </summary>
    private void Update()
    {
        float dt = Time.deltaTime;

        UpdateWaterWaves();
        UpdateLightning(dt);
    }

    /// <summary>
    /// Reads the wave speed and scale from the water material, builds a four-component scale whose
    /// z and w are 0.4 and 0.45 times the base, and writes the wrapped offsets back.
    /// </summary>
    private void UpdateWaterWaves()
    {
        Vector4 waveSpeed = WaterMaterial.GetVector("WaveSpeed");
        float waveScale = WaterMaterial.GetFloat("_WaveScale");
        Vector4 waveScale4 = new Vector4(waveScale, waveScale, waveScale * 0.4f, waveScale * 0.45f);

        // Computed in double and wrapped with IEEERemainder into -0.5..0.5, so the offsets stay
        // small as time grows. With speed 10, scale 0.1 and 106 s: 10 * 0.1 * 5.3 = 5.3, which
        // gives 0.3; at 114 s, 5.7 gives -0.3.
        double timesl20 = Time.timeSinceLevelLoad / 20d;
        Vector4 waveOffset = new Vector4(
                (float) Math.IEEERemainder(waveSpeed.x * waveScale4.x * timesl20, 1d),
                (float) Math.IEEERemainder(waveSpeed.y * waveScale4.y * timesl20, 1d),
                (float) Math.IEEERemainder(waveSpeed.z * waveScale4.z * timesl20, 1d),
                (float) Math.IEEERemainder(waveSpeed.w * waveScale4.w * timesl20, 1d));
        WaterMaterial.SetVector("_WaveOffset", waveOffset);
        WaterMaterial.SetVector("_WaveScale4", waveScale4);
    }

    /// <summary>
    /// Seconds until the next flash, counted down with the frame delta.
    /// </summary>
    private float coolOffLightningTimer;
    /// <summary>
    /// Seconds left in the current flash, counted down with Useful.RealDT; while positive the light
    /// flickers.
    /// </summary>
    private float flashLightningTimer;
    private void UpdateLightning(float dt)
    {
        // With no lightning both timers stay frozen.
        if(crtWPreset.Lightning <= 0.0f)
        {
            return;
        }

        if (flashLightningTimer > 0.0f)
        {
            flashLightningTimer -= Useful.RealDT;
            if (flashLightningTimer <= 0.0f)
            {
                SetLightParamsFromPreset(false);
            }
            else
            {
                // The flash flickers by picking a new intensity between 1.2 and 2 each frame.
                MainLight.intensity = UnityEngine.Random.Range(1.2f, 2.0f);
            }
        }

        if (coolOffLightningTimer <= 0.0f)
        {
            // Random distance, azimuth offset, size and lifetime for the new flash.
            float partDist = UnityEngine.Random.Range(LgtnMinRange, LgtnMaxRange);
            float partAzi = UnityEngine.Random.Range(-angHalfRangeLightning, angHalfRangeLightning);
            float partSize = UnityEngine.Random.Range(LgtnPartSizeMin, LgtnPartSizeMax);
            float lifetime = UnityEngine.Random.Range(LgtnPartLifetimeMin, LgtnPartLifetimeMax);

            Transform camTrans = Camera.main.transform;
            Vector3 partPos = Useful.GetPlanarVector(camTrans.forward, true);
            // The flash lies partDist away from the camera along its forward rotated by partAzi;
            // its height is then set from the world origin.
            partPos = camTrans.position + Useful.RotateVectorInPlane(partPos, partAzi) * partDist;
            partPos.y = Useful.UseWorldContainer.OriginY + partSize * 0.45f;

            Lightning.Emit(partPos, Vector3.zero, partSize, lifetime, Lightning.startColor);

            // The light faces from the flash toward this manager, which follows the camera in
            // OnMainCameraMoved.
            SetLightParamsForLightning((transform.position - partPos).normalized);

            // play sound
            int orient = partAzi < -45f ? -1 : partAzi > 45 ? 1 : 0;
            // orient is -1 beyond 45 degrees left, 1 beyond 45 right, else 0; dist buckets the
            // range at 5000 and 10000, so 7500 gives 1.
            int dist = partDist < 5000f ? 0 : partDist < 10000f ? 1 : 2;

            ThunderSound chosenSound = null;
            int minPlay = Int32.MaxValue;
            // The first sound is always taken. A later one is skipped if its DistFactor exceeds
            // the bucket or it has more plays than the best so far; ties go to the later sound.
            // With bucket 1 and sounds (DistFactor 0, 2 plays), (2, 0), (1, 2), the third is
            // picked.
            foreach (ThunderSound ts in ThunderSounds)
            {
                if (chosenSound != null && dist < ts.DistFactor) continue;
                if (minPlay < ts.NumPlays) continue;
                chosenSound = ts;
                minPlay = ts.NumPlays;
            }

            // Null only when ThunderSounds is empty.
            if (chosenSound != null)
            {
                ++chosenSound.NumPlays;
                GameObject thunderGo = Instantiate(ThunderPrefab);
                thunderGo.GetComponent<Thunder>().InitThunder(chosenSound, dist, orient, partDist);
            }
            
            // Side flashes narrow the window 160, 100, 40; at 40 every flash is within 45 degrees,
            // so the next one resets it to 160.
            if (Mathf.Abs(partAzi) > 45f)
            {
                angHalfRangeLightning -= 60F;
            }
            else
            {
                angHalfRangeLightning = 160f;
            }
            // The flash lasts the particle lifetime plus 0.05 s.
            flashLightningTimer = lifetime + 0.05f;

            // Lerp clamps its factor, so Lightning 0 gives 10 s, 1 gives 1 s and 0.5 gives 5.5 s,
            // before adding up to ±0.9 s.
            float nextPartTime = Mathf.Lerp(LgtnMaxTimespan, LgtnMinTimespan, crtWPreset.Lightning);
            coolOffLightningTimer = nextPartTime + UnityEngine.Random.Range(-LgtnVarTimespan, LgtnVarTimespan);
        }
        else
        {
            coolOffLightningTimer -= dt;
        }
    }
    #endregion


    #region Events
    /// <summary>
    /// Sends the world container's current origin to the water shader as _ReposOffset.
    /// </summary>
    private void OnWorldRepositioned(Vector3 deltaVector)
    {
        WaterMaterial.SetVector("_ReposOffset", Useful.UseWorldContainer.Origin4);
    }

    /// <summary>
    /// Moves this object under the camera in X and Z, keeping its own Y, and places the underwater
    /// object.
    /// </summary>
    public void OnMainCameraMoved(Camera camera)
    {
        Vector3 camPosOrig = camera.transform.position;
        Vector3 pos = transform.position;
        Vector3 newLoc = new Vector3(camPosOrig.x, pos.y, camPosOrig.z);
        transform.position = newLoc;

        /* underwater */
        float waterY = Useful.UseWorldContainer.GetWaterY(camPosOrig);
        float delta = camPosOrig.y - waterY;
        // The underwater object is shown when the camera is less than 5 units above the water or
        // below it.
        if (delta > 5.0f)
        {
            Underwater.gameObject.SetActive(false);
        }
        else
        {
            Underwater.gameObject.SetActive(true);
            // When deeper than 50 units the object follows the camera: with water at 0 and the
            // camera at -80, waterY becomes 0 + (-80 + 50) = -30, which is 50 above the camera.
            if (delta < -UnderwaterDepthMove)
            {
                waterY += delta + UnderwaterDepthMove;
            }
            Useful.ChangeTransformPos(Underwater, Useful.ElemName.Y, new [] { waterY });
        }
    }
    #endregion


    #region DynamicForEditor

    /// <summary>
    /// A positive distance scales the dome so its radius of MaxRadius reaches that distance, e.g.
    /// 14000 gives 0.5; 0 or a negative value resets the scale to 1.
    /// </summary>
    public void InstantDomeModification(float distFarClipPlane = 0.0f)
    {
        if (distFarClipPlane > 0.0f)
        {
            DomeMesh.transform.localScale = Vector3.one * (distFarClipPlane / MaxRadius);
        }
        else
        {
            DomeMesh.transform.localScale = Vector3.one;
        }
    }
    #endregion


    #region ConstructMathod

    /// <summary>
    /// Builds the dome and water meshes with the same layout: vertex 0 at the centre, 1..36 on the
    /// inner ring and 37..72 on the outer ring, joined by three triangles per segment.
    /// </summary>
    private void ConstructMeshes()
    {
        float radius = MaxRadius;

        int verCountDome = NumDivisions * 2 + 1;
        Vector3[] verticesTop = new Vector3[verCountDome];
        Vector2[] uvTop = new Vector2[verCountDome];
        // 36 segments times 3 triangles times 3 indices gives 324 indices.
        int[] trianglesTop = new int[NumDivisions * 9];

        // The dome apex sits straight up at full radius and maps to the texture centre.
        verticesTop[0] = Vector3.up * radius;
        uvTop[0] = new Vector2(0.5f, 0.5f);

        // Water

        int verCountWater = NumDivisions * 2 + 1;
        Vector3[] verticesWater = new Vector3[verCountWater];
        Vector3[] normalsWater = new Vector3[verCountWater];
        Vector4[] tangentsWater = new Vector4[verCountWater];
        int[] trianglesWater = new int[NumDivisions * 9];

        verticesWater[0] = Vector3.zero;
        normalsWater[0] = Vector3.up;
        tangentsWater[0] = TangentWater;


        // Both directions are rotated by rotDivision once per segment.
        Vector3 dirDiv = dir45H;
        Vector3 dirDivUp = dir45Up;

        for (int i = 0; i < NumDivisions; i++)
        {
            // inner ring
            int ver = i + 1;
            verticesTop[ver] = dirDivUp * radius;
            // V uses minus z, so world +Z points toward the texture's top edge.
            uvTop[ver] = new Vector2(0.5f + dirDiv.x * DirUVLengthHalf, 0.5f - dirDiv.z * DirUVLengthHalf);

            verticesWater[ver] = dirDiv * WaterMinRadius;
            normalsWater[ver] = Vector3.up;
            tangentsWater[ver] = TangentWater;

            // outer ring
            int verOuter = ver + NumDivisions;
            // The dome's outer ring lies at full radius on the horizon, lowered by DownOffset.
            verticesTop[verOuter] = dirDiv * radius + Vector3.down * DownOffset;
            uvTop[verOuter] = new Vector2(0.5f + dirDiv.x * DirUVLengthFull, 0.5f - dirDiv.z * DirUVLengthFull);

            verticesWater[verOuter] = dirDiv * radius;
            normalsWater[verOuter] = Vector3.up;
            tangentsWater[verOuter] = TangentWater;

            // Aggiorno direzione per prossimo raggio
            dirDiv = rotDivision * dirDiv;
            dirDivUp = rotDivision * dirDivUp;
        }

        int indTri = 0;
        // Covers segments 1..35; the segment that joins vertex 36 back to vertex 1 is written
        // after the loop.
        for (int ver = 1; ver < NumDivisions; ver++)
        {
            // The dome uses the opposite winding order to the water, which makes the two meshes
            // face opposite ways.
            trianglesTop[indTri + 0] = 0;
            trianglesTop[indTri + 1] = ver + 1;
            trianglesTop[indTri + 2] = ver;

            trianglesTop[indTri + 3] = ver;
            trianglesTop[indTri + 4] = ver + 1;
            trianglesTop[indTri + 5] = ver + NumDivisions;

            trianglesTop[indTri + 6] = ver + 1;
            trianglesTop[indTri + 7] = ver + NumDivisions + 1;
            trianglesTop[indTri + 8] = ver + NumDivisions;

            trianglesWater[indTri + 0] = 0;
            trianglesWater[indTri + 1] = ver;
            trianglesWater[indTri + 2] = ver + 1;

            trianglesWater[indTri + 3] = ver;
            trianglesWater[indTri + 4] = ver + NumDivisions;
            trianglesWater[indTri + 5] = ver + 1;

            trianglesWater[indTri + 6] = ver + 1;
            trianglesWater[indTri + 7] = ver + NumDivisions;
            trianglesWater[indTri + 8] = ver + NumDivisions + 1;

            indTri += 9;
        }

        // closing segment between last and first division
        trianglesTop[indTri + 0] = 0;
        trianglesTop[indTri + 1] = 1;
        trianglesTop[indTri + 2] = NumDivisions;

        trianglesTop[indTri + 3] = 2 * NumDivisions;
        trianglesTop[indTri + 4] = NumDivisions;
        trianglesTop[indTri + 5] = 1;

        trianglesTop[indTri + 6] = 1;
        trianglesTop[indTri + 7] = NumDivisions + 1;
        trianglesTop[indTri + 8] = 2 * NumDivisions;

        trianglesWater[indTri + 0] = 0;
        trianglesWater[indTri + 1] = NumDivisions;
        trianglesWater[indTri + 2] = 1;

        trianglesWater[indTri + 3] = 2 * NumDivisions;
        trianglesWater[indTri + 4] = 1;
        trianglesWater[indTri + 5] = NumDivisions;

        trianglesWater[indTri + 6] = 1;
        trianglesWater[indTri + 7] = 2 * NumDivisions;
        trianglesWater[indTri + 8] = NumDivisions + 1;


        // The shared meshes are edited in place, so every object that uses them changes; Clear
        // runs first so the old triangles never refer to the vertices being replaced.
        Mesh domeMesh = DomeMesh.sharedMesh;
        domeMesh.Clear();
        domeMesh.vertices = verticesTop;
        domeMesh.uv = uvTop;
        domeMesh.triangles = trianglesTop;

        Mesh waterMesh = WaterMesh.sharedMesh;
        waterMesh.Clear();
        waterMesh.vertices = verticesWater;
        waterMesh.normals = normalsWater;
        waterMesh.tangents = tangentsWater;
        waterMesh.triangles = trianglesWater;
    }
    #endregion
}
