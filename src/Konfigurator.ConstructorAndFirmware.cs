/*
 * Sets up the main configurator window and keeps its local firmware store in step with a remote
 * firmware list. The constructor builds the control groups for each module type, sets the serial
 * defaults and wires the device events, then loads the local firmware list. Language selection
 * swaps the shared resource manager used by `_`, stores the choice per user and retranslates the
 * form. Firmware lists are XML files of `module` records (type, version, url), which
 * ParseFirmwares reads into dictionaries keyed by type name. A background worker downloads the
 * remote list, fetches new, newer, missing or differing files, rewrites the local firmwares.xml
 * and reports the affected modules in a taskbar notice.
 */
using System;
using EVMEMEX.Proprietary.Taskbar;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using EVMEMEX.ModulyModbus.Konfigurator.Modules;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class Konfigurator : Form
    {
        private bool firstRecognition = true;

        private readonly ToolTip openToolTip = new ToolTip();
        private readonly ToolTip saveToolTip = new ToolTip();
        private readonly ToolTip uploadToolTip = new ToolTip();
        private readonly ToolTip downloadToolTip = new ToolTip();
        private readonly ToolTip onlineTooltip = new ToolTip();

        /// <summary>
        /// Runs FirmwareChecker_DoWork off the UI thread, so everything that worker does to
        /// controls goes through Invoke.
        /// </summary>
        private readonly BackgroundWorker firmwareChecker = new BackgroundWorker();

        private readonly TaskbarNotifier taskbarNotifier1 = new TaskbarNotifier();
        /// <summary>
        /// Refilled from the remote list on every check, with at most one entry per module type
        /// name, because ParseFirmwares replaces duplicates.
        /// </summary>
        private readonly Dictionary<string, Firmware> remoteFirmwares = new Dictionary<string, Firmware>();



        /// <summary>
        /// Indexes 0 to 4 pick Polish, English, German, Russian and Czech resources embedded in
        /// this assembly. Any other index, such as -1 when nothing is selected, leaves language and
        /// rm unchanged but still rewrites the registry value and retranslates.
        /// </summary>
        private void LangComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (LangComboBox.SelectedIndex)
            {
                case 0:
                    language = LanguageType.Polski;
                    rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.polish", Assembly.GetExecutingAssembly());
                    break;
                case 1:
                    language = LanguageType.English;
                    rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.english", Assembly.GetExecutingAssembly());
                    break;
                case 2:
                    language = LanguageType.Deutsch;
                    rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.german", Assembly.GetExecutingAssembly());
                    break;
                case 3:
                    language = LanguageType.Русский;
                    rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.russian", Assembly.GetExecutingAssembly());
                    break;
                case 4: //czech
                    language = LanguageType.Český;
                    rm = new ResourceManager("EVMEMEX.ModulyModbus.Konfigurator.Resources.Lang.czech", Assembly.GetExecutingAssembly());
                    break;
                default:
                    break;
            }
            // CreateSubKey opens the per-user key or creates it, and the value stored is the enum
            // member's name.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\EVMEMEX\Konfigurator Modbus"))
                key.SetValue("Language", language.ToString());
            // Called only after rm has been replaced, so the retranslation reads the newly chosen
            // resources.
            ChangeLanguage();
        }

        /// <summary>
        /// Displays current USB connection status
        /// </summary>
        /// 
        private void ShowUSBStatus()
        {
            // Only these two statuses set text; any other USBStatusType leaves the label as it
            // was.
            switch (USBStatusValue)
            {
                case USBStatusType.NotFound:
                    USBStatus.Text = _("DEVICE_NOT_FOUND");
                    break;
                case USBStatusType.Connected:
                    USBStatus.Text = _("DEVICE_CONNECTED");
                    break;
            }
        }

        /// <summary>
        /// Method translates a string (from application resource files) using a specified key
        /// </summary>
        /// <param name="key">Key to current string</param>
        /// <returns>Translated string</returns>
        /// 
        public static string _(string key)
        {
            // rm is static and shared by all callers, so it must be assigned before the first
            // call. A key missing from the resources comes back unchanged, e.g. "DEVICE_NOT_FOUND"
            // is shown as is.
            return rm.GetString(key) ?? key;
        }

        /// <summary>
        /// Equal when both are the same reference (including both null), and unequal when only one
        /// is null or the lengths differ. Otherwise it compares element by element with the default
        /// comparer, e.g. {1,2,3} against {1,2,4} fails at index 2. The firmware check uses it to
        /// compare downloaded bytes with the file on disk.
        /// </summary>
        private static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (ReferenceEquals(a1, a2))
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }


        /// <summary>
        /// Each control update is passed to Invoke, which runs it on the control's owning thread
        /// and waits for it to finish. Because of that wait, the lambda still sees the current
        /// value of i. Control names end in the channel index in hex, "0" to "3". Bit i of Inputs
        /// lights LED i, e.g. Inputs = 5 (binary 0101) lights channels 0 and 2.
        /// </summary>
        private void Module_OnModbusModuleRead4DI(object sender, MOD4DIData args)
        {
            for (int i = 0; i < 4; i++)
            {
                groupBox4DI.Controls.Find("MOD4DIcbDI" + i.ToString("X"), true)[0].Invoke(new Action(() => { (groupBox4DI.Controls.Find("MOD4DIcbDI" + i.ToString("X"), true)[0] as LED.LED).Active = Convert.ToBoolean(args.Inputs & (1 << i)); }));
            }
            for (int i = 0; i < 4; i++)
            {
                // Written only while the field state is Unblocked; in any other state the check
                // box keeps what it shows.
                groupBox4DI.Controls["tlpi"].Controls["MOD4DIif" + i.ToString("X")].Invoke(new Action(() => { if (args.InputsFilterState == FieldStatus.Unblocked) (groupBox4DI.Controls["tlpi"].Controls["MOD4DIif" + i.ToString("X")] as CheckBox).Checked = Convert.ToBoolean(args.InputsFilter & (1 << i)); }));
            }
            for (int i = 0; i < 4; i++)
            {
                // Counters use per-channel state arrays, so each channel is gated on its own.
                groupBox4DI.Controls["tlp"].Controls["MOD4DIcnt" + i.ToString("X")].Invoke(new Action(() => { if (args.CounterState[i] == FieldStatus.Unblocked) groupBox4DI.Controls["tlp"].Controls["MOD4DIcnt" + i.ToString("X")].Text = args.Counter[i].ToString(); }));
            }
            for (int i = 0; i < 4; i++)
            {
                groupBox4DI.Controls["tlp"].Controls["MOD4DIccnt" + i.ToString("X")].Invoke(new Action(() => { if (args.CCounterState[i] == FieldStatus.Unblocked) groupBox4DI.Controls["tlp"].Controls["MOD4DIccnt" + i.ToString("X")].Text = args.CCounter[i].ToString(); }));
            }
            for (int i = 0; i < 4; i++)
            {
                groupBox4DI.Controls["tlp"].Controls["MOD4DIcc" + i.ToString("X")].Invoke(new Action(() => { if (args.CaptureState == FieldStatus.Unblocked) (groupBox4DI.Controls["tlp"].Controls["MOD4DIcc" + i.ToString("X")] as CheckBox).Checked = Convert.ToBoolean(args.Capture & (1 << i)); }));
            }
            for (int i = 0; i < 4; i++)
            {
                groupBox4DI.Controls["tlp"].Controls["MOD4DIcs" + i.ToString("X")].Invoke(new Action(() => { if (args.StatusState == FieldStatus.Unblocked) (groupBox4DI.Controls["tlp"].Controls["MOD4DIcs" + i.ToString("X")] as CheckBox).Checked = Convert.ToBoolean(args.Status & (1 << i)); }));
            }
            for (int i = 0; i < 4; i++)
            {
                // Stored into MOD4DI.Data rather than a control, so no Invoke is needed here.
                if (args.CounterCfgState[i] == FieldStatus.Unblocked) MOD4DI.Data.CounterCfg[i] = args.CounterCfg[i];
            }
        }

        /// <summary>
        /// InitializeComponent must run first because every later step touches designer controls.
        /// The module's events are wired before CheckDevicePresent is called, so anything that call
        /// raises reaches the handlers.
        /// </summary>
        public Konfigurator()
        {
            InitializeComponent();
            USBStatus.Text = "";
            DeviceType.Text = "";
            currentDeviceCombo.SelectedIndex = 0;

            // check define firmware folder
            if (!System.IO.Directory.Exists(Branding.LocalFirmwareLocation))
            {
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(Branding.LocalFirmwareLocation);
            }
            // Fills localFirmwares only if firmwares.xml already exists in the folder.
            LoadLocalFirmwares();



            firmwareChecker.DoWork += FirmwareChecker_DoWork;
            // A download or list error ends the worker early: it is told, and the button is
            // enabled again.
            firmwareChecker.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error == null) return;
                taskbarNotifier1.Show(_("MSG_ERROR"), args.Error.Message);
                button2.Enabled = true;
            };
            firmwareChecker.WorkerSupportsCancellation = true;
            softwareVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Clicking an empty area of the group box moves focus to it, taking focus away from
            // whichever control had it.
            groupBox4.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };
            groupBox5.Click += (sender, args) =>
            {
                (sender as Control).Focus();
            };


            // Opens on the last tab.
            tabControl1.SelectedIndex = tabControl1.TabCount - 1;
            // Defaults are set by list position, so their meaning depends on the item order in
            // each combo box.
            baudrateCmb.SelectedIndex = 3;
            parityCmb.SelectedIndex = 0;
            dataBitsCmb.SelectedIndex = 1;
            stopBitsCmb.SelectedIndex = 0;
            modbusTypeCmb.SelectedIndex = 0;

            // Each module class builds its controls inside the group box it is given; some modules
            // split inputs and outputs across two boxes.
            MOD8DI8DO.CreateComponentsInputs(groupBox1);
            MOD8DI8DO.CreateComponentsOutputs(groupBox3);
            MOD8DI8RO.CreateComponentsInputs(groupBox7);
            MOD8DI8RO.CreateComponentsOutputs(groupBox8);
            MOD16DI.CreateComponents(groupBox16DI);
            MOD6RO.CreateComponentsOutputs(groupBox6RO);
            MOD16DO.CreateComponentsOutputs(groupBox16DO);
            MOD16RO.CreateComponentsOutputs(groupBox16RO);
            MOD6TI.CreateComponents(groupBox6TI);
            MOD8AI2DO.CreateComponents(groupBox8AI2DO);
            MOD8AO.CreateComponents(groupBox8AO);
            MOD8TO.CreateComponentsOutputs(groupBox8TO);
            // Module_OnModbusModuleRead4DI looks up controls by name in groupBox4DI and its "tlpi"
            // and "tlp" children. Those names must exist after this call, or Find(...)[0] or the
            // indexer lookup fails when data arrives.
            MOD4DI.CreateComponents(groupBox4DI);
            MOD4DO.CreateComponentsOutputs(groupBox4DO);
            MOD2I2O.CreateComponentsInputs(groupBox6);
            MOD2I2O.CreateComponentsOutputs(groupBox2);
            MOD1AI.CreateComponents(groupBox1AI);
            MOD1AO.CreateComponentsInputs(groupBox1AOIn);
            MOD1AO.CreateComponentsOutputs(groupBox1AOut);
            MOD1TI1DO.CreateComponents(groupBox1TI1DO);
            MODETH.CreateComponentsInputs(modEthInputGroup);
            MODETH.CreateComponentsOutputs(modEthOutputGroup);

            InitialTranslate();
            module = new ModbusModule();
            module.OnSpecifiedDeviceArrived += Module_OnSpecifiedDeviceArrived;
            module.OnSpecifiedDeviceRemoved += Module_OnSpecifiedDeviceRemoved;
            module.OnModbusModuleRecognizedType += Module_OnModbusModuleRecognizedType;
            module.OnModbusModuleRead8DI8DO += Module_OnModbusModuleRead8DI8DO;
            module.OnModbusModuleRead8DI8RO += module_OnModbusModuleRead8DI8RO;
            module.OnModbusModuleRead16DI += Module_OnModbusModuleRead16DI;
            module.OnModbusModuleRead6RO += module_OnModbusModuleRead6RO;
            module.OnModbusModuleRead16DO += Module_OnModbusModuleRead16DO;
            module.OnModbusModuleRead16RO += module_OnModbusModuleRead16RO;
            module.OnModbusModuleRead6TI += module_OnModbusModuleRead6TI;
            module.OnModbusModuleRead8AI2DO += Module_OnModbusModuleRead8AI2DO;
            module.OnModbusModuleRead8AO += module_OnModbusModuleRead8AO;
            module.OnModbusModuleRead8TO += Module_OnModbusModuleRead8TO;
            module.OnModbusModuleRead4DI += Module_OnModbusModuleRead4DI;
            module.OnModbusModuleRead4DO += Module_OnModbusModuleRead4DO;
            module.OnModbusModuleRead2I2O += Module_OnModbusModuleRead2I2O;
            module.OnModbusModuleRead1AI += Module_OnModbusModuleRead1AI;
            module.OnModbusModuleRead1AO += module_OnModbusModuleRead1AO;
            module.OnModbusModuleRead1TI1DO += Module_OnModbusModuleRead1TI1DO;
            module.OnModbusModuleReadETH += Module_OnModbusModuleReadETH;

            this.CenterToScreen();
            // Progress reports from the module's background reader are routed to
            // Update_ProgressChanged.
            module.backgroundReader.ProgressChanged += new ProgressChangedEventHandler(Update_ProgressChanged);
            // Gives the module a reference back to this form.
            module.k = this;
            module.CheckDevicePresent();
            // The checker is constructed and no reference to it is kept.
            new SoftwareChecker();
        }


        /// <summary>
        /// Expects module elements, each holding type, version and url text. A record is stored
        /// when the next module element opens, and the final one after the loop. Entries are keyed
        /// by type.ToString(), and a later record of the same type replaces an earlier one, both
        /// within a file and over entries already in the dictionary.
        /// </summary>
        private void ParseFirmwares(XmlTextReader reader, Dictionary<string, Firmware> firmwares)
        {
            // DTDs are skipped and no resolver is set, so no external entity is fetched while
            // parsing.
            reader.DtdProcessing = DtdProcessing.Ignore;
            reader.XmlResolver = null;

            try
            {
                // A file that can't be positioned on content leaves the dictionary untouched
                // instead of throwing.
                reader.MoveToContent();
            }
            catch
            {
                return;
            }

            Firmware firmware = null;
            // Holds the name of the most recently opened element, and the text that follows is
            // assigned by that name.
            string currentElement = "";

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currentElement = reader.Name;
                    if (currentElement == "module")
                    {
                        if (firmware != null)
                        {
                            if (!firmwares.ContainsKey(firmware.type.ToString()))
                                firmwares.Add(firmware.type.ToString(), firmware);
                            else
                            {
                                firmwares.Remove(firmware.type.ToString());
                                firmwares.Add(firmware.type.ToString(), firmware);
                            }
                        }
                        firmware = new Firmware();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text && reader.HasValue)
                {
                    switch (currentElement)
                    {
                        case "version":
                            // Version needs at least two parts: "1.2" parses, while "1" or "1.2a"
                            // throws out of this method.
                            firmware.fv = new Version(reader.Value);
                            break;
                        case "type":
                            try
                            {
                                // Parsing ignores case. Any unrecognised name becomes Unknown, so
                                // all such records share the key "Unknown" and the last one wins.
                                firmware.type = (ModbusModuleType)Enum.Parse(typeof(ModbusModuleType), reader.Value, true);
                            }
                            catch
                            {
                                firmware.type = ModbusModuleType.Unknown;
                            }
                            break;
                        case "url":
                            firmware.url = reader.Value;
                            break;
                        default:
                            break;
                    }
                }

            }

            // The last record is never followed by another module element, so it is stored here.
            if (firmware != null)
            {
                if (!firmwares.ContainsKey(firmware.type.ToString()))
                    firmwares.Add(firmware.type.ToString(), firmware);
                else
                {
                    firmwares.Remove(firmware.type.ToString());
                    firmwares.Add(firmware.type.ToString(), firmware);
                }
            }
        }
        /// <summary>
        /// Adds entries to localFirmwares without clearing it first, so types read earlier stay
        /// unless a later file replaces them.
        /// </summary>
        private void LoadLocalFirmwares()
        {
            if (System.IO.File.Exists(Branding.LocalFirmwareLocation + "/firmwares.xml"))
            {
                XmlTextReader reader = new XmlTextReader(Branding.LocalFirmwareLocation + "/firmwares.xml");
                ParseFirmwares(reader, localFirmwares);
                reader.Close();
            }
        }
        private void FirmwareChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Collects translated module names, each followed by ", "; a non-empty value means at
            // least one file was fetched.
            string
                firmwares = string.Empty; //The name of the downloaded firmwares is stored here

            LoadLocalFirmwares();

            remoteFirmwares.Clear();
            // XmlTextReader accepts either a URL or a file path here.
            XmlTextReader reader = new XmlTextReader(Branding.FirmwareXMLLocation);
            // An unreachable or malformed list throws here, so it is not taken for an empty one.
            reader.MoveToContent();
            ParseFirmwares(reader, remoteFirmwares);
            reader.Close();

            // If a local list exists, each remote type is compared with it; otherwise the whole
            // local store is built from the remote list.
            if (System.IO.File.Exists(Branding.LocalFirmwareLocation + "/firmwares.xml"))
            {
                reader = new XmlTextReader(Branding.LocalFirmwareLocation + "/firmwares.xml");
                ParseFirmwares(reader, localFirmwares);
                reader.Close();

                foreach (KeyValuePair<string, Firmware> fwr in remoteFirmwares)
                {

                    if (localFirmwares.ContainsKey(fwr.Key))
                    {
                        // Version compares part by part, so 1.10 counts as newer than 1.9.
                        if (fwr.Value.fv > localFirmwares[fwr.Key].fv)
                        {
                            firmwares += _(fwr.Key) + ", ";
                            Console.WriteLine("sciagam " + fwr.Key);
                            using WebClient webClient = new WebClient();
                            // Saved under the URL's file name in the local folder, e.g.
                            // ".../x/fw.bin" becomes "fw.bin".
                            webClient.DownloadFile(
                                fwr.Value.url,
                                Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url)
                            );
                            // The local XML is loaded and saved once per updated type, so each
                            // pass edits what the previous pass wrote. Records are matched on type
                            // text equal to the enum name.
                            XDocument xdoc = XDocument.Load(Branding.LocalFirmwareLocation + "/firmwares.xml");
                            foreach (XElement xel in xdoc.Descendants("module").Where(p => p.Element("type").Value == fwr.Value.type.ToString()))
                            {
                                xel.SetElementValue("version", fwr.Value.fv);
                                // Stored as "/" plus the file name, matching the path built from
                                // LocalFirmwareLocation + "/" + GetFileName elsewhere.
                                xel.SetElementValue("url", "/" + System.IO.Path.GetFileName(fwr.Value.url));
                            }
                            xdoc.Save(Branding.LocalFirmwareLocation + "/firmwares.xml");
                        }
                        else
                        {
                            // The remote version is not newer, so only the presence and content of
                            // the file are checked.
                            Console.WriteLine(_(fwr.Key) + " aktualny");
                            if (!System.IO.File.Exists(Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(localFirmwares[fwr.Key].url)))
                            {
                                Console.WriteLine("Brakuje pliku, ściągam");
                                using WebClient webClient = new WebClient();
                                webClient.DownloadFile(
                                    fwr.Value.url,
                                    Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url)
                                );
                                firmwares += _(fwr.Key) + ", ";
                            }
                            else
                            {
                                using WebClient webClient = new WebClient();
                                // The whole remote file is read into memory and compared byte for
                                // byte with the local copy; any difference triggers a fresh
                                // download.
                                byte[] remote = webClient.DownloadData(fwr.Value.url);
                                byte[] local = System.IO.File.ReadAllBytes(Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url));
                                if (!ArraysEqual(remote, local))
                                {
                                    Console.WriteLine("Błędny plik, ściągam");
                                    webClient.DownloadFile(
                                        fwr.Value.url,
                                        Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url)
                                    );
                                    firmwares += _(fwr.Key) + ", ";
                                }
                            }
                        }
                    }
                    else
                    {
                        // The type is absent from the local list, so its file is downloaded and a
                        // new module record is appended.
                        Console.WriteLine("dodaje " + fwr.Key);
                        using WebClient webClient = new WebClient();
                        webClient.DownloadFile(
                            fwr.Value.url,
                            Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url)
                        );
                        firmwares += _(fwr.Key) + ", ";
                        XDocument xdoc = XDocument.Load(Branding.LocalFirmwareLocation + "/firmwares.xml");
                        xdoc.Element("firmwares").Add(new XElement("module",
                            new XElement("type", fwr.Value.type),
                            new XElement("version", fwr.Value.fv),
                            new XElement("url", "/" + System.IO.Path.GetFileName(fwr.Value.url))));
                        xdoc.Save(Branding.LocalFirmwareLocation + "/firmwares.xml");
                    }
                }
            }
            else
            {
                // The new list is written once after every remote file has been fetched, then
                // parsed into localFirmwares.
                XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
                XElement xelem = new XElement("firmwares");
                xdoc.Add(xelem);
                foreach (KeyValuePair<string, Firmware> fwr in remoteFirmwares)
                {
                    using WebClient webClient = new WebClient();
                    webClient.DownloadFile(
                        fwr.Value.url,
                        Branding.LocalFirmwareLocation + "/" + System.IO.Path.GetFileName(fwr.Value.url));
                    xdoc.Element("firmwares").Add(new XElement("module",
                        new XElement("type", fwr.Value.type),
                        new XElement("version", fwr.Value.fv),
                        new XElement("url", "/" + System.IO.Path.GetFileName(fwr.Value.url))));
                    firmwares += _(fwr.Key) + ", ";

                }
                xdoc.Save(Branding.LocalFirmwareLocation + "/firmwares.xml");

                reader = new XmlTextReader(Branding.LocalFirmwareLocation + "/firmwares.xml");
                ParseFirmwares(reader, localFirmwares);
                reader.Close();
            }

            // The notice shows the collected names followed by the translated message, e.g. "A, B,
            // " plus the update text.
            if (firmwares.Length > 0)
                this.taskbarNotifier1.Invoke(new Action(() => { this.taskbarNotifier1.Show(_("FW_UPDATES_AVAILABLE"), firmwares + _("FW_UPDATES_AVAILABLE_MSG")); }));
            else
                this.taskbarNotifier1.Invoke(new Action(() => { this.taskbarNotifier1.Show(_("FW_UPDATES_NOT_AVAILABLE"), _("FW_UPDATES_NOT_AVAILABLE_MSG")); }));
            // Re-enabled here on success; when DoWork throws, the completion handler does it
            // instead.
            button2.Invoke(new Action(() => { this.button2.Enabled = true; }));
            LoadLocalFirmwares();
        }
    }
}
