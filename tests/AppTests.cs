/*
 * Starts the app through the Phone helper and checks what reaches the runner: the interface handed
 * over at start, activation and obscuring, back-key handling, orientation codes, touch frames and
 * Quit. The assertions that compare Direct3DBackground.Calls as an exact list hold only if that
 * list is empty once Phone.Start returns. Calls made during start are read from Phone.StartCalls
 * instead.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsMainPageWithDialogsCollapsedAndHandsTheRunnerItsInterface()
        {
            Phone.Restart();
            App app = (App)Application.Current;
            Assert.Same(app.RootFrame, app.RootVisual);
            Assert.Same(Phone.Page, app.RootFrame.Content);
            foreach (string dialog in new string[] { "InputDialog", "QuestionDialog", "LoginDialog", "MessageDialog" })
            {
                Assert.Equal(Visibility.Collapsed, Phone.Find<UIElement>(dialog).Visibility);
            }
            Assert.IsType<CPPInterface>(MainPage.GetD3DBackground().Interface);
            // Start must hand the runner a CPPInterface and start the audio ThreadFunction.
            Assert.Contains("SetInterface(CPPInterface)", Phone.StartCalls);
            Assert.Contains("ThreadFunction()", Phone.StartCalls);
        }

        [Fact]
        public void ActivationAndObscuringReachTheRunner()
        {
            Phone.Start();
            Phone.Ui(() => PhoneApplicationService.Current.RaiseDeactivated());
            Phone.Ui(() => PhoneApplicationService.Current.RaiseActivated());
            Phone.Ui(() => ((App)Application.Current).RootFrame.RaiseObscured());
            // Deactivation, activation and obscuring each give exactly one runner call, in the
            // order they were raised.
            Assert.Equal(new[] { "SetAppActivated(False)", "SetAppActivated(True)", "SetAppObscured()" }, Direct3DBackground.Calls);
        }

        [Fact]
        public void BackKeyIsCancelledUnlessTheRunnerCanQuit()
        {
            Phone.Start();
            bool cancelled = false;
            MainPage.GetD3DBackground().QuitAllowed = false;
            // The back press first tells the runner of it and then asks CanQuit; a false answer
            // cancels the navigation.
            Phone.Ui(() => cancelled = Phone.Page.PressBackKey());
            Assert.True(cancelled);
            Assert.Equal(new[] { "SetBackButtonPressed()", "CanQuit()" }, Direct3DBackground.Calls);
            MainPage.GetD3DBackground().QuitAllowed = true;
            Phone.Ui(() => cancelled = Phone.Page.PressBackKey());
            Assert.False(cancelled);
        }

        [Fact]
        public void OrientationIsTranslatedForTheRunner()
        {
            Phone.Start();
            PageOrientation[] orientations = { PageOrientation.None, PageOrientation.Portrait, PageOrientation.Landscape, PageOrientation.PortraitUp, PageOrientation.PortraitDown, PageOrientation.LandscapeLeft, PageOrientation.LandscapeRight };
            foreach (PageOrientation orientation in orientations)
            {
                Phone.Ui(() => Phone.Page.ChangeOrientation(orientation));
            }
            // The codes pair with the orientations in order: None and Portrait give 12, Landscape
            // 3, PortraitUp 4, PortraitDown 8, LandscapeLeft 2 and LandscapeRight 1.
            Assert.Equal(new[] { "SetOrientation(12)", "SetOrientation(12)", "SetOrientation(3)", "SetOrientation(4)", "SetOrientation(8)", "SetOrientation(2)", "SetOrientation(1)" }, Direct3DBackground.Calls);
        }

        [Fact]
        public void TouchFrameReachesTheRunnerByAction()
        {
            Phone.Start();
            Phone.Ui(() => Touch.ReportFrame(new TouchPoint(TouchAction.Down, new Point(10, 20), 1), new TouchPoint(TouchAction.Move, new Point(15, 25), 1), new TouchPoint(TouchAction.Up, new Point(16.7, 26), 1)));
            Assert.Contains("OnTouchPressed(10, 20, 1)", Direct3DBackground.Calls);
            Assert.Contains("OnTouchMoved(15, 25, 1)", Direct3DBackground.Calls);
            // 16.7 reaches the runner as 16, so coordinates are cut to their whole part, not
            // rounded.
            Assert.Contains("OnTouchReleased(16, 26, 1)", Direct3DBackground.Calls);
        }

        [Fact]
        public void QuitEndsTheUiLoop()
        {
            ICPPInterface app = Phone.Start();
            Thread ui = Phone.UiThread;
            // UiThread is read before Quit. The 10-second Join bound makes a loop that keeps
            // running fail the test instead of hanging it.
            Assert.Equal(0, app.Quit());
            Assert.True(ui.Join(10000));
        }
    }
}
