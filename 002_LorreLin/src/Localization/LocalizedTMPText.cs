/*
 * Sets a TextMeshPro label's text from LocalizationManager.Get using its key. The text refreshes
 * on enable, on Start, when the key is assigned in code, and whenever the language changes while
 * the component is enabled.
 */
using UnityEngine;
using TMPro;

namespace LorreLin.Localization
{
    /// <summary>
    /// Attaches to TextMeshPro UI components to automatically refresh
    /// their text from LocalizationManager when languages change.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedTMPText : MonoBehaviour
    {
        [SerializeField]
        private string localizationKey;

        private TextMeshProUGUI tmpText;

        /// <summary>
        /// Assigning through this property refreshes the label at once; changing the serialized
        /// field alone does not.
        /// </summary>
        public string LocalizationKey
        {
            get => localizationKey;
            set
            {
                localizationKey = value;
                UpdateText();
            }
        }

        private void Awake()
        {
            tmpText = GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Start runs after the scene's Awake calls, which covers a manager that did not yet exist
        /// when OnEnable ran.
        /// </summary>
        private void Start()
        {
            UpdateText();
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps disabled labels off the static
            // event, and the refresh catches changes made while disabled.
            LocalizationManager.OnLanguageChanged += HandleLanguageChanged;
            UpdateText();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLanguageChanged -= HandleLanguageChanged;
        }

        private void HandleLanguageChanged(Language lang)
        {
            UpdateText();
        }

        public void UpdateText()
        {
            if (tmpText == null)
            {
                tmpText = GetComponent<TextMeshProUGUI>();
            }

            // Without a key or a manager, the label keeps its authored text.
            if (tmpText != null && !string.IsNullOrEmpty(localizationKey) && LocalizationManager.Instance != null)
            {
                tmpText.text = LocalizationManager.Instance.Get(localizationKey);
            }
        }
    }
}
