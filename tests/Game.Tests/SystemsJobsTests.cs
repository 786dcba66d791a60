// The time-of-day and weather presets as free flight's menu sets them: the sky, the lights, the fog and the wind.
using System;
using UnityEngine;
using Xunit;
using static TestGame;

public class SystemsJobsTests : EngineTest
{
    [Fact]
    public void FreeFlightsPresetsSetTheSkyTheLightsTheFogAndTheWind()
    {
        // Free flight at night (its preset bought on the menu).
        UIManager ui = OpenFreeFlightMenu(prefsFile);
        StartFreeFlight(ui, "PRESET-NIGHT");
        TimeWeatherManager weather = Useful.UseTimeWeatherMng;
        TimeWeatherManager.TimeOfDayPreset night = weather.TimeOfDayPresets.Find(p => !p.MainLightPerPixel);
        EngineLoop.Frame();

        Assert.Same(Resources.Load<Texture2D>("DomeTextures/" + night.DomeTexName),
            weather.DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.Same(Resources.Load<Texture2D>("DomeTextures/" + night.DomeTexName + "L"),
            weather.WaterMaterial.GetTexture("_ReflectiveLum"));
        Assert.Equal(night.FogColor, RenderSettings.fogColor);
        Assert.Equal(Useful.MultiplyColorRGB(night.AmbientLightColor, night.AmbientLightIntensity), RenderSettings.ambientSkyColor);
        Assert.Equal(night.MainLightColor, weather.MainLight.color);
        Assert.Equal(night.MainLightIntensity, weather.MainLight.intensity);
        Assert.Equal(LightRenderMode.ForceVertex, weather.MainLight.renderMode);
        Assert.True(weather.IsNight);

        // Again in the morning haze: its fog and its wind.
        Tap(ui, "PauseButton");
        Tap(ui, "PauseMenuBackToMenu");
        Tap(ui, "FreeFlightTab");
        StartFreeFlight(ui, "PRESET-HAZE");
        TimeWeatherManager.WeatherPreset windy = weather.WeatherPresets.Find(p => p.FogDensity > 0.0004f);
        EngineLoop.Frame();
        Assert.Equal(windy.FogDensity, RenderSettings.fogDensity);
        Assert.True(weather.IsFoggy);
        Assert.True(weather.LowLighting);
        // The wind: the preset's direction.
        Assert.True(Vector3.Angle(weather.WindForceVector, windy.WindForce) < 1f, "wind " + weather.WindForceVector);
        AudioSource windySound = Useful.FindSoundSourceByClip(weather.WindySoundClip);
        Assert.NotNull(windySound);
        Assert.True(windySound.isPlaying);
    }
}
