// The phone's part in starting the app: it creates the App, navigates to the first page, says the app is
// launching and runs the UI thread until the app quits (the runner calls Quit).
using System;
using System.Windows;
using Microsoft.Phone.Shell;

namespace WinPhoneRunnerAppInterop.Example
{
    public static class Program
    {
        public static void Main(string[] _args)
        {
            App app = new App();
            app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            PhoneApplicationService.Current.RaiseLaunching();
            Deployment.Current.Dispatcher.Run();
        }
    }
}
