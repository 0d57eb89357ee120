/*
 * Holds the player's volume, display, accessibility and first-run choices in one instance that
 * survives scene loads. Awake loads them from PlayerPrefs and pushes display settings and master
 * volume to the engine. Each public setter changes its fields, applies anything with engine
 * effects, then calls SaveSettings. SaveSettings writes every value, flushes PlayerPrefs and
 * raises OnSettingsChanged so listeners can read the new values through the getters. Only master
 * volume reaches AudioListener here; the music, effects and interface levels are stored and
 * exposed through getters.
 */
using System;
using UnityEngine;

namespace LorreLin.Settings
{
    /// <summary>
    /// Persistent Singleton Manager handling cross-scene audio, graphics states,
    /// volume levels (0.0 to 1.0), 
    /// and automatic PlayerPrefs saving/loading.
    /// </summary>
    public class SettingsManager : MonoBehaviour
    {
        public static SettingsManager Instance { get; private set; }

        /// <summary>
        /// Static, so subscribers need no instance reference; raised after every save, including
        /// saves that change a single value.
        /// </summary>
        public static event Action OnSettingsChanged;

        // --- Public API / Getters ---
        public float MasterVolume => masterVolume;
        public float MusicVolume => musicVolume;
        public float SfxVolume => sfxVolume;
        public float UiVolume => uiVolume;
        public bool MuteOnFocusLost => muteOnFocusLost;
        public bool ReducedFlashing => reducedFlashing;
        public float ScreenShakeMultiplier => screenShakeMultiplier;
        public bool HasCompletedFirstRunSetup => hasCompletedFirstRunSetup;

        public FullScreenMode ScreenMode => screenMode;
        public bool VSyncEnabled => vSyncEnabled;
        public int TargetFrameRate => targetFrameRate;

        /// <summary>
        /// These inspector defaults match the fallbacks in LoadAllSettings, but Awake overwrites
        /// them with loaded values.
        /// </summary>
        [Header("Audio (0.0 to 1.0)")]
        [SerializeField] private float masterVolume = 1.0f;
        [SerializeField] private float musicVolume = 0.8f;
        [SerializeField] private float sfxVolume = 1.0f;
        [SerializeField] private float uiVolume = 0.9f;
        [SerializeField] private bool muteOnFocusLost = true;

        [Header("Graphics")]
        [SerializeField] private FullScreenMode screenMode = FullScreenMode.FullScreenWindow;
        [SerializeField] private int resolutionIndex = 0;
        [SerializeField] private bool vSyncEnabled = true;
        [SerializeField] private int targetFrameRate = 60;

        [Header("Accessibility & Photosensitivity")]
        [Tooltip("When enabled, removes rapid screen flashes, strobe lighting, and fast cursor blinks")]
        [SerializeField] private bool reducedFlashing = false;
        /// <summary>
        /// Kept in 0..1 by SetScreenShakeMultiplier, so a request of 1.5 is stored as 1.
        /// </summary>
        [SerializeField] private float screenShakeMultiplier = 1.0f;

        [Header("First Run Status")]
        [SerializeField] private bool hasCompletedFirstRunSetup = false;

        // --- PlayerPrefs Keys ---
        private const string KeyMasterVol = "SB_Audio_Master";
        private const string KeyMusicVol = "SB_Audio_Music";
        private const string KeySfxVol = "SB_Audio_SFX";
        private const string KeyUiVol = "SB_Audio_UI";
        private const string KeyMuteFocus = "SB_Audio_MuteFocus";

        private const string KeyScreenMode = "SB_Gfx_ScreenMode";
        private const string KeyVSync = "SB_Gfx_VSync";
        private const string KeyFPS = "SB_Gfx_FPS";

        private const string KeyReducedFlash = "SB_Access_ReducedFlash";
        private const string KeyScreenShake = "SB_Access_ScreenShake";
        private const string KeyFirstRun = "SB_FirstRunCompleted";

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                
                // Loading must come before both applies, because they read the fields it fills.
                LoadAllSettings();
                ApplyGraphics();
                ApplyAudio();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Unity calls this on focus gain and loss; pausing AudioListener halts listener playback
        /// until focus returns.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (muteOnFocusLost)
            {
                AudioListener.pause = !hasFocus;
            }
        }

