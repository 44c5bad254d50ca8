/*
 * Builds the Windows Forms panels for a two-input, two-output Modbus module with two counters, and
 * moves values between those controls, the shared Data object, the device and an XML
 * configuration. Control event handlers write edits into Data and set each field's FieldStatus:
 * Blocked while the user edits, Changed once the edit is done. Read2I2OModule copies device values
 * into Data only for fields that are Unblocked, so polling does not overwrite an edit in progress,
 * and Write2I2OModule sends Changed fields and sets them back to Unblocked. While
 * ModbusModule.Paused is set, the handlers do nothing and counter configurations go to
 * tempCounterCfg; WriteModuleControls later copies the controls and that array into Data and marks
 * everything Changed. Both Create methods must run before the configuration methods, which look up
 * controls by name under the stored containers.
 */
using EVMEMEX.LED;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	public class MOD2I2O
	{
		/// <summary>
		/// Set by CreateComponentsInputs; WriteConfiguration, ReadConfiguration and
		/// WriteModuleControls search it by control name, so they need it set first.
		/// </summary>
		static Control inputControlPlace;
		/// <summary>
		/// Text of the focused box when it gained focus, or null when its field already had an
		/// unsent change; one value is shared by the counter, captured-counter and watchdog boxes.
		/// </summary>
		static string oldValue;
		/// <summary>
		/// Set by CreateComponentsOutputs and searched by name for the output checkboxes and the
		/// watchdog box.
		/// </summary>
		static Control outputControlPlace;
		/// <summary>
		/// Values exchanged between the UI handlers and the device read/write methods; each value
		/// has a companion FieldStatus that decides which side may update it.
		/// </summary>
		public static volatile MOD2I2OData Data = new MOD2I2OData();
		/// <summary>
		/// Counter configurations indexed by counter number, filled by the configure dialog while
		/// paused or by ReadConfiguration, and copied into Data.CounterCfg by WriteModuleControls.
		/// </summary>
		static ushort[] tempCounterCfg = new ushort[2];

		/// <summary>
		/// Lays out two grids in place: the input grid (LEDs and filter checkboxes per input) and
		/// the counter grid (value, captured value, capture, status and configure button per
		/// counter).
		/// </summary>
		public static void CreateComponentsInputs(Control place)
		{
			// A click on empty space calls Focus on the container; when that succeeds, a focused
			// text box loses focus and its Leave handler records the edit.
			place.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			inputControlPlace = place;

			// Grid cells: column 0 holds row titles, columns 1 and 2 hold inputs 1 and 2; row 0
			// numbers, row 1 LEDs, row 2 filter checkboxes.
			TableLayoutPanel tlpInput = new TableLayoutPanel()
			{
				Name = "tlpi",
				Height = 10,
				Width = 20,
				AutoSize = true,
				ColumnCount = 4
			};
			tlpInput.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpInput.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpInput.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpInput.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpInput.Padding = new Padding(5);
			tlpInput.Location = new Point(10, 24);
			tlpInput.RowStyles.Add(new RowStyle());
			tlpInput.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			place.Controls.Add(tlpInput);

			Label label = new Label()
			{
				AutoSize = true,
				Name = "label20",
				Text = "INPUTS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpInput.Controls.Add(label, 0, 0);
			// The title spans the number and LED rows, so the filter title below sits in row 2.
			tlpInput.SetRowSpan(label, 2);
			label = new Label()
			{
				AutoSize = true,
				Text = "FILTER",
				Name = "INPUTFILTER",
				TextAlign = ContentAlignment.BottomCenter
			};
			tlpInput.Controls.Add(label, 0, 2);

			for (int i = 0; i < 2; i++)
			{
				Label numberLabel = new Label()
				{
					AutoSize = true,
					Anchor = AnchorStyles.None,
					Text = $"{i + 1}"
				};
				tlpInput.Controls.Add(numberLabel, i + 1, 0);
				// The LED name ends in the input index in hex, so it can be found by name.
				LED.LED led = new LED.LED()
				{
					Name = $"MOD2I2OcbDI{i:X}",
					ColorOn = Color.LimeGreen,
					Anchor = AnchorStyles.None
				};
				tlpInput.Controls.Add(led, i + 1, 1);
				// The name suffix is the input index; Cb_CheckedChanged turns it into the bit of
				// Data.InputsFilter.
				CheckBox c = new CheckBox()
				{
					Name = $"MOD2I2Oif{i:X}"
				};
				c.CheckedChanged += Cb_CheckedChanged;
				c.TextAlign = ContentAlignment.MiddleCenter;
				c.Anchor = AnchorStyles.Right;
				c.AutoSize = true;
				tlpInput.Controls.Add(c, i + 1, 2);
			}

			// Counter grid: row 0 holds column headers, rows 1 and 2 hold counters 1 and 2;
			// columns are title, counter value, captured value, capture, status and configure
			// button.
			TableLayoutPanel tlpCounter = new TableLayoutPanel()
			{
				Name = "tlp",
				AutoSize = true,
				ColumnCount = 6
			};
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpCounter.Padding = new Padding(1);
			tlpCounter.Location = new Point(10, 92);
			tlpCounter.RowStyles.Add(new RowStyle());
			tlpCounter.RowStyles.Add(new RowStyle());
			tlpCounter.RowStyles.Add(new RowStyle());
			tlpCounter.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			place.Controls.Add(tlpCounter);

			label = new Label()
			{
				AutoSize = true,
				Name = "label19",
				Text = $"COUNTER_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpCounter.Controls.Add(label, 1, 0);

			label = new Label()
			{
				AutoSize = true,
				Name = "label18",
				Text = $"CAPTURED_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpCounter.Controls.Add(label, 2, 0);

			label = new Label
			{
				AutoSize = true,
				Name = "label15",
				Text = $"CAPTURE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpCounter.Controls.Add(label, 3, 0);

			label = new Label
			{
				AutoSize = true,
				Name = "label24",
				Text = $"STATUS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpCounter.Controls.Add(label, 4, 0);

			label = new Label()
			{
				AutoSize = true,
				Name = "label17",
				Text = $"COUNTER_CONF",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlpCounter.Controls.Add(label, 5, 0);

			// Every control name ends in the counter index j, which the handlers cut off the name
			// to choose the array element or bit.
			for (int j = 0; j < 2; j++)
			{
				label = new Label()
				{
					AutoSize = true,
					Name = $"MOD2I2Ocl{j:X}",
					Text = $"Licznik {j + 1}",
					TextAlign = ContentAlignment.MiddleRight,
					Anchor = AnchorStyles.Right
				};
				tlpCounter.Controls.Add(label, 0, j + 1);

				TextBox tb = new TextBox()
				{
					Size = new Size(100, 20),
					Name = $"MOD2I2Ocnt{j:X}",
					BorderStyle = BorderStyle.FixedSingle
				};
				// Enter blocks the counter field against polling and Leave stores the parsed text
				// into Data.Counter[j].
				tb.Enter += Tb_Enter;
				tb.Leave += Tb_Leave;
				tb.Anchor = AnchorStyles.None;
				tlpCounter.Controls.Add(tb, 1, j + 1);

				tb = new TextBox
				{
					Size = new Size(100, 20),
					Name = $"MOD2I2Occnt{j:X}",
					BorderStyle = BorderStyle.FixedSingle
				};
				// Same handlers as the counter box; the longer MOD2I2Occnt prefix makes them use
				// Data.CCounter instead.
				tb.Enter += Tb_Enter;
				tb.Leave += Tb_Leave;
				tb.Anchor = AnchorStyles.None;
				tlpCounter.Controls.Add(tb, 2, j + 1);

				// Toggles bit j of Data.Capture.
				CheckBox cb = new CheckBox()
				{
					AutoSize = true,
					Text = string.Empty,
					Name = $"MOD2I2Occ{j:X}",
					FlatStyle = FlatStyle.Flat,
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				cb.Anchor = AnchorStyles.None;
				tlpCounter.Controls.Add(cb, 3, j + 1);

				// Toggles bit j of Data.Status.
				cb = new CheckBox()
				{
					AutoSize = true,
					Text = string.Empty,
					Name = $"MOD2I2Ocs{j:X}",
					FlatStyle = FlatStyle.Flat
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				cb.Anchor = AnchorStyles.None;
				tlpCounter.Controls.Add(cb, 4, j + 1);

				Control b = new Button
				{
					Text = "Konfiguruj",
					Name = $"MOD2I2Ock{j:X}",
					FlatStyle = FlatStyle.Flat
				};
				// B_Click reads the counter index from the last character of the button name.
				b.Click += B_Click;
				b.Anchor = AnchorStyles.None;
				tlpCounter.Controls.Add(b, 5, j + 1);
			}
		}

		/// <summary>
		/// Commits an edit when a text box loses focus: the name prefix picks the field, the text
		/// is parsed, and the state becomes Changed if the text differs from what Tb_Enter saved,
		/// or Unblocked if it does not.
		/// </summary>
		private static void Tb_Leave(object sender, EventArgs e)
		{
			// While paused, Tb_Enter also returned early, so oldValue and the states are left
			// alone.
			if (ModbusModule.Paused)
				return;
			// "MOD2I2Ocnt" is ten characters, so Substring(10, 1) is the counter index digit.
			if ((sender as TextBox).Name.StartsWith("MOD2I2Ocnt"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					uint number;
					// Text that is not a uint, such as "abc", "-1" or a value above 4294967295,
					// stores 0 and is still marked Changed.
					if (uint.TryParse((sender as TextBox).Text, out number))
					{
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = number;
					}
					else
					{
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = 0;
					}
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Changed;
				}
				else
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Unblocked;
			}
			// "MOD2I2Occnt" is eleven characters, so the index is at position 11; this prefix does
			// not match the "MOD2I2Ocnt" test above.
			if ((sender as TextBox).Name.StartsWith("MOD2I2Occnt"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					uint number;
					if (uint.TryParse((sender as TextBox).Text, out number))
					{
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] = number;
					}
					else
					{
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] = 0;
					}
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] = FieldStatus.Changed;
				}
				else
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] = FieldStatus.Unblocked;
			}
			if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					ushort number;
					// The watchdog is a ushort, so only 0 to 65535 parses; anything else is stored
					// as 0.
					if (ushort.TryParse((sender as TextBox).Text, out number))
					{
						Data.Watchdog = number;
					}
					else
					{
						Data.Watchdog = 0;
					}
					Data.WatchdogState = FieldStatus.Changed;
				}
				else
					Data.WatchdogState = FieldStatus.Unblocked;
			}
		}
		/// <summary>
		/// Starts an edit: saves the current text for Tb_Leave and sets the field Blocked so
		/// Read2I2OModule and Write2I2OModule skip it while the user types.
		/// </summary>
		private static void Tb_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused)
				return;
			if ((sender as TextBox).Name.StartsWith("MOD2I2Ocnt"))
			{
				// If the field still has an unsent change, oldValue becomes null; the box text
				// cannot equal null, so Tb_Leave marks it Changed again instead of Unblocked.
				oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Blocked;
			}
			if ((sender as TextBox).Name.StartsWith("MOD2I2Occnt"))
			{
				oldValue = Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(11, 1))] = FieldStatus.Blocked;
			}
			if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
			{
				oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.WatchdogState = FieldStatus.Blocked;
			}
		}
		/// <summary>
		/// The button name ends in the counter index, parsed as hex. Indices 0 and 2 open the
		/// dialog with the external clock option.
		/// </summary>
		private static void B_Click(object sender, EventArgs e)
		{
			Button b = sender as Button;
			ushort number = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);
			bool externalClock = false;
			if(number==0 || number == 2)
			{
				externalClock = true;
			}
			// While paused, only tempCounterCfg changes; Data and its states are not touched.
			if (ModbusModule.Paused)
			{
				using CounterConfiguration counterConfiguration = new CounterConfiguration(tempCounterCfg[number], externalClock);
				if (counterConfiguration.ShowDialog() == DialogResult.OK)
					tempCounterCfg[number] = counterConfiguration.CounterCfg;
				return;
			}
			using CounterConfiguration cfg = new CounterConfiguration(Data.CounterCfg[number], externalClock);
			// Blocked while the dialog is open keeps polling from replacing the value shown in it.
			Data.CounterCfgState[Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1))] = FieldStatus.Blocked;
			// OK stores the dialog result and queues it for writing; any other result releases the
			// field to polling.
			if (cfg.ShowDialog() == DialogResult.OK)
			{
				Data.CounterCfg[number] = cfg.CounterCfg;
				Data.CounterCfgState[number] = FieldStatus.Changed;
			}
			else
				Data.CounterCfgState[number] = FieldStatus.Unblocked;
		}

		/// <summary>
		/// Builds the output grid: row 1 output checkboxes, row 2 default-output checkboxes, row 3
		/// the watchdog box in milliseconds; columns 1 and 2 are outputs 1 and 2.
		/// </summary>
		public static void CreateComponentsOutputs(Control place)
		{
			place.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			outputControlPlace = place;
			TableLayoutPanel tlpOutput = new TableLayoutPanel()
			{
				Name = "tlpOutputs",
				AutoSize = true,
				Padding = new Padding(1),
				ColumnCount = 6
			};
			for (int i = 0; i < tlpOutput.ColumnCount; i++)
			{
				tlpOutput.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			}
			tlpOutput.RowCount = 4;
			for (int i = 0; i < tlpOutput.RowCount; i++)
			{
				tlpOutput.RowStyles.Add(new RowStyle());
			}
			tlpOutput.Location = new Point(10, 34);
			place.Controls.Add(tlpOutput);

			Label label = new Label()
			{
				Name = "label15",
				Text = $"Stan wyjść",
				AutoSize = true,
				Anchor = AnchorStyles.Right
			};
			tlpOutput.Controls.Add(label, 0, 1);

			label = new Label()
			{
				Name = "label11",
				Text = $"Domyślny stan wyjść",
				AutoSize = true,
				Anchor = AnchorStyles.Right
			};
			tlpOutput.Controls.Add(label, 0, 2);

			label = new Label()
			{
				Name = "label9",
				Text = $"Watchdog",
				AutoSize = true,
				Anchor = AnchorStyles.Right
			};
			tlpOutput.Controls.Add(label, 0, 3);

			for (int i = 0; i < 2; i++)
			{
				label = new Label()
				{
					AutoSize = true,
					Anchor = AnchorStyles.None,
					TextAlign = ContentAlignment.MiddleCenter,
					MinimumSize = new Size(22, 0),
					Text = $"{i + 1}"
				};
				tlpOutput.Controls.Add(label, i + 1, 0);

				CheckBox cb = new CheckBox()
				{
					Name = $"MOD2I2OcbDO{i:X}",
					Text = string.Empty,
					Anchor = AnchorStyles.None,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				tlpOutput.Controls.Add(cb, i + 1, 1);

				cb = new CheckBox()
				{
					Name = $"MOD2I2OcbDOdef{i:X}",
					Text = string.Empty,
					Anchor = AnchorStyles.None,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				tlpOutput.Controls.Add(cb, i + 1, 2);
			}
			// An empty label placed in column 3 of the number row.
			Label fill = new Label()
			{
				AutoSize = true,
				Anchor = AnchorStyles.None
			};
			tlpOutput.Controls.Add(fill, 3, 0);

			// The watchdog box shares Tb_Enter and Tb_Leave, which find it by the exact prefix
			// watchdogTxt.
			TextBox tb = new TextBox
			{
				Size = new Size(100, 20),
				AutoSize = true,
				Name = "watchdogTxt",
				Anchor = AnchorStyles.Left,
				BorderStyle = BorderStyle.FixedSingle
			};
			tb.Enter += Tb_Enter;
			tb.Leave += Tb_Leave;
			tlpOutput.Controls.Add(tb, 1, 3);
			// Spans columns 1 to 3, so the [ms] label goes in column 4.
			tlpOutput.SetColumnSpan(tb, 3);

			label = new Label()
			{
				Text = $"[ms]",
				AutoSize = true,
				Anchor = AnchorStyles.Left
			};
			tlpOutput.Controls.Add(label, 4, 3);
		}

		/// <summary>
		/// Updates one bit of a bitmask field from a checkbox: the name prefix picks the field, the
		/// last character is the bit, and the field is Blocked during the update and Changed
		/// afterwards.
		/// </summary>
		private static void Cb_CheckedChanged(object sender, EventArgs e)
		{
			if (ModbusModule.Paused)
				return;
			// The default-output test must come first, because names like MOD2I2OcbDOdef0 also
			// start with MOD2I2OcbDO; "MOD2I2OcbDOdef" is 14 characters, so the bit index is at
			// 14.
			if ((sender as CheckBox).Name.StartsWith("MOD2I2OcbDOdef"))
			{
				Data.DefaultOutputsState = FieldStatus.Blocked;
				// Example: checking MOD2I2OcbDOdef1 with DefaultOutputs at 1 gives 1 | (1 << 1) =
				// 3; unchecking it clears that bit back to 1.
				if ((sender as CheckBox).Checked)
					Data.DefaultOutputs = (byte)(Data.DefaultOutputs | 1 << Convert.ToByte((sender as CheckBox).Name.Substring(14, 1)));
				else
					Data.DefaultOutputs = (byte)(Data.DefaultOutputs & ~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(14, 1))));
				Data.DefaultOutputsState = FieldStatus.Changed;
			}
			else if ((sender as CheckBox).Name.StartsWith("MOD2I2OcbDO"))
			{
				// "MOD2I2OcbDO" is 11 characters, so the output bit index is at 11.
				Data.OutputsState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.Outputs = (byte)(Data.Outputs | 1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1)));
				else
					Data.Outputs = (byte)(Data.Outputs & ~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(11, 1))));
				Data.OutputsState = FieldStatus.Changed;
			}
			// The filter bit is parsed as hex, matching the {i:X} format of the name.
			if ((sender as CheckBox).Name.StartsWith("MOD2I2Oif"))
			{
				Data.InputsFilterState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.InputsFilter = (ushort)(Data.InputsFilter | 1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16));
				else
					Data.InputsFilter = (ushort)(Data.InputsFilter & ~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(9, 1), 16)));
				Data.InputsFilterState = FieldStatus.Changed;
			}
			// "MOD2I2Occ" and "MOD2I2Ocs" are nine characters each, so their index is at 9.
			if ((sender as CheckBox).Name.StartsWith("MOD2I2Occ"))
			{
				Data.CaptureState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.Capture = (byte)(Data.Capture | 1 << Convert.ToByte((sender as CheckBox).Name.Substring(9, 1)));
				else
					Data.Capture = (byte)(Data.Capture & ~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(9, 1))));
				Data.CaptureState = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD2I2Ocs"))
			{
				Data.StatusState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.Status = (byte)(Data.Status | 1 << Convert.ToByte((sender as CheckBox).Name.Substring(9, 1)));
				else
					Data.Status = (byte)(Data.Status & ~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(9, 1))));
				Data.StatusState = FieldStatus.Changed;
			}
		}

		/// <summary>
		/// Polls the module and copies each block into Data; a null result skips that block, and
		/// each value is taken only when its field is Unblocked.
		/// </summary>
		public static void Read2I2OModule(ModbusModule mm)
		{
			// One byte at 24 holds the default outputs, the address Write2I2OModule writes them
			// to.
			byte[] data = mm.ReadDevice(24, 1);
			if (data != null && Data.DefaultOutputsState == FieldStatus.Unblocked)
			{
				Data.DefaultOutputs = data[0];
			}
			// The two bytes are combined with BitConverter in the machine's byte order.
			data = mm.ReadDevice(34, 2);
			if (data != null && Data.InputsFilterState == FieldStatus.Unblocked)
			{
				Data.InputsFilter = BitConverter.ToUInt16(data, 0);
			}
			// Inputs come from byte 0 and outputs from byte 2 of the block starting at 100;
			// Write2I2OModule writes outputs to 102.
			data = mm.ReadDevice(100, 4);
			if (data != null)
			{
				if (Data.InputsState == FieldStatus.Unblocked)
				{
					Data.Inputs = data[0];
				}
				if (Data.OutputsState == FieldStatus.Unblocked)
				{
					Data.Outputs = data[2];
				}
			}
			// Eight bytes hold two uint counters, counter i at byte i * 4; for example counter 1
			// comes from bytes 4 to 7.
			data = mm.ReadDevice(104, 8);

			if (data != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Unblocked)
					{
						Data.Counter[i] = BitConverter.ToUInt32(data, i * 4);
					}
				}
			}
			data = mm.ReadDevice(112, 8);

			if (data != null)
				for (int i = 0; i < 2; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Unblocked)
					{
						Data.CCounter[i] = BitConverter.ToUInt32(data, i * 4);
					}
				}
			// Two ushort configurations, counter i at byte i * 2.
			data = mm.ReadDevice(120, 4);
			if (data != null)
				for (int i = 0; i < 2; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
					{
						Data.CounterCfg[i] = BitConverter.ToUInt16(data, i * 2);
					}
				}
			// Capture bits come from byte 0 and status bits from byte 2; Write2I2OModule writes
			// them to 124 and 126.
			data = mm.ReadDevice(124, 4);
			if (data != null)
			{
				if (Data.CaptureState == FieldStatus.Unblocked)
					Data.Capture = data[0];
				if (Data.StatusState == FieldStatus.Unblocked)
					Data.Status = data[2];
			}
			// The watchdog is read from 16, the same address it is written to.
			data = mm.ReadDevice(16, 2);
			if (data != null)
				if (Data.WatchdogState == FieldStatus.Unblocked)
					Data.Watchdog = BitConverter.ToUInt16(data, 0);
		}
		/// <summary>
		/// Sends every field marked Changed to its device address and sets it back to Unblocked
		/// before the write.
		/// </summary>
		public static void Write2I2OModule(ModbusModule mm)
		{
			do
			{
				byte[] ret16 = new byte[2];
				if (Data.InputsFilterState == FieldStatus.Changed)
				{
					// The state is reset before the write, so if a handler marks the field Changed
					// again meanwhile, the new value is not lost.
					Data.InputsFilterState = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.InputsFilter).CopyTo(ret16, 0);
					mm.WriteDevice(34, ret16);
				}
				byte[] ret = new byte[1];
				if (Data.DefaultOutputsState == FieldStatus.Changed)
				{
					Data.DefaultOutputsState = FieldStatus.Unblocked;
					ret[0] = Data.DefaultOutputs;
					mm.WriteDevice(24, ret);
				}
				if (Data.OutputsState == FieldStatus.Changed)
				{
					Data.OutputsState = FieldStatus.Unblocked;
					ret[0] = Data.Outputs;
					mm.WriteDevice(102, ret);
				}
				// One four-byte buffer serves all counter writes; CopyTo overwrites all four bytes
				// each time.
				ret = new byte[4];
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Changed)
					{
						Data.CounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.Counter[i]).CopyTo(ret, 0);
						// Addresses are 104 and 108 for counters 0 and 1; the captured counters
						// below go to 112 and 116.
						mm.WriteDevice(104 + i * 4, ret);
					}
				}
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Changed)
					{
						Data.CCounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CCounter[i]).CopyTo(ret, 0);
						mm.WriteDevice(112 + i * 4, ret);
					}
				}
				ret16 = new byte[2];
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Changed)
					{
						Data.CounterCfgState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(ret16, 0);
						// Configurations go to 120 and 122, two bytes apart.
						mm.WriteDevice(120 + (i * 2), ret16);
					}
				}
				ret = new byte[1];
				if (Data.CaptureState == FieldStatus.Changed)
				{
					Data.CaptureState = FieldStatus.Unblocked;
					ret[0] = Data.Capture;
					mm.WriteDevice(124, ret);
				}
				if (Data.StatusState == FieldStatus.Changed)
				{
					Data.StatusState = FieldStatus.Unblocked;
					ret[0] = Data.Status;
					mm.WriteDevice(126, ret);
				}
				ret16 = new byte[2];
				if (Data.WatchdogState == FieldStatus.Changed)
				{
					Data.WatchdogState = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.Watchdog).CopyTo(ret16, 0);
					// Another pass follows while any field named in the loop condition is still
					// Changed, which catches edits made during this pass.
					mm.WriteDevice(16, ret16);
				}
			} while (Data.WatchdogState == FieldStatus.Changed || Data.StatusState == FieldStatus.Changed || Data.CaptureState == FieldStatus.Changed || Data.OutputsState == FieldStatus.Changed || Data.DefaultOutputsState == FieldStatus.Changed || Data.CounterState[0] == FieldStatus.Changed || Data.CounterState[1] == FieldStatus.Changed || Data.CounterCfgState[0] == FieldStatus.Changed || Data.CounterCfgState[1] == FieldStatus.Changed);

		}

		/// <summary>
		/// Saves the control state as one MOD2I2O element; ReadConfiguration reads the child
		/// elements back in this order, so the order must stay in step with it.
		/// </summary>
		public static void WriteConfiguration(XmlWriter writer)
		{
			writer.WriteStartElement("MOD2I2O");
			// Builds a bitmask from the filter checkboxes: both checked gives 1 + 2 = 3.
			ushort inputFilter = 0;
			for (int i = 0; i < 2; i++)
			{
				if ((inputControlPlace.Controls.Find($"MOD2I2Oif{i:X}", true)[0] as CheckBox).Checked)
					inputFilter += Convert.ToUInt16(1 << i);
			}
			writer.WriteElementString("InputFilter", inputFilter.ToString());
			for (int i = 0; i < 2; i++)
			{
				// Despite the element name, this stores the counter box text, not a FieldStatus.
				writer.WriteElementString($"CounterState{i}", (inputControlPlace.Controls.Find($"MOD2I2Ocnt{i:X}", true)[0] as TextBox).Text);
			}
			// While paused, the dialog writes only to tempCounterCfg, so that array holds the
			// configuration being edited.
			if (ModbusModule.Paused)
			{
				for (int i = 0; i < 2; i++)
				{
					writer.WriteElementString($"CounterConfiguration{i}", tempCounterCfg[i].ToString());
				}
			}
			else
			{
				for (int i = 0; i < 2; i++)
				{
					writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
				}
			}
			byte outputs = 0;
			byte defOutputs = 0;
			for (int i = 0; i < 2; i++)
			{
				CheckBox output = outputControlPlace.Controls.Find($"MOD2I2OcbDO{i:X}", true)[0] as CheckBox;
				CheckBox defOutput = outputControlPlace.Controls.Find($"MOD2I2OcbDOdef{i:X}", true)[0] as CheckBox;

				if (output.Checked)
					outputs += Convert.ToByte(1 << i);
				if (defOutput.Checked)
					defOutputs += Convert.ToByte(1 << i);
			}
			writer.WriteElementString("Outputs", outputs.ToString());
			writer.WriteElementString("DefaultOutputs", defOutputs.ToString());
			// The watchdog is saved as raw text, unparsed.
			writer.WriteElementString("Watchdog", outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Restores what WriteConfiguration saved: counter texts straight into the boxes, counter
		/// configurations into tempCounterCfg, and the bitmasks and watchdog into the controls
		/// after all reads succeed.
		/// </summary>
		public static void ReadConfiguration(XmlReader reader)
		{
			byte outputs;
			byte defOutputs;
			ushort inputFilter;
			string watchdog;
			try
			{
				// ReadToFollowing only moves forward, so elements must appear in the order
				// WriteConfiguration writes them.
				reader.ReadToFollowing("InputFilter");
				inputFilter = Convert.ToUInt16(reader.ReadElementContentAsInt());
				for (int i = 0; i < 2; i++)
				{
					// The counter comes back as the text it was saved as, as the watchdog below.
					reader.ReadToFollowing($"CounterState{i}");
					(inputControlPlace.Controls.Find($"MOD2I2Ocnt{i:X}", true)[0] as TextBox).Text = reader.ReadElementContentAsString();
				}
				for (int i = 0; i < 2; i++)
				{
					reader.ReadToFollowing($"CounterConfiguration{i}");
					// Loaded into tempCounterCfg rather than Data; WriteModuleControls moves them
					// over.
					tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
				}
				reader.ReadToFollowing("Outputs");
				// Convert.ToByte throws OverflowException for values outside 0 to 255, as
				// Convert.ToUInt16 does outside 0 to 65535.
				outputs = Convert.ToByte(reader.ReadElementContentAsInt());
				reader.ReadToFollowing("DefaultOutputs");
				defOutputs = Convert.ToByte(reader.ReadElementContentAsInt());
				reader.ReadToFollowing("Watchdog");
				watchdog = reader.ReadElementContentAsString();
			}
			catch (Exception)
			{
				// The exception is rethrown after logging, so the caller still sees the failure.
				Console.Out.WriteLine("NOT FOUND");
				throw;
			}
			for (int i = 0; i < 2; i++)
			{
				CheckBox output = outputControlPlace.Controls.Find($"MOD2I2OcbDO{i:X}", true)[0] as CheckBox;
				CheckBox defOutput = outputControlPlace.Controls.Find($"MOD2I2OcbDOdef{i:X}", true)[0] as CheckBox;
				CheckBox filter = inputControlPlace.Controls.Find($"MOD2I2Oif{i:X}", true)[0] as CheckBox;
				// Bit i of each mask sets one checkbox; for example outputs = 2 checks output 2
				// only. When not paused, a value that changes raises Cb_CheckedChanged, which
				// marks the field Changed.
				output.Checked = ((outputs >> i) & 1) == 1;
				defOutput.Checked = ((defOutputs >> i) & 1) == 1;
				filter.Checked = ((inputFilter >> i) & 1) == 1;
			}
			outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text = watchdog;
		}
		/// <summary>
		/// Copies the current controls and tempCounterCfg into Data and marks those fields Changed,
		/// so the next Write2I2OModule sends them all.
		/// </summary>
		public static void WriteModuleControls()
		{
			for (int i = 0; i < 2; i++)
			{
				// Sets or clears bit i of the filter mask to match checkbox i, leaving other bits
				// as they were.
				if ((inputControlPlace.Controls.Find($"MOD2I2Oif{i:X}", true)[0] as CheckBox).Checked)
					Data.InputsFilter = (ushort)(Data.InputsFilter | 1 << i);
				else
					Data.InputsFilter = (ushort)(Data.InputsFilter & ~(1 << i));
				// A counter box that does not parse as a uint stores 0.
				if (uint.TryParse((inputControlPlace.Controls.Find($"MOD2I2Ocnt{i:X}", true)[0] as TextBox).Text, out uint number))
					Data.Counter[i] = number;
				else
					Data.Counter[i] = 0;
				Data.CounterCfg[i] = tempCounterCfg[i];
			}
			for (int i = 0; i < 2; i++)
			{
				CheckBox output = outputControlPlace.Controls.Find($"MOD2I2OcbDO{i:X}", true)[0] as CheckBox;
				CheckBox defOutput = outputControlPlace.Controls.Find($"MOD2I2OcbDOdef{i:X}", true)[0] as CheckBox;
				if (defOutput.Checked)
					Data.DefaultOutputs = (byte)(Data.DefaultOutputs | 1 << i);
				else
					Data.DefaultOutputs = (byte)(Data.DefaultOutputs & ~(1 << i));
				if (output.Checked)
					Data.Outputs = (byte)(Data.Outputs | 1 << i);
				else
					Data.Outputs = (byte)(Data.Outputs & ~(1 << i));
			}
			// Watchdog text outside 0 to 65535, or not a number, stores 0.
			if (ushort.TryParse(outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text, out ushort number1))
			{
				Data.Watchdog = number1;
			}
			else
			{
				Data.Watchdog = 0;
			}
			// Counters, counter configurations, the input filter, outputs, default outputs and the
			// watchdog are marked here.
			Data.InputsFilterState = FieldStatus.Changed;
			for (int i = 0; i < 2; i++)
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
