// Stands for what the phone SDK's XAML build step generates from MainPage.xaml (MainPage.g.i.cs): the named
// elements, found after the page's XAML is loaded.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace WinPhoneRunnerAppInterop
{
    public partial class MainPage : PhoneApplicationPage
    {
        internal DrawingSurfaceBackgroundGrid DrawingSurfaceBackground;
        internal StackPanel InputDialog;
        internal TextBlock InputTitle;
        internal TextBox InputTextBox;
        internal StackPanel QuestionDialog;
        internal TextBlock QuestionTitle;
        internal StackPanel LoginDialog;
        internal TextBox LoginUserName;
        internal TextBox LoginPassowrd;
        internal StackPanel MessageDialog;
        internal TextBlock MessageTitle;
        internal TextBlock MessageBody;

        private bool m_contentLoaded;

        public void InitializeComponent()
        {
            if (m_contentLoaded)
            {
                return;
            }
            m_contentLoaded = true;
            Application.LoadComponent(this, new Uri("/WinPhoneRunnerAppInterop;component/MainPage.xaml", UriKind.Relative));
            DrawingSurfaceBackground = (DrawingSurfaceBackgroundGrid)FindName("DrawingSurfaceBackground");
            InputDialog = (StackPanel)FindName("InputDialog");
            InputTitle = (TextBlock)FindName("InputTitle");
            InputTextBox = (TextBox)FindName("InputTextBox");
            QuestionDialog = (StackPanel)FindName("QuestionDialog");
            QuestionTitle = (TextBlock)FindName("QuestionTitle");
            LoginDialog = (StackPanel)FindName("LoginDialog");
            LoginUserName = (TextBox)FindName("LoginUserName");
            LoginPassowrd = (TextBox)FindName("LoginPassowrd");
            MessageDialog = (StackPanel)FindName("MessageDialog");
            MessageTitle = (TextBlock)FindName("MessageTitle");
            MessageBody = (TextBlock)FindName("MessageBody");
        }
    }
}
