/*
 * Lists the saved template shortcuts, read from the TempShortCut elements in the parent ExcelApp's
 * settings XML, with the view and the template name in two columns. Each row's Tag holds its
 * XElement, so Modify and Delete act directly on the selected element: Modify passes its
 * ReportPath and Name to the parent's OpenReportForm, and Delete passes Name and View to the
 * parent's DeleteTemplate. After either action the list is rebuilt from the settings, so it shows
 * whatever the parent changed. Acting with no row selected raises an ApplicationException that is
 * shown as an error.
 */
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
        private System.Windows.Forms.Button btnModify;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnClose;

        /// <summary>
        /// The owning ExcelApp supplies the settings document and does the opening and deleting;
        /// FillList dereferences it, so it must not be null.
        /// </summary>
        private ExcelApp Parent = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The parent is stored in the constructor, so it is already set when the Load event calls
        /// FillList.
        /// </summary>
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
            // Clearing first lets FillList run again after each action without duplicating rows.
            lstShortCuts.Items.Clear();
            // Expects Settings and TempShortCuts to exist in AppSettings, because each Element
            // call returns null when its element is missing and the next call in the chain needs
            // that element.
            foreach (XElement el in Parent.AppSettings.Element("Settings").Element("TempShortCuts").Elements("TempShortCut"))
            {
                // Subitems follow the column order: the View attribute goes under View and the
                // Name attribute under Template.
                ListViewItem item = new ListViewItem(new string[] { el.Attribute("View").Value, el.Attribute("Name").Value });
                // Keeping the element in Tag ties each row to its node in the settings, so
                // Selected needs no lookup by name.
                item.Tag = el;
                lstShortCuts.Items.Add(item);
            }
        }

        /// <summary>
        /// returns the selected short cut
        /// </summary>
        XElement Selected()
        {
            // MultiSelect is off, so at most one item can be selected and index 0 is that item.
            if (lstShortCuts.SelectedItems.Count == 0)
                throw new ApplicationException("Select a template");
            return (XElement)lstShortCuts.SelectedItems[0].Tag;
        }

        /// <summary>
        /// Modify - opens the view with the template, saving there updates the short cut
        /// </summary>
        private void btnModify_Click(object sender, EventArgs e)
        {
            try
            {
                XElement el = Selected();
                // The ReportPath child element chooses the view file and the Name attribute
                // chooses the template to open with it.
                Parent.OpenReportForm(el.Element("ReportPath").Value, el.Attribute("Name").Value);
                // Rebuilt after OpenReportForm returns, so a shortcut updated from the view shows
                // its new values.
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
        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                XElement el = Selected();
                // Name and View are what identify the shortcut to the parent.
                Parent.DeleteTemplate(el.Attribute("Name").Value, el.Attribute("View").Value, false);
                // Rebuilt from the settings rather than removing the row here, so the list always
                // matches the document.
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

        private void btnClose_Click(object sender, EventArgs e)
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
            this.btnModify = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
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
            // btnModify
            // 
            this.btnModify.Location = new System.Drawing.Point(175, 222);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size(75, 23);
            this.btnModify.TabIndex = 1;
            this.btnModify.Text = "Modify";
            this.btnModify.UseVisualStyleBackColor = true;
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(256, 222);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(337, 222);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // Modify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(424, 257);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnModify);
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
