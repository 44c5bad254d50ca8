/*
 * Holds one set of module values, each paired with a FieldStatus flag, and derives from EventArgs
 * so the whole set can be passed as event data. Scalar values start at zero with their flags set
 * to Unblocked. The eight-slot arrays are allocated, but their flags keep the enum's default
 * value.
 */
using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD8DI8DOData : EventArgs
    {
        public byte Inputs;
        public FieldStatus InputsState;

        public ushort InputsFilter;
        public FieldStatus InputsFilterState;

        public byte   Outputs;
        public FieldStatus OutputsState;

        public byte DefaultOutputs;
        public FieldStatus DefaultOutputsState;

        /// <summary>
        /// volatile applies to reads and writes of the array reference; stores into its elements
        /// are ordinary.
        /// </summary>
        public volatile uint[] Counter;
        public volatile FieldStatus[] CounterState;

        public uint[] CCounter;
        public FieldStatus[] CCounterState;

        public ushort[] CounterCfg;
        public FieldStatus[] CounterCfgState;

        public byte Capture;
        public FieldStatus CaptureState;

        public byte Status;
        public FieldStatus StatusState;

        /// <summary>
        /// The constructor does not set Watchdog and WatchdogState, so they keep their field
        /// defaults.
        /// </summary>
        public ushort Watchdog;
        public FieldStatus WatchdogState;

        public MOD8DI8DOData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;

            InputsFilter = 0;
            InputsFilterState = FieldStatus.Unblocked;

            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;

            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;

            // Counter, CCounter and CounterCfg each get eight slots, indexed 0 to 7. Their state
            // arrays start at the enum's default value, not at Unblocked.
            Counter = new uint[8];
            CounterState = new FieldStatus[8];

            CCounter = new uint[8];
            CCounterState = new FieldStatus[8];
            
            CounterCfg = new ushort[8];
            CounterCfgState = new FieldStatus[8];

            Capture = 0;
            CaptureState = FieldStatus.Unblocked;

            Status = 0;
            StatusState = FieldStatus.Unblocked;
        }

    }
}
