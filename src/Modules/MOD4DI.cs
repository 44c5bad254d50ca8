/*
 * Builds and drives the configuration panel for a four-channel digital-input module, and moves its
 * values between the panel, a shared static data record and the device. CreateComponents lays out
 * the controls, and each control's name ends in a hex channel digit that the event handlers cut
 * out to find the slot in Data. Every value in Data has a FieldStatus: an edit marks it Blocked, a
 * commit marks it Changed, and Read4DIModule only overwrites Unblocked values while Write4DIModule
 * sends Changed ones and resets them to Unblocked. While ModbusModule.Paused is set, the handlers
 * leave Data alone and counter settings go to a temporary array, which the XML save/load and
 * WriteModuleControls use.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using EVMEMEX.LED;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD4DI
    {
        /// <summary>
        /// Shared record of the values shown on the panel and exchanged with the device, together
        /// with each value's edit state.
        /// </summary>
        public static MOD4DIData Data = new MOD4DIData();

        /// <summary>
        /// Counter configuration words kept while ModbusModule.Paused is set; ReadConfiguration
        /// fills them and WriteModuleControls copies them into Data.CounterCfg.
        /// </summary>
        private static ushort[] tempCounterCfg = new ushort[4];

        /// <summary>
        /// The container given to CreateComponents; the save, load and copy methods search it for
        /// controls by name, so CreateComponents must run before they are called.
        /// </summary>
        private static Control controlPlace;
        /// <summary>
        /// Text a counter box had when it got focus, compared on Leave; one shared field is enough
        /// because only one box has focus at a time.
        /// </summary>
        private static string oldValue;
        /// <summary>
        /// Any click on the container, or on either table, moves focus to the clicked control, so a
        /// focused text box fires Leave and commits its edit.
        /// </summary>
        public static void CreateComponents(Control place)
        {
            //Focus out
            place.Click += (sender, args) => ((Control)sender).Focus();

            controlPlace = place;

            // Input table: a header label spanning two rows, then one column per channel with its
            // number, an LED and a filter checkbox.
            var tlpi = new TableLayoutPanel { Name="tlpi", Height=10, Width=20, AutoSize = true, ColumnCount = 6 };
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.Padding = new Padding(1);
            tlpi.Location = new Point(10, 24);
            tlpi.RowStyles.Add(new RowStyle());
            tlpi.Click += (sender, args) => ((Control)sender).Focus();//Focus out
            place.Controls.Add(tlpi);

            var tlpiLabel = new Label { AutoSize = true, Name = "label1", Text = "INPUTS", TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlpi.Controls.Add(tlpiLabel, 0, 0);
            tlpi.SetRowSpan(tlpiLabel, 2);

            tlpiLabel = new Label { AutoSize = true, Text = "FILTER", Name = "INPUTFILTER", TextAlign = ContentAlignment.BottomCenter };
            tlpi.Controls.Add(tlpiLabel, 0, 2);

            // Channels 0 to 3 go in table columns 1 to 4, one column to the right of the label
            // column.
            for (int i = 0; i < 4; i++)
            {
                Label l = new Label { AutoSize = true, Anchor = AnchorStyles.None, Text = string.Format("{0}", i + 1) };
                tlpi.Controls.Add(l, i + 1, 0);
                // Each LED is named per channel in the same hex-suffixed style as the other
                // controls.
                LED.LED led = new LED.LED { Name = string.Format("MOD4DIcbDI{0:X}", i), ColorOn = Color.LimeGreen, Anchor = AnchorStyles.None };
                tlpi.Controls.Add(led, i + 1, 1);
                // Filter checkbox names are eight characters plus the channel digit, which
                // Cb_CheckedChanged reads at offset 8.
                CheckBox cb = new CheckBox { Name = string.Format("MOD4DIif{0:X}", i) };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.Anchor = AnchorStyles.Right;
                cb.AutoSize = true;
                tlpi.Controls.Add(cb, i + 1, 2);
            }


            // Counter table: a header row, then one row per channel with counter value, captured
            // value, capture flag, status flag and a configure button.
            var tlp = new TableLayoutPanel { Name = "tlp", AutoSize = true, ColumnCount = 6 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.Location = new Point(10, 92);
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.Click += (sender, args) => ((Control)sender).Focus();//Focus out
            place.Controls.Add(tlp);

            var tlpLabel = new Label { AutoSize = true, Name = "label7", Text = string.Format("COUNTER_VALUE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };//licznik 
            tlp.Controls.Add(tlpLabel, 1, 0);
            tlpLabel = new Label { AutoSize = true, Name = "label8", Text = string.Format("CAPTURED_VALUE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(tlpLabel, 2, 0);
            tlpLabel = new Label { AutoSize = true, Name = "label11", Text = string.Format("CAPTURE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(tlpLabel, 3, 0);
            tlpLabel = new Label { AutoSize = true, Name = "label23", Text = string.Format("STATUS"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None }; 
            tlp.Controls.Add(tlpLabel, 4, 0);
            tlpLabel = new Label { AutoSize = true, Name = "label9", Text = string.Format("COUNTER_CONF"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };// konfiguruj
            tlp.Controls.Add(tlpLabel, 5, 0);



            // Row i+1 belongs to channel i; all controls in the row end in the same hex channel
            // digit.
            for (int i = 0; i < 4; i++)
            {
                tlpLabel = new Label { AutoSize = true, Name = string.Format("MOD4DIcl{0:X}", i), Text = string.Format("Licznik {0}", i + 1), TextAlign = ContentAlignment.MiddleRight, Anchor = AnchorStyles.Right };
                tlp.Controls.Add(tlpLabel, 0, i + 1);
                // The "MOD4DIcnt" prefix is nine characters long, so the channel digit sits at
                // offset 9, as the focus handlers expect.
                TextBox tbox = new TextBox { Size = new Size(100, 20), Name = string.Format("MOD4DIcnt{0:X}", i), BorderStyle = BorderStyle.FixedSingle };
                tbox.Enter += Tb_Enter;
                tbox.Leave += Tb_Leave;
                tbox.Anchor = AnchorStyles.None;
                tlp.Controls.Add(tbox, 1, i + 1);
                // The "MOD4DIccnt" prefix is ten characters long, so the channel digit sits at
                // offset 10; it differs from "MOD4DIcnt" at the eighth character, so neither
                // prefix matches the other's boxes.
                tbox = new TextBox { Size = new Size(100, 20), Name = string.Format("MOD4DIccnt{0:X}", i), BorderStyle = BorderStyle.FixedSingle };
                tbox.Enter += Tb_Enter;
                tbox.Leave += Tb_Leave;
                tbox.Anchor = AnchorStyles.None;
                tlp.Controls.Add(tbox, 2, i + 1);
                CheckBox cb = new CheckBox { AutoSize = true, Text = string.Empty, Name = string.Format("MOD4DIcc{0:X}", i), FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = AnchorStyles.None;
                tlp.Controls.Add(cb, 3, i + 1);
                cb = new CheckBox { AutoSize = true, Text = string.Empty, Name = string.Format("MOD4DIcs{0:X}", i), FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = AnchorStyles.None;
                tlp.Controls.Add(cb, 4, i + 1);
                Button bu = new Button { Text = "Konfiguruj", Name = string.Format("MOD4DIck{0:X}", i), FlatStyle = FlatStyle.Flat };
                bu.Click += B_Click;
                bu.Anchor = AnchorStyles.None;
                tlp.Controls.Add(bu, 5, i + 1);
            }
        }

        /// <summary>
        /// Commits an edited counter box: changed text goes into Data and the field is marked
        /// Changed, while unchanged text just makes the field Unblocked so polling may refresh it
        /// again.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            if (ModbusModule.Paused) return;
            if (((TextBox)sender).Name.StartsWith("MOD4DIcnt"))
            {
                // oldValue is null when the field was already Changed on Enter, and TextBox.Text
                // is not null, so a pending edit stays Changed instead of being dropped.
                if (((TextBox)sender).Text != oldValue)
                {
                    uint value;
                    // Text that does not parse as an unsigned 32-bit number, such as an empty box,
                    // "-1" or "abc", is stored as 0 and still marked Changed.
                    if (uint.TryParse(((TextBox)sender).Text, out value))
                    {
                        // Example: "MOD4DIcnt3".Substring(9,1) is "3", which converts from hex to
                        // 3 and picks Counter[3].
                        Data.Counter[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] = value;
                    }
                    else
                    {
                        Data.Counter[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] = 0;
                    }

                    Data.CounterState[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] = FieldStatus.Changed;
                }
                else Data.CounterState[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] = FieldStatus.Unblocked;
            }

            // Same commit logic for the captured-value boxes, with the channel digit read at
            // offset 10.
            if (((TextBox)sender).Name.StartsWith("MOD4DIccnt"))
            {
                if (((TextBox)sender).Text != oldValue)
                {
                    uint value;
                    if (uint.TryParse(((TextBox)sender).Text, out value))
                    {
                        Data.CCounter[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] = value;
                    }
                    else
                    {
                        Data.CCounter[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] = 0;
                    }

                    Data.CCounterState[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] = FieldStatus.Changed;
                }
                else Data.CCounterState[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] = FieldStatus.Unblocked;
            }
        }

        /// <summary>
        /// Marks the focused counter field Blocked so Read4DIModule will not overwrite the text
        /// being typed, and records the baseline for Tb_Leave.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused) return;
            if (((TextBox)sender).Name.StartsWith("MOD4DIcnt"))
            {
                // If the field still holds an unsent change, a null baseline makes Tb_Leave always
                // see the text as changed.
                oldValue = Data.CounterState[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] == FieldStatus.Changed ? null : ((TextBox)sender).Text;
                Data.CounterState[Convert.ToByte(((TextBox)sender).Name.Substring(9, 1), 16)] = FieldStatus.Blocked;
            }

            if (((TextBox)sender).Name.StartsWith("MOD4DIccnt"))
            {
                oldValue = Data.CCounterState[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] == FieldStatus.Changed ? null : ((TextBox)sender).Text;
                Data.CCounterState[Convert.ToByte(((TextBox)sender).Name.Substring(10, 1), 16)] = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Opens the counter configuration dialog for the channel given by the last hex digit of
        /// the button name.
        /// </summary>
        private static void B_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;
            ushort index = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);
            bool externalClock = false;
            // Channels 0 and 2 open the dialog with the externalClock flag set; channels 1 and 3
            // open it with the flag cleared.
            if (index == 0 || index == 2)
                externalClock = true;
            // While paused the dialog edits only tempCounterCfg, so no device write is queued.
            if (ModbusModule.Paused)
            {
                using CounterConfiguration cc = new CounterConfiguration(tempCounterCfg[index], externalClock);
                if (cc.ShowDialog() == DialogResult.OK)
                {
                    tempCounterCfg[index] = cc.CounterCfg;
                }
            }
            else
            {
                using CounterConfiguration cc = new CounterConfiguration(Data.CounterCfg[index], externalClock);
                // Blocked keeps polling from replacing the value while the dialog is open; OK
                // makes it Changed for the next write, and Cancel makes it Unblocked again.
                Data.CounterCfgState[index] = FieldStatus.Blocked;
                if (cc.ShowDialog() == DialogResult.OK)
                {
                    Data.CounterCfg[index] = cc.CounterCfg;
                    Data.CounterCfgState[index] = FieldStatus.Changed;
                }
                else Data.CounterCfgState[index] = FieldStatus.Unblocked;
            }
        }

        /// <summary>
        /// Turns a checkbox change into one bit of a 16-bit mask, using the channel digit at offset
        /// 8 as the bit number.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if (ModbusModule.Paused) return;
            if (((CheckBox)sender).Name.StartsWith("MOD4DIcc"))
            {
                // The mask is Blocked while its bit is edited and then marked Changed, so the
                // whole mask is sent on the next write.
                Data.CaptureState = FieldStatus.Blocked;
                if (((CheckBox)sender).Checked)
                {
                    // Example: checking MOD4DIcc2 gives 1 << 2 = 0x0004, and Capture 0x0001
                    // becomes 0x0005; unchecking clears the same bit with the inverted mask.
                    Data.Capture |= (UInt16)(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                else
                {
                    Data.Capture &= (UInt16)~(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                Data.CaptureState = FieldStatus.Changed;
            }

            // Status flag checkboxes update Data.Status the same way.
            if (((CheckBox)sender).Name.StartsWith("MOD4DIcs"))
            {
                Data.StatusState = FieldStatus.Blocked;
                if (((CheckBox)sender).Checked)
                {
                    Data.Status |= (UInt16)(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                else
                {
                    Data.Status &= (UInt16)~(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                Data.StatusState = FieldStatus.Changed;
            }

            // Input filter checkboxes update Data.InputsFilter the same way.
            if (((CheckBox)sender).Name.StartsWith("MOD4DIif"))
            {
                Data.InputsFilterState = FieldStatus.Blocked;
                if (((CheckBox)sender).Checked)
                {
                    Data.InputsFilter |= (UInt16)(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                else
                {
                    Data.InputsFilter &= (UInt16)~(1 << Convert.ToUInt16(((CheckBox)sender).Name.Substring(8, 1), 16));
                }
                Data.InputsFilterState = FieldStatus.Changed;
            }
        }

        /// <summary>
        /// Polls the device registers into Data; a null read skips that block, and only fields in
        /// the Unblocked state are overwritten, so pending edits survive the poll.
        /// </summary>
        public static void Read4DIModule(ModbusModule mm)
        {
            byte[] data;
            // Two bytes from address 0x64 become the input bit mask, decoded in the machine's byte
            // order by BitConverter.
            data = mm.ReadDevice(0x64, 2);
            if (data != null && Data.InputsState == FieldStatus.Unblocked)
            {
                Data.Inputs = BitConverter.ToUInt16(data, 0);
            }
            data = mm.ReadDevice(0x22, 2);
            if (data != null && Data.InputsFilterState == FieldStatus.Unblocked)
            {
                Data.InputsFilter = BitConverter.ToUInt16(data, 0);
            }
            // Sixteen bytes hold four 32-bit counters; counter i starts at byte i*4, so counter 2
            // uses bytes 8 to 11.
            data = mm.ReadDevice(0x68, 4 * 4);
            if (data != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.Counter[i] = BitConverter.ToUInt32(data, i * 4);
                    }
                }
            }
            // Captured values use the same layout starting at address 0x78.
            data = mm.ReadDevice(0x78, 4 * 4);
            if (data != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.CCounter[i] = BitConverter.ToUInt32(data, i * 4);
                    }
                }
            }
            // Eight bytes hold four 16-bit configuration words; word i starts at byte i*2.
            data = mm.ReadDevice(0x88, 4 * 2);
            if (data != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
                    {
                        Data.CounterCfg[i] = BitConverter.ToUInt16(data, i * 2);
                    }
                }
            }
            // One four-byte read covers the capture mask at bytes 0 to 1 and the status mask at
            // bytes 2 to 3; Write4DIModule writes these back at 0x90 and 0x92.
            data = mm.ReadDevice(0x90, 4);
            if (data != null)
            {
                if (Data.CaptureState == FieldStatus.Unblocked)
                {
                    Data.Capture = BitConverter.ToUInt16(data, 0);
                }
                if (Data.StatusState == FieldStatus.Unblocked)
                {
                    Data.Status = BitConverter.ToUInt16(data, 2);
                }
            }
        }

        /// <summary>
        /// Sends every Changed field to its device address and resets it to Unblocked; the state is
        /// reset before the write, so a value marked Changed again during the pass is still pending
        /// and is picked up when the loop repeats.
        /// </summary>
        public static void Write4DIModule(ModbusModule mm)
        {
            byte[] data;
            do
            {
                data = new byte[2];
                if (Data.InputsFilterState == FieldStatus.Changed)
                {
                    Data.InputsFilterState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.InputsFilter).CopyTo(data, 0);
                    mm.WriteDevice(0x22, data);
                }
                // One four-byte buffer is reused for every counter; each GetBytes copy fills all
                // four bytes, so no earlier value is left in it.
                data = new byte[4];
                for (UInt16 i = 0; i < 4; i++)
                    if (Data.CounterState[i] == FieldStatus.Changed)
                    {
                        Data.CounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.Counter[i]).CopyTo(data, 0);
                        // Counter i goes to 0x68 + 4*i, for example 0x74 for i = 3, the same
                        // layout Read4DIModule uses.
                        mm.WriteDevice(0x68 + (uint)i * 4, data);
                    }
                for (UInt16 i = 0; i < 4; i++)
                    if (Data.CCounterState[i] == FieldStatus.Changed)
                    {
                        Data.CCounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CCounter[i]).CopyTo(data, 0);
                        mm.WriteDevice(0x78 + (uint)i * 4, data);
                    }
                data = new byte[2];
                // Configuration word i goes to 0x88 + 2*i, for example 0x8E for i = 3.
                for (UInt16 i = 0; i < 4; i++)
                    if (Data.CounterCfgState[i] == FieldStatus.Changed)
                    {
                        Data.CounterCfgState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(data, 0);
                        mm.WriteDevice(0x88 + (uint)i * 2, data);
                    }
                // Capture and status share one two-byte buffer, each copy overwriting both bytes.
                data = new byte[2];
                if (Data.CaptureState == FieldStatus.Changed)
                {
                    Data.CaptureState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Capture).CopyTo(data, 0);
                    mm.WriteDevice(0x90, data);
                }
                if (Data.StatusState == FieldStatus.Changed)
                {
                    Data.StatusState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Status).CopyTo(data, 0);
                    mm.WriteDevice(0x92, data);
                }
            } while (Data.StatusState == FieldStatus.Changed ||
                     Data.CaptureState == FieldStatus.Changed ||
                     Data.CounterCfgState[0] == FieldStatus.Changed ||
                     Data.CounterCfgState[1] == FieldStatus.Changed ||
                     Data.CounterCfgState[2] == FieldStatus.Changed ||
                     Data.CounterCfgState[3] == FieldStatus.Changed ||
                     Data.CCounterState[0] == FieldStatus.Changed ||
                     Data.CCounterState[1] == FieldStatus.Changed ||
                     Data.CCounterState[2] == FieldStatus.Changed ||
                     Data.CCounterState[3] == FieldStatus.Changed ||
                     Data.CounterState[0] == FieldStatus.Changed ||
                     Data.CounterState[1] == FieldStatus.Changed ||
                     Data.CounterState[2] == FieldStatus.Changed ||
                     Data.CounterState[3] == FieldStatus.Changed);
        }

        /// <summary>
        /// Saves the panel state as a MOD4DI element: the input filter mask, the counter box texts
        /// and the four counter configuration words.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD4DI");
            UInt16 inp = 0;
            // The mask is built from the checkboxes, not from Data; for example boxes 0 and 2
            // checked give 1 + 4 = 5, written as "5".
            for (int i = 0; i < 4; i++)
            {
                if (((CheckBox)controlPlace.Controls.Find(string.Format("MOD4DIif{0:X}", i), true)[0]).Checked)
                    inp += Convert.ToUInt16(1 << i);
            }
            writer.WriteElementString("InputFilter", inp.ToString());
            for (int i = 0; i < 4; i++)
            {
                // The CounterState elements hold the text of the counter boxes, not their
                // FieldStatus.
                writer.WriteElementString(string.Format("CounterState{0}", i), ((TextBox)controlPlace.Controls.Find(string.Format("MOD4DIcnt{0:X}", i), true)[0]).Text);
            }
            // While paused the temporary configuration is saved; otherwise the values in
            // Data.CounterCfg are saved.
            if (ModbusModule.Paused)
            {
                for (int i = 0; i < 4; i++)
                {
                    writer.WriteElementString(string.Format("CounterConfiguration{0}", i), tempCounterCfg[i].ToString());
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    writer.WriteElementString(string.Format("CounterConfiguration{0}", i), Data.CounterCfg[i].ToString());
                }
            }
            writer.WriteEndElement();
        }

        //Reading configuration from file
        public static void ReadConfiguration(XmlReader reader)
        {
            // Loads the elements written by WriteConfiguration; ReadToFollowing only moves
            // forward, so the elements must come in the order they were written.
            UInt16 inputFilter;
            try
            {
                reader.ReadToFollowing("InputFilter");
                // The counter texts go straight into the boxes and the configuration words into
                // tempCounterCfg; neither reaches Data until WriteModuleControls runs.
                inputFilter = Convert.ToUInt16(reader.ReadElementContentAsInt());
                for (int i = 0; i < 4; i++)
                {
                    reader.ReadToFollowing(String.Format("CounterState{0}", i));
                    ((TextBox)controlPlace.Controls.Find(string.Format("MOD4DIcnt{0:X}", i), true)[0]).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 4; i++)
                {
                    reader.ReadToFollowing(String.Format("CounterConfiguration{0}", i));
                    tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                }
            }
            catch (Exception)
            {
                // Any missing element or bad number is logged and rethrown, so the filter
                // checkboxes below are set only if the whole read succeeded.
                System.Console.Out.WriteLine("NOT FOUND");
                throw;
            }
            // Bit i of the mask checks box i; when not paused, a box whose state changes also
            // raises Cb_CheckedChanged, which updates Data.InputsFilter.
            for (int i = 0; i < 4; i++)
            {
                ((CheckBox)controlPlace.Controls.Find(string.Format("MOD4DIif{0:X}", i), true)[0]).Checked = ((inputFilter >> i) & 1) == 1 ? true : false;
            }
        }

        /// <summary>
        /// Copies the panel and tempCounterCfg into Data, for example after a configuration load,
        /// so that the next Write4DIModule can send them.
        /// </summary>
        public static void WriteModuleControls()
        {
            for (int i = 0; i < 4; i++)
            {
                if (((CheckBox)controlPlace.Controls.Find(string.Format("MOD4DIif{0:X}", i), true)[0]).Checked)
                    Data.InputsFilter |= (UInt16)(1 << i);
                else
                    Data.InputsFilter &= (UInt16)~(1 << i);
                uint value;
                // Counter text that does not parse becomes 0, as in Tb_Leave.
                if (uint.TryParse(
                        ((TextBox)controlPlace.Controls.Find(string.Format("MOD4DIcnt{0:X}", i), true)[0]).Text, out value))
                {
                    Data.Counter[i] = value;
                }
                else
                {
                    Data.Counter[i] = 0;
                }
                Data.CounterCfg[i] = tempCounterCfg[i];
            }
            // Every counter and configuration word is marked Changed regardless of its old state;
            // InputsFilterState is left as it was.
            for (int i = 0; i < 4; i++)
            {
                Data.CounterCfgState[i] = FieldStatus.Changed;
                Data.CounterState[i] = FieldStatus.Changed;
            }
        }
    }

    /// <summary>
    /// Value record for the four-channel module; each value or value array has a matching
    /// FieldStatus field or array.
    /// </summary>
    public class MOD4DIData : EventArgs
    {
        public UInt16 Inputs;
        public FieldStatus InputsState;
        public UInt16 InputsFilter;
        public FieldStatus InputsFilterState;
        public UInt32[] Counter;
        public FieldStatus[] CounterState;
        public UInt32[] CCounter;
        public FieldStatus[] CCounterState;
        public UInt16[] CounterCfg;
        public FieldStatus[] CounterCfgState;
        /// <summary>
        /// Capture and Status are masks with one bit per channel, bit i for channel i.
        /// </summary>
        public UInt16 Capture, Status;
        public FieldStatus CaptureState;
        public FieldStatus StatusState;
        /// <summary>
        /// The scalar states start Unblocked, so the first poll fills them; the per-channel state
        /// arrays keep the enum's default element value.
        /// </summary>
        public MOD4DIData()
        {
            Inputs = 0;
            InputsState = FieldStatus.Unblocked;
            InputsFilter = 0;
            InputsFilterState = FieldStatus.Unblocked;
            Counter = new UInt32[4];
            CounterState = new FieldStatus[4];
            CCounter = new UInt32[4];
            CCounterState = new FieldStatus[4];
            CounterCfg = new UInt16[4];
            CounterCfgState = new FieldStatus[4];
            Capture = 0;
            CaptureState = FieldStatus.Unblocked;
            Status = 0;
            StatusState = FieldStatus.Unblocked;
        }
    }
}
