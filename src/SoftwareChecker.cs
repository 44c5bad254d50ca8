/*
 * Checks in the background whether a newer build is published and, if so, shows a taskbar popup
 * whose content click opens a download link. The constructor starts a worker that reads a remote
 * XML document, keeps the last text found under a "version" element, and compares it with the
 * running assembly's version. The popup is built on the notifier's thread, and the click handler
 * relies on the version fields the worker set.
 */
using EVMEMEX.ModulyModbus.Konfigurator.Properties;
using System;
using EVMEMEX.Proprietary.Taskbar;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Xml;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    class SoftwareChecker
    {
        readonly Version runVersion;
        /// <summary>
        /// Stays at 0.0 when no version text is read, and 0.0 never compares greater than a
        /// four-part assembly version, so no popup appears.
        /// </summary>
        Version newestVersion = new Version();
        BackgroundWorker sc = new BackgroundWorker();
        string remoteSoftwareUrl = Branding.SoftwareXMLLocation;
        private TaskbarNotifier taskbarNotifier1 = new TaskbarNotifier();
        public SoftwareChecker()
        {
            runVersion = Assembly.GetExecutingAssembly().GetName().Version;
            sc.DoWork += Sc_DoWork;
            // The check starts as soon as an instance is constructed.
            sc.RunWorkerAsync();
        }

        private void Sc_DoWork(object sender, DoWorkEventArgs e)
        {
            using XmlTextReader xr = new XmlTextReader(remoteSoftwareUrl);
            xr.DtdProcessing = DtdProcessing.Ignore;
            string elementName = "";
            try
            {
                // If the document cannot be fetched or parsed, this throws and the check ends
                // silently.
                xr.MoveToContent();
            }
            catch { return; }

            // Text counts only when the element opened most recently is named "version", so a
            // later match overwrites an earlier one.
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    elementName = xr.Name;
                }
                else if (xr.NodeType == XmlNodeType.Text && xr.HasValue && elementName == "version")
                {
                    // Text such as 2.1.0 becomes version 2.1.0, while text that is not a version
                    // makes this constructor throw.
                    newestVersion = new Version(xr.Value);
                }
            }
            
            if (newestVersion > runVersion)
            {
                // DoWork runs on a worker thread, so the popup setup is marshalled onto the
                // notifier's own thread.
                taskbarNotifier1.Invoke(new Action(() => {
                    taskbarNotifier1.SetBackgroundBitmap(new Bitmap(Resources.skin3), Color.FromArgb(255, 0, 255));
                    taskbarNotifier1.SetCloseBitmap(new Bitmap(Resources.close), Color.FromArgb(255, 0, 255), new Point(280, 57));
                    taskbarNotifier1.TitleRectangle = new Rectangle(150, 57, 125, 28);
                    taskbarNotifier1.ContentRectangle = new Rectangle(75, 92, 215, 55);
                    taskbarNotifier1.ContentClick += TaskbarNotifier1_ContentClick;
                    taskbarNotifier1.Show(Konfigurator._("NEW_SOFTWARE"), Konfigurator._("NEW_SOFTWARE_DOWNLOAD"), 300, 5000, 300);
                }));
                
            }
        }

        private void TaskbarNotifier1_ContentClick(object sender, EventArgs e)
        {
            if (newestVersion > runVersion)
            {
                // Mono throws where no program can open the destination; the window goes on.
                try { Process.Start(Branding.Link1Destination); } catch (Win32Exception) { }
            }
        }
    }
}
