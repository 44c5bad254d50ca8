/*
 * Builds the Windows Forms controls for a module with four inputs and their filter flags, four
 * counters, three outputs and a watchdog value, and keeps those controls in step with the device
 * through the shared Data object. Every value in Data has a FieldStatus next to it. ReadETHModule
 * overwrites a value from the device only while its status is Unblocked, the UI handlers set
 * Blocked during an edit and Changed once an edit is made, and WriteETHModule sends each Changed
 * value and resets it to Unblocked. While ModbusModule.Paused is set, the handlers leave Data
 * alone and counter configurations go to tempCounterCfg; WriteModuleControls later copies every
 * control into Data and marks it Changed, and WriteConfiguration and ReadConfiguration save and
 * load the control values as XML. CreateComponentsInputs and CreateComponentsOutputs must run
 * before any method that looks controls up by name, because they set the container fields that
 * those lookups use.
 */
using EVMEMEX.LED;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    
    
    public class MODETH
    {
        /// <summary>
        /// Shared by the UI handlers and by the poll and write methods. Each value has a
        /// FieldStatus that decides which side may change it, and ReadETHModule only overwrites
        /// values whose status is Unblocked.
        /// </summary>
        public static volatile MODETHData Data = new MODETHData();

        /// <summary>
        /// Holds counter configurations edited while ModbusModule.Paused is set. B_Click and
        /// ReadConfiguration fill slots 0 to 3, WriteModuleControls copies them into
        /// Data.CounterCfg, and WriteConfiguration saves from here while paused.
        /// </summary>
        static ushort[] tempCounterCfg = new ushort[8];
        /// <summary>
        /// Containers kept by the Create methods so that later methods can find controls by name.
        /// They stay null until those methods have run, and until then every Controls.Find lookup
        /// in this class would throw on null.
        /// </summary>
        private static Control inputControlPlace;
        private static Control outputControlPlace;

        /// <summary>
        /// Builds two tables in place: an input table, with labels in column 0 and then one column
        /// per input holding its number, LED and filter box, and a counter table with one row per
        /// counter starting at row 3. Control names end in the index digit, which the handlers cut
        /// out of the name to choose the array element or bit, so changing a name prefix breaks
        /// their Substring offsets.
        /// </summary>
        public static void CreateComponentsInputs(Control place)
        {
            // Moving focus off a counter or watchdog box onto a container is what raises Tb_Leave,
            // and Tb_Leave is what commits the edit.
            place.Click += (sender, args) => ((Control)sender).Focus();
            inputControlPlace = place;
            var tlpi = new TableLayoutPanel() { Name = "tlpi", Height = 10, Width = 20, AutoSize = true, ColumnCount = 9 };
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.Padding = new Padding(1);
            tlpi.Location = new Point(10, 24);
            tlpi.RowStyles.Add(new RowStyle());
            tlpi.Click += (sender, args) => ((Control)sender).Focus();
            place.Controls.Add(tlpi);

            // The INPUTS label spans rows 0 and 1, beside the number row and the LED row.
            var l = new Label() { AutoSize = true, Name = "label20", Text = "INPUTS", TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlpi.Controls.Add(l, 0, 0);
            tlpi.SetRowSpan(l, 2);
            l = new Label() { AutoSize = true, Text = "FILTER", Name = "INPUTFILTER", TextAlign = ContentAlignment.BottomCenter };
            tlpi.Controls.Add(l, 0, 2);
            // Input i sits in column i + 1, with its number in row 0, its LED in row 1 and its
            // filter box in row 2; for example, input 3 (i = 2) uses column 3.
            for (int i = 0; i < 4; i++)
            {
                l = new Label() { AutoSize = true, Anchor = (AnchorStyles.None), Text = $"{i + 1}" };
                tlpi.Controls.Add(l, i + 1, 0);
                var led = new LED.LED()
                {
                    Name = $"MODETHcbDI{i:X}",
                    ColorOn = Color.LimeGreen,
                    Anchor = (AnchorStyles.None)
                };

                tlpi.Controls.Add(led, i + 1, 1);
                // The name is MODETHif plus the hex index. Cb_CheckedChanged reads the last
                // character as hex and sets bit i of InputsFilter.
                var cb = new CheckBox()
                {
                    Name = $"MODETHif{i:X}",
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.TextAlign = ContentAlignment.MiddleCenter;
                cb.Anchor = AnchorStyles.Right;
                cb.AutoSize = true;

                tlpi.Controls.Add(cb, i + 1, 2);
            }

            var tlp = new TableLayoutPanel() { Name = "tlp", AutoSize = true, ColumnCount = 6 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.Padding = new Padding(1);
            tlp.Location = new Point(10, 92);
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.Click += (sender, args) => ((Control)sender).Focus();
            place.Controls.Add(tlp);

            l = new Label() { AutoSize = true, Name = "label19", Text = string.Format("COUNTER_VALUE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(l, 1, 2);
            l = new Label() { AutoSize = true, Name = "label18", Text = string.Format("CAPTURED_VALUE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(l, 2, 2);
            l = new Label() { AutoSize = true, Name = "label15", Text = string.Format("CAPTURE"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(l, 3, 2);
            l = new Label() { AutoSize = true, Name = "label24", Text = string.Format("STATUS"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(l, 4, 2);
            l = new Label() { AutoSize = true, Name = "label17", Text = string.Format("COUNTER_CONF"), TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None, Visible = false };
            tlp.Controls.Add(l, 5, 2);


            // Counter i occupies row i + 3, below the header labels in row 2. Its columns hold the
            // name, the live value, the captured value, the capture box, the status box and the
            // configure button.
            for (int i = 0; i < 4; i++)
            {
                l = new Label() { AutoSize = true, Name = $"MODETHcl{i:X}", Text = $"Licznik {i + 1}", TextAlign = ContentAlignment.MiddleRight, Anchor = AnchorStyles.Right };
                tlp.Controls.Add(l, 0, i + 3);
                // MODETHcnt has 9 characters, so the handlers read the index at Substring(9, 1).
                // The captured-value box below uses MODETHccnt and therefore offset 10.
                var tb = new TextBox() { Size = new Size(100, 20), Name = $"MODETHcnt{i:X}", BorderStyle = BorderStyle.FixedSingle };
                tb.Enter += Tb_Enter;
                tb.Leave += Tb_Leave;
                tb.Anchor = (AnchorStyles.None);
                tlp.Controls.Add(tb, 1, i + 3);
                tb = new TextBox() { Size = new Size(100, 20), Name = $"MODETHccnt{i:X}", BorderStyle = BorderStyle.FixedSingle };
                tb.Enter += Tb_Enter;
                tb.Leave += Tb_Leave;
                tb.Anchor = (AnchorStyles.None);
                tlp.Controls.Add(tb, 2, i + 3);

                // The capture and status boxes each map to bit i of Data.Capture and Data.Status,
                // with the index read through Substring(8, 1).
                var cb = new CheckBox() { AutoSize = true, Text = string.Empty, Name = $"MODETHcc{i:X}", FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = (AnchorStyles.None);
                tlp.Controls.Add(cb, 3, i + 3);
                cb = new CheckBox() { AutoSize = true, Text = string.Empty, Name = $"MODETHcs{i:X}", FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = (AnchorStyles.None);
                tlp.Controls.Add(cb, 4, i + 3);
                // B_Click passes the last character of this name to the configuration dialog as
                // the counter index.
                var bb = new Button() { AutoSize = true, Text = "Konfiguruj", Name = $"MODETHck{i:X}", FlatStyle = FlatStyle.Flat };
                bb.Click += B_Click;
                bb.Anchor = AnchorStyles.None;
                bb.Visible = false;
                tlp.Controls.Add(bb, 5, i + 3);

            }
        }


        /// <summary>
        /// Holds the text of the focused box as it was on Enter, or null when its field still held
        /// an unsent edit. Tb_Leave compares the current text with it.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Commits an edit when a counter, captured-counter or watchdog box loses focus. Text that
        /// differs from oldValue is parsed into Data and marked Changed, so WriteETHModule sends
        /// it. Unchanged text returns the field to Unblocked, and polling then resumes for it. A
        /// null oldValue never equals the text, so a pending edit stays Changed.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // While paused, the Enter handler also returned early, so no status was set to
            // Blocked. WriteModuleControls picks up the text later.
            if (ModbusModule.Paused)
                return;
            if ((sender as TextBox).Name.StartsWith("MODETHcnt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (uint.TryParse((sender as TextBox).Text, out uint temp))
                    {
                        // Substring(9, 1) is the digit after MODETHcnt; for example, MODETHcnt2
                        // gives index 2.
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = temp;
                    }
                    else
                    {
                        // Text that is not a valid uint, such as "abc", "-1" or a value above
                        // 4294967295, is stored as 0 and is still sent as a change.
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = 0;
                    }
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Unblocked;
                }
            }

            // The eighth characters of MODETHccnt and MODETHcnt differ, so one name never starts
            // with the other and the two branches never both run.
            if ((sender as TextBox).Name.StartsWith("MODETHccnt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    if (uint.TryParse((sender as TextBox).Text, out uint temp))
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = temp;
                    }
                    else
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = 0;
                    }
                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Unblocked;
                }
            }


            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    // The watchdog is a ushort, so text above 65535 falls to 0, the same as any
                    // text that cannot be parsed.
                    if (ushort.TryParse((sender as TextBox).Text, out ushort temp))
                    {
                        Data.Watchdog = temp;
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
        }

        /// <summary>
        /// Blocks polling updates of the focused field and remembers its text (null while an edit
        /// waits to be sent, so that Leave keeps it). Leave compares against this text to decide
        /// whether anything was edited, and one shared oldValue is enough because only one box has
        /// focus at a time.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
                return;
            if ((sender as TextBox).Name.StartsWith("MODETHcnt"))
            {
                oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("MODETHccnt"))
            {
                oldValue = Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Blocked;
            }

            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Opens the configuration dialog for one counter. While paused, it edits tempCounterCfg
        /// only. Otherwise it blocks polling of that counter's configuration for as long as the
        /// dialog is open, then marks the value Changed on OK or Unblocked on cancel.
        /// </summary>
        private static void B_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // Parses the last character of the name as hex; for example, MODETHck3 gives 3. The
            // Data indexes below parse the same character as decimal, and the two agree for digits
            // 0 to 3.
            ushort cId = Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)), 16);
            bool externalClock = false;
            // Counters 0 and 2 open the dialog with the external clock option; counters 1 and 3 do
            // not.
            if (cId == 0 || cId == 2)
            {
                externalClock = true;
            }
            if (ModbusModule.Paused)
            {
                using CounterConfiguration cc = new CounterConfiguration(tempCounterCfg[cId], externalClock);
                if (cc.ShowDialog() == DialogResult.OK)
                {
                    tempCounterCfg[cId] = cc.CounterCfg;
                }
            }
            else
            {
                using CounterConfiguration cc = new CounterConfiguration(Data.CounterCfg[cId], externalClock);
                // Blocked stops ReadETHModule from replacing the value the dialog started from
                // while the dialog is open.
                Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Blocked;
                if (cc.ShowDialog() == DialogResult.OK)
                {
                    // WriteETHModule writes a Changed configuration to 0xE8 + 2 * index.
                    Data.CounterCfg[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = cc.CounterCfg;
                    Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Changed;
                }
                else
                {
                    Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Unblocked;
                }
            }
        }
        /// <summary>
        /// Builds the output table. Row 0 holds the output numbers, row 1 the current output boxes,
        /// row 2 the default output boxes, and row 3 the watchdog box with its unit label. Output i
        /// uses column i + 1.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            place.Click += (sender, args) => ((Control)sender).Focus();
            outputControlPlace = place;
            var tlp = new TableLayoutPanel() { Name = "tlpOutputs", AutoSize = true, Padding = new Padding(1), ColumnCount = 9 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.RowCount = 3;
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.Location = new Point(10, 34);
            place.Controls.Add(tlp);

            var l = new Label() { Name = "label21", Text = $"Stan wyjść", AutoSize = true, Anchor = (AnchorStyles.Right) };
            tlp.Controls.Add(l, 0, 1);
            l = new Label() { Name = "label22", Text = $"Domyślny stan wyjść", AutoSize = true, Anchor = (AnchorStyles.Right) };
            tlp.Controls.Add(l, 0, 2);
            l = new Label() { Name = "label29", Text = $"Watchdog", AutoSize = true, Anchor = (AnchorStyles.Right) };
            tlp.Controls.Add(l, 0, 3);

            for (int i = 0; i < 3; i++)
            {
                l = new Label() { AutoSize = true, Anchor = (AnchorStyles.None), TextAlign = ContentAlignment.MiddleCenter, MinimumSize = new Size(22, 0), Text = $"{i + 1}" };
                tlp.Controls.Add(l, i + 1, 0);
                // MODETHcbDOact and MODETHcbDOdef are both 13 characters long, so
                // Cb_CheckedChanged reads the bit index at Substring(13, 1).
                var cb = new CheckBox() { Name = $"MODETHcbDOact{i:X}", Text = string.Empty, Anchor = AnchorStyles.None, AutoSize = true, FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb, i + 1, 1);
                cb = new CheckBox() { Name = $"MODETHcbDOdef{i:X}", Text = string.Empty, Anchor = AnchorStyles.None, AutoSize = true, FlatStyle = FlatStyle.Flat };
                cb.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb, i + 1, 2);
            }

            // watchdogTxt shares Tb_Enter and Tb_Leave with the counter boxes, and those handlers
            // match it by name.
            var tb = new TextBox() { Size = new Size(100, 20), AutoSize = true, Name = "watchdogTxt", Anchor = (AnchorStyles.Left), BorderStyle = BorderStyle.FixedSingle };
            tb.Enter += Tb_Enter; tb.Leave += Tb_Leave;
            tlp.Controls.Add(tb, 1, 3);
            tlp.SetColumnSpan(tb, 4);
            l = new Label() { Text = $"[ms]", AutoSize = true, Anchor = (AnchorStyles.Left) };
            tlp.Controls.Add(l, 5, 3);
            tlp.SetColumnSpan(l, 2);
        }

        /// <summary>
        /// Keeps the bitmask in Data in line with a changed check box: the name prefix chooses the
        /// mask and the trailing index chooses the bit. Each branch sets the mask's status to
        /// Blocked while it updates the mask, so ReadETHModule skips it, and then marks it Changed
        /// for WriteETHModule.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            // While paused, box states stay in the controls only, and WriteModuleControls builds
            // the masks from them later. Setting Checked to a new value from code, as
            // ReadConfiguration does, also lands here, and updates Data whenever the module is not
            // paused.
            if (ModbusModule.Paused)
                return;

            var tempCB = (sender as CheckBox);
            if ((sender as CheckBox).Name.StartsWith("MODETHcbDOdef"))
            {
                Data.DefaultOutputsState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    // Example: checking MODETHcbDOdef2 reads "2" and ORs in 1 << 2 = 0x04.
                    // Unchecking it ANDs with ~0x04, which as a byte is 0xFB.
                    Data.DefaultOutputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                Data.DefaultOutputsState = FieldStatus.Changed;
            }

            if ((sender as CheckBox).Name.StartsWith("MODETHcbDOact"))
            {
                Data.OutputsState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Outputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(13, 1)));
                }
                Data.OutputsState = FieldStatus.Changed;
            }

            // These names end in a hex digit, so the last character is parsed in base 16.
            // MODETHif3 therefore sets bit 3, 0x0008, of the 16-bit filter.
            if ((sender as CheckBox).Name.StartsWith("MODETHif"))
            {
                Data.InputsFilterState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.InputsFilter |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(tempCB.Name.Length - 1, 1), 16));
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(tempCB.Name.Length - 1, 1), 16));
                }
                Data.InputsFilterState = FieldStatus.Changed;
            }

            // MODETHcc and MODETHcs are 8 characters long, so the index is at Substring(8, 1).
            // Only check boxes reach this handler, so the MODETHccnt text boxes never match this
            // branch.
            if ((sender as CheckBox).Name.StartsWith("MODETHcc"))
            {
                Data.CaptureState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Capture |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
                }
                else
                {
                    Data.Capture &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
                }
                Data.CaptureState = FieldStatus.Changed;
            }

            if ((sender as CheckBox).Name.StartsWith("MODETHcs"))
            {
                Data.StatusState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Status |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
                }
                else
                {
                    Data.Status &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
                }
                Data.StatusState = FieldStatus.Changed;
            }
        }

        /// <summary>
        /// Polls the device and copies each block into Data. It skips any field whose status is not
        /// Unblocked, so edits in progress or waiting to be sent are not overwritten. A null result
        /// skips that block and leaves the old values in place. Multi-byte values are decoded with
        /// BitConverter, in the machine's byte order.
        /// </summary>
        public static void ReadETHModule(ModbusModule mm)
        {
            byte[] rd;
            rd = mm.ReadDevice(0x18, 1);//Default outputs;
            if (rd != null)
            {
                if (Data.DefaultOutputsState == FieldStatus.Unblocked)
                    Data.DefaultOutputs = rd[0];
            }
            // The two bytes are decoded as one ushort from offset 0.
            rd = mm.ReadDevice(0x22, 2);//Inputs filter;
            if (rd != null)
            {
                if (Data.InputsFilterState == FieldStatus.Unblocked)
                    Data.InputsFilter = BitConverter.ToUInt16(rd, 0);
            }

            // The returned bytes are read at offsets 0 and 2: inputs from byte 0 and outputs from
            // byte 2. This matches the single-byte output write to 0x66, which is 0x64 + 2.
            rd = mm.ReadDevice(0x64, 4);//Inputs and outputs;
            if (rd != null)
            {
                if (Data.InputsState == FieldStatus.Unblocked)
                    Data.Inputs = rd[0];
                if (Data.OutputsState == FieldStatus.Unblocked)
                    Data.Outputs = rd[2];
            }
            // Four 32-bit counters in 4-byte steps: counter i comes from bytes 4i to 4i + 3. For
            // example, counter 2 comes from bytes 8 to 11, the same 0x68 + 4i location that
            // WriteETHModule writes to.
            rd = mm.ReadDevice(0x68, 16);//counters;
            if (rd != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.Counter[i] = BitConverter.ToUInt32(rd, i * 4);
                    }
                }
            }
            // Captured values use the same 4-byte layout, starting at 0xA8.
            rd = mm.ReadDevice(0xA8, 16);//captured counters;
            if (rd != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.CCounter[i] = BitConverter.ToUInt32(rd, i * 4);
                    }
                }
            }
            // Four 16-bit configurations, with counter i at bytes 2i and 2i + 1.
            rd = mm.ReadDevice(0xE8, 8);//Counter configuration;
            if (rd != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
                    {
                        Data.CounterCfg[i] = BitConverter.ToUInt16(rd, i * 2);
                    }
                }
            }
            // Capture comes from byte 0 and status from byte 2, matching the writes to 0x108 and
            // 0x10A.
            rd = mm.ReadDevice(0x108, 4);//Capture, status;
            if (rd != null)
            {
                if (Data.CaptureState == FieldStatus.Unblocked)
                    Data.Capture = rd[0];
                if (Data.StatusState == FieldStatus.Unblocked)
                    Data.Status = rd[2];
            }

            rd = mm.ReadDevice(0x10, 2);//Watchdog config;
            if (rd != null)
            {
                if (Data.WatchdogState == FieldStatus.Unblocked)
                    Data.Watchdog = BitConverter.ToUInt16(rd, 0);
            }

        }

        /// <summary>
        /// Sends every field marked Changed and resets it to Unblocked. Each status is reset before
        /// its write, so if a UI handler marks the field Changed again while the write runs, the
        /// loop condition sees it and the body runs once more. The loop ends only when none of the
        /// checked statuses is Changed. Fields with any other status are left as they are.
        /// </summary>
        public static void WriteETHModule(ModbusModule mm)
        {
            do
            {

                // The filter is a ushort, so it goes out as two bytes in BitConverter order.
                byte[] wd2 = new byte[2];
                if (Data.InputsFilterState == FieldStatus.Changed)
                {
                    Data.InputsFilterState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.InputsFilter).CopyTo(wd2, 0);
                    mm.WriteDevice(0x22, wd2);
                }

                // One single-byte buffer is reused for default outputs and outputs; each write
                // replaces its only byte first.
                byte[] wd = new byte[1];
                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    wd[0] = Data.DefaultOutputs;
                    mm.WriteDevice(0x18, wd);
                }

                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    wd[0] = Data.Outputs;
                    // Outputs are written to 0x66, which ReadETHModule reads as byte 2 of the
                    // block at 0x64.
                    mm.WriteDevice(0x66, wd);
                }

                // Counters and captured counters share this 4-byte buffer. GetBytes of a uint
                // fills all four bytes, so nothing carries over from one write to the next.
                wd = new byte[4];
                for (uint i = 0; i < 4; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Changed)
                    {
                        Data.CounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.Counter[i]).CopyTo(wd, 0);
                        // Counter i goes to 0x68 + 4i; for example, counter 3 goes to 0x74.
                        mm.WriteDevice(0x68 + i * 4, wd);
                    }
                }
                for (uint i = 0; i < 4; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Changed)
                    {
                        Data.CCounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CCounter[i]).CopyTo(wd, 0);
                        mm.WriteDevice(0xA8 + i * 4, wd);
                    }
                }
                // Configuration i goes to 0xE8 + 2i; for example, counter 1 goes to 0xEA.
                wd = new byte[2];
                for (uint i = 0; i < 4; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Changed)
                    {
                        Data.CounterCfgState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(wd, 0);
                        mm.WriteDevice(0xE8 + i * 2, wd);
                    }
                }
                wd = new byte[1];
                if (Data.CaptureState == FieldStatus.Changed)
                {
                    Data.CaptureState = FieldStatus.Unblocked;
                    wd[0] = Data.Capture;
                    mm.WriteDevice(0x108, wd);
                }
                if (Data.StatusState == FieldStatus.Changed)
                {
                    Data.StatusState = FieldStatus.Unblocked;
                    wd[0] = Data.Status;
                    mm.WriteDevice(0x10A, wd);
                }

                // The watchdog goes out as two bytes to the address that ReadETHModule reads it
                // from.
                wd2 = new byte[2];
                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(wd2, 0);
                    mm.WriteDevice(0x10, wd2);
                }

            } while (Data.InputsFilterState == FieldStatus.Changed || Data.WatchdogState == FieldStatus.Changed ||
                Data.StatusState == FieldStatus.Changed || Data.CaptureState == FieldStatus.Changed || Data.OutputsState == FieldStatus.Changed ||
                Data.DefaultOutputsState == FieldStatus.Changed || Data.CounterState[0] == FieldStatus.Changed || Data.CounterState[1] == FieldStatus.Changed ||
                 Data.CounterState[2] == FieldStatus.Changed || Data.CounterState[3] == FieldStatus.Changed || Data.CCounterState[0] == FieldStatus.Changed || 
                 Data.CCounterState[1] == FieldStatus.Changed || Data.CCounterState[2] == FieldStatus.Changed || Data.CCounterState[3] == FieldStatus.Changed
                 || Data.CounterCfgState[0] == FieldStatus.Changed || Data.CounterCfgState[1] == FieldStatus.Changed || Data.CounterCfgState[2] == FieldStatus.Changed ||
                 Data.CounterCfgState[3] == FieldStatus.Changed);
        }




        /// <summary>
        /// Saves the values shown in the controls under a MODETH element, in a fixed order that
        /// ReadConfiguration depends on. Counter configurations are the exception: they come from
        /// tempCounterCfg while paused and from Data.CounterCfg otherwise. Captured values and the
        /// capture and status boxes are not saved. Both Create methods must have run first, since
        /// every lookup takes element [0] of Controls.Find.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MODETH");
            // The filter boxes become a bitmask; with boxes 0 and 2 checked, ifilt = 1 + 4 = 5.
            ushort ifilt = 0;
            for (int i = 0; i < 4; i++)
            {
                if ((inputControlPlace.Controls.Find($"MODETHif{i:X}", true)[0] as CheckBox).Checked)
                    ifilt += Convert.ToUInt16(1 << i);
            }
            writer.WriteElementString("InputFilter", ifilt.ToString());
            // The CounterState elements hold the counter box texts exactly as typed, without
            // parsing.
            for (int i = 0; i < 4; i++)
            {
                writer.WriteElementString($"CounterState{i}", (inputControlPlace.Controls.Find($"MODETHcnt{i:X}", true)[0] as TextBox).Text);
            }
            // While paused, counter configurations live in tempCounterCfg. Otherwise
            // Data.CounterCfg holds the latest value from the dialog or from the device.
            if (ModbusModule.Paused)
            {
                for (int i = 0; i < 4; i++)
                {
                    writer.WriteElementString($"CounterConfiguration{i}", tempCounterCfg[i].ToString());
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
                }

            }
            // Built the same way as ifilt, one bit per output box: current outputs go into ot and
            // defaults into dot.
            byte ot = 0;
            byte dot = 0;
            for (int i = 0; i < 3; i++)
            {
                CheckBox tempCB1, tempCB2;
                tempCB1 = (outputControlPlace.Controls.Find($"MODETHcbDOact{i:X}", true)[0] as CheckBox);
                tempCB2 = (outputControlPlace.Controls.Find($"MODETHcbDOdef{i:X}", true)[0] as CheckBox);
                if (tempCB1.Checked)
                    ot += Convert.ToByte(1 << i);
                if (tempCB2.Checked)
                    dot += Convert.ToByte(1 << i);
            }
            writer.WriteElementString("Outputs", ot.ToString());
            writer.WriteElementString("DefaultOutputs", dot.ToString());
            // The watchdog text is saved as typed, without parsing.
            writer.WriteElementString("Watchdog", (outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads a MODETH section written by WriteConfiguration back into the controls and
        /// tempCounterCfg. ReadToFollowing only moves forward, so the elements must appear in the
        /// saved order. Counter texts and configurations are applied as each one is read, while the
        /// filter, output and watchdog controls are set only after every element has been read.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {
            byte outputs;
            byte defOutputs;
            ushort inputFilter;
            string watchdog;
            try
            {

                // If an element is missing, ReadToFollowing returns false and the
                // ReadElementContent call after it throws, which the catch below logs and
                // rethrows.
                reader.ReadToFollowing("InputFilter");
                // Convert.ToUInt16 throws on values outside 0 to 65535, and Convert.ToByte below
                // throws on values outside 0 to 255; both cases end in the catch.
                inputFilter = Convert.ToUInt16(reader.ReadElementContentAsInt());
                for (int i = 0; i < 4; i++)
                {
                    reader.ReadToFollowing($"CounterState{i}");
                    (inputControlPlace.Controls.Find($"MODETHcnt{i:X}", true)[0] as TextBox).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 4; i++)
                {
                    reader.ReadToFollowing($"CounterConfiguration{i}");
                    // Configurations go to tempCounterCfg only, and reach Data.CounterCfg when
                    // WriteModuleControls copies them.
                    tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                }
                reader.ReadToFollowing("Outputs");
                outputs = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("DefaultOutputs");
                defOutputs = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("Watchdog");
                watchdog = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                // The exception is rethrown after logging, so the caller sees the failure, and the
                // check boxes and watchdog box keep their earlier values.
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }

            // Bit i of the filter sets box i; for example, 5 checks boxes 0 and 2. Setting Checked
            // fires Cb_CheckedChanged, which also updates Data unless the module is paused.
            for (int i = 0; i < 4; i++)
            {
                (inputControlPlace.Controls.Find($"MODETHif{i:X}", true)[0] as CheckBox).Checked = (((inputFilter >> i) & 1) == 1);
            }

            for (int i = 0; i < 3; i++)
            {
                CheckBox tempCB1, tempCB2;
                tempCB1 = (outputControlPlace.Controls.Find($"MODETHcbDOact{i:X}", true)[0] as CheckBox);
                tempCB2 = (outputControlPlace.Controls.Find($"MODETHcbDOdef{i:X}", true)[0] as CheckBox);
                tempCB1.Checked = (((outputs >> i) & 1) == 1);
                tempCB2.Checked = (((defOutputs >> i) & 1) == 1);
            }
            (outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text) = watchdog;
        }


        /// <summary>
        /// Copies every control value into Data and marks those fields Changed, so the next
        /// WriteETHModule sends them all; this is how edits made while paused reach the device.
        /// Captured values, capture and status are neither copied nor marked.
        /// </summary>
        public static void WriteModuleControls()
        {
            for (int i = 0; i < 4; i++)
            {
                if ((inputControlPlace.Controls.Find($"MODETHif{i:X}", true)[0] as CheckBox).Checked)
                {
                    Data.InputsFilter |= (ushort)(0x01 << i);
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(0x01 << i);
                }
                // Counter text that is not a valid uint becomes 0.
                if (uint.TryParse((inputControlPlace.Controls.Find($"MODETHcnt{i:X}", true)[0] as TextBox).Text, out uint temp))
                    Data.Counter[i] = temp;
                else
                    Data.Counter[i] = 0;

                // Counter configurations come from tempCounterCfg, which B_Click and
                // ReadConfiguration fill while paused.
                Data.CounterCfg[i] = tempCounterCfg[i];
            }

            CheckBox tempCB, tempCB2;
            for (int i = 0; i < 3; i++)
            {
                tempCB = (outputControlPlace.Controls.Find($"MODETHcbDOact{i:X}", true)[0] as CheckBox);
                tempCB2 = (outputControlPlace.Controls.Find($"MODETHcbDOdef{i:X}", true)[0] as CheckBox);
                if (tempCB2.Checked)
                {
                    Data.DefaultOutputs |= (byte)(0x01 << i);
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(0x01 << i);
                }
                if (tempCB.Checked)
                {
                    Data.Outputs |= (byte)(0x01 << i);
                }
                else
                {
                    Data.Outputs &= (byte)~(0x01 << i);
                }
            }
            // Watchdog text that is not a number, or is outside 0 to 65535, becomes 0.
            if (ushort.TryParse((outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text), out ushort temp2))
            {
                Data.Watchdog = temp2;
            }
            else
            {
                Data.Watchdog = 0;
            }
            // Marking these fields Changed makes WriteETHModule send them. Until then
            // ReadETHModule leaves them alone, since it only overwrites Unblocked fields.
            Data.InputsFilterState = FieldStatus.Changed;

            for (int i = 0; i < 4; i++)
            {
                Data.CounterCfgState[i] = FieldStatus.Changed;
                Data.CounterState[i] = FieldStatus.Changed;
            }
            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;

        }
    }
}
