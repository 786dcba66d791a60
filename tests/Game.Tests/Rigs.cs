// Test rigs: the main scene alive and started, as CargoRigs still builds on it (goes with CargoRigs).
public static class Rigs
{
    /// <summary>
    /// The main scene (world services, camera, missions, UI), alive and started.
    /// </summary>
    public static UIManager World()
    {
        UIManager ui = MainScene.Build();
        UnityEngine.EngineLoop.Frames(2);
        return ui;
    }
}
