/*
 * Holds one snapshot of a module's inputs, outputs, counters, capture, status and watchdog values,
 * each paired with a FieldStatus. It derives from EventArgs so the whole snapshot can be passed as
 * event data.
 */
using System;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MODETHData : EventArgs
    {
        public byte Inputs;
        public FieldStatus InputsState;
        public ushort InputsFilter;
        public FieldStatus InputsFilterState;
        public byte Outputs;
        public FieldStatus OutputsState;
        public byte DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        /// <summary>
        /// The volatile modifier covers only the array reference, so reads and writes of individual
        /// counter elements get no volatile semantics.
        /// </summary>
        public volatile UInt32[] Counter;
        public volatile FieldStatus[] CounterState;
        public UInt32[] CCounter;
        public FieldStatus[] CCounterState;
        public UInt16[] CounterCfg;
        public FieldStatus[] CounterCfgState;
        public byte Capture;
        public FieldStatus CaptureState;
        public byte Status;
        public FieldStatus StatusState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;

        public MODETHData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;

            InputsFilter = 0;
            InputsFilterState = FieldStatus.Unblocked;

            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;

            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;   

            // Each counter array holds four entries. The FieldStatus elements of these arrays
            // start at the enum's zero value, not at Unblocked like the single fields.
            Counter = new UInt32[4];
            CounterState = new FieldStatus[4];

            CCounter = new UInt32[4];
            CCounterState = new FieldStatus[4];

            CounterCfg = new UInt16[4];
            CounterCfgState = new FieldStatus[4];

            Capture = 0;
            CaptureState = FieldStatus.Unblocked;

            Status = 0;
            StatusState = FieldStatus.Unblocked;
        }
    }
}
