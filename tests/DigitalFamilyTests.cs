using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    /// <summary>
    /// The digital families' pages, each built on plain group boxes as the window builds it.
    /// </summary>
    public class DigitalFamilyTests
    {
        class Page
        {
            public Action<Control, Control> Create;
            public Action<XmlWriter> Save;
            public Action<XmlReader> Open;
            // For the live test: the module type, the field's register, the page's box for it and
            // the field as the page keeps it in Data.
            public string Type, Box;
            public Func<long> Value;
            public int Address;
        }

        // Per root element: the page creation of the window's constructor and the calls of
        // SaveButton_Click and OpenFileButton_Click.
        public static IEnumerable<object[]> Families => Pages.Keys.Select(family => new object[] { family });

        // Each page live with its module type; the 8DI8DO page serves MMT_8I8TR as well.
        public static IEnumerable<object[]> Modules => Pages.Select(p => new object[] { p.Key, p.Value.Type }).Append(new object[] { "MOD8DI8DO", "MMT_8I8TR" });

        static readonly Dictionary<string, Page> Pages = new Dictionary<string, Page>
        {
            ["MOD8DI8DO"] = new Page { Create = (a, b) => { MOD8DI8DO.CreateComponentsInputs(a); MOD8DI8DO.CreateComponentsOutputs(b); }, Save = MOD8DI8DO.WriteConfiguration, Open = MOD8DI8DO.ReadConfiguration, Type = "MMT_8I8O", Address = 0x6C, Box = "MOD8DI8DOcnt1", Value = () => MOD8DI8DO.Data.Counter[1] },
            ["MOD8DI8RO"] = new Page { Create = (a, b) => { MOD8DI8RO.CreateComponentsInputs(a); MOD8DI8RO.CreateComponentsOutputs(b); }, Save = MOD8DI8RO.writeConfiguration, Open = MOD8DI8RO.readConfiguration, Type = "MMT_8I8RO", Address = 0x6C, Box = "MOD8DI8ROcnt1", Value = () => MOD8DI8RO.Data.Counter[1] },
            ["MOD16DI"] = new Page { Create = (a, b) => MOD16DI.CreateComponents(a), Save = MOD16DI.WriteConfiguration, Open = MOD16DI.ReadConfiguration, Type = "MMT_16I", Address = 0x94, Box = "MOD16DIcntB", Value = () => MOD16DI.Data.Counter[11] },
            ["MOD16DO"] = new Page { Create = (a, b) => MOD16DO.CreateComponentsOutputs(a), Save = MOD16DO.WriteConfiguration, Open = MOD16DO.ReadConfiguration, Type = "MMT_16O", Address = 0x10, Box = "watchdogTxt", Value = () => MOD16DO.Data.Watchdog },
            ["MOD6RO"] = new Page { Create = (a, b) => MOD6RO.CreateComponentsOutputs(a), Save = MOD6RO.writeConfiguration, Open = MOD6RO.readConfiguration, Type = "MMT_6RO", Address = 0x10, Box = "watchdogTxt", Value = () => MOD6RO.Data.Watchdog },
            ["MOD16RO"] = new Page { Create = (a, b) => MOD16RO.CreateComponentsOutputs(a), Save = MOD16RO.writeConfiguration, Open = MOD16RO.readConfiguration, Type = "MMT_16RO", Address = 0x10, Box = "watchdogTxt", Value = () => MOD16RO.Data.Watchdog },
            ["MOD8TO"] = new Page { Create = (a, b) => MOD8TO.CreateComponentsOutputs(a), Save = MOD8TO.WriteConfiguration, Open = MOD8TO.ReadConfiguration, Type = "MMT_8TR", Address = 0x10A, Box = "MOD8TOcbPWMPeriod1", Value = () => MOD8TO.Data.PwmPeriod[1] },
            ["MOD4DI"] = new Page { Create = (a, b) => MOD4DI.CreateComponents(a), Save = MOD4DI.WriteConfiguration, Open = MOD4DI.ReadConfiguration, Type = "MMT_4DI", Address = 0x6C, Box = "MOD4DIcnt1", Value = () => MOD4DI.Data.Counter[1] },
            ["MOD4DO"] = new Page { Create = (a, b) => MOD4DO.CreateComponentsOutputs(a), Save = MOD4DO.WriteConfiguration, Open = MOD4DO.ReadConfiguration, Type = "MMT_4DO", Address = 0x10, Box = "watchdogTxt", Value = () => MOD4DO.Data.Watchdog },
            ["MOD2I2O"] = new Page { Create = (a, b) => { MOD2I2O.CreateComponentsInputs(a); MOD2I2O.CreateComponentsOutputs(b); }, Save = MOD2I2O.WriteConfiguration, Open = MOD2I2O.ReadConfiguration, Type = "MMT_2I2O", Address = 0x6C, Box = "MOD2I2Ocnt1", Value = () => MOD2I2O.Data.Counter[1] },
            ["MODETH"] = new Page { Create = (a, b) => { MODETH.CreateComponentsInputs(a); MODETH.CreateComponentsOutputs(b); }, Save = MODETH.WriteConfiguration, Open = MODETH.ReadConfiguration, Type = "MMT_ETH", Address = 0x6C, Box = "MODETHcnt1", Value = () => MODETH.Data.Counter[1] },
        };

        static IEnumerable<Control> Fields(Control c)
        {
            foreach (Control child in c.Controls)
            {
                if (child is CheckBox || child is TextBox)
                    yield return child;
                foreach (Control f in Fields(child))
                    yield return f;
            }
        }

        static string Save(Page page)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, NewLineOnAttributes = true, Indent = true }))
                page.Save(writer);
            return text.ToString();
        }

        [Theory]
        [MemberData(nameof(Families))]
        public void SavedPageOpensAgain(string family) => UI.Run(() =>
        {
            Page page = Pages[family];
            using (var inputs = new GroupBox())
            using (var outputs = new GroupBox())
            {
                page.Create(inputs, outputs);
                // Offline the module is paused, and OpenFileButton_Click pauses it before reading.
                ModbusModule.Paused = true;
                var fields = new List<Control>(Fields(inputs));
                fields.AddRange(Fields(outputs));
                // Text boxes as a user may leave them: empty, a word, a counter above the signed
                // range, a number.
                int n = 0, t = 0;
                foreach (Control f in fields)
                {
                    if (f is CheckBox box) box.Checked = n++ % 3 != 1;
                    else f.Text = new[] { "", "x", (4000000000 + n).ToString(), (100 + n).ToString() }[t++ % 4];
                }
                string saved = Save(page);

                foreach (Control f in fields)
                {
                    if (f is CheckBox box) box.Checked = false;
                    else f.Text = "";
                }
                using (var reader = XmlReader.Create(new StringReader(saved), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, CloseInput = false }))
                {
                    reader.MoveToContent();
                    Assert.Equal(family, reader.Name);
                    page.Open(reader);
                }

                Assert.Equal(saved, Save(page));
            }
        });

        // Typing into a box: Enter, the text a moment later (a poll running meanwhile leaves the box
        // alone), Leave. The events are raised directly: Mono's focus follows the X server late.
        static void Type(TextBox box, string text)
        {
            Raise(box, "OnEnter");
            Thread.Sleep(50);
            box.Text = text;
            Raise(box, "OnLeave");
        }

        static void Raise(Control control, string on)
        {
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The page on a form, live with the module stand-in of the given type whose page field
        /// holds 12345; the test gets the form, the module, the count of header events and the
        /// module's write log; the polling is stopped after it.
        /// </summary>
        static void Live(Page page, string type, Action<Form, ModbusModule, Func<int>, Func<string>> test)
        {
            string file = Path.Combine(Path.GetTempPath(), "digital-" + type + ".module");
            File.Delete(file + ".log");
            File.WriteAllText(file, $"{type} 3.0\n0x{page.Address:X} 0x39 0x30\n");
            Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", file);
            using (var form = new Form())
            {
                var inputs = new GroupBox();
                var outputs = new GroupBox();
                form.Controls.Add(inputs);
                form.Controls.Add(outputs);
                page.Create(inputs, outputs);
                form.Show();
                var module = new ModbusModule();
                module.RegisterHandle(form.Handle);
                int headers = 0;
                module.OnModbusModuleRecognizedType += (sender, header) => Interlocked.Increment(ref headers);
                module.CheckDevicePresent();
                ModbusModule.Paused = false;
                // Read as a second program would, leaving the module free to append.
                Func<string> log = () =>
                {
                    if (!File.Exists(file + ".log")) return "";
                    using (var reader = new StreamReader(new FileStream(file + ".log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd();
                };

                Assert.True(UI.Pump(() => page.Value() == 12345), "read");
                test(form, module, () => Volatile.Read(ref headers), log);

                module.backgroundReader.CancelAsync();
                Assert.True(UI.Pump(() => !module.backgroundReader.IsBusy), "stopped");
                ModbusModule.Paused = true;
            }
            Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", null);
            File.Delete(file);
        }

        [Theory]
        [MemberData(nameof(Modules))]
        public void ModuleReadAndWrittenLive(string family, string type) => UI.Run(() =>
        {
            Page page = Pages[family];
            Live(page, type, (form, module, headers, log) =>
            {
                var box = (TextBox)form.Controls.Find(page.Box, true)[0];
                Type(box, "54321");
                // Entered again and left as it is before the edit is sent: the edit stays pending.
                Raise(box, "OnEnter");
                Raise(box, "OnLeave");
                Assert.True(UI.Pump(() => log().Contains($"0x{page.Address:X4} 0x31 0xD4")), "written");
                // Two header events a pass: after the third the module has been read again.
                int seen = headers();
                Assert.True(UI.Pump(() => headers() > seen + 2 && page.Value() == 54321), "kept after the next read");
                Type(box, "x");
                Assert.True(UI.Pump(() => log().Contains($"0x{page.Address:X4} 0x00 0x00")), "not a number written as 0");
            });
        });

        // The pages' writes of their outputs, as the polling loop calls them.
        static readonly Dictionary<string, Action<ModbusModule>> Writes = new Dictionary<string, Action<ModbusModule>>
        {
            ["MOD16RO"] = MOD16RO.write16ROModule,
            ["MOD4DO"] = MOD4DO.Write4DOModule,
            ["MOD8TO"] = MOD8TO.Write8TOModule,
        };

        // Output 2 ticked while output 1, ticked before it, is on its way to the module: both
        // reach the module (register 0x66).
        [Theory]
        [InlineData("MOD16RO")]
        [InlineData("MOD4DO")]
        [InlineData("MOD8TO")]
        public void OutputTickedWhileWritingIsWrittenToo(string family) => UI.Run(() =>
        {
            Page page = Pages[family];
            Live(page, page.Type, (form, module, headers, log) =>
            {
                module.backgroundReader.CancelAsync();
                Assert.True(UI.Pump(() => !module.backgroundReader.IsBusy), "stopped");
                // The stand-in takes each report under a lock on its registers: held here, the
                // write waits inside WriteDevice.
                object port = typeof(ModbusModule).GetField("usbHidPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
                object registers = port.GetType().GetField("registers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
                string prefix = family + "cbDO";
                ((CheckBox)form.Controls.Find(prefix + "0", true)[0]).Checked = true;
                var writer = new Thread(() => Writes[family](module));
                Monitor.Enter(registers);
                try
                {
                    writer.Start();
                    Assert.True(UI.Pump(() => (writer.ThreadState & ThreadState.WaitSleepJoin) != 0), "writing");
                    ((CheckBox)form.Controls.Find(prefix + "1", true)[0]).Checked = true;
                }
                finally { Monitor.Exit(registers); }
                Assert.True(writer.Join(10000), "written");
                Assert.Contains(log().Split('\n'), line => line.StartsWith("0x0066 0x03"));
            });
        });
    }
}
