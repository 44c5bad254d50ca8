/*
 * Holds one module's type, firmware version, serial and Modbus settings, and frame counters. Each
 * value field sits next to a FieldStatus field that records whether that value is unblocked,
 * blocked or changed. A caller that edits a value must update its paired status itself.
 */
using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Derives from EventArgs so it can be passed as the payload of
    /// ModbusModuleRecognizedTypeEventHandler.
    /// </summary>
    public class ModbusHeader: EventArgs
    {
        public ModbusModuleType type;
        public double firmwareVersion;

        public UInt16 ADDR_DIP_SWITCH;
        public FieldStatus ADDR_DIP_SWITCHState;

        public UInt16 BAUD_RATE;
        public FieldStatus BAUD_RATEState;

        public byte DATA_BITS;
        public FieldStatus DATA_BITSState;

        public byte STOP_BITS;
        public FieldStatus STOP_BITSState;

        public UInt16 PARITY_BITS;
        public FieldStatus PARITY_BITSState;

        public UInt16 REPLY_DELAY;
        public FieldStatus REPLY_DELAYState;

        public UInt16 MODBUS_CFG;
        public FieldStatus MODBUS_CFGState;
        
        /// <summary>
        /// The three frame counters are UInt32, wider than the UInt16 and byte settings above them.
        /// </summary>
        public UInt32 RECEIVED_FRAMES;
        public FieldStatus RECEIVED_FRAMESState;

        public UInt32 ERROR_FRAMES;
        public FieldStatus ERROR_FRAMESState;

        public UInt32 TRANSMITTED_FRAMES;
        public FieldStatus TRANSMITTED_FRAMESState;
    }
}
