/*
 * Form for granting users access to report views. On load it lists report names from the shared
 * folder and users from Security, and it binds the grid to Security's shared ViewUserList. Assign
 * adds a view and login pair for every selected combination, skipping pairs that already exist.
 * The search box hides grid rows that do not match. All edits change the singleton's list in
 * memory, and only Save writes them to the security file.
 */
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
        private System.Windows.Forms.Button btnAssign;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnFind;

        /// <summary>
        /// Set in Load. Its ViewUserList is the list behind the grid, so grid edits change it
        /// directly.
        /// </summary>
        Security sec = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ViewSecurity()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
           this.Close();

        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Writes both lists, including assignments and deleted rows, through Security to the
            // local and shared files.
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
            // The handler is attached before FillGrid, so the first binding already gets the
            // column headers and widths.
            this.dataGridView1.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(dataGridView1_DataBindingComplete);

            sec = Security.Instance();
            List<string> filelist = XMLDataObject.GetReportList(Properties.Settings.Default.SharedFolder);

            for (int i = 0; i < filelist.Count; i++)
            {
                // Strips the extension and the folder prefix for either separator, so
                // "C:\Reports\Sales.xml" becomes "Sales" when SharedFolder is "C:\Reports".
                filelist[i] = filelist[i].Replace(".xml", "").Replace(Properties.Settings.Default.SharedFolder + @"\", "").Replace(Properties.Settings.Default.SharedFolder + "/", "");
            }
            lstViews.DataSource = filelist;

            // UserList is only current after LoadSettings. If the shared file is missing, both
            // lists keep whatever they held before.
            sec.LoadSettings();
            var users = sec.UserList;

            lstUsers.ValueMember = "Value";
            lstUsers.DisplayMember = "Name";

            List<MainData> source = new List<MainData>();
            foreach (MainData item in users)
            {
                // Shows "login   full name" as the text while keeping the login as Value, which
                // btnAssign stores in the right.
                source.Add(new MainData(item.Value, item.Value + "   " + item.Name));
            }
            
            lstUsers.DataSource = source;
            FillGrid();
        }

       void FillGrid()
        {

            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = true;

            // Clearing the source and binding a new BindingSource makes the grid read the list
            // again and show rows added to it. Rows deleted in the grid are removed from
            // ViewUserList through the BindingSource.
            this.dataGridView1.DataSource = null;
            BindingSource bs = new BindingSource();
            bs.DataSource = sec.ViewUserList;
            this.dataGridView1.DataSource = bs;
        }

        private void btnAssign_Click(object sender, EventArgs e)
        {
            foreach (var item in lstUsers.SelectedItems)
            {
                MainData ud = item as MainData;

                foreach (string viewitem in lstViews.SelectedItems)
                {
                    // Skips a pair whose view and login both already match an existing right, so
                    // assigning twice adds no duplicates.
                    if (!sec.ViewUserList.Any(lstv => lstv.Value.Equals(viewitem) && lstv.Name.Equals(ud.Value)))
                    {
                        sec.ViewUserList.Add(new MainData(viewitem, ud.Value));
                    }
                }
            }
            FillGrid();
        }

        private void btnFind_Click(object sender, EventArgs e)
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
            // The binding must be suspended because a bound grid refuses to hide the row at the
            // currency manager's current position.
            var bm = this.BindingContext[this.dataGridView1.DataSource] as CurrencyManager;
            bm.SuspendBinding();

            for (int i = 0; i < this.dataGridView1.RowCount; i++)
            {
                string view = this.dataGridView1[0, i].Value.ToString();
                string wlogin = this.dataGridView1[1, i].Value.ToString();


                this.dataGridView1.Rows[i].Visible = false;

                // Every row is hidden first and shown again if the text is empty or either column
                // contains it, ignoring case.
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
            this.btnAssign = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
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
            // btnAssign
            // 
            this.btnAssign.Location = new System.Drawing.Point(32, 203);
            this.btnAssign.Name = "btnAssign";
            this.btnAssign.Size = new System.Drawing.Size(75, 23);
            this.btnAssign.TabIndex = 5;
            this.btnAssign.Text = "Assign";
            this.btnAssign.UseVisualStyleBackColor = true;
            this.btnAssign.Click += new System.EventHandler(this.btnAssign_Click);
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
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(326, 430);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 17;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(407, 430);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 18;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnFind
            // 
            this.btnFind.Location = new System.Drawing.Point(344, 202);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(75, 23);
            this.btnFind.TabIndex = 19;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // ViewSecurity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(523, 465);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.btnAssign);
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
