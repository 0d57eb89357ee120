// Stand-in for the engine's input system: keyboard and gamepad controls that the host presses and
// releases, input actions with bindings and overrides, and interactive rebinding that completes with
// the next control pressed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        int m_PressedFrame = -1;

        internal ButtonControl(string path, string displayName) { this.path = path; this.displayName = displayName; }

        public string path { get; }
        public string displayName { get; }
        public bool isPressed { get; private set; }
        /// <summary>
        /// The stub's Press sets m_PressedFrame one ahead. So after Press during frame 5, this is
        /// true only while frameCount is 6 and the key is still held.
        /// </summary>
        public bool wasPressedThisFrame => isPressed && m_PressedFrame == Time.frameCount;

        /// <summary>The host presses the control; it reads as pressed this frame in the next frame.</summary>
        public void Press()
        {
            isPressed = true;
            m_PressedFrame = Time.frameCount + 1;
            InputActionRebindingExtensions.RebindingOperation.s_Listening?.OnControlPressed(this);
        }

        public void Release() => isPressed = false;
    }

    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(string key, string displayName) : base("<Keyboard>/" + key, displayName) { }
    }

    public sealed class DpadControl
    {
        internal DpadControl(string device, string name)
        {
            up = new ButtonControl($"<{device}>/{name}/up", "Up");
            down = new ButtonControl($"<{device}>/{name}/down", "Down");
            left = new ButtonControl($"<{device}>/{name}/left", "Left");
            right = new ButtonControl($"<{device}>/{name}/right", "Right");
        }
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }
    }

    public sealed class Keyboard
    {
        /// <summary>
        /// The setter is public and a keyboard exists by default, so the host can swap the keyboard
        /// or null it out. In the Input System the setter is not public, and current is null when
        /// no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl escapeKey { get; } = new KeyControl("escape", "Escape");
        public KeyControl upArrowKey { get; } = new KeyControl("upArrow", "Up Arrow");
        public KeyControl downArrowKey { get; } = new KeyControl("downArrow", "Down Arrow");
        public KeyControl leftArrowKey { get; } = new KeyControl("leftArrow", "Left Arrow");
        public KeyControl rightArrowKey { get; } = new KeyControl("rightArrow", "Right Arrow");
        public KeyControl wKey { get; } = new KeyControl("w", "W");
        public KeyControl aKey { get; } = new KeyControl("a", "A");
        public KeyControl sKey { get; } = new KeyControl("s", "S");
        public KeyControl dKey { get; } = new KeyControl("d", "D");
        public KeyControl leftShiftKey { get; } = new KeyControl("leftShift", "Left Shift");
        public KeyControl rightShiftKey { get; } = new KeyControl("rightShift", "Right Shift");

        IEnumerable<ButtonControl> allKeys => new ButtonControl[] { escapeKey, upArrowKey, downArrowKey, leftArrowKey, rightArrowKey, wKey, aKey, sKey, dKey, leftShiftKey, rightShiftKey };
        internal static ButtonControl FindControl(string path) => current?.allKeys.FirstOrDefault(k => k.path == path);
    }

    public sealed class Gamepad
    {
        public static Gamepad current { get; set; } = new Gamepad();

        public ButtonControl buttonEast { get; } = new ButtonControl("<Gamepad>/buttonEast", "B");
        public DpadControl dpad { get; } = new DpadControl("Gamepad", "dpad");
        public DpadControl leftStick { get; } = new DpadControl("Gamepad", "leftStick");
    }

    public struct InputBinding
    {
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        public InputAction(string name, string binding = null)
        {
            this.name = name;
            if (binding != null) m_Bindings.Add(new InputBinding { path = binding });
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        /// <summary>
        /// Enable only sets the flag; the stub's action reads no input and raises no callbacks.
        /// </summary>
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        internal void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = m_Bindings[bindingIndex];
            b.overridePath = path;
            m_Bindings[bindingIndex] = b;
        }
    }

    public sealed class InputActionAsset : ScriptableObject
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputAction AddAction(string name, string binding)
        {
            var action = new InputAction(name, binding);
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId) => m_Actions.FirstOrDefault(a => a.name == actionNameOrId);
        internal IEnumerable<InputAction> actions => m_Actions;
    }

    public static class InputActionRebindingExtensions
    {
        sealed class OverrideEntry
        {
            public string action { get; set; }
            public int index { get; set; }
            public string path { get; set; }
        }

        sealed class OverrideList
        {
            public List<OverrideEntry> bindings { get; set; } = new List<OverrideEntry>();
        }

        /// <summary>
        /// Only keyboard controls get their display name here. Any other path gives its last
        /// segment, so "&lt;Gamepad&gt;/buttonEast" shows as "buttonEast" where the Input System
        /// would give the control's display name.
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            string path = action.bindings[bindingIndex].effectivePath;
            return Keyboard.FindControl(path)?.displayName ?? path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Each override is recorded by action name and binding index. The Input System's JSON keys
        /// bindings by id and has more fields, so its saved strings don't load here as they would
        /// there.
        /// </summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var list = new OverrideList();
            foreach (var action in asset.actions)
                for (int i = 0; i < action.bindings.Count; i++)
                    if (!string.IsNullOrEmpty(action.bindings[i].overridePath))
                        list.bindings.Add(new OverrideEntry { action = action.name, index = i, path = action.bindings[i].overridePath });
            return JsonSerializer.Serialize(list);
        }

        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            foreach (var entry in JsonSerializer.Deserialize<OverrideList>(json).bindings)
            {
                var action = asset.FindAction(entry.action);
                if (action != null && entry.index < action.bindings.Count) action.ApplyBindingOverride(entry.index, entry.path);
            }
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset)
        {
            foreach (var action in asset.actions)
                for (int i = 0; i < action.bindings.Count; i++)
                    action.ApplyBindingOverride(i, null);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, Math.Max(0, bindingIndex));

        public sealed class RebindingOperation : IDisposable
        {
            internal static RebindingOperation s_Listening;

            readonly InputAction m_Action;
            readonly int m_BindingIndex;
            string m_CancelPath;
            Action<RebindingOperation> m_OnComplete, m_OnCancel;

            internal RebindingOperation(InputAction action, int bindingIndex) { m_Action = action; m_BindingIndex = bindingIndex; }

            public bool started => s_Listening == this;
            public RebindingOperation WithCancelingThrough(string binding) { m_CancelPath = binding; return this; }
            // Without a stream of device events there is never a better match to wait for: the first press completes.
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }
            /// <summary>
            /// The stub does no enabled check; the Input System throws if the action is enabled.
            /// Starting replaces any other listening operation without calling that operation's
            /// cancel callback.
            /// </summary>
            public RebindingOperation Start() { s_Listening = this; return this; }

            public void Cancel()
            {
                if (!started) return;
                s_Listening = null;
                m_OnCancel?.Invoke(this);
            }

            internal void OnControlPressed(ButtonControl control)
            {
                if (control.path == m_CancelPath) { Cancel(); return; }
                s_Listening = null;
                m_Action.ApplyBindingOverride(m_BindingIndex, control.path);
                m_OnComplete?.Invoke(this);
            }

            public void Dispose() { if (started) s_Listening = null; }
        }
    }
}

namespace UnityEngine
{
    public enum KeyCode { A, D, S, W, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift, Escape }

    /// <summary>The older input API, reading the same keyboard as the input system.</summary>
    public static class Input
    {
        static InputSystem.ButtonControl Key(KeyCode key)
        {
            var kb = InputSystem.Keyboard.current;
            return key switch
            {
                KeyCode.A => kb.aKey, KeyCode.D => kb.dKey, KeyCode.S => kb.sKey, KeyCode.W => kb.wKey,
                KeyCode.UpArrow => kb.upArrowKey, KeyCode.DownArrow => kb.downArrowKey,
                KeyCode.LeftArrow => kb.leftArrowKey, KeyCode.RightArrow => kb.rightArrowKey,
                KeyCode.LeftShift => kb.leftShiftKey, KeyCode.RightShift => kb.rightShiftKey,
                _ => kb.escapeKey
            };
        }

        public static bool GetKey(KeyCode key) => InputSystem.Keyboard.current != null && Key(key).isPressed;
        public static bool GetKeyDown(KeyCode key) => InputSystem.Keyboard.current != null && Key(key).wasPressedThisFrame;
    }
}
