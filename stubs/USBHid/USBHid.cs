// PLACEHOLDER
using System;
using System.Windows.Forms;
namespace EVMEMEX.USBHid
{
    public class DataRecievedEventArgs : EventArgs { public byte[] data; }
    public class DataSendEventArgs : EventArgs { public byte[] data; }
    public class SpecifiedDevice { public int OutputReportLength => 65; public void SendData(byte[] data) { } }
    public class USBHid
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public SpecifiedDevice SpecifiedDevice;
        public event EventHandler OnDeviceArrived, OnDeviceRemoved, OnSpecifiedDeviceArrived, OnSpecifiedDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;
        public void CheckDevicePresent() { }
        public void RegisterHandle(IntPtr handle) { }
        public void ParseMessages(ref Message m) { }
    }
}
