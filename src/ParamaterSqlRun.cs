/*
 * Supports running a view's SQL in two ways. HasParameter reads the view's XML file and adds a
 * label and an input control to the panel for each SQL-variable parameter the query mentions, and
 * its true result means there is something to ask. On OK the entered values become T-SQL Declare
 * and Set lines in Strbuild, for the caller to put before its query. RunQuery runs a query or a
 * stored procedure on the configured connection and returns the rows as a DataTable, or shows the
 * error and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using ZalneLia.Properties;

namespace ZalneLia
{
    /// <summary>
    /// Asks for the values of the view's SQL variables that a query uses; Strbuild holds their declarations
    /// to put before the query. RunQuery runs a dataset's query for parameter lists and defaults.
    /// </summary>
    public class ParamaterSqlRun : Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Rebuilt only when OK succeeds; a cancelled dialog leaves it as it was.
        /// </summary>
        public StringBuilder Strbuild = new StringBuilder();
        List<Control> enteredValue = new List<Control>();
        /// <summary>
        /// Set by HasParameter; when it is false, OK writes only the Set lines.
        /// </summary>
        bool declare = true;

        public ParamaterSqlRun()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes a row for each parameter of the view file that stands for a SQL variable (TableField -1, @Name)
        /// used in the query; true when there is a value to ask for. Declare false writes only the Set lines.
        /// </summary>
        public bool HasParameter(string ReportFile, string Query, bool Declare)
        {
            declare = Declare;
            XDocument xmlFile = XDocument.Load(ReportFile);
            // Only parameters whose TableField text is -1 stand for SQL variables, and all others
            // are skipped.
            foreach (XElement item in xmlFile.Descendants("Parameter").Where(par => par.Element("TableField").Value == "-1"))
            {
                string name = "@" + item.Attribute("Name").Value;
                // A case-insensitive substring test: a parameter Id is asked for when the query
                // contains @id, and also when it contains a longer name such as @idx.
                if (Query.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) continue;
                string dataType = item.Element("TableField").Attribute("DataType").Value;
                // Rows are 30 pixels apart starting at 6, so the third parameter asked for sits at
                // 6 + 30 * 2 = 66, with its label 3 pixels lower to line up with the text.
                int top = 6 + 30 * enteredValue.Count;
                Control control = new TextBox();
                // Both of these type names get a date picker, and every other type, Number
                // included, gets a text box.
                if (dataType == "Date/Time" || dataType == "System.DateTime")
                    control = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd-MM-yyyy" };
                control.Name = name;
                control.Tag = dataType;
                control.Location = new Point(160, top);
                control.Width = 200;
                panel1.Controls.Add(new Label { Text = name + ":", Location = new Point(6, top + 3), Width = 150 });
                panel1.Controls.Add(control);
                enteredValue.Add(control);
            }
            // True when at least one control was added; with no matching parameter the panel stays
            // empty.
            return enteredValue.Count > 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Cleared so that pressing OK again after a failed Number check rebuilds every line
            // from the start.
            Strbuild.Clear();
            foreach (Control control in enteredValue)
            {
                // Text values are quoted with inner quotes doubled, so it's becomes 'it''s',
                // declared as varchar(max).
                string value = "'" + control.Text.Replace("'", "''") + "'";
                string sqlType = " varchar(max);";
                if (control is DateTimePicker)
                {
                    // A picker value becomes eight digits, year then month then day, in quotes,
                    // declared as varchar(10).
                    value = "'" + ((DateTimePicker)control).Value.ToString("yyyyMMdd") + "'";
                    sqlType = " varchar(10);";
                }
                else if (control.Tag.ToString() == "Number")
                {
                    // An empty Number is allowed and becomes null; a non-numeric one turns the box
                    // red, shows an error and returns without a result, so the dialog stays open.
                    if (control.Text.Length > 0 && !Helper.IsNumeric(control.Text))
                    {
                        control.BackColor = Color.Red;
                        MessageBox.Show("The field must be Numeric", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // Commas become dots and the value goes in unquoted, so 1,5 is written as 1.5.
                    value = control.Text.Length > 0 ? control.Text.Replace(",", ".") : "null";
                    sqlType = " int;";
                }
                // Each variable gets its Declare line and then its Set line; for @Qty with 7 this
                // writes "Declare @Qty int;" and "Set @Qty=7;".
                if (declare) Strbuild.AppendLine("Declare " + control.Name + sqlType);
                Strbuild.AppendLine("Set " + control.Name + "=" + value + ";");
            }
            // Reached only when every value passed its check; setting the result closes the modal
            // form with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs a query, or a stored procedure by name, on the reader connection as the preview does;
        /// null once the error is shown.
        /// </summary>
        public DataTable RunQuery(bool IsStoreProcedure, string Query)
        {
            try
            {
                // When UseConncetionString is set the stored ConString is used; otherwise Helper
                // builds a reader connection string from the server, database and credential
                // settings.
                string cs = Settings.Default.UseConncetionString ? Settings.Default.ConString :
                    Helper.GetConnectionStringReader(Settings.Default.ServerName, Settings.Default.DatabaseName,
                    Settings.Default.Trusted, Settings.Default.DBUname, Settings.Default.DBPwd);
                // A stored procedure is run by putting exec before the Query text.
                string sql = (IsStoreProcedure ? "exec " : "") + Query;
                // The same flag chooses the OleDb reader or the SqlCommand reader in Database,
                // matching the kind of connection string chosen above.
                return Settings.Default.UseConncetionString ? Database.OleDbDataReader(cs, sql) : Database.SqlCommandDataReader(cs, sql);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The error has already been shown, so callers must check for null before using
                // the result.
                return null;
            }
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(390, 200);
            this.panel1.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(246, 222);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(327, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ParamaterSqlRun
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(414, 257);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParamaterSqlRun";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Parameters";
            this.ResumeLayout(false);
        }
    }
}
