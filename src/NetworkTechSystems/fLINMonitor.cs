/*
 * Shows the newest rows of the main window's LIN table in a read-only grid that refreshes every
 * 100 ms. The main window posts a row count in num. Each timer tick takes that count, resets it to
 * zero, copies that many trailing rows into a new table and binds that table to the grid. The
 * Start item switches an LED on the main window. Closing only hides the form unless the system is
 * shutting down.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace NetworkTechSystems.Forms
{
    public class fLINMonitor : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip1;
        public System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Timer UpdateTimer;

        #region Variable

        public int num;     //newest rows of dtlin to show, set by fMain
        fMain fmain;
        #endregion

        public fLINMonitor(fMain f)
        {
            InitializeComponent();
            fmain = f;
            CreateHandle();     //so that Close() before the first Show() only hides
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip1.Size = new System.Drawing.Size(584, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.CheckOnClick = true;
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
            this.startToolStripMenuItem.Text = "Start";
            this.startToolStripMenuItem.CheckedChanged += new System.EventHandler(this.startToolStripMenuItem_CheckedChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 24);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(584, 314);
            this.dataGridView1.TabIndex = 1;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 338);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(584, 24);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(200, 19);
            this.toolStripStatusLabel1.Text = "LIN Baud Rate: unknown";
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Enabled = true;
            this.UpdateTimer.Interval = 100;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // fLINMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(584, 362);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "fLINMonitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LIN Monitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fLINMonitor_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void startToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            PictureBoxLED16x16.IBitmapLED pIBitmapLED = new PictureBoxLEDS.PictureBoxLED(fmain, fmain.pBlin, fmain.LEDimages);
            if (startToolStripMenuItem.Checked == true)
                pIBitmapLED.LedOn();
            else
                pIBitmapLED.LedOff();
        }

        //show the newest num rows of dtlin whenever fMain has set num
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = "LIN Baud Rate: " + fMain.Global.sLinBaudRateSpeed;

            // Exchange reads the pending count and resets it to 0 in one step, so a count posted
            // between the read and the reset is not lost; for example, num 5 gives rows 5 and
            // leaves num 0.
            int rows = Interlocked.Exchange(ref num, 0);
            if (rows > 0)
            {
                // Clone copies only the schema, so dt starts empty with the same columns.
                DataTable dt = fmain.dtlin.Clone();
                int count = fmain.dtlin.Rows.Count;
                // With count 20 and rows 5, this copies indices 15 through 19.
                for (int i = count - rows; i < count; i++)
                {
                    dt.ImportRow(fmain.dtlin.Rows[i]);
                }
                dataGridView1.DataSource = dt;
                dataGridView1.AutoResizeColumns();
            }
        }

        private void fLINMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (fMain.Global.bSysClose == false)
            {
                // Cancelling and hiding keeps the form and its timer alive for reuse, and the main
                // window's menu check is cleared to match.
                e.Cancel = true;
                Hide();
                fmain.lINMonitorToolStripMenuItem.Checked = false;
            }
        }
    }
}
