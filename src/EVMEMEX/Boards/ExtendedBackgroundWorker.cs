using System.ComponentModel;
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

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                Thread.ResetAbort();
            }
            finally
            {
                workThread = null;
            }
        }

        public void StopImmediately()
        {
            Thread thread = workThread;
            if (thread != null && thread != Thread.CurrentThread)
            {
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
