namespace HB201
{
    partial class Form1
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.spCom = new System.IO.Ports.SerialPort(this.components);
            this.btnExcel = new System.Windows.Forms.Button();
            this.DGBG = new System.Windows.Forms.DataGridView();
            this.Date = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Time = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CTL = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HB = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Hct = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LBox1 = new System.Windows.Forms.ListBox();
            this.btnExit = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.btnReceiveAll = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.DGBG)).BeginInit();
            this.SuspendLayout();
            // 
            // spCom
            // 
            this.spCom.ReadBufferSize = 14400;
            // 
            // btnExcel
            // 
            this.btnExcel.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btnExcel.Location = new System.Drawing.Point(353, 9);
            this.btnExcel.Name = "btnExcel";
            this.btnExcel.Size = new System.Drawing.Size(105, 30);
            this.btnExcel.TabIndex = 45;
            this.btnExcel.Text = "Output Excel";
            this.btnExcel.UseVisualStyleBackColor = true;
            this.btnExcel.Click += new System.EventHandler(this.btnExcel_Click);
            // 
            // DGBG
            // 
            this.DGBG.AllowUserToAddRows = false;
            this.DGBG.AllowUserToDeleteRows = false;
            this.DGBG.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGBG.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Date,
            this.Time,
            this.CTL,
            this.HB,
            this.Hct});
            this.DGBG.Location = new System.Drawing.Point(12, 95);
            this.DGBG.Name = "DGBG";
            this.DGBG.RowTemplate.Height = 24;
            this.DGBG.Size = new System.Drawing.Size(458, 270);
            this.DGBG.TabIndex = 44;
            // 
            // Date
            // 
            this.Date.DataPropertyName = "rdate";
            this.Date.HeaderText = "Date";
            this.Date.Name = "Date";
            // 
            // Time
            // 
            this.Time.DataPropertyName = "rtime";
            this.Time.HeaderText = "Time";
            this.Time.Name = "Time";
            this.Time.Width = 80;
            // 
            // CTL
            // 
            this.CTL.DataPropertyName = "bgvalue";
            this.CTL.HeaderText = "CTL";
            this.CTL.Name = "CTL";
            this.CTL.Width = 50;
            // 
            // HB
            // 
            this.HB.HeaderText = "HB(g/dL)";
            this.HB.Name = "HB";
            // 
            // Hct
            // 
            this.Hct.HeaderText = "Hct(%)";
            this.Hct.Name = "Hct";
            this.Hct.Width = 60;
            // 
            // LBox1
            // 
            this.LBox1.FormattingEnabled = true;
            this.LBox1.ItemHeight = 12;
            this.LBox1.Location = new System.Drawing.Point(12, 12);
            this.LBox1.Name = "LBox1";
            this.LBox1.Size = new System.Drawing.Size(224, 64);
            this.LBox1.TabIndex = 43;
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(353, 49);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(105, 30);
            this.btnExit.TabIndex = 42;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnReceiveAll
            // 
            this.btnReceiveAll.Location = new System.Drawing.Point(242, 10);
            this.btnReceiveAll.Name = "btnReceiveAll";
            this.btnReceiveAll.Size = new System.Drawing.Size(105, 69);
            this.btnReceiveAll.TabIndex = 46;
            this.btnReceiveAll.Text = "Upload Data";
            this.btnReceiveAll.UseVisualStyleBackColor = true;
            this.btnReceiveAll.Click += new System.EventHandler(this.btnReceiveAll_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 382);
            this.Controls.Add(this.btnReceiveAll);
            this.Controls.Add(this.btnExcel);
            this.Controls.Add(this.DGBG);
            this.Controls.Add(this.LBox1);
            this.Controls.Add(this.btnExit);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HemoSure Data Management System";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DGBG)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.IO.Ports.SerialPort spCom;
        private System.Windows.Forms.Button btnExcel;
        private System.Windows.Forms.DataGridView DGBG;
        private System.Windows.Forms.ListBox LBox1;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button btnReceiveAll;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Date;
        private System.Windows.Forms.DataGridViewTextBoxColumn Time;
        private System.Windows.Forms.DataGridViewTextBoxColumn CTL;
        private System.Windows.Forms.DataGridViewTextBoxColumn HB;
        private System.Windows.Forms.DataGridViewTextBoxColumn Hct;
    }
}
