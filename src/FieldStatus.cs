/*
 * The three states each ModbusHeader setting can carry, stored as 0 to 2.
 */
namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public enum FieldStatus
    {
        Unblocked = 0,
        Blocked = 1,
        Changed = 2
    }
}
