/*
 * Presents a 16-channel relay output module as checkbox rows plus a watchdog text box, and keeps
 * one shared static MOD16ROData in step with the controls and the device. Checkbox and text box
 * events update Data and flag fields Changed. write16ROModule sends those fields. read16ROModule
 * overwrites only Unblocked fields, so device polls do not undo unsent or in-progress edits.
 * writeConfiguration and readConfiguration move the control state to and from XML, and
 * writeModuleControls pushes the controls into Data and flags all fields. CreateComponentsOutputs
 * must run first, because the methods that search controls use the place it stores.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Every member is static, so one MOD16RO state and one set of its controls exist for the whole
    /// application.
    /// </summary>
    public class MOD16RO
    {

        /// <summary>
        /// Watchdog text captured on Enter, null while an edit waits to be sent. On Leave it is
        /// compared with the current text to decide whether the user actually edited the field.
        /// </summary>
        static String oldValue;
        /// <summary>
        /// Set by CreateComponentsOutputs and searched by control name in the configuration and
        /// control-copy methods.
        /// </summary>
        private static Control controlPlace;

        /// <summary>
        /// The one instance shared by the UI handlers and the device read and write methods.
        /// </summary>
        public static MOD16ROData Data = new MOD16ROData();

        /// <summary>
        /// Obsługuje zmianę zawartości pola tekstowego
        /// </summary>
        private static void tb_Leave(object sender, EventArgs e)
        {
            // Edits made while ModbusModule.Paused is set are not recorded in Data.
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // A text equal to the one saved on Enter counts as no edit and frees the field for
                // device reads. A null oldValue never equals TextBox.Text, so a pending change
                // stays Changed.
                if ((sender as TextBox).Text != oldValue)
                {
                    // Non-numeric or too-large text, such as "x" or "65536", is stored as 0.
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

        private static void tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // Keeping null when a change is already pending prevents tb_Leave from releasing
                // it as unchanged.
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                // Blocked stops read16ROModule from replacing the value while the user edits it.
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }



        /// <summary>
        /// Lays out the controls in a table and stores place. Column 0 holds captions and columns
        /// 1–16 hold one channel each. Row 0 numbers channels 1–16, row 1 holds output checkboxes,
        /// row 2 holds default-state checkboxes and row 3 holds the watchdog box with its unit
        /// label.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            controlPlace = place;

            // Giving focus to the place on click lets the watchdog box lose focus and raise Leave,
            // which records its edit.
            place.Click += (sender, args) => (sender as Control).Focus();

            var tlpOutputs = new TableLayoutPanel()
            {
                Name = "tlpOutputs",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 17
            };
            tlpOutputs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // Column 0 already has a style, so this adds one AutoSize style for each of the 16
            // channel columns.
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
                Name = "label19",
                Text = string.Format("Stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 1);

            label = new Label()
            {
                Name = "label18",
                Text = string.Format("Domyślny stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 2);
            
            label = new Label()
            {
                Name = "label17",
                Text = string.Format("Watchdog"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlpOutputs.Controls.Add(label, 0, 3);



            for (int i = 0; i < 16; i++)
            {
                // Header labels show channel numbers from 1, while names and bits count from 0.
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                    MinimumSize = new System.Drawing.Size(22, 0),
                    Text = string.Format("{0}", (i + 1))
                };

                tlpOutputs.Controls.Add(label, i + 1, 0);

                // Channel index in one hex digit, so i = 15 gives "MOD16ROcbDOF";
                // cb_CheckedChanged reads that digit back to find the bit.
                var cbDO = new CheckBox()
                {
                    Name = string.Format("MOD16ROcbDO{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // Both checkbox rows use the same handler, which decides by name prefix which mask
                // to change.
                cbDO.CheckedChanged += new EventHandler(cb_CheckedChanged);
                tlpOutputs.Controls.Add(cbDO, i + 1, 1);


                cbDO = new CheckBox()
                {
                    Name = string.Format("MOD16ROcbDOdef{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cbDO.CheckedChanged += new EventHandler(cb_CheckedChanged);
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

            // The Enter/Leave pair brackets one edit of the watchdog and decides whether it is
            // sent.
            txtWatchdog.Enter += new EventHandler(tb_Enter);
            txtWatchdog.Leave += new EventHandler(tb_Leave);
            tlpOutputs.Controls.Add(txtWatchdog, 1, 3);
            // The text box covers channel columns 1–4 and the "[ms]" label covers columns 5–10.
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
        /// Maps one checkbox toggle to one bit. Example: "MOD16ROcbDO3" has "3" at index 11, so 1
        /// &lt;&lt; 3 = 0x0008 is set or cleared in Outputs and OutputsState becomes Changed.
        /// </summary>
        private static void cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;

            // "MOD16ROcbDO" is a prefix of every default name too, so the longer prefix must be
            // checked first or default boxes would change Outputs.
            if ((sender as CheckBox).Name.StartsWith("MOD16ROcbDOdef"))
            {
                // "MOD16ROcbDOdef" is 14 characters long, so index 14 is the hex channel digit.
                if ((sender as CheckBox).Checked)
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs | (1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(14, 1), 16))));
                else
                    Data.DefaultOutputs = (UInt16)(Data.DefaultOutputs & ~(1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(14, 1), 16))));

                Data.DefaultOutputsState = FieldStatus.Changed;
            }
            else if ((sender as CheckBox).Name.StartsWith("MOD16ROcbDO"))
            {
                if ((sender as CheckBox).Checked)
                    Data.Outputs = (UInt16)(Data.Outputs | (1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16))));
                else
                    Data.Outputs = (UInt16)(Data.Outputs & ~(1 << (Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16))));

                Data.OutputsState = FieldStatus.Changed;
            }
        }



        

        /// <summary>
        /// Fetches two bytes each with arguments 24, 102 and 16, for default outputs, outputs and
        /// watchdog, and decodes them with BitConverter in machine byte order. A null result or a
        /// field that is not Unblocked leaves that value as it is.
        /// </summary>
        public static void read16ROModule(ModbusModule mm)
        {
            
            byte[] temp_data = mm.ReadDevice(24, 2);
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
        /// Resets every field marked Changed to Unblocked and then sends it. The loop repeats if a
        /// handler marks a field Changed during the writes, and it ends only when nothing is
        /// pending.
        /// </summary>
        public static void write16ROModule(ModbusModule mm)
        {
            do
            {
                // A single buffer is reused; each send first overwrites both bytes with the
                // current value.
                Byte[] out_data = new Byte[2];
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
        /// Builds both masks from the checkboxes rather than from Data, so the file matches what
        /// the screen shows. Checked channels 2 and 16 (i = 1 and 15) give 2 + 32768 = 32770. The
        /// watchdog text is stored as typed.
        /// </summary>
        public static void writeConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD16RO");


            UInt16 tmpOuts = 0;
            UInt16 tmpDef = 0;

            for (int i = 0; i < 16; i++)
            {
                // The recursive Find reaches checkboxes inside the table, and [0] relies on
                // CreateComponentsOutputs having created them.
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16ROcbDOdef{0:X}", i), true)[0] as CheckBox;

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
        /// ReadToFollowing only moves forward, so the three elements must appear in the order
        /// Outputs, DefaultOutputs, Watchdog. Values above 65535 or below 0 make Convert.ToUInt16
        /// throw; the error is logged and rethrown and no control changes.
        /// </summary>
        public static void readConfiguration(XmlReader reader)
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

            // Assigning Text does not raise Enter or Leave, so Data.Watchdog keeps its old value
            // until writeModuleControls runs.
            controlPlace.Controls.Find("watchdogTxt", true)[0].Text = watchdog;

            for (int i = 0; i < 16; i++)
            {
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16ROcbDOdef{0:X}", i), true)[0] as CheckBox;

                // Bit i of each mask sets checkbox i. A box whose state changes raises
                // CheckedChanged, which updates Data unless ModbusModule.Paused is set.
                tmpcbOut.Checked = ((outs >> i) & 0x0001) == 1;
                tmpcbDef.Checked = ((def >> i) & 0x0001) == 1;
            }
        }

        /// <summary>
        /// Rebuilds Data from every control and flags all three fields Changed, so the next
        /// write16ROModule sends the full state.
        /// </summary>
        public static void writeModuleControls()
        {
            // Text that does not parse as 0–65535 is written as 0.
            if (UInt16.TryParse(controlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out ushort tmp))
                Data.Watchdog = tmp;
            else
                Data.Watchdog = 0;

            for (int i = 0; i < 16; i++)
            {
                CheckBox tmpcbOut = controlPlace.Controls.Find(string.Format("MOD16ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox tmpcbDef = controlPlace.Controls.Find(string.Format("MOD16ROcbDOdef{0:X}", i), true)[0] as CheckBox;

                // Each bit is set or cleared explicitly, so bits from earlier values never
                // survive.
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
    /// Each value travels with a FieldStatus: Unblocked takes device reads, Blocked marks an edit
    /// in progress and Changed waits to be sent.
    /// </summary>
    public class MOD16ROData : EventArgs
    {
        public UInt16 Outputs;
        public FieldStatus OutputsState;
        public UInt16 DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;

        /// <summary>
        /// Both output masks start at 0 and Unblocked, so the first read16ROModule call can fill
        /// them.
        /// </summary>
        public MOD16ROData()
        {
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
        }

    }
}
