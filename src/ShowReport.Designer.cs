namespace ZalneLia
{
    partial class ShowReport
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowReport));
            this.label2 = new System.Windows.Forms.Label();
            this.cbMasterBase = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRight = new System.Windows.Forms.Button();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnExcelData = new System.Windows.Forms.Button();
            this.ttReportName = new System.Windows.Forms.TextBox();
            this.Savetm = new System.Windows.Forms.Button();
            this.cmbReport = new System.Windows.Forms.ComboBox();
            this.btnDeleteTemplate = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.btnPreview = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lstSelected = new System.Windows.Forms.ListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.combosum = new System.Windows.Forms.ListBox();
            this.Add = new System.Windows.Forms.Button();
            this.Rmv = new System.Windows.Forms.Button();
            this.btnRightAll = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.btnShowSql = new System.Windows.Forms.Button();
            this.chkQuickList = new System.Windows.Forms.CheckBox();
            this.btnShortcut = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.RemoveDuplicates = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblHint = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnParameters = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbMasterBase
            // 
            this.cbMasterBase.DisplayMember = "Name";
            this.cbMasterBase.FormattingEnabled = true;
            resources.ApplyResources(this.cbMasterBase, "cbMasterBase");
            this.cbMasterBase.Name = "cbMasterBase";
            this.cbMasterBase.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.cbMasterBase.ValueMember = "Value";
            this.cbMasterBase.SelectedIndexChanged += new System.EventHandler(this.cbMasterBase_SelectedIndexChanged);
            this.cbMasterBase.DoubleClick += new System.EventHandler(this.cbMasterBase_DoubleClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnRight
            // 
            resources.ApplyResources(this.btnRight, "btnRight");
            this.btnRight.Name = "btnRight";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // btnLeft
            // 
            resources.ApplyResources(this.btnLeft, "btnLeft");
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.Name = "btnImport";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnExcelData
            // 
            resources.ApplyResources(this.btnExcelData, "btnExcelData");
            this.btnExcelData.Name = "btnExcelData";
            this.btnExcelData.UseVisualStyleBackColor = true;
            this.btnExcelData.Click += new System.EventHandler(this.btnExcelData_Click);
            // 
            // ttReportName
            // 
            resources.ApplyResources(this.ttReportName, "ttReportName");
            this.ttReportName.Name = "ttReportName";
            // 
            // Savetm
            // 
            resources.ApplyResources(this.Savetm, "Savetm");
            this.Savetm.Name = "Savetm";
            this.Savetm.UseVisualStyleBackColor = true;
            this.Savetm.Click += new System.EventHandler(this.Savetm_Click);
            // 
            // cmbReport
            // 
            this.cmbReport.FormattingEnabled = true;
            resources.ApplyResources(this.cmbReport, "cmbReport");
            this.cmbReport.Name = "cmbReport";
            this.cmbReport.SelectedIndexChanged += new System.EventHandler(this.cmbReport_SelectedIndexChanged);
            // 
            // btnDeleteTemplate
            // 
            resources.ApplyResources(this.btnDeleteTemplate, "btnDeleteTemplate");
            this.btnDeleteTemplate.Name = "btnDeleteTemplate";
            this.btnDeleteTemplate.UseVisualStyleBackColor = true;
            this.btnDeleteTemplate.Click += new System.EventHandler(this.btnDeleteTemplate_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            // 
            // btnPreview
            // 
            resources.ApplyResources(this.btnPreview, "btnPreview");
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // btnSend
            // 
            resources.ApplyResources(this.btnSend, "btnSend");
            this.btnSend.Name = "btnSend";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnLoad
            // 
            resources.ApplyResources(this.btnLoad, "btnLoad");
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // lstSelected
            // 
            this.lstSelected.DisplayMember = "Name";
            this.lstSelected.FormattingEnabled = true;
            resources.ApplyResources(this.lstSelected, "lstSelected");
            this.lstSelected.Name = "lstSelected";
            this.lstSelected.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstSelected.ValueMember = "Value";
            this.lstSelected.SelectedIndexChanged += new System.EventHandler(this.lstSelected_SelectedIndexChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.label6.UseWaitCursor = true;
            // 
            // combosum
            // 
            this.combosum.DisplayMember = "Name";
            this.combosum.FormattingEnabled = true;
            resources.ApplyResources(this.combosum, "combosum");
            this.combosum.Name = "combosum";
            this.combosum.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.combosum.ValueMember = "Value";
            // 
            // Add
            // 
            resources.ApplyResources(this.Add, "Add");
            this.Add.Name = "Add";
            this.Add.UseVisualStyleBackColor = true;
            this.Add.Click += new System.EventHandler(this.Add_Click);
            // 
            // Rmv
            // 
            resources.ApplyResources(this.Rmv, "Rmv");
            this.Rmv.Name = "Rmv";
            this.Rmv.UseVisualStyleBackColor = true;
            this.Rmv.Click += new System.EventHandler(this.Rmv_Click);
            // 
            // btnRightAll
            // 
            resources.ApplyResources(this.btnRightAll, "btnRightAll");
            this.btnRightAll.Name = "btnRightAll";
            this.btnRightAll.UseVisualStyleBackColor = true;
            this.btnRightAll.Click += new System.EventHandler(this.btnRightAll_Click);
            // 
            // btnClear
            // 
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.Name = "btnClear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // btnShowSql
            // 
            resources.ApplyResources(this.btnShowSql, "btnShowSql");
            this.btnShowSql.Name = "btnShowSql";
            this.btnShowSql.UseVisualStyleBackColor = true;
            this.btnShowSql.Click += new System.EventHandler(this.btnShowSql_Click);
            // 
            // chkQuickList
            // 
            resources.ApplyResources(this.chkQuickList, "chkQuickList");
            this.chkQuickList.Name = "chkQuickList";
            this.chkQuickList.UseVisualStyleBackColor = true;
            this.chkQuickList.CheckedChanged += new System.EventHandler(this.chkQuickList_CheckedChanged);
            // 
            // btnShortcut
            // 
            resources.ApplyResources(this.btnShortcut, "btnShortcut");
            this.btnShortcut.Name = "btnShortcut";
            this.btnShortcut.UseVisualStyleBackColor = true;
            this.btnShortcut.Click += new System.EventHandler(this.btnShortcut_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // RemoveDuplicates
            // 
            resources.ApplyResources(this.RemoveDuplicates, "RemoveDuplicates");
            this.RemoveDuplicates.Name = "RemoveDuplicates";
            this.RemoveDuplicates.UseVisualStyleBackColor = true;
            this.RemoveDuplicates.CheckedChanged += new System.EventHandler(this.RemoveDuplicates_CheckedChanged);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.btnDeleteTemplate);
            this.groupBox1.Controls.Add(this.ttReportName);
            this.groupBox1.Controls.Add(this.btnShortcut);
            this.groupBox1.Controls.Add(this.Savetm);
            this.groupBox1.Controls.Add(this.cmbReport);
            this.groupBox1.Controls.Add(this.btnSend);
            this.groupBox1.Controls.Add(this.btnLoad);
            this.groupBox1.Controls.Add(this.label6);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.label5.UseWaitCursor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnImport);
            this.groupBox2.Controls.Add(this.btnExcelData);
            this.groupBox2.Controls.Add(this.RemoveDuplicates);
            this.groupBox2.Controls.Add(this.chkQuickList);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // lblHint
            // 
            resources.ApplyResources(this.lblHint, "lblHint");
            this.lblHint.Name = "lblHint";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // btnParameters
            // 
            resources.ApplyResources(this.btnParameters, "btnParameters");
            this.btnParameters.Name = "btnParameters";
            this.btnParameters.UseVisualStyleBackColor = true;
            this.btnParameters.Click += new System.EventHandler(this.btnParameters_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Hopstarter-Sleek-Xp-Basic-Close-2.ico");
            // 
            // ShowReport
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnParameters);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lblHint);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnShowSql);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnRightAll);
            this.Controls.Add(this.Rmv);
            this.Controls.Add(this.Add);
            this.Controls.Add(this.combosum);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lstSelected);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbMasterBase);
            this.Controls.Add(this.label2);
            this.Name = "ShowReport";
            this.Load += new System.EventHandler(this.ShowReport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox cbMasterBase;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRight;
        private System.Windows.Forms.Button btnLeft;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnExcelData;
        private System.Windows.Forms.TextBox ttReportName;
        private System.Windows.Forms.Button Savetm;
        private System.Windows.Forms.ComboBox cmbReport;
        private System.Windows.Forms.Button btnDeleteTemplate;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button btnPreview;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ListBox lstSelected;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button Add;
        private System.Windows.Forms.Button Rmv;
        private System.Windows.Forms.Button btnRightAll;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.ListBox combosum;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnShowSql;
        private System.Windows.Forms.CheckBox chkQuickList;
        private System.Windows.Forms.Button btnShortcut;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox RemoveDuplicates;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblHint;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnParameters;
        private System.Windows.Forms.ImageList imageList1;
    }
}
