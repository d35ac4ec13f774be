using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using WinPhoneRunnerAppComponent;
using WinPhoneRunnerAppInterop;

namespace WinPhoneRunnerAppInterop
{
    public partial class App : Application
    {
        /// <summary>
        /// Created by InitializePhoneApplication, but it only becomes RootVisual after the first
        /// navigation completes.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Set once InitializePhoneApplication has run, so the frame and its handlers are never
        /// created or attached twice.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();
           
            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Tells the Direct3D background that the app is in the foreground again. Deactivated
            // clears this flag.
            Direct3DBackground backgroundGraphicsContent = MainPage.GetD3DBackground();
            backgroundGraphicsContent.SetAppActivated(true);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Clears the activated flag on the Direct3D background when the app goes to the
            // background.
            Direct3DBackground backgroundGraphicsContent = MainPage.GetD3DBackground();
            backgroundGraphicsContent.SetAppActivated(false);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

        }

        // Code to execute if a navigation fails
        void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Logged through MainPage's debug output so the failure is recorded even when no
            // debugger is attached.
            MainPage.OutputDebug("RootFrame Navigation Failed");
            MainPage.OutputDebug(e.Exception.ToString());
            if (Debugger.IsAttached)
            {              
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Logging happens before the debugger check, so the exception text is written whether
            // or not a debugger is attached.
            MainPage.OutputDebug("An Unhandled Exception occurred");
            MainPage.OutputDebug(e.ExceptionObject.ToString());
            if (Debugger.IsAttached)
            {                
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();                
            }
        }

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // This handler removes itself after its first run, so RootVisual is set only once. The
            // splash screen stays up until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Handle reset requests for clearing the backstack
            RootFrame.Navigated += CheckForResetNavigation;

            // Handle the application being obscured
            RootFrame.Obscured += Application_Obscured;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        /// <summary>
        /// A Reset navigation does not change the stack by itself. It arms a one-shot handler that
        /// decides on the following navigation.
        /// </summary>
        private void CheckForResetNavigation(object sender, NavigationEventArgs e)
        {
            // If the app has received a 'reset' navigation, then we need to check
            // on the next navigation to see if the page stack should be reset
            if (e.NavigationMode == NavigationMode.Reset)
                RootFrame.Navigated += ClearBackStackAfterReset;
        }

        /// <summary>
        /// This handler is unsubscribed before anything else. It therefore runs at most once per
        /// Reset, even when the next navigation is not New.
        /// </summary>
        private void ClearBackStackAfterReset(object sender, NavigationEventArgs e)
        {
            // Unregister the event so it doesn't get called again
            RootFrame.Navigated -= ClearBackStackAfterReset;

            // Only clear the stack for 'new' (forward) navigations
            if (e.NavigationMode != NavigationMode.New)
                return;

            // For UI consistency, clear the entire page stack
            while (RootFrame.RemoveBackEntry() != null)
            {
                // RemoveBackEntry returns null once the back stack is empty, which ends the loop.
                ; // do nothing
            }
        }

        /// <summary>
        /// Passes the frame's Obscured notification on to the Direct3D background.
        /// </summary>
        private void Application_Obscured(object sender, ObscuredEventArgs e)
        {
            Direct3DBackground backgroundGraphicsContent = MainPage.GetD3DBackground();
            backgroundGraphicsContent.SetAppObscured();
        }
    }
}
