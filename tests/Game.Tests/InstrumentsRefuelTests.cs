// Tests of the cockpit instruments and HUD: the game's own scripts, stepped by EngineLoop frames.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

public class InstrumentsRefuelTests : EngineTest
{
    const float Dt = 1f / 50f;

    // Scripts' exceptions are logged by the engine loop, not thrown: none may have happened.
    void AssertNoErrors()
    {
        errors.AssertNone();
    }

    // ---------- cockpit instruments, HUD, warnings, markers, messages ----------

    // The marker the display keeps for a target.
    static MarkersDisplay.Marker MarkerOf(MarkersDisplay display, MonoBehaviour target)
    {
        var markers = (IEnumerable<MarkersDisplay.Marker>)typeof(MarkersDisplay).GetField("markers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(display);
        foreach (MarkersDisplay.Marker m in markers)
        {
            if (m.Target == target)
                return m;
        }
        return null;
    }

    [Fact]
    public void InFlightTheHUDShowsTheAircraftsValues_AStallSoundsItsAlarm_TheMarkerSitsOnTheCheckpoint_AndTheEndIsAMessage()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        PanelGame panel = ui.GamePanel;
        // The first mission of the run: the HUD follows the aircraft the mission linked.
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        MissionsManager mng = ui.MissionsMng;
        Mission mission = mng.CrtMission;
        Assert.Equal("T-01", mission.MissionCode);
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        HeadsUpDisplay hud = panel.GetModule<ModuleAircraftScreensUI>().HUD;

        WarningsDisplay warn = panel.WarnDisplay;
        AudioSource alarm = System.Array.Find(warn.GetComponents<AudioSource>(), a => a.clip == warn.AlarmsClips[0]);
        Assert.NotNull(alarm);
        MarkersDisplay markers = panel.MarkDisplay;

        // The pilot: take off and climb gently; past the first gate, throttle to idle and hold the
        // nose high until the stall warning; then recover (nose well down while the wing stalls,
        // then a gentle climb) and fly on until the mission ends.
        int phase = 0;
        bool checkedInFlight = false, stallAlarm = false;
        Input.SetAxis("Throttle", 1f);
        for (float time = 0f; time < 90f && mng.MissionOver == 0; time += Dt)
        {
            // Nose-up wanted (rad) for each phase; PitchAngle is positive nose down.
            float noseUp = phase == 0 ? (phys.IsAirborne || phys.ForwardSpeed > phys.TakeOffSpeed ? 0.1f : float.NaN)
                : phase == 1 ? 0.6f : (phys.IsStalling ? -0.5f : 0.08f);
            SetPitchAxis(float.IsNaN(noseUp) ? 0f : Mathf.Clamp(2f * (noseUp + phys.PitchAngle), -1f, 1f));
            EngineLoop.Frame(Dt);

            if (phase == 0 && !checkedInFlight && phys.GroundDist > 3f)
            {
                checkedInFlight = true;
                // The HUD reads the aircraft in the units set: speed and altitude.
                Assert.Equal((phys.FwdAndBackSpeed * Useful.GetSpeedConversion()).ToString("F0"), hud.SpeedLabel.text);
                Assert.Equal((phys.Altitude * Useful.GetAltitudeConversion()).ToString("F0"), hud.AltLabel.text);
                Assert.Equal(Useful.GetSpeedUnitString(Useful.UnitsStandard.None), hud.SpeedUnitLabel.text);
                Assert.True(phys.ForwardSpeed * 3.6f > 100f);

                // The next gate's arrow sits at the gate's point on the screen.
                Checkpoint cp = mission.FirstCrtCheckpoint;
                MarkersDisplay.Marker marker = MarkerOf(markers, cp);
                Assert.NotNull(marker);
                Vector3 vp = Useful.UseFollowCams.MainCamera.WorldToViewportPoint(cp.FocalTrans.position);
                float hOver2 = Useful.UseUIScreenHeight * 0.5f, wOver2 = hOver2 * Useful.UseScreenAspect;
                Vector3 arrow = marker.InstArrow.transform.localPosition;
                Assert.True(vp.z > 0f && vp.x > 0f && vp.x < 1f && vp.y > 0f && vp.y < 1f, "gate off screen: " + vp);
                Assert.Equal((vp.x * 2f - 1f) * wOver2, arrow.x, 2);
                Assert.Equal((vp.y * 2f - 1f) * hOver2, arrow.y, 2);
            }
            else if (phase == 0 && mng.NumCheckpointsReached >= 1 && phys.GroundDist > 5f)
            {
                phase = 1;
                Input.SetAxis("Throttle", -1f);
            }
            else if (phase == 1 && System.Array.Exists(warn.MessageLabels, l => l.text == "STALL!"))
            {
                // The aircraft sent the stall warning: its text and the alarm at the stall pitch.
                stallAlarm = alarm.isPlaying && alarm.pitch == warn.AlarmStallPitch;
                Assert.True(phys.IsStallingHighAbove);
                phase = 2;
                Input.SetAxis("Throttle", 1f);
            }
        }
        Input.ResetAll();

        Assert.True(checkedInFlight, "never climbed");
        Assert.Equal(2, phase);
        Assert.True(stallAlarm, "no stall alarm");
        // The last gate passed or missed ends the mission: the end message shows.
        Assert.Equal(1, mng.MissionOver);
        Assert.True(panel.MsgDisplay.Container.activeInHierarchy);
        Assert.Equal("LEVEL COMPLETED", panel.MsgDisplay.Title.text);
        AssertNoErrors();
    }

