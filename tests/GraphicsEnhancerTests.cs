/*
 * Tests a mod that patches the game's VHS render pass, its settings toggles and its settings
 * screen. The mod adds a Graphics tab of eleven dropdowns, and their choices change the URP asset,
 * renderer features, fog and volume effects. Helpers find the mod's section under the single
 * UISettings object and its controls by the GraphicsEnhancerMod_ prefix, and Choose sets a
 * dropdown's value and then runs one frame. A static VHS override flag in the mod's private State
 * type outlives each test, so the constructor clears it before every test. Saved choices carry
 * across EngineLoop.Reset through the config file.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;
using Xunit;
using Object = UnityEngine.Object;

public class GraphicsEnhancerTests : PluginHost
{
    private const string Guid = "com.maple.graphicsenhancer";
    private static readonly Type StateType = typeof(GraphicsEnhancerMod).GetNestedType("State", BindingFlags.NonPublic);

    public GraphicsEnhancerTests() => SetStatic(StateType, "VhsOverrideHasValue", false);

    private static UniversalRenderPipelineAsset Urp => (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
    private static ScriptableRendererFeature Feature(string name) => Urp.m_RendererDataList[0].rendererFeatures.Single(f => f.name == name);
    private static VHSProRenderPass VhsPass => ((VHSProFeature)Feature("VHSPro")).pass;
    /// <summary>
    /// TryGet leaves the result null when the profile has no such effect, so callers get null
    /// rather than an exception.
    /// </summary>
    private static T Effect<T>() where T : VolumeComponent { Object.FindAnyObjectByType<Volume>().profile.TryGet(out T c); return c; }

    /// <summary>
    /// Single throws unless exactly one UISettings exists, and a null from Find makes .gameObject
    /// throw, so a missing or duplicated section fails here.
    /// </summary>
    private static GameObject ModSection => Object.FindObjectsByType<UISettings>(FindObjectsSortMode.None).Single()
        .transform.Find("GraphicsEnhancerMod_SectionContainer").gameObject;

    private static Transform Control(string name) => ModSection.transform.Find("Scroll View/Viewport/Content/GraphicsEnhancerMod_" + name);
    private static string Caption(string name) => Control(name).GetComponentInChildren<TMP_Dropdown>().captionText.text;

    private static void Choose(string name, int index)
    {
        Control(name).GetComponentInChildren<TMP_Dropdown>().value = index;
        EngineLoop.Frame();
    }

    private static void OpenModTab() => Click("GraphicsEnhancerMod_TabButton");

    [Fact]
    public void Load_PatchesTheGamesClasses()
    {
        Load<GraphicsEnhancerMod>();

        var all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        Assert.True(IsPatchedBy(typeof(VHSProRenderPass).GetMethod("RecordRenderGraph"), Guid));
        Assert.True(IsPatchedBy(typeof(UISettingToggle).GetMethod("UpdateValueLabel"), Guid));
        Assert.All(new[] { "Awake", "Initialise", "ChangeSection" }, m => Assert.True(IsPatchedBy(typeof(UISettings).GetMethod(m, all), Guid)));
        Assert.Contains("Graphics enhancer MOD loaded.", Log);
    }

    [Fact]
    public void SettingsScreen_GetsAGraphicsTabWithElevenDropdownsThatRebuildOnOpen()
    {
        Start<GraphicsEnhancerMod>();
        Assert.Equal("Graphics", GameObject.Find("GraphicsEnhancerMod_TabButton").GetComponentInChildren<TMP_Text>().text);
        Assert.False(ModSection.activeSelf);

        OpenModTab();

        Assert.True(ModSection.activeSelf);
        // GameObject.Find returns only active objects, so null means that opening the mod tab hid
        // the Video section.
        Assert.Null(GameObject.Find("VideoSection"));
        Assert.Equal(11, ModSection.GetComponentsInChildren<UISettingDropdown>().Length);
        Assert.Equal(("Shadow Quality", "Medium"), (Control("ShadowQuality").Find("Label").GetComponent<TMP_Text>().text, Caption("ShadowQuality")));

        // The control is destroyed and the tab reopened to show that opening rebuilds the
        // dropdowns without adding a second container.
        Object.DestroyImmediate(Control("FogQuality").gameObject);
        Click("VideoTab");
        OpenModTab();
        Assert.NotNull(Control("FogQuality"));
        Assert.Single(Object.FindObjectsByType<UISettings>(FindObjectsSortMode.None).Single().transform.Cast<Transform>(), t => t.name == "GraphicsEnhancerMod_SectionContainer");
    }

    [Fact]
    public void SettingsScreen_InChinese_NamesTheTab画质增强()
    {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-CN");
        Start<GraphicsEnhancerMod>();

        Assert.Equal("画质增强", GameObject.Find("GraphicsEnhancerMod_TabButton").GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void Dropdowns_ApplyTheirSettingAndShowTheSavedValueOnNextStart()
    {
        Start<GraphicsEnhancerMod>();
        OpenModTab();

        // Each index maps to a caption that is checked after the restart: ClarityQuality 2 is High
        // and sets FSR sharpness to 1, and VHSToggle 1 is On (Retro Blur) and sets render scale to
        // 0.75.
        Choose("ClarityQuality", 2);
        Assert.Equal((true, 1f), (Urp.fsrOverrideSharpness, Urp.fsrSharpness));
        Choose("VHSToggle", 1);
        Assert.Equal(0.75f, Urp.renderScale);
        // ShadowQuality 2 (High) gives a 4096 shadow map with 4 cascades.
        Choose("ShadowQuality", 2);
        Assert.Equal((4096, 4), (Urp.mainLightShadowmapResolution, Urp.shadowCascadeCount));
        Choose("AdditionalShadowQuality", 0);
        Assert.False(Urp.supportsAdditionalLightShadows);
        Choose("SSAOQuality", 2);
        Assert.Equal((true, false), (Feature("ScreenSpaceAmbientOcclusion").isActive, ((ScreenSpaceAmbientOcclusion)Feature("ScreenSpaceAmbientOcclusion")).m_Settings.Downsample));
        Choose("DecalQuality", 0);
        Assert.False(Feature("Decals").isActive);
        Choose("FogQuality", 0);
        Assert.Equal((false, false), (RenderSettings.fog, Feature("HazeVolumetrics").isActive));
        Choose("BloomIntensity", 2);
        Assert.Equal((true, 2f), (Effect<Bloom>().active, Effect<Bloom>().intensity.value));
        Choose("MotionBlur", 1);
        Assert.True(Effect<MotionBlur>().active);
        // Brightness 4 is Night Vision (2.0x), so post exposure is log2(2.0) = 1.
        Choose("Brightness", 4);
        Assert.Equal(1f, Effect<ColorAdjustments>().postExposure.value, 3);

        // After the reset, the restart reads the saved config, so the captions and the reapplied
        // values show what was chosen above.
        EngineLoop.Reset();
        Start<GraphicsEnhancerMod>();
        OpenModTab();
        Assert.Equal(new[] { "Enabled", "High", "On (Retro Blur)", "High", "Low", "High", "Low", "Low", "High", "Enabled", "Night Vision (2.0x)" },
            new[] { "MasterToggle", "ClarityQuality", "VHSToggle", "ShadowQuality", "AdditionalShadowQuality", "SSAOQuality", "DecalQuality", "FogQuality", "BloomIntensity", "MotionBlur", "Brightness" }.Select(Caption));
        Assert.Equal((4096, 2f), (Urp.mainLightShadowmapResolution, Effect<Bloom>().intensity.value));
    }

    [Fact]
    public void MasterOff_RestoresTheGameAndLaterChangesWaitForMasterOn()
    {
        Start<GraphicsEnhancerMod>();
        OpenModTab();
        Choose("ShadowQuality", 2);

        // Master off puts back the scene's own values: a 1024 shadow map with 1 cascade, render
        // scale 0.75, fog on, bloom 1 and motion blur active, and the VHS pass records again each
        // frame.
        Choose("MasterToggle", 0);
        Assert.Equal((1024, 1, 0.75f, true), (Urp.mainLightShadowmapResolution, Urp.shadowCascadeCount, Urp.renderScale, RenderSettings.fog));
        Assert.Equal((1f, true), (Effect<Bloom>().intensity.value, Effect<MotionBlur>().active));
        int recorded = VhsPass.recordedFrames;
        EngineLoop.Frame();
        Assert.Equal(recorded + 1, VhsPass.recordedFrames);

        // While master is off, a change is saved to the config but not applied, and turning master
        // on applies both saved choices.
        Choose("BloomIntensity", 2);
        Assert.Equal(1f, Effect<Bloom>().intensity.value);
        Assert.Contains("BloomIntensity = 2", ReadConfig(Guid));

        Choose("MasterToggle", 1);
        Assert.Equal((2f, 4096), (Effect<Bloom>().intensity.value, Urp.mainLightShadowmapResolution));
    }

    [Fact]
    public void VhsPass_SkippedWhenOverriddenOff_KeptWithoutOverride()
    {
        Start<GraphicsEnhancerMod>();
        int recorded = VhsPass.recordedFrames;
        // With default settings the VHS override is off, so the pass records nothing over three
        // frames and render scale is 1.
        Frames(3);
        Assert.Equal(recorded, VhsPass.recordedFrames);
        Assert.Equal(1f, Urp.renderScale);

        EngineLoop.Reset();
        // Cleared again so the override set by the first start does not carry into the second
        // start.
        SetStatic(StateType, "VhsOverrideHasValue", false);
        WriteConfig(Guid, "[General]\nMasterEnabled = false\n");
        Start<GraphicsEnhancerMod>();
        recorded = VhsPass.recordedFrames;
        Frames(3);
        Assert.Equal(recorded + 3, VhsPass.recordedFrames);
    }

    [Fact]
    public void BrightnessDropdown_ShowsTheNearestPreset()
    {
        WriteConfig(Guid, "[Quality]\nBrightness = 1.4\n");
        Start<GraphicsEnhancerMod>();
        OpenModTab();

        Assert.Equal("Bright (1.3x)", Caption("Brightness"));
        // 1.4 is nearest the 1.3x preset, yet the exposure uses the saved value itself: log2(1.4)
        // ≈ 0.485.
        Assert.Equal(Math.Log(1.4, 2), Effect<ColorAdjustments>().postExposure.value, 3);
    }

    [Fact]
    public void ToggleLabels_VhsToggleShowsEnabledOrDisabled_OthersKeepTheGameText()
    {
        Start<GraphicsEnhancerMod>();
        TMP_Text Value(string toggle) => GameObject.Find(toggle).transform.Find("Value").GetComponent<TMP_Text>();
        // The game's own toggle keeps its On text and white colour, and only the VHS toggle gets
        // the mod's labels.
        Assert.Equal(("On", Color.white), (Value("UISettingToggle").text, Value("UISettingToggle").color));

        Click("VideoTab");
        Assert.Equal(("Enabled", new Color(0.2f, 1f, 0.2f, 1f)), (Value("VHSToggle").text, Value("VHSToggle").color));
        Click("VHSToggle");
        Assert.Equal(("Disabled", new Color(0.7f, 0.7f, 0.7f, 1f)), (Value("VHSToggle").text, Value("VHSToggle").color));
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-CN");
        // This second click turns VHS back on, so the Chinese text is the enabled label.
        Click("VHSToggle");
        Assert.Equal("启用", Value("VHSToggle").text);
    }

    [Fact]
    public void Tooltip_ShowsNearTheMouseOnHoverAndHidesOnLeave()
    {
        Start<GraphicsEnhancerMod>();
        OpenModTab();
        var control = Control("ShadowQuality").gameObject;
        Input.mousePosition = new Vector3(300f, 200f, 0f);

        // The mouse moves after the enter event, so the position checked below shows that the
        // tooltip follows the mouse during the frame.
        control.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData(EventSystem.current));
        Input.mousePosition = new Vector3(310f, 220f, 0f);
        EngineLoop.Frame();

        var tooltip = GameObject.Find("ModTooltip");
        Assert.StartsWith("Controls shadow resolution", tooltip.GetComponentInChildren<TMP_Text>().text);
        // The tooltip is offset by 25 on each axis from the mouse: 310 + 25 = 335 and 220 + 25 =
        // 245.
        Assert.Equal(new Vector3(335f, 245f, 0f), tooltip.transform.position);

        control.GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData(EventSystem.current));
        // Find returns null for destroyed or inactive objects, so leaving either removes or hides
        // the tooltip.
        Assert.Null(GameObject.Find("ModTooltip"));
    }
}
