/*
 * Builds a Windows Forms panel for a module with six input channels and two alarm outputs, and
 * moves its settings between that panel, the shared Data object, the device's registers and an XML
 * file. Each editable field in Data carries a FieldStatus: focusing a box or opening a dialog sets
 * it Blocked, committing an edit sets it Changed, and an unchanged or cancelled edit sets it
 * Unblocked. read6TIModule copies register values only into Unblocked fields, and write6TIModule
 * sends only Changed fields and then resets them to Unblocked, so a read never overwrites an edit
 * in progress or a pending one. While ModbusModule.Paused is set, the edit handlers do nothing and
 * the dialogs fill the temp arrays instead; readConfiguration fills those arrays and the panel's
 * controls, and writeModuleControls then copies everything into Data and marks every setting
 * Changed. CreateComponents must run first, because the XML and writeModuleControls methods find
 * controls by name under controlPlace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD6TI
    {
        /// <summary>
        /// Shared by the UI handlers below and by the read and write methods; the per-field
        /// FieldStatus values act as the handshake between them. volatile covers only this
        /// reference, not the fields inside the object.
        /// </summary>
        public static volatile MOD6TIData Data = new MOD6TIData();
        /// <summary>
        /// Set once by CreateComponents; every Controls.Find lookup below searches under it, so
        /// calling the XML or writeModuleControls methods before CreateComponents fails on a null
        /// reference.
        /// </summary>
        private static Control controlPlace;
        /// <summary>
        /// Offline copies of the per-channel input configuration, and resistance on the next line,
        /// used while ModbusModule.Paused is set; b_Click and readConfiguration fill them, and
        /// writeModuleControls copies them into Data.
        /// </summary>
        private static ushort[] tempInputCfg = new ushort[6];
        private static ushort[] tempInputResistance = new ushort[6];
        /// <summary>
        /// Offline copy of the two alarm output configurations; btn_Click fills it while paused,
        /// readConfiguration fills it from XML, and writeModuleControls pushes it into
        /// Data.ALARMOUT_CFG.
        /// </summary>
        private static ushort[] tempAlarmoutConfig = new ushort[2];
        /// <summary>
        /// Text a box held when tb_Enter ran, compared in tb_Leave to decide between Changed and
        /// Unblocked. A single field serves every box, so it depends on each Enter being followed
        /// by the Leave of the same box before another box is entered.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Lays out the main 9-column, 15-row table: rows 0 and 1 hold headers, rows 2 to 7 hold
        /// one channel each, and the rows below hold junction settings, the filter and a group box
        /// with the alarm output table. Control names carry the channel or output index as their
        /// last character, and the handlers parse that character back out, so renaming a control
        /// changes which field it edits.
        /// </summary>
        public static void CreateComponents(Control place)
        {
            // Clicking blank space in the host requests focus for the host itself; when that takes
            // focus away from a text box, that box's Leave handler runs and commits its edit.
            place.Click += delegate(object sender, EventArgs args) { (sender as Control).Focus(); };

            controlPlace = place;

            // The starting 10 by 10 size is only a seed; AutoSize with GrowAndShrink, set below,
            // lets the table fit its contents.
            TableLayoutPanel mainTable = new TableLayoutPanel
            {
                Name = "tlp",
                Height = 10,
                Width = 10,
                AutoSize = true,
                ColumnCount = 9
            };
            // Every column sizes to its widest control, so the header labels and text boxes set
            // the column widths.
            for (int i = 0; i < mainTable.ColumnCount; i++)
            {
                mainTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            // Rows 0 to 14 are all used: 0–1 headers, 2–7 channels, 8 separator, 9–12 junction,
            // current and filter settings, 13 separator, 14 the alarm output group box.
            mainTable.RowCount = 15;
            for (int i = 0; i < mainTable.RowCount; i++)
            {
                mainTable.RowStyles.Add(new RowStyle());
            }

            mainTable.Padding = new Padding(1);
            mainTable.Location = new Point(10, 15);
            // Same focus trick as on the host, so clicks on the table's own empty cells also end
            // an edit in a text box.
            mainTable.Click += delegate(object sender, EventArgs args) { (sender as Control).Focus(); };
            mainTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            place.Controls.Add(mainTable);
            
            // One row per channel. Names use {0:X}, which for 0 to 5 gives the same digit as
            // decimal, so lookups elsewhere that format with plain {0} still find these controls.
            for (int i = 0; i < 6; i++)
            {
                // Column 0 channel check box; it gets no handler in this class, so toggling it
                // does not touch Data here.
                CheckBox control = new CheckBox
                {
                    Name = string.Format("MOD6TIcbI{0:X}", i),
                    Text = string.Format("Kanał {0}", i + 1),
                    AutoSize = true,
                    CheckAlign = ContentAlignment.MiddleRight,
                    FlatStyle = FlatStyle.Flat,
                    Anchor = AnchorStyles.None
                };
                // Channel i goes in row i + 2, because rows 0 and 1 are taken by the two-row
                // headers.
                mainTable.Controls.Add(control, 0, i + 2);

                // Column 1 text box under the register value header; it has no Enter or Leave
                // handler, so text typed here never reaches Data through this class.
                TextBox tbControl = new TextBox
                {
                    Size = new Size(50, 30),
                    Name = string.Format("MOD6TIAIN{0:X}", i),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                mainTable.Controls.Add(tbControl, 1, i + 2);

                // Column 2 label under the value header, starting at "0"; nothing in this class
                // updates it.
                Label lblControl = new Label
                {
                    AutoSize = true,
                    Name = string.Format("MOD6TIAINValue{0}", i),
                    Text = "0",
                    TextAlign = ContentAlignment.MiddleCenter,
                    Anchor = AnchorStyles.None
                };
                mainTable.Controls.Add(lblControl, 2, i + 2);

                // Column 3 button that opens the input configuration dialog for this channel.
                Button btnControl = new Button
                {
                    AutoSize = true,
                    Text = "Konfiguruj",
                    Name = string.Format("MOD6TIcfg{0:X}", i),
                    Anchor = AnchorStyles.None,
                    FlatStyle = FlatStyle.Flat
                };
                // b_Click reads the last character of the name as a hex digit to pick the channel,
                // so the name must end in that single digit.
                btnControl.Click += new EventHandler(b_Click);
                mainTable.Controls.Add(btnControl, 3, i + 2);

                // Column 4 alarm minimum. tb_Enter and tb_Leave take the channel from character 22
                // of the name, the first character after the 22-character prefix
                // MOD6TI_ALARM_LEVEL_MIN.
                tbControl = new TextBox
                {
                    Size = new Size(68, 30),
                    Name = string.Format("MOD6TI_ALARM_LEVEL_MIN{0:X}", i),
                    Anchor = AnchorStyles.Right,
                    BorderStyle = BorderStyle.FixedSingle
                };
                // Enter blocks the Data field and records the old text, and Leave commits or
                // unblocks it; both are needed, since Leave alone would compare against a stale
                // oldValue.
                tbControl.Enter += tb_Enter;
                tbControl.Leave += tb_Leave;
                mainTable.Controls.Add(tbControl, 4, i + 2);

                // Column 5 alarm maximum, wired the same way; its prefix is also 22 characters
                // long, so the same offset works.
                tbControl = new TextBox
                {
                    Size = new Size(68, 30),
                    Name = string.Format("MOD6TI_ALARM_LEVEL_MAX{0:X}", i),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle
                };
                tbControl.Enter += tb_Enter;
                tbControl.Leave += tb_Leave;
                mainTable.Controls.Add(tbControl, 5, i + 2);

                // Column 6 check box under the remember alarm header; checking it sets ALARM_CFG
                // for the channel to 1, and clearing it sets 0.
                control = new CheckBox
                {
                    Name = string.Format("MOD6TI_ALARM_CFG{0:X}", i),
                    Anchor = AnchorStyles.None,
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                // cb_CheckedChanged also fires when code sets Checked, as readConfiguration does;
                // if that happens while not paused, the field is marked Changed just as it would
                // be for a click.
                control.CheckedChanged += cb_CheckedChanged;
                mainTable.Controls.Add(control, 6, i + 2);

                // Column 7 check box under the alarm state header; channel i maps to bit i of
                // Data.OutputAlarm, and the two boxes in the alarm output table use bits 6 and 7.
                control = new CheckBox
                {
                    Name = string.Format("MOD6TI_OUTPUT_ALARM{0:X}", i),
                    Anchor = AnchorStyles.None,
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                control.CheckedChanged += cb_CheckedChanged;
                mainTable.Controls.Add(control, 7, i + 2);
            }

            // Empty label spanning columns 0–7 in row 8, giving a visual gap between the channel
            // rows and the settings below.
            Label separator = new Label
            {
                AutoSize = true,
                Anchor = AnchorStyles.None
            };
            mainTable.SetColumnSpan(separator, 8);
            mainTable.Controls.Add(separator, 0, 8);

            // Each settings row puts a right-aligned caption across columns 0–2 and its text box
            // in column 3.
            Label lbl = new Label {Text = string.Format("Temperatura złącza"), Name = "MOD6TICJCTEMPLbl", Width = 160, TextAlign = ContentAlignment.MiddleRight};
            mainTable.Controls.Add(lbl, 0, 9);
            mainTable.SetColumnSpan(lbl, 3);

            // Junction temperature box; it has no Enter or Leave handler, so edits here are not
            // sent anywhere by this class.
            TextBox tb = new TextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Size = new Size(50, 20),
                Name = string.Format("MOD6TICJC_TEMP"),
                BorderStyle = BorderStyle.FixedSingle
            };
            mainTable.Controls.Add(tb, 3, 9);

            // Label in column 4 next to the junction temperature box, starting at "0".
            Label lblValue = new Label
            {
                AutoSize = true, 
                Name = string.Format("MOD6TICJC_TEMPValue"),
                Anchor = AnchorStyles.Left, 
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "0"
            };
            mainTable.Controls.Add(lblValue, 4, 9);

            // Caption for the resistance measurement current in row 10.
            lbl = new Label {Text = string.Format("Prąd pomiaru rezystancji"), Name = string.Format("MOD6TICURRENTLbl"), Width = 160, TextAlign = ContentAlignment.MiddleRight};
            mainTable.Controls.Add(lbl, 0, 10);
            mainTable.SetColumnSpan(lbl, 3);

            // Current box, also without Enter or Leave handlers, so it is not written back.
            tb = new TextBox
            {
                Name = string.Format("MOD6TICURRENT"), 
                Anchor = AnchorStyles.Left | AnchorStyles.Right, 
                Size = new Size(50, 20),
                BorderStyle = BorderStyle.FixedSingle
            };
            mainTable.Controls.Add(tb, 3, 10);

            // The filter caption spans rows 10 and 11 in column 5; its text gives the accepted
            // range, 1 to 10 with 1 meaning none, which tb_Leave and writeModuleControls enforce.
            lbl = new Label
            {
                Text = string.Format("Filtrowanie\r\nod 1 do 10\r\n 1 - brak"), 
                Name = "MOD6TIFilterLbL", 
                Width = 120, 
                Height = 50, 
                TextAlign = ContentAlignment.MiddleRight
            };
            mainTable.Controls.Add(lbl, 5, 10);
            mainTable.SetRowSpan(lbl, 2);

            // Filter box in column 6 of row 10; tb_Leave clamps anything outside 1 to 10, or
            // anything unparsable, to 1.
            tb = new TextBox
            {
                Size = new Size(50, 20), 
                Name = string.Format("MOD6TI_FILTER"), 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb.Enter += tb_Enter;
            tb.Leave += tb_Leave;
            mainTable.Controls.Add(tb, 6, 10);
            
            // Label for the current value in column 4 of row 10, beside the current box.
            lblValue = new Label
            {
                AutoSize = true, 
                Name = string.Format("MOD6TICURRENTValue"),
                Anchor = AnchorStyles.Left, 
                TextAlign = ContentAlignment.MiddleCenter, 
                Text = "0"
            };
            mainTable.Controls.Add(lblValue, 4, 10);
            
            // Constant junction temperature setting; tb_Leave stores it in Data.CJC_SET as a
            // signed 16-bit value.
            lbl = new Label {Text = string.Format("Stała wartość temperatury złącz"), Name = "MOD6TICJCLbl", Width = 160, TextAlign = ContentAlignment.MiddleRight};
            mainTable.Controls.Add(lbl, 0, 11);
            mainTable.SetColumnSpan(lbl, 3);
            
            tb = new TextBox
            {
                Size = new Size(50, 20), 
                Name = string.Format("MOD6TICJC_SET"), 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb.Enter += tb_Enter;
            tb.Leave += tb_Leave;
            mainTable.Controls.Add(tb, 3, 11);

            // Junction temperature offset; tb_Leave stores it in Data.CJC_OFFSET as a signed
            // 16-bit value, so negative text is accepted.
            lbl = new Label {Text = string.Format("Offset temperatury złącz"), Name = "MOC6TICJCOffsetLbl", Width = 160, TextAlign = ContentAlignment.MiddleRight};
            mainTable.Controls.Add(lbl, 0, 12);
            mainTable.SetColumnSpan(lbl, 3);
            
            tb = new TextBox
            {
                Size = new Size(50, 20), 
                Name = string.Format("MOD6TICJC_OFFSET"), 
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                BorderStyle = BorderStyle.FixedSingle
            };
            tb.Enter += tb_Enter;
            tb.Leave += tb_Leave;
            mainTable.Controls.Add(tb, 3, 12);

            // Column headers span rows 0 and 1, except the alarm level header, which uses row 0
            // only so MIN and MAX can sit under it in row 1.
            Label lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIProbeState", 
                Text = "Stan\nczujnika", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetRowSpan(lb, 2);
            mainTable.Controls.Add(lb, 0, 0);

            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIRegValue", 
                Text = "Wartość\nrejestru", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetRowSpan(lb, 2);
            mainTable.Controls.Add(lb, 1, 0);

            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIValue", 
                Text = "Wartość", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetRowSpan(lb, 2);
            mainTable.Controls.Add(lb, 2, 0);

            // Spans columns 4 and 5 over the alarm minimum and maximum boxes; the separate MIN and
            // MAX labels below label each column in row 1.
            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIAlarmVal", 
                Text = "Poziom Alarmu\nMIN             MAX", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetColumnSpan(lb, 2);
            mainTable.Controls.Add(lb, 4, 0);

            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIAlarmValMin", 
                Text = "MIN", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.Controls.Add(lb, 4, 1);

            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIAlarmValMax", 
                Text = "MAX", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.Controls.Add(lb, 5, 1);

            // Header over column 6, the ALARM_CFG check boxes.
            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIRememberAlarm", 
                Text = "Pamiętaj\nalarm", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetRowSpan(lb, 2);
            mainTable.Controls.Add(lb, 6, 0);

            // Header over column 7, the OUTPUT_ALARM check boxes for channels 0 to 5.
            lb = new Label
            {
                AutoSize = true, 
                Name = "MOD6TIAlarmState", 
                Text = "Stan\nAlarmu", 
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            mainTable.SetRowSpan(lb, 2);
            mainTable.Controls.Add(lb, 7, 0);

            // Second spacer, in row 13, between the settings rows and the alarm output group box.
            Label sep = new Label
            {
                AutoSize = true,
                Anchor = AnchorStyles.None
            };
            mainTable.SetColumnSpan(sep, 8);
            mainTable.Controls.Add(sep, 0, 13);

            // The group box sits in row 14 and spans columns 0–7; with AutoSize it grows to fit
            // the inner table added below.
            GroupBox gb = new GroupBox
            {
                Text = "Konfiguracja wyjść alarmowych",
                Name = "gb",
                AutoSize = true
            };
            mainTable.Controls.Add(gb, 0, 14);
            mainTable.SetColumnSpan(gb, 8);

            // Inner 5-column table: row 0 holds headers, and rows 1 and 2 hold alarm outputs 0 and
            // 1 with button, current value, level, hysteresis and state check box in columns 0–4.
            TableLayoutPanel tlp = new TableLayoutPanel
            {
                Name = "MOD6TI_ALARM_TABLE",
                AutoSize = true,
                ColumnCount = 5
            };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tlp.Padding = new Padding(1);
            tlp.Location = new Point(10, 15);
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            // Same focus request as on the other containers, so clicking inside the group's table
            // ends an edit in a text box.
            tlp.Click += delegate(object sender, EventArgs args) { (sender as Control).Focus(); };
            gb.Controls.Add(tlp);

            // Output 0's configure button; btn_Click takes the output index from the last
            // character of the name, here 0.
            Button alarmBtnControl = new Button
            {
                Text = "Konfiguruj",
                Name = string.Format("MOD6TI_ALARMOUT_CFG0"),
                FlatStyle = FlatStyle.Flat
            };
            alarmBtnControl.Click += new EventHandler(btn_Click);
            alarmBtnControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmBtnControl, 0, 1);

            alarmBtnControl = new Button
            {
                Text = "Konfiguruj",
                Name = string.Format("MOD6TI_ALARMOUT_CFG1"),
                FlatStyle = FlatStyle.Flat
            };
            alarmBtnControl.Click += new EventHandler(btn_Click);
            alarmBtnControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmBtnControl, 0, 2);

            // tb_Enter and tb_Leave have no branch for the ALARMOUT_AIN prefix, so for these two
            // boxes the handlers only log the name on Enter and Data is not changed.
            TextBox alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_AIN0"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 1, 1);

            alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_AIN1"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 1, 2);

            // Alarm level boxes; tb_Enter and tb_Leave take the output index from character 21,
            // right after the 21-character prefix MOD6TI_ALARMOUT_LEVEL.
            alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_LEVEL0"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 2, 1);

            alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_LEVEL1"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 2, 2);

            // Hysteresis boxes; the handlers take the index from character 26, after the
            // 26-character prefix, and parse the text as unsigned, so negative input becomes 0.
            alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_HYSTERESIS0"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 3, 1);

            alarmControl = new TextBox
            {
                Size = new Size(50, 20),
                Name = string.Format("MOD6TI_ALARMOUT_HYSTERESIS1"), 
                BorderStyle = BorderStyle.FixedSingle
            };
            alarmControl.Enter += tb_Enter;
            alarmControl.Leave += tb_Leave;
            alarmControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmControl, 3, 2);

            // Named with suffix 6 so cb_CheckedChanged maps it to bit 6 of Data.OutputAlarm, after
            // the six channel bits 0–5.
            CheckBox alarmCbControl = new CheckBox
            {
                Name = string.Format("MOD6TI_OUTPUT_ALARM{0:X}", 6),
                Text = string.Empty,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat
            };
            alarmCbControl.CheckedChanged += cb_CheckedChanged;
            alarmCbControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmCbControl, 4, 1);

            // Suffix 7 maps to bit 7, the top bit of the byte-sized OutputAlarm mask.
            alarmCbControl = new CheckBox
            {
                Name = string.Format("MOD6TI_OUTPUT_ALARM{0:X}", 7),
                Text = string.Empty,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat
            };
            alarmCbControl.CheckedChanged += cb_CheckedChanged;
            alarmCbControl.Anchor = AnchorStyles.None;
            tlp.Controls.Add(alarmCbControl, 4, 2);

            // Header labels for columns 1–4 of the inner table, all in row 0; column 0 holding the
            // buttons has no header.
            Label alarmLblControl = new Label
            {
                AutoSize = true,
                Text = "Aktualna\nwartość",
                Name = string.Format("MOD6TIAlarmValueLbl"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(alarmLblControl, 1, 0);

            alarmLblControl = new Label
            {
                AutoSize = true,
                Text = "Poziom\nalarmu",
                Name = string.Format("MOD6TIAlarmTempValueLbl"),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(alarmLblControl, 2, 0);

            alarmLblControl = new Label
            {
                AutoSize = true,
                Text = "Histereza",
                Name = string.Format("MOD6TIAlarmHistereza"),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(alarmLblControl, 3, 0);

            alarmLblControl = new Label
            {
                AutoSize = true,
                Text = "Stan\nAlarmu",
                Name = string.Format("MOD6TIAlarmStatus"),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(alarmLblControl, 4, 0);
        }

        /// <summary>
        /// Commits an edit when a box loses focus, completing the Blocked state set by tb_Enter. If
        /// the text differs from oldValue, it is parsed into the Data field, with 0 for unparsable
        /// text and 1 for the filter, and the field becomes Changed for write6TIModule; otherwise
        /// it goes back to Unblocked so reads resume. Example: channel 2 minimum entered holding
        /// "150", user types "abc" and leaves: the parse fails, ALARM_LEVEL_MIN[2] becomes 0 and is
        /// marked Changed, and write6TIModule then sends 0 to address 0x88 + 2*2 = 0x8C.
        /// </summary>
        private static void tb_Leave(object sender, EventArgs e)
        {
            // While paused, nothing is committed here; the box keeps its text, and
            // writeModuleControls reads it later.
            if (!ModbusModule.Paused)
            {
                // The prefixes are tested in turn; none of them is a prefix of another box's name,
                // so the order does not decide which branch a box takes.
                if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARM_LEVEL_MIN"))
                {
                    // The digit after the prefix is parsed as hex; only 0 to 5 exist, so it
                    // indexes the six-element per-channel arrays.
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
                    // When tb_Enter found the field already Changed, it set oldValue to null, so
                    // this comparison takes the Changed path again and the pending edit is not
                    // dropped back to Unblocked before it is written.
                    if ((sender as TextBox).Text != oldValue)
                    {
                        short outValue;
                        // short.TryParse rejects text outside -32768..32767 as well as
                        // non-numbers, so "40000" is stored as 0.
                        if (short.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.ALARM_LEVEL_MIN[index] = outValue;
                        }
                        else
                        {
                            Data.ALARM_LEVEL_MIN[index] = 0;
                        }

                        // Changed both signals write6TIModule to send this register and keeps
                        // read6TIModule from overwriting the value until the write happens.
                        Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Changed;
                    }
                    else
                    {
                        // Text unchanged: the field is released so the next read can refresh it
                        // from the device.
                        Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Unblocked;
                    }
                } 
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARM_LEVEL_MAX"))
                {
                    // Same handling for the maximum; its prefix is also 22 characters, so the
                    // index offset matches.
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
                    if ((sender as TextBox).Text != oldValue)
                    {
                        short outValue;
                        if (short.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.ALARM_LEVEL_MAX[index] = outValue;
                        }
                        else
                        {
                            Data.ALARM_LEVEL_MAX[index] = 0;
                        }
                        Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Unblocked;
                    }
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TICJC_OFFSET"))
                {
                    // The junction offset is a single value, so no index is parsed; the branch
                    // logic matches the per-channel ones.
                    if (oldValue != (sender as TextBox).Text)
                    {
                        short outValue;
                        if (short.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.CJC_OFFSET = outValue;
                        }
                        else
                        {
                            Data.CJC_OFFSET = 0;
                        }
                        Data.CJC_OFFSET_State = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.CJC_OFFSET_State = FieldStatus.Unblocked;
                    }
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TICJC_SET"))
                {
                    // Same for the constant junction value, stored in Data.CJC_SET.
                    if (oldValue != (sender as TextBox).Text)
                    {
                        short outValue;
                        if (short.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.CJC_SET = outValue;
                        }
                        else
                        {
                            Data.CJC_SET = 0;
                        }
                        Data.CJC_SET_State = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.CJC_SET_State = FieldStatus.Unblocked;
                    }
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARMOUT_LEVEL"))
                {
                    // Index taken from character 21, after the prefix MOD6TI_ALARMOUT_LEVEL; only
                    // 0 and 1 exist.
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(21, 1), 16);
                    if (oldValue != (sender as TextBox).Text)
                    {
                        short outValue;
                        if (short.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.ALARMOUT_LEVEL[index] = outValue;
                        }
                        else
                        {
                            Data.ALARMOUT_LEVEL[index] = 0;
                        }
                        Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Unblocked;
                    }
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARMOUT_HYSTERESIS"))
                {
                    // Index taken from character 26, after the prefix MOD6TI_ALARMOUT_HYSTERESIS.
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(26, 1), 16);
                    if (oldValue != (sender as TextBox).Text)
                    {
                        ushort outValue;
                        // Hysteresis is unsigned: "-5" fails to parse and becomes 0, while values
                        // up to 65535 are accepted.
                        if (ushort.TryParse((sender as TextBox).Text, out outValue))
                        {
                            Data.ALARMOUT_HYSTERESIS[index] = outValue;
                        }
                        else
                        {
                            Data.ALARMOUT_HYSTERESIS[index] = 0;
                        }

                        Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Unblocked;
                    }
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_FILTER"))
                {
                    // The filter falls back to 1 rather than 0 for both bad text and out-of-range
                    // numbers.
                    if (oldValue != (sender as TextBox).Text)
                    {
                        ushort resValue;
                        if (ushort.TryParse((sender as TextBox).Text, out resValue))
                        {
                            // Example: "7" stores 7; "15" or "0" stores 1; "x" also stores 1
                            // through the else branch below.
                            if (resValue >= 1 && resValue <= 10)
                            {
                                Data.FILTER = resValue;
                            }
                            else
                            {
                                Data.FILTER = 1;
                            }
                        }
                        else
                        {
                            Data.FILTER = 1;
                        }
                        Data.FILTER_State = FieldStatus.Changed;
                    }
                    else
                    {
                        Data.FILTER_State = FieldStatus.Unblocked;
                    }
                }
            }
        } 

        /// <summary>
        /// Runs when a box gains focus. It records the current text as oldValue and marks the field
        /// Blocked, so read6TIModule stops overwriting it while the user types; tb_Leave later
        /// resolves Blocked into Changed or Unblocked.
        /// </summary>
        private static void tb_Enter(object sender, EventArgs e)
        {
            // Logs every box name on focus, whether paused or not, and including boxes no branch
            // below handles.
            Console.Out.WriteLine((sender as TextBox).Name);
            if (!ModbusModule.Paused)
            {
                if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARM_LEVEL_MIN"))
                {
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
                    // If an earlier edit is still Changed and not yet written, oldValue is set to
                    // null so that Leave keeps the field Changed even when the text stays the
                    // same.
                    oldValue = Data.ALARM_LEVEL_MIN_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    // Blocked also covers a Changed field: write6TIModule sends only Changed
                    // fields, so this pending write waits until Leave marks it Changed again.
                    Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARM_LEVEL_MAX"))
                {
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
                    oldValue = Data.ALARM_LEVEL_MAX_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TICJC_OFFSET"))
                {
                    oldValue = Data.CJC_OFFSET_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.CJC_OFFSET_State = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TICJC_SET"))
                {
                    oldValue = Data.CJC_SET_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.CJC_SET_State = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARMOUT_LEVEL"))
                {
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(21, 1), 16);
                    oldValue = Data.ALARMOUT_LEVEL_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.ALARMOUT_LEVEL_State[index] = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_ALARMOUT_HYSTERESIS"))
                {
                    int index = Convert.ToByte((sender as TextBox).Name.Substring(26, 1), 16);
                    oldValue = Data.ALARMOUT_HYSTERESIS_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.ALARMOUT_HYSTERESIS_State[index] = FieldStatus.Blocked;
                }
                else if ((sender as TextBox).Name.StartsWith("MOD6TI_FILTER"))
                {
                    oldValue = Data.FILTER_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                    Data.FILTER_State = FieldStatus.Blocked;
                }
            }
        }

        /// <summary>
        /// Opens the input configuration dialog for one channel. While paused, it edits only the
        /// temp arrays; otherwise it blocks both Data fields while the modal dialog is open, so
        /// reads cannot replace them, and then marks them Changed on OK or Unblocked on cancel.
        /// </summary>
        private static void b_Click(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;
            // The button name ends in the channel digit, e.g. MOD6TIcfg3 gives 3; it is parsed as
            // hex, which for 0 to 5 matches decimal.
            ushort index = Convert.ToUInt16(btnSender.Name.Substring(btnSender.Name.Length - 1, 1), 16);

            // The offline values seed the dialog, so repeated edits while paused start from the
            // last accepted result or the loaded XML.
            if (ModbusModule.Paused)
            {
                using TEConfiguration inputConfiguration = new TEConfiguration(tempInputCfg[index], tempInputResistance[index]);
                if(inputConfiguration.ShowDialog() == DialogResult.OK)
                {
                    tempInputCfg[index] = inputConfiguration.InputCfg;
                    tempInputResistance[index] = inputConfiguration.InputResistance;
                }
            }
            else
            {
                using TEConfiguration inputConfiguration = new TEConfiguration(Data.INPUT_CFG[index], Data.INPUT_RESISTANCE[index]);
                // Both fields are blocked after the dialog is built from Data but before it is
                // shown, so the dialog starts from the values read last.
                Data.INPUT_CFG_State[index] = FieldStatus.Blocked;
                Data.INPUT_RESISTANCE_State[index] = FieldStatus.Blocked;
                // ShowDialog blocks until the dialog closes; the using declaration disposes the
                // form when this block ends.
                if(inputConfiguration.ShowDialog() == DialogResult.OK)
                {
                    Data.INPUT_CFG[index] = inputConfiguration.InputCfg;
                    // Each value is set before its state becomes Changed, so write6TIModule never
                    // sends a Changed field before its new value is in place.
                    Data.INPUT_CFG_State[index] = FieldStatus.Changed;
                    Data.INPUT_RESISTANCE[index] = inputConfiguration.InputResistance;
                    Data.INPUT_RESISTANCE_State[index] = FieldStatus.Changed;
                }
                else
                {
                    // Cancelling releases both fields without changing them, letting reads refresh
                    // them.
                    Data.INPUT_CFG_State[index] = FieldStatus.Unblocked;
                    Data.INPUT_RESISTANCE_State[index] = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Same pattern as b_Click for the two alarm output configurations: temp array while
        /// paused, otherwise Blocked during the dialog, then Changed on OK or Unblocked on cancel.
        /// </summary>
        private static void btn_Click(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;
            // MOD6TI_ALARMOUT_CFG0 and CFG1 give index 0 and 1.
            ushort index = Convert.ToUInt16(btnSender.Name.Substring(btnSender.Name.Length - 1, 1), 16);

            if (ModbusModule.Paused)
            {
                using TEAConfiguration alarmoutConfiguration = new TEAConfiguration(tempAlarmoutConfig[index]);
                if (alarmoutConfiguration.ShowDialog() == DialogResult.OK)
                {
                    tempAlarmoutConfig[index] = alarmoutConfiguration.AlarmoutCfg;
                }
            }
            else
            {
                using TEAConfiguration alarmoutConfiguration = new TEAConfiguration(Data.ALARMOUT_CFG[index]);
                // Blocked while the dialog is open so a read cannot change ALARMOUT_CFG under it.
                Data.ALARMOUT_CFG_State[index] = FieldStatus.Blocked;
                if (alarmoutConfiguration.ShowDialog() == DialogResult.OK)
                {
                    Data.ALARMOUT_CFG[index] = alarmoutConfiguration.AlarmoutCfg;
                    Data.ALARMOUT_CFG_State[index] = FieldStatus.Changed;
                }
                else
                {
                    Data.ALARMOUT_CFG_State[index] = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Applies a check box change to Data unless paused. OUTPUT_ALARM boxes set or clear one
        /// bit of the OutputAlarm byte, and ALARM_CFG boxes set their channel's value to 1 or 0;
        /// each marks the field Changed for the next write.
        /// </summary>
        private static void cb_CheckedChanged(object sender, EventArgs e)
        {
            if (!ModbusModule.Paused)
            {
                if ((sender as CheckBox).Name.StartsWith("MOD6TI_OUTPUT_ALARM"))
                {
                    // The digit after the 19-character prefix is parsed as decimal, giving 0 to 7
                    // across the channel boxes and the two alarm output boxes.
                    int index = Convert.ToInt32((sender as CheckBox).Name.Substring(19, 1));
                    // Blocked while the mask is modified so a read in between cannot replace it.
                    Data.OutputAlarm_State = FieldStatus.Blocked;
                    if ((sender as CheckBox).Checked)
                    {
                        // Example: with OutputAlarm 0x05, checking channel 3 gives 0x05 | 0x08 =
                        // 0x0D; unchecking channel 0 in the else branch gives 0x05 & ~0x01 = 0x04.
                        Data.OutputAlarm |= (byte)(1 << index);
                    }
                    else
                    {
                        Data.OutputAlarm &= (byte) ~(1 << index);
                    }

                    // The whole byte is marked Changed, so write6TIModule sends all eight bits,
                    // including ones other boxes set.
                    Data.OutputAlarm_State = FieldStatus.Changed;
                }
                else if ((sender as CheckBox).Name.StartsWith("MOD6TI_ALARM_CFG"))
                {
                    // The digit after the 16-character prefix MOD6TI_ALARM_CFG gives the channel,
                    // 0 to 5.
                    int index = Convert.ToInt32((sender as CheckBox).Name.Substring(16, 1));
                    Data.ALARM_CFG_State[index] = FieldStatus.Blocked;
                    if ((sender as CheckBox).Checked)
                    {
                        Data.ALARM_CFG[index] = 1;
                    }
                    else
                    {
                        Data.ALARM_CFG[index] = 0;
                    }

                    Data.ALARM_CFG_State[index] = FieldStatus.Changed;
                }
            }
        }

        /// <summary>
        /// Reads each register block from the device and copies values into Data only for fields
        /// whose state is Unblocked, so Blocked and Changed fields keep the user's values. When
        /// ReadDevice returns null, that block is skipped and the earlier values stay; the other
        /// blocks are still read.
        /// </summary>
        public static void read6TIModule(ModbusModule mm)
        {
            byte[] value;

            // One byte from 0x64 goes to Data.Inputs; every later read passes a byte count of 2
            // per 16-bit value.
            value = mm.ReadDevice(0x64, 1);
            if (value != null)
            {
                if (Data.Inputs_State == FieldStatus.Unblocked)
                {
                    Data.Inputs = value[0];
                }
            }

            // Only the low byte of 0x66 is kept, matching the byte-sized OutputAlarm;
            // write6TIModule sends it back as two bytes to the same address.
            value = mm.ReadDevice(0x66, 1);
            if (value != null)
            {
                if (Data.OutputAlarm_State == FieldStatus.Unblocked)
                {
                    Data.OutputAlarm = value[0];
                }
            }

            // Addresses step by 2 per value, forming contiguous blocks: 0x68–0x73 six inputs, 0x74
            // two outputs, 0x78 and 0x7A single values, 0x7C and 0x88 six alarm levels each, 0x94
            // six alarm configs.
            value = mm.ReadDevice(0x68, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.Temp_AIN_State[i] == FieldStatus.Unblocked)
                    {
                        // BitConverter uses the host's byte order; on a little-endian machine
                        // value[i*2] is the low byte of value i.
                        Data.Temp_AIN[i] = BitConverter.ToInt16(value, i * 2);
                    }
                }
            }

            // Two 16-bit values for the alarm output current values, 4 bytes from 0x74.
            value = mm.ReadDevice(0x74, 4);
            if (value != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_AIN_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_AIN[i] = BitConverter.ToInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0x78, 2);
            if (value != null)
            {
                if (Data.CJC_TEMP_State == FieldStatus.Unblocked)
                {
                    Data.CJC_TEMP = BitConverter.ToInt16(value, 0);
                }
            }

            value = mm.ReadDevice(0x7A, 2);
            if (value != null)
            {
                if (Data.SOURCE_CURRENT_State == FieldStatus.Unblocked)
                {
                    // The current is decoded unsigned, unlike the signed junction temperature just
                    // above.
                    Data.SOURCE_CURRENT = BitConverter.ToUInt16(value, 0);
                }
            }

            value = mm.ReadDevice(0x7C, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_LEVEL_MAX[i] = BitConverter.ToInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0x88, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_LEVEL_MIN[i] = BitConverter.ToInt16(value, i * 2);
                    }
                }
            }

            // ALARM_CFG is decoded as a full 16-bit word, though the UI check boxes only ever
            // write 1 or 0.
            value = mm.ReadDevice(0x94, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARM_CFG[i] = BitConverter.ToUInt16(value, i * 2);
                    }
                }
            }

            // From 0xA0 on, the settings blocks match the addresses write6TIModule writes: 0xA0,
            // 0xA2, 0xA4, 0xB0, 0xB4, 0xB8 and 0xBC.
            value = mm.ReadDevice(0xA0, 2);
            if (value != null)
            {
                if (Data.CJC_SET_State == FieldStatus.Unblocked)
                {
                    Data.CJC_SET = BitConverter.ToInt16(value, 0);
                }
            }

            value = mm.ReadDevice(0xA2, 2);
            if (value != null)
            {
                if (Data.CJC_OFFSET_State == FieldStatus.Unblocked)
                {
                    Data.CJC_OFFSET = BitConverter.ToInt16(value, 0);
                }
            }

            value = mm.ReadDevice(0xA4, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.INPUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.INPUT_CFG[i] = BitConverter.ToUInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0xB0, 4);
            if (value != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_CFG[i] = BitConverter.ToUInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0xB4, 4);
            if (value != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_LEVEL[i] = BitConverter.ToInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0xB8, 4);
            if (value != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                    {
                        Data.ALARMOUT_HYSTERESIS[i] = BitConverter.ToUInt16(value, i * 2);
                    }
                }
            }

            value = mm.ReadDevice(0xBC, 12);
            if (value != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (Data.INPUT_RESISTANCE_State[i] == FieldStatus.Unblocked)
                    {
                        Data.INPUT_RESISTANCE[i] = BitConverter.ToUInt16(value, i * 2);
                    }
                }
            }

            // The filter register sits at 0x12, apart from the other blocks, and is read last.
            value = mm.ReadDevice(0x12, 2);
            if (value != null)
            {
                if (Data.FILTER_State == FieldStatus.Unblocked)
                {
                    Data.FILTER = BitConverter.ToUInt16(value, 0);
                }
            }
        }

        /// <summary>
        /// Marks every field marked Changed Unblocked so polling resumes, then sends it as a single
        /// 16-bit register. Register address = block base + index*2; for example, ALARM_LEVEL_MIN
        /// of channel 3 goes to 0x88 + 3*2 = 0x8E. The outer loop repeats while any field is still
        /// Changed, which catches edits the UI thread marks Changed while a pass is in progress.
        /// Any field added here must also be added to the loop condition, or a late change to it
        /// will wait for the next call.
        /// </summary>
        public static void write6TIModule(ModbusModule mm)
        {
            do
            {
                // One two-byte buffer is reused for every write in the pass; each value written
                // must be a 16-bit type, because a wider one would not fit and CopyTo would throw.
                byte[] value = new byte[2];
                if (Data.OutputAlarm_State == FieldStatus.Changed)
                {
                    Data.OutputAlarm_State = FieldStatus.Unblocked;
                    // OutputAlarm is a byte, so it is widened to short to fill both bytes, with
                    // the mask in the low byte on a little-endian host.
                    BitConverter.GetBytes((short) Data.OutputAlarm).CopyTo(value, 0);
                    mm.WriteDevice(0x66, value);
                }

                for (uint i = 0; i < 6; i++)
                {
                    if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_LEVEL_MAX[i]).CopyTo(value, 0);
                        // i is uint to match the address arithmetic; channel 5 of the maximum
                        // block goes to 0x7C + 10 = 0x86.
                        mm.WriteDevice(0x7C + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 6; i++)
                {
                    if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_LEVEL_MIN[i]).CopyTo(value, 0);
                        mm.WriteDevice(0x88 + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 6; i++)
                {
                    if (Data.ALARM_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARM_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARM_CFG[i]).CopyTo(value, 0);
                        mm.WriteDevice(0x94 + (i * 2), value);
                    }
                }

                if (Data.CJC_SET_State == FieldStatus.Changed)
                {
                    Data.CJC_SET_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.CJC_SET).CopyTo(value, 0);
                    mm.WriteDevice(0xA0, value);
                }

                if (Data.CJC_OFFSET_State == FieldStatus.Changed)
                {
                    Data.CJC_OFFSET_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.CJC_OFFSET).CopyTo(value, 0);
                    mm.WriteDevice(0xA2, value);
                }

                for (uint i = 0; i < 6; i++)
                {
                    if (Data.INPUT_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.INPUT_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.INPUT_CFG[i]).CopyTo(value, 0);
                        mm.WriteDevice(0xA4 + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_CFG_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_CFG[i]).CopyTo(value, 0);
                        // Alarm output configs go to 0xB0 and 0xB2, the addresses read6TIModule
                        // decodes them from.
                        mm.WriteDevice(0xB0 + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_LEVEL_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_LEVEL[i]).CopyTo(value, 0);
                        mm.WriteDevice(0xB4 + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 2; i++)
                {
                    if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Changed)
                    {
                        Data.ALARMOUT_HYSTERESIS_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.ALARMOUT_HYSTERESIS[i]).CopyTo(value, 0);
                        mm.WriteDevice(0xB8 + (i * 2), value);
                    }
                }

                for (uint i = 0; i < 6; i++)
                {
                    if (Data.INPUT_RESISTANCE_State[i] == FieldStatus.Changed)
                    {
                        Data.INPUT_RESISTANCE_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.INPUT_RESISTANCE[i]).CopyTo(value, 0);
                        // The last per-channel block: resistance for channel 5 goes to 0xBC + 10 =
                        // 0xC6.
                        mm.WriteDevice(0xBC + (i * 2), value);
                    }
                }

                if (Data.FILTER_State == FieldStatus.Changed)
                {
                    Data.FILTER_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.FILTER).CopyTo(value, 0);
                    // The filter goes to 0x12, the address it is read from, outside the main
                    // register range.
                    mm.WriteDevice(0x12, value);
                }
            } while (Data.OutputAlarm_State == FieldStatus.Changed ||
                        Data.INPUT_CFG_State[0] == FieldStatus.Changed ||    Data.INPUT_CFG_State[1] == FieldStatus.Changed ||
                        Data.INPUT_CFG_State[2] == FieldStatus.Changed ||    Data.INPUT_CFG_State[3] == FieldStatus.Changed ||
                        Data.INPUT_CFG_State[4] == FieldStatus.Changed ||    Data.INPUT_CFG_State[5] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MAX_State[0] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MAX_State[1] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MAX_State[2] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MAX_State[3] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MAX_State[4] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MAX_State[5] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MIN_State[0] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MIN_State[1] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MIN_State[2] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MIN_State[3] == FieldStatus.Changed ||
                        Data.ALARM_LEVEL_MIN_State[4] == FieldStatus.Changed ||  Data.ALARM_LEVEL_MIN_State[5] == FieldStatus.Changed ||
                        Data.ALARM_CFG_State[0] == FieldStatus.Changed ||        Data.ALARM_CFG_State[1] == FieldStatus.Changed ||
                        Data.ALARM_CFG_State[2] == FieldStatus.Changed ||        Data.ALARM_CFG_State[3] == FieldStatus.Changed ||
                        Data.ALARM_CFG_State[4] == FieldStatus.Changed ||        Data.ALARM_CFG_State[5] == FieldStatus.Changed ||
                        Data.CJC_SET_State == FieldStatus.Changed ||             Data.CJC_OFFSET_State == FieldStatus.Changed ||
                        Data.ALARMOUT_CFG_State[0] == FieldStatus.Changed ||     Data.ALARMOUT_CFG_State[1] == FieldStatus.Changed ||
                        Data.ALARMOUT_LEVEL_State[0] == FieldStatus.Changed ||   Data.ALARMOUT_LEVEL_State[1] == FieldStatus.Changed ||
                        Data.ALARMOUT_HYSTERESIS_State[0] == FieldStatus.Changed || Data.ALARMOUT_HYSTERESIS_State[1] == FieldStatus.Changed ||
                        Data.INPUT_RESISTANCE_State[0] == FieldStatus.Changed || Data.INPUT_RESISTANCE_State[1] == FieldStatus.Changed ||
                        Data.INPUT_RESISTANCE_State[2] == FieldStatus.Changed || Data.INPUT_RESISTANCE_State[3] == FieldStatus.Changed ||
                        Data.INPUT_RESISTANCE_State[4] == FieldStatus.Changed || Data.INPUT_RESISTANCE_State[5] == FieldStatus.Changed ||
                        Data.FILTER_State == FieldStatus.Changed);
        }

        /// <summary>
        /// Saves the configuration as an MOD6TI element with six Config elements, then
        /// ConstantValue, Offset and Filter, then two Alarm elements. Dialog-set values come from
        /// the temp arrays while paused and from Data otherwise; typed values and check boxes come
        /// straight from the panel's controls, so unsaved text in a box is saved as shown.
        /// </summary>
        public static void writeConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD6TI");
            for (int i = 0; i < 6; i++)
            {
                writer.WriteStartElement(string.Format("Config{0}", i));

                // Paused means the dialogs have been editing the temp arrays, so those hold the
                // values the user sees.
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

                // Controls.Find with true searches nested containers too; [0] assumes
                // CreateComponents created the control, and throws if it did not.
                writer.WriteElementString(string.Format("AlarmMin{0}", i), (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MIN{0:X}", i), true)[0] as TextBox).Text);
                writer.WriteElementString(string.Format("AlarmMax{0}", i), (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MAX{0:X}", i), true)[0] as TextBox).Text);
                // The check box state is written as "1" or "0", which readConfiguration compares
                // with 1.
                writer.WriteElementString(string.Format("AlarmActive{0}", i), (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_CFG{0:X}", i), true)[0] as CheckBox).Checked ? "1" : "0" );
                writer.WriteEndElement();
            }
            // Text is saved as typed, not as parsed, so invalid input is written to the file
            // unchanged.
            writer.WriteElementString(string.Format("ConstantValue"), (controlPlace.Controls.Find(string.Format("MOD6TICJC_SET"), true)[0] as TextBox).Text);
            writer.WriteElementString(string.Format("Offset"), (controlPlace.Controls.Find(string.Format("MOD6TICJC_OFFSET"), true)[0] as TextBox).Text);
            writer.WriteElementString("Filter", (controlPlace.Controls.Find(string.Format("MOD6TI_FILTER"), true)[0] as TextBox).Text);

            // Output names here use plain {0}, giving MOD6TI_ALARMOUT_LEVEL0 and 1, the same names
            // CreateComponents creates.
            for (int i = 0; i < 2; i++)
            {
                writer.WriteStartElement(string.Format("Alarm{0}", i));

                if (ModbusModule.Paused)
                {
                    writer.WriteElementString(string.Format("AlarmConfig{0}", i), tempAlarmoutConfig[i].ToString());
                }
                else
                {
                    writer.WriteElementString(string.Format("AlarmConfig{0}", i), Data.ALARMOUT_CFG[i].ToString());
                }

                writer.WriteElementString(string.Format("AlarmLevel{0}", i), (controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text);
                writer.WriteElementString(string.Format("Hysteresis{0}", i), (controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Loads a file written by writeConfiguration into the temp arrays and the panel's
        /// controls, not into Data; writeModuleControls must follow to push the values to Data and
        /// mark them for writing.
        /// </summary>
        public static void readConfiguration(XmlReader reader)
        {
            try
            {
                for (int i = 0; i < 6; i++)
                {
                    // ReadToFollowing moves only forward, so elements must appear in the same
                    // order writeConfiguration writes them; a missing one leaves the reader at the
                    // end, and the next content read throws.
                    reader.ReadToFollowing(string.Format("TemperatureConfig{0}", i));
                    // Convert.ToUInt16 throws OverflowException for a negative value or one above
                    // 65535, which ends the load through the catch below.
                    tempInputCfg[i] =  Convert.ToUInt16(reader.ReadElementContentAsInt());

                    reader.ReadToFollowing(string.Format("ResistanceConfig{0}", i));
                    tempInputResistance[i] =  Convert.ToUInt16(reader.ReadElementContentAsInt());

                    // Text values are copied into the boxes as strings without checks; parsing
                    // happens later in writeModuleControls.
                    reader.ReadToFollowing(string.Format("AlarmMin{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                    reader.ReadToFollowing(string.Format("AlarmMax{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                    // Setting Checked raises cb_CheckedChanged when the state actually changes; if
                    // not paused, that also updates ALARM_CFG in Data and marks it Changed.
                    reader.ReadToFollowing(string.Format("AlarmActive{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked = reader.ReadElementContentAsInt() == 1 ? true : false;
                }

                reader.ReadToFollowing(string.Format("ConstantValue"));
                (controlPlace.Controls.Find(string.Format("MOD6TICJC_SET"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                reader.ReadToFollowing(string.Format("Offset"));
                (controlPlace.Controls.Find(string.Format("MOD6TICJC_OFFSET"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                // The filter text is loaded unchecked; the 1 to 10 range is enforced only when
                // writeModuleControls parses it.
                reader.ReadToFollowing("Filter");
                (controlPlace.Controls.Find(string.Format("MOD6TI_FILTER"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                for (int i = 0; i < 2; i++)
                {
                    reader.ReadToFollowing(string.Format("AlarmConfig{0}", i));
                    // Alarm output configs go into the temp array even when not paused, so they
                    // reach Data only through writeModuleControls.
                    tempAlarmoutConfig[i] =  Convert.ToUInt16(reader.ReadElementContentAsInt());

                    reader.ReadToFollowing(string.Format("AlarmLevel{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                    reader.ReadToFollowing(string.Format("Hysteresis{0}", i));
                    (controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                }
            }
            catch (Exception)
            {
                // Logs a marker and rethrows the original exception, so the caller sees the
                // failure and its stack trace is kept.
                Console.Out.WriteLine("NOT FOUND");
                throw;

            }
        }

        /// <summary>
        /// Copies the whole offline configuration into Data: dialog values from the temp arrays,
        /// the rest parsed from the panel's text boxes and check boxes with 0 as the fallback. It
        /// then marks every setting Changed, so the next write6TIModule sends all of them.
        /// </summary>
        public static void writeModuleControls()
        {
            for (int i = 0; i < 6; i++)
            {
                // The temp arrays are copied whether or not the module is paused, so values chosen
                // in dialogs while not paused, which went straight into Data, are replaced by the
                // temp copies here.
                Data.INPUT_CFG[i] = tempInputCfg[i];
                Data.INPUT_RESISTANCE[i] = tempInputResistance[i];

                short outValue;
                // Same parse rule as tb_Leave: text outside the short range or not numeric becomes
                // 0.
                if(short.TryParse((controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text, out outValue))
                {
                    Data.ALARM_LEVEL_MIN[i] = outValue;
                }
                else
                {
                    Data.ALARM_LEVEL_MIN[i] = 0;
                }

                if(short.TryParse((controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text, out outValue))
                {
                    Data.ALARM_LEVEL_MAX[i] = outValue;
                }
                else
                {
                    Data.ALARM_LEVEL_MAX[i] = 0;
                }
                // Data.ALARM_CFG is set from the check box directly, regardless of what the device
                // last reported.
                if ((controlPlace.Controls.Find(string.Format("MOD6TI_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked)
                {
                    Data.ALARM_CFG[i] = 1;
                }
                else
                {
                    Data.ALARM_CFG[i] = 0;
                }
            }

            short cjcValue;
            if(short.TryParse((controlPlace.Controls.Find(string.Format("MOD6TICJC_SET"), true)[0] as TextBox).Text, out cjcValue))
            {
                Data.CJC_SET = cjcValue;
            }
            else
            {
                Data.CJC_SET = 0;
            }

            if(short.TryParse((controlPlace.Controls.Find(string.Format("MOD6TICJC_OFFSET"), true)[0] as TextBox).Text, out cjcValue))
            {
                Data.CJC_OFFSET = cjcValue;
            }
            else
            {
                Data.CJC_OFFSET = 0;
            }

            ushort filterValue;
            if(ushort.TryParse((controlPlace.Controls.Find(string.Format("MOD6TI_FILTER"), true)[0] as TextBox).Text, out filterValue) && filterValue >= 1 && filterValue <= 10)
            {
                Data.FILTER = filterValue;
            }
            else
            {
                // Unparsable or out-of-range filter text becomes 1, the same fallback tb_Leave uses.
                Data.FILTER = 1;
            }

            for (int i = 0; i < 2; i++)
            {
                // The alarm output config comes only from the temp array, filled by btn_Click
                // while paused or by readConfiguration.
                Data.ALARMOUT_CFG[i] = tempAlarmoutConfig[i];

                short levelValue;
                if(short.TryParse((controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text, out levelValue))
                {
                    Data.ALARMOUT_LEVEL[i] = levelValue;
                }
                else
                {
                    Data.ALARMOUT_LEVEL[i] = 0;
                }

                ushort hysteresisValue;
                // Hysteresis parses unsigned, as in tb_Leave, so negative text becomes 0.
                if(ushort.TryParse((controlPlace.Controls.Find(string.Format("MOD6TI_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text, out hysteresisValue))
                {
                    Data.ALARMOUT_HYSTERESIS[i] = hysteresisValue;
                }
                else
                {
                    Data.ALARMOUT_HYSTERESIS[i] = 0;
                }
            }

            // Marking is done after all values are stored, so a write pass never sees a Changed
            // field before its new value is in place.
            for (int i = 0; i < 6; i++)
            {
                Data.INPUT_CFG_State[i] = FieldStatus.Changed;
                Data.INPUT_RESISTANCE_State[i] = FieldStatus.Changed;
                Data.ALARM_CFG_State[i] = FieldStatus.Changed;
                Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Changed;
                Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Changed;
            }

            for (int i = 0; i < 2; i++)
            {
                Data.ALARMOUT_CFG_State[i] = FieldStatus.Changed;
                Data.ALARMOUT_LEVEL_State[i] = FieldStatus.Changed;
                Data.ALARMOUT_HYSTERESIS_State[i] = FieldStatus.Changed;
            }
            // OutputAlarm is not marked, so its bits are left as they were and are not sent by
            // this path.
            Data.CJC_SET_State = FieldStatus.Changed;
            Data.CJC_OFFSET_State = FieldStatus.Changed;
            Data.FILTER_State = FieldStatus.Changed;
        }
    }
}
