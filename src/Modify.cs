using System;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ZalneLia
{
    /// <summary>
    /// Modify the template short cuts (Custom views): open the view with the template or remove the short cut
    /// </summary>
    public class Modify : Form
    {
        private System.Windows.Forms.ListView lstShortCuts;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;

        private ExcelApp Parent = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Modify(ExcelApp parent)
        {
            Parent = parent;
            InitializeComponent();
        }

        private void Modify_Load(object sender, EventArgs e)
        {
            FillList();
        }

        /// <summary>
        /// fills the list from TempShortCuts in the user settings
        /// </summary>
        void FillList()
        {
            lstShortCuts.Items.Clear();
            foreach (XElement el in Parent.AppSettings.Element("Settings").Element("TempShortCuts").Elements("TempShortCut"))
            {
                ListViewItem item = new ListViewItem(new string[] { el.Attribute("View").Value, el.Attribute("Name").Value });
                item.Tag = el;
                lstShortCuts.Items.Add(item);
            }
        }

        /// <summary>
        /// returns the selected short cut
        /// </summary>
        XElement Selected()
        {
            if (lstShortCuts.SelectedItems.Count == 0)
                throw new ApplicationException("Select a template");
            return (XElement)lstShortCuts.SelectedItems[0].Tag;
        }

        /// <summary>
        /// Modify - opens the view with the template, saving there updates the short cut
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                XElement el = Selected();
                Parent.OpenReportForm(el.Element("ReportPath").Value, el.Attribute("Name").Value);
                FillList();
            }
            catch (ApplicationException exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Delete - removes the short cut, the template file is kept
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                XElement el = Selected();
                Parent.DeleteTemplate(el.Attribute("Name").Value, el.Attribute("View").Value, false);
                FillList();
            }
            catch (ApplicationException exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            this.Close();
        }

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
            this.lstShortCuts = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstShortCuts
            // 
            this.lstShortCuts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lstShortCuts.FullRowSelect = true;
            this.lstShortCuts.HideSelection = false;
            this.lstShortCuts.Location = new System.Drawing.Point(12, 12);
            this.lstShortCuts.MultiSelect = false;
            this.lstShortCuts.Name = "lstShortCuts";
            this.lstShortCuts.Size = new System.Drawing.Size(400, 200);
            this.lstShortCuts.TabIndex = 0;
            this.lstShortCuts.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "View";
            this.columnHeader1.Width = 190;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Template";
            this.columnHeader2.Width = 190;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(175, 222);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Modify";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(256, 222);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Delete";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(337, 222);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "Close";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Modify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button3;
            this.ClientSize = new System.Drawing.Size(424, 257);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lstShortCuts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Modify";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Modify Custom views";
            this.Load += new System.EventHandler(this.Modify_Load);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
