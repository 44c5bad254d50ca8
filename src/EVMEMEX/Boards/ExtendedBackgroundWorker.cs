using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace EVMEMEX.Boards
{
    /// <summary>
    /// A BackgroundWorker whose running DoWork can be stopped at once, so that the worker can be
    /// started again right after.
    /// </summary>
    public class ExtendedBackgroundWorker : BackgroundWorker
    {
        private volatile Thread workThread;
        private volatile bool stopping;

        /// <summary>
        /// DoWork runs on a thread of its own, so that an interrupt StopImmediately leaves behind
        /// ends with that thread; the worker's thread waits for it and then completes as usual.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            ExceptionDispatchInfo error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    base.OnDoWork(e);
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            }) { IsBackground = true };
            stopping = false;
            workThread = thread;
            thread.Start();
            thread.Join();
            workThread = null;
            if (stopping)
                e.Cancel = true;
            else if (error != null)
                error.Throw();
        }

        /// <summary>
        /// Cancels DoWork and interrupts every wait it makes (Sleep, WaitOne, Invoke) until it has
        /// ended, then waits until the worker has completed. Thread.Abort is not used: Mono can end
        /// an aborted thread without running its catch and finally blocks, leaving locks held.
        /// </summary>
        public void StopImmediately()
        {
            if (workThread == Thread.CurrentThread)
                return;
            if (IsBusy && WorkerSupportsCancellation)
                CancelAsync();
            while (IsBusy)
            {
                Thread thread = workThread;
                if (thread != null)
                {
                    stopping = true;
                    thread.Interrupt();
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
