using System;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// One module entry of a firmwares.xml list: the module type, the firmware version and where
    /// its image lies.
    /// </summary>
    public class Firmware
    {
        public ModbusModuleType type;
        public Version fv;
        public string url;
    }
}
