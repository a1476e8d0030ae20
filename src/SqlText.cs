/*
 * Dialog that shows a block of SQL read-only in a fixed-width, unwrapped text box so it can be
 * copied.
 */
using System;
using System.Windows.Forms;

namespace ZalneLia
{
    /// <summary>
    /// Shows the SQL a view makes, read-only, so it can be copied.
    /// </summary>
    public class SqlText : Form
    {
        private System.Windows.Forms.TextBox txtSql;
        private System.Windows.Forms.Button btnClose;

        public SqlText()
        {
            InitializeComponent();
        }

        public string SqlQuery
        {
            get { return txtSql.Text; }
            // Turns every line ending into the platform newline so the multiline TextBox breaks
            // lines; "\r\n" is reduced to "\n" first so it does not become "\r\r\n". Null shows as
            // empty.
            set { txtSql.Text = (value ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine); }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.txtSql = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtSql
            // 
            this.txtSql.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSql.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtSql.Location = new System.Drawing.Point(12, 12);
            this.txtSql.Multiline = true;
            this.txtSql.Name = "txtSql";
            this.txtSql.ReadOnly = true;
            this.txtSql.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtSql.Size = new System.Drawing.Size(560, 300);
            this.txtSql.TabIndex = 0;
            this.txtSql.WordWrap = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(497, 322);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // SqlText
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(584, 357);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtSql);
            this.Name = "SqlText";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SQL";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
