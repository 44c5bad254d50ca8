/*
 * Copies the state read from five kinds of Modbus I/O module into the matching panels of the
 * configurator form, with one handler per module type, each taking a data object whose fields are
 * paired with FieldStatus flags. Each handler walks the channels by index, builds a control name
 * from a per-module prefix plus the index, and finds that control inside a group box's table
 * layout. It then sets the control's Checked, Active or Text through Control.Invoke, so the write
 * runs on the UI thread. Output-state bits are always shown; every other field is shown only when
 * its flag is FieldStatus.Unblocked, and otherwise the control keeps its previous value. In the
 * handlers that have counters, counter configuration is copied into the module's Data object
 * instead of being shown, and a static firmware dictionary is declared for the whole form class.
 */
using EVMEMEX.ModulyModbus.Konfigurator.Modules;
using EVMEMEX.ModulyModbus.Konfigurator.Properties;
using EVMEMEX.Proprietary.Taskbar;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {
        /// <summary>
        /// Refreshes the MOD2I2O controls from args over two channels per field: outputs and
        /// watchdog in groupBox2, inputs and counters in groupBox6. The sender is not used. Because
        /// every control write goes through Invoke, the handler can run on a non-UI thread, and
        /// Invoke blocks until the UI thread has run each delegate, so one call makes 17 such round
        /// trips in sequence.
        /// </summary>
        private void Module_OnModbusModuleRead2I2O(object sender, MOD2I2OData args)
        {
            #region echo states

            #region Outputs

            // Output bits are echoed without any FieldStatus check. Bit i of Outputs maps to
            // channel i: with Outputs = 2 (binary 10), channel 0 is cleared and channel 1 ticked,
            // and bits above bit 1 are ignored by this loop.
            for (int i = 0; i < 2; i++)
            {
                // Invoke is synchronous, so the lambda reads the shared loop variable i before the
                // loop advances it; an asynchronous BeginInvoke would let delegates see a later i.
                // Controls.Find with true also searches nested controls, and [0] throws
                // IndexOutOfRangeException when no control has that name.
                groupBox2.Controls["tlpOutputs"].Controls.Find($"MOD2I2OcbDO{i:X}", true)[0].Invoke(
                    new Action(() => (groupBox2.Controls["tlpOutputs"].Controls.Find($"MOD2I2OcbDO{i:X}", true)[0] as CheckBox).Checked = Convert.ToBoolean(args.Outputs & (1 << i))));
            }

            // One DefaultOutputsState flag covers both channels, so either both default checkboxes
            // update or neither does.
            for (int i = 0; i < 2; i++)
            {
                // The control is looked up twice: once to pick which control's Invoke to call, and
                // again inside the delegate. The Controls indexer returns null for an absent name,
                // so a missing control ends in a NullReferenceException here.
                groupBox2.Controls["tlpOutputs"].Controls[$"MOD2I2OcbDOdef{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (groupBox2.Controls["tlpOutputs"].Controls[$"MOD2I2OcbDOdef{i}"] as CheckBox).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i));
                    }
                }));
            }

            #endregion Outputs

            #region Inputs

            // Input states drive LED controls through their Active property rather than
            // checkboxes; the as cast gives null if the named control is of another type.
            for (int i = 0; i < 2; i++)
            {
                groupBox6.Controls["tlpi"].Controls[$"MOD2I2OcbDI{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsState == FieldStatus.Unblocked)
                    {
                        (groupBox6.Controls["tlpi"].Controls[$"MOD2I2OcbDI{i}"] as LED.LED).Active = Convert.ToBoolean(args.Inputs & (1 << i));
                    }
                }));
            }

            // Input filter bits follow the same bit-per-channel rule as the outputs, gated by the
            // single InputsFilterState flag.
            for (int i = 0; i < 2; i++)
            {
                groupBox6.Controls["tlpi"].Controls[$"MOD2I2Oif{i:X}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsFilterState == FieldStatus.Unblocked)
                    {
                        (groupBox6.Controls["tlpi"].Controls[$"MOD2I2Oif{i:X}"] as CheckBox).Checked = Convert.ToBoolean(args.InputsFilter & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 2; i++)
            {
                // Counters differ from the bit-mask fields: Counter and CounterState are indexed
                // per channel, so channel 0 can update while channel 1 stays blocked, and the
                // value is shown as text via ToString.
                groupBox6.Controls["tlp"].Controls[$"MOD2I2Ocnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox6.Controls["tlp"].Controls[$"MOD2I2Ocnt{i}"].Text = args.Counter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 2; i++)
            {
                // CCounter values use their own per-channel CCounterState flags, independent of
                // the Counter flags above.
                groupBox6.Controls["tlp"].Controls[$"MOD2I2Occnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox6.Controls["tlp"].Controls[$"MOD2I2Occnt{i}"].Text = args.CCounter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 2; i++)
            {
                // Capture is a bit mask again with one flag for all channels; for example, Capture
                // = 1 ticks channel 0's checkbox and clears channel 1's.
                groupBox6.Controls["tlp"].Controls[$"MOD2I2Occ{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CaptureState == FieldStatus.Unblocked)
                    {
                        (groupBox6.Controls["tlp"].Controls[$"MOD2I2Occ{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Capture & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 2; i++)
            {
                // Status follows the same single-flag bit-mask rule as Capture, on its own set of
                // checkboxes.
                groupBox6.Controls["tlp"].Controls[$"MOD2I2Ocs{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.StatusState == FieldStatus.Unblocked)
                    {
                        (groupBox6.Controls["tlp"].Controls[$"MOD2I2Ocs{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Status & (1 << i));
                    }
                }));
            }

            #endregion Inputs

            #endregion echo states

            // Counter configuration bypasses the UI. Each unblocked entry is stored straight into
            // MOD2I2O.Data.CounterCfg on the calling thread without Invoke, and a blocked entry
            // leaves the stored value unchanged.
            for (int i = 0; i < 2; i++)
            {
                if (args.CounterCfgState[i] == FieldStatus.Unblocked)
                {
                    MOD2I2O.Data.CounterCfg[i] = args.CounterCfg[i];
                }
            }

            #region Watchdog

            // The watchdog value is written as text into the outputs layout, and only when
            // WatchdogState is Unblocked.
            groupBox2.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(
                new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                {
                    groupBox2.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
                }
            }));

            #endregion Watchdog
        }

        /// <summary>
        /// Follows the same flow as the MOD2I2O handler, but over eight channels, with outputs and
        /// watchdog in groupBox8 and inputs and counters in groupBox7; that is 65 synchronous
        /// Invoke calls per read.
        /// </summary>
        private void module_OnModbusModuleRead8DI8RO(object sender, MOD8DI8ROData args)
        {
            #region echo states

            #region Outputs

            // Eight output bits are shown: Outputs = 0x81 ticks channels 0 and 7 and clears
            // channels 1 to 6.
            for (int i = 0; i < 8; i++)
            {
                // Unlike the MOD2I2O output loop, this one indexes the Controls collection by
                // name, so each checkbox must be a direct child of tlpOutputs rather than a nested
                // control.
                groupBox8.Controls["tlpOutputs"].Controls[$"MOD8DI8ROcbDO{i}"].Invoke(
                    new Action(() => (groupBox8.Controls["tlpOutputs"].Controls[$"MOD8DI8ROcbDO{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Outputs & (1 << i))));
            }

            // Default outputs change only as a whole block, under the single DefaultOutputsState
            // flag.
            for (int i = 0; i < 8; i++)
            {
                groupBox8.Controls["tlpOutputs"].Controls[$"MOD8DI8ROcbDOdef{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (groupBox8.Controls["tlpOutputs"].Controls[$"MOD8DI8ROcbDOdef{i}"] as CheckBox).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i));
                    }
                }));
            }

            #endregion Outputs

            #region Inputs

            // The eight input LEDs share the one InputsState flag, so a blocked state freezes all
            // of them at once.
            for (int i = 0; i < 8; i++)
            {
                groupBox7.Controls["tlpi"].Controls[$"MOD8DI8ROcbDI{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsState == FieldStatus.Unblocked)
                    {
                        (groupBox7.Controls["tlpi"].Controls[$"MOD8DI8ROcbDI{i}"] as LED.LED).Active = Convert.ToBoolean(args.Inputs & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                // The {i:X} and {i} formats produce identical text for indices 0 to 7, so the
                // hex-formatted names match the decimal style used by the other loops.
                groupBox7.Controls["tlpi"].Controls[$"MOD8DI8ROif{i:X}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsFilterState == FieldStatus.Unblocked)
                    {
                        (groupBox7.Controls["tlpi"].Controls[$"MOD8DI8ROif{i:X}"] as CheckBox).Checked = Convert.ToBoolean(args.InputsFilter & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcnt{i}"].Text = args.Counter[i].ToString();
                    }
                }));
            }

            // Each channel's CCounter text is gated by that channel's own CCounterState entry.
            for (int i = 0; i < 8; i++)
            {
                groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROccnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROccnt{i}"].Text = args.CCounter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcc{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CaptureState == FieldStatus.Unblocked)
                    {
                        (groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcc{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Capture & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcs{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.StatusState == FieldStatus.Unblocked)
                    {
                        (groupBox7.Controls["tlp"].Controls[$"MOD8DI8ROcs{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Status & (1 << i));
                    }
                }));
            }

            #endregion Inputs

            #endregion echo states

            // Copies each unblocked counter configuration into MOD8DI8RO.Data on the calling
            // thread; nothing here redraws a control.
            for (int i = 0; i < 8; i++)
            {
                if (args.CounterCfgState[i] == FieldStatus.Unblocked)
                {
                    MOD8DI8RO.Data.CounterCfg[i] = args.CounterCfg[i];
                }
            }

            #region Watchdog

            groupBox8.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(
                new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                {
                    groupBox8.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
                }
            }));

            #endregion Watchdog
        }

        /// <summary>
        /// Handles MODETH data, which has a different channel count on each side: three outputs in
        /// modEthOutputGroup, and four inputs with counters in modEthInputGroup, for 31 Invoke
        /// calls in all.
        /// </summary>
        private void Module_OnModbusModuleReadETH(object sender, MODETHData args)
        {
            #region echo states

            #region Outputs

            // Only bits 0 to 2 of Outputs are shown; for example, Outputs = 6 (binary 110) leaves
            // channel 0 clear and ticks channels 1 and 2.
            for (int i = 0; i < 3; i++)
            {
                modEthOutputGroup.Controls["tlpOutputs"].Controls[$"MODETHcbDOact{i}"].Invoke(
                    new Action(() =>
                (modEthOutputGroup.Controls["tlpOutputs"].Controls[$"MODETHcbDOact{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Outputs & (1 << i))));
            }

            for (int i = 0; i < 3; i++)
            {
                // The three default-output checkboxes update together, only when
                // DefaultOutputsState is Unblocked.
                modEthOutputGroup.Controls["tlpOutputs"].Controls[$"MODETHcbDOdef{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (modEthOutputGroup.Controls["tlpOutputs"].Controls[$"MODETHcbDOdef{i}"] as CheckBox).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i));
                    }
                }));
            }

            #endregion Outputs

            #region Inputs

            // Inputs, filters, counters, capture and status all run over four channels, so bit 3
            // of each mask and index 3 of each per-channel array are read here, while outputs stop
            // at index 2.
            for (int i = 0; i < 4; i++)
            {
                modEthInputGroup.Controls["tlpi"].Controls[$"MODETHcbDI{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsState == FieldStatus.Unblocked)
                    {
                        (modEthInputGroup.Controls["tlpi"].Controls[$"MODETHcbDI{i}"] as LED.LED).Active = Convert.ToBoolean(args.Inputs & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 4; i++)
            {
                modEthInputGroup.Controls["tlpi"].Controls[$"MODETHif{i:X}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsFilterState == FieldStatus.Unblocked)
                    {
                        (modEthInputGroup.Controls["tlpi"].Controls[$"MODETHif{i:X}"] as CheckBox).Checked = Convert.ToBoolean(args.InputsFilter & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 4; i++)
            {
                // Counter text for each of the four channels depends on that channel's own
                // CounterState entry.
                modEthInputGroup.Controls["tlp"].Controls[$"MODETHcnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CounterState[i] == FieldStatus.Unblocked)
                    {
                        modEthInputGroup.Controls["tlp"].Controls[$"MODETHcnt{i}"].Text = args.Counter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 4; i++)
            {
                modEthInputGroup.Controls["tlp"].Controls[$"MODETHccnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        modEthInputGroup.Controls["tlp"].Controls[$"MODETHccnt{i}"].Text = args.CCounter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 4; i++)
            {
                modEthInputGroup.Controls["tlp"].Controls[$"MODETHcc{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CaptureState == FieldStatus.Unblocked)
                    {
                        (modEthInputGroup.Controls["tlp"].Controls[$"MODETHcc{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Capture & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 4; i++)
            {
                modEthInputGroup.Controls["tlp"].Controls[$"MODETHcs{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.StatusState == FieldStatus.Unblocked)
                    {
                        (modEthInputGroup.Controls["tlp"].Controls[$"MODETHcs{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Status & (1 << i));
                    }
                }));
            }

            #endregion Inputs

            #endregion echo states

            // Four counter configuration entries are copied into MODETH.Data, each only when its
            // own flag is Unblocked.
            for (int i = 0; i < 4; i++)
            {
                if (args.CounterCfgState[i] == FieldStatus.Unblocked)
                {
                    MODETH.Data.CounterCfg[i] = args.CounterCfg[i];
                }
            }

            #region Watchdog

            modEthOutputGroup.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(
                new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                {
                    modEthOutputGroup.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
                }
            }));

            #endregion Watchdog
        }

        /// <summary>
        /// Same shape as the MOD8DI8RO handler, but with outputs and watchdog in groupBox3 and
        /// inputs and counters in groupBox1; 65 Invoke calls per read.
        /// </summary>
        private void Module_OnModbusModuleRead8DI8DO(object sender, MOD8DI8DOData args)
        {
            #region echo states

            #region Outputs

            // Output bits are echoed unconditionally into the act checkboxes, one bit per channel
            // from bit 0 to bit 7.
            for (int i = 0; i < 8; i++)
            {
                groupBox3.Controls["tlpOutputs"].Controls[$"MOD8DI8DOcbDOact{i}"].Invoke(
                    new Action(() => (groupBox3.Controls["tlpOutputs"].Controls[$"MOD8DI8DOcbDOact{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Outputs & (1 << i))));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox3.Controls["tlpOutputs"].Controls[$"MOD8DI8DOcbDOdef{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (groupBox3.Controls["tlpOutputs"].Controls[$"MOD8DI8DOcbDOdef{i}"] as CheckBox).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i));
                    }
                }));
            }

            #endregion Outputs

            #region Inputs

            // Input LEDs are refreshed only while InputsState is Unblocked; otherwise each keeps
            // its last Active value.
            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlpi"].Controls[$"MOD8DI8DOcbDI{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsState == FieldStatus.Unblocked)
                    {
                        (groupBox1.Controls["tlpi"].Controls[$"MOD8DI8DOcbDI{i}"] as LED.LED).Active = Convert.ToBoolean(args.Inputs & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlpi"].Controls[$"MOD8DI8DOif{i:X}"].Invoke(
                    new Action(() =>
                {
                    if (args.InputsFilterState == FieldStatus.Unblocked)
                    {
                        (groupBox1.Controls["tlpi"].Controls[$"MOD8DI8DOif{i:X}"] as CheckBox).Checked = Convert.ToBoolean(args.InputsFilter & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcnt{i}"].Text = args.Counter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOccnt{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CCounterState[i] == FieldStatus.Unblocked)
                    {
                        groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOccnt{i}"].Text = args.CCounter[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcc{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.CaptureState == FieldStatus.Unblocked)
                    {
                        (groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcc{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Capture & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcs{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.StatusState == FieldStatus.Unblocked)
                    {
                        (groupBox1.Controls["tlp"].Controls[$"MOD8DI8DOcs{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Status & (1 << i));
                    }
                }));
            }

            #endregion Inputs

            #endregion echo states

            // Unblocked counter configuration entries go into MOD8DI8DO.Data on the calling
            // thread, without touching the UI.
            for (int i = 0; i < 8; i++)
            {
                if (args.CounterCfgState[i] == FieldStatus.Unblocked)
                {
                    MOD8DI8DO.Data.CounterCfg[i] = args.CounterCfg[i];
                }
            }

            #region Watchdog

            groupBox3.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(
                new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                {
                    groupBox3.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
                }
            }));

            #endregion Watchdog
        }

        /// <summary>
        /// Handles MOD8TO data, which has outputs, watchdog and PWM settings but no inputs,
        /// counters or counter configuration; everything sits in groupBox8TO, and each read makes
        /// 49 Invoke calls.
        /// </summary>
        private void Module_OnModbusModuleRead8TO(object sender, MOD8TOData args)
        {
            #region echo states

            #region Outputs

            for (int i = 0; i < 8; i++)
            {
                groupBox8TO.Controls["tlpOutputs"].Controls[$"MOD8TOcbDO{i}"].Invoke(
                    new Action(() => (groupBox8TO.Controls["tlpOutputs"].Controls[$"MOD8TOcbDO{i}"] as CheckBox).Checked = Convert.ToBoolean(args.Outputs & (1 << i))));
            }

            // Default outputs are written only when DefaultOutputsState is Unblocked, for all
            // eight channels together.
            for (int i = 0; i < 8; i++)
            {
                groupBox8TO.Controls["tlpOutputs"].Controls[$"MOD8TOcbDOdef{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.DefaultOutputsState == FieldStatus.Unblocked)
                    {
                        (groupBox8TO.Controls["tlpOutputs"].Controls[$"MOD8TOcbDOdef{i}"] as CheckBox).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i));
                    }
                }));
            }

            #endregion Outputs

            #endregion echo states

            #region Watchdog

            // Here the watchdog is refreshed before the PWM section, but each region touches
            // separate controls, so their order does not change the result.
            groupBox8TO.Controls["tlpOutputs"].Controls["watchdogTxt"].Invoke(
                new Action(() =>
            {
                if (args.WatchdogState == FieldStatus.Unblocked)
                {
                    groupBox8TO.Controls["tlpOutputs"].Controls["watchdogTxt"].Text = args.Watchdog.ToString();
                }
            }));

            #endregion Watchdog

            #region PWM

            // OutputsConfig is a bit mask with one flag for all eight channels, shown in the PWM
            // checkboxes; for example, OutputsConfig = 3 ticks channels 0 and 1 and clears the
            // rest.
            for (int i = 0; i < 8; i++)
            {
                groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWM{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.OutputsConfigState == FieldStatus.Unblocked)
                    {
                        (groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWM{i}"] as CheckBox).Checked = Convert.ToBoolean(args.OutputsConfig & (1 << i));
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                // PWM period values are per channel with per-channel flags and are shown as text
                // through the control's Text property.
                groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMPeriod{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.PwmPeriodState[i] == FieldStatus.Unblocked)
                    {
                        groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMPeriod{i}"].Text = args.PwmPeriod[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                // Duty follows the same per-channel rule as the period, so one channel's duty can
                // refresh while its period stays blocked.
                groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMDuty{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.PwmDutyState[i] == FieldStatus.Unblocked)
                    {
                        groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMDuty{i}"].Text = args.PwmDuty[i].ToString();
                    }
                }));
            }

            for (int i = 0; i < 8; i++)
            {
                // Default duty has its own per-channel flags, separate from the live duty, so each
                // of the two can be blocked without the other.
                groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMDefaultDuty{i}"].Invoke(
                    new Action(() =>
                {
                    if (args.PwmDefaultDutyState[i] == FieldStatus.Unblocked)
                    {
                        groupBox8TO.Controls["tlpOutputsPWM"].Controls[$"MOD8TOcbPWMDefaultDuty{i}"].Text = args.PwmDefaultDuty[i].ToString();
                    }
                }));
            }

            #endregion PWM
        }

        /// <summary>
        /// Static, so a single dictionary is shared by every Konfigurator instance for the life of
        /// the process. Keys use the default ordinal, case-sensitive string comparison, so keys
        /// that differ only in case are separate entries.
        /// </summary>
        public static Dictionary<string, Firmware> localFirmwares = new Dictionary<string, Firmware>();
    }
}
