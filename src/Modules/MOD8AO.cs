/*
 * Drives the configuration screen of an eight-channel analog output module: it builds the WinForms
 * controls, keeps values in the shared static Data object, and moves them to and from the device
 * over Modbus and to and from XML. Focus handlers and Modbus routines cooperate through each
 * value's FieldStatus. Entering a control sets Blocked, and leaving sets Changed if the content
 * differs. write8AOModule sends Changed values and resets them to Unblocked, and read8AOModule
 * overwrites only Unblocked ones. CreateComponents must run first, since the XML methods and
 * writeModuleControls find controls by name under the place it stores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
    /// <summary>
    /// Moduł 8 wyjść analogowych.
    /// </summary>
    public class MOD8AO
    {
        /// <summary>
        /// Komponent rodzica dodanych elementów sterowania.
        /// </summary>
        static Control controlPlace;

        /// <summary>
        /// Wartość pola zapamiętana przed rozpoczęciem jego edycji w komponencie sterowania.
        /// </summary>
        static string oldValue;

        /// <summary>
        /// Metoda dodająca odpowiednie komponenty sterowania do wybranego komponentu rodzica.
        /// </summary>
        /// <param name="place">Rodzic komponentów sterowania.</param>
        public static void CreateComponents(Control place)
        {
            // Kept in a static field so the XML methods and writeModuleControls can search these
            // controls later; before this runs they fail on a null reference, and a second call
            // points them at the new place.
            controlPlace = place;

            // Clicking an empty area asks the container for focus, so a focused text box or list
            // can lose focus and raise Leave, which commits its edit into Data.
            place.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };

            // Six columns: channel name, output type, register value, value, default register
            // value and default value; nine rows: a header row plus one per channel.
            TableLayoutPanel tlp = new TableLayoutPanel()
            {
                Name = "tlp",
                AutoSize = true,
                ColumnCount = 6,
            };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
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
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());
            tlp.RowStyles.Add(new RowStyle());

            tlp.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };

            place.Controls.Add(tlp);

            Label lbl;
            TextBox tb;
            ComboBox cb;

            // Header labels start at column 1 so column 0 stays free above the channel names.
            lbl = new Label() { Name = "MOD8AOOutMode", Text = "Typ wyjścia", AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 1, 0);
            lbl = new Label() { Name = "MOD8AORegValue", Text = "Wartość\nrejestru", AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 2, 0);
            lbl = new Label() { Name = "MOD8AOValue", Text = "Wartość", AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 3, 0);
            lbl = new Label() { Name = "MOD8AODefValueReg", Text = "Wartość\ndomyślna", AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 4, 0);
            lbl = new Label() { Name = "MOD8AODefValue", Text = "Wartość\ndomyślna", AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 5, 0);

            // The watchdog label, text box and unit label sit outside the table at fixed pixel
            // positions below it.
            lbl = new Label()
            {
                Text = "Watchdog",
                Name = "WATCHDOG",
                Location = new Point(12, 320),
                AutoSize = false,
                Size = new Size(160, 20),
                TextAlign = ContentAlignment.MiddleCenter,
            };
            place.Controls.Add(lbl);
                        
            tb = new TextBox()
            {
                Size = new Size(100, 20),
                Name = "watchdogTxt",
                Location = new Point(180, 317),
                BorderStyle = BorderStyle.FixedSingle,
            };
            // The watchdog box shares the text box handlers, which tell it apart by its name
            // watchdogTxt.
            tb.Enter += tb_Enter;
            tb.Leave += tb_Leave;
            place.Controls.Add(tb);

            lbl = new Label()
            {
                Text = string.Format("[ms]"),
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Location = new Point(290, 320),
            };
            place.Controls.Add(lbl);

            // Each channel i goes in table row i + 1, and its index is written into control names
            // as one digit that the handlers cut out at a fixed position. For example,
            // "MOD8AODef5" gives Substring(9, 1) = "5" and row 5. The names must keep those
            // prefixes and a single-digit index.
            for (int i = 0; i < 8; i++)
            {
                lbl = new Label()
                {
                    Name = $"MOD8AOcbI{i:X}",
                    Anchor = AnchorStyles.None,
                    Text = $@"Kanał {i + 1}",
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
                };
                tlp.Controls.Add(lbl, 0, i + 1);

                // The combo box name uses a decimal index and the text boxes a hexadecimal one;
                // for 0 to 7 both spell the same digit.
                cb = new ComboBox()
                {
                    Name = $"MOD8AOcfg{i}",
                    Anchor = AnchorStyles.None,
                    FlatStyle = FlatStyle.Flat,
                    DropDownStyle = ComboBoxStyle.DropDownList,
                };
                cb.Items.Add("Wyłączone");
                cb.Items.Add("Wyjście 0V do 10V");
                cb.Items.Add("Wyjście 0mA do 20mA");
                cb.Items.Add("Wyjście 4mA do 20mA");
                // The selected index itself becomes AOUTCfg and is written to the device, so item
                // order decides the values sent; index 2 is the initial choice.
                cb.SelectedIndex = 2;
                cb.Width = 130;
                cb.Enter += type_Enter;
                cb.Leave += type_Leave;
                tlp.Controls.Add(cb, 1, i + 1);

                // Register value box; its edits go to AOUT and are sent at address 104 + 2i.
                tb = new TextBox()
                {
                    Size = new Size(50, 20),
                    Name = $"MOD8AO{i:X}",
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle,
                };
                tb.Enter += tb_Enter;
                tb.Leave += tb_Leave;
                tb.Enabled = true;
                tlp.Controls.Add(tb, 2, i + 1);

                lbl = new Label()
                {
                    AutoSize = true,
                    Name = $"MOD8AOValue{i}",
                    Text = "0",
                    Anchor = AnchorStyles.None,
                };
                tlp.Controls.Add(lbl, 3, i + 1);

                // Default value box; its edits go to AOUTDef and are sent at address 120 + 2i.
                tb = new TextBox()
                {
                    Size = new Size(50, 20),
                    Name = $"MOD8AODef{i:X}",
                    Anchor = AnchorStyles.None,
                    BorderStyle = BorderStyle.FixedSingle,
                };
                tb.Enter += tb_Enter;
                tb.Leave += tb_Leave;
                tlp.Controls.Add(tb, 4, i + 1);

                lbl = new Label()
                {
                    AutoSize = true,
                    Name = $"MOD8AODefValue{i}",
                    Text = "0",
                    Anchor = AnchorStyles.None,
                };
                tlp.Controls.Add(lbl, 5, i + 1);
            }
        }

        /// <summary>
        /// Odblokowanie wyświetlanej wartości po wyjściu z pola wyboru.
        /// </summary>
        static void type_Leave(object sender, EventArgs e)
        {
            // While ModbusModule.Paused is true the field's status is left as it is.
            if (ModbusModule.Paused == true)
                return;

            // "MOD8AOcfg" is nine characters, so the tenth character is the channel digit.
            int row = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));

            // The list takes no typed text, so an item stays selected.
            if (oldValue != (sender as ComboBox).SelectedItem.ToString())
            {
                // When Enter stored null because the field was already Changed, every selection
                // differs from oldValue and the field stays Changed. Otherwise picking the fourth
                // item stores index 3 and marks it for write8AOModule, while reselecting the old
                // item just unblocks it.
                MOD8AO.Data.AOUTCfg[row] = (ushort)(sender as ComboBox).SelectedIndex;
                MOD8AO.Data.AOUTCfg_State[row] = FieldStatus.Changed;
            }
            else
                MOD8AO.Data.AOUTCfg_State[row] = FieldStatus.Unblocked;
        }

        /// <summary>
        /// Blokada wyświetlanej wartości podczas edycji.
        /// </summary>
        static void type_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
                return;

            int row = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));

            try
            {
                // Null is stored for a field already Changed so that leaving without a new choice
                // keeps the pending write. If no item is selected, ToString throws, the empty
                // catch swallows it, and oldValue keeps whatever the last control left there.
                oldValue = MOD8AO.Data.AOUTCfg_State[row] == FieldStatus.Changed ? null : (sender as ComboBox).SelectedItem.ToString();
            }
            catch
            {

            }

            // Blocked keeps read8AOModule from overwriting this value in Data while the user
            // edits, and keeps write8AOModule from sending it.
            MOD8AO.Data.AOUTCfg_State[row] = FieldStatus.Blocked;
        }

        /// <summary>
        /// Odblokowanie wyświetlanej wartości po wyjściu z pola edycji.
        /// </summary>
        static void tb_Leave(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
                return;

            // The Def prefix must be tested before plain "MOD8AO", which it also starts with. In
            // the other order "MOD8AODef3" would give Substring(6, 1) = "D", hex 13, an index past
            // the eight-element arrays.
            if ((sender as TextBox).Name.StartsWith("MOD8AODef"))
            {
                // The digit is parsed as hexadecimal to match the {i:X} name format.
                int row = Convert.ToByte((sender as TextBox).Name.Substring(9, 1), 16);
                if ((sender as TextBox).Text != oldValue)
                {
                    // Text that is empty, negative, above 65535 or not a number is stored as 0 and
                    // still marked Changed, so 0 is sent while the box keeps showing the typed
                    // text.
                    if (ushort.TryParse((sender as TextBox).Text, out ushort value))
                        MOD8AO.Data.AOUTDef[row] = value;
                    else
                        MOD8AO.Data.AOUTDef[row] = 0;
                    MOD8AO.Data.AOUTDef_State[row] = FieldStatus.Changed;
                }
                else
                    MOD8AO.Data.AOUTDef_State[row] = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD8AO"))
            {
                // "MOD8AO" is six characters, so the seventh is the channel digit.
                int row = Convert.ToByte((sender as TextBox).Name.Substring(6, 1), 16);
                if ((sender as TextBox).Text != oldValue)
                {
                    if (ushort.TryParse((sender as TextBox).Text, out ushort value))
                        MOD8AO.Data.AOUT[row] = value;
                    else
                        MOD8AO.Data.AOUT[row] = 0;
                    MOD8AO.Data.AOUT_State[row] = FieldStatus.Changed;
                }
                else
                    MOD8AO.Data.AOUT_State[row] = FieldStatus.Unblocked;
            }
            else if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                // The watchdog is a single value, so no index is parsed.
                if ((sender as TextBox).Text != oldValue)
                {
                    if (ushort.TryParse((sender as TextBox).Text, out ushort value))
                        MOD8AO.Data.Watchdog = value;
                    else
                        MOD8AO.Data.Watchdog = 0;
                    MOD8AO.Data.Watchdog_State = FieldStatus.Changed;
                }
                else
                    MOD8AO.Data.Watchdog_State = FieldStatus.Unblocked;
            }
        }

        /// <summary>
        /// Blokada wyświetlanej wartości podczas edycji.
        /// </summary>
        static void tb_Enter(object sender, EventArgs e)
        {
            if (ModbusModule.Paused == true)
                return;

            // A single static oldValue serves every control, so each Leave compares against the
            // snapshot taken by the most recent Enter.
            if ((sender as TextBox).Name.StartsWith("MOD8AODef"))
            {
                int row = Convert.ToByte((sender as TextBox).Name.Substring(9, 1), 16);
                // Null for an already Changed field makes the next Leave keep it Changed even if
                // the text is unchanged.
                oldValue = MOD8AO.Data.AOUTDef_State[row] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                MOD8AO.Data.AOUTDef_State[row] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("MOD8AO"))
            {
                int row = Convert.ToByte((sender as TextBox).Name.Substring(6, 1), 16);
                oldValue = MOD8AO.Data.AOUT_State[row] == FieldStatus.Changed ? null : (sender as TextBox).Text;
                MOD8AO.Data.AOUT_State[row] = FieldStatus.Blocked;
            }
            else if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
            {
                oldValue = MOD8AO.Data.Watchdog_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
                MOD8AO.Data.Watchdog_State = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Zapis na slave wszystkich wartości wyjściowych oraz parametrów konfiguracyjnych, oznaczonych jako zmienione.
        /// </summary>
        /// <param name="mm">Moduł modbus, z którego korzystamy.</param>
        public static void write8AOModule(ModbusModule mm)
        {
            // Repeats until no field is Changed. Each state is reset before its WriteDevice call,
            // so if a handler marks the field Changed again during the send, the mark survives and
            // the next pass sends it. Blocked fields are neither sent nor keep the loop going.
            do
            {
                // One two-byte buffer is reused for every write; BitConverter.GetBytes gives the
                // ushort in the machine's byte order, the same order read8AOModule decodes with
                // BitConverter.ToUInt16.
                byte[] bufOut = new byte[2];
                for (uint i = 0; i < 8; i++)
                {
                    if (MOD8AO.Data.AOUT_State[i] == FieldStatus.Changed)
                    {
                        MOD8AO.Data.AOUT_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(MOD8AO.Data.AOUT[i]).CopyTo(bufOut, 0);
                        // Output values start at address 104 and step by 2 per channel, so channel
                        // index 3 goes to 110 and index 7 to 118.
                        mm.WriteDevice(104 + (i * 2), bufOut);
                    }
                }
                for (uint i = 0; i < 8; i++)
                {
                    if (MOD8AO.Data.AOUTDef_State[i] == FieldStatus.Changed)
                    {
                        MOD8AO.Data.AOUTDef_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(MOD8AO.Data.AOUTDef[i]).CopyTo(bufOut, 0);
                        // Defaults occupy 120 to 134; for example, index 5 goes to 130.
                        mm.WriteDevice(120 + (i * 2), bufOut);
                    }
                }
                for (uint i = 0; i < 8; i++)
                {
                    if (MOD8AO.Data.AOUTCfg_State[i] == FieldStatus.Changed)
                    {
                        MOD8AO.Data.AOUTCfg_State[i] = FieldStatus.Unblocked;
                        BitConverter.GetBytes(MOD8AO.Data.AOUTCfg[i]).CopyTo(bufOut, 0);
                        // The output type index goes to 136 + 2i, so index 7 lands on 150.
                        mm.WriteDevice(136 + (i * 2), bufOut);
                    }
                }
                if (MOD8AO.Data.Watchdog_State == FieldStatus.Changed)
                {
                    MOD8AO.Data.Watchdog_State = FieldStatus.Unblocked;
                    BitConverter.GetBytes(MOD8AO.Data.Watchdog).CopyTo(bufOut, 0);
                    // The watchdog is a single value at address 16.
                    mm.WriteDevice(16, bufOut);
                }
            } while (MOD8AO.Data.AOUT_State[0] == FieldStatus.Changed || MOD8AO.Data.AOUT_State[1] == FieldStatus.Changed ||
                MOD8AO.Data.AOUT_State[2] == FieldStatus.Changed || MOD8AO.Data.AOUT_State[3] == FieldStatus.Changed ||
                MOD8AO.Data.AOUT_State[4] == FieldStatus.Changed || MOD8AO.Data.AOUT_State[5] == FieldStatus.Changed ||
                MOD8AO.Data.AOUT_State[6] == FieldStatus.Changed || MOD8AO.Data.AOUT_State[7] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTDef_State[0] == FieldStatus.Changed || MOD8AO.Data.AOUTDef_State[1] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTDef_State[2] == FieldStatus.Changed || MOD8AO.Data.AOUTDef_State[3] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTDef_State[4] == FieldStatus.Changed || MOD8AO.Data.AOUTDef_State[5] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTDef_State[6] == FieldStatus.Changed || MOD8AO.Data.AOUTDef_State[7] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTCfg_State[0] == FieldStatus.Changed || MOD8AO.Data.AOUTCfg_State[1] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTCfg_State[2] == FieldStatus.Changed || MOD8AO.Data.AOUTCfg_State[3] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTCfg_State[4] == FieldStatus.Changed || MOD8AO.Data.AOUTCfg_State[5] == FieldStatus.Changed ||
                MOD8AO.Data.AOUTCfg_State[6] == FieldStatus.Changed || MOD8AO.Data.AOUTCfg_State[7] == FieldStatus.Changed ||
                MOD8AO.Data.Watchdog_State == FieldStatus.Changed);
        }

        /// <summary>
        /// Odczyt z slave wszystkich wartości wyjściowych oraz ich parametrów konfiguracyjnych, oraz ich zapis do wewnętrznej struktury danych.
        /// </summary>
        /// <param name="mm">Moduł modbus, z którego korzystamy.</param>
        public static void read8AOModule(ModbusModule mm)
        {
            byte[] rr;

            // Each block reads 16 bytes, eight ushorts from the same base addresses write8AOModule
            // uses; a null reply skips that block and keeps the old values.
            rr = mm.ReadDevice(104, 16);
            if (rr != null)
            {
                // Only Unblocked entries are overwritten, so a value being edited (Blocked) or
                // waiting to be sent (Changed) is not replaced by the device's copy.
                for (int i = 0; i < 8; i++)
                    if (MOD8AO.Data.AOUT_State[i] == FieldStatus.Unblocked)
                        MOD8AO.Data.AOUT[i] = BitConverter.ToUInt16(rr, i * 2);
            }

            rr = mm.ReadDevice(120, 16);
            if (rr != null)
            {
                for (int i = 0; i < 8; i++)
                    if (MOD8AO.Data.AOUTDef_State[i] == FieldStatus.Unblocked)
                        MOD8AO.Data.AOUTDef[i] = BitConverter.ToUInt16(rr, i * 2);
            }

            rr = mm.ReadDevice(136, 16);
            if (rr != null)
            {
                for (int i = 0; i < 8; i++)
                    if (MOD8AO.Data.AOUTCfg_State[i] == FieldStatus.Unblocked)
                        MOD8AO.Data.AOUTCfg[i] = BitConverter.ToUInt16(rr, i * 2);
            }

            // Two bytes hold the single watchdog value.
            rr = mm.ReadDevice(16, 2);
            if (rr != null && MOD8AO.Data.Watchdog_State == FieldStatus.Unblocked)
                MOD8AO.Data.Watchdog = BitConverter.ToUInt16(rr, 0);
        }

        /// <summary>
        /// Zapis do pliku XML parametrów konfiguracji modułu.
        /// </summary>
        /// <param name="writer">Sterownik pliku XML, do którego zostanie zapisana konfiguracja modułu.</param>
        public static void writeConfiguration(XmlWriter writer)
        {
            // Values come from the controls, not from Data, so the file keeps each text exactly as
            // typed. Output register values are not saved; only output types, defaults and the
            // watchdog are.
            writer.WriteStartElement("MOD8AO");

            for (int i = 0; i < 8; i++)
            {
                // Find(...)[0] relies on CreateComponents having built the controls under
                // controlPlace; otherwise this throws.
                writer.WriteElementString(string.Format("OutputType{0}", i),
                    (controlPlace.Controls.Find($"MOD8AOcfg{i}", true)[0] as ComboBox).SelectedIndex.ToString());
            }

            for (int i = 0; i < 8; i++)
            {
                writer.WriteElementString(string.Format("DefaultValue{0}", i),
                    (controlPlace.Controls.Find($"MOD8AODef{i:X}", true)[0] as TextBox).Text);
            }

            writer.WriteElementString("Watchdog", controlPlace.Controls.Find("watchdogTxt", true)[0].Text);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Odczyt z pliku XML parametrów konfiguracji modułu.
        /// </summary>
        /// <param name="reader">Sterownik pliku XML, z którego zostanie wczytana konfiguracja modułu.</param>
        public static void readConfiguration(XmlReader reader)
        {
            // ReadToFollowing only moves forward, so the elements must appear in the order
            // writeConfiguration writes them: OutputType0 to 7, DefaultValue0 to 7, then Watchdog.
            string wd;

            try
            {
                for (int i = 0; i < 8; i++)
                {
                    // An exception reaches the catch if an element is missing, its content is not
                    // an integer, or the index is outside the four items. The catch prints NOT
                    // FOUND and rethrows, and controls set before that keep their new values.
                    reader.ReadToFollowing(string.Format("OutputType{0}", i));
                    (controlPlace.Controls.Find($"MOD8AOcfg{i}", true)[0] as ComboBox).SelectedIndex =
                        reader.ReadElementContentAsInt();
                }
                for (int i = 0; i < 8; i++)
                {
                    reader.ReadToFollowing(string.Format("DefaultValue{0}", i));
                    (controlPlace.Controls.Find($"MOD8AODef{i:X}", true)[0] as TextBox).Text =
                        reader.ReadElementContentAsString();
                }
                reader.ReadToFollowing("Watchdog");
                // The watchdog comes back as the text it was saved as.
                wd = reader.ReadElementContentAsString();
            }
            catch (Exception)
            {
                Console.Out.WriteLine("NOT FOUND");
                throw;
            }

            // The watchdog text is set only after every read succeeds. None of these assignments
            // touch Data or its states; writeModuleControls copies the loaded values into Data.
            controlPlace.Controls.Find("watchdogTxt", true)[0].Text = wd;
        }

        /// <summary>
        /// Dane przetrzymywane przez moduł 8 wyjść analogowych.
        /// </summary>
        public static volatile MOD8AOData Data = new MOD8AOData();

        /// <summary>
        /// Zapis parametrów modułu, w celu wysłania ich na slave.
        /// </summary>
        public static void writeModuleControls()
        {
            // Copies each channel's output type and default from the controls into Data. It then
            // marks all 8 types, 8 defaults and the watchdog Changed, so the next write8AOModule
            // sends all 17, including values the user never touched. Output register values are
            // not copied.
            for (int row = 0; row < 8; row++)
            {
                ComboBox cmb = controlPlace.Controls.Find($"MOD8AOcfg{row}", true)[0] as ComboBox;
                // An index of -1 (no selection) becomes 65535 through the unchecked cast.
                MOD8AO.Data.AOUTCfg[row] = (ushort)cmb.SelectedIndex;

                TextBox tb = controlPlace.Controls.Find($"MOD8AODef{row:X}", true)[0] as TextBox;
                // Unparsable default text is stored as 0, as in tb_Leave.
                if (ushort.TryParse(tb.Text, out ushort value))
                    MOD8AO.Data.AOUTDef[row] = value;
                else
                    MOD8AO.Data.AOUTDef[row] = 0;
            }

            // The watchdog text follows the same rule: anything that is not a valid ushort becomes
            // 0.
            if (ushort.TryParse(controlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out ushort wd))
                MOD8AO.Data.Watchdog = wd;
            else
                MOD8AO.Data.Watchdog = 0;

            // Setting Changed here overrides any Blocked state, including that of a control that
            // currently has focus.
            for (int i = 0; i < 8; i++)
            {
                MOD8AO.Data.AOUTCfg_State[i] = FieldStatus.Changed;
                MOD8AO.Data.AOUTDef_State[i] = FieldStatus.Changed;
            }
            MOD8AO.Data.Watchdog_State = FieldStatus.Changed;
        }
    }

    /// <summary>
    /// Dane przetrzymywane przez moduł 8 wyjść analogowych.
    /// </summary>
    public class MOD8AOData : EventArgs
    {
        /// <summary>
        /// Bajt przetrzymujący stan wyjść cyfrowych.
        /// </summary>
        public volatile byte Outputs;
        /// <summary>
        /// Status pola.
        /// </summary>
        public volatile FieldStatus Outputs_State;

        /// <summary>
        /// Pole przetrzymujące wartości poszczególnych wyjść.
        /// </summary>
        public volatile UInt16[] AOUT;
        /// <summary>
        /// Status pola.
        /// </summary>
        public volatile FieldStatus[] AOUT_State;

        /// <summary>
        /// Domyślne wartości wyjść.
        /// </summary>
        public volatile UInt16[] AOUTDef;
        /// <summary>
        /// Status pola.
        /// </summary>
        public volatile FieldStatus[] AOUTDef_State;

        /// <summary>
        /// Pole przetrzymujące informację o rodzaju włączonego wyjścia dla poszczególnych kanałów.
        /// </summary>
        public volatile UInt16[] AOUTCfg;
        /// <summary>
        /// Status pola.
        /// </summary>
        public volatile FieldStatus[] AOUTCfg_State;

        /// <summary>
        /// Pole przetrzymujące czas po którym wyjścia mają ustawić się w wartości domyślne w przypadku braku komunikacji.
        /// </summary>
        public volatile ushort Watchdog;
        /// <summary>
        /// Status pola.
        /// </summary>
        public volatile FieldStatus Watchdog_State;

        /// <summary>
        /// Konstruktor inicjalizujący organizację pamięci w tej strukturze danych.
        /// </summary>
        public MOD8AOData()
        {
            // Only Outputs and its state are set explicitly. Watchdog and Watchdog_State keep
            // their zero defaults, and every array, states included, starts zero-filled, so state
            // entries begin at FieldStatus's default value.
            Outputs = 0x00;
            Outputs_State = FieldStatus.Unblocked;

            AOUT = new UInt16[8];
            AOUT_State = new FieldStatus[8];
            AOUTDef = new UInt16[8];
            AOUTDef_State = new FieldStatus[8];
            AOUTCfg = new UInt16[8];
            AOUTCfg_State = new FieldStatus[8];
        }
    }
}
