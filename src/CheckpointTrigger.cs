using UnityEngine;
using System;

// Defines a "trigger" checkpoint (doesn't move anything, just checks location/state)
public class CheckpointTrigger : Checkpoint {
    #region Live Data
    // Type
    public TriggerType Trigger;
    #endregion Live Data

    #region Properties
    // Public readonly Get-only (easier access, still won't be marked as "incorrectly serialized field" on AssetDatabase processes)
    public override float Scale {
        get {
            return 1;   // Nothing can change anything...
        }
    }

    // Checkpoints that has no script don't have a model and just checks for events, 
    // these are always silent.
    public override bool IsSilent {
        // Boarding triggers are never silent. Other triggers are silent only when Visible is
        // false.
        get {
            return Trigger != TriggerType.BoardAircraft
                && Trigger != TriggerType.BoardVehicle
                && Visible == false;
        }
    }
    #endregion Properties

    #region Main Methods
    // Calculate extents (EXTENTS = half of the collider size)
    protected override void CalculateExtents() {
        // Don't have to precalculate anything (full ignore system)
        extents = Vector3.one;
        // Trigger checkpoints have no geometry, so the extents are fixed at 1 and never used for
        // distance.
        maxExtent = maxExtentSq = 1;
    }

    // Not used, don't animate
    protected override void Update() { }

    // Checkpoint Type: Always usable ("ignore" filter for optimization)
    public override bool IsUsableBy(PhysTypeSystem physSystemType) {
        return true;    // It's just an imaginary place in the world... ANYONE should be able to act on it!
    }

    // Check if a PhysSystem has qualified for a certain state in this checkpoint.
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask) {
        // Check the case it's collectible by this type of PhysSystem
        if (IsCollected == Collected.TBD) {
            // Identify what PhysSystem is this
            int i = 0;
            int size = physSystems.Length;
            // The array has to be non-empty. The boarding and unloading checks look only at
            // element 0.
            PhysSystem physSystem = physSystems[0];
            if (Trigger == TriggerType.LandedAnywhere) {
                // Must land! Simple one...
                while (i < size) {
                    if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
                        // VALID! Check if it landed
                        if (physSystem.GroundDist < 1.5f && physSystem.ForwardSpeed < 1f) {
                            IsCollected = Collected.Yes;
                        }

                        break;
                    }

                    // Next!
                    if (++i < size) {
                        physSystem = physSystems[i];
                    }
                    else {
                        break;
                    }
                } // while(i < size)
            }
            else if (Trigger == TriggerType.LandedWater) {
                // Must land with slow speed! Just a bit more complicated (RESTRICTED: 10km/h)
                while (i < size) {
                    if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
                        // VALID! Check if it landed
                        if (physSystem.InWater && physSystem.ForwardSpeed < 10) {
                            IsCollected = Collected.Yes;
                        }

                        break;
                    }

                    // Next!
                    if (++i < size) {
                        physSystem = physSystems[i];
                    }
                    else {
                        break;
                    }
                }
            }
            else if (Trigger == TriggerType.BoardAircraft) {
                // Player must board an aircraft
                if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
                    IsCollected = Collected.Yes;
                }
            }
            else if (Trigger == TriggerType.BoardVehicle) {
                // Player must board a vehicle
                if (physSystem.TypeSystem == PhysTypeSystem.Vehicle) {
                    IsCollected = Collected.Yes;
                }
            }
            else if (Trigger == TriggerType.UnloadedVehicle) {
                // Player must unload vehicle (or vehicle must have nothing)
                if (physSystem.TypeSystem == PhysTypeSystem.Vehicle) {
                    CargoBay cargo = physSystem.GetComponent<CargoBay>();
                    if (cargo != null) {
                        // An empty cargo bay collects the checkpoint. A vehicle with no cargo bay
                        // fails it outright.
                        if (cargo.Items.Count == 0) {
                            IsCollected = Collected.Yes;
                        }
                    }
                    else {
                        IsCollected = Collected.No;
                    }
                }
            }
            else if (Trigger == TriggerType.ExternalReached) {
                // Completed by the mission
                IsCollected = Collected.Yes;
            }
            else if (Trigger == TriggerType.ExternalMissed) {
                // Completed by the mission
                IsCollected = Collected.No;
            }
        }

        return IsCollected;
    }

    // Reset state, or move to next step.
    public override void SetNextState(bool reset) {
        if (reset) {
            // Disable until proper time
            CrtState = State.Inactive;
            IsCollected = Collected.TBD;
        }
        else if (CrtState != State.Disabled) {
            CrtState = (State)((int)CrtState + 1);
        }
    }

    // Set parts visible or invisible
    public override void ChangeVisibility(bool trySetVisible) {
        // Silent checkpoints are never shown
        if (IsSilent == false) {
            // Silent triggers ignore visibility requests and keep their current IsVisibleNow.
            IsVisibleNow = trySetVisible;
        }
    }

    /// <summary>
    /// Writes a message on the "after" or "before" context (true/false), returning the time in seconds to
    /// display it (0: Instant, x>0: Display X secs, -1: Display until tapping).
    /// </summary>
    public override float GetMessageText(bool after, out string title, out string msg) {
        // Main choices
        if (Trigger == TriggerType.LandedAnywhere) {
            if (!after) {
                title = "PREPARE FOR LANDING";
                msg = "Land anywhere and stop.";
                // The value 1000 acts as the display time in seconds. After landing the message
                // shows for 20 seconds.
                return 1000;
            }
            title = "LANDING SUCCESSFUL!";
            msg = "Landed safely.";
            return 20;
        }
        if (Trigger == TriggerType.LandedWater) {
            if (!after) {
                title = "PREPARE FOR WATER LANDING";
                msg = "Slow down to below regular landing speed, then perform an emergency landing on water.";
                return 1000;
            }
            title = "LANDING SUCCESSFUL!";
            msg = "Landed safely.";
            return 20;
        }

        // Default action (Default Message or None)
        return base.GetMessageText(after, out title, out msg);
    }
    #endregion Main Methods

    #region Trigger Type
    // Define restricted type for mission and checkpoint
    public enum TriggerType {
        /// <summary>
        /// The values are grouped in ranges: landing 1-2, boarding 10-11, cargo 20-23, external
        /// 200+, and map markers 255.
        /// </summary>
        None = 0,

        // Landing types
        LandedAnywhere = 1,     // Land anywhere (slow)
        LandedWater = 2,        // Land on water (super slow)

        // Entering types
        BoardAircraft = 10,      // Player set aircraft
        BoardVehicle = 11,       // Player set vehicle

        // Cargo (item/human) selecting type
        LoadedAircraft = 20,
        LoadedVehicle = 21,

        // Cargo (item/human) drop at a certain point
        UnloadedAircraft = 22,
        UnloadedVehicle = 23,

        // Custom triggers, checked form outside the engine
        External = 200,
        ExternalReached = 201,
        ExternalMissed = 202,

        // Minimap markers (will use a "human form")
        MapMarker = 255,
    }
    #endregion Trigger Type
}
