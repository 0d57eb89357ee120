/*
 * Receives move navigation events on a settings row and, only while the settings controller
 * reports editing, turns them into controller calls and marks each event used. Left and right go
 * to OnDirectionalMove with this row and -1 or 1, and up and down go to NavigateWhileEditing with
 * -1 or 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LorreLin.UI.Menu
{
    /// <summary>
    /// Sits on each settings-row GameObject (the Toggle / Slider / LanguageSelect
    /// root). Watches for directional input arriving while that row is selected
    /// and forwards it to the SettingsMenuController according to its edit-mode
    /// state.
    /// </summary>
    public class SettingRowInputForwarder : MonoBehaviour, IMoveHandler
    {
        [SerializeField]
        public SettingsMenuController controller;

        public void OnMove(AxisEventData eventData)
        {
            // With no controller assigned, the nearest one among this row and its ancestors is
            // found and cached for later moves.
            if (controller == null)
            {
                controller = GetComponentInParent<SettingsMenuController>();
            }
            if (controller == null)
            {
                return;
            }

            // Outside editing, and for MoveDirection.None, nothing is forwarded and the event is
            // left unused.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (controller.IsEditing)
                    {
                        controller.OnDirectionalMove(gameObject, -1);
                        eventData.Use();
                    }
                    break;

                case MoveDirection.Right:
                    if (controller.IsEditing)
                    {
                        controller.OnDirectionalMove(gameObject, 1);
                        eventData.Use();
                    }
                    break;

                case MoveDirection.Up:
                    if (controller.IsEditing)
                    {
                        controller.NavigateWhileEditing(-1);
                        eventData.Use();
                    }
                    break;

                case MoveDirection.Down:
                    if (controller.IsEditing)
                    {
                        controller.NavigateWhileEditing(1);
                        eventData.Use();
                    }
                    break;
            }
        }
    }
}
