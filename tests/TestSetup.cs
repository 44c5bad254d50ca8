using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern ulong XStringToKeysym(string name);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, ulong keysym);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, int press, ulong delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, int press, ulong delay);

        /// <summary>
        /// Presses and releases the mouse button over the control through the X server, as a user
        /// does: the press reaches the control only if the window's thread handles its window.
        /// </summary>
        public static void Press(Control c)
        {
            Point p = c.PointToScreen(new Point(c.Width / 2, c.Height / 2));
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XTestFakeMotionEvent(display, -1, p.X, p.Y, 0);
            XTestFakeButtonEvent(display, 1, 1, 0);
            XTestFakeButtonEvent(display, 1, 0, 0);
            XCloseDisplay(display);
        }

        /// <summary>
        /// Presses and releases each key (an X key name such as "z") through the X server, as a
        /// user types into the control that has the focus.
        /// </summary>
        public static void Keys(params string[] keys)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            foreach (string key in keys)
            {
                uint code = XKeysymToKeycode(display, XStringToKeysym(key));
                XTestFakeKeyEvent(display, code, 1, 0);
                XTestFakeKeyEvent(display, code, 0, 0);
            }
            XCloseDisplay(display);
        }
    }
}
