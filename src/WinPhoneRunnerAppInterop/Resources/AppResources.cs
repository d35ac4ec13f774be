// Stands for the strongly typed class that the phone SDK generates from Resources/AppResources.resx: the app's
// localized strings. The app reads none of them yet.
namespace WinPhoneRunnerAppInterop.Resources
{
    public class AppResources
    {
    }
}
