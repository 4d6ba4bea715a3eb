// Stand-in for the Unity engine's player loop: Awake, Start, Update, coroutines, the render step
// that runs active URP renderer features, and end-of-frame destruction. The host calls Frame().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of the given length.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Only Awake, Start, Update and OnDestroy are ever sent; OnEnable, OnDisable,
            // FixedUpdate and LateUpdate, which the engine also calls, are not.
            var behaviours = Object.Live.OfType<MonoBehaviour>().Where(Runs).ToList();
            foreach (var b in behaviours)
                if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours)
                if (Runs(b)) Send(b, "Update");
            foreach (var b in Object.Live.OfType<MonoBehaviour>().Where(b => b.coroutines.Count > 0).ToList())
            {
                if (!b.gameObject.activeInHierarchy) { b.StopAllCoroutines(); continue; }
                foreach (var c in b.coroutines.ToArray())
                    if (b.coroutines.Contains(c) && !Step(c)) b.coroutines.Remove(c);
            }
            Render();
            FlushDestroyed();
            Input.EndFrame();
        }

        /// <summary>Destroys every object, for a fresh scene.</summary>
        public static void Reset()
        {
            foreach (var root in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
                Object.DestroyImmediate(root);
            FlushDestroyed();
            foreach (var o in Object.Live.ToList()) Object.DestroyImmediate(o);
            Input.EndFrame();
        }

        private static bool Runs(MonoBehaviour b) => b && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        private static void Render()
        {
            if (!(GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp) || !urp || urp.m_RendererDataList == null) return;
            // Each active feature's AddRenderPasses runs once a frame with no renderer or camera,
            // whereas URP calls it for each camera it renders.
            foreach (var data in urp.m_RendererDataList.Where(d => d))
                foreach (var feature in data.rendererFeatures.Where(f => f && f.isActive).ToList())
                    feature.AddRenderPasses();
        }

        private static void FlushDestroyed()
        {
            while (PendingDestroy.Count > 0)
            {
                var batch = PendingDestroy.ToList();
                PendingDestroy.Clear();
                foreach (var o in batch) Object.DestroyImmediate(o);
            }
        }

        internal static bool Step(Coroutine c)
        {
            if (c.steppedFrame == Time.frameCount || Time.time < c.resumeAt) return true;
            c.steppedFrame = Time.frameCount;
            if (!c.routine.MoveNext()) return false;
            // Only WaitForSeconds delays; any other yield, a nested coroutine included, resumes
            // the next frame, whereas the engine waits for that coroutine to end.
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            return true;
        }

        /// <summary>Awakens every behaviour of an object and its active children that has not woken yet.</summary>
        internal static void Wake(GameObject go)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.awoken) Awaken(b);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Wake(child.gameObject);
        }

        internal static void Awaken(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void SendDestroy(MonoBehaviour b)
        {
            b.StopAllCoroutines();
            if (b.awoken && b) Send(b, "OnDestroy");
        }

        /// <summary>Calls a message method such as Update; an exception is logged and the frame goes on, as in the engine.</summary>
        private static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            try { method?.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine($"Exception in {b.GetType().Name}.{message}: {e.InnerException}"); }
        }
    }
}
