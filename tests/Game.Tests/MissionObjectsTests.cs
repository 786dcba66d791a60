using System;
using UnityEngine;
using Xunit;

public class MissionObjectsTests : EngineTest
{
    class Probe : ExplicitInitBehaviour
    {
        public static string Log = "";
        public override void ExplicitInit() { Log += InitializationOrder + ";"; }
    }

    [Fact]
    public void ExplicitInitRunsInAscendingInitializationOrder()
    {
        var go = new GameObject("mission object");
        foreach (int order in new[] { 300, 100, 200 })
            go.AddComponent<Probe>().InitializationOrder = order;
        Probe.Log = "";

        // As Mission.CreateMissionObject orders them before calling ExplicitInit.
        var all = go.GetComponents<ExplicitInitBehaviour>();
        Array.Sort(all, ExplicitInitBehaviour.ComparisonFunc);
        foreach (var behaviour in all)
            behaviour.ExplicitInit();

        Assert.Equal("100;200;300;", Probe.Log);
    }
}
