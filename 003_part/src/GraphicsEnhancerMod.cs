/*
 * Harmony patches that hook the game's VHS render pass and its settings UI. The VHS prefix skips
 * render-graph recording when the shared State holds an override that is switched off. The toggle
 * postfix gives matching toggles their own Enabled/Disabled text and colour. The settings
 * postfixes pass the settings screen to GraphicsEnhancerUiInjector after Awake, after Initialise
 * and on each section change, and log any exception instead of letting it escape the game's
 * method.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

public sealed partial class GraphicsEnhancerMod : BaseUnityPlugin
{
    [HarmonyPatch(typeof(VHSProRenderPass))]
    internal static class VHSPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch("RecordRenderGraph")]
        private static bool RecordRenderGraph_Prefix()
        {
            // A Harmony prefix that returns false skips the original method, so the VHS pass
            // records nothing. With no override, or with the override on, the original runs as
            // usual.
            if (State.VhsOverrideHasValue && !State.VhsOverrideEnabled)
            {
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(UISettingToggle))]
    internal static class UISettingTogglePatches
    {
        [HarmonyPostfix]
        [HarmonyPatch("UpdateValueLabel")]
        private static void UpdateValueLabel_Postfix(UISettingToggle __instance, bool value)
        {
            try
            {
                string objName = __instance.gameObject.name;
                // Only toggles whose GameObject name contains one of these substrings are
                // relabelled. All other toggles keep the game's own value text.
                if (objName.Contains("GraphicsEnhancerMod") || objName.Contains("VHS") || objName.Contains("Master"))
                {
                    // Disable LocalisedTMP component
                    var locTmp = __instance.GetComponent<LocalisedTMP>();
                    if (locTmp != null)
                    {
                        // Turning the localisation component off keeps it from replacing the text
                        // written below.
                        locTmp.enabled = false;
                    }

                    // Clear internal localisedLabelText field
                    var locField = typeof(UISettingToggle).GetField("localisedLabelText", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (locField != null)
                    {
                        // The field is found by name through reflection. If it is absent, this
                        // step is skipped and the label is still rewritten.
                        locField.SetValue(__instance, null);
                    }

                    // valueLabel is looked up on the generic base UISettingElement<bool> rather
                    // than on UISettingToggle.
                    var valueLabelField = typeof(UISettingElement<bool>).GetField("valueLabel", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (valueLabelField != null)
                    {
                        var valueLabel = valueLabelField.GetValue(__instance) as TMP_Text;
                        if (valueLabel != null)
                        {
                            // The language is taken from the operating system's language, not from
                            // an in-game setting.
                            bool isChinese = GraphicsEnhancerMod.IsChineseLanguage(Application.systemLanguage);
                            string customValue = value ? (isChinese ? "启用" : "Enabled") : (isChinese ? "禁用" : "Disabled");
                            valueLabel.text = customValue;
                            // Green marks the enabled state and grey marks the disabled one.
                            valueLabel.color = value ? new Color(0.2f, 1.0f, 0.2f, 1f) : new Color(0.7f, 0.7f, 0.7f, 1f);
                            // Mark components dirty and force mesh update so it redraws properly
                            valueLabel.SetAllDirty();
                            valueLabel.ForceMeshUpdate(false, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    [HarmonyPatch(typeof(UISettings))]
    internal static class UISettingsPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        private static void UISettings_Awake_Postfix(UISettings __instance)
        {
            try
            {
                // Injection is attempted here after Awake and again after Initialise in the next
                // postfix.
                GraphicsEnhancerUiInjector.TryInjectModSection(__instance);
            }
            catch (Exception exception)
            {
                // GetLocalizedText takes the Chinese text first and the English text second. The
                // exception message is appended to that prefix.
                GraphicsEnhancerMod.Log(GraphicsEnhancerMod.GetLocalizedText("注入画质优化选项卡失败: ", "Failed to inject graphics enhancer tab: ") + exception.Message);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("Initialise")]
        private static void UISettings_Initialise_Postfix(UISettings __instance)
        {
            try
            {
                GraphicsEnhancerUiInjector.TryInjectModSection(__instance);
            }
            catch (Exception exception)
            {
                GraphicsEnhancerMod.Log(GraphicsEnhancerMod.GetLocalizedText("Initialise 阶段注入失败: ", "Injection after Initialise failed: ") + exception.Message);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("ChangeSection")]
        private static void UISettings_ChangeSection_Postfix(UISettings __instance, object targetSection)
        {
            try
            {
                // The section arrives untyped as object and is passed on unchanged for the
                // injector to interpret.
                GraphicsEnhancerUiInjector.OnSectionChanged(__instance, targetSection);
            }
            catch (Exception exception)
            {
                GraphicsEnhancerMod.Log(GraphicsEnhancerMod.GetLocalizedText("ChangeSection 阶段处理失败: ", "ChangeSection handling failed: ") + exception.Message);
            }
        }
    }
}
