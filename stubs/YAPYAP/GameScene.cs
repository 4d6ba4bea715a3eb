// Stand-in for the game's scene: builds one of each part that the plug-ins reach (cameras with the
// pixel-perfect scaler, the URP asset and its renderer features, the global volume, the settings
// screen, Mirror's network manager and prefabs, the local pawn, voice and input managers).
// Shared by the example host and the tests.
using Mirror;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace YAPYAP
{
    public static class GameScene
    {
        public static readonly string[] PrefabNames = { "EnemyGhost", "MonsterSlime", "ValuableVase", "TreasureChest", "LootBag", "Lamp", "Battery", "Flashlight" };

        public static void Build()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            RenderSettings.fog = true;
            // Mirror's NetworkClient.active is read-only and follows the connection state, but
            // this stub lets the scene switch it on without connecting.
            NetworkClient.active = true;
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = "MainFont SDF";
            new GameObject("EventSystem").AddComponent<EventSystem>();

            BuildRendering();
            BuildScaler();
            BuildSettings(font);

            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            for (int i = 0; i < PrefabNames.Length; i++)
            {
                var prefab = new GameObject(PrefabNames[i]);
                prefab.transform.SetParent(prefabs.transform, false);
                prefab.AddComponent<NetworkIdentity>().assetId = (uint)(i + 1);
                network.spawnPrefabs.Add(prefab);
            }
            var decoration = new GameObject("Decoration");
            decoration.transform.SetParent(prefabs.transform, false);
            network.spawnPrefabs.Add(decoration);

            new GameObject("GameManager").AddComponent<GameManager>();
            new GameObject("LocalPawn").AddComponent<Pawn>().transform.position = new Vector3(10f, 0f, 5f);
            new GameObject("InputManager").AddComponent<InputManager>();
            var voice = new GameObject("VoiceManager");
            voice.AddComponent<VoiceManager>().PrimaryRecorder = voice.AddComponent<Recorder>();
        }

        private static void BuildRendering()
        {
            var urp = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            urp.renderScale = 0.75f;
            urp.mainLightShadowmapResolution = 1024;
            urp.additionalLightsShadowmapResolution = 256;
            var data = ScriptableObject.CreateInstance<UniversalRendererData>();
            data.rendererFeatures.Add(Feature<VHSProFeature>("VHSPro"));
            data.rendererFeatures.Add(Feature<FullScreenPassRendererFeature>("HazeVolumetrics"));
            data.rendererFeatures.Add(Feature<ScreenSpaceAmbientOcclusion>("ScreenSpaceAmbientOcclusion"));
            data.rendererFeatures.Add(Feature<DecalRendererFeature>("Decals"));
            data.rendererFeatures.Add(Feature<FullScreenPassRendererFeature>("Outline"));
            urp.m_RendererDataList = new ScriptableRendererData[] { data };
            // Unity's GraphicsSettings.currentRenderPipeline is read-only and comes from the
            // default or quality-level pipeline asset, but this stub lets the scene assign it.
            GraphicsSettings.currentRenderPipeline = urp;

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<Bloom>().intensity.Override(1f);
            profile.Add<MotionBlur>().intensity.Override(0.5f);
            profile.Add<ColorAdjustments>();
            new GameObject("Global Volume").AddComponent<Volume>().profile = profile;
        }

        private static T Feature<T>(string name) where T : ScriptableRendererFeature, new()
        {
            var feature = ScriptableObject.CreateInstance<T>();
            feature.name = name;
            return feature;
        }

        private static void BuildScaler()
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
            var canvasObj = new GameObject("PixelPerfectCanvas");
            canvasObj.SetActive(false);
            var canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = new GameObject("UI Camera").AddComponent<Camera>();
            var scaler = canvasObj.AddComponent<PixelPerfectScaler>();
            scaler.sourceCamera = camera.AddComponent<Camera>();
            scaler._canvas = canvas;
            scaler._canvasRectTransform = canvasObj.GetComponent<RectTransform>();
            scaler._rawImage = Ui("RawImage", canvasObj.transform).AddComponent<RawImage>();
            canvasObj.SetActive(true);
        }

        /// <summary>The settings screen: a tab and a section per page, a toggle and a dropdown the mods can copy.</summary>
        private static void BuildSettings(TMP_FontAsset font)
        {
            var canvas = new GameObject("SettingsCanvas").AddComponent<Canvas>();
            var root = Ui("UISettings", canvas.transform);
            root.SetActive(false);
            var tabs = Ui("Tabs", root.transform);
            tabs.AddComponent<HorizontalLayoutGroup>();
            var pages = new[] { "Gameplay", "Video" };
            var sections = new UISettings.SettingsSection[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                var tab = Ui(pages[i] + "Tab", tabs.transform);
                tab.AddComponent<Image>();
                var indicator = Ui("Indicator", tab.transform).AddComponent<UIFader>();
                indicator.gameObject.AddComponent<Image>();
                var sectionObj = Ui(pages[i] + "Section", root.transform);
                var content = Ui("Content", Ui("Viewport", Ui("Scroll View", sectionObj.transform).transform).transform);
                content.transform.parent.parent.gameObject.AddComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
                content.AddComponent<VerticalLayoutGroup>();
                sections[i] = new UISettings.SettingsSection { SectionObj = sectionObj, TabButton = tab.AddComponent<Button>(), Indictor = indicator };
                Label(tab.transform, "Label", pages[i], font);
            }

            Toggle("UISettingToggle", sections[0], "Camera Shake", font);
            Toggle("VHSToggle", sections[1], "VHS Effect", font);

            var dropdownObj = Ui("UISettingDropdown", sections[1].SectionObj.transform.Find("Scroll View/Viewport/Content"));
            Label(dropdownObj.transform, "Label", "Quality", font);
            var dropdown = Ui("Dropdown", dropdownObj.transform).AddComponent<TMP_Dropdown>();
            dropdown.captionText = Label(dropdown.transform, "Caption", "", font);
            var template = Ui("Template", dropdown.transform);
            template.SetActive(false);
            dropdown.template = template.GetComponent<RectTransform>();
            dropdown.itemText = Label(template.transform, "Item Label", "", font);
            var dropdownElement = dropdownObj.AddComponent<UISettingDropdown>();
            dropdownElement.dropdown = dropdown;
            dropdownElement.PopulateOptions(new System.Collections.Generic.List<string> { "Low", "Medium", "High" });

            var settings = root.AddComponent<UISettings>();
            settings.sections = sections;
            root.SetActive(true);
        }

        /// <summary>A switched-on toggle that shows its value and flips when clicked.</summary>
        private static void Toggle(string name, UISettings.SettingsSection section, string label, TMP_FontAsset font)
        {
            var toggle = Ui(name, section.SectionObj.transform.Find("Scroll View/Viewport/Content"));
            Label(toggle.transform, "Label", label, font);
            toggle.AddComponent<Button>();
            var toggleElement = toggle.AddComponent<UISettingToggle>();
            toggleElement.valueLabel = Label(toggle.transform, "Value", "", font);
            toggleElement.localisedLabelText = label;
            toggleElement.SetValueNoNotify(true);
        }

        private static GameObject Ui(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            return go;
        }

        private static TMP_Text Label(Transform parent, string name, string localised, TMP_FontAsset font)
        {
            var go = Ui(name, parent);
            var text = go.AddComponent<TextMeshProUGUI>();
            text.font = font;
            go.AddComponent<LocalisedTMP>().localisedText = localised;
            return text;
        }
    }
}
