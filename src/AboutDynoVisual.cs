/*
 * Shows a fixed-size About dialog: when the form loads it puts the executing assembly's name and
 * version, and the licensed company and license type from the application settings, into two
 * labels, and fills a read-only multiline box with the numbered usage steps. OK is also the Enter
 * key's button and closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace ZalneLia
{
    /// <summary>
    /// About zalnelia: product, version, company and license, and how to use it
    /// </summary>
    public class AboutDynoVisual : Form
    {
        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.TextBox txtHowTo;
        private System.Windows.Forms.Button btnOK;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public AboutDynoVisual()
        {
            InitializeComponent();
        }

        private void AboutDynoVisual_Load(object sender, EventArgs e)
        {
            // GetExecutingAssembly is the assembly holding this form, so the name and version
            // shown are the ones built into that assembly.
            System.Reflection.AssemblyName asm = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            lblProduct.Text = asm.Name + "  Version " + asm.Version.ToString();
            // Read in Load, not in the constructor, so each new instance of the dialog shows the
            // Settings.Default values current when it opens.
            lblCompany.Text = "Licensed to: " + Properties.Settings.Default.CompanyName + "  License: " + Properties.Settings.Default.LicenseType;
            // Assigning Lines replaces the whole text, and each string becomes one line of the
            // box.
            txtHowTo.Lines = new string[] {
                "1. Settings: enter the SQL Server, the database and the shared and private folders.",
                "2. My Reports: create views (XML files in the shared folder) from a query or a stored procedure.",
                "3. Views: open a view, select the fields and fill in the parameters.",
                "4. Preview the rows, then import them into a sheet as a table.",
                "5. Save the selection as a template and add it to Custom views; Refresh runs them again." };
        }

        private void btnOK_Click(object sender, EventArgs e)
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
            // components stays null unless container-owned components are added, hence the null
            // check before disposing it.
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
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblCompany = new System.Windows.Forms.Label();
            this.txtHowTo = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblProduct.Location = new System.Drawing.Point(12, 12);
            this.lblProduct.Name = "lblProduct";
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(12, 38);
            this.lblCompany.Name = "lblCompany";
            // 
            // txtHowTo
            // 
            this.txtHowTo.Location = new System.Drawing.Point(12, 62);
            this.txtHowTo.Multiline = true;
            this.txtHowTo.Name = "txtHowTo";
            this.txtHowTo.ReadOnly = true;
            this.txtHowTo.Size = new System.Drawing.Size(520, 100);
            this.txtHowTo.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(457, 172);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // AboutDynoVisual
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 207);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtHowTo);
            this.Controls.Add(this.lblCompany);
            this.Controls.Add(this.lblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "AboutDynoVisual";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About ZalneLia";
            this.Load += new System.EventHandler(this.AboutDynoVisual_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
