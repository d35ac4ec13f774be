// Stand-in for the phone's Silverlight UI framework (System.Windows): the application, its one UI thread
// and the base classes of the elements. LoadComponent reads a page's embedded .xaml as the phone does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public struct Point
    {
        public Point(double _x, double _y)
        {
            X = _x;
            Y = _y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception _exception)
        {
            ExceptionObject = _exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; internal set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Deployment.Current.Dispatcher = new Dispatcher();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // ends the UI loop, and with it the app
        public void Terminate()
        {
            Deployment.Current.Dispatcher.Stop();
        }

        internal void RaiseUnhandledException(Exception _exception)
        {
            if (UnhandledException != null)
            {
                UnhandledException(this, new ApplicationUnhandledExceptionEventArgs(_exception));
            }
        }

        // builds the elements of the .xaml embedded beside _component's class, names them for FindName and
        // wires their events to _component's methods
        public static void LoadComponent(object _component, Uri _resourceLocator)
        {
            string path = _resourceLocator.OriginalString;
            // Only the text after the last '/' is used, as a resource name in _component's own
            // assembly; the assembly named in the URI is ignored, whereas Silverlight resolves the
            // full component path.
            Xaml.Apply(_component, Xaml.Read(_component.GetType().Assembly, path.Substring(path.LastIndexOf('/') + 1)), _component);
        }
    }

    internal static class Xaml
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static XElement Read(Assembly _assembly, string _name)
        {
            Stream stream = _assembly.GetManifestResourceStream(_name);
            if (stream == null)
            {
                throw new InvalidOperationException("No XAML resource " + _name + " in " + _assembly.GetName().Name);
            }
            using (stream)
            {
                return XElement.Load(stream);
            }
        }

        public static void Apply(object _target, XElement _element, object _component)
        {
            foreach (XAttribute attribute in _element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || name.Contains('.') || attribute.Value.StartsWith("{"))
                {
                    continue;   // attached properties and markup extensions are the renderer's business
                }
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name" && _component is FrameworkElement)
                    {
                        ((FrameworkElement)_component).m_names[attribute.Value] = _target;
                    }
                    continue;
                }
                EventInfo info = _target.GetType().GetEvent(name);
                PropertyInfo property = _target.GetType().GetProperty(name);
                if (info != null)
                {
                    MethodInfo handler = _component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    info.AddEventHandler(_target, Delegate.CreateDelegate(info.EventHandlerType, _component, handler));
                }
                else if (property != null && property.CanWrite)
                {
                    Type type = property.PropertyType;
                    // Values go through Enum.Parse or Convert.ChangeType in the invariant culture,
                    // not Silverlight's type converters, so a value such as a brush or a thickness
                    // is not converted here.
                    property.SetValue(_target, type.IsEnum ? Enum.Parse(type, attribute.Value) : type == typeof(object) ? attribute.Value : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in _element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    IList list = (IList)_target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1)).GetValue(_target);
                    foreach (XElement item in child.Elements())
                    {
                        list.Add(Create(item, _component));
                    }
                }
                else if (_target is Controls.Panel)
                {
                    ((Controls.Panel)_target).Children.Add((UIElement)Create(child, _component));
                }
                else
                {
                    _target.GetType().GetProperty("Content").SetValue(_target, Create(child, _component));
                }
            }
        }

        private static object Create(XElement _element, object _component)
        {
            string space = _element.Name.NamespaceName;
            string[] spaces = space.StartsWith("clr-namespace:") ? new string[] { space.Substring(14).Split(';')[0] } : new string[] { "System.Windows.Controls", "System.Windows" };
            foreach (string candidate in spaces)
            {
                Type type = typeof(Xaml).Assembly.GetType(candidate + "." + _element.Name.LocalName);
                if (type != null)
                {
                    object created = Activator.CreateInstance(type);
                    Apply(created, _element, _component);
                    return created;
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + _element.Name);
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Media.Transform RenderTransform { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> m_names = new Dictionary<string, object>();

        /// <summary>
        /// Width and Height start at 0 in this stub, unlike Silverlight, where they start as NaN.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        public object FindName(string _name)
        {
            object found;
            // Only names registered by LoadComponent with this element as the component are found,
            // whereas Silverlight searches the element's namescope.
            return m_names.TryGetValue(_name, out found) ? found : null;
        }
    }
}
