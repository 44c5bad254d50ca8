/*
 * Five event handlers copy the fields of a received module data object into the form's controls,
 * finding each control by name through nested Controls collections such as a group box's "tlp"
 * panel. Every control write runs inside a delegate passed to Invoke, which runs it on the thread
 * that owns the control and waits until it finishes. Most fields are overwritten only while their
 * FieldStatus is Unblocked, so a value the user has changed is not replaced by the next read. A
 * few, such as the 16-channel LEDs, the relay output check boxes and the scaled value labels, are
 * written on every read. Two handlers wrap their work in a catch-all block; the other three let
 * exceptions reach whatever raised the event.
 */
using System;
using System.Windows.Forms;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {
        /// <summary>
        /// Six passes over channels 0 to 15 set the LED, filter, Counter, CCounter, Capture and
        /// Status controls, and a seventh copies CounterCfg into MOD16DI.Data instead of the UI.
        /// Control names end in the channel as one hex digit via {0:X}, so channel 10 is
        /// "MOD16DIcbDIA" and 15 is "MOD16DIcbDIF", unlike the decimal suffixes used by the other
        /// handlers.
        /// </summary>
        private void Module_OnModbusModuleRead16DI(object sender, MOD16DIData e)
        {
            // LEDs are written on every read with no FieldStatus check; bit i of Inputs drives
            // channel i, so Inputs 0x0005 lights channels 0 and 2 and turns the other fourteen
            // off.
            for (int i = 0; i < 16; i++)
            {
                // Invoke is synchronous, so the lambda reads the shared loop variable i before the
                // loop advances; an asynchronous call such as BeginInvoke would let queued lambdas
                // see the loop's final value 16. A name that is not found makes the string indexer
                // return null, and with no try block here the resulting exception leaves the
                // handler.
                groupBox16DI.Controls["tlpi"].Controls[String.Format("MOD16DIcbDI{0:X}", i)].Invoke(new System.Action(() =>
                {
                    (groupBox16DI.Controls["tlpi"].Controls[String.Format("MOD16DIcbDI{0:X}", i)] as LED.LED).Active = Convert.ToBoolean(e.Inputs & (1 << i));
                }));
            }
            for (int i = 0; i < 16; i++)
            {
                // A single InputsFilterState gates all 16 filter check boxes at once, while the
                // Counter and CCounter text boxes below each carry their own per-channel state.
                groupBox16DI.Controls["tlpi"].Controls[String.Format("MOD16DIif{0:X}", i)].Invoke(new System.Action(() =>
                {
                    // Any state other than Unblocked leaves the check box as the user last set it.
                    if (e.InputsFilterState == FieldStatus.Unblocked)
                    {
                        (groupBox16DI.Controls["tlpi"].Controls[String.Format("MOD16DIif{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean(e.InputsFilter & (1 << i));
                    }
                }));
            }
            // Because CounterState is per channel, editing one channel's counter holds only that
            // text box while the other fifteen keep refreshing.
            for (int i = 0; i < 16; i++)
            {
                groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcnt{0:X}", i)].Invoke(new System.Action(() =>
                {
                    if (e.CounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcnt{0:X}", i)].Text = e.Counter[i].ToString();
                    }
                }));
            }
            // CCounter follows the same per-channel rule as Counter, with its own state array, so
            // the two text boxes of a channel can be held independently.
            for (int i = 0; i < 16; i++)
            {
                groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIccnt{0:X}", i)].Invoke(new System.Action(() =>
                {
                    if (e.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIccnt{0:X}", i)].Text = e.CCounter[i].ToString();
                    }
                }));
            }
            // Capture is decoded like the filter mask, with one shared state and bit i driving
            // check box i; Capture 0x8001 checks channels 0 and F.
            for (int i = 0; i < 16; i++)
            {
                groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcc{0:X}", i)].Invoke(new System.Action(() =>
                {
                    if (e.CaptureState == FieldStatus.Unblocked)
                    {
                        (groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcc{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean(e.Capture & (1 << i));
                    }
                }));
            }
            // Status uses the same one-state, one-bit-per-channel decoding as Capture.
            for (int i = 0; i < 16; i++)
            {
                groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcs{0:X}", i)].Invoke(new System.Action(() =>
                {
                    if (e.StatusState == FieldStatus.Unblocked)
                    {
                        (groupBox16DI.Controls["tlp"].Controls[String.Format("MOD16DIcs{0:X}", i)] as CheckBox).Checked = Convert.ToBoolean(e.Status & (1 << i));
                    }
                }));
            }
            // No control is touched, so this write runs directly on the calling thread without
            // Invoke.
            for (int i = 0; i < 16; i++)
            {
                if (e.CounterCfgState[i] == FieldStatus.Unblocked) //Don't update if for selected client was already set new value, but still wasn't sent to device!
                    MOD16DI.Data.CounterCfg[i] = e.CounterCfg[i];
            }
        }
        /// <summary>
        /// Relay output check boxes follow the Outputs bitmask on every read. Default-output check
        /// boxes follow DefaultOutputs only while DefaultOutputsState is Unblocked, and the
        /// watchdog text box is refreshed last. Names use decimal suffixes 0 to 5.
        /// </summary>
        private void module_OnModbusModuleRead6RO(object sender, MOD6ROData e)
        {
            // Only bits 0 to 5 are read, so Outputs 0x21 checks outputs 0 and 5 and any higher
            // bits are ignored.
            for (int i = 0; i < 6; i++)
            {
                groupBox6RO.Controls["tlpOutputs"].Controls["MOD6ROcbDO" + i.ToString()].Invoke(new System.Action(() =>
                {
                    (groupBox6RO.Controls["tlpOutputs"].Controls["MOD6ROcbDO" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.Outputs & (1 << i));
                }));
            }
            // One DefaultOutputsState gates all six default check boxes together.
            for (int i = 0; i < 6; i++)
            {
                groupBox6RO.Controls["tlpOutputs"].Controls["MOD6ROcbDOdef" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (groupBox6RO.Controls["tlpOutputs"].Controls["MOD6ROcbDOdef" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.DefaultOutputs & (1 << i));
                    }
                }));
            }
            // Refreshed only while Unblocked, so a watchdog value typed but not yet sent stays
            // visible.
            groupBox6RO.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(new System.Action(() =>
            {
                if (e.WatchdogState == FieldStatus.Unblocked)
                {
                    groupBox6RO.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = e.Watchdog.ToString();
                }
            }));
        }
        /// <summary>
        /// Fills the six-channel temperature controls: input check boxes, alarm settings, raw AIN
        /// text boxes with their scaled labels, CJC and source-current values, the two-row alarm
        /// output table and the filter.
        /// </summary>
        private void module_OnModbusModuleRead6TI(object sender, MOD6TIData e)
        {
            // Everything runs in one try with an empty catch. A failure at any control, such as a
            // name not found or an "as CheckBox" cast that yields null, ends the update silently
            // at that point. The controls after it keep their old contents until a later read
            // succeeds.
            try
            {
                // Unlike the 16-channel LEDs, these input check boxes are gated by a single
                // Inputs_State.
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TIcbI" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.Inputs_State == FieldStatus.Unblocked)
                        {
                            (groupBox6TI.Controls["tlp"].Controls["MOD6TIcbI" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.Inputs & (1 << i));
                        }
                    }));
                }
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_CFG" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                        {
                            // ALARM_CFG is compared with exactly 1, so 0, 2 or any other value
                            // unchecks the box.
                            if (e.ALARM_CFG[i] == 1)
                            {
                                (groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_CFG" + i.ToString()] as CheckBox).Checked = true;
                            }
                            else
                            {
                                (groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_CFG" + i.ToString()] as CheckBox).Checked = false;
                            }
                        }
                    }));
                }
                // OutputAlarm is one bitmask split across two places: bits 0 to 5 drive check
                // boxes in the main panel, and bits 6 and 7 drive the two in the nested alarm
                // table. The name suffix is the bit number.
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TI_OUTPUT_ALARM" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.OutputAlarm_State == FieldStatus.Unblocked)
                        {
                            (groupBox6TI.Controls["tlp"].Controls["MOD6TI_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.OutputAlarm & (1 << i));
                        }
                    }));
                }
                // These two check boxes are three levels deep, under "tlp", then "gb", then
                // "MOD6TI_ALARM_TABLE", so moving them in the designer changes this lookup path.
                for (int i = 6; i < 8; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_OUTPUT_ALARM" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.OutputAlarm_State == FieldStatus.Unblocked)
                        {
                            (groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.OutputAlarm & (1 << i));
                        }
                    }));
                }
                // The raw Temp_AIN goes to the text box only while that channel is Unblocked, but
                // the scaled label beside it is rewritten on every read from the received value,
                // so it keeps showing the device reading even while the text box holds an unsent
                // edit.
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TIAIN" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.Temp_AIN_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["MOD6TIAIN" + i.ToString()].Text = e.Temp_AIN[i].ToString();
                        }
                    }));
                    groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        // Only the low five bits of INPUT_CFG pick the unit, so a code of 0x25 is
                        // treated as 5. Code 0 clears the label, 1 shows raw/10 mV, 2 shows
                        // raw/100 mV, 12 shows raw ohms, and every other code falls to tenths of a
                        // degree. Raw 253 with code 5 gives "25.3 °C", and raw 1234 with code 2
                        // gives "12.34 mV".
                        switch (e.INPUT_CFG[i] & 0x1F)
                        {
                            case 0:
                                groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Text = "";
                                break;
                            case 1:
                                // The 10d divisor forces floating-point division; with an integer
                                // divisor, 253 / 10 would give 25 and lose the tenth.
                                // String.Format uses the current culture, so the decimal separator
                                // can be a comma.
                                groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Text = String.Format("{0} mV", e.Temp_AIN[i] / 10d);
                                break;
                            case 2:
                                groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Text = String.Format("{0} mV", e.Temp_AIN[i] / 100d);
                                break;
                            case 12:
                                // Ohms are shown as the raw integer with no scaling.
                                groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Text = String.Format("{0} Ω", e.Temp_AIN[i]);
                                break;
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                            case 11:
                            default:
                                // Codes 3 to 11 and 13 to 31 all land here, each as raw/10
                                // degrees.
                                groupBox6TI.Controls["tlp"].Controls["MOD6TIAINValue" + i.ToString()].Text = String.Format("{0} °C", e.Temp_AIN[i] / 10d);
                                break;
                        }
                    }));
                }
                // The raw CJC_TEMP text box is gated by CJC_TEMP_State.
                groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_TEMP"].Invoke(new System.Action(() =>
                {
                    if (e.CJC_TEMP_State == FieldStatus.Unblocked)
                    {
                        groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_TEMP"].Text = e.CJC_TEMP.ToString();
                    }
                }));
                // The scaled CJC label is not gated; it is always rewritten as tenths of a degree,
                // so raw 235 shows "23.5 °C".
                groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_TEMPValue"].Invoke(new System.Action(() =>
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_TEMPValue"].Text = String.Format("{0} °C", e.CJC_TEMP / 10d);
                }));
                // The raw SOURCE_CURRENT text box is held while its state is not Unblocked.
                groupBox6TI.Controls["tlp"].Controls["MOD6TICURRENT"].Invoke(new System.Action(() =>
                {
                    if (e.SOURCE_CURRENT_State == FieldStatus.Unblocked)
                    {
                        groupBox6TI.Controls["tlp"].Controls["MOD6TICURRENT"].Text = e.SOURCE_CURRENT.ToString();
                    }
                }));
                groupBox6TI.Controls["tlp"].Controls["MOD6TICURRENTValue"].Invoke(new System.Action(() =>
                {
                    // The current label shows the raw value unscaled with a μA unit and is
                    // refreshed on every read.
                    groupBox6TI.Controls["tlp"].Controls["MOD6TICURRENTValue"].Text = String.Format("{0} μA", e.SOURCE_CURRENT);
                }));
                // CJC_SET and CJC_OFFSET are shown raw and have no scaled label.
                groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_SET"].Invoke(new System.Action(() =>
                {
                    if (e.CJC_SET_State == FieldStatus.Unblocked)
                    {
                        groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_SET"].Text = e.CJC_SET.ToString();
                    }
                }));
                groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_OFFSET"].Invoke(new System.Action(() =>
                {
                    if (e.CJC_OFFSET_State == FieldStatus.Unblocked)
                    {
                        groupBox6TI.Controls["tlp"].Controls["MOD6TICJC_OFFSET"].Text = e.CJC_OFFSET.ToString();
                    }
                }));
                // Alarm max and min levels are raw per-channel values, each gated by its own state
                // array.
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_LEVEL_MAX" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_LEVEL_MAX" + i.ToString()].Text = e.ALARM_LEVEL_MAX[i].ToString();
                        }
                    }));
                }
                for (int i = 0; i < 6; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_LEVEL_MIN" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["MOD6TI_ALARM_LEVEL_MIN" + i.ToString()].Text = e.ALARM_LEVEL_MIN[i].ToString();
                        }
                    }));
                }
                // For each of the two alarm table rows, AIN, LEVEL and HYSTERESIS have independent
                // states, so one cell can be held for an edit while the other two refresh.
                for (int i = 0; i < 2; i++)
                {
                    groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_AIN" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARMOUT_AIN_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_AIN" + i.ToString()].Text = e.ALARMOUT_AIN[i].ToString();
                        }
                    }));
                    groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_LEVEL" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_LEVEL" + i.ToString()].Text = e.ALARMOUT_LEVEL[i].ToString();
                        }
                    }));
                    groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_HYSTERESIS" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox6TI.Controls["tlp"].Controls["gb"].Controls["MOD6TI_ALARM_TABLE"].Controls["MOD6TI_ALARMOUT_HYSTERESIS" + i.ToString()].Text = e.ALARMOUT_HYSTERESIS[i].ToString();
                        }
                    }));
                }
                // FILTER is one value with one state and is the last field written, so any
                // exception earlier in the try block leaves it stale.
                groupBox6TI.Controls["tlp"].Controls["MOD6TI_FILTER"].Invoke(new System.Action(() =>
                {
                    if (e.FILTER_State == FieldStatus.Unblocked)
                    {
                        groupBox6TI.Controls["tlp"].Controls["MOD6TI_FILTER"].Text = e.FILTER.ToString();
                    }
                }));
            }
            catch { }
        }
        /// <summary>
        /// Channel controls sit under "tlp", while the alarm table and filter sit under "tlpm".
        /// Without a try block, a missing control or failed cast throws out of the handler to the
        /// event's raiser, and the fields after that point are not updated.
        /// </summary>
        private void Module_OnModbusModuleRead8AI2DO(object sender, MOD8AI2DOData e)
        {
            // Inputs bits 0 to 7 drive the eight check boxes under one shared Inputs_State.
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DOcbI" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.Inputs_State == FieldStatus.Unblocked)
                    {
                        (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DOcbI" + i.ToString()] as CheckBox).Checked = Convert.ToBoolean(e.Inputs & (1 << i));
                    }
                }));
            }
            for (int i = 0; i < 8; i++)
            {
                // Each raw AIN text box is gated by its own channel state.
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DON" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.AIN_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DON" + i.ToString()].Text = e.AIN[i].ToString();
                    }
                }));
                // As in the temperature handler, the unit label is rewritten on every read, but
                // here the value is shown unscaled and only the unit changes.
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DONValue" + i.ToString()].Invoke(new System.Action(() =>
                {
                    // Only the low four bits choose the unit. Code 0 and codes 8 to 15 leave the
                    // label empty, 1 to 4 show mV, and 5 to 7 show μA. INPUT_CFG 0x16 masks to 6,
                    // so raw 12000 shows "12000 μA".
                    switch (e.INPUT_CFG[i] & 0xF)
                    {
                        case 0:
                            groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DONValue" + i.ToString()].Text = "";
                            break;
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DONValue" + i.ToString()].Text = String.Format("{0} mV", e.AIN[i]);
                            break;
                        case 5:
                        case 6:
                        case 7:
                            groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DONValue" + i.ToString()].Text = String.Format("{0} μA", e.AIN[i]);
                            break;
                        default:
                            groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DONValue" + i.ToString()].Text = "";
                            break;
                    }
                }));
            }
            // The AIN cells of the two alarm table rows live under "tlpm", not "tlp" like the
            // channel controls.
            for (int i = 0; i < 2; i++)
            {
                groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_AIN" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARMOUT_AIN_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_AIN" + i.ToString()].Text = e.ALARMOUT_AIN[i].ToString();
                    }
                }));
            }
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DOcfg" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.INPUT_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        // The mask keeps codes 0 to 15. INPUT_CFG 0x13 becomes 3 and selects combo
                        // index 3.
                        ushort inputType = (ushort)(e.INPUT_CFG[i] & 0xF);
                        // Codes 0 to 7 are used directly as SelectedIndex, so the combo's items
                        // must be in code order with at least eight entries. Code 0xF matches
                        // neither branch, leaving both the combo and the model unchanged.
                        if (inputType <= 7)
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DOcfg" + i.ToString()] as ComboBox).SelectedIndex = inputType;
                        else if (inputType != 0xF)
                        {
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DOcfg" + i.ToString()] as ComboBox).SelectedIndex = 0;
                            // Any other code (8 to 14) shows index 0 and marks the field as
                            // Changed. Because every read updates only Unblocked fields, later
                            // reads stop touching this combo box until the state is reset
                            // elsewhere.
                            MOD8AI2DO.Data.INPUT_CFG[i] = 0;
                            MOD8AI2DO.Data.INPUT_CFG_State[i] = FieldStatus.Changed;
                        }
                    }
                }));
            }
            // Max and min alarm levels are raw per-channel values, each with its own state array.
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_LEVEL_MAX" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARM_LEVEL_MAX_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_LEVEL_MAX" + i.ToString()].Text = e.ALARM_LEVEL_MAX[i].ToString();
                    }
                }));
            }
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_LEVEL_MIN" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARM_LEVEL_MIN_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_LEVEL_MIN" + i.ToString()].Text = e.ALARM_LEVEL_MIN[i].ToString();
                    }
                }));
            }
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_CFG" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARM_CFG_State[i] == FieldStatus.Unblocked)
                    {
                        // Only the value 1 checks the box; every other ALARM_CFG value unchecks
                        // it.
                        if (e.ALARM_CFG[i] == 1)
                        {
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_CFG" + i.ToString()] as CheckBox).Checked = true;
                        }
                        else
                        {
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_ALARM_CFG" + i.ToString()] as CheckBox).Checked = false;
                        }
                    }
                }));
            }
            // Bits 0 to 7 of OutputAlarm drive check boxes in the main panel under one shared
            // OutputAlarm_State.
            for (int i = 0; i < 8; i++)
            {
                groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.OutputAlarm_State == FieldStatus.Unblocked)
                    {
                        // Comparing the masked value with the single bit gives the same result as
                        // testing it for nonzero.
                        if ((e.OutputAlarm & (1 << i)) == (1 << i))
                        {
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = true;
                        }
                        else
                        {
                            (groupBox8AI2DO.Controls["tlp"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = false;
                        }
                    }
                }));
            }
            // Bits 8 and 9 go to the alarm table under "tlpm", then "gb"; 1 << 9 is 0x200, so
            // OutputAlarm 0x201 checks output alarm 0 in the main panel and 9 in the table.
            for (int i = 8; i < 10; i++)
            {
                groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.OutputAlarm_State == FieldStatus.Unblocked)
                    {
                        if ((e.OutputAlarm & (1 << i)) == (1 << i))
                        {
                            (groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = true;
                        }
                        else
                        {
                            (groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_OUTPUT_ALARM" + i.ToString()] as CheckBox).Checked = false;
                        }
                    }
                }));
            }
            // LEVEL and HYSTERESIS of each table row are gated separately, so one can be held
            // while the other refreshes.
            for (int i = 0; i < 2; i++)
            {
                groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_LEVEL" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARMOUT_LEVEL_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_LEVEL" + i.ToString()].Text = e.ALARMOUT_LEVEL[i].ToString();
                    }
                }));
                groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_HYSTERESIS" + i.ToString()].Invoke(new System.Action(() =>
                {
                    if (e.ALARMOUT_HYSTERESIS_State[i] == FieldStatus.Unblocked)
                    {
                        groupBox8AI2DO.Controls["tlpm"].Controls["gb"].Controls["MOD8AI2DO_ALARM_TABLE"].Controls["MOD8AI2DO_ALARMOUT_HYSTERESIS" + i.ToString()].Text = e.ALARMOUT_HYSTERESIS[i].ToString();
                    }
                }));
            }
            // The filter text box is nested under "tlpm", then "tlp2", a path different from every
            // other control in this handler.
            groupBox8AI2DO.Controls["tlpm"].Controls["tlp2"].Controls["MOD8AI2DO_FILTER"].Invoke(new System.Action(() =>
            {
                if (e.FILTER_State == FieldStatus.Unblocked)
                {
                    groupBox8AI2DO.Controls["tlpm"].Controls["tlp2"].Controls["MOD8AI2DO_FILTER"].Text = e.FILTER.ToString();
                }
            }));
        }
        /// <summary>
        /// For each of eight channels, raw output and default values go to text boxes under their
        /// own per-channel states. The Value labels beside them are rewritten on every read, with
        /// the unit taken from the low two bits of AOUTCfg. The configuration combo boxes and the
        /// watchdog text box are set last.
        /// </summary>
        private void module_OnModbusModuleRead8AO(object sender, MOD8AOData e)
        {
            // As in the temperature handler, the empty catch makes any failure end the update
            // silently, and later controls keep their previous contents.
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    // The raw output text box is held while that channel's AOUT_State is not
                    // Unblocked.
                    groupBox8AO.Controls["tlp"].Controls["MOD8AO" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.AOUT_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox8AO.Controls["tlp"].Controls["MOD8AO" + i.ToString()].Text = e.AOUT[i].ToString();
                        }
                    }));
                    groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        // The two-bit mask gives 0 to 3: 0 blanks the label, 1 shows raw mV, 2
                        // shows raw μA, and 3 maps raw 0 to 4 mA and raw 1000 to 20 mA.
                        switch (e.AOUTCfg[i] & 3)
                        {
                            case 0:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Text = "";
                                break;
                            case 1:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Text = String.Format("{0} mV", e.AOUT[i]);
                                break;
                            case 2:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Text = String.Format("{0} μA", e.AOUT[i]);
                                break;
                            case 3:
                                // Raw 500 gives 4 + 16 * 500 / 1000 = 12.00 mA, and raw 250 gives
                                // 8.00 mA. The double literals keep the arithmetic floating-point,
                                // and "0.00" fixes two decimals.
                                double tempD = 4.0 + 16.0 * e.AOUT[i] / 1000.0;
                                groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Text = String.Format("{0:0.00} mA", tempD);
                                break;
                            default:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AOValue" + i.ToString()].Text = "";
                                break;
                        }
                    }));
                }
                // Default values are gated per channel by AOUTDef_State, independently of the live
                // output.
                for (int i = 0; i < 8; i++)
                {
                    groupBox8AO.Controls["tlp"].Controls["MOD8AODef" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.AOUTDef_State[i] == FieldStatus.Unblocked)
                        {
                            groupBox8AO.Controls["tlp"].Controls["MOD8AODef" + i.ToString()].Text = e.AOUTDef[i].ToString();
                        }
                    }));
                    // The default label is decoded from the same AOUTCfg as the live label, so a
                    // change of output type relabels both on the next read.
                    groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        switch (e.AOUTCfg[i] & 3)
                        {
                            case 0:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Text = "";
                                break;
                            case 1:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Text = String.Format("{0} mV", e.AOUTDef[i]);
                                break;
                            case 2:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Text = String.Format("{0} μA", e.AOUTDef[i]);
                                break;
                            case 3:
                                double tempD = 4.0 + 16.0 * e.AOUTDef[i] / 1000.0;
                                groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Text = String.Format("{0:0.00} mA", tempD);
                                break;
                            default:
                                groupBox8AO.Controls["tlp"].Controls["MOD8AODefValue" + i.ToString()].Text = "";
                                break;
                        }
                    }));
                }
                for (int i = 0; i < 8; i++)
                {
                    groupBox8AO.Controls["tlp"].Controls["MOD8AOcfg" + i.ToString()].Invoke(new System.Action(() =>
                    {
                        if (e.AOUTCfg_State[i] == FieldStatus.Unblocked)
                        {
                            // The mask limits outputType to 0 to 3, each used directly as the
                            // combo index, so the combo's items must be in code order with at
                            // least four entries.
                            ushort outputType = (ushort)(e.AOUTCfg[i] & 3);
                            if (outputType <= 3)
                                (groupBox8AO.Controls["tlp"].Controls["MOD8AOcfg" + i.ToString()] as ComboBox).SelectedIndex = outputType;
                            else
                            {
                                (groupBox8AO.Controls["tlp"].Controls["MOD8AOcfg" + i.ToString()] as ComboBox).SelectedIndex = 0;
                                MOD8AO.Data.AOUTCfg_State[i] = FieldStatus.Changed;
                            }
                        }
                    }));
                }
                // This watchdog text box sits directly under groupBox8AO, not inside its "tlp"
                // panel.
                groupBox8AO.Controls["watchdogTxt"].Invoke(new System.Action(() =>
                {
                    if (e.Watchdog_State == FieldStatus.Unblocked)
                    {
                        groupBox8AO.Controls["watchdogTxt"].Text = e.Watchdog.ToString();
                    }
                }));
            }
            catch { }
        }
    }
}
