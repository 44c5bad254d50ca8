using System;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>Event arguments for a MOD8DI8RO data snapshot; holds counters, filters, outputs and device status registers.</summary>
    public class MOD8DI8ROData : EventArgs
    {
        /// <summary>Input bit field.</summary>
        public byte Inputs;
        /// <summary>Per-field blocking status for <see cref="Inputs"/>.</summary>
        public FieldStatus InputsState;
        /// <summary>Input filter value.</summary>
        public ushort InputsFilter;
        /// <summary>Per-field blocking status for <see cref="InputsFilter"/>.</summary>
        public FieldStatus InputsFilterState;
        /// <summary>Output bit field.</summary>
        public byte Outputs;
        /// <summary>Per-field blocking status for <see cref="Outputs"/>.</summary>
        public FieldStatus OutputsState;
        /// <summary>Output default values.</summary>
        public byte DefaultOutputs;
        /// <summary>Per-field blocking status for <see cref="DefaultOutputs"/>.</summary>
        public FieldStatus DefaultOutputsState;
        /// <summary>Per-channel pulse counters.</summary>
        public volatile uint[] Counter;
        /// <summary>Per-channel blocking status for <see cref="Counter"/>.</summary>
        public volatile FieldStatus[] CounterState;
        /// <summary>Per-channel counter values.</summary>
        public uint[] CCounter;
        /// <summary>Per-channel blocking status for <see cref="CCounter"/>.</summary>
        public FieldStatus[] CCounterState;
        /// <summary>Per-channel counter configuration words.</summary>
        public ushort[] CounterCfg;
        /// <summary>Per-channel blocking status for <see cref="CounterCfg"/>.</summary>
        public FieldStatus[] CounterCfgState;
        /// <summary>Capture field.</summary>
        public byte Capture;
        /// <summary>Blocking status for <see cref="Capture"/>.</summary>
        public FieldStatus CaptureState;
        /// <summary>Device status bit field.</summary>
        public byte Status;
        /// <summary>Blocking status for <see cref="Status"/>.</summary>
        public FieldStatus StatusState;
        /// <summary>Watchdog value.</summary>
        public ushort Watchdog;
        /// <summary>Blocking status for <see cref="Watchdog"/>.</summary>
        public FieldStatus WatchdogState;

        /// <summary>
        /// Builds an empty snapshot with all scalar values zero and their states Unblocked, and one
        /// slot per channel for each of the eight channels.
        /// </summary>
        public MOD8DI8ROData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;
            InputsFilter = 0;
            InputsFilterState = FieldStatus.Unblocked;
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
            // Each per-channel array holds exactly eight entries, one per channel, indexed from 0
            // to 7. On Counter and CounterState, volatile applies only to the array reference:
            // element reads and writes get no volatile semantics.
            Counter = new uint[8];
            // The per-channel state arrays are not filled with Unblocked. Each element starts at
            // the FieldStatus zero value, which matches the scalar states only if Unblocked is the
            // zero member.
            CounterState = new FieldStatus[8];
            CCounter = new uint[8];
            CCounterState = new FieldStatus[8];
            // Configuration words are 16-bit per channel, while Counter and CCounter values are
            // 32-bit.
            CounterCfg = new ushort[8];
            CounterCfgState = new FieldStatus[8];
            Capture = 0;
            CaptureState = FieldStatus.Unblocked;
            Status = 0;
            StatusState = FieldStatus.Unblocked;
        }
    }
}
