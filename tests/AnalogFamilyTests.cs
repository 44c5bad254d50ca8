using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    public class AnalogFamilyTests
    {
        // CreateComponents, WriteConfiguration and ReadConfiguration of each family, as the
        // window's constructor, SaveButton_Click and OpenFileButton_Click call them.
        static readonly Dictionary<string, (Action<Control> create, Action<XmlWriter> write, Action<XmlReader> read)> Families =
            new Dictionary<string, (Action<Control>, Action<XmlWriter>, Action<XmlReader>)>
            {
                ["6TI"] = (MOD6TI.CreateComponents, MOD6TI.writeConfiguration, MOD6TI.readConfiguration),
                ["8AI2DO"] = (MOD8AI2DO.CreateComponents, MOD8AI2DO.WriteConfiguration, MOD8AI2DO.ReadConfiguration),
                ["8AO"] = (MOD8AO.CreateComponents, MOD8AO.writeConfiguration, MOD8AO.readConfiguration),
                ["1AI"] = (MOD1AI.CreateComponents, MOD1AI.WriteConfiguration, MOD1AI.ReadConfiguration),
                ["1AO"] = (MOD1AO.CreateComponentsOutputs, MOD1AO.writeConfiguration, MOD1AO.readConfiguration),
                ["1TI1DO"] = (MOD1TI1DO.CreateComponents, MOD1TI1DO.WriteConfiguration, MOD1TI1DO.ReadConfiguration),
            };

        static string Save(Action<XmlWriter> write)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, Indent = true }))
                write(writer);
            return text.ToString();
        }

        static void Open(string xml, Action<XmlReader> read)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
            while (reader.NodeType != XmlNodeType.Element)
                reader.Read();
            read(reader);
        }

        static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in All(child))
                    yield return d;
            }
        }

        // Every field of the page gets a value of its own (alarm levels negative; every fourth box
        // left empty and every fourth a word, as a user may leave them), the dialog settings kept
        // in the file get 35; saved, the page cleared, opened and saved again, the file must come
        // back the same.
        [Theory]
        [InlineData("6TI")]
        [InlineData("8AI2DO")]
        [InlineData("8AO")]
        [InlineData("1AI")]
        [InlineData("1AO")]
        [InlineData("1TI1DO")]
        public void SaveThenOpenGivesThePageBack(string family) => UI.Run(() =>
        {
            var f = Families[family];
            ModbusModule.Paused = true;
            GroupBox page = new GroupBox();
            f.create(page);
            int k = 2, t = 0;
            foreach (Control c in All(page))
            {
                if (c is TextBox)
                    c.Text = new[] { "", "x", (c.Name.Contains("LEVEL") ? -k : k).ToString(), k.ToString() }[t++ % 4];
                else if (c is ComboBox cb)
                    cb.SelectedIndex = cb.Items.Count - 1;
                else if (c is CheckBox x)
                    x.Checked = true;
                k++;
            }
            string saved = Regex.Replace(Save(f.write), @"<(\w*Config\w*)>\d+<", "<$1>35<");

            foreach (Control c in All(page))
            {
                if (c is TextBox)
                    c.Text = "0";
                else if (c is ComboBox cb)
                    cb.SelectedIndex = 0;
                else if (c is CheckBox x)
                    x.Checked = false;
            }
            Assert.NotEqual(saved, Save(f.write));

            Open(saved, f.read);
            Assert.Equal(saved, Save(f.write));
            page.Dispose();
        });
        // The module stand-in: a module file named by KONFIGURATOR_MODULE, then the window that
        // finds it; unplugged (file deleted) before the window goes, so its polling stops.
        static void WithModule(string module, Action<Konfigurator, string> run) => UI.Run(() =>
        {
            string file = Path.Combine(Path.GetTempPath(), "analog-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, module);
            Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", file);
            using (Konfigurator k = new Konfigurator())
            {
                k.Show();
                try { run(k, file); }
                finally
                {
                    File.Delete(file);
                    UI.Pump(() => k.module.ModuleType == ModbusModuleType.Unknown);
                }
            }
            File.Delete(file + ".log");
            Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", null);
        });

        static string Text(Konfigurator k, string name) => k.Controls.Find(name, true)[0].Text;

        static string[] Log(string file) => File.Exists(file + ".log") ? File.ReadAllLines(file + ".log") : new string[0];

        static void Raise(Control c, string on) =>
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });

        // An edit as the technician makes it: the field gets focus, takes the value, loses focus.
        static void Edit(Konfigurator k, string name, string value)
        {
            Control c = k.Controls.Find(name, true)[0];
            Raise(c, "OnEnter");
            if (c is ComboBox cb) cb.SelectedIndex = int.Parse(value);
            else c.Text = value;
            Raise(c, "OnLeave");
        }

        // Registers preset in the module show on the page with the unit their type selects; an
        // edit on the page is written to its register; an input type out of range is written back
        // as Off (1AI channel 1, 8AI2DO channel 1).
        [Theory]
        [InlineData("MMT_6TE 3.5\n0x68 0xD7 0\n0xA4 1 0", "MOD6TIAINValue0", "21.5 mV", "MOD6TI_ALARMOUT_HYSTERESIS1", "9", "0x00BA 0x09 0x00", null)]
        [InlineData("MMT_8AI 3.1\n104 0x0C 0xFE\n172 5 0 9 0", "MOD8AI2DONValue0", "-500 μA", "MOD8AI2DOcfg0", "2", "0x00AC 0x02 0x00", "0x00AE 0x00 0x00")]
        [InlineData("MMT_8AO 3.1\n120 0xFA 0\n136 3 0", "MOD8AODefValue0", "8.00 mA", "MOD8AO1", "3000", "0x006A 0xB8 0x0B", null)]
        [InlineData("MMT_1AI 3.2\n104 0xD2 0x04\n120 1 0 9 0", "MOD1AINValue0", "1234 mV", "MOD1AI_ALARM_LEVEL_MIN0", "-250", "0x006E 0x06 0xFF", "0x007A 0x00 0x00")]
        [InlineData("MMT_1AO 3.0\n106 0x88 0x13", "MOD1AOValue1", "5000 mV", "MOD1AODef0", "333", "0x0080 0x4D 0x01", null)]
        [InlineData("MMT_1TE 3.0\n104 0xD7 0\n120 2 0", "MOD1TI1DOAINValue0", "2.15 mV", "MOD1TI1DO_ALARMOUT_LEVEL0", "-100", "0x007C 0x9C 0xFF", null)]
        public void LiveReadAndWrite(string module, string shown, string text, string edited, string value, string written, string writtenBack)
        {
            WithModule(module, (k, file) =>
            {
                Assert.True(UI.Pump(() => Text(k, shown) == text), shown + ": " + Text(k, shown));
                if (writtenBack != null)
                    Assert.True(UI.Pump(() => Log(file).Contains(writtenBack)), string.Join("|", Log(file)));
                Edit(k, edited, value);
                Assert.True(UI.Pump(() => Log(file).Contains(written)), string.Join("|", Log(file)));
            });
        }

        // Text typed into a type list, which offers only its items, leaves an item chosen, and
        // leaving the list does not fail.
        [Theory]
        [InlineData("MMT_1AO 3.0", "MOD1AOcfg0")]
        [InlineData("MMT_8AO 3.1", "MOD8AOcfg0")]
        [InlineData("MMT_8AI 3.1", "MOD8AI2DOcfg0")]
        public void TypedTextLeavesTheTypeListsItem(string module, string list)
        {
            WithModule(module, (k, file) =>
            {
                var cb = (ComboBox)k.Controls.Find(list, true)[0];
                k.Location = System.Drawing.Point.Empty;
                Assert.True(UI.Pump(() => cb.Visible && cb.SelectedItem != null), "shown");
                UI.Pump(() => false, 500);
                Raise(cb, "OnEnter");
                k.Activate();
                UI.Press(cb);
                Assert.True(UI.Pump(() => cb.Focused), "clicked");
                UI.Keys("z", "z", "Escape");
                UI.Pump(() => false, 300);
                Raise(cb, "OnLeave");
                Assert.NotNull(cb.SelectedItem);
            });
        }

        // The 1TI1DO page scales its input as the 6TI page scales the same input-mode codes.
        [Fact]
        public void UnitFollowsTheInputType()
        {
            WithModule("MMT_1TE 3.0\n104 0xD7 0", (k, file) =>
            {
                foreach (var (code, unit) in new[] { (1, "21.5 mV"), (2, "2.15 mV"), (3, "21.5 °C"), (12, "215 Ω"), (0, "") })
                {
                    File.WriteAllText(file, "MMT_1TE 3.0\n104 0xD7 0\n120 " + code + " 0");
                    Assert.True(UI.Pump(() => Text(k, "MOD1TI1DOAINValue0") == unit), code + ": " + Text(k, "MOD1TI1DOAINValue0"));
                }
            });
        }
    }
}
