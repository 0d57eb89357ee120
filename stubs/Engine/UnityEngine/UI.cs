// Stand-in for the engine: rect transforms, canvas groups, the UI components, the event system that
// tracks the selected object and sends select/move/pointer events, and TextMeshPro text.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        /// <summary>
        /// Assumes a centred pivot and ignores anchors: a sizeDelta of 100 by 100 gives x and y of
        /// -50. Unity works the rect out from the anchors, the pivot and the parent's size.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }

    public sealed class LayoutElement : Behaviour
    {
        public bool ignoreLayout { get; set; }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;
        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        /// <summary>
        /// Only the explicit selectOn links are followed, whatever the mode. In Unity the
        /// Automatic, Horizontal and Vertical modes search for the nearest selectable in that
        /// direction instead.
        /// </summary>
        internal Selectable FindSelectable(MoveDirection direction) => direction switch
        {
            MoveDirection.Up => navigation.selectOnUp,
            MoveDirection.Down => navigation.selectOnDown,
            MoveDirection.Left => navigation.selectOnLeft,
            MoveDirection.Right => navigation.selectOnRight,
            _ => null
        };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Selecting sends OnSelect only to the newly selected object. Unity's EventSystem also
            // sends OnDeselect to the object that was selected before.
            if (currentSelectedGameObject == selected) return;
            currentSelectedGameObject = selected;
            if (selected == null) return;
            var data = new BaseEventData(this);
            foreach (var handler in selected.GetComponents<ISelectHandler>())
                handler.OnSelect(data);
        }

        /// <summary>
        /// The input module's part (host side): sends a move to the selected object, and where no
        /// handler used it, moves the selection along the selected Selectable's navigation.
        /// </summary>
        public void SendMove(MoveDirection direction)
        {
            var selected = currentSelectedGameObject;
            if (selected == null) return;
            var data = new AxisEventData(this) { moveDir = direction };
            foreach (var handler in selected.GetComponents<IMoveHandler>())
                handler.OnMove(data);
            if (data.used) return;
            var selectable = selected.GetComponent<UI.Selectable>();
            if (selectable == null || selectable.navigation.mode == UI.Navigation.Mode.None) return;
            var next = selectable.FindSelectable(direction);
            if (next != null) SetSelectedGameObject(next.gameObject);
        }

        /// <summary>The input module's part (host side): the pointer enters this object.</summary>
        public void SendPointerEnter(GameObject target)
        {
            var data = new PointerEventData(this);
            foreach (var handler in target.GetComponents<IPointerEnterHandler>())
                handler.OnPointerEnter(data);
        }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        // Without a font renderer, text measures half the font size wide per character and one font size high.
        public UnityEngine.Vector2 GetRenderedValues(bool onlyVisibleCharacters) =>
            string.IsNullOrEmpty(text) ? UnityEngine.Vector2.zero : new UnityEngine.Vector2(text.Length * fontSize * 0.5f, fontSize);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
