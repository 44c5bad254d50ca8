/*
 * Modal dialog for editing one input's working mode and lead resistance, held as two UInt16
 * properties that the caller passes in and reads back. The constructor builds a table of controls
 * at runtime and decodes the configuration word into them, and ChangeLanguage fills in the
 * translated texts and the mode list. The handlers find those controls again by their Name through
 * the "tlp" panel, so the names must stay in step. OK packs the controls back into the properties
 * and closes the dialog with DialogResult.OK, while Cancel closes it without changing them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVMEMEX.ModulyModbus.Konfigurator
{
    public partial class TEConfiguration : Form
    {
        public TEConfiguration(UInt16 inputCfg, UInt16 inputResistance)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterParent;

            // Clicking empty space on the form focuses the form itself, taking focus away from the
            // text box or combo box.
            this.Click += ((obj, arg) =>
            {
                (obj as Control).Focus();
            });

            // The panel is found later by the name "tlp", and it auto-sizes to fit its three
            // auto-sized columns.
            TableLayoutPanel tlp = new TableLayoutPanel() { Name = "tlp", AutoSize = true, Padding = new Padding(1), Location = new Point(15, 15), Width = 10, Height = 10, ColumnCount = 3 };
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle());
            tlp.Click += ((sender, args) =>
            {
                (sender as Control).Focus();
            });

            Label lbl = new Label() { AutoSize = true, Name = "InputModeLbl", TextAlign = ContentAlignment.MiddleRight, Anchor = AnchorStyles.None };
            tlp.Controls.Add(lbl, 0, 0);
            // The handlers and ChangeLanguage look this combo box up by this name, and its items
            // are added only in ChangeLanguage.
            ComboBox cb = new ComboBox() { Name = $"MOD6TIcfg", Anchor = AnchorStyles.None, FlatStyle = FlatStyle.Flat, Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
            tlp.SetColumnSpan(cb, 2);
            tlp.Controls.Add(cb, 1, 0);
            cb.SelectedIndexChanged += Cb_SelectedIndexChanged;

            lbl = new Label() { AutoSize = true, Name = "7k5resistor", Text = Konfigurator._("CONNECT_7k5"), ForeColor = Color.Red, TextAlign = ContentAlignment.TopCenter, Anchor = AnchorStyles.None };
            tlp.SetColumnSpan(lbl, 2);
            tlp.Controls.Add(lbl, 1, 1);

            CheckBox cbx = new CheckBox() { Name = $"MOD6TIcfg_CJCSET", AutoSize = true, FlatStyle = FlatStyle.Flat };
            tlp.SetColumnSpan(cbx, 2);
            tlp.Controls.Add(cbx, 0, 2);

            lbl = new Label { AutoSize = true, Name = "InputResistanceLbl", TextAlign = ContentAlignment.MiddleCenter };
            tlp.Controls.Add(lbl, 0, 3);
            // The TextBox holds the raw resistance count, and the label to its right shows that
            // count divided by 100.
            TextBox tb = new TextBox { Name = "InputResistance", Text = "0" };
            tb.TextChanged += Tb_TextChanged;
            tlp.Controls.Add(tb, 1, 3);
            lbl = new Label { AutoSize = true, Text = "0", Name = "InputResistanceVal", TextAlign = ContentAlignment.MiddleCenter };
            tlp.Controls.Add(lbl, 2, 3);

            InputCfg = inputCfg;
            InputResistance = inputResistance;

            // Bit 0x20 of the configuration word is the checkbox flag and the low five bits are
            // the mode index, so 0x23 gives a checked box and mode 3.
            if ((InputCfg & 0x20) == 0x20)
            {
                cbx.Checked = true;
            }
            else
            {
                cbx.Checked = false;
            }
            tb.Text = inputResistance.ToString();
            // Here lbl is the "InputResistanceVal" label, so an input of 150 shows "1.5 Ω".
            lbl.Text = $"{inputResistance / 100.0} Ω";

            // The panel must be on the form before ChangeLanguage runs, because its lookups and
            // the SelectedIndexChanged handler fired by setting SelectedIndex both search through
            // this.Controls.
            this.Controls.Add(tlp);
            this.ChangeLanguage();
        }

        private void Cb_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;

            // The red wiring notice is shown or hidden to follow the selected mode index.
            Label lbl = this.Controls["tlp"].Controls["7k5resistor"] as Label;
            if (index == 19 || index == 20)
            {
                lbl.Visible = true;
            }
            else
            {
                lbl.Visible = false;
            }
        }
        /// <summary>
        /// Mirrors the typed count into the Ω label as it is edited; if the text is empty, not a
        /// number or above 65535, the parse throws and the label keeps its last value.
        /// </summary>
        private void Tb_TextChanged(object sender, EventArgs e)
        {
            try
            {
                UInt16 resValue = UInt16.Parse((sender as TextBox).Text);
                Label lbl = this.Controls["tlp"].Controls["InputResistanceVal"] as Label;
                lbl.Text = $"{resValue / 100.0} Ω";
            }
            catch { }
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The mode list position becomes the low bits of the word and 0x20 is OR-ed in
                // when the box is ticked, so index 4 with the box ticked gives 0x24.
                InputCfg = (byte)(this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).SelectedIndex;
                if ((this.Controls["tlp"].Controls["MOD6TIcfg_CJCSET"] as CheckBox).Checked)
                {
                    InputCfg |= 0x20;
                }
                // Convert.ToUInt16 throws on text that is not a number or on values outside 0 to
                // 65535, and the catch then shows a message and leaves the dialog open with the
                // properties partly updated.
                InputResistance = Convert.ToUInt16(this.Controls["tlp"].Controls["InputResistance"].Text);

                // Setting DialogResult closes the modal dialog and returns OK to the caller of
                // ShowDialog.
                this.DialogResult = DialogResult.OK;
            }
            catch
            {
                MessageBox.Show(Konfigurator._("INCORRECT_VALUES"));
            }
        }

        /// <summary>
        /// Rebuilds the mode list from scratch, so the selection is taken again from the stored
        /// InputCfg, not from what the user had picked. The position of each item is the mode
        /// number stored in the word, so the order of the Add calls must not change.
        /// </summary>
        private void ChangeLanguage()
        {
            this.Controls.Find("InputModeLbl", true)[0].Text = Konfigurator._("INPUT_MODE");
            this.Controls.Find("MOD6TIcfg_CJCSET", true)[0].Text = Konfigurator._("CONST_JUNCTION_TEMP");
            this.Controls.Find("InputResistanceLbl", true)[0].Text = Konfigurator._("WIRES_RESISTANCE");
            button2.Text = Konfigurator._("CANCEL");
            button1.Text = Konfigurator._("OK");

            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Clear();
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("OFF"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("INPUT_0_2048"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("INPUT_0_256"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_J"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_K"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_T"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_N"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_S"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_R"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("TC_B"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT100_3"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT100_2"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("RES_0_8k"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("NI100"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("KTY81_110"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT500_3"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT500_2"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT1000_3"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).Items.Add(Konfigurator._("PT1000_2"));
            (this.Controls["tlp"].Controls["MOD6TIcfg"] as ComboBox).SelectedIndex = (InputCfg & 0x1F);

            this.Text = Konfigurator._("INPUT_MODE");
        }

        /// <summary>
        /// Uses the running executable's icon as the window icon.
        /// </summary>
        private void TEConfiguration_Load(object sender, EventArgs e)
        {
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        public UInt16 InputCfg { get; set; }

        public UInt16 InputResistance { get; set; }
    }
}
