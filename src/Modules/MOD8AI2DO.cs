/*
 * Builds the WinForms panel for a Modbus module with eight analog input channels and two alarm
 * outputs, and keeps the shared Data object in step with both the controls and the device
 * registers. Each editable value carries a FieldStatus. Enter handlers set it to Blocked so
 * Read8AI2DOModule stops overwriting it, Leave and CheckedChanged handlers store the new value and
 * set Changed, and Write8AI2DOModule sends every Changed value to its register and returns the
 * field to Unblocked. While ModbusModule.Paused is set, the handlers leave Data alone. The
 * controls are then saved or loaded as XML by WriteConfiguration and ReadConfiguration, and
 * WriteModuleControls pushes them into Data in one step, marking each field Changed.
 * CreateComponents must run first, since the other methods find controls by name under the panel
 * it stores.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD8AI2DO
    {
    /// <summary>
    /// Register addresses on the device. Per-channel blocks hold one 16-bit value per channel and
    /// step by 2 per value, so eight values span 16 addresses: ALARM_LEVEL_MAX starts at 124 and
    /// ALARM_LEVEL_MIN at 124 + 16 = 140. Write8AI2DOModule adds i * 2 to these bases and
    /// Read8AI2DOModule decodes byte offsets i * 2, so both depend on this spacing.
    /// </summary>
    private const uint REG_FILTER = 18;
    private const uint REG_INPUTS = 100;
    private const uint REG_OUTPUT_STATUS = 102;
    private const uint REG_AINPUTS = 104;
    private const uint REG_ALARMOUT_AIN = 120;
    private const uint REG_ALARM_LEVEL_MAX = 124;
    private const uint REG_ALARM_LEVEL_MIN = 140;
    private const uint REG_ALARM_CFG = 156;
    private const uint REG_INPUT_CFG = 172;
    private const uint REG_ALARMOUT_CFG = 188;
    private const uint REG_ALARMOUT_LEVEL = 192;
    private const uint REG_ALARMOUT_HYSTERESIS = 196;

    /// <summary>
    /// Root panel passed to CreateComponents. The configuration methods look up controls under it
    /// with Controls.Find(...)[0], so they need CreateComponents to have run; otherwise they fail
    /// on a null reference or an empty result.
    /// </summary>
    private static Control controlPlace;


    /// <summary>
    /// Alarm-output configuration words for outputs 0 and 1, used while ModbusModule.Paused is set.
    /// Btn_Click edits them, ReadConfiguration loads them, WriteConfiguration saves them and
    /// WriteModuleControls copies them into Data.ALARMOUT_CFG.
    /// </summary>
    static ushort[] tempAlarmout = new ushort[2];

    /// <summary>
    /// Value a control held when it gained focus, shared by every Enter/Leave handler since only
    /// one control has focus at a time. Leave compares against it to choose between Changed and
    /// Unblocked; null means an edit was already pending, so any text counts as a change and the
    /// pending value is kept.
    /// </summary>
    private static string oldValue;


    /// <summary>
    /// Shared values and FieldStatus flags: Read8AI2DOModule and the UI handlers fill it, and
    /// Write8AI2DOModule drains it. The volatile modifier covers only the reference held in this
    /// field.
    /// </summary>
    public static volatile MOD8AI2DOData Data = new MOD8AI2DOData();


    /// <summary>
    /// Builds three tables on place: the per-channel grid, the alarm-output group and the filter
    /// box. Controls are named with an index suffix that the handlers and configuration methods
    /// parse back, so renaming a control or changing its format string breaks those lookups.
    /// </summary>
    public static void CreateComponents(Control place)
    {

        // A click on empty space asks the clicked container for focus. Values are committed only
        // in the Leave handlers, so moving focus away from an edited field is what ends the edit.
        place.Click += ((sender, args) => { (sender as Control).Focus(); });
        controlPlace = place;
        #region Inputs
        // Per-channel grid: rows 0 and 1 hold headers, rows 2 to 9 hold channels 0 to 7. Columns
        // are input state, input mode, register value, value, alarm MIN, alarm MAX, remember alarm
        // and alarm state.
        TableLayoutPanel tlp = new TableLayoutPanel
        {
            Name = "tlp",
            AutoSize = true,
            ColumnCount = 8,
        };
        #region Columns
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        #endregion
        tlp.Padding = new Padding(1);
        tlp.Location = new Point(10, 15);
        #region Rows
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        tlp.RowStyles.Add(new RowStyle());
        #endregion
        tlp.Click += ((sender, args) => { (sender as Control).Focus(); });
        place.Controls.Add(tlp);
        // Channel i goes in row i + 2. Names use the 0-based index while the caption shows i + 1,
        // so the row labelled channel 1 is index 0. Formatting with {0:X} gives the same digit as
        // {0} for 0 to 9, which is why some lookups use one form and some the other.
        for (int i = 0; i < 8; i++)
        {
            // Input-state indicator; no handler is attached, so clicking it does not touch Data.
            CheckBox checkbox = new CheckBox
            {
                Name = string.Format("MOD8AI2DOcbI{0:X}", i),
                    Anchor = AnchorStyles.None,
                    Text = string.Format("Kanał {0}", i + 1),
                    AutoSize = true,
                    CheckAlign = ContentAlignment.MiddleRight,
                    FlatStyle = FlatStyle.Flat,
            };

            tlp.Controls.Add(checkbox, 0, i + 2);
            // Input mode list. The item position is the value stored in Data.INPUT_CFG and sent to
            // REG_INPUT_CFG, so the items must keep this order: index 0 is off, index 5 is 4 mA to
            // 20 mA.
            ComboBox cb = new ComboBox
            {
                Name = string.Format("MOD8AI2DOcfg{0}", i),
                Anchor = AnchorStyles.None,
                FlatStyle = FlatStyle.Flat,
                DropDownStyle = ComboBoxStyle.DropDownList,
            };
            cb.Items.Add("Wyłączony");
            cb.Items.Add("Wejście 0V do 10V");
            cb.Items.Add("Wejście -10V do 10V");
            cb.Items.Add("Wejście 0V do 1V");
            cb.Items.Add("Wejście -1V do 1V");
            cb.Items.Add("Wejście 4mA do 20mA");
            cb.Items.Add("Wejście 0mA do 20mA");
            cb.Items.Add("Wejście -20mA do 20mA");
            // Preselected to index 1, so SelectedItem is set when Type_Enter and Type_Leave first
            // read it.
            cb.SelectedIndex = 1;
            cb.Width = 130;
            // Type_Enter blocks reads for this channel's mode, and Type_Leave decides whether the
            // choice is sent.
            cb.Enter += Type_Enter;
            cb.Leave += Type_Leave;
            tlp.Controls.Add(cb, 1, i + 2);
            // Register-value box for the channel. It has no Enter/Leave handlers, so typing here
            // is not sent to the device.
            TextBox t = new TextBox
            {
                Size = new Size(50, 20),
                    Name = string.Format("MOD8AI2DON{0:X}", i),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle,
            };
            tlp.Controls.Add(t, 2, i + 2);
            // Value label for the channel, starting at 0.
            Label l = new Label
            {
                AutoSize = true,
                    Name = string.Format("MOD8AI2DONValue{0}", i),
                    Text = "0",
                    Anchor = AnchorStyles.None,
            };
            tlp.Controls.Add(l, 3, i + 2);

            // MIN alarm level box. Tb_Leave parses it as a signed 16-bit value into
            // Data.ALARM_LEVEL_MIN, and text that does not parse becomes 0.
            t = new TextBox
            {
                Size = new Size(80, 30),
                    Name = string.Format("MOD8AI2DO_ALARM_LEVEL_MIN{0:X}", i),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle,
            };
            t.Enter += Tb_Enter;
            t.Leave += Tb_Leave;
            tlp.Controls.Add(t, 4, i + 2);

            t = new TextBox
            {
                Size = new Size(80, 30),
                    Name = string.Format("MOD8AI2DO_ALARM_LEVEL_MAX{0:X}", i),
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle,
            };
            t.Enter += Tb_Enter;
            t.Leave += Tb_Leave;
            tlp.Controls.Add(t, 5, i + 2);

            // Remember-alarm checkbox; Cb_CheckedChanged stores 1 or 0 in Data.ALARM_CFG for this
            // channel.
            checkbox = new CheckBox
            {
                Name = string.Format("MOD8AI2DO_ALARM_CFG{0:X}", i),
                    Anchor = AnchorStyles.None,
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
            };
            checkbox.CheckedChanged += Cb_CheckedChanged;
            tlp.Controls.Add(checkbox, 6, i + 2);

            // Alarm-state checkbox for channel i, mapped to bit i of Data.OutputAlarm; the two
            // alarm outputs below use bits 8 and 9 of the same word.
            checkbox = new CheckBox
            {
                Name = string.Format("MOD8AI2DO_OUTPUT_ALARM{0:X}", i),
                    Text = string.Empty,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
            };
            checkbox.CheckedChanged += Cb_CheckedChanged;
            checkbox.Anchor = AnchorStyles.None;

            tlp.Controls.Add(checkbox, 7, i + 2);
        }
        // Header labels span rows 0 and 1, except the alarm-level header, which spans columns 4
        // and 5 of row 0 above the MIN and MAX labels in row 1.
        Label label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOInputStatusLabel",
                Text = "Stan\nwejścia",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetRowSpan(label, 2);
        tlp.Controls.Add(label, 0, 0);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOInputModeLabel",
                Text = "Tryb pracy wejścia",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetRowSpan(label, 2);
        tlp.Controls.Add(label, 1, 0);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DORegValueLabel",
                Text = "Wartość\nrejestru",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetRowSpan(label, 2);
        tlp.Controls.Add(label, 2, 0);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOValueLabel",
                Text = "Wartość",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetRowSpan(label, 2);
        tlp.Controls.Add(label, 3, 0);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOAlarmLevelLabel",
                Text = "Poziom Alarmu",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetColumnSpan(label, 2);
        tlp.Controls.Add(label, 4, 0);

        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOAlarmLevelMin",
                Text = "MIN",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.Controls.Add(label, 4, 1);

        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOAlarmLevelMax",
                Text = "MAX",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.Controls.Add(label, 5, 1);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DORememberAlarmLabel",
                Text = "Pamiętaj\nalarm",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.SetRowSpan(label, 2);
        tlp.Controls.Add(label, 6, 0);
        label = new Label
        {
            AutoSize = true,
                Name = "8AI2DOAlarmStatusLabel",
                Text = "Stan\nAlarmu",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp.Controls.Add(label, 7, 0);
        #endregion
        #region AlarmOutputs
        // Lower container at (5, 320): column 0 holds the alarm-output group box and column 1
        // holds the filter panel.
        TableLayoutPanel tlpm = new TableLayoutPanel
        {
            Name = "tlpm",
            AutoSize = true,
            ColumnCount = 2,
        };
        tlpm.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlpm.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        tlpm.Padding = new Padding(1);
        tlpm.Location = new Point(5, 320);
        tlpm.RowStyles.Add(new RowStyle());
        tlpm.Click += ((sender, args) => { (sender as Control).Focus(); });
        place.Controls.Add(tlpm);

        GroupBox gb = new GroupBox
        {
            AutoSize = true,
                Text = "Konfiguracja wyjść alarmowych",
                Name = "gb",
        };
        tlpm.Controls.Add(gb, 0, 0);

        // Alarm-output table: row 0 holds headers, and rows 1 and 2 hold outputs 0 and 1. Columns
        // are configure button, current value, alarm level, hysteresis and alarm state.
        TableLayoutPanel tlp3 = new TableLayoutPanel
        {
            Name = "MOD8AI2DO_ALARM_TABLE",
            AutoSize = true,
            ColumnCount = 5,
        };
        #region Columns
        tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        #endregion
        tlp3.Padding = new Padding(1);
        tlp3.Location = new Point(10, 15);
        #region Rows
        tlp3.RowStyles.Add(new RowStyle());
        tlp3.RowStyles.Add(new RowStyle());
        tlp3.RowStyles.Add(new RowStyle());
        #endregion
        tlp3.Click += ((sender, args) => { (sender as Control).Focus(); });
        gb.Controls.Add(tlp3);

        // Btn_Click parses the last character of the button name, 0 or 1, as the output index.
        Button btn = new Button
        {
            Text = "Konfiguruj",
                Name = string.Format("MOD8AI2DO_ALARMOUT_CFG{0:X}", 0),
                FlatStyle = FlatStyle.Flat,
        };
        btn.Click += Btn_Click;
        btn.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(btn, 0, 1);
        btn = new Button
        {
            Text = "Konfiguruj",
                Name = string.Format("MOD8AI2DO_ALARMOUT_CFG{0:X}", 1),
                FlatStyle = FlatStyle.Flat,
        };
        btn.Click += Btn_Click;
        btn.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(btn, 0, 2);

        // Current-value boxes for the outputs. They share Tb_Enter and Tb_Leave, but no prefix
        // branch in those handlers matches MOD8AI2DO_ALARMOUT_AIN, so entering or leaving them
        // changes no FieldStatus.
        TextBox textBox = new TextBox
        {
            Size = new Size(50, 20),
                Name = string.Format("MOD8AI2DO_ALARMOUT_AIN{0:X}", 0),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 1, 1);

        textBox = new TextBox
        {
            Size = new Size(50, 20),
                Name = string.Format("MOD8AI2DO_ALARMOUT_AIN{0:X}", 1),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 1, 2);

        // Alarm level per output, parsed as a signed 16-bit value into Data.ALARMOUT_LEVEL.
        textBox = new TextBox
        {
            Size = new Size(50, 20),
                Name = string.Format("MOD8AI2DO_ALARMOUT_LEVEL{0:X}", 0),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 2, 1);

        textBox = new TextBox
        {
            Size = new Size(50, 20),
                Name = string.Format("MOD8AI2DO_ALARMOUT_LEVEL{0:X}", 1),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 2, 2);

        // Hysteresis per output, parsed as an unsigned 16-bit value, so negative text such as -5
        // is stored as 0.
        textBox = new TextBox
        {
            Size = new Size(50, 20),
                Name = string.Format("MOD8AI2DO_ALARMOUT_HYSTERESIS{0:X}", 0),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 3, 1);

        textBox = new TextBox
        {
            Name = string.Format("MOD8AI2DO_ALARMOUT_HYSTERESIS{0:X}", 1),
                Size = new Size(50, 20),
                BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(textBox, 3, 2);

        // Alarm state for output 0 is bit 8 of Data.OutputAlarm: Cb_CheckedChanged parses the 8
        // after the prefix and sets 1 << 8 = 0x100. Output 1 uses bit 9.
        CheckBox checkBox = new CheckBox
        {
            Name = string.Format("MOD8AI2DO_OUTPUT_ALARM{0:X}", 8),
                Text = string.Empty,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat,
        };
        checkBox.CheckedChanged += Cb_CheckedChanged;

        checkBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(checkBox, 4, 1);
        checkBox = new CheckBox
        {
            Name = string.Format("MOD8AI2DO_OUTPUT_ALARM{0:X}", 9),
                Location = new Point(290, 84),
                Text = string.Empty,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat,
        };
        checkBox.CheckedChanged += Cb_CheckedChanged;
        checkBox.Anchor = AnchorStyles.None;

        tlp3.Controls.Add(checkBox, 4, 2);

        label = new Label
        {
            AutoSize = true,
                Name = "MOD8AI2DOAlarmValueLbl",
                Text = "Aktualna\nwartość",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp3.Controls.Add(label, 1, 0);

        label = new Label
        {
            AutoSize = true,
                Name = "MOD8AI2DOAlarmTempValueLbl",
                Text = "Poziom\nalarmu",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp3.Controls.Add(label, 2, 0);

        label = new Label
        {
            AutoSize = true,
                Name = "MOD8AI2DOAlarmHistereza",
                Text = "Histereza",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };
        tlp3.Controls.Add(label, 3, 0);

        label = new Label
        {
            AutoSize = true,
                Name = "MOD8AI2DOAlarmStatus",
                Text = "Stan\nAlarmu",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None,
        };

        tlp3.Controls.Add(label, 4, 0);

        #endregion

        #region Filtering
        // Filter panel, placed in column 1 of tlpm next to the alarm-output group.
        TableLayoutPanel tlp2 = new TableLayoutPanel
        {
            Name = "tlp2",
            AutoSize = true,
            ColumnCount = 2,
        };
        tlp2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlp2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        tlp2.Padding = new Padding(1);
        tlp2.RowStyles.Add(new RowStyle());
        tlp2.Anchor = AnchorStyles.None;
        tlp2.Click += ((sender, args) => { (sender as Control).Focus(); });
        tlpm.Controls.Add(tlp2, 1, 0);


        // The caption gives the range 1 to 10, with 1 meaning no filtering. Tb_Leave does not
        // enforce the range; it only falls back to 1 when the text is not a number.
        label = new Label
        {
            Name = "MOD8AI2DOFilteringLbl",
                Text = string.Format("Filtrowanie\r\nod 1 do 10\r\n 1 - brak"),
                AutoSize = true,
                Anchor = AnchorStyles.None,
                TextAlign = ContentAlignment.MiddleRight,
        };
        tlp2.Controls.Add(label, 0, 0);
        // Single filter box. Its name has no index, so the handlers and configuration methods
        // treat it apart from the indexed controls. The table cell it is added to sets its
        // position, so the Location given here does not hold.
        textBox = new TextBox
        {
            Size = new Size(50, 20),
            Name = string.Format("MOD8AI2DO_FILTER"),
            Location = new Point(445, 355),
            BorderStyle = BorderStyle.FixedSingle,
        };
        textBox.Enter += Tb_Enter;
        textBox.Leave += Tb_Leave;
        textBox.Anchor = AnchorStyles.None;

        tlp2.Controls.Add(textBox, 1, 0);
        #endregion
    }
    #region Events handler
    /// <summary>
    /// Opens the alarm-output dialog for output 0 or 1. While paused it edits tempAlarmout only.
    /// Otherwise it holds Data.ALARMOUT_CFG as Blocked during the dialog, so a read cannot replace
    /// the value being edited, then marks it Changed on OK.
    /// </summary>
    private static void Btn_Click(object sender, EventArgs e)
    {
        Button btn = sender as Button;
        // Parses the last name character as hex, so MOD8AI2DO_ALARMOUT_CFG1 gives index 1.
        ushort i = Convert.ToUInt16(btn.Name.Substring(btn.Name.Length - 1, 1), 16);
        if (ModbusModule.Paused)
        {
            using AIAConfiguration config = new AIAConfiguration(tempAlarmout[i]);
            if (config.ShowDialog() == DialogResult.OK)
            {
                tempAlarmout[i] = config.AlarmoutCfg;
            }
        }
        else
        {
            using AIAConfiguration config = new AIAConfiguration(Data.ALARMOUT_CFG[i]);
            Data.ALARMOUT_CFG_State[i] = FieldStatus.Blocked;
            if (config.ShowDialog() == DialogResult.OK)
            {
                Data.ALARMOUT_CFG[i] = config.AlarmoutCfg;
                Data.ALARMOUT_CFG_State[i] = FieldStatus.Changed;
            }
            else
            {
                // Cancel unblocks the field so the next read reloads the device value.
                Data.ALARMOUT_CFG_State[i] = FieldStatus.Unblocked;
            }
        }
    }


    /// <summary>
    /// Commits an input-mode choice when the combo box loses focus. A choice that differs from the
    /// one captured by Type_Enter is stored and marked Changed for Write8AI2DOModule; an unchanged
    /// one returns the field to Unblocked so reads resume.
    /// </summary>
    private static void Type_Leave(object sender, EventArgs e)
    {
        if (ModbusModule.Paused)
        {
            return;
        }
        // MOD8AI2DOcfg has 12 characters, so the character at position 12 is the channel digit;
        // this works only for channels 0 to 9.
        int num = Convert.ToInt16((sender as ComboBox).Name.Substring(12, 1));
        // Compares item text, not index. When Type_Enter stored null because an edit was pending,
        // the texts always differ and the field stays Changed.
        if (oldValue != (sender as ComboBox).SelectedItem.ToString())
        {
            // The list position is the value written to the device.
            Data.INPUT_CFG[num] = (ushort)(sender as ComboBox).SelectedIndex;
            Data.INPUT_CFG_State[num] = FieldStatus.Changed;
        }
        else
        {
            Data.INPUT_CFG_State[num] = FieldStatus.Unblocked;
        }
    }

    /// <summary>
    /// Blocks the field so polling does not overwrite the selection while the list is open. Also
    /// captures the current item for comparison on Leave, or null while an edit waits to be sent,
    /// so that Leave keeps it.
    /// </summary>
    private static void Type_Enter(object sender, EventArgs e)
    {
        if (!ModbusModule.Paused)
        {
            int num = Convert.ToInt16((sender as ComboBox).Name.Substring(12, 1));
            try
            {
                // If no item is selected, SelectedItem.ToString() throws, and the empty catch
                // leaves oldValue as the previous control set it; the field is still blocked
                // below.
                oldValue = Data.INPUT_CFG_State[num] == FieldStatus.Changed ? null : (sender as ComboBox).SelectedItem.ToString();
            }
            catch
            {
            }
            Data.INPUT_CFG_State[num] = FieldStatus.Blocked;
        }
    }


    /// <summary>
    /// Commits a text box edit on focus loss. The box name selects which Data field and FieldStatus
    /// to update. Text that differs from the value captured in Tb_Enter is parsed, stored and
    /// marked Changed; otherwise the field goes back to Unblocked.
    /// </summary>
    private static void Tb_Leave(object sender, EventArgs e)
    {
        if (ModbusModule.Paused)
        {
            return;
        }
        short value;

        // Each branch tests a full prefix; MOD8AI2DO_ALARM_LEVEL_MIN and MOD8AI2DO_ALARMOUT_LEVEL
        // differ right after ALARM, so no name matches two branches. Tb_Enter uses the same chain,
        // and the two must stay in step.
        if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARM_LEVEL_MIN"))
        {
            // The index is the rest of the name read as hex, so MOD8AI2DO_ALARM_LEVEL_MIN7 gives
            // 7.
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARM_LEVEL_MIN").Length), 16);
            if ((sender as TextBox).Text != oldValue)
            {
                // Text that is empty or outside -32768 to 32767, for example 40000, is stored as 0
                // and still marked Changed, so 0 is sent to the device.
                if (short.TryParse((sender as TextBox).Text, out value))
                    Data.ALARM_LEVEL_MIN[num] = value;
                else
                    Data.ALARM_LEVEL_MIN[num] = 0;
                Data.ALARM_LEVEL_MIN_State[num] = FieldStatus.Changed;
            }
            else
            {
                Data.ALARM_LEVEL_MIN_State[num] = FieldStatus.Unblocked;
            }
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARM_LEVEL_MAX"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARM_LEVEL_MAX").Length), 16);
            if ((sender as TextBox).Text != oldValue)
            {
                if (short.TryParse((sender as TextBox).Text, out value))
                    Data.ALARM_LEVEL_MAX[num] = value;
                else
                    Data.ALARM_LEVEL_MAX[num] = 0;
                Data.ALARM_LEVEL_MAX_State[num] = FieldStatus.Changed;
            }
            else
            {
                Data.ALARM_LEVEL_MAX_State[num] = FieldStatus.Unblocked;
            }
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARMOUT_LEVEL"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARMOUT_LEVEL").Length), 16);
            if (oldValue != (sender as TextBox).Text)
            {
                if (short.TryParse((sender as TextBox).Text, out value))
                    Data.ALARMOUT_LEVEL[num] = value;
                else
                    Data.ALARMOUT_LEVEL[num] = 0;
                Data.ALARMOUT_LEVEL_State[num] = FieldStatus.Changed;
            }
            else
            {
                Data.ALARMOUT_LEVEL_State[num] = FieldStatus.Unblocked;
            }
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARMOUT_HYSTERESIS"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARMOUT_HYSTERESIS").Length), 16);
            if (oldValue != (sender as TextBox).Text)
            {
                ushort hysteresis;
                // ushort.TryParse accepts 0 to 65535; negative or non-numeric text is stored as 0.
                if (ushort.TryParse((sender as TextBox).Text, out hysteresis))
                    Data.ALARMOUT_HYSTERESIS[num] = hysteresis;
                else
                    Data.ALARMOUT_HYSTERESIS[num] = 0;
                Data.ALARMOUT_HYSTERESIS_State[num] = FieldStatus.Changed;
            }
            else
            {
                Data.ALARMOUT_HYSTERESIS_State[num] = FieldStatus.Unblocked;
            }
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_FILTER"))
        {
            if (oldValue != (sender as TextBox).Text)
            {
                UInt16 filter;
                // Unlike the level fields, the filter falls back to 1 rather than 0 when the text
                // does not parse.
                if (UInt16.TryParse((sender as TextBox).Text, out filter))
                    Data.FILTER = filter;
                else
                    Data.FILTER = 1;
                Data.FILTER_State = FieldStatus.Changed;
            }
            else
            {
                Data.FILTER_State = FieldStatus.Unblocked;
            }
        }
    }

    /// <summary>
    /// Runs when a text box gains focus. It records the current text in oldValue, or null when the
    /// field already holds an unsent Changed value. It then sets the field to Blocked so
    /// Read8AI2DOModule does not overwrite what is being typed.
    /// </summary>
    private static void Tb_Enter(object sender, EventArgs e)
    {
        if (ModbusModule.Paused)
        {
            return;
        }

        if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARM_LEVEL_MIN"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARM_LEVEL_MIN").Length), 16);
            oldValue = Data.ALARM_LEVEL_MIN_State[num] == FieldStatus.Changed ? null : (sender as TextBox).Text;
            Data.ALARM_LEVEL_MIN_State[num] = FieldStatus.Blocked;
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARM_LEVEL_MAX"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARM_LEVEL_MAX").Length), 16);
            oldValue = Data.ALARM_LEVEL_MAX_State[num] == FieldStatus.Changed ? null : (sender as TextBox).Text;
            Data.ALARM_LEVEL_MAX_State[num] = FieldStatus.Blocked;
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARMOUT_LEVEL"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARMOUT_LEVEL").Length), 16);
            oldValue = Data.ALARMOUT_LEVEL_State[num] == FieldStatus.Changed ? null : (sender as TextBox).Text;
            Data.ALARMOUT_LEVEL_State[num] = FieldStatus.Blocked;
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_ALARMOUT_HYSTERESIS"))
        {
            int num = Convert.ToByte((sender as TextBox).Name.Substring(("MOD8AI2DO_ALARMOUT_HYSTERESIS").Length), 16);
            oldValue = Data.ALARMOUT_HYSTERESIS_State[num] == FieldStatus.Changed ? null : (sender as TextBox).Text;
            Data.ALARMOUT_HYSTERESIS_State[num] = FieldStatus.Blocked;
        }
        else if ((sender as TextBox).Name.StartsWith("MOD8AI2DO_FILTER"))
        {
            oldValue = Data.FILTER_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
            Data.FILTER_State = FieldStatus.Blocked;
        }
    }


    /// <summary>
    /// Handles both checkbox kinds, applying each change at once with no Enter/Leave pair. The
    /// field is set Blocked while Data is updated and then Changed, so the next Write8AI2DOModule
    /// sends it.
    /// </summary>
    private static void Cb_CheckedChanged(object sender, EventArgs e)
    {
        if (ModbusModule.Paused)
        {
            return;
        }

        if ((sender as CheckBox).Name.StartsWith("MOD8AI2DO_OUTPUT_ALARM"))
        {
            // The suffix is parsed as decimal. With names built by {0:X} this matches for 0 to 9,
            // which covers channels 0 to 7 and outputs 8 and 9.
            int num = Convert.ToInt32((sender as CheckBox).Name.Substring(("MOD8AI2DO_OUTPUT_ALARM").Length));

            Data.OutputAlarm_State = FieldStatus.Blocked;
            if ((sender as CheckBox).Checked)
            {
                // Sets only this channel's bit; checking channel 2 turns 0x0000 into 0x0004. The
                // other bits keep whatever value was last read or set.
                Data.OutputAlarm |= (ushort)(1 << num);
            }
            else
            {
                // Clears only this bit; ~(1 << 2) keeps every other bit, so 0x0005 becomes 0x0001.
                Data.OutputAlarm &= (ushort)(~(1 << num));
            }
            Data.OutputAlarm_State = FieldStatus.Changed;
        }
        else if ((sender as CheckBox).Name.StartsWith("MOD8AI2DO_ALARM_CFG"))
        {
            int num = Convert.ToInt32((sender as CheckBox).Name.Substring(("MOD8AI2DO_ALARM_CFG").Length));

            Data.ALARM_CFG_State[num] = FieldStatus.Blocked;
            if ((sender as CheckBox).Checked)
            {
                Data.ALARM_CFG[num] = 1;
            }
            else
            {
                Data.ALARM_CFG[num] = 0;
            }
            Data.ALARM_CFG_State[num] = FieldStatus.Changed;
        }
    }
    # endregion

    #region Modbus communication
    /// <summary>
    /// Sends every field marked Changed to its register, one 16-bit value per WriteDevice call, and
    /// sets each field to Unblocked before its call.
    /// </summary>
    public static void Write8AI2DOModule(ModbusModule mm)
    {
        // The pass repeats until no field is Changed, so a value edited while a pass runs is sent
        // before the method returns. The loop condition lists each state index by hand, 40 checks
        // in all. Changing a channel or output count means changing both the for loops and that
        // condition.
        do
        {
            // One 2-byte buffer is reused. Each GetBytes call on a 16-bit value fills both bytes,
            // so nothing from the previous write remains.
            byte[] bytes = new byte[2];

            if (Data.OutputAlarm_State == FieldStatus.Changed)
            {
                // Clears the field to Unblocked before sending, so the next read reloads the device
                // value and an edit made while sending marks it Changed again.
                Data.OutputAlarm_State = FieldStatus.Unblocked;
                // BitConverter uses the machine's byte order; Read8AI2DOModule decodes with the
                // same class, so values read back match what was written.
                BitConverter.GetBytes(Data.OutputAlarm).CopyTo(bytes, 0);
                mm.WriteDevice(REG_OUTPUT_STATUS, bytes);
            }
            for (uint i = 0; i < 8; i++)
            {
                if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Changed)
                {
                    Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARM_LEVEL_MAX[i]).CopyTo(bytes, 0);
                    // Channel i sits at base + i * 2, so channel 3's MAX level goes to 124 + 6 =
                    // 130.
                    mm.WriteDevice(REG_ALARM_LEVEL_MAX + (i * 2), bytes);
                }
            }
            for (uint i = 0; i < 8; i++)
            {
                if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Changed)
                {
                    Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARM_LEVEL_MIN[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_ALARM_LEVEL_MIN + (i * 2), bytes);
                }
            }
            for (uint i = 0; i < 8; i++)
            {
                if (Data.ALARM_CFG_State[i] == FieldStatus.Changed)
                {
                    Data.ALARM_CFG_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARM_CFG[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_ALARM_CFG + (i * 2), bytes);
                }
            }
            for (uint i = 0; i < 8; i++)
            {
                if (Data.INPUT_CFG_State[i] == FieldStatus.Changed)
                {
                    Data.INPUT_CFG_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.INPUT_CFG[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_INPUT_CFG + (i * 2), bytes);
                }
            }
            // Alarm-output values cover two outputs, so these loops run only for i = 0 and 1.
            for (uint i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Changed)
                {
                    Data.ALARMOUT_CFG_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARMOUT_CFG[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_ALARMOUT_CFG + (i * 2), bytes);
                }
            }
            for (uint i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Changed)
                {
                    Data.ALARMOUT_LEVEL_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARMOUT_LEVEL[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_ALARMOUT_LEVEL + (i * 2), bytes);
                }
            }
            for (uint i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Changed)
                {
                    Data.ALARMOUT_HYSTERESIS_State[i] = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.ALARMOUT_HYSTERESIS[i]).CopyTo(bytes, 0);
                    mm.WriteDevice(REG_ALARMOUT_HYSTERESIS + (i * 2), bytes);
                }
            }
            // The filter is a single value at REG_FILTER, address 18.
            if (Data.FILTER_State == FieldStatus.Changed)
            {
                Data.FILTER_State = FieldStatus.Unblocked;
                BitConverter.GetBytes(Data.FILTER).CopyTo(bytes, 0);
                mm.WriteDevice(REG_FILTER, bytes);
            }
        } while (Data.OutputAlarm_State == FieldStatus.Changed || Data.ALARM_LEVEL_MAX_State[0] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MAX_State[1] == FieldStatus.Changed || Data.ALARM_LEVEL_MAX_State[2] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MAX_State[3] == FieldStatus.Changed || Data.ALARM_LEVEL_MAX_State[4] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MAX_State[5] == FieldStatus.Changed || Data.ALARM_LEVEL_MAX_State[6] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MAX_State[7] == FieldStatus.Changed || Data.ALARM_LEVEL_MIN_State[0] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MIN_State[1] == FieldStatus.Changed || Data.ALARM_LEVEL_MIN_State[2] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MIN_State[3] == FieldStatus.Changed || Data.ALARM_LEVEL_MIN_State[4] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MIN_State[5] == FieldStatus.Changed || Data.ALARM_LEVEL_MIN_State[6] == FieldStatus.Changed
            || Data.ALARM_LEVEL_MIN_State[7] == FieldStatus.Changed || Data.ALARM_CFG_State[0] == FieldStatus.Changed
            || Data.ALARM_CFG_State[1] == FieldStatus.Changed || Data.ALARM_CFG_State[2] == FieldStatus.Changed
            || Data.ALARM_CFG_State[3] == FieldStatus.Changed || Data.ALARM_CFG_State[4] == FieldStatus.Changed
            || Data.ALARM_CFG_State[5] == FieldStatus.Changed || Data.ALARM_CFG_State[6] == FieldStatus.Changed
            || Data.ALARM_CFG_State[7] == FieldStatus.Changed || Data.INPUT_CFG_State[0] == FieldStatus.Changed
            || Data.INPUT_CFG_State[1] == FieldStatus.Changed || Data.INPUT_CFG_State[2] == FieldStatus.Changed
            || Data.INPUT_CFG_State[3] == FieldStatus.Changed || Data.INPUT_CFG_State[4] == FieldStatus.Changed
            || Data.INPUT_CFG_State[5] == FieldStatus.Changed || Data.INPUT_CFG_State[6] == FieldStatus.Changed
            || Data.INPUT_CFG_State[7] == FieldStatus.Changed || Data.ALARMOUT_CFG_State[0] == FieldStatus.Changed
            || Data.ALARMOUT_CFG_State[1] == FieldStatus.Changed || Data.ALARMOUT_LEVEL_State[0] == FieldStatus.Changed
            || Data.ALARMOUT_LEVEL_State[1] == FieldStatus.Changed || Data.ALARMOUT_HYSTERESIS_State[0] == FieldStatus.Changed
            || Data.ALARMOUT_HYSTERESIS_State[1] == FieldStatus.Changed || Data.FILTER_State == FieldStatus.Changed);

    }

    /// <summary>
    /// Polls the device and copies each block into Data, but only into fields whose state is
    /// Unblocked. Blocked fields being edited and Changed fields waiting to be sent keep their
    /// local values. A null result skips that block and leaves the old values in place.
    /// </summary>
    public static void Read8AI2DOModule(ModbusModule mm)
    {
        // Only the first returned byte is kept in Data.Inputs.
        byte[] r = mm.ReadDevice(REG_INPUTS, 1);
        if (r != null)
        {
            if (Data.Inputs_State == FieldStatus.Unblocked)
            {
                Data.Inputs = r[0];
            }
        }
        r = mm.ReadDevice(REG_OUTPUT_STATUS, 2);
        if (r != null)
        {
            if (Data.OutputAlarm_State == FieldStatus.Unblocked)
            {
                Data.OutputAlarm = BitConverter.ToUInt16(r, 0);
            }
        }
        // The length 16 covers eight values, decoded as signed 16-bit at byte offsets 0, 2, up to
        // 14.
        r = mm.ReadDevice(REG_AINPUTS, 16);
        if (r != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (Data.AIN_State[i] == FieldStatus.Unblocked)
                {
                    Data.AIN[i] = BitConverter.ToInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARMOUT_AIN, 4);
        if (r != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_AIN_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARMOUT_AIN[i] = BitConverter.ToInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARM_LEVEL_MAX, 16);
        if (r != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARM_LEVEL_MAX[i] = BitConverter.ToInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARM_LEVEL_MIN, 16);
        if (r != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARM_LEVEL_MIN[i] = BitConverter.ToInt16(r, i * 2);
                }
            }
        }
        // Alarm config and input config decode as unsigned; levels and analog values decode as
        // signed, matching the types the Leave handlers store.
        r = mm.ReadDevice(REG_ALARM_CFG, 16);
        if (r != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (Data.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARM_CFG[i] = BitConverter.ToUInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_INPUT_CFG, 16);
        if (r != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (Data.INPUT_CFG_State[i] == FieldStatus.Unblocked)
                {
                    Data.INPUT_CFG[i] = BitConverter.ToUInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARMOUT_CFG, 4);
        if (r != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_CFG_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARMOUT_CFG[i] = BitConverter.ToUInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARMOUT_LEVEL, 4);
        if (r != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARMOUT_LEVEL[i] = BitConverter.ToInt16(r, i * 2);
                }
            }
        }
        r = mm.ReadDevice(REG_ALARMOUT_HYSTERESIS, 4);
        if (r != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Data.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                {
                    Data.ALARMOUT_HYSTERESIS[i] = BitConverter.ToUInt16(r, i * 2);
                }
            }
        }
        // The filter is read as one unsigned 16-bit value.
        r = mm.ReadDevice(REG_FILTER, 2);
        if (r != null)
        {
            if (Data.FILTER_State == FieldStatus.Unblocked)
            {
                Data.FILTER = BitConverter.ToUInt16(r, 0);
            }
        }
    }
    #endregion

    #region Configuration
    /// <summary>
    /// Configuration descpritons
    /// </summary>
    public static void WriteConfiguration(XmlWriter writer)
    {
        // Writes one MOD8AI2DO element holding eight Config elements for the channels, two Alarm
        // elements for the outputs and a Filter element. Values come from the controls rather than
        // Data, except the alarm-output config, which has no control of its own. ReadConfiguration
        // reads them back in this order.
        writer.WriteStartElement("MOD8AI2DO");

        for (int i = 0; i < 8; i++)
        {
            writer.WriteStartElement(string.Format("Config{0}", i));

            // The mode is saved as its list position, the same number written to the device.
            writer.WriteElementString(
                string.Format("InputType{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DOcfg{0}", i), true)[0] as ComboBox).SelectedIndex.ToString()
            );

            writer.WriteElementString(
                string.Format("AlarmMin{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MIN{0:X}", i), true)[0] as TextBox).Text
            );

            writer.WriteElementString(
                string.Format("AlarmMax{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MAX{0:X}", i), true)[0] as TextBox).Text
            );

            // The remember-alarm checkbox is saved as 1 or 0.
            writer.WriteElementString(
                string.Format("AlarmActive{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_CFG{0:X}", i), true)[0] as CheckBox).Checked ? "1" : "0"
            );

            writer.WriteEndElement();
        }
        for (int i = 0; i < 2; i++)
        {
            writer.WriteStartElement(string.Format("Alarm{0}", i));

            // While paused, the dialog edits tempAlarmout, so that copy is saved; otherwise the
            // value in Data is saved.
            if (ModbusModule.Paused)
            {
                writer.WriteElementString(
                    string.Format("AlarmConfig{0}", i),
                    tempAlarmout[i].ToString()
                );
            }
            else
            {
                writer.WriteElementString(
                    string.Format("AlarmConfig{0}", i),
                    Data.ALARMOUT_CFG[i].ToString()
                );
            }
            writer.WriteElementString(
                string.Format("AlarmLevel{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text
            );

            writer.WriteElementString(
                string.Format("Hysteresis{0}", i),
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text
            );

            writer.WriteEndElement();
        }

        writer.WriteElementString(
            "Filter",
            (controlPlace.Controls.Find(string.Format(string.Format("MOD8AI2DO_FILTER")), true)[0] as TextBox).Text
        );
        writer.WriteEndElement();
    }

    /// <summary>
    /// Loads a file written by WriteConfiguration into the controls and tempAlarmout. Data changes
    /// here only through checkbox events; WriteModuleControls pushes the result to Data.
    /// </summary>
    public static void ReadConfiguration(XmlReader reader)
    {
        try
        {
            for (int i = 0; i < 8; i++)
            {
                // ReadToFollowing only moves forward, so elements are found only in the order
                // WriteConfiguration writes them. A missing element leaves the reader at the end
                // of input, and the next ReadElementContent call throws. A stored index outside 0
                // to 7 throws when assigned to SelectedIndex.
                reader.ReadToFollowing(string.Format("InputType{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DOcfg{0}", i), true)[0] as ComboBox).SelectedIndex = reader.ReadElementContentAsInt();

                reader.ReadToFollowing(string.Format("AlarmMin{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                reader.ReadToFollowing(string.Format("AlarmMax{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                // Setting Checked to a different value raises CheckedChanged. When not paused,
                // Cb_CheckedChanged then marks this channel's ALARM_CFG Changed at once.
                reader.ReadToFollowing(string.Format("AlarmActive{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked = reader.ReadElementContentAsInt() == 1 ? true : false;
            }
            for (int i = 0; i < 2; i++)
            {
                reader.ReadToFollowing(string.Format("AlarmConfig{0}", i));
                // The alarm-output config goes to tempAlarmout, not Data. Convert.ToUInt16 throws
                // for values outside 0 to 65535.
                tempAlarmout[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());

                reader.ReadToFollowing(string.Format("AlarmLevel{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

                reader.ReadToFollowing(string.Format("Hysteresis{0}", i));
                (controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
            }
            reader.ReadToFollowing(string.Format("Filter"));
            (controlPlace.Controls.Find(string.Format(string.Format("MOD8AI2DO_FILTER")), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
        }
        catch (Exception)
        {
            // Any failure is logged and rethrown. Controls filled before the failing element keep
            // their new values.
            Console.Out.WriteLine("NOT FOUND");
            throw;
        }
    }

    /// <summary>
    /// Copies every control value into Data and marks those fields Changed, so the next
    /// Write8AI2DOModule sends the whole configuration. Parse failures fall back as in the Leave
    /// handlers: 0 for levels and hysteresis, 1 for the filter.
    /// </summary>
    public static void WriteModuleControls()
    {
        for (int i = 0; i < 8; i++)
        {
            ComboBox type = controlPlace.Controls.Find(string.Format("MOD8AI2DOcfg{0}", i), true)[0] as ComboBox;
            // The combo position is taken as is, without the Type_Leave comparison, so every
            // channel is sent even when unchanged.
            Data.INPUT_CFG[i] = (ushort)type.SelectedIndex;

            short alarm;
            if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text, out alarm))
                Data.ALARM_LEVEL_MIN[i] = alarm;
            else
                Data.ALARM_LEVEL_MIN[i] = 0;
            if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text, out alarm))
                Data.ALARM_LEVEL_MAX[i] = alarm;
            else
                Data.ALARM_LEVEL_MAX[i] = 0;
            if ((controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked)
            {
                Data.ALARM_CFG[i] = 1;
            }
            else
            {
                Data.ALARM_CFG[i] = 0;
            }
        }
        for (int i = 0; i < 2; i++)
        {
            // The alarm-output config comes from tempAlarmout, where Btn_Click and
            // ReadConfiguration put it while paused.
            Data.ALARMOUT_CFG[i] = tempAlarmout[i];
            short alarm;
            if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_LEVEL{0}", i), true)[0] as TextBox).Text, out alarm))
                Data.ALARMOUT_LEVEL[i] = alarm;
            else
                Data.ALARMOUT_LEVEL[i] = 0;
            ushort hysteresis;
            if (ushort.TryParse((controlPlace.Controls.Find(string.Format("MOD8AI2DO_ALARMOUT_HYSTERESIS{0}", i), true)[0] as TextBox).Text, out hysteresis))
                Data.ALARMOUT_HYSTERESIS[i] = hysteresis;
            else
                Data.ALARMOUT_HYSTERESIS[i] = 0;
        }

        UInt16 filter;
        if (UInt16.TryParse((controlPlace.Controls.Find(string.Format(string.Format("MOD8AI2DO_FILTER")), true)[0] as TextBox).Text, out filter))
            Data.FILTER = filter;
        else
            Data.FILTER = 1;

        // States are marked after all values are stored. Data.OutputAlarm is neither copied nor
        // marked, so this method does not send the alarm-state checkboxes.
        for (int i = 0; i < 8; i++)
        {
            Data.INPUT_CFG_State[i] = FieldStatus.Changed;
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
        Data.FILTER_State = FieldStatus.Changed;
    }
    #endregion
    }
}
