using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static TestGame;

public class ZzScratchTests : EngineTest
{
    readonly ITestOutputHelper output;
    public ZzScratchTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Explore()
    {
        PlayerPrefs.SetInt("FREE-FLIGHT-IN-PERSON", 1);
        UIManager ui = BootWithAdsConsentGiven(prefsFile);
        ui.MissionsMng.AddW(1000);
        ui.MissionsMng.ChangeMissionLockStatus(ui.MissionsMng.FindMission(Mission.UniqueIdFreeFlight), 2);
        EngineLoop.Frames(30);
        Tap(ui, "FreeFlightTab");
        Tap(ui, "Truck4x4");
        output.WriteLine(ScreenPrinter.Print(ui));
        Tap(ui, "YesButton");
        output.WriteLine(ScreenPrinter.Print(ui));
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        output.WriteLine(ScreenPrinter.Print(ui));
        Tap(ui, "ModeButton3");
        output.WriteLine(ScreenPrinter.Print(ui));
        var truck = Array.Find(UnityEngine.Object.FindObjectsOfType<VehiclePhysics>(), v => v.name == "Truck4x4");
        output.WriteLine("truck {0} {1}", truck.transform.position, truck.transform.eulerAngles);
        Input.SetAxis("Throttle", 1f);
        EngineLoop.Frames(300);
        output.WriteLine("truck {0} {1} speed {2} engine {3}", truck.transform.position, truck.transform.eulerAngles, truck.ForwardSpeed, truck.CrtEngineState);
        var p = Array.Find(UnityEngine.Object.FindObjectsOfType<PersonPhysics>(), v => v.name == "Person");
        output.WriteLine("person {0}", p.transform.position);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TrailerPhysics>()) output.WriteLine("trailer {0}", t.transform.position);
    }
}
