using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD4DO
    {
        /// <summary>
        /// Shared by the UI handlers, the device read and write routines and WriteModuleControls:
        /// values plus one FieldStatus per field, which decides whether a device read may overwrite
        /// the value or a write must send it.
        /// </summary>
        public static MOD4DOData Data = new MOD4DOData();
        /// <summary>
        /// Text of the watchdog box on entering it, or null if an edit was still pending. Tb_Leave
        /// compares against it to decide whether the value changed.
        /// </summary>
        private static String oldValue;
        /// <summary>
        /// Set by CreateComponentsOutputs. WriteConfiguration, ReadConfiguration and
        /// WriteModuleControls look up controls under it, so they need that call first.
        /// </summary>
        public static Control controlPlace;

        /// <summary>
        /// Leaving the watchdog box either queues the value for writing (Changed) or, if the text
        /// is unchanged, lets device reads refresh it again (Unblocked).
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // While ModbusModule.Paused is set, the handler leaves Data and its states untouched.
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    UInt16 u16;
                    // Text that is not a whole number from 0 to 65535 is stored as 0. For example,
                    // "70000" and "abc" both give 0, and the 0 is still marked Changed and
                    // written.
                    if (UInt16.TryParse((sender as TextBox).Text, out u16))
                    {
                        Data.Watchdog = u16;
                    }
                    else
                    {
                        Data.Watchdog = 0;
                    }
                    Data.WatchdogState = FieldStatus.Changed;
                }
                else
                    Data.WatchdogState = FieldStatus.Unblocked;
            }
        }

        /// <summary>
        /// Blocks the watchdog field while the box has focus, so Read4DOModule cannot overwrite it
        /// during typing.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // If an edit is still waiting to be written, null is stored, so any text differs
                // on Leave and the field goes back to Changed rather than losing the pending
                // write.
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Builds a grid with number headers 1 to 4 in row 0, a row of output checkboxes, a row of
        /// default-output checkboxes and a watchdog box with a "[ms]" label. The controls are found
        /// again later by the names given here.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            // Lets a click on the empty container take focus, so the watchdog box can lose focus
            // and run its Leave handler.
            place.Click += ((object sender, EventArgs args) => (sender as Control).Focus());

            controlPlace = place;

            TableLayoutPanel tlp = new TableLayoutPanel()
            {
                Name = "tlpOutputs",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 6
            };

            for (int i = 0; i < tlp.ColumnCount; i++)
            {
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            tlp.RowCount = 3;
            for (int i = 0; i < tlp.RowCount; i++)
            {
                tlp.RowStyles.Add(new RowStyle());
            }
            tlp.Location = new Point(10, 34);

            place.Controls.Add(tlp);

            Label l = new Label()
            {
                Name = "MOD4DOOutsLbl",
                Text = "OUTPUTS_STATUS",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(l, 0, 1);

            l = new Label()
            {
                Name = "MOD4DODefOutsLbl",
                Text = "DEF_OUTPUTS",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(l, 0, 2);

            l = new Label()
            {
                Name = "MOD4DOWatchdogLbl",
                Text = "WATCHDOG",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(l, 0, 3);

            for (int i = 0; i < 4; i++)
            {
                Label lb = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                    MinimumSize = new Size(22, 0),
                    Text = String.Format("{0}", i + 1)
                };
                tlp.Controls.Add(lb, i + 1, 0);

                // The name ends in the bit index (hex, 0 to 3). Cb_CheckedChanged reads that last
                // character to pick the bit.
                CheckBox cb = new CheckBox()
                {
                    Name = String.Format("MOD4DOcbDO{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += new EventHandler(Cb_CheckedChanged);

                tlp.Controls.Add(cb, i + 1, 1);

                cb = new CheckBox()
                {
                    Name = String.Format("MOD4DOcbDOdef{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += new EventHandler(Cb_CheckedChanged);

                tlp.Controls.Add(cb, i + 1, 2);
            }
            TextBox tb = new TextBox()
            {
                Size = new Size(80, 20),
                AutoSize = true,
                Name = "watchdogTxt",
                Anchor = AnchorStyles.Left,
                BorderStyle = BorderStyle.FixedSingle
            };

            tb.Enter += Tb_Enter;
            tb.Leave += Tb_Leave;

            // The watchdog box spans columns 1 to 3, and the unit label goes in column 4.
            tlp.Controls.Add(tb, 1, 3);

            tlp.SetColumnSpan(tb, 3);

            l = new Label()
            {
                Text = String.Format("[ms]"),
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            tlp.Controls.Add(l, 4, 3);
        }

        /// <summary>
        /// Maps a checkbox to one bit of Outputs or DefaultOutputs and marks that field Changed for
        /// the next write.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            // The "def" prefix must be tested first, because those names also start with
            // "MOD4DOcbDO".
            if ((sender as CheckBox).Name.StartsWith("MOD4DOcbDOdef"))
            {
                if ((sender as CheckBox).Checked)
                {
                    // The prefix "MOD4DOcbDOdef" is 13 characters, so the character at index 13 is
                    // the bit index. For example, "MOD4DOcbDOdef2" gives 1 << 2 = 0x04 set in
                    // DefaultOutputs.
                    Data.DefaultOutputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                Data.DefaultOutputsState = FieldStatus.Changed;
            }
            else if ((sender as CheckBox).Name.StartsWith("MOD4DOcbDO"))
            {
                if ((sender as CheckBox).Checked)
                {
                    // The prefix "MOD4DOcbDO" is 10 characters. For example, "MOD4DOcbDO3" sets
                    // bit 0x08 of Outputs.
                    Data.Outputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                }
                Data.OutputsState = FieldStatus.Changed;
            }
        }

        /// <summary>
        /// Refreshes Data from the device. A field is overwritten only when its read returned data
        /// and the field is Unblocked, so values being edited or waiting to be written are kept.
        /// </summary>
        public static void Read4DOModule(ModbusModule mm)
        {
            byte[] data = mm.ReadDevice(0x18, 1); // Default Outputs
            if (data != null && Data.DefaultOutputsState == FieldStatus.Unblocked)
                Data.DefaultOutputs = data[0];

            data = mm.ReadDevice(0x66, 1); // Outputs
            if (data != null && Data.OutputsState == FieldStatus.Unblocked)
                Data.Outputs = data[0];

            // Two bytes are decoded with BitConverter, which uses the machine's byte order.
            data = mm.ReadDevice(0x010, 2); // Watchdog
            if (data != null && Data.WatchdogState == FieldStatus.Unblocked)
                Data.Watchdog = BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Sends each field marked Changed. The state is reset to Unblocked before the write, so a
        /// handler that marks the field Changed again meanwhile makes the loop run once more and
        /// send the newer value.
        /// </summary>
        public static void Write4DOModule(ModbusModule mm)
        {
            do
            {
                // This one-byte buffer is reused for both byte-sized fields, since each write is
                // issued before the next fill.
                byte[] data = new byte[1];

                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    data[0] = Data.DefaultOutputs;
                    mm.WriteDevice(0x18, data);
                }

                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    data[0] = Data.Outputs;
                    mm.WriteDevice(0x66, data);
                }

                // A new two-byte buffer holds the watchdog value.
                data = new byte[2];

                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(data, 0);
                    mm.WriteDevice(0x10, data);
                }
            }
            while (Data.DefaultOutputsState == FieldStatus.Changed ||
                    Data.OutputsState == FieldStatus.Changed ||
                    Data.WatchdogState == FieldStatus.Changed);
        }

        /// <summary>
        /// Saves the checkbox states and the raw watchdog text, not Data, so the file shows what
        /// the controls display.
        /// </summary>
        public static void WriteConfiguration(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("MOD4DO");

            byte o1 = 0, o2 = 0;
            for (int i = 0; i < 4; i++)
            {
                CheckBox cbo =(controlPlace.Controls.Find(String.Format("MOD4DOcbDO{0:X}", i), true)[0] as CheckBox);
                CheckBox cbd = (controlPlace.Controls.Find(String.Format("MOD4DOcbDOdef{0:X}", i), true)[0] as CheckBox);

                if (cbo.Checked)
                {
                    // Each checked box adds its bit. For example, outputs 1 and 3 checked (i = 0
                    // and 2) give 1 + 4 = 5, written as "5".
                    o1 += Convert.ToByte(1 << i);
                }

                if (cbd.Checked)
                {
                    o2 += Convert.ToByte(1 << i);
                }
            }
            writer.WriteElementString("Outputs", o1.ToString());
            writer.WriteElementString("DefaultOutputs", o2.ToString());
            // The watchdog is saved as it was typed, even if it is not a valid number.
            writer.WriteElementString("Watchdog", controlPlace.Controls.Find("watchdogTxt", true)[0].Text);

            writer.WriteEndElement(); //MOD4DO
        }

        /// <summary>
        /// The elements are read in the order WriteConfiguration writes them, the watchdog as the
        /// text it was saved as. A missing element, a non-number or a value outside the byte range
        /// is logged and the exception is thrown again before any control changes.
        /// </summary>
        public static void ReadConfiguration(System.Xml.XmlReader reader)
        {
            byte o1, o2;
            string watchdog;
            try
            {
                reader.ReadToFollowing("Outputs");
                o1 = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("DefaultOutputs");
                o2 = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("Watchdog");
                watchdog = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }
            // Setting Checked below raises Cb_CheckedChanged only when the state actually changes.
            // Unless paused, that handler updates Data and marks the field Changed. The watchdog
            // text only reaches Data on Leave or WriteModuleControls.
            controlPlace.Controls.Find("watchdogTxt", true)[0].Text = watchdog;
            for (int i = 0; i < 4; i++)
            {
                CheckBox cbo = (controlPlace.Controls.Find(String.Format("MOD4DOcbDO{0:X}", i), true)[0] as CheckBox);
                CheckBox cbd = (controlPlace.Controls.Find(String.Format("MOD4DOcbDOdef{0:X}", i), true)[0] as CheckBox);

                // Bit i of the saved mask drives box i. For example, 5 (binary 0101) checks
                // outputs 1 and 3.
                cbo.Checked = ((o1 >> i) & 1) == 1;
                cbd.Checked = ((o2 >> i) & 1) == 1;
            }
        }

        /// <summary>
        /// Rebuilds all of Data from the current controls and marks every field Changed, so the
        /// next Write4DOModule sends all three to the device whatever was pending before.
        /// </summary>
        public static void WriteModuleControls()
        {
            UInt16 u16;
            // The watchdog follows the same parse rule as Tb_Leave: an invalid or out-of-range
            // number becomes 0.
            if (UInt16.TryParse(controlPlace.Controls.Find(String.Format("watchdogTxt"), true)[0].Text, out u16))
            {
                Data.Watchdog = u16;
            }
            else
            {
                Data.Watchdog = 0;
            }
            for (int i = 0; i < 4; i++)
            {
                CheckBox cbo = (controlPlace.Controls.Find(String.Format("MOD4DOcbDO{0:X}", i), true)[0] as CheckBox);
                CheckBox cbd = (controlPlace.Controls.Find(String.Format("MOD4DOcbDOdef{0:X}", i), true)[0] as CheckBox);

                // Each bit is set or cleared explicitly, so bits 4 to 7 of both bytes keep their
                // earlier values.
                if (cbd.Checked)
                {
                    Data.DefaultOutputs |= (byte)(1 << i);
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << i);
                }

                if (cbo.Checked)
                {
                    Data.Outputs |= (byte)(1 << i);
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << i);
                }
            }

            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;

        }
    }
    /// <summary>
    /// Holds the values exchanged with the device, each with a FieldStatus that controls whether
    /// reads may refresh it and whether writes must send it.
    /// </summary>
    public class MOD4DOData : EventArgs
    {
        public byte Outputs;
        public FieldStatus OutputsState;
        public byte DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;

        /// <summary>
        /// Starts both output fields at 0 and Unblocked, so the first device read fills them.
        /// </summary>
        public MOD4DOData()
        {
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
        }
    }
}
