// Stand-in for the Unity Input System devices and controls (com.unity.inputsystem): a mouse and a keyboard whose
// state the host sets through UnityStandIn.InputHost; there is no touchscreen.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        static int s_NextId;
        readonly int m_DeviceId = ++s_NextId;

        internal InputDevice() { }

        public int deviceId => m_DeviceId;
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        internal InputControl() { }

        public abstract TValue ReadValue();
    }

    public class Pointer : InputDevice
    {
        readonly Vector2Control m_Position = new Vector2Control();
        readonly Vector2Control m_Delta = new Vector2Control();
        readonly ButtonControl m_Press = new ButtonControl();

        internal Pointer() { }

        /// <summary>
        /// Always the mouse here, whereas Unity gives the pointer used last, or null when there is
        /// none.
        /// </summary>
        public static Pointer current => Mouse.current;
        public Vector2Control position => m_Position;
        public Vector2Control delta => m_Delta;
        public ButtonControl press => m_Press;
    }

    public class Mouse : Pointer
    {
        static Mouse s_Current;

        internal Mouse() { }

        /// <summary>
        /// Created on first read, so it is never null, unlike Unity, where current stays null until
        /// a mouse device has been added.
        /// </summary>
        public static new Mouse current => s_Current ?? (s_Current = new Mouse());
        public ButtonControl leftButton => press;
    }

    public class Touchscreen : Pointer
    {
        internal Touchscreen() { }

        public static new Touchscreen current => null;
    }

    public class Keyboard : InputDevice
    {
        static Keyboard s_Current;
        readonly Dictionary<string, ButtonControl> m_Keys = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        internal Keyboard() { }

        /// <summary>
        /// Never null either, as with the mouse.
        /// </summary>
        public static Keyboard current => s_Current ?? (s_Current = new Keyboard());
        public ButtonControl spaceKey => Key("space");

        internal ButtonControl Key(string controlName)
        {
            if (!m_Keys.TryGetValue(controlName, out var control))
            {
                control = new ButtonControl();
                m_Keys.Add(controlName, control);
            }
            return control;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        bool m_Pressed;
        int m_PressFrame = -1;

        internal ButtonControl() { }

        public bool isPressed => m_Pressed;
        public bool wasPressedThisFrame => m_PressFrame == Time.frameCount;
        internal int PressFrame => m_PressFrame;

        public override float ReadValue() => m_Pressed ? 1f : 0f;

        internal void Set(bool pressed)
        {
            if (m_Pressed == pressed)
            {
                return;
            }
            m_Pressed = pressed;
            if (pressed)
            {
                m_PressFrame = Time.frameCount;
            }
            InputRuntime.ControlChanged(this);
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 Value;

        internal Vector2Control() { }

        public override Vector2 ReadValue() => Value;
    }
}
