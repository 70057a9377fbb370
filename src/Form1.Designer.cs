namespace BCReport
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.label16 = new System.Windows.Forms.Label();
            this.pictureBoxModel = new System.Windows.Forms.PictureBox();
            this.labelUnitClock = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.radFromAnalyzer = new System.Windows.Forms.RadioButton();
            this.radFromFile = new System.Windows.Forms.RadioButton();
            this.labelBatterySN = new System.Windows.Forms.Label();
            this.textBoxBatterySN = new System.Windows.Forms.TextBox();
            this.labelBatteryModel = new System.Windows.Forms.Label();
            this.textBoxBatteryModel = new System.Windows.Forms.TextBox();
            this.labelTestPerson = new System.Windows.Forms.Label();
            this.textBoxTestPerson = new System.Windows.Forms.TextBox();
            this.btnLoadDataFrom = new System.Windows.Forms.Button();
            this.cbDDRreport = new System.Windows.Forms.CheckBox();
            this.btnLoadFile = new System.Windows.Forms.Button();
            this.btnPrintReport = new System.Windows.Forms.Button();
            this.labelTestDate = new System.Windows.Forms.Label();
            this.labelTestTime = new System.Windows.Forms.Label();
            this.labelTestVolts = new System.Windows.Forms.Label();
            this.labelTestAmps = new System.Windows.Forms.Label();
            this.labelTestC1 = new System.Windows.Forms.Label();
            this.btnSyncClock = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.btnReadClock = new System.Windows.Forms.Button();
            this.textBoxSetSerialNumber = new System.Windows.Forms.TextBox();
            this.btnSetSerialNumber = new System.Windows.Forms.Button();
            this.textBoxSeikoCal = new System.Windows.Forms.TextBox();
            this.btnSetSeikoCal = new System.Windows.Forms.Button();
            this.btnGetSeikoCal = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listBoxRecords = new System.Windows.Forms.ListBox();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.backgroundWorker_DiscoverLIN2412U = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModel)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 30);
            this.button1.Text = "Discover";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(12, 50);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(160, 80);
            // 
            // label16
            // 
            this.label16.AutoSize = false;
            this.label16.Location = new System.Drawing.Point(12, 136);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(160, 18);
            this.label16.Text = "";
            // 
            // pictureBoxModel
            // 
            this.pictureBoxModel.Location = new System.Drawing.Point(12, 158);
            this.pictureBoxModel.Name = "pictureBoxModel";
            this.pictureBoxModel.Size = new System.Drawing.Size(160, 100);
            this.pictureBoxModel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxModel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // labelUnitClock
            // 
            this.labelUnitClock.AutoSize = false;
            this.labelUnitClock.Location = new System.Drawing.Point(12, 264);
            this.labelUnitClock.Name = "labelUnitClock";
            this.labelUnitClock.Size = new System.Drawing.Size(170, 18);
            this.labelUnitClock.Text = "";
            // 
            // label6
            // 
            this.label6.AutoSize = false;
            this.label6.Location = new System.Drawing.Point(12, 286);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(170, 18);
            this.label6.Text = "";
            // 
            // radFromAnalyzer
            // 
            this.radFromAnalyzer.AutoSize = false;
            this.radFromAnalyzer.Location = new System.Drawing.Point(190, 12);
            this.radFromAnalyzer.Name = "radFromAnalyzer";
            this.radFromAnalyzer.Size = new System.Drawing.Size(120, 22);
            this.radFromAnalyzer.Text = "From Analyzer";
            this.radFromAnalyzer.Checked = true;
            // 
            // radFromFile
            // 
            this.radFromFile.AutoSize = false;
            this.radFromFile.Location = new System.Drawing.Point(320, 12);
            this.radFromFile.Name = "radFromFile";
            this.radFromFile.Size = new System.Drawing.Size(120, 22);
            this.radFromFile.Text = "From File";
            // 
            // labelBatterySN
            // 
            this.labelBatterySN.AutoSize = false;
            this.labelBatterySN.Location = new System.Drawing.Point(190, 45);
            this.labelBatterySN.Name = "labelBatterySN";
            this.labelBatterySN.Size = new System.Drawing.Size(95, 18);
            this.labelBatterySN.Text = "Battery SN";
            // 
            // textBoxBatterySN
            // 
            this.textBoxBatterySN.Location = new System.Drawing.Point(290, 42);
            this.textBoxBatterySN.Name = "textBoxBatterySN";
            this.textBoxBatterySN.Size = new System.Drawing.Size(180, 22);
            // 
            // labelBatteryModel
            // 
            this.labelBatteryModel.AutoSize = false;
            this.labelBatteryModel.Location = new System.Drawing.Point(190, 72);
            this.labelBatteryModel.Name = "labelBatteryModel";
            this.labelBatteryModel.Size = new System.Drawing.Size(95, 18);
            this.labelBatteryModel.Text = "Battery Model";
            // 
            // textBoxBatteryModel
            // 
            this.textBoxBatteryModel.Location = new System.Drawing.Point(290, 69);
            this.textBoxBatteryModel.Name = "textBoxBatteryModel";
            this.textBoxBatteryModel.Size = new System.Drawing.Size(180, 22);
            // 
            // labelTestPerson
            // 
            this.labelTestPerson.AutoSize = false;
            this.labelTestPerson.Location = new System.Drawing.Point(190, 99);
            this.labelTestPerson.Name = "labelTestPerson";
            this.labelTestPerson.Size = new System.Drawing.Size(95, 18);
            this.labelTestPerson.Text = "Test Person";
            // 
            // textBoxTestPerson
            // 
            this.textBoxTestPerson.Location = new System.Drawing.Point(290, 96);
            this.textBoxTestPerson.Name = "textBoxTestPerson";
            this.textBoxTestPerson.Size = new System.Drawing.Size(180, 22);
            // 
            // btnLoadDataFrom
            // 
            this.btnLoadDataFrom.Location = new System.Drawing.Point(190, 125);
            this.btnLoadDataFrom.Name = "btnLoadDataFrom";
            this.btnLoadDataFrom.Size = new System.Drawing.Size(180, 30);
            this.btnLoadDataFrom.Text = "Load Data from Analyzer";
            this.btnLoadDataFrom.Enabled = false;
            this.btnLoadDataFrom.Click += new System.EventHandler(this.btnLoadDataFrom_Click);
            // 
            // cbDDRreport
            // 
            this.cbDDRreport.AutoSize = false;
            this.cbDDRreport.Location = new System.Drawing.Point(380, 131);
            this.cbDDRreport.Name = "cbDDRreport";
            this.cbDDRreport.Size = new System.Drawing.Size(100, 22);
            this.cbDDRreport.Text = "DDR report";
            this.cbDDRreport.Visible = false;
            // 
            // btnLoadFile
            // 
            this.btnLoadFile.Location = new System.Drawing.Point(190, 160);
            this.btnLoadFile.Name = "btnLoadFile";
            this.btnLoadFile.Size = new System.Drawing.Size(140, 30);
            this.btnLoadFile.Text = "Load File";
            this.btnLoadFile.Click += new System.EventHandler(this.btnLoadFile_Click);
            // 
            // btnPrintReport
            // 
            this.btnPrintReport.Location = new System.Drawing.Point(340, 160);
            this.btnPrintReport.Name = "btnPrintReport";
            this.btnPrintReport.Size = new System.Drawing.Size(130, 30);
            this.btnPrintReport.Text = "Print Report";
            this.btnPrintReport.Enabled = false;
            // 
            // labelTestDate
            // 
            this.labelTestDate.AutoSize = false;
            this.labelTestDate.Location = new System.Drawing.Point(190, 200);
            this.labelTestDate.Name = "labelTestDate";
            this.labelTestDate.Size = new System.Drawing.Size(280, 18);
            this.labelTestDate.Text = "Date:";
            // 
            // labelTestTime
            // 
            this.labelTestTime.AutoSize = false;
            this.labelTestTime.Location = new System.Drawing.Point(190, 220);
            this.labelTestTime.Name = "labelTestTime";
            this.labelTestTime.Size = new System.Drawing.Size(280, 18);
            this.labelTestTime.Text = "Time:";
            // 
            // labelTestVolts
            // 
            this.labelTestVolts.AutoSize = false;
            this.labelTestVolts.Location = new System.Drawing.Point(190, 240);
            this.labelTestVolts.Name = "labelTestVolts";
            this.labelTestVolts.Size = new System.Drawing.Size(280, 18);
            this.labelTestVolts.Text = "Test Volts:";
            // 
            // labelTestAmps
            // 
            this.labelTestAmps.AutoSize = false;
            this.labelTestAmps.Location = new System.Drawing.Point(190, 260);
            this.labelTestAmps.Name = "labelTestAmps";
            this.labelTestAmps.Size = new System.Drawing.Size(280, 18);
            this.labelTestAmps.Text = "Test Amps:";
            // 
            // labelTestC1
            // 
            this.labelTestC1.AutoSize = false;
            this.labelTestC1.Location = new System.Drawing.Point(190, 280);
            this.labelTestC1.Name = "labelTestC1";
            this.labelTestC1.Size = new System.Drawing.Size(280, 18);
            this.labelTestC1.Text = "C1 Percent:";
            // 
            // btnSyncClock
            // 
            this.btnSyncClock.Location = new System.Drawing.Point(500, 12);
            this.btnSyncClock.Name = "btnSyncClock";
            this.btnSyncClock.Size = new System.Drawing.Size(120, 30);
            this.btnSyncClock.Text = "Sync Clock";
            this.btnSyncClock.Enabled = false;
            this.btnSyncClock.Click += new System.EventHandler(this.btnSyncClock_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = false;
            this.checkBox1.Location = new System.Drawing.Point(630, 16);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(150, 22);
            this.checkBox1.Text = "Delete old logs";
            // 
            // btnReadClock
            // 
            this.btnReadClock.Location = new System.Drawing.Point(500, 47);
            this.btnReadClock.Name = "btnReadClock";
            this.btnReadClock.Size = new System.Drawing.Size(120, 30);
            this.btnReadClock.Text = "Read Clock";
            this.btnReadClock.Enabled = false;
            this.btnReadClock.Click += new System.EventHandler(this.btnReadClock_Click);
            // 
            // textBoxSetSerialNumber
            // 
            this.textBoxSetSerialNumber.Location = new System.Drawing.Point(500, 85);
            this.textBoxSetSerialNumber.Name = "textBoxSetSerialNumber";
            this.textBoxSetSerialNumber.Size = new System.Drawing.Size(120, 22);
            // 
            // btnSetSerialNumber
            // 
            this.btnSetSerialNumber.Location = new System.Drawing.Point(630, 82);
            this.btnSetSerialNumber.Name = "btnSetSerialNumber";
            this.btnSetSerialNumber.Size = new System.Drawing.Size(150, 30);
            this.btnSetSerialNumber.Text = "Set Serial Number";
            this.btnSetSerialNumber.Enabled = false;
            this.btnSetSerialNumber.Click += new System.EventHandler(this.btnSetSerialNumber_Click);
            // 
            // textBoxSeikoCal
            // 
            this.textBoxSeikoCal.Location = new System.Drawing.Point(500, 120);
            this.textBoxSeikoCal.Name = "textBoxSeikoCal";
            this.textBoxSeikoCal.Size = new System.Drawing.Size(120, 22);
            // 
            // btnSetSeikoCal
            // 
            this.btnSetSeikoCal.Location = new System.Drawing.Point(630, 117);
            this.btnSetSeikoCal.Name = "btnSetSeikoCal";
            this.btnSetSeikoCal.Size = new System.Drawing.Size(150, 30);
            this.btnSetSeikoCal.Text = "Set Calibration";
            this.btnSetSeikoCal.Enabled = false;
            this.btnSetSeikoCal.Click += new System.EventHandler(this.btnSetSeikoCal_Click);
            // 
            // btnGetSeikoCal
            // 
            this.btnGetSeikoCal.Location = new System.Drawing.Point(500, 152);
            this.btnGetSeikoCal.Name = "btnGetSeikoCal";
            this.btnGetSeikoCal.Size = new System.Drawing.Size(120, 30);
            this.btnGetSeikoCal.Text = "Read Calibration";
            this.btnGetSeikoCal.Enabled = false;
            this.btnGetSeikoCal.Click += new System.EventHandler(this.btnGetSeikoCal_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(500, 187);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(120, 30);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // listBoxRecords
            // 
            this.listBoxRecords.Location = new System.Drawing.Point(12, 312);
            this.listBoxRecords.Name = "listBoxRecords";
            this.listBoxRecords.Size = new System.Drawing.Size(420, 120);
            this.listBoxRecords.HorizontalScrollbar = true;
            // 
            // listBox2
            // 
            this.listBox2.Location = new System.Drawing.Point(450, 312);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(430, 120);
            this.listBox2.HorizontalScrollbar = true;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 440);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(870, 130);
            this.textBox1.Multiline = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 580);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(600, 20);
            // 
            // label1
            // 
            this.label1.AutoSize = false;
            this.label1.Location = new System.Drawing.Point(620, 582);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(260, 18);
            this.label1.Text = "";
            // 
            // label25
            // 
            this.label25.AutoSize = false;
            this.label25.Location = new System.Drawing.Point(12, 606);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(870, 18);
            this.label25.Text = "";
            // 
            // backgroundWorker_DiscoverLIN2412U
            // 
            this.backgroundWorker_DiscoverLIN2412U.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DiscoverLIN2412U_DoWork);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(894, 630);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.pictureBoxModel);
            this.Controls.Add(this.labelUnitClock);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.radFromAnalyzer);
            this.Controls.Add(this.radFromFile);
            this.Controls.Add(this.labelBatterySN);
            this.Controls.Add(this.textBoxBatterySN);
            this.Controls.Add(this.labelBatteryModel);
            this.Controls.Add(this.textBoxBatteryModel);
            this.Controls.Add(this.labelTestPerson);
            this.Controls.Add(this.textBoxTestPerson);
            this.Controls.Add(this.btnLoadDataFrom);
            this.Controls.Add(this.cbDDRreport);
            this.Controls.Add(this.btnLoadFile);
            this.Controls.Add(this.btnPrintReport);
            this.Controls.Add(this.labelTestDate);
            this.Controls.Add(this.labelTestTime);
            this.Controls.Add(this.labelTestVolts);
            this.Controls.Add(this.labelTestAmps);
            this.Controls.Add(this.labelTestC1);
            this.Controls.Add(this.btnSyncClock);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.btnReadClock);
            this.Controls.Add(this.textBoxSetSerialNumber);
            this.Controls.Add(this.btnSetSerialNumber);
            this.Controls.Add(this.textBoxSeikoCal);
            this.Controls.Add(this.btnSetSeikoCal);
            this.Controls.Add(this.btnGetSeikoCal);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.listBoxRecords);
            this.Controls.Add(this.listBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label25);
            this.Name = "Form1";
            this.Text = "BCReport";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.PictureBox pictureBoxModel;
        private System.Windows.Forms.Label labelUnitClock;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton radFromAnalyzer;
        private System.Windows.Forms.RadioButton radFromFile;
        private System.Windows.Forms.Label labelBatterySN;
        private System.Windows.Forms.TextBox textBoxBatterySN;
        private System.Windows.Forms.Label labelBatteryModel;
        private System.Windows.Forms.TextBox textBoxBatteryModel;
        private System.Windows.Forms.Label labelTestPerson;
        private System.Windows.Forms.TextBox textBoxTestPerson;
        private System.Windows.Forms.Button btnLoadDataFrom;
        private System.Windows.Forms.CheckBox cbDDRreport;
        private System.Windows.Forms.Button btnLoadFile;
        private System.Windows.Forms.Button btnPrintReport;
        private System.Windows.Forms.Label labelTestDate;
        private System.Windows.Forms.Label labelTestTime;
        private System.Windows.Forms.Label labelTestVolts;
        private System.Windows.Forms.Label labelTestAmps;
        private System.Windows.Forms.Label labelTestC1;
        private System.Windows.Forms.Button btnSyncClock;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button btnReadClock;
        private System.Windows.Forms.TextBox textBoxSetSerialNumber;
        private System.Windows.Forms.Button btnSetSerialNumber;
        private System.Windows.Forms.TextBox textBoxSeikoCal;
        private System.Windows.Forms.Button btnSetSeikoCal;
        private System.Windows.Forms.Button btnGetSeikoCal;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListBox listBoxRecords;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label25;
        private System.IO.Ports.SerialPort serialPort1;
        private System.ComponentModel.BackgroundWorker backgroundWorker_DiscoverLIN2412U;
    }
}
