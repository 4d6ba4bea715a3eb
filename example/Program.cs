// The mod loader's part, as BepInEx does it in the game: builds the stand-in game scene, adds every
// [BepInPlugin] class found in the plug-in DLLs beside this program to one manager object, and runs
// a frame for each line of standard input (see README.md for the commands).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using YAPYAP;

var manager = new GameObject("BepInEx_Manager");
foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
{
    Type[] types;
    try { types = Assembly.LoadFrom(file).GetTypes(); }
    catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException || e is FileLoadException) { continue; }
    foreach (var type in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
    {
        var info = type.GetCustomAttribute<BepInPlugin>();
        if (info == null) continue;
        Console.WriteLine($"[Info   :   BepInEx] Loading [{info.Name} {info.Version}]");
        manager.AddComponent(type);
    }
}

GameScene.Build();
// The game's first second of loading passes before the player can press anything.
for (int i = 0; i < 60; i++) EngineLoop.Frame();

GameObject hovered = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string command = parts.Length > 0 ? parts[0] : "", target = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
    switch (command)
    {
        case "key":
            if (Enum.TryParse(target, true, out KeyCode key)) Input.PressKey(key);
            else Console.WriteLine($"unknown key {target}");
            break;
        case "click":
            var button = Find<Button>(target);
            EventSystem.current?.SetSelectedGameObject(button?.gameObject);
            button?.onClick.Invoke();
            break;
        case "type":
            var field = Find<TMP_InputField>(target);
            field?.ActivateInputField();
            if (field != null) field.text = rest;
            break;
        case "choose":
            var dropdown = Find<TMP_Dropdown>(target);
            if (dropdown != null && int.TryParse(rest, out int index)) dropdown.value = index;
            break;
        case "hover":
            var pointer = new PointerEventData(EventSystem.current);
            if (hovered) foreach (var handler in hovered.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(pointer);
            hovered = Find<Transform>(target)?.gameObject;
            if (hovered) Input.mousePosition = hovered.transform.position;
            if (hovered) foreach (var handler in hovered.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(pointer);
            break;
        case "config":
            // As a config manager does: the plug-in's bound entry is set from the text.
            var setting = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var plugin = manager.GetComponents<BaseUnityPlugin>().FirstOrDefault(p => p.GetType().GetCustomAttribute<BepInPlugin>().GUID == target);
            if (plugin == null || setting.Length < 3) Console.WriteLine($"no plug-in {target}, or no SECTION KEY VALUE");
            else try { plugin.Config[setting[0], setting[1]].SetSerializedValue(setting[2]); }
                catch (KeyNotFoundException) { Console.WriteLine($"no config entry {setting[0]}/{setting[1]}"); }
            break;
    }
    EngineLoop.Frame();
    if (command == "show")
    {
        var shown = Find<Transform>(target);
        if (shown == null) continue;
        foreach (var text in shown.GetComponentsInChildren<TMP_Text>()) Console.WriteLine($"  {text.name}: {text.text}");
        foreach (var text in shown.GetComponentsInChildren<Text>()) Console.WriteLine($"  {text.name}: {text.text}");
    }
}

// End of input quits the game: every object is destroyed, so each plug-in's OnDestroy runs.
EngineLoop.Reset();

// The active object with that name that holds, or has a child holding, the component.
static T Find<T>(string name) where T : Component
{
    var found = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None)
        .Where(g => g.name == name).Select(g => g.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    if (found == null) Console.WriteLine($"no active {name} with a {typeof(T).Name}");
    return found;
}
