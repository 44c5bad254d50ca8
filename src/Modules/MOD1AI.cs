/*
 * Builds the configuration panel for a two-channel analog-input Modbus module and keeps its values
 * in the shared Data object, which sits between the controls and the device. Edits follow a state
 * cycle: Enter marks a field Blocked so Read1AIModule won't overwrite it, Leave or a checkbox
 * change marks it Changed, and Write1AIModule sends each Changed field and returns it to
 * Unblocked. Read1AIModule refreshes only Unblocked fields from the device. WriteConfiguration and
 * ReadConfiguration save and restore the control contents as XML, and WriteModuleControls copies
 * the controls into Data and marks the configuration fields Changed for a full write. While
 * ModbusModule.Paused is set, the edit handlers leave Data untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules
{
	/// <summary>
	/// All members are static, so one panel of this kind exists per process; calling
	/// CreateComponents again repoints controlPlace at the new container.
	/// </summary>
	public class MOD1AI
	{
		/// <summary>
		/// Root under which controls are found by name with Controls.Find(..., true).
		/// CreateComponents sets it, and the XML methods and WriteModuleControls need it; they take
		/// element [0] of the result, which throws if no control of that name exists.
		/// </summary>
		private static Control controlPlace;
		/// <summary>
		/// Text or selected item a field held when it gained focus, compared on Leave to choose
		/// Changed or Unblocked. Null means an edit was still waiting to be sent, so any value on
		/// Leave counts as changed. One slot serves every field because only one control holds
		/// focus at a time.
		/// </summary>
		private static string oldValue;

		/// <summary>
		/// Shared by the UI handlers and the Read/Write module methods; each field's State value
		/// decides which side may overwrite that field.
		/// </summary>
		public static volatile MOD1AIData Data = new MOD1AIData();
		/// <summary>
		/// Alarm output configuration held while ModbusModule.Paused is set or after loading XML;
		/// WriteModuleControls copies it into Data.ALARMOUT_CFG.
		/// </summary>
		static ushort tempAlarmout = 0;

		/// <summary>
		/// Lays out three areas under place: an 8-column grid with two header rows and one row per
		/// channel, an alarm output group box, and a filter box beside it. Control names carry the
		/// channel digit or bit number at a fixed position, which the handlers parse back, so
		/// renaming a control breaks its handler and the XML methods.
		/// </summary>
		public static void CreateComponents(Control place)
		{
			// A click on the bare area calls Focus on the clicked control; if focus leaves an open
			// field, that field's Leave handler runs and commits the edit.
			place.Click += delegate (object sender, EventArgs args) { (sender as Control).Focus(); };

			controlPlace = place;
			TableLayoutPanel tlp = new TableLayoutPanel { Name = "tlp", AutoSize = true, ColumnCount = 8 };
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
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
			tlp.Click += delegate (object sender, EventArgs args) { (sender as Control).Focus(); };

			place.Controls.Add(tlp);

			// Builds one row per channel i, 0 and 1, placed at grid row i + 2 below the two header
			// rows.
			for (int i = 0; i < 2; ++i)
			{
				CheckBox cb = new CheckBox
				{
					Name = string.Format("MOD1AIcbI{0:X}", i),
					Anchor = AnchorStyles.Right,
					Text = string.Format("Kanał {0}", i + 1),
					AutoSize = true,
					CheckAlign = ContentAlignment.MiddleRight,
					FlatStyle = FlatStyle.Flat
				};
				tlp.Controls.Add(cb, 0, i + 2);
				ComboBox cbConfig;
				// Channel 0 lists eight modes and channel 1 only four. SelectedIndex goes into the
				// register as it is, so index 1 means the 0V to 10V input on channel 0 but the 4mA
				// to 20mA input on channel 1, and reordering the items changes what the device
				// receives.
				if (i == 0)
				{
					cbConfig = new ComboBox
					{
						Name = string.Format("MOD1AIcfg{0}", i),
						Anchor = AnchorStyles.None,
						FlatStyle = FlatStyle.Flat,
						DropDownStyle = ComboBoxStyle.DropDownList
					};
					cbConfig.Items.Add("Wyłączony");
					cbConfig.Items.Add("Wejście 0V do 10V");
					cbConfig.Items.Add("Wejście -10V do 10V");
					cbConfig.Items.Add("Wejście 0V do 1V");
					cbConfig.Items.Add("Wejście -1V do 1V");
					cbConfig.Items.Add("Wejście 4mA do 20mA");
					cbConfig.Items.Add("Wejście 0mA do 20mA");
					cbConfig.Items.Add("Wejście -20mA do 20mA");
				}
				else
				{
					cbConfig = new ComboBox
					{
						Name = string.Format("MOD1AIcfg{0}", i),
						Anchor = AnchorStyles.None,
						FlatStyle = FlatStyle.Flat,
						DropDownStyle = ComboBoxStyle.DropDownList
					};
					cbConfig.Items.Add("Wyłączony");
					cbConfig.Items.Add("Wejście 4mA do 20mA");
					cbConfig.Items.Add("Wejście 0mA do 20mA");
					cbConfig.Items.Add("Wejście -20mA do 20mA");
				}
				// The default index is set before Enter and Leave are attached, and no other event
				// is hooked, so this does not touch Data.
				cbConfig.SelectedIndex = 1;
				cbConfig.Enter += Type_Enter;
				cbConfig.Leave += Type_Leave;
				tlp.Controls.Add(cbConfig, 1, i + 2);
				TextBox tb = new TextBox
				{
					Size = new Size(50, 20),
					Name = string.Format("MOD1AIN{0:X}", i),
					Anchor = AnchorStyles.None,
					BorderStyle = BorderStyle.FixedSingle
				};
				tlp.Controls.Add(tb, 2, i + 2);
				Label lscaled = new Label
				{
					AutoSize = true,
					Name = string.Format("MOD1AINValue{0}", i),
					Text = "0",
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lscaled, 3, i + 2);

				// Alarm minimum and maximum boxes go through Tb_Enter and Tb_Leave, which read the
				// channel from the hex digit after the 22-character prefix; for example,
				// MOD1AI_ALARM_LEVEL_MAX1 yields 1.
				tb = new TextBox
				{
					Size = new Size(50, 30),
					Name = string.Format("MOD1AI_ALARM_LEVEL_MIN{0:X}", i),
					Anchor = AnchorStyles.None,
					BorderStyle = BorderStyle.FixedSingle,
					
				};
				tb.Enter += Tb_Enter;
				tb.Leave += Tb_Leave;
				tlp.Controls.Add(tb, 4, i + 2);

				tb = new TextBox
				{
					Size = new Size(50, 30),
					Name = string.Format("MOD1AI_ALARM_LEVEL_MAX{0:X}", i),
					Anchor = AnchorStyles.None,
					BorderStyle = BorderStyle.FixedSingle
				};
				tb.Enter += Tb_Enter;
				tb.Leave += Tb_Leave;
				tlp.Controls.Add(tb, 5, i + 2);

				// Per-channel remember-alarm box; its CheckedChanged writes 1 or 0 into ALARM_CFG
				// at once, with no Enter/Leave step.
				cb = new CheckBox
				{
					Name = string.Format("MOD1AI_ALARM_CFG{0:X}", i),
					Anchor = AnchorStyles.None,
					Text = string.Empty,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				tlp.Controls.Add(cb, 6, i + 2);

				// The trailing digit is a bit number in OutputAlarm, so the two channel boxes use
				// bits 0 and 1 and the alarm output box further down uses bit 2.
				cb = new CheckBox
				{
					Name = string.Format("MOD1AI_OUTPUT_ALARM{0:X}", i),
					Text = string.Empty,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				cb.CheckedChanged += Cb_CheckedChanged;
				cb.Anchor = AnchorStyles.None;
				tlp.Controls.Add(cb, 7, i + 2);
			};
			{
				// Header labels span both header rows, except the alarm level title, which spans
				// columns 4 and 5 above separate MIN and MAX labels in row 1.
				Label lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIInputStatusLabel",
					Text = "Stan\nwejścia",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 0, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIInputModeLabel",
					Text = "Tryb pracy wejścia",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 1, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIRegValueLabel",
					Text = "Wartość\nrejestru",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 2, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIValueLabel",
					Text = @"Wartość",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 3, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIAlarmLevelLabel",
					Text = "Poziom Alarmu",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetColumnSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 4, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIAlarmLevelMin",
					Text = "MIN",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lIAlabel, 4, 1);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIAlarmLevelMax",
					Text = @"MAX",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lIAlabel, 5, 1);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIRememberAlarmLabel",
					Text = "Pamiętaj\nalarm",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 6, 0);
				lIAlabel = new Label
				{
					AutoSize = true,
					Name = "1AIAlarmStatusLabel",
					Text = "Stan\nAlarmu",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.SetRowSpan(lIAlabel, 2);
				tlp.Controls.Add(lIAlabel, 7, 0);
			};

			// Second area, below the channel grid: column 0 holds the alarm output group box and
			// column 1 holds the filter panel.
			TableLayoutPanel tlpm = new TableLayoutPanel { Name = "tlpm", AutoSize = true, ColumnCount = 2 };
			tlpm.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpm.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlpm.Padding = new Padding(1);
			tlpm.Location = new Point(5, 150);
			tlpm.RowStyles.Add(new RowStyle());
			tlpm.Click += delegate (object sender, EventArgs args) { (sender as Control).Focus(); };

			place.Controls.Add(tlpm);
			GroupBox gb = new GroupBox { AutoSize = true, Text = "Konfiguracja wyjść alarmowych", Name = "MOD1AIAlarmgb" };
			gb.AutoSize = true;
			gb.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			tlpm.Controls.Add(gb, 0, 0);

			// Alarm output table: row 0 holds the headers and row 1 the controls. The configure
			// button is in column 0, column 1 stays empty, and level, hysteresis and status fill
			// columns 2 to 4.
			tlp = new TableLayoutPanel { Name = "MOD1AI_ALARM_TABLE", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 5 };
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.Padding = new Padding(1);
			tlp.Location = new Point(10, 15);
			tlp.RowStyles.Add(new RowStyle());
			tlp.RowStyles.Add(new RowStyle());
			tlp.Click += delegate (object sender, EventArgs args) { (sender as Control).Focus(); };

			gb.Controls.Add(tlp);

			{
				// The alarm output configuration has no value field of its own; it is changed only
				// through the dialog that Btn_Click opens.
				Button btnConfig = new Button
				{
					Text = "Konfiguruj",
					Name = string.Format("MOD1AI_ALARMOUT_CFG0"),
					FlatStyle = FlatStyle.Flat
				};
				btnConfig.Click += Btn_Click;
				btnConfig.Anchor = AnchorStyles.None;
				tlp.Controls.Add(btnConfig, 0, 1);
				TextBox tbAlarmoutLevel = new TextBox
				{
					Size = new Size(50, 20),
					Name = string.Format("MOD1AI_ALARMOUT_LEVEL0"),
					BorderStyle = BorderStyle.FixedSingle
				};
				tbAlarmoutLevel.Enter += Tb_Enter;
				tbAlarmoutLevel.Leave += Tb_Leave;
				tbAlarmoutLevel.Anchor = AnchorStyles.None;
	
				tlp.Controls.Add(tbAlarmoutLevel, 2, 1);
				TextBox tbAlarmoutHysteresis = new TextBox
				{
					Size = new Size(50, 20),
					Name = string.Format("MOD1AI_ALARMOUT_HYSTERESIS0"),
					BorderStyle = BorderStyle.FixedSingle
				};
				tbAlarmoutHysteresis.Enter += Tb_Enter;
				tbAlarmoutHysteresis.Leave += Tb_Leave;
				tbAlarmoutHysteresis.Anchor = AnchorStyles.None;
				tlp.Controls.Add(tbAlarmoutHysteresis, 3, 1);
				// The name ends in 2, so Cb_CheckedChanged sets or clears bit 2 of OutputAlarm.
				CheckBox cbAlarmout = new CheckBox
				{
					Name = string.Format("MOD1AI_OUTPUT_ALARM{0:X}", 2),
					Text = string.Empty,
					AutoSize = true,
					FlatStyle = FlatStyle.Flat
				};
				cbAlarmout.CheckedChanged += Cb_CheckedChanged;
				cbAlarmout.Anchor = AnchorStyles.None;
				tlp.Controls.Add(cbAlarmout, 4, 1);
				Label lLevelLbl = new Label
				{
					AutoSize = true,
					Name = "MOD1AIAlarmTempValueLbl",
					Text = "Poziom\nalarmu",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lLevelLbl, 2, 0);
				lLevelLbl = new Label
				{
					AutoSize = true,
					Name = "MOD1AIAlarmHistereza",
					Text = @"Histereza",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lLevelLbl, 3, 0);
				lLevelLbl = new Label
				{
					AutoSize = true,
					Name = "MOD1AIAlarmStatus",
					Text = "Stan\nAlarmu",
					TextAlign = ContentAlignment.MiddleCenter,
					Anchor = AnchorStyles.None
				};
				tlp.Controls.Add(lLevelLbl, 4, 0);

			}

			tlp = new TableLayoutPanel { Name = "tlp2", AutoSize = true, ColumnCount = 2 };
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			tlp.Padding = new Padding(1);
			tlp.RowStyles.Add(new RowStyle());
			tlp.Anchor = AnchorStyles.None;
			tlp.Click += delegate (object sender, EventArgs args) { (sender as Control).Focus(); };

			tlpm.Controls.Add(tlp, 1, 0);

			{
				// The label gives the range 1 to 10, with 1 meaning none. Tb_Leave doesn't enforce
				// this range; it only falls back to 1 when the text fails to parse.
				Label lFilter = new Label
				{
					Name = string.Format("MOD1AIFilteringLbl"),
					Text = string.Format("Filtrowanie\r\nod 1 do 10\r\n 1 - brak"),
					AutoSize = true,
					Anchor = AnchorStyles.None,
					TextAlign = ContentAlignment.MiddleRight
				};
				TextBox tbFilter = new TextBox
				{
					Size = new Size(50, 20),
					Name = string.Format("MOD1AI_FILTER"),
					BorderStyle = BorderStyle.FixedSingle
				};
				tbFilter.Enter += Tb_Enter;
				tbFilter.Leave += Tb_Leave;
				tbFilter.Anchor = AnchorStyles.None;
				tlp.Controls.Add(lFilter, 0, 0);
				tlp.Controls.Add(tbFilter, 1, 0);
			}
		}

		/// <summary>
		/// While paused, the dialog edits tempAlarmout only. Otherwise it starts from the device
		/// copy in Data, and the field stays Blocked while the modal dialog is open, so a poll
		/// can't replace the value being edited. OK marks the field Changed for the next write; any
		/// other result returns it to Unblocked.
		/// </summary>
		private static void Btn_Click(object sender, EventArgs e)
		{
			if (ModbusModule.Paused)
			{
				using AIAConfiguration alarmoutForm = new AIAConfiguration(tempAlarmout, ModbusModuleType.MMT_1AI);
				if (alarmoutForm.ShowDialog() == DialogResult.OK)
				{
					tempAlarmout = alarmoutForm.AlarmoutCfg;
				}
			}
			else
			{
				using AIAConfiguration alarmoutForm = new AIAConfiguration(Data.ALARMOUT_CFG, ModbusModuleType.MMT_1AI);
				Data.ALARMOUT_CFG_State = FieldStatus.Blocked;
				if (alarmoutForm.ShowDialog() == DialogResult.OK)
				{
					Data.ALARMOUT_CFG = alarmoutForm.AlarmoutCfg;
					Data.ALARMOUT_CFG_State = FieldStatus.Changed;
				}
				else
				{
					Data.ALARMOUT_CFG_State = FieldStatus.Unblocked;
				}
			}
		}
		/// <summary>
		/// Commits a combo box edit. The channel is the character at position 9, the digit after
		/// MOD1AIcfg. If the selected text differs from oldValue, SelectedIndex is stored in
		/// INPUT_CFG and the field is marked Changed; equal text releases the field as Unblocked.
		/// Type_Enter leaves oldValue null when an edit was pending, so that edit stays Changed
		/// even when the user picks nothing new.
		/// </summary>
		private static void Type_Leave(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;

			int index = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));
			if (oldValue != (sender as ComboBox).SelectedItem.ToString())
			{
				Data.INPUT_CFG[index] = (ushort)(sender as ComboBox).SelectedIndex;
				Data.INPUT_CFG_State[index] = FieldStatus.Changed;
			}
			else Data.INPUT_CFG_State[index] = FieldStatus.Unblocked;
		}

		/// <summary>
		/// Captures the old value (null while an edit waits to be sent), then blocks the field. The
		/// selection changes only on the window's thread, so no poll lands between the two steps.
		/// </summary>
		private static void Type_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;

			int index = Convert.ToInt16((sender as ComboBox).Name.Substring(9, 1));
			// If SelectedItem is null, ToString throws and the empty catch leaves oldValue holding
			// whatever the previous field set; the field is still Blocked on the next line.
			try { oldValue = Data.INPUT_CFG_State[index] == FieldStatus.Changed ? null : (sender as ComboBox).SelectedItem.ToString(); }
			catch { };
			Data.INPUT_CFG_State[index] = FieldStatus.Blocked;
		}

		/// <summary>
		/// Commits a text box edit, choosing the Data field by name prefix. Text that differs from
		/// oldValue is parsed, stored and marked Changed. A failed parse stores 0, or 1 for the
		/// filter, and is still sent: "abc", or "40000" (too large for short), in an alarm minimum
		/// box becomes 0. The text box is not rewritten to show the fallback. Equal text returns
		/// the field to Unblocked without storing anything.
		/// </summary>
		private static void Tb_Leave(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;

			if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARM_LEVEL_MIN"))
			{
				// The channel digit follows the 22-character prefix MOD1AI_ALARM_LEVEL_MIN and is
				// read as hex, matching the {0:X} used when naming the control.
				int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
				if ((sender as TextBox).Text != oldValue)
				{
					if (short.TryParse((sender as TextBox).Text, out short val)) Data.ALARM_LEVEL_MIN[index] = (val);
					else Data.ALARM_LEVEL_MIN[index] = (0);
					Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Changed;
				}
				else Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Unblocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARM_LEVEL_MAX"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
				if ((sender as TextBox).Text != oldValue)
				{
					if (short.TryParse((sender as TextBox).Text, out short val)) Data.ALARM_LEVEL_MAX[index] = (val);
					else Data.ALARM_LEVEL_MAX[index] = (0);
					Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Changed;
				}
				else Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Unblocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARMOUT_LEVEL"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(21, 1), 16);
				if (oldValue != (sender as TextBox).Text)
				{
					if (short.TryParse((sender as TextBox).Text, out short val)) Data.ALARMOUT_LEVEL = (val);
					else Data.ALARMOUT_LEVEL = (0);
					Data.ALARMOUT_LEVEL_State = FieldStatus.Changed;
				}
				else Data.ALARMOUT_LEVEL_State = FieldStatus.Unblocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARMOUT_HYSTERESIS"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(26, 1), 16);
				if (oldValue != (sender as TextBox).Text)
				{
					// Hysteresis is unsigned, so "-5" fails ushort.TryParse and 0 is stored.
					if (ushort.TryParse((sender as TextBox).Text, out ushort val)) Data.ALARMOUT_HYSTERESIS = (val);
					else Data.ALARMOUT_HYSTERESIS = (0);
					Data.ALARMOUT_HYSTERESIS_State = FieldStatus.Changed;
				}
				else Data.ALARMOUT_HYSTERESIS_State = FieldStatus.Unblocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_FILTER"))
			{
				if (oldValue != (sender as TextBox).Text)
				{
					// The filter falls back to 1, not 0. No range check is made, so a parsed 0 or
					// 50 is sent as typed.
					if (ushort.TryParse((sender as TextBox).Text, out ushort val)) Data.FILTER = (val);
					else Data.FILTER = (1);
					Data.FILTER_State = FieldStatus.Changed;
				}
				else Data.FILTER_State = FieldStatus.Unblocked;
			}
		}

		/// <summary>
		/// Works like Type_Enter for text boxes. It keeps the current text, or null when the field
		/// is already Changed so that Tb_Leave keeps it Changed. It then blocks the field, so
		/// Read1AIModule leaves it alone while the user types.
		/// </summary>
		private static void Tb_Enter(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;

			if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARM_LEVEL_MIN"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
				oldValue = Data.ALARM_LEVEL_MIN_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.ALARM_LEVEL_MIN_State[index] = FieldStatus.Blocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARM_LEVEL_MAX"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(22, 1), 16);
				oldValue = Data.ALARM_LEVEL_MAX_State[index] == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.ALARM_LEVEL_MAX_State[index] = FieldStatus.Blocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARMOUT_LEVEL"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(21, 1), 16);
				oldValue = Data.ALARMOUT_LEVEL_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.ALARMOUT_LEVEL_State = FieldStatus.Blocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_ALARMOUT_HYSTERESIS"))
			{
				int index = Convert.ToByte((sender as TextBox).Name.Substring(26, 1), 16);
				oldValue = Data.ALARMOUT_HYSTERESIS_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.ALARMOUT_HYSTERESIS_State = FieldStatus.Blocked;
			}
			else if ((sender as TextBox).Name.StartsWith("MOD1AI_FILTER"))
			{
				oldValue = Data.FILTER_State == FieldStatus.Changed ? null : (sender as TextBox).Text;
				Data.FILTER_State = FieldStatus.Blocked;
			}
		}

		/// <summary>
		/// Checkbox changes go straight to Changed. The field is Blocked while its bit or flag is
		/// updated, so Read1AIModule skips it during the update, and is then set to Changed so
		/// Write1AIModule sends it. CheckedChanged also fires when code sets Checked, as
		/// ReadConfiguration does, so loading a file while not paused queues ALARM_CFG writes.
		/// </summary>
		private static void Cb_CheckedChanged(object sender, EventArgs e)
		{
			if (ModbusModule.Paused) return;

			if ((sender as CheckBox).Name.StartsWith("MOD1AI_OUTPUT_ALARM"))
			{
				int number = Convert.ToInt32((sender as CheckBox).Name.Substring(19, 1));
				Data.OutputAlarm_State = FieldStatus.Blocked;
				if ((sender as CheckBox).Checked)
				{
					// For example, MOD1AI_OUTPUT_ALARM2 gives number 2, so checking it ORs in 1 <<
					// 2 = 4; if bit 0 is already set, OutputAlarm becomes 5.
					Data.OutputAlarm |= (ushort)(1 << number);
				}
				else
				{
					// ~(1 << 2) clears only bit 2 and leaves bits 0 and 1 as they were; the cast
					// keeps the low 16 bits of the negated int.
					Data.OutputAlarm &= (ushort)(~(1 << number));
				}
				Data.OutputAlarm_State = FieldStatus.Changed;
			}
			if ((sender as CheckBox).Name.StartsWith("MOD1AI_ALARM_CFG"))
			{
				// The digit after the 16-character prefix MOD1AI_ALARM_CFG, parsed as decimal.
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

		/// <summary>
		/// Marks every field marked Changed Unblocked, then sends it. Each register is written as
		/// two bytes in BitConverter order, little-endian on usual Windows hosts.
		/// </summary>
		public static void Write1AIModule(ModbusModule mm)
		{
			// Each state is reset before its send, so a UI edit that lands during the send marks
			// the field Changed again. The pass then repeats while any field is still Changed, so
			// such an edit goes out before the method returns. A field still Blocked at the end
			// waits for a later call.
			do
			{
				// One two-byte buffer is reused; every send overwrites both bytes with a 16-bit
				// value.
				byte[] data = new byte[2];
				if (Data.OutputAlarm_State == FieldStatus.Changed)
				{
					Data.OutputAlarm_State = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.OutputAlarm).CopyTo(data, 0);
					mm.WriteDevice(102, data);
				}
				for (uint i = 0; i < 2; ++i)
				{
					if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Changed)
					{
						Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.ALARM_LEVEL_MAX[i]).CopyTo(data, 0);
						// Maximum and minimum alternate per channel: channel 0 at 108 and 110,
						// channel 1 at 112 and 114. This matches the 8-byte block that
						// Read1AIModule takes from 108.
						mm.WriteDevice(108 + i * 4, data);
					}
					if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Changed)
					{
						Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.ALARM_LEVEL_MIN[i]).CopyTo(data, 0);
						mm.WriteDevice(110 + i * 4, data);
					}
				}
				for (uint i = 0; i < 2; ++i)
				{
					if (Data.ALARM_CFG_State[i] == FieldStatus.Changed)
					{
						Data.ALARM_CFG_State[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.ALARM_CFG[i]).CopyTo(data, 0);
						// Alarm flags go to 116 and 118, and input modes below go to 120 and 122;
						// addresses step by two for each 16-bit value.
						mm.WriteDevice(116 + i * 2, data);
					}
				}
				for (uint i = 0; i < 2; ++i)
				{
					if (Data.INPUT_CFG_State[i] == FieldStatus.Changed)
					{
						Data.INPUT_CFG_State[i] = FieldStatus.Unblocked;
						BitConverter.GetBytes(Data.INPUT_CFG[i]).CopyTo(data, 0);
						mm.WriteDevice(120 + i * 2, data);
					}
				}
				if (Data.ALARMOUT_CFG_State == FieldStatus.Changed)
				{
					Data.ALARMOUT_CFG_State = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.ALARMOUT_CFG).CopyTo(data, 0);
					mm.WriteDevice(124, data);
				}
				if (Data.ALARMOUT_LEVEL_State == FieldStatus.Changed)
				{
					Data.ALARMOUT_LEVEL_State = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.ALARMOUT_LEVEL).CopyTo(data, 0);
					mm.WriteDevice(126, data);
				}
				if (Data.ALARMOUT_HYSTERESIS_State == FieldStatus.Changed)
				{
					Data.ALARMOUT_HYSTERESIS_State = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.ALARMOUT_HYSTERESIS).CopyTo(data, 0);
					mm.WriteDevice(128, data);
				}
				if(Data.FILTER_State == FieldStatus.Changed)
				{
					Data.FILTER_State = FieldStatus.Unblocked;
					BitConverter.GetBytes(Data.FILTER).CopyTo(data, 0);
					// The filter register is at 18, outside the 100 to 128 block.
					mm.WriteDevice(18, data);
				}
			} while (Data.OutputAlarm_State == FieldStatus.Changed ||
					Data.ALARM_LEVEL_MAX_State[0] == FieldStatus.Changed ||
					Data.ALARM_LEVEL_MAX_State[1] == FieldStatus.Changed ||
					Data.ALARM_LEVEL_MIN_State[0] == FieldStatus.Changed ||
					Data.ALARM_LEVEL_MIN_State[1] == FieldStatus.Changed ||
					Data.ALARM_CFG_State[0] == FieldStatus.Changed ||
					Data.ALARM_CFG_State[1] == FieldStatus.Changed ||
					Data.INPUT_CFG_State[0] == FieldStatus.Changed ||
					Data.INPUT_CFG_State[1] == FieldStatus.Changed ||
					Data.ALARMOUT_CFG_State == FieldStatus.Changed ||
					Data.ALARMOUT_LEVEL_State == FieldStatus.Changed ||
					Data.ALARMOUT_HYSTERESIS_State == FieldStatus.Changed ||
					Data.FILTER_State == FieldStatus.Changed);
		}

		/// <summary>
		/// Polls the module in fixed blocks and copies a value into Data only when its field is
		/// Unblocked. A Blocked field being edited, or a Changed field waiting to be written, keeps
		/// its local value. A null result skips that block and leaves its fields as they were. Each
		/// requested length equals the bytes decoded from the result, for example 4 for two 16-bit
		/// values.
		/// </summary>
		public static void Read1AIModule(ModbusModule mm)
		{
			// Input status is a single byte at 100.
			byte[] result = mm.ReadDevice(100, 1);
			if (result != null && Data.Inputs_State == FieldStatus.Unblocked)
			{
				Data.Inputs = result[0];
			}

			result = mm.ReadDevice(102, 2);
			if (result != null && Data.OutputAlarm_State == FieldStatus.Unblocked)
			{
				Data.OutputAlarm = BitConverter.ToUInt16(result, 0);
			}

			result = mm.ReadDevice(104, 4);
			if (result != null)
			{
				for (int i = 0; i < 2; ++i)
				{
					if (Data.AIN_State[i] == FieldStatus.Unblocked)
					{
						Data.AIN[i] = BitConverter.ToInt16(result, i * 2);
					}
				}
			}

			// Bytes 0-1 and 4-5 hold the maximum levels, and bytes 2-3 and 6-7 hold the minimum
			// levels; for channel 1, the maximum is at offset 4 and the minimum at 6.
			result = mm.ReadDevice(108, 8);
			if (result != null)
			{
				for (int i = 0; i < 2; ++i)
				{
					if (Data.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
					{
						Data.ALARM_LEVEL_MAX[i] = BitConverter.ToInt16(result, i * 4 + 0);
					}
					if (Data.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
					{
						Data.ALARM_LEVEL_MIN[i] = BitConverter.ToInt16(result, i * 4 + 2);
					}
				}
			}

			result = mm.ReadDevice(116, 4);
			if (result != null)
			{
				for (int i = 0; i < 2; ++i)
				{
					if (Data.ALARM_CFG_State[i] == FieldStatus.Unblocked)
					{
						Data.ALARM_CFG[i] = BitConverter.ToUInt16(result, i * 2);
					}
				}
			}

			result = mm.ReadDevice(120, 4);
			if (result != null)
			{
				for (int i = 0; i < 2; ++i)
				{
					if (Data.INPUT_CFG_State[i] == FieldStatus.Unblocked)
					{
						Data.INPUT_CFG[i] = BitConverter.ToUInt16(result, i * 2);
					}
				}
			}

			result = mm.ReadDevice(124, 2);
			if (result != null && (Data.ALARMOUT_CFG_State == FieldStatus.Unblocked))
			{
				Data.ALARMOUT_CFG = BitConverter.ToUInt16(result, 0);
			}

			result = mm.ReadDevice(126, 2);
			if (result != null && Data.ALARMOUT_LEVEL_State == FieldStatus.Unblocked)
			{
				Data.ALARMOUT_LEVEL = BitConverter.ToInt16(result, 0);
			}

			result = mm.ReadDevice(128, 2);
			if (result != null && Data.ALARMOUT_HYSTERESIS_State == FieldStatus.Unblocked)
			{
				Data.ALARMOUT_HYSTERESIS = BitConverter.ToUInt16(result, 0);
			}

			result = mm.ReadDevice(18, 2);
			if (result != null && Data.FILTER_State == FieldStatus.Unblocked)
			{
				Data.FILTER = BitConverter.ToUInt16(result, 0);
			}
		}

		/// <summary>
		/// Saves the values shown in the controls, not those in Data. The output is a MOD1AI
		/// element with Config0 and Config1 children, followed by AlarmConfig, AlarmLevel,
		/// Hysteresis and Filter. ReadConfiguration reads these back in the same order. Text boxes
		/// are saved as raw text, so input that would not parse is stored exactly as typed.
		/// </summary>
		public static void WriteConfiguration(XmlWriter writer)
		{
			writer.WriteStartElement("MOD1AI");
			for (int i = 0; i < 2; ++i)
			{
				writer.WriteStartElement(string.Format("Config{0}", i));
				writer.WriteElementString(string.Format("InputType{0}", i), (controlPlace.Controls.Find(string.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).SelectedIndex.ToString());
				writer.WriteElementString(string.Format("AlarmMin{0}", i), (controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MIN{0:X}", i), true)[0] as TextBox).Text);
				writer.WriteElementString(string.Format("AlarmMax{0}", i), (controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MAX{0:X}", i), true)[0] as TextBox).Text);
				writer.WriteElementString(string.Format("AlarmActive{0}", i), (controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_CFG{0:X}", i), true)[0] as CheckBox).Checked? "1":"0");
				writer.WriteEndElement();
			}
			// No control holds the alarm output configuration, so it comes from tempAlarmout while
			// paused and from the device copy in Data otherwise.
			if (ModbusModule.Paused)
			{
				writer.WriteElementString(string.Format("AlarmConfig"), (tempAlarmout.ToString()));
			}
			else
			{
				writer.WriteElementString(string.Format("AlarmConfig"), (Data.ALARMOUT_CFG.ToString()));
			}
			writer.WriteElementString(string.Format("AlarmLevel"), (controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_LEVEL0"), true)[0] as TextBox).Text);
			writer.WriteElementString(string.Format("Hysteresis"), (controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_HYSTERESIS0"), true)[0] as TextBox).Text);
			writer.WriteElementString(string.Format("Filter"), (controlPlace.Controls.Find(string.Format("MOD1AI_FILTER"), true)[0] as TextBox).Text);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Restores the controls from XML written by WriteConfiguration. ReadToFollowing only moves
		/// forward, so elements must appear in the written order; if one is missing, the reader
		/// reaches the end and the next content read throws. Any exception prints a console line
		/// and is rethrown. Only the controls and tempAlarmout change here; WriteModuleControls
		/// moves them into Data, and the checkboxes also update Data through their CheckedChanged
		/// handler.
		/// </summary>
		public static void ReadConfiguration(XmlReader reader)
		{
			try
			{
				for (int i = 0; i < 2; ++i)
				{
					// Setting SelectedIndex outside the list throws, for example InputType1 of 5
					// against channel 1's four entries. Setting it does not raise Enter or Leave,
					// so Data stays as it was.
					reader.ReadToFollowing(string.Format("InputType{0}", i));
					(controlPlace.Controls.Find(string.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox).SelectedIndex = reader.ReadElementContentAsInt();

					// Looked up with {0} although the control was created with {0:X}; both give
					// the same name for channels 0 and 1.
					reader.ReadToFollowing(string.Format("AlarmMin{0}", i));
					(controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

					reader.ReadToFollowing(string.Format("AlarmMax{0}", i));
					(controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

					reader.ReadToFollowing(string.Format("AlarmActive{0}", i));
					(controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked = (reader.ReadElementContentAsInt()==1?true:false);
				}
				reader.ReadToFollowing(string.Format("AlarmConfig"));
				// Convert.ToUInt16 throws for values below 0 or above 65535, and the catch below
				// rethrows it.
				tempAlarmout = Convert.ToUInt16(reader.ReadElementContentAsInt());

				reader.ReadToFollowing(string.Format("AlarmLevel"));
				(controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_LEVEL0"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

				reader.ReadToFollowing(string.Format("Hysteresis"));
				(controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_HYSTERESIS0"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();

				reader.ReadToFollowing("Filter");
				(controlPlace.Controls.Find(string.Format("MOD1AI_FILTER"), true)[0] as TextBox).Text = reader.ReadElementContentAsString();
			}
			catch (Exception)
			{
				Console.WriteLine("NOT FOUND");
				throw;
			}
		}

		/// <summary>
		/// Copies every configuration control into Data with the same parse fallbacks as Tb_Leave
		/// (0, or 1 for the filter). It then marks each of these fields Changed, so the next
		/// Write1AIModule sends the whole set. OutputAlarm and the read-only input values are not
		/// included. States change only after all values are filled, and Write1AIModule sends only
		/// Changed fields.
		/// </summary>
		public static void WriteModuleControls()
		{
			for (int i = 0; i < 2; ++i)
			{
				ComboBox cb = (controlPlace.Controls.Find(string.Format("MOD1AIcfg{0}", i), true)[0] as ComboBox);
				// The list position goes into the register unchanged, as in Type_Leave.
				Data.INPUT_CFG[i] = (ushort)(cb).SelectedIndex;
				short num;
				if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MIN{0}", i), true)[0] as TextBox).Text, out num))
				{
					Data.ALARM_LEVEL_MIN[i] = num;
				}
				else Data.ALARM_LEVEL_MIN[i] = 0;

				if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_LEVEL_MAX{0}", i), true)[0] as TextBox).Text, out num))
				{
					Data.ALARM_LEVEL_MAX[i] = num;
				}
				else Data.ALARM_LEVEL_MAX[i] = 0;

				Data.ALARM_CFG[i] = (ushort)((controlPlace.Controls.Find(string.Format("MOD1AI_ALARM_CFG{0}", i), true)[0] as CheckBox).Checked? 1:0);
			}
			// Taken from tempAlarmout, which the dialog sets while paused and ReadConfiguration
			// sets on load, because no control holds this value.
			Data.ALARMOUT_CFG = tempAlarmout;

			if (short.TryParse((controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_LEVEL0"), true)[0] as TextBox).Text, out short val0))
			{
				Data.ALARMOUT_LEVEL = val0;
			}
			else Data.ALARMOUT_LEVEL = 0;

			if (ushort.TryParse((controlPlace.Controls.Find(string.Format("MOD1AI_ALARMOUT_HYSTERESIS0"), true)[0] as TextBox).Text, out ushort val1))
			{
				Data.ALARMOUT_HYSTERESIS = val1;
			}
			else Data.ALARMOUT_HYSTERESIS = 0;

			if (ushort.TryParse((controlPlace.Controls.Find(string.Format("MOD1AI_FILTER"), true)[0] as TextBox).Text, out ushort val)){
				Data.FILTER = val;
			}
			else Data.FILTER = 1;

			for (int i = 0; i < 2; ++i)
			{
				Data.INPUT_CFG_State[i] = FieldStatus.Changed;
				Data.ALARM_CFG_State[i] = FieldStatus.Changed;
				Data.ALARM_LEVEL_MIN_State[i] = FieldStatus.Changed;
				Data.ALARM_LEVEL_MAX_State[i] = FieldStatus.Changed;
			}
			Data.ALARMOUT_CFG_State = FieldStatus.Changed;
			Data.ALARMOUT_LEVEL_State = FieldStatus.Changed;
			Data.ALARMOUT_HYSTERESIS_State = FieldStatus.Changed;
			Data.FILTER_State = FieldStatus.Changed;
		}
	}
}
