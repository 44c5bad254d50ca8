/*
 * Talks over USB HID to one attached Modbus module, keeps a shared header of its serial settings
 * and frame counters in step with the device, and can reflash the module's firmware. After the
 * device arrives, a BackgroundWorker loops through these steps: wait while paused, read the header
 * and frame counters, write back any header fields marked Changed, then run the read and write
 * routines for the recognised module type. ReadDevice and WriteDevice each send one report and
 * block until the HID receive callback stores the reply in receivedData and signals
 * receiveDataWait. When the header reports a boot type, the worker's DoWork handler is swapped to
 * the flashing routine, and it is swapped back when that routine completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EVMEMEX.Boards;
using EVMEMEX.USBHid;
using static EVMEMEX.ModulyModbus.Konfigurator.Konfigurator;

namespace EVMEMEX.ModulyModbus.Konfigurator.Modules {
	/// <summary>
	/// All register traffic goes through ReadDevice and WriteDevice. Each call blocks for up to 3
	/// s, so calls are meant to come from the worker thread rather than the UI.
	/// </summary>
	public class ModbusModule {

		#region Components
		/// <summary>
		/// Matched on the vendor and product ids set in the constructor; every report is sent
		/// through its SpecifiedDevice.
		/// </summary>
		private EVMEMEX.USBHid.USBHid usbHidPort;
		/// <summary>
		/// Its DoWork handler is either BackgroundReader_DoWork or Update_DoWork, never both;
		/// Worker_startUpdate and Update_Interrupted move it between the two.
		/// </summary>
		public ExtendedBackgroundWorker backgroundReader;
		/// <summary>
		/// Must be assigned before the update handlers or Clear run, since they look up controls on
		/// it by name.
		/// </summary>
		public Konfigurator k;
		public ModbusModuleType ModuleType { get; private set; }
		#endregion

		#region Event and delegates
		/// <summary>
		/// Reader events are raised inside DoWork, so they run on the BackgroundWorker's
		/// thread-pool thread; a handler that touches controls must marshal to the UI thread
		/// itself.
		/// </summary>
		public event EventHandler OnSpecifiedDeviceArrived;
		public event EventHandler OnSpecifiedDeviceRemoved;
		public event ModbusModuleRecognizedTypeEventHandler OnModbusModuleRecognizedType;
		public event ModbusModuleRead8DI8DOEventHandler OnModbusModuleRead8DI8DO;
		public event ModbusModuleRead8DI8ROEventHandler OnModbusModuleRead8DI8RO;
		public event ModbusModuleRead16DIEventHandler OnModbusModuleRead16DI;
		public event ModbusModuleRead16DOEventHandler OnModbusModuleRead16DO;
		public event ModbusModuleRead6ROEventHandler OnModbusModuleRead6RO;
		public event ModbusModuleRead16ROEventHandler OnModbusModuleRead16RO;
		public event ModbusModuleRead6TIEventHandler OnModbusModuleRead6TI;
		public event ModbusModuleRead8AI2DOEventHandler OnModbusModuleRead8AI2DO;
		public event ModbusModuleRead8AOEventHandler OnModbusModuleRead8AO;
		public event ModbusModuleRead8TOEventHandler OnModbusModuleRead8TO;
		public event ModbusModuleRead4DIEventHandler OnModbusModuleRead4DI;
		public event ModbusModuleRead4DOEventHandler OnModbusModuleRead4DO;
		public event ModbusModuleRead2I2OEventHandler OnModbusModuleRead2I2O;
		public event ModbusModuleRead1TI1DOEventHandler OnModbusModuleRead1TI1DO;
		public event ModbusModuleRead1AIEventHandler OnModbusModuleRead1AI;
		public event ModbusModuleRead1AOEventHandler OnModbusModuleRead1AO;
		public event ModbusModuleReadETHEventHandler OnModbusModuleReadETH;
		#endregion
		/// <summary>
		/// Static, so it pauses the loop of every instance; the worker polls it every 100 ms.
		/// </summary>
		private static volatile bool isPaused = false;

		/// <summary>
		/// Set true only while the worker sits in the pause loop and cleared as soon as it leaves,
		/// so other code can tell whether a cycle may be in progress.
		/// </summary>
		public static volatile bool idleMode = false;
		/// <summary>
		/// Handshake between the HID receive callback and ReadDevice/WriteDevice. Each of them
		/// resets it before sending so that a stale reply cannot satisfy the wait.
		/// </summary>
		private AutoResetEvent receiveDataWait = new AutoResetEvent(false);
		/// <summary>
		/// 65 bytes, matching the largest payload: 7 header bytes plus 58 data bytes.
		/// </summary>
		private byte[] receivedData = new byte[65];

		public static bool Paused {
			get {
				return isPaused;
			}
			set {
				isPaused = value;
			}
		}

		public ModbusModule () {
			usbHidPort = new EVMEMEX.USBHid.USBHid () { ProductId = 0x0101, VendorId = 0x1FC9 }; //hid device, VID, PID
			usbHidPort.OnDeviceArrived += UsbHidPort_OnDeviceArrived;
			usbHidPort.OnDeviceRemoved += UsbHidPort_OnDeviceRemoved;
			usbHidPort.OnDataRecieved += UsbHidPort_OnDataRecieved;
			usbHidPort.OnSpecifiedDeviceArrived += UsbHidPort_OnSpecifiedDeviceArrived;
			usbHidPort.OnSpecifiedDeviceRemoved += UsbHidPort_OnSpecifiedDeviceRemoved;

			backgroundReader = new ExtendedBackgroundWorker () { WorkerSupportsCancellation = true };
			backgroundReader.DoWork += BackgroundReader_DoWork;
			ModuleType = ModbusModuleType.Unknown;
			// The loop starts paused, so after the device arrives nothing is read until some other
			// code clears Paused.
			Paused = true;
		}

		/// <summary>
		/// Hides the update button, label and progress bar. Controls.Find searches all children,
		/// and indexing [0] throws if a control with that name is missing.
		/// </summary>
		private void Clear (object sender, EventArgs e) {
			(k.Controls.Find ("button1", true) [0] as Button).Visible = false;
			(k.Controls.Find ("label1", true) [0] as Label).Visible = false;
			(k.Controls.Find ("progressBar1", true) [0] as ProgressBar).Visible = false;
		}

		public void CheckDevicePresent () {
			usbHidPort.CheckDevicePresent ();
		}

		private void UsbHidPort_OnSpecifiedDeviceRemoved (object sender, EventArgs e) {
			ModuleType = ModbusModuleType.Unknown;
			OnSpecifiedDeviceRemoved?.Invoke (this, new EventArgs ());
			// The Unknown type is set before subscribers are told, so a handler that reads
			// ModuleType already sees the device as gone.
			backgroundReader.StopImmediately ();
		}

		private void UsbHidPort_OnSpecifiedDeviceArrived (object sender, EventArgs e) {
			OnSpecifiedDeviceArrived?.Invoke (this, new EventArgs ());
			// Starts the polling loop. RunWorkerAsync throws if the worker is still busy from an
			// earlier arrival.
			backgroundReader.RunWorkerAsync ();
		}

		/// <summary>
		/// Byte 1 of each report is the command code. Only code 2 replies are kept. The whole
		/// report is copied into receivedData, and then the waiting ReadDevice or WriteDevice is
		/// released.
		/// </summary>
		private void UsbHidPort_OnDataRecieved (object sender, DataRecievedEventArgs args) {
			switch (args.data [1]) {
				case 0: //NOP
					break;
				case 2: //write or respond usual data
					Array.Copy (args.data, receivedData, args.data.Length);
					receiveDataWait.Set ();
					break;
				case 3: //write or respond to begin programming bootloader
				case 4: //write to program bootloader
				case 17://response to finish programming bootloader
					break;
			}
		}

		private void UsbHidPort_OnDeviceRemoved (object sender, EventArgs e) {
		}

		private void UsbHidPort_OnDeviceArrived (object sender, EventArgs e) {
		}

		public void RegisterHandle (IntPtr Handle) {
			usbHidPort.RegisterHandle (Handle);
		}

		public void ParseMessages (ref Message m) {
			usbHidPort.ParseMessages (ref m);
		}

		/// <summary>
		/// Returns up to 58 bytes read from the device at address, or null on a 3 s timeout or any
		/// exception, for example when no device is attached. Request layout: byte 1 = 2, bytes 2–5
		/// = address, bytes 6–7 = length with 0x80 ORed in. For example, ReadDevice(0x0040, 12)
		/// sends 40 00 00 00 at index 2 and 8C 00 at index 6. The reply data starts at index 7.
		/// </summary>
		public byte[] ReadDevice (uint address, byte length) {
			try {
				byte[] data = new byte[usbHidPort.SpecifiedDevice.OutputReportLength];
				data [1] = 2;
				BitConverter.GetBytes (address).CopyTo (data, 2);
				// 58 is the most that fits after the 7-byte prefix in the 65-byte receive buffer,
				// so the copy below stays in bounds.
				if (length > 58)
					length = 58;
				byte[] retval = new byte[length];
				BitConverter.GetBytes ((short) (length | 0x80)).CopyTo (data, 6);
				receiveDataWait.Reset ();
				usbHidPort.SpecifiedDevice.SendData (data);
				if (!receiveDataWait.WaitOne (3000))
					return null;
				Array.Copy (receivedData, 7, retval, 0, length);
				return retval;
			} catch { return null; };
		}

		/// <summary>
		/// Writes up to 58 bytes and returns true only if the device echoes the request. A null
		/// data reaches data.Length inside the try, so it also ends in false. The length goes into
		/// bytes 6–7, but the payload copied from index 7 overwrites the length's high byte; that
		/// byte is always 0 because the length is at most 58.
		/// </summary>
		public bool WriteDevice (uint address, byte[] data) {
			if (data != null && data.Length > 58)
				return false;
			try {
				byte[] send = new byte[usbHidPort.SpecifiedDevice.OutputReportLength];
				send [1] = 2;
				BitConverter.GetBytes (address).CopyTo (send, 2);
				BitConverter.GetBytes ((short) data.Length).CopyTo (send, 6);
				Array.Copy (data, 0, send, 7, data.Length);
				receiveDataWait.Reset ();
				usbHidPort.SpecifiedDevice.SendData (send);
				if (!receiveDataWait.WaitOne (3000))
					return false;
				// The echoed length carries the 0x80 flag, so it is set here before comparing.
				// Bytes 1 to data.Length+6 must match. For a 2-byte write that is indices 1..8:
				// command, address, flagged length and the payload. Byte 0 is not compared.
				send [6] |= 0x80;
				for (uint i = 1; i < data.Length + 7; i++) {
					if (receivedData [i] != send [i])
						return false;
				}
				return true;
			} catch { return false; };
		}

		/// <summary>
		/// Setting e.Cancel makes RunWorkerCompleted report the run as cancelled. Both
		/// Worker_startUpdate and BackgroundReader_RunWorkerCompleted rely on the worker actually
		/// finishing after CancelAsync.
		/// </summary>
		private bool CheckCancel (object sender, DoWorkEventArgs e) {
			var worker = (BackgroundWorker) sender;
			if (worker.CancellationPending == true) {
				e.Cancel = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Static and shared with the UI. Each field has a State: Unblocked fields are refreshed
		/// from the device, and Changed fields are written to it by SendModbusHeader.
		/// </summary>
		public static ModbusHeader modbusHeader = new ModbusHeader ();

		/// <summary>
		/// Main polling loop. Cancellation is checked only at the top of each pass, so a pass that
		/// has already started always finishes its reads and writes.
		/// </summary>
		private void BackgroundReader_DoWork (object sender, DoWorkEventArgs e) {
			var worker = sender as BackgroundWorker;
			while (true) {
				if (CheckCancel (sender, e))
					break;
				idleMode = false;
				while (isPaused) {
					System.Threading.Thread.Sleep (100);
					idleMode = true;
				}
				idleMode = false;
				#region Wczytanie Header
				
				// Header layout is 14 bytes from address 0: type, firmware version, then the
				// serial settings decoded by ParseModbusHeader. If the read fails, ModuleType
				// keeps its previous value for this pass.
				var data = ReadDevice (0x0000, 14);
				if (data != null) {
					ParseModbusHeader (data);
					OnModbusModuleRecognizedType?.Invoke (this, modbusHeader);

					// Relies on every boot type in the enum being at or after MMT_8I8O_BOOT. The
					// flashing routine is hooked to the completion event and a cancel is
					// requested; the rest of this pass still runs, and the loop exits at the next
					// CheckCancel.
					if (ModuleType >= ModbusModuleType.MMT_8I8O_BOOT) {
						worker.RunWorkerCompleted += Worker_startUpdate;
						worker.CancelAsync ();
					}
				}
				// Three 32-bit frame counters at 0x40, 0x44 and 0x48, the same addresses
				// SendModbusHeader writes.
				data = ReadDevice (0x0040, 12);
				if (data != null) {
					ParseModbusFrames (data);
					OnModbusModuleRecognizedType?.Invoke (this, modbusHeader);
				}

				// Runs after the reads so that user edits made since the last pass are written out
				// before the type-specific I/O.
				SendModbusHeader ();
				#endregion

				#region SwitchType, update Moduł
				// First reads the type-specific block, then raises its event with the decoded
				// data. Boot and Unknown types match no case, so nothing happens for them.
				switch (ModuleType) {
					case ModbusModuleType.MMT_FBD_8I8O:
					case ModbusModuleType.SDM_8I8O:
					case ModbusModuleType.MMT_8I8O:
					case ModbusModuleType.MMT_8I8TR:
						MOD8DI8DO.Read8DI8DOModule (this);
						OnModbusModuleRead8DI8DO?.Invoke (this, MOD8DI8DO.Data);
						break;
					case ModbusModuleType.MMT_8I8RO:
						MOD8DI8RO.read8DI8ROModule (this);
						OnModbusModuleRead8DI8RO?.Invoke (this, MOD8DI8RO.Data);
						break;
					case ModbusModuleType.SDM_16I:
					case ModbusModuleType.SDM_16IM:
					case ModbusModuleType.MMT_16I:
					case ModbusModuleType.MMT_16IM:
						MOD16DI.Read16DIModule (this);
						OnModbusModuleRead16DI?.Invoke (this, MOD16DI.Data);
						break;
					case ModbusModuleType.SDM_16O:
					case ModbusModuleType.MMT_16O:
						MOD16DO.Read16DOModule (this);
						OnModbusModuleRead16DO?.Invoke(this, MOD16DO.Data);
						break;
					case ModbusModuleType.SDM_6RO:
					case ModbusModuleType.MMT_6RO:
						MOD6RO.read6ROModule (this);
						OnModbusModuleRead6RO?.Invoke (this, MOD6RO.Data);
						break;
					case ModbusModuleType.SDM_6TE:
					case ModbusModuleType.MMT_6TE:
						MOD6TI.read6TIModule (this);
						OnModbusModuleRead6TI?.Invoke (this, MOD6TI.Data);
						break;
					case ModbusModuleType.SDM_16RO:
					case ModbusModuleType.MMT_16RO:
						MOD16RO.read16ROModule (this);
						OnModbusModuleRead16RO?.Invoke (this, MOD16RO.Data);
						break;
					case ModbusModuleType.SDM_8AI:
					case ModbusModuleType.MMT_8AIL:
					case ModbusModuleType.MMT_8AI:
						MOD8AI2DO.Read8AI2DOModule (this);
						OnModbusModuleRead8AI2DO?.Invoke (this, MOD8AI2DO.Data);
						break;
					case ModbusModuleType.SDM_8AO:
					case ModbusModuleType.MMT_8AO:
						MOD8AO.read8AOModule (this);
						OnModbusModuleRead8AO?.Invoke (this, MOD8AO.Data);
						break;
					case ModbusModuleType.MMT_8TR:
						MOD8TO.Read8TOModule (this);
						OnModbusModuleRead8TO?.Invoke (this, MOD8TO.Data);
						break;
					case ModbusModuleType.MMT_4DI:
					case ModbusModuleType.MMT_4DIM:
						MOD4DI.Read4DIModule (this);
						OnModbusModuleRead4DI?.Invoke (this, MOD4DI.Data);
						break;
					case ModbusModuleType.MMT_4DO:
						MOD4DO.Read4DOModule (this);
						OnModbusModuleRead4DO?.Invoke (this, MOD4DO.Data);
						break;
					case ModbusModuleType.MMT_2I2O:
						MOD2I2O.Read2I2OModule (this);
						OnModbusModuleRead2I2O?.Invoke (this, MOD2I2O.Data);
						break;
					case ModbusModuleType.MMT_1AI:
						MOD1AI.Read1AIModule (this);
						OnModbusModuleRead1AI?.Invoke (this, MOD1AI.Data);
						break;
					case ModbusModuleType.MMT_1AO:
						MOD1AO.read1AOModule (this);
						OnModbusModuleRead1AO?.Invoke (this, MOD1AO.Data);
						break;
					case ModbusModuleType.MMT_1TE:
						MOD1TI1DO.Read1TI1DOModule (this);
						OnModbusModuleRead1TI1DO?.Invoke (this, MOD1TI1DO.Data);
						break;
					case ModbusModuleType.MMT_ETH:
						MODETH.ReadETHModule (this);
						OnModbusModuleReadETH?.Invoke (this, MODETH.Data);
						break;
				}
				// Second pass over the same type grouping, writing pending outputs back. Adding a
				// module type requires matching cases in both switches.
				switch (ModuleType) {
					case ModbusModuleType.MMT_FBD_8I8O:
					case ModbusModuleType.SDM_8I8O:
					case ModbusModuleType.MMT_8I8O:
					case ModbusModuleType.MMT_8I8TR:
						MOD8DI8DO.Write8DI8DOModule (this);
						break;
					case ModbusModuleType.MMT_8I8RO:
						MOD8DI8RO.write8DI8ROModule (this);
						break;
					case ModbusModuleType.SDM_16I:
					case ModbusModuleType.SDM_16IM:
					case ModbusModuleType.MMT_16I:
					case ModbusModuleType.MMT_16IM:
						MOD16DI.Write16DIModule (this);
						break;
					case ModbusModuleType.SDM_16O:
					case ModbusModuleType.MMT_16O:
						MOD16DO.Write16DOModule (this);
						break;
					case ModbusModuleType.SDM_6RO:
					case ModbusModuleType.MMT_6RO:
						MOD6RO.write6ROModule (this);
						break;
					case ModbusModuleType.SDM_6TE:
					case ModbusModuleType.MMT_6TE:
						MOD6TI.write6TIModule (this);
						break;
					case ModbusModuleType.SDM_16RO:
					case ModbusModuleType.MMT_16RO:
						MOD16RO.write16ROModule (this);
						break;
					case ModbusModuleType.SDM_8AI:
					case ModbusModuleType.MMT_8AIL:
					case ModbusModuleType.MMT_8AI:
						MOD8AI2DO.Write8AI2DOModule (this);
						break;
					case ModbusModuleType.SDM_8AO:
					case ModbusModuleType.MMT_8AO:
						MOD8AO.write8AOModule (this);
						break;
					case ModbusModuleType.MMT_8TR:
						MOD8TO.Write8TOModule (this);
						break;
					case ModbusModuleType.MMT_4DI:
					case ModbusModuleType.MMT_4DIM:
						MOD4DI.Write4DIModule (this);
						break;
					case ModbusModuleType.MMT_4DO:
						MOD4DO.Write4DOModule (this);
						break;
					case ModbusModuleType.MMT_2I2O:
						MOD2I2O.Write2I2OModule (this);
						break;
					case ModbusModuleType.MMT_1AI:
						MOD1AI.Write1AIModule (this);
						break;
					case ModbusModuleType.MMT_1AO:
						MOD1AO.write1AOModule (this);
						break;
					case ModbusModuleType.MMT_1TE:
						MOD1TI1DO.Write1TI1DOModule (this);
						break;
					case ModbusModuleType.MMT_ETH:
						MODETH.WriteETHModule (this);
						break;
				}
				#endregion
			}

		}

		/// <summary>
		/// Runs when the polling loop stops after a boot type is seen. It shows the progress UI,
		/// unhooks itself so it runs once, and restarts the worker with Update_DoWork. The progress
		/// UI is driven by ProgressChanged, which is raised only while WorkerReportsProgress is
		/// true.
		/// </summary>
		private void Worker_startUpdate (object sender, RunWorkerCompletedEventArgs e) {
			(k.Controls.Find ("button1", true) [0] as Button).Visible = false;
			(k.Controls.Find ("label1", true) [0] as Label).Visible = true;
			(k.Controls.Find ("progressBar1", true) [0] as ProgressBar).Visible = true;
			backgroundReader.RunWorkerCompleted -= Worker_startUpdate;
			backgroundReader.WorkerReportsProgress = true;
			backgroundReader.DoWork -= BackgroundReader_DoWork;
			backgroundReader.DoWork += Update_DoWork;
			backgroundReader.RunWorkerAsync ();
		}


		/// <summary>
		/// Flashing routine. It sends command 3, picks the local firmware file by boot type, pads
		/// it to a multiple of 256 bytes and streams it in 32-byte command 4 reports, then sends
		/// command 17. Update_Interrupted is hooked first, so the normal loop is restored however
		/// this method ends.
		/// </summary>
		private void Update_DoWork (object sender, DoWorkEventArgs e) {
			var worker = sender as BackgroundWorker;
			worker.RunWorkerCompleted += Update_Interrupted;
			byte[] data = new byte[usbHidPort.SpecifiedDevice.OutputReportLength];
			data [1] = 3;
			usbHidPort.SpecifiedDevice.SendData (data);
			byte[] newModuleVersion = null;
			string path = null;
			switch (ModuleType) {
				case ModbusModuleType.MMT_8I8O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8I8O"))
						path = localFirmwares ["MMT_8I8O"].url;
					break;
				case ModbusModuleType.SDM_8I8O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_8I8O"))
						path = localFirmwares ["SDM_8I8O"].url;
					break;
				case ModbusModuleType.MMT_FBD_8I8O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_FBD_8I8O"))
						path = localFirmwares ["MMT_FBD_8I8O"].url;
					break;
				case ModbusModuleType.MMT_16I_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_16I"))
						path = localFirmwares ["MMT_16I"].url;
					break;
				case ModbusModuleType.SDM_16I_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_16I"))
						path = localFirmwares ["SDM_16I"].url;
					break;
				case ModbusModuleType.MMT_16IM_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_16IM"))
						path = localFirmwares ["MMT_16IM"].url;
					break;
				case ModbusModuleType.SDM_16IM_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_16IM"))
						path = localFirmwares ["SDM_16IM"].url;
					break;
				case ModbusModuleType.MMT_16O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_16O"))
						path = localFirmwares ["MMT_16O"].url;
					break;
				case ModbusModuleType.SDM_16O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_16O"))
						path = localFirmwares ["SDM_16O"].url;
					break;
				case ModbusModuleType.MMT_6RO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_6RO"))
						path = localFirmwares ["MMT_6RO"].url;
					break;
				case ModbusModuleType.SDM_6RO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_6RO"))
						path = localFirmwares ["SDM_6RO"].url;
					break;
				case ModbusModuleType.SDM_16RO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_16RO"))
						path = localFirmwares ["SDM_16RO"].url;
					break;
				case ModbusModuleType.MMT_16RO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_16RO"))
						path = localFirmwares ["MMT_16RO"].url;
					break;
				case ModbusModuleType.MMT_8TR_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8TR"))
						path = localFirmwares ["MMT_8TR"].url;
					break;
				case ModbusModuleType.MMT_8I8TR_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8I8TR"))
						path = localFirmwares ["MMT_8I8TR"].url;
					break;
				case ModbusModuleType.MMT_8I8RO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8I8RO"))
						path = localFirmwares ["MMT_8I8RO"].url;
					break;
				case ModbusModuleType.MMT_6TE_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_6TE"))
						path = localFirmwares ["MMT_6TE"].url;
					break;
				case ModbusModuleType.SDM_6TE_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_6TE"))
						path = localFirmwares ["SDM_6TE"].url;
					break;
				case ModbusModuleType.MMT_8AI_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8AI"))
						path = localFirmwares ["MMT_8AI"].url;
					break;
				case ModbusModuleType.SDM_8AI_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_8AI"))
						path = localFirmwares ["SDM_8AI"].url;
					break;
				case ModbusModuleType.MMT_8AIL_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8AIL"))
						path = localFirmwares ["MMT_8AIL"].url;
					break;
				case ModbusModuleType.MMT_8AO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_8AO"))
						path = localFirmwares ["MMT_8AO"].url;
					break;
				case ModbusModuleType.SDM_8AO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SDM_8AO"))
						path = localFirmwares ["SDM_8AO"].url;
					break;
				case ModbusModuleType.MMT_4DI_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_4DI"))
						path = localFirmwares ["MMT_4DI"].url;
					break;
				case ModbusModuleType.MMT_4DIM_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_4DIM"))
						path = localFirmwares ["MMT_4DIM"].url;
					break;
				case ModbusModuleType.MMT_4DO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_4DO"))
						path = localFirmwares ["MMT_4DO"].url;
					break;
				case ModbusModuleType.MMT_2I2O_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_2I2O"))
						path = localFirmwares ["MMT_2I2O"].url;
					break;
				case ModbusModuleType.MMT_1AI_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_1AI"))
						path = localFirmwares ["MMT_1AI"].url;
					break;
				case ModbusModuleType.MMT_1AO_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_1AO"))
						path = localFirmwares ["MMT_1AO"].url;
					break;
				case ModbusModuleType.MMT_1TE_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_1TE"))
						path = localFirmwares ["MMT_1TE"].url;
					break;
				case ModbusModuleType.STC9401_M_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("STC9401_M"))
						path = localFirmwares ["STC9401_M"].url;
					break;
				case ModbusModuleType.SPI9401_M_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("SPI9401_M"))
						path = localFirmwares ["SPI9401_M"].url;
					break;
				case ModbusModuleType.MMT_ETH_BOOT:
					if (Konfigurator.localFirmwares.ContainsKey ("MMT_ETH"))
						path = localFirmwares ["MMT_ETH"].url;
					break;
				// Unknown leaves path null; concatenating null gives just the firmware folder,
				// which File.Exists rejects, so nothing is sent beyond command 3. Any other
				// non-boot type returns right away.
				case ModbusModuleType.Unknown:
					break;
				default:
					return;
			}
			path = Branding.LocalFirmwareLocation + path;
			if (System.IO.File.Exists (path)) {
				int length = System.IO.File.ReadAllBytes (path).Length;
				// Rounds up to a whole 256-byte block, with zero padding. For example, 1000 bytes:
				// 1000 % 256 = 232, so the size is 3*256 + 256 = 1024. A 512-byte file stays 512.
				// A multiple of 256 is also a multiple of 32, so every 32-byte copy below stays in
				// bounds.
				newModuleVersion = new byte [((length % 256) == 0) ? length : ((length / 256) * 256) + 256];
				Array.Copy (System.IO.File.ReadAllBytes (path), newModuleVersion, System.IO.File.ReadAllBytes (path).Length);
				for (int i = 0; i < newModuleVersion.Length; i += 32) {
					data [1] = 4;
					data [2] = 32;
					// Offset format differs by target. The ETH bootloader gets a 4-byte offset at
					// bytes 3–6 with data from byte 7. Every other target gets only the offset's
					// low 16 bits at bytes 3–4, with data from byte 5.
					if (ModuleType != ModbusModuleType.MMT_ETH_BOOT) {
						BitConverter.GetBytes ((short) i).CopyTo (data, 3);
						Array.Copy (newModuleVersion, i, data, 5, 32);
					} else {
						BitConverter.GetBytes (i).CopyTo (data, 3);
						Array.Copy (newModuleVersion, i, data, 7, 32);
					}
					try {
						usbHidPort.SpecifiedDevice.SendData (data);
					} catch (Exception ex) {
						Console.Out.WriteLine ("ZŁAPAŁ ERORA: " + ex.ToString ());
						return;
					}
					// Percentage after this chunk. For a 1024-byte image the first chunk reports
					// 32*100/1024 = 3 and the last reports 100.
					backgroundReader.ReportProgress (((i + 32) * 100) / newModuleVersion.Length);
				}

				// Command 17 reuses the same buffer, so bytes 2 onward still hold the last chunk's
				// header and data.
				data [1] = 17;
				usbHidPort.SpecifiedDevice.SendData (data);
			}
		}

		/// <summary>
		/// Runs when Update_DoWork ends, whether it completed, returned early or threw. It hides
		/// the progress UI, unhooks itself, turns progress reporting off and restarts the normal
		/// polling loop. ModuleType is refreshed by the first header read of that loop.
		/// </summary>
		private void Update_Interrupted (object sender, RunWorkerCompletedEventArgs e) {
			(k.Controls.Find ("button1", true) [0] as Button).Visible = false;
			(k.Controls.Find ("label1", true) [0] as Label).Visible = false;
			(k.Controls.Find ("progressBar1", true) [0] as ProgressBar).Visible = false;
			backgroundReader.RunWorkerCompleted -= Update_Interrupted;
			backgroundReader.WorkerReportsProgress = false;
			backgroundReader.DoWork -= Update_DoWork;
			backgroundReader.DoWork += BackgroundReader_DoWork;
			backgroundReader.RunWorkerAsync ();
		}

		/// <summary>
		/// Expects the 14-byte block read from address 0. The firmware byte is in tenths, so 23
		/// becomes 2.3. A field is overwritten only while its State is Unblocked, so a pending edit
		/// is not lost before SendModbusHeader writes it.
		/// </summary>
		private void ParseModbusHeader (byte[] data) {
			modbusHeader.type = (ModbusModuleType) data [0];
			modbusHeader.firmwareVersion = (double) data [1] / 10;
			if(modbusHeader.ADDR_DIP_SWITCHState == FieldStatus.Unblocked)
				modbusHeader.ADDR_DIP_SWITCH = BitConverter.ToUInt16 (data, 2);
			if(modbusHeader.BAUD_RATEState == FieldStatus.Unblocked)
				modbusHeader.BAUD_RATE = BitConverter.ToUInt16 (data, 4);
			if(modbusHeader.DATA_BITSState == FieldStatus.Unblocked)
				modbusHeader.DATA_BITS = data [7];
			// Stop bits are at byte 6 and data bits at byte 7, the same order in which
			// SendModbusHeader packs the pair for address 0x0006.
			if(modbusHeader.STOP_BITSState == FieldStatus.Unblocked)
				modbusHeader.STOP_BITS = data [6];
			if(modbusHeader.PARITY_BITSState == FieldStatus.Unblocked)
				modbusHeader.PARITY_BITS = BitConverter.ToUInt16 (data, 8);
			if(modbusHeader.REPLY_DELAYState == FieldStatus.Unblocked)
				modbusHeader.REPLY_DELAY = BitConverter.ToUInt16 (data, 10);
			if(modbusHeader.MODBUS_CFGState == FieldStatus.Unblocked)
				modbusHeader.MODBUS_CFG = BitConverter.ToUInt16 (data, 12);
			// Set last, so ModuleType changes only after a header has been parsed in full.
			ModuleType = modbusHeader.type;
		}

		/// <summary>
		/// Expects the 12-byte block from 0x0040: received, error and transmitted frame counts as
		/// 32-bit values at offsets 0, 4 and 8.
		/// </summary>
		private void ParseModbusFrames (byte[] data) {
			if(modbusHeader.RECEIVED_FRAMESState == FieldStatus.Unblocked)
				modbusHeader.RECEIVED_FRAMES = BitConverter.ToUInt32 (data, 0);
			if(modbusHeader.ERROR_FRAMESState == FieldStatus.Unblocked)
				modbusHeader.ERROR_FRAMES = BitConverter.ToUInt32 (data, 4);
			if(modbusHeader.TRANSMITTED_FRAMESState == FieldStatus.Unblocked)
				modbusHeader.TRANSMITTED_FRAMES = BitConverter.ToUInt32 (data, 8);
		}

		/// <summary>
		/// Writes each field marked Changed to its register and sets it back to Unblocked before
		/// the write. The result of WriteDevice is ignored, so a failed write is not retried. The
		/// outer loop repeats while any field is still Changed, picking up edits made on another
		/// thread during a pass.
		/// </summary>
		private void SendModbusHeader () {
			do {
				byte[] update = new byte[2];
				if (modbusHeader.ADDR_DIP_SWITCHState == FieldStatus.Changed) {
					modbusHeader.ADDR_DIP_SWITCHState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.ADDR_DIP_SWITCH).CopyTo (update, 0);
					WriteDevice (0x0002, update);
				}
				if (modbusHeader.BAUD_RATEState == FieldStatus.Changed) {
					modbusHeader.BAUD_RATEState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.BAUD_RATE).CopyTo (update, 0);
					WriteDevice (0x0004, update);
				}
				// Data bits and stop bits share register 0x0006, so a change to either one writes
				// both, stop bits first.
				if (modbusHeader.DATA_BITSState == FieldStatus.Changed) {
					modbusHeader.DATA_BITSState = FieldStatus.Unblocked;
					update [0] = modbusHeader.STOP_BITS;
					update [1] = modbusHeader.DATA_BITS;
					WriteDevice (0x0006, update);
				}
				if (modbusHeader.STOP_BITSState == FieldStatus.Changed) {
					modbusHeader.STOP_BITSState = FieldStatus.Unblocked;
					update [0] = modbusHeader.STOP_BITS;
					update [1] = modbusHeader.DATA_BITS;
					WriteDevice (0x0006, update);
				}
				if (modbusHeader.PARITY_BITSState == FieldStatus.Changed) {
					modbusHeader.PARITY_BITSState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.PARITY_BITS).CopyTo (update, 0);
					WriteDevice (0x0008, update);
				}
				if (modbusHeader.REPLY_DELAYState == FieldStatus.Changed) {
					modbusHeader.REPLY_DELAYState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.REPLY_DELAY).CopyTo (update, 0);
					WriteDevice (0x000A, update);
				}
				if (modbusHeader.MODBUS_CFGState == FieldStatus.Changed) {
					modbusHeader.MODBUS_CFGState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.MODBUS_CFG).CopyTo (update, 0);
					WriteDevice (0x000C, update);
				}
				// The frame counters are 32-bit, so a fresh 4-byte buffer replaces the 2-byte one
				// used for the settings registers.
				update = new byte[4];
				if (modbusHeader.RECEIVED_FRAMESState == FieldStatus.Changed) {
					modbusHeader.RECEIVED_FRAMESState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.RECEIVED_FRAMES).CopyTo (update, 0);
					WriteDevice (0x0040, update);
				}
				if (modbusHeader.ERROR_FRAMESState == FieldStatus.Changed) {
					modbusHeader.ERROR_FRAMESState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.ERROR_FRAMES).CopyTo (update, 0);
					WriteDevice (0x0044, update);
				}
				if (modbusHeader.TRANSMITTED_FRAMESState == FieldStatus.Changed) {
					modbusHeader.TRANSMITTED_FRAMESState = FieldStatus.Unblocked;
					BitConverter.GetBytes (modbusHeader.TRANSMITTED_FRAMES).CopyTo (update, 0);
					WriteDevice (0x0048, update);
				}
			} while (modbusHeader.ADDR_DIP_SWITCHState == FieldStatus.Changed ||
			modbusHeader.BAUD_RATEState == FieldStatus.Changed ||
			modbusHeader.DATA_BITSState == FieldStatus.Changed ||
			modbusHeader.STOP_BITSState == FieldStatus.Changed ||
			modbusHeader.PARITY_BITSState == FieldStatus.Changed ||
			modbusHeader.REPLY_DELAYState == FieldStatus.Changed ||
			modbusHeader.MODBUS_CFGState == FieldStatus.Changed ||
			modbusHeader.RECEIVED_FRAMESState == FieldStatus.Changed ||
			modbusHeader.ERROR_FRAMESState == FieldStatus.Changed ||
			modbusHeader.TRANSMITTED_FRAMESState == FieldStatus.Changed);
		}

		/// <summary>
		/// Stops the polling loop; once it has finished, the handler below sends command 165.
		/// Nothing happens until the worker completes, and the loop checks for cancellation only
		/// between passes.
		/// </summary>
		public void UpdateModule () {
			backgroundReader.RunWorkerCompleted += BackgroundReader_RunWorkerCompleted;
			backgroundReader.CancelAsync ();
		}

		/// <summary>
		/// Unhooks itself after sending, so each UpdateModule call produces one command 165. The
		/// worker is not restarted here.
		/// </summary>
		private void BackgroundReader_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e) {
			byte[] data = new byte[usbHidPort.SpecifiedDevice.OutputReportLength];
			data [1] = 165;
			usbHidPort.SpecifiedDevice.SendData (data);
			backgroundReader.RunWorkerCompleted -= BackgroundReader_RunWorkerCompleted;
		}
	}
}
