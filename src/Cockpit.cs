using System;
using UnityEngine;

public abstract class Cockpit : ExplicitInitBehaviour
{
    /// <summary>
    /// Where the HUD and the cockpit screens are shown from.
    /// </summary>
    public enum HUDPivot
    {
        None = 0,
        Inside = 1,
        Outside = 2,
        OtherInterior = 3
    }

    /// <summary>
    /// Which screen prefab fills which slot of ScreensPivots, for one pivot type. The presets live in
    /// MissionsManager.VehiclePrepPrms.ScreensPresets, which cycles the ones of a pivot type via InUse.
    /// </summary>
    [Serializable]
    public class ScreensPreset
    {
        public HUDPivot PivotType;
        /// <summary>
        /// One name per ScreensPivots slot; an empty name leaves that slot empty.
        /// </summary>
        public string[] ScreensPrefabsNames;
        public bool InUse;
    }

    [Space(5)]
    public Transform CockpitTransform;
    public GameObject VariousButtons;
    public string UIScreenDMGPrefabName;
    /// <summary>
    /// Slots the screens of the preset in use are created under.
    /// </summary>
    public Transform[] ScreensPivots;

    protected PhysSystem physSystem;
    protected FuelSystem fuelSystem;
    protected bool isInside;

    MissionsManager.VehiclePrepPrms prepPrms;
    HUDPivot crtPivotType = HUDPivot.None;
    ScreensPreset appliedPreset;
    ScreenCockpit[] screens;
    /// <summary>
    /// Pivot types already shown once; the first time one is shown with no preset in use, its
    /// first preset is taken.
    /// </summary>
    bool[] pivotTypeShown = new bool[4];

    public bool IsInside { get { return isInside; } }
    public bool IsInitialized { get { return initialized; } }
    public virtual bool HasHUD { get { return false; } }
    /// <summary>
    /// State of the slot holding the HUD: 0 off, 1 on, any other value transient.
    /// </summary>
    public virtual int HUDCrtState { get { return 0; } }

    public override void ExplicitInit()
    {
        physSystem = GetComponent<PhysSystem>();
        fuelSystem = GetComponent<FuelSystem>();

        if (Useful.UseMissionsMng != null && physSystem != null)
            prepPrms = Useful.UseMissionsMng.FindVehiclePrep(physSystem.InfoPrefabName);

        screens = new ScreenCockpit[ScreensPivots.Length];
        // Starts as seen from outside: the cockpit model hidden until an inside view shows it.
        isInside = false;
        CockpitTransform.gameObject.SetActive(false);
        initialized = true;
    }

    protected abstract void Update();

    /// <summary>
    /// Shows the cockpit model and its screens while the camera is inside, hides them otherwise.
    /// </summary>
    public virtual void PrepareForInsideView(bool inside)
    {
        isInside = inside;
        CockpitTransform.gameObject.SetActive(inside);

        foreach (ScreenCockpit screen in screens)
        {
            if (screen != null)
                screen.gameObject.SetActive(inside);
        }
    }

    /// <summary>
    /// Fills the screen slots with the preset in use for the new pivot type; None empties them.
    /// </summary>
    public virtual void SwitchHUDAndScreens(HUDPivot pivotType)
    {
        crtPivotType = pivotType;
        ScreensPreset preset = null;

        if (pivotType != HUDPivot.None && HasScreensPresets)
        {
            preset = prepPrms.GetCockpitScreenPreset(pivotType);
            if (preset == null && !pivotTypeShown[(int)pivotType])
                preset = prepPrms.GetCockpitScreenPreset(pivotType, true);
            pivotTypeShown[(int)pivotType] = true;
        }

        ApplyScreensPreset(preset);
    }

    /// <summary>
    /// Moves to the next preset of the current pivot type; after the last one the screens go off
    /// and the following call starts again with the first.
    /// </summary>
    public void UseScreensPreset(bool next)
    {
        if (crtPivotType == HUDPivot.None || !HasScreensPresets)
            return;

        ApplyScreensPreset(prepPrms.GetCockpitScreenPreset(crtPivotType, next));
    }

    /// <summary>
    /// crtPreset is 1-based, 0 when the screens are off; numPresets counts the presets of the
    /// current pivot type.
    /// </summary>
    public void GetUsedScreensPreset(out int crtPreset, out int numPresets)
    {
        if (!HasScreensPresets)
        {
            crtPreset = numPresets = 0;
            return;
        }
        prepPrms.GetUsedCockpitScreenPreset(crtPivotType, out crtPreset, out numPresets);
    }

    /// <summary>
    /// Message from the toggle HUD button; cockpits with a HUD override it.
    /// </summary>
    protected virtual void OnToggleHUD()
    {
        Useful.PlayClickButtonSound();
    }

    bool HasScreensPresets { get { return prepPrms != null && prepPrms.ScreensPresets != null; } }

    void ApplyScreensPreset(ScreensPreset preset)
    {
        if (preset == appliedPreset)
            return;
        appliedPreset = preset;

        for (int i = 0; i < screens.Length; i++)
        {
            if (screens[i] != null)
            {
                Destroy(screens[i].gameObject);
                screens[i] = null;
            }

            if (preset == null || preset.ScreensPrefabsNames == null || i >= preset.ScreensPrefabsNames.Length ||
                string.IsNullOrEmpty(preset.ScreensPrefabsNames[i]))
                continue;

            screens[i] = ScreenCockpit.CreateScreen(preset.ScreensPrefabsNames[i], ScreensPivots[i], physSystem);
            if (screens[i] != null)
                screens[i].gameObject.SetActive(isInside);
        }
    }
}
