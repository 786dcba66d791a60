using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in keeps static state: the tests run one at a time, each on a fresh engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    // The game's static fields as a new process has them, taken before any test runs.
    static readonly Type[] gameTypes = typeof(Useful).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
    static readonly Dictionary<FieldInfo, object> freshStatics = gameTypes
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .ToDictionary(f => f, f => f.GetValue(null));

    // The scripts' logged exceptions and errors during the test.
    protected readonly ScriptErrors errors = new ScriptErrors();

    protected readonly string prefsFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");

    protected EngineTest()
    {
        EngineLoop.Reset();
        // The game's statics start over as in a new process (settings, sensitivities, services):
        // their first values back, then their initializers run again for fresh objects.
        foreach (var field in freshStatics)
            field.Key.SetValue(null, field.Value);
        foreach (Type type in gameTypes)
            type.TypeInitializer?.Invoke(null, null);
        GoogleMobileAds.Api.MobileAds.Reset();
        UnityEngine.Advertisements.Advertisement.Reset();
        PlayerPrefs.FilePath = prefsFile;
        PlayerPrefs.DeleteAll();
    }

    public void Dispose()
    {
        errors.Dispose();
        EngineLoop.Reset();
        if (File.Exists(prefsFile))
            File.Delete(prefsFile);
    }
}
