// A stand-in for the maker's USB HID library and for the module at the other end of the cable,
// neither of which can be had here.
// The module is a text file named by the environment variable KONFIGURATOR_MODULE; it is plugged
// in while the file exists. Its first line is a ModbusModuleType name and a firmware version
// ("MMT_8I8O 3.2"); every further line "ADDRESS BYTE BYTE ..." (decimal or 0x..) presets the
// module's registers from that address. The file is looked at about once a second. Every write the
// module takes is appended as one line to <file>.log, a firmware image it is given is written to
// <file>.firmware.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EVMEMEX.ModulyModbus.Konfigurator;

namespace EVMEMEX.USBHid
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;
        public DataRecievedEventArgs(byte[] data) { this.data = data; }
    }

    public class DataSendEventArgs : EventArgs
    {
        public byte[] data;
        public DataSendEventArgs(byte[] data) { this.data = data; }
    }

    /// <summary>
    /// The module as the host sees it: a HID device taking 65-byte reports.
    /// </summary>
    public class SpecifiedDevice
    {
        private readonly USBHid port;
        internal SpecifiedDevice(USBHid port) { this.port = port; }
        public int OutputReportLength { get { return 65; } }
        public void SendData(byte[] data) { port.Take((byte[])data.Clone()); }
    }

    public class USBHid
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        /// <summary>null while the module is not plugged in.</summary>
        public SpecifiedDevice SpecifiedDevice;
        public event EventHandler OnDeviceArrived, OnDeviceRemoved, OnSpecifiedDeviceArrived, OnSpecifiedDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;

        private readonly string file = Environment.GetEnvironmentVariable("KONFIGURATOR_MODULE");
        // The module's register image; the header is at 0x0000, the frame counters at 0x0040.
        private readonly byte[] registers = new byte[0x10000];
        private byte[] firmware = new byte[0];
        private string text;
        private bool reset, checkPending;
        private Control window;
        private System.Windows.Forms.Timer timer;

        public USBHid()
        {
            // Address 1 from the DIP switch, baud rate index 3 (19200), 1 stop bit, 8 data bits,
            // no parity, no reply delay, Modbus RTU.
            registers[2] = 1;
            registers[4] = 3;
            registers[6] = 1;
            registers[7] = 8;
        }

        /// <summary>
        /// Device changes are raised on the thread of the window owning the handle; until a handle
        /// is registered nothing is raised.
        /// </summary>
        public void RegisterHandle(IntPtr handle)
        {
            window = Control.FromHandle(handle);
            if (timer == null)
            {
                timer = new System.Windows.Forms.Timer() { Interval = 1000 };
                timer.Tick += (s, e) =>
                {
                    if (window.IsDisposed) timer.Dispose();
                    else if (window.IsHandleCreated) Look(false);
                };
                timer.Start();
            }
            if (checkPending)
            {
                checkPending = false;
                window.BeginInvoke(new Action(() => Look(true)));
            }
        }

        /// <summary>
        /// The module is found by looking at its file, not through window messages.
        /// </summary>
        public void ParseMessages(ref Message m)
        {
        }

        /// <summary>
        /// Raises arrival when the module is there and removal when it is not.
        /// </summary>
        public void CheckDevicePresent()
        {
            if (window == null) checkPending = true;
            else window.BeginInvoke(new Action(() => Look(true)));
        }

        private void Look(bool always)
        {
            bool there = file != null && File.Exists(file);
            if (there)
            {
                string now = File.ReadAllText(file);
                if (now != text) Load(text = now);
            }
            // A module that restarts leaves the bus until the next look.
            if (reset && SpecifiedDevice != null)
            {
                reset = false;
                there = false;
            }
            if (there && (SpecifiedDevice == null || always))
            {
                SpecifiedDevice = new SpecifiedDevice(this);
                OnDeviceArrived?.Invoke(this, EventArgs.Empty);
                OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
            }
            else if (!there && (SpecifiedDevice != null || always))
            {
                SpecifiedDevice = null;
                OnDeviceRemoved?.Invoke(this, EventArgs.Empty);
                OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Load(string text)
        {
            string[] lines = text.Split('\n');
            lock (registers)
            {
                string[] words = Words(lines[0]);
                registers[0] = (byte)(ModbusModuleType)Enum.Parse(typeof(ModbusModuleType), words[0]);
                registers[1] = (byte)Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) * 10);
                foreach (string line in lines.Skip(1))
                {
                    words = Words(line);
                    for (int i = 1; i < words.Length; i++)
                        registers[Number(words[0]) + i - 1] = (byte)Number(words[i]);
                }
            }
        }

        private static string[] Words(string line)
        {
            return line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int Number(string word)
        {
            return word.StartsWith("0x") ? Convert.ToInt32(word.Substring(2), 16) : int.Parse(word);
        }

        /// <summary>
        /// The module takes one report. Byte 1 is the command; replies come back later, from
        /// another thread, as from a real device.
        /// </summary>
        internal void Take(byte[] report)
        {
            byte[] reply = null;
            lock (registers)
            {
                switch (report[1])
                {
                    case 2:
                        // Address at bytes 2-5, length at byte 6 (0x80 set for a read), data from byte 7.
                        int address = (int)BitConverter.ToUInt32(report, 2);
                        int length = report[6] & 0x7F;
                        reply = report;
                        if ((report[6] & 0x80) != 0)
                        {
                            Array.Copy(registers, address, reply, 7, length);
                        }
                        else
                        {
                            Array.Copy(report, 7, registers, address, length);
                            File.AppendAllText(file + ".log", string.Format("0x{0:X4} ", address)
                                + string.Join(" ", report.Skip(7).Take(length).Select(b => string.Format("0x{0:X2}", b))) + Environment.NewLine);
                            reply[6] |= 0x80;
                        }
                        break;
                    case 3:
                        firmware = new byte[0];
                        reply = report;
                        break;
                    case 4:
                        // 32-byte chunks: a 16-bit offset at bytes 3-4 and data from byte 5, or for
                        // the Ethernet module a 32-bit offset at bytes 3-6 and data from byte 7.
                        bool eth = (registers[0] & 0x7F) == (byte)ModbusModuleType.MMT_ETH;
                        int offset = eth ? BitConverter.ToInt32(report, 3) : BitConverter.ToUInt16(report, 3);
                        if (firmware.Length < offset + report[2])
                            Array.Resize(ref firmware, offset + report[2]);
                        Array.Copy(report, eth ? 7 : 5, firmware, offset, report[2]);
                        break;
                    case 17:
                        File.WriteAllBytes(file + ".firmware", firmware);
                        registers[0] &= 0x7F;
                        reset = true;
                        reply = report;
                        break;
                    case 165:
                        // Into the bootloader: it restarts and comes back as the _BOOT type.
                        registers[0] |= 0x80;
                        reset = true;
                        break;
                }
            }
            if (reply != null)
                ThreadPool.QueueUserWorkItem(s => OnDataRecieved?.Invoke(this, new DataRecievedEventArgs(reply)));
        }
    }
}
