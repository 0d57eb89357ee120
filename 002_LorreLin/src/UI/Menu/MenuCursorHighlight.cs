/*
 * Keeps a highlight box behind the menu item the EventSystem has selected, gliding and resizing
 * toward it every frame. Each LateUpdate picks the item to track and moves the box into that
 * item's parent, just before the item in sibling order, so the item draws on top. It then measures
 * the item from its text or rect and smooth-damps the box's position and padded size toward those
 * bounds using unscaled time. When the tracked item is lost, the box returns to its default
 * parent. A separate coroutine flashes the box's colour on request unless the settings ask for
 * reduced flashing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using LorreLin.Settings;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// A magnetic, fluid selection highlight for native Unity UI menus anchored to specific menu items.
    /// Replaces static color transitions with dynamic bounding-box tracking and smooth interpolation.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class MenuCursorHighlight : MonoBehaviour
    {
        [Header("Visual Feedback")]
        [SerializeField]
        private Image cursorImage;

        [Header("Hierarchy & Fallback")]
        [SerializeField]
        private Transform defaultCanvasParent;

        private RectTransform cursorRect;
        /// <summary>
        /// Its ignoreLayout flag stops layout groups from placing or sizing the box after it is
        /// reparented into them.
        /// </summary>
        private LayoutElement layoutElement;

        /// <summary>
        /// Roughly the seconds SmoothDamp takes to close the gap to the target.
        /// </summary>
        [Header("Motion & Smoothing")]
        [Tooltip("Higher value results in faster tracking")]
        [SerializeField]
        private float positionSmoothTime = 0.08f;

        [SerializeField]
        private float sizeSmoothTime = 0.08f;

        [Header("Padding & Sizing")]
        [Tooltip("Extra horizontal and vertical padding wrapping around the targeted text or element")]
        [SerializeField]
        private Vector2 padding = new Vector2(36f, 20f);

        /// <summary>
        /// Lower bound applied per axis after padding, and also the size used when the target has
        /// no RectTransform.
        /// </summary>
        [Tooltip("Minimum allowable size of the cursor highlight")]
        [SerializeField]
        private Vector2 minimumSize = new Vector2(36f, 20f);

        [SerializeField]
        private Color normalColor = new Color(1f, 1f, 1f, 0.15f);
        [SerializeField]
        private Color flashColor = new Color(1f, 1f, 1f, 0.9f);
        /// <summary>
        /// Each count is one on-interval plus one off-interval, so the defaults of 4 and 0.04 s run
        /// for 0.32 s of real time.
        /// </summary>
        [SerializeField]
        private int flashCount = 4;
        [SerializeField]
        private float flashInterval = 0.04f;

        /// <summary>
        /// SmoothDamp velocity state carried from frame to frame so the easing stays continuous.
        /// </summary>
        private Vector3 currentVelocityPos;
        private Vector2 currentVelocitySize;

        /// <summary>
        /// Kept when the selection clears or moves to an unusable object, so the box stays on the
        /// last item instead of leaving.
        /// </summary>
        private GameObject lastValidTarget;
        private Coroutine flashRoutine;

        public Vector2 Padding
        {
            get => padding;
            set => padding = value;
        }

        public Vector2 MinimumSize
        {
            get => minimumSize;
            set => minimumSize = value;
        }

        private void Awake()
        {
            cursorRect = GetComponent<RectTransform>();

            // Without an assigned parent, the box returns to wherever it sat in the hierarchy at
            // start.
            if (defaultCanvasParent == null)
            {
                defaultCanvasParent = transform.parent;
            }

            EnsureLayoutIgnored();

            if (cursorImage == null)
            {
                cursorImage = GetComponent<Image>();
            }

            if (cursorImage != null)
            {
                // Raycasts are off so the box, which covers the items, never takes pointer clicks
                // meant for them.
                cursorImage.raycastTarget = false;
                cursorImage.color = normalColor;
            }
        }

        /// <summary>
        /// Keeps the world position, and acts only when the box is not already under its default
        /// parent.
        /// </summary>
        public void ResetToDefaultParent()
        {
            if (defaultCanvasParent != null && cursorRect != null && cursorRect.parent != defaultCanvasParent)
            {
                cursorRect.SetParent(defaultCanvasParent);
                EnsureLayoutIgnored();
            }
        }

        private void EnsureLayoutIgnored()
        {
            if (layoutElement == null)
            {
                layoutElement = GetComponent<LayoutElement>();
                if (layoutElement == null)
                {
                    layoutElement = gameObject.AddComponent<LayoutElement>();
                }
            }

            layoutElement.ignoreLayout = true;
        }

        /// <summary>
        /// Running in LateUpdate means item positions from this frame's updates are settled before
        /// the box follows them.
        /// </summary>
        private void LateUpdate()
        {
            GameObject activeGo = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

            // Cache track target so background cursor lingers gracefully on last known item when mouse moves off menu
            if (activeGo != null && IsValidTarget(activeGo))
            {
                lastValidTarget = activeGo;
            }

            // A destroyed or deactivated target counts as lost, and the box stops moving until
            // another valid item is selected.
            if (lastValidTarget == null || !lastValidTarget.activeInHierarchy)
            {
                ResetToDefaultParent();
                return;
            }

            UpdateLayerOrder(lastValidTarget);

            GetTargetBounds(lastValidTarget, out Vector3 targetWorldPos, out Vector2 targetSize);

            // Smooth damp position tracking
            cursorRect.position = Vector3.SmoothDamp(
                cursorRect.position,
                targetWorldPos,
                ref currentVelocityPos,
                positionSmoothTime,
                Mathf.Infinity,
                Time.unscaledDeltaTime);

            // Smooth damp size tracking with padding
            Vector2 idealSize = new Vector2(
                Mathf.Max(targetSize.x + padding.x, minimumSize.x),
                Mathf.Max(targetSize.y + padding.y, minimumSize.y));

            // Example: text rendered at 200×40 with padding 36×20 gives an ideal size of 236×60,
            // while a zero-size target gets the 36×20 minimum.
            cursorRect.sizeDelta = Vector2.SmoothDamp(
                cursorRect.sizeDelta,
                idealSize,
                ref currentVelocitySize,
                sizeSmoothTime,
                Mathf.Infinity,
                Time.unscaledDeltaTime);
        }

        private void UpdateLayerOrder(GameObject target)
        {
            if (target == null)
            {
                return;
            }

            Transform parentTransform = target.transform.parent;
            // Skips root-level targets and targets that are children of the box itself.
            if (parentTransform == null || parentTransform == transform)
            {
                return;
            }

            if (cursorRect.parent != parentTransform)
            {
                // World position is kept so the glide continues from where the box was, and scale
                // and rotation are reset so the new parent cannot distort it.
                cursorRect.SetParent(parentTransform, true);
                cursorRect.localScale = Vector3.one;
                cursorRect.localRotation = Quaternion.identity;
                EnsureLayoutIgnored();
            }

            int targetIndex = target.transform.GetSiblingIndex();
            int currentIndex = cursorRect.GetSiblingIndex();
            int targetPlaceIndex = targetIndex;

            // Taking the box out of an earlier slot shifts later siblings down by one. Example:
            // with the box at 1 and the target at 4, index 3 leaves the box directly before the
            // target. With the box at 5 and the target at 2, index 2 pushes the target to 3.
            if (currentIndex < targetIndex)
            {
                targetPlaceIndex = targetIndex - 1;
            }

            if (currentIndex != targetPlaceIndex && targetPlaceIndex >= 0)
            {
                cursorRect.SetSiblingIndex(targetPlaceIndex);
            }
        }

        /// <summary>
        /// A target qualifies if it is a Selectable itself or has TMP text on it or below it.
        /// </summary>
        private bool IsValidTarget(GameObject target)
        {
            return target.GetComponent<Selectable>() != null || target.GetComponentInChildren<TMP_Text>() != null;
        }

        /// <summary>
        /// Prefers the first non-empty TMP text, then the target's own rect, then the minimum size
        /// at the target's position.
        /// </summary>
        private void GetTargetBounds(GameObject target, out Vector3 worldPosition, out Vector2 size)
        {
            TMP_Text tmpText = target.GetComponentInChildren<TMP_Text>();
            if (tmpText != null && !string.IsNullOrEmpty(tmpText.text))
            {
                worldPosition = tmpText.rectTransform.position;
                Vector2 rendered = tmpText.GetRenderedValues(false);
                // Rendered values with a squared length of 1 or less, such as before the text mesh
                // is built, fall back to the text rect's size.
                size = rendered.sqrMagnitude > 1f ? rendered : tmpText.rectTransform.rect.size;
                return;
            }

            RectTransform rect = target.GetComponent<RectTransform>();
            if (rect != null)
            {
                worldPosition = rect.position;
                size = rect.rect.size;
                return;
            }

            worldPosition = target.transform.position;
            size = minimumSize;
        }

        public void TriggerClickFlash()
        {
            if (cursorImage == null)
            {
                return;
            }

            // Respect menu flashing accessibility
            if (SettingsManager.Instance != null && SettingsManager.Instance.ReducedFlashing)
            {
                return;
            }

            // Stopping the running flash first means a new click restarts the sequence instead of
            // overlapping two.
            if (flashRoutine != null)
            {
                StopCoroutine(flashRoutine);
            }

            flashRoutine = StartCoroutine(FlashRoutine());
        }

        private IEnumerator FlashRoutine()
        {
            for (int i = 0; i < flashCount; i++)
            {
                cursorImage.color = flashColor;
                // Real-time waits keep the flash at the same pace while Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(flashInterval);
                cursorImage.color = normalColor;
                yield return new WaitForSecondsRealtime(flashInterval);
            }

            // Restores the normal colour even when flashCount is zero or less and the loop never
            // runs.
            cursorImage.color = normalColor;
            flashRoutine = null;
        }
    }
}
