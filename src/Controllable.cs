using UnityEngine;
using System.Reflection;

/// <summary>
/// Base of AircraftUserInput, VehicleUserInput and PersonUserInput. Keeps the control state, the
/// control limits and the driven PhysSystem, and joins UI buttons to the auxiliary commands
/// (gear, auto brakes, reversers, engines, jump) of the subclass.
/// </summary>
public abstract class Controllable : ExplicitInitBehaviour
{
    /// <summary>
    /// Limits of the control that only some controllables use.
    /// </summary>
    public static class ControlLimitations
    {
        /// <summary>
        /// A controllable carrying it cannot be hooked by a helicopter or drone cargo hook.
        /// </summary>
        public const LimitedControl HeliDroneRP = LimitedControl.HeliDroneRP;
    }

    /// <summary>
    /// Throttle limits of vehicles.
    /// </summary>
    public static class Limits
    {
        public const LimitedControl ThottleOnMax = LimitedControl.ThrottleOnMax;
        public const LimitedControl ThottleOnMin = LimitedControl.ThrottleOnMin;
        public const LimitedControl ThottleSteadyGear = LimitedControl.ThrottleSteadyGear;
    }

    /// <summary>
    /// Serialized, so a prefab may start in ExternalInput (the subclasses' Awake keep it).
    /// </summary>
    [SerializeField]
    protected ControlStatus state;

    /// <summary>
    /// Serialized, so a prefab may carry limits from the start (e.g. HeliDroneRP).
    /// </summary>
    [SerializeField]
    LimitedControl limited;

    public virtual ControlStatus State
    {
        get { return state; }
        set { state = value; }
    }

    public ControlStatusUI StateUI { get; set; }

    /// <summary>
    /// Flags of LimitedControl; combined with |= and cleared with &amp;= ~.
    /// </summary>
    public virtual LimitedControl Limited
    {
        get { return limited; }
        set { limited = value; }
    }

    /// <summary>
    /// Set by each subclass in its initialization.
    /// </summary>
    public PhysSystem PhysSystem { get; protected set; }

    /// <summary>
    /// Receivers of the warnings of the driven system; null when it has none.
    /// </summary>
    public virtual Useful.EventReceivers[] WarningEventReceivers
    {
        get { return null; }
    }

    /// <summary>
    /// On mission end the player stops driving; a controllable driven by AI keeps its state.
    /// </summary>
    public virtual void DisableOnMissionEnded()
    {
        if (state != ControlStatus.ExternalInput)
        {
            State = ControlStatus.NoUserInput;
        }
    }

    /// <summary>
    /// The controllables' own Update call it; the base has no frame work of its own.
    /// </summary>
    protected virtual void Update()
    {
    }

    /// <summary>
    /// Points the button's UIButtonMessage, sent on buttonEvent (e.g. "OnClick"), at the receiver of
    /// the named command on this object. Returns false when this controllable has no such command
    /// (e.g. "Engine3" on a twin-engine aircraft); the button is then left as it was.
    /// </summary>
    public bool LinkAuxCommandToButton(string command, GameObject button, string buttonEvent)
    {
        string receiver = FindAuxCommandReceiver(command);
        if (receiver == null)
        {
            return false;
        }

        UIButtonMessage message = button.GetComponent<UIButtonMessage>();
        message.target = gameObject;
        message.functionName = receiver;
        message.trigger = (UIButtonMessage.Trigger)System.Enum.Parse(typeof(UIButtonMessage.Trigger), buttonEvent);
        return true;
    }

    /// <summary>
    /// The receiver is the method "Receive" + command + "Input" of the subclass. "EngineN" needs at
    /// least N engines.
    /// </summary>
    string FindAuxCommandReceiver(string command)
    {
        int engineNumber;
        if (command.StartsWith("Engine") && int.TryParse(command.Substring(6), out engineNumber))
        {
            AircraftPhysics aircraft = PhysSystem as AircraftPhysics;
            if (aircraft == null || engineNumber > aircraft.Engines.Length)
            {
                return null;
            }
        }

        // Aircraft and vehicle name their reverser receivers differently.
        string[] names = (command == "Reversers") ?
            new string[] { "ReceiveReverserInput", "ReceiveReverseInput" } :
            new string[] { "Receive" + command + "Input" };

        foreach (string name in names)
        {
            if (GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
            {
                return name;
            }
        }
        return null;
    }
}
