using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class CounterConfiguration : Form
    {
        /// <summary>
        /// counterCfg is the counter's 16-bit configuration word. externalClock is set only for the
        /// counters that have the external clock, which is bit 8 of the word.
        /// </summary>
        public CounterConfiguration(UInt16 counterCfg, bool externalClock)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;

            // Lets a click on an empty area take focus away from the text box.
            this.Click += ((obj, arg) =>
            {
                (obj as Control).Focus();
            });

            TableLayoutPanel tlp = new TableLayoutPanel() { Name = "tlp", AutoSize = true, Padding = new Padding(1), Location = new Point(15, 15), Width = 10, Height = 10, ColumnCount = 2 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle());
            tlp.Click += ((sender, args) =>
            {
                (sender as Control).Focus();
            });

            Label lbl = new Label() { AutoSize = true, Name = "RegisterValueLbl", TextAlign = ContentAlignment.MiddleRight, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 0, 0);
            TextBox tb = new TextBox { Name = "CounterCfg", Text = counterCfg.ToString() };
            tlp.Controls.Add(tb, 1, 0);

            if (externalClock)
            {
                CheckBox cbx = new CheckBox() { Name = "ExternalClock", AutoSize = true, FlatStyle = FlatStyle.Flat, Checked = (counterCfg & 0x100) == 0x100 };
                // The check box and the register value show the same bit, so each follows the
                // other.
                cbx.CheckedChanged += Cbx_CheckedChanged;
                tb.TextChanged += Tb_TextChanged;
                tlp.SetColumnSpan(cbx, 2);
                tlp.Controls.Add(cbx, 0, 1);
            }

            CounterCfg = counterCfg;

            this.Controls.Add(tlp);
            this.ChangeLanguage();
        }

        private void Tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Text that is not a 16-bit number leaves the check box as it was.
                UInt16 value = UInt16.Parse((sender as TextBox).Text);
                (this.Controls["tlp"].Controls["ExternalClock"] as CheckBox).Checked = (value & 0x100) == 0x100;
            }
            catch { }
        }

        private void Cbx_CheckedChanged(object sender, EventArgs e)
        {
            TextBox tb = this.Controls["tlp"].Controls["CounterCfg"] as TextBox;
            try
            {
                UInt16 value = UInt16.Parse(tb.Text);
                tb.Text = ((sender as CheckBox).Checked ? value | 0x100 : value & ~0x100).ToString();
            }
            catch { }
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // A value that is not a 16-bit number throws here, so DialogResult stays unset
                // and the dialog remains open after the message.
                CounterCfg = Convert.ToUInt16(this.Controls["tlp"].Controls["CounterCfg"].Text);

                // Setting DialogResult closes the modal dialog and returns OK to the caller.
                this.DialogResult = DialogResult.OK;
            }
            catch
            {
                MessageBox.Show(Konfigurator._("INCORRECT_VALUES"));
            }
        }

        private void ChangeLanguage()
        {
            this.Controls.Find("RegisterValueLbl", true)[0].Text = Konfigurator._("REGISTER_VALUE");
            Control[] extClock = this.Controls.Find("ExternalClock", true);
            if (extClock.Length > 0)
            {
                extClock[0].Text = Konfigurator._("EXTERNAL_CLOCK");
            }
            button2.Text = Konfigurator._("CANCEL");
            button1.Text = Konfigurator._("OK");

            this.Text = Konfigurator._("COUNTER_CONF");
        }

        private void CounterConfiguration_Load(object sender, EventArgs e)
        {
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        /// <summary>
        /// The counter's configuration word. Bit 8 selects the external clock.
        /// </summary>
        public UInt16 CounterCfg { get; set; }
    }
}
