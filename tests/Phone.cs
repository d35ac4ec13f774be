// Plays the phone for the tests: starts the app as the example does, on a UI thread of its own, and waits for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using WinPhoneRunnerAppComponent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinPhoneRunnerAppInterop.Tests
{
    public static class Phone
    {
        private static Thread ms_ui;

        public static Thread UiThread
        {
            get { return ms_ui; }
        }

        // what the runner was called with while the app last started
        public static List<string> StartCalls { get; private set; }

        // the app, started as the README's example starts it, if it isn't running; answers what the runner calls
        public static ICPPInterface Start()
        {
            if (ms_ui == null || !ms_ui.IsAlive)
            {
                // Cleared before starting so StartCalls holds only this start's calls.
                Direct3DBackground.ClearCalls();
                MainPage before = MainPage.ms_page;
                ms_ui = new Thread(() => Example.Program.Main(new string[0]));
                // A background thread, so a UI loop still running cannot keep the test process
                // alive.
                ms_ui.IsBackground = true;
                ms_ui.Start();
                // Waits for a new page; the page of an earlier run would otherwise be taken as
                // this one.
                WaitFor(() => MainPage.ms_page != before);
                Idle();
                WaitForCall("ThreadFunction()");
                StartCalls = Direct3DBackground.Calls;
            }
            Idle();
            // Each test sees only the calls made after Start returns.
            Direct3DBackground.ClearCalls();
            return MainPage.GetD3DBackground().Interface;
        }

        public static ICPPInterface Restart()
        {
            Start().Quit();
            Assert.True(ms_ui.Join(10000));
            return Start();
        }

        // runs _action on the UI thread and waits for it
        public static void Ui(Action _action)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            Exception error = null;
            // The dispatcher runs queued work in order, so Idle's empty action finishes only after
            // everything queued before it.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    _action();
                }
                catch (Exception e)
                {
                    // Caught here and asserted on the test thread, where a failure can fail the
                    // test.
                    error = e;
                }
                done.Set();
            });
            Assert.True(done.Wait(10000));
            Assert.Null(error);
        }

        // waits until the UI thread has done all that was queued before
        public static void Idle()
        {
            Ui(() => { });
        }

        public static void WaitFor(Func<bool> _condition)
        {
            // Polls up to 1000 times at 10 ms, about 10 seconds, then asserts once more.
            for (int i = 0; i < 1000 && !_condition(); ++i)
            {
                Thread.Sleep(10);
            }
            Assert.True(_condition());
        }

        public static void WaitForCall(string _line)
        {
            WaitFor(() => Direct3DBackground.Calls.Contains(_line));
        }

        public static MainPage Page
        {
            get { return MainPage.ms_page; }
        }

        public static T Find<T>(string _name)
        {
            return (T)Page.FindName(_name);
        }

        // what the app writes to standard output while _action runs
        public static string Output(Action _action)
        {
            TextWriter before = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                _action();
                // Waits so output from UI work queued during _action is caught too; Console.Out is
                // restored even if _action throws.
                Idle();
            }
            finally
            {
                Console.SetOut(before);
            }
            return output.ToString();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the port can be
            // used.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
