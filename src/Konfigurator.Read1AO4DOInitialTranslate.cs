/*
 * Copies readings from the analogue-output module and the four-digital-output module into the
 * form, and picks the interface language at start-up. Each read handler gets a data object whose
 * per-field state flags decide which controls are refreshed. Every control write goes through
 * Control.Invoke, which blocks until the delegate has run. Controls are found by names built from
 * a prefix and a channel number. InitialTranslate reads or seeds a per-user registry setting, then
 * calls ChangeLanguage.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;


namespace EVMEMEX.ModulyModbus.Konfigurator
{
    /// <summary>
    /// Główna obsługa konfiguratora EVMEMEX Modulr Modbus.
    /// </summary>
    public partial class Konfigurator : Form
    {
        /// <summary>
        /// Each loop covers channels 0 and 1, and bit i of a packed mask drives channel i. For
        /// example, Inputs = 2 (binary 10) lights MOD1AOcbDI1 and clears MOD1AOcbDI0. Most fields
        /// are written only when their state is Unblocked, so blocked fields keep their last shown
        /// value.
        /// </summary>
        private void module_OnModbusModuleRead1AO(object sender, Modules.MOD1AOData args)
        {
            // These delegates read the shared loop variable i. That works only because Invoke runs
            // each one to completion before the loop advances. A missing name makes the Controls
            // indexer return null, and the call then throws.
            for (int i = 0; i < 2; i++)
                groupBox1AOIn.Controls["tlpi"].Controls["MOD1AOcbDI" + i].Invoke((MethodInvoker)delegate { if (args.InputsState == FieldStatus.Unblocked) ((EVMEMEX.LED.LED)groupBox1AOIn.Controls["tlpi"].Controls["MOD1AOcbDI" + i]).Active = Convert.ToBoolean(args.Inputs & (1 << i)); });
            for (int i = 0; i < 2; i++)
                groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcnt" + i].Invoke((MethodInvoker)delegate { if (args.CounterState[i] == FieldStatus.Unblocked) groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcnt" + i].Text = args.Counter[i].ToString(); });
            for (int i = 0; i < 2; i++)
                groupBox1AOIn.Controls["tlp"].Controls["MOD1AOccnt" + i].Invoke((MethodInvoker)delegate { if (args.CCounterState[i] == FieldStatus.Unblocked) groupBox1AOIn.Controls["tlp"].Controls["MOD1AOccnt" + i].Text = args.CCounter[i].ToString(); });
            for (int i = 0; i < 2; i++)
                groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcc" + i].Invoke((MethodInvoker)delegate { if (args.CaptureState == FieldStatus.Unblocked) ((CheckBox)groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcc" + i]).Checked = Convert.ToBoolean(args.Capture & (1 << i)); });
            for (int i = 0; i < 2; i++)
                groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcs" + i].Invoke((MethodInvoker)delegate { if (args.StatusState == FieldStatus.Unblocked) ((CheckBox)groupBox1AOIn.Controls["tlp"].Controls["MOD1AOcs" + i]).Checked = Convert.ToBoolean(args.Status & (1 << i)); });
            // Counter configuration is not shown here; each unblocked entry is copied straight
            // into Modules.MOD1AO.Data, without Invoke.
            for (int i = 0; i < 2; i++)
                if (args.CounterCfgState[i] == FieldStatus.Unblocked)
                    Modules.MOD1AO.Data.CounterCfg[i] = args.CounterCfg[i];
            for (var i = 0; i < 2; i++)
            {
                // A fresh copy is made in each iteration, so every delegate keeps its own channel
                // number.
                int index = i;

                // The suffixes are hexadecimal, which for channels 0 and 1 equals the decimal
                // digit. Find also searches nested containers, and [0] throws if no control
                // matches.
                groupBox1AOut.Controls.Find("MOD1AOcbAO" + i.ToString("X"), true)[0].Invoke((MethodInvoker)delegate
                {
                    if (args.AoutState[index] == FieldStatus.Unblocked)
                        ((EVMEMEX.LED.LED)groupBox1AOut.Controls.Find("MOD1AOcbAO" + index.ToString("X"), true)[0]).Active = Convert.ToBoolean(args.Outputs & (1 << index));
                });
                groupBox1AOut.Controls.Find(String.Format("MOD1AOcfg{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                {
                    // Channel 1 takes its two-way choice from bit 0 of its code. Channel 0 moves
                    // non-zero codes down by one, so code 2 selects item 1 and code 3 selects item
                    // 2, while codes 0 and 1 both select item 0.
                    if (index == 1)
                    {
                        if (args.AoutCfgState[index] == FieldStatus.Unblocked)
                            ((ComboBox)groupBox1AOut.Controls.Find("MOD1AOcfg" + index.ToString("X"), true)[0]).SelectedIndex = args.AoutCfg[index] & 0x01;
                    }
                    else if (args.AoutCfg[index] > 0)
                    {
                        if (args.AoutCfgState[index] == FieldStatus.Unblocked)
                            ((ComboBox)groupBox1AOut.Controls.Find("MOD1AOcfg" + index.ToString("X"), true)[0]).SelectedIndex = (args.AoutCfg[index] - 1) & 0x03;
                    }
                    else
                    {
                        if (args.AoutCfgState[index] == FieldStatus.Unblocked)
                            ((ComboBox)groupBox1AOut.Controls.Find("MOD1AOcfg" + index.ToString("X"), true)[0]).SelectedIndex = args.AoutCfg[index] & 0x03;
                    }
                });
                // The raw output value is shown only when AoutState is Unblocked.
                groupBox1AOut.Controls.Find(String.Format("MOD1AO{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                {
                    if (args.AoutState[index] == FieldStatus.Unblocked)
                        ((TextBox)groupBox1AOut.Controls.Find("MOD1AO" + index.ToString("X"), true)[0]).Text = args.Aout[index].ToString();
                });
                // Channel 1's reading is always labelled in millivolts and is refreshed whatever
                // AoutState says.
                if (index == 1)
                    groupBox1AOut.Controls.Find(String.Format("MOD1AOValue{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                    {
                        ((Label)groupBox1AOut.Controls.Find("MOD1AOValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} mV", args.Aout[index]);
                    });
                else
                    groupBox1AOut.Controls.Find(String.Format("MOD1AOValue{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                    {
                        // Channel 0's unit comes from its code, read without checking
                        // AoutCfgState. Code 2 gives microamps, code 3 gives per mille, and any
                        // other code leaves the label's previous text.
                        if (args.AoutCfg[index] == 2)
                            ((Label)groupBox1AOut.Controls.Find("MOD1AOValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} µA", args.Aout[index]);
                        if (args.AoutCfg[index] == 3)
                            ((Label)groupBox1AOut.Controls.Find("MOD1AOValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} ‰", args.Aout[index]);
                    });
                // Defaults follow the same pattern as the live value: the text box waits for
                // AoutDefState, but the unit label below it does not.
                groupBox1AOut.Controls.Find(String.Format("MOD1AODef{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                {
                    if (args.AoutDefState[index] == FieldStatus.Unblocked)
                        ((TextBox)groupBox1AOut.Controls.Find("MOD1AODef" + index.ToString("X"), true)[0]).Text = args.AoutDef[index].ToString();
                });
                if (index == 1)
                    groupBox1AOut.Controls.Find(String.Format("MOD1AODefValue{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                    {
                        ((Label)groupBox1AOut.Controls.Find("MOD1AODefValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} mV", args.AoutDef[index]);
                    });
                else
                    groupBox1AOut.Controls.Find(String.Format("MOD1AODefValue{0:X}", i), true)[0].Invoke((MethodInvoker)delegate
                    {
                        if (args.AoutCfg[index] == 2)
                            ((Label)groupBox1AOut.Controls.Find("MOD1AODefValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} µA", args.AoutDef[index]);
                        if (args.AoutCfg[index] == 3)
                            ((Label)groupBox1AOut.Controls.Find("MOD1AODefValue" + index.ToString("X"), true)[0]).Text = String.Format("{0} ‰", args.AoutDef[index]);
                    });
            }
            // The string indexer looks only at direct children, so watchdogTxt must stay directly
            // inside groupBox1AOut.
            groupBox1AOut.Controls["watchdogTxt"].Invoke((MethodInvoker)delegate { if (args.WatchdogState == FieldStatus.Unblocked) groupBox1AOut.Controls["watchdogTxt"].Text = args.Watchdog.ToString(); });
        }
        /// <summary>
        /// Refreshes four outputs, their defaults and the watchdog from bits 0 to 3. For example,
        /// Outputs = 5 (binary 0101) checks MOD4DOcbDO0 and MOD4DOcbDO2.
        /// </summary>
        private void Module_OnModbusModuleRead4DO(object sender, Modules.MOD4DOData args)
        {
            // Live outputs are written on every read, with no state check.
            for (int i = 0; i < 4; i++)
                groupBox4DO.Controls["tlpOutputs"].Controls.Find("MOD4DOcbDO" + i, true)[0].Invoke((MethodInvoker)delegate { ((CheckBox)groupBox4DO.Controls["tlpOutputs"].Controls.Find("MOD4DOcbDO" + i, true)[0]).Checked = Convert.ToBoolean(args.Outputs & (1 << i)); }); // Załaduj wartość wyjścia cyfrowego
            // Default outputs change only when DefaultOutputsState is Unblocked.
            for (int i = 0; i < 4; i++)
                groupBox4DO.Controls["tlpOutputs"].Controls.Find("MOD4DOcbDOdef" + i, true)[0].Invoke((MethodInvoker)delegate { if (args.DefaultOutputsState == FieldStatus.Unblocked) ((CheckBox)groupBox4DO.Controls["tlpOutputs"].Controls.Find("MOD4DOcbDOdef" + i, true)[0]).Checked = Convert.ToBoolean(args.DefaultOutputs & (1 << i)); }); // Załaduj domyślną wartość wyjścia cyfrowego
            groupBox4DO.Controls["tlpOutputs"].Controls.Find("watchdogTxt", true)[0].Invoke((MethodInvoker)delegate { if (args.WatchdogState == FieldStatus.Unblocked) groupBox4DO.Controls["tlpOutputs"].Controls.Find("watchdogTxt", true)[0].Text = args.Watchdog.ToString(); }); // Załaduj watchdog
        }

        /// <summary>
        /// A language stored in the current user's registry wins. Otherwise the system-derived one
        /// is used and saved.
        /// </summary>
        private void InitialTranslate()
        {
            LanguageType dfLang;
            // InstalledUICulture is the language the system was installed with, not the user's
            // current display choice. For example, de-AT yields "de" and Deutsch, and any code not
            // listed falls back to English.
            CultureInfo ci = CultureInfo.InstalledUICulture;
            if (ci.TwoLetterISOLanguageName == "pl")
                dfLang = LanguageType.Polski;
            else if (ci.TwoLetterISOLanguageName == "ru")
                dfLang = LanguageType.Русский;
            else if (ci.TwoLetterISOLanguageName == "cs")
                dfLang = LanguageType.Český;
            else if (ci.TwoLetterISOLanguageName == "de")
                dfLang = LanguageType.Deutsch;
            else
                dfLang = LanguageType.English;
            try
            {
                // Creates the key chain first, so that the key is there to read; it is closed when
                // this block ends.
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\EVMEMEX\Konfigurator Modbus");
                // GetValue returns null when no language has been stored yet.
                object get = key.GetValue("Language");
                if (get == null)
                {
                    // The enum name is stored so that Enum.Parse can read it back.
                    key.SetValue("Language",dfLang.ToString());
                    language = dfLang;
                    LangComboBox.SelectedItem = language.ToString();
                }
                else
                {
                    // Enum.Parse is case-sensitive and throws on an unknown name. That lands in
                    // the catch, which uses the default without rewriting the registry.
                    language = (LanguageType)Enum.Parse(typeof(LanguageType),get.ToString());
                    LangComboBox.SelectedItem = language.ToString();
                }
            }
            catch
            {
                // Any failure, such as denied registry access or an unparsable stored value, falls
                // back to the system-derived language.
                language = dfLang;
                LangComboBox.SelectedItem = language.ToString();
            }
            // Called last, so the language field is set whichever branch ran.
            ChangeLanguage();
        }
	}
}
