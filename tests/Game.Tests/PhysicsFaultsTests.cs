// The trainer's hard braking on the runway and a sling crate let go at speed, played from the program's start.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class PhysicsFaultsTests : EngineTest
{
    // T-01 on the runway, the stick centred: full throttle to 110 km/h, then full brakes stop the
    // trainer on its three wheels, no wreck.
    [Fact]
    public void TheTrainerBrakedHardFromSpeedStopsOnItsWheels()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        AircraftPhysics phys = (AircraftPhysics)ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;
        Input.SetAxis("Throttle", 1f);
        Assert.True(RunUntil(() => phys.ForwardSpeed * 3.6f > 110f, 30f), "never reached 110 km/h");
        Input.SetAxis("Throttle", -1f);
        Input.SetAxis("Brakes", 1f);
        Assert.True(RunUntil(() => phys.GetComponent<Rigidbody>().velocity.magnitude < 0.2f, 15f), "not stopped");
        Assert.DoesNotContain("LEVEL FAILED", ScreenPrinter.Print(ui));
        Assert.All(phys.GetComponentsInChildren<WheelCollider>(), wheel => Assert.True(wheel.isGrounded, wheel.name + " off the ground"));
        errors.AssertNone();
    }

    // M-05: the tilt-wing lifts the sling crate off the runway, flies on with it hanging low
    // and lets it go; the crate lands, slides and comes to rest on the runway.
    [Fact]
    public void TheSlingCrateLetGoAtSpeedComesToRest()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        Tap(ui, "M-05");
        Tap(ui, "StartButton");
        CargoHook hook = UnityEngine.Object.FindObjectOfType<CargoHook>();
        VTOLPhysics phys = hook.VTOLPhys;
        Rigidbody crate = GameObject.Find("SlingCrate").GetComponent<Rigidbody>();
        // The pilot holds a height with the throttle and a nose-down pitch (rad) with the stick.
        float height = 12f, noseDown = 0f;
        Func<bool, bool> fly = done =>
        {
            float climb = Mathf.Clamp(0.3f * (height - phys.Position.y), -3f, 3f);
            Input.SetAxis("Throttle", Mathf.Clamp(0.3f * (climb - phys.Velocity.y), -1f, 1f));
            SetPitchAxis(Mathf.Clamp(2f * (-noseDown + phys.PitchAngle), -1f, 1f));
            return done;
        };
        Assert.True(RunUntil(() => fly(phys.GroundDist > 5f), 20f), "no lift-off");
        Tap(ui, "HookButton");
        Assert.True(RunUntil(() => fly(hook.RopeExtendedState == 2), 20f), "no rope");
        Tap(ui, "HookAttachButton");
        Assert.True(hook.HasHookedItem);
        noseDown = 0.15f;
        Assert.True(RunUntil(() => fly(crate.velocity.magnitude > 12f && crate.position.y > 1f), 60f), "crate not carried at speed");
        Tap(ui, "HookAttachButton");
        Assert.False(hook.HasHookedItem);
        noseDown = 0f;
        Assert.True(RunUntil(() => fly(new Vector2(crate.velocity.x, crate.velocity.z).magnitude < 0.05f), 10f), "crate sliding at " + crate.velocity);
        Vector3 rest = crate.position;
        RunUntil(() => fly(false), 5f);
        Assert.True(Vector3.Distance(crate.position, rest) < 0.05f, "crate moved from " + rest + " to " + crate.position);
        Assert.InRange(crate.position.y, -0.05f, 0.05f);
        Assert.True(crate.transform.up.y > 0.99f, "crate not upright");
        errors.AssertNone();
    }
}
