/*
 * Holds one snapshot of data for a module with eight analog inputs and two alarm outputs. Each
 * value is paired with a FieldStatus field, the same value-plus-status layout MOD8AOData uses.
 * Per-input settings are eight-element arrays and alarm-output settings are two-element arrays.
 */
using System;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD8AI2DOData : EventArgs
    {
        public byte Inputs;
        public FieldStatus Inputs_State;

        public ushort OutputAlarm;
        public FieldStatus OutputAlarm_State;

        /// <summary>
        /// Only the array references are volatile; reads and writes of individual elements get no
        /// volatile semantics.
        /// </summary>
        public volatile short[] AIN;
        public volatile FieldStatus[] AIN_State;

        /// <summary>
        /// The ALARMOUT_ arrays are indexed by alarm output 0 to 1, while AIN, ADC_ALFA, INPUT_CFG
        /// and the ALARM_ arrays are indexed by input 0 to 7.
        /// </summary>
        public short[] ALARMOUT_AIN;
        public FieldStatus[] ALARMOUT_AIN_State;

        public short[] ALARM_LEVEL_MAX;
        public FieldStatus[] ALARM_LEVEL_MAX_State;

        public short[] ALARM_LEVEL_MIN;
        public FieldStatus[] ALARM_LEVEL_MIN_State;

        public ushort[] ALARM_CFG;
        public FieldStatus[] ALARM_CFG_State;

        public ushort[] INPUT_CFG;
        public FieldStatus[] INPUT_CFG_State;

        public ushort[] ALARMOUT_CFG;
        public FieldStatus[] ALARMOUT_CFG_State;

        public short[] ALARMOUT_LEVEL;
        public FieldStatus[] ALARMOUT_LEVEL_State;

        public ushort[] ALARMOUT_HYSTERESIS;
        public FieldStatus[] ALARMOUT_HYSTERESIS_State;

        public ushort CALIBRATION;
        public FieldStatus CALIBRATION_State;

        public ushort[] ADC_ALFA;
        public FieldStatus[] ADC_ALFA_State;

        public ushort VREF;
        public FieldStatus VREF_State;

        public ushort FILTER;
        public FieldStatus FILTER_State;

        /// <summary>
        /// Scalar states are set to Unblocked explicitly, but every array is left zero-filled, so
        /// each array state entry starts at FieldStatus's default value rather than an explicitly
        /// chosen one.
        /// </summary>
        public MOD8AI2DOData()
        {
            Inputs = 0x00;
            Inputs_State = FieldStatus.Unblocked;

            OutputAlarm = 0x0000;
            OutputAlarm_State = FieldStatus.Unblocked;

            AIN = new Int16[8];
            AIN_State = new FieldStatus[8];
            ALARMOUT_AIN = new Int16[2];
            ALARMOUT_AIN_State = new FieldStatus[2];
            
            ALARM_LEVEL_MAX = new Int16[8];
            ALARM_LEVEL_MAX_State = new FieldStatus[8];
            ALARM_LEVEL_MIN = new Int16[8];
            ALARM_LEVEL_MIN_State = new FieldStatus[8];
            ALARM_CFG = new UInt16[8];
            ALARM_CFG_State = new FieldStatus[8];
            INPUT_CFG = new UInt16[8];
            INPUT_CFG_State = new FieldStatus[8];
            ALARMOUT_CFG = new UInt16[2];
            ALARMOUT_CFG_State = new FieldStatus[2];
            ALARMOUT_LEVEL = new Int16[2];
            ALARMOUT_LEVEL_State = new FieldStatus[2];
            ALARMOUT_HYSTERESIS = new UInt16[2];
            ALARMOUT_HYSTERESIS_State = new FieldStatus[2];

            CALIBRATION = 0x0000;
            CALIBRATION_State = FieldStatus.Unblocked;
            ADC_ALFA = new UInt16[8];
            ADC_ALFA_State = new FieldStatus[8];
            VREF = 0x0000;
            VREF_State = FieldStatus.Unblocked;

            // FILTER starts at 1 while the other numeric scalars start at 0.
            FILTER = 0x01;
            FILTER_State = FieldStatus.Unblocked;
        }
    }
}
