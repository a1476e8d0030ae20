/*
 * Dialog for entering the license key. The box starts with the stored key, and OK saves the
 * trimmed key through Helper together with the company name and license type exactly as they are
 * in the settings, then ends the dialog with OK. An empty key keeps the dialog open with an error
 * message, and Cancel or Escape closes it without saving.
 */
using System;
using System.Windows.Forms;

namespace ZalneLia.Forms
{
    /// <summary>
    /// Keeps the license key obtained from the supplier; company name and license type stay as they are
    /// </summary>
    public class InsertKey : Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtKey;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public InsertKey()
        {
            InitializeComponent();
            // Prefilled so the user sees, and can edit, the key already held in Settings.Default.
            txtKey.Text = Properties.Settings.Default.Key;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Because of Trim, a key of only spaces counts as empty, and the key that is saved
                // is trimmed as well.
                if (txtKey.Text.Trim().Length == 0)
                {
                    // Focus moves to the box before the throw, so the user is back in it after
                    // closing the message.
                    txtKey.Focus();
                    throw new ApplicationException("Enter the license key");
                }
                // Company name and license type are passed back unchanged from Settings.Default,
                // so the key is the only argument this form supplies.
                Helper.SaveAppSettings(Properties.Settings.Default.CompanyName, Properties.Settings.Default.LicenseType, txtKey.Text.Trim());
                // Reached only after the save returned; an exception from either call goes to the
                // general catch and leaves the dialog open.
                Helper.LoadSettings();
                // On a modal dialog, setting DialogResult closes it and returns OK to the caller
                // of ShowDialog.
                this.DialogResult = DialogResult.OK;
            }
            catch (ApplicationException exp)
            {
                // ApplicationException carries the validation message, and all other exceptions
                // end in the same error box below.
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button2_Click(object sender, EventArgs e)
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
            this.label1 = new System.Windows.Forms.Label();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "License key:";
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(90, 12);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(230, 20);
            this.txtKey.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(164, 45);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(245, 45);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // InsertKey
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(334, 80);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "InsertKey";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Enter Key";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
