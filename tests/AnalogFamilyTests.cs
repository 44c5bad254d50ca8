using System;
using System.Collections.Generic;
using System.IO;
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

        // Every field of the page gets a value of its own (alarm levels negative), the dialog
        // settings kept in the file get 35; saved, the page cleared, opened and saved again, the
        // file must come back the same.
        [Theory]
        [InlineData("6TI")]
        [InlineData("8AI2DO")]
        [InlineData("8AO")]
        [InlineData("1AI")]
        [InlineData("1AO")]
        [InlineData("1TI1DO")]
        public void SaveThenOpenGivesThePageBack(string family)
        {
            var f = Families[family];
            ModbusModule.Paused = true;
            GroupBox page = new GroupBox();
            f.create(page);
            int k = 2;
            foreach (Control c in All(page))
            {
                if (c is TextBox)
                    c.Text = (c.Name.Contains("LEVEL") ? -k : k).ToString();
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
        }
    }
}
