// Stand-in for CPF's input types (CPF is a UI framework served by no registry): the event
// arguments the client's handlers read. No device is read; tests and callers raise them.
using System;
using System.Collections.Generic;
using CPF.Drawing;

namespace CPF.Input
{
    public enum MouseButton
    {
        None,
        Left,
        Right,
        Middle,
    }

    public enum MouseButtonState
    {
        Released,
        Pressed,
    }

    [Flags]
    public enum InputModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
    }

    public enum Keys
    {
        None,
        Back,
        Tab,
        Enter,
        Escape,
        Space,
        Left,
        Up,
        Right,
        Down,
        Delete,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public enum DataFormat
    {
        Text,
        Html,
        Image,
        FileNames,
        Bitmap,
    }

    public class InputEventArgs : RoutedEventArgs
    {
    }

    public class MouseEventArgs : InputEventArgs
    {
        public MouseEventArgs() { }

        public MouseEventArgs(Point location)
        {
            Location = location;
        }

        public Point Location { get; internal set; }
        public MouseButtonState LeftButton { get; internal set; }
        public MouseButtonState RightButton { get; internal set; }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(MouseButton button)
        {
            MouseButton = button;
            if (button == MouseButton.Left) LeftButton = MouseButtonState.Pressed;
            if (button == MouseButton.Right) RightButton = MouseButtonState.Pressed;
        }

        public MouseButton MouseButton { get; private set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public MouseWheelEventArgs(Vector delta)
        {
            Delta = delta;
        }

        public Vector Delta { get; private set; }
    }

    public class KeyEventArgs : InputEventArgs
    {
        public KeyEventArgs(Keys key, InputModifiers modifiers = InputModifiers.None)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Keys Key { get; private set; }
        public InputModifiers Modifiers { get; private set; }
    }

    public class TextInputEventArgs : InputEventArgs
    {
        public TextInputEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public interface IDataObject
    {
        object GetData(DataFormat dataFormat);
    }

    public class DragEventArgs : RoutedEventArgs
    {
        public DragEventArgs(IDataObject data, Point location)
        {
            Data = data;
            Location = location;
        }

        public Point Location { get; internal set; }
        public IDataObject Data { get; private set; }
    }

    /// <summary>The clipboard of this process: what was set is what is read.</summary>
    public static class Clipboard
    {
        private static readonly Dictionary<DataFormat, object> data = new Dictionary<DataFormat, object>();

        /// <summary>
        /// Held only in this process's memory, so other programs neither see what is set here nor
        /// supply what is read, unlike CPF, whose clipboard goes through the system's.
        /// </summary>
        public static void SetData(params (DataFormat, object)[] items)
        {
            lock (data)
            {
                data.Clear();
                foreach ((DataFormat, object) d in items) data[d.Item1] = d.Item2;
            }
        }

        public static object GetData(DataFormat dataFormat)
        {
            lock (data)
            {
                object v;
                return data.TryGetValue(dataFormat, out v) ? v : null;
            }
        }
    }
}
