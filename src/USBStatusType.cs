/*
 * Whether a USB device is absent (0) or connected (1).
 */
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public enum USBStatusType
    {
        NotFound = 0,
        Connected = 1
    }
}
