// PLACEHOLDER
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    partial class Konfigurator
    {
        private void InitializeComponent() { }
    }
}
