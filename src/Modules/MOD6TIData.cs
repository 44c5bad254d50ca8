/*
 * Holds one snapshot of a module's values: single numbers and per-channel arrays, each paired with
 * a FieldStatus field or array of the same shape. Index i of a value array and index i of its
 * _State array refer to the same channel, so both must be read and written together. Deriving from
 * EventArgs lets an instance be passed as event data.
 */
using System;
using EVMEMEX.ModulyModbus.Konfigurator.Properties;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD6TIData : EventArgs
    {
        public Byte Inputs;
        public FieldStatus Inputs_State;

        public Byte OutputAlarm;
        public FieldStatus OutputAlarm_State;

        /// <summary>
        /// volatile applies only to the array reference, so swapping in a whole new array is seen
        /// by other threads, but writes to single elements get no volatile guarantee.
        /// </summary>
        public volatile Int16[] Temp_AIN;
        public volatile FieldStatus[] Temp_AIN_State;

        public Int16[] ALARMOUT_AIN;
        public FieldStatus[] ALARMOUT_AIN_State;

        public Int16 CJC_TEMP;
        public FieldStatus CJC_TEMP_State;

        public UInt16 SOURCE_CURRENT;
        public FieldStatus SOURCE_CURRENT_State;

        public Int16[] ALARM_LEVEL_MAX;
        public FieldStatus[] ALARM_LEVEL_MAX_State;

        public Int16[] ALARM_LEVEL_MIN;
        public FieldStatus[] ALARM_LEVEL_MIN_State;

        public UInt16[] ALARM_CFG;
        public FieldStatus[] ALARM_CFG_State;

        public Int16 CJC_SET;
        public FieldStatus CJC_SET_State;

        public Int16 CJC_OFFSET;
        public FieldStatus CJC_OFFSET_State;

        public UInt16[] INPUT_CFG;
        public FieldStatus[] INPUT_CFG_State;

        public UInt16[] ALARMOUT_CFG;
        public FieldStatus[] ALARMOUT_CFG_State;

        public Int16[] ALARMOUT_LEVEL;
        public FieldStatus[] ALARMOUT_LEVEL_State;

        public UInt16[] ALARMOUT_HYSTERESIS;
        public FieldStatus[] ALARMOUT_HYSTERESIS_State;

        public UInt16[] INPUT_RESISTANCE;
        public FieldStatus[] INPUT_RESISTANCE_State;

        public UInt16 FILTER;
        public FieldStatus FILTER_State;

        /// <summary>
        /// Every array is allocated here with a fixed length of six or two, so callers can index
        /// without null checks, as long as their loop bounds match those lengths.
        /// </summary>
        public MOD6TIData()
        {
            this.Inputs = 0;
            this.Inputs_State = FieldStatus.Unblocked;
            this.OutputAlarm = 0;
            this.OutputAlarm_State = FieldStatus.Unblocked;
            this.Temp_AIN = new Int16[6];
            // Elements of each status array start at FieldStatus's zero-valued member, whereas
            // single status fields are set explicitly to Unblocked.
            this.Temp_AIN_State = new FieldStatus[6];
            this.ALARMOUT_AIN = new Int16[2];
            this.ALARMOUT_AIN_State = new FieldStatus[2];
            this.CJC_TEMP = 0;
            this.CJC_TEMP_State = FieldStatus.Unblocked;
            this.SOURCE_CURRENT = 0;
            this.SOURCE_CURRENT_State = FieldStatus.Unblocked;
            this.ALARM_LEVEL_MAX = new Int16[6];
            this.ALARM_LEVEL_MAX_State = new FieldStatus[6];
            this.ALARM_LEVEL_MIN = new Int16[6];
            this.ALARM_LEVEL_MIN_State = new FieldStatus[6];
            this.ALARM_CFG = new UInt16[6];
            this.ALARM_CFG_State = new FieldStatus[6];
            this.CJC_SET = 0;
            this.CJC_SET_State = FieldStatus.Unblocked;
            this.CJC_OFFSET = 0;
            this.CJC_OFFSET_State = FieldStatus.Unblocked;
            this.INPUT_CFG = new UInt16[6];
            this.INPUT_CFG_State = new FieldStatus[6];
            this.ALARMOUT_CFG = new UInt16[2];
            this.ALARMOUT_CFG_State = new FieldStatus[2];
            this.ALARMOUT_LEVEL = new Int16[2];
            this.ALARMOUT_LEVEL_State = new FieldStatus[2];
            this.ALARMOUT_HYSTERESIS = new UInt16[2];
            this.ALARMOUT_HYSTERESIS_State = new FieldStatus[2];
            this.INPUT_RESISTANCE = new UInt16[6];
            this.INPUT_RESISTANCE_State = new FieldStatus[6];
            // FILTER starts at 1, while every other numeric field starts at 0 (or all-zero
            // arrays).
            this.FILTER = 1;
            this.FILTER_State = FieldStatus.Unblocked;
        }
    }
}
