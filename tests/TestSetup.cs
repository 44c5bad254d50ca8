using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The window and the module pages share static state (ModbusModule, the pages' Data), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    /// <summary>
    /// The window's thread, as Program.Main makes it: an STA thread running Application.Run. It is
    /// the first to make a WinForms context (Mono's posts to the thread that made the first), so
    /// the workers' completions and progress come back to it. The tests run on it.
    /// </summary>
    static class UI
    {
        static Control invoker;

        [ModuleInitializer]
        internal static void Start()
        {
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
        }

        public static void Run(Action test)
        {
            ExceptionDispatchInfo error = null;
            invoker.Invoke(new Action(() =>
            {
                try { test(); }
                catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            }));
            error?.Throw();
        }

        /// <summary>
        /// Lets the window's messages run until done holds or ms have passed; returns done.
        /// </summary>
        public static bool Pump(Func<bool> done, int ms = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done() && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
            return done();
        }
    }
}
