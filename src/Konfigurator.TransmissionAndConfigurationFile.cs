/*
 * Carries the serial-link settings and the saving and loading of module configurations between the
 * form's controls, the Modbus header fields and XML files. Control handlers copy edited values
 * into `modbusHeader` and mark each field Changed or Unblocked. While `Paused` is set, they leave
 * the header alone. Loading a file reads the first XML element to find which module family it
 * describes and checks that against the connected module type. It then hands the same forward-only
 * reader first to that family's reader and then to `ReadTransmissionConfig`.
 * `WriteTransmissionConfig` writes the `Transmission` element in the order that
 * `ReadTransmissionConfig` reads it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


using static EVMEMEX.ModulyModbus.Konfigurator.Modules.ModbusModule;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {

        /// <summary>
        /// Called when one of the serial-setting combo boxes loses focus; it picks the setting by
        /// the prefix of the sender's control name. `oldValue` is assigned outside this file. A
        /// setting whose selected text differs from `oldValue` is stored and marked Changed. If the
        /// text is unchanged, only its state is reset to Unblocked, so an edit that is put back
        /// before leaving the box is not sent.
        /// </summary>
        private void Cmb_Leave(object sender, EventArgs e)
        {
            // When `Paused` is true, no header field or state is touched. Programmatic changes to
            // the combos therefore are not recorded as edits.
            if (Paused) return;

            if ((sender as ComboBox).Name.StartsWith("baudrate"))
            {
                if (oldValue != this.baudrateCmb.SelectedItem.ToString())
                {
                    // Baud rate is stored as the raw list index, not as a rate value.
                    modbusHeader.BAUD_RATE = (ushort)this.baudrateCmb.SelectedIndex;
                    modbusHeader.BAUD_RATEState = FieldStatus.Changed;
                }
                else
                    modbusHeader.BAUD_RATEState = FieldStatus.Unblocked;
            }

            if ((sender as ComboBox).Name.StartsWith("data"))
            {
                if (oldValue != this.dataBitsCmb.SelectedItem.ToString())
                {
                    // The index is offset by 7: index 0 gives 7 data bits and index 1 gives 8.
                    // `WriteTransmissionControls` uses the same mapping.
                    modbusHeader.DATA_BITS = (byte)(this.dataBitsCmb.SelectedIndex + 7);
                    modbusHeader.DATA_BITSState = FieldStatus.Changed;
                }
                else
                {
                    modbusHeader.DATA_BITSState = FieldStatus.Unblocked;
                }
            }

            if ((sender as ComboBox).Name.StartsWith("stop"))
            {
                if (oldValue != this.stopBitsCmb.SelectedItem.ToString())
                {
                    // The index is offset by 1: index 0 gives 1 stop bit and index 1 gives 2.
                    modbusHeader.STOP_BITS = (byte)(this.stopBitsCmb.SelectedIndex + 1);
                    modbusHeader.STOP_BITSState = FieldStatus.Changed;
                }
                else
                {
                    modbusHeader.STOP_BITSState = FieldStatus.Unblocked;
                }
            }

            if((sender as ComboBox).Name.StartsWith("parity"))
            {
                if (oldValue != this.parityCmb.SelectedItem.ToString())
                {
                    // Parity, like baud rate, is stored as the raw list index.
                    modbusHeader.PARITY_BITS = (ushort)this.parityCmb.SelectedIndex;
                    modbusHeader.PARITY_BITSState = FieldStatus.Changed;
                }
                else
                {
                    modbusHeader.PARITY_BITSState = FieldStatus.Unblocked;
                }
            }

            if ((sender as ComboBox).Name.StartsWith("modbus"))
            {
                if (oldValue != this.modbusTypeCmb.SelectedItem.ToString())
                {
                    // The Modbus type is stored as the raw list index of `modbusTypeCmb`.
                    modbusHeader.MODBUS_CFG = (ushort)modbusTypeCmb.SelectedIndex;
                    modbusHeader.MODBUS_CFGState = FieldStatus.Changed;
                }
                else
                {
                    modbusHeader.MODBUS_CFGState = FieldStatus.Unblocked;
                }
            }
        }

        /// <summary>
        /// Selects the address typed in `modbusAddressTxt`, as opposed to the DIP switch, by
        /// setting bit 15 of `ADDR_DIP_SWITCH`.
        /// </summary>
        private void RadioButton2_CheckedChanged(object sender, EventArgs e)
        {
            // The text box is enabled only when this button becomes checked. The header update
            // below runs on every unpaused Checked change, including unchecking.
            if ((sender as RadioButton).Checked == true)
                modbusAddressTxt.Enabled = true;

            if (Paused) return;
            modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Changed;
            // ORing with 0x8000 sets bit 15 and keeps the address bits, so address 5 (0x0005)
            // becomes 0x8005.
            modbusHeader.ADDR_DIP_SWITCH = (ushort)(modbusHeader.ADDR_DIP_SWITCH | 0x8000);
        }

        /// <summary>
        /// Counterpart of `RadioButton2_CheckedChanged`: it disables the address text box and
        /// clears bit 15, which marks the DIP switch as the address source.
        /// </summary>
        private void RadioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked == true)
                modbusAddressTxt.Enabled = false;

            if (Paused) return;
            modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Changed;
            // ANDing with 0x7FFF clears bit 15 only, so 0x8005 becomes 0x0005.
            modbusHeader.ADDR_DIP_SWITCH = (ushort)(modbusHeader.ADDR_DIP_SWITCH & 0x7FFF);
        }

        /// <summary>
        /// Cancels selection of any tab other than Info, Transmisja and the one that fits the
        /// module type. Unknown types fall through with no check, so every tab can be selected for
        /// them.
        /// </summary>
        private void TabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // The type groups here match the groups in `RecognizeModule` and the root-element
            // mapping in `OpenFileButton_Click`. For example, any type in the MMT_8I8O group may
            // open only Info, Transmisja and `tabPageMOD8DI8DO`; trying `tabPageMOD16DI` is
            // cancelled.
            switch (module.ModuleType)
            {
                case ModbusModuleType.MMT_8I8O:
                case ModbusModuleType.MMT_8I8TR:
                case ModbusModuleType.SDM_8I8O:
                case ModbusModuleType.MMT_FBD_8I8O:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD8DI8DO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_8I8RO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD8DI8RO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_16I:
                case ModbusModuleType.MMT_16IM:
                case ModbusModuleType.SDM_16I:
                case ModbusModuleType.SDM_16IM:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD16DI)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_16O:
                case ModbusModuleType.SDM_16O:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD16DO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_6RO:
                case ModbusModuleType.SDM_6RO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD6RO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_16RO:
                case ModbusModuleType.SDM_16RO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD16RO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_6TE:
                case ModbusModuleType.SDM_6TE:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD6TI)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_8AI:
                case ModbusModuleType.MMT_8AIL:
                case ModbusModuleType.SDM_8AI:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD8AI2DO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_8TR:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD8TO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_8AO:
                case ModbusModuleType.SDM_8AO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD8AO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_4DI:
                case ModbusModuleType.MMT_4DIM:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD4DI)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_4DO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD4DO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_2I2O:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD2I2O)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_1AI:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD1AI)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_1AO:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD1AO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_1TE:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMOD1TI1DO)
                        e.Cancel = true;
                    break;
                case ModbusModuleType.MMT_ETH:
                    if (e.TabPage != tabPageInfo && e.TabPage != tabPageTransmisja && e.TabPage != tabPageMODETH)
                        e.Cancel = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the button before asking the module to update, so it cannot be clicked again while
        /// the update runs. Nothing here shows it again.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            this.button1.Visible = false;
            this.module.UpdateModule();
        }

        /// <summary>
        /// Mirrors reported progress on `progressBar1`. `ProgressBar.Value` throws when set outside
        /// Minimum..Maximum, so reported percentages must stay within the bar's range.
        /// </summary>
        private void Update_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;

            // Only an exact 100 hides the label and bar; a sequence that ends below 100 leaves
            // them visible.
            if (e.ProgressPercentage == 100)
            {
                label1.Visible = false;
                progressBar1.Visible = false;
            } 
        }

        /// <summary>
        /// The button is disabled before the worker starts because
        /// `BackgroundWorker.RunWorkerAsync` throws `InvalidOperationException` if called while the
        /// worker is still busy. It is not re-enabled here.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            button2.Enabled = false;
            firmwareChecker.RunWorkerAsync();
        }

        #region Konfiguracja w pliku

        /// <summary>
        /// Maps a module type to its family's resource string, used to name both sides in the
        /// wrong-configuration message. Any type outside the listed groups, `Unknown` included,
        /// returns an empty string, which leaves a blank in that message.
        /// </summary>
        private string RecognizeModule(ModbusModuleType type)
        {
            switch (type)
            {
                case ModbusModuleType.MMT_16O:
                case ModbusModuleType.SDM_16O:
                    return Properties.Resources.TAB_16DO;
                case ModbusModuleType.MMT_6RO:
                case ModbusModuleType.SDM_6RO:
                    return Properties.Resources.TAB_6RO;
                case ModbusModuleType.MMT_16RO:
                case ModbusModuleType.SDM_16RO:
                    return Properties.Resources.TAB_16RO;
                case ModbusModuleType.MMT_8TR:
                    return Properties.Resources.TAB_8TO;
                case ModbusModuleType.MMT_4DO:
                    return Properties.Resources.TAB_4DO;
                case ModbusModuleType.MMT_1AO:
                    return Properties.Resources.TAB_1AO;
                case ModbusModuleType.MMT_8AO:
                case ModbusModuleType.SDM_8AO:
                    return Properties.Resources.TAB_8AO;
                case ModbusModuleType.MMT_16I:
                case ModbusModuleType.MMT_16IM:
                case ModbusModuleType.SDM_16I:
                case ModbusModuleType.SDM_16IM:
                    return Properties.Resources.TAB_16DI;
                case ModbusModuleType.MMT_4DI:
                case ModbusModuleType.MMT_4DIM:
                    return Properties.Resources.TAB_4DI;
                case ModbusModuleType.MMT_8I8O:
                case ModbusModuleType.MMT_8I8TR:
                case ModbusModuleType.SDM_8I8O:
                case ModbusModuleType.MMT_FBD_8I8O:
                    return Properties.Resources.TAB_8DI8DO;
                case ModbusModuleType.MMT_8I8RO:
                    return Properties.Resources.TAB_8DI8RO;
                case ModbusModuleType.MMT_2I2O:
                    return Properties.Resources.TAB_2I2O;
                case ModbusModuleType.MMT_8AI:
                case ModbusModuleType.MMT_8AIL:
                case ModbusModuleType.SDM_8AI:
                    return Properties.Resources.TAB_8AI2DO;
                case ModbusModuleType.MMT_1AI:
                    return Properties.Resources.TAB_1AI;
                case ModbusModuleType.MMT_6TE:
                case ModbusModuleType.SDM_6TE:
                    return Properties.Resources.TAB_6TI;
                case ModbusModuleType.MMT_1TE:
                    return Properties.Resources.TAB_1TI1DO;
                case ModbusModuleType.MMT_ETH:
                    return Properties.Resources.TAB_ETH;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Loads a saved configuration after pausing the module. The pause is lifted here only when
        /// the dialog is cancelled or when an exception reaches the catch block.
        /// </summary>
        private void OpenFileButton_Click(object sender, EventArgs e)
        {
            PauseModule(true);
            // Blocks the UI thread for 100 ms right after pausing, before the file dialog opens.
            Thread.Sleep(100);

            Stream fileStream = null;

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // `OpenFile` opens the chosen file read-only; the null check guards the
                    // assignment before it is used.
                    if ((fileStream = openFileDialog.OpenFile()) != null)
                    {
                        // Fragment conformance lets the reader accept content that is not a single
                        // well-formed document. With `CloseInput` set to false, closing the reader
                        // leaves the stream to the `using` block.
                        XmlReaderSettings settings = new XmlReaderSettings()
                        {
                            ConformanceLevel = ConformanceLevel.Fragment,
                            CloseInput = false
                        };

                        using (fileStream)
                        {
                            XmlReader reader = XmlReader.Create(fileStream, settings);

                            // A new `XmlReader` starts on node type None, so this loop calls
                            // `Read` at least once. It stops on the first element, skipping any
                            // declaration, comments or whitespace. If the end of the file comes
                            // first (for example an empty file), it throws the unknown-module
                            // message.
                            while (reader.NodeType != XmlNodeType.Element)
                            {
                                reader.Read();
                                if (reader.EOF)
                                    throw new Exception(Properties.Resources.MSG_UNKNOWN_MODULE);
                            }

                            // `types` collects every hardware type that may take this file's
                            // configuration. `value` is the index to pick in `currentDeviceCombo`
                            // when no module is connected. For example, a root of `MOD16DI` yields
                            // four types and index 3.
                            List<ModbusModuleType> types = new List<ModbusModuleType>();
                            int value;
                            switch (reader.Name)
                            {
                                case "MOD8DI8DO":
                                    types.Add(ModbusModuleType.MMT_8I8O);
                                    types.Add(ModbusModuleType.SDM_8I8O);
                                    types.Add(ModbusModuleType.MMT_8I8TR);
                                    types.Add(ModbusModuleType.MMT_FBD_8I8O);
                                    value = 1;
                                    break;
                                case "MOD8DI8RO":
                                    types.Add(ModbusModuleType.MMT_8I8RO);
                                    value = 2;
                                    break;
                                case "MOD16DI":
                                    types.Add(ModbusModuleType.MMT_16I);
                                    types.Add(ModbusModuleType.MMT_16IM);
                                    types.Add(ModbusModuleType.SDM_16I);
                                    types.Add(ModbusModuleType.SDM_16IM);
                                    value = 3;
                                    break;
                                case "MOD16DO":
                                    types.Add(ModbusModuleType.MMT_16O);
                                    types.Add(ModbusModuleType.SDM_16O);
                                    value = 4;
                                    break;
                                case "MOD6RO":
                                    types.Add(ModbusModuleType.MMT_6RO);
                                    types.Add(ModbusModuleType.SDM_6RO);
                                    value = 5;
                                    break;
                                case "MOD16RO":
                                    types.Add(ModbusModuleType.MMT_16RO);
                                    types.Add(ModbusModuleType.SDM_16RO);
                                    value = 6;
                                    break;
                                case "MOD6TI":
                                    types.Add(ModbusModuleType.MMT_6TE);
                                    types.Add(ModbusModuleType.SDM_6TE);
                                    value = 7;
                                    break;
                                case "MOD8AI2DO":
                                    types.Add(ModbusModuleType.MMT_8AI);
                                    types.Add(ModbusModuleType.MMT_8AIL);
                                    types.Add(ModbusModuleType.SDM_8AI);
                                    value = 8;
                                    break;
                                case "MOD8AO":
                                    types.Add(ModbusModuleType.MMT_8AO);
                                    types.Add(ModbusModuleType.SDM_8AO);
                                    value = 9;
                                    break;
                                case "MOD8TO":
                                    types.Add(ModbusModuleType.MMT_8TR);
                                    value = 10;
                                    break;
                                case "MOD4DI":
                                    types.Add(ModbusModuleType.MMT_4DI);
                                    types.Add(ModbusModuleType.MMT_4DIM);
                                    value = 11;
                                    break;
                                case "MOD4DO":
                                    types.Add(ModbusModuleType.MMT_4DO);
                                    value = 12;
                                    break;
                                case "MOD2I2O":
                                    types.Add(ModbusModuleType.MMT_2I2O);
                                    value = 13;
                                    break;
                                case "MOD1TI1DO":
                                    types.Add(ModbusModuleType.MMT_1TE);
                                    value = 14;
                                    break;
                                case "MOD1AI":
                                    types.Add(ModbusModuleType.MMT_1AI);
                                    value = 15;
                                    break;
                                case "MOD1AO":
                                    types.Add(ModbusModuleType.MMT_1AO);
                                    value = 16;
                                    break;
                                case "MODETH":
                                    types.Add(ModbusModuleType.MMT_ETH);
                                    value = 17;
                                    break;
                                // Any other root element name aborts the load through the catch
                                // block below.
                                default:
                                    throw new Exception(Properties.Resources.MSG_UNKNOWN_CONFIGURATION);
                            }

                            // With no module identified, the device combo is switched to the
                            // file's family. `Invoke` runs the assignment on the combo's UI thread
                            // and waits for it to finish.
                            if (ModbusModule.modbusHeader.type == ModbusModuleType.Unknown)
                            {
                                currentDeviceCombo.Invoke(new Action(() => { currentDeviceCombo.SelectedIndex = value; }));
                            }
                            else
                                if (!types.Contains(ModbusModule.modbusHeader.type))
                                throw new Exception(Properties.Resources.MSG_WRONG_CONFIG_P1 + RecognizeModule(ModbusModule.modbusHeader.type) +
                                    Properties.Resources.MSG_WRONG_CONFIG_P2 + RecognizeModule(types.ElementAt(0)));

                            // Each family's reader consumes its own section from the shared
                            // reader, and only then is the `Transmission` section read. Because
                            // the reader only moves forward, `Transmission` must come after the
                            // module section in the file.
                            switch (ModbusModule.modbusHeader.type)
                            {
                                case ModbusModuleType.MMT_16O:
                                case ModbusModuleType.SDM_16O:
                                    MOD16DO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_6RO:
                                case ModbusModuleType.SDM_6RO:
                                    MOD6RO.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_16RO:
                                case ModbusModuleType.SDM_16RO:
                                    MOD16RO.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_8TR:
                                    MOD8TO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_4DO:
                                    MOD4DO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_1AO:
                                    MOD1AO.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_8AO:
                                case ModbusModuleType.SDM_8AO:
                                    MOD8AO.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_16I:
                                case ModbusModuleType.MMT_16IM:
                                case ModbusModuleType.SDM_16I:
                                case ModbusModuleType.SDM_16IM:
                                    MOD16DI.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_4DI:
                                case ModbusModuleType.MMT_4DIM:
                                    MOD4DI.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_8I8O:
                                case ModbusModuleType.MMT_8I8TR:
                                case ModbusModuleType.SDM_8I8O:
                                case ModbusModuleType.MMT_FBD_8I8O:
                                    MOD8DI8DO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_8I8RO:
                                    MOD8DI8RO.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_2I2O:
                                    MOD2I2O.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_8AI:
                                case ModbusModuleType.MMT_8AIL:
                                case ModbusModuleType.SDM_8AI:
                                    MOD8AI2DO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_1AI:
                                    MOD1AI.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_6TE:
                                case ModbusModuleType.SDM_6TE:
                                    MOD6TI.readConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_1TE:
                                    MOD1TI1DO.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                case ModbusModuleType.MMT_ETH:
                                    MODETH.ReadConfiguration(reader);
                                    this.ReadTransmissionConfig(reader);
                                    break;
                                // A type with no reader gets a warning without an exception:
                                // neither section is read, and the catch block is not reached.
                                default:
                                    MessageBox.Show(Properties.Resources.MSG_UNKNOWN_MODULE, Properties.Resources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    break;
                            }

                            // Because `CloseInput` is false, closing the reader does not close the
                            // stream, so the stream is closed explicitly. Disposing it again at
                            // the end of `using` has no further effect.
                            reader.Close();
                            fileStream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    PauseModule(false);
                    MessageBox.Show(Properties.Resources.MSG_ON_READ_ERROR + ex.Message, Properties.Resources.MSG_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                PauseModule(false);
            }
        }

        /// <summary>
        /// Resets the state of all seven transmission fields to Unblocked and leaves their values
        /// as they are. This is the opposite of the last block of `WriteTransmissionControls`.
        /// </summary>
        private void RestoreTransmissionControls()
        {
            modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Unblocked;
            modbusHeader.BAUD_RATEState = FieldStatus.Unblocked;
            modbusHeader.DATA_BITSState = FieldStatus.Unblocked;
            modbusHeader.STOP_BITSState = FieldStatus.Unblocked;
            modbusHeader.PARITY_BITSState = FieldStatus.Unblocked;
            modbusHeader.REPLY_DELAYState = FieldStatus.Unblocked;
            modbusHeader.MODBUS_CFGState = FieldStatus.Unblocked;
        }

        /// <summary>
        /// Copies every transmission control into the header at once and marks all seven fields
        /// Changed, unlike `Cmb_Leave`, which marks only the field whose text differs.
        /// </summary>
        private void WriteTransmissionControls()
        {
            // Empty, non-numeric or out-of-range text (above 65535) gives address 0.
            if (UInt16.TryParse(this.modbusAddressTxt.Text, out ushort val))
                modbusHeader.ADDR_DIP_SWITCH = val;
            else
                modbusHeader.ADDR_DIP_SWITCH = 0;

            // Bit 15 is only ever set here, never cleared. A typed value of 32768 or more
            // therefore keeps bit 15 set even when `radioButton1` is checked.
            if (this.radioButton2.Checked == true)
                modbusHeader.ADDR_DIP_SWITCH = (ushort)(modbusHeader.ADDR_DIP_SWITCH | 0x8000);
            // Same index mappings as `Cmb_Leave`. A combo with no selection has index -1, which
            // the unchecked cast turns into 65535 here, or into 6 data bits and 0 stop bits in the
            // byte fields.
            modbusHeader.BAUD_RATE = (ushort)baudrateCmb.SelectedIndex;
            modbusHeader.PARITY_BITS = (ushort)parityCmb.SelectedIndex;
            modbusHeader.DATA_BITS = (byte)(dataBitsCmb.SelectedIndex + 7);
            modbusHeader.STOP_BITS = (byte)(stopBitsCmb.SelectedIndex + 1);

            // A reply delay that fails to parse is stored as 0.
            if (UInt16.TryParse(responseDelayTxt.Text, out val))
                modbusHeader.REPLY_DELAY = val;
            else
                modbusHeader.REPLY_DELAY = 0;

            modbusHeader.MODBUS_CFG = (ushort)modbusTypeCmb.SelectedIndex;

            modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Changed;
            modbusHeader.BAUD_RATEState = FieldStatus.Changed;
            modbusHeader.DATA_BITSState = FieldStatus.Changed;
            modbusHeader.STOP_BITSState = FieldStatus.Changed;
            modbusHeader.PARITY_BITSState = FieldStatus.Changed;
            modbusHeader.REPLY_DELAYState = FieldStatus.Changed;
            modbusHeader.MODBUS_CFGState = FieldStatus.Changed;
        }

        /// <summary>
        /// Writes one `Transmission` element. Its child order must stay in step with
        /// `ReadTransmissionConfig`, which finds each child by scanning forward.
        /// </summary>
        private void WriteTransmissionConfig(XmlWriter writer)
        {
            try
            {
                writer.WriteStartElement("Transmission");

                // `AddressSource` 0 stands for `radioButton1` (DIP switch) and 1 for the typed
                // address; the reader maps 0 back to `radioButton1`.
                if (this.radioButton1.Checked == true)
                {
                    writer.WriteElementString("AddressSource", Convert.ToString(0));
                }
                else
                {
                    writer.WriteElementString("AddressSource", Convert.ToString(1));
                }

                // The address and response delay are saved as raw text without parsing, so an
                // invalid entry is written unchanged and restored as is.
                writer.WriteElementString("Address", modbusAddressTxt.Text);
                // The combos are saved as list indices, not as the derived values. For example, 8
                // data bits is saved as `DataBits` 1.
                writer.WriteElementString("Baudrate", this.baudrateCmb.SelectedIndex.ToString());
                writer.WriteElementString("Parity", this.parityCmb.SelectedIndex.ToString());
                writer.WriteElementString("DataBits", this.dataBitsCmb.SelectedIndex.ToString());
                writer.WriteElementString("StopBits", this.stopBitsCmb.SelectedIndex.ToString());
                writer.WriteElementString("ResponseDelay", this.responseDelayTxt.Text);
                writer.WriteElementString("ModbusType", this.modbusTypeCmb.SelectedIndex.ToString());

                writer.WriteEndElement();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the transmission controls from the reader's current position. Only the controls
        /// change here: setting `SelectedIndex` in code does not fire the focus-based `Leave`
        /// handler, so `Cmb_Leave` does not copy these values into the header.
        /// </summary>
        private void ReadTransmissionConfig(XmlReader reader)
        {
            try
            {
                // `ReadToFollowing` scans forward through the rest of the document, not just the
                // children of the current node. `ReadStartElement` then consumes the
                // `Transmission` start tag so the child searches begin inside it.
                reader.ReadToFollowing("Transmission");
                reader.ReadStartElement("Transmission");
                reader.ReadToFollowing("AddressSource");
                // `ReadElementContentAsInt` reads the text and moves past the end tag. Text that
                // is not an integer throws, which ends the load through the caller's catch block.
                bool fromDipSwitch = reader.ReadElementContentAsInt() == 0;
                // Setting both buttons explicitly covers a file value other than 0, which selects
                // `radioButton2`. For example, 1 gives `radioButton1` unchecked and `radioButton2`
                // checked.
                this.radioButton1.Checked = fromDipSwitch;
                this.radioButton2.Checked = fromDipSwitch == false;
                reader.ReadToFollowing("Address");
                modbusAddressTxt.Text = reader.ReadElementContentAsString();
                reader.ReadToFollowing("Baudrate");
                // An index outside the combo's item range makes `SelectedIndex` throw
                // `ArgumentOutOfRangeException`. The same applies to the other three combos below.
                this.baudrateCmb.SelectedIndex = reader.ReadElementContentAsInt();
                reader.ReadToFollowing("Parity");
                this.parityCmb.SelectedIndex = reader.ReadElementContentAsInt();
                reader.ReadToFollowing("DataBits");
                this.dataBitsCmb.SelectedIndex = reader.ReadElementContentAsInt();
                reader.ReadToFollowing("StopBits");
                this.stopBitsCmb.SelectedIndex = reader.ReadElementContentAsInt();
                reader.ReadToFollowing("ResponseDelay");
                responseDelayTxt.Text = reader.ReadElementContentAsString();
                reader.ReadToFollowing("ModbusType");
                this.modbusTypeCmb.SelectedIndex = reader.ReadElementContentAsInt();
            }
            catch (Exception)
            {
                // A bare `throw` rethrows with the original stack trace, so every read failure
                // reaches the catch block in `OpenFileButton_Click`.
                throw;
            }
        }
        #endregion Konfiguracja w pliku
    }
}
