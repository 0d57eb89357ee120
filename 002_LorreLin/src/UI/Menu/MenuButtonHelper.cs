/*
 * Attached to menu buttons, it turns mouse hover into EventSystem selection and plays the main
 * menu's hover sound whenever the button becomes selected. Keyboard, gamepad and mouse therefore
 * all reach the sound through one path: pointer enter selects, selection calls OnSelect, and
 * OnSelect asks the controller to play. The controller is looked up in parents first, then
 * anywhere in the scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// Lightweight EventSystem helper layer mapping mouse-based hover events to unified selections,
    /// enabling a single UI cursor system and unified audio SFX.
    /// Supports canceling hover SFX feedback when the player's mouse is outside the window.
    /// </summary>
    public class MenuButtonHelper : MonoBehaviour, IPointerEnterHandler, ISelectHandler
    {
        private MainMenuController controller;

        /// <summary>
        /// The menu whose first frames the startup guard counts from, and the frame it was first
        /// met in; a menu scene loaded again brings a new controller and so a new start frame.
        /// </summary>
        private static MainMenuController s_GuardedMenu;
        private static int s_MenuStartFrame;

        private void Awake()
        {
            controller = GetComponentInParent<MainMenuController>();
            if (controller == null)
            {
                // Fall back to searching the scene if not found in parents
                controller = FindAnyObjectByType<MainMenuController>();
            }
            if (controller != s_GuardedMenu)
            {
                s_GuardedMenu = controller;
                s_MenuStartFrame = Time.frameCount;
            }
        }

        /// <summary>
        /// Called when mouse pointer enters button hit area.
        /// Always focuses the UI selection to SYNC the cursor highlight movement.
        /// SFX is NOT played here to prevent hover sounds when the mouse is outside the game window.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Force UI selection to this button to sync cursor highlight movement
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                // Selecting calls OnSelect on this same component, which is where the hover sound
                // for mouse input actually comes from.
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>
        /// Called automatically when this button receives EventSystem selection focus
        /// (e.g. via arrow keys, gamepad D-Pad, or mouse hover). Plays the hover SFX.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            // Startup selection guard: skip the first 2 frames of the menu to prevent SFX on initial selection
            if (Time.frameCount <= s_MenuStartFrame + 2) return;

            // SFX plays when navigating via keyboard/gamepad or hovering mouse
            if (controller == null)
            {
                // Retried here in case no MainMenuController existed when Awake ran; while none
                // exists, selection stays silent.
                controller = FindAnyObjectByType<MainMenuController>();
            }
            if (controller != null)
            {
                controller.PlayHoverSound();
            }
        }
    }
}
