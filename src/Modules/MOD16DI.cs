/*
 * Builds a Windows Forms panel for a 16-input module with counters, and keeps a shared MOD16DIData
 * buffer in step with both the panel and the device through ModbusModule reads and writes. Every
 * field has a FieldStatus. UI handlers set it to Blocked while the user edits and to Changed when
 * a new value must go out. Read16DIModule only overwrites fields that are still Unblocked, and
 * Write16DIModule sends Changed fields and returns them to Unblocked. Controls are named with a
 * prefix plus one hex digit for the channel, and the handlers parse that digit back to index the
 * arrays. While ModbusModule.Paused is set, edits stay in the controls and tempCounterCfg until
 * WriteModuleControls copies them into Data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// All members are static, so Data is one buffer for the whole process, and a second call to
    /// CreateComponents replaces controlPlace while Data stays shared.
    /// </summary>
    public class MOD16DI
    {
        /// <summary>
        /// Data structure for module data buffer
        /// </summary>
        public static MOD16DIData Data = new MOD16DIData();
        /// <summary>
        /// Parent passed to CreateComponents. WriteConfiguration, ReadConfiguration and
        /// WriteModuleControls search its descendants by control name, so they need
        /// CreateComponents to have run first.
        /// </summary>
        private static Control controlPlace;
        /// <summary>
        /// Configuration words edited while paused or loaded from XML, indexed by counter 0-15.
        /// They reach Data.CounterCfg only through WriteModuleControls.
        /// </summary>
        private static ushort[] tempCounterCfg = new ushort[16];
        /// <summary>
        /// Text of a counter box when it got focus, which Tb_Leave compares to tell an edit from a
        /// plain visit. One field is enough because only one box has focus at a time. Null means
        /// the field was already Changed; no box text equals null, so the field stays Changed.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Creates components in given control
        /// </summary>
        /// <param name="place">Control for adding components</param>
        public static void CreateComponents(Control place)
        {
            // Clicking empty space on the parent takes focus, so a focused counter box raises
            // Leave and commits its edit through Tb_Leave.
            place.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };

            controlPlace = place;

            // Input grid: column 0 holds the captions and columns 1-16 hold one input each. Row 0
            // is the channel number, row 1 the LED and row 2 the filter checkbox.
            TableLayoutPanel panel = new TableLayoutPanel
            {
                Name = "tlpi",
                Height = 10,
                Width = 20,
                AutoSize = true,
                ColumnCount = 18
            };

            for (int i = 0; i < panel.ColumnCount; i++)
            {
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            panel.Padding = new Padding(1);
            panel.Location = new Point(10, 24);
            panel.RowStyles.Add(new RowStyle());
            panel.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };
            place.Controls.Add(panel);

            Label inputsLabel = new Label
            {
                AutoSize = true,
                Name = "label1",
                Text = "INPUTS",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(inputsLabel, 0, 0);
            // Spanning rows 0 and 1 puts the caption beside the numbers and LEDs and leaves row 2
            // for FILTER.
            panel.SetRowSpan(inputsLabel, 2);
            Label filterLabel = new Label
            {
                AutoSize = true,
                Text = "FILTER",
                Name = "INPUTFILTER",
                TextAlign = ContentAlignment.BottomCenter
            };
            panel.Controls.Add(filterLabel, 0, 2);

            for (int i = 0; i < 16; i++)
            {
                Label locLabel = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None
                };
                locLabel.Text = $"{(i + 1)}";
                panel.Controls.Add(locLabel, i + 1, 0);

                // Names end in one uppercase hex digit from {i:X}, so channel 11 (i = 10) becomes
                // MOD16DIcbDIA.
                LED.LED ledInput = new LED.LED
                {
                    Name = $"MOD16DIcbDI{i:X}",
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };
                panel.Controls.Add(ledInput, i + 1, 1);

                // Prefix MOD16DIif plus the hex digit. Cb_CheckedChanged reads the digit at
                // position 9 to choose the bit in InputsFilter, and WriteConfiguration,
                // ReadConfiguration and WriteModuleControls find the box by this exact name.
                CheckBox cb = new CheckBox
                {
                    Name = $"MOD16DIif{i:X}",
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.Anchor = AnchorStyles.Right;
                cb.AutoSize = true;
                panel.Controls.Add(cb, i + 1, 2);
            }

            // Counter grid: row 0 holds the five column headings and rows 1-16 hold one counter
            // each. The columns are name, counter value, captured value, capture flag, status flag
            // and configure button, and 17 rows are styled to cover the header plus 16 counters.
            panel = new TableLayoutPanel
            {
                Name = "tlp",
                AutoSize = true,
                ColumnCount = 6
            };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // Placed at y = 92, below the input grid that starts at y = 24.
            panel.Location = new Point(10, 92);
            for (int i = 0; i < 17; i++)
            {
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            panel.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };
            place.Controls.Add(panel);

            Label label = new Label
            {
                AutoSize = true,
                Name = "label7",
                Text = string.Format("COUNTER_VALUE"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(label, 1, 0);
            label = new Label
            {
                AutoSize = true,
                Name = "label8",
                Text = string.Format("CAPTURED_VALUE"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(label, 2, 0);
            label = new Label
            {
                AutoSize = true,
                Name = "label11",
                Text = string.Format("CAPTURE"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(label, 3, 0);
            label = new Label
            {
                AutoSize = true,
                Name = "label23",
                Text = string.Format("STATUS"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(label, 4, 0);
            label = new Label
            {
                AutoSize = true,
                Name = "label9",
                Text = string.Format("COUNTER_CONF"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            panel.Controls.Add(label, 5, 0);

            for (int i = 0; i < 16; i++)
            {
                label = new Label
                {
                    AutoSize = true,
                    Name = $"MOD16DIcl{i:X}",
                    Text = $"Licznik {(i + 1)}",
                    TextAlign = ContentAlignment.MiddleRight,
                    Anchor = AnchorStyles.Right
                };
                panel.Controls.Add(label, 0, (i + 1));
                // Both text boxes share Tb_Enter and Tb_Leave. MOD16DIcnt has ten characters and
                // MOD16DIccnt eleven, so the handlers read the hex digit at position 10 or 11, and
                // neither prefix is the start of the other.
                TextBox txt = new TextBox
                {
                    Size = new Size(100, 20),
                    Name = $"MOD16DIcnt{i:X}",
                    BorderStyle = BorderStyle.FixedSingle,
                };
                txt.Enter += Tb_Enter;
                txt.Leave += Tb_Leave;
                txt.Anchor = AnchorStyles.None;
                panel.Controls.Add(txt, 1, (i + 1));
                txt = new TextBox
                {
                    Size = new Size(100, 20),
                    Name = $"MOD16DIccnt{i:X}",
                    BorderStyle = BorderStyle.FixedSingle,
                };
                txt.Enter += Tb_Enter;
                txt.Leave += Tb_Leave;
                txt.Anchor = AnchorStyles.None;
                panel.Controls.Add(txt, 2, (i + 1));
                // The capture and status flags map to bits of Data.Capture and Data.Status. Both
                // prefixes are nine characters long, like MOD16DIif, so Cb_CheckedChanged reads
                // the digit at position 9 for all three.
                CheckBox capture = new CheckBox
                {
                    AutoSize = true,
                    Text = string.Empty,
                    Name = $"MOD16DIcc{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                capture.CheckedChanged += Cb_CheckedChanged;
                capture.Anchor = AnchorStyles.None;
                panel.Controls.Add(capture, 3, (i + 1));
                CheckBox status = new CheckBox
                {
                    AutoSize = true,
                    Text = string.Empty,
                    Name = $"MOD16DIcs{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                status.CheckedChanged += Cb_CheckedChanged;
                status.Anchor = AnchorStyles.None;
                panel.Controls.Add(status, 4, (i + 1));
                // The button name ends in the counter's hex digit, which B_Click reads from the
                // last character.
                Button configure = new Button
                {
                    Text = "Konfiguruj",
                    Name = $"MOD16DIck{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                configure.Click += B_Click;
                configure.Anchor = AnchorStyles.None;
                panel.Controls.Add(configure, 5, (i + 1));
            }
        }

        /// <summary>
        /// Commits a counter box edit into Data. Unchanged text returns the field to Unblocked so
        /// polling resumes. Changed text is parsed as uint, with anything unparseable, negative or
        /// above 4294967295 stored as 0, and the field is marked Changed for Write16DIModule. While
        /// paused it returns at once and leaves the text for WriteModuleControls.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("MOD16DIcnt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    uint temp;
                    if (uint.TryParse((sender as TextBox).Text, out temp) == true)
                    {
                        // Example: box MOD16DIcntC with text 1500 stores 1500 in Data.Counter[12].
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] = temp;
                    }
                    else
                    {
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] = 0;
                    }

                    // Marked Changed even when a failed parse produced 0, so that 0 is written to
                    // the device.
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] = FieldStatus.Changed;
                }
                else
                {
                    // The text matches what it was on Enter, so the Blocked hold from Tb_Enter is
                    // released without any write.
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] = FieldStatus.Unblocked;
                }
            }

            if ((sender as TextBox).Name.StartsWith("MOD16DIccnt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    uint temp;
                    if (uint.TryParse((sender as TextBox).Text, out temp) == true)
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] = temp;
                    }
                    else
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] = 0;
                    }

                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] = FieldStatus.Changed;
                }
                else
                {
                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Starts an edit by remembering the text for Tb_Leave and marking the field Blocked, so
        /// Read16DIModule leaves this counter in Data alone while the user types. If the field was
        /// already Changed and not yet written, oldValue becomes null, so leaving without typing
        /// keeps it Changed instead of dropping the pending write.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("MOD16DIcnt"))
            {
                oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1), 16)] = FieldStatus.Blocked;
            }

            if ((sender as TextBox).Name.StartsWith("MOD16DIccnt"))
            {
                oldValue = Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1), 16)] = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Opens CounterConfiguration for the counter named by the button's last hex digit, which
        /// base-16 conversion turns into 0-15. When paused, the dialog edits tempCounterCfg only.
        /// Otherwise it edits Data.CounterCfg, holds the field Blocked while open, and leaves it
        /// Changed on OK or Unblocked on any other result.
        /// </summary>
        private static void B_Click(object sender, EventArgs e)
        {
            var b = sender as Button;
            ushort ind = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);
            bool externalClock = false;
            // Only counters 1 and 3 (indices 0 and 2) open the dialog with the external clock
            // option.
            if(ind == 0 || ind == 2)
            {
                externalClock = true;
            }

            // The paused branch starts from the stored temporary word, so repeated edits while
            // paused build on each other without touching Data.
            if (ModbusModule.Paused == true)
            {
                using CounterConfiguration cfg = new CounterConfiguration(tempCounterCfg[ind], externalClock);
                if (cfg.ShowDialog() == DialogResult.OK)
                {
                    tempCounterCfg[ind] = cfg.CounterCfg;
                }
            }
            else
            {
                using CounterConfiguration cfg = new CounterConfiguration(Data.CounterCfg[ind], externalClock);
                // Set to Blocked before the modal dialog opens, so Read16DIModule, if it runs
                // meanwhile, does not replace the word the dialog started from.
                Data.CounterCfgState[ind] = FieldStatus.Blocked;
                if (cfg.ShowDialog() == DialogResult.OK)
                {
                    Data.CounterCfg[ind] = cfg.CounterCfg;
                    Data.CounterCfgState[ind] = FieldStatus.Changed;
                }
                else
                {
                    Data.CounterCfgState[ind] = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Turns a checkbox change into one bit of a 16-bit word in Data. The hex digit at position
        /// 9 picks the bit, which is set when checked and cleared when not. The word is held
        /// Blocked during the update and then marked Changed, so Write16DIModule sends the whole
        /// word. While paused it returns at once, so checks change only the controls.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
            {
                return;
            }
            if ((sender as CheckBox).Name.StartsWith("MOD16DIcc"))
            {
                Data.CaptureState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked == true)
                {
                    // Example: MOD16DIccA checked gives 1 << 10, so Capture |= 0x0400. Unchecking
                    // clears the same bit with the inverted mask, cast to ushort as 0xFBFF.
                    Data.Capture |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }
                else
                {
                    Data.Capture &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }

                Data.CaptureState = FieldStatus.Changed;
            }

            if ((sender as CheckBox).Name.StartsWith("MOD16DIif"))
            {
                Data.InputsFilterState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked == true)
                {
                    Data.InputsFilter |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }

                Data.InputsFilterState = FieldStatus.Changed;
            }

            if ((sender as CheckBox).Name.StartsWith("MOD16DIcs"))
            {
                Data.StatusState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked == true)
                {
                    Data.Status |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }
                else
                {
                    Data.Status &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
                }

                Data.StatusState = FieldStatus.Changed;
            }
        }

        /// <summary>
        /// Reads data buffer for MOD 16 DI module
        /// </summary>
        public static void Read16DIModule(ModbusModule mm)
        {
            // Each block is read on its own and skipped when ReadDevice returns null, so one
            // failed block leaves the other values as they were. Values are decoded with
            // BitConverter in the machine's byte order. A field is overwritten only while its
            // state is Unblocked, so Blocked and Changed values wait for the user or for
            // Write16DIModule.
            byte[] buffer = mm.ReadDevice(100, 2);
            if (buffer != null)
            {
                if (Data.InputsState == FieldStatus.Unblocked)
                {
                    Data.Inputs = BitConverter.ToUInt16(buffer, 0);
                }
            }
            buffer = mm.ReadDevice(34, 2);
            if (buffer != null)
            {
                if (Data.InputsFilterState == FieldStatus.Unblocked)
                {
                    Data.InputsFilter = BitConverter.ToUInt16(buffer, 0);
                }
            }
            // The 16 counters are decoded as two blocks of eight uint values, 32 bytes each. The
            // second block starts at 136 = 104 + 32, so counter index 8 is at 136, matching
            // Write16DIModule's 104 + 8 * 4.
            buffer = mm.ReadDevice(104, 32);
            if (buffer != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.Counter[i] = BitConverter.ToUInt32(buffer, i * 4);
                    }
                }
            }
            buffer = mm.ReadDevice(136, 32);
            if (buffer != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CounterState[i + 8] == FieldStatus.Unblocked)
                    {
                        Data.Counter[i + 8] = BitConverter.ToUInt32(buffer, i * 4);
                    }
                }
            }

            // Captured values use the same layout starting at 168: indices 0-7 from 168 and
            // indices 8-15 from 200.
            buffer = mm.ReadDevice(168, 32);
            if (buffer != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.CCounter[i] = BitConverter.ToUInt32(buffer, i * 4);
                    }
                }
            }
            buffer = mm.ReadDevice(200, 32);
            if (buffer != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CCounterState[i + 8] == FieldStatus.Unblocked)
                    {
                        Data.CCounter[i + 8] = BitConverter.ToUInt32(buffer, i * 4);
                    }
                }
            }
            // Sixteen ushort configuration words, two bytes each from 232, so index i is at 232 +
            // 2i, up to 262.
            buffer = mm.ReadDevice(232, 32);
            if (buffer != null)
            {
                for (int i = 0; i < 16; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
                    {
                        Data.CounterCfg[i] = BitConverter.ToUInt16(buffer, i * 2);
                    }
                }
            }
            // One four-byte read covers both words: bytes 0-1 are Capture at 264 and bytes 2-3 are
            // Status at 266, the two addresses Write16DIModule uses.
            buffer = mm.ReadDevice(264, 4);
            if (buffer != null)
            {
                if (Data.CaptureState == FieldStatus.Unblocked)
                {
                    Data.Capture = BitConverter.ToUInt16(buffer, 0);
                }
                if (Data.StatusState == FieldStatus.Unblocked)
                {
                    Data.Status = BitConverter.ToUInt16(buffer, 2);
                }
            }
        }

        public static void Write16DIModule(ModbusModule mm)
        {
            // Sends each field marked Changed to its address, resetting the state to Unblocked
            // just before the write so it is not sent again in the same pass. The loop repeats
            // until no state in the condition is Changed, so a field marked Changed after its
            // check is sent on a later pass. InputsState is not part of this cycle, because
            // nothing here writes Inputs.
            do
            {
                byte[] data = new byte[2];
                if (Data.InputsFilterState == FieldStatus.Changed)
                {
                    Data.InputsFilterState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.InputsFilter).CopyTo(data, 0);
                    mm.WriteDevice(34, data);
                }
                // One four-byte buffer serves every counter and captured value, and each GetBytes
                // copy overwrites all four bytes before its write. Example: counter index 3 goes
                // to 104 + 3 * 4 = 116.
                data = new byte[4];
                for (uint i = 0; i < 16; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Changed)
                    {
                        Data.CounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.Counter[i]).CopyTo(data, 0);
                        mm.WriteDevice(104 + (i * 4), data);
                    }
                }
                for (uint i = 0; i < 16; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Changed)
                    {
                        Data.CCounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CCounter[i]).CopyTo(data, 0);
                        mm.WriteDevice(168 + (i * 4), data);
                    }
                }

                // Configuration word i goes to 232 + 2i, so index 15 lands at 262, just below
                // Capture at 264.
                data = new byte[2];
                for (uint i = 0; i < 16; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Changed)
                    {
                        Data.CounterCfgState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(data, 0);
                        mm.WriteDevice(232 + (i * 2), data);
                    }
                }

                // Capture and Status share this two-byte buffer, and each is copied in whole
                // before its write to 264 or 266.
                data = new byte[2];
                if (Data.CaptureState == FieldStatus.Changed)
                {
                    Data.CaptureState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Capture).CopyTo(data, 0);
                    mm.WriteDevice(264, data);
                }
                if (Data.StatusState == FieldStatus.Changed)
                {
                    Data.StatusState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Status).CopyTo(data, 0);
                    mm.WriteDevice(266, data);
                }
            }while (Data.StatusState == FieldStatus.Changed ||
            Data.InputsFilterState == FieldStatus.Changed ||
            Data.CaptureState == FieldStatus.Changed ||
            Data.CounterCfgState[0] == FieldStatus.Changed ||
            Data.CounterCfgState[1] == FieldStatus.Changed ||
            Data.CounterCfgState[2] == FieldStatus.Changed ||
            Data.CounterCfgState[3] == FieldStatus.Changed ||
            Data.CounterCfgState[4] == FieldStatus.Changed ||
            Data.CounterCfgState[5] == FieldStatus.Changed ||
            Data.CounterCfgState[6] == FieldStatus.Changed ||
            Data.CounterCfgState[7] == FieldStatus.Changed ||
            Data.CounterCfgState[8] == FieldStatus.Changed ||
            Data.CounterCfgState[9] == FieldStatus.Changed ||
            Data.CounterCfgState[10] == FieldStatus.Changed ||
            Data.CounterCfgState[11] == FieldStatus.Changed ||
            Data.CounterCfgState[12] == FieldStatus.Changed ||
            Data.CounterCfgState[13] == FieldStatus.Changed ||
            Data.CounterCfgState[14] == FieldStatus.Changed ||
            Data.CounterCfgState[15] == FieldStatus.Changed ||
            Data.CCounterState[0] == FieldStatus.Changed ||
            Data.CCounterState[1] == FieldStatus.Changed ||
            Data.CCounterState[2] == FieldStatus.Changed ||
            Data.CCounterState[3] == FieldStatus.Changed ||
            Data.CCounterState[4] == FieldStatus.Changed ||
            Data.CCounterState[5] == FieldStatus.Changed ||
            Data.CCounterState[6] == FieldStatus.Changed ||
            Data.CCounterState[7] == FieldStatus.Changed ||
            Data.CCounterState[8] == FieldStatus.Changed ||
            Data.CCounterState[9] == FieldStatus.Changed ||
            Data.CCounterState[10] == FieldStatus.Changed ||
            Data.CCounterState[11] == FieldStatus.Changed ||
            Data.CCounterState[12] == FieldStatus.Changed ||
            Data.CCounterState[13] == FieldStatus.Changed ||
            Data.CCounterState[14] == FieldStatus.Changed ||
            Data.CCounterState[15] == FieldStatus.Changed ||
            Data.CounterState[0] == FieldStatus.Changed ||
            Data.CounterState[1] == FieldStatus.Changed ||
            Data.CounterState[2] == FieldStatus.Changed ||
            Data.CounterState[3] == FieldStatus.Changed ||
            Data.CounterState[4] == FieldStatus.Changed ||
            Data.CounterState[5] == FieldStatus.Changed ||
            Data.CounterState[6] == FieldStatus.Changed ||
            Data.CounterState[7] == FieldStatus.Changed ||
            Data.CounterState[8] == FieldStatus.Changed ||
            Data.CounterState[9] == FieldStatus.Changed ||
            Data.CounterState[10] == FieldStatus.Changed ||
            Data.CounterState[11] == FieldStatus.Changed ||
            Data.CounterState[12] == FieldStatus.Changed ||
            Data.CounterState[13] == FieldStatus.Changed ||
            Data.CounterState[14] == FieldStatus.Changed ||
            Data.CounterState[15] == FieldStatus.Changed);
        }

        /// <summary>
        /// Saves the panel's settings under a MOD16DI element. InputFilter is a decimal bit mask
        /// built from the filter checkboxes. CounterState0 to CounterState15 hold the counter box
        /// texts as typed. CounterConfiguration0 to 15 come from tempCounterCfg when paused or from
        /// Data.CounterCfg otherwise. Example: filters on inputs 1 and 3 give 1 + 4 = 5. Each
        /// Find(...)[0] assumes CreateComponents built the controls under controlPlace.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD16DI");
            ushort inputFilter = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((controlPlace.Controls.Find($"MOD16DIif{i:X}", true)[0] as CheckBox).Checked == true)
                {
                    // Each bit is added at most once, so the sum equals OR-ing the bits; bit 15
                    // adds 32768, the largest term.
                    inputFilter += Convert.ToUInt16(1 << i);
                }
            }
            writer.WriteElementString("InputFilter", inputFilter.ToString());
            for (int i = 0; i < 16; i++)
            {
                writer.WriteElementString($"CounterState{i}", (controlPlace.Controls.Find($"MOD16DIcnt{i:X}", true)[0] as TextBox).Text);
            }
            // Writes the words that the configure buttons currently edit in each mode, since
            // B_Click uses tempCounterCfg while paused and Data.CounterCfg otherwise.
            if (ModbusModule.Paused == true)
            {
                for (int i = 0; i < 16; i++)
                {
                    writer.WriteElementString($"CounterConfiguration{i}", tempCounterCfg[i].ToString());
                }
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
                }
            }
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads settings written by WriteConfiguration, expecting InputFilter, then
        /// CounterState0-15, then CounterConfiguration0-15 in that order, because each
        /// ReadToFollowing only moves forward. Counter texts go straight into the boxes and
        /// configuration words into tempCounterCfg. Data is not touched until WriteModuleControls.
        /// Any exception prints NOT FOUND and is rethrown, leaving already filled boxes as they are
        /// and the filter checkboxes unchanged.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {
            ushort inputFilter;
            try
            {
                reader.ReadToFollowing("InputFilter");
                // Convert.ToUInt16 throws OverflowException for values outside 0-65535, which the
                // catch block reports and rethrows.
                inputFilter = Convert.ToUInt16(reader.ReadElementContentAsInt());
                for (int i = 0; i < 16; i++)
                {
                    reader.ReadToFollowing($"CounterState{i}");
                    (controlPlace.Controls.Find($"MOD16DIcnt{i:X}", true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 16; i++)
                {
                    reader.ReadToFollowing($"CounterConfiguration{i}");
                    tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                }
                
            }
            catch(Exception)
            {
                Console.WriteLine("NOT FOUND");
                throw;
            }
            // Bits are applied only after the whole read has succeeded; for example, 5 checks the
            // boxes for inputs 1 and 3. When not paused, each change of Checked also runs
            // Cb_CheckedChanged and marks InputsFilter Changed.
            for (int i = 0; i < 16; i++)
            {
                (controlPlace.Controls.Find($"MOD16DIif{i:X}", true)[0] as CheckBox).Checked = (inputFilter >> i & 1) == 1;
            }
        }

        /// <summary>
        /// Pushes the panel's values into Data after a pause: counter texts (unparseable ones as
        /// 0), tempCounterCfg words and the filter bits. It then marks InputsFilter and all 16
        /// counters and configuration words Changed, so the next Write16DIModule sends them all.
        /// Captured values, Capture and Status are left as they are.
        /// </summary>
        public static void WriteModuleControls()
        {
            for (int i = 0; i < 16; i++)
            {
                uint temp;
                if (uint.TryParse((controlPlace.Controls.Find($"MOD16DIcnt{i:X}", true)[0] as TextBox).Text, out temp) == true)
                {
                    Data.Counter[i] = temp;
                }
                else
                {
                    Data.Counter[i] = 0;
                }

                // Replaces every configuration word in Data with the paused copy, including words
                // never edited while paused.
                Data.CounterCfg[i] = tempCounterCfg[i];

                if ((controlPlace.Controls.Find($"MOD16DIif{i:X}", true)[0] as CheckBox).Checked == true)
                {
                    Data.InputsFilter |= (ushort)(1 << i);
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(1 << i);
                }
            }

            // States are set only after the loop, once every value has been copied, so no field is
            // marked Changed before its new value is in Data.
            Data.InputsFilterState = FieldStatus.Changed;
            for (int i = 0; i < 16; i++)
            {
                Data.CounterCfgState[i] = FieldStatus.Changed;
                Data.CounterState[i] = FieldStatus.Changed;
            }
        }
    }

    /// <summary>
    /// Data class for data exchange with given module
    /// </summary>
    public class MOD16DIData : EventArgs
    {
        /// <summary>
        /// 16 inputs. Each bit responds to a one input
        /// </summary>
        public ushort Inputs;
        /// <summary>
        /// Policy for updating <see cref="Inputs"/>
        /// </summary>
        public FieldStatus InputsState;
        /// <summary>
        /// 16 input filters. Each bit responds to a one input
        /// </summary>
        public ushort InputsFilter;
        /// <summary>
        /// Policy for updating <see cref="InputsFilter"/>
        /// </summary>
        public FieldStatus InputsFilterState;
        /// <summary>
        /// List of Counters for each input 1-8-9-16
        /// </summary>
        public uint[] Counter;
        /// <summary>
        /// Policy for updating <see cref="Counter"/>
        /// </summary>
        public FieldStatus[] CounterState;
        /// <summary>
        /// List of captured counter values for each input 1-8-9-16
        /// </summary>
        public uint[] CCounter;
        /// <summary>
        /// Policy for updating <see cref="CCounter"/>
        /// </summary>
        public FieldStatus[] CCounterState;
        /// <summary>
        /// Configuration words for counters
        /// </summary>
        public ushort[] CounterCfg;
        /// <summary>
        /// Policy for updating <see cref="CounterCfg"/>
        /// </summary>
        public FieldStatus[] CounterCfgState;
        /// <summary>
        /// Capture flag for each of the 16 inputs
        /// </summary>
        public ushort Capture;
        /// <summary>
        /// Policy for updating <see cref="Capture"/>
        /// </summary>
        public FieldStatus CaptureState;
        /// <summary>
        /// Status flag for counters
        /// </summary>
        public ushort Status;
        /// <summary>
        /// Policy for updating <see cref="Status"/>
        /// </summary>
        public FieldStatus StatusState;

        /// <summary>
        /// Starts every value at zero, with 16 entries per array. The four scalar states are set to
        /// Unblocked, while the state arrays keep FieldStatus's default value, which Read16DIModule
        /// compares against Unblocked before overwriting an entry.
        /// </summary>
        public MOD16DIData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;
            InputsFilter = 0;
            InputsFilterState = FieldStatus.Unblocked;
            Counter = new uint[16];
            CounterState = new FieldStatus[16];
            CCounter = new uint[16];
            CCounterState = new FieldStatus[16];
            CounterCfg = new ushort[16];
            CounterCfgState = new FieldStatus[16];
            Capture = 0;
            CaptureState = FieldStatus.Unblocked;
            Status = 0;
            StatusState = FieldStatus.Unblocked;
        }
    }
}
