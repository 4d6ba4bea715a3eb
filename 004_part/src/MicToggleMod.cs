/*
 * A BepInEx plugin that lets the player mute their own outgoing voice with the M key and shows an
 * on-screen badge with the current state. Awake applies the Harmony patches and builds the
 * overlay. Each frame, Update checks the keyboard, skips the press while input is locked or a text
 * field has focus, flips the static MicEnabled flag and repaints the badge. A Harmony postfix on
 * VoiceManager.Update reads the same flag and, while muted, turns off the primary recorder's
 * transmission. OnDestroy removes the patches and destroys every object the plugin created.
 */
using System;
using BepInEx;
using HarmonyLib;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using YAPYAP;

[BepInPlugin("com.yapyap.mod.mictoggle", "YapYap Mic Toggle", "1.0.1")]
public sealed class MicToggleMod : BaseUnityPlugin
{
    private static MicToggleMod _instance;
    private Harmony _harmony;

    // UI 元素
    private GameObject _uiRoot;
    private Image _micIcon;
    private Text _micText;

    private Texture2D _iconTexture;
    private Sprite _iconSprite;

    // 日志前缀，方便筛选
    private const string LogPrefix = "[小溪][MicToggle] ";

    /// <summary>
    /// Static so the nested patch class, which has no plugin instance, can read it. It starts true,
    /// so voice is left alone until the first press.
    /// </summary>
    internal static bool MicEnabled = true;

    [HarmonyPatch(typeof(VoiceManager), "Update")]
    private static class VoiceManager_Update_Patch
    {
        /// <summary>
        /// As a postfix it runs after the game's own VoiceManager.Update, so the false written here
        /// wins for that frame. When unmuted it writes nothing, so TransmitEnabled is never forced
        /// back to true and that is left to the game.
        /// </summary>
        private static void Postfix(VoiceManager __instance)
        {
            if (MicEnabled)
                return;

            if (__instance == null)
                return;

            var recorder = __instance.PrimaryRecorder;
            if (recorder == null)
                return;

            // 关闭语音发送
            recorder.TransmitEnabled = false;
        }
    }

    private void Awake()
    {
        Logger.LogInfo(LogPrefix + "MOD 加载中...");
        _instance = this;

        _harmony = new Harmony("com.yapyap.mod.mictoggle");
        // PatchAll scans this whole assembly for [HarmonyPatch] classes, which is how the nested
        // VoiceManager_Update_Patch gets applied.
        _harmony.PatchAll(typeof(MicToggleMod).Assembly);

        EnsureUi();
        RefreshUi();

        Logger.LogInfo(LogPrefix + "MOD 已加载。按 M 键切换开麦/关麦。");
    }

    private void OnDestroy()
    {
        Logger.LogInfo(LogPrefix + "MOD 卸载中...");

        if (_harmony != null)
        {
            // UnpatchSelf removes only the patches registered under this Harmony id, leaving other
            // mods' patches on VoiceManager in place.
            _harmony.UnpatchSelf();
            _harmony = null;
        }

        if (_uiRoot != null)
        {
            Destroy(_uiRoot);
            _uiRoot = null;
        }

        // The sprite and texture are created at runtime rather than loaded as assets, so they must
        // be destroyed explicitly.
        if (_iconSprite != null)
        {
            Destroy(_iconSprite);
            _iconSprite = null;
        }

        if (_iconTexture != null)
        {
            Destroy(_iconTexture);
            _iconTexture = null;
        }

        if (_instance == this)
            _instance = null;
    }

    private void Update()
    {
        if (!WasTogglePressed())
            return;

        // 输入被锁定时直接忽略
        if (InputManager.Instance != null && InputManager.Instance.IsInputLocked)
        {
            Logger.LogInfo(LogPrefix + "当前输入被锁定，忽略 M 键切换。");
            return;
        }

        // 正在文本框输入时不响应
        if (IsTypingIntoUi())
        {
            Logger.LogInfo(LogPrefix + "正在输入文本，忽略 M 键切换。");
            return;
        }

        var old = MicEnabled;
        MicEnabled = !MicEnabled;

        RefreshUi();

        if (old != MicEnabled)
        {
            Logger.LogInfo(LogPrefix +
                (MicEnabled
                    ? "已开麦（别人能听到）"
                    : "已关麦（别人听不到）"));
        }
    }

    private bool WasTogglePressed()
    {
        var kb = Keyboard.current;
        if (kb == null)
            return false;

        // wasPressedThisFrame is true only on the frame the key goes down, so holding M toggles
        // once.
        return kb.mKey.wasPressedThisFrame;
    }

