/*
 * Holds one set of module values (inputs, input filter, outputs, default outputs, two counters,
 * two C-counters, two counter settings, capture, status and watchdog), each paired with a
 * FieldStatus. It derives from EventArgs, so one instance can be passed as event data.
 */
using System;


namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD2I2OData : EventArgs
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
        /// The volatile modifier covers only the array references, not the elements inside them.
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

        public MOD2I2OData()
        {
            this.Inputs = 0;
            this.InputsState = FieldStatus.Unblocked;
            
            this.InputsFilter = 0;
            this.InputsFilterState = FieldStatus.Unblocked;
            
            this.Outputs = 0;
            this.OutputsState = FieldStatus.Unblocked;
            
            this.DefaultOutputs = 0;
            this.DefaultOutputsState = FieldStatus.Unblocked;
            
            // Each array has two slots, indexed 0 and 1, and every value array matches its
            // FieldStatus array by index.
            this.Counter = new uint[2];
            // The state elements start at the enum's default value, since only scalar states are
            // set explicitly here.
            this.CounterState = new FieldStatus[2];
            
            this.CCounter = new uint[2];
            this.CCounterState = new FieldStatus[2];
            
            this.CounterCfg = new UInt16[2];
            this.CounterCfgState = new FieldStatus[2];
            
            this.Capture = 0;
            this.CaptureState = FieldStatus.Unblocked;

            this.Status = 0;
            this.StatusState = FieldStatus.Unblocked;
        }
    }
}
