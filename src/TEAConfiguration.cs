using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class TEAConfiguration : Form
    {
        /// <summary>
        /// alarmoutCfg is the alarm output's configuration word: bit i set means the alarm of
        /// channel i switches the output. channels is how many channels the module has.
        /// </summary>
        public TEAConfiguration(UInt16 alarmoutCfg, int channels = 6)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;

            TableLayoutPanel tlp = new TableLayoutPanel() { Name = "tlp", AutoSize = true, Padding = new Padding(1), Location = new Point(15, 15), Width = 10, Height = 10, ColumnCount = 1 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            for (int i = 0; i < channels; i++)
            {
                CheckBox cbx = new CheckBox() { Name = $"Channel{i}", AutoSize = true, FlatStyle = FlatStyle.Flat, Text = String.Format(Konfigurator._("CHANNEL"), i + 1), Checked = (alarmoutCfg & (1 << i)) != 0 };
                tlp.Controls.Add(cbx, 0, i);
            }

            AlarmoutCfg = alarmoutCfg;

            this.Controls.Add(tlp);
            // The buttons are anchored to the bottom, so they stay below the channel list.
            this.ClientSize = new Size(this.ClientSize.Width, tlp.PreferredSize.Height + 60);
            this.ChangeLanguage();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Only the bits of the listed channels change; the rest of the word is kept.
            foreach (CheckBox cbx in this.Controls["tlp"].Controls)
            {
                int bit = 1 << Convert.ToInt32(cbx.Name.Substring(7));
                AlarmoutCfg = (UInt16)(cbx.Checked ? AlarmoutCfg | bit : AlarmoutCfg & ~bit);
            }

            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            this.DialogResult = DialogResult.OK;
        }

        private void ChangeLanguage()
        {
            button2.Text = Konfigurator._("CANCEL");
            button1.Text = Konfigurator._("OK");

            this.Text = Konfigurator._("ALARM_OUTPUT_SETTINGS");
        }

        private void TEAConfiguration_Load(object sender, EventArgs e)
        {
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        /// <summary>
        /// Bit i is set when the alarm of channel i switches the output.
        /// </summary>
        public UInt16 AlarmoutCfg { get; set; }
    }
}
