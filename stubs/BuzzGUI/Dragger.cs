// Stand-in for the host's GUI library (BuzzGUI.Common.Dragger): mouse dragging on one element.
using System;
using System.Windows;
using System.Windows.Input;

namespace BuzzGUI.Common
{
    public enum DraggerMode { Local }

    public class DragMouseGesture
    {
        public MouseButton Button { get; set; }
    }

    /// <summary>
    /// A press of the gesture's button on Element captures the mouse and calls BeginDrag(position
    /// in Element, Alt held, click count); each move calls Drag with the offset from the press
    /// point; the release ends the drag.
    /// </summary>
    public class Dragger
    {
        UIElement element;
        Point start;
        bool dragging;

        public DragMouseGesture Gesture { get; set; }
        public DraggerMode Mode { get; set; }
        public Action<Point, bool, int> BeginDrag { get; set; }
        public Action<Vector> Drag { get; set; }

        public UIElement Element
        {
            get { return element; }
            set
            {
                element = value;
                element.MouseDown += Element_MouseDown;
                element.MouseMove += Element_MouseMove;
                element.MouseUp += Element_MouseUp;
                element.LostMouseCapture += (sender, e) => dragging = false;
            }
        }

        void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != Gesture.Button) return;
            start = e.GetPosition(element);
            dragging = element.CaptureMouse();
            if (BeginDrag != null) BeginDrag(start, (Keyboard.Modifiers & ModifierKeys.Alt) != 0, e.ClickCount);
            e.Handled = true;
        }

        void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging && Drag != null) Drag(e.GetPosition(element) - start);
        }

        void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!dragging || e.ChangedButton != Gesture.Button) return;
            dragging = false;
            element.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
}
