/*
 * Tests a plug-in that puts a Harmony prefix on the pixel-perfect scaler's ApplyScaling and
 * switches off post-processing and some URP renderer features. Tests change the plug-in's settings
 * by writing the config before starting. Tests that call Load and then build the scene themselves
 * do so to alter the scaler or pipeline before their frame runs. Results are read from the live
 * scaler, its camera and the first renderer data of the current URP asset.
 */
using System.Linq;
using ClearView;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class ClearViewTests : PluginHost
{
    private const string Guid = "Beltezo.clearview";

    private static PixelPerfectScaler Scaler => Object.FindAnyObjectByType<PixelPerfectScaler>();

    private static ScriptableRendererFeature Feature(string name)
        => ((UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline).m_RendererDataList[0].rendererFeatures.Single(f => f.name == name);

    [Fact]
    public void Load_BindsBothSettingsAndLogs()
    {
        Load<Plugin>();

        var config = ReadConfig(Guid);
        Assert.Contains("Enabled = true", config);
        Assert.Contains("DisablePostEffects = true", config);
        Assert.Contains("ClearView 1.0.0 (Optimized) Loaded.", Log);
        Assert.Single(HarmonyLib.Harmony.GetPatchInfo(typeof(PixelPerfectScaler).GetMethod("ApplyScaling")).Prefixes);
    }

    [Fact]
    public void Scaling_RendersAtFullCameraSizeAndReplacesTheTextureOnResize()
    {
        Start<Plugin>();
        var scaler = Scaler;
        var first = scaler.managedRenderTexture;

        // The plug-in's texture matches the 1920 x 1080 screen and uses bilinear filtering, where
        // the game's would be a quarter of the width and height with point filtering.
        Assert.Equal(("ClearView_PerfectRT", 1920, 1080, FilterMode.Bilinear), (first.name, first.width, first.height, first.filterMode));
        Assert.True(first.IsCreated());
        Assert.Same(first, scaler.sourceCamera.targetTexture);
        Assert.Same(first, scaler._rawImage.texture);
        Assert.False(scaler.sourceCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);

        // Screen size is put back in finally, so a failed assert cannot leave later tests at 1280
        // x 720.
        Screen.width = 1280;
        Screen.height = 720;
        try { EngineLoop.Frame(); }
        finally { Screen.width = 1920; Screen.height = 1080; }

        Assert.Equal((1280, 720), (scaler.managedRenderTexture.width, scaler.managedRenderTexture.height));
        Assert.False(first.IsCreated());
        // Comparing with null uses Unity's overloaded equality, which is true for a destroyed
        // object, so this shows the old texture was destroyed and not just released.
        Assert.True(first == null);
    }

    [Fact]
    public void Scaling_SameSizeCallKeepsItsTexture()
    {
        Start<Plugin>();
        var texture = Scaler.managedRenderTexture;

        Scaler.ApplyScaling();

        Assert.Same(texture, Scaler.managedRenderTexture);
    }

    [Fact]
    public void Scaling_Disabled_GameScalesAtLowResolution()
    {
        WriteConfig(Guid, "[General]\nEnabled = false\n");
        Start<Plugin>();

        // These are the game's own numbers at pixelSize 4: 1920 / 4 = 480 and 1080 / 4 = 270,
        // under the name PixelPerfectRT.
        Assert.Equal(("PixelPerfectRT", 480, 270), (Scaler.managedRenderTexture.name, Scaler.managedRenderTexture.width, Scaler.managedRenderTexture.height));
        Assert.True(Feature("VHSPro").isActive);
    }

    [Fact]
    public void Scaling_MissingRawImage_SkipsTheGameScalingToo()
    {
        Load<Plugin>();
        YAPYAP.GameScene.Build();
        Scaler._rawImage = null;
        EngineLoop.Frame();

        // The game's ApplyScaling creates its texture before it reaches the raw image, so a null
        // texture shows that the game method never ran at all.
        Assert.Null(Scaler.managedRenderTexture);
    }

    [Fact]
    public void Scaling_PostEffectsKept_WhenThatSettingIsOff()
    {
        WriteConfig(Guid, "[General]\nDisablePostEffects = false\n");
        Start<Plugin>();

        Assert.Equal("ClearView_PerfectRT", Scaler.managedRenderTexture.name);
        Assert.True(Scaler.sourceCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);
        Assert.True(Feature("HazeVolumetrics").isActive);
    }

    [Fact]
    public void Start_TurnsOffNamedFeaturesWhateverTheirCase()
    {
        Load<Plugin>();
        YAPYAP.GameScene.Build();
        var features = ((UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline).m_RendererDataList[0].rendererFeatures;
        foreach (var name in new[] { "BUTO Fog", "beautifyStack", "LowResPass", "LightScattering" })
        {
            var feature = ScriptableObject.CreateInstance<FullScreenPassRendererFeature>();
            feature.name = name;
            features.Add(feature);
        }

        EngineLoop.Frame();

        // Only the features whose names the plug-in targets are off, in list order, while SSAO,
        // Decals and Outline stay active.
        Assert.Equal(new[] { "VHSPro", "HazeVolumetrics", "BUTO Fog", "beautifyStack", "LowResPass", "LightScattering" }, features.Where(f => !f.isActive).Select(f => f.name));
    }

    [Fact]
    public void Start_WithoutUrpAsset_DoesNothing()
    {
        Load<Plugin>();
        YAPYAP.GameScene.Build();
        // The asset is kept here so its features can still be checked after it is removed from
        // GraphicsSettings.
        var urp = GraphicsSettings.currentRenderPipeline;
        GraphicsSettings.currentRenderPipeline = null;

        EngineLoop.Frame();

        Assert.True(((UniversalRenderPipelineAsset)urp).m_RendererDataList[0].rendererFeatures.All(f => f.isActive));
    }
}
