/*
 * Shows a two-button dialog at launch until the settings singleton reports first-run setup done,
 * and records which button was chosen. Start resolves the panel and links the two buttons only to
 * each other. It then either hides the panel or shows it, and showing waits one frame before
 * selecting the safe-mode button. Either button plays the main menu's click sound and passes true
 * or false to MarkFirstRunComplete. ClosePrompt then hides the panel and moves selection to the
 * configured main-menu object. A missing SettingsManager counts as setup not done, so the dialog
 * appears.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LorreLin.Settings;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// Controls the first-run Safe Mode suggestion prompt shown upon game launch.
    /// Guarantees focus locking (Modal navigation) to ensure selectable options cannot be deselected
    /// by arrow keys or left analog stick. Removes itself once an option is chosen.
    /// </summary>
    public class FirstRunPromptController : MonoBehaviour
    {
        [Header("UI Panels")]
        [SerializeField] private GameObject promptPanel;       // Root modal panel containing the dialog
        [SerializeField] private GameObject enableSafeModeButton; // CTA: Enable Safe Mode (Recommended)
        [SerializeField] private GameObject keepNormalButton;     // CTA: Continue Normally
        [SerializeField] private GameObject defaultFocusAfterClose; // Play Game button to return focus to

        /// <summary>
        /// True only while the panel object itself is active; activeSelf ignores parents, so a
        /// panel under an inactive parent still reports true here.
        /// </summary>
        public bool IsPromptActive => promptPanel != null && promptPanel.activeSelf;

        private void Start()
        {
            // Fall back to this GameObject when no prompt panel is assigned
            if (promptPanel == null)
            {
                // With this fallback, hiding the panel deactivates this very object, so the whole
                // component goes inactive along with it.
                promptPanel = gameObject;
            }

            // Navigation is wired before the show-or-hide decision; ShowPromptForced wires it
            // again, so calling that method on its own later is enough.
            SetupModalNavigation();
            CheckAndDisplayPrompt();
        }

        /// <summary>
        /// Explicitly overrides Selectable navigation paths on both action buttons to loop directly
        /// to each other, trapping selection INSIDE the prompt modal at all times.
        /// </summary>
        private void SetupModalNavigation()
        {
            // Both buttons must be assigned, since with only one there is nothing to loop to; in
            // that case their existing navigation is left as it was.
            if (enableSafeModeButton == null || keepNormalButton == null)
                return;

            Button btnSafe = enableSafeModeButton.GetComponent<Button>();
            Button btnNorm = keepNormalButton.GetComponent<Button>();

            // Explicit mode follows only the listed targets. With up and down null, vertical input
            // does nothing, and left or right just swaps between the two buttons, so navigation
            // input cannot reach any other menu button.
            if (btnSafe != null && btnNorm != null)
            {
                // Loop navigation horizontally between the two buttons
                Navigation navSafe = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = btnNorm,
                    selectOnRight = btnNorm,
                    selectOnUp = null,
                    selectOnDown = null
                };
                btnSafe.navigation = navSafe;

                Navigation navNorm = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = btnSafe,
                    selectOnRight = btnSafe,
                    selectOnUp = null,
                    selectOnDown = null
                };
                btnNorm.navigation = navNorm;
            }
        }

        /// <summary>
        /// Shows the prompt ONLY if the first-run setup has not been completed yet.
        /// </summary>
        public void CheckAndDisplayPrompt()
        {
            // The panel is hidden only when a SettingsManager exists and reports setup done; when
            // no manager exists at this point, the prompt is shown.
            if (SettingsManager.Instance != null && SettingsManager.Instance.HasCompletedFirstRunSetup)
            {
                if (promptPanel != null)
                    promptPanel.SetActive(false);
            }
            else
            {
                ShowPromptForced();
            }
        }

        /// <summary>
        /// Forcefully presents the safe mode recommendation prompt and locks UI focus inside.
        /// </summary>
        public void ShowPromptForced()
        {
            if (promptPanel != null)
            {
                promptPanel.SetActive(true);
                SetupModalNavigation();

                // Yield 1 frame to let Unity rendering layout settle, then force UI hardware focus
                StartCoroutine(SetFocusCoroutine());
            }
        }

        private System.Collections.IEnumerator SetFocusCoroutine()
        {
            // Selecting in the same frame the panel turns on can happen before the hierarchy has
            // updated, so this waits exactly one frame.
            yield return null; // Wait one frame for layout/hierarchy activation updates

            if (enableSafeModeButton != null && EventSystem.current != null)
            {
                // Explicitly clear and re-assign to trigger hardware select highlight
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(enableSafeModeButton);
            }
        }

        /// <summary>
        /// Applies fail-safe Safe Mode configurations and dismisses prompt permanently.
        /// Bind this to the "Yes, Enable Safe Mode" button.
        /// </summary>
        public void OnClickEnableSafeMode()
        {
            // The sound comes from MainMenuController's AudioSource, so hiding the prompt right
            // afterwards does not cut it off.
            PlayClickSound();

            if (SettingsManager.Instance != null)
            {
                // The bool records which choice was taken: true here, false from
                // OnClickKeepNormal.
                SettingsManager.Instance.MarkFirstRunComplete(true);
            }

            ClosePrompt();
        }

        /// <summary>
        /// Keeps normal user settings and dismisses prompt permanently.
        /// Bind this to the "No, Keep Normal Settings" button.
        /// </summary>
        public void OnClickKeepNormal()
        {
            PlayClickSound();

            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.MarkFirstRunComplete(false);
            }

            ClosePrompt();
        }

        /// <summary>
        /// Unlocks focus lock, restores default menu focus to "Play Game", and closes panel.
        /// </summary>
        private void ClosePrompt()
        {
            // Unlock cursor parent so sliding highlight is free to travel
            MenuCursorHighlight highlight = Object.FindAnyObjectByType<MenuCursorHighlight>();
            // The lookup is by type on each close, so the first MenuCursorHighlight found in the
            // scene is the one that gets reset.
            if (highlight != null)
            {
                highlight.ResetToDefaultParent();
            }

            if (promptPanel != null)
            {
                promptPanel.SetActive(false);
            }

            // Restore focus back to default menu buttons on main screen
            if (defaultFocusAfterClose != null && EventSystem.current != null)
            {
                // Skipped when no target is assigned, which leaves whatever selection the
                // EventSystem holds after the buttons disappear.
                EventSystem.current.SetSelectedGameObject(defaultFocusAfterClose);
            }
        }

        /// <summary>
        /// Finds the active MainMenuController in the scene to trigger UI SFX.
        /// </summary>
        private void PlayClickSound()
        {
            // This is a scene-wide search on every click; with no MainMenuController present, the
            // click is silent.
            MainMenuController controller = Object.FindAnyObjectByType<MainMenuController>();
            if (controller != null)
            {
                controller.PlayClickSound();
            }
        }
    }
}
