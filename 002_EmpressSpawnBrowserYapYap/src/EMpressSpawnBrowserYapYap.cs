/*
 * Builds a screen-space overlay in code after a short delay, then toggles it from the configured
 * key, freeing the cursor while it is open and releasing input focus when it closes. On first
 * open, the prefabs registered with Mirror's NetworkManager are sorted into three name-based
 * categories. Each category gets a sorted display list and a case-insensitive lookup. Opening the
 * panel, switching tabs, typing a search or pressing refresh all rebuild the visible rows from the
 * current tab's list and its saved query. Each row's button maps its name back to a prefab and
 * requests a spawn in front of the local pawn. Scale, position and scroll sensitivity are
 * reapplied every frame, so config edits take effect while the game runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Empress.SpawnBrowser.YapYap
{
    [BepInPlugin("com.empress.spawnbrowseryapyap", "EMpressSpawnBrowserYapYap", "1.0.2")]
    public class EMpressSpawnBrowserYapYap : BaseUnityPlugin
    {
        /// <summary>
        /// Set first thing in Awake, so the static Logger below is only usable after Awake has
        /// begun.
        /// </summary>
        internal static EMpressSpawnBrowserYapYap Instance { get; private set; }
        /// <summary>
        /// Hides the inherited instance Logger with a static one that forwards to the instance's
        /// log source, so any code in the class can log without an instance reference.
        /// </summary>
        internal static new BepInEx.Logging.ManualLogSource Logger => Instance._logger;
        private BepInEx.Logging.ManualLogSource _logger => base.Logger;

        /// <summary>
        /// Static, so the open state is shared by every instance of the plugin class; Update, the
        /// close button and Escape all flip it, and each pairs the flip with HideCanvas or
        /// ShowCanvas.
        /// </summary>
        private static bool _uiVisible;
        /// <summary>
        /// One saved query per tab, so switching tabs restores what was typed there before; an
        /// empty string means no filter.
        /// </summary>
        private string _searchEnemies = "";
        private string _searchValuables = "";
        private string _searchItems = "";
        /// <summary>
        /// 0 selects enemies, 1 valuables, and any other value items; SpawnObject,
        /// GetCurrentSearch, OnSearchChanged and RefreshCurrentTab all branch on it the same way.
        /// </summary>
        private int _tabIndex;
        /// <summary>
        /// Only becomes true after a pass that found a NetworkManager, so opening the panel retries
        /// discovery until one exists.
        /// </summary>
        private bool _discovered;

        /// <summary>
        /// Display lists hold the original prefab names, sorted; rows show these strings and hand
        /// them back to SpawnObject.
        /// </summary>
        private readonly List<string> _enemyNames = new List<string>();
        private readonly List<string> _valuableNames = new List<string>();
        private readonly List<string> _itemNames = new List<string>();
        /// <summary>
        /// Keyed by the lower-cased prefab name with a case-insensitive comparer, so names
        /// differing only in case share one entry and the first one found wins.
        /// </summary>
        private readonly Dictionary<string, NetworkIdentity> _enemyByKey = new Dictionary<string, NetworkIdentity>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, NetworkIdentity> _valuableByKey = new Dictionary<string, NetworkIdentity>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, NetworkIdentity> _itemByKey = new Dictionary<string, NetworkIdentity>(StringComparer.OrdinalIgnoreCase);

        private ConfigEntry<KeyCode> _toggleKey;
        private ConfigEntry<float> _scrollSpeed;
        private ConfigEntry<float> _uiScale;
        private ConfigEntry<Vector2> _uiPosition;

        private GameObject _canvasRoot;
        private Canvas _canvas;
        private GameObject _panelRoot;
        private ScrollRect _scrollRect;
        private Transform _contentContainer;
        private TextMeshProUGUI _titleText;
        private TextMeshProUGUI _statusText;
        private TextMeshProUGUI _countText;
        private Button _refreshButton;
        private GameObject _itemRowPrefab;
        private TMP_InputField _searchInput;
        
        private Button[] _tabButtons = new Button[4];
        /// <summary>
        /// Chosen once in InitializeCanvasDelayed; when it stays null, every text element keeps
        /// TextMeshPro's default font.
        /// </summary>
        private TMP_FontAsset _cachedFont;

        // --- HIGH CONTRAST RED ARSENAL ---
        private Color _bg = new Color(0.02f, 0.02f, 0.02f, 0.95f);
        private Color _bg2 = new Color(0.04f, 0.01f, 0.01f, 0.98f);
        private Color _fg = new Color(0.90f, 0.90f, 0.90f, 1f);
        private Color _mutedCol = new Color(0.60f, 0.60f, 0.65f, 0.8f);
        /// <summary>
        /// The accent marks the selected tab and the spawn buttons; the hover and disabled shades
        /// feed the buttons' color tints.
        /// </summary>
        private Color _accentBase = new Color(0.90f, 0f, 0f, 1f);
        private Color _accentHover = new Color(1f, 0.30f, 0.30f, 1f);
        private Color _accentDisabled = new Color(0.40f, 0.10f, 0.10f, 0.70f);

        private void Awake()
        {
            Instance = this;
            // DontDestroyOnLoad only applies to root objects, so the plugin object is detached
            // from any parent before the call.
            gameObject.transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(gameObject);

            // Config.Bind returns the stored value when the entry already exists, so these
            // defaults only apply to a fresh config file.
            _toggleKey = Config.Bind("Input", "ToggleKey", KeyCode.Insert, "Key to toggle the Spawn Browser UI.");
            _scrollSpeed = Config.Bind("UI", "ScrollSpeed", 35f, "Mouse wheel scroll sensitivity.");
            _uiScale = Config.Bind("UI", "UIScale", 1.00f, "Scale of the UI panel (0.5 to 2.0).");
            _uiPosition = Config.Bind("UI", "UIPosition", new Vector2(0f, 0f), "Custom offset position.");

            Logger.LogInfo("EMpressSpawnBrowserYapYap loaded. Press Insert to open/close.");
            StartCoroutine(InitializeCanvasDelayed());
        }

        /// <summary>
        /// Builds the UI on a coroutine instead of directly in Awake; until it finishes,
        /// _canvasRoot and the other UI fields are null.
        /// </summary>
        private IEnumerator InitializeCanvasDelayed()
        {
            // Waits half a second, so fonts loaded during that time are included in the search
            // below.
            yield return new WaitForSeconds(0.5f);
            
            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene, so font
            // assets are found without any scene object using them.
            var fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            _cachedFont = fonts.FirstOrDefault(f => f.name.Contains("Arial") || f.name.Contains("Liberation"));
            // If no name matches, any font is taken; with no fonts at all this stays null.
            if (_cachedFont == null) _cachedFont = fonts.FirstOrDefault(); 
            
            // Called once, so every UI reference the other methods use is created here.
            BuildCanvas();
        }

        /// <summary>
        /// Hides the panel if it is open, then destroys the canvas, which was kept across scenes on
        /// its own and is not a child of this object.
        /// </summary>
        private void OnDestroy()
        {
            if (_uiVisible) HideCanvas();
            if (_canvasRoot != null) Destroy(_canvasRoot);
        }

        /// <summary>
        /// Runs every frame. It handles the toggle key first, then the Escape key, then reapplies
        /// the config values to the UI.
        /// </summary>
        private void Update()
        {
            // When the panel opens, discovery runs before ShowCanvas, so the first refresh already
            // has the lists filled. The key is ignored until the delayed build has made the canvas.
            if (_canvasRoot != null && Input.GetKeyDown(_toggleKey.Value))
            {
                _uiVisible = !_uiVisible;
                if (_uiVisible)
                {
                    // Skipped once discovery has succeeded; the refresh button is the only other
                    // path that rescans.
                    if (!_discovered) DiscoverPrefabs();
                    ShowCanvas();
                    TakeCursor();
                }
                else
                {
                    HideCanvas();
                    RestoreCursor();
                }
            }

            // Runs in the same frame as an opening toggle, so the cursor is released at once.
            if (_uiVisible)
            {
                // Reasserts the unlocked, visible cursor every frame, so any other code that
                // relocks it while the panel is open is undone on the next frame.
                KeepCursorFree();
                // Escape closes the panel the same way as the toggle key and the close button.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    _uiVisible = false;
                    HideCanvas();
                    RestoreCursor();
                }
            }

            // Compares before assigning, so the scroll rect is only written when the config value
            // has changed.
            if (_scrollRect != null && _scrollRect.scrollSensitivity != _scrollSpeed.Value)
                _scrollRect.scrollSensitivity = _scrollSpeed.Value;
                
            // Config values override the layout from BuildCanvas every frame; for example, a
            // UIScale of 1.5 turns the 600 by 700 panel into 900 by 1050 reference units, scaled
            // around its centre pivot.
            if (_panelRoot != null)
            {
                var rt = _panelRoot.GetComponent<RectTransform>();
                
                // Real-time scaling and positioning via BepInEx Config
                rt.localScale = new Vector3(_uiScale.Value, _uiScale.Value, 1f);
                // This replaces the position set in BuildCanvas each frame, so UIPosition is an
                // offset from the screen centre.
                rt.anchoredPosition = _uiPosition.Value;
            }
        }

        /// <summary>
        /// Pushes this plugin onto the game's input focus stack when the manager exists, then
        /// unlocks and shows the cursor.
        /// </summary>
        private void TakeCursor()
        {
            if (YAPYAP.InputManager.Instance != null)
                YAPYAP.InputManager.Instance.AddToInputFocusStack(this);

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Writes the cursor state only when it differs, so nothing is assigned on frames where it
        /// is already free.
        /// </summary>
        private void KeepCursorFree()
        {
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            if (!Cursor.visible) Cursor.visible = true;
        }

        /// <summary>
        /// Pops this plugin from the focus stack that TakeCursor pushed it onto, so every close
        /// path must call it once after each open.
        /// </summary>
        private void RestoreCursor()
        {
            if (YAPYAP.InputManager.Instance != null)
                YAPYAP.InputManager.Instance.RemoveFromInputFocusStack(this);
        }

        /// <summary>
        /// Tab colours and rows are rebuilt on every open, so the panel shows the current lists and
        /// the saved query.
        /// </summary>
        private void ShowCanvas()
        {
            if (_canvasRoot) _canvasRoot.SetActive(true);
            UpdateTabVisuals();
            RefreshCurrentTab();
        }

        private void HideCanvas()
        {
            if (_canvasRoot) _canvasRoot.SetActive(false);
        }

        /// <summary>
        /// Clears all six collections first, so a rescan started from the refresh button replaces
        /// the old results instead of adding to them.
        /// </summary>
        private void DiscoverPrefabs()
        {
            _enemyNames.Clear(); _valuableNames.Clear(); _itemNames.Clear();
            _enemyByKey.Clear(); _valuableByKey.Clear(); _itemByKey.Clear();

            // Returns with empty lists and leaves _discovered false, so the next open tries again.
            if (NetworkManager.singleton == null)
            {
                Logger.LogWarning("NetworkManager.singleton is null - cannot discover prefabs.");
                return;
            }

            var spawnablePrefabs = NetworkManager.singleton.spawnPrefabs;
            
            // Entries that are null or have no NetworkIdentity are skipped, because a spawn
            // request needs the identity's asset id.
            foreach (var prefab in spawnablePrefabs)
            {
                if (prefab == null) continue;
                var identity = prefab.GetComponent<NetworkIdentity>();
                if (identity == null) continue;

                string originalName = prefab.name;
                // The key matches what SpawnObject derives from the display name, so a row's name
                // always finds its own entry.
                string lower = originalName.ToLowerInvariant();

                // The enemy words are checked first, so a name matching both groups counts as an
                // enemy. For example, "EnemyLoot" is an enemy, "LootCrate" is a valuable, and
                // "Lamp" falls through to items.
                if (originalName.ToLower().Contains("enemy") || originalName.ToLower().Contains("monster") || originalName.ToLower().Contains("creature"))
                {
                    // A later prefab whose lower-cased name is already a key is ignored, so both
                    // the display list and the lookup keep only the first one.
                    if (!_enemyByKey.ContainsKey(lower)) { _enemyByKey[lower] = identity; _enemyNames.Add(originalName); }
                }
                else if (originalName.ToLower().Contains("valuable") || originalName.ToLower().Contains("treasure") || originalName.ToLower().Contains("loot"))
                {
                    if (!_valuableByKey.ContainsKey(lower)) { _valuableByKey[lower] = identity; _valuableNames.Add(originalName); }
                }
                else
                {
                    if (!_itemByKey.ContainsKey(lower)) { _itemByKey[lower] = identity; _itemNames.Add(originalName); }
                }
            }
            
            // Sorted with the default string comparer, so rows appear alphabetically within each
            // tab.
            _enemyNames.Sort(); _valuableNames.Sort(); _itemNames.Sort();
            _discovered = true;
            Logger.LogInfo($"Discovered {_enemyNames.Count} enemies, {_valuableNames.Count} valuables, {_itemNames.Count} items.");
        }

        /// <summary>
        /// Looks the name up in the current tab's dictionary, so it depends on _tabIndex being the
        /// tab the row was built for.
        /// </summary>
        private void SpawnObject(string displayName)
        {
            if (!NetworkClient.active)
            {
                Logger.LogWarning("Not connected to a server - cannot spawn.");
                return;
            }

            // Lower-casing gives the same key that DiscoverPrefabs stored.
            string key = displayName.ToLowerInvariant();
            NetworkIdentity prefab = null;
            
            // A miss leaves prefab null, which the next check logs and stops on.
            if (_tabIndex == 0) _enemyByKey.TryGetValue(key, out prefab);
            else if (_tabIndex == 1) _valuableByKey.TryGetValue(key, out prefab);
            else _itemByKey.TryGetValue(key, out prefab);

            if (prefab == null)
            {
                Logger.LogWarning($"Could not find prefab for {displayName}");
                return;
            }

            // With no local pawn the request uses the world origin and no rotation.
            Vector3 spawnPos = Vector3.zero;
            Quaternion spawnRot = Quaternion.identity;

            if (YAPYAP.Pawn.LocalInstance != null)
            {
                var pawnTransform = YAPYAP.Pawn.LocalInstance.transform;
                // Two units along the pawn's forward and one up. For example, a pawn at (10, 0, 5)
                // facing +Z gives (10, 1, 7), and the spawn copies the pawn's rotation.
                spawnPos = pawnTransform.position + (pawnTransform.forward * 2f) + (Vector3.up * 1f);
                spawnRot = pawnTransform.rotation;
            }

            // The prefab is sent by its Mirror asset id. With no GameManager instance, nothing is
            // sent and nothing is logged.
            if (YAPYAP.GameManager.Instance != null)
            {
                YAPYAP.GameManager.Instance.CmdRequestSpawnNetworkPrefab(prefab.assetId, spawnPos, spawnRot);
                Logger.LogInfo($"Spawned {displayName} at {spawnPos}");
            }
        }

        /// <summary>
        /// The index is set before the search text is restored, because the input's change handler
        /// stores text under whichever tab is current. Otherwise restoring the text could overwrite
        /// the previous tab's saved query.
        /// </summary>
        private void SwitchTab(int index)
        {
            _tabIndex = index;
            UpdateTabVisuals();
            _searchInput.text = GetCurrentSearch();
            RefreshCurrentTab();
        }

        /// <summary>
        /// Only the three built tabs are tinted: the selected one gets the accent and the rest the
        /// dark background. The button's white normal tint leaves these colours unchanged.
        /// </summary>
        private void UpdateTabVisuals()
        {
            for (int i = 0; i < 3; i++)
            {
                if (_tabButtons[i] == null) continue;
                var img = _tabButtons[i].GetComponent<Image>();
                if (img)
                {
                    img.color = (i == _tabIndex) ? _accentBase : _bg2;
                }
            }
        }

        /// <summary>
        /// Returns the saved query for the current tab; any index other than 0 or 1 reads the items
        /// query.
        /// </summary>
        private string GetCurrentSearch()
        {
            if (_tabIndex == 0) return _searchEnemies;
            if (_tabIndex == 1) return _searchValuables;
            return _searchItems;
        }

        /// <summary>
        /// Saves the text under the current tab, then rebuilds the rows on every keystroke.
        /// </summary>
        private void OnSearchChanged(string val)
        {
            if (_tabIndex == 0) _searchEnemies = val;
            else if (_tabIndex == 1) _searchValuables = val;
            else _searchItems = val;
            RefreshCurrentTab();
        }

        /// <summary>
        /// Rebuilds all rows from scratch. It needs BuildCanvas to have run, because it uses the
        /// content container, row template and footer texts.
        /// </summary>
        private void RefreshCurrentTab()
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // is fine. The row template is a child of the panel, not of the content, so it
            // survives.
            foreach (Transform child in _contentContainer) Destroy(child.gameObject);

            var sourceList = _tabIndex == 0 ? _enemyNames : (_tabIndex == 1 ? _valuableNames : _itemNames);
            string search = GetCurrentSearch();
            // Case-insensitive substring match that keeps the source's sorted order; for example,
            // "bat" matches "EnemyBat" and "BATTERY", and an empty query keeps every name.
            var filtered = sourceList.Where(s => string.IsNullOrEmpty(search) || s.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            foreach (var name in filtered)
            {
                // The template is inactive, so each copy starts inactive and must be switched on.
                var row = Instantiate(_itemRowPrefab, _contentContainer);
                row.SetActive(true);

                // The first TextMeshPro found under the row is the label, since the row root has
                // none and the label precedes the button.
                row.GetComponentInChildren<TextMeshProUGUI>().text = name;
                string capturedName = name;
                // The name is captured per row, so each button spawns its own entry.
                row.GetComponentInChildren<Button>().onClick.AddListener(() => SpawnObject(capturedName));
            }

            // The status line stays blank unless the filter left nothing; the count shows the
            // number of filtered rows in every tab.
            _statusText.text = filtered.Count > 0 ? "" : "No items found.";
            _countText.text = $"{filtered.Count} items";
        }

        // --- UI BUILDER INTEGRATION ---

        private void BuildCanvas()
        {
            // Creates the whole panel tree in code, stores the references that later methods use,
            // and leaves the canvas inactive until ShowCanvas.
            _canvasRoot = new GameObject("SpawnBrowserCanvas_EMPRESS");
            DontDestroyOnLoad(_canvasRoot);
            _canvasRoot.layer = LayerMask.NameToLayer("UI");

            _canvas = _canvasRoot.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            
            // Uses the highest sorting order, with override, so this overlay is drawn above
            // canvases with lower orders.
            _canvas.sortingOrder = short.MaxValue;
            _canvas.overrideSorting = true;

            var scaler = _canvasRoot.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // A match value of 1 scales by height alone; for example, at 1440 pixels tall, each
            // reference unit becomes 1440 / 1080 ≈ 1.33 pixels.
            scaler.matchWidthOrHeight = 1f;

            // The raycaster lets clicks and the mouse wheel reach the buttons, input field and
            // scroll view on this canvas.
            _canvasRoot.AddComponent<GraphicRaycaster>();

            // Add standalone EventSystem
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                // Added only when no event system is current, and kept across scenes, so UI input
                // still works in scenes that have none.
                var esObj = new GameObject("EventSystem_EMPRESS");
                DontDestroyOnLoad(esObj);
                esObj.AddComponent<UnityEngine.EventSystems.EventSystem>();
                esObj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            }

            // A fixed 600 by 700 panel anchored at the screen centre; the header, tabs, search,
            // scroll area and footer are laid out inside it with fixed offsets.
            _panelRoot = CreateUIElement("Panel", _canvasRoot.transform);
            var panelRect = _panelRoot.GetComponent<RectTransform>();
            panelRect.anchorMin = new Vector2(0.5f, 0.5f);
            panelRect.anchorMax = new Vector2(0.5f, 0.5f);
            panelRect.pivot = new Vector2(0.5f, 0.5f);
            panelRect.sizeDelta = new Vector2(600f, 700f);
            
            // Positions loaded from BepInEx Config
            panelRect.anchoredPosition = _uiPosition.Value;

            var panelBg = _panelRoot.AddComponent<Image>();
            panelBg.color = _bg;
            
            var outline = _panelRoot.AddComponent<Outline>();
            outline.effectColor = new Color(0.5f, 0.1f, 0.1f, 0.5f);
            outline.effectDistance = new Vector2(2f, -2f);

            var header = CreateUIElement("Header", _panelRoot.transform);
            var headerRect = header.GetComponent<RectTransform>();
            headerRect.anchorMin = new Vector2(0f, 1f);
            headerRect.anchorMax = new Vector2(1f, 1f);
            headerRect.pivot = new Vector2(0.5f, 1f);
            // A width of -28 under stretched anchors insets 14 units per side, so on the 600-wide
            // panel the header is 572 wide, spanning 14 to 74 units below the top.
            headerRect.sizeDelta = new Vector2(-28, 60f);
            headerRect.anchoredPosition = new Vector2(0, -14);
            var headerHLayout = header.AddComponent<HorizontalLayoutGroup>();
            headerHLayout.childControlWidth = true; headerHLayout.childControlHeight = true;
            headerHLayout.childForceExpandWidth = false; headerHLayout.childForceExpandHeight = false;
            headerHLayout.spacing = 10f;

            _titleText = CreateTextMeshPro("Title", header.transform, "Empress Spawn Browser - YAPYAP", 16f, _fg);
            _titleText.fontStyle = FontStyles.Bold;
            _titleText.alignment = TextAlignmentOptions.MidlineLeft;
            // The title's flexible width takes the spare space, which pushes the close and refresh
            // buttons to the right edge.
            _titleText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

            var closeBtn = CreateButton("CloseButton", header.transform, "X");
            // Closes the same way as Escape: it clears the flag, hides the canvas and releases
            // focus.
            closeBtn.onClick.AddListener(() => { _uiVisible = false; HideCanvas(); RestoreCursor(); });
            var closeLayout = closeBtn.gameObject.AddComponent<LayoutElement>();
            closeLayout.preferredWidth = 36f; closeLayout.preferredHeight = 36f;

            _refreshButton = CreateButton("RefreshButton", header.transform, "REFRESH");
            // Rescans the prefabs even after a successful discovery, then rebuilds the current
            // tab.
            _refreshButton.onClick.AddListener(() => { DiscoverPrefabs(); RefreshCurrentTab(); });
            _refreshButton.gameObject.AddComponent<LayoutElement>().preferredWidth = 90f;

            var tabBar = CreateUIElement("TabBar", _panelRoot.transform);
            var tabBarRect = tabBar.GetComponent<RectTransform>();
            tabBarRect.anchorMin = new Vector2(0f, 1f);
            tabBarRect.anchorMax = new Vector2(1f, 1f);
            tabBarRect.pivot = new Vector2(0.5f, 1f);
            tabBarRect.sizeDelta = new Vector2(-28, 40f);
            // Sits 80 units below the top with a height of 40, so it ends 120 down; the search box
            // starts at 130.
            tabBarRect.anchoredPosition = new Vector2(0, -80);
            var tabHLayout = tabBar.AddComponent<HorizontalLayoutGroup>();
            tabHLayout.childControlWidth = true; tabHLayout.childControlHeight = true;
            tabHLayout.childForceExpandWidth = true; tabHLayout.childForceExpandHeight = false;
            tabHLayout.spacing = 10f;

            string[] tabLabels = { "ENEMIES", "VALUABLES", "ITEMS", "" };
            // Each lambda captures its own copy of the index, so every button switches to its own
            // tab.
            for (int i = 0; i < 3; i++)
            {
                int idx = i;
                _tabButtons[i] = CreateButton($"Tab{idx}", tabBar.transform, tabLabels[i]);
                _tabButtons[i].onClick.AddListener(() => SwitchTab(idx));
                _tabButtons[i].gameObject.AddComponent<LayoutElement>().preferredHeight = 26f;
            }

            var searchContainer = CreateUIElement("Search", _panelRoot.transform);
            var searchRect = searchContainer.GetComponent<RectTransform>();
            searchRect.anchorMin = new Vector2(0f, 1f);
            searchRect.anchorMax = new Vector2(1f, 1f);
            searchRect.pivot = new Vector2(0.5f, 1f);
            searchRect.sizeDelta = new Vector2(-28, 40f);
            // Spans 130 to 170 units below the top; the scroll area starts 180 down, leaving a
            // 10-unit gap.
            searchRect.anchoredPosition = new Vector2(0, -130);
            
            var searchBg = searchContainer.AddComponent<Image>();
            searchBg.color = _bg2;
            // The input field edits the text object created next and reports each change to
            // OnSearchChanged.
            _searchInput = searchContainer.AddComponent<TMP_InputField>();

            var searchText = CreateTextMeshPro("Text", searchContainer.transform, "", 14f, _fg);
            searchText.alignment = TextAlignmentOptions.MidlineLeft;
            var searchTextRect = searchText.GetComponent<RectTransform>();
            searchTextRect.anchorMin = Vector2.zero; searchTextRect.anchorMax = Vector2.one;
            searchTextRect.offsetMin = new Vector2(10, 0); searchTextRect.offsetMax = new Vector2(-10, 0);
            _searchInput.textComponent = searchText;
            _searchInput.onValueChanged.AddListener(OnSearchChanged);

            var scrollContainer = CreateUIElement("Scroll", _panelRoot.transform);
            _scrollRect = scrollContainer.AddComponent<ScrollRect>();
            var scrollRect = scrollContainer.GetComponent<RectTransform>();
            scrollRect.anchorMin = Vector2.zero;
            scrollRect.anchorMax = Vector2.one;
            scrollRect.offsetMin = new Vector2(14f, 60f);
            // Fills the panel between 14-unit side insets, from 60 units above the bottom (footer
            // top: 14 + 46) to 180 units below the top.
            scrollRect.offsetMax = new Vector2(-14f, -180f); 

            var viewport = CreateUIElement("Viewport", scrollContainer.transform);
            var viewportRect = viewport.GetComponent<RectTransform>();
            viewportRect.anchorMin = Vector2.zero; viewportRect.anchorMax = Vector2.one;
            viewportRect.sizeDelta = Vector2.zero;
            // The mask clips rows to the viewport, so rows scrolled out of view are not drawn over
            // the search box or footer.
            viewport.AddComponent<RectMask2D>();
            var viewportBg = viewport.AddComponent<Image>();
            // The fully transparent image still receives pointer events, so the wheel scrolls even
            // over empty space between rows.
            viewportBg.color = new Color(0, 0, 0, 0f);
            _scrollRect.viewport = viewportRect;

            var content = CreateUIElement("Content", viewport.transform);
            _contentContainer = content.transform;
            var contentRect = content.GetComponent<RectTransform>();
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = new Vector2(1f, 1f);
            contentRect.pivot = new Vector2(0.5f, 1f);
            contentRect.sizeDelta = new Vector2(0, 0);
            // Stacks rows top-down with 2 units of spacing. The fitter sizes the content to its
            // preferred height, for example 20 rows of 30 give 20 × 30 + 19 × 2 = 638 units to
            // scroll through.
            var contentLayout = content.AddComponent<VerticalLayoutGroup>();
            contentLayout.childControlWidth = true; contentLayout.childControlHeight = true;
            contentLayout.childForceExpandWidth = true; contentLayout.childForceExpandHeight = false;
            contentLayout.spacing = 2f;
            var contentFitter = content.AddComponent<ContentSizeFitter>();
            contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            _scrollRect.content = contentRect;
            _scrollRect.horizontal = false; _scrollRect.vertical = true;
            _scrollRect.scrollSensitivity = _scrollSpeed.Value;

            var footer = CreateUIElement("Footer", _panelRoot.transform);
            var footerRect = footer.GetComponent<RectTransform>();
            footerRect.anchorMin = new Vector2(0f, 0f);
            footerRect.anchorMax = new Vector2(1f, 0f);
            footerRect.pivot = new Vector2(0.5f, 0f);
            // The footer is 46 units tall and 14 up from the bottom edge; status text fills the
            // left half and the count fills the right half.
            footerRect.sizeDelta = new Vector2(-28, 46f);
            footerRect.anchoredPosition = new Vector2(0, 14);

            _statusText = CreateTextMeshPro("Status", footer.transform, "", 12f, Color.yellow);
            _statusText.alignment = TextAlignmentOptions.BottomLeft;
            var statusRect = _statusText.GetComponent<RectTransform>();
            statusRect.anchorMin = new Vector2(0f, 0f); statusRect.anchorMax = new Vector2(0.5f, 1f);
            statusRect.sizeDelta = Vector2.zero;

            _countText = CreateTextMeshPro("Count", footer.transform, "", 12f, _mutedCol);
            _countText.alignment = TextAlignmentOptions.BottomRight;
            var countRect = _countText.GetComponent<RectTransform>();
            countRect.anchorMin = new Vector2(0.5f, 0f); countRect.anchorMax = new Vector2(1f, 1f);
            countRect.sizeDelta = Vector2.zero;

            CreateItemRowPrefab();
            // The canvas is hidden once building is done; ShowCanvas is the only thing that
            // activates it.
            _canvasRoot.SetActive(false);
        }

        /// <summary>
        /// Builds an inactive row template that RefreshCurrentTab clones once per name: a
        /// stretching label plus an 80-unit spawn button.
        /// </summary>
        private void CreateItemRowPrefab()
        {
            // Parented under the panel rather than the content, so clearing rows never destroys
            // it, and being inactive keeps it hidden and out of layout.
            _itemRowPrefab = CreateUIElement("RowPrefab", _panelRoot.transform);
            _itemRowPrefab.SetActive(false);
            // Gives each row a preferred height of 30, which the content's vertical layout uses to
            // stack the rows.
            _itemRowPrefab.AddComponent<LayoutElement>().preferredHeight = 30f;
            var hLayout = _itemRowPrefab.AddComponent<HorizontalLayoutGroup>();
            hLayout.childControlWidth = true; hLayout.childControlHeight = true;
            hLayout.spacing = 10f;

            var nameObj = CreateUIElement("Label", _itemRowPrefab.transform);
            var nameRect = nameObj.GetComponent<RectTransform>();
            nameRect.sizeDelta = new Vector2(300f, 30f);
            var nameText = nameObj.AddComponent<TextMeshProUGUI>();
            nameText.text = "Item";
            nameText.fontSize = 14f;
            nameText.color = _fg;
            nameText.alignment = TextAlignmentOptions.MidlineLeft;
            nameText.raycastTarget = false;
            if (_cachedFont != null) nameText.font = _cachedFont;
            nameObj.AddComponent<LayoutElement>().flexibleWidth = 1f;

            var spawnBtnObj = CreateUIElement("Spawn", _itemRowPrefab.transform);
            spawnBtnObj.GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 26f);
            var spawnImg = spawnBtnObj.AddComponent<Image>();
            spawnImg.color = _accentBase;
            var spawnBtn = spawnBtnObj.AddComponent<Button>();
            spawnBtn.transition = Selectable.Transition.ColorTint;
            // The button's image is already the accent colour, so white as the normal tint shows
            // it unchanged; hover and press shift it through the other colours.
            spawnBtn.colors = new ColorBlock { normalColor = Color.white, highlightedColor = _accentHover, pressedColor = _bg2, selectedColor = _accentHover, disabledColor = _accentDisabled, colorMultiplier = 1f, fadeDuration = 0.1f };

            var btnTextObj = new GameObject("Text");
            btnTextObj.transform.SetParent(spawnBtnObj.transform, false);
            var btnTextRect = btnTextObj.AddComponent<RectTransform>();
            btnTextRect.anchorMin = Vector2.zero; btnTextRect.anchorMax = Vector2.one;
            btnTextRect.sizeDelta = Vector2.zero;
            var btnText = btnTextObj.AddComponent<TextMeshProUGUI>();
            btnText.text = "SPAWN";
            btnText.fontSize = 12f;
            btnText.color = _fg;
            btnText.alignment = TextAlignmentOptions.Center;
            btnText.fontStyle = FontStyles.Bold;
            btnText.raycastTarget = false;
            if (_cachedFont != null) btnText.font = _cachedFont;
            spawnBtnObj.AddComponent<LayoutElement>().preferredWidth = 80f;
        }

        /// <summary>
        /// Every UI element here starts from this: a named object with a RectTransform, parented
        /// under the given transform.
        /// </summary>
        private GameObject CreateUIElement(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Passing false keeps the local position, rotation and scale as set, instead of
            // adjusting them to preserve the world transform under the new parent.
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// Makes a button with a dark background and a centred label; callers attach the click
        /// listener and any layout sizes.
        /// </summary>
        private Button CreateButton(string name, Transform parent, string label)
        {
            var btnObj = CreateUIElement(name, parent);
            var btnImg = btnObj.AddComponent<Image>();
            btnImg.color = _bg2;
            var btn = btnObj.AddComponent<Button>();
            btn.transition = Selectable.Transition.ColorTint;
            btn.colors = new ColorBlock { normalColor = Color.white, highlightedColor = _accentHover, pressedColor = _accentBase, selectedColor = _accentBase, disabledColor = _accentDisabled, colorMultiplier = 1f, fadeDuration = 0.1f };

            var txt = CreateTextMeshPro("Text", btnObj.transform, label, 12f, _fg);
            txt.alignment = TextAlignmentOptions.Center;
            txt.GetComponent<RectTransform>().anchorMin = Vector2.zero; txt.GetComponent<RectTransform>().anchorMax = Vector2.one;
            btnObj.AddComponent<LayoutElement>();
            return btn;
        }

        /// <summary>
        /// Makes a text element that stretches to fill its parent, using the cached font when one
        /// was found.
        /// </summary>
        private TextMeshProUGUI CreateTextMeshPro(string name, Transform parent, string text, float size, Color color)
        {
            var go = CreateUIElement(name, parent);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero;
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = text; tmp.fontSize = size; tmp.color = color;
            tmp.alignment = TextAlignmentOptions.Center;
            // Text is not a raycast target, so clicks over a button's label still reach the button
            // beneath it.
            tmp.raycastTarget = false;
            if (_cachedFont != null) tmp.font = _cachedFont;
            return tmp;
        }
    }
}
