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
        private volatile Thread abortedThread;

        /// <summary>
        /// DoWork runs on a thread of its own, which StopImmediately aborts; the worker's thread
        /// waits for it and then completes as usual. Mono can end an aborted thread without
        /// running its catch and finally blocks (when the abort meets a null reference fault), so
        /// nothing that completes the worker may run on the aborted thread.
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
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            }) { IsBackground = true };
            workThread = thread;
            thread.Start();
            thread.Join();
            workThread = null;
            if (abortedThread == thread)
                e.Cancel = true;
            else if (error != null)
                error.Throw();
        }

        /// <summary>
        /// Aborts DoWork, also one that is only about to start, and waits until the worker has
        /// completed.
        /// </summary>
        public void StopImmediately()
        {
            if (workThread == Thread.CurrentThread)
                return;
            while (IsBusy)
            {
                Thread thread = workThread;
                if (thread != null && thread != abortedThread)
                {
                    abortedThread = thread;
                    thread.Abort();
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
