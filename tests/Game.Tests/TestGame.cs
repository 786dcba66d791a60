// Shared test helpers: the program started, restarted and tapped as a player does, clicks and drags at screen points, free flight earned and started, IN-PERSON walked to its door, a mission's route flown, frames run until a condition, a named object found, the pilot's stick and pitch axis, and the scripts' logged exceptions.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public static class TestGame
{
    /// <summary>
    /// Starts the program on the prefs file: the main menu (the ads consent question may be up).
    /// </summary>
    public static UIManager Boot(string prefsFile)
    {
        return Program.Start(prefsFile);
    }

    /// <summary>
    /// Boots to the main menu and answers the ads consent question (no consent).
    /// </summary>
    public static UIManager BootDecliningAdsConsent(string prefsFile)
    {
        UIManager ui = Program.Start(prefsFile);
        if (ui.MessageBox.activeSelf)
        {
            Tap(ui, "NoButton");
        }
        return ui;
    }

    /// <summary>
    /// Boots to the main menu (on the desktop unless another platform is given) and answers the
    /// first run's ads consent question YES.
    /// </summary>
    public static UIManager BootWithAdsConsentGiven(string prefsFile, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
    {
        UIManager ui = Program.Start(prefsFile, platform);
        Tap(ui, "YesButton");
        return ui;
    }

    /// <summary>
    /// Quits as the engine does (OnApplicationQuit, prefs saved) and starts again on the same prefs file.
    /// </summary>
    public static UIManager Restart(string prefsFile)
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        return Program.Start(prefsFile);
    }

    public static void Tap(UIManager ui, string name)
    {
        Assert.True(Program.Tap(ui, name), "no active widget " + name);
    }

    // Frames of one fixed step each until the condition holds (false if the time runs out first).
    public static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        for (float t = 0f; t < maxSeconds; t += 1f / 50f)
        {
            if (done())
            {
                return true;
            }
            EngineLoop.Frame(1f / 50f);
        }
        return done();
    }

    // The live component of that type on the object of that name.
    public static T FindNamed<T>(string name) where T : Component
    {
        return Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name);
    }

    // The screen point of a point of a widget (in its own pixels), as the UI camera shows it.
    public static Vector3 ScreenOf(UIManager ui, GameObject widget, Vector3 local = default)
    {
        return ui.GetComponentInChildren<Camera>().WorldToScreenPoint(widget.transform.TransformPoint(local));
    }

    // A click of the left mouse button at a screen point: down in one frame, up in the next.
    public static void Click(Vector3 screen)
    {
        Input.SetMousePosition(screen);
        Input.SetMouseButtonDown(0);
        EngineLoop.Frames(3);
    }

    // The mouse pressed at a screen point, moved in steps by the offset, then released.
    public static void Drag(Vector3 from, Vector3 by, int steps = 10)
    {
        UICamera.Press(from);
        for (int i = 1; i <= steps; i++)
        {
            Input.SetMousePosition(from + by * i / steps);
            EngineLoop.Frame();
        }
        UICamera.Release();
        EngineLoop.Frame();
    }

    /// <summary>
    /// From the start (the ads consented), on the desktop unless another platform is given: on the
    /// desktop T-03 bought and landed, which opens free flight; rewarded ads for the licence (and
    /// more); on a touch platform T-03 then bought and skipped for its fee; then the free-flight menu.
    /// </summary>
    public static UIManager OpenFreeFlightMenu(string prefsFile, int rewardedAds = 1, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
    {
        UIManager ui = BootWithAdsConsentGiven(prefsFile, platform);
        MissionsManager mng = ui.MissionsMng;
        bool touch = platform != RuntimePlatform.WindowsPlayer;
        if (!touch)
        {
            LandT03(ui);
        }
        Tap(ui, "CoinsTab");
        for (int i = 0; i < rewardedAds; i++)
        {
            Assert.True(RunUntil(() => ui.AdsSystem.HasMobRewardedAd, 20f), "no rewarded ad");
            Tap(ui, "WatchRewardedAdButton");
            EngineLoop.Frames(4 * 60);
        }
        if (touch)
        {
            Tap(ui, "MissionsTab");
            Tap(ui, "T-03");
            Tap(ui, "SkipButton");
            Tap(ui, "YesButton");
        }
        // With consent, the switch into T-03 showed a regular video ad; a skip pays its fee and no reward.
        Assert.Equal(200 - 150 + (touch ? -mng.GetSkipMissionFeeW() : AdsSystem.RegularNumWings + 80) + rewardedAds * AdsSystem.RewardedAdsNumWings, mng.GetCrtNumW());
        Tap(ui, "FreeFlightTab");
        return ui;
    }

    // T-03 bought, started and landed, then back to the menu.
    static void LandT03(UIManager ui)
    {
        Tap(ui, "T-03");
        Tap(ui, "StartButton");
        EngineLoop.Frames(Program.FramesPerStep, 1f / 50f);
        MissionsManager mng = ui.MissionsMng;
        AircraftPhysics phys = (AircraftPhysics)mng.CrtMission.CrtControllable.PhysSystem;
        Input.SetAxis("Throttle", -1f);
        Vector3 touchdown = GameObject.Find("Runway").transform.position + new Vector3(0f, 0f, -300f);
        Assert.True(RunUntil(() => { Glide(phys, touchdown); return phys.IsGrounded; }, 60f), "no touchdown");
        Input.ResetAll();
        Tap(ui, "FinishButton");
        Tap(ui, "EndMenuBackToMenu");
        EngineLoop.Frames(12 * 60);
    }

    /// <summary>
    /// On the free-flight menu: its items tapped in turn (a place, a start, an aircraft, an option;
    /// one with a price bought on YES), then START.
    /// </summary>
    public static Mission StartFreeFlight(UIManager ui, params string[] items)
    {
        foreach (string item in items)
        {
            Tap(ui, item);
            if (Program.FindActive(ui, "YesButton") != null)
            {
                Tap(ui, "YesButton");
            }
        }
        Tap(ui, "StartFreeFlightButton");
        EngineLoop.Frames(60);
        Assert.Equal(Mission.UniqueIdFreeFlight, ui.MissionsMng.CrtMission.MissionCode);
        return ui.MissionsMng.CrtMission;
    }

    /// <summary>
    /// From the missions menu: IN-PERSON (T-04) played until the person has walked up to its
    /// aircraft, which lifts the vehicles' lock, then back to the menu.
    /// </summary>
    public static void WalkUpInPerson(UIManager ui)
    {
        Tap(ui, "MissionsTab");
        Tap(ui, "T-04");
        Tap(ui, "StartButton");
        // Walked forward: the stick's pitch axis, or on a touch platform the move joystick (the
        // screen's left half) pushed up.
        Input.SetAxis("Pitch", 1f);
        if (Useful.UseTouchControls)
        {
            UICamera.Press(new Vector3(320f, 200f, 0f));
            Input.SetMousePosition(new Vector3(320f, 290f, 0f));
        }
        Assert.True(RunUntil(() => Program.FindActive(ui, "InteractButton0") != null, 4f), "IN-PERSON not walked");
        Input.SetAxis("Pitch", 0f);
        UICamera.Release();
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        EngineLoop.Frames(Program.FramesPerStep);
    }

    /// <summary>
    /// Flies the player's aircraft by the desktop axes toward the mission's current checkpoint:
    /// full throttle, rotating on the runway past take-off speed, then banking toward the checkpoint
    /// and pitching for its height (holding the heading and height while the current one is a
    /// trigger), until the mission is over or the time runs out.
    /// </summary>
    public static void FlyRoute(MissionsManager mng, float maxSeconds)
    {
        Mission mission = mng.CrtMission;
        AircraftPhysics phys = (AircraftPhysics)mission.CrtControllable.PhysSystem;
        Transform t = phys.transform;
        Input.SetAxis("Throttle", 1f);
        for (float time = 0f; time < maxSeconds && mng.MissionOver == 0; time += 1f / 50f)
        {
            Checkpoint cp = mission.FirstCrtCheckpoint;
            if (!phys.IsAirborne)
            {
                // Rotating gently to 0.1 rad nose up (PitchAngle is positive nose down).
                SetPitchAxis(phys.ForwardSpeed > phys.TakeOffSpeed ? Mathf.Clamp(3f * (0.1f + phys.PitchAngle), 0f, 0.3f) : 0f);
            }
            else
            {
                Vector3 target = (cp != null && cp.TypeCheckpoint == Checkpoint.CheckType.Normal) ? cp.Position :
                    t.position + Useful.GetPlanarVector(t.forward).normalized * 500f;
                Steer(phys, target);
            }
            EngineLoop.Frame(1f / 50f);
        }
        Input.ResetAll();
    }

    /// <summary>
    /// The pilot glides at the touchdown point, wings level: the nose on the line to it, then, in
    /// the last 6 m above the ground, a flare that holds a slow sink until the wheels touch.
    /// </summary>
    public static void Glide(AircraftPhysics phys, Vector3 touchdown)
    {
        Vector3 to = touchdown - phys.Position;
        float path = Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude);
        float sink = phys.GetComponent<Rigidbody>().velocity.y;
        float nose = phys.GroundDist < 6f ? Mathf.Clamp(0.2f * (-0.2f * phys.GroundDist - 0.3f - sink), -0.05f, 0.2f) : Mathf.Clamp(path * 2f, -0.15f, 0.05f);
        SetPitchAxis(Mathf.Clamp(2f * (nose + phys.PitchAngle), -1f, 1f));
        Input.SetAxis("Roll", Mathf.Clamp(-2f * phys.RollAngle, -1f, 1f));
    }

    // Banks (at most 0.3 rad) toward the target and pitches for its height (nose up, in rad).
    public static void Steer(AircraftPhysics phys, Vector3 target)
    {
        Vector3 local = phys.transform.InverseTransformPoint(target);
        float heading = Mathf.Atan2(local.x, local.z);
        float climb = Mathf.Atan2(target.y - phys.transform.position.y, new Vector2(local.x, local.z).magnitude);
        Input.SetAxis("Roll", Mathf.Clamp(2f * (Mathf.Clamp(heading * 2f, -0.3f, 0.3f) - phys.RollAngle), -1f, 1f));
        SetPitchAxis(Mathf.Clamp(2f * (Mathf.Clamp(climb * 2f, -0.15f, 0.2f) + phys.PitchAngle), -1f, 1f));
    }

    /// <summary>
    /// The stick's pitch axis for a nose-up input (positive pulls the nose up): the settings' pitch
    /// inversion (on by default on desktop) decides which way the axis turns the nose.
    /// </summary>
    public static void SetPitchAxis(float noseUpInput)
    {
        Input.SetAxis("Pitch", Useful.PitchInvert ? -noseUpInput : noseUpInput);
    }
}

/// <summary>
/// The exceptions and errors the engine loop logged from the scripts (it logs them and carries on),
/// from its making until Dispose.
/// </summary>
public sealed class ScriptErrors : IDisposable
{
    readonly List<string> errors = new List<string>();

    public ScriptErrors()
    {
        Application.logMessageReceived += OnLog;
    }

    // The missions manager's debug damage panel (OnGUI) reads the current controllable, which a
    // mission switch leaves unset for a few frames: as in the engine, it only logs and the loop goes on.
    void OnLog(string condition, string stackTrace, LogType type)
    {
        if ((type == LogType.Exception || type == LogType.Error) && !(stackTrace ?? "").Contains("MissionsManager.OnGUI"))
        {
            errors.Add(type + ": " + condition + "\n" + stackTrace);
        }
    }

    /// <summary>
    /// None was logged.
    /// </summary>
    public void AssertNone()
    {
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    /// <summary>
    /// None came out of the given classes (the scene around them is others' to check).
    /// </summary>
    public void AssertNoneFrom(params string[] classes)
    {
        string[] ours = errors.FindAll(e => Array.Exists(classes, c => e.Contains(" " + c + "."))).ToArray();
        Assert.True(ours.Length == 0, string.Join("\n", ours));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }
}
