/*
 * Dialog that edits the database connection and folder settings. On load it copies
 * Properties.Settings.Default into the controls. Save copies the controls back and writes every
 * value as a key:value line through Helper.Encrypt into the application data folder. Only after
 * that does it persist the user settings and close with OK. Cancel closes without writing
 * anything.
 */
using System;
using System.Windows.Forms;

namespace ZalneLia
{
    /// <summary>
    /// Connection and folder settings, kept encrypted in ZalneLia\settings.txt where Helper.LoadSettings reads them
    /// </summary>
    public class SystemSettings : Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDbName;
        private System.Windows.Forms.CheckBox chTrusted;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtDBUname;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtDBPwd;
        private System.Windows.Forms.CheckBox chUseConncetionString;
        private System.Windows.Forms.TextBox txtConString;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtPrivateFolder;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtSharedFolder;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numViewType;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SystemSettings()
        {
            InitializeComponent();
        }

        private void SystemSettings_Load(object sender, EventArgs e)
        {
            Properties.Settings set = Properties.Settings.Default;
            txtServerName.Text = set.ServerName;
            txtDbName.Text = set.DatabaseName;
            chTrusted.Checked = set.Trusted;
            txtDBUname.Text = set.DBUname;
            txtDBPwd.Text = set.DBPwd;
            chUseConncetionString.Checked = set.UseConncetionString;
            txtConString.Text = set.ConString;
            txtPrivateFolder.Text = set.PrivateFolder;
            txtSharedFolder.Text = set.SharedFolder;
            // NumericUpDown accepts only values between its Minimum and Maximum, left here at the
            // control's defaults, and throws if the stored ViewType falls outside them.
            numViewType.Value = set.ViewType;
        }

        /// <summary>
        /// Save - writes the settings in the lines Helper.LoadSettings reads back
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Assigns to the shared Default instance at once, so if the write below fails the
                // changed values stay in memory while Save is skipped and the dialog stays open.
                Properties.Settings set = Properties.Settings.Default;
                set.ServerName = txtServerName.Text;
                set.DatabaseName = txtDbName.Text;
                set.Trusted = chTrusted.Checked;
                set.DBUname = txtDBUname.Text;
                set.DBPwd = txtDBPwd.Text;
                set.UseConncetionString = chUseConncetionString.Checked;
                set.ConString = txtConString.Text;
                set.PrivateFolder = txtPrivateFolder.Text;
                set.SharedFolder = txtSharedFolder.Text;
                // Value is a decimal; the control shows no decimal places, so the cast to short
                // keeps the whole number.
                set.ViewType = (short)numViewType.Value;

                // One "key:value" line per setting. These exact keys make up the file format, and
                // some differ from the property names (dbName, chTrusted). Booleans print as True
                // or False, so a checked Windows authentication box gives "chTrusted:True".
                string stBody = "dbName:" + set.DatabaseName + "\n";
                stBody += "ServerName:" + set.ServerName + "\n";
                stBody += "chTrusted:" + set.Trusted + "\n";
                stBody += "DBUname:" + set.DBUname + "\n";
                stBody += "DBPwd:" + set.DBPwd + "\n";
                stBody += "PrivateFolder:" + set.PrivateFolder + "\n";
                stBody += "SharedFolder:" + set.SharedFolder + "\n";
                stBody += "UseConncetionString:" + set.UseConncetionString + "\n";
                stBody += "ConString:" + set.ConString + "\n";
                stBody += "ViewType:" + set.ViewType + "\n";

