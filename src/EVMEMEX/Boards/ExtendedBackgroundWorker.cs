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
        private volatile bool stopped;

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
            stopped = false;
            workThread = thread;
            thread.Start();
            thread.Join();
            workThread = null;
            if (stopped)
                e.Cancel = true;
            else if (error != null)
                error.Throw();
        }

        public void StopImmediately()
        {
            Thread thread = workThread;
            if (thread != null && thread != Thread.CurrentThread)
            {
                stopped = true;
                thread.Abort();
                while (IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }
    }
}
