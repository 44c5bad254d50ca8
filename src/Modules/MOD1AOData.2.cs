using System;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Snapshot of a module with two analog outputs and two counters; every array field holds two
    /// entries and pairs with a FieldStatus array of the same length, one status per channel.
    /// </summary>
    public class MOD1AOData : EventArgs
    {
        public byte Inputs;
        public FieldStatus InputsState;
        public byte Outputs;
        public FieldStatus OutputsState;
        public UInt16[] Aout;
        public FieldStatus[] AoutState;
        public UInt32[] Counter;
        public FieldStatus[] CounterState;
        public UInt32[] CCounter;
        public FieldStatus[] CCounterState;
        public byte Capture;
        public FieldStatus CaptureState;
        public byte Status;
        public FieldStatus StatusState;
        public UInt16[] AoutDef;
        public FieldStatus[] AoutDefState;
        public UInt16[] AoutCfg;
        public FieldStatus[] AoutCfgState;
        public UInt16[] CounterCfg;
        public FieldStatus[] CounterCfgState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;

        /// <summary>
        /// Watchdog and WatchdogState stay at their default values, so a new instance starts with
        /// watchdog 0 and the enum's zero member as its status.
        /// </summary>
        public MOD1AOData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            Aout = new UInt16[2];
            AoutState = new FieldStatus[2];
            Counter = new UInt32[2];
            CounterState = new FieldStatus[2];
            CCounter = new UInt32[2];
            CCounterState = new FieldStatus[2];
            Capture = 0;
            CaptureState = FieldStatus.Unblocked;
            Status = 0;
            StatusState = FieldStatus.Unblocked;
            AoutDef = new UInt16[2];
            AoutDefState = new FieldStatus[2];
            AoutCfg = new UInt16[2];
            AoutCfgState = new FieldStatus[2];
            CounterCfg = new UInt16[2];
            CounterCfgState = new FieldStatus[2];
        }
    }
}
