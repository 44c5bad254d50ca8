namespace EVMEMEX.ModulyModbus.Konfigurator
{
    partial class Konfigurator
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.openFileButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.sendToDevice = new System.Windows.Forms.Button();
            this.connectionButton = new System.Windows.Forms.Button();
            this.currentModuleConfiguration = new System.Windows.Forms.TableLayoutPanel();
            this.currentModule = new System.Windows.Forms.Label();
            this.currentDeviceCombo = new System.Windows.Forms.ComboBox();
            this.label38 = new System.Windows.Forms.Label();
            this.LangComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageMOD8DI8DO = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tabPageMOD8DI8RO = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.tabPageMOD16DI = new System.Windows.Forms.TabPage();
            this.groupBox16DI = new System.Windows.Forms.GroupBox();
            this.tabPageMOD16DO = new System.Windows.Forms.TabPage();
            this.groupBox16DO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD6RO = new System.Windows.Forms.TabPage();
            this.groupBox6RO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD16RO = new System.Windows.Forms.TabPage();
            this.groupBox16RO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD6TI = new System.Windows.Forms.TabPage();
            this.groupBox6TI = new System.Windows.Forms.GroupBox();
            this.tabPageMOD8AI2DO = new System.Windows.Forms.TabPage();
            this.groupBox8AI2DO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD8AO = new System.Windows.Forms.TabPage();
            this.groupBox8AO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD8TO = new System.Windows.Forms.TabPage();
            this.groupBox8TO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD4DI = new System.Windows.Forms.TabPage();
            this.groupBox4DI = new System.Windows.Forms.GroupBox();
            this.tabPageMOD4DO = new System.Windows.Forms.TabPage();
            this.groupBox4DO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD2I2O = new System.Windows.Forms.TabPage();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tabPageMOD1TI1DO = new System.Windows.Forms.TabPage();
            this.groupBox1TI1DO = new System.Windows.Forms.GroupBox();
            this.tabPageMOD1AI = new System.Windows.Forms.TabPage();
            this.groupBox1AI = new System.Windows.Forms.GroupBox();
            this.tabPageMOD1AO = new System.Windows.Forms.TabPage();
            this.groupBox1AOIn = new System.Windows.Forms.GroupBox();
            this.groupBox1AOut = new System.Windows.Forms.GroupBox();
            this.tabPageMODETH = new System.Windows.Forms.TabPage();
            this.modEthInputGroup = new System.Windows.Forms.GroupBox();
            this.modEthOutputGroup = new System.Windows.Forms.GroupBox();
            this.tabPageInfo = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label34 = new System.Windows.Forms.Label();
            this.softwareVersion = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.USBStatus = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.DeviceType = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.DeviceFirmware = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.button2 = new System.Windows.Forms.Button();
            this.tabPageTransmisja = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.transTLP = new System.Windows.Forms.TableLayoutPanel();
            this.label25 = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.modbusAddressTxt = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.baudrateCmb = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.parityCmb = new System.Windows.Forms.ComboBox();
            this.label33 = new System.Windows.Forms.Label();
            this.dataBitsCmb = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.stopBitsCmb = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.responseDelayTxt = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.modbusTypeCmb = new System.Windows.Forms.ComboBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.statsTLP = new System.Windows.Forms.TableLayoutPanel();
            this.label26 = new System.Windows.Forms.Label();
            this.receivedFramesTxt = new System.Windows.Forms.TextBox();
            this.label27 = new System.Windows.Forms.Label();
            this.receiverErrorFramesTxt = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.transmittedFramesTxt = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.currentModuleConfiguration.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageMOD8DI8DO.SuspendLayout();
            this.tabPageMOD8DI8RO.SuspendLayout();
            this.tabPageMOD16DI.SuspendLayout();
            this.tabPageMOD16DO.SuspendLayout();
            this.tabPageMOD6RO.SuspendLayout();
            this.tabPageMOD16RO.SuspendLayout();
            this.tabPageMOD6TI.SuspendLayout();
            this.tabPageMOD8AI2DO.SuspendLayout();
            this.tabPageMOD8AO.SuspendLayout();
            this.tabPageMOD8TO.SuspendLayout();
            this.tabPageMOD4DI.SuspendLayout();
            this.tabPageMOD4DO.SuspendLayout();
            this.tabPageMOD2I2O.SuspendLayout();
            this.tabPageMOD1TI1DO.SuspendLayout();
            this.tabPageMOD1AI.SuspendLayout();
            this.tabPageMOD1AO.SuspendLayout();
            this.tabPageMODETH.SuspendLayout();
            this.tabPageInfo.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tableLayoutPanel6.SuspendLayout();
            this.tabPageTransmisja.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.transTLP.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.statsTLP.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 10;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.openFileButton, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.saveButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.connectButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.sendToDevice, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.connectionButton, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.currentModuleConfiguration, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.label38, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.LangComboBox, 7, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 8, 0);
            this.tableLayoutPanel1.Controls.Add(this.progressBar1, 9, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1180, 58);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // openFileButton
            // 
            this.openFileButton.Name = "openFileButton";
            this.openFileButton.Size = new System.Drawing.Size(52, 52);
            this.openFileButton.TabIndex = 0;
            this.openFileButton.Text = "Otwórz";
            this.openFileButton.UseVisualStyleBackColor = true;
            this.openFileButton.Click += new System.EventHandler(this.OpenFileButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(52, 52);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Zapisz";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.connectButton.Enabled = false;
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(52, 52);
            this.connectButton.TabIndex = 2;
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.ConnectButton_Click);
            // 
            // sendToDevice
            // 
            this.sendToDevice.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.sendToDevice.Enabled = false;
            this.sendToDevice.Name = "sendToDevice";
            this.sendToDevice.Size = new System.Drawing.Size(52, 52);
            this.sendToDevice.TabIndex = 3;
            this.sendToDevice.UseVisualStyleBackColor = true;
            this.sendToDevice.Click += new System.EventHandler(this.SendToDevice_Click);
            // 
            // connectionButton
            // 
            this.connectionButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.connectionButton.Name = "connectionButton";
            this.connectionButton.Size = new System.Drawing.Size(52, 52);
            this.connectionButton.TabIndex = 4;
            this.connectionButton.UseVisualStyleBackColor = true;
            // 
            // currentModuleConfiguration
            // 
            this.currentModuleConfiguration.AutoSize = true;
            this.currentModuleConfiguration.ColumnCount = 1;
            this.currentModuleConfiguration.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.currentModuleConfiguration.Controls.Add(this.currentModule, 0, 0);
            this.currentModuleConfiguration.Controls.Add(this.currentDeviceCombo, 0, 1);
            this.currentModuleConfiguration.Name = "currentModuleConfiguration";
            this.currentModuleConfiguration.RowCount = 2;
            this.currentModuleConfiguration.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.currentModuleConfiguration.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.currentModuleConfiguration.Size = new System.Drawing.Size(176, 46);
            this.currentModuleConfiguration.TabIndex = 5;
            // 
            // currentModule
            // 
            this.currentModule.AutoSize = true;
            this.currentModule.Name = "currentModule";
            this.currentModule.Text = "Typ urządzenia";
            // 
            // currentDeviceCombo
            // 
            this.currentDeviceCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.currentDeviceCombo.Items.AddRange(new object[] {
            "----------",
            "EVMEMEX-8DI8DO",
            "EVMEMEX-8DI8RO",
            "EVMEMEX-16DI",
            "EVMEMEX-16DO",
            "EVMEMEX-6RO",
            "EVMEMEX-16RO",
            "EVMEMEX-6TI",
            "EVMEMEX-8AI2DO",
            "EVMEMEX-8AO",
            "EVMEMEX-8TO",
            "EVMEMEX-4DI",
            "EVMEMEX-4DO",
            "EVMEMEX-2I2O",
            "EVMEMEX-1TI1DO",
            "EVMEMEX-1AI",
            "EVMEMEX-1AO",
            "EVMEMEX-ETH"});
            this.currentDeviceCombo.Name = "currentDeviceCombo";
            this.currentDeviceCombo.Size = new System.Drawing.Size(170, 21);
            this.currentDeviceCombo.TabIndex = 0;
            this.currentDeviceCombo.SelectedIndexChanged += new System.EventHandler(this.OfflineDeviceCombo_SelectedIndexChanged);
            // 
            // label38
            // 
            this.label38.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label38.AutoSize = true;
            this.label38.Name = "label38";
            this.label38.Text = "Język";
            // 
            // LangComboBox
            // 
            this.LangComboBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.LangComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LangComboBox.Items.AddRange(new object[] {
            "Polski",
            "English",
            "Deutsch",
            "Русский",
            "Český"});
            this.LangComboBox.Name = "LangComboBox";
            this.LangComboBox.Size = new System.Drawing.Size(100, 21);
            this.LangComboBox.TabIndex = 6;
            this.LangComboBox.SelectedIndexChanged += new System.EventHandler(this.LangComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Name = "label1";
            this.label1.Text = "Postęp";
            this.label1.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(200, 23);
            this.progressBar1.TabIndex = 7;
            this.progressBar1.Visible = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPageMOD8DI8DO);
            this.tabControl1.Controls.Add(this.tabPageMOD8DI8RO);
            this.tabControl1.Controls.Add(this.tabPageMOD16DI);
            this.tabControl1.Controls.Add(this.tabPageMOD16DO);
            this.tabControl1.Controls.Add(this.tabPageMOD6RO);
            this.tabControl1.Controls.Add(this.tabPageMOD16RO);
            this.tabControl1.Controls.Add(this.tabPageMOD6TI);
            this.tabControl1.Controls.Add(this.tabPageMOD8AI2DO);
            this.tabControl1.Controls.Add(this.tabPageMOD8AO);
            this.tabControl1.Controls.Add(this.tabPageMOD8TO);
            this.tabControl1.Controls.Add(this.tabPageMOD4DI);
            this.tabControl1.Controls.Add(this.tabPageMOD4DO);
            this.tabControl1.Controls.Add(this.tabPageMOD2I2O);
            this.tabControl1.Controls.Add(this.tabPageMOD1TI1DO);
            this.tabControl1.Controls.Add(this.tabPageMOD1AI);
            this.tabControl1.Controls.Add(this.tabPageMOD1AO);
            this.tabControl1.Controls.Add(this.tabPageMODETH);
            this.tabControl1.Controls.Add(this.tabPageInfo);
            this.tabControl1.Controls.Add(this.tabPageTransmisja);
            this.tabControl1.Location = new System.Drawing.Point(0, 60);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1180, 720);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabControl1_Selecting);
            // 
            // tabPageMOD8DI8DO
            // 
            this.tabPageMOD8DI8DO.AutoScroll = true;
            this.tabPageMOD8DI8DO.Controls.Add(this.groupBox3);
            this.tabPageMOD8DI8DO.Controls.Add(this.groupBox1);
            this.tabPageMOD8DI8DO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD8DI8DO.Name = "tabPageMOD8DI8DO";
            this.tabPageMOD8DI8DO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD8DI8DO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD8DI8DO.Text = "EVMEMEX-8DI8DO";
            this.tabPageMOD8DI8DO.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1166, 100);
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.AutoSize = true;
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(1166, 100);
            this.groupBox3.TabStop = false;
            // 
            // tabPageMOD8DI8RO
            // 
            this.tabPageMOD8DI8RO.AutoScroll = true;
            this.tabPageMOD8DI8RO.Controls.Add(this.groupBox8);
            this.tabPageMOD8DI8RO.Controls.Add(this.groupBox7);
            this.tabPageMOD8DI8RO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD8DI8RO.Name = "tabPageMOD8DI8RO";
            this.tabPageMOD8DI8RO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD8DI8RO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD8DI8RO.Text = "EVMEMEX-8DI8RO";
            this.tabPageMOD8DI8RO.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.AutoSize = true;
            this.groupBox7.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(1166, 100);
            this.groupBox7.TabStop = false;
            // 
            // groupBox8
            // 
            this.groupBox8.AutoSize = true;
            this.groupBox8.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(1166, 100);
            this.groupBox8.TabStop = false;
            // 
            // tabPageMOD16DI
            // 
            this.tabPageMOD16DI.AutoScroll = true;
            this.tabPageMOD16DI.Controls.Add(this.groupBox16DI);
            this.tabPageMOD16DI.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD16DI.Name = "tabPageMOD16DI";
            this.tabPageMOD16DI.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD16DI.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD16DI.Text = "EVMEMEX-16DI";
            this.tabPageMOD16DI.UseVisualStyleBackColor = true;
            // 
            // groupBox16DI
            // 
            this.groupBox16DI.AutoSize = true;
            this.groupBox16DI.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox16DI.Name = "groupBox16DI";
            this.groupBox16DI.Size = new System.Drawing.Size(1166, 100);
            this.groupBox16DI.TabStop = false;
            // 
            // tabPageMOD16DO
            // 
            this.tabPageMOD16DO.AutoScroll = true;
            this.tabPageMOD16DO.Controls.Add(this.groupBox16DO);
            this.tabPageMOD16DO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD16DO.Name = "tabPageMOD16DO";
            this.tabPageMOD16DO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD16DO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD16DO.Text = "EVMEMEX-16DO";
            this.tabPageMOD16DO.UseVisualStyleBackColor = true;
            // 
            // groupBox16DO
            // 
            this.groupBox16DO.AutoSize = true;
            this.groupBox16DO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox16DO.Name = "groupBox16DO";
            this.groupBox16DO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox16DO.TabStop = false;
            // 
            // tabPageMOD6RO
            // 
            this.tabPageMOD6RO.AutoScroll = true;
            this.tabPageMOD6RO.Controls.Add(this.groupBox6RO);
            this.tabPageMOD6RO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD6RO.Name = "tabPageMOD6RO";
            this.tabPageMOD6RO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD6RO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD6RO.Text = "EVMEMEX-6RO";
            this.tabPageMOD6RO.UseVisualStyleBackColor = true;
            // 
            // groupBox6RO
            // 
            this.groupBox6RO.AutoSize = true;
            this.groupBox6RO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox6RO.Name = "groupBox6RO";
            this.groupBox6RO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox6RO.TabStop = false;
            // 
            // tabPageMOD16RO
            // 
            this.tabPageMOD16RO.AutoScroll = true;
            this.tabPageMOD16RO.Controls.Add(this.groupBox16RO);
            this.tabPageMOD16RO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD16RO.Name = "tabPageMOD16RO";
            this.tabPageMOD16RO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD16RO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD16RO.Text = "EVMEMEX-16RO";
            this.tabPageMOD16RO.UseVisualStyleBackColor = true;
            // 
            // groupBox16RO
            // 
            this.groupBox16RO.AutoSize = true;
            this.groupBox16RO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox16RO.Name = "groupBox16RO";
            this.groupBox16RO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox16RO.TabStop = false;
            // 
            // tabPageMOD6TI
            // 
            this.tabPageMOD6TI.AutoScroll = true;
            this.tabPageMOD6TI.Controls.Add(this.groupBox6TI);
            this.tabPageMOD6TI.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD6TI.Name = "tabPageMOD6TI";
            this.tabPageMOD6TI.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD6TI.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD6TI.Text = "EVMEMEX-6TI";
            this.tabPageMOD6TI.UseVisualStyleBackColor = true;
            // 
            // groupBox6TI
            // 
            this.groupBox6TI.AutoSize = true;
            this.groupBox6TI.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox6TI.Name = "groupBox6TI";
            this.groupBox6TI.Size = new System.Drawing.Size(1166, 100);
            this.groupBox6TI.TabStop = false;
            // 
            // tabPageMOD8AI2DO
            // 
            this.tabPageMOD8AI2DO.AutoScroll = true;
            this.tabPageMOD8AI2DO.Controls.Add(this.groupBox8AI2DO);
            this.tabPageMOD8AI2DO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD8AI2DO.Name = "tabPageMOD8AI2DO";
            this.tabPageMOD8AI2DO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD8AI2DO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD8AI2DO.Text = "EVMEMEX-8AI2DO";
            this.tabPageMOD8AI2DO.UseVisualStyleBackColor = true;
            // 
            // groupBox8AI2DO
            // 
            this.groupBox8AI2DO.AutoSize = true;
            this.groupBox8AI2DO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox8AI2DO.Name = "groupBox8AI2DO";
            this.groupBox8AI2DO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox8AI2DO.TabStop = false;
            // 
            // tabPageMOD8AO
            // 
            this.tabPageMOD8AO.AutoScroll = true;
            this.tabPageMOD8AO.Controls.Add(this.groupBox8AO);
            this.tabPageMOD8AO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD8AO.Name = "tabPageMOD8AO";
            this.tabPageMOD8AO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD8AO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD8AO.Text = "EVMEMEX-8AO";
            this.tabPageMOD8AO.UseVisualStyleBackColor = true;
            // 
            // groupBox8AO
            // 
            this.groupBox8AO.AutoSize = true;
            this.groupBox8AO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox8AO.Name = "groupBox8AO";
            this.groupBox8AO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox8AO.TabStop = false;
            // 
            // tabPageMOD8TO
            // 
            this.tabPageMOD8TO.AutoScroll = true;
            this.tabPageMOD8TO.Controls.Add(this.groupBox8TO);
            this.tabPageMOD8TO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD8TO.Name = "tabPageMOD8TO";
            this.tabPageMOD8TO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD8TO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD8TO.Text = "EVMEMEX-8TO";
            this.tabPageMOD8TO.UseVisualStyleBackColor = true;
            // 
            // groupBox8TO
            // 
            this.groupBox8TO.AutoSize = true;
            this.groupBox8TO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox8TO.Name = "groupBox8TO";
            this.groupBox8TO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox8TO.TabStop = false;
            // 
            // tabPageMOD4DI
            // 
            this.tabPageMOD4DI.AutoScroll = true;
            this.tabPageMOD4DI.Controls.Add(this.groupBox4DI);
            this.tabPageMOD4DI.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD4DI.Name = "tabPageMOD4DI";
            this.tabPageMOD4DI.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD4DI.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD4DI.Text = "EVMEMEX-4DI";
            this.tabPageMOD4DI.UseVisualStyleBackColor = true;
            // 
            // groupBox4DI
            // 
            this.groupBox4DI.AutoSize = true;
            this.groupBox4DI.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox4DI.Name = "groupBox4DI";
            this.groupBox4DI.Size = new System.Drawing.Size(1166, 100);
            this.groupBox4DI.TabStop = false;
            // 
            // tabPageMOD4DO
            // 
            this.tabPageMOD4DO.AutoScroll = true;
            this.tabPageMOD4DO.Controls.Add(this.groupBox4DO);
            this.tabPageMOD4DO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD4DO.Name = "tabPageMOD4DO";
            this.tabPageMOD4DO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD4DO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD4DO.Text = "EVMEMEX-4DO";
            this.tabPageMOD4DO.UseVisualStyleBackColor = true;
            // 
            // groupBox4DO
            // 
            this.groupBox4DO.AutoSize = true;
            this.groupBox4DO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox4DO.Name = "groupBox4DO";
            this.groupBox4DO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox4DO.TabStop = false;
            // 
            // tabPageMOD2I2O
            // 
            this.tabPageMOD2I2O.AutoScroll = true;
            this.tabPageMOD2I2O.Controls.Add(this.groupBox2);
            this.tabPageMOD2I2O.Controls.Add(this.groupBox6);
            this.tabPageMOD2I2O.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD2I2O.Name = "tabPageMOD2I2O";
            this.tabPageMOD2I2O.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD2I2O.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD2I2O.Text = "EVMEMEX-2I2O";
            this.tabPageMOD2I2O.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.AutoSize = true;
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(1166, 100);
            this.groupBox6.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.AutoSize = true;
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(1166, 100);
            this.groupBox2.TabStop = false;
            // 
            // tabPageMOD1TI1DO
            // 
            this.tabPageMOD1TI1DO.AutoScroll = true;
            this.tabPageMOD1TI1DO.Controls.Add(this.groupBox1TI1DO);
            this.tabPageMOD1TI1DO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD1TI1DO.Name = "tabPageMOD1TI1DO";
            this.tabPageMOD1TI1DO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD1TI1DO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD1TI1DO.Text = "EVMEMEX-1TI1DO";
            this.tabPageMOD1TI1DO.UseVisualStyleBackColor = true;
            // 
            // groupBox1TI1DO
            // 
            this.groupBox1TI1DO.AutoSize = true;
            this.groupBox1TI1DO.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1TI1DO.Name = "groupBox1TI1DO";
            this.groupBox1TI1DO.Size = new System.Drawing.Size(1166, 100);
            this.groupBox1TI1DO.TabStop = false;
            // 
            // tabPageMOD1AI
            // 
            this.tabPageMOD1AI.AutoScroll = true;
            this.tabPageMOD1AI.Controls.Add(this.groupBox1AI);
            this.tabPageMOD1AI.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD1AI.Name = "tabPageMOD1AI";
            this.tabPageMOD1AI.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD1AI.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD1AI.Text = "EVMEMEX-1AI";
            this.tabPageMOD1AI.UseVisualStyleBackColor = true;
            // 
            // groupBox1AI
            // 
            this.groupBox1AI.AutoSize = true;
            this.groupBox1AI.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1AI.Name = "groupBox1AI";
            this.groupBox1AI.Size = new System.Drawing.Size(1166, 100);
            this.groupBox1AI.TabStop = false;
            // 
            // tabPageMOD1AO
            // 
            this.tabPageMOD1AO.AutoScroll = true;
            this.tabPageMOD1AO.Controls.Add(this.groupBox1AOut);
            this.tabPageMOD1AO.Controls.Add(this.groupBox1AOIn);
            this.tabPageMOD1AO.Location = new System.Drawing.Point(4, 22);
            this.tabPageMOD1AO.Name = "tabPageMOD1AO";
            this.tabPageMOD1AO.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMOD1AO.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMOD1AO.Text = "EVMEMEX-1AO";
            this.tabPageMOD1AO.UseVisualStyleBackColor = true;
            // 
            // groupBox1AOIn
            // 
            this.groupBox1AOIn.AutoSize = true;
            this.groupBox1AOIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1AOIn.Name = "groupBox1AOIn";
            this.groupBox1AOIn.Size = new System.Drawing.Size(1166, 100);
            this.groupBox1AOIn.TabStop = false;
            // 
            // groupBox1AOut
            // 
            this.groupBox1AOut.AutoSize = true;
            this.groupBox1AOut.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1AOut.Name = "groupBox1AOut";
            this.groupBox1AOut.Size = new System.Drawing.Size(1166, 100);
            this.groupBox1AOut.TabStop = false;
            // 
            // tabPageMODETH
            // 
            this.tabPageMODETH.AutoScroll = true;
            this.tabPageMODETH.Controls.Add(this.modEthOutputGroup);
            this.tabPageMODETH.Controls.Add(this.modEthInputGroup);
            this.tabPageMODETH.Location = new System.Drawing.Point(4, 22);
            this.tabPageMODETH.Name = "tabPageMODETH";
            this.tabPageMODETH.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMODETH.Size = new System.Drawing.Size(1172, 696);
            this.tabPageMODETH.Text = "EVMEMEX-ETH";
            this.tabPageMODETH.UseVisualStyleBackColor = true;
            // 
            // modEthInputGroup
            // 
            this.modEthInputGroup.AutoSize = true;
            this.modEthInputGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this.modEthInputGroup.Name = "modEthInputGroup";
            this.modEthInputGroup.Size = new System.Drawing.Size(1166, 100);
            this.modEthInputGroup.TabStop = false;
            // 
            // modEthOutputGroup
            // 
            this.modEthOutputGroup.AutoSize = true;
            this.modEthOutputGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this.modEthOutputGroup.Name = "modEthOutputGroup";
            this.modEthOutputGroup.Size = new System.Drawing.Size(1166, 100);
            this.modEthOutputGroup.TabStop = false;
            // 
            // tabPageInfo
            // 
            this.tabPageInfo.Controls.Add(this.tableLayoutPanel2);
            this.tabPageInfo.Location = new System.Drawing.Point(4, 22);
            this.tabPageInfo.Name = "tabPageInfo";
            this.tabPageInfo.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInfo.Size = new System.Drawing.Size(1172, 694);
            this.tabPageInfo.Text = "Info";
            this.tabPageInfo.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.label34, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.softwareVersion, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label13, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.USBStatus, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label14, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.DeviceType, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.label16, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel5, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label12, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox2, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel6, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.button2, 1, 6);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(20, 20);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 7;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(500, 300);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // label34
            // 
            this.label34.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label34.AutoSize = true;
            this.label34.Name = "label34";
            this.label34.Text = "Wersja programu";
            // 
            // softwareVersion
            // 
            this.softwareVersion.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.softwareVersion.AutoSize = true;
            this.softwareVersion.Name = "softwareVersion";
            this.softwareVersion.Text = "0.0.0.0";
            // 
            // label13
            // 
            this.label13.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label13.AutoSize = true;
            this.label13.Name = "label13";
            this.label13.Text = "Stan połączenia";
            // 
            // USBStatus
            // 
            this.USBStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.USBStatus.AutoSize = true;
            this.USBStatus.Name = "USBStatus";
            // 
            // label14
            // 
            this.label14.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label14.AutoSize = true;
            this.label14.Name = "label14";
            this.label14.Text = "Typ urządzenia";
            // 
            // DeviceType
            // 
            this.DeviceType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.DeviceType.AutoSize = true;
            this.DeviceType.Name = "DeviceType";
            // 
            // label16
            // 
            this.label16.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label16.AutoSize = true;
            this.label16.Name = "label16";
            this.label16.Text = "Wersja oprogramowania";
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.AutoSize = true;
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.Controls.Add(this.DeviceFirmware, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.button1, 1, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(200, 29);
            this.tableLayoutPanel5.TabIndex = 0;
            // 
            // DeviceFirmware
            // 
            this.DeviceFirmware.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.DeviceFirmware.AutoSize = true;
            this.DeviceFirmware.Name = "DeviceFirmware";
            this.DeviceFirmware.Text = "------";
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.Name = "button1";
            this.button1.TabIndex = 0;
            this.button1.Text = "Aktualizuj";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // label12
            // 
            this.label12.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label12.AutoSize = true;
            this.label12.Name = "label12";
            this.label12.Text = "Producent";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(200, 60);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabStop = false;
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.AutoSize = true;
            this.tableLayoutPanel6.ColumnCount = 1;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.Controls.Add(this.linkLabel1, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.linkLabel2, 0, 1);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 2;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel6.Size = new System.Drawing.Size(200, 40);
            this.tableLayoutPanel6.TabIndex = 1;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabIndex = 0;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
            // 
            // linkLabel2
            // 
            this.linkLabel2.AutoSize = true;
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.TabIndex = 1;
            this.linkLabel2.TabStop = true;
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // button2
            // 
            this.button2.AutoSize = true;
            this.button2.Name = "button2";
            this.button2.TabIndex = 2;
            this.button2.Text = "Pobierz oprogramowanie";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.Button2_Click);
            // 
            // tabPageTransmisja
            // 
            this.tabPageTransmisja.Controls.Add(this.tableLayoutPanel4);
            this.tabPageTransmisja.Location = new System.Drawing.Point(4, 22);
            this.tabPageTransmisja.Name = "tabPageTransmisja";
            this.tabPageTransmisja.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTransmisja.Size = new System.Drawing.Size(1172, 694);
            this.tabPageTransmisja.Text = "Transmisja";
            this.tabPageTransmisja.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.groupBox4, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.groupBox5, 0, 1);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel4.TabIndex = 0;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.transTLP);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(1160, 445);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Konfiguracja transmisji";
            // 
            // transTLP
            // 
            this.transTLP.AutoSize = true;
            this.transTLP.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.transTLP.ColumnCount = 2;
            this.transTLP.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.transTLP.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.transTLP.Controls.Add(this.label25, 0, 0);
            this.transTLP.Controls.Add(this.tableLayoutPanel3, 1, 0);
            this.transTLP.Controls.Add(this.label2, 0, 1);
            this.transTLP.Controls.Add(this.modbusAddressTxt, 1, 1);
            this.transTLP.Controls.Add(this.label3, 0, 2);
            this.transTLP.Controls.Add(this.baudrateCmb, 1, 2);
            this.transTLP.Controls.Add(this.label4, 0, 3);
            this.transTLP.Controls.Add(this.parityCmb, 1, 3);
            this.transTLP.Controls.Add(this.label33, 0, 4);
            this.transTLP.Controls.Add(this.dataBitsCmb, 1, 4);
            this.transTLP.Controls.Add(this.label5, 0, 5);
            this.transTLP.Controls.Add(this.stopBitsCmb, 1, 5);
            this.transTLP.Controls.Add(this.label6, 0, 6);
            this.transTLP.Controls.Add(this.responseDelayTxt, 1, 6);
            this.transTLP.Controls.Add(this.label10, 0, 7);
            this.transTLP.Controls.Add(this.modbusTypeCmb, 1, 7);
            this.transTLP.Location = new System.Drawing.Point(350, 60);
            this.transTLP.Name = "transTLP";
            this.transTLP.RowCount = 8;
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.transTLP.Size = new System.Drawing.Size(400, 240);
            this.transTLP.TabIndex = 0;
            // 
            // label25
            // 
            this.label25.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label25.AutoSize = true;
            this.label25.Name = "label25";
            this.label25.Text = "Źródło adresu";
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.radioButton1, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.radioButton2, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(220, 26);
            this.tableLayoutPanel3.TabIndex = 0;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Przełączniki";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.RadioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Program";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.RadioButton2_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.label2.Name = "label2";
            this.label2.Text = "Adres";
            // 
            // modbusAddressTxt
            // 
            this.modbusAddressTxt.Enabled = false;
            this.modbusAddressTxt.Name = "modbusAddressTxt";
            this.modbusAddressTxt.Size = new System.Drawing.Size(120, 20);
            this.modbusAddressTxt.TabIndex = 1;
            this.modbusAddressTxt.Enter += new System.EventHandler(this.Txt_Enter);
            this.modbusAddressTxt.Leave += new System.EventHandler(this.Txt_Leave);
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Name = "label3";
            this.label3.Text = "Prędkość";
            // 
            // baudrateCmb
            // 
            this.baudrateCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baudrateCmb.Items.AddRange(new object[] {
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.baudrateCmb.Name = "baudrateCmb";
            this.baudrateCmb.Size = new System.Drawing.Size(120, 21);
            this.baudrateCmb.TabIndex = 2;
            this.baudrateCmb.Enter += new System.EventHandler(this.Cmb_Enter);
            this.baudrateCmb.Leave += new System.EventHandler(this.Cmb_Leave);
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.label4.Name = "label4";
            this.label4.Text = "Parzystość";
            // 
            // parityCmb
            // 
            this.parityCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parityCmb.Items.AddRange(new object[] {
            "Brak",
            "Nieparzysta",
            "Parzysta",
            "Zawsze 1",
            "Zawsze 0"});
            this.parityCmb.Name = "parityCmb";
            this.parityCmb.Size = new System.Drawing.Size(120, 21);
            this.parityCmb.TabIndex = 3;
            this.parityCmb.Enter += new System.EventHandler(this.Cmb_Enter);
            this.parityCmb.Leave += new System.EventHandler(this.Cmb_Leave);
            // 
            // label33
            // 
            this.label33.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label33.AutoSize = true;
            this.label33.Name = "label33";
            this.label33.Text = "Bity danych";
            // 
            // dataBitsCmb
            // 
            this.dataBitsCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataBitsCmb.Items.AddRange(new object[] {
            "7",
            "8"});
            this.dataBitsCmb.Name = "dataBitsCmb";
            this.dataBitsCmb.Size = new System.Drawing.Size(120, 21);
            this.dataBitsCmb.TabIndex = 4;
            this.dataBitsCmb.Enter += new System.EventHandler(this.Cmb_Enter);
            this.dataBitsCmb.Leave += new System.EventHandler(this.Cmb_Leave);
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label5.AutoSize = true;
            this.label5.Name = "label5";
            this.label5.Text = "Bity stopu";
            // 
            // stopBitsCmb
            // 
            this.stopBitsCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stopBitsCmb.Items.AddRange(new object[] {
            "1",
            "2"});
            this.stopBitsCmb.Name = "stopBitsCmb";
            this.stopBitsCmb.Size = new System.Drawing.Size(120, 21);
            this.stopBitsCmb.TabIndex = 5;
            this.stopBitsCmb.Enter += new System.EventHandler(this.Cmb_Enter);
            this.stopBitsCmb.Leave += new System.EventHandler(this.Cmb_Leave);
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label6.AutoSize = true;
            this.label6.Name = "label6";
            this.label6.Text = "Opóźnienie odpowiedzi";
            // 
            // responseDelayTxt
            // 
            this.responseDelayTxt.Name = "responseDelayTxt";
            this.responseDelayTxt.Size = new System.Drawing.Size(120, 20);
            this.responseDelayTxt.TabIndex = 6;
            this.responseDelayTxt.Enter += new System.EventHandler(this.Txt_Enter);
            this.responseDelayTxt.Leave += new System.EventHandler(this.Txt_Leave);
            // 
            // label10
            // 
            this.label10.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label10.AutoSize = true;
            this.label10.Name = "label10";
            this.label10.Text = "Tryb Modbus";
            // 
            // modbusTypeCmb
            // 
            this.modbusTypeCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modbusTypeCmb.Items.AddRange(new object[] {
            "RTU",
            "ASCII"});
            this.modbusTypeCmb.Name = "modbusTypeCmb";
            this.modbusTypeCmb.Size = new System.Drawing.Size(120, 21);
            this.modbusTypeCmb.TabIndex = 7;
            this.modbusTypeCmb.Enter += new System.EventHandler(this.Cmb_Enter);
            this.modbusTypeCmb.Leave += new System.EventHandler(this.Cmb_Leave);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.statsTLP);
            this.groupBox5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(1160, 240);
            this.groupBox5.TabIndex = 1;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Statystyka ramek";
            // 
            // statsTLP
            // 
            this.statsTLP.AutoSize = true;
            this.statsTLP.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.statsTLP.ColumnCount = 2;
            this.statsTLP.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.statsTLP.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.statsTLP.Controls.Add(this.label26, 0, 0);
            this.statsTLP.Controls.Add(this.receivedFramesTxt, 1, 0);
            this.statsTLP.Controls.Add(this.label27, 0, 1);
            this.statsTLP.Controls.Add(this.receiverErrorFramesTxt, 1, 1);
            this.statsTLP.Controls.Add(this.label28, 0, 2);
            this.statsTLP.Controls.Add(this.transmittedFramesTxt, 1, 2);
            this.statsTLP.Location = new System.Drawing.Point(350, 60);
            this.statsTLP.Name = "statsTLP";
            this.statsTLP.RowCount = 3;
            this.statsTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.statsTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.statsTLP.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.statsTLP.Size = new System.Drawing.Size(400, 80);
            this.statsTLP.TabIndex = 0;
            // 
            // label26
            // 
            this.label26.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label26.AutoSize = true;
            this.label26.Name = "label26";
            this.label26.Text = "Ramki odebrane";
            // 
            // receivedFramesTxt
            // 
            this.receivedFramesTxt.Name = "receivedFramesTxt";
            this.receivedFramesTxt.Size = new System.Drawing.Size(120, 20);
            this.receivedFramesTxt.TabIndex = 0;
            this.receivedFramesTxt.Enter += new System.EventHandler(this.Txt_Enter);
            this.receivedFramesTxt.Leave += new System.EventHandler(this.Txt_Leave);
            // 
            // label27
            // 
            this.label27.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label27.AutoSize = true;
            this.label27.Name = "label27";
            this.label27.Text = "Ramki odebrane z błędem";
            // 
            // receiverErrorFramesTxt
            // 
            this.receiverErrorFramesTxt.Name = "receiverErrorFramesTxt";
            this.receiverErrorFramesTxt.Size = new System.Drawing.Size(120, 20);
            this.receiverErrorFramesTxt.TabIndex = 1;
            this.receiverErrorFramesTxt.Enter += new System.EventHandler(this.Txt_Enter);
            this.receiverErrorFramesTxt.Leave += new System.EventHandler(this.Txt_Leave);
            // 
            // label28
            // 
            this.label28.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label28.AutoSize = true;
            this.label28.Name = "label28";
            this.label28.Text = "Ramki wysłane";
            // 
            // transmittedFramesTxt
            // 
            this.transmittedFramesTxt.Name = "transmittedFramesTxt";
            this.transmittedFramesTxt.Size = new System.Drawing.Size(120, 20);
            this.transmittedFramesTxt.TabIndex = 2;
            this.transmittedFramesTxt.Enter += new System.EventHandler(this.Txt_Enter);
            this.transmittedFramesTxt.Leave += new System.EventHandler(this.Txt_Leave);
            // 
            // Konfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1180, 780);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.tabControl1);
            this.Name = "Konfigurator";
            this.Text = "Konfigurator Modbus";
            this.Load += new System.EventHandler(this.Konfigurator_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.currentModuleConfiguration.ResumeLayout(false);
            this.currentModuleConfiguration.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageMOD8DI8DO.ResumeLayout(false);
            this.tabPageMOD8DI8DO.PerformLayout();
            this.tabPageMOD8DI8RO.ResumeLayout(false);
            this.tabPageMOD8DI8RO.PerformLayout();
            this.tabPageMOD16DI.ResumeLayout(false);
            this.tabPageMOD16DI.PerformLayout();
            this.tabPageMOD16DO.ResumeLayout(false);
            this.tabPageMOD16DO.PerformLayout();
            this.tabPageMOD6RO.ResumeLayout(false);
            this.tabPageMOD6RO.PerformLayout();
            this.tabPageMOD16RO.ResumeLayout(false);
            this.tabPageMOD16RO.PerformLayout();
            this.tabPageMOD6TI.ResumeLayout(false);
            this.tabPageMOD6TI.PerformLayout();
            this.tabPageMOD8AI2DO.ResumeLayout(false);
            this.tabPageMOD8AI2DO.PerformLayout();
            this.tabPageMOD8AO.ResumeLayout(false);
            this.tabPageMOD8AO.PerformLayout();
            this.tabPageMOD8TO.ResumeLayout(false);
            this.tabPageMOD8TO.PerformLayout();
            this.tabPageMOD4DI.ResumeLayout(false);
            this.tabPageMOD4DI.PerformLayout();
            this.tabPageMOD4DO.ResumeLayout(false);
            this.tabPageMOD4DO.PerformLayout();
            this.tabPageMOD2I2O.ResumeLayout(false);
            this.tabPageMOD2I2O.PerformLayout();
            this.tabPageMOD1TI1DO.ResumeLayout(false);
            this.tabPageMOD1TI1DO.PerformLayout();
            this.tabPageMOD1AI.ResumeLayout(false);
            this.tabPageMOD1AI.PerformLayout();
            this.tabPageMOD1AO.ResumeLayout(false);
            this.tabPageMOD1AO.PerformLayout();
            this.tabPageMODETH.ResumeLayout(false);
            this.tabPageMODETH.PerformLayout();
            this.tabPageInfo.ResumeLayout(false);
            this.tabPageInfo.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.tabPageTransmisja.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.transTLP.ResumeLayout(false);
            this.transTLP.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.statsTLP.ResumeLayout(false);
            this.statsTLP.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
