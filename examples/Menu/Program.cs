// Does the engine's part for 002: builds the menu scene's objects, sets their serialized fields as the
// scene would, runs the frame loop, feeds keyboard and pointer input and prints what the menus did.
// Settings, language and bindings are kept in PlayerPrefs beside the program: a second run reads them back.
// `--reset` clears the first-run flag and the binding overrides first; `--quit` ends with Quit instead of Play
// (either one starts the menu's exit transition, after which the menu takes no more clicks).
using System;
using System.Linq;
using System.Reflection;
using LorreLin.Localization;
using LorreLin.Settings;
using LorreLin.UI.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Writes an instance field by name through reflection, public or not, looked up on the
    /// object's runtime type; a misspelled name makes GetField return null and the call throws
    /// NullReferenceException, so every field name passed below must match the component exactly.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    // Scene objects are built inactive and woken once their fields are set, as a loaded scene is.
    static GameObject Make(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Deactivated before it is parented, so it stays inactive in the hierarchy until the
        // caller turns it on.
        go.SetActive(false);
        // Passing false keeps the new object's local layout values instead of adjusting them to
        // hold its world position under the parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Returns the button still inactive: callers must activate it once its wiring is done, and
    /// until then its label child is not active in the hierarchy either.
    /// </summary>
    static Button MakeButton(string name, Transform parent, string labelKey)
    {
        var go = Make(name, parent);
        var button = go.AddComponent<Button>();
        go.AddComponent<MenuButtonHelper>();
        var label = Make(name + "Label", go.transform);
        label.AddComponent<TextMeshProUGUI>();
        // The localization key is written before the label is activated, so the LocalizedTMPText
        // already has it when it wakes.
        Set(label.AddComponent<LocalizedTMPText>(), "localizationKey", labelKey);
        label.SetActive(true);
        return button;
    }

    static TextMeshProUGUI MakeText(string name, Transform parent)
    {
        // Value texts are activated at once, but they sit under the inactive settings panel, so
        // they only wake when the panel is shown.
        var go = Make(name, parent);
        var text = go.AddComponent<TextMeshProUGUI>();
        go.SetActive(true);
        return text;
    }

    /// <summary>
    /// Stops early once a quit has been requested, so a Quit click ends any frame batch that is
    /// still running.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n && !Application.quitRequested; i++) EngineLoop.Frame(); }

    /// <summary>
    /// Gives "(none)" when nothing is selected, so the printout never fails on a null selection.
    /// </summary>
    static string Selected() => EventSystem.current.currentSelectedGameObject?.name ?? "(none)";

    /// <summary>
    /// The key is held down for one engine frame and released only after it, so that frame sees the
    /// press.
    /// </summary>
    static void Press(ButtonControl control) { control.Press(); EngineLoop.Frame(); control.Release(); }

    static void Main(string[] args)
    {
        Console.WriteLine($"PlayerPrefs file: {System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")}");

        var events = new GameObject("EventSystem");
        // Gives EventSystem.current, used below for selection, moves and pointer events, an
        // instance to refer to.
        events.AddComponent<EventSystem>();

        var actions = ScriptableObject.CreateInstance<InputActionAsset>();
        // Jump starts on keyboard W as binding index 0, the index that the display and rebinding
        // calls below use.
        var jump = actions.AddAction("Jump", "<Keyboard>/w");
        var managers = new GameObject("Managers");
        // The managers object is kept inactive while its components are added and the rebind
        // manager's action asset is set, so that asset is in place when they wake.
        managers.SetActive(false);
        managers.AddComponent<LocalizationManager>();
        var settings = managers.AddComponent<SettingsManager>();
        var rebind = managers.AddComponent<InputRebindManager>();
        Set(rebind, "inputActions", actions);
        managers.SetActive(true);

        // Runs after the managers woke and loaded their stored values, so the printout that
        // follows shows the cleared first-run flag and any bindings reset here.
        if (args.Contains("--reset"))
        {
            settings.ResetFirstRunForTesting();
            rebind.ResetAllBindings();
            Console.WriteLine("Reset the first-run flag and the binding overrides.");
        }

        Console.WriteLine($"\n== Loaded settings: master {settings.MasterVolume:0.00}, music {settings.MusicVolume:0.00}, sfx {settings.SfxVolume:0.00}, " +
                          $"mode {settings.ScreenMode}, vsync {settings.VSyncEnabled}, fps {settings.TargetFrameRate}, reduced flashing {settings.ReducedFlashing}, " +
                          $"first run done {settings.HasCompletedFirstRunSetup}, language {LocalizationManager.Instance.CurrentLanguage}");
        Console.WriteLine($"Applied: AudioListener.volume {AudioListener.volume:0.00}, Screen {Screen.fullScreenMode}, vSyncCount {QualitySettings.vSyncCount}, targetFrameRate {Application.targetFrameRate}");
        Console.WriteLine($"Jump binding: {jump.GetBindingDisplayString(0)}");

        // The menu canvas.
        var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        // The menu root stays inactive until all of the controller's fields below are set, so the
        // controller sees them when it wakes.
        var menu = Make("MainMenu", canvas);
        var menuController = menu.AddComponent<MainMenuController>();
        var audio = menu.AddComponent<AudioSource>();
        var play = MakeButton("PlayButton", menu.transform, "MENU_PLAY");
        var settingsButton = MakeButton("SettingsButton", menu.transform, "MENU_SETTINGS");
        var quit = MakeButton("QuitButton", menu.transform, "MENU_QUIT");
        var language = MakeButton("LanguageButton", menu.transform, "MENU_LANGUAGE");
        ((RectTransform)settingsButton.transform).anchoredPosition = new Vector2(0f, -100f);
        ((RectTransform)quit.transform).anchoredPosition = new Vector2(0f, -200f);
        // Navigation is explicit only along Play, Settings and Quit; Quit and the language button
        // keep their default navigation.
        play.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = settingsButton };
        settingsButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = play, selectOnDown = quit };
        // The Play button's entry animation is read back further down through its CanvasGroup
        // alpha and anchored x.
        var transition = play.gameObject.AddComponent<MenuTransitionElement>();
        play.onClick.AddListener(menuController.OnClickStart);
        quit.onClick.AddListener(menuController.OnClickQuit);
        language.onClick.AddListener(menuController.OnClickCycleLanguage);

        var cursor = Make("CursorHighlight", canvas);
        cursor.AddComponent<Image>();
        var highlight = cursor.AddComponent<MenuCursorHighlight>();

        // The settings panel with its rows.
        var panel = Make("SettingsPanel", canvas);
        var settingsMenu = panel.AddComponent<SettingsMenuController>();
        // Each row prefix names controller fields by convention: "masterVol" is written into
        // masterVolButton and masterVolValueText, so a prefix must match the
        // SettingsMenuController field names exactly.
        var rows = new[] { ("lang", "SETTINGS_LANGUAGE"), ("safeMode", "SETTINGS_SAFE_MODE"), ("masterVol", "SETTINGS_MASTER_VOLUME"),
                           ("musicVol", "SETTINGS_MUSIC_VOLUME"), ("sfxVol", "SETTINGS_SFX_VOLUME"), ("windowMode", "SETTINGS_WINDOW_MODE"), ("vsync", "SETTINGS_VSYNC") };
        foreach (var (row, titleKey) in rows)
        {
            var button = MakeButton(row + "Row", panel.transform, titleKey);
            button.gameObject.AddComponent<SettingRowInputForwarder>().controller = settingsMenu;
            // Each row is activated at once, but it only wakes when the settings panel is shown.
            button.gameObject.SetActive(true);
            Set(settingsMenu, row + "Button", button);
            Set(settingsMenu, row + "ValueText", MakeText(row + "Value", panel.transform));
        }
        var back = MakeButton("BackButton", panel.transform, "SETTINGS_BACK");
        back.onClick.AddListener(settingsMenu.CloseSettings);
        Set(settingsMenu, "backButton", back);
        Set(settingsMenu, "settingsPanel", panel);
        // Reads back the master volume row button stored by the loop, so it must run after that
        // loop; this lookup uses only NonPublic, so the field has to be non-public.
        Set(settingsMenu, "defaultFirstFocus", ((Button)settingsMenu.GetType().GetField("masterVolButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settingsMenu)).gameObject);
        settingsButton.onClick.AddListener(menuController.OnClickSettings);

        // The first-run prompt.
        var prompt = Make("FirstRunPrompt", canvas);
        var promptController = prompt.AddComponent<FirstRunPromptController>();
        var safe = MakeButton("EnableSafeModeButton", prompt.transform, "FIRSTRUN_ENABLE_SAFE");
        var normal = MakeButton("KeepNormalButton", prompt.transform, "FIRSTRUN_KEEP_NORMAL");
        safe.onClick.AddListener(promptController.OnClickEnableSafeMode);
        normal.onClick.AddListener(promptController.OnClickKeepNormal);
        Set(promptController, "promptPanel", prompt);
        Set(promptController, "enableSafeModeButton", safe.gameObject);
        Set(promptController, "keepNormalButton", normal.gameObject);
        // Closing the prompt hands focus to Play.
        Set(promptController, "defaultFocusAfterClose", play.gameObject);

        Set(menuController, "gameplaySceneName", "Gameplay");
        Set(menuController, "initialFocusButton", play.gameObject);
        Set(menuController, "settingsMenu", settingsMenu);
        Set(menuController, "audioSource", audio);
        // The clips get names so that the list of played sounds after the Play click can be read
        // by name.
        Set(menuController, "buttonHoverClip", AudioClip.Create("hover"));
        Set(menuController, "buttonClickClip", AudioClip.Create("click"));

        // The settings panel is left out on purpose: it stays hidden until the settings button
        // opens it.
        foreach (var go in new[] { menu, cursor, prompt }) go.SetActive(true);
        // Buttons wake only after their parents are active, so each one wakes with its hierarchy
        // already in place.
        foreach (var b in new[] { play, settingsButton, quit, language, safe, normal, back }) b.gameObject.SetActive(true);
        // A few frames let start-up work run before the first state is printed.
        Frames(3);

        Console.WriteLine("\n== Main menu");
        Console.WriteLine($"Labels: {play.GetComponentInChildren<TMP_Text>().text} / {settingsButton.GetComponentInChildren<TMP_Text>().text} / {quit.GetComponentInChildren<TMP_Text>().text}");
        Console.WriteLine($"First-run prompt shown: {prompt.activeSelf}; selected: {Selected()}");
        var canvasGroup = play.GetComponent<CanvasGroup>();
        Console.WriteLine($"Play button entering: alpha {canvasGroup.alpha:0.00}, x {((RectTransform)play.transform).anchoredPosition.x:0}");
        // Forty frames give the entry transition time to move the Play button from its printed
        // starting values.
        Frames(40);
        Console.WriteLine($"Play button entered: alpha {canvasGroup.alpha:0.00}, x {((RectTransform)play.transform).anchoredPosition.x:0}");

        // The prompt section runs only when the prompt is still active after start-up, which a
        // second run with stored settings may not show.
        if (prompt.activeSelf)
        {
            Console.WriteLine("\n== First-run prompt");
            EventSystem.current.SendMove(MoveDirection.Right);
            Console.WriteLine($"Move right: selected {Selected()}");
            EventSystem.current.SendMove(MoveDirection.Left);
            Console.WriteLine($"Move left: selected {Selected()}");
            // Invoking onClick directly takes the same path as a submitted click without going
            // through pointer or navigation input.
            normal.onClick.Invoke();
            Frames(20);
            // The stored flag is read straight from PlayerPrefs by key, to show that declining the
            // prompt also saved the first-run state.
            Console.WriteLine($"Declined safe mode: prompt shown {prompt.activeSelf}, reduced flashing {settings.ReducedFlashing}, " +
                              $"first run done {settings.HasCompletedFirstRunSetup}, stored flag {PlayerPrefs.GetInt("SB_FirstRunCompleted")}; selected {Selected()}");
        }

        Console.WriteLine("\n== Language");
        // One click moves to the next language, and the labels are read again to show that they
        // followed it.
        language.onClick.Invoke();
        Console.WriteLine($"Cycled to {LocalizationManager.Instance.CurrentLanguage}: {play.GetComponentInChildren<TMP_Text>().text} / {settingsButton.GetComponentInChildren<TMP_Text>().text}");
        // Shows what Get returns for a key that has no entry.
        Console.WriteLine($"Get(\"MISSING_KEY\") = {LocalizationManager.Instance.Get("MISSING_KEY")}");

        Console.WriteLine("\n== Hover and cursor highlight");
        // A pointer entering the settings button should move the selection to it; thirty frames
        // let the cursor highlight follow.
        EventSystem.current.SendPointerEnter(settingsButton.gameObject);
        Frames(30);
        Console.WriteLine($"Pointer on settings: selected {Selected()}; cursor at {cursor.transform.position}, size {((RectTransform)cursor.transform).sizeDelta}");
        // The flash is triggered directly, and its alpha is printed with the reduced-flashing
        // setting beside it so the two can be compared.
        highlight.TriggerClickFlash();
        var image = cursor.GetComponent<Image>();
        Console.WriteLine($"Click flash (reduced flashing {settings.ReducedFlashing}): colour alpha {image.color.a:0.00}");
        Frames(30);
        Console.WriteLine($"After flash: colour alpha {image.color.a:0.00}");

        Console.WriteLine("\n== Settings menu");
        settingsButton.onClick.Invoke();
        Frames(2);
        Console.WriteLine($"Opened: panel shown {panel.activeSelf}, selected {Selected()}, rows: " +
                          string.Join(" / ", rows.Select(r => Child(panel, r.Item1 + "Row").GetComponentInChildren<TMP_Text>().text)));
        // The master volume row is selected before editing begins, so the edit applies to the
        // selected row.
        EventSystem.current.SetSelectedGameObject(((Button)typeof(SettingsMenuController).GetField("masterVolButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settingsMenu)).gameObject);
        settingsMenu.OnClickMasterVolRow();
        Console.WriteLine($"Editing master volume: {settingsMenu.IsEditing}");
        // Two left steps then one right step lower the volume twice and raise it once; fifteen
        // frames pass before each move.
        foreach (var dir in new[] { MoveDirection.Left, MoveDirection.Left, MoveDirection.Right })
        {
            Frames(15);
            EventSystem.current.SendMove(dir);
            Console.WriteLine($"Step {dir}: master volume {settings.MasterVolume:0.00}, label {Label(panel, "masterVol")}");
        }
        // A real down-arrow press while editing shows whether editing keeps the selection on the
        // row or ends the edit.
        Press(Keyboard.current.downArrowKey);
        Console.WriteLine($"Down while editing: selected {Selected()}, editing {settingsMenu.IsEditing}");
        // Each row is put into edit mode directly and stepped once to the right; window mode,
        // vsync and the volumes then show in the applied engine values printed after the loop.
        foreach (var row in new[] { "windowMode", "vsync", "lang", "safeMode", "musicVol", "sfxVol" })
        {
            var rowObject = Child(panel, row + "Row").gameObject;
            settingsMenu.BeginEditRow(rowObject);
            Frames(15);
            EventSystem.current.SendMove(MoveDirection.Right);
            Console.WriteLine($"{row} right: {Label(panel, row)}");
        }
        // Called once, after the loop, for the last row that was put into edit mode.
        settingsMenu.EndEditRow();
        Console.WriteLine($"Applied: Screen {Screen.fullScreenMode}, vSyncCount {QualitySettings.vSyncCount}, AudioListener.volume {AudioListener.volume:0.00}");
        // Escape goes through the keyboard as a real press; two frames let the panel close before
        // its state is printed.
        Press(Keyboard.current.escapeKey);
        Frames(2);
        Console.WriteLine($"Escape: panel shown {panel.activeSelf}, selected {Selected()}");

        Console.WriteLine("\n== Input rebinding");
        Console.WriteLine($"Jump is bound to {jump.GetBindingDisplayString(0)}; press D to rebind");
        // The rebind waits for the next key, so pressing D right after it completes the rebind and
        // fires the success callback.
        rebind.StartRebinding(jump, 0, display => Console.WriteLine($"Rebound Jump to {display}"), () => Console.WriteLine("Rebind cancelled"));
        Press(Keyboard.current.dKey);
        // Reads the saved overrides string directly by key, which a second run loads back.
        Console.WriteLine($"Saved overrides: {PlayerPrefs.GetString("SB_Input_BindingOverrides")}");

        if (args.Contains("--quit"))
        {
            Console.WriteLine("\n== Quit");
            quit.onClick.Invoke();
            // Up to 100 frames; Frames stops early once the quit request is set, and the return
            // skips the Play section.
            Frames(100);
            Console.WriteLine($"Loop ended by quit: {Application.quitRequested}");
            return;
        }

        Console.WriteLine("\n== Play");
        play.onClick.Invoke();
        // Right after the click the scene is normally not loaded yet, because the exit transition
        // runs first; the clip names show which sounds the click played.
        Console.WriteLine($"Clicked play: scene loaded yet? {SceneManager.loadedSceneName ?? "no"}; sounds played: {string.Join(", ", audio.played.Select(p => p.clip.name))}");
        Frames(60);
        Console.WriteLine($"After the transition: scene {SceneManager.loadedSceneName}");

    }

    /// <summary>
    /// Searches only the direct children of the panel, which is where the rows and value texts are
    /// parented; First throws InvalidOperationException when no child has the name.
    /// </summary>
    static Transform Child(GameObject panel, string name) => panel.transform.Cast<Transform>().First(t => t.name == name);

    static string Label(GameObject panel, string row) => Child(panel, row + "Value").GetComponent<TMP_Text>().text;
}
