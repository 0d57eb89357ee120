/*
 * Drives the main menu buttons: starting play, opening settings, quitting, cycling the language,
 * and playing hover and click sounds scaled by the settings UI volume. Start and Quit share one
 * coroutine. It sets a transitioning flag, plays the click, flashes the cursor highlight, fires
 * exit animations on each active MenuTransitionElement, waits a real-time delay and then runs the
 * given action. Nothing here clears the flag afterwards, so Settings, further Start or Quit clicks
 * and hover sounds are ignored from then on. Start sets initial focus only when first-run setup is
 * done or unknown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using LorreLin.Settings;
using LorreLin.Localization;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// Main Menu Controller:
    /// Handles scene navigation with exit transitions, UI audio feedback,
    /// and opening the settings submenu.
    /// </summary>
    public class MainMenuController : MonoBehaviour
    {
        [Header("Scene Navigation")]
        [Tooltip("Name of the main gameplay scene to load upon starting")]
        [SerializeField] private string gameplaySceneName = "SampleScene";
        [Tooltip("Delay in seconds to allow exit animations and audio to complete before loading the next scene")]
        [SerializeField] private float transitionDuration = 0.6f;

        [Header("Navigation Focus")]
        [Tooltip("Initial button to focus when the menu opens (ensures keyboard and gamepad responsiveness)")]
        [SerializeField] private GameObject initialFocusButton;

        [Header("Settings Submenu")]
        [SerializeField] private SettingsMenuController settingsMenu;

        [Header("Audio Feedback")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip buttonHoverClip;
        [SerializeField] private AudioClip buttonClickClip;

        /// <summary>
        /// Set at the start of a transition and not cleared anywhere in this class, so it blocks a
        /// second scene load or quit during the delay.
        /// </summary>
        private bool isTransitioning;

        private void Awake()
        {
            // Automatically add AudioSource if not hooked up in Inspector
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    // Only a source added here gets playOnAwake turned off, so it stays silent
                    // until PlayOneShot; a source already on the object keeps its own setting.
                    audioSource = gameObject.AddComponent<AudioSource>();
                    audioSource.playOnAwake = false;
                }
            }
        }

        private void Start()
        {
            // Ensure OS cursor visibility and unlocked states in main menu
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (SettingsManager.Instance != null && !SettingsManager.Instance.HasCompletedFirstRunSetup)
            {
                // When SettingsManager is absent, this check falls through and focus is set below.
                // If a FirstRunPromptController is in the scene, it also shows in that case and
                // selects its own button one frame later, which overrides this selection.
                return; // Let modal prompt setup handle initial focus lock
            }

            // Set initial controller/keyboard focus on the first main menu button
            if (initialFocusButton != null && UnityEngine.EventSystems.EventSystem.current != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(initialFocusButton);
            }
        }

        /// <summary>
        /// Called by the [Play Game] button. Plays click SFX and transitions to gameplay.
        /// </summary>
        public void OnClickStart()
        {
            // Stops a second click from starting another coroutine and a second load during the
            // delay.
            if (isTransitioning) return;
            StartCoroutine(TransitionRoutine(() =>
            {
                if (!string.IsNullOrEmpty(gameplaySceneName))
                {
                    SceneManager.LoadScene(gameplaySceneName);
                }
            }));
        }

        /// <summary>
        /// Called by the [Settings] button. Opens the Settings Submenu.
        /// </summary>
        public void OnClickSettings()
        {
            if (isTransitioning) return;
            PlayClickSound();
            if (settingsMenu != null)
            {
                // Hands over the current selection, or null when no EventSystem exists.
                settingsMenu.OpenSettings(UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null);
            }
        }

        /// <summary>
        /// Called by the [Quit] button. Plays click SFX and exits the application.
        /// </summary>
        public void OnClickQuit()
        {
            if (isTransitioning) return;
            StartCoroutine(TransitionRoutine(() =>
            {
                Application.Quit();
            }));
        }

        /// <summary>
        /// Called by the language button. Switches to the next available language.
        /// </summary>
        public void OnClickCycleLanguage()
        {
            // Not blocked by isTransitioning, so the language can still change during an exit
            // transition; the click sound plays only when a LocalizationManager exists.
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.CycleNextLanguage();
                PlayClickSound();
            }
        }

        /// <summary>
        /// Public hook called by button selection events.
        /// Plays the hover sound unless a transition is in progress.
        /// </summary>
        public void PlayHoverSound()
        {
            if (isTransitioning) return;

            if (audioSource != null && buttonHoverClip != null)
            {
                // UiVolume is passed as PlayOneShot's volume scale; without a SettingsManager the
                // clip plays at full scale 1.
                float uiVol = SettingsManager.Instance != null ? SettingsManager.Instance.UiVolume : 1f;
                audioSource.PlayOneShot(buttonHoverClip, uiVol);
            }
        }

        /// <summary>
        /// Plays the confirmation click feedback.
        /// </summary>
        public void PlayClickSound()
        {
            // Unlike hover, there is no transition guard here, because TransitionRoutine calls
            // this right after setting the flag.
            if (audioSource != null && buttonClickClip != null)
            {
                float uiVol = SettingsManager.Instance != null ? SettingsManager.Instance.UiVolume : 1f;
                audioSource.PlayOneShot(buttonClickClip, uiVol);
            }
        }

        /// <summary>
        /// Executes graceful exit transition animations across all screen panels and elements,
        /// delays for smooth duration, then invokes scene navigation/actions.
        /// </summary>
        private IEnumerator TransitionRoutine(System.Action onComplete)
        {
            // Set before any yield, so a click later in the same frame already sees it.
            isTransitioning = true;

            // 1. Play button click confirmation feedback
            PlayClickSound();

            // 2. Trigger dynamic cursor click flash burst
            MenuCursorHighlight cursorHighlight = FindAnyObjectByType<MenuCursorHighlight>();
            if (cursorHighlight != null)
            {
                cursorHighlight.TriggerClickFlash();
            }

            // 3. Fire exit animations on all active registered elements
            MenuTransitionElement[] transitionElements = FindObjectsByType<MenuTransitionElement>(FindObjectsInactive.Exclude);
            // Only active elements were collected, so the exit animation plays on whatever is
            // visible at click time and inactive ones stay as they are.
            foreach (var element in transitionElements)
            {
                element.PlayExit();
            }

            // 4. Wait for transition to complete before changing scene
            yield return new WaitForSecondsRealtime(transitionDuration);

            // Runs after the full delay: for Start this is the scene load, for Quit it is
            // Application.Quit, which has no effect in the Editor.
            onComplete?.Invoke();
        }
    }
}
