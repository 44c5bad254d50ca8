/*
 * Builds the Windows Forms controls for an eight-output module and keeps them in step with a
 * shared MOD8TOData record, which is read from and written to the device through ModbusModule. The
 * Enter and Leave handlers on the text boxes and the CheckedChanged handler on the checkboxes move
 * each field between Blocked, Changed and Unblocked. Read8TOModule refreshes only fields that are
 * Unblocked, and Write8TOModule sends fields that are Changed and returns them to Unblocked.
 * CreateComponentsOutputs must run first, because it stores the container that the configuration
 * and WriteModuleControls methods search by control name. WriteConfiguration and ReadConfiguration
 * save and restore the control values as XML in a fixed element order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD8TO
    {
        /// <summary>
        /// State shared by the UI handlers and the device read/write methods. Each value has a
        /// matching FieldStatus, which decides whether a device read may overwrite it and whether a
        /// write must send it.
        /// </summary>
        public static volatile MOD8TOData Data = new MOD8TOData();

        /// <summary>
        /// Holds the text of the focused box as it was on entry, or null when that field already
        /// had a pending edit. Only one box is tracked at a time.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Container passed to CreateComponentsOutputs. Every later lookup by control name searches
        /// it, so it is null until that method has run.
        /// </summary>
        public static Control controlPlace;

        /// <summary>
        /// Compares the box text with what Tb_Enter recorded. If the text differs, or the record is
        /// null, the text is parsed into the matching Data field and the field is marked Changed so
        /// Write8TOModule sends it. If the text is equal, the field simply goes back to Unblocked.
        /// Text that is empty, not a number, or outside 0..65535 is stored as 0; for example
        /// "70000" becomes 0.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // While Paused is true, nothing is recorded or marked.
            if (ModbusModule.Paused == true)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (UInt16.TryParse((sender as TextBox).Text, out ushort result))
                    {
                        Data.Watchdog = result;
                    }
                    else
                    {
                        Data.Watchdog = 0;
                    }
                    // Changed keeps Read8TOModule from overwriting the value until Write8TOModule
                    // has sent it.
                    Data.WatchdogState = FieldStatus.Changed;
                }
                else
                {
                    // The text is unchanged, so this releases the Blocked state set in Tb_Enter
                    // and lets device reads refresh the box again.
                    Data.WatchdogState = FieldStatus.Unblocked;
                }
            }
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMPeriod"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (UInt16.TryParse((sender as TextBox).Text, out ushort result))
                    {
                        // The character after the 17-character prefix is the channel digit written
                        // with {i:X} in CreateComponentsOutputs. For channels 0..7, hex and
                        // decimal agree, so Convert.ToByte parses it; for example
                        // MOD8TOcbPWMPeriod3 gives index 3.
                        Data.PwmPeriod[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] = result;
                    }
                    else
                    {
                        Data.PwmPeriod[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] = 0;
                    }
                    Data.PwmPeriodState[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.PwmPeriodState[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] = FieldStatus.Unblocked;
                }
            }
            // This prefix does not match the default-duty names, because they differ right after
            // MOD8TOcbPWMD. At most one branch therefore runs for any box.
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMDuty"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (UInt16.TryParse((sender as TextBox).Text, out ushort result))
                    {
                        // The prefix is 15 characters long, so Substring(15, 1) is the channel
                        // digit.
                        Data.PwmDuty[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] = result;
                    }
                    else
                    {
                        Data.PwmDuty[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] = 0;
                    }
                    Data.PwmDutyState[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.PwmDutyState[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] = FieldStatus.Unblocked;
                }
            }
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMDefaultDuty"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (UInt16.TryParse((sender as TextBox).Text, out ushort result))
                    {
                        // The prefix is 22 characters long, so Substring(22, 1) is the channel
                        // digit.
                        Data.PwmDefaultDuty[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] = result;
                    }
                    else
                    {
                        Data.PwmDefaultDuty[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] = 0;
                    }
                    Data.PwmDefaultDutyState[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.PwmDefaultDutyState[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] = FieldStatus.Unblocked;
                }
            }
        }
        /// <summary>
        /// Marks the field Blocked while it has focus, so Read8TOModule does not overwrite text the
        /// user is typing. It also records the text so Tb_Leave can tell whether anything was
        /// edited; for an edit still waiting to be sent it records null, so that Leave keeps it.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.WatchdogState = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMPeriod"))
            {
                oldValue = Data.PwmPeriodState[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.PwmPeriodState[Convert.ToByte((sender as TextBox).Name.Substring(17, 1))] = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMDuty"))
            {
                oldValue = Data.PwmDutyState[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.PwmDutyState[Convert.ToByte((sender as TextBox).Name.Substring(15, 1))] = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8TOcbPWMDefaultDuty"))
            {
                oldValue = Data.PwmDefaultDutyState[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.PwmDefaultDutyState[Convert.ToByte((sender as TextBox).Name.Substring(22, 1))] = FieldStatus.Blocked;
            }
        }


        /// <summary>
        /// Builds two TableLayoutPanels inside place and wires every input to the handlers. Control
        /// names carry the channel index as a final hex digit. The other methods find controls by
        /// these names, and the handlers read the index back from them, so renaming a control
        /// breaks both.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            // Stored first so the lookup methods can find the controls created below.
            controlPlace = place;

            // Asks for focus on the container when it is clicked. If the container accepts focus,
            // a focused text box loses it and its Leave handler runs.
            place.Click += (object sender, EventArgs args) => { (sender as Control).Focus(); };

            //add main table
            TableLayoutPanel tableLayoutPanel1 = new TableLayoutPanel()
            {
                Name = "tlpOutputs",
                Height = 10,
                Width = 20,
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 9,
            };
            // Nine auto-sized columns: one caption column plus one column per output.
            for (int i = 0; i < tableLayoutPanel1.ColumnCount; i++)
            {
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tableLayoutPanel1.RowCount = 3;
            for (int i = 0; i < tableLayoutPanel1.RowCount; i++)
            {
                tableLayoutPanel1.RowStyles.Add(new RowStyle());
            }
            // The first table sits at (10, 34); the PWM table further down is placed at (10, 144).
            tableLayoutPanel1.Location = new Point(10, 34);

            place.Controls.Add(tableLayoutPanel1);
            //=====================
            //add label outputs state
            Label label = new Label()
            {
                Name = $"label37",
                Text = string.Format($"Stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            // Column 0 holds the row captions: row 1 for current output states, row 2 for default
            // states, row 3 for the watchdog. Row 0 is the channel-number header.
            tableLayoutPanel1.Controls.Add(label, 0, 1);

            //add label default outputs state
            label = new Label()
            {
                Name = $"label36",
                Text = string.Format($"Domyślny stan wyjść"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tableLayoutPanel1.Controls.Add(label, 0, 2);

            //add label watchdog
            label = new Label()
            {
                Name = $"label35",
                Text = string.Format($"Watchdog"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tableLayoutPanel1.Controls.Add(label, 0, 3);

            //add outputs labels with state
            for (int i = 0; i < 8; i++)
            {
                //add label
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = ContentAlignment.MiddleCenter,
                    MinimumSize = new Size(22, 0),
                    Text = $"{i + 1}",
                };
                // The header shows 1..8, while the control names and bit positions use 0..7, so
                // column i + 1 carries bit i.
                tableLayoutPanel1.Controls.Add(label, i + 1, 0);
                //add checkbox current state
                CheckBox _cbo = new CheckBox()
                {
                    Name = $"MOD8TOcbDO{i:X}",
                    Location = new Point(145 + i * 28, 28),
                    Text = string.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // Current-state checkbox; Cb_CheckedChanged sets or clears its bit in
                // Data.Outputs.
                _cbo.CheckedChanged += Cb_CheckedChanged;
                tableLayoutPanel1.Controls.Add(_cbo, i + 1, 1);
                //add checkbox default state
                _cbo = new CheckBox()
                {
                    Name = $"MOD8TOcbDOdef{i:X}",
                    Location = new Point(145 + i * 28, 54),
                    Text = string.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // Default-state checkbox; the same handler maps it to its bit in
                // Data.DefaultOutputs.
                _cbo.CheckedChanged += Cb_CheckedChanged;
                tableLayoutPanel1.Controls.Add(_cbo, i + 1, 2);
            }
            //=====================
            //add watchdog
            TextBox watchdogTextBox = new TextBox()
            {
                Size = new Size(100, 20),
                AutoSize = true,
                Name = "watchdogTxt",
                Anchor = AnchorStyles.Left,
                BorderStyle = BorderStyle.FixedSingle
            };
            // Enter and Leave must both be wired, because Leave compares the text against what
            // Enter recorded.
            watchdogTextBox.Enter += Tb_Enter;
            watchdogTextBox.Leave += Tb_Leave;
            tableLayoutPanel1.Controls.Add(watchdogTextBox, 1, 3);
            // Spans columns 1..4 so the box is not squeezed into one checkbox-wide column. The
            // unit label follows in column 5.
            tableLayoutPanel1.SetColumnSpan(watchdogTextBox, 4);

            label = new Label()
            {
                Text = string.Format($"[ms]"),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
            };
            tableLayoutPanel1.Controls.Add(label, 5, 3);
            tableLayoutPanel1.SetColumnSpan(label, 2);

            //add PWM table
            tableLayoutPanel1 = new TableLayoutPanel()
            {
                Name = "tlpOutputsPWM",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 5,
            };
            // Five columns: channel caption, active flag, period, duty and default duty. Row 0 is
            // the header and rows 1..8 hold channels 0..7.
            for (int i = 0; i < tableLayoutPanel1.ColumnCount; i++)
            {
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
            tableLayoutPanel1.RowCount = 9;
            for (int i = 0; i < tableLayoutPanel1.RowCount; i++)
            {
                tableLayoutPanel1.RowStyles.Add(new RowStyle());
            }
            tableLayoutPanel1.Location = new Point(10, 144);

            place.Controls.Add(tableLayoutPanel1);
            //=====================
            //add header labels
            label = new Label()
            {
                Name = $"label47",
                Text = string.Format($"Wyjście"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tableLayoutPanel1.Controls.Add(label, 0, 0);

            label = new Label()
            {
                Name = $"label46",
                Text = string.Format($"Aktywny"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tableLayoutPanel1.Controls.Add(label, 1, 0);


            label = new Label()
            {
                Name = $"label45",
                Text = string.Format($"Okres [s]"),
                AutoSize = true,
                Anchor = AnchorStyles.None
            };
            tableLayoutPanel1.Controls.Add(label, 2, 0);

            label = new Label()
            {
                Name = $"label44",
                Text = string.Format($"Wypełnienie [%]"),
                AutoSize = true,
                Anchor = AnchorStyles.None
            };
            tableLayoutPanel1.Controls.Add(label, 3, 0);

            label = new Label()
            {
                Name = $"label43",
                Text = string.Format($"Wypełnienie domyślne [%]"),
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tableLayoutPanel1.Controls.Add(label, 4, 0);
            //add PWM label with state
            for (int i = 0; i < 8; i++)
            {
                //add label
                label = new Label()
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = ContentAlignment.MiddleCenter,
                    MinimumSize = new Size(22, 0),
                    Text = $"PWM {i + 1}",
                };
                tableLayoutPanel1.Controls.Add(label, 0, i + 1);
                //add checkbox PWM active
                CheckBox _cbo = new CheckBox()
                {
                    Name = $"MOD8TOcbPWM{i:X}",
                    Location = new Point(145 + i * 28, 28),
                    Text = string.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // This name starts with MOD8TOcbPWM, which Cb_CheckedChanged maps to bit i of
                // Data.OutputsConfig.
                _cbo.CheckedChanged += Cb_CheckedChanged;
                tableLayoutPanel1.Controls.Add(_cbo, 1, i + 1);
                //add period textbox
                TextBox _tb = new TextBox()
                {
                    Size = new Size(100, 20),
                    AutoSize = true,
                    Name = $"MOD8TOcbPWMPeriod{i:X}",
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                // Period box for channel i; Tb_Leave reads the index from the character after
                // MOD8TOcbPWMPeriod.
                _tb.Enter += Tb_Enter;
                _tb.Leave += Tb_Leave;
                tableLayoutPanel1.Controls.Add(_tb, 2, i + 1);
                //add duty textbox
                _tb = new TextBox()
                {
                    Size = new Size(100, 20),
                    AutoSize = true,
                    Name = $"MOD8TOcbPWMDuty{i:X}",
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                _tb.Enter += Tb_Enter;
                _tb.Leave += Tb_Leave;
                tableLayoutPanel1.Controls.Add(_tb, 3, i + 1);
                //add default duty textbax
                _tb = new TextBox()
                {
                    Size = new Size(100, 20),
                    AutoSize = true,
                    Name = $"MOD8TOcbPWMDefaultDuty{i:X}",
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                _tb.Enter += Tb_Enter;
                _tb.Leave += Tb_Leave;
                tableLayoutPanel1.Controls.Add(_tb, 4, i + 1);
            }
        }

        /// <summary>
        /// Sets or clears one bit in a shared byte; the bit index is the last character of the
        /// checkbox name. For example, checking MOD8TOcbDO5 ORs 1 &lt;&lt; 5 = 0x20 into
        /// Data.Outputs, and unchecking it ANDs the byte with ~0x20. The whole byte is queued, so
        /// Write8TOModule sends all eight bits of that group.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
            {
                return;
            }
            // The default-state prefix is tested first because MOD8TOcbDOdef names also start with
            // MOD8TOcbDO. In the other order, a default checkbox would reach the Outputs branch,
            // and Convert.ToByte would fail on the 'd' after the 10-character prefix.
            if ((sender as CheckBox).Name.StartsWith("MOD8TOcbDOdef"))
            {
                // Blocked while the bit changes keeps Read8TOModule from replacing the byte
                // partway through. Setting Changed afterwards queues the byte for Write8TOModule.
                Data.DefaultOutputsState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.DefaultOutputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                Data.DefaultOutputsState = FieldStatus.Changed;
            }
            else if ((sender as CheckBox).Name.StartsWith("MOD8TOcbDO"))
            {
                Data.OutputsState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Outputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(10, 1)));
                }
                Data.OutputsState = FieldStatus.Changed;
            }
            else if ((sender as CheckBox).Name.StartsWith("MOD8TOcbPWM"))
            {
                Data.OutputsConfigState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.OutputsConfig |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                else
                {
                    Data.OutputsConfig &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                Data.OutputsConfigState = FieldStatus.Changed;
            }
        }

        /// <summary>
        /// Reads each block from the device and copies it into Data only where that field is
        /// Unblocked. Focused boxes (Blocked) and pending edits (Changed) are therefore not
        /// overwritten. A null result skips that block and keeps the previous values. 16-bit values
        /// are decoded with BitConverter in the machine's byte order, two bytes per value.
        /// </summary>
        public static void Read8TOModule(ModbusModule mm)
        {
            byte[] data = mm.ReadDevice(24, 1);
            if (data != null)
            {
                if (Data.DefaultOutputsState == FieldStatus.Unblocked)
                {
                    Data.DefaultOutputs = data[0];
                }
            }
            // Only the first of the two bytes returned here is used.
            data = mm.ReadDevice(102, 2);
            if (data != null)
            {
                if (Data.OutputsState == FieldStatus.Unblocked)
                {
                    Data.Outputs = data[0];
                }
            }
            data = mm.ReadDevice(16, 2);
            if (data != null)
            {
                if (Data.WatchdogState == FieldStatus.Unblocked)
                {
                    Data.Watchdog = BitConverter.ToUInt16(data, 0);
                }
            }
            data = mm.ReadDevice(36, 1);
            if (data != null)
            {
                // OutputsConfig is the byte whose bits mirror the PWM Active checkboxes.
                if (Data.OutputsConfigState == FieldStatus.Unblocked)
                {
                    Data.OutputsConfig = data[0];
                }
            }
            // Sixteen bytes hold eight 16-bit periods, with value i at byte offset i * 2.
            // Write8TOModule uses the same layout with address 264 + i * 2.
            data = mm.ReadDevice(264, 16);
            if (data != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.PwmPeriodState[i] == FieldStatus.Unblocked)
                    {
                        Data.PwmPeriod[i] = BitConverter.ToUInt16(data, i * 2);
                    }
                }
            }
            data = mm.ReadDevice(280, 16);
            if (data != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.PwmDutyState[i] == FieldStatus.Unblocked)
                    {
                        Data.PwmDuty[i] = BitConverter.ToUInt16(data, i * 2);
                    }
                }
            }
            // Default duties come from the 16 bytes starting at 38, below the period and duty
            // blocks.
            data = mm.ReadDevice(38, 16);
            if (data != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.PwmDefaultDutyState[i] == FieldStatus.Unblocked)
                    {
                        Data.PwmDefaultDuty[i] = BitConverter.ToUInt16(data, i * 2);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every field marked Changed Unblocked so later reads can refresh it, then sends it.
        /// </summary>
        public static void Write8TOModule(ModbusModule mm)
        {
            // Each field is set to Unblocked before it is written, so an edit that marks it
            // Changed during the write survives. The loop repeats while the watchdog, outputs or
            // default outputs are Changed again. The PWM and output-configuration states are not
            // in the loop condition, so a change to those during this pass waits for the next
            // call.
            do
            {
                byte[] data = new byte[1];
                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    data[0] = Data.DefaultOutputs;
                    // The addresses here match those read in Read8TOModule, so a write and the
                    // next read address the same value.
                    mm.WriteDevice(24, data);
                }
                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    data[0] = Data.Outputs;
                    mm.WriteDevice(102, data);
                }


                // A fresh two-byte buffer for the 16-bit watchdog. BitConverter.GetBytes gives the
                // bytes in the machine's byte order, matching how Read8TOModule decodes them.
                data = new byte[2];
                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(data, 0);
                    mm.WriteDevice(16, data);
                }


                data = new byte[1];
                if (Data.OutputsConfigState == FieldStatus.Changed)
                {
                    Data.OutputsConfigState = FieldStatus.Unblocked;
                    data[0] = Data.OutputsConfig;
                    mm.WriteDevice(36, data);
                }


                // One two-byte buffer serves all the PWM writes; each value overwrites both bytes
                // before it is sent.
                data = new byte[2];
                for (uint i = 0; i < 8; i++)
                {
                    if (Data.PwmPeriodState[i] == FieldStatus.Changed)
                    {
                        Data.PwmPeriodState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.PwmPeriod[i]).CopyTo(data, 0);
                        // For example, the period of channel 3 goes to 264 + 3 * 2 = 270.
                        mm.WriteDevice(264 + i * 2, data);
                    }
                }
                for (uint i = 0; i < 8; i++)
                {
                    if (Data.PwmDutyState[i] == FieldStatus.Changed)
                    {
                        Data.PwmDutyState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.PwmDuty[i]).CopyTo(data, 0);
                        mm.WriteDevice(280 + i * 2, data);
                    }
                }
                for (uint i = 0; i < 8; i++)
                {
                    if (Data.PwmDefaultDutyState[i] == FieldStatus.Changed)
                    {
                        Data.PwmDefaultDutyState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.PwmDefaultDuty[i]).CopyTo(data, 0);
                        mm.WriteDevice(38 + i * 2, data);
                    }
                }
            } while (Data.WatchdogState == FieldStatus.Changed ||
                     Data.OutputsState == FieldStatus.Changed ||
                     Data.DefaultOutputsState == FieldStatus.Changed);
        }

        /// <summary>
        /// Saves the values as shown in the controls, not those in Data, inside one MOD8TO element.
        /// It writes the 24 PWM values as raw text, then the three checkbox groups as decimal
        /// bitmasks, then the watchdog text. ReadConfiguration expects exactly this element order.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD8TO");
            for (int i = 0; i < 8; i++)
            {
                // Controls.Find returns an empty array when no control has the name, so indexing
                // [0] throws if CreateComponentsOutputs has not built the controls.
                writer.WriteElementString($"PWMPeriod{i}", ((controlPlace.Controls.Find($"MOD8TOcbPWMPeriod{i:X}", true)[0]) as TextBox).Text);
            }
            for (int i = 0; i < 8; i++)
            {
                writer.WriteElementString($"PWMDuty{i}", ((controlPlace.Controls.Find($"MOD8TOcbPWMDuty{i:X}", true)[0]) as TextBox).Text);
            }
            for (int i = 0; i < 8; i++)
            {
                writer.WriteElementString($"PWMDefaultDuty{i}", ((controlPlace.Controls.Find($"MOD8TOcbPWMDefaultDuty{i:X}", true)[0]) as TextBox).Text);
            }

            // Bit i is added for each checked box of channel i; for example, boxes 0 and 2 checked
            // give 1 + 4 = 5. With only eight bits, the values never exceed 255.
            UInt16 outConfig = 0, outEnable = 0, outDef = 0;
            for (int i = 0; i < 8; i++)
            {
                if (((controlPlace.Controls.Find($"MOD8TOcbPWM{i:X}", true)[0]) as CheckBox).Checked)
                {
                    outConfig += Convert.ToUInt16(1 << i);
                }
            }
            for (int i = 0; i < 8; i++)
            {
                CheckBox cbOut = ((controlPlace.Controls.Find($"MOD8TOcbDO{i:X}", true)[0]) as CheckBox);
                CheckBox cbDefOut = ((controlPlace.Controls.Find($"MOD8TOcbDOdef{i:X}", true)[0]) as CheckBox);
                if (cbOut.Checked)
                {
                    outEnable += Convert.ToUInt16(1 << i);
                }
                if (cbDefOut.Checked)
                {
                    outDef += Convert.ToUInt16(1 << i);
                }
            }
            writer.WriteElementString($"OutputsConfig", outConfig.ToString());
            writer.WriteElementString($"Outputs", outEnable.ToString());
            writer.WriteElementString($"DefaultOutputs", outDef.ToString());

            // The watchdog box is used only as a Control, because only its Text is needed.
            writer.WriteElementString($"Watchdog", (controlPlace.Controls.Find($"watchdogTxt", true)[0]).Text);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Restores the controls from the element sequence WriteConfiguration produces.
        /// ReadToFollowing only moves forward, so the elements must appear in this order. Names are
        /// matched exactly, so the search for Outputs passes over OutputsConfig.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {
            byte outE = 0, outD = 0, outC = 0;
            string wd = null;
            // Text boxes are filled inside the try. A failure partway through leaves the PWM boxes
            // read so far updated, while the watchdog box and all checkboxes keep their old
            // values.
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing($"PWMPeriod{i}");
                    ((controlPlace.Controls.Find($"MOD8TOcbPWMPeriod{i:X}", true)[0]) as TextBox).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing($"PWMDuty{i}");
                    ((controlPlace.Controls.Find($"MOD8TOcbPWMDuty{i:X}", true)[0]) as TextBox).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing($"PWMDefaultDuty{i}");
                    ((controlPlace.Controls.Find($"MOD8TOcbPWMDefaultDuty{i:X}", true)[0]) as TextBox).Text = reader.ReadElementContentAsString();
                }
                reader.ReadToFollowing($"OutputsConfig");
                // Convert.ToByte throws for values above 255. That error, like any other failure
                // in this block, is written to the console and rethrown.
                outC = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing($"Outputs");
                outE = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing($"DefaultOutputs");
                outD = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing($"Watchdog");
                wd = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }
            (controlPlace.Controls.Find($"watchdogTxt", true)[0]).Text = wd;
            // Setting Checked raises Cb_CheckedChanged only when the value actually changes; that
            // handler updates Data and marks the byte Changed unless Paused is true. The text
            // boxes get no such update, because setting Text raises neither Enter nor Leave.
            for (int i = 0; i < 8; i++)
            {
                CheckBox cbOut = ((controlPlace.Controls.Find($"MOD8TOcbDO{i:X}", true)[0]) as CheckBox);
                CheckBox cbDef = ((controlPlace.Controls.Find($"MOD8TOcbDOdef{i:X}", true)[0]) as CheckBox);
                CheckBox cbPWM = ((controlPlace.Controls.Find($"MOD8TOcbPWM{i:X}", true)[0]) as CheckBox);
                // Bit i of each mask selects checkbox i; for example, outE = 5 checks outputs 0
                // and 2.
                cbOut.Checked = ((outE >> i) & 1) == 1;
                cbDef.Checked = ((outD >> i) & 1) == 1;
                cbPWM.Checked = ((outC >> i) & 1) == 1;
            }
        }

        /// <summary>
        /// Copies every control's current value into Data and marks all fields Changed, so the next
        /// Write8TOModule sends the whole configuration, not just what was edited. Text that does
        /// not parse as 0..65535 becomes 0.
        /// </summary>
        public static void WriteModuleControls()
        {
            for (int i = 0; i < 8; i++)
            {
                if (((controlPlace.Controls.Find($"MOD8TOcbPWM{i:X}", true)[0]) as CheckBox).Checked)
                {
                    Data.OutputsConfig |= (byte)(1 << i);
                }
                else
                {
                    Data.OutputsConfig &= (byte)~(1 << i);
                }
            }
            for (int i = 0; i < 8; i++)
            {
                // Unlike Tb_Leave, this takes the index from the loop counter rather than from the
                // control name.
                if (UInt16.TryParse(((controlPlace.Controls.Find($"MOD8TOcbPWMPeriod{i:X}", true)[0]) as TextBox).Text, out ushort result))
                {
                    Data.PwmPeriod[i] = result;
                }
                else
                {
                    Data.PwmPeriod[i] = 0;
                }
                if (UInt16.TryParse(((controlPlace.Controls.Find($"MOD8TOcbPWMDuty{i:X}", true)[0]) as TextBox).Text, out result))
                {
                    Data.PwmDuty[i] = result;
                }
                else
                {
                    Data.PwmDuty[i] = 0;
                }
                if (UInt16.TryParse(((controlPlace.Controls.Find($"MOD8TOcbPWMDefaultDuty{i:X}", true)[0]) as TextBox).Text, out result))
                {
                    Data.PwmDefaultDuty[i] = result;
                }
                else
                {
                    Data.PwmDefaultDuty[i] = 0;
                }
            }
            if (UInt16.TryParse((controlPlace.Controls.Find($"watchdogTxt", true)[0]).Text, out UInt16 res))
            {
                Data.Watchdog = res;
            }
            else
            {
                Data.Watchdog = 0;
            }
            for (int i = 0; i < 8; i++)
            {
                CheckBox cbOut = ((controlPlace.Controls.Find($"MOD8TOcbDO{i:X}", true)[0]) as CheckBox);
                if (((controlPlace.Controls.Find($"MOD8TOcbDOdef{i:X}", true)[0]) as CheckBox).Checked)
                {
                    Data.DefaultOutputs |= (byte)(1 << i);

                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << i);
                }
                if (cbOut.Checked)
                {
                    Data.Outputs |= (byte)(1 << i);

                }
                else
                {
                    Data.Outputs &= (byte)~(1 << i);
                }
            }
            // The fields are marked only after every value has been copied in, so each Changed
            // field already holds its new value.
            for (int i = 0; i < 8; i++)
            {
                Data.PwmPeriodState[i] = FieldStatus.Changed;
                Data.PwmDutyState[i] = FieldStatus.Changed;
                Data.PwmDefaultDutyState[i] = FieldStatus.Changed;
            }
            Data.OutputsConfigState = FieldStatus.Changed;
            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;
        }
    }
    /// <summary>
    /// Value holder: three bytes in which bit i belongs to output or channel i, three arrays of
    /// eight 16-bit PWM values indexed by channel, and a 16-bit watchdog. Each byte and each array
    /// element has its own FieldStatus. It derives from EventArgs, so it can be passed as event
    /// data.
    /// </summary>
    public class MOD8TOData : EventArgs
    {
        public byte Outputs;
        public FieldStatus OutputsState;
        public byte DefaultOutputs;
        public FieldStatus DefaultOutputsState;
        public byte OutputsConfig;
        public FieldStatus OutputsConfigState;
        public ushort[] PwmPeriod;
        public FieldStatus[] PwmPeriodState;
        public ushort[] PwmDuty;
        public FieldStatus[] PwmDutyState;
        public ushort[] PwmDefaultDuty;
        public FieldStatus[] PwmDefaultDutyState;
        public ushort Watchdog;
        public FieldStatus WatchdogState;

        /// <summary>
        /// Watchdog and WatchdogState are not assigned here and keep their default values. Every
        /// element of the state arrays starts at the enum's zero value.
        /// </summary>
        public MOD8TOData()
        {
            Outputs = 0;
            OutputsState = FieldStatus.Unblocked;
            DefaultOutputs = 0;
            DefaultOutputsState = FieldStatus.Unblocked;
            OutputsConfig = 0;
            OutputsConfigState = FieldStatus.Unblocked;
            PwmPeriod = new ushort[8];
            PwmPeriodState = new FieldStatus[8];
            PwmDuty = new ushort[8];
            PwmDutyState = new FieldStatus[8];
            PwmDefaultDuty = new ushort[8];
            PwmDefaultDutyState = new FieldStatus[8];
        }
    }
}
