/*
 * Shows values read from a Modbus module in the matching tab of a Windows Forms configurator
 * window. Each handler takes one data object for a module type and pushes its fields into controls
 * that it finds by composed names inside that tab's group box. Every control update goes through
 * Control.Invoke, so the change runs on the UI thread and the handler waits for it before moving
 * on. Most fields carry a FieldStatus, and a control is overwritten only while that status is
 * Unblocked. When the one-input analog handler rejects an input type it also writes into the
 * shared MOD1AI.Data.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Linq;
using System.Resources;

using EVMEMEX.ModulyModbus.Konfigurator.Modules;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {
        private LanguageType language;
        /// <summary>
        /// Static, so one ResourceManager is built when the class is first used and is shared by
        /// every window. It looks up the "konfigurator" resource set in the assembly that holds
        /// this code.
        /// </summary>
        private static ResourceManager rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Languages.konfigurator", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Each window creates its own ModbusModule when it is constructed. The field is public, so
        /// code outside the form can reach the same instance.
        /// </summary>
        public ModbusModule module = new ModbusModule();

        #region USB Status definition
        /// <summary>
        /// Starts as NotFound and keeps that value until other code changes it.
        /// </summary>
        private USBStatusType USBStatusValue = USBStatusType.NotFound;
        #endregion

        private string oldValue;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each module type has a TabPage and one or more GroupBoxes. The handlers below search
        /// these group boxes for named children, directly under a panel called "tlp" or
        /// "tlpOutputs", or recursively with Controls.Find.
        /// </summary>
        private TabControl tabControl1;
        private TabPage tabPageMOD16DI;
        private TabPage tabPageMOD6RO;
        private GroupBox groupBox16DI;
        private TabPage tabPageInfo;
        private Label USBStatus;
        private Label DeviceFirmware;
        private Label label16;
        private Label DeviceType;
        private Label label14;
        private Label label13;
        private Label label12;
        private TabPage tabPageTransmisja;
        private ComboBox modbusTypeCmb;
        private Label label10;
        private TextBox responseDelayTxt;
        private Label label6;
        private Label label5;
        private ComboBox stopBitsCmb;
        private ComboBox parityCmb;
        private Label label4;
        private ComboBox baudrateCmb;
        private Label label3;
        private TextBox modbusAddressTxt;
        private Label label2;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private TextBox transmittedFramesTxt;
        private Label label28;
        private TextBox receiverErrorFramesTxt;
        private Label label27;
        private TextBox receivedFramesTxt;
        private Label label26;
        private Label label25;
        private GroupBox groupBox5;
        private GroupBox groupBox4;
        private GroupBox groupBox6RO;
        private ComboBox dataBitsCmb;
        private Label label33;
        private Label softwareVersion;
        private Label label34;
        private TabPage tabPageMOD6TI;
        private GroupBox groupBox6TI;
        private TabPage tabPageMOD8AI2DO;
        private GroupBox groupBox8AI2DO;
        private TabPage tabPageMOD8AO;
        private GroupBox groupBox8AO;
        private TabPage tabPageMOD8TO;
        private GroupBox groupBox8TO;
        private Button button1;
        private Label label38;
        private ComboBox LangComboBox;
        private TableLayoutPanel statsTLP;
        private TableLayoutPanel transTLP;
        private TableLayoutPanel tableLayoutPanel2;
        private TabPage tabPageMOD4DI;
        private GroupBox groupBox4DI;
        private TabPage tabPageMOD4DO;
        private GroupBox groupBox4DO;
        private TabPage tabPageMOD1TI1DO;
        private GroupBox groupBox1TI1DO;
        private TabPage tabPageMOD1AI;
        private GroupBox groupBox1AI;
        private TabPage tabPageMOD16DO;
        private GroupBox groupBox16DO;
        private Button button2;
        private TabPage tabPageMOD2I2O;
        private GroupBox groupBox2;
        private GroupBox groupBox6;
        private TabPage tabPageMOD16RO;
        private GroupBox groupBox16RO;
        private TabPage tabPageMOD1AO;
        private GroupBox groupBox1AOut;
        private GroupBox groupBox1AOIn;
        private PictureBox pictureBox2;
        private Button openFileButton;
        private Button saveButton;
        private TableLayoutPanel tableLayoutPanel1;
        private Button sendToDevice;
        private Button connectButton;
        private ComboBox currentDeviceCombo;
        private Button connectionButton;
        private TableLayoutPanel currentModuleConfiguration;
        private Label currentModule;
        private LinkLabel linkLabel1;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel6;
        private TableLayoutPanel tableLayoutPanel5;
        private TabPage tabPageMOD8DI8DO;
        private GroupBox groupBox3;
        private GroupBox groupBox1;
        private TabPage tabPageMODETH;
        private GroupBox modEthOutputGroup;
        private GroupBox modEthInputGroup;
        private ProgressBar progressBar1;
        private Label label1;
        private TabPage tabPageMOD8DI8RO;
        private GroupBox groupBox8;
        private GroupBox groupBox7;
        private LinkLabel linkLabel2;

        /// <summary>
        /// Copies a read from a sixteen-relay module into groupBox16RO. Live output bits always
        /// overwrite the checkboxes, while the default-output bits and the watchdog are written
        /// only when their state is Unblocked. There is no try/catch here, so a control name that
        /// is not found throws out of this handler.
        /// </summary>
        void module_OnModbusModuleRead16RO(object sender, MOD16ROData args)
        {
            // Bit i of Outputs drives the checkbox whose name ends in i written in hex, so i = 10
            // finds "MOD16ROcbDOA". If Outputs is 0x0402, only the checkboxes for i = 1 and i = 10
            // end up checked.
            for (int i = 0; i < 16; i++)
            {
                // Invoke runs the lambda synchronously on the UI thread, so the captured loop
                // variable i still holds the current iteration's value when the lambda runs.
                groupBox16RO.Controls["tlpOutputs"].Controls[String.Format("MOD16ROcbDO{0:X}", i)].Invoke(new Action(() => (groupBox16RO.Controls["tlpOutputs"].Controls[String.Format("MOD16ROcbDO{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean((args.Outputs & (1 << i)))));
            }
            for (int i = 0; i < 16; i++)
            {
                // Default-output checkboxes are overwritten only while their state is Unblocked,
                // so an edit the technician has not yet sent survives a refresh from the device.
                groupBox16RO.Controls["tlpOutputs"].Controls[String.Format("MOD16ROcbDOdef{0:X}", i)].Invoke(new Action(() =>
                {
                    // The same DefaultOutputsState is tested for all sixteen bits, so the default
                    // group is refreshed as a whole or not at all.
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                        (groupBox16RO.Controls["tlpOutputs"].Controls[String.Format("MOD16ROcbDOdef{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean((args.DefaultOutputs & (1 << i)));
                }));
            }
            // The watchdog box follows the same rule: a pending edit (state not Unblocked) is left
            // as typed.
            groupBox16RO.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                    groupBox16RO.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
            }));
        }

        /// <summary>
        /// Same layout and rules as the sixteen-relay handler, applied to groupBox16DO. Control
        /// names use the MOD16DO prefix with hex suffixes, e.g. i = 15 gives "MOD16DOcbDOF".
        /// </summary>
        void Module_OnModbusModuleRead16DO(object sender, MOD16DOData args)
        {
            for (int i = 0; i < 16; i++)
            {
                // Convert.ToBoolean turns any nonzero masked value into true. For i = 3 with
                // Outputs = 0x000A, 0x000A & 0x0008 = 8, so the box is checked.
                groupBox16DO.Controls["tlpOutputs"].Controls[String.Format("MOD16DOcbDO{0:X}", i)].Invoke(new Action(() => (groupBox16DO.Controls["tlpOutputs"].Controls[String.Format("MOD16DOcbDO{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean((args.Outputs & (1 << i)))));
            }
            for (int i = 0; i < 16; i++)
            {
                // Default outputs are refreshed only when DefaultOutputsState is Unblocked, so
                // pending user edits are not replaced by device values.
                groupBox16DO.Controls["tlpOutputs"].Controls[String.Format("MOD16DOcbDOdef{0:X}", i)].Invoke(new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                        (groupBox16DO.Controls["tlpOutputs"].Controls[String.Format("MOD16DOcbDOdef{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean((args.DefaultOutputs & (1 << i)));
                }));
            }
            // Watchdog is written as a decimal string only when WatchdogState is Unblocked;
            // otherwise the text box keeps what was typed.
            groupBox16DO.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                    groupBox16DO.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();

            }));
        }

        /// <summary>
        /// Fills groupBox1AI from a read of the one-input analog module. It covers input bits, raw
        /// readings with unit labels, input-type combos, per-channel alarm limits and flags, alarm
        /// output bits, and the single output level, hysteresis and filter. The
        /// MOD1AIChannelNumber.Channel value, cast to byte, serves as the channel count for every
        /// loop.
        /// </summary>
        void Module_OnModbusModuleRead1AI(object sender, MOD1AIData args)
        {
            // A single Inputs_State guards all input checkboxes, while the readings further down
            // use a per-channel AIN_State array.
            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                // Controls.Find with true searches all nested children and returns an array.
                // Indexing [0] throws if no control has that name.
                groupBox1AI.Controls.Find("MOD1AIcbI" + i.ToString(), true)[0].Invoke(new Action(() =>
                {
                    if (args.Inputs_State == FieldStatus.Unblocked)
                        (groupBox1AI.Controls.Find("MOD1AIcbI" + i.ToString(), true)[0] as CheckBox).Checked = Convert.ToBoolean((args.Inputs & (1 << i)));
                }));
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                // The raw AIN value is shown as a plain integer here. The unit label beside it is
                // filled by the branches below, whatever AIN_State is.
                groupBox1AI.Controls.Find("MOD1AIN" + i.ToString(), true)[0].Invoke(new Action(() =>
                {
                    if (args.AIN_State[i] == FieldStatus.Unblocked)
                        groupBox1AI.Controls.Find("MOD1AIN" + i.ToString(), true)[0].Text = args.AIN[i].ToString();
                }));

                //jednostki pomiarowe w zaleznosci od konfiguracji
                if (i == (byte)MOD1AIChannelNumber.UI0)
                {
                    // The UI0 channel has its own unit table; every other channel uses the numeric
                    // cases in the else branch.
                    groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Invoke(new Action(() =>
                    {
                        // Only the low four bits of INPUT_CFG select the type, so 0x0012 & 0x000F
                        // = 2. The NAPIECIE types get "mV", the PRAD types get "μA", and Off or
                        // any unlisted value clears the label.
                        switch (args.INPUT_CFG[i] & 0x000f)
                        {
                            case (byte)MOD1AIInputType.Off:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = "";
                                break;
                            case (byte)MOD1AIInputType.NAPIECIE_0_10V:
                            case (byte)MOD1AIInputType.NAPIECIE_0_2_10V:
                            case (byte)MOD1AIInputType.NAPIECIE_0_32mV:
                            case (byte)MOD1AIInputType.NAPIECIE_0_64mV:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = String.Format("{0} mV", args.AIN[i]);
                                break;
                            case (byte)MOD1AIInputType.PRAD_0_20mA:
                            case (byte)MOD1AIInputType.PRAD_4_20mA:
                            case (byte)MOD1AIInputType.PRAD_0_20mA_ZAS0_5V:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = String.Format("{0} μA", args.AIN[i]);
                                break;
                            default:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = "";
                                break;
                        }
                    }));
                }
                else
                { 
                    // On channels other than UI0 the masked type values 1 and 3 show μA, 2 shows
                    // ‰, and Off or anything else leaves the label empty.
                    groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Invoke(new Action(() =>
                    {
                        switch (args.INPUT_CFG[i] & 0x000f)
                        {
                            case (byte)MOD1AIInputType.Off:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = "";
                                break;
                            case 1:
                            case 3:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = String.Format("{0} μA", args.AIN[i]);
                                break;
                            case 2:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = String.Format("{0} ‰", args.AIN[i]);
                                break;
                            default:
                                groupBox1AI.Controls.Find("MOD1AINValue" + i.ToString(), true)[0].Text = "";
                                break;
                        }
                    }));
                }
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                // Sets each channel's input-type combo from the low four bits of INPUT_CFG, but
                // only while INPUT_CFG_State for that channel is Unblocked.
                groupBox1AI.Controls["tlp"].Controls["MOD1AIcfg" + i.ToString()].Invoke(new Action(() =>
                {
                    if (args.INPUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        UInt16 inputType = (UInt16)(args.INPUT_CFG[i] & 0x000f);

                        if (i == (byte)MOD1AIChannelNumber.UI0)
                        {
                            // On UI0, masked values 0 to 4 are used directly as the combo's
                            // SelectedIndex, so the combo items must be in the same order as those
                            // values.
                            if (inputType <= 4)
                                (groupBox1AI.Controls["tlp"].Controls["MOD1AIcfg" + i.ToString()] as ComboBox).SelectedIndex = inputType;
                            else
                            {
                                (groupBox1AI.Controls["tlp"].Controls["MOD1AIcfg" + i.ToString()] as ComboBox).SelectedIndex = (int)MOD1AIInputType.Off;
                                // An out-of-range type is replaced by Off in the shared
                                // MOD1AI.Data as well as on screen, and is marked Changed. The
                                // stored configuration then no longer holds what the device
                                // reported.
                                MOD1AI.Data.INPUT_CFG[i] = (ushort)MOD1AIInputType.Off;
                                MOD1AI.Data.INPUT_CFG_State[i] = FieldStatus.Changed;
                            }
                        }
                        else
                        {
                            // Channels other than UI0 accept only masked values 0 to 3 as a combo
                            // index; 4 and above fall back to Off in the same way.
                            if (inputType <= 3)
                                (groupBox1AI.Controls["tlp"].Controls["MOD1AIcfg" + i.ToString()] as ComboBox).SelectedIndex = inputType;
                            else
                            {
                                (groupBox1AI.Controls["tlp"].Controls["MOD1AIcfg" + i.ToString()] as ComboBox).SelectedIndex = (int)MOD1AIInputType.Off;
                                MOD1AI.Data.INPUT_CFG[i] = (ushort)MOD1AIInputType.Off;
                                MOD1AI.Data.INPUT_CFG_State[i] = FieldStatus.Changed;
                            }
                        }
                    }
                }));
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_LEVEL_MAX" + i.ToString()].Invoke(new Action(() =>
                {
                    if (args.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                    {
                        // The 16-bit pattern is read as signed, so a register value of 65526 is
                        // shown as -10.
                        Int16 level = (Int16)args.ALARM_LEVEL_MAX[i];
                        groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_LEVEL_MAX" + i.ToString()].Text = level.ToString();
                    }
                }));
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_LEVEL_MIN" + i.ToString()].Invoke(new Action(() =>
                {
                    if (args.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                    {
                        Int16 level = (Int16)args.ALARM_LEVEL_MIN[i];
                        groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_LEVEL_MIN" + i.ToString()].Text = level.ToString();
                    }
                }));
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_CFG" + i.ToString()].Invoke(new Action(() =>
                {
                    if (args.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        // Only a value of exactly 1 checks the box; 0, 2 or any other value clears
                        // it.
                        if (args.ALARM_CFG[i] == 1)
                        {
                            (groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_CFG" + i.ToString()] as CheckBox).Checked = true;
                        }
                        else
                        {
                            (groupBox1AI.Controls["tlp"].Controls["MOD1AI_ALARM_CFG" + i.ToString()] as CheckBox).Checked = false;
                        }
                    }
                }));
            }

            for (int i = 0; i < (byte)MOD1AIChannelNumber.Channel; i++)
            {
                groupBox1AI.Controls["tlp"].Controls["MOD1AI_OUTPUT_ALARM" + i.ToString()].Invoke(new Action(() =>
                {
                    if (args.OutputAlarm_State == FieldStatus.Unblocked)
                    {
                        // For channel i, the box is checked when bit i of OutputAlarm is set. With
                        // OutputAlarm = 0x0005, channels 0 and 2 are checked and channel 1 is not.
                        if ((args.OutputAlarm & (1 << i)) == (1 << i))
                        {
                            (groupBox1AI.Controls["tlp"].Controls["MOD1AI_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = true;
                        }
                        else
                        {
                            (groupBox1AI.Controls["tlp"].Controls["MOD1AI_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = false;
                        }
                    }
                }));
            }

            // Bit 2 of OutputAlarm has its own control outside the channel loop, found by a
            // recursive search rather than under "tlp".
            groupBox1AI.Controls.Find("MOD1AI_OUTPUT_ALARM2", true)[0].Invoke(new Action(() =>
            {
                if (args.OutputAlarm_State == FieldStatus.Unblocked)
                {
                    if ((args.OutputAlarm & (1 << 2)) == (1 << 2))
                    {
                        (groupBox1AI.Controls.Find("MOD1AI_OUTPUT_ALARM2", true)[0] as CheckBox).Checked = true;
                    }
                    else
                    {
                        (groupBox1AI.Controls.Find("MOD1AI_OUTPUT_ALARM2", true)[0] as CheckBox).Checked = false;
                    }
                }
            }));

            groupBox1AI.Controls.Find("MOD1AI_ALARMOUT_LEVEL0", true)[0].Invoke(new Action(() =>
            {
                if (args.ALARMOUT_LEVEL_State == FieldStatus.Unblocked)
                {
                    // The single alarm output level is shown as signed 16-bit, like the
                    // per-channel limits.
                    Int16 level = (Int16)args.ALARMOUT_LEVEL;
                    groupBox1AI.Controls.Find("MOD1AI_ALARMOUT_LEVEL0", true)[0].Text = level.ToString();
                }
            }));

            groupBox1AI.Controls.Find("MOD1AI_ALARMOUT_HYSTERESIS0", true)[0].Invoke(new Action(() =>
            {
                if (args.ALARMOUT_HYSTERESIS_State == FieldStatus.Unblocked)
                {
                    // Hysteresis is shown as unsigned 16-bit, so a register value of 65535 stays
                    // 65535.
                    UInt16 hysteresis = (UInt16)args.ALARMOUT_HYSTERESIS;
                    groupBox1AI.Controls.Find("MOD1AI_ALARMOUT_HYSTERESIS0", true)[0].Text = hysteresis.ToString();
                }
            }));

            groupBox1AI.Controls.Find("MOD1AI_FILTER", true)[0].Invoke(new Action(() =>
            {
                if (args.FILTER_State == FieldStatus.Unblocked)
                {
                    // FILTER is shown as an unsigned 16-bit number when its state is Unblocked.
                    UInt16 hysteresis = (UInt16)args.FILTER;
                    groupBox1AI.Controls.Find("MOD1AI_FILTER", true)[0].Text = hysteresis.ToString();
                }
            }));
        }

        /// <summary>
        /// Fills groupBox1TI1DO from a read of the one-temperature-input module. It shows inputs,
        /// alarm settings, readings with scaled unit labels, the CJC and current fields, and the
        /// output alarm level and hysteresis per channel.
        /// </summary>
        void Module_OnModbusModuleRead1TI1DO(object sender, MOD1TI1DOData args)
        {
            // Any exception from a lookup or cast inside the block is caught and ignored. The
            // refresh then stops at that point, and controls later in the sequence keep their old
            // values.
            try
            {
                // Input checkboxes are all guarded by the single Inputs_State, and bit i of Inputs
                // drives channel i.
                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOcbI" + i.ToString()].Invoke(new Action(() =>
                        {
                            if (args.Inputs_State == FieldStatus.Unblocked)
                                (groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOcbI" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean((args.Inputs & (1 << i)));
                        }));
                }

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    // Same rule as the analog module: ALARM_CFG equal to 1 checks the box, and any
                    // other value clears it.
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_CFG" + i.ToString()].Invoke(new Action(() =>
                    {
                        if (args.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                        {
                            if (args.ALARM_CFG[i] == 1)
                            {
                                (groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_CFG" + i.ToString()] as CheckBox).Checked = true;
                            }
                            else
                            {
                                (groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_CFG" + i.ToString()] as CheckBox).Checked = false;
                            }
                        }
                    }));
                }

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    // Bit i of OutputAlarm drives MOD1TI1DO_OUTPUT_ALARM followed by i, for each
                    // channel under "tlp".
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_OUTPUT_ALARM" + i.ToString()].Invoke(new Action(() =>
                    {
                        if (args.OutputAlarm_State == FieldStatus.Unblocked)
                        {
                            (groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean((args.OutputAlarm & (1 << i)));
                        }
                    }));
                }

                // Runs once, with i = 1, and reads bit 1 of OutputAlarm into a control found by
                // recursive search instead of under "tlp".
                for (int i = 1; i < 2; i++)
                {
                    groupBox1TI1DO.Controls.Find("MOD1TI1DO_OUTPUT_ALARM" + i.ToString(), true)[0].Invoke(new Action(() =>
                    {
                        if (args.OutputAlarm_State == FieldStatus.Unblocked)
                        {
                            (groupBox1TI1DO.Controls.Find("MOD1TI1DO_OUTPUT_ALARM" + i.ToString(), true)[0] as CheckBox).Checked = Convert.ToBoolean((args.OutputAlarm & (1 << i)));
                        }
                    }));
                }


                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    // The raw Temp_AIN value is written only when its per-channel state is
                    // Unblocked. The unit label that follows is always rewritten.
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAIN" + i.ToString()].Invoke(new Action(() =>
                    {
                        if (args.Temp_AIN_State[i] == FieldStatus.Unblocked)
                            groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAIN" + i.ToString()].Text = args.Temp_AIN[i].ToString();
                    }));

                    //jednostki pomiarowe w zaleznosci od konfiguracji
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Invoke(new Action(() =>
                    {
                        // Five low bits select the input type, so 0x0025 & 0x001F = 5.
                        switch (args.INPUT_CFG[i] & 0x001f)
                        {
                            case (byte)MOD1TI1DOInputType.Off:
                                groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Text = "";
                                break;

                            // TC_J readings are scaled by ten, so a raw 123 shows as "12.3 mV".
                            case (byte)MOD1TI1DOInputType.TC_J:
                                groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Text = String.Format("{0} mV", args.Temp_AIN[i] / 10.0);
                                break;

                            // TC_K readings are scaled by a hundred, so a raw 1234 shows as "12.34
                            // mV".
                            case (byte)MOD1TI1DOInputType.TC_K:
                                groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Text = String.Format("{0} mV", args.Temp_AIN[i] / 100.0);
                                break;

                            // TERM_OHM shows the raw number unscaled, followed by Ω.
                            case (byte)MOD1TI1DOInputType.TERM_OHM:
                                groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Text = String.Format("{0} Ω", args.Temp_AIN[i]);
                                break;

                            // Every type not listed above, including unknown codes, is shown as
                            // tenths of a degree, so a raw 215 shows as "21.5 °C".
                            default:
                                groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DOAINValue" + i.ToString()].Text = String.Format("{0} °C", args.Temp_AIN[i] / 10.0);
                                break;
                        }

                    }));
                }

                // The raw CJC_TEMP is gated by its state; the °C label after it is not gated.
                groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_TEMP", true)[0].Invoke(new Action(() =>
                {
                    if (args.CJC_TEMP_State == FieldStatus.Unblocked)
                        groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_TEMP", true)[0].Text = args.CJC_TEMP.ToString();
                }));

                // The label is rewritten on every read whatever CJC_TEMP_State is, using tenths of
                // a degree: 250 becomes "25 °C".
                groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_TEMPValue", true)[0].Invoke(new Action(() =>
                {
                    groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_TEMPValue", true)[0].Text = String.Format("{0} °C", args.CJC_TEMP / 10.0);
                }));

                // SOURCE_CURRENT text changes only while its state is Unblocked.
                groupBox1TI1DO.Controls.Find("MOD1TI1DOCURRENT", true)[0].Invoke(new Action(() =>
                {
                    if (args.SOURCE_CURRENT_State == FieldStatus.Unblocked)
                        groupBox1TI1DO.Controls.Find("MOD1TI1DOCURRENT", true)[0].Text = args.SOURCE_CURRENT.ToString();
                }));

                // The μA label shows SOURCE_CURRENT unscaled and is rewritten on every read,
                // whatever its state.
                groupBox1TI1DO.Controls.Find("MOD1TI1DOCURRENTValue", true)[0].Invoke(new Action(() =>
                {
                    groupBox1TI1DO.Controls.Find("MOD1TI1DOCURRENTValue", true)[0].Text = String.Format("{0} μA", args.SOURCE_CURRENT);
                }));

                // CJC_SET and CJC_OFFSET below are each shown as their raw value, only while their
                // own state is Unblocked.
                groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_SET", true)[0].Invoke(new Action(() =>
                {
                    if (args.CJC_SET_State == FieldStatus.Unblocked)
                        groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_SET", true)[0].Text = args.CJC_SET.ToString();
                }));

                groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_OFFSET", true)[0].Invoke(new Action(() =>
                {
                    if (args.CJC_OFFSET_State == FieldStatus.Unblocked)
                        groupBox1TI1DO.Controls.Find("MOD1TI1DOCJC_OFFSET", true)[0].Text = args.CJC_OFFSET.ToString();
                }));

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    // As in the analog module, alarm limits are read as signed 16-bit, so 65535
                    // shows as -1.
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_LEVEL_MAX" + i.ToString()].Invoke(new Action(() =>
                    {
                        if (args.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                        {
                            Int16 level = (Int16)args.ALARM_LEVEL_MAX[i];
                            groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_LEVEL_MAX" + i.ToString()].Text = level.ToString();
                        }
                    }));
                }

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_LEVEL_MIN" + i.ToString()].Invoke(new Action(() =>
                    {
                        if (args.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                        {
                            Int16 level = (Int16)args.ALARM_LEVEL_MIN[i];
                            groupBox1TI1DO.Controls["tlp"].Controls["MOD1TI1DO_ALARM_LEVEL_MIN" + i.ToString()].Text = level.ToString();
                        }
                    }));
                }

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    // Unlike the analog module, this module has an alarm output level and
                    // hysteresis per channel, each with its own state and found by recursive
                    // search.
                    groupBox1TI1DO.Controls.Find("MOD1TI1DO_ALARMOUT_LEVEL" + i.ToString(), true)[0].Invoke(new Action(() =>
                    {
                        if (args.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                        {
                            Int16 level = (Int16)args.ALARMOUT_LEVEL[i];
                            groupBox1TI1DO.Controls.Find("MOD1TI1DO_ALARMOUT_LEVEL" + i.ToString(), true)[0].Text = level.ToString();
                        }
                    }));
                }

                for (int i = 0; i < (byte)MOD1TI1DOChannelNumber.Channel; i++)
                {
                    groupBox1TI1DO.Controls.Find("MOD1TI1DO_ALARMOUT_HYSTERESIS" + i.ToString(), true)[0].Invoke(new Action(() =>
                    {
                        if (args.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                        {
                            // Hysteresis is shown as unsigned 16-bit, so large register values are
                            // never shown as negative.
                            UInt16 hysteresis = (UInt16)args.ALARMOUT_HYSTERESIS[i];
                            groupBox1TI1DO.Controls.Find("MOD1TI1DO_ALARMOUT_HYSTERESIS" + i.ToString(), true)[0].Text = hysteresis.ToString();
                        }
                    }));
                }

                // FILTER is shown as an unsigned 16-bit number when its state is Unblocked. It is
                // the last update inside the try block.
                groupBox1TI1DO.Controls.Find("MOD1TI1DO_FILTER", true)[0].Invoke(new Action(() =>
                {
                    if (args.FILTER_State == FieldStatus.Unblocked)
                    {
                        UInt16 hysteresis = (UInt16)args.FILTER;
                        groupBox1TI1DO.Controls.Find("MOD1TI1DO_FILTER", true)[0].Text = hysteresis.ToString();
                    }
                }));
            }
            catch
            { }
        }
    }
}
