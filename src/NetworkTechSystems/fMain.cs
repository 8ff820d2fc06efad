/*
 * Main window of a USB monitoring tool. A 200 ms timer polls for a LibUsbDotNet device and, when
 * one appears, opens configuration 1 with read and write endpoint 1. When the device disappears,
 * the timer closes the endpoints and the CAN and LIN monitor windows. Incoming endpoint data
 * reaches OnRxEndPointData, which cuts it into 64-byte packets and decodes up to three CAN frames
 * and one LIN frame per packet into the shared tables dtcan and dtlin. It also copies reported
 * rate settings into Global. Outgoing data is the 16-byte Global.toPicBuffer, which the timer
 * sends whenever Global.bTranADatatoPIC is set, and LED picture boxes show USB, CAN and LIN state.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace NetworkTechSystems.Forms
{
    /// <summary>
    /// Owns the USB connection and the decoded frame tables; the monitor windows fcan and flin
    /// receive this form in their constructors and read its public tables, counters and LED boxes.
    /// </summary>
    public class fMain : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem moduleSelectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Timer ConnectorTimer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox pB7s;
        private System.Windows.Forms.PictureBox pBsm;
        private System.Windows.Forms.PictureBox pBdm;
        private System.Windows.Forms.PictureBox pBrfid;
        private System.Windows.Forms.PictureBox pBvc;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.PictureBox pBusb;
        private System.Windows.Forms.ToolStripMenuItem segBuzzerTempModuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepperMotorModuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dCMotorModuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rFIDModuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem voltageCurrentModuleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moduleSelectToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.PictureBox pBgprs;
        private System.Windows.Forms.PictureBox pBgsm;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.MenuStrip menuStrip1;
        public System.Windows.Forms.ToolStripMenuItem sgBuzzerTempModuleToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem voltageCurrentMToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem dCMotorModuleToolStripMenuItem1;
        public System.Windows.Forms.ToolStripMenuItem stepperMotorModuleToolStripMenuItem1;
        public System.Windows.Forms.ToolStripMenuItem rFIDModuleToolStripMenuItem1;
        public System.Windows.Forms.ToolStripMenuItem lINMonitorToolStripMenuItem;
        public System.Windows.Forms.PictureBox pBcan;
        public System.Windows.Forms.PictureBox pBlin;
        public System.Windows.Forms.ToolStripMenuItem cANMonitorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        #region Variable

        /// <summary>
        /// Rows are filled by column name in OnRxEndPointData, so the column names added in
        /// fMain_Load must match those strings exactly.
        /// </summary>
        public DataTable dtcan = new DataTable();
        /// <summary>
        /// Same scheme as dtcan but without RxTx and Protocol columns; one row is added per LIN
        /// frame decoded from a packet.
        /// </summary>
        public DataTable dtlin = new DataTable();
        string[] canIdBuffer = new string[500]; 
        string[] canDataBuffer = new string[500]; 
        string[] linIdBuffer = new string[30];
        string[] linDataBuffer = new string[30];
        /// <summary>
        /// Scratch rows reused for each frame; each is reassigned with NewRow before filling, so no
        /// row is shared between two frames.
        /// </summary>
        DataRow drcan, drlin;
        #endregion

        #region 

        /// <summary>
        /// True from the tick that completes the attach sequence until the tick that finds no
        /// device; gates the menu handlers, the outgoing write and the teardown in FormClosing.
        /// </summary>
        bool bUSBAttach = false;
        /// <summary>
        /// Set by any exception in ConnectorTimer_Tick; nothing in this class resets it, and once
        /// set, FormClosing skips endpoint and device teardown.
        /// </summary>
        bool bUSBError = false;
        /// <summary>
        /// Running frame counters used as the LineNo column; each resets to 0 whenever a 64-byte
        /// packet is processed while its monitor's start item is unchecked.
        /// </summary>
        public long canRecFrames, linRecFrames;
        int number;       

        /// <summary>
        /// Matches the device by the vendor and product id pair given here; every timer tick opens
        /// a device through this finder.
        /// </summary>
        static public UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x04d8, -864);

        fCANMonitor fcan;
        fLINMonitor flin;

        /// <summary>
        /// Holds the open device while bUSBAttach is true; it is static and public so other forms
        /// can reach it.
        /// </summary>
        public static UsbDevice MyUsbDevice;
        /// <summary>
        /// Both endpoints are opened on attach and only valid while bUSBAttach is true.
        /// </summary>
        UsbEndpointReader mEpReader;
        UsbEndpointWriter mEpWriter;

        /// <summary>
        /// Strip of LED images loaded in fMain_Load and passed to every LED wrapper this form
        /// creates.
        /// </summary>
        public Bitmap LEDimages;
        #endregion

        /// <summary>
        /// Disposes the designer container, which includes ConnectorTimer, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. Besides placing controls, it enables ConnectorTimer at 200 ms, wires
        /// the menu, load and closing handlers, and leaves the per-module menu items disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fMain));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.moduleSelectToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.cANMonitorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lINMonitorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.sgBuzzerTempModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.voltageCurrentMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dCMotorModuleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.rFIDModuleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.stepperMotorModuleToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.ConnectorTimer = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pBlin = new System.Windows.Forms.PictureBox();
            this.label9 = new System.Windows.Forms.Label();
            this.pBcan = new System.Windows.Forms.PictureBox();
            this.pBusb = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.pBgprs = new System.Windows.Forms.PictureBox();
            this.pBgsm = new System.Windows.Forms.PictureBox();
            this.label10 = new System.Windows.Forms.Label();
            this.pB7s = new System.Windows.Forms.PictureBox();
            this.pBvc = new System.Windows.Forms.PictureBox();
            this.pBrfid = new System.Windows.Forms.PictureBox();
            this.pBdm = new System.Windows.Forms.PictureBox();
            this.pBsm = new System.Windows.Forms.PictureBox();
            this.segBuzzerTempModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepperMotorModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dCMotorModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rFIDModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.voltageCurrentModuleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBlin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBcan)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBusb)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBgprs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBgsm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pB7s)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBvc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBrfid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBdm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBsm)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.statusStrip1.Location = new System.Drawing.Point(0, 271);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.statusStrip1.Size = new System.Drawing.Size(593, 24);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripStatusLabel1.Margin = new System.Windows.Forms.Padding(17, 3, 0, 2);
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(256, 19);
            this.toolStripStatusLabel1.Text = "Syririx Computer Electronics Inc.";
            // 
            // menuStrip1
            // 
            this.menuStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.moduleSelectToolStripMenuItem1,
            this.aboutToolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.menuStrip1.Size = new System.Drawing.Size(593, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem2});
            this.fileToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.FILE1;
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem2
            // 
            this.exitToolStripMenuItem2.Image = global::NetworkTechSystems.Properties.Resources.exit;
            this.exitToolStripMenuItem2.Name = "exitToolStripMenuItem2";
            this.exitToolStripMenuItem2.Size = new System.Drawing.Size(96, 22);
            this.exitToolStripMenuItem2.Text = "Exit";
            this.exitToolStripMenuItem2.Click += new System.EventHandler(this.exitToolStripMenuItem2_Click);
            // 
            // moduleSelectToolStripMenuItem1
            // 
            this.moduleSelectToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cANMonitorToolStripMenuItem,
            this.lINMonitorToolStripMenuItem,
            this.toolStripSeparator1,
            this.sgBuzzerTempModuleToolStripMenuItem,
            this.stepperMotorModuleToolStripMenuItem1,
            this.voltageCurrentMToolStripMenuItem,
            this.dCMotorModuleToolStripMenuItem1,
            this.rFIDModuleToolStripMenuItem1});
            this.moduleSelectToolStripMenuItem1.Image = global::NetworkTechSystems.Properties.Resources.module;
            this.moduleSelectToolStripMenuItem1.Name = "moduleSelectToolStripMenuItem1";
            this.moduleSelectToolStripMenuItem1.Size = new System.Drawing.Size(118, 20);
            this.moduleSelectToolStripMenuItem1.Text = "Module Select";
            // 
            // cANMonitorToolStripMenuItem
            // 
            this.cANMonitorToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.CAN1;
            this.cANMonitorToolStripMenuItem.Name = "cANMonitorToolStripMenuItem";
            this.cANMonitorToolStripMenuItem.Size = new System.Drawing.Size(294, 22);
            this.cANMonitorToolStripMenuItem.Text = "CAN Monitor";
            this.cANMonitorToolStripMenuItem.CheckedChanged += new System.EventHandler(this.cANMonitorToolStripMenuItem_CheckedChanged);
            this.cANMonitorToolStripMenuItem.Click += new System.EventHandler(this.cANMonitorToolStripMenuItem_Click);
            // 
            // lINMonitorToolStripMenuItem
            // 
            this.lINMonitorToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.LIN1;
            this.lINMonitorToolStripMenuItem.Name = "lINMonitorToolStripMenuItem";
            this.lINMonitorToolStripMenuItem.Size = new System.Drawing.Size(294, 22);
            this.lINMonitorToolStripMenuItem.Text = "LIN Monitor";
            this.lINMonitorToolStripMenuItem.CheckedChanged += new System.EventHandler(this.lINMonitorToolStripMenuItem_CheckedChanged);
            this.lINMonitorToolStripMenuItem.Click += new System.EventHandler(this.lINMonitorToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(291, 6);
            // 
            // sgBuzzerTempModuleToolStripMenuItem
            // 
            this.sgBuzzerTempModuleToolStripMenuItem.Enabled = false;
            this.sgBuzzerTempModuleToolStripMenuItem.Name = "sgBuzzerTempModuleToolStripMenuItem";
            this.sgBuzzerTempModuleToolStripMenuItem.Size = new System.Drawing.Size(294, 22);
            this.sgBuzzerTempModuleToolStripMenuItem.Text = "7sg.Buzzer.Temp Module";
            // 
            // voltageCurrentMToolStripMenuItem
            // 
            this.voltageCurrentMToolStripMenuItem.Enabled = false;
            this.voltageCurrentMToolStripMenuItem.Name = "voltageCurrentMToolStripMenuItem";
            this.voltageCurrentMToolStripMenuItem.Size = new System.Drawing.Size(294, 22);
            this.voltageCurrentMToolStripMenuItem.Text = "Voltage.Current Measurement Module";
            // 
            // dCMotorModuleToolStripMenuItem1
            // 
            this.dCMotorModuleToolStripMenuItem1.Enabled = false;
            this.dCMotorModuleToolStripMenuItem1.Name = "dCMotorModuleToolStripMenuItem1";
            this.dCMotorModuleToolStripMenuItem1.Size = new System.Drawing.Size(294, 22);
            this.dCMotorModuleToolStripMenuItem1.Text = "DC Motor Module";
            // 
            // rFIDModuleToolStripMenuItem1
            // 
            this.rFIDModuleToolStripMenuItem1.Enabled = false;
            this.rFIDModuleToolStripMenuItem1.Name = "rFIDModuleToolStripMenuItem1";
            this.rFIDModuleToolStripMenuItem1.Size = new System.Drawing.Size(294, 22);
            this.rFIDModuleToolStripMenuItem1.Text = "RFID Module";
            // 
            // stepperMotorModuleToolStripMenuItem1
            // 
            this.stepperMotorModuleToolStripMenuItem1.Enabled = false;
            this.stepperMotorModuleToolStripMenuItem1.Name = "stepperMotorModuleToolStripMenuItem1";
            this.stepperMotorModuleToolStripMenuItem1.Size = new System.Drawing.Size(294, 22);
            this.stepperMotorModuleToolStripMenuItem1.Text = "Stepper Motor Module";
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem,
            this.aboutToolStripMenuItem2});
            this.aboutToolStripMenuItem1.Image = global::NetworkTechSystems.Properties.Resources.about;
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(63, 20);
            this.aboutToolStripMenuItem1.Text = "Help";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.DOC;
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem2
            // 
            this.aboutToolStripMenuItem2.Image = global::NetworkTechSystems.Properties.Resources.CO;
            this.aboutToolStripMenuItem2.Name = "aboutToolStripMenuItem2";
            this.aboutToolStripMenuItem2.Size = new System.Drawing.Size(111, 22);
            this.aboutToolStripMenuItem2.Text = "About";
            this.aboutToolStripMenuItem2.Click += new System.EventHandler(this.aboutToolStripMenuItem2_Click);
            // 
            // ConnectorTimer
            // 
            this.ConnectorTimer.Enabled = true;
            this.ConnectorTimer.Interval = 200;
            this.ConnectorTimer.Tick += new System.EventHandler(this.ConnectorTimer_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(45, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(225, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "7-Seg Buzzer Temperature Module";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(334, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(113, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = "DC Motor Module";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(334, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(148, 16);
            this.label4.TabIndex = 5;
            this.label4.Text = "Stepper Motor Module";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(45, 60);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(85, 16);
            this.label5.TabIndex = 6;
            this.label5.Text = "RFID Module";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(45, 88);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(274, 16);
            this.label6.TabIndex = 7;
            this.label6.Text = "Voltage and Current Measurement Module";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(45, 33);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(106, 16);
            this.label8.TabIndex = 16;
            this.label8.Text = "USB Connection";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.pBlin);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.pBcan);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.pBusb);
            this.groupBox1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 32);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Size = new System.Drawing.Size(569, 66);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection Status";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(404, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 16);
            this.label2.TabIndex = 20;
            this.label2.Text = "LIN on bus";
            // 
            // pBlin
            // 
            this.pBlin.Location = new System.Drawing.Point(383, 32);
            this.pBlin.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBlin.Name = "pBlin";
            this.pBlin.Size = new System.Drawing.Size(14, 15);
            this.pBlin.TabIndex = 21;
            this.pBlin.TabStop = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(243, 33);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(78, 16);
            this.label9.TabIndex = 18;
            this.label9.Text = "CAN on bus";
            // 
            // pBcan
            // 
            this.pBcan.Location = new System.Drawing.Point(222, 33);
            this.pBcan.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBcan.Name = "pBcan";
            this.pBcan.Size = new System.Drawing.Size(14, 15);
            this.pBcan.TabIndex = 19;
            this.pBcan.TabStop = false;
            // 
            // pBusb
            // 
            this.pBusb.Location = new System.Drawing.Point(24, 33);
            this.pBusb.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBusb.Name = "pBusb";
            this.pBusb.Size = new System.Drawing.Size(14, 15);
            this.pBusb.TabIndex = 17;
            this.pBusb.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.pBgprs);
            this.groupBox2.Controls.Add(this.pBgsm);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.pB7s);
            this.groupBox2.Controls.Add(this.pBvc);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.pBrfid);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.pBdm);
            this.groupBox2.Controls.Add(this.pBsm);
            this.groupBox2.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(12, 108);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(569, 152);
            this.groupBox2.TabIndex = 19;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Module status";
            this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(45, 116);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(85, 16);
            this.label7.TabIndex = 16;
            this.label7.Text = "GPRS Module";
            // 
            // pBgprs
            // 
            this.pBgprs.Location = new System.Drawing.Point(24, 116);
            this.pBgprs.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBgprs.Name = "pBgprs";
            this.pBgprs.Size = new System.Drawing.Size(14, 15);
            this.pBgprs.TabIndex = 18;
            this.pBgprs.TabStop = false;
            // 
            // pBgsm
            // 
            this.pBgsm.Location = new System.Drawing.Point(313, 116);
            this.pBgsm.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBgsm.Name = "pBgsm";
            this.pBgsm.Size = new System.Drawing.Size(14, 15);
            this.pBgsm.TabIndex = 19;
            this.pBgsm.TabStop = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(334, 116);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(78, 16);
            this.label10.TabIndex = 17;
            this.label10.Text = "GSM Module";
            // 
            // pB7s
            // 
            this.pB7s.Location = new System.Drawing.Point(24, 32);
            this.pB7s.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pB7s.Name = "pB7s";
            this.pB7s.Size = new System.Drawing.Size(14, 15);
            this.pB7s.TabIndex = 9;
            this.pB7s.TabStop = false;
            // 
            // pBvc
            // 
            this.pBvc.Location = new System.Drawing.Point(24, 88);
            this.pBvc.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBvc.Name = "pBvc";
            this.pBvc.Size = new System.Drawing.Size(14, 15);
            this.pBvc.TabIndex = 15;
            this.pBvc.TabStop = false;
            // 
            // pBrfid
            // 
            this.pBrfid.Location = new System.Drawing.Point(24, 60);
            this.pBrfid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBrfid.Name = "pBrfid";
            this.pBrfid.Size = new System.Drawing.Size(14, 15);
            this.pBrfid.TabIndex = 14;
            this.pBrfid.TabStop = false;
            // 
            // pBdm
            // 
            this.pBdm.Location = new System.Drawing.Point(313, 60);
            this.pBdm.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBdm.Name = "pBdm";
            this.pBdm.Size = new System.Drawing.Size(14, 15);
            this.pBdm.TabIndex = 13;
            this.pBdm.TabStop = false;
            // 
            // pBsm
            // 
            this.pBsm.Location = new System.Drawing.Point(313, 32);
            this.pBsm.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pBsm.Name = "pBsm";
            this.pBsm.Size = new System.Drawing.Size(14, 15);
            this.pBsm.TabIndex = 12;
            this.pBsm.TabStop = false;
            // 
            // segBuzzerTempModuleToolStripMenuItem
            // 
            this.segBuzzerTempModuleToolStripMenuItem.Enabled = false;
            this.segBuzzerTempModuleToolStripMenuItem.Name = "segBuzzerTempModuleToolStripMenuItem";
            this.segBuzzerTempModuleToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.segBuzzerTempModuleToolStripMenuItem.Text = "7seg.Buzzer.Temp Module";
            // 
            // stepperMotorModuleToolStripMenuItem
            // 
            this.stepperMotorModuleToolStripMenuItem.Enabled = false;
            this.stepperMotorModuleToolStripMenuItem.Name = "stepperMotorModuleToolStripMenuItem";
            this.stepperMotorModuleToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.stepperMotorModuleToolStripMenuItem.Text = "Stepper Motor Module";
            // 
            // dCMotorModuleToolStripMenuItem
            // 
            this.dCMotorModuleToolStripMenuItem.Enabled = false;
            this.dCMotorModuleToolStripMenuItem.Name = "dCMotorModuleToolStripMenuItem";
            this.dCMotorModuleToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.dCMotorModuleToolStripMenuItem.Text = "DC Motor Module";
            // 
            // rFIDModuleToolStripMenuItem
            // 
            this.rFIDModuleToolStripMenuItem.Enabled = false;
            this.rFIDModuleToolStripMenuItem.Name = "rFIDModuleToolStripMenuItem";
            this.rFIDModuleToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.rFIDModuleToolStripMenuItem.Text = "RFID Module";
            // 
            // voltageCurrentModuleToolStripMenuItem
            // 
            this.voltageCurrentModuleToolStripMenuItem.Enabled = false;
            this.voltageCurrentModuleToolStripMenuItem.Name = "voltageCurrentModuleToolStripMenuItem";
            this.voltageCurrentModuleToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.voltageCurrentModuleToolStripMenuItem.Text = "Voltage.Current Module";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem1});
            this.exitToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.FILE1;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
            this.exitToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(68, 22);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Image = global::NetworkTechSystems.Properties.Resources.about;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(62, 20);
            this.aboutToolStripMenuItem.Text = "About";
            // 
            // fMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(593, 295);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.Name = "fMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Auto Network Monitor";
            this.Load += new System.EventHandler(this.fMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fMain_FormClosing);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBlin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBcan)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBusb)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBgprs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBgsm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pB7s)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBvc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBrfid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBdm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBsm)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public fMain()
        {
            // ConnectorTimer is enabled inside InitializeComponent, but its ticks are delivered by
            // the message loop, so fcan and flin are assigned before any tick or data event
            // dereferences them.
            InitializeComponent();
            // Both monitor windows are created once here and reused; the menu handlers only show,
            // focus or close these instances.
            fcan = new fCANMonitor(this);
            flin = new fLINMonitor(this);
        }
        void exitToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // Set before the monitor windows close, so it is already true while they run their
            // closing code.
            Global.bSysClose = true;
            flin.Close();
            fcan.Close();
            Application.Exit(); 
        }
        /// <summary>
        /// Runs every 200 ms and handles three concerns in order: detach when the device vanished,
        /// attach when it newly appeared, then one pending write of Global.toPicBuffer.
        /// </summary>
        private void ConnectorTimer_Tick(object sender, EventArgs e)
        {
            ErrorCode err = ErrorCode.None;

            try
            {
                // A new handle is opened on every tick; it either becomes MyUsbDevice on attach or
                // is closed again below when a device is already held.
                UsbDevice usbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);
                if (usbDevice == null)
                {
                    // Detach runs only once per connection, because bUSBAttach is cleared first;
                    // later ticks with no device do nothing.
                    if (bUSBAttach)
                    {
                        bUSBAttach = false;
                        fcan.Close();
                        // Clearing Checked also raises the CheckedChanged handler, which may
                        // switch the CAN LED off a second time.
                        cANMonitorToolStripMenuItem.Checked = false;
                        PictureBoxLED16x16.IBitmapLED pIBitmapLED_fcan = new PictureBoxLEDS.PictureBoxLED(this, pBcan, LEDimages);
                        pIBitmapLED_fcan.LedOff();
                        flin.Close();
                        lINMonitorToolStripMenuItem.Checked = false;
                        PictureBoxLED16x16.IBitmapLED pIBitmapLED_flin = new PictureBoxLEDS.PictureBoxLED(this, pBlin, LEDimages);
                        pIBitmapLED_flin.LedOff();
                        PictureBoxLED16x16.IBitmapLED pIBitmapLED = new PictureBoxLEDS.PictureBoxLED(this, pBusb, LEDimages);
                        pIBitmapLED.LedOff();

                        // The event is disabled and unsubscribed before the device closes, so no
                        // further data callbacks reach OnRxEndPointData for this connection.
                        mEpReader.DataReceivedEnabled = false;
                        mEpReader.DataReceived -= (OnRxEndPointData);
                        MyUsbDevice.Close();
                    }
                }
                else
                {
                    // First tick with a device present: the handle is kept and the endpoints are
                    // opened in this order, configuration first, then reader and writer.
                    if (bUSBAttach == false)
                    {
                        bUSBAttach = true;
                        MyUsbDevice = usbDevice;

                        // Select config #1
                        MyUsbDevice.SetConfiguration(1);

                        // open read endpoint 1.
                        mEpReader = MyUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01);

                        // open write endpoint 1.
                        mEpWriter = MyUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);

                        // The read buffer is set before DataReceivedEnabled turns on, so the first
                        // event already uses a 4096-byte buffer that OnRxEndPointData splits into
                        // 64-byte packets.
                        mEpReader.ReadBufferSize = 4096;
                        mEpReader.DataReceived += (OnRxEndPointData);
                        mEpReader.DataReceivedEnabled = true;
                        // Queues an initial write: USBStart sets bTranADatatoPIC and a first byte
                        // of 0xff, which the write block below sends on this same tick.
                        USBStart();
                        
                        PictureBoxLED16x16.IBitmapLED pIBitmapLED = new PictureBoxLEDS.PictureBoxLED(this, pBusb, LEDimages);
                        // Only the USB LED turns on here; the CAN and LIN LEDs are left to other
                        // code.
                        pIBitmapLED.LedOn();                        
                    }
                    else
                        usbDevice.Close();
                }

                // Sends the whole 16-byte buffer with a 2000 ms timeout; a failed write throws and
                // lands in the catch block.
                if (bUSBAttach && Global.bTranADatatoPIC)
                {
                    int transfered;
                    
                    err = mEpWriter.Write(Global.toPicBuffer, 2000, out transfered);
                    if (err != ErrorCode.None) throw new Exception(UsbGlobals.LastErrorString); 
                    
                    // A buffer whose first byte is 0 is sent twice: this tick sends it with 0 and
                    // sets the byte to 255, keeping the flag, and the next tick resends it with
                    // 255 and then clears it. A buffer starting with 0xff, as from USBStart, is
                    // sent once.
                    if (Global.toPicBuffer[0] == 0)
                        Global.toPicBuffer[0] = 255;
                    else
                    {
                        Global.bTranADatatoPIC = false;
                        // Zeroes all 16 bytes, the full length of toPicBuffer, so the next request
                        // starts from a cleared buffer.
                        for (int i = 0; i <= 15; i += 1)
                        {
                            Global.toPicBuffer[i] = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The attach state is left unchanged, so later ticks keep polling; only the error
                // flag and the USB LED change.
                bUSBError = true;
                PictureBoxLED16x16.IBitmapLED pIBitmapLED = new PictureBoxLEDS.PictureBoxLED(this, pBusb, LEDimages);
                pIBitmapLED.LedOff();
            }
        }

        /// <summary>
        /// While attached, a click always leaves the item checked: it either becomes checked and
        /// shows the window, or is rechecked and the existing window gets focus. Only the detach
        /// path in the timer unchecks it.
        /// </summary>
        private void cANMonitorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (bUSBAttach == true)
            {
                cANMonitorToolStripMenuItem.Checked = !cANMonitorToolStripMenuItem.Checked;
                if (cANMonitorToolStripMenuItem.Checked == true)      
                    fcan.Show();
                else
                {
                    cANMonitorToolStripMenuItem.Checked = true;
                    fcan.Focus();
                }
            }
            else
            {
                // Without an attached device, the monitor window is never shown.
                MessageBox.Show("Please connect the control board !", "Warring", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }            

        }
        /// <summary>
        /// Same toggle rules as the CAN item, applied to flin and the LIN item.
        /// </summary>
        private void lINMonitorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (bUSBAttach == true)
            {
                lINMonitorToolStripMenuItem.Checked = !lINMonitorToolStripMenuItem.Checked;
                if (lINMonitorToolStripMenuItem.Checked == true)      
                    flin.Show();
                else
                {
                    lINMonitorToolStripMenuItem.Checked = true;
                    flin.Focus();
                }
            }
            else
            {
                MessageBox.Show("Please connect the control board !", "Warring", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }            
        }

        
        private void fMain_Load(object sender, EventArgs e)
        {
            // Relative path, so the bitmap is looked up from the process working directory; the
            // Bitmap constructor throws if the file is missing, and the rest of Load then does not
            // run.
            LEDimages = new Bitmap("leds.bmp");

            this.ResizeRedraw = true;

            // Module LEDs get green, off, round settings; the wrappers are local and not kept, and
            // later code builds a new wrapper on the same PictureBox each time an LED changes.
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_7S = new PictureBoxLEDS.PictureBoxLED(this, pB7s, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND);
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_SM = new PictureBoxLEDS.PictureBoxLED(this, pBsm, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND); 
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_DM = new PictureBoxLEDS.PictureBoxLED(this, pBdm, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND); 
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_RFID = new PictureBoxLEDS.PictureBoxLED(this, pBrfid, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND);
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_VC = new PictureBoxLEDS.PictureBoxLED(this, pBvc, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND);

            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_GPRS = new PictureBoxLEDS.PictureBoxLED(this, pBgprs, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND);
            PictureBoxLEDS.PictureBoxLED pMatrixLEDOnRight_GSM = new PictureBoxLEDS.PictureBoxLED(this, pBgsm, LEDimages, PictureBoxLED16x16.LED16x16.LED_COLOR.GREEN,
                PictureBoxLED16x16.LED16x16.LED_STATE.OFF, PictureBoxLED16x16.LED16x16.LED_TYPE.ROUND);
           
            // USB, CAN and LIN LEDs use the wrapper's default settings.
            PictureBoxLEDS.PictureBoxLED pIBitmapLED = new PictureBoxLEDS.PictureBoxLED(this, pBusb, LEDimages);//USB
            PictureBoxLEDS.PictureBoxLED pBitmapLED1 = new PictureBoxLEDS.PictureBoxLED(this, pBcan, LEDimages);//CAN
            PictureBoxLEDS.PictureBoxLED pBitmapLED2 = new PictureBoxLEDS.PictureBoxLED(this, pBlin, LEDimages);//LIN
            
            //Basic column settings of datatable of CAN Monitor  
            dtcan.Columns.Add("LineNo");
            dtcan.Columns.Add("TimeStamp");
            dtcan.Columns.Add("Channel");
            dtcan.Columns.Add("FrameId");
            dtcan.Columns.Add("RxTx");
            dtcan.Columns.Add("DLC");
            dtcan.Columns.Add("Protocol");
            dtcan.Columns.Add("Data");
            
            //Basic column settings of datatable of LIN Monitor  
            dtlin.Columns.Add("LineNo");//receive count
            dtlin.Columns.Add("TimeStamp");
            dtlin.Columns.Add("Channel");
            dtlin.Columns.Add("FrameId");
            dtlin.Columns.Add("DLC");
            dtlin.Columns.Add("Data");
        }

        private void fMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Teardown mirrors the detach path in the timer but also selects configuration 0
            // before closing; it is skipped when no device is attached or after any USB error.
            if (bUSBAttach == true && bUSBError == false)
            {
                mEpReader.DataReceivedEnabled = false;
                mEpReader.DataReceived -= (OnRxEndPointData);

                MyUsbDevice.SetConfiguration(0);
                MyUsbDevice.Close();                
            }

            // Closing is never blocked by this handler.
            e.Cancel = false;
        }

        #region CAN/LIN monitor

        //Asynchronous
        private void OnRxEndPointData(object sender, EndpointDataEventArgs e)
        {
            // buf and j are local to this call, so bytes are grouped into 64-byte packets counted
            // from the start of this event's data; a tail shorter than 64 bytes is not parsed.
            byte[] buf = new byte[64];                       
            int j = 0;
 
            // Nothing in the event is processed, including the rate bytes read at the end, unless
            // the CAN or LIN monitor has its start item checked.
            if ((fcan.startToolStripMenuItem.Checked == true) || (flin.startToolStripMenuItem.Checked == true))
            {
                #region For CAN and LIN
                //receive transfer data and when two bytes of one buf are all fill these Data;
                for (int i = 0; i < e.Count; i++)
                {
                    int offset = 8; //xx xx FI_TSF0 TSF1 TSF2 TSF3 ID0 ID1 ID2 ID3 bit7 bit6 bit5 bit4 bit3 bit2 bit1 bit0 ( offset=8) 
                    int data = 0;
                    int temp = 0;
                    buf[j] = e.Buffer[i];
                    j++;
                    // Each full 64-byte packet is decoded below and then overwritten by the next
                    // 64 bytes.
                    if (j >= 64)
                    {
                        j = 0;
                        #region canmonitor
                        //parse the data and deal with Information
                        if (fcan.startToolStripMenuItem.Checked == true)
                        {
                            // A packet holds three CAN slots of 17 bytes at 0, 17 and 34; each
                            // slot's flag byte sits at slot start plus offset, giving bytes 8, 25
                            // and 42.
                            for (int k = 0; k <= 2; k++)
                            {
                                // Bit 0x20 of the flag byte marks a slot that holds a frame; empty
                                // slots add no row and do not advance the counters.
                                if ((buf[offset + k * 17] & 0x20) == 0x20)
                                {
                                    number += 1;
                                    canRecFrames++;

                                    // The first four bytes of the slot form a big-endian
                                    // timestamp; with bytes 00 12 D6 87 the value is 1234567.
                                    data = buf[k * 17];
                                    data = data << 24;
                                    temp = buf[k * 17 + 1];
                                    data = data | (temp << 16);
                                    temp = buf[k * 17 + 2];
                                    data = data | (temp << 8);
                                    temp = buf[k * 17 + 3];
                                    data = data | temp;
                                    #region Timestamp 
                                    string str1, str2, str3, str4, ts;
                                    str1 = "00"; str2 = "00"; str3 = "00"; str4 = "0000";
                                    // The last four decimal digits become the fraction,
                                    // left-padded to four. With 1234567, str4 is "4567"; with 42,
                                    // it becomes "0042".
                                    string sData = data.ToString();
                                    if (sData.Length > 3)
                                       str4 = sData.Substring(sData.Length - 4);
                                    else
                                        str4 = data.ToString();
                                    str4 = "0000000000000000".Substring(0, 4-str4.Length) + str4;

                                    int itmp = Convert.ToInt32(str4);
                                    // Whole units above the four-digit fraction, split into hours,
                                    // minutes and seconds. With 1234567, k1 is 123, giving
                                    // "00:02:03.4567".
                                    int k1 = (data - itmp)/10000;

                                    if (k1 >= 1)
                                    {
                                        str3 = (k1 % 60).ToString();
                                        if (str3.Length == 1)
                                        {
                                            str3 = "0" + str3;
                                        }
                                    }
                                    if (k1 >= 60)
                                    {
                                        str2 = (k1 / 60 % 60).ToString();
                                        if (str2.Length == 1)
                                        {
                                            str2 = "0" + str2;
                                        }
                                    }
                                    if (k1 >= 3600)
                                    {
                                        str1 = (k1 / 3600).ToString();
                                        if (str1.Length == 1)
                                        {
                                            str1 = "0" + str1;
                                        }
                                    }
                                    ts = str1 + ":" + str2 + ":" + str3 + "." + str4;
                                    #endregion
                                    #region  Format Frame Id
                                    // The ID follows the timestamp at slot start plus 4, so bytes
                                    // 4, 21 and 38 for the three slots, read big-endian.
                                    int idIndex;
                                    if (k == 0)
                                    {
                                        idIndex = 1 * 4 + 0;
                                    }
                                    else if (k == 1)
                                    {
                                        idIndex = 5 * 4 + 1;
                                    }
                                    else//k=2
                                    {
                                        idIndex = 9 * 4 + 2;
                                    }
                                    data = buf[idIndex];
                                    data = data << 24;
                                    idIndex++;
                                    temp = buf[idIndex];
                                    data = data | (temp << 16);
                                    idIndex++;
                                    temp = buf[idIndex];
                                    data = data | (temp << 8);
                                    idIndex++;
                                    temp = buf[idIndex];
                                    data = data | temp;

                                    // A first ID byte of 0x80 or more makes the int negative; this
                                    // ends the slot loop, so that frame and any later slots in
                                    // this packet produce no row.
                                    if (data < 0) break;


                                    string R_ID = "0x";

                                    R_ID += data.ToString("X");//Hex                                

                                    #endregion

                                    #region get monitor value                                        
                                    drcan = dtcan.NewRow();
                                    drcan["LineNo"] = canRecFrames.ToString();
                                    drcan["TimeStamp"] = ts;
                                    drcan["Channel"] = "CH#A";
                                    // FrameId holds the numeric ID.
                                    drcan["FrameId"] = data;
                                    //RxTx-DCLL-Protocol                        
                                    if ((buf[offset + k * 17] & 0x10) == 0x10)     //0x10=16
                                    {
                                        drcan["RxTx"] = "Tx";
                                    }
                                    else
                                    {
                                        drcan["RxTx"] = "Rx";
                                    }
                                    int CAN_DLC = buf[offset + k * 17] & 0x0f;
                                    drcan["DLC"] = CAN_DLC.ToString();

                                    if ((buf[offset + k * 17] & 0x80) == 0x80)
                                        drcan["Protocol"] = "CAN-EXT";
                                    else
                                        drcan["Protocol"] = "CAN-STD";
                                    //CAN_RxTx-DCLL area
                                    int CAN_Data1 = offset + k * 17 + 1;

                                    // Bytes become two-digit hex separated by spaces; a length of
                                    // 3 with bytes 01, AB and 20 gives "01 AB 20". A length of 0
                                    // leaves the column null.
                                    string CAN_rxDataSTR = null;
                                    for (int CAN_i = 0; CAN_i < CAN_DLC; CAN_i++)
                                    {
                                        string th = buf[CAN_Data1 + CAN_i].ToString("X");       //Hex !!    
                                        if (th.Length < 2) //fill data
                                        {
                                            th = "0" + th;
                                        }
                                        if (CAN_i != (CAN_DLC - 1))
                                        { CAN_rxDataSTR = CAN_rxDataSTR + th + " "; }
                                        else
                                        { CAN_rxDataSTR += th; }

                                    }
                                    drcan["Data"] = CAN_rxDataSTR;

                                    dtcan.Rows.Add(drcan);

                                    #endregion
                                }
                            }

                            //when show can transfer data
                            if (dtcan.Rows.Count > 0)
                            {
                                // With repeat update checked, fcan.num is capped at 3; otherwise
                                // it is the full row count of dtcan.
                                if (fcan.repeatUpdateToolStripMenuItem.Checked == true)
                                {                                    
                                    if (dtcan.Rows.Count > 3)
                                    {
                                        fcan.num = 3;
                                    }
                                    else
                                    {
                                        fcan.num = dtcan.Rows.Count;
                                    }
                                }
                                else
                                {
                                    fcan.num = dtcan.Rows.Count;  
                                }
                            }
                        }
                        else
                        {
                            canRecFrames = 0;
                        }
                        #endregion

                        #region linmonitor
                        // when startToolStripMenuItem is checked,capture lin message
                        if (flin.startToolStripMenuItem.Checked == true)
                        {
                            // Set to 1 when the LIN frame carries an ID but no data, which
                            // switches the Data column to a dashed placeholder.
                            int nNoResponse = 0;
                            
                            //if display "-- -- -- -- -- -- -- --";
                            if (buf[55] != 0)
                            {
                                linRecFrames++;

                                data = buf[51];
                                data = data << 24;
                                temp = buf[52];
                                data = data | (temp << 16);
                                temp = buf[53];
                                data = data | (temp << 8);
                                temp = buf[54];
                                data = data | temp;
                                #region Timestamp 
                                string str1, str2, str3, str4, ts;
                                str1 = "00"; str2 = "00"; str3 = "00"; str4 = "0000";
                                string sData = data.ToString();
                                if (sData.Length > 3)
                                    str4 = sData.Substring(sData.Length - 4);
                                else
                                    str4 = data.ToString();
                                str4 = "0000000000000000".Substring(0, 4 - str4.Length) + str4;

                                int itmp = Convert.ToInt32(str4);
                                int k1 = (data - itmp) / 10000;

                                if (k1 >= 1)
                                {
                                    str3 = (k1 % 60).ToString();
                                    if (str3.Length == 1)
                                    {
                                        str3 = "0" + str3;
                                    }
                                }
                                if (k1 >= 60)
                                {
                                    str2 = (k1 / 60 % 60).ToString();
                                    if (str2.Length == 1)
                                    {
                                        str2 = "0" + str2;
                                    }
                                }
                                if (k1 >= 3600)
                                {
                                    str1 = (k1 / 3600).ToString();
                                    if (str1.Length == 1)
                                    {
                                        str1 = "0" + str1;
                                    }
                                }
                                ts = str1 + ":" + str2 + ":" + str3 + "." + str4;
                                #endregion
                                drlin = dtlin.NewRow();
                                drlin["LineNo"] = linRecFrames.ToString();
                                drlin["TimeStamp"] = ts;
                                drlin["Channel"] = "CH#A";

                                // A marker of 0x01 means the ID is in byte 56 with no data;
                                // copying that ID into byte 55 lets the length be derived from the
                                // ID's bits in either case.
                                if (buf[55] == 0x01)
                                {
                                    drlin["FrameId"] = buf[56];
                                    nNoResponse = 1;
                                    buf[55] = buf[56];

                                }
                                else
                                {
                                    drlin["FrameId"] = buf[55];
                                }

                                //DLC
                                int nDlcType = (buf[55] & 0x30) >> 4; //different bit4,5 for dlc

                                int Linfinal_DLC = 0;
                                if (nDlcType <= 0x01)
                                    Linfinal_DLC = 2;
                                else if (nDlcType == 0x02)
                                    Linfinal_DLC = 4;
                                else if (nDlcType == 0x03)
                                    Linfinal_DLC = 8;

                                drlin["DLC"] = Linfinal_DLC;
                                string LIN_rxDataSTR = null;

                                if (nNoResponse == 0)
                                {
                                    // Data starts at byte 56, so the longest frame of 8 bytes ends
                                    // at byte 63, the last byte of the packet.
                                    for (int LIN_i = 0; LIN_i < Linfinal_DLC; LIN_i++)
                                    {
                                        string th = buf[56 + LIN_i].ToString("X");       //Hex !!    
                                        if (th.Length < 2) //fill data
                                        {
                                            th = "0" + th;
                                        }
                                        if (LIN_i != (Linfinal_DLC - 1))
                                        { LIN_rxDataSTR = LIN_rxDataSTR + th + " "; }
                                        else
                                        { LIN_rxDataSTR += th; }
                                    }
                                    drlin["Data"] = LIN_rxDataSTR;
                                }
                                else
                                {
                                    drlin["Data"] = "-- -- -- -- -- -- -- --";
                                }



                                dtlin.Rows.Add(drlin);

                                //when show lin transfer data
                                if (dtlin.Rows.Count > 0)
                                {

                                    // Unlike the CAN path, there is no repeat-update cap; flin.num
                                    // is the full row count.
                                    flin.num = dtlin.Rows.Count;
                                }
                            }
                        }
                        else
                        {
                            linRecFrames = 0;
                        }
                        #endregion
                    }
                }
                #endregion
                #region read rate value
                // Rate report, read from the start of the raw event buffer rather than from a
                // 64-byte packet: byte 4 equal to 0xff marks it, bytes 1 and 2 together select the
                // CAN label, and byte 3 selects the LIN label. Combinations not listed leave the
                // previous string unchanged.
                if (e.Buffer[4] == 0xff)
                {
                    if (e.Buffer[1] == 0x53)
                    {
                        if (e.Buffer[2] == 0x2f)
                        {
                            Global.sCanBaudRateSpeed = "20K";
                        }
                    }
                    else if (e.Buffer[1] == 0x87)
                    {
                        if (e.Buffer[2] == 0xff)
                        {
                            Global.sCanBaudRateSpeed = "40K";
                        }
                    }
                    else if (e.Buffer[1] == 0x47)
                    {
                        if (e.Buffer[2] == 0x2f)
                        {
                            Global.sCanBaudRateSpeed = "50K";
                        }
                    }
                    else if (e.Buffer[1] == 0x83)
                    {
                        if (e.Buffer[2] == 0xff)
                        {
                            Global.sCanBaudRateSpeed = "80K";
                        }
                    }
                    else if (e.Buffer[1] == 0x43)
                    {
                        if (e.Buffer[2] == 0x2f)
                        {
                            Global.sCanBaudRateSpeed = "100K";
                        }
                    }
                    else if (e.Buffer[1] == 0x03)
                    {
                        if (e.Buffer[2] == 0x1c)
                        {
                            Global.sCanBaudRateSpeed = "125K";
                        }
                    }
                    else if (e.Buffer[1] == 0x81)
                    {
                        if (e.Buffer[2] == 0xfa)
                        {
                            Global.sCanBaudRateSpeed = "200K";
                        }
                    }
                    else if (e.Buffer[1] == 0x01)
                    {
                        if (e.Buffer[2] == 0x1c)
                        {
                            Global.sCanBaudRateSpeed = "250K";
                        }
                    }
                    else if (e.Buffer[1] == 0x80)
                    {
                        if (e.Buffer[2] == 0xfa)
                        {
                            Global.sCanBaudRateSpeed = "400K";
                        }
                        else if (e.Buffer[2] == 0xb6)
                        {
                            Global.sCanBaudRateSpeed = "666K";
                        }
                    }
                    else if (e.Buffer[1] == 0x00)
                    {
                        if (e.Buffer[2] == 0x1c)
                        {
                            Global.sCanBaudRateSpeed = "500K";
                        }
                        else if (e.Buffer[2] == 0x16)
                        {
                            Global.sCanBaudRateSpeed = "800K";
                        }
                        else if (e.Buffer[2] == 0x14)
                        {
                            Global.sCanBaudRateSpeed = "1000K";
                        }
                    }


                    if (e.Buffer[3] == 0x01)
                    {
                        Global.sLinBaudRateSpeed = "4800";
                    }
                    else if (e.Buffer[3] == 0x02)
                    {
                        Global.sLinBaudRateSpeed = "9600";
                    }
                    else if (e.Buffer[3] == 0x03)
                    {
                        Global.sLinBaudRateSpeed = "19200";
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Runs on both checking and unchecking, including the uncheck done by the timer on detach;
        /// the CAN LED is switched off only while the CAN monitor's start item is checked.
        /// </summary>
        private void cANMonitorToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (fcan.startToolStripMenuItem.Checked == true)
            {
                PictureBoxLED16x16.IBitmapLED pMatrixLEDOnRight_FCANCH = new PictureBoxLEDS.PictureBoxLED(this, pBcan, LEDimages);
                pMatrixLEDOnRight_FCANCH.LedOff();
            }
        }
        /// <summary>
        /// Same as the CAN handler, applied to the LIN LED and flin.
        /// </summary>
        private void lINMonitorToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (flin.startToolStripMenuItem.Checked == true)
            {
                PictureBoxLED16x16.IBitmapLED pMatrixLEDOnRight_FLINCH = new PictureBoxLEDS.PictureBoxLED(this, pBlin, LEDimages);
                pMatrixLEDOnRight_FLINCH.LedOff();
            }
        }
        /// <summary>
        /// Only arms the next timer write; the actual send happens in ConnectorTimer_Tick, which on
        /// attach calls this and then writes on the same tick.
        /// </summary>
        private void USBStart()
        {
            Global.bTranADatatoPIC = true;
            Global.toPicBuffer[0] = 0xff;

            Global.bUSBTrans = true;
        }

        #endregion

        private void groupBox2_Enter(object sender, EventArgs e)
        {
         }

        private void aboutToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            fAbout f= new fAbout();
            f.ShowDialog();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the help file by relative name, so it resolves against the working directory;
            // Process.Start throws if the file cannot be opened.
            System.Diagnostics.Process.Start("NTS_Help.chm");
        }

       
        #region Global Static Data Member

        /// <summary>
        /// Static state shared across forms; the timer, the data handler and USBStart in this class
        /// read and write it.
        /// </summary>
        public class Global
        {            

            static public bool bSysClose = false;                  //system close flag
            static public bool bSysTickStart = false;
            static public bool bSysTickStartLock = false;
            /// <summary>
            /// Write request consumed by ConnectorTimer_Tick; it is cleared once a buffer whose
            /// first byte is nonzero has been sent.
            /// </summary>
            static public bool bTranADatatoPIC = false;
            static public bool bLinCapture = false;
            static public bool bCanCapture = false;

            static public bool bUSBTrans = false;
            /// <summary>
            /// Sent whole on each write, so every outgoing message is exactly 16 bytes.
            /// </summary>
            static public byte[] toPicBuffer = new byte[16];
            /// <summary>
            /// Stays "unknown" until a rate report with a recognised byte combination arrives in
            /// OnRxEndPointData.
            /// </summary>
            static public string sCanBaudRateSpeed = "unknown";
            static public string sLinBaudRateSpeed = "unknown";
         
            static public bool CanUpdate = false;
            static public bool bGo = false;
            static public bool bDisplayFinish = true;
           
        }
        #endregion
    }
}
