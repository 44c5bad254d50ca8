/*
 * Builds the WinForms controls for a module with two inputs, two counters and two analog outputs,
 * and keeps them in step with a shared MOD1AOData object that read1AOModule fills from the device
 * and write1AOModule sends back. Each editable field has a FieldStatus. Entering a control sets it
 * Blocked so polling leaves it alone. Leaving sets it Changed if edited or Unblocked if not, and
 * write1AOModule sends every Changed field and returns it to Unblocked. While ModbusModule.Paused
 * is set, the edit handlers do nothing and counter configuration edits go to tempCounterCfg
 * instead of Data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	public class MOD1AO
	{
		/// <summary>
		/// Holds the text the focused control had when tb_Enter or type_Enter ran, which the
		/// matching Leave handler compares against. One field serves every control because only one
		/// has focus at a time. Null means the field was already Changed on entry, so no text
		/// equals it and Leave keeps the pending write.
		/// </summary>
		private static string oldValue;
		/// <summary>
		/// Set by CreateComponentsOutputs. writeConfiguration, readConfiguration and
		/// writeModuleControls dereference it and search its children by name, so they fail if that
		/// method has not run first.
		/// </summary>
		private static Control outputsControlPlace;
		/// <summary>
		/// Shared by the UI handlers and the read/write methods. Volatile applies to this reference
		/// only, not to the arrays and fields inside the object.
		/// </summary>
		public static volatile MOD1AOData Data = new MOD1AOData();
		/// <summary>
		/// Counter configuration words edited by b_Click while paused or loaded by
		/// readConfiguration. writeModuleControls copies them into Data.CounterCfg.
		/// </summary>
		private static ushort[] tempCounterCfg = new ushort[2];

		#region CREATE
		/// <summary>
		/// Builds a small table of two input LEDs and a table with one row per counter. Each
		/// counter row holds value and captured-value text boxes, capture and status check boxes
		/// and a configure button. Every control name ends in its index, which the handlers parse
		/// back out, so renaming a control breaks its handler.
		/// </summary>
		public static void CreateComponentsInputs(Control place)
		{
			place.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			#region TABLE_LAYOUT_PANEL_INPUTS
			TableLayoutPanel tlp = new TableLayoutPanel()
			{
				Name = "tlpi",
				Height = 10,
				Width = 20,
				AutoSize = true,
				ColumnCount = 3,
			};
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.Padding = new Padding(1);
			tlp.Location = new Point(10, 24);
			tlp.RowStyles.Add(new RowStyle()); //first and unused
			tlp.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			place.Controls.Add(tlp);
			#endregion
			Label lbDescription = new Label()
			{
				AutoSize = true,
				Name = $"label20",
				Text = "INPUTS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(lbDescription, 0, 0);
			// The INPUTS caption spans both rows, beside the numbers 1 and 2 in row 0 and the LEDs
			// in row 1.
			tlp.SetRowSpan(lbDescription, 2);
			for (int i = 0; i < 2; i++)
			{
				Label lbNumber = new Label()
				{
					AutoSize = true,
					Anchor = AnchorStyles.None,
					Text = $"{i + 1}",
				};
				tlp.Controls.Add(lbNumber, i + 1, 0);
				// LED names end in the input index: MOD1AOcbDI0 and MOD1AOcbDI1.
				LED.LED led = new LED.LED()
				{
					Name = $"MOD1AOcbDI{i:X}",
					ColorOn = Color.LimeGreen,
					Anchor = AnchorStyles.None,
				};
				tlp.Controls.Add(led, i + 1, 1);
			}

			#region TABLE_LAYOUT_PANEL_IO
			tlp = new TableLayoutPanel()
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
			tlp.Location = new Point(10, 72);
			tlp.RowStyles.Add(new RowStyle()); //first and unused
			tlp.RowStyles.Add(new RowStyle());
			tlp.RowStyles.Add(new RowStyle());
			tlp.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			place.Controls.Add(tlp);
			#endregion
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = "label19",
				Text = $"COUNTER_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 1, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = "label18",
				Text = $"CAPTURED_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 2, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = "label15",
				Text = $"CAPTURE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 3, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = "label24",
				Text = $"STATUS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 4, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = "label17",
				Text = $"COUNTER_CONF",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 5, 0);
			// Row i+1 belongs to counter i. Handlers read the trailing i of each control name as
			// the array index into Data.
			for (int i = 0; i < 2; i++)
			{
				lbDescription = new Label()
				{
					AutoSize = true,
					Name = $"MOD1AOcl{i:X}",
					Text = $"Licznik {i + 1}",
					TextAlign = ContentAlignment.MiddleRight,
					Anchor = AnchorStyles.Right,
				};
				tlp.Controls.Add(lbDescription, 0, i + 1);
				// Counter value box. The prefix MOD1AOcnt is nine characters long, so tb_Leave and
				// tb_Enter read the index with Substring(9, 1).
				TextBox tb = new TextBox()
				{
					Size = new Size(100, 20),
					Name = $"MOD1AOcnt{i:X}",
					BorderStyle = BorderStyle.FixedSingle,
				};
				tb.Enter += new EventHandler(tb_Enter);
				tb.Leave += new EventHandler(tb_Leave);
				tb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(tb, 1, i + 1);
				// Captured value box. The ten-character prefix MOD1AOccnt puts the index at
				// position 10.
				tb = new TextBox()
				{
					Size = new Size(100, 20),
					Name = $"MOD1AOccnt{i:X}",
					BorderStyle = BorderStyle.FixedSingle,
				};
				tb.Enter += new EventHandler(tb_Enter);
				tb.Leave += new EventHandler(tb_Leave);
				tb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(tb, 2, i + 1);
				// Capture check box; cb_CheckedChanged sets or clears bit i of Data.Capture.
				CheckBox cb = new CheckBox()
				{
					AutoSize = true,
					Text = String.Empty,
					Name = $"MOD1AOcc{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				cb.CheckedChanged += new EventHandler(cb_CheckedChanged);
				cb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(cb, 3, i + 1);
				// Status check box; cb_CheckedChanged sets or clears bit i of Data.Status.
				cb = new CheckBox()
				{
					AutoSize = true,
					Text = String.Empty,
					Name = $"MOD1AOcs{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				cb.CheckedChanged += new EventHandler(cb_CheckedChanged);
				cb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(cb, 4, i + 1);
				// b_Click takes the counter index from the last character of this name.
				Button b = new Button()
				{
					Text = "Konfiguruj",
					Name = $"MOD1AOck{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				b.Click += b_Click;
				b.Anchor = AnchorStyles.None;
				tlp.Controls.Add(b, 5, i + 1);
			}
		}

		/// <summary>
		/// Commits an edited text box to Data when focus leaves it. The prefix checks run from most
		/// to least specific. MOD1AOcnt0, MOD1AOccnt0 and MOD1AODef0 all also start with MOD1AO, so
		/// the bare MOD1AO branch must stay after them. Text that fails to parse (empty,
		/// non-numeric or out of range) stores 0 but is still marked Changed and written. Example:
		/// typing 70000 in MOD1AO0 fails UInt16 parsing, so Aout[0] becomes 0.
		/// </summary>
		private static void tb_Leave(object sender, EventArgs e)
		{
			// While paused, tb_Enter did not block the field either, so nothing is committed.
			if (ModbusModule.Paused) return;
			if ((sender as TextBox).Name.StartsWith("MOD1AOcnt"))
			{
				// Unchanged text returns the field to Unblocked so polling refreshes it again. A
				// null oldValue never equals the text, so a field that was already Changed stays
				// Changed.
				if ((sender as TextBox).Text != oldValue)
				{
					uint newVal;
					// Convert.ToByte parses the index as decimal while the names are built with
					// hex {i:X}; the two agree for the indices 0 and 1 used here.
					if (UInt32.TryParse((sender as TextBox).Text, out newVal))
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = newVal;
					else
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = 0;
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Changed;
				}
				else
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Unblocked;
				return;
			}
			//CCounter
			if ((sender as TextBox).Name.StartsWith("MOD1AOccnt"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					uint newVal;
					if (UInt32.TryParse((sender as TextBox).Text, out newVal))
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = newVal;
					else
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = 0;
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Changed;
				}
				else
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Unblocked;
				return;
			}

			// Default-value boxes MOD1AODef0 and MOD1AODef1; this check must come before the bare
			// MOD1AO prefix, which would also match them.
			if ((sender as TextBox).Name.StartsWith("MOD1AODef"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					ushort newVal;
					if (UInt16.TryParse((sender as TextBox).Text, out newVal))
						Data.AoutDef[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = newVal;
					else
						Data.AoutDef[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = 0;
					Data.AoutDefState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Changed;
				}
				else
					Data.AoutDefState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Unblocked;
				return;
			}

			// Output value boxes MOD1AO0 and MOD1AO1; the index is the character right after the
			// six-character prefix.
			if ((sender as TextBox).Name.StartsWith("MOD1AO"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					ushort newVal;
					if (UInt16.TryParse((sender as TextBox).Text, out newVal))
						Data.Aout[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] = newVal;
					else
						Data.Aout[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] = 0;
					Data.AoutState[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] = FieldStatus.Changed;
				}
				else
					Data.AoutState[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] = FieldStatus.Unblocked;
				return;
			}
			// Watchdog box created by CreateComponentsOutputs; it has no index and maps to the
			// single Watchdog field.
			if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
			{
				if ((sender as TextBox).Text != oldValue)
				{
					ushort newVal;
					if (UInt16.TryParse((sender as TextBox).Text, out newVal))
						Data.Watchdog = newVal;
					else
						Data.Watchdog = 0;
					Data.WatchdogState = FieldStatus.Changed;
				}
				else
					Data.WatchdogState = FieldStatus.Unblocked;
				return;
			}
		}

		/// <summary>
		/// Marks the field behind the focused text box Blocked so read1AOModule stops overwriting
		/// it while the user types, and saves the box's text in oldValue for tb_Leave. If the field
		/// is already Changed (edited but not yet written), oldValue becomes null so tb_Leave keeps
		/// it Changed even if the text is left alone. The prefix order matches tb_Leave for the
		/// same reason.
		/// </summary>
		private static void tb_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			if ((sender as TextBox).Name.StartsWith("MOD1AOcnt"))
			{
				oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Blocked;
				return;
			}
			//CCounter
			if ((sender as TextBox).Name.StartsWith("MOD1AOccnt"))
			{
				oldValue = Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(10, 1))] = FieldStatus.Blocked;
				return;
			}
			if ((sender as TextBox).Name.StartsWith("MOD1AODef"))
			{
				oldValue = Data.AoutDefState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.AoutDefState[Convert.ToByte((sender as TextBox).Name.Substring(9, 1))] = FieldStatus.Blocked;
				return;
			}
			if ((sender as TextBox).Name.StartsWith("MOD1AO"))
			{
				oldValue = Data.AoutState[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.AoutState[Convert.ToByte((sender as TextBox).Name.Substring(6, 1))] = FieldStatus.Blocked;
				return;
			}
			if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
			{
				oldValue = Data.WatchdogState == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.WatchdogState = FieldStatus.Blocked;
				return;
			}
		}
		/// <summary>
		/// Edits a counter's configuration word through a CounterConfiguration dialog. The index is
		/// the last hex digit of the button name, so MOD1AOck1 gives 1. The flag passed to the
		/// dialog is true for index 0, and also for 2, which these buttons never produce. While
		/// paused the dialog edits tempCounterCfg. Otherwise it edits Data.CounterCfg, which stays
		/// Blocked while the dialog is open, then becomes Changed on OK or Unblocked on cancel.
		/// </summary>
		private static void b_Click(object sender, EventArgs e)
		{
			Button b = (sender as Button);
			ushort num = Convert.ToUInt16(b.Name.Substring(b.Name.Length - 1, 1), 16);
			bool aout = false;
			if (num == 0 || num == 2) aout = true;
			if (ModbusModule.Paused)
			{
				using CounterConfiguration conf = new CounterConfiguration(tempCounterCfg[num], aout);
				if (conf.ShowDialog() == DialogResult.OK)
				{
					tempCounterCfg[num] = conf.CounterCfg;
				}
			}
			else
			{
				using CounterConfiguration conf = new CounterConfiguration(Data.CounterCfg[num], aout);
				Data.CounterCfgState[num] = FieldStatus.Blocked;
				if (conf.ShowDialog() == DialogResult.OK)
				{
					Data.CounterCfg[num] = conf.CounterCfg;
					Data.CounterCfgState[num] = FieldStatus.Changed;
				}
				else
					Data.CounterCfgState[num] = FieldStatus.Unblocked;
			}
		}

		/// <summary>
		/// Builds the outputs table, one row per analog output: an LED, a range combo box, then
		/// value and default-value text boxes each followed by a label starting at 0. A watchdog
		/// text box with its captions sits below the table.
		/// </summary>
		public static void CreateComponentsOutputs(Control place)
		{
			place.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			outputsControlPlace = place;
			TableLayoutPanel tlp = new TableLayoutPanel()
			{
				Name = "tlp",
				AutoSize = true,
				ColumnCount = 7,
			};
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.Padding = new Padding(1);
			tlp.Location = new Point(10, 15);
			tlp.RowCount = 3;
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			tlp.Click += delegate (object sender, EventArgs args)
			{
				(sender as Control).Focus();
			};
			place.Controls.Add(tlp);
			Label lbDescription = new Label()
			{
				AutoSize = true,
				Name = $"MOD1AOReg",
				Text = $"RV",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 3, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = $"MOD1AOVal",
				Text = $"V",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 4, 0);
			lbDescription = new Label()
			{
				AutoSize = true,
				Name = $"MOD1AODefReg",
				Text = $"DV",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 5, 0);

			lbDescription = new Label()
			{
				AutoSize = true,
				Name = $"MOD1AODefVal",
				Text = $"DV",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None
			};
			tlp.Controls.Add(lbDescription, 6, 0);
			for (int i = 0; i < 2; i++)
			{
				//==========NAME
				lbDescription = new Label()
				{
					AutoSize = true,
					Name = $"MOD1AOName{i}",
					Text = $"Wyjście {i + 1}",
					TextAlign = ContentAlignment.MiddleRight,
					Anchor = AnchorStyles.Right,
				};
				tlp.Controls.Add(lbDescription, 0, i + 1);

				LED.LED ledAOcb = new LED.LED()
				{
					Name = $"MOD1AOcbAO{i:X}",
					ColorOn = Color.Orange,
					Anchor = AnchorStyles.None,
				};
				tlp.Controls.Add(ledAOcb, 1, i + 1);
				//=======COMBOBOX
				ComboBox type = new ComboBox()
				{
					MinimumSize = new Size(200, 00),
					Name = $"MOD1AOcfg{i}",
					Anchor = AnchorStyles.None,
					FlatStyle = FlatStyle.Flat,
					DropDownStyle = ComboBoxStyle.DropDownList,
				};
				// Output 0 offers three ranges and output 1 two. The list index is not the value
				// sent to the device; type_Leave and writeModuleControls map it.
				if (i == 0)
				{
					type.Items.Add("Off");
					type.Items.Add("4-20");
					type.Items.Add("0-20");
				}
				else
				{
					type.Items.Add("off");
					type.Items.Add("0-10");
				}
				// Starting at index 0 gives SelectedItem a value, which type_Enter and type_Leave
				// dereference.
				type.SelectedIndex = 0;
				type.Enter += new EventHandler(type_Enter);
				type.Leave += new EventHandler(type_Leave);
				type.DropDown += new EventHandler(type_DropDown);
				tlp.Controls.Add(type, 2, i + 1);
				//===========AOut
				TextBox aout = new TextBox()
				{
					Size = new Size(50, 20),
					Name = $"MOD1AO{i:X}",
					Anchor = AnchorStyles.None,
					BorderStyle = BorderStyle.FixedSingle,
				};
				// Output value box MOD1AO{i:X}, handled by the bare MOD1AO branch of tb_Enter and
				// tb_Leave.
				aout.Enter += new EventHandler(tb_Enter);
				aout.Leave += new EventHandler(tb_Leave);
				tlp.Controls.Add(aout, 3, i + 1);
				lbDescription = new Label()
				{
					AutoSize = true,
					Name = $"MOD1AOValue{i}",
					Text = "0",
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lbDescription, 4, i + 1);
				// Default value box MOD1AODef{i:X}; the configuration methods find it by this
				// exact name.
				aout = new TextBox()
				{
					Size = new Size(50, 20),
					Name = $"MOD1AODef{i:X}",
					Anchor = AnchorStyles.None,
					BorderStyle = BorderStyle.FixedSingle,
				};
				aout.Enter += new EventHandler(tb_Enter);
				aout.Leave += new EventHandler(tb_Leave);
				tlp.Controls.Add(aout, 5, i + 1);
				lbDescription = new Label()
				{
					AutoSize = true,
					Name = $"MOD1AODefValue{i}",
					Text = "0",
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lbDescription, 6, i + 1);
			}
			//Additional
			Label lbWatchdog = new Label()
			{
				Text = "Watchdog",
				Name = "WATCHDOG",
				Location = new Point(12 ,180),
				AutoSize = false,
				Size = new Size (160, 20),
				TextAlign = ContentAlignment.MiddleCenter,
			};
			place.Controls.Add(lbWatchdog);

			// The name must stay watchdogTxt: tb_Enter and tb_Leave match it by prefix and the
			// configuration methods find it by name.
			TextBox txtWatchdog = new TextBox()
			{
				Size = new Size(100, 20),
				Name = "watchdogTxt",
				Location = new Point(180, 180),
			};
			txtWatchdog.Enter += new EventHandler(tb_Enter);
			txtWatchdog.Leave += new EventHandler(tb_Leave);
			place.Controls.Add(txtWatchdog);
			Label lbms = new Label()
			{
				Text = $"[ms]",
				AutoSize = false,
				Size = new Size(40, 20),
				Location = new Point(300, 180),
				TextAlign = ContentAlignment.MiddleCenter
			};
			place.Controls.Add(lbms);
			tlp.SetColumnSpan(lbms, 2);
		}

		/// <summary>
		/// Widens the open list to fit the widest item text. The scroll bar width is added when
		/// there are more items than MaxDropDownItems. DropDownWidth only ever grows: with a
		/// current width of 200 and a widest item of 60, it stays 200.
		/// </summary>
		private static void type_DropDown(object sender, EventArgs e)
		{
			var senderComboBox = (ComboBox)sender;
			int width = senderComboBox.DropDownWidth;
			using Graphics g = senderComboBox.CreateGraphics();
			Font font = senderComboBox.Font;
			int vertScrollBarWidth =
				(senderComboBox.Items.Count > senderComboBox.MaxDropDownItems)
				? SystemInformation.VerticalScrollBarWidth : 0;

			foreach (string s in ((ComboBox)sender).Items)
			{
				int newWidth = (int)g.MeasureString(s, font).Width
					+ vertScrollBarWidth;
				if (width < newWidth)
				{
					width = newWidth;
				}
			}
			senderComboBox.DropDownWidth = width;
		}

		/// <summary>
		/// Converts the selected list index to a device range code and marks it Changed when the
		/// selected text differs from oldValue. The output index is the character after the
		/// nine-character prefix MOD1AOcfg. For output 0, index 0 (Off) maps to 0, and indices 1
		/// and 2 map to 2 and 3, skipping 1. For output 1 the index is stored unchanged, so 0-10 at
		/// index 1 gives 1. writeModuleControls repeats this mapping, so the two must change
		/// together.
		/// </summary>
		private static void type_Leave(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			int num = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));
			if (oldValue != (sender as ComboBox).SelectedItem.ToString())
			{
				if (num == 0)
				{
					if ((sender as ComboBox).SelectedIndex == 0)
						Data.AoutCfg[num] = 0;
					else
						Data.AoutCfg[num] = (ushort)((sender as ComboBox).SelectedIndex + 1);
				}
				else
					Data.AoutCfg[num] = (ushort)((sender as ComboBox).SelectedIndex);
				Data.AoutCfgState[num] = FieldStatus.Changed;
			}
			else
				Data.AoutCfgState[num] = FieldStatus.Unblocked;
		}
		/// <summary>
		/// Blocks the output's range field and saves its selected text, or null if the field is
		/// already Changed, as tb_Enter does. Exceptions from reading SelectedItem are swallowed,
		/// leaving oldValue as it was, but the field is still Blocked.
		/// </summary>
		private static void type_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			int num = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));
			try
			{ oldValue = Data.AoutCfgState[num] == FieldStatus.Changed ? null : (sender as ComboBox).SelectedItem.ToString(); }
			catch { }
			Data.AoutCfgState[num] = FieldStatus.Blocked;
		}

		/// <summary>
		/// Sets or clears bit i of the Capture or Status byte, where i is the character after the
		/// eight-character prefix. The state is Blocked during the read-modify-write and then
		/// Changed, so write1AOModule sends the whole byte. Example: Status 0x01 with MOD1AOcs1
		/// checked gives 0x01 | 0x02 = 0x03; unchecking gives 0x03 &amp; ~0x02 = 0x01.
		/// </summary>
		private static void cb_CheckedChanged(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			if ((sender as CheckBox).Name.StartsWith("MOD1AOcc"))
			{
				Data.CaptureState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.Capture |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
				else
					Data.Capture &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
				Data.CaptureState = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD1AOcs"))
			{
				Data.StatusState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
					Data.Status |= (byte)(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
				else
					Data.Status &= (byte)~(1 << Convert.ToByte((sender as CheckBox).Name.Substring(8, 1)));
				Data.StatusState = FieldStatus.Changed;
			}
		}
		#endregion

		#region Read_Write_Module
		/// <summary>
		/// Polls the device and copies each block into Data. Any field whose state is not Unblocked
		/// is skipped, so values being edited (Blocked) or waiting to be written (Changed) survive.
		/// A null ReadDevice result leaves that block's previous values. The addresses advance by
		/// the byte counts read: 100 inputs/outputs, 104 analog values, 108 and 116 the two 32-bit
		/// counter pairs, 124 capture/status, 128 defaults, 132 ranges, 136 counter configuration.
		/// </summary>
		public static void read1AOModule(ModbusModule mm)
		{
			byte[] tmp;
			tmp = mm.ReadDevice(100, 4); //read inputs + outputs
			if (tmp != null)
			{
				// Inputs and Outputs take the first byte of each two-byte value (tmp[0] and
				// tmp[2]). Nothing here changes their states, so they are refreshed on every
				// successful read.
				if (Data.InputsState == FieldStatus.Unblocked)
					Data.Inputs = tmp[0];
				if (Data.OutputsState == FieldStatus.Unblocked)
					Data.Outputs = tmp[2];
			}
			tmp = mm.ReadDevice(108, 8); //Read both counters
			if (tmp != null)
			{
				// BitConverter uses the machine's byte order. Counter i is bytes i*4 to i*4+3, so
				// counter 1 starts at byte 4.
				for (int i = 0; i < 2; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Unblocked)
						Data.Counter[i] = BitConverter.ToUInt32(tmp, i * 4);
				}
			}
			tmp = mm.ReadDevice(116, 8); //Read both CCounters
			if (tmp != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Unblocked)
						Data.CCounter[i] = BitConverter.ToUInt32(tmp, i * 4);
				}
			}
			// Capture is byte 0 and Status byte 2, matching the one-byte writes to 124 and 126 in
			// write1AOModule.
			tmp = mm.ReadDevice(124, 4); //Read Capture and status
			if (tmp != null)
			{
				if (Data.CaptureState == FieldStatus.Unblocked)
					Data.Capture = tmp[0];
				if (Data.StatusState == FieldStatus.Unblocked)
					Data.Status = tmp[2];
			}
			tmp = mm.ReadDevice(136, 4); //Read Counter0,1 configuration;
			if (tmp != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
						Data.CounterCfg[i] = BitConverter.ToUInt16(tmp, i * 2);
				}
			}
			tmp = mm.ReadDevice(104, 4); //Aout
			if (tmp != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.AoutState[i] == FieldStatus.Unblocked)
						Data.Aout[i] = BitConverter.ToUInt16(tmp, i * 2);
				}
			}
			tmp = mm.ReadDevice(128, 4);
			if (tmp != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.AoutDefState[i] == FieldStatus.Unblocked)
						Data.AoutDef[i] = BitConverter.ToUInt16(tmp, i * 2);
				}
			}
			tmp = mm.ReadDevice(132, 4);
			if (tmp != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (Data.AoutCfgState[i] == FieldStatus.Unblocked)
						Data.AoutCfg[i] = BitConverter.ToUInt16(tmp, i * 2);
				}
			}
			// Watchdog is a single 16-bit value at address 16, outside the 100 to 139 block.
			tmp = mm.ReadDevice(16, 2);
			if (tmp != null)
				if (Data.WatchdogState == FieldStatus.Unblocked)
					Data.Watchdog = BitConverter.ToUInt16(tmp, 0);
		}
		/// <summary>
		/// Writes every Changed field to the address it is read from, setting its state to
		/// Unblocked just before the write. The do-while repeats the whole pass while any listed
		/// state is still Changed, so a field marked Changed again during a pass is written once
		/// more before the method returns. Inputs and Outputs are not written.
		/// </summary>
		public static void write1AOModule(ModbusModule mm)
		{
			do
			{
				// One 4-byte buffer serves all four counter writes. GetBytes of a uint fills all
				// four bytes, so each write carries only that counter's value.
				byte[] tmp = new byte[4];
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Changed)
					{
						// Unblocked is set before the write, so an edit committed while
						// WriteDevice runs sets Changed again and the loop condition catches it.
						Data.CounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.Counter[i]).CopyTo(tmp, 0);
						mm.WriteDevice(108 + i * 4, tmp);
					}
				}
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Changed)
					{
						Data.CCounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CCounter[i]).CopyTo(tmp, 0);
						mm.WriteDevice(116 + i * 4, tmp);
					}
				}
				tmp = new byte[2];
				for (uint i = 0; i < 2; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Changed)
					{
						Data.CounterCfgState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(tmp, 0);
						mm.WriteDevice(136 + i * 2, tmp);
					}
				}
				//================================
				tmp = new byte[1];
				// Capture and Status go out as single bytes at 124 and 126.
				if (Data.CaptureState == FieldStatus.Changed)
				{
					Data.CaptureState = FieldStatus.Unblocked;
					tmp[0] = Data.Capture;
					mm.WriteDevice(124, tmp);
				}

				if (Data.StatusState == FieldStatus.Changed)
				{
					Data.StatusState = FieldStatus.Unblocked;
					tmp[0] = Data.Status;
					mm.WriteDevice(126, tmp);
				}
				//=========================================
				tmp = new byte[2];
				// This two-byte buffer is reused for the watchdog and every 16-bit write below;
				// GetBytes of a ushort fills both bytes each time.
				if (Data.WatchdogState == FieldStatus.Changed)
				{
					Data.WatchdogState = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.Watchdog).CopyTo(tmp, 0);
					mm.WriteDevice(16, tmp);
				}
				//==================================
				for (uint i = 0; i < 2; i++)
				{
					// Output i goes to 104 + 2*i, so output 1 is written at 106.
					if (Data.AoutState[i] == FieldStatus.Changed)
					{
						Data.AoutState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.Aout[i]).CopyTo(tmp, 0);
						mm.WriteDevice(104 + i * 2, tmp);
					}
				}
				for (uint i = 0; i < 2; i++)
				{
					if (Data.AoutDefState[i] == FieldStatus.Changed)
					{
						Data.AoutDefState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.AoutDef[i]).CopyTo(tmp, 0);
						mm.WriteDevice(128 + i * 2, tmp);
					}
				}
				for (uint i = 0; i < 2; i++)
				{
					if (Data.AoutCfgState[i] == FieldStatus.Changed)
					{
						Data.AoutCfgState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.AoutCfg[i]).CopyTo(tmp, 0);
						mm.WriteDevice(132 + i * 2, tmp);
					}
				}
			} while (Data.WatchdogState == FieldStatus.Changed ||
				Data.StatusState == FieldStatus.Changed ||
				Data.CaptureState == FieldStatus.Changed ||
				Data.CounterState[0] == FieldStatus.Changed ||
				Data.CounterState[1] == FieldStatus.Changed ||
				Data.CCounterState[0] == FieldStatus.Changed ||
				Data.CCounterState[1] == FieldStatus.Changed ||
				Data.AoutState[0] == FieldStatus.Changed ||
				Data.AoutState[1] == FieldStatus.Changed ||
				Data.AoutCfgState[0] == FieldStatus.Changed ||
				Data.AoutCfgState[1] == FieldStatus.Changed ||
				Data.AoutDefState[0] == FieldStatus.Changed ||
				Data.AoutDefState[1] == FieldStatus.Changed ||
				Data.CounterCfgState[0] == FieldStatus.Changed ||
				Data.CounterCfgState[1] == FieldStatus.Changed); //just to write devices again if changed state
		}
		#endregion
		#region Save_Read_Configuration
		/// <summary>
		/// Saves output ranges, default values, counter configuration words and the watchdog as
		/// children of a MOD1AO element. OutputType stores the combo box index, not the device
		/// code. DefaultValue and Watchdog store the raw text box text, even if it does not parse.
		/// Counter words come from tempCounterCfg while paused and from Data.CounterCfg otherwise,
		/// matching where b_Click stores edits in each mode.
		/// </summary>
		public static void writeConfiguration(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("MOD1AO");
			for (int i = 0; i < 2; i++)
				writer.WriteElementString($"OutputType{i}",
					(outputsControlPlace.Controls.Find($"MOD1AOcfg{i}", true)[0] as ComboBox).SelectedIndex.ToString());

			for (int i = 0; i < 2; i++)
				writer.WriteElementString($"DefaultValue{i}", (outputsControlPlace.Controls.Find($"MOD1AODef{i:X}", true)[0] as TextBox).Text);

			if (ModbusModule.Paused)
			{
				for (int i = 0; i < 2; i++)
					writer.WriteElementString($"CounterConfiguration{i}", tempCounterCfg[i].ToString());
			}
			else
			{
				for (int i = 0; i < 2; i++)
					writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
			}

			writer.WriteElementString($"Watchdog", outputsControlPlace.Controls.Find($"watchdogTxt", true)[0].Text);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Loads what writeConfiguration saved, in the same order; ReadToFollowing only moves
		/// forward, so the elements must appear in that order. Ranges and defaults go straight into
		/// the controls and counter words into tempCounterCfg; none of it reaches Data until
		/// writeModuleControls runs. A missing element, non-numeric content or an out-of-range
		/// index or word throws. The exception is logged and rethrown, and the watchdog box is then
		/// left unchanged.
		/// </summary>
		public static void readConfiguration(System.Xml.XmlReader reader)
		{
			string tempWatchdog;
			try
			{
				for (int i = 0; i < 2; i++)
				{
					reader.ReadToFollowing($"OutputType{i}");
					(outputsControlPlace.Controls.Find($"MOD1AOcfg{i}", true)[0] as ComboBox).SelectedIndex = reader.ReadElementContentAsInt();
				}

				for (int i = 0; i < 2; i++)
				{
					reader.ReadToFollowing($"DefaultValue{i}");
					(outputsControlPlace.Controls.Find($"MOD1AODef{i:X}", true)[0] as TextBox).Text = reader.ReadElementContentAsString();
				}
				for (int i = 0; i < 2; i++)
				{
					reader.ReadToFollowing($"CounterConfiguration{i}");
					// Convert.ToUInt16 throws OverflowException for values outside 0 to 65535.
					tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
				}
				reader.ReadToFollowing($"Watchdog");
				tempWatchdog = reader.ReadElementContentAsString();
			}
			catch (Exception)
			{
				Console.Out.WriteLine("NOT FOUND");
				throw;
			}
			//finnaly set editValues
			outputsControlPlace.Controls.Find($"watchdogTxt", true)[0].Text = tempWatchdog;
		}
		#endregion
		//set module control in MainWindow to config values.
		public static void writeModuleControls()
		{
			// Copies the ranges, default values and tempCounterCfg into Data, then marks them and
			// the watchdog Changed so the next write1AOModule sends them. The range mapping
			// matches type_Leave: output 0 index 2 (0-20) becomes 3, while output 1 index 1 (0-10)
			// stays 1. Data.CounterCfg is overwritten from tempCounterCfg in both modes.
			for (int i = 0; i < 2; i++)
			{
				ComboBox type = (outputsControlPlace.Controls.Find($"MOD1AOcfg{i}", true)[0] as ComboBox);
				if (type.SelectedIndex == 0)
					Data.AoutCfg[i] = 0;
				else if (i == 0)
					Data.AoutCfg[i] = (ushort)(type.SelectedIndex + 1);
				else
					Data.AoutCfg[i] = (ushort)type.SelectedIndex;
				ushort parsed;
				// Unparseable default or watchdog text becomes 0 and is still marked for writing.
				if (UInt16.TryParse((outputsControlPlace.Controls.Find($"MOD1AODef{i:X}", true)[0] as TextBox).Text, out parsed))
				{
					Data.AoutDef[i] = parsed;
				}
				else
				{
					Data.AoutDef[i] = 0;
				}
				Data.CounterCfg[i] = tempCounterCfg[i];
			}
			ushort num;
			if (UInt16.TryParse(outputsControlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out num))
			{
				Data.Watchdog = num;
			}
			else
			{
				Data.Watchdog = 0;
			}
			// Only configuration states are set; output values, counters, capture and status are
			// not pushed by this method.
			for (int i = 0; i < 2; i++)
			{
				Data.AoutCfgState[i] = FieldStatus.Changed;
				Data.AoutDefState[i] = FieldStatus.Changed;
				Data.CounterCfgState[i] = FieldStatus.Changed;
			}
			Data.WatchdogState = FieldStatus.Changed;
		}
	}
}