    // ---------- the rules these rest on ----------

    [Fact]
    public void ARepeatedWarningKeepsOneLineAndItsAlarm_ThenTheLineClearsAndTheAlarmFadesOut()
    {
        UIManager ui = BootDecliningAdsConsent(prefsFile);
        // In play (the display works while the game panel is up): the aircraft waits on the runway.
        Tap(ui, "T-01");
        Tap(ui, "StartButton");
        WarningsDisplay warn = ui.GamePanel.WarnDisplay;
        AudioSource alarm = System.Array.Find(warn.GetComponents<AudioSource>(), a => a.clip == warn.AlarmsClips[0]);
        PhysSystem aircraft = ui.MissionsMng.CrtMission.CrtControllable.PhysSystem;

        // An aircraft stalling for 3 s sends the warning every 0.5 s.
        for (int i = 0; i < 150; i++)
        {
            if (i % 25 == 0)
                aircraft.SendWarningEventMessage(WarningsDisplay.WarnType.Stall);
            EngineLoop.Frame(Dt);
        }
        string[] lines = System.Array.ConvertAll(warn.MessageLabels, l => l.text);
        Assert.Single(System.Array.FindAll(lines, l => l == "STALL!"));
        Assert.True(alarm.isPlaying);

        // Then none (the last came 0.5 s ago): the line goes after its linger time, the alarm after
        // its own and a 1 s fade.
        float lineGone = -1f, alarmGone = -1f;
        for (float t = 0f; t < 5f; t += Dt)
        {
            EngineLoop.Frame(Dt);
            if (lineGone < 0f && System.Array.TrueForAll(warn.MessageLabels, l => l.text != "STALL!" || l.alpha == 0f))
                lineGone = t;
            if (alarmGone < 0f && !alarm.isPlaying)
                alarmGone = t;
        }
        Assert.InRange(lineGone, warn.TimeLingerMessage - 0.5f - 0.05f, warn.TimeLingerMessage - 0.5f + 0.05f);
        Assert.InRange(alarmGone, warn.TimeLingerAlarm + 0.5f - 0.05f, warn.TimeLingerAlarm + 0.5f + 0.05f);
        AssertNoErrors();
    }
}
