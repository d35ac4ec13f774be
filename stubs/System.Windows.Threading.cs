// Stand-in for the phone's UI thread (System.Windows.Threading.Dispatcher): one thread runs the queued work in
// order, and its SynchronizationContext brings async continuations back to it, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private Thread m_thread = Thread.CurrentThread;
        private bool m_running = true;

        public bool CheckAccess()
        {
            return Thread.CurrentThread == m_thread;
        }

        /// <summary>
        /// Returns nothing here, unlike the phone's Dispatcher, whose BeginInvoke returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action _action)
        {
            m_queue.Add(_action);
        }

        // the UI loop: runs on the calling thread until Application.Terminate
        public void Run()
        {
            m_thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (m_running)
            {
                Action action = m_queue.Take();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Application.Current.RaiseUnhandledException(e);
                }
            }
        }

        internal void Stop()
        {
            BeginInvoke(() => m_running = false);
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private Dispatcher m_dispatcher;

        public DispatcherSynchronizationContext(Dispatcher _dispatcher)
        {
            m_dispatcher = _dispatcher;
        }

        public override void Post(SendOrPostCallback _callback, object _state)
        {
            m_dispatcher.BeginInvoke(() => _callback(_state));
        }
    }
}
