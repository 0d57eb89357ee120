/*
 * Exercises the menu and settings layer inside the engine loop: localized lookups and labels,
 * settings and language saved across a restart, input rebinding with stored overrides, the
 * first-run prompt, the main menu's scene load and the settings rows. Each test builds its
 * components under one root through Add, which keeps a new object inactive until its private
 * fields are set by reflection, so the component wakes with those values. Restart destroys a
 * component's object and a later Add builds a new one, so anything seen afterwards must have come
 * back from PlayerPrefs under this test's own data path.
 */
using System;
using System.IO;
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
using Xunit;

public class LorreLinTests : IDisposable
{
    /// <summary>
    /// Spanish has only PLAY, so QUIT tests the English fallback, while NOPE, absent from the
    /// table, must come back as the key itself.
    /// </summary>
    const string Xml = "<Localization><Entry key=\"PLAY\"><English>PLAY</English><Spanish>JUGAR</Spanish></Entry>" +
                       "<Entry key=\"QUIT\"><English>QUIT</English></Entry></Localization>";

    /// <summary>
    /// Parent of every object a test makes, so destroying it in Dispose removes them all.
    /// </summary>
    readonly GameObject m_Root = new GameObject("Root");

    public LorreLinTests()
    {
        // Each test gets empty PlayerPrefs of its own.
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "lorrelin-tests", Guid.NewGuid().ToString());
        // The EventSystem exists before any menu wakes, so EventSystem.current is there for the
        // selection and move checks.
        new GameObject("EventSystem").transform.SetParent(m_Root.transform);
        m_Root.transform.GetChild(0).gameObject.AddComponent<EventSystem>();
    }

    public void Dispose() => UnityEngine.Object.Destroy(m_Root);

    /// <summary>
    /// Finds the field by name on the runtime type, public or not; a wrong name makes GetField
    /// return null, so SetValue throws and the test fails.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    T Add<T>(Action<T> setFields = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        // Inactive until setFields has run, so Awake and OnEnable see the injected fields rather
        // than their defaults.
        go.SetActive(false);
        go.transform.SetParent(m_Root.transform);
        var component = go.AddComponent<T>();
        setFields?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Every LocalizationManager here reads the Xml table above instead of its usual source.
    /// </summary>
    LocalizationManager Localization() => Add<LocalizationManager>(m => Set(m, "customXmlAsset", new TextAsset(Xml)));

    /// <summary>
    /// Destroys the whole object, so a later Add gets a new instance that must reload whatever the
    /// old one saved.
    /// </summary>
    static void Restart(Component c) => UnityEngine.Object.Destroy(c.gameObject);

    [Fact]
    public void Localization_GetFallsBackToEnglishThenKey_AndLabelsFollowTheLanguage()
    {
        var loc = Localization();
        var label = Add<TextMeshProUGUI>();
        // The label is switched off while LocalizedTMPText is added, so its key is set before the
        // component enables and looks up the text.
        label.gameObject.SetActive(false);
        Set(label.gameObject.AddComponent<LocalizedTMPText>(), "localizationKey", "PLAY");
        label.gameObject.SetActive(true);
        EngineLoop.Frame();

        loc.SetLanguage(Language.Spanish);
        Assert.Equal("JUGAR", label.text);
        Assert.Equal("QUIT", loc.Get("QUIT"));
        Assert.Equal("NOPE", loc.Get("NOPE"));

        // The asserts expect the cycle to wrap: two steps on from Spanish reach English, and one
        // step back from English reaches Thai.
        loc.CycleNextLanguage();
        loc.CycleNextLanguage();
        Assert.Equal(Language.English, loc.CurrentLanguage);
        loc.CyclePreviousLanguage();
        Assert.Equal(Language.Thai, loc.CurrentLanguage);
        // Back on English the label shows PLAY again, so labels follow cycling as well as
        // SetLanguage.
        Assert.Equal("PLAY", label.text);
    }

    [Fact]
    public void Localization_SavedLanguageIsRestoredOnlyAfterTheFirstRunThatSettingsStores()
    {
        var settings = Add<SettingsManager>();
        var loc = Localization();
        loc.SetLanguage(Language.Spanish);
        // No first run has been stored yet, so the Spanish choice must not be restored to the new
        // manager.
        Restart(loc);
        Assert.Equal(Language.English, Localization().CurrentLanguage);

        LocalizationManager.Instance.SetLanguage(Language.Spanish);
        // With the first run marked complete, the language chosen before the restart must come
        // back.
        settings.MarkFirstRunComplete(false);
        Restart(LocalizationManager.Instance);
        Assert.Equal(Language.Spanish, Localization().CurrentLanguage);
    }

    [Fact]
    public void Settings_AreAppliedAndSurviveARestart()
    {
        var settings = Add<SettingsManager>();
        // The reload below expects music at 1, so the 2 given here must be clamped to 1.
        settings.SetAudioVolumes(0.5f, 2f, 0.25f, 0.1f, false);
        settings.SetGraphics(FullScreenMode.Windowed, false, 144);
        settings.SetReducedFlashing(true);
        settings.SetScreenShakeMultiplier(0.3f);
        // Vsync off shows as vSyncCount 0, and all four engine values are applied at once, before
        // any restart.
        Assert.Equal((0.5f, FullScreenMode.Windowed, 0, 144), (AudioListener.volume, Screen.fullScreenMode, QualitySettings.vSyncCount, Application.targetFrameRate));

        Restart(settings);
        var reloaded = Add<SettingsManager>();
        Assert.Equal((0.5f, 1f, 0.25f, false), (reloaded.MasterVolume, reloaded.MusicVolume, reloaded.SfxVolume, reloaded.MuteOnFocusLost));
        Assert.Equal((FullScreenMode.Windowed, false, 144), (reloaded.ScreenMode, reloaded.VSyncEnabled, reloaded.TargetFrameRate));
        Assert.Equal((true, 0.3f), (reloaded.ReducedFlashing, reloaded.ScreenShakeMultiplier));
    }

    [Fact]
    public void Rebinding_CompletesWithThePressedKey_SavesLoadsAndResetsOverrides()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var jump = asset.AddAction("Jump", "<Keyboard>/w");
        var rebind = Add<InputRebindManager>(r => Set(r, "inputActions", asset));
        string shown = null;
        bool cancelled = false;

        // While listening for a key the action is disabled, so the old binding cannot fire
        // mid-rebind.
        rebind.StartRebinding(jump, 0, s => shown = s, () => cancelled = true);
        Assert.False(jump.enabled);
        // Pressing D completes the rebind: the display callback gets "D", the action is enabled
        // again and the override is saved as JSON under SB_Input_BindingOverrides.
        Keyboard.current.dKey.Press();
        Keyboard.current.dKey.Release();
        Assert.Equal("D", shown);
        Assert.True(jump.enabled);
        Assert.Equal("<Keyboard>/d", System.Text.Json.JsonDocument.Parse(PlayerPrefs.GetString("SB_Input_BindingOverrides"))
            .RootElement.GetProperty("bindings")[0].GetProperty("path").GetString());

        rebind.StartRebinding(jump, 0, s => shown = s, () => cancelled = true);
        // Escape cancels instead of binding, so the cancel callback runs and the binding stays D.
        Keyboard.current.escapeKey.Press();
        Keyboard.current.escapeKey.Release();
        Assert.True(cancelled);
        Assert.Equal("D", jump.GetBindingDisplayString(0));

        // A rebind started while another listens cancels the first: its action is enabled again and its caller told.
        var fire = asset.AddAction("Fire", "<Keyboard>/s");
        cancelled = false;
        rebind.StartRebinding(jump, 0, s => shown = s, () => cancelled = true);
        rebind.StartRebinding(fire, 0, s => shown = s, null);
        Assert.True(cancelled && jump.enabled && !fire.enabled);
        // Escape ends the Fire rebind still listening, so no listener remains before the restart.
        Keyboard.current.escapeKey.Press();
        Keyboard.current.escapeKey.Release();

        Restart(rebind);
        var fresh = ScriptableObject.CreateInstance<InputActionAsset>();
        var freshJump = fresh.AddAction("Jump", "<Keyboard>/w");
        // A fresh asset whose Jump action has the same default binding picks up the saved D when
        // the new manager loads.
        var reloaded = Add<InputRebindManager>(r => Set(r, "inputActions", fresh));
        Assert.Equal("D", freshJump.GetBindingDisplayString(0));
        // Resetting returns Jump to W and deletes the saved key instead of storing an empty set.
        reloaded.ResetAllBindings();
        Assert.Equal("W", freshJump.GetBindingDisplayString(0));
        Assert.False(PlayerPrefs.HasKey("SB_Input_BindingOverrides"));
    }

    [Fact]
    public void FirstRunPrompt_ShowsOnTheFirstRunOnly_AcceptStoresSafeMode()
    {
        var settings = Add<SettingsManager>();
        var safe = Add<Button>();
        var normal = Add<Button>();
        var prompt = Add<FirstRunPromptController>(p =>
        {
            Set(p, "enableSafeModeButton", safe.gameObject);
            Set(p, "keepNormalButton", normal.gameObject);
        });
        // After one frame the prompt is shown with the safe-mode button selected, and a right move
        // reaches the other button.
        EngineLoop.Frame();
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Same(safe.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.SendMove(MoveDirection.Right);
        Assert.Same(normal.gameObject, EventSystem.current.currentSelectedGameObject);

        prompt.OnClickEnableSafeMode();
        // The prompt is not expected to close at once, so thirty frames are run before checking it
        // is hidden.
        for (int i = 0; i < 30; i++) EngineLoop.Frame();
        Assert.False(prompt.gameObject.activeSelf);
        Assert.True(settings.ReducedFlashing);
        Assert.Equal(1, PlayerPrefs.GetInt("SB_FirstRunCompleted"));

        // A prompt built after the flag is stored hides itself on its first frame.
        var again = Add<FirstRunPromptController>();
        EngineLoop.Frame();
        Assert.False(again.gameObject.activeSelf);
    }

    [Fact]
    public void MainMenu_PlayLoadsTheSceneAfterTheTransition_WithTheClickSound()
    {
        Add<SettingsManager>();
        var clip = AudioClip.Create("click");
        var menu = Add<MainMenuController>(m =>
        {
            Set(m, "gameplaySceneName", "Level1");
            Set(m, "buttonClickClip", clip);
        });
        EngineLoop.Frame();
        menu.OnClickStart();
        // Start must not load the scene at once; after sixty frames Level1 is loaded and the click
        // clip is among the sounds the menu's AudioSource played.
        Assert.NotEqual("Level1", SceneManager.loadedSceneName);
        for (int i = 0; i < 60; i++) EngineLoop.Frame();
        Assert.Equal("Level1", SceneManager.loadedSceneName);
        Assert.Contains(menu.GetComponent<AudioSource>().played, p => p.clip == clip);
    }

    [Fact]
    public void SettingsMenu_RowsStepTheirValuesAndStopAtTheEnds()
    {
        var settings = Add<SettingsManager>();
        var masterRow = Add<Button>();
        var masterLabel = Add<TextMeshProUGUI>();
        var menu = Add<SettingsMenuController>(m =>
        {
            Set(m, "masterVolButton", masterRow);
            Set(m, "masterVolValueText", masterLabel);
        });
        // The forwarder hands the row's move events to the controller, which is how SendMove below
        // changes values while editing.
        masterRow.gameObject.AddComponent<SettingRowInputForwarder>().controller = menu;
        EngineLoop.Frame();

        menu.OnClickMasterVolRow();
        Assert.True(menu.IsEditing);
        EventSystem.current.SendMove(MoveDirection.Right);
        // A right move leaves master volume at 1, the top of its range.
        Assert.Equal(1f, settings.MasterVolume);
        for (int i = 0; i < 20; i++) EngineLoop.Frame();
        // One left step from 1 gives 0.99, so a step is 0.01, and the label shows it as 99%.
        EventSystem.current.SendMove(MoveDirection.Left);
        Assert.Equal(0.99f, settings.MasterVolume, 3);
        Assert.Contains("99%", masterLabel.text);
        // Minus 500 would go far below zero, but the value stops at 0.
        menu.AdjustMasterVolume(-500);
        Assert.Equal(0f, settings.MasterVolume);

        // Stepping the window mode back twice is expected to end on Windowed.
        menu.CycleWindowMode(-1);
        menu.CycleWindowMode(-1);
        Assert.Equal(FullScreenMode.Windowed, settings.ScreenMode);
    }
}
