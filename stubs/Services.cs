// Stand-ins for the ad and analytics services: the ad SDK's AdControl (Microsoft.Advertising, an element with
// the properties the page sets; no ads are served here), Google Analytics (GoogleAnalyticsTracker) and Flurry
// (FlurryWP8SDK). The analytics stand-ins write each hit as one line to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : FrameworkElement
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }
        public bool IsAutoCollapseEnabled { get; set; }
    }
}

namespace Microsoft.Advertising
{
    /// <summary>
    /// Carries nothing here; the ad SDK's AdErrorEventArgs carries the Error that stopped the ad.
    /// </summary>
    public class AdErrorEventArgs : EventArgs
    {
    }
}

namespace GoogleAnalyticsTracker
{
    public class Tracker
    {
        private string m_propertyId;

        public Tracker(string _propertyId, string _domain)
        {
            m_propertyId = _propertyId;
        }

        public bool ThrowOnErrors { get; set; }

        public void TrackPageView(string _pageTitle, string _pageUrl)
        {
            Console.WriteLine("ga: " + m_propertyId + " pageview " + _pageTitle + " " + _pageUrl);
        }

        public void TrackEvent(string _category, string _action, string _label, int _value)
        {
            Console.WriteLine("ga: " + m_propertyId + " event " + _category + " " + _action + " " + _label + " " + _value);
        }
    }
}

namespace FlurryWP8SDK
{
    public static class Api
    {
        public static void StartSession(string _apiKey)
        {
            Console.WriteLine("flurry: session " + _apiKey);
        }

        public static void LogEvent(string _eventId, bool _timed)
        {
            LogEvent(_eventId, new List<Models.Parameter>(), _timed);
        }

        public static void LogEvent(string _eventId, List<Models.Parameter> _parameters, bool _timed)
        {
            Console.WriteLine("flurry: event " + _eventId + (_timed ? " timed" : "") + string.Concat(_parameters.Select(p => " " + p.Name + "=" + p.Value)));
        }
    }
}

namespace FlurryWP8SDK.Models
{
    public class Parameter
    {
        public Parameter(string _name, string _value)
        {
            Name = _name;
            Value = _value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