                string datapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The ZalneLia folder under application data must already exist; WriteAllText
                // overwrites an existing file but throws if the folder is missing, and the catch
                // shows that as a message.
                System.IO.File.WriteAllText(datapath + @"\ZalneLia\settings.txt", Helper.Encrypt(stBody));
                // Persisted only after the file write succeeds, so on success both stores hold the
                // same values.
                set.Save();
                // Setting DialogResult on a modal form closes it and returns OK to the caller.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception exp)
            {
                // Any failure, in the file write or in Save, leaves the form open so the user can
                // try again.
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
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
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDbName = new System.Windows.Forms.TextBox();
            this.chTrusted = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtDBUname = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtDBPwd = new System.Windows.Forms.TextBox();
            this.chUseConncetionString = new System.Windows.Forms.CheckBox();
            this.txtConString = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtPrivateFolder = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSharedFolder = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.numViewType = new System.Windows.Forms.NumericUpDown();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numViewType)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Server:";
            // 
            // txtServerName
            // 
            this.txtServerName.Location = new System.Drawing.Point(120, 12);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.Size = new System.Drawing.Size(250, 20);
            this.txtServerName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Text = "Database:";
            // 
            // txtDbName
            // 
            this.txtDbName.Location = new System.Drawing.Point(120, 38);
            this.txtDbName.Name = "txtDbName";
            this.txtDbName.Size = new System.Drawing.Size(250, 20);
            this.txtDbName.TabIndex = 1;
            // 
            // chTrusted
            // 
            this.chTrusted.AutoSize = true;
            this.chTrusted.Location = new System.Drawing.Point(120, 64);
            this.chTrusted.Name = "chTrusted";
            this.chTrusted.TabIndex = 2;
            this.chTrusted.Text = "Windows authentication";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 93);
            this.label3.Name = "label3";
            this.label3.Text = "User name:";
            // 
            // txtDBUname
            // 
            this.txtDBUname.Location = new System.Drawing.Point(120, 90);
            this.txtDBUname.Name = "txtDBUname";
            this.txtDBUname.Size = new System.Drawing.Size(250, 20);
            this.txtDBUname.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 119);
            this.label4.Name = "label4";
            this.label4.Text = "Password:";
            // 
            // txtDBPwd
            // 
            this.txtDBPwd.Location = new System.Drawing.Point(120, 116);
            this.txtDBPwd.Name = "txtDBPwd";
            this.txtDBPwd.PasswordChar = '*';
            this.txtDBPwd.Size = new System.Drawing.Size(250, 20);
            this.txtDBPwd.TabIndex = 4;
            // 
            // chUseConncetionString
            // 
            this.chUseConncetionString.AutoSize = true;
            this.chUseConncetionString.Location = new System.Drawing.Point(15, 146);
            this.chUseConncetionString.Name = "chUseConncetionString";
            this.chUseConncetionString.TabIndex = 5;
            this.chUseConncetionString.Text = "Use connection string:";
            // 
            // txtConString
            // 
            this.txtConString.Location = new System.Drawing.Point(15, 169);
            this.txtConString.Name = "txtConString";
            this.txtConString.Size = new System.Drawing.Size(355, 20);
            this.txtConString.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 203);
            this.label5.Name = "label5";
            this.label5.Text = "Private folder:";
            // 
            // txtPrivateFolder
            // 
            this.txtPrivateFolder.Location = new System.Drawing.Point(120, 200);
            this.txtPrivateFolder.Name = "txtPrivateFolder";
            this.txtPrivateFolder.Size = new System.Drawing.Size(250, 20);
            this.txtPrivateFolder.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 229);
            this.label6.Name = "label6";
            this.label6.Text = "Shared folder:";
            // 
            // txtSharedFolder
            // 
            this.txtSharedFolder.Location = new System.Drawing.Point(120, 226);
            this.txtSharedFolder.Name = "txtSharedFolder";
            this.txtSharedFolder.Size = new System.Drawing.Size(250, 20);
            this.txtSharedFolder.TabIndex = 8;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 255);
            this.label7.Name = "label7";
            this.label7.Text = "View type:";
            // 
            // numViewType
            // 
            this.numViewType.Location = new System.Drawing.Point(120, 252);
            this.numViewType.Name = "numViewType";
            this.numViewType.Size = new System.Drawing.Size(60, 20);
            this.numViewType.TabIndex = 9;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(214, 290);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 10;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(295, 290);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SystemSettings
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 325);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.numViewType);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtSharedFolder);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtPrivateFolder);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtConString);
            this.Controls.Add(this.chUseConncetionString);
            this.Controls.Add(this.txtDBPwd);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtDBUname);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chTrusted);
            this.Controls.Add(this.txtDbName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtServerName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "SystemSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZalneLia Settings";
            this.Load += new System.EventHandler(this.SystemSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numViewType)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
