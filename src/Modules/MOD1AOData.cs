/*
 * Holds the module's values as last read from the device or as edited for writing, each paired
 * with a FieldStatus. Unblocked fields may be refreshed by polling, Blocked ones are being edited,
 * and Changed ones wait for write1AOModule. Two-element arrays are indexed by counter or output
 * number.
 */
using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	public class MOD1AOData : EventArgs
	{
		#region Properties
		public byte Inputs;

		public byte Outputs;

		public uint[] Counter = { 0, 0 };

		public uint[] CCounter = { 0, 0 };

		//Least significant bit in first byte equals first counter
		public byte Capture;
		//Least significant bit in first byte equals first counter
		public byte Status;

		public ushort[] CounterCfg = { 0, 0 };

		public ushort[] Aout = { 0, 0 };

		public ushort[] AoutDef = { 0, 0 };

		/// <summary>
		/// Device range codes, not combo box indices: output 0 uses 0, 2 and 3, and output 1 uses 0
		/// and 1.
		/// </summary>
		public ushort[] AoutCfg = { 0, 0 };

		public ushort Watchdog;

		public FieldStatus InputsState = FieldStatus.Unblocked;
		public FieldStatus OutputsState = FieldStatus.Unblocked;

		public FieldStatus[] CounterState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus[] CCounterState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus CaptureState = FieldStatus.Unblocked;

		public FieldStatus StatusState = FieldStatus.Unblocked;

		public FieldStatus[] CounterCfgState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus[] AoutState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus[] AoutDefState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus[] AoutCfgState = { FieldStatus.Unblocked, FieldStatus.Unblocked };

		public FieldStatus WatchdogState = FieldStatus.Unblocked;
		#endregion
	}
}
