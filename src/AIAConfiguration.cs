// PLACEHOLDER
using System.Windows.Forms;
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class AIAConfiguration : Form
    {
        public AIAConfiguration(ushort v, bool b) { }
        public AIAConfiguration(ushort v, ModbusModuleType b = ModbusModuleType.MMT_8AI) { }
        public ushort AlarmoutCfg { get; set; }
    }
}
