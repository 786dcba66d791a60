// Builders for InstrumentsRefuelTests: cockpit screen prefabs, wired as their prefabs would be.
using UnityEngine;
using static Prefabs;

public static class InstrumentsRigs
{
    /// <summary>
    /// A primary flight display screen: speed, altitude and pitch tapes drawn with a tick character,
    /// their value and unit labels, the gyro with its ground plane, the pitch and flight-path icons.
    /// </summary>
    public static GameObject PFDScreen(string name)
    {
        GameObject go = new GameObject(name);
        ScreenPFD pfd = go.AddComponent<ScreenPFD>();
        Transform t = go.transform;
        pfd.SpeedLabel = Label(t, "SpeedLabel", "");
        pfd.SpeedUnitLabel = Label(t, "SpeedUnitLabel", "");
        pfd.SpeedTape = Label(t, "SpeedTape", "|");
        pfd.AltLabel = Label(t, "AltLabel", "");
        pfd.AltUnitLabel = Label(t, "AltUnitLabel", "");
        pfd.AltTape = Label(t, "AltTape", "|");
        pfd.DistGndLabel = Label(t, "DistGndLabel", "");
        pfd.Gyro = Child(t, "Gyro", Vector3.zero).transform;
        pfd.GyroTape = Label(pfd.Gyro, "GyroTape", "|");
        pfd.GyroGround = Child(pfd.Gyro, "GyroGround", Vector3.zero).transform;
        pfd.GyroGround.localScale = new Vector3(1f, 200f, 1f);
        Transform pitchPivot = Child(pfd.Gyro, "PitchPivot", Vector3.zero).transform;
        pfd.PitchAngIcon = Child(pitchPivot, "PitchAngIcon", Vector3.zero).AddComponent<UISprite>();
        pfd.VectorIcon = Child(t, "VectorIcon", Vector3.zero).transform;
        return go;
    }
}
