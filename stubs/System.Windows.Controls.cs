// Stand-in for the phone's Silverlight elements, transforms, touch input and navigation
// (System.Windows.Controls, .Media, .Input, .Navigation). Nothing is drawn: a test plays the user's tap
// (Button.Tap) and the touch panel (Touch.ReportFrame).
using System;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    // the surface the runner draws on; nothing is drawn here
    public class DrawingSurfaceBackgroundGrid : Panel
    {
        public void SetBackgroundContentProvider(object _provider)
        {
        }

        public void SetBackgroundManipulationHandler(object _handler)
        {
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }

        public event RoutedEventHandler Click;

        // the user's tap
        public void Tap()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte _a, byte _r, byte _g, byte _b)
        {
            return new Color { A = _a, R = _r, G = _g, B = _b };
        }
    }

    public struct Matrix
    {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1.0, M22 = 1.0 }; }
        }
    }

    public class Transform
    {
    }

    public class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public enum TouchAction
    {
        Down,
        Move,
        Up
    }

    public class TouchDevice
    {
        public int Id { get; set; }
    }

    public class TouchPoint
    {
        public TouchPoint(TouchAction _action, Point _position, int _deviceId)
        {
            Action = _action;
            Position = _position;
            TouchDevice = new TouchDevice { Id = _deviceId };
        }

        public TouchAction Action { get; private set; }
        public Point Position { get; private set; }
        public TouchDevice TouchDevice { get; private set; }
    }

    public class TouchPointCollection : List<TouchPoint>
    {
    }

    public class TouchFrameEventArgs : EventArgs
    {
        private TouchPointCollection m_points;

        public TouchFrameEventArgs(TouchPointCollection _points)
        {
            m_points = _points;
        }

        /// <summary>
        /// _relativeTo is ignored: points keep the positions given to ReportFrame, while the phone
        /// gives them in the element's coordinates.
        /// </summary>
        public TouchPointCollection GetTouchPoints(UIElement _relativeTo)
        {
            return m_points;
        }
    }

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        // the touch panel reports one frame of points
        public static void ReportFrame(params TouchPoint[] _points)
        {
            TouchPointCollection points = new TouchPointCollection();
            points.AddRange(_points);
            if (FrameReported != null)
            {
                FrameReported(null, new TouchFrameEventArgs(points));
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object _content, Uri _uri, NavigationMode _mode)
        {
            Content = _content;
            Uri = _uri;
            NavigationMode = _mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri _uri, Exception _exception)
        {
            Uri = _uri;
            Exception = _exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }
}
