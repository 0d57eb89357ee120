/*
 * Keeps one surviving instance across scene loads that owns an input action asset, restores the
 * player's binding overrides from a JSON string in PlayerPrefs when it wakes, and writes them back
 * after each finished interactive rebind. StartRebinding disables the chosen action and runs one
 * listening operation at a time. On completion it saves, then reports the new display string; on
 * cancel it re-enables the action without saving. ResetAllBindings drops every override and
 * deletes the stored key, so the next launch also starts from the asset's own bindings.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace LorreLin.Settings
{
    /// <summary>
    /// Cross-scene Singleton Manager that
    /// handles loading, interactive rebinding, and persisting input override
    /// configurations via PlayerPrefs serialization.
    /// </summary>
    public class InputRebindManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later copies destroy themselves, so any scene reaches
        /// the manager through this property.
        /// </summary>
        public static InputRebindManager Instance { get; private set; }

        [SerializeField]
        private InputActionAsset inputActions;

        private const string RebindPrefsKey = "SB_Input_BindingOverrides";

        /// <summary>
        /// The rebind currently listening for input, or null; kept so a new request can cancel it
        /// first, and cleared inside both completion callbacks.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation activeRebindOp;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                // Runs only on the surviving instance, so a duplicate placed in a later scene
                // never reapplies the overrides.
                LoadBindingOverrides();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Loads and applies serialized rebinding configurations from PlayerPrefs at startup.
        /// </summary>
        public void LoadBindingOverrides()
        {
            if (inputActions == null) return;

            string rebinds = PlayerPrefs.GetString(RebindPrefsKey, string.Empty);
            // An empty string means nothing was saved or the key was reset, and the asset keeps
            // its authored bindings.
            if (!string.IsNullOrEmpty(rebinds))
            {
                inputActions.LoadBindingOverridesFromJson(rebinds);
            }
        }

        /// <summary>
        /// Saves active rebinding configurations to PlayerPrefs serialization.
        /// </summary>
        public void SaveBindingOverrides()
        {
            if (inputActions == null) return;

            // The JSON holds only the overrides, which is the form LoadBindingOverrides reads
            // back.
            string json = inputActions.SaveBindingOverridesAsJson();
            PlayerPrefs.SetString(RebindPrefsKey, json);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Starts an interactive rebinding operation on a gameplay or UI action.
        /// Temporarily disables the action while waiting for user input.
        /// </summary>
        public void StartRebinding(InputAction action, int bindingIndex, Action<string> onComplete, Action onCancel)
        {
            if (action is null) return;

            // Only one operation is kept; starting a new one cancels any that is still listening,
            // so its action is re-enabled and its caller told before this action is disabled.
            activeRebindOp?.Cancel();

            // Disable active action during interactive polling to prevent event path contamination
            action.Disable();
            
            activeRebindOp = action.PerformInteractiveRebinding(bindingIndex)
                .WithCancelingThrough("<Keyboard>/escape")
                .OnMatchWaitForAnother(0.1f)
                .OnComplete(operation =>
                {
                    action.Enable();
                    // Disposing here and nulling the field keeps the next StartRebinding from
                    // cancelling the same operation again.
                    operation.Dispose();
                    activeRebindOp = null;
                    
                    // Persisted at once, before the caller is told, so the new binding survives
                    // even without any later save.
                    SaveBindingOverrides();
                    
                    string displayString = action.GetBindingDisplayString(bindingIndex);
                    onComplete?.Invoke(displayString);
                })
                .OnCancel(operation =>
                {
                    action.Enable();
                    operation.Dispose();
                    activeRebindOp = null;
                    // A cancel leaves the previous binding in place and writes nothing to
                    // PlayerPrefs.
                    onCancel?.Invoke();
                });
            
            activeRebindOp.Start();
        }

        /// <summary>
        /// Resets all input bindings to their base profile factory-default configurations.
        /// </summary>
        public void ResetAllBindings()
        {
            if (inputActions == null) return;

            inputActions.RemoveAllBindingOverrides();
            // Deleting the key, rather than storing an empty override set, makes
            // LoadBindingOverrides skip loading on the next launch.
            PlayerPrefs.DeleteKey(RebindPrefsKey);
            PlayerPrefs.Save();
        }
    }
}
