/*
 * Runs a settings panel in which the player selects a row, enters an edit state on it and changes
 * its value with directional input. Each change is written straight to SettingsManager or
 * LocalizationManager, and then every value label is redrawn. At most one row is edited at a time:
 * currentEditingRow marks it, its Button navigation is switched off while editing and restored
 * afterwards, and its label is wrapped in arrow markers. Update runs only while the panel is
 * active in the hierarchy and handles cancel, vertical moves out of the edited row, and repeating
 * volume steps while left or right is held. Single left or right taps come in through the public
 * OnDirectionalMove instead. OpenSettings and CloseSettings bracket a session: opening remembers
 * the caller's focus and selects the first row a frame later, and closing ends any edit, saves,
 * hides the panel and hands focus back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LorreLin.Localization;
using LorreLin.Settings;

namespace LorreLin.UI.Menu
{
    public class SettingsMenuController : MonoBehaviour
    {
        [Header("Modal Panels")]
        [SerializeField] private GameObject settingsPanel;
        /// <summary>
        /// Selected one frame after OpenSettings; if it is left unset, the selection stays wherever
        /// it was when the panel opened.
        /// </summary>
        [SerializeField] private GameObject defaultFirstFocus;
        
        /// <summary>
        /// Each text shows the current value of one row, and each is matched with the row Button of
        /// the same prefix below. A missing text is skipped during refresh rather than causing an
        /// error.
        /// </summary>
        [Header("Setting Rows & Value Texts")]
        [SerializeField] private TextMeshProUGUI langValueText;
        [SerializeField] private TextMeshProUGUI safeModeValueText;
        [SerializeField] private TextMeshProUGUI masterVolValueText;
        [SerializeField] private TextMeshProUGUI musicVolValueText;
        [SerializeField] private TextMeshProUGUI sfxVolValueText;
        [SerializeField] private TextMeshProUGUI windowModeValueText;
        [SerializeField] private TextMeshProUGUI vsyncValueText;
        
        /// <summary>
        /// These Button objects identify rows throughout the class: ApplyDirectionalInput and
        /// FormatValue compare currentEditingRow against their gameObjects, and
        /// NavigateWhileEditing walks them in declaration order.
        /// </summary>
        [Header("Setting Row Buttons")]
        [SerializeField] private Button langButton;
        [SerializeField] private Button safeModeButton;
        [SerializeField] private Button masterVolButton;
        [SerializeField] private Button musicVolButton;
        [SerializeField] private Button sfxVolButton;
        [SerializeField] private Button windowModeButton;
        [SerializeField] private Button vsyncButton;
        
        [Header("Buttons")]
        [SerializeField] private Button backButton;
        
        /// <summary>
        /// Focus to restore on close. Each OpenSettings call overwrites it, and it is not cleared
        /// on close, so a later open without an argument sets it to null and close then leaves the
        /// selection alone.
        /// </summary>
        private GameObject returnFocusTarget;
        /// <summary>
        /// The row currently in edit mode, or null while the player is only moving between rows.
        /// IsEditing, FormatValue and every directional path key off this one field.
        /// </summary>
        private GameObject currentEditingRow;
        /// <summary>
        /// Navigation of the edited row's Button from just before it was set to None. There is a
        /// single slot, so BeginEditRow must end any previous edit before storing a new value here.
        /// </summary>
        private UnityEngine.UI.Navigation savedNavigation;
        
        /// <summary>
        /// holdDuration counts seconds the held direction has been down, and repeatTimer counts
        /// seconds since the last repeated step once the hold delay has passed. Both use unscaled
        /// time, so they keep working while Time.timeScale is zero.
        /// </summary>
        private float holdDuration = 0f;
        private float repeatTimer = 0f;
        private const float InitialHoldDelay = 0.25f;
        private const float RepeatInterval = 0.035f;

        /// <summary>
        /// Unscaled time of the last accepted tap in OnDirectionalMove. A tap that arrives less
        /// than MinTapInterval (0.16 s) after the previous accepted tap is dropped.
        /// </summary>
        private float lastDirectionalInputTime = 0f;
        private const float MinTapInterval = 0.16f;

        /// <summary>
        /// Each of these input helpers checks the Input System keyboard, then the current gamepad,
        /// then the legacy Input class. Any exception from the legacy Input class is caught, so
        /// that source simply counts as not pressed. This method reports whether left arrow, A,
        /// d-pad left or left stick left went down this frame.
        /// </summary>
        private bool GetLeftDown()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.left.wasPressedThisFrame || gp.leftStick.left.wasPressedThisFrame) return true;
            }
            try
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Mirror of GetLeftDown for right arrow, D, d-pad right and left stick right.
        /// </summary>
        private bool GetRightDown()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.right.wasPressedThisFrame || gp.leftStick.right.wasPressedThisFrame) return true;
            }
            try
            {
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Level check rather than edge check: true on every frame any left key, d-pad left or
        /// stick left is down. HandleVolumeHoldSweep polls it each frame to time holds.
        /// </summary>
        private bool GetLeftHeld()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.leftArrowKey.isPressed || kb.aKey.isPressed) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.left.isPressed || gp.leftStick.left.isPressed) return true;
            }
            try
            {
                if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Level check for right arrow, D, d-pad right or stick right, polled every frame by
        /// HandleVolumeHoldSweep.
        /// </summary>
        private bool GetRightHeld()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.rightArrowKey.isPressed || kb.dKey.isPressed) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.right.isPressed || gp.leftStick.right.isPressed) return true;
            }
            try
            {
                if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Keyboard only, with no gamepad equivalent. Either Shift key turns a step from 1 into 5
        /// in OnDirectionalMove and HandleVolumeHoldSweep.
        /// </summary>
        private bool GetShiftHeld()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed) return true;
            }
            try
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Cancel input: Escape on the keyboard or the east face button on the gamepad,
        /// edge-triggered so a held button acts once.
        /// </summary>
        private bool GetEscapeDown()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null && kb.escapeKey.wasPressedThisFrame) return true;
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null && gp.buttonEast.wasPressedThisFrame) return true;
            try
            {
                if (Input.GetKeyDown(KeyCode.Escape)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Edge check for up arrow, W, d-pad up or stick up; Update uses it only while a row is
        /// being edited.
        /// </summary>
        private bool GetUpDown()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.up.wasPressedThisFrame || gp.leftStick.up.wasPressedThisFrame) return true;
            }
            try
            {
                if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Edge check for down arrow, S, d-pad down or stick down; used by Update only while a row
        /// is being edited.
        /// </summary>
        private bool GetDownDown()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                if (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame) return true;
            }
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (gp != null)
            {
                if (gp.dpad.down.wasPressedThisFrame || gp.leftStick.down.wasPressedThisFrame) return true;
            }
            try
            {
                if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) return true;
            }
            catch {}
            return false;
        }

        private void Start()
        {
            // With no panel assigned, this component's own GameObject acts as the panel. The
            // activeInHierarchy test in Update and the show and hide calls then apply to it.
            if (settingsPanel == null)
            {
                settingsPanel = gameObject;
            }
            RefreshAllValueLabels();
        }

        private void Update()
        {
            // Nothing is handled while the panel is missing or hidden, so input in other menus
            // never reaches these rows.
            if (settingsPanel == null || !settingsPanel.activeInHierarchy) return;
            
            // Handle Escape / East key
            if (GetEscapeDown())
            {
                // Cancel works in two stages: the first press leaves edit mode and stays on the
                // row, and a second press closes the panel. The return keeps the same press from
                // also being read as a move below.
                if (currentEditingRow != null)
                {
                    EndEditRow();
                }
                else
                {
                    CloseSettings();
                }
                return;
            }
            
            // Vertical moves are read here only in edit mode. In browse mode the row Buttons keep
            // their own navigation and the EventSystem moves the selection.
            if (currentEditingRow != null)
            {
                // Directional navigation change
                if (GetDownDown())
                {
                    // NavigateWhileEditing ends the edit before moving, so currentEditingRow is
                    // null by the time HandleVolumeHoldSweep runs next, and that call returns at
                    // once.
                    NavigateWhileEditing(1);
                }
                else if (GetUpDown())
                {
                    NavigateWhileEditing(-1);
                }
                
                // Handle hold sweeps for volume sliders
                HandleVolumeHoldSweep();
            }
        }
        
        public bool IsEditing => currentEditingRow != null;
        
        /// <summary>
        /// Moves selection from the edited row to the row above (-1) or below (+1), leaving edit
        /// mode on the way, because the edited row's navigation is set to None.
        /// </summary>
        public void NavigateWhileEditing(int direction)
        {
            Button[] rowButtons = new Button[]
            {
                langButton, safeModeButton, masterVolButton, musicVolButton,
                sfxVolButton, windowModeButton, vsyncButton, backButton
            };
            
            // Null entries are skipped by the predicate. If the edited row is not among these
            // eight buttons, curr is -1 and the edit still ends but the selection does not move.
            int curr = Array.FindIndex(rowButtons, b => b != null && b.gameObject == currentEditingRow);
            EndEditRow();
            
            if (curr >= 0)
            {
                // Adding the array length keeps the index non-negative and wraps at both ends. For
                // example, with curr 0 (language) and direction -1: (0 - 1 + 8) % 8 = 7, the back
                // button; from 7 with +1 the result is 0. If the target slot is null, the
                // selection stays put.
                int next = (curr + direction + rowButtons.Length) % rowButtons.Length;
                if (rowButtons[next] != null && UnityEngine.EventSystems.EventSystem.current != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(rowButtons[next].gameObject);
                }
            }
        }
        
        /// <summary>
        /// Single-step adjustment for one tap. It acts only when source is the row currently being
        /// edited, so a move event from any other row is ignored.
        /// </summary>
        public void OnDirectionalMove(GameObject source, int direction)
        {
            if (currentEditingRow == null || currentEditingRow != source) return;
            
            float now = Time.unscaledTime;
            // Taps closer together than 0.16 s are ignored, and only accepted taps update the
            // timestamp. For example, taps at t = 1.00 and 1.10 give one step; a third tap at 1.17
            // is accepted because it is 0.17 s after 1.00.
            if (now - lastDirectionalInputTime < MinTapInterval) return;
            lastDirectionalInputTime = now;
            
            int increment = GetShiftHeld() ? 5 : 1;
            
            // isRepeat is false, so non-volume rows respond as well. Volume rows move by 1 or 5
            // percentage points, and language or window mode uses only the sign of the value.
            ApplyDirectionalInput(currentEditingRow, direction * increment, false);
        }
        
        /// <summary>
        /// Click handler for a row: clicking the edited row leaves edit mode, and clicking any
        /// other row starts editing it. The click sound plays in both cases but not for a null row.
        /// </summary>
        public void ToggleEditRow(GameObject rowObj)
        {
            if (rowObj == null) return;
            PlayClickSound();
            
            if (currentEditingRow == rowObj)
            {
                EndEditRow();
            }
            else
            {
                BeginEditRow(rowObj);
            }
        }
        
        public void BeginEditRow(GameObject rowObj)
        {
            if (rowObj == null) return;
            // The previous row is ended first so that its saved navigation is restored before
            // savedNavigation is overwritten for this row.
            if (currentEditingRow != null && currentEditingRow != rowObj)
            {
                EndEditRow();
            }
            
            currentEditingRow = rowObj;
            // Selection is set only when it differs, which avoids deselect and reselect events on
            // a row that is already selected.
            if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != rowObj)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(rowObj);
            }
            
            Button b = rowObj.GetComponent<Button>();
            if (b != null)
            {
                savedNavigation = b.navigation;
                // With navigation None, the EventSystem cannot move selection off this row while
                // directions are used to change its value; vertical moves are then done by
                // NavigateWhileEditing.
                b.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
            }
            
            // A full refresh is needed so FormatValue adds the arrow markers to this row's label.
            RefreshAllValueLabels();
        }
        
        public void EndEditRow()
        {
            if (currentEditingRow != null)
            {
                Button b = currentEditingRow.GetComponent<Button>();
                // A saved mode of None is not written back. The Button then keeps None, the value
                // it already holds from BeginEditRow.
                if (b != null && savedNavigation.mode != UnityEngine.UI.Navigation.Mode.None)
                {
                    b.navigation = savedNavigation;
                }
                currentEditingRow = null;
                // This refresh removes the arrow markers. It runs only when a row was being
                // edited, so calling EndEditRow while browsing does nothing.
                RefreshAllValueLabels();
            }
        }
        
        /// <summary>
        /// Called every frame while a row is being edited; only the three volume rows repeat.
        /// Leaving a volume row resets both timers, so each new hold starts from zero.
        /// </summary>
        private void HandleVolumeHoldSweep()
        {
            if (currentEditingRow == null) return;
            
            bool isVolumeRow = (masterVolButton != null && currentEditingRow == masterVolButton.gameObject) ||
                               (musicVolButton != null && currentEditingRow == musicVolButton.gameObject) ||
                               (sfxVolButton != null && currentEditingRow == sfxVolButton.gameObject);
                               
            if (!isVolumeRow)
            {
                holdDuration = 0f;
                repeatTimer = 0f;
                return;
            }
            
            bool left = GetLeftHeld();
            bool right = GetRightHeld();
            // Shift is read on every frame of the hold, so pressing or releasing it mid-sweep
            // changes the step size from the next repeat on.
            int increment = GetShiftHeld() ? 5 : 1;
            
            // Left is checked first, so holding both directions sweeps downward.
            if (left)
            {
                holdDuration += Time.unscaledDeltaTime;
                // Nothing repeats during the first 0.25 s. After that, one step fires each time
                // repeatTimer reaches 0.035 s. At 60 fps (about 0.0167 s per frame), the delay
                // passes on frame 15 and then a step fires every third frame, about 20 steps per
                // second. The timer is reset to zero, not reduced by the interval, so the rate
                // follows the frame rate.
                if (holdDuration >= InitialHoldDelay)
                {
                    repeatTimer += Time.unscaledDeltaTime;
                    if (repeatTimer >= RepeatInterval)
                    {
                        repeatTimer = 0f;
                        // isRepeat true, so only volume rows are affected by a repeated step.
                        ApplyDirectionalInput(currentEditingRow, -increment, true);
                    }
                }
            }
            else if (right)
            {
                // Same timing as the left branch, stepping upward.
                holdDuration += Time.unscaledDeltaTime;
                if (holdDuration >= InitialHoldDelay)
                {
                    repeatTimer += Time.unscaledDeltaTime;
                    if (repeatTimer >= RepeatInterval)
                    {
                        repeatTimer = 0f;
                        ApplyDirectionalInput(currentEditingRow, increment, true);
                    }
                }
            }
            else
            {
                // With no direction held, both timers reset, so the next hold waits the full
                // initial delay again.
                holdDuration = 0f;
                repeatTimer = 0f;
            }
        }
        
        /// <summary>
        /// Sends one directional step to the row given by target. Volume rows take deltaPercent as
        /// percentage points. Other rows react only when isRepeat is false, so a held direction
        /// cannot keep cycling languages or toggling switches.
        /// </summary>
        private void ApplyDirectionalInput(GameObject target, int deltaPercent, bool isRepeat)
        {
            if (target == null) return;
            
            if (masterVolButton != null && target == masterVolButton.gameObject)
            {
                AdjustMasterVolume(deltaPercent);
            }
            else if (musicVolButton != null && target == musicVolButton.gameObject)
            {
                AdjustMusicVolume(deltaPercent);
            }
            else if (sfxVolButton != null && target == sfxVolButton.gameObject)
            {
                // Volume changes play no click here, unlike the other rows.
                AdjustSfxVolume(deltaPercent);
            }
            else if (!isRepeat)
            {
                if (langButton != null && target == langButton.gameObject)
                {
                    // Any non-negative delta, including zero, moves to the next language.
                    if (deltaPercent < 0) OnClickPreviousLanguage();
                    else OnClickCycleLanguage();
                    PlayClickSound();
                }
                else if (windowModeButton != null && target == windowModeButton.gameObject)
                {
                    CycleWindowMode(deltaPercent < 0 ? -1 : 1);
                    PlayClickSound();
                }
                else if (safeModeButton != null && target == safeModeButton.gameObject)
                {
                    // Toggle rows ignore direction: left and right both flip the value.
                    OnClickToggleSafeMode();
                    PlayClickSound();
                }
                else if (vsyncButton != null && target == vsyncButton.gameObject)
                {
                    OnClickToggleVSync();
                    PlayClickSound();
                }
            }
        }
        
        /// <summary>
        /// Shows the panel and starts a session. previousFocus is stored for CloseSettings to
        /// restore.
        /// </summary>
        public void OpenSettings(GameObject previousFocus = null)
        {
            returnFocusTarget = previousFocus;
            if (settingsPanel != null)
            {
                settingsPanel.SetActive(true);
            }
            RefreshAllValueLabels();
            
            // The highlight is looked up by type across the scene on each call. If none is found,
            // this step is skipped.
            MenuCursorHighlight highlight = UnityEngine.Object.FindAnyObjectByType<MenuCursorHighlight>();
            if (highlight != null)
            {
                highlight.ResetToDefaultParent();
            }
            
            // Selection is deferred to the coroutine so that it happens one frame after the panel
            // is activated.
            StartCoroutine(SetInitialFocusCoroutine());
        }
        
        private System.Collections.IEnumerator SetInitialFocusCoroutine()
        {
            // Waits one frame before selecting.
            yield return null;
            if (defaultFirstFocus != null && UnityEngine.EventSystems.EventSystem.current != null)
            {
                // Clearing first makes the EventSystem treat the next call as a fresh selection
                // even if defaultFirstFocus was already selected.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(defaultFirstFocus);
            }
        }
        
        /// <summary>
        /// Ends a session. Any edit is ended before the panel is hidden so the row's navigation is
        /// restored. Settings are saved on every close, whether or not anything changed.
        /// </summary>
        public void CloseSettings()
        {
            PlayClickSound();
            if (currentEditingRow != null)
            {
                EndEditRow();
            }
            
            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.SaveSettings();
            }
            
            MenuCursorHighlight highlight = UnityEngine.Object.FindAnyObjectByType<MenuCursorHighlight>();
            if (highlight != null)
            {
                highlight.ResetToDefaultParent();
            }
            
            if (settingsPanel != null)
            {
                settingsPanel.SetActive(false);
            }
            
            if (returnFocusTarget != null && UnityEngine.EventSystems.EventSystem.current != null)
            {
                // Deselecting first forces a fresh selection event on the returned control, as in
                // SetInitialFocusCoroutine.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(returnFocusTarget);
            }
        }
        
        /// <summary>
        /// The click sound is delegated to a MainMenuController found by a scene-wide search on
        /// each call; with none present, no sound plays.
        /// </summary>
        private void PlayClickSound()
        {
            MainMenuController mmc = UnityEngine.Object.FindAnyObjectByType<MainMenuController>();
            if (mmc != null)
            {
                mmc.PlayClickSound();
            }
        }

        // --- Click Triggers for OnClick UnityEvents ---
        public void OnClickLanguageRow() => ToggleEditRow(langButton != null ? langButton.gameObject : null);
        /// <summary>
        /// Each row's OnClick hook passes that row's button object to ToggleEditRow. An unassigned
        /// button passes null, which ToggleEditRow ignores.
        /// </summary>
        public void OnClickSafeModeRow() => ToggleEditRow(safeModeButton != null ? safeModeButton.gameObject : null);
        public void OnClickMasterVolRow() => ToggleEditRow(masterVolButton != null ? masterVolButton.gameObject : null);
        public void OnClickMusicVolRow() => ToggleEditRow(musicVolButton != null ? musicVolButton.gameObject : null);
        public void OnClickSfxVolRow() => ToggleEditRow(sfxVolButton != null ? sfxVolButton.gameObject : null);
        public void OnClickWindowModeRow() => ToggleEditRow(windowModeButton != null ? windowModeButton.gameObject : null);
        public void OnClickVSyncRow() => ToggleEditRow(vsyncButton != null ? vsyncButton.gameObject : null);

        // --- Directional Click Handlers ---
        public void OnClickCycleLanguage()
        {
            // Language changes are made only when LocalizationManager is present. The refresh is
            // inside the check, so with no manager the labels are not redrawn either.
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.CycleNextLanguage();
                RefreshAllValueLabels();
            }
        }
        
        public void OnClickPreviousLanguage()
        {
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.CyclePreviousLanguage();
                RefreshAllValueLabels();
            }
        }
        
        public void OnClickToggleSafeMode()
        {
            if (SettingsManager.Instance != null)
            {
                // Reads the current flag and writes its inverse back.
                bool newVal = !SettingsManager.Instance.ReducedFlashing;
                SettingsManager.Instance.SetReducedFlashing(newVal);
                RefreshAllValueLabels();
            }
        }
        
        /// <summary>
        /// Steps master volume to the next multiple of ten, wrapping from 100% to 0% (see
        /// StepVolume). SetAudioVolumes takes all five audio values, so the others are read back
        /// and passed unchanged.
        /// </summary>
        public void OnClickCycleMasterVolume()
        {
            if (SettingsManager.Instance != null)
            {
                float newVol = StepVolume(SettingsManager.Instance.MasterVolume);
                SettingsManager.Instance.SetAudioVolumes(newVol, SettingsManager.Instance.MusicVolume, SettingsManager.Instance.SfxVolume, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
                RefreshAllValueLabels();
            }
        }
        
        /// <summary>
        /// Same ten-point cycle as the master volume, applied to music; the other four values are
        /// passed through unchanged.
        /// </summary>
        public void OnClickCycleMusicVolume()
        {
            if (SettingsManager.Instance != null)
            {
                float newVol = StepVolume(SettingsManager.Instance.MusicVolume);
                SettingsManager.Instance.SetAudioVolumes(SettingsManager.Instance.MasterVolume, newVol, SettingsManager.Instance.SfxVolume, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
                RefreshAllValueLabels();
            }
        }
        
        /// <summary>
        /// Same ten-point cycle, applied to effects volume.
        /// </summary>
        public void OnClickCycleSfxVolume()
        {
            if (SettingsManager.Instance != null)
            {
                float newVol = StepVolume(SettingsManager.Instance.SfxVolume);
                SettingsManager.Instance.SetAudioVolumes(SettingsManager.Instance.MasterVolume, SettingsManager.Instance.MusicVolume, newVol, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
                RefreshAllValueLabels();
            }
        }
        
        /// <summary>
        /// Converts the stored 0–1 volume to whole percent, adds deltaPercent and clamps the result
        /// to 0–100. For example, 0.98 + 5 gives 103, clamped to 100, stored as 1.0; 0.03 - 5 gives
        /// -2, clamped to 0. Stored values are always whole percentages after this call.
        /// </summary>
        public void AdjustMasterVolume(int deltaPercent)
        {
            if (SettingsManager.Instance == null) return;
            int currPercent = Mathf.RoundToInt(SettingsManager.Instance.MasterVolume * 100f);
            int targetPercent = Mathf.Clamp(currPercent + deltaPercent, 0, 100);
            SettingsManager.Instance.SetAudioVolumes(targetPercent / 100f, SettingsManager.Instance.MusicVolume, SettingsManager.Instance.SfxVolume, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
            RefreshAllValueLabels();
        }
        
        /// <summary>
        /// Same percent round, add and clamp as AdjustMasterVolume, applied to the music slot.
        /// </summary>
        public void AdjustMusicVolume(int deltaPercent)
        {
            if (SettingsManager.Instance == null) return;
            int currPercent = Mathf.RoundToInt(SettingsManager.Instance.MusicVolume * 100f);
            int targetPercent = Mathf.Clamp(currPercent + deltaPercent, 0, 100);
            SettingsManager.Instance.SetAudioVolumes(SettingsManager.Instance.MasterVolume, targetPercent / 100f, SettingsManager.Instance.SfxVolume, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
            RefreshAllValueLabels();
        }
        
        /// <summary>
        /// Same percent round, add and clamp, applied to the effects slot.
        /// </summary>
        public void AdjustSfxVolume(int deltaPercent)
        {
            if (SettingsManager.Instance == null) return;
            int currPercent = Mathf.RoundToInt(SettingsManager.Instance.SfxVolume * 100f);
            int targetPercent = Mathf.Clamp(currPercent + deltaPercent, 0, 100);
            SettingsManager.Instance.SetAudioVolumes(SettingsManager.Instance.MasterVolume, SettingsManager.Instance.MusicVolume, targetPercent / 100f, SettingsManager.Instance.UiVolume, SettingsManager.Instance.MuteOnFocusLost);
            RefreshAllValueLabels();
        }
        
        public void OnClickCycleWindowMode()
        {
            CycleWindowMode(1);
        }
        
        /// <summary>
        /// Steps through exclusive fullscreen, borderless window and windowed, wrapping at both
        /// ends.
        /// </summary>
        public void CycleWindowMode(int direction)
        {
            if (SettingsManager.Instance == null) return;
            var current = SettingsManager.Instance.ScreenMode;
            FullScreenMode[] modes = new FullScreenMode[]
            {
                FullScreenMode.ExclusiveFullScreen,
                FullScreenMode.FullScreenWindow,
                FullScreenMode.Windowed
            };
            int idx = Array.IndexOf(modes, current);
            // A mode outside the list, such as MaximizedWindow, is treated as borderless (index 1)
            // before stepping. From there +1 gives Windowed and -1 gives ExclusiveFullScreen.
            if (idx < 0) idx = 1;
            // Adding the length keeps -1 valid: from index 0, (0 - 1 + 3) % 3 = 2, which is
            // Windowed.
            idx = (idx + direction + modes.Length) % modes.Length;
            
            // SetGraphics also takes vsync and frame rate, so their current values are passed
            // through unchanged.
            SettingsManager.Instance.SetGraphics(modes[idx], SettingsManager.Instance.VSyncEnabled, SettingsManager.Instance.TargetFrameRate);
            RefreshAllValueLabels();
        }
        
        public void OnClickToggleVSync()
        {
            if (SettingsManager.Instance != null)
            {
                bool newVal = !SettingsManager.Instance.VSyncEnabled;
                // Keeps the screen mode and frame rate and flips only vsync.
                SettingsManager.Instance.SetGraphics(SettingsManager.Instance.ScreenMode, newVal, SettingsManager.Instance.TargetFrameRate);
                RefreshAllValueLabels();
            }
        }

        /// <summary>
        /// Floors the current percentage to a multiple of ten, then adds ten, wrapping to zero past
        /// 100. Examples: 0.47 gives 47, then 40 + 10 = 50, returned as 0.5; 0.95 gives 100; 1.0
        /// gives 110, which wraps to 0.
        /// </summary>
        private float StepVolume(float current)
        {
            int percent = Mathf.RoundToInt(current * 100f);
            int stepIdx = percent / 10;
            int next = (stepIdx * 10) + 10;
            if (next > 100) next = 0;
            return next / 100f;
        }
        
        private string FormatValue(GameObject rowButton, string rawValue)
        {
            // Only the edited row gets the arrow markers, which is why Begin and End of an edit
            // refresh every label.
            if (rowButton != null && currentEditingRow == rowButton)
            {
                return "<-  " + rawValue + "  ->";
            }
            return rawValue;
        }

        /// <summary>
        /// Rewrites each label from the current manager state. Each row is guarded on its own, so a
        /// missing text or manager skips only that row.
        /// </summary>
        public void RefreshAllValueLabels()
        {
            if (langValueText != null && LocalizationManager.Instance != null)
            {
                // Any language not listed falls back to the English label.
                string label = LocalizationManager.Instance.CurrentLanguage switch
                {
                    Language.English => "ENGLISH",
                    Language.Turkish => "TÜRKÇE",
                    Language.Spanish => "ESPAÑOL",
                    Language.Thai => "ภาษาไทย",
                    _ => "ENGLISH"
                };
                langValueText.text = FormatValue(langButton != null ? langButton.gameObject : null, label);
            }
            
            if (safeModeValueText != null && SettingsManager.Instance != null)
            {
                string label = SettingsManager.Instance.ReducedFlashing ? "ENABLED [SAFE]" : "DISABLED";
                safeModeValueText.text = FormatValue(safeModeButton != null ? safeModeButton.gameObject : null, label);
                // Green text when reduced flashing is on, light grey when it is off.
                safeModeValueText.color = SettingsManager.Instance.ReducedFlashing ? 
                    new Color(0.3f, 1f, 0.4f, 1f) : new Color(0.9f, 0.9f, 0.9f, 1f);
            }
            
            if (masterVolValueText != null && SettingsManager.Instance != null)
            {
                // Volumes are stored as 0–1 and shown as rounded whole percent; for example, 0.755
                // appears as 76%.
                string label = $"{Mathf.RoundToInt(SettingsManager.Instance.MasterVolume * 100f)}%";
                masterVolValueText.text = FormatValue(masterVolButton != null ? masterVolButton.gameObject : null, label);
            }
            
            if (musicVolValueText != null && SettingsManager.Instance != null)
            {
                string label = $"{Mathf.RoundToInt(SettingsManager.Instance.MusicVolume * 100f)}%";
                musicVolValueText.text = FormatValue(musicVolButton != null ? musicVolButton.gameObject : null, label);
            }
            
            if (sfxVolValueText != null && SettingsManager.Instance != null)
            {
                string label = $"{Mathf.RoundToInt(SettingsManager.Instance.SfxVolume * 100f)}%";
                sfxVolValueText.text = FormatValue(sfxVolButton != null ? sfxVolButton.gameObject : null, label);
            }
            
            if (windowModeValueText != null && SettingsManager.Instance != null)
            {
                // Any mode other than the two fullscreen kinds, including MaximizedWindow, is
                // labelled WINDOWED.
                string label = SettingsManager.Instance.ScreenMode switch
                {
                    FullScreenMode.ExclusiveFullScreen => "FULLSCREEN",
                    FullScreenMode.FullScreenWindow => "BORDERLESS",
                    _ => "WINDOWED"
                };
                windowModeValueText.text = FormatValue(windowModeButton != null ? windowModeButton.gameObject : null, label);
            }

            if (vsyncValueText != null && SettingsManager.Instance != null)
            {
                string label = SettingsManager.Instance.VSyncEnabled ? "ON" : "OFF";
                vsyncValueText.text = FormatValue(vsyncButton != null ? vsyncButton.gameObject : null, label);
            }
        }
    }
}
