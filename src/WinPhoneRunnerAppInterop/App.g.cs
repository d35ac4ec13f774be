// Stands for what the phone SDK's XAML build step generates from App.xaml (App.g.i.cs).
using System;
using System.Windows;

namespace WinPhoneRunnerAppInterop
{
    public partial class App : Application
    {
        private bool m_contentLoaded;

        public void InitializeComponent()
        {
            if (m_contentLoaded)
            {
                return;
            }
            m_contentLoaded = true;
            Application.LoadComponent(this, new Uri("/WinPhoneRunnerAppInterop;component/App.xaml", UriKind.Relative));
        }
    }
}
