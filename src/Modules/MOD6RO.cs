/*
 * Builds the WinForms controls for a six-output module and keeps their state in one shared static
 * data object that is synchronised with the device and with an XML configuration. Checkbox and
 * watchdog edits update bit masks and a value in Data and mark that field Changed. read6ROModule
 * refreshes only Unblocked fields from device registers, and write6ROModule sends Changed fields
 * and sets them back to Unblocked. CreateComponentsOutputs must run before the configuration
 * methods and writeModuleControls, which find controls by name inside controlPlace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD6RO
    {
        /// <summary>
        /// Static, so every handler, read, write and configuration call works on the same single
        /// instance.
        /// </summary>
        public static MOD6ROData Data = new MOD6ROData();
        private static string oldValue;
        /// <summary>
        /// Set by CreateComponentsOutputs; the other methods search it recursively with
        /// Controls.Find, so they need it set first.
        /// </summary>
        public static Control controlPlace;

        /// <summary>
        /// The else belongs to the inner if: unchanged text returns the field to Unblocked so reads
        /// may refresh it again. Changed text that is not a valid UInt16 (for example "" or
        /// "70000") is stored as 0 and still marked Changed.
        /// </summary>
        private static void tb_Leave(object sender, EventArgs e)
        {
            // While ModbusModule.Paused is set, focus changes leave Data and its states untouched.
            if (ModbusModule.Paused) return;
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
                if ((sender as TextBox).Text != oldValue)
                {
                    //for watchdog
                    UInt16 val;
                    if (UInt16.TryParse((sender as TextBox).Text, out val))
                    {
                        Data.Watchdog = val;
                    }
                    else
                    {
                        Data.Watchdog = 0;
                    }
                    Data.WatchdogState = FieldStatus.Changed;
                }
                else
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                }
        }

        private static void tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused) return;
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // Kept so Leave can tell whether the text was actually edited; an edit still
                // waiting to be sent counts as edited.
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                // Blocked stops read6ROModule from replacing Data.Watchdog while the box has
                // focus.
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }

        public static void CreateComponentsOutputs(Control place)
        {
            controlPlace = place;
            // Clicking the empty panel focuses it, taking focus from the watchdog box so its Leave
            // handler runs and commits the edit.
            place.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };

            // Column 0 holds row captions and columns 1 to 6 hold one output each. Controls go to
            // row 0 (output numbers), row 1 (live outputs), row 2 (defaults) and row 3 (watchdog).
            TableLayoutPanel outputsTable = new TableLayoutPanel()
            {
                Name = "tlpOutputs",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 7              
            };
            for (int i = 0; i < outputsTable.ColumnCount; i++)
            {
                outputsTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            outputsTable.RowCount = 3;
            for (int i = 0; i < outputsTable.RowCount; i++)
            {
                outputsTable.RowStyles.Add(new RowStyle());
            }
            outputsTable.Location = new Point(10, 34);
            place.Controls.Add(outputsTable);

            Label label32 = new Label()
            {
                Name = "label32",
                Text = String.Format("Stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            outputsTable.Controls.Add(label32, 0, 1);

            Label label31 = new Label()
            {
                Name = "label31",
                Text = String.Format("Domyślny stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            outputsTable.Controls.Add(label31, 0, 2);

            Label label30 = new Label()
            {
                Name = "label30",
                Text = String.Format("Watchdog"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            outputsTable.Controls.Add(label30, 0, 3);
            // The hex suffix of each checkbox name is a single digit for i from 0 to 5, which
            // cb_CheckedChanged reads back as the bit index.
            for (int i = 0; i < 6; i++)
            {
                Label label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = ContentAlignment.MiddleCenter,
                    MinimumSize = new System.Drawing.Size(22, 0),
                    Text = String.Format("{0}", i + 1)
                };
                outputsTable.Controls.Add(label, i + 1, 0);
                CheckBox checkBox = new CheckBox()
                {
                    Name = String.Format("MOD6ROcbDO{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                checkBox.CheckedChanged += cb_CheckedChanged;
                outputsTable.Controls.Add(checkBox, i + 1, 1);

                checkBox = new CheckBox()
                {
                    Name = String.Format("MOD6ROcbDOdef{0:X}", i),
                    Text = String.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                checkBox.CheckedChanged += cb_CheckedChanged;
                outputsTable.Controls.Add(checkBox, i + 1, 2);
            }

            TextBox watchdogTxt = new TextBox()
            {
                Size = new Size(100, 20),
                AutoSize = true,
                Name = "watchdogTxt",
                Anchor = AnchorStyles.Left,
                BorderStyle = BorderStyle.FixedSingle
            };

            // Enter records the text and Leave compares against it, so both handlers must be
            // attached for edit detection.
            watchdogTxt.Enter += tb_Enter;
            watchdogTxt.Leave += tb_Leave;
            outputsTable.Controls.Add(watchdogTxt, 1, 3);
            outputsTable.SetColumnSpan(watchdogTxt, 4);

            Label label2 = new Label()
            {
                Text = String.Format("[ms]"),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
            };
            outputsTable.Controls.Add(label2, 5, 3);
            outputsTable.SetColumnSpan(label2, 2);
        }

        private static void cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused) return;
            // The default prefix is tested first because "MOD6ROcbDO" is also a prefix of every
            // default checkbox name. The digit after the 13-character prefix is the bit:
            // "MOD6ROcbDOdef4" gives bit 4, mask 0x10.
            if ((sender as CheckBox).Name.StartsWith("MOD6ROcbDOdef"))
            {
                if ((sender as CheckBox).Checked)
                    Data.DefaultOutputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                else
                    Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                Data.DefaultOutputsState =
                FieldStatus.Changed;
                // Returning here keeps a default checkbox from also matching the shorter prefix
                // below.
                return;
            }
            // The digit after the 10-character prefix is the bit: "MOD6ROcbDO2" gives mask 0x04,
            // cleared with its byte complement 0xFB.
            if ((sender as CheckBox).Name.StartsWith("MOD6ROcbDO"))
            {
                if ((sender as CheckBox).Checked)
                    Data.Outputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                else
                    Data.Outputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                Data.OutputsState =
                FieldStatus.Changed;
            }
        }
        /// <summary>
        /// A null read leaves the field as it is. Only Unblocked fields are overwritten, so a value
        /// being edited (Blocked) or waiting to be sent (Changed) is kept.
        /// </summary>
        public static void read6ROModule(ModbusModule mm)
        {
            byte[] tmp = mm.ReadDevice(0x18, 1);//DTP_11
            if (tmp != null && Data.DefaultOutputsState == FieldStatus.Unblocked)
            {
                Data.DefaultOutputs = tmp[0];                
            }
            tmp = mm.ReadDevice(0x66, 1);//DTP_103
            if (tmp != null && Data.OutputsState == FieldStatus.Unblocked)
            {
                Data.Outputs = tmp[0];
            }
            tmp = mm.ReadDevice(0x10, 2);//UP_19
            if (tmp != null && Data.WatchdogState == FieldStatus.Unblocked)
            {
                // BitConverter uses the machine's byte order; on little-endian hardware bytes
                // {0xE8, 0x03} give 1000.
                Data.Watchdog = BitConverter.ToUInt16(tmp, 0);
            }
        }
        /// <summary>
        /// Each state is reset before its write, so a field marked Changed again during a write
        /// stays Changed. The loop condition then sends it in another pass.
        /// </summary>
        public static void write6ROModule(ModbusModule mm)
        {
            do
            {
                // This one-byte buffer is reused for both single-byte registers; the watchdog gets
                // its own two-byte buffer below.
                byte[] tmp = new byte[1];
                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    tmp[0] = Data.DefaultOutputs;
                    mm.WriteDevice(0x18, tmp);//DTP_11
                }
                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    tmp[0] = Data.Outputs;
                    mm.WriteDevice(0x66, tmp);//DTP_103
                }
                tmp = new byte[2];
                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(tmp, 0);
                    mm.WriteDevice(0x10, tmp);//UP_19
                }
            } while (Data.DefaultOutputsState == FieldStatus.Changed ||
            Data.OutputsState == FieldStatus.Changed ||
            Data.WatchdogState == FieldStatus.Changed);
        }

        /// <summary>
        /// Masks are built from the checkboxes, not from Data, so the file records what is
        /// displayed. Adding 1 &lt;&lt; i once per bit equals OR: outputs at i = 0 and i = 2 give 1
        /// + 4 = 5. The watchdog is saved as its raw text without parsing.
        /// </summary>
        public static void writeConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD6RO");
            byte outsState = 0;
            byte defOutsState = 0;

            for (int i = 0; i < 6; i++)
            {
                CheckBox cb1 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox cb2 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDOdef{0:X}", i), true)[0] as CheckBox;
                if (cb1.Checked) outsState += Convert.ToByte(1 << i);
                if (cb2.Checked) defOutsState += Convert.ToByte(1 << i);
            }
            writer.WriteElementString("Outputs", outsState.ToString());
            writer.WriteElementString("DefaultOutputs", defOutsState.ToString());
            writer.WriteElementString("Watchdog", controlPlace.Controls.Find("watchdogTxt", true)[0].Text);
            writer.WriteEndElement(); //MOD6RO
        }

        /// <summary>
        /// ReadToFollowing only moves forward, so elements must appear in the order
        /// writeConfiguration writes them. A missing element, non-integer content or a value above
        /// 255 throws; the exception is logged and rethrown before any control changes.
        /// </summary>
        public static void readConfiguration(XmlReader reader)
        {
            byte outsState;
            byte defOutsState;
            string wd;
            try
            {
                reader.ReadToFollowing("Outputs");
                outsState = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("DefaultOutputs");
                defOutsState = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("Watchdog");
                wd = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }
            // Setting Text does not raise Enter or Leave, so Data.Watchdog is not updated here;
            // writeModuleControls copies it later.
            controlPlace.Controls.Find("watchdogTxt", true)[0].Text = wd;
            for (int i = 0; i < 6; i++)
            {
                CheckBox cb1 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox cb2 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDOdef{0:X}", i), true)[0] as CheckBox;
                // Shift binds tighter than &, so this tests bit i: for 5 and i = 2, 5 >> 2 is 1
                // and 1 & 1 is 1, so the box is checked. Changing Checked raises
                // cb_CheckedChanged, which updates Data unless Paused.
                cb1.Checked = ((outsState >> i & 1) == 1);
                cb2.Checked = ((defOutsState >> i & 1) == 1);
            }
        }

        /// <summary>
        /// Copies the whole displayed state into Data and marks every field Changed, so the next
        /// write6ROModule sends all three registers regardless of earlier edit tracking.
        /// </summary>
        public static void writeModuleControls()
        {
            // Text that does not parse as a UInt16 becomes 0, matching tb_Leave.
            if (UInt16.TryParse(controlPlace.Controls.Find(String.Format("watchdogTxt"), true)[0].Text, out UInt16 wd))
            {
                Data.Watchdog = wd;
            }
            else
            {
                Data.Watchdog = 0;
            }

            for (int i = 0; i < 6; i++)
            {
                CheckBox cb1 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDO{0:X}", i), true)[0] as CheckBox;
                CheckBox cb2 = controlPlace
                    .Controls.Find(String.Format("MOD6ROcbDOdef{0:X}", i), true)[0] as CheckBox;
                if (cb2.Checked) Data.DefaultOutputs |= (byte)(1 << i); else  Data.DefaultOutputs &= (byte)~(1 << i);
                    
                if (cb1.Checked) Data.Outputs |= (byte)(1 << i); else Data.Outputs &= (byte)~(1 << i);
                
            }
            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;
        }
    }

    /// <summary>
    /// The constructor sets only the output fields; Watchdog and WatchdogState keep their type
    /// defaults.
    /// </summary>
    public class MOD6ROData : EventArgs
    {
        public byte Outputs;
        public FieldStatus OutputsState;
        public byte DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        public UInt16 Watchdog;
        public FieldStatus WatchdogState;
        public MOD6ROData()
        {
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
        }
    }
}
