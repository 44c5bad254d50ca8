/*
 * These tests run Konfigurator windows against a local HTTP server. A class fixture starts
 * Python's http.server on a temporary copy of the stub files, and the tests edit that copy to
 * publish or remove images and lists. Each test gets a fresh working directory and an empty
 * Konfigurator.localFirmwares, so every test starts with no local firmware. The tests press
 * buttons and links through their protected On* methods, then pump messages until a
 * TaskbarNotifier notice appears. They find a notice by its title and read its text through
 * reflection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using EVMEMEX.Proprietary.Taskbar;
using Xunit;

namespace EVMEMEX.ModulyModbus.Konfigurator.Tests
{
    /// <summary>
    /// Serves a copy of stubs/firmware-server on 127.0.0.1:8400.
    /// </summary>
    public class FirmwareServer : IDisposable
    {
        /// <summary>
        /// The GUID makes the directory new for each fixture, so File.Copy below never meets an
        /// existing file; Dispose deletes the directory with its contents.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public FirmwareServer()
        {
            Directory.CreateDirectory(Dir);
            // The path climbs four levels from the test assembly's output folder. GetFiles copies
            // only the top level of the stubs folder.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/firmware-server")))
                File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            // The interpreter itself, not a launcher script, so that Kill stops the server.
            Process which = Process.Start(new ProcessStartInfo("python3", "-c \"import sys; print(sys.executable)\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The first line the helper prints is the interpreter's path. http.server logs each
            // request to stderr, and reading that stream asynchronously keeps its pipe from
            // filling up.
            server = Process.Start(new ProcessStartInfo(which.StandardOutput.ReadLine(), "-m http.server 8400 --bind 127.0.0.1 --directory " + Dir) { UseShellExecute = false, RedirectStandardError = true });
            server.BeginErrorReadLine();
            // A request that failed may leave its response open, which holds one of the two
            // connections a host gets; the program makes one window, the tests make several.
            System.Net.ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:8400/")).ConnectionLimit = 100;
            // This polls with UI.Pump until a TCP connect succeeds, for at most its default 10000
            // ms.
            UI.Pump(() => { try { new TcpClient("127.0.0.1", 8400).Close(); return true; } catch { return false; } });
        }

        public void Dispose()
        {
            // Waiting for the exit frees port 8400 before the next fixture binds it.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    public class UpdateTests : IClassFixture<FirmwareServer>, IDisposable
    {
        readonly FirmwareServer server;
        /// <summary>
        /// Captured before the constructor changes it; Dispose restores it.
        /// </summary>
        readonly string cwd = Environment.CurrentDirectory;

        public UpdateTests(FirmwareServer server)
        {
            this.server = server;
            // "firmware" (LocalFirmwareLocation) is relative: each test starts with none.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"))).FullName;
            // localFirmwares is static, so entries would otherwise carry over from the previous
            // test.
            Konfigurator.localFirmwares.Clear();
        }

        public void Dispose()
        {
            UI.Run(() =>
            {
                // ToList copies OpenForms first, because disposing a form removes it from that
                // collection. This also disposes any notices a test leaves open.
                foreach (Form f in Application.OpenForms.OfType<Form>().ToList())
                    f.Dispose();
            });
            string dir = Environment.CurrentDirectory;
            // The original directory is restored before the temporary one is deleted with
            // everything the test wrote to it.
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The program's version check reads software.xml from the server and raises a NEW_SOFTWARE
        /// notice only when the listed version is above the assembly's own.
        /// </summary>
        [Fact]
        public void NewProgramVersionNoticeLeadsToTheDownloadPage() => UI.Run(() =>
        {
            Opener(Branding.Link1Destination);
            string software = Path.Combine(server.Dir, "software.xml");
            File.WriteAllText(software, "<software><version>" + typeof(Konfigurator).Assembly.GetName().Version + "</version></software>");
            using (Konfigurator k = new Konfigurator())
            {
                k.Show();
                // Here done is always false, so this just lets messages run for 2000 ms, giving
                // the check time to finish before asserting that no notice appeared.
                UI.Pump(() => false, 2000);
                Assert.Null(Notice("NEW_SOFTWARE"));
            }
            File.WriteAllText(software, "<software><version>99.0</version></software>");
            using (Konfigurator k = new Konfigurator())
            {
                k.Show();
                Assert.True(UI.Pump(() => Notice("NEW_SOFTWARE") != null));
                TaskbarNotifier notice = Notice("NEW_SOFTWARE");
                // The click lands one pixel inside the top-left corner of the notice's content
                // area.
                Raise(notice, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, notice.ContentRectangle.X + 1, notice.ContentRectangle.Y + 1, 0));
                Assert.True(UI.Pump(() => File.Exists("opened")));
                // The Opener script echoes the path it was run by, so that line ends with the
                // destination.
                Assert.EndsWith(Branding.Link1Destination, File.ReadAllText("opened").Trim());
            }
        });

        [Fact]
        public void GetFirmwareFetchesMissingThenRaisedImages() => UI.Run(() =>
        {
            using (Konfigurator k = new Konfigurator())
            {
                k.Show();
                // With no local images, the first fetch brings every listed one, and the notice
                // lists them as "type, " each. The loop then compares every served .bin with its
                // local copy, byte for byte.
                Assert.Equal("MMT_4DI, MMT_8I8O, MMT_16I, MMT_6TE, ", GetFirmware(k));
                foreach (string image in Directory.GetFiles(server.Dir, "*.bin"))
                    Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes("firmware/" + Path.GetFileName(image)));

                // Raising only MMT_8I8O's listed version to 3.3 makes the next fetch bring that
                // image alone.
                Publish("MMT_8I8O", "3.3");
                Assert.Equal("MMT_8I8O, ", GetFirmware(k));
                Assert.Equal(File.ReadAllBytes(Path.Combine(server.Dir, "MMT_8I8O.bin")), File.ReadAllBytes("firmware/MMT_8I8O.bin"));
                Assert.Equal(new Version(3, 3), Konfigurator.localFirmwares["MMT_8I8O"].fv);

                // Nothing is newer now, so the notice says there are no updates.
                Assert.Null(GetFirmware(k));
            }
        });

        [Fact]
        public void UpgradeSendsTheImageThatReplacedTheLocalOne() => UI.Run(() =>
        {
            // The path is made absolute because the working directory is the test's temporary one.
            // The file's line names the module's type and firmware version, 2.0.
            string module = Path.GetFullPath("module.txt");
            File.WriteAllText(module, "MMT_4DI 2.0\n");
            Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", module);
            try
            {
                using (Konfigurator k = new Konfigurator())
                {
                    k.Show();
                    // Where the pointer reaches the button (the window is wider than the screen).
                    k.Location = Point.Empty;
                    // Recognition shows the family's page; "get firmware" and the upgrade button are on Info.
                    Assert.True(UI.Pump(() => k.module.ModuleType == ModbusModuleType.MMT_4DI), "recognized");
                    ((TabControl)k.Controls.Find("tabControl1", true)[0]).SelectedTab = (TabPage)k.Controls.Find("tabPageInfo", true)[0];
                    GetFirmware(k);
                    byte[] image = Publish("MMT_4DI", "2.2");
                    // After the first fetch stores 2.1-era images, publishing 2.2 makes this fetch
                    // replace the local MMT_4DI image.
                    GetFirmware(k);
                    Control upgrade = k.Controls.Find("button1", true)[0];
                    Assert.True(UI.Pump(() => upgrade.Visible), "shown");
                    // Its window is mapped before the press.
                    UI.Pump(() => false, 500);
                    UI.Press(upgrade);
                    // This waits up to 30 s for the sent image to be written beside the module
                    // file and for the module to be recognized again.
                    Assert.True(UI.Pump(() => File.Exists(module + ".firmware") && k.module.ModuleType == ModbusModuleType.MMT_4DI, 30000), "upgraded");
                    Assert.Equal(100, ((ProgressBar)k.Controls.Find("progressBar1", true)[0]).Value);
                    // The expected file is the 300 published bytes padded with zeros to 512: bytes
                    // 300 to 511 are 0.
                    Array.Resize(ref image, 512);
                    Assert.Equal(image, File.ReadAllBytes(module + ".firmware"));
                }
            }
            finally { Environment.SetEnvironmentVariable("KONFIGURATOR_MODULE", null); }
        });

        // An image and then the list the server does not have are each told as an error, and the
        // button can be pressed again.
        [Fact]
        public void GetFirmwareTellsOfAMissingImageOrList() => UI.Run(() =>
        {
            string image = Path.Combine(server.Dir, "MMT_16I.bin"), list = Path.Combine(server.Dir, "firmwares.xml");
            // The image is missing for the first fetch; the list is moved away only for the
            // second. The finally block puts both back, because the server directory is shared by
            // every test in the class.
            File.Move(image, image + ".away");
            try
            {
                using (Konfigurator k = new Konfigurator())
                {
                    k.Show();
                    Assert.Equal("MSG_ERROR", GetFirmware(k));
                    File.Move(list, list + ".away");
                    Assert.Equal("MSG_ERROR", GetFirmware(k));
                }
            }
            finally
            {
                File.Move(image + ".away", image);
                // The list exists here only if the test reached the second fetch.
                if (File.Exists(list + ".away")) File.Move(list + ".away", list);
            }
        });

        [Fact]
        public void LinksShowAndOpenBrandingsDestinations() => UI.Run(() =>
        {
            Opener(Branding.Link1Destination);
            Opener(Branding.Link2Destination);
            using (Konfigurator k = new Konfigurator())
            {
                k.Show();
                string[] names = { "linkLabel1", "linkLabel2" }, destinations = { Branding.Link1Destination, Branding.Link2Destination };
                Assert.Equal(new[] { Branding.Link1Label, Branding.Link2Label }, names.Select(n => k.Controls.Find(n, true)[0].Text));
                for (int i = 0; i < 2; i++)
                {
                    LinkLabel link = (LinkLabel)k.Controls.Find(names[i], true)[0];
                    Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
                    // The script appends one line per opening, so the i-th click must leave i + 1
                    // lines, and line i holds that link's destination.
                    Assert.True(UI.Pump(() => File.Exists("opened") && File.ReadAllLines("opened").Length == i + 1));
                    Assert.EndsWith(destinations[i], File.ReadAllLines("opened")[i]);
                }
            }
        });

        [Fact]
        public void FirmwareListEntryOfUnknownTypeKeepsTheOthers() => UI.Run(() =>
        {
            Directory.CreateDirectory("firmware");
            // The local list is written before the constructor runs, since it is read there.
            File.WriteAllText("firmware/firmwares.xml", "<firmwares><module><type>MMT_4DI</type><version>2.1</version><url>/a.bin</url></module>"
                + "<module><type>NO_SUCH_MODULE</type><version>9.9</version><url>/b.bin</url></module></firmwares>");
            using (new Konfigurator())
            {
                Assert.Equal(new Version(2, 1), Konfigurator.localFirmwares["MMT_4DI"].fv);
                // The entry of an unknown type is still stored, under "Unknown", with its url,
                // while the MMT_4DI entry's fv reads 2.1.
                Assert.Equal("/b.bin", Konfigurator.localFirmwares["Unknown"].url);
            }
        });

        /// <summary>
        /// Mono's shell execute first runs the file name it is given as a program from the working
        /// directory (its xdg-open fallback fails in Mono 6.8 anyway), so a script at the link's path
        /// there writes that path to "opened" in place of opening anything.
        /// </summary>
        static void Opener(string url)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(url));
            // The script appends its own path to "opened" in the current test directory, found by
            // absolute path.
            File.WriteAllText(url, "#!/bin/sh\necho \"$0\" >> " + Path.GetFullPath("opened") + "\n");
            // Waiting for chmod ensures the script can run before any click.
            Process.Start("chmod", "+x " + url).WaitForExit();
        }

        /// <summary>
        /// Clicks the Info page's "get firmware" button and waits for it to be enabled again;
        /// returns the modules the notice lists, null when it says there are no updates, or
        /// "MSG_ERROR" when it tells of an error.
        /// </summary>
        string GetFirmware(Konfigurator k)
        {
            Control get = k.Controls.Find("button2", true)[0];
            // The private worker is read so that the wait covers both the button being enabled
            // again and the worker being finished.
            BackgroundWorker checker = (BackgroundWorker)typeof(Konfigurator).GetField("firmwareChecker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k);
            Raise(get, "OnClick", EventArgs.Empty);
            Assert.True(UI.Pump(() => get.Enabled && !checker.IsBusy, 30000));
            if (Notice("MSG_ERROR") != null)
                return "MSG_ERROR";
            TaskbarNotifier notice = Notice("FW_UPDATES_AVAILABLE");
            if (notice == null)
            {
                Assert.NotNull(Notice("FW_UPDATES_NOT_AVAILABLE"));
                return null;
            }
            string content = (string)typeof(TaskbarNotifier).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notice);
            // The notice text is the module list followed by the FW_UPDATES_AVAILABLE_MSG text, so
            // removing that suffix leaves, for example, "MMT_8I8O, ".
            return content.Substring(0, content.Length - Konfigurator._("FW_UPDATES_AVAILABLE_MSG").Length);
        }

        /// <summary>
        /// Puts a new image of the module type on the server under the given version.
        /// </summary>
        byte[] Publish(string type, string version)
        {
            // Each byte is i * 7 truncated to a byte, so i = 37 gives 259, stored as 3.
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(server.Dir, type + ".bin"), image);
            XDocument list = XDocument.Load(Path.Combine(server.Dir, "firmwares.xml"));
            // Single throws unless exactly one listed module has this type.
            list.Descendants("module").Single(m => m.Element("type").Value == type).SetElementValue("version", version);
            list.Save(Path.Combine(server.Dir, "firmwares.xml"));
            return image;
        }

        static TaskbarNotifier Notice(string title) =>
            Application.OpenForms.OfType<TaskbarNotifier>().FirstOrDefault(n => n.Visible && n.Text == Konfigurator._(title));

        static void Raise(Control c, string method, EventArgs e) =>
            c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
    }
}
