/*
 * Keeps the configuration window in step with the connected module. When the module reports its
 * header, the handler rebuilds the tab set so that only the matching type's page remains beside
 * the info and transmission pages, offers a firmware update if a newer local image exists, and
 * copies the header's communication settings into the controls. The Enter and Leave handlers link
 * those controls back to the shared ModbusModule.modbusHeader through per-field states: Blocked
 * while a control has focus, Changed once an edited value is stored, and Unblocked otherwise. USB
 * removal and arrival reset or resume the view, and window messages are passed to the module.
 */
using EVMEMEX.ModulyModbus.Konfigurator.Modules;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {
        /// <summary>
        /// Runs whenever the module reports its header, not only on first connect. Every control
        /// update here goes through Invoke, and each field is refreshed only while its state is
        /// Unblocked. That way a value the user is editing (Blocked) or has edited but not yet
        /// written (Changed) is not overwritten.
        /// </summary>
        private void Module_OnModbusModuleRecognizedType(object sender, ModbusHeader args)
        {
            // Failures anywhere in the tab rebuild, including exceptions raised inside the invoked
            // delegates, are swallowed. The firmware and field refresh below still run afterwards.
            try
            {
                //přidání stránek pro všechny typy modulu, pokud je modul rozpoznán poprvé, tedy po připojení USB
                if (firstRecognition)
                {
                    // Puts back each missing type page at its fixed position 0–16, in the same
                    // order as the removal handler. Every type's page is therefore present before
                    // the pruning step below picks one.
                    tabControl1.Invoke(new Action(() =>
                    {
                        if (!tabControl1.TabPages.Contains(tabPageMOD8DI8DO)) tabControl1.TabPages.Insert(0, tabPageMOD8DI8DO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD8DI8RO)) tabControl1.TabPages.Insert(1, tabPageMOD8DI8RO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD16DI)) tabControl1.TabPages.Insert(2, tabPageMOD16DI);
                        if (!tabControl1.TabPages.Contains(tabPageMOD16DO)) tabControl1.TabPages.Insert(3, tabPageMOD16DO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD6RO)) tabControl1.TabPages.Insert(4, tabPageMOD6RO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD16RO)) tabControl1.TabPages.Insert(5, tabPageMOD16RO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD6TI)) tabControl1.TabPages.Insert(6, tabPageMOD6TI);
                        if (!tabControl1.TabPages.Contains(tabPageMOD8AI2DO)) tabControl1.TabPages.Insert(7, tabPageMOD8AI2DO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD8AO)) tabControl1.TabPages.Insert(8, tabPageMOD8AO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD8TO)) tabControl1.TabPages.Insert(9, tabPageMOD8TO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD4DI)) tabControl1.TabPages.Insert(10, tabPageMOD4DI);
                        if (!tabControl1.TabPages.Contains(tabPageMOD4DO)) tabControl1.TabPages.Insert(11, tabPageMOD4DO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD2I2O)) tabControl1.TabPages.Insert(12, tabPageMOD2I2O);
                        if (!tabControl1.TabPages.Contains(tabPageMOD1TI1DO)) tabControl1.TabPages.Insert(13, tabPageMOD1TI1DO);
                        if (!tabControl1.TabPages.Contains(tabPageMOD1AI)) tabControl1.TabPages.Insert(14, tabPageMOD1AI);
                        if (!tabControl1.TabPages.Contains(tabPageMOD1AO)) tabControl1.TabPages.Insert(15, tabPageMOD1AO);
                        if (!tabControl1.TabPages.Contains(tabPageMODETH)) tabControl1.TabPages.Insert(16, tabPageMODETH);
                    }));
                }

                //Nastavení názvu typu modulu a verze firmware do hlavičky
                DeviceType.Invoke(new Action(() =>
                {
                    DeviceType.Text = _(args.type.ToString());
                }));

                //nastavení požadované kombobox pro aktuální typ připojeného zařízení
                TabPage tp = null;
                // A type that matches no case leaves index at 0 and tp null, so the pruning below
                // removes every type page.
                int index = 0;
                // Each case group sets three things: the device combo index, which is one more
                // than the page's insert position above, the single type page to keep, and whether
                // radioButton1 is enabled. Each _BOOT variant maps to the same page as its normal
                // type.
                switch (args.type)
                {
                    case ModbusModuleType.MMT_8I8O:
                    case ModbusModuleType.MMT_8I8TR:
                    case ModbusModuleType.SDM_8I8O:
                    case ModbusModuleType.MMT_FBD_8I8O:
                    case ModbusModuleType.MMT_8I8O_BOOT:
                    case ModbusModuleType.MMT_8I8TR_BOOT:
                    case ModbusModuleType.SDM_8I8O_BOOT:
                    case ModbusModuleType.MMT_FBD_8I8O_BOOT:
                        index = 1;
                        tp = tabPageMOD8DI8DO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_8I8RO:
                    case ModbusModuleType.MMT_8I8RO_BOOT:
                        index = 2;
                        tp = tabPageMOD8DI8RO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_16I:
                    case ModbusModuleType.MMT_16IM:
                    case ModbusModuleType.SDM_16I:
                    case ModbusModuleType.SDM_16IM:
                    case ModbusModuleType.MMT_16I_BOOT:
                    case ModbusModuleType.MMT_16IM_BOOT:
                    case ModbusModuleType.SDM_16I_BOOT:
                    case ModbusModuleType.SDM_16IM_BOOT:
                        index = 3;
                        tp = tabPageMOD16DI;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_16O:
                    case ModbusModuleType.SDM_16O:
                    case ModbusModuleType.MMT_16O_BOOT:
                    case ModbusModuleType.SDM_16O_BOOT:
                        index = 4;
                        tp = tabPageMOD16DO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_6RO:
                    case ModbusModuleType.SDM_6RO:
                    case ModbusModuleType.MMT_6RO_BOOT:
                    case ModbusModuleType.SDM_6RO_BOOT:
                        index = 5;
                        tp = tabPageMOD6RO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_16RO:
                    case ModbusModuleType.SDM_16RO:
                    case ModbusModuleType.MMT_16RO_BOOT:
                    case ModbusModuleType.SDM_16RO_BOOT:
                        index = 6;
                        tp = tabPageMOD16RO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_6TE:
                    case ModbusModuleType.SDM_6TE:
                    case ModbusModuleType.MMT_6TE_BOOT:
                    case ModbusModuleType.SDM_6TE_BOOT:
                        index = 7;
                        tp = tabPageMOD6TI;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_8AI:
                    case ModbusModuleType.MMT_8AIL:
                    case ModbusModuleType.SDM_8AI:
                    case ModbusModuleType.MMT_8AI_BOOT:
                    case ModbusModuleType.MMT_8AIL_BOOT:
                    case ModbusModuleType.SDM_8AI_BOOT:
                        index = 8;
                        tp = tabPageMOD8AI2DO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_8AO:
                    case ModbusModuleType.SDM_8AO:
                    case ModbusModuleType.MMT_8AO_BOOT:
                    case ModbusModuleType.SDM_8AO_BOOT:
                        index = 9;
                        tp = tabPageMOD8AO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_8TR:
                    case ModbusModuleType.MMT_8TR_BOOT:
                        index = 10;
                        tp = tabPageMOD8TO;
                        radioButton1.Enabled = true;
                        break;
                    case ModbusModuleType.MMT_4DI:
                    case ModbusModuleType.MMT_4DIM:
                    case ModbusModuleType.MMT_4DI_BOOT:
                    case ModbusModuleType.MMT_4DIM_BOOT:
                        index = 11;
                        tp = tabPageMOD4DI;
                        // The four-channel, two-in/two-out and single-channel types disable
                        // radioButton1. Every other group in this switch, including Ethernet,
                        // enables it.
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_4DO:
                    case ModbusModuleType.MMT_4DO_BOOT:
                        index = 12;
                        tp = tabPageMOD4DO;
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_2I2O:
                    case ModbusModuleType.MMT_2I2O_BOOT:
                        index = 13;
                        tp = tabPageMOD2I2O;
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_1TE:
                    case ModbusModuleType.MMT_1TE_BOOT:
                        index = 14;
                        tp = tabPageMOD1TI1DO;
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_1AI:
                    case ModbusModuleType.MMT_1AI_BOOT:
                        index = 15;
                        tp = tabPageMOD1AI;
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_1AO:
                    case ModbusModuleType.MMT_1AO_BOOT:
                        index = 16;
                        tp = tabPageMOD1AO;
                        radioButton1.Enabled = false;
                        break;
                    case ModbusModuleType.MMT_ETH:
                    case ModbusModuleType.MMT_ETH_BOOT:
                        index = 17;
                        tp = tabPageMODETH;
                        radioButton1.Enabled = true;
                        break;

                }

                // Runs on the tab control's thread. Removal, combo selection and the
                // firstRecognition reset all happen in this one delegate.
                tabControl1.Invoke(new Action(() =>
                { //odstranění všech záložek jiného typu modulu
                    // The pages are copied into an ArrayList first, so removing pages does not
                    // change the collection being enumerated.
                    foreach (TabPage p in new System.Collections.ArrayList(tabControl1.TabPages))
                    {
                        // Apart from the info and transmission pages, only tp survives. For
                        // example, an MMT_4DO header keeps tabPageMOD4DO and removes the other
                        // sixteen type pages.
                        if (p != tp && p != tabPageInfo && p != tabPageTransmisja) tabControl1.TabPages.Remove(p);
                    }

                    if (firstRecognition)
                    {
                        // index selects the combo item for this type. For example, MMT_6TE gives
                        // index 7, so the combo shows Items[7].
                        currentDeviceCombo.Text = currentDeviceCombo.Items[index].ToString();

                        //pokud je modul v režimu boot tak jsou povolena pouze nastavení transmise k nastavení komunikace s moduly
                        if (args.type.ToString().Contains("BOOT")) tabControl1.SelectedIndex = 2; // záložka transmise
                        else tabControl1.SelectedIndex = 0; // záložka Info
                    }

                    // Cleared after the first pass, so later header reports only prune the tabs.
                    // They do not re-insert pages, change the combo or switch tabs.
                    firstRecognition = false;
                }));





            }
            catch { }


            // Type codes of 128 and above stop here. Neither the update button, the firmware text
            // nor any transmission field is refreshed for them.
            if ((int)args.type >= 128) //pokud je device v režimu bootloader
                return;

            // Stays false whenever a check below throws, for example when localFirmwares has no
            // entry under the type's name.
            bool showUpdate = false;
            if (args.firmwareVersion >= 2.0) //staré firmware nemají verzi
            {
                try
                {
                    // ToString("0.0") rounds to one decimal. The comma is replaced because
                    // cultures with a decimal comma would otherwise give "3,2", which Version
                    // cannot parse. For example, 3.2 becomes Version 3.2.
                    Version v = new Version(args.firmwareVersion.ToString("0.0").Replace(",", "."));
                    Version publishedVersion = Konfigurator.localFirmwares[args.type.ToString()].fv;

                    // Each suppression below applies only when the published version is newer. For
                    // example, an MMT_6TE reporting 3.3 gets no button, while one reporting 3.4
                    // does.
                    if (v < publishedVersion)
                    {
                        if (args.type == ModbusModuleType.MMT_8AI && args.firmwareVersion < 3) showUpdate = false;
                        else if (args.type == ModbusModuleType.MMT_8AO && args.firmwareVersion < 3) showUpdate = false;
                        else if (args.type == ModbusModuleType.MMT_6TE && args.firmwareVersion < 3.4) showUpdate = false;
                        else if (args.type == ModbusModuleType.MMT_16I && args.firmwareVersion < 3) showUpdate = false;
                        else if (args.type == ModbusModuleType.MMT_16IM && args.firmwareVersion < 3) showUpdate = false;
                        else if (args.type == ModbusModuleType.MMT_8I8O && args.firmwareVersion < 3) showUpdate = false;
                        else showUpdate = true;
                    }
                }
                catch { }
            }
            else if (args.type == ModbusModuleType.MMT_2I2O || args.type == ModbusModuleType.MMT_1AI || args.type == ModbusModuleType.MMT_1AO || args.type == ModbusModuleType.MMT_1TE || args.type == ModbusModuleType.MMT_4DI || args.type == ModbusModuleType.MMT_4DIM || args.type == ModbusModuleType.MMT_4DO || args.type == ModbusModuleType.SPI9401_M || args.type == ModbusModuleType.STC9401_M || args.type == ModbusModuleType.MMT_FBD_8I8O)
            {
                // Reached only for versions below 2.0, and only for the listed types. Any other
                // type below 2.0 never shows the update button.
                try
                {
                    Version v = new Version(args.firmwareVersion.ToString("0.0").Replace(",", "."));
                    Version publishedVersion = Konfigurator.localFirmwares[args.type.ToString()].fv;

                    if (v < publishedVersion)
                    {
                        showUpdate = true;
                    }
                }
                catch { }
            }


            // Called on the form itself, so the button is hidden again whenever no update applies.
            Invoke(new Action(() =>
            {
                button1.Visible = showUpdate;
            }));

            // Formatted the same way as the version check, so the label shows a dot separator, for
            // example "3.2", in any culture.
            string firmware = args.firmwareVersion.ToString("0.0").Replace(',', '.');
            DeviceFirmware.Invoke(new Action(() =>
            {
                DeviceFirmware.Text = firmware;
            }));

            //ADDR_DIP_SWITCH
            if (ModbusModule.modbusHeader.ADDR_DIP_SWITCHState == FieldStatus.Unblocked)
            {
                // Only the low byte is shown as the address. For example, a header value of 32785
                // (0x8011) shows 17. Bit 15 is set in that value, so radioButton2 is checked
                // below.
                modbusAddressTxt.Invoke(new Action(() =>
                {
                    modbusAddressTxt.Text = (args.ADDR_DIP_SWITCH & 255).ToString();
                }));
                // Bit 15 chooses between the two radio buttons. Txt_Leave ORs the same bit back in
                // when radioButton2 is checked.
                if ((args.ADDR_DIP_SWITCH & 32768) == 32768)
                {
                    radioButton2.Invoke(new Action(() =>
                    {
                        radioButton2.Checked = true;
                    }));
                }
                else
                {
                    radioButton1.Invoke(new Action(() =>
                    {
                        radioButton1.Checked = true;
                    }));
                }
            }

            // An exception thrown inside Invoke reaches this catch. An out-of-range code therefore
            // falls back to combo index 3 (19200), stored as code 3, and is marked Changed so the
            // value gets written back.
            if (ModbusModule.modbusHeader.BAUD_RATEState == FieldStatus.Unblocked)
            {
                try
                {
                    // BAUD_RATE is used directly as the combo index.
                    baudrateCmb.Invoke(new Action(() =>
                    {
                        baudrateCmb.SelectedIndex = args.BAUD_RATE;
                    }));
                }
                catch
                {
                    baudrateCmb.Invoke(new Action(() =>
                    {
                        baudrateCmb.SelectedIndex = 3; //velikost 19200 v comboboxu
                    }));
                    ModbusModule.modbusHeader.BAUD_RATE = 3;
                    ModbusModule.modbusHeader.BAUD_RATEState = FieldStatus.Changed;
                }
            }

            if (ModbusModule.modbusHeader.PARITY_BITSState == FieldStatus.Unblocked)
            {
                try
                {
                    // PARITY_BITS is used directly as the combo index. An invalid code falls back
                    // to index 0, stores 0 and is marked Changed so that it gets written back.
                    parityCmb.Invoke(new Action(() =>
                    {
                        parityCmb.SelectedIndex = args.PARITY_BITS;
                    }));
                }
                catch
                {
                    parityCmb.Invoke(new Action(() =>
                    {
                        parityCmb.SelectedIndex = 0;
                    }));
                    ModbusModule.modbusHeader.PARITY_BITS = 0;
                    ModbusModule.modbusHeader.PARITY_BITSState = FieldStatus.Changed;


                }
            }

            if (ModbusModule.modbusHeader.DATA_BITSState == FieldStatus.Unblocked)
            {
                try
                {
                    // The combo starts at 7 data bits. For example, 7 gives index 0 and 8 gives
                    // index 1. Any other count throws and falls back to index 1, stored as 8.
                    dataBitsCmb.Invoke(new Action(() =>
                    {
                        dataBitsCmb.SelectedIndex = args.DATA_BITS - 7;
                    }));
                }
                catch
                {
                    dataBitsCmb.Invoke(new Action(() =>
                    {
                        dataBitsCmb.SelectedIndex = 1;
                    }));

                    ModbusModule.modbusHeader.DATA_BITS = 8;
                    ModbusModule.modbusHeader.DATA_BITSState = FieldStatus.Changed;
                }
            }

            if (ModbusModule.modbusHeader.STOP_BITSState == FieldStatus.Unblocked)
            {
                try
                {
                    // The combo starts at 1 stop bit. For example, 1 gives index 0 and 2 gives
                    // index 1. An invalid count falls back to index 0, stored as 1 and marked
                    // Changed.
                    stopBitsCmb.Invoke(new Action(() =>
                    {
                        stopBitsCmb.SelectedIndex = args.STOP_BITS - 1;
                    }));
                }
                catch
                {
                    stopBitsCmb.Invoke(new Action(() =>
                    {
                        stopBitsCmb.SelectedIndex = 0;
                    }));
                    ModbusModule.modbusHeader.STOP_BITS = 1;
                    ModbusModule.modbusHeader.STOP_BITSState = FieldStatus.Changed;
                }
            }

            if (ModbusModule.modbusHeader.MODBUS_CFGState == FieldStatus.Unblocked)
            {
                // The try sits inside the delegate, so an invalid MODBUS_CFG is ignored. The combo
                // keeps its selection, and no fallback is stored or marked Changed.
                modbusTypeCmb.Invoke(new Action(() =>
                {
                    try { modbusTypeCmb.SelectedIndex = args.MODBUS_CFG; } catch { }
                }));
            }

            // The three frame counters below and the reply delay are only displayed. They have no
            // range check or fallback.
            if (ModbusModule.modbusHeader.REPLY_DELAYState == FieldStatus.Unblocked)
            {
                responseDelayTxt.Invoke(new Action(() =>
                {
                    responseDelayTxt.Text = args.REPLY_DELAY.ToString();
                }));
            }

            if (ModbusModule.modbusHeader.RECEIVED_FRAMESState == FieldStatus.Unblocked)
            {
                receivedFramesTxt.Invoke(new Action(() =>
                {
                    receivedFramesTxt.Text = args.RECEIVED_FRAMES.ToString();
                }));
            }

            if (ModbusModule.modbusHeader.ERROR_FRAMESState == FieldStatus.Unblocked)
            {
                receiverErrorFramesTxt.Invoke(new Action(() =>
                {
                    receiverErrorFramesTxt.Text = args.ERROR_FRAMES.ToString();
                }));
            }

            if (ModbusModule.modbusHeader.TRANSMITTED_FRAMESState == FieldStatus.Unblocked)
            {
                transmittedFramesTxt.Invoke(new Action(() =>
                {
                    transmittedFramesTxt.Text = args.TRANSMITTED_FRAMES.ToString();

                }));
            }


        }

        /// <summary>
        /// Clears the UI to its disconnected state: the type is set to Unknown, the module is
        /// paused, the labels show dashes, the combo and tab are reset, and the update button is
        /// hidden.
        /// </summary>
        private void Module_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            USBStatusValue = USBStatusType.NotFound;
            ShowUSBStatus();

            ModbusModule.modbusHeader.type = ModbusModuleType.Unknown;
            // Pausing also makes Txt_Leave ignore edits until Module_OnSpecifiedDeviceArrived
            // unpauses the module.
            PauseModule(true);

            DeviceFirmware.Text = "------";
            DeviceType.Text = "----------";

            currentDeviceCombo.SelectedIndex = 0;
            tabControl1.SelectedTab = tabPageInfo;
            button1.Visible = false;

            // Puts back every type page at the same positions as the first-recognition block. The
            // next header report then starts from the full set.
            tabControl1.Invoke(new Action(() =>
            {
                if (!tabControl1.TabPages.Contains(tabPageMOD8DI8DO)) tabControl1.TabPages.Insert(0, tabPageMOD8DI8DO);
                if (!tabControl1.TabPages.Contains(tabPageMOD8DI8RO)) tabControl1.TabPages.Insert(1, tabPageMOD8DI8RO);
                if (!tabControl1.TabPages.Contains(tabPageMOD16DI)) tabControl1.TabPages.Insert(2, tabPageMOD16DI);
                if (!tabControl1.TabPages.Contains(tabPageMOD16DO)) tabControl1.TabPages.Insert(3, tabPageMOD16DO);
                if (!tabControl1.TabPages.Contains(tabPageMOD6RO)) tabControl1.TabPages.Insert(4, tabPageMOD6RO);
                if (!tabControl1.TabPages.Contains(tabPageMOD16RO)) tabControl1.TabPages.Insert(5, tabPageMOD16RO);
                if (!tabControl1.TabPages.Contains(tabPageMOD6TI)) tabControl1.TabPages.Insert(6, tabPageMOD6TI);
                if (!tabControl1.TabPages.Contains(tabPageMOD8AI2DO)) tabControl1.TabPages.Insert(7, tabPageMOD8AI2DO);
                if (!tabControl1.TabPages.Contains(tabPageMOD8AO)) tabControl1.TabPages.Insert(8, tabPageMOD8AO);
                if (!tabControl1.TabPages.Contains(tabPageMOD8TO)) tabControl1.TabPages.Insert(9, tabPageMOD8TO);
                if (!tabControl1.TabPages.Contains(tabPageMOD4DI)) tabControl1.TabPages.Insert(10, tabPageMOD4DI);
                if (!tabControl1.TabPages.Contains(tabPageMOD4DO)) tabControl1.TabPages.Insert(11, tabPageMOD4DO);
                if (!tabControl1.TabPages.Contains(tabPageMOD2I2O)) tabControl1.TabPages.Insert(12, tabPageMOD2I2O);
                if (!tabControl1.TabPages.Contains(tabPageMOD1TI1DO)) tabControl1.TabPages.Insert(13, tabPageMOD1TI1DO);
                if (!tabControl1.TabPages.Contains(tabPageMOD1AI)) tabControl1.TabPages.Insert(14, tabPageMOD1AI);
                if (!tabControl1.TabPages.Contains(tabPageMOD1AO)) tabControl1.TabPages.Insert(15, tabPageMOD1AO);
                if (!tabControl1.TabPages.Contains(tabPageMODETH)) tabControl1.TabPages.Insert(16, tabPageMODETH);
            }));

        }

        /// <summary>
        /// Only the USB status and pause state change here. The tabs and fields are refreshed when
        /// the next header is recognized.
        /// </summary>
        private void Module_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            USBStatusValue = USBStatusType.Connected;
            ShowUSBStatus();
            PauseModule(false);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Passes the window handle to the module once the handle exists, before the base
            // handler runs.
            module.RegisterHandle(Handle);
            base.OnHandleCreated(e);
        }

        protected override void WndProc(ref Message m)
        {
            // module.ParseMessages sees every window message before the form's default processing.
            module.ParseMessages(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Blocking the field stops header refreshes from overwriting the text while it is being
        /// edited. oldValue records the text on entry, or null while an edit waits to be sent, so
        /// that Leave can tell whether anything changed. Controls are matched by name prefix, so
        /// "modbus" picks modbusAddressTxt here.
        /// </summary>
        private void Txt_Enter(object sender, EventArgs e)
        {
            // "modbus" also prefixes modbusTypeCmb. Because sender is cast with as, a ComboBox
            // wired here would give null and throw on .Name.
            if ((sender as TextBox).Name.StartsWith("modbus"))
            {
                // Example: an address already marked Changed sets oldValue to null. Txt_Leave then
                // treats any text as changed, so the pending write is kept.
                oldValue = ModbusModule.modbusHeader.ADDR_DIP_SWITCHState == FieldStatus.Changed ? null : modbusAddressTxt.Text;
                ModbusModule.modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Blocked;
            }

            if ((sender as TextBox).Name.StartsWith("response"))
            {
                oldValue = ModbusModule.modbusHeader.REPLY_DELAYState == FieldStatus.Changed ? null : responseDelayTxt.Text;
                ModbusModule.modbusHeader.REPLY_DELAYState = FieldStatus.Blocked;
            }

            // The frame counters are matched by their full control names, so one prefix cannot
            // select another counter's block.
            if ((sender as TextBox).Name.StartsWith("receivedFramesTxt"))
            {
                oldValue = ModbusModule.modbusHeader.RECEIVED_FRAMESState == FieldStatus.Changed ? null : receivedFramesTxt.Text;
                ModbusModule.modbusHeader.RECEIVED_FRAMESState = FieldStatus.Blocked;
            }

            if ((sender as TextBox).Name.StartsWith("receiverErrorFramesTxt"))
            {
                oldValue = ModbusModule.modbusHeader.ERROR_FRAMESState == FieldStatus.Changed ? null : receiverErrorFramesTxt.Text;
                ModbusModule.modbusHeader.ERROR_FRAMESState = FieldStatus.Blocked;
            }

            if ((sender as TextBox).Name.StartsWith("transmittedFramesTxt"))
            {
                oldValue = ModbusModule.modbusHeader.TRANSMITTED_FRAMESState == FieldStatus.Changed ? null : transmittedFramesTxt.Text;
                ModbusModule.modbusHeader.TRANSMITTED_FRAMESState = FieldStatus.Blocked;
            }
        }

        /// <summary>
        /// Parses the edited text into modbusHeader and marks the field Changed. If the text equals
        /// the value recorded on Enter, the field goes back to Unblocked and no write is queued.
        /// </summary>
        private void Txt_Leave(object sender, EventArgs e)
        {
            // While the module is paused, nothing is stored. The field's state stays as Txt_Enter
            // set it.
            if (ModbusModule.Paused) return;

            if ((sender as TextBox).Name.StartsWith("modbus"))
            {
                // oldValue is a single field shared by all controls, so this comparison relies on
                // Enter and Leave running in pairs for the same control.
                if (oldValue != modbusAddressTxt.Text)
                {
                    ushort value;
                    // Text that does not parse as a ushort, including empty text, stores 0. Values
                    // above 255 are kept whole. For example, typing 300 with radioButton2 checked
                    // stores 300 | 32768 = 33068.
                    if (ushort.TryParse(modbusAddressTxt.Text, out value))
                    {
                        ModbusModule.modbusHeader.ADDR_DIP_SWITCH = value;
                    }
                    else
                    {
                        ModbusModule.modbusHeader.ADDR_DIP_SWITCH = 0;
                    }

                    if (radioButton2.Checked)
                        ModbusModule.modbusHeader.ADDR_DIP_SWITCH |= 32768;

                    ModbusModule.modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Changed;
                }
                else
                {
                    // An unchanged value goes back to Unblocked, and nothing is queued for
                    // writing.
                    ModbusModule.modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Unblocked;
                }

            }

            if ((sender as TextBox).Name.StartsWith("response"))
            {
                // Empty or non-numeric text stores a reply delay of 0, and the field is still
                // marked Changed.
                if (oldValue != responseDelayTxt.Text)
                {
                    ushort value;
                    if (ushort.TryParse(responseDelayTxt.Text, out value))
                    {
                        ModbusModule.modbusHeader.REPLY_DELAY = value;
                    }
                    else
                    {
                        ModbusModule.modbusHeader.REPLY_DELAY = 0;
                    }
                    ModbusModule.modbusHeader.REPLY_DELAYState = FieldStatus.Changed;
                }
                else
                {
                    ModbusModule.modbusHeader.REPLY_DELAYState = FieldStatus.Unblocked;
                }
            }

            // The three counters parse as uint. A failed parse stores 0, so clearing a box and
            // leaving it queues a reset of that counter to zero.
            if ((sender as TextBox).Name.StartsWith("receivedFramesTxt"))
            {
                if (oldValue != receivedFramesTxt.Text)
                {
                    uint value;
                    if (uint.TryParse(receivedFramesTxt.Text, out value))
                    {
                        ModbusModule.modbusHeader.RECEIVED_FRAMES = value;
                    }
                    else
                    {
                        ModbusModule.modbusHeader.RECEIVED_FRAMES = 0;
                    }
                    ModbusModule.modbusHeader.RECEIVED_FRAMESState = FieldStatus.Changed;
                }
                else
                {
                    ModbusModule.modbusHeader.RECEIVED_FRAMESState = FieldStatus.Unblocked;
                }
            }

            if ((sender as TextBox).Name.StartsWith("receiverErrorFramesTxt"))
            {
                if (oldValue != receiverErrorFramesTxt.Text)
                {
                    uint value;
                    if (uint.TryParse(receiverErrorFramesTxt.Text, out value))
                    {
                        ModbusModule.modbusHeader.ERROR_FRAMES = value;
                    }
                    else
                    {
                        ModbusModule.modbusHeader.ERROR_FRAMES = 0;
                    }
                    ModbusModule.modbusHeader.ERROR_FRAMESState = FieldStatus.Changed;

                }
                else
                {
                    ModbusModule.modbusHeader.ERROR_FRAMESState = FieldStatus.Unblocked;
                }
            }

            if ((sender as TextBox).Name.StartsWith("transmittedFramesTxt"))
            {
                if (oldValue != transmittedFramesTxt.Text)
                {
                    uint value;
                    if (uint.TryParse(transmittedFramesTxt.Text, out value))
                    {
                        ModbusModule.modbusHeader.TRANSMITTED_FRAMES = value;
                    }
                    else
                    {
                        ModbusModule.modbusHeader.TRANSMITTED_FRAMES = 0;
                    }
                    ModbusModule.modbusHeader.TRANSMITTED_FRAMESState = FieldStatus.Changed;
                }
                else
                {
                    ModbusModule.modbusHeader.TRANSMITTED_FRAMESState = FieldStatus.Unblocked;
                }
            }

        }


        /// <summary>
        /// Blocks refreshes of the selected combo while it has focus and records the selected text,
        /// or null while an edit waits to be sent. When nothing is selected, SelectedItem is null,
        /// the exception is swallowed, and oldValue keeps its previous content. The "modbus" prefix
        /// here matches modbusTypeCmb.
        /// </summary>
        private void Cmb_Enter(object sender, EventArgs e)
        {
            if ((sender as ComboBox).Name.StartsWith("baudrate"))
            {
                try
                {
                    // SelectedItem.ToString() is the item text, so oldValue holds display text
                    // rather than the baud rate code.
                    oldValue = ModbusModule.modbusHeader.BAUD_RATEState == FieldStatus.Changed ? null : baudrateCmb.SelectedItem.ToString();
                }
                catch { }
                ModbusModule.modbusHeader.BAUD_RATEState = FieldStatus.Blocked;
            }
            // The prefixes "stop", "data" and "parity" match stopBitsCmb, dataBitsCmb and
            // parityCmb. Each block records its own field's text and blocks only that field.
            if ((sender as ComboBox).Name.StartsWith("stop"))
            {
                try
                {
                    oldValue = ModbusModule.modbusHeader.STOP_BITSState == FieldStatus.Changed ? null : stopBitsCmb.SelectedItem.ToString();
                }
                catch { }
                ModbusModule.modbusHeader.STOP_BITSState = FieldStatus.Blocked;
            }
            if ((sender as ComboBox).Name.StartsWith("data"))
            {
                try
                {
                    oldValue = ModbusModule.modbusHeader.DATA_BITSState == FieldStatus.Changed ? null : dataBitsCmb.SelectedItem.ToString();
                }
                catch { }
                ModbusModule.modbusHeader.DATA_BITSState = FieldStatus.Blocked;
            }
            if ((sender as ComboBox).Name.StartsWith("parity"))
            {
                try
                {
                    oldValue = ModbusModule.modbusHeader.PARITY_BITSState == FieldStatus.Changed ? null : parityCmb.SelectedItem.ToString();
                }
                catch { }
                ModbusModule.modbusHeader.PARITY_BITSState = FieldStatus.Blocked;
            }
            // If the wired combo is not a ComboBox, the as cast gives null and the .Name lookups
            // throw before any state is set.
            if ((sender as ComboBox).Name.StartsWith("modbus"))
            {
                try
                {
                    oldValue = ModbusModule.modbusHeader.MODBUS_CFGState == FieldStatus.Changed ? null : modbusTypeCmb.SelectedItem.ToString();
                }
                catch { }
                ModbusModule.modbusHeader.MODBUS_CFGState = FieldStatus.Blocked;
            }
        }
    }
}
