// Job 32 runs through the game's own code: the walking person.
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
}
