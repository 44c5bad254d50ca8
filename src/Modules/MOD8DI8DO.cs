/*
 * Builds the WinForms panels for an eight-input, eight-output Modbus module and keeps the shared
 * Data object in step with both the controls and the device. UI handlers write edited values into
 * Data and mark each field with a FieldStatus: Blocked while the user edits it, Changed when a
 * value waits to be sent, and Unblocked when polling may overwrite it. Read8DI8DOModule copies
 * device values into Data only for Unblocked fields, and Write8DI8DOModule sends every Changed
 * field and returns it to Unblocked. While ModbusModule.Paused is set the handlers leave Data
 * alone, and WriteModuleControls later copies the controls into Data and marks them Changed.
 * CreateComponentsInputs and CreateComponentsOutputs must run before the XML configuration
 * methods, which find controls by name under the panels those two methods store.
 */
using EVMEMEX.LED;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    public class MOD8DI8DO
    {
        #region Variables
        /// <summary>
        /// Shared by the UI handlers and the device read and write routines. The volatile modifier
        /// applies only to this reference, not to the fields inside the object.
        /// </summary>
        public static volatile MOD8DI8DOData Data = new MOD8DI8DOData();

        /// <summary>
        /// Set by CreateComponentsInputs. WriteConfiguration, ReadConfiguration and
        /// WriteModuleControls search it for the filter checkboxes and counter text boxes by name,
        /// so they throw if it was never set.
        /// </summary>
        static Control inputControlPlace;
        /// <summary>
        /// Text saved by Tb_Enter and compared in Tb_Leave. One value serves every text box in both
        /// panels.
        /// </summary>
        private static string oldValue;

        /// <summary>
        /// Counter configuration words used while ModbusModule.Paused is set. B_Click edits them,
        /// WriteConfiguration saves them, ReadConfiguration loads them, and WriteModuleControls
        /// copies them into Data.CounterCfg.
        /// </summary>
        private static ushort[] tempCounterCfg = new ushort[8];

        /// <summary>
        /// Set by CreateComponentsOutputs and searched by name for the output checkboxes and the
        /// watchdog text box.
        /// </summary>
        static Control outputControlPlace;


        #endregion

        #region Methods
        #region Inputs

        /// <summary>
        /// Builds two tables on place: one with an LED and a filter checkbox per input, and one
        /// with a row per counter. Each control that a handler or a configuration method looks up
        /// gets a fixed prefix followed by its index 0–7 written in hex. The handlers read that
        /// index back at a fixed character position, so any change to a prefix must be matched
        /// there.
        /// </summary>
        public static void CreateComponentsInputs(Control place)
        {
            // Clicking the background requests focus for the clicked control. Tb_Leave, which
            // commits text box edits, runs only when a text box loses focus.
            place.Click += (sender, args) => (sender as Control).Focus();

            inputControlPlace = place;

            // Input table: column 0 holds captions and columns 1–8 hold the eight inputs. Row 0
            // shows the input number, row 1 the LED and row 2 the filter checkbox.
            TableLayoutPanel tlpi = new TableLayoutPanel
            {
                Name = "tlpi",
                Height = 10,
                Width = 20,
                AutoSize = true,
                ColumnCount = 10
            };

            // One AutoSize style for each of the ten columns declared in ColumnCount.
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpi.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tlpi.Padding = new Padding(5);
            tlpi.Location = new Point(10, 24);
            tlpi.RowStyles.Add(new RowStyle());
            tlpi.Click += (sender, args) => (sender as Control).Focus();


            place.Controls.Add(tlpi);

            Label label = new Label
            {
                AutoSize = true,
                Name = "label20",
                Text = "INPUTS",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlpi.Controls.Add(label, 0, 0);
            // Spans rows 0 and 1, beside the input numbers and the LEDs.
            tlpi.SetRowSpan(label, 2);

            label = new Label
            {
                AutoSize = true,
                Text = "FILTER",
                Name = "INPUTFILTER",
                TextAlign = ContentAlignment.BottomCenter
            };
            tlpi.Controls.Add(label, 0, 2);

            for (int i = 0; i < 8; i++)
            {
                Label inputText = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    Text = $"{i + 1}"
                };
                tlpi.Controls.Add(inputText, i + 1, 0);
                LED.LED inputLed = new LED.LED()
                {
                    Name = "MOD8DI8DOcbDI" + $"{i:X}",
                    ColorOn = Color.LimeGreen,
                    Anchor = AnchorStyles.None
                };
                // Row 1, in the same column as the number above it.
                tlpi.Controls.Add(inputLed, i + 1, 1);

                // Filter checkbox for input i. Cb_CheckedChanged sets or clears bit i of
                // Data.InputsFilter from it, reading the last character of the name as hex.
                CheckBox checkbox = new CheckBox()
                {
                    Name = "MOD8DI8DOif" + $"{i:X}"
                };
                checkbox.CheckedChanged += Cb_CheckedChanged;
                checkbox.TextAlign = ContentAlignment.MiddleCenter;
                checkbox.Anchor = AnchorStyles.Right;
                checkbox.AutoSize = true;
                tlpi.Controls.Add(checkbox, i + 1, 2);
            }

            // Counter table: the header labels sit in row 2 and counter i in row i + 3, so the
            // counters fill rows 3–10. The columns hold the name, counter value, captured value,
            // capture flag, status flag and configuration button.
            TableLayoutPanel tlp = new TableLayoutPanel
            {
                Name = "tlp",
                AutoSize = true,
                ColumnCount = 6
            };

            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tlp.Padding = new Padding(1);
            // Fixed position below the input table.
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

            tlp.Click += (sender, args) => (sender as Control).Focus();

            place.Controls.Add(tlp);

            label = new Label
            {
                AutoSize = true,
                Name = "label19",
                Text = $"COUNTER_VALUE",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(label, 1, 2);

            label = new Label
            {
                AutoSize = true,
                Name = "label18",
                Text = $"CAPTURED_VALUE",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(label, 2, 2);

            label = new Label
            {
                AutoSize = true,
                Name = "label15",
                Text = $"CAPTURE",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(label, 3, 2);

            label = new Label
            {
                AutoSize = true,
                Name = "label24",
                Text = $"STATUS",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(label, 4, 2);

            label = new Label
            {
                AutoSize = true,
                Name = "label17",
                Text = $"COUNTER_CONF",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.None
            };
            tlp.Controls.Add(label, 5, 2);

            for (byte i = 0; i < 8; i++)
            {
                label = new Label
                {
                    AutoSize = true,
                    Name = "MOD8DI8DOcl" + $"{i:X}",
                    Text = $"Licznik {i + 1}",
                    TextAlign = ContentAlignment.MiddleRight,
                    Anchor = AnchorStyles.Right
                };
                tlp.Controls.Add(label, 0, i + 3);

                // Counter value box. Tb_Enter and Tb_Leave take the index from character 12 of the
                // name, e.g. "MOD8DI8DOcnt3" gives 3, which selects Data.Counter[3].
                TextBox textBox = new TextBox
                {
                    Size = new Size(100, 20),
                    Name = "MOD8DI8DOcnt" + $"{i:X}",
                    BorderStyle = BorderStyle.FixedSingle
                };
                textBox.Enter += Tb_Enter;
                textBox.Leave += Tb_Leave;
                textBox.Anchor = AnchorStyles.None;
                tlp.Controls.Add(textBox, 1, i + 3);

                // Captured value box. Its longer prefix puts the index at character 13, selecting
                // Data.CCounter.
                textBox = new TextBox
                {
                    Size = new Size(100, 20),
                    Name = "MOD8DI8DOccnt" + $"{i:X}",
                    BorderStyle = BorderStyle.FixedSingle
                };
                textBox.Enter += Tb_Enter;
                textBox.Leave += Tb_Leave;
                textBox.Anchor = AnchorStyles.None;
                tlp.Controls.Add(textBox, 2, i + 3);

                // Capture flag: sets or clears bit i of Data.Capture.
                CheckBox cb = new CheckBox()
                {
                    AutoSize = true,
                    Text = string.Empty,
                    Name = "MOD8DI8DOcc" + $"{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = AnchorStyles.None;

                tlp.Controls.Add(cb, 3, i + 3);
                // Status flag: sets or clears bit i of Data.Status.
                cb = new CheckBox()
                {
                    AutoSize = true,
                    Text = string.Empty,
                    Name = "MOD8DI8DOcs" + $"{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                cb.CheckedChanged += Cb_CheckedChanged;
                cb.Anchor = AnchorStyles.None;
                tlp.Controls.Add(cb, 4, i + 3);

                // B_Click reads the last character of this name as the counter index.
                Button button = new Button()
                {
                    Text = "Konfiguruj",
                    Name = "MOD8DI8DOck" + $"{i:X}",
                    FlatStyle = FlatStyle.Flat
                };
                button.Click += B_Click;
                button.Anchor = AnchorStyles.None;
                tlp.Controls.Add(button, 5, i + 3);

            }
        }

        /// <summary>
        /// Commits the text typed into a counter, captured counter or watchdog box. When the text
        /// differs from what Tb_Enter saved, it is parsed into Data and the field is marked Changed
        /// for the next write. When the text is unchanged, the field goes back to Unblocked so
        /// polling can refresh it.
        /// </summary>
        private static void Tb_Leave(object sender, EventArgs e)
        {
            // While paused nothing is committed here. WriteModuleControls reads the text boxes
            // directly instead.
            if (ModbusModule.Paused)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8DI8DOcnt"))
            {
                // oldValue is null when the field was still Changed on entry. Any text then counts
                // as new, so the pending edit stays queued.
                if ((sender as TextBox).Text != oldValue)
                {
                    if (uint.TryParse((sender as TextBox).Text, out uint x))
                    {
                        // The index is the character right after the 12-character prefix, e.g.
                        // "MOD8DI8DOcnt5" writes Counter[5].
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = x;
                    }
                    else
                    {
                        // Text that does not parse as a uint stores 0. Examples are "abc", "-5",
                        // or a number above uint.MaxValue.
                        Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = 0;
                    }
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Unblocked;
                }

            }
            // This 13-character prefix differs from the counter prefix at its eleventh character
            // ('c' against 'n'), so a name matches only one of the two checks.
            if ((sender as TextBox).Name.StartsWith("MOD8DI8DOccnt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {

                    if (uint.TryParse((sender as TextBox).Text, out uint x))
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = x;
                    }
                    else
                    {
                        Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = 0;
                    }
                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = FieldStatus.Changed;
                }
                else
                {
                    Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = FieldStatus.Unblocked;
                }
            }
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                if ((sender as TextBox).Text != oldValue)
                {
                    // The watchdog parses as ushort, so the range is 0–65535, and "70000" stores
                    // 0.
                    if (ushort.TryParse((sender as TextBox).Text, out ushort x))
                    {
                        Data.Watchdog = x;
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
        /// Blocks polling for the field and saves its text (null while an edit waits to be sent), so
        /// Tb_Leave can tell whether the user changed anything. Only one oldValue exists, so this
        /// relies on Enter and Leave of the same box coming in pairs.
        /// </summary>
        private static void Tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused)
            {
                return;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8DI8DOcnt"))
            {
                oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                // Blocked stops Read8DI8DOModule from replacing the value while the user types. It
                // also keeps Write8DI8DOModule from sending it, because that method sends only
                // Changed fields.
                Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("MOD8DI8DOccnt"))
            {
                oldValue = Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = FieldStatus.Blocked;
            }
            if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
                Data.WatchdogState = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// The last character of the button name is the counter index in hex. Counters 0 and 2 open
        /// the dialog with the external clock option.
        /// </summary>
        private static void B_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Example: "MOD8DI8DOck2" gives "2", parsed as hex to id 2, which takes the external
            // clock branch.
            ushort id = Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)), 16);
            bool externalClock = false;
            if (id == 0 || id == 2)
            {
                externalClock = true;
            }

            // While paused, the dialog result is kept in tempCounterCfg and reaches Data only
            // through WriteModuleControls.
            if (ModbusModule.Paused)
            {
                using CounterConfiguration cc = new CounterConfiguration(tempCounterCfg[id], externalClock);
                if (cc.ShowDialog() == DialogResult.OK)
                {
                    tempCounterCfg[id] = cc.CounterCfg;
                }
            }
            else
            {
                using CounterConfiguration cc = new CounterConfiguration(Data.CounterCfg[id], externalClock);

                // Blocked while the dialog is open so polling does not replace CounterCfg[id]. The
                // dialog shows the value that was current when it opened.
                Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Blocked;

                if (cc.ShowDialog() == DialogResult.OK)
                {
                    // The OK result replaces the stored word and is queued for Write8DI8DOModule.
                    Data.CounterCfg[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = cc.CounterCfg;
                    Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Changed;
                }
                else
                {
                    // On cancel nothing is queued, and polling resumes for this field.
                    Data.CounterCfgState[Convert.ToUInt16((button.Name.Substring(button.Name.Length - 1, 1)))] = FieldStatus.Unblocked;
                }
            }
        }

        #endregion

        #region outputs

        /// <summary>
        /// Builds the output table. Columns 1–8 hold output numbers in row 0, output-state
        /// checkboxes in row 1 and default-state checkboxes in row 2. Row 3 holds the watchdog text
        /// box across columns 1–4, followed by its unit label.
        /// </summary>
        public static void CreateComponentsOutputs(Control place)
        {
            place.Click += (sender, args) => (sender as Control).Focus();
            outputControlPlace = place;

            TableLayoutPanel tlp = new TableLayoutPanel
            {
                Name = "tlpOutputs",
                AutoSize = true,
                Padding = new Padding(1),
                ColumnCount = 9
            };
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

            Label label = new Label
            {
                Name = "label21",
                Text = $"Stan wyjść",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(label, 0, 1);

            label = new Label
            {
                Name = "label22",
                Text = $"Domyślny stan wyjść",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(label, 0, 2);

            label = new Label
            {
                Name = "label29",
                Text = $"Watchdog",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            tlp.Controls.Add(label, 0, 3);

            for (int i = 0; i < 8; i++)
            {
                Label numberLabel = new Label
                {
                    AutoSize = true,
                    Anchor = AnchorStyles.None,
                    TextAlign = ContentAlignment.MiddleCenter,
                    MinimumSize = new Size(22, 0),
                    Text = $"{i + 1}"
                };
                tlp.Controls.Add(numberLabel, i + 1, 0);

                // Output state for output i. Cb_CheckedChanged reads the index at character 16 of
                // the name and toggles bit i of Data.Outputs.
                CheckBox cb1 = new CheckBox()
                {
                    Name = "MOD8DI8DOcbDOact" + $"{i:X}",
                    Text = string.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb1.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb1, i + 1, 1);

                // Default state for output i, which toggles bit i of Data.DefaultOutputs.
                cb1 = new CheckBox()
                {
                    Name = "MOD8DI8DOcbDOdef" + $"{i:X}",
                    Text = string.Empty,
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat
                };
                cb1.CheckedChanged += Cb_CheckedChanged;
                tlp.Controls.Add(cb1, i + 1, 2);
            }

            // Shares Tb_Enter and Tb_Leave with the counter boxes. Those handlers recognise it by
            // the name "watchdogTxt" and store the value in Data.Watchdog.
            TextBox textBox = new TextBox
            {
                Size = new Size(100, 20),
                AutoSize = true,
                Name = "watchdogTxt",
                Anchor = AnchorStyles.Left,
                BorderStyle = BorderStyle.FixedSingle
            };

            textBox.Enter += Tb_Enter;
            textBox.Leave += Tb_Leave;

            tlp.Controls.Add(textBox, 1, 3);
            tlp.SetColumnSpan(textBox, 4);

            label = new Label
            {
                Text = $"[ms]",
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            tlp.Controls.Add(label, 5, 3);
            tlp.SetColumnSpan(label, 2);
        }

        /// <summary>
        /// Turns one checkbox change into one bit of a mask in Data. The field is Blocked while its
        /// value changes so a concurrent read skips it, then Changed so the next write sends the
        /// whole mask. Example: checking "MOD8DI8DOcbDOact5" ORs 1 &lt;&lt; 5 = 0x20 into
        /// Data.Outputs, and unchecking it ANDs the mask with ~0x20, leaving the other bits alone.
        /// </summary>
        private static void Cb_CheckedChanged(object sender, EventArgs e)
        {
            // While paused, checkbox changes stay in the controls until WriteModuleControls
            // collects them. That includes changes made by ReadConfiguration.
            if (ModbusModule.Paused)
            {
                return;
            }
            // Both output prefixes are 16 characters long, so the index is character 16.
            if ((sender as CheckBox).Name.StartsWith("MOD8DI8DOcbDOdef"))
            {
                Data.DefaultOutputsState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.DefaultOutputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(16, 1)));
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(16, 1)));
                }
                Data.DefaultOutputsState = FieldStatus.Changed;
            }
            if ((sender as CheckBox).Name.StartsWith("MOD8DI8DOcbDOact"))
            {
                Data.OutputsState = FieldStatus.Blocked;

                if ((sender as CheckBox).Checked)
                {
                    Data.Outputs |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(16, 1)));
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(16, 1)));
                }
                Data.OutputsState = FieldStatus.Changed;
            }
            // Only this index is parsed as hex. The other prefixes use decimal, which gives the
            // same result for the digits 0–7.
            if ((sender as CheckBox).Name.StartsWith("MOD8DI8DOif"))
            {
                Data.InputsFilterState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.InputsFilter |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16));
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(11, 1), 16));
                }
                Data.InputsFilterState = FieldStatus.Changed;
            }
            // The "MOD8DI8DOcc" prefix also starts the captured-value text box names. Those are
            // TextBoxes and never raise CheckedChanged here, so only the capture checkboxes reach
            // this branch.
            if ((sender as CheckBox).Name.StartsWith("MOD8DI8DOcc"))
            {
                Data.CaptureState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Capture |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                else
                {
                    Data.Capture &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                Data.CaptureState = FieldStatus.Changed;
            }
            if ((sender as CheckBox).Name.StartsWith("MOD8DI8DOcs"))
            {
                Data.StatusState = FieldStatus.Blocked;
                if ((sender as CheckBox).Checked)
                {
                    Data.Status |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                else
                {
                    Data.Status &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
                }
                Data.StatusState = FieldStatus.Changed;
            }
        }

        #endregion

        #region Communication

        /// <summary>
        /// Polls each block with mm.ReadDevice and copies a value into Data only when that field is
        /// Unblocked. This keeps values being edited (Blocked) and values waiting to be written
        /// (Changed). A null block is skipped and its previous values remain. Multi-byte values go
        /// through BitConverter, which follows the host byte order: on a little-endian host, bytes
        /// {5, 0} give InputsFilter 5.
        /// </summary>
        public static void Read8DI8DOModule(ModbusModule mm)
        {
            byte[] tab = mm.ReadDevice(24, 1);

            if (tab != null)
            {
                if (Data.DefaultOutputsState == FieldStatus.Unblocked)
                {
                    Data.DefaultOutputs = tab[0];
                }
            }

            tab = mm.ReadDevice(34, 2);

            if (tab != null)
            {
                if (Data.InputsFilterState == FieldStatus.Unblocked)
                {
                    Data.InputsFilter = BitConverter.ToUInt16(tab, 0);
                }
            }

            // Inputs come from byte 0 and outputs from byte 2 of this block. Byte 2 matches
            // address 102, where Write8DI8DOModule writes Outputs.
            tab = mm.ReadDevice(100, 4);

            if (tab != null)
            {
                if (Data.InputsState == FieldStatus.Unblocked)
                {
                    Data.Inputs = tab[0];
                }
                if (Data.OutputsState == FieldStatus.Unblocked)
                {
                    Data.Outputs = tab[2];
                }
            }

            // Eight 32-bit counters of four bytes each. Counter i starts at offset i * 4, e.g.
            // counter 3 occupies bytes 12–15, matching write address 104 + 12 = 116.
            tab = mm.ReadDevice(104, 32);

            if (tab != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.Counter[i] = BitConverter.ToUInt32(tab, i * 4);
                    }
                }

            }

            // Captured counters use the same layout from address 168.
            tab = mm.ReadDevice(168, 32);

            if (tab != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        Data.CCounter[i] = BitConverter.ToUInt32(tab, i * 4);
                    }
                }
            }

            // Eight 16-bit configuration words, with word i at offset i * 2.
            tab = mm.ReadDevice(232, 16);

            if (tab != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
                    {
                        Data.CounterCfg[i] = BitConverter.ToUInt16(tab, i * 2);
                    }
                }
            }

            // The capture mask is in byte 0 and the status mask in byte 2, matching write
            // addresses 264 and 266.
            tab = mm.ReadDevice(264, 4);

            if (tab != null)
            {
                if (Data.CaptureState == FieldStatus.Unblocked)
                {
                    Data.Capture = tab[0];
                }
                if (Data.StatusState == FieldStatus.Unblocked)
                {
                    Data.Status = tab[2];
                }
            }

            // Watchdog value at address 16, the same address Write8DI8DOModule uses.
            tab = mm.ReadDevice(16, 2);

            if (tab != null)
            {
                if (Data.WatchdogState == FieldStatus.Unblocked)
                {
                    Data.Watchdog = BitConverter.ToUInt16(tab, 0);
                }
            }
        }

        /// <summary>
        /// Every field marked Changed is set to Unblocked, then written. The loop runs again while
        /// any field is still Changed, because the UI thread can mark a field during the writes.
        /// Writes with a null or failed result are not checked here. The field is marked Unblocked
        /// either way.
        /// </summary>
        public static void Write8DI8DOModule(ModbusModule mm)
        {
            // The do loop makes at least one pass. A pass with no Changed field writes nothing and
            // ends.
            do
            {
                // Two-byte buffer for the input filter. Each later group replaces tab with a
                // buffer of the size its values need.
                byte[] tab = new byte[2];

                if (Data.InputsFilterState == FieldStatus.Changed)
                {
                    Data.InputsFilterState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.InputsFilter).CopyTo(tab, 0);
                    mm.WriteDevice(34, tab);
                }

                // One byte each for the default outputs at 24 and the outputs at 102.
                tab = new byte[1];

                if (Data.DefaultOutputsState == FieldStatus.Changed)
                {
                    Data.DefaultOutputsState = FieldStatus.Unblocked;
                    tab[0] = Data.DefaultOutputs;
                    mm.WriteDevice(24, tab);
                }

                if (Data.OutputsState == FieldStatus.Changed)
                {
                    Data.OutputsState = FieldStatus.Unblocked;
                    tab[0] = Data.Outputs;
                    mm.WriteDevice(102, tab);
                }

                // Reused for all sixteen counter writes. GetBytes fills all four bytes every time,
                // so nothing from the previous counter remains.
                tab = new byte[4];

                for (uint i = 0; i < 8; i++)
                {
                    if (Data.CounterState[i] == FieldStatus.Changed)
                    {
                        Data.CounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.Counter[i]).CopyTo(tab, 0);
                        // Address 104 + i * 4, e.g. counter 7 is written at 132.
                        mm.WriteDevice(104 + (i * 4), tab);
                    }
                }

                for (uint i = 0; i < 8; i++)
                {
                    if (Data.CCounterState[i] == FieldStatus.Changed)
                    {
                        Data.CCounterState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CCounter[i]).CopyTo(tab, 0);
                        mm.WriteDevice(168 + (i * 4), tab);
                    }
                }

                tab = new byte[2];

                for (uint i = 0; i < 8; i++)
                {
                    if (Data.CounterCfgState[i] == FieldStatus.Changed)
                    {
                        Data.CounterCfgState[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(tab, 0);
                        // Address 232 + i * 2, e.g. word 3 is written at 238.
                        mm.WriteDevice(232 + (i * 2), tab);
                    }
                }

                tab = new byte[1];

                if (Data.CaptureState == FieldStatus.Changed)
                {
                    Data.CaptureState = FieldStatus.Unblocked;
                    tab[0] = Data.Capture;
                    mm.WriteDevice(264, tab);
                }
                if (Data.StatusState == FieldStatus.Changed)
                {
                    Data.StatusState = FieldStatus.Unblocked;
                    tab[0] = Data.Status;
                    mm.WriteDevice(266, tab);
                }

                tab = new byte[2];

                if (Data.WatchdogState == FieldStatus.Changed)
                {
                    Data.WatchdogState = FieldStatus.Unblocked;
                    BitConverter.GetBytes(Data.Watchdog).CopyTo(tab, 0);
                    mm.WriteDevice(16, tab);
                }
            }
            while (Data.InputsFilterState == FieldStatus.Changed || Data.WatchdogState == FieldStatus.Changed || Data.StatusState == FieldStatus.Changed || Data.CaptureState == FieldStatus.Changed || Data.OutputsState == FieldStatus.Changed || Data.DefaultOutputsState == FieldStatus.Changed || Data.CounterState[0] == FieldStatus.Changed || Data.CounterState[1] == FieldStatus.Changed || Data.CounterState[2] == FieldStatus.Changed || Data.CounterState[3] == FieldStatus.Changed || Data.CounterState[4] == FieldStatus.Changed || Data.CounterState[5] == FieldStatus.Changed || Data.CounterState[6] == FieldStatus.Changed || Data.CounterState[7] == FieldStatus.Changed || Data.CCounterState[0] == FieldStatus.Changed || Data.CCounterState[1] == FieldStatus.Changed || Data.CCounterState[2] == FieldStatus.Changed || Data.CCounterState[3] == FieldStatus.Changed || Data.CCounterState[4] == FieldStatus.Changed || Data.CCounterState[5] == FieldStatus.Changed || Data.CCounterState[6] == FieldStatus.Changed || Data.CCounterState[7] == FieldStatus.Changed || Data.CounterCfgState[0] == FieldStatus.Changed || Data.CounterCfgState[1] == FieldStatus.Changed || Data.CounterCfgState[2] == FieldStatus.Changed || Data.CounterCfgState[3] == FieldStatus.Changed || Data.CounterCfgState[4] == FieldStatus.Changed || Data.CounterCfgState[5] == FieldStatus.Changed || Data.CounterCfgState[6] == FieldStatus.Changed || Data.CounterCfgState[7] == FieldStatus.Changed);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Saves the module settings under a MOD8DI8DO element. The filter, counters, outputs and
        /// watchdog are taken from the controls rather than from Data. Element names and order must
        /// match ReadConfiguration, which reads forward through them.
        /// </summary>
        public static void WriteConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MOD8DI8DO");
            ushort inputFilter = 0;
            for (int i = 0; i < 8; i++)
            {
                if (((inputControlPlace.Controls.Find("MOD8DI8DOif" + $"{i:X}", true)[0]) as CheckBox).Checked)
                {
                    // Bits are added, which equals OR because each bit is added at most once. For
                    // example, filters on inputs 1 and 3 (i = 0 and 2) give 1 + 4 = 5.
                    inputFilter += Convert.ToUInt16(1 << i);
                }
            }
            writer.WriteElementString("InputFilter", inputFilter.ToString());

            for (int i = 0; i < 8; i++)
            {
                // Saved as the raw text, whether or not it parses as a number.
                writer.WriteElementString("CounterState" + $"{i}", ((inputControlPlace.Controls.Find("MOD8DI8DOcnt" + $"{i:X}", true)[0]) as TextBox).Text);
            }
            // While paused this saves the dialog results held in tempCounterCfg. Otherwise it
            // saves the last values in Data.CounterCfg, as polled or edited.
            if (ModbusModule.Paused)
            {
                for (int i = 0; i < 8; i++)
                {
                    writer.WriteElementString("CounterConfiguration" + $"{i}", tempCounterCfg[i].ToString());
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
                }
            }

            byte outputs = 0, defaultOutputs = 0;

            for (int i = 0; i < 8; i++)
            {
                CheckBox outCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOact{i:X}", true)[0]) as CheckBox;
                CheckBox outDefCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOdef{i:X}", true)[0]) as CheckBox;

                if (outCb.Checked)
                {
                    outputs += Convert.ToByte(1 << i);
                }
                if (outDefCb.Checked)
                {
                    defaultOutputs += Convert.ToByte(1 << i);
                }
            }

            writer.WriteElementString("Outputs", outputs.ToString());
            writer.WriteElementString("DefaultOutputs", defaultOutputs.ToString());

            // Raw watchdog text, read back as a string by ReadConfiguration.
            writer.WriteElementString("Watchdog", outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads settings written by WriteConfiguration. ReadToFollowing only moves forward, so the
        /// elements must appear in this order: InputFilter, CounterState0–7,
        /// CounterConfiguration0–7, Outputs, DefaultOutputs, Watchdog. Counter texts and
        /// tempCounterCfg are updated as each element is read. The filter, output and watchdog
        /// controls change only after every element has been read.
        /// </summary>
        public static void ReadConfiguration(XmlReader reader)
        {

            byte outputs, defOutputs;
            ushort inputFilter;
            string watchdog;
            try
            {
                reader.ReadToFollowing("InputFilter");
                // Convert.ToUInt16 throws on a negative number or one above 65535. That error,
                // like a reader error, is rethrown after the console message.
                inputFilter = Convert.ToUInt16(reader.ReadElementContentAsInt());

                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing("CounterState" + $"{i}");
                    ((inputControlPlace.Controls.Find("MOD8DI8DOcnt" + $"{i:X}", true)[0]) as TextBox).Text = reader.ReadElementContentAsString();
                }
                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing("CounterConfiguration" + $"{i}");
                    // Stored in tempCounterCfg, not in Data. It reaches the device through
                    // WriteModuleControls and is saved again by a paused WriteConfiguration.
                    tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
                }
                reader.ReadToFollowing("Outputs");
                // Convert.ToByte accepts only 0–255, so a larger saved mask throws.
                outputs = Convert.ToByte(reader.ReadElementContentAsInt());
                reader.ReadToFollowing("DefaultOutputs");
                defOutputs = Convert.ToByte(reader.ReadElementContentAsInt());

                reader.ReadToFollowing("Watchdog");
                watchdog = reader.ReadElementContentAsString();

            }
            catch (Exception)
            {
                // Logs the message and rethrows, so the caller sees the original exception. The
                // checkboxes and watchdog text below are left unchanged.
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }

            for (int i = 0; i < 8; i++)
            {
                CheckBox outCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOact{i:X}", true)[0]) as CheckBox;
                CheckBox outDefCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOdef{i:X}", true)[0]) as CheckBox;
                CheckBox filterCb = (inputControlPlace.Controls.Find($"MOD8DI8DOif{i:X}", true)[0]) as CheckBox;

                // Bit i of each mask sets checkbox i, e.g. outputs = 5 checks outputs 1 and 3.
                // Setting Checked raises Cb_CheckedChanged, which updates Data unless paused.
                outCb.Checked = (outputs >> i & 0x1) == 1;
                outDefCb.Checked = (defOutputs >> i & 0x1) == 1;
                filterCb.Checked = (inputFilter >> i & 0x1) == 1;
            }
            outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text = watchdog;
        }

        /// <summary>
        /// Copies the filter, counter, output and watchdog controls into Data and marks those
        /// fields Changed, so the next Write8DI8DOModule sends them all. This is how settings
        /// edited while paused, including tempCounterCfg, reach the device. Counter or watchdog
        /// text that does not parse becomes 0.
        /// </summary>
        public static void WriteModuleControls()
        {
            for (int i = 0; i < 8; i++)
            {
                if (((inputControlPlace.Controls.Find("MOD8DI8DOif" + $"{i:X}", true)[0]) as CheckBox).Checked)
                {
                    // Each bit is set or cleared on its own, so bits 8–15 of the ushort
                    // InputsFilter keep their current values.
                    Data.InputsFilter |= (ushort)(1 << i);
                }
                else
                {
                    Data.InputsFilter &= (ushort)~(1 << i);
                }

                if (uint.TryParse(((inputControlPlace.Controls.Find("MOD8DI8DOcnt" + $"{i:X}", true)[0]) as TextBox).Text, out uint x))
                {
                    Data.Counter[i] = x;
                }
                else
                {
                    Data.Counter[i] = 0;
                }
                // Replaces every configuration word with the tempCounterCfg entry, whether or not
                // B_Click changed it.
                Data.CounterCfg[i] = tempCounterCfg[i];
            }
            for (int i = 0; i < 8; i++)
            {
                CheckBox outCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOact{i:X}", true)[0]) as CheckBox;
                CheckBox outDefCb = (outputControlPlace.Controls.Find($"MOD8DI8DOcbDOdef{i:X}", true)[0]) as CheckBox;
                if (outDefCb.Checked)
                {
                    Data.DefaultOutputs |= (byte)(1 << i);
                }
                else
                {
                    Data.DefaultOutputs &= (byte)~(1 << i);
                }
                if (outCb.Checked)
                {
                    Data.Outputs |= (byte)(1 << i);
                }
                else
                {
                    Data.Outputs &= (byte)~(1 << i);
                }

            }

            // The ushort range is 0–65535, so "70000" or empty text gives 0.
            if (ushort.TryParse(outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out ushort x1))
            {
                Data.Watchdog = x1;
            }
            else
            {
                Data.Watchdog = 0;
            }

            // Only the fields filled above are marked. The captured counters and the capture and
            // status masks keep their current state.
            Data.InputsFilterState = FieldStatus.Changed;
            for (int i = 0; i < 8; i++)
            {
                Data.CounterCfgState[i] = FieldStatus.Changed;
                Data.CounterState[i] = FieldStatus.Changed;
            }
            Data.OutputsState = FieldStatus.Changed;
            Data.DefaultOutputsState = FieldStatus.Changed;
            Data.WatchdogState = FieldStatus.Changed;
        }
        #endregion
        #endregion
    }
}
