/*
 * Tests of the device services the runner calls through ICPPInterface. Each test reuses or starts
 * the app through Phone.Start, which clears the call log, drives one service and checks its
 * effect: on the phone API, on console output captured by Phone.Output, or on a loopback TCP
 * listener. DebugOutputTests reads everything the app sends to that listener until the app closes
 * the connection.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void AccelerometerReadingIsWhatTheRunnerReads()
        {
            ICPPInterface app = Phone.Start();
            Accelerometer.ReportReading(new Vector3(0.5f, -0.25f, 1.0f));
            // The test values are exact in binary floating point, so the float reading compares
            // equal to the doubles the runner reads back.
            Assert.Equal(new[] { 0.5, -0.25, 1.0 }, new[] { app.GetAccelX(), app.GetAccelY(), app.GetAccelZ() });
        }

        [Fact]
        public void PowerSaveSetsIdleDetection()
        {
            ICPPInterface app = Phone.Start();
            app.SetPowersaveEnable(false);
            // Turning power save off is expected to disable user idle detection, and turning it on
            // enables it again.
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.UserIdleDetectionMode);
            app.SetPowersaveEnable(true);
            Assert.Equal(IdleDetectionMode.Enabled, PhoneApplicationService.Current.UserIdleDetectionMode);
        }

        [Fact]
        public void OpenURLAnswersWhetherTheLaunchSucceeded()
        {
            ICPPInterface app = Phone.Start();
            Assert.True(app.OpenURL("http://example.com/"));
            // A string that isn't a URL must make OpenURL return false and not throw.
            Assert.False(app.OpenURL("not a url"));
        }

        [Fact]
        public void FlurryGetsSessionAndEventsWithParameters()
        {
            ICPPInterface app = Phone.Start();
            string output = Phone.Output(() =>
            {
                app.Flurry_StartSession("KEY");
                app.Flurry_LogEvent("opened");
                // The parameter array alternates names and values, and 2 is the number of pairs.
                // The true flag adds "timed", giving "world=3 score=70" in the expected line.
                app.Flurry_LogEventEx("level", true, 2, new[] { "world", "3", "score", "70" });
            });
            Assert.Equal("flurry: session KEY\nflurry: event opened\nflurry: event level timed world=3 score=70\n", output);
        }

        [Fact]
        public void GoogleAnalyticsStartsOnceAndLogsEvents()
        {
            ICPPInterface app = Phone.Start();
            string output = Phone.Output(() =>
            {
                app.GA_StartSession("UA-1");
                // A second start is expected to print nothing and keep the first id, so the event
                // line still shows UA-1.
                app.GA_StartSession("UA-2");
                app.GA_LogEvent("won", "level 3", 70);
            });
            Assert.Equal("ga: UA-1 pageview gamestart GameStart\nga: UA-1 event GMEvent won level 3 70\n", output);
        }
    }

    public class DebugOutputTests
    {
        // what a listener on 127.0.0.1 receives from the app while _action runs, until the app closes the connection
        private static string Received(ICPPInterface _app, System.Action _action)
        {
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _app.InitialiseDebugOutputConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // AcceptTcpClient picks up the connection the app opened in the line before. The
            // listener is stopped after that because no further connections are expected.
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                listener.Stop();
                _action();
                _app.CloseDebugOutputConnection();
                // ReadToEnd returns only once the app closes its side, so the close call must come
                // before it or this read blocks.
                return new StreamReader(peer.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }

        [Fact]
        public void ListenerReceivesStartLineAndMessages()
        {
            ICPPInterface app = Phone.Start();
            // The start line is followed by a newline, but the message is sent without one.
            Assert.Equal("Starting debug output...\nhello", Received(app, () => app.OutputDebug("hello")));
        }

        [Fact]
        public void RefusedConnectionLeavesDebugOutputOff()
        {
            ICPPInterface app = Phone.Start();
            // FreePort gives a port that was just released, so the connection is refused. The
            // client field must stay null, and OutputDebug must then not throw.
            app.InitialiseDebugOutputConnection("127.0.0.1", Phone.FreePort());
            Assert.Null(MainPage.ms_NetworkClient);
            app.OutputDebug("nobody listens");
        }

        [Fact]
        public void UnhandledExceptionAndFailedNavigationAreReported()
        {
            ICPPInterface app = Phone.Start();
            string received = Received(app, () =>
            {
                // The exception is thrown in its own dispatcher item, outside Phone.Ui, so it
                // reaches the app's handler and not the test. The Phone.Ui call is queued after it
                // and its wait returns only once the navigation has run.
                Deployment.Current.Dispatcher.BeginInvoke(() => throw new InvalidDataException("broken"));
                Phone.Ui(() => ((App)Application.Current).RootFrame.Navigate(new System.Uri("/Missing.xaml", System.UriKind.Relative)));
                Phone.Idle();
            });
            Assert.Contains("An Unhandled Exception occurred", received);
            Assert.Contains("InvalidDataException: broken", received);
            Assert.Contains("RootFrame Navigation Failed", received);
        }
    }
}