    private bool IsTypingIntoUi()
    {
        var es = EventSystem.current;
        if (es == null)
            return false;

        var go = es.currentSelectedGameObject;
        if (go == null)
            return false;

        // 输入框获得焦点时忽略按键
        if (go.TryGetComponent(out TMP_InputField tmpField) && tmpField.isFocused)
            return true;

        if (go.TryGetComponent(out InputField field) && field.isFocused)
            return true;

        return false;
    }

    private void EnsureUi()
    {
        if (_uiRoot != null)
            return;

        _uiRoot = new GameObject("MicToggleMod_UI");
        // Keeps the overlay alive across scene loads. It is destroyed only in OnDestroy.
        UnityEngine.Object.DontDestroyOnLoad(_uiRoot);

        var canvas = _uiRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 5000;

        var scaler = _uiRoot.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Sizes scale from a 1920x1080 reference. For example, on a 3840x2160 screen the 52x36
        // badge is drawn at 104x72 pixels.
        scaler.referenceResolution = new Vector2(1920f, 1080f);

        _uiRoot.AddComponent<GraphicRaycaster>();

        var iconGo = new GameObject("MicIcon");
        iconGo.transform.SetParent(_uiRoot.transform, false);

        _micIcon = iconGo.AddComponent<Image>();
        _micIcon.sprite = GetOrCreateIconSprite();
        _micIcon.raycastTarget = false;
        _micIcon.type = Image.Type.Simple;

        var iconRt = iconGo.GetComponent<RectTransform>();
        // Anchor and pivot sit at the bottom-right corner, so anchoredPosition (-32, 32) places
        // the badge 32 reference units in from the right and bottom edges.
        iconRt.anchorMin = new Vector2(1f, 0f);
        iconRt.anchorMax = new Vector2(1f, 0f);
        iconRt.pivot = new Vector2(1f, 0f);
        iconRt.anchoredPosition = new Vector2(-32f, 32f);
        iconRt.sizeDelta = new Vector2(52f, 36f);

        var textGo = new GameObject("MicText");
        textGo.transform.SetParent(iconGo.transform, false);

        _micText = textGo.AddComponent<Text>();
        _micText.raycastTarget = false;
        _micText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        _micText.fontSize = 18;
        _micText.alignment = TextAnchor.MiddleCenter;
        _micText.text = "MIC";
        _micText.color = Color.white;

        var textRt = textGo.GetComponent<RectTransform>();
        // Stretches the text over the whole icon rect with zero offsets, so MiddleCenter centres
        // the label on the badge.
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        textRt.offsetMin = Vector2.zero;
        textRt.offsetMax = Vector2.zero;
    }

    private Sprite GetOrCreateIconSprite()
    {
        if (_iconSprite != null)
            return _iconSprite;

        // A 1x1 white texture is tinted through Image.color, so one cached sprite serves both the
        // green and the red state.
        if (_iconTexture == null)
        {
            _iconTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _iconTexture.SetPixel(0, 0, Color.white);
            // Uploads the texture without mipmaps and makes it unreadable, which drops the
            // CPU-side copy.
            _iconTexture.Apply(false, true);
        }

        _iconSprite = Sprite.Create(
            _iconTexture,
            new Rect(0f, 0f, 1f, 1f),
            new Vector2(0.5f, 0.5f),
            100f
        );

        return _iconSprite;
    }

    private static bool IsChineseLanguage(SystemLanguage systemLanguage)
    {
        // Chinese / ChineseSimplified / ChineseTraditional 都视为中文。
        return systemLanguage == SystemLanguage.Chinese
            || systemLanguage == SystemLanguage.ChineseSimplified
            || systemLanguage == SystemLanguage.ChineseTraditional;
    }

    private static string GetMicLabel(bool micEnabled)
    {
        // The label follows the operating system language, not any in-game setting, and it is
        // re-read on every refresh.
        bool isChinese = IsChineseLanguage(Application.systemLanguage);

        if (micEnabled)
        {
            return isChinese ? "开麦" : "MIC ON";
        }

        return isChinese ? "关麦" : "MIC OFF";
    }

    private void RefreshUi()
    {
        // EnsureUi is called first so RefreshUi is safe to call before the overlay exists. It
        // builds the overlay only once.
        EnsureUi();

        if (_micIcon == null)
            return;

        _micIcon.color = MicEnabled
            ? new Color(0.15f, 0.85f, 0.2f, 0.95f)
            : new Color(0.90f, 0.15f, 0.15f, 0.95f);

        if (_micText != null)
            _micText.text = GetMicLabel(MicEnabled);
    }
}
