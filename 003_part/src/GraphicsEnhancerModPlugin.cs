/*
 * Keeps graphics choices in BepInEx config entries and applies them to the active URP pipeline
 * asset, its renderer features, RenderSettings.fog and the first global volume's Bloom, MotionBlur
 * and ColorAdjustments. Every handler first stores its level, then calls Prepare, which returns
 * null while the master switch is off and, before the first change to an asset, snapshots the
 * game's values into s_defaults. Handlers read that snapshot only after Prepare has returned an
 * asset, so the call order matters. Start reapplies every saved choice, and switching the master
 * off writes the snapshot back.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The plug-in's main part: config entries, Harmony patching and the handlers that the settings
/// dropdowns call. Each handler saves its choice and applies it to the URP asset, the renderer
/// features, the render settings and the global volume while the master switch is on.
/// </summary>
[BepInPlugin("com.maple.graphicsenhancer", "GraphicsEnhancerMod", "1.0.0")]
public sealed partial class GraphicsEnhancerMod : BaseUnityPlugin
{
    /// <summary>
    /// Last VHS choice applied while the master switch was on: HasValue stays false until one is
    /// applied and is cleared when the master switch goes off, so Enabled means something only
    /// while HasValue is true.
    /// </summary>
    internal static class State
    {
        internal static bool VhsOverrideHasValue;
        internal static bool VhsOverrideEnabled;
    }

    /// <summary>
    /// The int levels are not clamped: ByLevel treats anything at or below 0 as low, 1 as medium
    /// and anything above as high, so a stored 5 acts like 2.
    /// </summary>
    internal static ConfigEntry<bool> ConfigMasterEnabled;
    internal static ConfigEntry<int> ConfigClarityQuality;
    internal static ConfigEntry<int> ConfigVhsBlurQuality;
    internal static ConfigEntry<int> ConfigShadowQuality;
    internal static ConfigEntry<int> ConfigAdditionalShadowQuality;
    internal static ConfigEntry<int> ConfigSsaoQuality;
    internal static ConfigEntry<int> ConfigDecalQuality;
    internal static ConfigEntry<int> ConfigFogQuality;
    internal static ConfigEntry<int> ConfigBloomIntensity;
    internal static ConfigEntry<int> ConfigMotionBlurQuality;
    internal static ConfigEntry<float> ConfigBrightness;

    /// <summary>
    /// Set in Awake; until then Log writes nothing.
    /// </summary>
    private static GraphicsEnhancerMod s_instance;
    // The game's own values, read once before the first change, so switching the master off can put
    // them back.
    private static GameDefaults s_defaults;

    /// <summary>
    /// Bind returns the value already in the config file when there is one, so the defaults given
    /// here only fill a missing entry, and each description's language is picked once, at bind
    /// time.
    /// </summary>
    private void Awake()
    {
        s_instance = this;
        ConfigMasterEnabled = Config.Bind("General", "MasterEnabled", true, GetLocalizedText("画质增强总开关", "Master switch for all graphics enhancements"));
        ConfigClarityQuality = Config.Bind("Quality", "ClarityQuality", 1, GetLocalizedText("画面清晰度 0=低 1=中 2=高", "Image clarity 0=Low 1=Medium 2=High"));
        ConfigVhsBlurQuality = Config.Bind("Quality", "VhsBlurQuality", 0, GetLocalizedText("VHS 模糊效果 0=关闭 1=开启", "VHS blur 0=Off 1=On"));
        ConfigShadowQuality = Config.Bind("Quality", "ShadowQuality", 1, GetLocalizedText("阴影质量 0=低 1=中 2=高", "Shadow quality 0=Low 1=Medium 2=High"));
        ConfigAdditionalShadowQuality = Config.Bind("Quality", "AdditionalShadowQuality", 1, GetLocalizedText("附加光源阴影 0=关闭 1=512 2=1024", "Additional light shadows 0=Off 1=512 2=1024"));
        ConfigSsaoQuality = Config.Bind("Quality", "SsaoQuality", 1, GetLocalizedText("环境光遮蔽 0=关闭 1=性能 2=高质量", "SSAO 0=Off 1=Performance 2=High quality"));
        ConfigDecalQuality = Config.Bind("Quality", "DecalQuality", 1, GetLocalizedText("贴花 0=关闭 1=开启 2=开启", "Decals 0=Off 1=On 2=On"));
        ConfigFogQuality = Config.Bind("Quality", "FogQuality", 1, GetLocalizedText("雾效 0=关闭 1=开启 2=开启", "Fog 0=Off 1=On 2=On"));
        ConfigBloomIntensity = Config.Bind("Quality", "BloomIntensity", 1, GetLocalizedText("泛光 0=关闭 1=正常 2=电影感", "Bloom 0=Off 1=Normal 2=Cinematic"));
        ConfigMotionBlurQuality = Config.Bind("Quality", "MotionBlurQuality", 0, GetLocalizedText("运动模糊 0=禁用 1=启用", "Motion blur 0=Disabled 1=Enabled"));
        ConfigBrightness = Config.Bind("Quality", "Brightness", 1.0f, GetLocalizedText("画面亮度倍数", "Brightness multiplier"));

        // Patches every class in this assembly that carries Harmony patch attributes, under one
        // instance id.
        new Harmony("com.maple.graphicsenhancer").PatchAll(typeof(GraphicsEnhancerMod).Assembly);
        Log(GetLocalizedText("画质增强 MOD 已加载。", "Graphics enhancer MOD loaded."));
    }

    private void Start()
    {
        // The game's scene is up by now, so the saved settings have something to apply to.
        if (ConfigMasterEnabled.Value)
        {
            OnModToggleChanged(true);
        }
    }

    /// <summary>
    /// Messages go through the plug-in's BepInEx log source and are dropped while no instance
    /// exists.
    /// </summary>
    internal static void Log(string message)
    {
        if (s_instance != null)
        {
            s_instance.Logger.LogInfo(message);
        }
    }

    /// <summary>
    /// All three Chinese variants count, so simplified and traditional systems both get the first
    /// text.
    /// </summary>
    internal static bool IsChineseLanguage(SystemLanguage systemLanguage)
    {
        return systemLanguage == SystemLanguage.Chinese
            || systemLanguage == SystemLanguage.ChineseSimplified
            || systemLanguage == SystemLanguage.ChineseTraditional;
    }

    internal static string GetLocalizedText(string zh, string en)
    {
        return IsChineseLanguage(Application.systemLanguage) ? zh : en;
    }

    /// <summary>
    /// The master value is stored first because every handler checks it through Prepare; with the
    /// old false still set, none of the calls below would change anything.
    /// </summary>
    internal static void OnModToggleChanged(bool enabled)
    {
        ConfigMasterEnabled.Value = enabled;
        if (enabled)
        {
            // Each handler gets its own saved level back, so storing it again changes nothing; VHS
            // and brightness pass fromSavedConfig to skip that write.
            ApplyClarityQuality(null, ConfigClarityQuality.Value);
            OnVhsToggleChanged(null, ConfigVhsBlurQuality.Value > 0, true);
            OnShadowQualityChanged(ConfigShadowQuality.Value);
            OnAdditionalShadowQualityChanged(ConfigAdditionalShadowQuality.Value);
            OnSsaoQualityChanged(ConfigSsaoQuality.Value);
            OnDecalQualityChanged(ConfigDecalQuality.Value);
            OnFogQualityChanged(ConfigFogQuality.Value);
            OnBloomIntensityChanged(ConfigBloomIntensity.Value);
            OnMotionBlurQualityChanged(ConfigMotionBlurQuality.Value);
            OnBrightnessChanged(ConfigBrightness.Value, true);
            Log(GetLocalizedText("画质增强已启用。", "Graphics enhancements enabled."));
        }
        else
        {
            // s_defaults is kept after restoring, so turning the master on again reuses the same
            // snapshot, which still matches the restored values.
            if (s_defaults != null)
            {
                s_defaults.Restore();
            }
            State.VhsOverrideHasValue = false;
            Log(GetLocalizedText("画质增强已禁用，已恢复原版设置。", "Graphics enhancements disabled, game settings restored."));
        }
    }

    /// <summary>
    /// Example with a game sharpness of 0.92: Low gives 0.92 and the game's own override flag,
    /// Medium (0.92 + 1) / 2 = 0.96, High 1. The level is stored even when Prepare returns null.
    /// </summary>
    internal static void ApplyClarityQuality(UniversalRenderPipelineAsset target, int level)
    {
        ConfigClarityQuality.Value = level;
        UniversalRenderPipelineAsset urp = Prepare(target);
        if (urp == null)
        {
            return;
        }
        // Low keeps the game's own sharpening; Medium goes halfway to full sharpness and High all the
        // way.
        urp.fsrOverrideSharpness = level > 0 || s_defaults.FsrOverrideSharpness;
        // s_defaults is never null here, since Prepare returned an asset.
        urp.fsrSharpness = ByLevel(level, s_defaults.FsrSharpness, (s_defaults.FsrSharpness + 1f) / 2f, 1f);
    }

    /// <summary>
    /// fromSavedConfig is true when the value came from the config, so the entry is not written
    /// back; with the master off the choice is only stored and State is left untouched.
    /// </summary>
    internal static void OnVhsToggleChanged(UniversalRenderPipelineAsset target, bool enabled, bool fromSavedConfig)
    {
        if (!fromSavedConfig)
        {
            ConfigVhsBlurQuality.Value = enabled ? 1 : 0;
        }
        if (!ConfigMasterEnabled.Value)
        {
            return;
        }
        State.VhsOverrideHasValue = true;
        State.VhsOverrideEnabled = enabled;
        UniversalRenderPipelineAsset urp = Prepare(target);
        if (urp != null)
        {
            // Without the VHS pass the picture is drawn 1:1, so no low-resolution blur is left.
            urp.renderScale = enabled ? s_defaults.RenderScale : 1f;
        }
    }

    /// <summary>
    /// Fixed values per level: 1024 with one cascade, 2048 with two, 4096 with four; the game's own
    /// values come back only through Restore.
    /// </summary>
    internal static void OnShadowQualityChanged(int level)
    {
        ConfigShadowQuality.Value = level;
        UniversalRenderPipelineAsset urp = Prepare(null);
        if (urp == null)
        {
            return;
        }
        urp.mainLightShadowmapResolution = ByLevel(level, 1024, 2048, 4096);
        urp.shadowCascadeCount = ByLevel(level, 1, 2, 4);
    }

    /// <summary>
    /// At level 0 the shadows are switched off and the resolution goes back to the game's; 1 and 2
    /// set 512 and 1024.
    /// </summary>
    internal static void OnAdditionalShadowQualityChanged(int level)
    {
        ConfigAdditionalShadowQuality.Value = level;
        UniversalRenderPipelineAsset urp = Prepare(null);
        if (urp == null)
        {
            return;
        }
        urp.supportsAdditionalLightShadows = level > 0;
        urp.additionalLightsShadowmapResolution = ByLevel(level, s_defaults.AdditionalLightsShadowmapResolution, 512, 1024);
    }

    /// <summary>
    /// With the master off, Features gets null and yields nothing, so only the level is stored; at
    /// level 0 the feature is turned off and Downsample set false as well.
    /// </summary>
    internal static void OnSsaoQualityChanged(int level)
    {
        ConfigSsaoQuality.Value = level;
        foreach (ScriptableRendererFeature feature in Features(Prepare(null)))
        {
            if (feature is ScreenSpaceAmbientOcclusion ssao)
            {
                ssao.SetActive(level > 0);
                // Performance mode works at half resolution; high quality at full.
                ssao.m_Settings.Downsample = level == 1;
            }
        }
    }

    /// <summary>
    /// Features are picked by a case-insensitive "decal" in their name, so levels 1 and 2 act the
    /// same.
    /// </summary>
    internal static void OnDecalQualityChanged(int level)
    {
        ConfigDecalQuality.Value = level;
        SetFeaturesActive(level > 0, "decal");
    }

    internal static void OnFogQualityChanged(int level)
    {
        ConfigFogQuality.Value = level;
        // This check both keeps the master switch in force and takes the snapshot before
        // RenderSettings.fog changes, so Restore gets the game's fog flag.
        if (Prepare(null) == null)
        {
            return;
        }
        RenderSettings.fog = level > 0;
        SetFeaturesActive(level > 0, "fog", "haze", "volumetric");
    }

    /// <summary>
    /// Example: a game intensity of 0.8 gives 0.8 at level 1 and 1.6 at level 2; a game intensity
    /// of 0 uses 1 and 2. Level 0 turns the component off but still overrides the intensity.
    /// </summary>
    internal static void OnBloomIntensityChanged(int level)
    {
        ConfigBloomIntensity.Value = level;
        if (Prepare(null) == null || !TryGetVolumeComponent(out Bloom bloom))
        {
            return;
        }
        // A game bloom of 0, which is also what the snapshot holds when no global Bloom was found,
        // would make both levels 0, so 1 is used instead.
        float normal = s_defaults.BloomIntensity > 0f ? s_defaults.BloomIntensity : 1f;
        bloom.active = level > 0;
        bloom.intensity.Override(level >= 2 ? normal * 2f : normal);
    }

    internal static void OnMotionBlurQualityChanged(int level)
    {
        ConfigMotionBlurQuality.Value = level;
        if (Prepare(null) != null && TryGetVolumeComponent(out MotionBlur motionBlur))
        {
            // Only the component's active flag changes; its intensity stays as the game set it.
            motionBlur.active = level > 0;
        }
    }

    internal static void OnBrightnessChanged(float multiplier, bool fromSavedConfig)
    {
        if (!fromSavedConfig)
        {
            ConfigBrightness.Value = multiplier;
        }
        // Zero or negative multipliers have no logarithm, so they are stored but not applied.
        if (Prepare(null) != null && multiplier > 0f && TryGetVolumeComponent(out ColorAdjustments colorAdjustments))
        {
            // Exposure is in stops, so doubling the brightness adds one stop to the game's own.
            colorAdjustments.postExposure.Override(s_defaults.PostExposure + (float)Math.Log(multiplier, 2.0));
        }
    }

    /// <summary>
    /// Returns the asset to change, or null when the master switch is off or there is no URP
    /// asset; the game's values are read before the first change.
    /// </summary>
    private static UniversalRenderPipelineAsset Prepare(UniversalRenderPipelineAsset target)
    {
        // A given target wins over the current pipeline; any pipeline that is not URP gives null.
        UniversalRenderPipelineAsset urp = target != null ? target : GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (!ConfigMasterEnabled.Value || urp == null)
        {
            return null;
        }
        // A new snapshot is taken only when none exists or the asset changed, so its values are
        // those read before the first change to that asset.
        if (s_defaults == null || s_defaults.Asset != urp)
        {
            s_defaults = new GameDefaults(urp);
        }
        return urp;
    }

    /// <summary>
    /// Example: ByLevel(1, 1024, 2048, 4096) gives 2048; -1 gives 1024 and 3 gives 4096.
    /// </summary>
    private static T ByLevel<T>(int level, T low, T medium, T high)
    {
        return level <= 0 ? low : (level == 1 ? medium : high);
    }

    /// <summary>
    /// Null renderer data and null features are skipped, and a null asset or list yields nothing.
    /// </summary>
    private static IEnumerable<ScriptableRendererFeature> Features(UniversalRenderPipelineAsset urp)
    {
        if (urp == null || urp.m_RendererDataList == null)
        {
            return Enumerable.Empty<ScriptableRendererFeature>();
        }
        return urp.m_RendererDataList.Where(data => data != null).SelectMany(data => data.rendererFeatures).Where(feature => feature != null);
    }

    /// <summary>
    /// The match is a case-insensitive substring of the feature's name, so a feature named
    /// "VolumetricFog" matches both "fog" and "volumetric" but is set only once; Prepare here also
    /// gives nothing while the master is off.
    /// </summary>
    private static void SetFeaturesActive(bool active, params string[] nameParts)
    {
        foreach (ScriptableRendererFeature feature in Features(Prepare(null)))
        {
            if (nameParts.Any(part => feature.name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                feature.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Only global volumes with a profile are searched, and the first one holding T wins; with
    /// FindObjectsSortMode.None the order is not fixed, so with several such volumes the one chosen
    /// may vary.
    /// </summary>
    private static bool TryGetVolumeComponent<T>(out T component) where T : VolumeComponent
    {
        component = null;
        foreach (Volume volume in UnityEngine.Object.FindObjectsByType<Volume>(FindObjectsSortMode.None))
        {
            if (volume.isGlobal && volume.profile != null && volume.profile.TryGet(out component))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The game's values for one pipeline asset, read by Prepare before anything is changed and
    /// written back by Restore.
    /// </summary>
    private sealed class GameDefaults
    {
        internal readonly UniversalRenderPipelineAsset Asset;
        internal readonly float RenderScale;
        internal readonly bool FsrOverrideSharpness;
        internal readonly float FsrSharpness;
        internal readonly int MainLightShadowmapResolution;
        internal readonly int ShadowCascadeCount;
        internal readonly bool SupportsAdditionalLightShadows;
        internal readonly int AdditionalLightsShadowmapResolution;
        internal readonly bool Fog;
        /// <summary>
        /// Keyed by the feature objects themselves, so Restore reaches exactly the features that
        /// existed at snapshot time.
        /// </summary>
        internal readonly Dictionary<ScriptableRendererFeature, bool> FeatureActive;
        /// <summary>
        /// Only the first SSAO feature's setting is kept, false when there is none; Restore writes
        /// it to every SSAO feature.
        /// </summary>
        internal readonly bool SsaoDownsample;
        internal readonly bool BloomActive;
        internal readonly float BloomIntensity;
        internal readonly bool BloomOverride;
        internal readonly bool MotionBlurActive;
        internal readonly float PostExposure;
        internal readonly bool PostExposureOverride;

        internal GameDefaults(UniversalRenderPipelineAsset urp)
        {
            Asset = urp;
            RenderScale = urp.renderScale;
            FsrOverrideSharpness = urp.fsrOverrideSharpness;
            FsrSharpness = urp.fsrSharpness;
            MainLightShadowmapResolution = urp.mainLightShadowmapResolution;
            ShadowCascadeCount = urp.shadowCascadeCount;
            SupportsAdditionalLightShadows = urp.supportsAdditionalLightShadows;
            AdditionalLightsShadowmapResolution = urp.additionalLightsShadowmapResolution;
            Fog = RenderSettings.fog;
            FeatureActive = Features(urp).ToDictionary(feature => feature, feature => feature.isActive);
            SsaoDownsample = Features(urp).OfType<ScreenSpaceAmbientOcclusion>().Select(ssao => ssao.m_Settings.Downsample).FirstOrDefault();
            // Volume components are looked up in the scene at snapshot time; when one is missing,
            // its fields stay at false or 0.
            if (TryGetVolumeComponent(out Bloom bloom))
            {
                BloomActive = bloom.active;
                BloomIntensity = bloom.intensity.value;
                BloomOverride = bloom.intensity.overrideState;
            }
            if (TryGetVolumeComponent(out MotionBlur motionBlur))
            {
                MotionBlurActive = motionBlur.active;
            }
            if (TryGetVolumeComponent(out ColorAdjustments colorAdjustments))
            {
                PostExposure = colorAdjustments.postExposure.value;
                PostExposureOverride = colorAdjustments.postExposure.overrideState;
            }
        }

        /// <summary>
        /// The asset's fields and the features come from the snapshot, but the volume components
        /// are looked up again, so another global volume may be found than the one read.
        /// </summary>
        internal void Restore()
        {
            // A destroyed Unity asset compares equal to null, so nothing is written to it.
            if (Asset == null)
            {
                return;
            }
            Asset.renderScale = RenderScale;
            Asset.fsrOverrideSharpness = FsrOverrideSharpness;
            Asset.fsrSharpness = FsrSharpness;
            Asset.mainLightShadowmapResolution = MainLightShadowmapResolution;
            Asset.shadowCascadeCount = ShadowCascadeCount;
            Asset.supportsAdditionalLightShadows = SupportsAdditionalLightShadows;
            Asset.additionalLightsShadowmapResolution = AdditionalLightsShadowmapResolution;
            RenderSettings.fog = Fog;
            foreach (KeyValuePair<ScriptableRendererFeature, bool> pair in FeatureActive)
            {
                // Features destroyed since the snapshot compare equal to null and are skipped.
                if (pair.Key != null)
                {
                    pair.Key.SetActive(pair.Value);
                }
            }
            foreach (ScreenSpaceAmbientOcclusion ssao in Features(Asset).OfType<ScreenSpaceAmbientOcclusion>())
            {
                ssao.m_Settings.Downsample = SsaoDownsample;
            }
            if (TryGetVolumeComponent(out Bloom bloom))
            {
                bloom.active = BloomActive;
                // Value and override flag are set separately rather than through Override, so a
                // flag that was false in the game goes back to false.
                bloom.intensity.value = BloomIntensity;
                bloom.intensity.overrideState = BloomOverride;
            }
            if (TryGetVolumeComponent(out MotionBlur motionBlur))
            {
                motionBlur.active = MotionBlurActive;
            }
            if (TryGetVolumeComponent(out ColorAdjustments colorAdjustments))
            {
                colorAdjustments.postExposure.value = PostExposure;
                colorAdjustments.postExposure.overrideState = PostExposureOverride;
            }
        }
    }
}
