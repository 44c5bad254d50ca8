/*
 * Saves the selected module's settings to an XML file and drives the control panel tab: pausing
 * and resuming the module, sending settings to it, restoring them and picking a module type by
 * hand while no USB device is found. Each action branches on ModbusModule.modbusHeader.type, which
 * the offline combo can set and which decides the module class and tab page used. PauseModule
 * keeps ModbusModule.Paused, the connection icon and the enabled state of the read and send
 * buttons in step with USBStatusValue. Sending and restoring both end by calling
 * PauseModule(false), so the read and send buttons are usable again only after the module is
 * paused again.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics; // Do uruchamiania przegladarki systemowej
using System.Drawing;


using System.Windows.Forms;

using EVMEMEX.ModulyModbus.Konfigurator.Modules;

namespace EVMEMEX.ModulyModbus.Konfigurator {
	public partial class Konfigurator : Form {
		#region formularz główny
		/// <summary>
		/// Writes the module's settings and the transmission settings to an XML file the user
		/// picks.
		/// </summary>
		void SaveButton_Click (object sender, EventArgs e) {
			// An unknown module type has no settings writer, so the user is warned and no dialog
			// opens.
			if (ModbusModule.modbusHeader.type == ModbusModuleType.Unknown) {
				MessageBox.Show (_ ("MSG_UNKNOWN_MODULE"), _ ("MSG_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return;
			}
			// RestoreDirectory puts the process's current directory back after the dialog closes,
			// so a chosen folder doesn't change later relative paths.
			SaveFileDialog saveFileDialog1 = new SaveFileDialog () {
				Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*",
				FilterIndex = 1,
				RestoreDirectory = true
			};
			if (saveFileDialog1.ShowDialog () == DialogResult.OK) {
				Stream FileStream;
				// Nothing is written if OpenFile returns null.
				if ((FileStream = saveFileDialog1.OpenFile ()) != null) {
					// Fragment conformance lets the module settings and the transmission settings
					// be written as separate top-level elements with no common root. CloseOutput
					// is true, so the writer closes the file stream with itself, also when a
					// module's settings throw.
					XmlWriterSettings cSettings = new XmlWriterSettings () {
						ConformanceLevel = ConformanceLevel.Fragment,
						NewLineOnAttributes = true,
						Indent = true,
						CloseOutput = true
					};
					using XmlWriter writer = XmlWriter.Create (FileStream, cSettings);
					// Each case writes the module's own element first and the transmission element
					// after it, so a saved file holds two top-level elements in that order.
					// Aliases such as MMT_16O and SDM_16O share one settings writer. A type with
					// no case writes nothing and leaves an empty file.
					switch (ModbusModule.modbusHeader.type) {
						case ModbusModuleType.MMT_16O:
						case ModbusModuleType.SDM_16O:
							MOD16DO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_6RO:
						case ModbusModuleType.SDM_6RO:
							MOD6RO.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_16RO:
						case ModbusModuleType.SDM_16RO:
							MOD16RO.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_8TR:
							MOD8TO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_4DO:
							MOD4DO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_1AO:
							MOD1AO.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_8AO:
						case ModbusModuleType.SDM_8AO:
							MOD8AO.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_16I:
						case ModbusModuleType.MMT_16IM:
						case ModbusModuleType.SDM_16I:
						case ModbusModuleType.SDM_16IM:
							MOD16DI.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_4DI:
						case ModbusModuleType.MMT_4DIM:
							MOD4DI.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_8I8RO:
							MOD8DI8RO.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_8I8O:
						case ModbusModuleType.MMT_8I8TR:
						case ModbusModuleType.SDM_8I8O:
						case ModbusModuleType.MMT_FBD_8I8O:
							MOD8DI8DO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_2I2O:
							MOD2I2O.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_8AI:
						case ModbusModuleType.MMT_8AIL:
						case ModbusModuleType.SDM_8AI:
							MOD8AI2DO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_1AI:
							MOD1AI.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_6TE:
						case ModbusModuleType.SDM_6TE:
							MOD6TI.writeConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_1TE:
							MOD1TI1DO.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
						case ModbusModuleType.MMT_ETH:
							MODETH.WriteConfiguration (writer);
							WriteTransmissionConfig (writer);
							break;
					}
					// Flush before Close so buffered XML reaches the stream, which the writer then
					// closes.
					writer.Flush ();
					writer.Close ();
					FileStream.Close ();
				}
			}
		}
#endregion
		#region zakładka Panel Sterowania
		/// <summary>
		/// Sets the paused flag and updates the connection icon, the read and send buttons and the
		/// device combo to match it and the USB state.
		/// </summary>
		void PauseModule (bool isPaused) {
			ModbusModule.Paused = isPaused;
			/* zainicjalizowany lub nie, blokuje konieczność aczytywania urządzenia*/
			if (isPaused == false && USBStatusValue == USBStatusType.Connected) {
				connectionButton.BackgroundImage = Properties.Resources.online;
			} else {
				connectionButton.BackgroundImage = Properties.Resources.offline;
			}

			// With no known module type or no USB device there is nothing to read from or send to,
			// so both buttons stay disabled whatever isPaused says.
			if (ModbusModule.modbusHeader.type == ModbusModuleType.Unknown || USBStatusValue == USBStatusType.NotFound) {
				connectButton.Enabled = false;
				sendToDevice.Enabled = false;

				connectButton.BackgroundImage = Properties.Resources.downarrow_inactive;
				sendToDevice.BackgroundImage = Properties.Resources.uparrow_inactive;
			} else {
				// Reading and sending are allowed only while the module is paused; once it is
				// unpaused both buttons turn inactive.
				connectButton.Enabled = isPaused;
				sendToDevice.Enabled = isPaused;
				connectButton.BackgroundImage = isPaused ? Properties.Resources.reload : Properties.Resources.downarrow_inactive;
				sendToDevice.BackgroundImage = isPaused ? Properties.Resources.uparrow : Properties.Resources.uparrow_inactive;
			}
			// The combo is usable only with no USB device, the same case in which
			// OfflineDeviceCombo_SelectedIndexChanged acts.
			currentDeviceCombo.Enabled = USBStatusValue == USBStatusType.NotFound;
		}
		/// <summary>
		/// Sends the module's controls, then the transmission controls, and finally unpauses the
		/// module.
		/// </summary>
		void SendToDevice_Click (object sender, EventArgs e) {
			switch (ModbusModule.modbusHeader.type) {
				case ModbusModuleType.MMT_16O:
				case ModbusModuleType.SDM_16O:
					MOD16DO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_6RO:
				case ModbusModuleType.SDM_6RO:
					MOD6RO.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_16RO:
				case ModbusModuleType.SDM_16RO:
					MOD16RO.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_8TR:
					MOD8TO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_4DO:
					MOD4DO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_1AO:
					MOD1AO.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_8AO:
				case ModbusModuleType.SDM_8AO:
					MOD8AO.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_16I:
				case ModbusModuleType.MMT_16IM:
				case ModbusModuleType.SDM_16I:
				case ModbusModuleType.SDM_16IM:
					MOD16DI.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_4DI:
				case ModbusModuleType.MMT_4DIM:
					MOD4DI.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_8I8O:
				case ModbusModuleType.MMT_8I8TR:
				case ModbusModuleType.SDM_8I8O:
				case ModbusModuleType.MMT_FBD_8I8O:
					MOD8DI8DO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_8I8RO:
					MOD8DI8RO.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_2I2O:
					MOD2I2O.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_8AI:
				case ModbusModuleType.MMT_8AIL:
				case ModbusModuleType.SDM_8AI:
					MOD8AI2DO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_1AI:
					MOD1AI.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_6TE:
				case ModbusModuleType.SDM_6TE:
					MOD6TI.writeModuleControls ();
					break;
				case ModbusModuleType.MMT_1TE:
					MOD1TI1DO.WriteModuleControls ();
					break;
				case ModbusModuleType.MMT_ETH:
					MODETH.WriteModuleControls ();
					break;
				// An unknown or unlisted type shows an error and returns before the transmission
				// controls are written and before PauseModule(false), so the module stays paused.
				default:
					MessageBox.Show (_ ("MSG_ON_SEND_ERROR"), _ ("MSG_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
			}
			WriteTransmissionControls ();
			PauseModule (false);
		}
		/// <summary>
		/// Runs RestoreTransmissionControls, then unpauses the module; the call order is kept so
		/// the restore runs first.
		/// </summary>
		void ConnectButton_Click (object sender, EventArgs e) {
			RestoreTransmissionControls ();
			PauseModule (false);
		}
		/// <summary>
		/// Picks a module type by hand when no USB device is found, and leaves only its tab page
		/// with the info and transmission pages.
		/// </summary>
		void OfflineDeviceCombo_SelectedIndexChanged (object sender, EventArgs e) {
			if (USBStatusValue != USBStatusType.NotFound)
				return;
			// Any exception below ends the handler with no message, and the header type may
			// already have been changed by then.
			try {
				TabPage tp = null;
				// Index 0 and any index past 17 give Unknown and leave tp null. For example, index
				// 11 gives MMT_4DI, tabPageMOD4DI and radioButton1 disabled.
				switch ((sender as ComboBox).SelectedIndex) {
					case 1:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_8I8O;
						tp = tabPageMOD8DI8DO;
						radioButton1.Enabled = true;
						break;
					case 2:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_8I8RO;
						tp = tabPageMOD8DI8RO;
						radioButton1.Enabled = true;
						break;
					case 3:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_16I;
						tp = tabPageMOD16DI;
						radioButton1.Enabled = true;
						break;
					case 4:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_16O;
						tp = tabPageMOD16DO;
						radioButton1.Enabled = true;
						break;
					case 5:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_6RO;
						tp = tabPageMOD6RO;
						radioButton1.Enabled = true;
						break;
					case 6:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_16RO;
						tp = tabPageMOD16RO;
						radioButton1.Enabled = true;
						break;
					case 7:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_6TE;
						tp = tabPageMOD6TI;
						radioButton1.Enabled = true;
						break;
					case 8:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_8AI;
						tp = tabPageMOD8AI2DO;
						radioButton1.Enabled = true;
						break;
					case 9:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_8AO;
						tp = tabPageMOD8AO;
						radioButton1.Enabled = true;
						break;
					case 10:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_8TR;
						tp = tabPageMOD8TO;
						radioButton1.Enabled = true;
						break;
					case 11:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_4DI;
						tp = tabPageMOD4DI;
						radioButton1.Enabled = false;
						break;
					case 12:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_4DO;
						tp = tabPageMOD4DO;
						radioButton1.Enabled = false;
						break;
					case 13:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_2I2O;
						tp = tabPageMOD2I2O;
						radioButton1.Enabled = false;
						break;
					case 14:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_1TE;
						tp = tabPageMOD1TI1DO;
						radioButton1.Enabled = false;
						break;
					case 15:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_1AI;
						tp = tabPageMOD1AI;
						radioButton1.Enabled = false;
						break;
					case 16:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_1AO;
						tp = tabPageMOD1AO;
						radioButton1.Enabled = false;
						break;
					case 17:
						ModbusModule.modbusHeader.type = ModbusModuleType.MMT_ETH;
						tp = tabPageMODETH;
						radioButton1.Enabled = true;
						break;
					default:
						ModbusModule.modbusHeader.type = ModbusModuleType.Unknown;
						break;
				}

				/* jeżeli jest wymagana pierwsza identyfikacja - wszystkie inne zakładki z wyjątkiem 
				   transmisji i informacji mają być wyłączone */
				firstRecognition = true;
				// Invoke runs the page changes on the thread that owns tabControl1.
				tabControl1.Invoke (new Action (() => {
					// A previous selection may have removed module pages. Each missing page goes
					// back at its fixed index, walking from 0 to 16 so lower indices are already
					// filled when a later page is inserted.
					if (!tabControl1.TabPages.Contains (tabPageMOD8DI8DO))
						tabControl1.TabPages.Insert (0, tabPageMOD8DI8DO);
					if (!tabControl1.TabPages.Contains (tabPageMOD8DI8RO))
						tabControl1.TabPages.Insert (1, tabPageMOD8DI8RO);
					if (!tabControl1.TabPages.Contains (tabPageMOD16DI))
						tabControl1.TabPages.Insert (2, tabPageMOD16DI);
					if (!tabControl1.TabPages.Contains (tabPageMOD16DO))
						tabControl1.TabPages.Insert (3, tabPageMOD16DO);
					if (!tabControl1.TabPages.Contains (tabPageMOD6RO))
						tabControl1.TabPages.Insert (4, tabPageMOD6RO);
					if (!tabControl1.TabPages.Contains (tabPageMOD16RO))
						tabControl1.TabPages.Insert (5, tabPageMOD16RO);
					if (!tabControl1.TabPages.Contains (tabPageMOD6TI))
						tabControl1.TabPages.Insert (6, tabPageMOD6TI);
					if (!tabControl1.TabPages.Contains (tabPageMOD8AI2DO))
						tabControl1.TabPages.Insert (7, tabPageMOD8AI2DO);
					if (!tabControl1.TabPages.Contains (tabPageMOD8AO))
						tabControl1.TabPages.Insert (8, tabPageMOD8AO);
					if (!tabControl1.TabPages.Contains (tabPageMOD8TO))
						tabControl1.TabPages.Insert (9, tabPageMOD8TO);
					if (!tabControl1.TabPages.Contains (tabPageMOD4DI))
						tabControl1.TabPages.Insert (10, tabPageMOD4DI);
					if (!tabControl1.TabPages.Contains (tabPageMOD4DO))
						tabControl1.TabPages.Insert (11, tabPageMOD4DO);
					if (!tabControl1.TabPages.Contains (tabPageMOD2I2O))
						tabControl1.TabPages.Insert (12, tabPageMOD2I2O);
					if (!tabControl1.TabPages.Contains (tabPageMOD1TI1DO))
						tabControl1.TabPages.Insert (13, tabPageMOD1TI1DO);
					if (!tabControl1.TabPages.Contains (tabPageMOD1AI))
						tabControl1.TabPages.Insert (14, tabPageMOD1AI);
					if (!tabControl1.TabPages.Contains (tabPageMOD1AO))
						tabControl1.TabPages.Insert (15, tabPageMOD1AO);
					if (!tabControl1.TabPages.Contains (tabPageMODETH))
						tabControl1.TabPages.Insert (16, tabPageMODETH);

					if (tp != null) {
						// The pages are copied first because removing pages from the live
						// collection while enumerating it would break the enumeration.
						foreach (TabPage tabPage in new System.Collections.ArrayList (tabControl1.TabPages)) {
							// The info and transmission pages always stay, next to the chosen
							// module page.
							if (tabPage != tp && tabPage != tabPageInfo && tabPage != tabPageTransmisja) {
								tabControl1.TabPages.Remove (tabPage);
							}
						}
					} else {
						// With no module chosen, every module page stays and the info page is
						// selected.
						tp = tabPageInfo;
					}
					tabControl1.SelectedTab = tp;
					// Mono keeps a page's visibility when the pages around the selection move, so only tp is shown here.
					foreach (Control page in tabControl1.TabPages) page.Visible = page == tp;
				}));
			} catch {
			}
		}
		/// <summary>
		/// Opens the first branded link.
		/// </summary>
		void LinkLabel1_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e) {
			// With .NET Framework defaults the shell opens the destination, so a link goes to the
			// default browser.
			// Mono throws where no program can open the destination; the window goes on.
			try { Process.Start (new ProcessStartInfo (Branding.Link1Destination)); } catch (System.ComponentModel.Win32Exception) { }
		}
		/// <summary>
		/// Sets both link texts from Branding and uses the icon tied to the running executable as
		/// the window icon.
		/// </summary>
		void Konfigurator_Load (object sender, EventArgs e) {
			linkLabel1.Text = Branding.Link1Label;
			linkLabel2.Text = Branding.Link2Label;
			Icon = System.Drawing.Icon.ExtractAssociatedIcon (Application.ExecutablePath);
		}
		/// <summary>
		/// Opens the second branded link the same way as the first.
		/// </summary>
		void linkLabel2_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e) {
			// Mono throws where no program can open the destination; the window goes on.
			try { Process.Start (new ProcessStartInfo (Branding.Link2Destination)); } catch (System.ComponentModel.Win32Exception) { }
		}
		#endregion
		#region Ogólne
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing) {
			// Components are disposed only on an explicit Dispose, not from a finalizer, where
			// other managed objects may already be gone.
			if (disposing) {
				if (components != null) {
					components.Dispose ();
				}
			}
			// The base Form releases its own window and control resources in both cases.
			base.Dispose (disposing);
		}
		#endregion
	}
}
