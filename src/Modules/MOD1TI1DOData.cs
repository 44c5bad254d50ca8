/*
 * Holds one module's register values so they can be passed as event arguments, which is why the
 * class extends EventArgs. Each value field sits on the same line as a matching FieldStatus field,
 * and the code pairs them only by name. Values are plain public fields with no locking or
 * validation.
 */
using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Class for holding module's data. Extends EventArgs class to be able to pass through the event.
    /// </summary>
    public class MOD1TI1DOData : EventArgs
    {
        /// <summary>
        /// Scalar state fields start as FieldStatus.Unblocked explicitly.
        /// </summary>
        public byte   Inputs                = 0;    public FieldStatus Inputs_State               = FieldStatus.Unblocked;
        public byte   OutputAlarm           = 0;    public FieldStatus OutputAlarm_State          = FieldStatus.Unblocked;
        /// <summary>
        /// The volatile modifier covers only the array references. Reads and writes of the elements
        /// themselves are ordinary.
        /// </summary>
        public volatile short[] Temp_AIN          = new short[1];   public volatile FieldStatus[] Temp_AIN_State          = new FieldStatus[1];
        /// <summary>
        /// Each array holds one element, so only index 0 exists. Their state arrays start with
        /// every element at FieldStatus's default (zero) value rather than being set to Unblocked.
        /// </summary>
        public short[]  ALARMOUT_AIN        = new short[1];  public FieldStatus[] ALARMOUT_AIN_State        = new FieldStatus[1];
        public short    CJC_TEMP            = 0;    public FieldStatus CJC_TEMP_State           = FieldStatus.Unblocked;
        public ushort   SOURCE_CURRENT      = 0;    public FieldStatus SOURCE_CURRENT_State     = FieldStatus.Unblocked;
        public short[]  ALARM_LEVEL_MAX     = new short[1];  public FieldStatus[] ALARM_LEVEL_MAX_State     = new FieldStatus[1];
        public short[]  ALARM_LEVEL_MIN     = new short[1];  public FieldStatus[] ALARM_LEVEL_MIN_State     = new FieldStatus[1];
        public ushort[] ALARM_CFG           = new ushort[1]; public FieldStatus[] ALARM_CFG_State           = new FieldStatus[1];
        public short    CJC_SET             = 0;    public FieldStatus CJC_SET_State            = FieldStatus.Unblocked;
        public short    CJC_OFFSET          = 0;    public FieldStatus CJC_OFFSET_State         = FieldStatus.Unblocked;
        public ushort[] INPUT_CFG           = new ushort[1]; public FieldStatus[] INPUT_CFG_State           = new FieldStatus[1];
        public ushort[] ALARMOUT_CFG        = new ushort[1]; public FieldStatus[] ALARMOUT_CFG_State        = new FieldStatus[1];
        public short[]  ALARMOUT_LEVEL      = new short[1];  public FieldStatus[] ALARMOUT_LEVEL_State      = new FieldStatus[1];
        public ushort[] ALARMOUT_HYSTERESIS = new ushort[1]; public FieldStatus[] ALARMOUT_HYSTERESIS_State = new FieldStatus[1];
        public ushort[] INPUT_RESISTANCE    = new ushort[1]; public FieldStatus[] INPUT_RESISTANCE_State    = new FieldStatus[1];
        /// <summary>
        /// FILTER starts at 1, while every other scalar value starts at 0.
        /// </summary>
        public ushort   FILTER              = 1;    public FieldStatus FILTER_State             = FieldStatus.Unblocked;
    }
}
