// Stand-in for Unity's render pipeline core (UnityEngine.Rendering) and URP
// (UnityEngine.Rendering.Universal): the pipeline asset, renderer data and features, the camera's
// URP data and volume profiles. They hold the settings that the plug-ins change; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; set; }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
            => (component = components.OfType<T>().FirstOrDefault()) != null;
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;

        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        /// <summary>
        /// min is ignored in this stub, so any value is kept; URP's MinFloatParameter keeps its
        /// value at or above min.
        /// </summary>
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        /// <summary>
        /// min and max are ignored in this stub; URP's ClampedFloatParameter clamps the value into
        /// that range.
        /// </summary>
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public ScriptableRendererData[] m_RendererDataList;
        public float renderScale = 1f;
        public int shadowCascadeCount = 1;
        public int mainLightShadowmapResolution = 2048;
        public bool supportsAdditionalLightShadows = true;
        public int additionalLightsShadowmapResolution = 2048;
        public bool fsrOverrideSharpness;
        public float fsrSharpness = 0.92f;
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures = new List<ScriptableRendererFeature>();
    }

    public class UniversalRendererData : ScriptableRendererData { }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        private bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;

        /// <summary>Called each frame while the feature is active, where it adds its passes.</summary>
        public virtual void AddRenderPasses() { }
    }

    public class FullScreenPassRendererFeature : ScriptableRendererFeature { }
    public class DecalRendererFeature : ScriptableRendererFeature { }

    public class ScreenSpaceAmbientOcclusion : ScriptableRendererFeature
    {
        public ScreenSpaceAmbientOcclusionSettings m_Settings = new ScreenSpaceAmbientOcclusionSettings();
    }

    public class ScreenSpaceAmbientOcclusionSettings
    {
        public bool Downsample;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
    }

    public class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }

    public class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
