// The start: plays the engine's part (prefs file, platform, main scene, player loop) and lets standard input tap widgets.
using System;
using System.IO;
using System.Reflection.Emit;
using UnityEngine;

public static class Program
{
    // Frames run after the start and after each tap: enough for a mission switch (it waits on fixed updates).
    public const int FramesPerStep = 30;

    public static int Main(string[] args)
    {
        // The screen goes to standard output; the game's log (and the stack of any exception) to standard error.
        TextWriter screen = Console.Out;
        Console.SetOut(Console.Error);
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception)
            {
                // The game's own frames; the engine's reflection frames are left out.
                foreach (string frame in (stack ?? "").Split('\n'))
                {
                    if (!frame.Contains(" System.") && !frame.Contains("InvokeStub_"))
                    {
                        Console.Error.WriteLine(frame.TrimEnd());
                    }
                }
            }
        };

        UIManager ui = Start(args.Length > 0 ? args[0] : System.IO.Path.Combine(AppContext.BaseDirectory, "game.prefs"),
            args.Length > 1 ? Enum.Parse<RuntimePlatform>(args[1], true) : RuntimePlatform.WindowsPlayer);
        ScreenPrinter.Print(ui, screen);

        string line;
        while (!EngineLoop.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            string name = line.Trim();
            if (name.Length == 0)
            {
                continue;
            }
            screen.WriteLine("> " + name);
            if (!Tap(ui, name))
            {
                screen.WriteLine("(no active widget named '" + name + "')");
                screen.WriteLine();
                continue;
            }
            ScreenPrinter.Print(ui, screen);
        }
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>
    /// The engine's start: names the prefs file and the platform (desktop unless a touch one, such as
    /// Android, is given), loads the main scene and runs the player loop until the main menu is up.
    /// </summary>
    public static UIManager Start(string prefsFile, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
    {
        PlayerPrefs.FilePath = prefsFile;
        Application.SetPlatform(platform);
        // The game's helpers (Useful) read the platform as they start, which in a new program comes
        // after this; a program started again in the same process starts them over.
        DynamicMethod init = new DynamicMethod("StartUseful", null, Type.EmptyTypes, typeof(Useful).Module, true);
        ILGenerator il = init.GetILGenerator();
        il.Emit(OpCodes.Call, typeof(Useful).TypeInitializer);
        il.Emit(OpCodes.Ret);
        init.Invoke(null, null);
        Screen.SetResolution(1280, 720, false);
        UIManager ui = MainScene.Build();
        EngineLoop.Frames(FramesPerStep);
        return ui;
    }

    /// <summary>
    /// Taps the first active widget of that name in the UI as UICamera delivers a tap, then runs the
    /// loop on; false when there is no such widget.
    /// </summary>
    public static bool Tap(UIManager ui, string name)
    {
        GameObject target = FindActive(ui, name);
        if (target == null)
        {
            return false;
        }
        UICamera.Tap(target);
        EngineLoop.Frames(FramesPerStep);
        return true;
    }

    /// <summary>
    /// The first active object of that name in the UI, in hierarchy order.
    /// </summary>
    public static GameObject FindActive(UIManager ui, string name)
    {
        foreach (Transform t in ui.GetComponentsInChildren<Transform>(false))
        {
            if (t.name == name)
            {
                return t.gameObject;
            }
        }
        return null;
    }
}
