/*
 * Drives the mic-toggle plug-in through the test host. Each test loads or starts it, then presses
 * M or changes input focus or culture. It then checks the badge found by object name, the voice
 * Recorder's TransmitEnabled flag, the Harmony patch owners and the captured log. The Icon, Label
 * and Recorder lookups run again on every access, so they follow the scene as it changes and fail
 * once the UI is destroyed.
 */
using System.Globalization;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using YAPYAP;
using Xunit;

public class MicToggleTests : PluginHost
{
    private static readonly Color Green = new Color(0.15f, 0.85f, 0.2f, 0.95f);
    private static readonly Color Red = new Color(0.90f, 0.15f, 0.15f, 0.95f);

    /// <summary>
    /// MicEnabled is static and outlives each test instance, so it is forced back to true before
    /// every test; the base constructor has already reset the engine.
    /// </summary>
    public MicToggleTests() => SetStatic(typeof(MicToggleMod), "MicEnabled", true);

    private static Image Icon => GameObject.Find("MicIcon").GetComponent<Image>();
    private static Text Label => GameObject.Find("MicText").GetComponent<Text>();
    private static Recorder Recorder => Object.FindAnyObjectByType<Recorder>();

    [Fact]
    public void Load_PatchesVoiceUpdateAndShowsMicOnBadge()
    {
        Load<MicToggleMod>();

        // Update is a private instance method, so the lookup needs Instance and NonPublic; the
        // owner string is the Harmony id the plug-in patches under.
        Assert.True(IsPatchedBy(typeof(VoiceManager).GetMethod("Update", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), "com.yapyap.mod.mictoggle"));
        Assert.Equal(RenderMode.ScreenSpaceOverlay, GameObject.Find("MicToggleMod_UI").GetComponent<Canvas>().renderMode);
        Assert.Equal((Green, "MIC ON", "Arial"), (Icon.color, Label.text, Label.font.name));
        Assert.Contains("MOD 已加载", Log);
    }

    [Fact]
    public void PressingM_TogglesTheBadge()
    {
        Start<MicToggleMod>();

        Press(KeyCode.M);
        Assert.Equal((Red, "MIC OFF"), (Icon.color, Label.text));

        Press(KeyCode.M);
        Assert.Equal((Green, "MIC ON"), (Icon.color, Label.text));
    }

    [Fact]
    public void MicOff_KeepsTheRecorderSilentAfterEveryVoiceUpdate()
    {
        Start<MicToggleMod>();
        Assert.True(Recorder.TransmitEnabled);

        Press(KeyCode.M);
        // Two more frames let the patched voice update run again, so the assertion shows the
        // recorder stays off across updates.
        Frames(2);
        Assert.False(Recorder.TransmitEnabled);

        Press(KeyCode.M);
        Assert.True(Recorder.TransmitEnabled);
    }

    [Fact]
    public void Unload_UnpatchesAndDestroysItsUi()
    {
        var plugin = Start<MicToggleMod>();
        var sprite = Icon.sprite;
        var texture = sprite.texture;
        Press(KeyCode.M);

        Object.Destroy(plugin);
        Frames(2);

        Assert.True(Recorder.TransmitEnabled);
        Assert.Null(GameObject.Find("MicToggleMod_UI"));
        // Unity's overloaded == reports a destroyed object as null while the C# reference still
        // exists, so the sprite and texture are checked with == rather than Assert.Null.
        Assert.True(sprite == null && texture == null);
    }

    [Fact]
    public void PressingM_IgnoredWhileInputIsLockedOrAFieldIsFocused()
    {
        Start<MicToggleMod>();
        var owner = new object();
        InputManager.Instance.AddToInputFocusStack(owner);
        Press(KeyCode.M);
        Assert.Equal("MIC ON", Label.text);
        Assert.Contains("当前输入被锁定", Log);
        InputManager.Instance.RemoveFromInputFocusStack(owner);

        var field = new GameObject("Chat").AddComponent<TMP_InputField>();
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        // Selecting a TMP field without activating it does not block the key; the activated field
        // below does.
        Press(KeyCode.M);
        Assert.Equal("MIC OFF", Label.text);

        field.ActivateInputField();
        Press(KeyCode.M);
        Assert.Equal("MIC OFF", Label.text);

        var legacy = new GameObject("LegacyChat").AddComponent<InputField>();
        legacy.ActivateInputField();
        Press(KeyCode.M);
        Assert.Equal("MIC OFF", Label.text);
        Assert.Contains("正在输入文本", Log);

        legacy.gameObject.SetActive(false);
        Press(KeyCode.M);
        Assert.Equal("MIC ON", Label.text);
    }

    [Fact]
    public void ChineseSystemLanguage_ShowsChineseLabels()
    {
        // Set after the base constructor's en-US default, so the plug-in sees a Chinese UI culture
        // when it starts.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
        Start<MicToggleMod>();
        Assert.Equal("开麦", Label.text);

        Press(KeyCode.M);
        Assert.Equal("关麦", Label.text);
    }
}
