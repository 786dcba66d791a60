using UnityEngine;

/// <summary>
/// Allows for limited control from the player
/// </summary>
public enum LimitedControl : ushort {
    Unlimited = 0,
    NoRoll = 1,
    NoPitch = 2,
    NoYaw = 4,
    /// <summary>
    /// Combines NoPitch and NoYaw to 6, leaving only roll.
    /// </summary>
    RollOnly = 2 + 4,
    /// <summary>
    /// Combines NoRoll and NoPitch to 3, leaving only yaw.
    /// </summary>
    RollPitch = 1 + 2,
    /// <summary>
    /// NoRoll, NoPitch and NoYaw, 7: no flight control is left to the player.
    /// </summary>
    All = 1 + 2 + 4,
    /// <summary>
    /// The aircraft keeps itself level without the player: the same 7 as All.
    /// </summary>
    FlyByWire = 1 + 2 + 4,
    ForcePitchUp = 8,
    ForcePitchDown = 16,
    ForceStopByCargo = 32,
    ForceStopByFuelReceive = 64,
    ForceStopByFuelSupply = 128, // to activate control limitations
    /// <summary>
    /// Sum of the three stop bits, 224.
    /// </summary>
    ForceStop = 32 + 64 + 128,      // when both operations are activated together
    /// <summary>
    /// Cannot be hooked by a helicopter or drone cargo hook (Controllable.ControlLimitations).
    /// </summary>
    HeliDroneRP = 256,
    /// <summary>
    /// Vehicle throttle limits (Controllable.Limits); any of them holds the vehicle's brakes.
    /// </summary>
    ThrottleOnMax = 512,
    ThrottleOnMin = 1024,
    ThrottleSteadyGear = 2048,
}

/// <summary>
/// Allows for excluding some mechanisms that may not be applicable when the aircraft is in autopilot mode
/// </summary>
public enum ControlStatusUI {
    Full = 0,
    ExclusiveAI = 10,
    CargoCinematic = 20,
    CargoPlayerCinematic = CargoCinematic + 1,
    Managed = 100
}

/// <summary>
/// Status of control, ordered by priority of the effect on the jets
/// NoUserInput = the control sticks are neutral but ignore external inputs
/// NoPhysicsUpdate = the control sticks are neutral and ignore external inputs
/// ExternalInput = the control sticks act on input from AI
/// Active = the control sticks act on individual user input 
/// </summary>
public enum ControlStatus {
    Paused = 0,
    NoUserInput = 1,
    NoPhysicsUpdate = 2,
    ExternalInput = 3,
    Active = 4
}

/// <summary>
/// Determines who (players or containers) are allowed to physically interact with this entity
/// </summary>
public enum PhysTypeSystem : byte {
    None = 0,
    Aircraft = 1,
    Vehicle = 2,
    Person = 4,
    Ship = 8,
    Trailer = 16,
    /// <summary>
    /// Aircraft, Vehicle and Ship, 11, excluding Person and Trailer.
    /// </summary>
    AllMechanical = 1 + 2 + 8,
    CargoItem = 128,
    All = 255
}
