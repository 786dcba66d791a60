// Jobs 29-33 run through the game's own code: cargo airdrop, cargo hook, walking person, and the cargo bay's drop order.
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
    public void CargoLoadedInTheBayIsAirdroppedAndItsParachuteOpens()
    {
        CargoRigs.World();
        CargoRigs.Ground(0f);
        CargoBay bay = CargoRigs.CargoAircraft(new Vector3(0f, 400f, 0f), 250f);
        CargoItemParachute crate = CargoRigs.ParachuteCrate("Crate");
        Activate(bay);
        Activate(crate);
        // As the mission loads a SetInTransport item.
        bay.AddCargoItem(crate, 1f, 0f, -1f);
        EngineLoop.Frames(2);
        Assert.Same(bay, crate.InsideCargoBay);
        Assert.Same(bay.Pivot, crate.transform.parent);

        // Closed flat door: no drop.
        Assert.False(bay.BeginCargoDrop(crate));
        bay.Interior.DoorOperationToggle(0);
        EngineLoop.Frames(90);
        Assert.Equal(Interior.DoorState.Open, bay.GetFlatDoorStatus().CrtDoorState);

        Assert.True(bay.BeginCargoDrop(crate));
        Assert.True(crate.InDropOut);
        EngineLoop.Frames(120);

        Assert.Null(crate.InsideCargoBay);
        Assert.Empty(bay.Items);
        Assert.Same(Useful.UseTempMissionTransform, crate.transform.parent);
        Rigidbody body = crate.GetComponent<Rigidbody>();
        Assert.NotNull(body);
        Assert.False(body.isKinematic);
        Assert.True(crate.transform.position.y < 399f);

        float y = crate.transform.position.y;
        EngineLoop.Frames(240);
        Assert.True(crate.Parachute.CrtState == Parachute.State.Gliding, "parachute " + crate.Parachute.CrtState);
        Assert.True(crate.Parachute.ParaContainer.gameObject.activeInHierarchy);
        Assert.True(crate.transform.position.y < y);
        // Under the canopy the fall slows toward the terminal speed (35 km/h).
        Assert.True(-body.velocity.y < 35f / 3.6f * 1.5f, "falls at " + body.velocity.y);
        AssertNoScriptErrors("CargoBay", "CargoItem", "CargoItemParachute", "Parachute", "AircraftPhysics", "Interior");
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

    [Fact]
    public void ItemsBehindInTheRowGoOutFirstAndAFixedOneBlocksTheDrop()
    {
        CargoRigs.World();
        CargoRigs.Ground(0f);
        CargoBay bay = CargoRigs.CargoAircraft(new Vector3(0f, 400f, 0f), 250f);
        CargoItemParachute front = CargoRigs.ParachuteCrate("Front");
        CargoItemParachute rear = CargoRigs.ParachuteCrate("Rear");
        CargoItemParachute side = CargoRigs.ParachuteCrate("Side");
        foreach (Component c in new Component[] { bay, front, rear, side })
            Activate(c);
        bay.AddCargoItem(front, 3f, 0f, -1f);
        bay.AddCargoItem(rear, -1f, 0f, -1f);
        bay.AddCargoItem(side, -2f, -1.2f, -1f);
        // Kept front to back by longitude.
        Assert.Equal(new CargoItem[] { front, rear, side }, bay.Items.ToArray());
        bay.Interior.DoorOperationToggle(0);
        EngineLoop.Frames(90);

        // A fixed item in the middle row (it spans both sides) blocks everything in front of it.
        rear.CanBeAirdropped = false;
        Assert.False(bay.BeginCargoDrop(front));
        Assert.False(front.InDropOut);

        // Droppable, the rear item and the one beside it go out first, the chosen one last.
        rear.CanBeAirdropped = true;
        Assert.True(bay.BeginCargoDrop(front));
        Assert.True(rear.InDropOut && side.InDropOut && front.InDropOut);
        EngineLoop.Frames(240);
        Assert.Empty(bay.Items);
        // Out in order: the first one out has fallen the furthest.
        Assert.True(rear.transform.position.y < front.transform.position.y);
        AssertNoScriptErrors("CargoBay", "CargoItem", "CargoItemParachute", "Parachute", "Interior");
    }
}
