// Controllable: the player's input component of anything that can be driven (aircraft, vehicle, person).
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Base of AircraftUserInput, VehicleUserInput and PersonUserInput. Keeps the control state, the
/// control limits and the driven PhysSystem, and joins UI buttons to the auxiliary commands
/// (gear, auto brakes, reversers, engines, jump...) of the subclass.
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
    /// Throttle limits of vehicles (names as the callers spell them).
    /// </summary>
    public static class Limits
    {
        public const LimitedControl ThottleOnMax = LimitedControl.ThrottleOnMax;
        public const LimitedControl ThottleOnMin = LimitedControl.ThrottleOnMin;
        public const LimitedControl ThottleSteadyGear = LimitedControl.ThrottleSteadyGear;
    }

    /// <summary>
    /// One auxiliary command joined to a button: the receiver method of this component that runs
    /// it, and whether an input button of the same name exists for the keyboard.
    /// </summary>
    struct AuxCommand
    {
        public string Name;
        public MethodInfo Receiver;
        public GameObject Button;
        public bool HasKey;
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

    List<AuxCommand> auxCommands = new List<AuxCommand>();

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
    /// Without touch controls, an input button named like a linked auxiliary command runs it.
    /// Subclasses call this only while active.
    /// </summary>
    protected virtual void Update()
    {
        if (state != ControlStatus.Active || Useful.UseTouchControls)
        {
            return;
        }

        for (int i = 0; i < auxCommands.Count; i++)
        {
            AuxCommand cmd = auxCommands[i];
            if (cmd.HasKey && Input.GetButtonDown(cmd.Name))
            {
                RunAuxCommand(cmd);
            }
        }
    }

    /// <summary>
    /// Points the button's UIButtonMessage at the receiver of the named command on this object,
    /// sent on buttonEvent (e.g. "OnClick"). Returns false when this controllable has no such
    /// command (e.g. "Engine3" on a twin-engine aircraft), the button has no UIButtonMessage or the
    /// event is unknown; the button is then left as it was.
    /// </summary>
    public bool LinkAuxCommandToButton(string command, GameObject button, string buttonEvent)
    {
        UIButtonMessage message = button.GetComponent<UIButtonMessage>();
        MethodInfo receiver = FindAuxCommandReceiver(command);
        UIButtonMessage.Trigger trigger;

        if (message == null || receiver == null || !System.Enum.TryParse(buttonEvent, out trigger))
        {
            return false;
        }

        message.target = gameObject;
        message.functionName = receiver.Name;
        message.trigger = trigger;

        AuxCommand cmd = new AuxCommand();
        cmd.Name = command;
        cmd.Receiver = receiver;
        cmd.Button = button;
        cmd.HasKey = HasInputButton(command);

        // A relinked command replaces its earlier entry.
        int idx = auxCommands.FindIndex((AuxCommand c) => c.Name == command);
        if (idx >= 0)
        {
            auxCommands[idx] = cmd;
        }
        else
        {
            auxCommands.Add(cmd);
        }
        return true;
    }

    /// <summary>
    /// The receiver is the method "Receive" + command + "Input" of the subclass, taking nothing or
    /// the button's GameObject (what UIButtonMessage sends). "EngineN" needs at least N engines.
    /// </summary>
    MethodInfo FindAuxCommandReceiver(string command)
    {
        int engineNumber;
        if (command.StartsWith("Engine") && int.TryParse(command.Substring(6), out engineNumber))
        {
            AircraftPhysics aircraft = PhysSystem as AircraftPhysics;
            if (aircraft == null || engineNumber < 1 || engineNumber > aircraft.Engines.Length)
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
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                continue;
            }
            ParameterInfo[] prms = method.GetParameters();
            if (prms.Length == 0 || (prms.Length == 1 && prms[0].ParameterType == typeof(GameObject)))
            {
                return method;
            }
        }
        return null;
    }

    void RunAuxCommand(AuxCommand cmd)
    {
        if (cmd.Receiver.GetParameters().Length == 0)
        {
            cmd.Receiver.Invoke(this, null);
        }
        else
        {
            cmd.Receiver.Invoke(this, new object[] { cmd.Button });
        }
    }

    /// <summary>
    /// The engine refuses names missing from the input settings with an ArgumentException.
    /// </summary>
    static bool HasInputButton(string name)
    {
        try
        {
            Input.GetButton(name);
            return true;
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }
}
