using Xunit;

// The window and the module pages share static state (ModbusModule, the pages' Data), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
