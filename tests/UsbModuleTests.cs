using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    /// <summary>
    /// The module on USB, through the window: the module is the stand-in's file named by
    /// KONFIGURATOR_MODULE, present while the file exists.
    /// </summary>
    public class UsbModuleTests
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "usb-module-" + Guid.NewGuid().ToString("N") + ".txt");
        Konfigurator k;

        /// <summary>
        /// Plugs in a module (MMT_16I unless given) with non-default settings (baud rate 6, stop
        /// bits 2, data bits 7, odd parity, reply delay 250, ASCII; frame counters 9, 8, 7), or
        /// with the given baud rate code, shows the window and runs the test, then unplugs.
        /// </summary>
        void Run(Action test, int baudRate = 6, string type = "MMT_16I") => UI.Run(() =>
        {
            try
            {
                File.WriteAllText(file, type + " 2.5\n0x0004 " + baudRate + " 0 2 7 1 0 250 0 1 0\n0x0040 9 0 0 0 8 0 0 0 7 0 0 0\n");
                Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", file);
                using (k = new Konfigurator())
                {
                    k.Show();
                    Assert.True(UI.Pump(() => Text("transmittedFramesTxt") == "7"));
                    try
                    {
                        test();
                    }
                    finally
                    {
                        File.Delete(file);
                        UI.Pump(() => Text("USBStatus") == Konfigurator._("DEVICE_NOT_FOUND"));
                    }
                }
            }
            finally
            {
                File.Delete(file + ".log");
                Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", null);
            }
        });

        T Find<T>(string name) where T : Control => (T)k.Controls.Find(name, true)[0];

        string Text(string name) => Find<Control>(name).Text;

        string[] Pages() => Find<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Name).ToArray();

        [Fact]
        public void PluggedModuleIsShownFromItsRegisters() => Run(() =>
        {
            Assert.Equal(Konfigurator._("DEVICE_CONNECTED"), Text("USBStatus"));
            Assert.Equal(Konfigurator._("MMT_16I"), Text("DeviceType"));
            Assert.Equal("2.5", Text("DeviceFirmware"));
            Assert.Equal(new[] { "tabPageMOD16DI", "tabPageInfo", "tabPageTransmisja" }, Pages());
            Assert.Equal(new[] { 6, 1, 0, 1, 1 }, new[] { "baudrateCmb", "stopBitsCmb", "dataBitsCmb", "parityCmb", "modbusTypeCmb" }
                .Select(c => Find<ComboBox>(c).SelectedIndex));
            Assert.Equal(new[] { "250", "9", "8" }, new[] { "responseDelayTxt", "receivedFramesTxt", "receiverErrorFramesTxt" }.Select(Text));
        });

        [Fact]
        public void UnpluggedModuleIsFoundAgain() => Run(() =>
        {
            string saved = File.ReadAllText(file);
            File.Delete(file);
            Assert.True(UI.Pump(() => Text("USBStatus") == Konfigurator._("DEVICE_NOT_FOUND")));
            Assert.Equal("----------", Text("DeviceType"));
            Assert.Equal("------", Text("DeviceFirmware"));
            Assert.Equal(19, Pages().Length);
            Assert.False(Find<Button>("connectButton").Enabled || Find<Button>("sendToDevice").Enabled);
            File.WriteAllText(file, saved);
            Assert.True(UI.Pump(() => Text("DeviceFirmware") == "2.5"));
            Assert.Equal(Konfigurator._("DEVICE_CONNECTED"), Text("USBStatus"));
        });

        // A code the baud rate list has no entry for shows 19200 and is written back as its code, 3.
        [Fact]
        public void UnknownBaudRateIsWrittenBackAs19200() => Run(() =>
        {
            Assert.True(UI.Pump(() => File.Exists(file + ".log") && File.ReadAllLines(file + ".log").Contains("0x0004 0x03 0x00")));
            Assert.True(UI.Pump(() => Find<ComboBox>("baudrateCmb").SelectedIndex == 3));
        }, 20);

        // A configuration opened (the module paused, the page's input filter ticked as the file
        // has it) goes to the module whole on "send to device", its input filter too.
        [Fact]
        public void SentConfigurationTakesItsInputFilter() => Run(() =>
        {
            Assert.Equal("tabPageMOD2I2O", Pages()[0]);
            typeof(Konfigurator).GetMethod("PauseModule", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(k, new object[] { true });
            Find<CheckBox>("MOD2I2Oif0").Checked = true;
            Find<CheckBox>("MOD2I2Oif1").Checked = true;
            Find<Button>("sendToDevice").PerformClick();
            Assert.True(UI.Pump(() => File.Exists(file + ".log") && File.ReadAllLines(file + ".log").Contains("0x0022 0x03 0x00")));
        }, type: "MMT_2I2O");

        [Fact]
        public void TransmissionEditIsWrittenAndReadBack() => Run(() =>
        {
            var tabs = Find<TabControl>("tabControl1");
            tabs.SelectedTab = Find<TabPage>("tabPageTransmisja");
            var delay = Find<TextBox>("responseDelayTxt");
            var baudrate = Find<ComboBox>("baudrateCmb");
            delay.Select();
            delay.Text = "ms";
            baudrate.Select();
            baudrate.SelectedIndex = 2;
            tabs.Select();
            Assert.True(UI.Pump(() => File.Exists(file + ".log") && File.ReadAllLines(file + ".log").Length == 2));
            Assert.Equal(new[] { "0x0004 0x02 0x00", "0x000A 0x00 0x00" }, File.ReadAllLines(file + ".log"));
            Assert.True(UI.Pump(() => delay.Text == "0"));
        });
    }
}
