/*
 * Exercises the spawn-browser plug-in end to end. A test starts it, waits past the delay before
 * the canvas is built and opens the panel with Insert. It then reads rows, footer texts, cursor
 * and input-lock state, spawned clones, the log and the saved config. The helpers find UI parts by
 * object names under the panel, such as Search, Footer and Scroll/Viewport/Content. Prefabs come
 * from NetworkManager.singleton.spawnPrefabs, which already holds the scene's prefabs and which
 * AddPrefabs extends.
 */
using System.Linq;
using Empress.SpawnBrowser.YapYap;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;
using Xunit;

public class SpawnBrowserTests : PluginHost
{
    /// <summary>
    /// Also names the config file, since ReadConfig appends ".cfg".
    /// </summary>
    private const string Guid = "com.empress.spawnbrowseryapyap";

    /// <summary>
    /// _uiVisible is static and survives between tests, so it is cleared before each one.
    /// </summary>
    public SpawnBrowserTests() => SetStatic(typeof(EMpressSpawnBrowserYapYap), "_uiVisible", false);

    /// <summary>
    /// Includes inactive objects because the canvas is built hidden and GameObject.Find skips
    /// inactive ones; the result is null until the canvas exists.
    /// </summary>
    private static GameObject Canvas => Object.FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None).Select(c => c.gameObject).FirstOrDefault(g => g.name == "SpawnBrowserCanvas_EMPRESS");
    private static Transform Panel => Canvas.transform.Find("Panel");

    /// <summary>
    /// Row labels are read in child order, so assertions check both contents and sort order.
    /// </summary>
    private static string[] Rows => Panel.Find("Scroll/Viewport/Content").Cast<Transform>()
        .Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();

    private static string Footer(string part) => Panel.Find("Footer/" + part).GetComponent<TMP_Text>().text;

    private static EMpressSpawnBrowserYapYap Open()
    {
        var plugin = Start<EMpressSpawnBrowserYapYap>();
        // Forty frames plus the one run by Start is past the thirty-one after which the load test
        // first sees the canvas; an Insert pressed earlier is ignored.
        Frames(40);
        Press(KeyCode.Insert);
        return plugin;
    }

    private static void Search(string text)
    {
        Panel.Find("Search").GetComponent<TMP_InputField>().text = text;
        // The filter takes effect on the next frame, not when the text is set.
        EngineLoop.Frame();
    }

    private static void AddPrefabs(params string[] names)
    {
        foreach (var name in names)
            NetworkManager.singleton.spawnPrefabs.Add(new GameObject(name).AddComponent<NetworkIdentity>().gameObject);
    }

    [Fact]
    public void Load_BindsSettingsAndBuildsHiddenCanvasAfterHalfASecond()
    {
        Start<EMpressSpawnBrowserYapYap>();
        // Directly after start the canvas does not exist yet; thirty frames later it exists but is
        // inactive.
        Assert.Null(Canvas);

        Frames(30);

        Assert.False(Canvas.activeSelf);
        Assert.All(Canvas.GetComponentsInChildren<TMP_Text>(true), t => Assert.Equal("MainFont SDF", t.font.name));
        var config = ReadConfig(Guid);
        Assert.Contains("ToggleKey = Insert", config);
        Assert.Contains("ScrollSpeed = 35", config);
        Assert.Contains("UIScale = 1", config);
        Assert.Contains("UIPosition = 0, 0", config);
    }

    [Fact]
    public void ToggleKeyEscapeAndCloseButton_OpenAndClose()
    {
        Open();
        Assert.True(Canvas.activeSelf);
        Assert.Equal((CursorLockMode.None, true, true), (Cursor.lockState, Cursor.visible, InputManager.Instance.IsInputLocked));

        Press(KeyCode.Insert);
        Assert.Equal((false, false), (Canvas.activeSelf, InputManager.Instance.IsInputLocked));

        Press(KeyCode.Insert);
        Press(KeyCode.Escape);
        Assert.Equal((false, false), (Canvas.activeSelf, InputManager.Instance.IsInputLocked));

        Press(KeyCode.Insert);
        Click("CloseButton");
        Assert.Equal((false, false, CursorLockMode.Locked), (Canvas.activeSelf, InputManager.Instance.IsInputLocked, Cursor.lockState));
    }

    [Fact]
    public void EscapeWhileClosed_OrToggleBeforeTheCanvasIsBuilt_ChangesNothing()
    {
        Start<EMpressSpawnBrowserYapYap>();
        Press(KeyCode.Insert);
        Frames(40);
        // The Insert pressed before the canvas existed was not kept for later: after forty frames
        // the panel is still closed and the cursor still locked.
        Assert.Equal((CursorLockMode.Locked, false, false), (Cursor.lockState, Canvas.activeSelf, InputManager.Instance.IsInputLocked));

        Press(KeyCode.Escape);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Canvas.activeSelf));

        Press(KeyCode.Insert);
        Assert.True(Canvas.activeSelf);
    }

    [Fact]
    public void Discover_SortsPrefabsIntoTabsAndRefreshRescans()
    {
        Open();
        // Tab0 shows enemy names, Tab1 loot and valuables, Tab2 everything else, each sorted by
        // name.
        Assert.Equal(new[] { "EnemyGhost", "MonsterSlime" }, Rows);
        Click("Tab1");
        Assert.Equal(new[] { "LootBag", "TreasureChest", "ValuableVase" }, Rows);
        Click("Tab2");
        Assert.Equal(new[] { "Battery", "Flashlight", "Lamp" }, Rows);
        Assert.Equal("3 items", Footer("Count"));

        AddPrefabs("Candle");
        Click("RefreshButton");
        Assert.Equal(new[] { "Battery", "Candle", "Flashlight", "Lamp" }, Rows);
    }

    [Fact]
    public void Discover_ClassifiesByWordsEnemiesFirstAndDropsCaseDuplicates()
    {
        Start<EMpressSpawnBrowserYapYap>();
        AddPrefabs("EnemyLoot", "LootCrate", "creatureMole", "TREASUREMap", "lamp");
        Frames(40);
        Press(KeyCode.Insert);

        // EnemyLoot is listed with the enemies although it contains Loot, so enemy words take
        // precedence. creatureMole sorts before EnemyGhost and TREASUREMap after TreasureChest, so
        // both matching and sorting ignore case.
        Assert.Equal(new[] { "creatureMole", "EnemyGhost", "EnemyLoot", "MonsterSlime" }, Rows);
        Click("Tab1");
        Assert.Equal(new[] { "LootBag", "LootCrate", "TreasureChest", "TREASUREMap", "ValuableVase" }, Rows);
        Click("Tab2");
        // The added "lamp" is dropped as a case-insensitive duplicate, leaving one Lamp row.
        Assert.Equal(new[] { "Battery", "Flashlight", "Lamp" }, Rows);
    }

    [Fact]
    public void Discover_WithoutNetworkManager_WarnsAndRetriesOnNextOpen()
    {
        Start<EMpressSpawnBrowserYapYap>();
        var network = NetworkManager.singleton.gameObject;
        Object.DestroyImmediate(network.GetComponent<NetworkManager>());
        Frames(40);
        Press(KeyCode.Insert);
        Assert.Contains("NetworkManager.singleton is null - cannot discover prefabs.", Log);
        // With no singleton, the scan logs a warning and yields no rows.
        Assert.Empty(Rows);

        Press(KeyCode.Insert);
        network.AddComponent<NetworkManager>();
        AddPrefabs("EnemyBat");
        Press(KeyCode.Insert);

        // The new NetworkManager's list holds only EnemyBat, so a single row shows the scan ran
        // again on reopening instead of reusing earlier results.
        Assert.Single(Rows);
    }

    [Fact]
    public void Search_FiltersEachTabByItsOwnTextIgnoringCase()
    {
        Open();
        Click("Tab2");
        Search("LAM");
        Assert.Equal(new[] { "Lamp" }, Rows);
        // Status stays empty while results exist, and the count reads "1 items" with no singular
        // form.
        Assert.Equal(("", "1 items"), (Footer("Status"), Footer("Count")));

        Click("Tab0");
        // Tab0 keeps its own empty search text, so both of its rows still show.
        Assert.Equal(2, Rows.Length);
        Search("zzz");
        Assert.Empty(Rows);
        Assert.Equal(("No items found.", "0 items"), (Footer("Status"), Footer("Count")));

        Click("Tab2");
        // Switching back puts Tab2's stored text into the shared search field.
        Assert.Equal("LAM", Panel.Find("Search").GetComponent<TMP_InputField>().text);
        Assert.Equal(new[] { "Lamp" }, Rows);
    }

    [Fact]
    public void Spawn_InstantiatesThePrefabInFrontOfThePawn()
    {
        Open();
        Click("Tab2");
        Search("lamp");

        // After the search, the content holds only the Lamp row, so its button is the Spawn found
        // by name.
        Click("Spawn");

        var spawned = GameObject.Find("Lamp(Clone)");
        Assert.Equal(new Vector3(10f, 1f, 7f), spawned.transform.position);
        Assert.Contains("Spawned Lamp at (10.00, 1.00, 7.00)", Log);
    }

    [Fact]
    public void Spawn_WithoutPawnUsesOrigin_NotConnectedOrUnknownNameSpawnsNothing()
    {
        var plugin = Open();
        Object.DestroyImmediate(Pawn.LocalInstance.gameObject);
        Click("Spawn");
        // With no local pawn, the spawn uses the world origin; Tab0's first row is EnemyGhost.
        Assert.Equal(Vector3.zero, GameObject.Find("EnemyGhost(Clone)").transform.position);

        // SpawnObject is private, so reflection passes a name that matches no prefab.
        typeof(EMpressSpawnBrowserYapYap).GetMethod("SpawnObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(plugin, new object[] { "Nothing" });
        Assert.Contains("Could not find prefab for Nothing", Log);

        NetworkClient.active = false;
        Click("Spawn");
        Assert.Contains("Not connected to a server - cannot spawn.", Log);
        // Neither failed call spawned anything, so the EnemyGhost clone is the only clone.
        Assert.Single(Object.FindObjectsByType<NetworkIdentity>(FindObjectsSortMode.None), i => i.name.EndsWith("(Clone)"));
    }

    [Fact]
    public void ConfigChanges_ApplyToTheOpenPanelNextFrame()
    {
        var plugin = Open();

        plugin.Config["UI", "UIScale"].SetSerializedValue("1.5");
        plugin.Config["UI", "UIPosition"].SetSerializedValue("100, -50");
        plugin.Config["UI", "ScrollSpeed"].SetSerializedValue("80");
        // "fast" cannot be parsed as a number, so ScrollSpeed keeps 80, as the later assertion
        // shows.
        plugin.Config["UI", "ScrollSpeed"].SetSerializedValue("fast");
        // One frame is enough for the open panel to apply all three settings.
        EngineLoop.Frame();

        var panel = Panel.GetComponent<RectTransform>();
        Assert.Equal((new Vector3(1.5f, 1.5f, 1f), new Vector2(100f, -50f)), (panel.localScale, panel.anchoredPosition));
        Assert.Equal(80f, Panel.GetComponentInChildren<ScrollRect>().scrollSensitivity);
        Assert.Contains("UIScale = 1.5", ReadConfig(Guid));
    }
}
