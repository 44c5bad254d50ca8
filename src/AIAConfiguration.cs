namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// The alarm-output configuration of an analog input module: TEAConfiguration with the
    /// module's channels, MMT_1AI has 2, the others 8.
    /// </summary>
    public class AIAConfiguration : TEAConfiguration
    {
        public AIAConfiguration(ushort alarmoutCfg, ModbusModuleType type = ModbusModuleType.MMT_8AI)
            : base(alarmoutCfg, type == ModbusModuleType.MMT_1AI ? 2 : 8)
        {
        }
    }
}