        private void LoadAllSettings()
        {
            masterVolume = PlayerPrefs.GetFloat(KeyMasterVol, 1.0f);
            musicVolume = PlayerPrefs.GetFloat(KeyMusicVol, 0.8f);
            sfxVolume = PlayerPrefs.GetFloat(KeySfxVol, 1.0f);
            uiVolume = PlayerPrefs.GetFloat(KeyUiVol, 0.9f);
            // Booleans are stored as ints with 1 meaning true, so any other stored value reads as
            // false.
            muteOnFocusLost = PlayerPrefs.GetInt(KeyMuteFocus, 1) == 1;

            // The screen mode is stored as its int value and cast back to the enum.
            screenMode = (FullScreenMode)PlayerPrefs.GetInt(KeyScreenMode, (int)FullScreenMode.FullScreenWindow);
            vSyncEnabled = PlayerPrefs.GetInt(KeyVSync, 1) == 1;
            targetFrameRate = PlayerPrefs.GetInt(KeyFPS, 60);

            reducedFlashing = PlayerPrefs.GetInt(KeyReducedFlash, 0) == 1;
            screenShakeMultiplier = PlayerPrefs.GetFloat(KeyScreenShake, 1.0f);

            hasCompletedFirstRunSetup = PlayerPrefs.GetInt(KeyFirstRun, 0) == 1;
        }

        public void SaveSettings()
        {
            PlayerPrefs.SetFloat(KeyMasterVol, masterVolume);
            PlayerPrefs.SetFloat(KeyMusicVol, musicVolume);
            PlayerPrefs.SetFloat(KeySfxVol, sfxVolume);
            PlayerPrefs.SetFloat(KeyUiVol, uiVolume);
            PlayerPrefs.SetInt(KeyMuteFocus, muteOnFocusLost ? 1 : 0);

            PlayerPrefs.SetInt(KeyScreenMode, (int)screenMode);
            PlayerPrefs.SetInt(KeyVSync, vSyncEnabled ? 1 : 0);
            PlayerPrefs.SetInt(KeyFPS, targetFrameRate);

            PlayerPrefs.SetInt(KeyReducedFlash, reducedFlashing ? 1 : 0);
            PlayerPrefs.SetFloat(KeyScreenShake, screenShakeMultiplier);
            PlayerPrefs.SetInt(KeyFirstRun, hasCompletedFirstRunSetup ? 1 : 0);

            // Every key is rewritten and flushed on each save, even when a setter changed only one
            // value.
            PlayerPrefs.Save();
            OnSettingsChanged?.Invoke();
        }

        public void SetAudioVolumes(float master, float music, float sfx, float ui, bool muteFocus)
        {
            // Clamp01 keeps each level in 0..1 before it is applied or saved, e.g. 1.3 becomes 1
            // and -0.2 becomes 0.
            masterVolume = Mathf.Clamp01(master);
            musicVolume = Mathf.Clamp01(music);
            sfxVolume = Mathf.Clamp01(sfx);
            uiVolume = Mathf.Clamp01(ui);
            muteOnFocusLost = muteFocus;
            
            ApplyAudio();
            SaveSettings();
        }

        /// <summary>
        /// Only master volume is pushed to the engine; the other three levels are kept and read
        /// through their getters.
        /// </summary>
        private void ApplyAudio()
        {
            AudioListener.volume = masterVolume;
        }

        public void SetGraphics(FullScreenMode mode, bool vsync, int fps)
        {
            screenMode = mode;
            vSyncEnabled = vsync;
            // The frame rate is stored as given, with no range check.
            targetFrameRate = fps;
            
            ApplyGraphics();
            SaveSettings();
        }

        private void ApplyGraphics()
        {
            Screen.fullScreenMode = screenMode;
            // A count of 1 syncs each frame to the display refresh, while 0 turns syncing off so
            // Application.targetFrameRate governs pacing.
            QualitySettings.vSyncCount = vSyncEnabled ? 1 : 0;
            Application.targetFrameRate = targetFrameRate;
        }

        public void SetReducedFlashing(bool enabled)
        {
            reducedFlashing = enabled;
            SaveSettings();
        }

        public void SetScreenShakeMultiplier(float mult)
        {
            screenShakeMultiplier = Mathf.Clamp01(mult);
            SaveSettings();
        }

        /// <summary>
        /// Records the first-run flag and the flashing choice together in one save.
        /// </summary>
        public void MarkFirstRunComplete(bool enableReducedFlashing)
        {
            hasCompletedFirstRunSetup = true;
            reducedFlashing = enableReducedFlashing;
            SaveSettings();
        }

        /// <summary>
        /// Unlike the setters, this neither rewrites the other settings nor raises
        /// OnSettingsChanged.
        /// </summary>
        public void ResetFirstRunForTesting()
        {
            hasCompletedFirstRunSetup = false;
            reducedFlashing = false;
            PlayerPrefs.DeleteKey(KeyFirstRun);
            PlayerPrefs.DeleteKey(KeyReducedFlash);
            // This is the key LocalizationManager reads its saved language from.
            PlayerPrefs.SetInt("SB_SelectedLanguage", (int)Localization.Language.English); // Reset to English
            PlayerPrefs.Save();
        }
    }
}
