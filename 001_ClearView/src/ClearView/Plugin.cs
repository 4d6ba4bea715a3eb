/*
 * Replaces the game's pixel-perfect scaling with a render texture sized to the canvas or camera,
 * and can turn off post-processing and some URP renderer features. Awake binds two config flags
 * and patches every Harmony-annotated method in Plugin. While Enabled is true, the prefix on
 * PixelPerfectScaler.ApplyScaling runs instead of the original method. Start runs after Awake and,
 * when both flags are set, deactivates URP renderer features whose names match a keyword list. The
 * assembly attributes let this code reach non-public members of the scaler and the pipeline asset.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Runtime.CompilerServices;
using System;

[assembly: IgnoresAccessChecksTo("Assembly-CSharp")]
[assembly: IgnoresAccessChecksTo("Unity.RenderPipelines.Universal.Runtime")]

namespace ClearView
{
    [BepInPlugin("Beltezo.clearview", "ClearView", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// These entries are static so that the static Harmony prefix can read them.
        /// </summary>
        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<bool> _disablePostEffects;

        private void Awake()
        {
            _enabled = Config.Bind("General", "Enabled", true, "Native Resolution Mode (Fixes pixelation and blur) / 原生分辨率高清化 (修复像素感与模糊)");
            _disablePostEffects = Config.Bind("General", "DisablePostEffects", true, "Atmospheric Clarity (Removes fog, distortion, and noise) / 画面通透增强 (移除雾气、扭曲与噪点)");

            // Patching only after binding means the prefix never reads an unbound entry.
            Harmony.CreateAndPatchAll(typeof(Plugin));
            Logger.LogInfo("ClearView 1.0.0 (Optimized) Loaded.");
        }

        private void Start()
        {
            // DisablePostEffects takes effect here only when Enabled is also true, and the
            // features are switched off once rather than on every scaling call.
            if (_enabled.Value && _disablePostEffects.Value)
            {
                DisableGarbageFeatures();
            }
        }

        /// <summary>
        /// 核心画质修复：强制生成与画布分辨率一致的 RenderTexture
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PixelPerfectScaler), "ApplyScaling")]
        static bool Prefix(PixelPerfectScaler __instance)
        {
            // Returning true lets the original ApplyScaling run unchanged.
            if (!_enabled.Value) return true;

            // Returning false here skips the original method as well, so nothing is scaled while
            // any of these references is missing.
            if (__instance._rawImage == null || __instance._canvas == null || __instance._canvasRectTransform == null)
                return false;

            Rect rect = __instance._canvasRectTransform.rect;
            float w = rect.width;
            float h = rect.height;

            // In ScreenSpaceCamera mode the camera's pixel size overrides the rect. For example, a
            // 1920x1080 camera yields a 1920x1080 texture even if the canvas rect reports a scaled
            // size.
            if (__instance._canvas.renderMode == RenderMode.ScreenSpaceCamera && __instance._canvas.worldCamera != null)
            {
                w = __instance._canvas.worldCamera.pixelWidth;
                h = __instance._canvas.worldCamera.pixelHeight;
            }

            // A zero or negative size skips both the original method and any texture work.
            if (w <= 0 || h <= 0) return false;

            // The float sizes are stored before rounding, so a width of 1919.6 is saved as is and
            // the texture gets 1920.
            __instance._lastCanvasWidth = w;
            __instance._lastCanvasHeight = h;
            int width = Mathf.RoundToInt(w);
            int height = Mathf.RoundToInt(h);

            // 如果分辨率变化或 RenderTexture 未创建
            if (__instance.managedRenderTexture == null || 
                __instance.managedRenderTexture.width != width || 
                __instance.managedRenderTexture.height != height)
            {
                // The old texture is released only when the size changed or none exists. Otherwise
                // the existing texture is reused.
                __instance.ReleaseAndDestroyRenderTexture();

                // 创建 HDR RenderTexture：承载原生分辨率画面
                RenderTextureDescriptor desc = new RenderTextureDescriptor(width, height, RenderTextureFormat.DefaultHDR, 24);
                // Uses the HDR colour format with a 24-bit depth buffer, at exactly the rounded
                // canvas size.
                __instance.managedRenderTexture = new RenderTexture(desc);
                
                // 使用 Bilinear (双线性) 采样
                __instance.managedRenderTexture.filterMode = FilterMode.Bilinear; 
                __instance.managedRenderTexture.name = "ClearView_PerfectRT";
                __instance.managedRenderTexture.Create();
            }

            if (__instance.sourceCamera != null)
            {
                // The camera now renders straight into the texture that the RawImage displays.
                __instance.sourceCamera.targetTexture = __instance.managedRenderTexture;
                
                if (_disablePostEffects.Value)
                {
                    var cameraData = __instance.sourceCamera.GetComponent<UniversalAdditionalCameraData>();
                    // This runs on every scaling call while the flag is on, so post-processing
                    // stays off for this camera.
                    if (cameraData != null) cameraData.renderPostProcessing = false;
                }
            }

            __instance._rawImage.texture = __instance.managedRenderTexture;
            return false; // 拦截原方法，防止重复且错误的渲染设置
        }

        private void DisableGarbageFeatures()
        {
            var urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (urp == null) return;

            var rendererDataList = urp.m_RendererDataList;
            if (rendererDataList == null) return;

            foreach (var data in rendererDataList)
            {
                if (data == null) continue;
                
                var features = data.rendererFeatures;
                foreach (var feature in features)
                {
                    if (feature == null) continue;
                    
                    // Lowercasing makes the substring match case-insensitive, so a feature named
                    // "BUTO_Fog" matches "buto".
                    string name = feature.name.ToLower();
                    // 扩展剔除名单：去除 Buto, Haze, 以及其他可能改变画质的后处理层
                    if (name.Contains("buto") || name.Contains("haze") || name.Contains("beautify") || 
                        name.Contains("lowres") || name.Contains("vhs") || name.Contains("scattering"))
                    {
                        // This changes the active pipeline's renderer data at runtime, so it
                        // affects every camera that uses that renderer.
                        feature.SetActive(false);
                    }
                }
            }
        }
    }
}
