// Stand-in for the Unity Input System's event processing (com.unity.inputsystem internals): the host's input is
// queued and applied at the start of the next frame, where it updates the devices and performs bound actions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityStandIn
{
    public static class InputHost
    {
        public static void MousePosition(Vector2 position)
        {
            InputRuntime.Hook();
            var mouse = Mouse.current;
            // Position and delta change at once rather than at the next frame as the queued button
            // and key input does, and delta adds up over all calls until PostLateUpdate clears it.
            mouse.delta.Value += position - mouse.position.Value;
            mouse.position.Value = position;
        }

        public static void MouseButton(bool down) => InputRuntime.Queue(() => Mouse.current.press.Set(down));

        public static void KeyDown(string keyName)
        {
            var control = Keyboard.current.Key(InputRuntime.ControlName(keyName));
            InputRuntime.Queue(() => InputRuntime.PressOnce(control));
        }
    }
}

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();
        static readonly List<Action> s_Pending = new List<Action>();
        static readonly List<ButtonControl> s_PressedOnce = new List<ButtonControl>();
        static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked)
            {
                return;
            }
            s_Hooked = true;
            UnityStandIn.PlayerLoop.EarlyUpdate += EarlyUpdate;
            UnityStandIn.PlayerLoop.PostLateUpdate += PostLateUpdate;
        }

        internal static void Queue(Action change)
        {
            Hook();
            lock (s_Pending)
            {
                s_Pending.Add(change);
            }
        }

        internal static void PressOnce(ButtonControl control)
        {
            control.Set(true);
            if (!s_PressedOnce.Contains(control))
            {
                s_PressedOnce.Add(control);
            }
        }

        static void EarlyUpdate()
        {
            foreach (var control in s_PressedOnce.Where(c => c.PressFrame < Time.frameCount).ToList())
            {
                s_PressedOnce.Remove(control);
                control.Set(false);
            }
            List<Action> pending;
            lock (s_Pending)
            {
                pending = s_Pending.ToList();
                s_Pending.Clear();
            }
            foreach (var change in pending)
            {
                UnityStandIn.Messages.Guard(change);
            }
        }

        static void PostLateUpdate() => Mouse.current.delta.Value = Vector2.zero;

        internal static void ControlChanged(ButtonControl control)
        {
            foreach (var action in EnabledActions.ToList())
            {
                if (action.enabled && action.Binds(control))
                {
                    action.Refresh();
                }
            }
        }

        // "<Keyboard>/escape", "<Mouse>/leftButton", "<Pointer>/press".
        internal static ButtonControl Resolve(string path)
        {
            var slash = path.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }
            var device = path.Substring(0, slash).Trim('<', '>', ' ');
            var control = path.Substring(slash + 1).Trim();
            if (device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase))
            {
                // Any control name gets a key, created on first use, whereas Unity resolves only
                // controls the keyboard has.
                return Keyboard.current.Key(control);
            }
            // Only the left button and press resolve here, and "<Pointer>/press" means the mouse
            // alone; other mouse controls such as rightButton or position give null, though Unity
            // binds them.
            if ((device.Equals("Mouse", StringComparison.OrdinalIgnoreCase) || device.Equals("Pointer", StringComparison.OrdinalIgnoreCase)) &&
                (control.Equals("leftButton", StringComparison.OrdinalIgnoreCase) || control.Equals("press", StringComparison.OrdinalIgnoreCase)))
            {
                return Mouse.current.press;
            }
            return null;
        }

        // Host key names ("Escape", "Space", "Enter", "LeftArrow", "W", "1") to keyboard control names.
        internal static string ControlName(string keyName)
        {
            var name = (keyName ?? "").Trim().Replace(" ", "");
            switch (name.ToLowerInvariant())
            {
                case "esc": return "escape";
                case "return": return "enter";
                case "up": return "upArrow";
                case "down": return "downArrow";
                case "left": return "leftArrow";
                case "right": return "rightArrow";
                case "del": return "delete";
            }
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                return "digit" + name;
            }
            return name;
        }

        internal static float Magnitude(object value) => value switch
        {
            float f => Math.Abs(f),
            Vector2 v => (float)Math.Sqrt(v.x * v.x + v.y * v.y),
            _ => 0f
        };
    }
}
