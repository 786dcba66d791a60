using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps static state: the tests run one at a time, each on a fresh engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly string prefsFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");

    protected EngineTest()
    {
        EngineLoop.Reset();
        // The game's statics start over as in a new process (settings, sensitivities, services).
        foreach (Type type in typeof(Useful).Assembly.GetTypes())
            if (!type.ContainsGenericParameters)
                type.TypeInitializer?.Invoke(null, null);
        GoogleMobileAds.Api.MobileAds.Reset();
        UnityEngine.Advertisements.Advertisement.Reset();
        PlayerPrefs.FilePath = prefsFile;
        PlayerPrefs.DeleteAll();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (File.Exists(prefsFile))
            File.Delete(prefsFile);
    }
}
