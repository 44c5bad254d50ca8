/*
 * Builds the form controls for a one-channel module with alarm limits, cold-junction settings, a
 * filter and an alarm output, and keeps the shared Data object in step with both the controls and
 * the device over Modbus. Handlers mark a field Blocked while it is being edited and Changed once
 * a new value is committed. Read1TI1DOModule overwrites only fields left Unblocked, and
 * Write1TI1DOModule sends the Changed ones and returns them to Unblocked. While
 * ModbusModule.Paused is set, the handlers leave Data alone and the configure dialogs edit the
 * static temp buffers instead. WriteConfiguration and ReadConfiguration save and load the settings
 * as XML, and WriteModuleControls then copies controls and buffers into Data for sending.
 * CreateComponents must run first, because the other routines find their controls by name under
 * the place it stores.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Xml.Linq;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD1TI1DO
    {
        /// <summary>
        /// Shared state between the UI handlers and the Modbus read and write routines. Each value
        /// has a companion _State flag: Unblocked lets polling overwrite it, Blocked makes polling
        /// leave it alone during an edit, and Changed queues it for the next write pass.
        /// </summary>
        public static volatile MOD1TI1DOData Data = new MOD1TI1DOData();

        /// <summary>
        /// Per-channel input configuration and resistance, edited by the configure dialog while
        /// ModbusModule.Paused is set. ReadConfiguration fills them and WriteModuleControls copies
        /// them into Data.
        /// </summary>
        private static ushort[] tempInputCfg = new ushort[1];
        private static ushort[] tempInputResistance = new ushort[1];
        /// <summary>
        /// Per-output alarm configuration, used in place of Data.ALARMOUT_CFG while paused, for the
        /// same dialog, XML and copy paths as the two buffers above.
        /// </summary>
        private static ushort[] tempAlarmoutConfig = new ushort[1];

        /// <summary>
        /// Root handed to CreateComponents; the XML and copy routines search it recursively for
        /// controls by name, so they need CreateComponents to have run on it.
        /// </summary>
        private static Control controlPlace;

        /// <summary>
        /// Text of the focused box captured by Tb_Enter and compared by Tb_Leave. One field is
        /// enough because only one text box holds focus at a time. It is null when the field was
        /// already Changed, so any text then counts as different.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Lays out three areas on place: the channel table, a table pair for the cold-junction
        /// values and the filter, and a group box for the alarm output. Control names end in a
        /// channel or output index, and the handlers read that index back from the name at a fixed
        /// position, so renaming a control breaks its handler.
        /// </summary>
        public static void CreateComponents(Control place)
        {
            // Clicking the bare area asks for focus on the clicked control; when focus leaves an
            // edited text box, that box's Leave handler commits its value.
            place.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });
            controlPlace = place;

            TableLayoutPanel tlp = new TableLayoutPanel()
            {
                Name = "tlp",
                Height = 10,
                Width = 10,
                AutoSize = true,
                ColumnCount = 8
            };

            // Eight auto-sized columns: channel checkbox, register box, value label, configure
            // button, alarm minimum, alarm maximum, alarm-config checkbox and output-alarm
            // checkbox.
            for(int i = 0; i < tlp.ColumnCount; i++)
            {
                tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            // Rows 0 and 1 hold the headers and channel i sits on row i + 2; with one channel,
            // rows 3 to 7 stay empty.
            tlp.RowCount = 8;

            for(int i = 0; i < tlp.RowCount; i++)
            {
                tlp.RowStyles.Add(new RowStyle());
            }

            tlp.Padding = new Padding(1);
            tlp.Location = new Point(10, 15);
            tlp.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });

            // Lets the table shrink as well as grow with its contents, starting from the 10 by 10
            // size set above.
            tlp.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            place.Controls.Add(tlp);

            // One channel, index 0. This bound, the "i < 1" loops in the read, write, XML and copy
            // routines, and the single-element arrays above all assume the same channel count.
            for (int i = 0; i < 1; i++)
            {
                // Column 0; this checkbox gets no event handler, so toggling it does not touch
                // Data.
                CheckBox cb = new CheckBox()
                {
                    Name = "MOD1TI1DOcbI" + i.ToString("X"),
                    Text = "CHANNEL " + (i + 1).ToString(),
                    AutoSize = true,
                    CheckAlign = ContentAlignment.MiddleRight,
                    FlatStyle = FlatStyle.Flat,
                    Anchor = AnchorStyles.None
                };
                tlp.Controls.Add(cb, 0, i + 2);

                // Column 1 box has no Enter or Leave handler, so typing in it never reaches Data.
                TextBox tb = new TextBox()
                {
                    Size = new Size(50, 30),
                    Name = "MOD1TI1DOAIN" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                
                tlp.Controls.Add(tb, 1, i + 2);

                // Column 2 label is named with a decimal index, unlike its hex-suffixed
                // neighbours; for index 0 both forms give "0".
                Label lbl = new Label()
                {
                    AutoSize = true,
                    Name = "MOD1TI1DOAINValue" + i.ToString(),
                    Text = "0",
                    TextAlign = ContentAlignment.MiddleCenter,
                    Anchor = AnchorStyles.None
                };
                
                tlp.Controls.Add(lbl, 2, i + 2);

                // Column 3; B_Click takes the channel index from the last character of this name,
                // read as hex.
                Button b = new Button()
                {
                    Text = "CONFIGURE",
                    Name = "MOD1TI1DOcfg" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    FlatStyle = FlatStyle.Flat
                };
                b.Click += B_Click;
                tlp.Controls.Add(b, 3, i + 2);

                // Alarm minimum in column 4. Its name is the 25-character prefix
                // "MOD1TI1DO_ALARM_LEVEL_MIN" plus the index, which Tb_Enter and Tb_Leave read at
                // position 25.
                tb = new TextBox()
                {
                    Size = new Size(80, 30),
                    Name = "MOD1TI1DO_ALARM_LEVEL_MIN" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                // Enter blocks the field and records its text; Leave commits it. Both are needed,
                // or the field stays Blocked and polling stops updating it.
                tb.Enter += Tb_Enter;
                tb.Leave += Tb_Leave;
                
                tlp.Controls.Add(tb, 4, i + 2);

                // Alarm maximum in column 5, with the same 25-character prefix length and index
                // position as the minimum.
                tb = new TextBox()
                {
                    Size = new Size(80, 30),
                    Name = "MOD1TI1DO_ALARM_LEVEL_MAX" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                tb.Enter += Tb_Enter;
                tb.Leave += Tb_Leave;
                
                tlp.Controls.Add(tb, 5, i + 2);

                // Column 6; Cb_CheckedChanged stores 1 or 0 in ALARM_CFG for the channel as soon
                // as the box is toggled.
                cb = new CheckBox()
                {
                    Name = "MOD1TI1DO_ALARM_CFG" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb, 6, i + 2);

                // Column 7; this box drives bit i of OutputAlarm, and the alarm-output group adds
                // a second box with suffix 1 for bit 1.
                cb = new CheckBox()
                {
                    Name = "MOD1TI1DO_OUTPUT_ALARM" + i.ToString("X"),
                    Anchor = AnchorStyles.None,
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb, 7, i + 2);
            }

            Label l;

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOProbeState",
                Text = "PROBE_STATUS",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            // Column headers span both header rows, except the alarm-level header, which spans
            // columns 4 and 5 on row 0 above separate MIN and MAX labels on row 1.
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 0, 0);

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DORegValue",
                Text = "REGISTER_VALUE",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 1, 0);

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOValue",
                Text = "VALUE",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 2, 0);

            // Unnamed, empty header cell over the configure-button column.
            l = new Label()
            {
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 3, 0);

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOAlarmVal",
                Text = "ALARM_LEVEL",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            // Spans the minimum and maximum columns.
            tlp.SetColumnSpan(l, 2);
            tlp.Controls.Add(l, 4, 0);
            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOAlarmValMin",
                Text = "MIN",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(l, 4, 1);
            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOAlarmValMax",
                Text = "MAX",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(l, 5, 1);

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DORememberAlarm",
                Text = "REMEMBER_ALARM",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 6, 0);

            l = new Label()
            {
                AutoSize = true,
                Name = "MOD1TI1DOAlarmState",
                Text = "ALARM_STATUS",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            // Clicking this header only prints the label's name to the console.
            l.Click += new EventHandler((object s, EventArgs e) =>
            {
                Console.Out.WriteLine((s as Label).Name);
            });
            tlp.SetRowSpan(l, 2);
            tlp.Controls.Add(l, 7, 0);

            // second table for CJC_TEMP

            TableLayoutPanel tlp2 = new TableLayoutPanel()
            {
                Name = "tlp2",
                AutoSize = true,
                Height = 10,
                Width = 10,
                ColumnCount = 2
            };
            // Two auto-sized columns: the cold-junction table goes in the first, the filter table
            // in the second.
            tlp2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp2.Padding = new Padding(1);
            // Placed at y = 100, below the channel table at y = 15; the alarm-output group sits
            // further down at y = 250.
            tlp2.Location = new Point(10, 100);
            tlp2.RowStyles.Add(new RowStyle());
            tlp2.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });



            place.Controls.Add(tlp2);

            // first column contents - CJC temperature table
            TableLayoutPanel tlp3 = new TableLayoutPanel()
            {
                Name = "tlp3",
                AutoSize = true,
                Height = 10,
                Width = 10,
                ColumnCount = 3
            };

            // Three columns: caption, entry box and value label.
            tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp3.Padding = new Padding(1);
            tlp3.RowStyles.Add(new RowStyle());
            tlp3.RowStyles.Add(new RowStyle());
            tlp3.RowStyles.Add(new RowStyle());
            tlp3.RowStyles.Add(new RowStyle());
            tlp3.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });
            // The cold-junction table becomes the first cell of the outer table.
            tlp2.Controls.Add(tlp3, 0, 0);

            Label l1;
            TextBox tb1;

            l1 = new Label()
            {
                Text = string.Format("JUNCTION_TEMP"),
                Name = "MOD1TI1DOCJCTEMPLbl",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp3.Controls.Add(l1, 0, 0);

            // The junction-temperature and current boxes in rows 0 and 1 have no Enter or Leave
            // handlers; only the setpoint and offset rows below feed Data through Tb_Leave.
            tb1 = new TextBox()
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD1TI1DOCJC_TEMP"),
                Anchor = AnchorStyles.None,
                BorderStyle = BorderStyle.FixedSingle
            };
            tlp3.Controls.Add(tb1, 1, 0);

            // Label beside the junction-temperature box, named with a "Value" suffix like the
            // channel value label.
            l = new Label()
            {
                AutoSize = true,
                Name = string.Format("MOD1TI1DOCJC_TEMPValue"),
                Text = "0",
                Anchor = AnchorStyles.None
            };
            tlp3.Controls.Add(l, 2, 0);

            l1 = new Label()
            {
                Text = string.Format("MEAS_CUR"),
                Name = "MOD1TI1DOCURRENTLbl",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp3.Controls.Add(l1, 0, 1);

            tb1 = new TextBox()
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD1TI1DOCURRENT"),
                Anchor = AnchorStyles.None,
                BorderStyle = BorderStyle.FixedSingle
            };
            tlp3.Controls.Add(tb1, 1, 1);

            l = new Label()
            {
                AutoSize = true,
                Name = string.Format("MOD1TI1DOCURRENTValue"),
                Text = "0",
                Anchor = AnchorStyles.None
            };

            tlp3.Controls.Add(l, 2, 1);


            // Row 2 caption for the constant junction temperature, stored in CJC_SET.
            l1 = new Label()
            {
                Text = string.Format("CONST_JUNCTION_TEMP"),
                Name = "MOD1TI1DOCJCLbl",
                Anchor = AnchorStyles.Right,
                AutoSize = true
            };
            tlp3.Controls.Add(l1, 0, 2);
            
            // Setpoint box; Tb_Leave parses it as a signed 16-bit value and writes it to register
            // 116 via CJC_SET.
            tb1 = new TextBox()
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD1TI1DOCJC_SET"),
                Anchor = AnchorStyles.None,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb1.Enter += Tb_Enter;
            tb1.Leave += Tb_Leave;
            tlp3.Controls.Add(tb1, 1, 2);

            l1 = new Label()
            {
                Text = string.Format("JUNCTION_TEMP_OFFSET"),
                Name = "MOC1TI1DOCJCOffsetLbl",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp3.Controls.Add(l1, 0, 3);

                
            // Offset box; Tb_Leave parses it as a signed 16-bit value and writes it to register
            // 118 via CJC_OFFSET.
            tb1 = new TextBox()
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD1TI1DOCJC_OFFSET"),
                Anchor = AnchorStyles.None,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb1.Enter += Tb_Enter;
            tb1.Leave += Tb_Leave;
            tlp3.Controls.Add(tb1, 1, 3);

            // second column in table - filter
            TableLayoutPanel tlp4 = new TableLayoutPanel()
            {
                Name = "tlp4",
                AutoSize = true,
                Height = 10,
                Width = 10,
                Anchor = AnchorStyles.None,
                ColumnCount = 3
            };
            tlp4.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp4.Padding = new Padding(1);
            tlp4.RowStyles.Add(new RowStyle());
            tlp4.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });
            // The filter table fills the second cell, beside the cold-junction table.
            tlp2.Controls.Add(tlp4, 1, 0);

            l1 = new Label()
            {
                Text = string.Format("FILTERING"),
                TextAlign = ContentAlignment.MiddleRight,
                Name = "MOD1TI1DOFilterLbL",
                Anchor = AnchorStyles.Right,
                AutoSize = true
            };

            tlp4.Controls.Add(l1, 0, 0);

            // Filter box; Tb_Leave keeps values from 1 to 10 and turns anything else into 1.
            tb1 = new TextBox()
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD1TI1DO_FILTER"),
                Anchor = AnchorStyles.None,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb1.Enter += Tb_Enter;
            tb1.Leave += Tb_Leave;

            tlp4.Controls.Add(tb1, 1, 0);

            // Group for alarm output 0, placed absolutely at y = 250 inside place.
            GroupBox gb = new GroupBox()
            {
                Left = 5,
                Top =  250,
                Text = "Konfiguracja wyjść alarmowych",
                Name = "MOD1TI1DOAlarmGB",
                AutoSize = true
            };
            place.Controls.Add(gb);

            // Five columns: button, an empty column, level, hysteresis and the output-alarm
            // checkbox; row 0 holds headers and row 1 the controls.
            TableLayoutPanel tlpalarmOut = new TableLayoutPanel()
            {
                Name = "MOD1TI1DO_ALARM_TABLE",
                AutoSize = true,
                Height = 10,
                ColumnCount = 5
            };

            tlpalarmOut.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpalarmOut.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpalarmOut.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpalarmOut.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpalarmOut.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tlpalarmOut.Padding = new Padding(1);
            tlpalarmOut.Location = new Point(10, 15);

            tlpalarmOut.RowStyles.Add(new RowStyle());
            tlpalarmOut.RowStyles.Add(new RowStyle());

            tlpalarmOut.Click += new EventHandler((object sender, EventArgs args) =>
            {
                (sender as Control).Focus();
            });

            gb.Controls.Add(tlpalarmOut);


            // Suffix 0 is the output index that Btn_Click reads, as hex, from the last character
            // of the name.
            Button btn = new Button()
            {
                Text = "Konfiguruj",
                Name ="MOD1TI1DO_ALARMOUT_CFG0",
                FlatStyle = FlatStyle.Flat
            };
            btn.Click += Btn_Click;
            btn.Anchor = AnchorStyles.None;
            tlpalarmOut.Controls.Add(btn, 0, 1);

            // Level box in column 2. The ALARMOUT names use a decimal suffix, matching the "{0}"
            // format used when the XML and copy routines look them up.
            TextBox t = new TextBox
            {
                Size = new Size(50, 20),
                Name ="MOD1TI1DO_ALARMOUT_LEVEL0",
                BorderStyle = BorderStyle.FixedSingle
            };
            // Same Enter and Leave pair as the alarm limits; the handler reads the index at
            // position 24, after the 24-character prefix.
            t.Enter += Tb_Enter;
            t.Leave += Tb_Leave;

            t.Anchor = AnchorStyles.None;
            tlpalarmOut.Controls.Add(t, 2, 1);

            // Hysteresis box in column 3; its 29-character prefix puts the index at position 29,
            // and its value is parsed as unsigned.
            t = new TextBox()
            {
                Size = new Size(50, 20),
                Name = "MOD1TI1DO_ALARMOUT_HYSTERESIS0",
                BorderStyle = BorderStyle.FixedSingle
            };
            t.Enter += Tb_Enter;
            t.Leave += Tb_Leave;
            t.Anchor = AnchorStyles.None;
            tlpalarmOut.Controls.Add(t, 3, 1);

            // Suffix 1 makes this box drive bit 1 of OutputAlarm, while the channel-table box
            // drives bit 0.
            CheckBox cb1 = new CheckBox()
            {
                Name = "MOD1TI1DO_OUTPUT_ALARM" + 1.ToString("X"),
                Text = string.Empty,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat
            };
            cb1.Anchor = AnchorStyles.None;
            cb1.CheckedChanged += Cb_CheckedChanged;
            tlpalarmOut.Controls.Add(cb1, 4, 1);

            
            // Row 0 headers over the level, hysteresis and alarm-state columns; the button column
            // has none.
            l1 = new Label()
            {
                AutoSize = true,
                Text = "Poziom\nalarmu",
                Name = "MOD1TI1DOAlarmTempValueLbl",
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlpalarmOut.Controls.Add(l1, 2, 0);

            l1 = new Label()
            {
                AutoSize = true,
                Text = "Histereza",
                Name = "MOD1TI1DOAlarmHistereza",
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlpalarmOut.Controls.Add(l1, 3, 0);
            
            
            l1 = new Label()
            {
                AutoSize = true,
                Text = "Stan\nAlarmu",
                Name = "MOD1TI1DOAlarmStatus",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlpalarmOut.Controls.Add(l1, 4, 0);
        }

        /// <summary>
        /// Commits a text-box edit into Data when focus leaves. If the text differs from oldValue,
        /// the parsed value is stored and marked Changed for the next write pass; otherwise the
        /// field goes back to Unblocked so polling refreshes it. Unparsable text becomes 0, or 1
        /// for the filter. Example: the minimum box entered as "15" and left as "20" gives
        /// ALARM_LEVEL_MIN[0] = 20, Changed; left as "abc" or "40000", beyond a short, it gives 0,
        /// Changed.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // Matches the early return in Tb_Enter, so paused edits stay only in the text boxes
            // until WriteModuleControls reads them.
            if(ModbusModule.Paused) return;
            if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARM_LEVEL_MIN"))
            {
                // For the name "MOD1TI1DO_ALARM_LEVEL_MIN0", position 25 holds "0", parsed as hex
                // to index 0.
                int index = Convert.ToByte((sender as TextBox).Name.Substring(25, 1), 16);
                if ((sender as TextBox).Text != oldValue)
                {
                    short tempValue;
                    if (short.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.ALARM_LEVEL_MIN[index] = tempValue;
                    }
                    else Data.ALARM_LEVEL_MIN[index] = 0;
                    Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Changed;
                }
                else Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARM_LEVEL_MAX"))
            {
                int index = Convert.ToByte((sender as TextBox).Name.Substring(25, 1), 16);
                if ((sender as TextBox).Text != oldValue)
                {
                    short tempValue;
                    if (short.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.ALARM_LEVEL_MAX[index] = tempValue;
                    }
                    else Data.ALARM_LEVEL_MAX[index] = 0;
                    Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Changed;
                }
                else Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DOCJC_OFFSET"))
            {

                // The cold-junction and filter fields are single values, so no index is read from
                // their names.
                if (oldValue != (sender as TextBox).Text)
                {
                    short tempValue;
                    if (short.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.CJC_OFFSET = tempValue;
                    }
                    else Data.CJC_OFFSET = 0;
                    Data.CJC_OFFSET_State = FieldStatus.Changed;
                }
                else Data.CJC_OFFSET_State = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DOCJC_SET"))
            {
                if (oldValue != (sender as TextBox).Text)
                {
                    short tempValue;
                    if (short.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.CJC_SET = tempValue;
                    }
                    else Data.CJC_SET = 0;
                    Data.CJC_SET_State = FieldStatus.Changed;
                }
                else Data.CJC_SET_State = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARMOUT_LEVEL"))
            {
                // "MOD1TI1DO_ALARMOUT_LEVEL" is 24 characters long, so the output index sits at
                // position 24.
                int index = Convert.ToByte((sender as TextBox).Name.Substring(24, 1), 16);
                if (oldValue != (sender as TextBox).Text)
                {


                    short tempValue;
                    if (short.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.ALARMOUT_LEVEL[index] = tempValue;
                    }
                    else Data.ALARMOUT_LEVEL[index] = 0;

                     

                    Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Changed;
                }
                else Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Unblocked;


            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARMOUT_HYSTERESIS"))
            {
                // Position 29 follows the 29-character hysteresis prefix. The value is unsigned,
                // so "-3" fails to parse and becomes 0.
                int index = Convert.ToByte((sender as TextBox).Name.Substring(29, 1), 16);
                if (oldValue != (sender as TextBox).Text)
                {
                    ushort tempValue;
                    if (ushort.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        Data.ALARMOUT_HYSTERESIS[index] = tempValue;
                    }
                    else Data.ALARMOUT_HYSTERESIS[index] = 0;
                    Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Changed;
                }
                else Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Unblocked;

            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_FILTER"))
            {
                if (oldValue != (sender as TextBox).Text)
                {

                    ushort tempValue;
                    if (ushort.TryParse((sender as TextBox).Text, out tempValue))
                    {
                        // Range 1 to 10 inclusive: "5" stays 5, while "0", "11" or "x" all become
                        // 1.
                        if (tempValue >= 1 && tempValue <= 10)
                        {
                            Data.FILTER = tempValue;
                        }
                        else Data.FILTER = 1;
                    }
                    else Data.FILTER = 1;
                    Data.FILTER_State = FieldStatus.Changed;
                }
                else Data.FILTER_State = FieldStatus.Unblocked;
            }




        }

        /// <summary>
        /// Sets the edited field Blocked so Read1TI1DOModule stops overwriting it while the user
        /// types; only the matching Tb_Leave lifts the block. The prefixes are tested in the same
        /// order and with the same index positions as in Tb_Leave.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            // While paused neither oldValue nor any state flag is touched, matching Tb_Leave.
            if(ModbusModule.Paused) return;
            if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARM_LEVEL_MIN"))
            {
                int index = Convert.ToByte((sender as TextBox).Name.Substring(25, 1), 16);
                // This captures the value from before the edit so Leave can detect whether it
                // changed; an edit still waiting to be sent counts as changed.
                oldValue = Data.ALARM_LEVEL_MIN_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARM_LEVEL_MAX"))
            {
                int index = Convert.ToByte((sender as TextBox).Name.Substring(25, 1), 16);
                oldValue = Data.ALARM_LEVEL_MAX_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DOCJC_OFFSET"))
            {

                oldValue = Data.CJC_OFFSET_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CJC_OFFSET_State = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DOCJC_SET"))
            {
                oldValue = Data.CJC_SET_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CJC_SET_State = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARMOUT_LEVEL"))
            {

                int index = Convert.ToByte((sender as TextBox).Name.Substring(24, 1), 16);
                oldValue = Data.ALARMOUT_LEVEL_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_ALARMOUT_HYSTERESIS"))
            {

                int index = Convert.ToByte((sender as TextBox).Name.Substring(29, 1), 16);
                oldValue = Data.ALARMOUT_HYSTERESIS_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD1TI1DO_FILTER"))
            {

                oldValue = Data.FILTER_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.FILTER_State = FieldStatus.Blocked;
            }







        }

        /// <summary>
        /// Opens TEConfiguration for the channel given by the button's last hex character. While
        /// paused the dialog edits the temp buffers; otherwise the Data fields are Blocked during
        /// the dialog, then marked Changed on OK or returned to Unblocked on any other result.
        /// </summary>
        private static void B_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;

            ushort index = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);

            if (ModbusModule.Paused)
            {
                using TEConfiguration tec = new TEConfiguration(tempInputCfg[index], tempInputResistance[index]);
                if (tec.ShowDialog() == DialogResult.OK)
                {
                    tempInputCfg[index] = tec.InputCfg;
                    tempInputResistance[index] = tec.InputResistance;
                }
            }
            else
            {
                using TEConfiguration tec = new TEConfiguration(Data.INPUT_CFG[index], Data.INPUT_RESISTANCE[index]);

                // Blocking before ShowDialog keeps a poll from overwriting these fields while the
                // dialog is open.
                Data.INPUT_CFG_State[index] = FieldStatus.Blocked;
                Data.INPUT_RESISTANCE_State[index] = FieldStatus.Blocked;

                if (tec.ShowDialog() == DialogResult.OK)
                {
                    // Both fields are marked Changed, so the next write pass sends register 120
                    // and register 128 for channel 0.
                    Data.INPUT_CFG[index] = tec.InputCfg;
                    Data.INPUT_CFG_State[index] = FieldStatus.Changed;

                    Data.INPUT_RESISTANCE[index] = tec.InputResistance;
                    Data.INPUT_RESISTANCE_State[index] = FieldStatus.Changed;
                }
                else
                {
                    // A cancelled dialog hands the fields back to polling without any write.
                    Data.INPUT_CFG_State[index] = FieldStatus.Unblocked;
                    Data.INPUT_RESISTANCE_State[index] = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Opens TEAConfiguration for the alarm output given by the button's last hex character,
        /// with the same paused and live branches as B_Click but for ALARMOUT_CFG. The constant 1
        /// is passed to the dialog as it stands.
        /// </summary>
        private static void Btn_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;

            ushort index = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);

            if (ModbusModule.Paused)
            {
                using TEAConfiguration tea = new TEAConfiguration(tempAlarmoutConfig[index], 1);
                if (tea.ShowDialog() == DialogResult.OK)
                {

                    tempAlarmoutConfig[index] = tea.AlarmoutCfg;
                }
            }
            else
            {
                using TEAConfiguration tea = new TEAConfiguration(Data.ALARMOUT_CFG[index], 1);
                // Blocked while the dialog is open so polling of register 122 leaves the value
                // alone.
                Data.ALARMOUT_CFG_State[index] = FieldStatus.Blocked;
                if (tea.ShowDialog() == DialogResult.OK)
                {

                    Data.ALARMOUT_CFG[index] = tea.AlarmoutCfg;
                    Data.ALARMOUT_CFG_State[index] = FieldStatus.Changed;
                }
                else
                {
                    Data.ALARMOUT_CFG_State[index] = FieldStatus.Unblocked;
                }
            }
        }
        /// <summary>
        /// Commits a checkbox at once, without an Enter and Leave pair. Setting Checked from code,
        /// as ReadConfiguration does, also raises this event when the value changes; while paused
        /// it returns before touching Data.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            if(ModbusModule.Paused) return;
            string s = (sender as CheckBox).Name;
                
            if (s.StartsWith("MOD1TI1DO_OUTPUT_ALARM"))
            {
                // The character after the 22-character prefix is parsed as a decimal digit; boxes
                // with suffixes 0 and 1 exist.
                int index = Convert.ToInt32(s.Substring(22, 1));

                // Blocked only for the few lines of the bit update, then marked Changed so the
                // write pass sends the whole byte to register 102.
                Data.OutputAlarm_State = FieldStatus.Blocked;

                if ((sender as CheckBox).Checked)
                {
                    // Only the toggled bit moves. Example: with OutputAlarm 0b01, checking box 1
                    // gives 0b11; unchecking box 0 then gives 0b10.
                    Data.OutputAlarm |= (byte)(1 << index);
                }
                else
                {
                    Data.OutputAlarm &= (byte)~(1 << index);
                }

                Data.OutputAlarm_State = FieldStatus.Changed;
            }
            else if (s.StartsWith("MOD1TI1DO_ALARM_CFG"))
            {
                // The character after the 19-character prefix gives the channel index.
                int index = Convert.ToInt32(s.Substring(19, 1));

                Data.ALARM_CFG_State[index] = FieldStatus.Blocked;

                if ((sender as CheckBox).Checked)
                {
                    // Stored as 1 or 0, the same values WriteModuleControls uses.
                    Data.ALARM_CFG[index] = 1;

                }
                else
                {
                    Data.ALARM_CFG[index] = 0;
                }
                Data.ALARM_CFG_State[index] = FieldStatus.Changed;
            }
        }
        /// <summary>
        /// Polls the device register by register in a fixed order. Each block skips its update when
        /// ReadDevice returns null and changes only fields in the Unblocked state, so a field under
        /// edit or a Changed value waiting to be sent survives the poll. Multi-byte values are
        /// decoded with BitConverter, channel i starting at byte i * 2.
        /// </summary>
        public static void Read1TI1DOModule(ModbusModule mm)
        {
            byte[] res;
            // The fields at 100 and 102 are requested with length 1 and only the first byte of the
            // result is kept; every other block asks for 2 bytes per value.
            res = mm.ReadDevice(100, 1);
            if (res != null)
            {
                if (Data.Inputs_State == FieldStatus.Unblocked)
                {
                    Data.Inputs = res[0];
                }
            }
            res = mm.ReadDevice(102, 1);
            if (res != null)
            {
                if (Data.OutputAlarm_State == FieldStatus.Unblocked)
                {
                    Data.OutputAlarm = res[0];
                }
            }

            // Channel values sit two bytes apart; with one channel this block decodes only bytes 0
            // and 1.
            res = mm.ReadDevice(104, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.Temp_AIN_State[i] == FieldStatus.Unblocked)
                    {
                        // Temperatures, limits, setpoint, offset and alarm level are decoded as
                        // signed Int16; current, configurations, resistance, hysteresis and filter
                        // as unsigned UInt16.
                        Data.Temp_AIN[i] = BitConverter.ToInt16(res, i * 2);
                    }
                }
            }
            res = mm.ReadDevice(106, 2);
            if (res != null)
            {
                if (Data.CJC_TEMP_State == FieldStatus.Unblocked)
                {
                    Data.CJC_TEMP = BitConverter.ToInt16(res, 0);
                }
            }

            res = mm.ReadDevice(108, 2);
            if (res != null)
            {
                if (Data.SOURCE_CURRENT_State == FieldStatus.Unblocked)
                {
                    Data.SOURCE_CURRENT = BitConverter.ToUInt16(res, 0);
                }
            }
            // The alarm maximum sits at 110, before the minimum at 112, and Write1TI1DOModule uses
            // the same addresses.
            res = mm.ReadDevice(110, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_LEVEL_MAX[i] = BitConverter.ToInt16(res, i * 2);
                    }
                }
            }

            res = mm.ReadDevice(112, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_LEVEL_MIN[i] = BitConverter.ToInt16(res, i * 2);
                    }
                }
            }

            res = mm.ReadDevice(114, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_CFG[i] = BitConverter.ToUInt16(res, i * 2);
                    }
                }
            }
            res = mm.ReadDevice(116, 2);
            if (res != null)
            {
                if (Data.CJC_SET_State == FieldStatus.Unblocked)
                {
                    Data.CJC_SET = BitConverter.ToInt16(res, 0);
                }
            }

            res = mm.ReadDevice(118, 2);
            if (res != null)
            {
                if (Data.CJC_OFFSET_State == FieldStatus.Unblocked)
                {
                    Data.CJC_OFFSET = BitConverter.ToInt16(res, 0);
                }
            }

            res = mm.ReadDevice(120, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.INPUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.INPUT_CFG[i] = BitConverter.ToUInt16(res, i * 2);
                    }
                }
            }
            res = mm.ReadDevice(122, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_CFG[i] = BitConverter.ToUInt16(res, i * 2);
                    }
                }
            }

            res = mm.ReadDevice(124, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_LEVEL[i] = BitConverter.ToInt16(res, i * 2);
                    }
                }
            }
            res = mm.ReadDevice(126, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_HYSTERESIS[i] = BitConverter.ToUInt16(res, i * 2);
                    }
                }
            }
            res = mm.ReadDevice(128, 2 * 1);
            if (res != null)
            {
                for (int i = 0; i < 1; i++)
                {
                    if (Data.INPUT_RESISTANCE_State[i] == FieldStatus.Unblocked)
                    {
                        Data.INPUT_RESISTANCE[i] = BitConverter.ToUInt16(res, i * 2);
                    }
                }
            }

            // The filter is read from 18, outside the 100 to 128 block, and is written back to the
            // same address.
            res = mm.ReadDevice(18, 2);
            if (res != null)
            {
                if (Data.FILTER_State == FieldStatus.Unblocked)
                {
                    Data.FILTER = BitConverter.ToUInt16(res, 0);
                }
            }
        }

        /// <summary>
        /// This marks every field marked Changed Unblocked and sends it afterward. The loop repeats
        /// while any field is still Changed, which picks up edits committed by the UI during the
        /// pass. It never ends while a field keeps getting marked Changed.
        /// </summary>
        public static void Write1TI1DOModule(ModbusModule mm)
        {
            do
            {
                // One two-byte buffer reused for every write in the pass; each block overwrites
                // both bytes before sending.
                byte[] wrData = new byte[2 * 1];

                if (Data.OutputAlarm_State == FieldStatus.Changed)
                {
                    // Clearing the flag before WriteDevice rather than after means a new Changed
                    // mark set during the write is not erased, so the loop condition sends it on
                    // the next pass.
                    Data.OutputAlarm_State = FieldStatus.Unblocked;
                    // The cast gives a two-byte value for the 16-bit register at 102, so the upper
                    // byte is zero and the lower byte is the OutputAlarm bit mask.
                    BitConverter.GetBytes((Int16)Data.OutputAlarm).CopyTo(wrData, 0);
                    mm.WriteDevice(102, wrData);
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_LEVEL_MAX[i]).CopyTo(wrData, 0);
                        // Channel i lives at 110 + 2i; with one channel only 110 is written.
                        mm.WriteDevice(110 + (i * 2), wrData);
                    }
                }
                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_LEVEL_MIN[i]).CopyTo(wrData, 0);
                        // The minimum goes to 112 + 2i, matching the address Read1TI1DOModule
                        // reads it from.
                        mm.WriteDevice(112 + (i * 2), wrData);
                    }
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARM_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_CFG[i]).CopyTo(wrData, 0);
                        mm.WriteDevice(114 + (i * 2), wrData);
                    }
                }

                if (Data.CJC_SET_State == FieldStatus.Changed)
                {
                    Data.CJC_SET_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.CJC_SET).CopyTo(wrData, 0);
                    // Single-value fields use fixed addresses: 116 for the setpoint and 118 for
                    // the offset.
                    mm.WriteDevice(116, wrData);
                }

                if (Data.CJC_OFFSET_State == FieldStatus.Changed)
                {
                    Data.CJC_OFFSET_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.CJC_OFFSET).CopyTo(wrData, 0);
                    mm.WriteDevice(118, wrData);
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.INPUT_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.INPUT_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.INPUT_CFG[i]).CopyTo(wrData, 0);
                        // Input configuration at 120 + 2i; its resistance partner goes to 128 + 2i
                        // further down, in the same pass when both are Changed.
                        mm.WriteDevice(120 + (i * 2), wrData);
                    }
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_CFG[i]).CopyTo(wrData, 0);
                        // Alarm-output configuration, level and hysteresis go to 122, 124 and 126
                        // plus 2i.
                        mm.WriteDevice(122 + (i * 2), wrData);
                    }
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_LEVEL_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_LEVEL[i]).CopyTo(wrData, 0);
                        mm.WriteDevice(124 + (i * 2), wrData);
                    }
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_HYSTERESIS_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_HYSTERESIS[i]).CopyTo(wrData, 0);
                        mm.WriteDevice(126 + (i * 2), wrData);
                    }
                }

                for (uint i = 0; i < 1; i++)
                {
                    if (Data.INPUT_RESISTANCE_State[i] == FieldStatus.Changed)
                    {
                        Data.INPUT_RESISTANCE_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.INPUT_RESISTANCE[i]).CopyTo(wrData, 0);
                        mm.WriteDevice(128 + (i * 2), wrData);
                    }
                }

                if (Data.FILTER_State == FieldStatus.Changed)
                {
                    Data.FILTER_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.FILTER).CopyTo(wrData, 0);
                    // The filter is written to 18, the same address it is read from.
                    mm.WriteDevice(18, wrData);
                }
            } while (Data.OutputAlarm_State == FieldStatus.Changed
                            || Data.INPUT_CFG_State[0] == FieldStatus.Changed
                            || Data.ALARM_LEVEL_MAX_State[0] == FieldStatus.Changed
                            || Data.ALARM_LEVEL_MIN_State[0] == FieldStatus.Changed
                            || Data.ALARM_CFG_State[0] == FieldStatus.Changed
                            || Data.CJC_SET_State == FieldStatus.Changed
                            || Data.CJC_OFFSET_State == FieldStatus.Changed
                            || Data.ALARMOUT_CFG_State[0] == FieldStatus.Changed
                            || Data.ALARMOUT_LEVEL_State[0] == FieldStatus.Changed
                            || Data.ALARMOUT_HYSTERESIS_State[0] == FieldStatus.Changed
                            || Data.INPUT_RESISTANCE_State[0] == FieldStatus.Changed
                            || Data.FILTER_State == FieldStatus.Changed);
        }

        /// <summary>
        /// Writes a MOD1TI1DO element holding, per channel, a Config element (TemperatureConfig,
        /// ResistanceConfig, AlarmMin, AlarmMax, AlarmActive); then ConstantValue, Offset and
        /// Filter; then, per output, an Alarm element (AlarmConfig, AlarmLevel, Hysteresis). Dialog
        /// values come from the temp buffers while paused and from Data otherwise; all other values
        /// are the controls' text as typed, unparsed.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD1TI1DO");

            for (int i = 0; i < 1; i++)
            {
                writer.WriteStartElement(string.Format("Config{0}", i));
                if (ModbusModule.Paused)
                {
                    writer.WriteElementString(string.Format("TemperatureConfig{0}", i), tempInputCfg[i].ToString());
                    writer.WriteElementString(string.Format("ResistanceConfig{0}", i), tempInputResistance[i].ToString());
                }
                else
                {
                    writer.WriteElementString(string.Format("TemperatureConfig{0}", i), Data.INPUT_CFG[i].ToString());
                    writer.WriteElementString(string.Format("ResistanceConfig{0}", i), Data.INPUT_RESISTANCE[i].ToString());
                }
                // Find with true searches the nested tables, and [0] takes the first match; the
                // "{0:X}" format rebuilds the hex suffix used in CreateComponents.
                writer.WriteElementString(string.Format("AlarmMin{0}", i), (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MIN{0:X}", i), true)[0] as TextBox).Text);
                writer.WriteElementString(string.Format("AlarmMax{0}", i), (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MAX{0:X}", i), true)[0] as TextBox).Text);
                // Written as "1" when checked and "0" otherwise, the form ReadConfiguration
                // compares against.
                writer.WriteElementString(string.Format("AlarmActive{0}", i), ((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_CFG{0:X}", i), true)[0] as CheckBox).Checked ? "1" : "0"));

                writer.WriteEndElement();
            }

            // The cold-junction setpoint box is saved as ConstantValue and the offset box as
            // Offset.
            writer.WriteElementString(string.Format("ConstantValue"), (controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_SET"), true)[0] as TextBox).Text);
            writer.WriteElementString(string.Format("Offset"), (controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_OFFSET"), true)[0] as TextBox).Text);

            writer.WriteElementString(string.Format("Filter"), (controlPlace.Controls.Find(string.Format("MOD1TI1DO_FILTER"), true)[0] as TextBox).Text);

            for (int i = 0; i < 1; i++)
            {
                writer.WriteStartElement(string.Format("Alarm{0}", i));
                if (ModbusModule.Paused)
                {
                    writer.WriteElementString(string.Format("AlarmConfig{0}", i), tempAlarmoutConfig[i].ToString());
                }
                else
                {
                    // While live, the saved alarm configuration is the last value polled or set in
                    // Data.
                    writer.WriteElementString(string.Format("AlarmConfig{0}", i), Data.ALARMOUT_CFG[i].ToString());
                }



                // The "{0}" decimal format matches the ALARMOUT names built in CreateComponents.
                writer.WriteElementString(string.Format("AlarmLevel{0}", i), (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text);
                writer.WriteElementString(string.Format("Hysteresis{0}", i), (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the elements written by WriteConfiguration back into the temp buffers and
        /// controls, leaving Data to WriteModuleControls. ReadToFollowing only moves forward, so
        /// the elements must be looked up in the order they were written; an element placed earlier
        /// in the file would be passed over.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {
            try
            {
                for (int i = 0; i < 1; i++)
                {
                    reader.ReadToFollowing(string.Format("TemperatureConfig{0}", i));
                    // Convert.ToUInt16 throws OverflowException for a negative number or one above
                    // 65535, which the catch below logs and rethrows.
                    tempInputCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                    reader.ReadToFollowing(string.Format("ResistanceConfig{0}", i));
                    tempInputResistance[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                    reader.ReadToFollowing(string.Format("AlarmMin{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                    reader.ReadToFollowing(string.Format("AlarmMax{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                    // Only the value 1 checks the box; 0 or any other integer unchecks it. Setting
                    // Checked raises CheckedChanged, which updates Data unless paused.
                    reader.ReadToFollowing(string.Format("AlarmActive{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked = ((reader.ReadElementContentAsInt() == 1 ? 1 : 0) != 0);
                }

                // ConstantValue fills the setpoint box and Offset the offset box, the reverse of
                // WriteConfiguration.
                reader.ReadToFollowing(string.Format("ConstantValue"));
                (controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_SET"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                reader.ReadToFollowing(string.Format("Offset"));
                (controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_OFFSET"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                
                // The filter text is placed as read; its 1 to 10 range is applied later, in
                // Tb_Leave or WriteModuleControls.
                reader.ReadToFollowing(string.Format("Filter"));
                (controlPlace.Controls.Find(string.Format("MOD1TI1DO_FILTER"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                for (int i = 0; i < 1; i++)
                {
                    reader.ReadToFollowing(string.Format("AlarmConfig{0}", i));
                    // The alarm configuration goes into the temp buffer, from which
                    // WriteModuleControls copies it into Data.
                    tempAlarmoutConfig[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                    reader.ReadToFollowing(string.Format("AlarmLevel{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                    reader.ReadToFollowing(string.Format("Hysteresis{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                }
            }
            catch (System.Exception)
            {

                // Any failure is logged and rethrown; controls and buffers filled before the
                // failure keep their new values.
                System.Console.Out.WriteLine("NOT FOUND");
                throw;
            }
        }

        /// <summary>
        /// Copies the temp buffers and the parsed control text into Data and marks every field
        /// Write1TI1DOModule sends as Changed, except OutputAlarm, which is neither copied nor
        /// marked. Text that does not parse becomes 0, except the filter, which becomes 1.
        /// </summary>
        public static void WriteModuleControls()
        {
            short sTemp;
            ushort tempUInt16;

            for (int i = 0; i < 1; i++)
            {
                // The dialog values are taken from the buffers, where paused dialog edits and
                // ReadConfiguration put them, not from Data.
                Data.INPUT_CFG[i] = tempInputCfg[i];
                Data.INPUT_RESISTANCE[i] = tempInputResistance[i];

               
                // A signed 16-bit parse, as in Tb_Leave: "-5" stays -5 and "40000" becomes 0.
                if (Int16.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text), out sTemp))
                {
                    Data.ALARM_LEVEL_MIN[i] = sTemp;
                }
                else Data.ALARM_LEVEL_MIN[i] = 0;
                
                if (Int16.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text), out sTemp))
                {
                    Data.ALARM_LEVEL_MAX[i] = sTemp;
                }
                else Data.ALARM_LEVEL_MAX[i] = 0;
                // Checked gives ALARM_CFG 1 and unchecked gives 0, the same as Cb_CheckedChanged.
                if ((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked)
                {
                    Data.ALARM_CFG[i] = 1;
                }
                else Data.ALARM_CFG[i] = 0;
            }
            if (Int16.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_SET"), true)[0] as TextBox).Text), out sTemp))
            {
                Data.CJC_SET = sTemp;
            }
            else Data.CJC_SET = 0;
            if (Int16.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DOCJC_OFFSET"), true)[0] as TextBox).Text), out sTemp))
            {
                Data.CJC_OFFSET = sTemp;
            }
            else Data.CJC_OFFSET = 0;

            // As in Tb_Leave, a filter outside the range 1 to 10 becomes 1.
            if (ushort.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DO_FILTER"), true)[0] as TextBox).Text), out tempUInt16) && tempUInt16 >= 1 && tempUInt16 <= 10)
            {
                Data.FILTER = tempUInt16;
            }
            else Data.FILTER = 1;

            for (int i = 0; i < 1; i++)
            {
                // The alarm-output configuration likewise comes from its temp buffer.
                Data.ALARMOUT_CFG[i] = tempAlarmoutConfig[i];
                if (Int16.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text), out sTemp))
                {
                    Data.ALARMOUT_LEVEL[i] = sTemp;
                }
                else Data.ALARMOUT_LEVEL[i] = 0;

                // The hysteresis is unsigned, so negative text becomes 0.
                if (ushort.TryParse(((controlPlace.Controls.Find(string.Format("MOD1TI1DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text), out tempUInt16))
                {
                    Data.ALARMOUT_HYSTERESIS[i] = tempUInt16;
                }
                else Data.ALARMOUT_HYSTERESIS[i] = 0;
            }

            // The Changed marks are set only after every value has been assigned, so a write pass
            // that sees a mark finds the new value already in place.
            for (int i = 0; i < 1; i++)
            {
                Data.INPUT_CFG_State[i] = FieldStatus.Changed;
                Data.INPUT_RESISTANCE_State[i] = FieldStatus.Changed;
                Data.ALARM_CFG_State[i] = FieldStatus.Changed;
                Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Changed;
                Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Changed;
            }

            for (int i = 0; i < 1; i++)
            {
                Data.ALARMOUT_CFG_State[i] = FieldStatus.Changed;
                Data.ALARMOUT_LEVEL_State[i] = FieldStatus.Changed;
                Data.ALARMOUT_HYSTERESIS_State[i] = FieldStatus.Changed;
            }

            // These three single-value fields complete the set tested in the write loop's
            // condition, apart from OutputAlarm.
            Data.CJC_SET_State = FieldStatus.Changed;
            Data.CJC_OFFSET_State = FieldStatus.Changed;
            Data.FILTER_State = FieldStatus.Changed;
        }
    }
}
