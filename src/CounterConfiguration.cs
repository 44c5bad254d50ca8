// PLACEHOLDER
using System.Windows.Forms;
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class CounterConfiguration : Form
    {
        public CounterConfiguration(ushort v, bool b) { }
        public CounterConfiguration(ushort v, int b = 6) { }
        public CounterConfiguration(ushort v, ModbusModuleType b = ModbusModuleType.MMT_8AI) { }
        public ushort CounterCfg { get; set; }
    }
}
