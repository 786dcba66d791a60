// Jobs 30 and 32 run through the game's own code: cargo hook and walking person.
using System;
using UnityEngine;
using Xunit;

public class CargoWeaponsPersonTests : EngineTest, IDisposable
{
    // Exceptions the engine caught in the scripts' callbacks (it logs them and carries on).
    readonly ScriptErrors errors = new ScriptErrors();

    // No exception came out of the classes under test (the scene around them is others' to check).
    void AssertNoScriptErrors(params string[] classes)
    {
        errors.AssertNoneFrom(classes);
    }

    void IDisposable.Dispose()
    {
        errors.Dispose();
        Dispose();
    }

    static void Activate(Component c)
    {
        c.gameObject.SetActive(true);
    }

    [Fact]
    public void PersonWalksForwardAndTurnsOnTheJoysticks()
    {
        CargoRigs.World();
        CargoRigs.Ground(0f);
        // On open ground beside the main menu's showcase aircraft, which stands parked at the origin.
        PersonUserInput person = CargoRigs.Person(new Vector3(-15f, 0.05f, 0f));
        Activate(person);
        CargoRigs.ExplicitInitAll(person.gameObject);
        Useful.UseTouchControls = true;
        person.State = ControlStatus.Active;
        EngineLoop.Frames(10);
        Vector3 start = person.transform.position;
        Assert.InRange(start.y, -0.1f, 0.2f);

        // The move joystick fully forward for two seconds: about 2 x 5.6 m (20 km/h).
        person.SendMessage("ReceiveMoveInput", new Vector2(0f, 1f));
        EngineLoop.Frames(120);
        Vector3 walked = person.transform.position - start;
        Assert.InRange(walked.z, 9f, 12f);
        Assert.InRange(Mathf.Abs(walked.x), 0f, 0.3f);
        Assert.InRange(person.transform.position.y, -0.1f, 0.3f);

        // The rotate joystick to half right turns the person by 85 degrees, then it walks that way.
        person.SendMessage("ReceiveRotateInput", new Vector2(0.5f, 0f));
        EngineLoop.Frames(30);
        Assert.InRange(Mathf.DeltaAngle(0f, person.transform.eulerAngles.y), 80f, 90f);
        Vector3 before = person.transform.position;
        EngineLoop.Frames(60);
        Assert.True(person.transform.position.x - before.x > 4f);

        // Released: the person stops.
        person.SendMessage("ReceiveMoveInput", Vector2.zero);
        person.SendMessage("ReceiveRotateInput", Vector2.zero);
        EngineLoop.Frames(30);
        Assert.True(person.PhysSystem.Velo < 0.2f, "still moving at " + person.PhysSystem.Velo);
        AssertNoScriptErrors("PersonUserInput", "PersonPhysics", "Controllable");
    }

    [Fact]
    public void CargoHookLowersItsRopeHooksTheCrateAndLetsItGoOnRetract()
    {
        CargoRigs.World();
        CargoRigs.Ground(0f);
        CargoHook hook = CargoRigs.HookVTOL(new Vector3(0f, 30f, 0f));
        CargoItem crate = CargoRigs.SlingCrate(new Vector3(0f, 0f, 0f), 500f);
        Activate(hook);
        Activate(crate);
        CargoRigs.ExplicitInitAll(hook.gameObject);
        CargoRigs.AsMissionObject(crate.gameObject);
        EngineLoop.Frames(5);
        VTOLPhysics vtol = hook.VTOLPhys;
        Assert.False(vtol.IsGrounded);
        Assert.InRange(vtol.GroundDist, 25f, 31f);

        // Extend: drum spins, hook goes down, then the rope is made and let out toward the ground.
        Assert.True(hook.ExtendRetractHook());
        EngineLoop.Frames(240);
        Assert.Equal(2, hook.RopeExtendedState);
        Assert.False(hook.HasHookedItem);

        Assert.Equal(1.5f, vtol.AdditionalDragFactor, 3);

        hook.AttachDetachHook();
        Assert.True(hook.HasHookedItem);
        EngineLoop.Frames(300);
        // Hovering this low the rope keeps the hook at its standard height above the ground, so the
        // crate stays down, joined to the rope tip (a joint to its body) and adds its drag.
        CharacterJoint sling = UnityEngine.Object.FindObjectOfType<CharacterJoint>();
        Assert.NotNull(sling);
        Assert.Same(crate.GetComponent<Rigidbody>(), sling.connectedBody);
        Vector3 tip = sling.transform.GetChild(0).position;
        Assert.True((tip - crate.transform.position).magnitude < 4f, "rope tip " + tip + " crate " + crate.transform.position);
        Assert.InRange(vtol.Position.y - tip.y, 20f, 30f);
        Assert.Equal(9.5f, vtol.AdditionalDragFactor, 3);

        // Retract: the crate is let go first and falls back.
        Assert.True(hook.ExtendRetractHook());
        Assert.False(hook.HasHookedItem);
        EngineLoop.Frames(300);
        Assert.InRange(crate.transform.position.y, -0.2f, 0.3f);
        Assert.Equal(0, hook.RopeExtendedState);
        Assert.Null(UnityEngine.Object.FindObjectOfType<CharacterJoint>());
        Assert.Equal(1f, vtol.AdditionalDragFactor, 3);
        AssertNoScriptErrors("CargoHook", "CargoItem", "ProxyColliders", "AircraftPhysics", "VTOLPhysics");
    }
}
