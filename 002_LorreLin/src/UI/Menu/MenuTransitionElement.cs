/*
 * Slides and fades a menu element between its resting anchored position and a point offset in a
 * chosen direction. The resting position is captured once in Awake, and both entrance and exit are
 * measured from it. Each play stops the running animation and starts a coroutine. The coroutine
 * waits an optional delay, then eases position and CanvasGroup alpha over the duration in unscaled
 * time, and finally snaps to the end values. Enabling the object replays the entrance when
 * animateOnEnable is set.
 */
using System.Collections;
using UnityEngine;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// Provides staggered slide and fade transition animations for menu elements.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class MenuTransitionElement : MonoBehaviour
    {
        public enum TransitionDirection
        {
            FromTop,
            FromBottom,
            FromLeft,
            FromRight,
            FadeOnly,
            CustomOffset
        }

        [Header("Animation Settings")]
        [SerializeField]
        private TransitionDirection direction = TransitionDirection.FromLeft;

        /// <summary>
        /// Distance in anchored units for the four directional modes. FadeOnly uses no offset, and
        /// CustomOffset uses customOffset instead.
        /// </summary>
        [SerializeField]
        private float slideDistance = 600f;

        [SerializeField]
        private Vector2 customOffset = new Vector2(0f, 600f);

        [SerializeField]
        private float duration = 0.5f;

        [SerializeField]
        private float entranceDelay = 0.1f;

        [SerializeField]
        private AnimationCurve easeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Behavior")]
        [SerializeField]
        private bool animateOnEnable = true;

        [SerializeField]
        private bool fadeWithSlide = true;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Read only in Awake, so moving the element in code afterwards does not change where the
        /// animations end.
        /// </summary>
        private Vector2 targetPosition;
        private Coroutine activeRoutine;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            targetPosition = rectTransform.anchoredPosition;

            // The CanvasGroup is set up only when fadeWithSlide is on at Awake, and without it the
            // animations move the element but never change its alpha.
            if (fadeWithSlide)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
        }

        private void OnEnable()
        {
            if (animateOnEnable)
            {
                PlayEntrance();
            }
        }

        /// <summary>
        /// Jumps to the offset point fully transparent, then eases back to rest after
        /// entranceDelay. Example: FromLeft with distance 600 and rest (0, 50) starts at (-600,
        /// 50).
        /// </summary>
        public void PlayEntrance()
        {
            if (rectTransform == null)
            {
                return;
            }

            Vector2 offsetVector = GetOffsetVector();
            Vector2 startPosition = targetPosition + offsetVector;

            rectTransform.anchoredPosition = startPosition;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
            }

            if (activeRoutine != null)
            {
                StopCoroutine(activeRoutine);
            }

            activeRoutine = StartCoroutine(AnimateRoutine(startPosition, targetPosition, 0f, 1f, entranceDelay));
        }

        /// <summary>
        /// Starts from the current position, so an exit during an entrance continues from
        /// mid-slide. It eases to the offset point with alpha going from 1 to 0 and no delay.
        /// </summary>
        public void PlayExit()
        {
            if (rectTransform == null)
            {
                return;
            }

            Vector2 offsetVector = GetOffsetVector();
            Vector2 endPosition = targetPosition + offsetVector;

            if (activeRoutine != null)
            {
                StopCoroutine(activeRoutine);
            }

            activeRoutine = StartCoroutine(AnimateRoutine(rectTransform.anchoredPosition, endPosition, 1f, 0f, 0f));
        }

        private Vector2 GetOffsetVector()
        {
            switch (direction)
            {
                case TransitionDirection.FromTop:
                    return new Vector2(0f, slideDistance);
                case TransitionDirection.FromBottom:
                    return new Vector2(0f, -slideDistance);
                case TransitionDirection.FromLeft:
                    return new Vector2(-slideDistance, 0f);
                case TransitionDirection.FromRight:
                    return new Vector2(slideDistance, 0f);
                case TransitionDirection.FadeOnly:
                    return Vector2.zero;
                case TransitionDirection.CustomOffset:
                    return customOffset;
                default:
                    return Vector2.zero;
            }
        }

        private IEnumerator AnimateRoutine(Vector2 fromPos, Vector2 toPos, float fromAlpha, float toAlpha, float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSecondsRealtime(delay);
            }

            float elapsed = 0f;
            // With a duration of zero or less, the loop is skipped and the element snaps straight
            // to the end values.
            while (elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float curveT = easeCurve.Evaluate(t);

                // The unclamped lerp lets curve values outside 0..1 overshoot the position, while
                // alpha stays clamped.
                rectTransform.anchoredPosition = Vector2.LerpUnclamped(fromPos, toPos, curveT);

                if (canvasGroup != null)
                {
                    canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, curveT);
                }

                yield return null;
            }

            // The final snap sets exact end values even when the curve does not end at 1.
            rectTransform.anchoredPosition = toPos;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = toAlpha;
            }

            activeRoutine = null;
        }
    }
}
