// The formation, signal detector and AI route trainings of the missions list, started from their briefings and flown through their modules' own code.
using UnityEngine;
using Xunit;
using static TestGame;

public class TrainingRouteTests : EngineTest
{
    const float Dt = 1f / 50f;

    // The pilot holds the altitude, wings level: a nose attitude a little above the level one (3 deg
    // up) when low or sinking, below when high or climbing (PitchAngle is positive nose down).
    private static void HoldAltitude(AircraftPhysics phys, float altitude)
    {
        float vy = phys.GetComponent<Rigidbody>().velocity.y;
        float pitch = -3f * Mathf.Deg2Rad - Mathf.Clamp(0.002f * (altitude - phys.Altitude) - 0.01f * vy, -0.1f, 0.1f);
        TestGame.SetPitchAxis(Mathf.Clamp(3f * (phys.PitchAngle - pitch), -0.5f, 0.5f));
        Input.SetAxis("Roll", Mathf.Clamp(-2f * phys.RollAngle, -1f, 1f));
    }

    // ---------- follow (formation) training ----------

    [Fact]
    public void FollowTraining_MarksTheLeader_AndEndsWithSuccessWhenFlownCloseEnoughAlongTheRoute()
    {
        MissionsManager mng = TrainingJobsTests.StartTraining(prefsFile, "TRAIN-FOLLOW", out UIManager ui);
        Mission mission = mng.CrtMission;
        AircraftPhysics own = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        AircraftPhysics leader = mission.GetComponentOfMissionObject<AircraftPhysics>(2);
        AircraftAIInput ai = leader.GetComponent<AircraftAIInput>();
        Assert.Equal(Mission.TypeGameplay.Follow, mission.TypeOfMission);
        Assert.True(ai.Active);

        // The leader's marker shows the distance and its speed.
        EngineLoop.Frames(5, Dt);
        UILabel label = ui.GamePanel.MarkDisplay.ParentMarkers.GetComponentInChildren<UILabel>(true);
        Assert.NotNull(label);
        float dist = Vector3.Distance(own.Position, leader.Position);
        Assert.InRange(dist, 90f, 110f);
        Assert.Equal(string.Format("{0:F0} {1}\n[00FF00]{2:F0} {3}", dist * Useful.GetDistanceConversion(), Useful.GetDistanceUnitString(),
            leader.ForwardSpeed * Useful.GetSpeedConversion(), Useful.GetSpeedUnitString()), label.text);

        // Held 400 m up, 100 m behind by the throttle: the route progress grows with the leader's
        // flight, the share flown within 200 m with it.
        float length = mission.GetComponentOfMissionObject<Path>(1).CalculateTotalLength();
        Assert.Equal(3000f, length, 0);
        Assert.True(RunUntil(() =>
        {
            HoldAltitude(own, 400f);
            Input.SetAxis("Throttle", Vector3.Distance(own.Position, leader.Position) > 100f ? 1f : -1f);
            return mng.Param01Mission >= 0.6f;
        }, 60f), "no progress");
        Assert.InRange(mng.Param02Mission, mng.Param01Mission - 0.02f, mng.Param01Mission + 0.001f);

        // Throttled back, the player drops out of the 200 m: the share stops growing, the progress not.
        Input.SetAxis("Throttle", -1f);
        Assert.True(RunUntil(() => { HoldAltitude(own, 400f); return own.Throttle < 0.02f; }, 10f));
        Input.SetAxis("Throttle", 0f);
        Assert.True(RunUntil(() => { HoldAltitude(own, 400f); return Vector3.Distance(own.Position, leader.Position) > 200f; }, 30f), "still close");
        float share = mng.Param02Mission;
        Assert.True(RunUntil(() => { HoldAltitude(own, 400f); return mng.MissionOver != 0; }, 60f), "not ended");

        // The route flown, some 80 % of it close: at least the 60 % asked for, a success.
        Assert.Equal(1f, mng.Param01Mission);
        Assert.Equal(share, mng.Param02Mission);
        Assert.InRange(share, 0.6f, 0.9f);
        Assert.Contains("You managed to follow the other aircraft", ScreenPrinter.Print(ui));
        Assert.Equal(1, mng.MissionOver);
        errors.AssertNone();
    }

    // ---------- signal detector ----------

