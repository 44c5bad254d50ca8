/*
 * Delegate types for events that carry received or sent data.
 */
namespace EVMEMEX.USBHid
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
    public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
