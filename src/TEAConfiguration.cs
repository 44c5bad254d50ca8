// PLACEHOLDER
using System.Windows.Forms;
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class TEAConfiguration : Form
    {
        public TEAConfiguration(ushort v, bool b) { }
        public TEAConfiguration(ushort v, int b = 6) { }
        public ushort AlarmoutCfg { get; set; }
    }
}
