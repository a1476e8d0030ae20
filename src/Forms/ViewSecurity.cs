using ZalneLia.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZalneLia.Forms
{
    public class ViewSecurity : Form
    {
        private System.Windows.Forms.ListBox lstUsers;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox lstViews;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;

        Security sec = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ViewSecurity()
        {
            InitializeComponent();
        }

        private void button3_Click(object sender, EventArgs e)
        {
           this.Close();

        }

        private void button2_Click(object sender, EventArgs e)
        {
            sec.SaveUsersAndSettings();
            MessageBox.Show("Saved", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // FillGrid sets the data source to null before it binds again; that binding has no columns
            if (this.dataGridView1.Columns.Count == 0) return;
            this.dataGridView1.Columns[0].HeaderText = "Report Name";
            this.dataGridView1.Columns[0].Width = 250;

            this.dataGridView1.Columns[1].HeaderText = "Windows Login";
            this.dataGridView1.Columns[1].Width = 150;


        }

        private void ViewSecurity_Load(object sender, EventArgs e)
        {
            this.dataGridView1.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(dataGridView1_DataBindingComplete);

            sec = Security.Instance();
            List<string> filelist = XMLDataObject.GetReportList(Properties.Settings.Default.SharedFolder);

            for (int i = 0; i < filelist.Count; i++)
            {
                string item = filelist[i];
                item = item.Replace(".xml", "").Replace(Properties.Settings.Default.SharedFolder + @"\", "").Replace(Properties.Settings.Default.SharedFolder + "/", "");
                filelist[i] = item;
            }
            lstViews.DataSource = filelist;

            sec.LoadSettings();
            var users = sec.UserList;

            lstUsers.ValueMember = "Value";
            lstUsers.DisplayMember = "Name";

            List<MainData> source = new List<MainData>();
            foreach (MainData item in users)
            {
                source.Add(new MainData(item.Value, item.Value + "   " + item.Name));
            }
            
            lstUsers.DataSource = source;
            FillGrid();
        }

       void FillGrid()
        {

            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = true;

            this.dataGridView1.DataSource = null;
            BindingSource bs = new BindingSource();
            bs.DataSource = sec.ViewUserList;
            this.dataGridView1.DataSource = bs;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            foreach (var item in lstUsers.SelectedItems)
            {
                MainData ud = item as MainData;

                foreach (string viewitem in lstViews.SelectedItems)
                {
                    if (!sec.ViewUserList.Any(lstv => lstv.Value.Equals(viewitem) && lstv.Name.Equals(ud.Value)))
                    {
                        MainData md = new MainData(viewitem, ud.Value);
                        sec.ViewUserList.Add(md);
                    }
                }
            }
            FillGrid();
        }

        private void button4_Click(object sender, EventArgs e)
        {
           

            filter();
        }

        #region Handle fileter search
        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            filter();
        }

        private void filter() 
        {
            var bm = this.BindingContext[this.dataGridView1.DataSource] as CurrencyManager;
            bm.SuspendBinding();

            for (int i = 0; i < this.dataGridView1.RowCount; i++)
            {
                string view = this.dataGridView1[0, i].Value.ToString();
                string wlogin = this.dataGridView1[1, i].Value.ToString();


                this.dataGridView1.Rows[i].Visible = false;

                if (txtSearch.Text.Length == 0 || view.ToLower().Contains(txtSearch.Text.ToLower()) || wlogin.ToLower().Contains(txtSearch.Text.ToLower()))
                {
                    this.dataGridView1.Rows[i].Visible = true;
                }
            }
            bm.ResumeBinding();
        }

        #endregion
        #region StandardMethos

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstUsers = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lstViews = new System.Windows.Forms.ListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // lstUsers
            // 
            this.lstUsers.FormattingEnabled = true;
            this.lstUsers.Location = new System.Drawing.Point(273, 30);
            this.lstUsers.Name = "lstUsers";
            this.lstUsers.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstUsers.Size = new System.Drawing.Size(224, 160);
            this.lstUsers.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(270, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Users:";
            // 
            // lstViews
            // 
            this.lstViews.FormattingEnabled = true;
            this.lstViews.Location = new System.Drawing.Point(32, 30);
            this.lstViews.Name = "lstViews";
            this.lstViews.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstViews.Size = new System.Drawing.Size(235, 160);
            this.lstViews.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(29, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Available Views:";
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new System.Drawing.Point(174, 205);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(164, 20);
            this.txtSearch.TabIndex = 4;
            this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(32, 203);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Assign";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(29, 232);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(468, 181);
            this.dataGridView1.TabIndex = 16;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(326, 430);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 17;
            this.button2.Text = "Save";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(407, 430);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 18;
            this.button3.Text = "Close";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(344, 202);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 19;
            this.button4.Text = "Find";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // ViewSecurity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(523, 465);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lstViews);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstUsers);
            this.Name = "ViewSecurity";
            this.Text = "ViewSecurity";
            this.Load += new System.EventHandler(this.ViewSecurity_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
