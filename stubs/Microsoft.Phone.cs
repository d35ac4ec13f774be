// Stand-in for the phone's application model (Microsoft.Phone.Controls, Microsoft.Phone.Shell): pages, the
// frame, the lifecycle service and the live tiles. A test plays the phone: it turns the device, presses the
// back key, obscures, activates or deactivates the app, and chooses the primary tile's template.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation _orientation)
        {
            Orientation = _orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    /// <summary>
    /// Carries nothing here; the phone's ObscuredEventArgs has IsLocked, which tells whether the
    /// lock screen caused it.
    /// </summary>
    public class ObscuredEventArgs : EventArgs
    {
    }

    public class PhoneApplicationPage : FrameworkElement
    {
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public UIElement Content { get; set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        // the device turns
        public void ChangeOrientation(PageOrientation _orientation)
        {
            Orientation = _orientation;
            if (OrientationChanged != null)
            {
                OrientationChanged(this, new OrientationChangedEventArgs(_orientation));
            }
        }

        // the user presses the back key; answers whether the page cancelled it
        public bool PressBackKey()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnBackKeyPress(e);
            return e.Cancel;
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        private List<Uri> m_backStack = new List<Uri>();

        public object Content { get; private set; }
        public Uri Source { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public event EventHandler<ObscuredEventArgs> Obscured;

        // loads the page whose .xaml the app embeds, on the UI thread; the phone resumes an app with a Reset
        // navigation to the page it shows, then a New one
        public bool Navigate(Uri _source, NavigationMode _mode = NavigationMode.New)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Only a New navigation builds a page and pushes the old Source onto the back
                // stack. Any other mode just raises Navigated, with Content and Source unchanged.
                // The phone's Navigate takes no mode, so only this stub can be called with Reset.
                if (_mode == NavigationMode.New)
                {
                    object page;
                    try
                    {
                        Assembly assembly = Application.Current.GetType().Assembly;
                        XElement xaml = Xaml.Read(assembly, _source.OriginalString.TrimStart('/'));
                        page = Activator.CreateInstance(assembly.GetType(xaml.Attribute(Xaml.X + "Class").Value));
                    }
                    catch (Exception e)
                    {
                        if (NavigationFailed != null)
                        {
                            NavigationFailed(this, new NavigationFailedEventArgs(_source, e));
                        }
                        return;
                    }
                    if (Source != null)
                    {
                        m_backStack.Add(Source);
                    }
                    Content = page;
                    Source = _source;
                }
                if (Navigated != null)
                {
                    Navigated(this, new NavigationEventArgs(Content, _source, _mode));
                }
            });
            return true;
        }

        /// <summary>
        /// Gives the newest entry's Uri, or null when the stack is empty; the phone's frame returns
        /// a JournalEntry instead.
        /// </summary>
        public Uri RemoveBackEntry()
        {
            if (m_backStack.Count == 0)
            {
                return null;
            }
            Uri entry = m_backStack[m_backStack.Count - 1];
            m_backStack.RemoveAt(m_backStack.Count - 1);
            return entry;
        }

        // a call, the lock screen or a reminder covers the app
        public void RaiseObscured()
        {
            if (Obscured != null)
            {
                Obscured(this, new ObscuredEventArgs());
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries nothing here; on the phone, IsApplicationInstancePreserved tells whether the app's
    /// memory survived.
    /// </summary>
    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; } = new ConcurrentDictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Nothing in this stub raises Closing, while the phone raises it when the user backs out
        /// of the app.
        /// </summary>
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        public void RaiseActivated()
        {
            if (Activated != null)
            {
                Activated(this, new ActivatedEventArgs());
            }
        }

        public void RaiseDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }
    }

    public class ShellTileData
    {
        public string Title { get; set; }
        public int Count { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
    }

    public class FlipTileData : ShellTileData
    {
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
        public string BackTitle { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public Color BackgroundColor { get; set; }
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
        public string WideContent1 { get; set; }
        public string WideContent2 { get; set; }
        public string WideContent3 { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public IEnumerable<Uri> CycleImages { get; set; }
        public Uri SmallBackgroundImage { get; set; }
    }

    public class ShellTile
    {
        private static ShellTile ms_primary = new ShellTile();

        // the app's tiles: its primary tile
        public static IEnumerable<ShellTile> ActiveTiles
        {
            // Only the primary tile is listed; on the phone, the app's secondary tiles follow it.
            get { return new ShellTile[] { ms_primary }; }
        }

        // the template the tile was made with: FlipTileData unless a test sets IconicTileData or CycleTileData
        public Type Template { get; set; } = typeof(FlipTileData);

        // what the tile shows
        public ShellTileData Data { get; private set; }

        public void Update(ShellTileData _data)
        {
            Type template = _data is StandardTileData ? typeof(FlipTileData) : _data.GetType();
            if (template != Template)
            {
                throw new InvalidOperationException("The tile's template is " + Template.Name + ", not " + template.Name);
            }
            Data = _data;
        }
    }
}
