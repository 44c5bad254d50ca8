// PLACEHOLDER
using System.Drawing;
namespace EVMEMEX.ModulyModbus.Konfigurator.Properties
{
    internal class Resources
    {
        internal static Bitmap online, offline, reload, uparrow, uparrow_inactive, downarrow_inactive, skin3, close;
        internal static string TAB_16DI, TAB_16DO, TAB_16RO, TAB_1AI, TAB_1AO, TAB_1TI1DO, TAB_2I2O, TAB_4DI, TAB_4DO, TAB_6RO, TAB_6TI, TAB_8AI2DO, TAB_8AO, TAB_8DI8DO, TAB_8DI8RO, TAB_8TO, TAB_ETH, MSG_ERROR, MSG_ON_READ_ERROR, MSG_UNKNOWN_CONFIGURATION, MSG_UNKNOWN_MODULE, MSG_WRONG_CONFIG_P1, MSG_WRONG_CONFIG_P2;
    }
}
