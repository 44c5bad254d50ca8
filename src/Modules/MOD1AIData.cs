/*
 * Holds one set of module readings and settings as EventArgs, so it can be handed to event
 * handlers. Each value field has a FieldStatus partner with the same name plus _State. The arrays
 * hold two entries each, one per analog input, and the constructor sets every field's starting
 * value.
 */
using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	public class MOD1AIData : EventArgs
	{
		public byte Inputs;
		public FieldStatus Inputs_State;
		public ushort OutputAlarm;
		public FieldStatus OutputAlarm_State;

		// Analog Inputs:
		public volatile Int16[] AIN;
		/// <summary>
		/// Volatile covers only these array references; reads and writes of single elements get no
		/// volatile semantics.
		/// </summary>
		public volatile FieldStatus[] AIN_State;
		public Int16[] ALARM_LEVEL_MAX;
		public FieldStatus[] ALARM_LEVEL_MAX_State;
		public Int16[] ALARM_LEVEL_MIN;
		public FieldStatus[] ALARM_LEVEL_MIN_State;
		public UInt16[] ALARM_CFG;
		public FieldStatus[] ALARM_CFG_State;
		public UInt16[] INPUT_CFG;
		public FieldStatus[] INPUT_CFG_State;
		public UInt16 ALARMOUT_CFG;
		public FieldStatus ALARMOUT_CFG_State;
		public Int16 ALARMOUT_LEVEL;
		public FieldStatus ALARMOUT_LEVEL_State;
		public UInt16 ALARMOUT_HYSTERESIS;
		public FieldStatus ALARMOUT_HYSTERESIS_State;
		public UInt16 FILTER;
		public FieldStatus FILTER_State;

		public MOD1AIData()
		{
			Inputs = 0;
			Inputs_State = FieldStatus.Unblocked;
			OutputAlarm = 0;
			OutputAlarm_State = FieldStatus.Unblocked;
			// New arrays start zeroed, so the per-input state arrays hold the enum's zero value
			// rather than an explicit Unblocked.
			AIN = new Int16[2];
			AIN_State = new FieldStatus[2];
			ALARM_LEVEL_MAX = new Int16[2];
			ALARM_LEVEL_MAX_State = new FieldStatus[2];
			ALARM_LEVEL_MIN = new Int16[2];
			ALARM_LEVEL_MIN_State = new FieldStatus[2];
			ALARM_CFG = new UInt16[2];
			ALARM_CFG_State = new FieldStatus[2];
			INPUT_CFG = new UInt16[2];
			INPUT_CFG_State = new FieldStatus[2];
			ALARMOUT_CFG = 0;
			ALARMOUT_CFG_State = FieldStatus.Unblocked;
			ALARMOUT_LEVEL = 0;
			ALARMOUT_LEVEL_State = FieldStatus.Unblocked;
			ALARMOUT_HYSTERESIS = 0;
			ALARMOUT_HYSTERESIS_State = FieldStatus.Unblocked;
			// FILTER starts at 1, while every other value starts at zero.
			FILTER = 1;
			FILTER_State = FieldStatus.Unblocked;
		}
	}
}
