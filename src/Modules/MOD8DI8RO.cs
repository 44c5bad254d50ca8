/*
 * Builds the WinForms panels for a module with eight inputs, eight outputs and eight counters, and
 * keeps the shared Data object in step with both the panels and the device. Each user-editable
 * field in Data carries a FieldStatus. read8DI8ROModule copies device values only into Unblocked
 * fields. UI handlers mark a field Blocked while it is edited and Changed when done, and
 * write8DI8ROModule sends every Changed field and returns it to Unblocked. While
 * ModbusModule.Paused is set, the handlers leave Data alone: readConfiguration and
 * writeConfiguration move control values to and from XML, and writeModuleControls later copies the
 * controls into Data. CreateComponentsInputs and CreateComponentsOutputs must run before any
 * method that looks controls up by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	public class MOD8DI8RO
	{
		/// <summary>
		/// Kept so writeConfiguration, readConfiguration and writeModuleControls can find the
		/// input-side controls by name with Controls.Find; it is null until CreateComponentsInputs
		/// runs.
		/// </summary>
		static Control inputControlPlace;
		/// <summary>
		/// volatile covers only this static reference, not the fields inside the object. UI
		/// handlers write the object and the read and write methods poll it.
		/// </summary>
		public volatile static MOD8DI8ROData Data = new MOD8DI8ROData();

		/// <summary>
		/// Every per-channel control name ends in the channel index as one hex digit (0-7). The
		/// handlers recover the index from that last character, so renaming a control changes which
		/// bit or array slot it drives.
		/// </summary>
		public static void CreateComponentsInputs(Control place)
		{
			// Clicking empty space calls Focus on the clicked control. When focus moves away from
			// a text box being edited, that box raises Leave and tb_Leave commits its value.
			place.Click += delegate (object sender, EventArgs args)
			{
				((Control)sender).Focus();
			};
			inputControlPlace = place;
			#region IN_TABLE 

			// Column 0 holds the row titles and columns 1-8 hold one input each.
			TableLayoutPanel inputsTLP = new TableLayoutPanel()
			{
				Name = "tlpi",
				Height = 10,
				Width = 20,
				AutoSize = true,
				ColumnCount = 10
			};
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			inputsTLP.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);

			inputsTLP.Padding = new Padding(1);
			inputsTLP.Location = new System.Drawing.Point(10, 24);
			inputsTLP.RowStyles.Add(
				 new RowStyle()
			);
			inputsTLP.Click += delegate (object sender, EventArgs args)
			{
				((Control)sender).Focus();
			};
			place.Controls.Add(inputsTLP);

			Label inputlabel = new Label()
			{
				AutoSize = true,
				Name = "label20",
				Text = "INPUTS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			inputsTLP.Controls.Add(inputlabel, 0, 0);
			// The INPUTS title spans row 0 (channel numbers) and row 1 (LEDs). FILTER sits beside
			// row 2 (the filter check boxes).
			inputsTLP.SetRowSpan(inputlabel, 2);

			inputlabel = new Label()
			{
				AutoSize = true,
				Text = "FILTER",
				Name = "INPUTFILTER",
				TextAlign = ContentAlignment.BottomCenter,
			};
			inputsTLP.Controls.Add(inputlabel, 0, 2);

			for (int i = 0; i < 8; i++)
			{
				Label tmplab = new Label()
				{
					AutoSize = true,
					Anchor = AnchorStyles.None,
					Text = $"{(i + 1)}",
				};
				inputsTLP.Controls.Add(tmplab, i + 1, 0);

				// No event handler is attached to the LED. Its name carries the input index like
				// the other controls.
				LED.LED led = new LED.LED()
				{
					Name = $"MOD8DI8ROcbDI{i:X}",
					ColorOn = System.Drawing.Color.LimeGreen,
					Anchor = AnchorStyles.None,
				};
				inputsTLP.Controls.Add(led, i + 1, 1);

				// The "MOD8DI8ROif" prefix makes cb_CheckedChanged set or clear bit i of
				// Data.InputsFilter.
				CheckBox checkBox = new CheckBox()
				{
					Name = $"MOD8DI8ROif{i:X}",
				};
				checkBox.CheckedChanged += new EventHandler(cb_CheckedChanged);
				checkBox.TextAlign = ContentAlignment.MiddleCenter;
				checkBox.Anchor = AnchorStyles.Right;
				checkBox.AutoSize = true;
				inputsTLP.Controls.Add(checkBox, i + 1, 2);
			}
			#endregion

			#region COUNTER_TABLE
			// Row 2 holds the column headers and rows 3-10 hold counters 0-7. The columns are:
			// title, counter value, captured value, capture flag, status flag and configuration
			// button.
			TableLayoutPanel tlp = new TableLayoutPanel()
			{
				Name = "tlp",
				AutoSize = true,
				ColumnCount = 6,
			};
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.Padding = new Padding(1);
			tlp.Location = new System.Drawing.Point(10, 92);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.Click += delegate (object sender, EventArgs args)
			{
				((Control)sender).Focus();
			};
			place.Controls.Add(tlp);

			Label label = new Label()
			{
				AutoSize = true,
				Name = "label19",
				Text = $"COUNTER_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(label, 1, 2);

			label = new Label()
			{
				AutoSize = true,
				Name = "label18",
				Text = $"CAPTURED_VALUE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(label, 2, 2);

			label = new Label()
			{
				AutoSize = true,
				Name = "label15",
				Text = $"CAPTURE",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(label, 3, 2);

			label = new Label()
			{
				AutoSize = true,
				Name = "label24",
				Text = $"STATUS",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(label, 4, 2);

			label = new Label()
			{
				AutoSize = true,
				Name = "label17",
				Text = $"COUNTER_CONF",
				TextAlign = ContentAlignment.MiddleCenter,
				Anchor = AnchorStyles.None,
			};
			tlp.Controls.Add(label, 5, 2);

			for (int i = 0; i < 8; i++)
			{
				label = new Label()
				{
					AutoSize = true,
					Name = $"MOD8DI8ROcl{i:X}",
					Text = $"Licznik {i + 1}",
					TextAlign = ContentAlignment.MiddleRight,
					Anchor = AnchorStyles.Right,
				};
				tlp.Controls.Add(label, 0, i + 3);

				// The counter value box. Its Enter/Leave pair blocks polling while the user types
				// and marks the value Changed afterwards; the index is read at character 12 of the
				// name.
				TextBox tb = new TextBox()
				{
					Size = new Size(100, 20),
					Name = $"MOD8DI8ROcnt{i:X}",
					BorderStyle = BorderStyle.FixedSingle,
				};
				tb.Enter += new System.EventHandler(tb_Enter);
				tb.Leave += new System.EventHandler(tb_Leave);
				tb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(tb, 1, i + 3);

				// The captured-value box. Its longer "ccnt" prefix moves the index to character
				// 13, and it drives Data.CCounter.
				tb = new TextBox()
				{
					Size = new Size(100, 20),
					Name = $"MOD8DI8ROccnt{i:X}",
					BorderStyle = BorderStyle.FixedSingle,
				};
				tb.Enter += new System.EventHandler(tb_Enter);
				tb.Leave += new System.EventHandler(tb_Leave);
				tb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(tb, 2, i + 3);

				// Drives bit i of Data.Capture through cb_CheckedChanged.
				CheckBox checkBox = new CheckBox()
				{
					AutoSize = true,
					Text = string.Empty,
					Name = $"MOD8DI8ROcc{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				checkBox.CheckedChanged += new EventHandler(cb_CheckedChanged);
				checkBox.Anchor = AnchorStyles.None;
				tlp.Controls.Add(checkBox, 3, i + 3);

				// Drives bit i of Data.Status through cb_CheckedChanged.
				checkBox = new CheckBox()
				{
					AutoSize = true,
					Text = string.Empty,
					Name = $"MOD8DI8ROcs{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				checkBox.CheckedChanged += new EventHandler(cb_CheckedChanged);
				checkBox.Anchor = AnchorStyles.None;
				tlp.Controls.Add(checkBox, 4, i + 3);

				// Opens the CounterConfiguration dialog for counter i; see b_Click.
				Button button = new Button()
				{
					Text = "Konfiguruj",
					Name = $"MOD8DI8ROck{i:X}",
					FlatStyle = FlatStyle.Flat,
				};
				button.Click += new EventHandler(b_Click);
				button.Anchor = AnchorStyles.None;
				tlp.Controls.Add(button, 5, i + 3);
			}
			#endregion
		}

		private static string oldValue;
		/// <summary>
		/// Commits an edit when focus leaves a box. If the text differs from the Enter snapshot, it
		/// is parsed into Data and the field is marked Changed so write8DI8ROModule sends it.
		/// Unchanged text just returns the field to Unblocked so polling resumes. Unparsable or
		/// out-of-range text is stored as 0: entering "15", typing "-3" and leaving stores Counter
		/// = 0 as Changed.
		/// </summary>
		private static void tb_Leave(object sender, EventArgs e)
		{
			// While paused, edits stay only in the controls; writeModuleControls reads them from
			// there later.
			if (ModbusModule.Paused) return;
			if ((sender as TextBox).Name.StartsWith("MOD8DI8ROcnt"))
			{
				if (((sender as TextBox).Text != oldValue))
				{
					if (uint.TryParse((sender as TextBox).Text, out uint tmp))
					{
						// Counter boxes are named "MOD8DI8ROcnt" plus one hex digit, so the index
						// is the character at position 12. Changing the prefix length breaks this
						// offset.
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = tmp;
					}
					else
						Data.Counter[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = 0;
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Changed;
				}
				else
					Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Unblocked;

			}
			if ((sender as TextBox).Name.StartsWith("MOD8DI8ROccnt"))
			{
				if (((sender as TextBox).Text != oldValue))
				{
					if (uint.TryParse((sender as TextBox).Text, out uint tmp))
					{
						// The "MOD8DI8ROccnt" prefix is one character longer than "MOD8DI8ROcnt",
						// so the index sits at position 13.
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = tmp;
					}
					else
						Data.CCounter[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = 0;
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = FieldStatus.Changed;
				}
				else
					Data.CCounterState[Convert.ToByte((sender as TextBox).Name.Substring(13, 1))] = FieldStatus.Unblocked;
			}

			// The watchdog is parsed as ushort, so "70000" fails and is stored as 0.
			if ((sender as TextBox).Name.StartsWith("watchdogTxt"))
			{
				if (((sender as TextBox).Text != oldValue))
				{
					if (ushort.TryParse((sender as TextBox).Text, out ushort tmp))
					{
						Data.Watchdog = tmp;
					}
					else
						Data.Watchdog = 0;
					Data.WatchdogState = FieldStatus.Changed;
				}
				else
					Data.WatchdogState = FieldStatus.Unblocked;
			}
		}

		/// <summary>
		/// Entering a box marks its field Blocked so read8DI8ROModule stops overwriting what the
		/// user is typing. It also snapshots the text (null while an edit waits to be sent, which
		/// Leave then keeps) for the comparison on Leave. One shared snapshot serves every box, so
		/// it relies on Enter and Leave alternating for one box at a time.
		/// </summary>
		private static void tb_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			if ((sender as TextBox).Name.StartsWith("MOD8DI8ROcnt"))
			{
				oldValue = Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.CounterState[Convert.ToByte((sender as TextBox).Name.Substring(12, 1))] = FieldStatus.Blocked;
			}
			if ((sender as TextBox).Name.StartsWith("MOD8DI8ROccnt"))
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

		private static void b_Click(object sender, EventArgs e)
		{
			Button button = sender as Button;
			// The last character of the button name is parsed as hex. Counters 0 and 2 open the
			// dialog with the external clock option. The lines below parse the same character as
			// decimal, which gives the same index only for digits 0-9. That holds here because
			// there are just eight buttons.
			ushort tmp = Convert.ToUInt16(button.Name.Substring(button.Name.Length - 1, 1), 16);
			bool externalClock = false;
			if ((tmp == 0) || (tmp == 2))
				externalClock = true;
			// When paused, the dialog edits tempCounterCfg, which writeConfiguration saves and
			// writeModuleControls copies into Data. When not paused, the field is Blocked while
			// the dialog is open so polling cannot replace it. OK then marks it Changed for
			// sending, and Cancel returns it to Unblocked.
			if (ModbusModule.Paused)
			{
				using CounterConfiguration cc = new CounterConfiguration(tempCounterCfg[tmp], externalClock);
				if (cc.ShowDialog() == DialogResult.OK)
				{
					tempCounterCfg[tmp] = cc.CounterCfg;
				}
			}
			else
			{
				using CounterConfiguration cc = new CounterConfiguration(Data.CounterCfg[tmp], externalClock);

				// Blocked is set before ShowDialog, so the modal wait does not let a read
				// overwrite CounterCfg for this counter.
				Data.CounterCfgState[Convert.ToUInt16(button.Name.Substring(button.Name.Length - 1, 1))] = FieldStatus.Blocked;
				if (cc.ShowDialog() == DialogResult.OK)
				{
					Data.CounterCfg[Convert.ToUInt16(button.Name.Substring(button.Name.Length - 1, 1))] = cc.CounterCfg;
					Data.CounterCfgState[Convert.ToUInt16(button.Name.Substring(button.Name.Length - 1, 1))] = FieldStatus.Changed;
				}
				else
				{
					Data.CounterCfgState[Convert.ToUInt16(button.Name.Substring(button.Name.Length - 1, 1))] = FieldStatus.Unblocked;
				}

			}
		}

		static Control outputControlPlace;
		/// <summary>
		/// Row 0 shows channel numbers, row 1 the current outputs, row 2 the default outputs and
		/// row 3 the watchdog box with its unit.
		/// </summary>
		public static void CreateComponentsOutputs(Control place)
		{
			place.Click += delegate (object sender, EventArgs args)
			{
				((Control)sender).Focus();
			};

			outputControlPlace = place;
			#region OUT_TABLE

			TableLayoutPanel tlp = new TableLayoutPanel()
			{
				Name = "tlpOutputs",
				AutoSize = true,
				Padding = new Padding(1),
				ColumnCount = 9
			};
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.ColumnStyles.Add(
				new ColumnStyle(SizeType.AutoSize)
			);
			tlp.RowCount = 3;
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.RowStyles.Add(
				 new RowStyle()
			);
			tlp.Location = new System.Drawing.Point(10, 34);
			place.Controls.Add(tlp);

			Label label = new Label()
			{
				Name = "label21",
				Text = $"Stan wyjść",
				AutoSize = true,
				Anchor = AnchorStyles.Right,
			};
			tlp.Controls.Add(label, 0, 1);

			label = new Label()
			{
				Name = "label22",
				Text = $"Domyślny stan wyjść",
				AutoSize = true,
				Anchor = AnchorStyles.Right,
			};
			tlp.Controls.Add(label, 0, 2);

			label = new Label()
			{
				Name = "label29",
				Text = $"Watchdog",
				AutoSize = true,
				Anchor = AnchorStyles.Right,
			};
			tlp.Controls.Add(label, 0, 3);

			for (int i = 0; i < 8; i++)
			{
				Label tmplab = new Label()
				{
					AutoSize = true,
					Anchor = AnchorStyles.None,
					TextAlign = ContentAlignment.MiddleCenter,
					MinimumSize = new Size(22, 0),
					Text = $"{(i + 1)}",
				};
				tlp.Controls.Add(tmplab, i + 1, 0);

				CheckBox checkBox = new CheckBox()
				{
					Name = $"MOD8DI8ROcbDO{i:X}",
					Text = string.Empty,
					Anchor = AnchorStyles.None,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				checkBox.CheckedChanged += new EventHandler(cb_CheckedChanged);
				tlp.Controls.Add(checkBox, i + 1, 1);

				checkBox = new CheckBox()
				{
					Name = $"MOD8DI8ROcbDOdef{i:X}",
					Text = string.Empty,
					Anchor = AnchorStyles.None,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				checkBox.CheckedChanged += new EventHandler(cb_CheckedChanged);
				tlp.Controls.Add(checkBox, i + 1, 2);
			}
			// The watchdog box shares tb_Enter and tb_Leave with the counter boxes; those handlers
			// tell it apart by the exact name "watchdogTxt".
			TextBox elem = new TextBox()
			{
				Size = new Size(100, 20),
				AutoSize = true,
				Name = "watchdogTxt",
				Anchor = AnchorStyles.Left,
				BorderStyle = BorderStyle.FixedSingle,
			};
			elem.Enter += new System.EventHandler(tb_Enter);
			elem.Leave += new System.EventHandler(tb_Leave);
			tlp.Controls.Add(elem, 1, 3);
			tlp.SetColumnSpan(elem, 4);

			label = new Label()
			{
				Text = $"[ms]",
				AutoSize = true,
				Anchor = AnchorStyles.Left
			};
			tlp.Controls.Add(label, 5, 3);
			tlp.SetColumnSpan(label, 2);
			#endregion
		}

		/// <summary>
		/// Counter configuration for each counter while the module is paused. b_Click and
		/// readConfiguration fill it; writeConfiguration and writeModuleControls consume it.
		/// </summary>
		private static ushort[] tempCounterCfg = new ushort[8];
		/// <summary>
		/// Each check box maps to one bit of a mask in Data, chosen by the name prefix and the
		/// trailing index digit. The field is Blocked during the read-modify-write and Changed
		/// afterwards. For example, checking "MOD8DI8ROcbDO5" ORs 1 &lt;&lt; 5 = 0x20 into
		/// Data.Outputs, and unchecking it ANDs with ~0x20.
		/// </summary>
		private static void cb_CheckedChanged(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;
			CheckBox senderCheckBox = sender as CheckBox;
			// "MOD8DI8ROcbDOdef" also starts with "MOD8DI8ROcbDO", which is why the plain-output
			// branch below excludes it.
			if (senderCheckBox.Name.StartsWith("MOD8DI8ROcbDOdef"))
			{
				Data.DefaultOutputsState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					Data.DefaultOutputs |= (byte)(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				else
				{
					Data.DefaultOutputs &= (byte)~(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				Data.DefaultOutputsState = FieldStatus.Changed;
			}

			if ((sender as CheckBox).Name.StartsWith("MOD8DI8ROif"))
			{
				Data.InputsFilterState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					// The index is parsed as hex here and as decimal in the other branches. The
					// two agree for the indices 0-7 used here.
					Data.InputsFilter |= (ushort)(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(senderCheckBox.Name.Length - 1, 1), 16));
				}
				else
				{
					Data.InputsFilter &= (ushort)~(1 << Convert.ToUInt16((sender as CheckBox).Name.Substring(senderCheckBox.Name.Length - 1, 1), 16));
				}
				Data.InputsFilterState = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD8DI8ROcbDO") && !senderCheckBox.Name.StartsWith("MOD8DI8ROcbDOdef"))
			{
				Data.OutputsState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					Data.Outputs |= (byte)(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				else
				{
					Data.Outputs &= (byte)~(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				Data.OutputsState = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD8DI8ROcc"))
			{
				Data.CaptureState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					Data.Capture |= (byte)(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				else
				{
					Data.Capture &= (byte)~(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				Data.CaptureState = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD8DI8ROcs"))
			{
				Data.StatusState = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					Data.Status |= (byte)(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				else
				{
					Data.Status &= (byte)~(1 << Convert.ToByte(senderCheckBox.Name.Substring(senderCheckBox.Name.Length - 1, 1)));
				}
				Data.StatusState = FieldStatus.Changed;
			}
		}

		/// <summary>
		/// Polls the device block by block. A null buffer leaves the matching Data fields as they
		/// were. A non-null buffer updates only fields whose state is Unblocked, so values being
		/// edited or waiting to be sent are not overwritten.
		/// </summary>
		public static void read8DI8ROModule(ModbusModule mm)
		{
			var tmpBuf = mm.ReadDevice(24u, 1);
			if (tmpBuf != null)
			{
				if (Data.DefaultOutputsState == FieldStatus.Unblocked)
					Data.DefaultOutputs = tmpBuf[0];
			}
			tmpBuf = mm.ReadDevice(34u, 2);
			if (tmpBuf != null)
			{
				if (Data.InputsFilterState == FieldStatus.Unblocked)
					Data.InputsFilter = BitConverter.ToUInt16(tmpBuf, 0);
			}


			// The 4-byte block holds Inputs in byte 0 and Outputs in byte 2; write8DI8ROModule
			// writes Outputs back at 102.
			tmpBuf = mm.ReadDevice(100u, 4);
			if (tmpBuf != null)
			{
				if (Data.InputsState == FieldStatus.Unblocked)
					Data.Inputs = tmpBuf[0];
				if (Data.OutputsState == FieldStatus.Unblocked)
					Data.Outputs = tmpBuf[2];
			}


			// Eight 32-bit counters, 4 bytes each, decoded with BitConverter in the machine's byte
			// order. Counter 3 comes from bytes 12-15.
			tmpBuf = mm.ReadDevice(104u, 32);
			if (tmpBuf != null)
			{
				for (int i = 0; i < 8; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Unblocked)
						Data.Counter[i] = BitConverter.ToUInt32(tmpBuf, i * 4);
				}
			}


			tmpBuf = mm.ReadDevice(168u, 32);
			if (tmpBuf != null)
			{
				for (int i = 0; i < 8; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Unblocked)
						Data.CCounter[i] = BitConverter.ToUInt32(tmpBuf, i * 4);
				}
			}



			// Eight 16-bit counter configurations, 2 bytes each; counter 5 comes from bytes 10-11.
			tmpBuf = mm.ReadDevice(232u, 16);
			if (tmpBuf != null)
			{
				for (int i = 0; i < 8; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Unblocked)
						Data.CounterCfg[i] = BitConverter.ToUInt16(tmpBuf, i * 2);
				}
			}


			// Capture is in byte 0 and Status in byte 2, matching the separate writes to 264 and
			// 266.
			tmpBuf = mm.ReadDevice(264u, 4);
			if (tmpBuf != null)
			{
				if (Data.CaptureState == FieldStatus.Unblocked)
					Data.Capture = tmpBuf[0];
				if (Data.StatusState == FieldStatus.Unblocked)
					Data.Status = tmpBuf[2];
			}


			// The watchdog value in milliseconds, per the "[ms]" label, shares address 16 with its
			// write.
			tmpBuf = mm.ReadDevice(16u, 2);
			if (tmpBuf != null)
			{
				if (Data.WatchdogState == FieldStatus.Unblocked)
					Data.Watchdog = BitConverter.ToUInt16(tmpBuf, 0);
			}
		}

		/// <summary>
		/// Sends every field marked Changed, each to the same address its read uses, then loops.
		/// The loop ends only when no listed field is Changed any more, which covers fields marked
		/// again while a pass was running.
		/// </summary>
		public static void write8DI8ROModule(ModbusModule mm)
		{
			do
			{
				byte[] data = new byte[2];
				if (Data.InputsFilterState == FieldStatus.Changed)
				{
					// Because the state is reset before the write, a handler that marks the field
					// Changed after this point makes the loop condition true, and the field is
					// sent on the next pass.
					Data.InputsFilterState = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.InputsFilter).CopyTo(data, 0);

					mm.WriteDevice(34u, data);
				}

				data = new byte[1];
				if (Data.DefaultOutputsState == FieldStatus.Changed)
				{
					Data.DefaultOutputsState = FieldStatus.Unblocked;
					data[0] = Data.DefaultOutputs;
					mm.WriteDevice(24u, data);
				}
				if (Data.OutputsState == (FieldStatus.Changed))
				{
					data[0] = Data.Outputs;
					mm.WriteDevice(102u, data);
					Data.OutputsState = FieldStatus.Unblocked;
				}

				data = new byte[4];
				// Counter i is written at 104 + 4 * i, so counter 3 goes to 116. The 4-byte buffer
				// is reused because CopyTo overwrites all four bytes each time.
				for (uint i = 0; i < 8; i++)
				{
					if (Data.CounterState[i] == FieldStatus.Changed)
					{
						Data.CounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.Counter[i]).CopyTo(data, 0);
						mm.WriteDevice(104u + i * 4, data);
					}
				}
				for (uint i = 0; i < 8; i++)
				{
					if (Data.CCounterState[i] == FieldStatus.Changed)
					{
						Data.CCounterState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CCounter[i]).CopyTo(data, 0);
						mm.WriteDevice(168u + i * 4, data);
					}
				}

				data = new byte[2];
				// Configuration i is written at 232 + 2 * i, so counter 5 goes to 242.
				for (uint i = 0; i < 8; i++)
				{
					if (Data.CounterCfgState[i] == FieldStatus.Changed)
					{
						Data.CounterCfgState[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.CounterCfg[i]).CopyTo(data, 0);
						mm.WriteDevice(232u + i * 2, data);
					}
				}

				data = new byte[1];
				if (Data.CaptureState == FieldStatus.Changed)
				{
					Data.CaptureState = FieldStatus.Unblocked;
					data[0] = Data.Capture;
					mm.WriteDevice(264u, data);
				}
				if (Data.StatusState == FieldStatus.Changed)
				{
					Data.StatusState = FieldStatus.Unblocked;
					data[0] = Data.Status;
					mm.WriteDevice(266u, data);
				}

				data = new byte[2];
				if (Data.WatchdogState == FieldStatus.Changed)
				{
					Data.WatchdogState = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.Watchdog).CopyTo(data, 0);
					mm.WriteDevice(16u, data);
				}
			} while (Data.InputsFilterState == FieldStatus.Changed || Data.WatchdogState == FieldStatus.Changed ||
			    Data.StatusState == FieldStatus.Changed || Data.CaptureState == FieldStatus.Changed ||
			    Data.OutputsState == FieldStatus.Changed || Data.DefaultOutputsState == FieldStatus.Changed ||
			    Data.CounterState[0] == FieldStatus.Changed ||
			    Data.CounterState[1] == FieldStatus.Changed ||
			    Data.CounterState[2] == FieldStatus.Changed ||
			    Data.CounterState[3] == FieldStatus.Changed ||
			    Data.CounterState[4] == FieldStatus.Changed ||
			    Data.CounterState[5] == FieldStatus.Changed ||
			    Data.CounterState[6] == FieldStatus.Changed ||
			    Data.CounterState[7] == FieldStatus.Changed ||
			    Data.CCounterState[0] == FieldStatus.Changed ||
			    Data.CCounterState[1] == FieldStatus.Changed ||
			    Data.CCounterState[2] == FieldStatus.Changed ||
			    Data.CCounterState[3] == FieldStatus.Changed ||
			    Data.CCounterState[4] == FieldStatus.Changed ||
			    Data.CCounterState[5] == FieldStatus.Changed ||
			    Data.CCounterState[6] == FieldStatus.Changed ||
			    Data.CCounterState[7] == FieldStatus.Changed ||
			    Data.CounterCfgState[0] == FieldStatus.Changed ||
				 Data.CounterCfgState[1] == FieldStatus.Changed ||
				 Data.CounterCfgState[2] == FieldStatus.Changed ||
				 Data.CounterCfgState[3] == FieldStatus.Changed ||
				 Data.CounterCfgState[4] == FieldStatus.Changed ||
				 Data.CounterCfgState[5] == FieldStatus.Changed ||
				 Data.CounterCfgState[6] == FieldStatus.Changed ||
				 Data.CounterCfgState[7] == FieldStatus.Changed
			);

		}

		/// <summary>
		/// Saves the module's settings as child elements of a MOD8DI8RO element, in the fixed order
		/// that readConfiguration expects. The values come from the controls, except counter
		/// configurations, which come from tempCounterCfg or Data. Captured values, capture and
		/// status are not saved.
		/// </summary>
		public static void writeConfiguration(XmlWriter writer)
		{
			writer.WriteStartElement("MOD8DI8RO");
			ushort input = 0;
			for (int i = 0; i < 8; i++)
			{
				// Each channel adds a distinct bit, so the sum equals a bitwise OR: filters on
				// channels 0 and 2 give 1 + 4 = 5.
				if ((inputControlPlace.Controls.Find($"MOD8DI8ROif{i:X}", true)[0] as CheckBox).Checked)
					input += Convert.ToUInt16(1 << i);
			}
			writer.WriteElementString($"InputFilter", input.ToString());

			for (int i = 0; i < 8; i++)
			{
				// The counter box text is stored as typed, without parsing; readConfiguration puts
				// it back unchanged.
				writer.WriteElementString($"CounterState{i}", (inputControlPlace.Controls.Find($"MOD8DI8ROcnt{i:X}", true)[0] as TextBox).Text);
			}		
			// While paused, the dialog's edits live in tempCounterCfg; otherwise Data.CounterCfg
			// holds the last value read or set.
			if (ModbusModule.Paused)
			{
				for (int i = 0; i < 8; i++)
				{
					writer.WriteElementString($"CounterConfiguration{i}", tempCounterCfg[i].ToString());
				}
			}
			else
			{
				for (int i = 0; i < 8; i++)
				{
					writer.WriteElementString($"CounterConfiguration{i}", Data.CounterCfg[i].ToString());
				}
			}
			byte output = 0,defaultOutput=0;
			for (int i = 0; i < 8; i++)
			{
				CheckBox cbOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDO{i:X}", true)[0] as CheckBox;
				CheckBox cbDefOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDOdef{i:X}", true)[0] as CheckBox;
				if (cbOutput.Checked)
					output += Convert.ToByte(1 << i);
				if (cbDefOutput.Checked)
					defaultOutput += Convert.ToByte(1 << i);
			}

			writer.WriteElementString($"Outputs", output.ToString());
			writer.WriteElementString($"DefaultOutputs", defaultOutput.ToString());
			writer.WriteElementString("Watchdog", outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text);

			writer.WriteEndElement();
		}
		/// <summary>
		/// Loads what writeConfiguration wrote. ReadToFollowing only moves forward, so the elements
		/// must appear in the same order. On any read or conversion error, "NOT FOUND" is logged
		/// and the exception rethrown. Counter boxes and tempCounterCfg already filled stay
		/// changed, while outputs, filters and watchdog are left untouched.
		/// </summary>
		public static void readConfiguration(XmlReader reader)
		{

			byte output=0, defaultOutput=0;
			ushort input=0;
			string watchdog;
			try
			{
				reader.ReadToFollowing("InputFilter");
				input = Convert.ToUInt16(reader.ReadElementContentAsInt());

				for (int i = 0; i < 8; i++)
				{
					reader.ReadToFollowing($"CounterState{i}");
					(inputControlPlace.Controls.Find($"MOD8DI8ROcnt{i:X}", true)[0] as TextBox).Text = reader.ReadElementContentAsString();
				}
				for (int i = 0; i < 8; i++)
				{
					reader.ReadToFollowing($"CounterConfiguration{i}");
					tempCounterCfg[i] = Convert.ToUInt16(reader.ReadElementContentAsInt());
				}
				reader.ReadToFollowing("Outputs");
				output = Convert.ToByte(reader.ReadElementContentAsInt());
				reader.ReadToFollowing("DefaultOutputs");
				defaultOutput = Convert.ToByte(reader.ReadElementContentAsInt());
				reader.ReadToFollowing("Watchdog");
				watchdog = reader.ReadElementContentAsString();

			}
			catch (Exception)
			{
				Console.Out.WriteLine("NOT FOUND");
				throw;
			}
		
			// Setting Checked raises cb_CheckedChanged. While paused that handler returns at once,
			// and otherwise it also updates Data and marks the field Changed.
			for (int i = 0; i < 8; i++)
			{
				CheckBox cbOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDO{i:X}", true)[0] as CheckBox;
				CheckBox cbDefOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDOdef{i:X}", true)[0] as CheckBox;
				CheckBox cbInput = inputControlPlace.Controls.Find($"MOD8DI8ROif{i:X}", true)[0] as CheckBox;
				cbOutput.Checked = ((output >> i) & 1) == 1 ? true : false;
				cbDefOutput.Checked = ((defaultOutput >> i) & 1) == 1 ? true : false;
				cbInput.Checked = ((input >> i) & 1) == 1 ? true : false;
			}
			outputControlPlace.Controls.Find("watchdogTxt", true)[0].Text = watchdog;
		}
		/// <summary>
		/// Copies every control value into Data and marks those fields Changed, so the next
		/// write8DI8ROModule sends the whole configuration. Counter configurations come from
		/// tempCounterCfg, not from the dialog or Data. Captured values, capture and status are not
		/// copied or marked.
		/// </summary>
		public static void writeModuleControls()
		{
			for (int i = 0; i < 8; i++)
			{
				if ((inputControlPlace.Controls.Find($"MOD8DI8ROif{i:X}", true)[0] as CheckBox).Checked)
				{
					Data.InputsFilter |= (ushort)(1 << i);
				}
				else
				{
					Data.InputsFilter &= (ushort)~(1 << i);
				}
				// A counter box that does not parse as uint, including an empty one, sets the
				// counter to 0.
				if (uint.TryParse((inputControlPlace.Controls.Find($"MOD8DI8ROcnt{i:X}", true)[0] as TextBox).Text, out uint tmp))
				{
					Data.Counter[i] = tmp;
				}
				else
					Data.Counter[i] = 0;

				Data.CounterCfg[i] = tempCounterCfg[i];
			}
			for (int i = 0; i < 8; i++)
			{
				CheckBox cbOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDO{i:X}", true)[0] as CheckBox;
				CheckBox cbDefOutput = outputControlPlace.Controls.Find($"MOD8DI8ROcbDOdef{i:X}", true)[0] as CheckBox;

				if (cbDefOutput.Checked)
				{
					Data.DefaultOutputs |= (byte)(1 << i);
				}
				else
				{
					Data.DefaultOutputs &= (byte)~(1 << i);
				}

				if (cbOutput.Checked)
				{
					Data.Outputs |= (byte)(1 << i);
				}
				else
				{
					Data.Outputs &= (byte)~(1 << i);
				}
			}
			// Watchdog text that is not a valid ushort becomes 0.
			if (ushort.TryParse(outputControlPlace.Controls.Find($"watchdogTxt", true)[0].Text, out ushort tmp2))
			{
				Data.Watchdog = tmp2;
			}
			else
				Data.Watchdog = 0;

			// States are set only after all values are in place, so a write pass started after
			// this sends the finished values.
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
	}
}
