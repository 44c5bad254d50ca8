/*
 * Declares one event signature for each module data type, plus one for a recognised module header.
 * Each delegate takes the sender and a payload whose type matches that module family. A subscriber
 * therefore receives an already typed result without casting. The header event carries
 * ModbusHeader, which holds the type code that can be used to decide which typed read event
 * applies afterwards.
 */
namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Each read delegate below differs only in its payload class, which is named after the module
    /// family it serves.
    /// </summary>
    public delegate void ModbusModuleRead16DIEventHandler(object sender, MOD16DIData args);
    public delegate void ModbusModuleRead16DOEventHandler(object sender, MOD16DOData args);
    public delegate void ModbusModuleRead16ROEventHandler(object sender, MOD16ROData args);
    public delegate void ModbusModuleRead1AIEventHandler(object sender, MOD1AIData args);
    public delegate void ModbusModuleRead1AOEventHandler(object sender, MOD1AOData args);
    public delegate void ModbusModuleRead1TI1DOEventHandler(object sender, MOD1TI1DOData args);
    public delegate void ModbusModuleRead2I2OEventHandler(object sender, MOD2I2OData args);
    public delegate void ModbusModuleRead4DIEventHandler(object sender, MOD4DIData args);
    public delegate void ModbusModuleRead4DOEventHandler(object sender, MOD4DOData args);
    public delegate void ModbusModuleRead6ROEventHandler(object sender, MOD6ROData args);
    public delegate void ModbusModuleRead6TIEventHandler(object sender, MOD6TIData args);
    public delegate void ModbusModuleRead8AI2DOEventHandler(object sender, MOD8AI2DOData args);
    public delegate void ModbusModuleRead8AOEventHandler(object sender, MOD8AOData args);
    public delegate void ModbusModuleRead8DI8DOEventHandler(object sender, MOD8DI8DOData args);
    public delegate void ModbusModuleRead8DI8ROEventHandler(object sender, MOD8DI8ROData args);
    public delegate void ModbusModuleRead8TOEventHandler(object sender, MOD8TOData args);
    public delegate void ModbusModuleReadETHEventHandler(object sender, MODETHData args);
    /// <summary>
    /// Unlike the read delegates, this one passes the shared ModbusHeader rather than a
    /// module-specific data class.
    /// </summary>
    public delegate void ModbusModuleRecognizedTypeEventHandler(object sender, ModbusHeader args);
}
