// Stand-in for Unity's Input System package (not Unity's code): actions bound to control paths,
// read from one shared device state that the host sets (InputDevices).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>The devices' controls, by path ("&lt;Keyboard&gt;/space"): the host sets them, every action reads them.</summary>
    public static class InputDevices
    {
        static readonly Dictionary<string, Vector2> controls = new Dictionary<string, Vector2>();
        static readonly HashSet<string> oneFrame = new HashSet<string>();
        internal static readonly List<InputAction> enabled = new List<InputAction>();

        public static void Set(string path, Vector2 value) => controls[path] = value;
        public static void Press(string path) => Set(path, new Vector2(1, 0));
        public static void Release(string path) => Set(path, Vector2.zero);

        /// <summary>A value that returns to zero after the next frame, as a mouse's delta.</summary>
        public static void SetForOneFrame(string path, Vector2 value)
        {
            Set(path, value);
            oneFrame.Add(path);
        }

        internal static Vector2 Read(string path) => controls.TryGetValue(path, out Vector2 value) ? value : Vector2.zero;

        internal static void Reset()
        {
            controls.Clear();
            oneFrame.Clear();
            enabled.Clear();
        }

        /// <summary>Before Update: each enabled action whose control changed is performed or canceled.</summary>
        internal static void Dispatch()
        {
            foreach (InputAction action in enabled.ToList()) action.Dispatch();
        }

        internal static void EndFrame()
        {
            foreach (string path in oneFrame) controls[path] = Vector2.zero;
            oneFrame.Clear();
        }
    }

    public sealed class InputAction
    {
        readonly string binding;
        Vector2 last;

        public struct CallbackContext { }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name, string binding)
        {
            this.name = name;
            this.binding = binding;
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            last = Vector2.zero;
            InputDevices.enabled.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            InputDevices.enabled.Remove(this);
        }

        internal void Dispatch()
        {
            Vector2 value = InputDevices.Read(binding);
            if (value.Equals(last)) return;
            last = value;
            if (value.magnitude > 0) performed?.Invoke(default);
            else canceled?.Invoke(default);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return (TValue)(object)(enabled ? InputDevices.Read(binding) : Vector2.zero);
        }

        /// <summary>Past the press point of a button (0.5).</summary>
        public bool IsPressed() => enabled && InputDevices.Read(binding).magnitude >= 0.5f;
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name) { this.name = name; }

        public string name { get; }

        public InputAction AddAction(string name, string binding)
        {
            InputAction action = new InputAction(name, binding);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }
}
