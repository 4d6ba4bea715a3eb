/*
 * Gives every test a clean host. The constructor resets the engine loop, points the config folder
 * at a fresh temp directory, pins the UI culture to en-US and routes console output into the
 * buffer that Log reads. Dispose undoes each of these. The helpers that press keys or click
 * buttons run exactly one frame afterwards, so the plug-in has handled the input before the test
 * checks it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine and config folder, loads plug-ins the way the host does
/// (a component on the manager object, before the game's scene), and undoes every patch after.
/// </summary>
public abstract class PluginHost : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected PluginHost()
    {
        EngineLoop.Reset();
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        Console.SetOut(log);
    }

    protected string Log => log.ToString();

    /// <summary>
    /// Adding the component to a fresh manager object wakes the plug-in before Start calls
    /// GameScene.Build, as the host does.
    /// </summary>
    protected static T Load<T>() where T : BaseUnityPlugin => new GameObject("BepInEx_Manager").AddComponent<T>();

    /// <summary>Loads the plug-in, builds the game's scene and runs the first frame.</summary>
    protected static T Start<T>() where T : BaseUnityPlugin
    {
        var plugin = Load<T>();
        YAPYAP.GameScene.Build();
        EngineLoop.Frame();
        return plugin;
    }

    protected static void Frames(int count) { for (int i = 0; i < count; i++) EngineLoop.Frame(); }

    protected static void Press(KeyCode key)
    {
        Input.PressKey(key);
        EngineLoop.Frame();
    }

    protected static void Click(string name)
    {
        // Invokes the button's listeners directly instead of simulating a pointer, then runs a
        // frame so the UI shows the result.
        GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        EngineLoop.Frame();
    }

    protected static void WriteConfig(string guid, string text)
    {
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, guid + ".cfg"), text);
    }

    protected static string ReadConfig(string guid) => File.ReadAllText(Path.Combine(Paths.ConfigPath, guid + ".cfg"));

    protected static void SetStatic(Type type, string field, object value)
        => type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    protected static bool IsPatchedBy(MethodBase method, string owner)
        => Harmony.GetPatchInfo(method)?.Owners.Contains(owner) == true;

    public void Dispose()
    {
        EngineLoop.Reset();
        // Called with no id, UnpatchAll removes patches from every owner, not only "tests", so a
        // plug-in's patches do not carry into the next test.
        new Harmony("tests").UnpatchAll();
        Console.SetOut(console);
        if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
    }
}
