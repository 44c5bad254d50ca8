using System.Runtime.CompilerServices;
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
    static class TestSetup
    {
        /// <summary>
        /// Mono's WinForms synchronization context posts to the thread that first made one; the
        /// tests make windows on several threads, which end, so none is installed and the workers
        /// complete on the thread pool.
        /// </summary>
        [ModuleInitializer]
        internal static void NoWinFormsContext()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }
    }
}
