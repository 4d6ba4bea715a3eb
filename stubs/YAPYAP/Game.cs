// Stand-in for the game's own classes (namespace YAPYAP, and PixelPerfectScaler outside it), written
// from what the plug-ins call. Each does the game's part in the plainest form; methods that the
// plug-ins patch are never inlined.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mirror;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>Renders the scene into a low-resolution texture shown on a raw image, rescaling when the canvas size changes.</summary>
public class PixelPerfectScaler : MonoBehaviour
{
    public Camera sourceCamera;
    public RawImage _rawImage;
    public Canvas _canvas;
    public RectTransform _canvasRectTransform;
    public RenderTexture managedRenderTexture;
    public float _lastCanvasWidth, _lastCanvasHeight;
    public int pixelSize = 4;

    private void Update()
    {
        var rect = _canvasRectTransform.rect;
        if (rect.width != _lastCanvasWidth || rect.height != _lastCanvasHeight) ApplyScaling();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyScaling()
    {
        var rect = _canvasRectTransform.rect;
        _lastCanvasWidth = rect.width;
        _lastCanvasHeight = rect.height;
        ReleaseAndDestroyRenderTexture();
        managedRenderTexture = new RenderTexture(Mathf.RoundToInt(rect.width / pixelSize), Mathf.RoundToInt(rect.height / pixelSize), 24)
        {
            name = "PixelPerfectRT",
            filterMode = FilterMode.Point
        };
        managedRenderTexture.Create();
        sourceCamera.targetTexture = managedRenderTexture;
        _rawImage.texture = managedRenderTexture;
    }

    public void ReleaseAndDestroyRenderTexture()
    {
        if (managedRenderTexture == null) return;
        if (sourceCamera != null) sourceCamera.targetTexture = null;
        managedRenderTexture.Release();
        DestroyImmediate(managedRenderTexture);
        managedRenderTexture = null;
    }
}

namespace YAPYAP
{
    /// <summary>The game's VHS look, a render pass recorded each frame while its feature is active.</summary>
    public class VHSProRenderPass
    {
        public int recordedFrames;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecordRenderGraph() => recordedFrames++;
    }

    public class VHSProFeature : ScriptableRendererFeature
    {
        public VHSProRenderPass pass = new VHSProRenderPass();
        /// <summary>
        /// AddRenderPasses takes no arguments in this stub, unlike URP, where it receives the
        /// renderer and rendering data and queues passes on the renderer.
        /// </summary>
        public override void AddRenderPasses() => pass.RecordRenderGraph();
    }

    /// <summary>Writes its localised text into the text beside it when it starts.</summary>
    public class LocalisedTMP : MonoBehaviour
    {
        public string localisedText;

        private void Start()
        {
            var text = GetComponent<TMP_Text>();
            if (text != null && !string.IsNullOrEmpty(localisedText)) text.text = localisedText;
        }
    }

    /// <summary>A tab's selection marker, shown while its section is open.</summary>
    public class UIFader : MonoBehaviour { }

    public class UISettings : MonoBehaviour
    {
        [System.Serializable]
        public class SettingsSection
        {
            public GameObject SectionObj;
            public Button TabButton;
            public UIFader Indictor;
        }

        internal SettingsSection[] sections;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() => InitSections();

        private void Start() => Initialise();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialise()
        {
            InitSections();
            ChangeSection(sections[0]);
        }

        private void InitSections()
        {
            foreach (var section in sections)
            {
                section.TabButton.onClick.RemoveAllListeners();
                section.TabButton.onClick.AddListener(() => ChangeSection(section));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeSection(SettingsSection targetSection)
        {
            foreach (var section in sections)
            {
                section.SectionObj.SetActive(section == targetSection);
                if (section.Indictor != null) section.Indictor.gameObject.SetActive(section == targetSection);
            }
        }
    }

    public abstract class UISettingElement<T> : MonoBehaviour
    {
        internal TMP_Text valueLabel;
        public UnityEvent<T> OnSettingChanged = new UnityEvent<T>();
        protected T value;

        public void SetValueNoNotify(T newValue) => value = newValue;
        public abstract void DisplayValue(T shown);
    }

    public class UISettingToggle : UISettingElement<bool>
    {
        internal string localisedLabelText;

        public override void DisplayValue(bool shown) => UpdateValueLabel(shown);

        private void Awake() => GetComponent<Button>()?.onClick.AddListener(() => { value = !value; UpdateValueLabel(value); OnSettingChanged.Invoke(value); });

        private void Start() => UpdateValueLabel(value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateValueLabel(bool value)
        {
            if (valueLabel == null) return;
            valueLabel.text = value ? "On" : "Off";
            valueLabel.color = Color.white;
        }
    }

    public class UISettingDropdown : UISettingElement<int>
    {
        internal TMP_Dropdown dropdown;

        private void Awake() => dropdown.onValueChanged.AddListener(chosen => { value = chosen; OnSettingChanged.Invoke(chosen); });

        public void PopulateOptions(List<string> options)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
        }

        public override void DisplayValue(int shown) => dropdown.SetValueWithoutNotify(shown);
    }

    public class VoiceManager : MonoBehaviour
    {
        public Recorder PrimaryRecorder { get; set; }
        public bool voiceEnabled = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (PrimaryRecorder != null) PrimaryRecorder.TransmitEnabled = voiceEnabled;
        }
    }

    /// <summary>Input is locked while anything is on the focus stack; once it empties, the cursor goes back to gameplay.</summary>
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance { get; private set; }
        private readonly List<object> focusStack = new List<object>();

        public bool IsInputLocked => focusStack.Count > 0;

        private void Awake() => Instance = this;

        public void AddToInputFocusStack(object owner) { if (!focusStack.Contains(owner)) focusStack.Add(owner); }
        public void RemoveFromInputFocusStack(object owner)
        {
            if (!focusStack.Remove(owner) || focusStack.Count > 0) return;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    public class Pawn : MonoBehaviour
    {
        public static Pawn LocalInstance { get; set; }
        private void Awake() => LocalInstance = this;
    }

    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }
        private void Awake() => Instance = this;

        /// <summary>Spawns the registered prefab with that asset id at the given place.</summary>
        public void CmdRequestSpawnNetworkPrefab(uint assetId, Vector3 position, Quaternion rotation)
        {
            var prefab = NetworkManager.singleton.spawnPrefabs.FirstOrDefault(p => p != null && p.GetComponent<NetworkIdentity>()?.assetId == assetId);
            if (prefab == null) return;
            Instantiate(prefab, position, rotation).SetActive(true);
        }
    }
}
