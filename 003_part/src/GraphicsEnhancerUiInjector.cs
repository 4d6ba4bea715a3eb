/*
 * Adds an extra tab to the game's settings screen and fills it with dropdowns that read and change
 * graphics options kept on GraphicsEnhancerMod. TryInjectModSection uses reflection on the
 * settings object to clone the last existing section and its tab button. It strips the clone down
 * to a new scrolling container, appends a section entry to the private sections array and builds
 * the content. OnSectionChanged acts only on the injected container: it reactivates it and
 * rebuilds its controls, so each visit reads the current configuration again. Controls are cloned
 * from setting widgets found in the scene, relabelled, wired to callbacks and given a
 * pointer-driven tooltip. The container is recognised by its fixed GameObject name, which also
 * keeps injection from repeating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using YAPYAP;

internal static class GraphicsEnhancerUiInjector
{
    /// <summary>
    /// Returns the first non-empty text on the button's children, inactive ones included, trying
    /// TextMeshPro first and legacy Text second. It returns null for a null button or when neither
    /// kind has text. Only the first component of each kind is checked, so if the first TMP text is
    /// empty the method moves on to legacy Text even when a later TMP text has content.
    /// </summary>
    private static string GetButtonLabelText(Button button)
    {
        if (button == null)
        {
            return null;
        }
        TMP_Text tmpText = button.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault<TMP_Text>();
        if (tmpText != null && !string.IsNullOrEmpty(tmpText.text))
        {
            return tmpText.text;
        }
        Text text = button.GetComponentsInChildren<Text>(true).FirstOrDefault<Text>();
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            return text.text;
        }
        return null;
    }

    /// <summary>
    /// Returns early on a null argument, on a section type without a public SectionObj field, or
    /// when that field does not hold the injected container. Every other section is left untouched.
    /// </summary>
    internal static void OnSectionChanged(UISettings uiSettings, object targetSection)
    {
        if (uiSettings == null || targetSection == null)
        {
            return;
        }
        FieldInfo sectionObjField = targetSection.GetType().GetField("SectionObj", BindingFlags.Instance | BindingFlags.Public);
        if (sectionObjField == null)
        {
            return;
        }
        GameObject sectionObj = sectionObjField.GetValue(targetSection) as GameObject;
        if (sectionObj == null)
        {
            return;
        }
        if (sectionObj.name != "GraphicsEnhancerMod_SectionContainer")
        {
            return;
        }
        // The container is set inactive right after injection, so this is what turns it back on,
        // together with its scroll view, before the content is rebuilt.
        if (!sectionObj.activeSelf)
        {
            sectionObj.SetActive(true);
        }
        // The scroll view is enabled only when its ScrollRect has a content target. The search
        // includes inactive children because the container's children may still be off at this
        // point.
        ScrollRect scrollRect = sectionObj.GetComponentInChildren<ScrollRect>(true);
        if (scrollRect != null && scrollRect.content != null)
        {
            scrollRect.gameObject.SetActive(true);
        }
        // Rebuilding on every selection destroys and recreates all controls, so each dropdown
        // starts from the configuration values current at that moment.
        SetupModSectionContent(sectionObj);
    }

    /// <summary>
    /// Returns without changes when the settings object, its private sections field or the array is
    /// missing or empty. The element type for the new entry is taken from the last entry, and the
    /// entry is stored in a new array of that same element type.
    /// </summary>
    internal static void TryInjectModSection(UISettings uiSettings)
    {
        if (uiSettings == null)
        {
            return;
        }
        Type settingsType = typeof(UISettings);
        FieldInfo sectionsField = settingsType.GetField("sections", BindingFlags.Instance | BindingFlags.NonPublic);
        if (sectionsField == null)
        {
            return;
        }
        Array sections = sectionsField.GetValue(uiSettings) as Array;
        if (sections == null || sections.Length == 0)
        {
            return;
        }
        int sectionCount = sections.Length;
        // Scans every entry for a SectionObj already named as the injected container. Finding one
        // logs and returns, so calling this again after a successful injection adds no second tab.
        for (int i = 0; i < sectionCount; i++)
        {
            object existingSection = sections.GetValue(i);
            if (existingSection != null)
            {
                FieldInfo existingSectionObjField = existingSection.GetType().GetField("SectionObj", BindingFlags.Instance | BindingFlags.Public);
                if (existingSectionObjField != null)
                {
                    GameObject existingSectionObj = existingSectionObjField.GetValue(existingSection) as GameObject;
                    if (existingSectionObj != null && existingSectionObj.name == "GraphicsEnhancerMod_SectionContainer")
                    {
                        GraphicsEnhancerMod.Log(GraphicsEnhancerMod.GetLocalizedText("已检测到画质增强 MOD 容器，跳过注入。", "Graphics enhancer MOD container already present, skipping injection."));
                        return;
                    }
                }
            }
        }
        // The last section is the template: its GameObject and tab button are cloned, and its
        // indicator is kept for use when the cloned button has none. Both the object and the
        // button must be non-null or nothing is created.
        object lastSection = sections.GetValue(sectionCount - 1);
        if (lastSection == null)
        {
            return;
        }
        Type sectionType = lastSection.GetType();
        FieldInfo sectionObjField = sectionType.GetField("SectionObj", BindingFlags.Instance | BindingFlags.Public);
        FieldInfo tabButtonField = sectionType.GetField("TabButton", BindingFlags.Instance | BindingFlags.Public);
        FieldInfo indicatorField = sectionType.GetField("Indictor", BindingFlags.Instance | BindingFlags.Public);
        GameObject lastSectionObj = sectionObjField.GetValue(lastSection) as GameObject;
        Button lastTabButton = tabButtonField.GetValue(lastSection) as Button;
        UIFader lastIndicator = indicatorField.GetValue(lastSection) as UIFader;
        if (lastSectionObj == null || lastTabButton == null)
        {
            return;
        }
        // The clone is parented next to the original, so it takes the same place in the settings
        // layout.
        GameObject sectionContainer = UnityEngine.Object.Instantiate<GameObject>(lastSectionObj, lastSectionObj.transform.parent);
        sectionContainer.name = "GraphicsEnhancerMod_SectionContainer";
        // Every behaviour copied from the template section is destroyed immediately, so none of
        // its scripts run on the clone.
        foreach (MonoBehaviour monoBehaviour in sectionContainer.GetComponents<MonoBehaviour>())
        {
            if (monoBehaviour != null)
            {
                UnityEngine.Object.DestroyImmediate(monoBehaviour);
            }
        }
        // Children are collected into a list before they are destroyed, because destroying them
        // while enumerating the transform would change the child list being iterated.
        List<Transform> oldChildren = new List<Transform>();
        foreach (Transform child in sectionContainer.transform)
        {
            oldChildren.Add(child);
        }
        foreach (Transform child in oldChildren)
        {
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
        // A full-stretch, nearly opaque black panel with raycastTarget on, covering the whole
        // container behind the scroll area.
        GameObject background = new GameObject("Background");
        background.transform.SetParent(sectionContainer.transform, false);
        RectTransform backgroundRect = background.AddComponent<RectTransform>();
        backgroundRect.anchorMin = Vector2.zero;
        backgroundRect.anchorMax = Vector2.one;
        backgroundRect.sizeDelta = Vector2.zero;
        Image backgroundImage = background.AddComponent<Image>();
        backgroundImage.color = new Color(0f, 0f, 0f, 0.98f);
        backgroundImage.raycastTarget = true;
        // The hierarchy built here is Scroll View > Viewport > Content, plus a vertical scrollbar.
        // The Scroll View is inset 20 units on each side by its -40 size delta on stretched
        // anchors. The Viewport stretches fully and is clipped by RectMask2D.
        GameObject scrollView = new GameObject("Scroll View");
        scrollView.transform.SetParent(sectionContainer.transform, false);
        RectTransform scrollViewRect = scrollView.AddComponent<RectTransform>();
        scrollViewRect.anchorMin = Vector2.zero;
        scrollViewRect.anchorMax = Vector2.one;
        scrollViewRect.sizeDelta = new Vector2(-40f, -40f);
        GameObject viewport = new GameObject("Viewport");
        viewport.transform.SetParent(scrollView.transform, false);
        RectTransform viewportRect = viewport.AddComponent<RectTransform>();
        viewportRect.anchorMin = Vector2.zero;
        viewportRect.anchorMax = Vector2.one;
        viewportRect.sizeDelta = Vector2.zero;
        viewport.AddComponent<RectMask2D>();
        GameObject content = new GameObject("Content");
        content.transform.SetParent(viewport.transform, false);
        RectTransform contentRect = content.AddComponent<RectTransform>();
        // Content is anchored to the top edge with a top pivot, so it grows downward. The height
        // of 1000 is only a starting size: SetupModSectionContent later adds a ContentSizeFitter
        // that sizes it to its children.
        contentRect.anchorMin = new Vector2(0f, 1f);
        contentRect.anchorMax = new Vector2(1f, 1f);
        contentRect.pivot = new Vector2(0.5f, 1f);
        contentRect.sizeDelta = new Vector2(0f, 1000f);
        // Scrolling is vertical only and clamped to the content bounds.
        ScrollRect scrollRect = scrollView.AddComponent<ScrollRect>();
        scrollRect.content = contentRect;
        scrollRect.viewport = viewportRect;
        scrollRect.horizontal = false;
        scrollRect.vertical = true;
        scrollRect.scrollSensitivity = 25f;
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        GameObject scrollbarObj = new GameObject("Scrollbar Vertical");
        scrollbarObj.transform.SetParent(scrollView.transform, false);
        RectTransform scrollbarRect = scrollbarObj.AddComponent<RectTransform>();
        // The scrollbar sits on the right edge, 20 units wide over the full height, pivoted at its
        // top-right corner and moved 5 units outward. The Sliding Area inside it is inset 5 units
        // on each side.
        scrollbarRect.anchorMin = new Vector2(1f, 0f);
        scrollbarRect.anchorMax = new Vector2(1f, 1f);
        scrollbarRect.pivot = new Vector2(1f, 1f);
        scrollbarRect.sizeDelta = new Vector2(20f, 0f);
        scrollbarRect.anchoredPosition = new Vector2(5f, 0f);
        Image scrollbarImage = scrollbarObj.AddComponent<Image>();
        scrollbarImage.color = new Color(0.1f, 0.1f, 0.1f, 0.8f);
        Scrollbar scrollbar = scrollbarObj.AddComponent<Scrollbar>();
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        GameObject slidingArea = new GameObject("Sliding Area");
        slidingArea.transform.SetParent(scrollbarObj.transform, false);
        RectTransform slidingAreaRect = slidingArea.AddComponent<RectTransform>();
        slidingAreaRect.anchorMin = Vector2.zero;
        slidingAreaRect.anchorMax = Vector2.one;
        slidingAreaRect.sizeDelta = new Vector2(-10f, -10f);
        GameObject handle = new GameObject("Handle");
        handle.transform.SetParent(slidingArea.transform, false);
        RectTransform handleRect = handle.AddComponent<RectTransform>();
        handleRect.sizeDelta = Vector2.zero;
        Image handleImage = handle.AddComponent<Image>();
        handleImage.color = new Color(0.6f, 0.6f, 0.6f, 1f);
        // The handle is linked to the scrollbar and the scrollbar to the ScrollRect, so dragging
        // the bar and scrolling the content move each other. AutoHideAndExpandViewport hides the
        // bar when the content fits and lets the viewport use that space.
        scrollbar.handleRect = handleRect;
        scrollRect.verticalScrollbar = scrollbar;
        scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
        scrollRect.verticalScrollbarSpacing = 5f;
        // This assignment replaces the 25 set above, so the wheel sensitivity in effect is 40.
        scrollRect.scrollSensitivity = 40f;
        // The cloned tab button gets a new click event, so clicks do not trigger the listeners
        // stored on the template button's event.
        GameObject tabButtonObj = UnityEngine.Object.Instantiate<GameObject>(lastTabButton.gameObject, lastTabButton.transform.parent);
        tabButtonObj.name = "GraphicsEnhancerMod_TabButton";
        Button clonedButton = tabButtonObj.GetComponent<Button>();
        if (clonedButton != null)
        {
            clonedButton.onClick = new Button.ButtonClickedEvent();
        }
        Button newTabButton = tabButtonObj.GetComponent<Button>();
        // The indicator is searched among the clone's children, inactive ones included. Only when
        // none exists is the template section's indicator reused, and then both tabs share that
        // one fader.
        UIFader newIndicator = tabButtonObj.GetComponentInChildren<UIFader>(true);
        if (newIndicator == null)
        {
            newIndicator = lastIndicator;
        }
        // Activator.CreateInstance builds a blank entry of the section type, which needs a
        // parameterless constructor (a struct always has one). Its three public fields are then
        // set by reflection. For a struct, SetValue changes the boxed instance held in section, so
        // the stored entry carries the values.
        object section = Activator.CreateInstance(sectionType);
        sectionObjField.SetValue(section, sectionContainer);
        tabButtonField.SetValue(section, newTabButton);
        indicatorField.SetValue(section, newIndicator);
        s_modSection = section;
        // Arrays cannot grow, so a new array of length count + 1 receives the existing entries in
        // order, with the new section last. For example, 4 sections become 5, with the mod section
        // at index 4.
        Array newSections = Array.CreateInstance(sectionType, sectionCount + 1);
        for (int j = 0; j < sectionCount; j++)
        {
            newSections.SetValue(sections.GetValue(j), j);
        }
        newSections.SetValue(section, sectionCount);
        sectionsField.SetValue(uiSettings, newSections);
        // The tab text is set with no font and an empty tooltip, so no tooltip component is added
        // to the tab. Any LocalisedTMP components still on the tab are removed afterwards.
        SetLabel(tabButtonObj, GraphicsEnhancerMod.GetLocalizedText("画质增强", "Graphics"), null, "");
        LocalisedTMP tabLocalised = tabButtonObj.GetComponentInChildren<LocalisedTMP>(true);
        if (tabLocalised != null)
        {
            UnityEngine.Object.DestroyImmediate(tabLocalised);
        }
        foreach (LocalisedTMP localisedTMP in tabButtonObj.GetComponentsInChildren<LocalisedTMP>(true))
        {
            UnityEngine.Object.DestroyImmediate(localisedTMP);
        }
        // The container starts hidden, and OnSectionChanged is what activates it.
        sectionContainer.SetActive(false);
        tabButtonObj.SetActive(true);
        // A LayoutElement gives the tab a preferred width of 160 and a minimum of 120 in the tab
        // row's layout.
        LayoutElement layoutElement = tabButtonObj.GetComponent<LayoutElement>();
        if (layoutElement == null)
        {
            layoutElement = tabButtonObj.AddComponent<LayoutElement>();
        }
        layoutElement.preferredWidth = 160f;
        layoutElement.minWidth = 120f;
        SetupModSectionContent(sectionContainer);
        GraphicsEnhancerMod.Log(GraphicsEnhancerMod.GetLocalizedText("画质增强选项卡注入完成。", "Graphics enhancer tab injected."));
        // InitSections runs last, after the field holds the enlarged array, so whatever it does
        // with the sections sees the new entry. If the method is not found, the tab is still added
        // but the method is not called.
        MethodInfo initSections = settingsType.GetMethod("InitSections", BindingFlags.Instance | BindingFlags.NonPublic);
        if (initSections != null)
        {
            initSections.Invoke(uiSettings, null);
        }
    }

    /// <summary>
    /// Clears and repopulates the container's content area. It returns early for null, and any
    /// exception is logged and not rethrown.
    /// </summary>
    private static void SetupModSectionContent(GameObject sectionObj)
    {
        if (sectionObj == null)
        {
            return;
        }
        try
        {
            // The object is deactivated during the rebuild and returned to its previous active
            // state at the end.
            bool wasActive = sectionObj.activeSelf;
            sectionObj.SetActive(false);
            MonoBehaviour[] components = sectionObj.GetComponents<MonoBehaviour>();
            for (int i = 0; i < components.Length; i++)
            {
                MonoBehaviour monoBehaviour = components[i];
                if (monoBehaviour != null)
                {
                    // Behaviours on the section root are removed when their type name contains
                    // Section, Accessibility or Localised. All other behaviours stay.
                    string typeName = monoBehaviour.GetType().Name;
                    if (typeName.Contains("Section") || typeName.Contains("Accessibility") || typeName.Contains("Localised"))
                    {
                        UnityEngine.Object.DestroyImmediate(monoBehaviour);
                    }
                }
            }
            // Content is looked up in this order: a direct child named Content, then the Scroll
            // View/Viewport/Content path built by TryInjectModSection, then any descendant named
            // Content found depth-first, and finally the section object itself.
            Transform content = sectionObj.transform.Find("Content");
            if (content == null)
            {
                content = sectionObj.transform.Find("Scroll View/Viewport/Content");
            }
            if (content == null)
            {
                content = FindChildRecursive(sectionObj.transform, "Content");
            }
            if (content == null)
            {
                content = sectionObj.transform;
            }
            // Children are collected first and then destroyed, for the same reason as during
            // injection, so every previous control is gone before new ones are made.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in content)
            {
                if (!(child == null))
                {
                    children.Add(child.gameObject);
                }
            }
            foreach (GameObject childObj in children)
            {
                if (childObj != null)
                {
                    UnityEngine.Object.DestroyImmediate(childObj);
                }
            }
            // Existing layout groups and size fitters are removed so that exactly one
            // VerticalLayoutGroup and one ContentSizeFitter control the content.
            foreach (LayoutGroup layoutGroup in content.GetComponents<LayoutGroup>())
            {
                UnityEngine.Object.DestroyImmediate(layoutGroup);
            }
            foreach (ContentSizeFitter contentSizeFitter in content.GetComponents<ContentSizeFitter>())
            {
                UnityEngine.Object.DestroyImmediate(contentSizeFitter);
            }
            // Children are stacked top-centred and stretched to full width, each at its own
            // preferred height and 10 units apart. Padding is 30 units left and right, 20 at the
            // top and 30 at the bottom. The fitter then sets the content height to the stack's
            // preferred height, which is the range the scroll view scrolls over.
            VerticalLayoutGroup verticalLayoutGroup = content.gameObject.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            verticalLayoutGroup.childControlHeight = true;
            verticalLayoutGroup.childControlWidth = true;
            verticalLayoutGroup.childForceExpandHeight = false;
            verticalLayoutGroup.childForceExpandWidth = true;
            verticalLayoutGroup.spacing = 10f;
            verticalLayoutGroup.padding = new RectOffset(30, 30, 20, 30);
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The title and author lines are created together, and only when the content has no
            // ModTitle child.
            if (!content.Find("ModTitle"))
            {
                GameObject titleObj = new GameObject("ModTitle");
                titleObj.transform.SetParent(content, false);
                TextMeshProUGUI titleText = titleObj.AddComponent<TextMeshProUGUI>();
                TMP_FontAsset font = null;
                // The font is the first TMP font in the scene, inactive objects included, whose
                // name is not Liberation Sans SDF. If none qualifies, the TextMeshPro default font
                // stays in place.
                foreach (TMP_Text tmpText in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    if (!(tmpText == null) && !(tmpText.font == null) && tmpText.font.name != "Liberation Sans SDF")
                    {
                        font = tmpText.font;
                        break;
                    }
                }
                if (font != null)
                {
                    titleText.font = font;
                }
                titleText.text = GraphicsEnhancerMod.GetLocalizedText("画质增强 MOD (枫叶)", "Graphics Enhancer MOD (Maple)");
                titleText.fontSize = 32f;
                titleText.alignment = TextAlignmentOptions.Center;
                titleText.color = Color.white;
                titleText.fontStyle = FontStyles.Bold;
                LayoutElement titleLayout = titleObj.AddComponent<LayoutElement>();
                titleLayout.preferredHeight = 60f;
                titleLayout.flexibleWidth = 1f;
                GameObject authorObj = new GameObject("ModAuthor");
                authorObj.transform.SetParent(content, false);
                TextMeshProUGUI authorText = authorObj.AddComponent<TextMeshProUGUI>();
                if (font != null)
                {
                    authorText.font = font;
                }
                authorText.text = GraphicsEnhancerMod.GetLocalizedText("本MOD由哔哩哔哩-枫叶 制作", "Created by Bilibili - Maple");
                authorText.fontSize = 14f;
                authorText.alignment = TextAlignmentOptions.Center;
                authorText.color = new Color(0.8f, 0.8f, 0.8f, 1f);
                LayoutElement authorLayout = authorObj.AddComponent<LayoutElement>();
                authorLayout.preferredHeight = 25f;
                authorLayout.flexibleWidth = 1f;
            }
            // Controls are added after the title and author, and layout order follows sibling
            // order.
            EnsureModControlsInSection(null, sectionObj, content);
            sectionObj.SetActive(wasActive);
        }
        catch (Exception ex)
        {
            GraphicsEnhancerMod.Log("Error in SetupModSectionContent: " + ex.Message);
        }
    }

    /// <summary>
    /// Finds templates and a font in the scene, then creates one dropdown per graphics option under
    /// parent. Each dropdown reads its start index from configuration and passes the chosen index
    /// to GraphicsEnhancerMod. Errors are logged with the full exception text.
    /// </summary>
    private static void EnsureModControlsInSection(UISettings uiSettings, GameObject sectionObj, Transform parent)
    {
        if (sectionObj == null || parent == null)
        {
            return;
        }
        try
        {
            GameObject toggleTemplate = null;
            GameObject dropdownTemplate = null;
            TMP_FontAsset font = null;
            // Unlike the title's search, this loop overwrites the font with each qualifying match
            // (a name longer than 2 characters that is not Liberation Sans SDF). It stops at the
            // first match whose name contains Chinese, Main or SDF. The result is that match, or
            // the last qualifying font if none contains those words.
            foreach (TMP_Text tmpText in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (!(tmpText == null) && !(tmpText.font == null) && tmpText.font.name != "Liberation Sans SDF" && tmpText.font.name.Length > 2)
                {
                    font = tmpText.font;
                    string fontName = tmpText.font.name;
                    if (fontName.Contains("Chinese") || fontName.Contains("Main") || fontName.Contains("SDF"))
                    {
                        break;
                    }
                }
            }
            // The first toggle and the first dropdown whose GameObject name does not start with
            // GraphicsEnhancerMod become the templates. The prefix skips controls this code
            // created itself, since all their names carry it. FindObjectsSortMode.None gives no
            // defined order, so which instance is chosen can vary.
            UISettingToggle[] toggles = UnityEngine.Object.FindObjectsByType<UISettingToggle>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            GraphicsEnhancerMod.Log(string.Format("Found {0} toggles in scene.", toggles.Length));
            foreach (UISettingToggle settingToggle in toggles)
            {
                if (!(settingToggle == null) && !(settingToggle.gameObject == null) && !settingToggle.gameObject.name.StartsWith("GraphicsEnhancerMod"))
                {
                    toggleTemplate = settingToggle.gameObject;
                    GraphicsEnhancerMod.Log("Selected toggle template: " + toggleTemplate.name);
                    break;
                }
            }
            UISettingDropdown[] dropdowns = UnityEngine.Object.FindObjectsByType<UISettingDropdown>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            GraphicsEnhancerMod.Log(string.Format("Found {0} dropdowns in scene.", dropdowns.Length));
            foreach (UISettingDropdown settingDropdown in dropdowns)
            {
                if (!(settingDropdown == null) && !(settingDropdown.gameObject == null) && !settingDropdown.gameObject.name.StartsWith("GraphicsEnhancerMod"))
                {
                    dropdownTemplate = settingDropdown.gameObject;
                    GraphicsEnhancerMod.Log("Selected dropdown template: " + dropdownTemplate.name);
                    break;
                }
            }
            // GameObject.Find only finds active objects, so this step succeeds only when an active
            // object named UISettingToggle exists.
            if (toggleTemplate == null)
            {
                GraphicsEnhancerMod.Log("Error: Could not find UI templates! Searching more aggressively...");
                GameObject fallbackToggle = GameObject.Find("UISettingToggle");
                if (fallbackToggle != null)
                {
                    toggleTemplate = fallbackToggle;
                }
            }
            // Without a toggle template the method stops here, so no dropdowns are created either,
            // even when a dropdown template was found.
            if (toggleTemplate == null)
            {
                GraphicsEnhancerMod.Log("CRITICAL: No toggle template found, cannot create controls.");
                return;
            }
            // A shared Low/Medium/High list. Dropdowns that use it take their config integer
            // directly as the start index, so those values are expected to be 0 to 2, with 0
            // meaning Low.
            List<string> qualityOptions = new List<string>
            {
                GraphicsEnhancerMod.GetLocalizedText("低", "Low"),
                GraphicsEnhancerMod.GetLocalizedText("中", "Medium"),
                GraphicsEnhancerMod.GetLocalizedText("高", "High")
            };
            // Each call below is guarded by the dropdown template. The master switch shows index 1
            // when enabled and passes value == 1 back as a boolean. The VHS switch does the same,
            // showing 1 whenever its quality value is above 0.
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_MasterToggle", GraphicsEnhancerMod.GetLocalizedText("画质增强预设 (总开关)", "Graphics Preset"), new List<string>
                {
                    GraphicsEnhancerMod.GetLocalizedText("禁用", "Disabled"),
                    GraphicsEnhancerMod.GetLocalizedText("启用", "Enabled")
                }, delegate (int value)
                {
                    GraphicsEnhancerMod.OnModToggleChanged(value == 1);
                }, GraphicsEnhancerMod.ConfigMasterEnabled.Value ? 1 : 0, font, GraphicsEnhancerMod.GetLocalizedText("一键开启所有画质增强选项。\n禁用: 恢复原版 / 启用: 开启增强组合", "Enable all graphics enhancement options."));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_ClarityQuality", GraphicsEnhancerMod.GetLocalizedText("画面清晰度 (锐化)", "Image Clarity"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.ApplyClarityQuality(null, value);
                }, GraphicsEnhancerMod.ConfigClarityQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制画面的清晰程度（锐化强度）。\n低: 原版 / 中: 显著提升 / 高: 极致清晰", "Controls the sharpness of the image."));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_VHSToggle", GraphicsEnhancerMod.GetLocalizedText("VHS 模糊效果 (开关)", "VHS Blur Effect"), new List<string>
                {
                    GraphicsEnhancerMod.GetLocalizedText("关闭 (现代高清)", "Off (Modern HD)"),
                    GraphicsEnhancerMod.GetLocalizedText("开启 (复古模糊)", "On (Retro Blur)")
                }, delegate (int value)
                {
                    GraphicsEnhancerMod.OnVhsToggleChanged(null, value == 1, false);
                }, GraphicsEnhancerMod.ConfigVhsBlurQuality.Value > 0 ? 1 : 0, font, GraphicsEnhancerMod.GetLocalizedText("控制 VHS 滤镜。关闭后将强制 1:1 渲染，消除所有马赛克感。\n关闭: 画面最清晰 / 开启: 复古感", "Toggle VHS filter. Disabling forces 1:1 rendering."));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_ShadowQuality", GraphicsEnhancerMod.GetLocalizedText("阴影质量", "Shadow Quality"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnShadowQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigShadowQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制阴影的分辨率和渲染距离。\n低: 1024 / 中: 2048+额外级联 / 高: 4096+全级联", "Controls shadow resolution and clarity.\nLow: 1024 / Medium: 2048+Extra / High: 4096+Full"));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_AdditionalShadowQuality", GraphicsEnhancerMod.GetLocalizedText("附加光源阴影 (看房子卡顿调这个)", "Additional Light Shadows"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnAdditionalShadowQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigAdditionalShadowQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制小灯泡等附加光源的阴影。看房子 GPU 飙升时建议调低或关闭。\n低: 关闭 / 中: 512 / 高: 1024", "Controls shadows from additional lights. Lower this if looking at houses causes GPU spikes.\nLow: Off / Medium: 512 / High: 1024"));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_SSAOQuality", GraphicsEnhancerMod.GetLocalizedText("环境光遮蔽质量", "SSAO Quality"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnSsaoQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigSsaoQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制物体接触面的阴影细节（环境光遮蔽）。\n低: 关闭 / 中: 性能模式 / 高: 高质量细节", "Controls shadow detail at object contact points (SSAO).\nLow: Off / Medium: Performance / High: High Quality"));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_DecalQuality", GraphicsEnhancerMod.GetLocalizedText("贴花特效质量", "Decal Quality"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnDecalQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigDecalQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制地面血迹、污渍等贴花的渲染质量。\n低: 关闭 / 中: 开启 / 高: 开启", "Controls rendering quality of blood, stains, etc.\nLow: Off / Medium: On / High: On"));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_FogQuality", GraphicsEnhancerMod.GetLocalizedText("雾效质量", "Fog Quality"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnFogQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigFogQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制场景迷雾和体积光效果。\n低: 关闭 / 中: 开启 / 高: 开启", "Controls volumetric fog and lighting.\nLow: Off / Medium: On / High: On"));
            }
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_BloomIntensity", GraphicsEnhancerMod.GetLocalizedText("泛光强度 (Bloom)", "Bloom Intensity"), qualityOptions, delegate (int value)
                {
                    GraphicsEnhancerMod.OnBloomIntensityChanged(value);
                }, GraphicsEnhancerMod.ConfigBloomIntensity.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制发光物体的亮度溢出感。\n低: 关闭 / 中: 正常 / 高: 电影感强光", "Controls the glow intensity of bright objects.\nLow: Off / Medium: Normal / High: Cinematic Glow"));
            }
            // Motion blur uses a two-entry list but passes the config integer straight through as
            // the start index and the chosen index straight to its handler, unlike the master and
            // VHS switches.
            if (dropdownTemplate != null)
            {
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_MotionBlur", GraphicsEnhancerMod.GetLocalizedText("运动模糊 (建议关闭)", "Motion Blur"), new List<string>
                {
                    GraphicsEnhancerMod.GetLocalizedText("禁用", "Disabled"),
                    GraphicsEnhancerMod.GetLocalizedText("启用", "Enabled")
                }, delegate (int value)
                {
                    GraphicsEnhancerMod.OnMotionBlurQualityChanged(value);
                }, GraphicsEnhancerMod.ConfigMotionBlurQuality.Value, font, GraphicsEnhancerMod.GetLocalizedText("控制视角移动时的模糊感。建议关闭以获得更清晰的画面。\n开启: 电影感 / 关闭: 画面清晰", "Toggle blur during camera movement. Disable for better clarity."));
            }
            if (dropdownTemplate != null)
            {
                // Five fixed brightness multipliers. The user's chosen dropdown index selects from
                // this array, so the option labels below must keep the same count and order.
                float[] brightnessValues = new float[]
                {
                    0.8f,
                    1.0f,
                    1.3f,
                    1.6f,
                    2.0f
                };
                // The start index is the multiplier nearest the stored brightness. For 1.4 the
                // distances are 0.6, 0.4, 0.1, 0.2 and 0.6, so index 2 (1.3x) is shown. The strict
                // comparison keeps the lower index on an exact tie. Index 1 remains only if no
                // comparison succeeds, as with a NaN setting.
                int selectedIndex = 1;
                float currentBrightness = GraphicsEnhancerMod.ConfigBrightness.Value;
                float bestDistance = float.MaxValue;
                for (int k = 0; k < brightnessValues.Length; k++)
                {
                    float distance = Math.Abs(brightnessValues[k] - currentBrightness);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        selectedIndex = k;
                    }
                }
                CreateDropdown(dropdownTemplate, parent, "GraphicsEnhancerMod_Brightness", GraphicsEnhancerMod.GetLocalizedText("画面亮度/曝光 (暗部增强)", "Brightness/Exposure (Darkness Boost)"), new List<string>
                {
                    GraphicsEnhancerMod.GetLocalizedText("较暗 (0.8x)", "Dim (0.8x)"),
                    GraphicsEnhancerMod.GetLocalizedText("标准 (1.0x)", "Standard (1.0x)"),
                    GraphicsEnhancerMod.GetLocalizedText("明亮 (1.3x)", "Bright (1.3x)"),
                    GraphicsEnhancerMod.GetLocalizedText("极亮 (1.6x)", "Ultra (1.6x)"),
                    GraphicsEnhancerMod.GetLocalizedText("夜视 (2.0x)", "Night Vision (2.0x)")
                }, delegate (int value)
                {
                    GraphicsEnhancerMod.OnBrightnessChanged(brightnessValues[value], false);
                }, selectedIndex, font, GraphicsEnhancerMod.GetLocalizedText("控制地图内的整体明暗程度。觉得太暗可以调高此项。\n标准: 1.0 / 明亮: 1.3 / 夜视: 2.0 (大幅拉升暗部)", "Controls overall map brightness. Increase this if the scene feels too dark."));
            }
            GraphicsEnhancerMod.Log("All controls injected successfully.");
        }
        catch (Exception ex)
        {
            GraphicsEnhancerMod.Log("Error in EnsureModControlsInSection: " + ex.ToString());
        }
    }

    /// <summary>
    /// Writes the label onto a widget clone and, when tooltip text is given, attaches a tooltip.
    /// The font is applied only when one is passed. Every LocalisedTMP in the hierarchy is removed
    /// before any text is written.
    /// </summary>
    private static void SetLabel(GameObject obj, string label, TMP_FontAsset font = null, string tooltipText = "")
    {
        if (obj == null)
        {
            return;
        }
        foreach (LocalisedTMP localisedTMP in obj.GetComponentsInChildren<LocalisedTMP>(true))
        {
            if (localisedTMP != null)
            {
                UnityEngine.Object.DestroyImmediate(localisedTMP);
            }
        }
        // A direct child named Label, or failing that Title, is preferred: its TMP text gets the
        // label, otherwise its legacy Text does. Without either child, every TMP text except those
        // on objects named Item Label receives the label. Legacy Text is used only when there is
        // no TMP text at all.
        Transform labelTransform = obj.transform.Find("Label");
        if (labelTransform == null)
        {
            labelTransform = obj.transform.Find("Title");
        }
        if (labelTransform != null)
        {
            LocalisedTMP labelLocalised = labelTransform.GetComponent<LocalisedTMP>();
            if (labelLocalised != null)
            {
                UnityEngine.Object.DestroyImmediate(labelLocalised);
            }
            TMP_Text labelTmp = labelTransform.GetComponent<TMP_Text>();
            if (labelTmp != null)
            {
                if (font != null)
                {
                    labelTmp.font = font;
                }
                labelTmp.text = label;
            }
            else
            {
                Text labelText = labelTransform.GetComponent<Text>();
                if (labelText != null)
                {
                    labelText.text = label;
                }
            }
        }
        else
        {
            TMP_Text[] tmpTexts = obj.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMP_Text tmpText = tmpTexts[i];
                if (!(tmpText.gameObject.name == "Item Label"))
                {
                    LocalisedTMP textLocalised = tmpText.gameObject.GetComponent<LocalisedTMP>();
                    if (textLocalised != null)
                    {
                        UnityEngine.Object.DestroyImmediate(textLocalised);
                    }
                    if (font != null)
                    {
                        tmpText.font = font;
                    }
                    tmpText.text = label;
                }
            }
            if (tmpTexts.Length == 0)
            {
                foreach (Text text in obj.GetComponentsInChildren<Text>(true))
                {
                    text.text = label;
                }
            }
        }
        // A tooltip is attached only for non-empty text, which is why the tab button, called with
        // "", gets none.
        if (!string.IsNullOrEmpty(tooltipText))
        {
            AddTooltipToElement(obj, tooltipText, font);
        }
    }

    /// <summary>
    /// If obj has no component named TooltipTrigger and an active object named UISettingToggle
    /// carries one, a component of that type is added and its public tooltipText field is set by
    /// reflection, then the method returns. That path sets no font and no raycast target. Otherwise
    /// the local TooltipTrigger is reused or added and given text and font, and the object's Image
    /// becomes a raycast target so pointer enter and exit events reach it.
    /// </summary>
    private static void AddTooltipToElement(GameObject obj, string text, TMP_FontAsset font)
    {
        try
        {
            if (obj.GetComponent("TooltipTrigger") == null)
            {
                GameObject toggleObj = GameObject.Find("UISettingToggle");
                if (toggleObj != null)
                {
                    Component existingTrigger = toggleObj.GetComponent("TooltipTrigger");
                    if (existingTrigger != null)
                    {
                        Component addedTrigger = obj.AddComponent(existingTrigger.GetType());
                        FieldInfo tooltipField = addedTrigger.GetType().GetField("tooltipText", BindingFlags.Instance | BindingFlags.Public);
                        if (tooltipField != null)
                        {
                            tooltipField.SetValue(addedTrigger, text);
                        }
                        return;
                    }
                }
            }
            GraphicsEnhancerUiInjector.TooltipTrigger tooltipTrigger = obj.GetComponent<GraphicsEnhancerUiInjector.TooltipTrigger>();
            if (tooltipTrigger == null)
            {
                tooltipTrigger = obj.AddComponent<GraphicsEnhancerUiInjector.TooltipTrigger>();
            }
            tooltipTrigger.tooltipText = text;
            tooltipTrigger.font = font;
            Image image = obj.GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = true;
            }
        }
        catch (Exception ex)
        {
            GraphicsEnhancerMod.Log("Tooltip error: " + ex.Message);
        }
    }

    /// <summary>
    /// Follows the same steps as CreateDropdown for a toggle. The listener runs the callback, then
    /// calls DisplayValue with the new value. SetValueNoNotify followed by DisplayValue sets the
    /// start state without firing the callback.
    /// </summary>
    private static void CreateToggle(GameObject template, Transform parent, string name, string label, UnityAction<bool> callback, bool initialValue, TMP_FontAsset font, string tooltip = "")
    {
        Transform existing = parent.Find(name);
        if (existing != null)
        {
            UnityEngine.Object.DestroyImmediate(existing.gameObject);
        }
        GameObject element = UnityEngine.Object.Instantiate<GameObject>(template, parent);
        element.name = name;
        element.SetActive(true);
        UISettingToggle settingToggle = element.GetComponent<UISettingToggle>();
        if (settingToggle != null)
        {
            SetLabel(element, label, font, tooltip);
            LocalisedTMP localisedTmp = element.GetComponentInChildren<LocalisedTMP>(true);
            if (localisedTmp != null)
            {
                UnityEngine.Object.DestroyImmediate(localisedTmp);
            }
            settingToggle.OnSettingChanged.RemoveAllListeners();
            settingToggle.OnSettingChanged.AddListener(delegate (bool val)
            {
                GraphicsEnhancerMod.Log(string.Format("Toggle '{0}' changed to: {1}", label, val));
                callback(val);
                settingToggle.DisplayValue(val);
            });
            settingToggle.SetValueNoNotify(initialValue);
            settingToggle.DisplayValue(initialValue);
        }
        element.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Any direct child with the same name is destroyed first, so a rebuild replaces a control
    /// instead of duplicating it. The clone is activated because its template may be inactive. It
    /// is configured only when it carries UISettingDropdown.
    /// </summary>
    private static void CreateDropdown(GameObject template, Transform parent, string name, string label, List<string> options, UnityAction<int> callback, int initialValue, TMP_FontAsset font, string tooltip = "")
    {
        Transform existing = parent.Find(name);
        if (existing != null)
        {
            UnityEngine.Object.DestroyImmediate(existing.gameObject);
        }
        GameObject element = UnityEngine.Object.Instantiate<GameObject>(template, parent);
        element.name = name;
        element.SetActive(true);
        UISettingDropdown settingDropdown = element.GetComponent<UISettingDropdown>();
        if (settingDropdown != null)
        {
            SetLabel(element, label, font, tooltip);
            LocalisedTMP localisedTmp = element.GetComponentInChildren<LocalisedTMP>(true);
            if (localisedTmp != null)
            {
                UnityEngine.Object.DestroyImmediate(localisedTmp);
            }
            // Options are filled in before the value is set, so the start index refers to the new
            // list. RemoveAllListeners drops runtime listeners carried over from the template, but
            // not persistent ones set in the editor. The single new listener logs and forwards the
            // index.
            settingDropdown.PopulateOptions(options);
            settingDropdown.OnSettingChanged.RemoveAllListeners();
            settingDropdown.OnSettingChanged.AddListener(delegate (int val)
            {
                GraphicsEnhancerMod.Log(string.Format("Dropdown '{0}' changed to index: {1}", label, val));
                callback(val);
            });
            // The start value is shown without invoking the callback, so building the menu does
            // not apply the settings again.
            settingDropdown.SetValueNoNotify(initialValue);
            settingDropdown.DisplayValue(initialValue);
            // The font is applied to the caption, the item text and every TMP text under the
            // dropdown's template, so the opened list matches. This step is skipped when no font
            // was found.
            TMP_Dropdown tmpDropdown = settingDropdown.GetComponentInChildren<TMP_Dropdown>(true);
            if (tmpDropdown != null && font != null)
            {
                if (tmpDropdown.captionText != null)
                {
                    tmpDropdown.captionText.font = font;
                }
                if (tmpDropdown.itemText != null)
                {
                    tmpDropdown.itemText.font = font;
                }
                if (tmpDropdown.template != null)
                {
                    foreach (TMP_Text tmpText in tmpDropdown.template.GetComponentsInChildren<TMP_Text>(true))
                    {
                        tmpText.font = font;
                    }
                }
            }
        }
        // The scale is reset to 1 after cloning into the new parent.
        element.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Depth-first pre-order search: each child is tested before its own descendants. The first
    /// match in that order is returned, or null when there is none.
    /// </summary>
    private static Transform FindChildRecursive(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindChildRecursive(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a slash-separated path starting at the root. For example, a Content object under
    /// Settings under Canvas gives Canvas/Settings/Content.
    /// </summary>
    private static string GetGameObjectPath(Transform t)
    {
        string path = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            path = t.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Holds the section entry created by TryInjectModSection; it is set before the enlarged array
    /// is written back.
    /// </summary>
    private static object s_modSection;

    /// <summary>
    /// Shows a floating help box while the pointer is over the object. The box and its text
    /// component are static, so all instances share one tooltip, and each show overwrites its text.
    /// </summary>
    public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideTooltip();
        }

        private void ShowTooltip()
        {
            // The box is built on first show under whichever Canvas FindAnyObjectByType returns;
            // with no canvas it stays at the scene root. Unity's null check treats a destroyed
            // object as null, so the box is rebuilt after it has been destroyed.
            if (tooltipObj == null)
            {
                tooltipObj = new GameObject("ModTooltip");
                Canvas canvas = UnityEngine.Object.FindAnyObjectByType<Canvas>();
                if (canvas != null)
                {
                    tooltipObj.transform.SetParent(canvas.transform, false);
                }
                GameObject background = new GameObject("Background");
                background.transform.SetParent(tooltipObj.transform, false);
                // Adding Image or TextMeshProUGUI also adds a RectTransform, which is why
                // GetComponent<RectTransform> on these new objects finds one.
                background.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.95f);
                background.GetComponent<RectTransform>().sizeDelta = new Vector2(420f, 120f);
                GameObject textObj = new GameObject("Text");
                textObj.transform.SetParent(tooltipObj.transform, false);
                textComp = textObj.AddComponent<TextMeshProUGUI>();
                textComp.fontSize = 15f;
                textComp.alignment = TextAlignmentOptions.Left;
                textComp.color = Color.white;
                textComp.lineSpacing = 5f;
                textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(380f, 80f);
                // The box does not block raycasts, so it never catches pointer events meant for
                // the controls beneath it. SetAsLastSibling draws it above its earlier siblings.
                tooltipObj.AddComponent<CanvasGroup>().blocksRaycasts = false;
                tooltipObj.transform.SetAsLastSibling();
            }
            if (textComp != null)
            {
                textComp.text = tooltipText;
                if (font != null)
                {
                    textComp.font = font;
                }
                RectTransform backgroundRect = tooltipObj.transform.Find("Background").GetComponent<RectTransform>();
                // Background height grows with the line count at 40 + 22 per line, so two lines
                // give 84 and three give 106. The width is reset to 400.
                int lineCount = tooltipText.Split('\n', StringSplitOptions.None).Length;
                backgroundRect.sizeDelta = new Vector2(400f, 40 + lineCount * 22);
            }
            tooltipObj.SetActive(true);
            UpdatePosition();
            // UpdatePosition places the box at once, then the coroutine keeps it following the
            // cursor each frame.
            StartCoroutine(PositionUpdater());
        }

        /// <summary>
        /// StopAllCoroutines ends the position follower. The follower would also stop on its next
        /// step, because the box is now inactive.
        /// </summary>
        private void HideTooltip()
        {
            if (tooltipObj != null)
            {
                tooltipObj.SetActive(false);
            }
            StopAllCoroutines();
        }

        /// <summary>
        /// Loops once per frame while the shared box exists and is active.
        /// </summary>
        private IEnumerator PositionUpdater()
        {
            while (tooltipObj != null && tooltipObj.activeSelf)
            {
                UpdatePosition();
                yield return null;
            }
        }

        /// <summary>
        /// Places the box 25 units right of and above the cursor's screen position.
        /// </summary>
        private void UpdatePosition()
        {
            if (tooltipObj != null)
            {
                Vector2 mousePosition = Input.mousePosition;
                tooltipObj.transform.position = mousePosition + new Vector2(25f, 25f);
            }
        }

        public string tooltipText;
        public TMP_FontAsset font;
        private static GameObject tooltipObj;
        private static TextMeshProUGUI textComp;
    }
}
