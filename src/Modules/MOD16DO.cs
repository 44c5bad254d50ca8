/*
 * Presents a 16-channel output module as a grid of checkboxes plus a watchdog text box, and keeps
 * one shared static MOD16DOData in step with both the controls and the device. Control events
 * write bit changes into Data and mark the field Changed. Write16DOModule sends Changed fields and
 * resets them to Unblocked. Read16DOModule refreshes only Unblocked fields, so pending or
 * in-progress edits survive a device poll. WriteConfiguration and ReadConfiguration save and
 * restore the control state as XML, and WriteModuleControls copies the controls into Data and
 * marks everything for sending. CreateComponentsOutputs must run before the methods that look
 * controls up by name.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// All members are static, so the whole application works with a single MOD16DO state and a
    /// single set of its controls.
    /// </summary>
    public class MOD16DO
    {
        /// <summary>
        /// Watchdog text saved when the box is entered, or null while an edit is still waiting to
        /// be sent; Tb_Leave compares the final text with it to choose between Changed and
        /// Unblocked.
        /// </summary>
        static String oldValue;
        /// <summary>
        /// Container given to CreateComponentsOutputs; the configuration and control-copy methods
        /// search it by control name, so it must be set before they run.
        /// </summary>
        public static Control controlPlace;

        /// <summary>
        /// Values plus their FieldStatus flags; the UI handlers and the device read and write
        /// methods all act on this one instance.
        /// </summary>
        public static MOD16DOData Data = new MOD16DOData();

        /// <summary>
        /// Obsługuje zmianę zawartości pola tekstowego
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // While ModbusModule.Paused is set, leaving the box records nothing in Data.
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // Text equal to the value saved on Enter means no edit, so the field is released
                // for device reads again. When oldValue is null because a change was already
                // pending, any text differs (TextBox.Text is never null), and the field stays
                // Changed.
                if ((sender as TextBox).Text != oldValue)
                {
                    // Text that does not parse as 0–65535, for example "abc" or "70000", is stored
                    // as 0.
                    if (UInt16.TryParse((sender as TextBox).Text, out ushort tmp))
                        Data.Watchdog = tmp;
                    else
                        Data.Watchdog = 0;

                    Data.WatchdogState = FieldStatus.Changed;
                }
                else
                    Data.WatchdogState = FieldStatus.Unblocked;
            }
        }

        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // Saving null while a change is pending stops Tb_Leave from treating unchanged
                // text as no edit and dropping that change.
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                // Blocked keeps Read16DOModule from overwriting the watchdog while the user is
                // typing.
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }



        /// <summary>
        /// Builds the grid and stores place for later lookups. Column 0 holds row captions and
        /// columns 1–16 hold one channel each. Row 0 numbers the channels, row 1 holds output
        /// checkboxes, row 2 holds default-state checkboxes and row 3 holds the watchdog box.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            controlPlace = place;

            // Clicking the empty area takes focus, which makes the watchdog box raise Leave and
            // record its edit.
            place.Click += (sender, args) => (sender as Control).Focus();

            var tlpOutputs = new TableLayoutPanel()
            {
                Name = "tlpOutputs",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 17
            };
            tlpOutputs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            for (int i = 1; i < tlpOutputs.ColumnCount; i++)
                tlpOutputs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tlpOutputs.RowCount = 3;
            for (int i = 0; i < tlpOutputs.RowCount; i++)
                tlpOutputs.RowStyles.Add(new RowStyle());

            tlpOutputs.Location = new System.Drawing.Point(10, 34);

            place.Controls.Add(tlpOutputs);



            Label label;
            label = new Label()
            {
                Name = "label8",
                Text = string.Format("Stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 1);

            label = new Label()
            {
                Name = "label7",
                Text = string.Format("Domyślny stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 2);
            
            label = new Label()
            {
                Name = "label1",
                Text = string.Format("Watchdog"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 3);



            for (int i = 0; i < 16; i++)
            {
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                    MinimumSize = new System.Drawing.Size(22, 0),
                    Text = string.Format("{0}", (i + 1))
                };

                tlpOutputs.Controls.Add(label, i + 1, 0);

                // The channel index is written as one hex digit (i = 10 gives "A"), which
                // Cb_CheckedChanged reads back at a fixed position to pick the bit.
                var cbDO = new CheckBox()
                {
                    Name = string.Format("MOD16DOcbDO{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // Both checkbox rows share one handler, which tells them apart by name prefix.
                cbDO.CheckedChanged += new EventHandler(Cb_CheckedChanged);
                tlpOutputs.Controls.Add(cbDO, i + 1, 1);

                cbDO = new CheckBox()
                {
                    Name = string.Format("MOD16DOcbDOdef{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cbDO.CheckedChanged += new EventHandler(Cb_CheckedChanged);
                tlpOutputs.Controls.Add(cbDO, i + 1, 2);
            }

            TextBox txtWatchdog;
            txtWatchdog = new TextBox()
            {
                Size = new System.Drawing.Size(100, 20),
                AutoSize = true,
                Name = "watchdogTxt",
                Anchor = AnchorStyles.Left,
                BorderStyle = BorderStyle.FixedSingle
            };

            // Enter marks the start of an edit and Leave its end; the pair decides whether the
            // watchdog is sent.
            txtWatchdog.Enter += new EventHandler(Tb_Enter);
            txtWatchdog.Leave += new EventHandler(Tb_Leave);
            tlpOutputs.Controls.Add(txtWatchdog, 1, 3);
            // The watchdog box spans channel columns 1–4 and the unit label below covers columns
            // 5–10.
            tlpOutputs.SetColumnSpan(txtWatchdog, 4);
            label = new Label()
            {
                Text = string.Format("[ms]"),
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            tlpOutputs.Controls.Add(label, 5, 3);
            tlpOutputs.SetColumnSpan(label, 6);
        }

        /// <summary>
        /// Turns one checkbox toggle into one bit of Outputs or DefaultOutputs. Example:
        /// "MOD16DOcbDOdefA" has "A" at index 14, which parses as 10, so mask 0x0400 is set or
        /// cleared in DefaultOutputs.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            // The default prefix must be tested first, because "MOD16DOcbDO" is also the start of
            // every default checkbox name.
            if ((sender as CheckBox).Name.StartsWith("MOD16DOcbDOdef"))
            {
                if ((sender as CheckBox).Checked)
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs | (1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(14, 1), 16))));
                else
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs & ~(1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(14, 1), 16))));

                Data.DefaultOutputsState = FieldStatus.Changed;
            }
            else if ((sender as CheckBox).Name.StartsWith("MOD16DOcbDO"))
            {
                // Index 11 is the hex digit right after the 11-character output prefix.
                if ((sender as CheckBox).Checked)
                    Data.Outputs = (UInt16)(Data.Outputs | (1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16))));
                else
                    Data.Outputs = (UInt16)(Data.Outputs & ~(1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16))));

                Data.OutputsState = FieldStatus.Changed;
            }
        }



        


        /// <summary>
        /// Reads the three values with arguments 24, 102 and 16, two bytes each, decoded by
        /// BitConverter in the machine's byte order. A value is taken only when the read returned
        /// data and its field is Unblocked, so Changed or Blocked fields keep the user's value.
        /// </summary>
        public static void Read16DOModule(ModbusModule mm)
        {
            byte[] temp_data;
            temp_data = mm.ReadDevice(24, 2);
            if (temp_data != null && Data.DefaultOutputsState == FieldStatus.Unblocked)
                Data.DefaultOutputs = BitConverter.ToUInt16(temp_data, 0);

            temp_data = mm.ReadDevice(102, 2);
            if (temp_data != null && Data.OutputsState == FieldStatus.Unblocked)
                Data.Outputs = BitConverter.ToUInt16(temp_data, 0);

            temp_data = mm.ReadDevice(16, 2);
            if (temp_data != null && Data.WatchdogState == FieldStatus.Unblocked)
                Data.Watchdog = BitConverter.ToUInt16(temp_data, 0);

        }


        /// <summary>
        /// Clears each Changed flag before sending, so a handler that marks a field Changed during
        /// a write makes the loop run again. The loop ends once no field is Changed; Blocked fields
        /// are not sent.
        /// </summary>
        public static void Write16DOModule(ModbusModule mm)
        {

            do
            {
                // One two-byte buffer serves all three writes, and each write overwrites both
                // bytes before sending.
                byte[] out_data = new byte[2];
                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.DefaultOutputs).CopyTo(out_data, 0);
                    mm.WriteDevice(24, out_data);
                }

                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Outputs).CopyTo(out_data, 0);
                    mm.WriteDevice(102, out_data);
                }

                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(out_data, 0);
                    mm.WriteDevice(16, out_data);
                }

            } while (Data.DefaultOutputsState == FieldStatus.Changed ||
                    Data.OutputsState == FieldStatus.Changed ||
                    Data.WatchdogState == FieldStatus.Changed);

        }

        

        /// <summary>
        /// Saves what the checkboxes show rather than Data. Each checked box i adds 1 &lt;&lt; i,
        /// so boxes 1 and 3 (i = 0 and 2) give 1 + 4 = 5. The watchdog is stored as its raw,
        /// unparsed text.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD16DO");

            UInt16 tmpOuts = 0;
            UInt16 tmpDef = 0;

            for (int i = 0; i < 16; i++)
            {
                // Find with searchAllChildren reaches the checkbox inside the table; indexing [0]
                // needs CreateComponentsOutputs to have created it.
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16DOcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16DOcbDOdef{0:X}", i), true)[0] as CheckBox;

                if (tmpcbOut.Checked)
                    tmpOuts += Convert.ToUInt16(1 << i);

                if (tmpcbDef.Checked)
                    tmpDef += Convert.ToUInt16(1 << i);
            }

            writer.WriteElementString(
                "Outputs",
                tmpOuts.ToString());
            writer.WriteElementString(
                "DefaultOutputs",
                tmpDef.ToString());

            writer.WriteElementString(
                "Watchdog",
                controlPlace.Controls.Find("watchdogTxt", true)[0].Text);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader moves forward only, so Outputs, DefaultOutputs and Watchdog must follow the
        /// current position in that order. A number outside 0–65535 makes Convert.ToUInt16 throw;
        /// any failure is logged and rethrown before the controls are touched.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {
            UInt16 outs;
            UInt16 def;
            string watchdog;
            try
            {
                reader.ReadToFollowing("Outputs");
                outs = Convert.ToUInt16(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("DefaultOutputs");
                def = Convert.ToUInt16(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("Watchdog");
                watchdog = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }

            // Setting Text raises neither Enter nor Leave, so Data.Watchdog is not updated here;
            // WriteModuleControls copies it later.
            controlPlace.Controls.Find("watchdogTxt", true)[0].Text = watchdog;

            for (int i = 0; i < 16; i++)
            {
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16DOcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16DOcbDOdef{0:X}", i), true)[0] as CheckBox;

                // Example: outs = 5 checks channels 1 and 3. A Checked value that changes raises
                // CheckedChanged, which updates Data unless ModbusModule.Paused is set.
                tmpcbOut.Checked = ((outs >> i) & 0x0001) == 1;
                tmpcbDef.Checked = ((def >> i) & 0x0001) == 1;
            }
        }

        /// <summary>
        /// Copies the whole control state into Data and marks all three fields Changed, so the next
        /// Write16DOModule sends every one of them whatever their earlier flags were.
        /// </summary>
        public static void WriteModuleControls()
        {
            // Watchdog text that does not parse as 0–65535 becomes 0.
            if (UInt16.TryParse(controlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out ushort tmp))
                Data.Watchdog = tmp;
            else
                Data.Watchdog = 0;

            for (int i = 0; i < 16; i++)
            {
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16DOcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16DOcbDOdef{0:X}", i), true)[0] as CheckBox;

                if (tmpcbDef.Checked)
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs | (1 << i));
                else
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs & ~(1 << i));


                if (tmpcbOut.Checked)
                    Data.Outputs = (UInt16)(Data.Outputs | (1 << i));
                else
                    Data.Outputs = (UInt16)(Data.Outputs & ~(1 << i));
            }

            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;
        }
    }

    /// <summary>
    /// Pairs each value with a FieldStatus: Unblocked accepts device reads, Blocked marks an edit
    /// in progress and Changed waits to be written.
    /// </summary>
    public class MOD16DOData : EventArgs
    {
        public UInt16 Outputs;
        public FieldStatus OutputsState;
        public UInt16 DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;

        /// <summary>
        /// Starts both output masks at 0 and Unblocked, so the first device read can fill them.
        /// </summary>
        public MOD16DOData()
        {
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
        }

    }
}