    [Fact]
    public void SignalDetector_BeepsHigherWhileClosing_AndFindsTheSourceFlyingOverIt()
    {
        MissionsManager mng = TrainingJobsTests.StartTraining(prefsFile, "TRAIN-SIGNAL", out UIManager ui, "TRAIN-FOLLOW");
        Mission mission = mng.CrtMission;
        AircraftPhysics own = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        AircraftUserInput input = (AircraftUserInput)mission.CrtControllable;
        ModSignalDetector mod = mission.GetComponentOfMissionObject<ModSignalDetector>(2);
        Transform source = mission.GetMissionGameObject(1).transform;
        AudioSource beep = mod.GetComponent<AudioSource>();
        UILabel range = ui.GamePanel.SubPanel.transform.Find("DetectorUI(Clone)/RangeLabel").GetComponent<UILabel>();

        // Flying towards the source: the detector says so and beeps a step higher.
        Assert.True(RunUntil(() => { HoldAltitude(own, 400f); return range.text != ""; }, 5f), "no detector reading");
        Assert.Equal("GETTING CLOSER", range.text);
        Assert.Equal(1f + mod.BeepPitchVariation, beep.pitch, 3);

        // Over it (within 800 m): found, the camera turns to the source; 3 s later the mission is won
        // and the aircraft kept powered.
        Assert.True(RunUntil(() => { HoldAltitude(own, 400f); return range.text == "FOUND!"; }, 60f), "not found");
        Assert.True(Useful.GetPlanarVector2D(own.Position - source.position).magnitude < mod.FoundRange);
        Assert.Equal(CamPivot.Flavour.Forward_Floating, ui.GamePanel.Cams.CrtCamPivot.Flavo);
        Assert.True(ui.GamePanel.Cams.IsTrackOtherThis(source));
        Assert.True(RunUntil(() => mng.MissionOver != 0, 5f), "not ended");
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(LimitedControl.FlyByWire, input.Limited);
        errors.AssertNone();
    }

    // ---------- scripted AI segment ----------

    [Fact]
    public void AIRoute_HandsTheAircraftToTheAutopilotAtTheGate_AndTheStopEndsTheRoute()
    {
        MissionsManager mng = TrainingJobsTests.StartTraining(prefsFile, "TRAIN-AIROUTE", out UIManager ui, "TRAIN-FOLLOW");
        Mission mission = mng.CrtMission;
        AircraftUserInput input = (AircraftUserInput)mission.CrtControllable;
        AircraftPhysics phys = (AircraftPhysics)input.PhysSystem;
        AircraftAIInput ai = phys.GetComponent<AircraftAIInput>();
        // The aircraft's route is postponed: the player has it.
        Assert.Equal(ControlStatus.Active, input.State);
        Assert.False(ai.Active);

        // Taxiing through the gate (throttle pushed while slower than 8 m/s): the AI takes over.
        Assert.True(RunUntil(() =>
        {
            Input.SetAxis("Throttle", phys.ForwardSpeed < 8f ? 1f : -1f);
            return mng.NumCheckpointsReached == 1;
        }, 30f), "gate not reached");
        EngineLoop.Frame(Dt);
        Input.ResetAll();
        Assert.Equal(ControlStatus.ExternalInput, input.State);
        Assert.Equal(ControlStatusUI.ExclusiveAI, input.StateUI);
        Assert.True(ai.Active);
        Assert.False(ui.GamePanel.UIBlocks[(int)PanelGame.UIBlock.Throttle].activeSelf);

        // The autopilot taxis on (the end trigger waits while it rolls), to the route's end, and
        // stops there: the end trigger is done, the mission won.
        Assert.True(RunUntil(() => phys.Position.z > -300f, 60f), "not taxiing");
        Assert.True(phys.ForwardSpeed > 1f);
        Assert.Equal(Checkpoint.Collected.TBD, mission.GetCheckpoint(2).IsCollected);
        Assert.True(RunUntil(() => mng.MissionOver != 0, 90f), "not ended at " + phys.Position + ", " + phys.ForwardSpeed);
        Assert.Equal(1, mng.MissionOver);
        Assert.Equal(Checkpoint.Collected.Yes, mission.GetCheckpoint(2).IsCollected);
        Assert.True(phys.ForwardSpeed < 0.1f);
        Assert.True(ai.ReachedFullStop);
        Assert.InRange(phys.Position.z, -160f, -140f);
        errors.AssertNone();
    }
}
