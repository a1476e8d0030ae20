/*
 * Provides one dialog to browse the views in the shared folder and edit the view chosen: its
 * datasets, its fields and parameters, and the security file with its admin password, users and
 * view assignments. Selecting a view loads it into the shared XmlBuilder instance, and every later
 * tab reads from and writes to that instance. The field viewPath stays empty until a view has
 * loaded, and Builder() refuses all edits until then. Dataset changes cascade: loading a dataset
 * reloads its fields, and loading fields reloads the parameters with their field and dataset
 * lists. Handlers run inside Run, so any exception ends the action with a message box instead of
 * leaving the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ZalneLia.Classes;
using ZalneLia.Forms;
using ZalneLia.Properties;

namespace ZalneLia
{
    /// <summary>
    /// Report admin (My Reports): lists and opens the views of the shared folder, creates views and edits their
    /// dataset, fields and parameters, and keeps the security file (admin password, users, views assigned to users).
    /// </summary>
    public class Reportadmin : Form
    {
        /// <summary>
        /// Takes the window that opens reports, so a chosen view can be handed back to it after
        /// this dialog closes.
        /// </summary>
        public Reportadmin(ExcelApp parent)
        {
            Parent = parent;
            InitializeComponent();
        }
        /// <summary>
        /// Inside this class the name refers to this field, which hides the inherited
        /// Control.Parent. btnOpen_Click uses it after Close.
        /// </summary>
        private ExcelApp Parent = null;
        /// <summary>
        /// Holds the path of the loaded view, or empty while none is loaded. Builder() checks it
        /// before any edit.
        /// </summary>
        string viewPath = "";
        /// <summary>
        /// Set while a field's values are copied into the controls, so chkHide_CheckedChanged does
        /// not write the copied state back.
        /// </summary>
        bool loading = false;

        private void Reportadmin_Load(object sender, EventArgs e)
        {
            // Settings load first because LoadViews and LoadSecurity read the security flags. An
            // exception in one step skips the steps after it.
            Run(() =>
            {
                Security.Instance().LoadSettings();
                LoadViews();
                LoadSecurity();
            });
        }

        /// <summary>
        /// Shows the message of any error as the other forms do.
        /// </summary>
        void Run(Action action)
        {
            try
            {
                // Run returns normally after an error, so the caller's code after Run still
                // executes. Only the message is shown.
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        XmlBuilder Builder()
        {
            // Every edit goes through here, so a missing view fails before anything is written to
            // the view file.
            if (viewPath.Length == 0) throw new ApplicationException("Please select a view");
            return XmlBuilder.Instance();
        }

        #region Views
        /// <summary>
        /// With security on and no admin password given, only the views assigned to the Windows login are listed.
        /// </summary>
        void LoadViews()
        {
            Security sec = Security.Instance();
            // Filtering applies only when the security check that chooses between setting and
            // giving the password passes, security is switched on and the admin password has not
            // been given.
            bool onlyAssigned = sec.IsEnabled() && sec.IsSecurityEnabled && !sec.IsAutorized;
            lstViews.Items.Clear();
            // The list is sorted by full path string, so within one folder it follows the file
            // names.
            foreach (string path in XMLDataObject.GetReportList(Settings.Default.SharedFolder).OrderBy(p => p))
            {
                // Keeps the text after the last slash or backslash and removes every ".xml" in it,
                // so "C:\Shared\Sales.xml" becomes "Sales". With no separator, LastIndexOfAny
                // gives -1 and the whole string is kept.
                string name = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1).Replace(".xml", "");
                // The login is compared ignoring case, but the view name must match exactly.
                if (onlyAssigned && !sec.ViewUserList.Any(v => v.Value == name && v.Name.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // Value holds the full path, which is opened and loaded later, and Name holds the
                // text shown.
                lstViews.Items.Add(new MainData(path, name));
            }
        }

        private void lstViews_SelectedIndexChanged(object sender, EventArgs e)
        {
            MainData view = lstViews.SelectedItem as MainData;
            if (view == null) return;
            Run(() =>
            {
                // Cleared before Init so viewPath stays empty and Builder() keeps blocking edits
                // if the load throws.
                viewPath = "";
                XmlBuilder.Instance().Init(view.Value);
                viewPath = view.Value;
                cmbDataSet.Items.Clear();
                foreach (XElement ds in XmlBuilder.Instance().XmlFile.Element("Data").Elements("DataSet"))
                    cmbDataSet.Items.Add(ds.Attribute("Name").Value);
                // Clearing the items removed the selection, so choosing index 0 raises
                // SelectedIndexChanged and loads the first dataset. With no datasets, LoadDataSet
                // runs once under the text "Main".
                cmbDataSet.Text = "Main";
                if (cmbDataSet.Items.Count > 0) cmbDataSet.SelectedIndex = 0;
                else LoadDataSet();
            });
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            MainData view = lstViews.SelectedItem as MainData;
            if (view == null) return;
            // The dialog closes before the report opens. The field still holds the opener.
            Close();
            Parent.OpenReport(view.Value);
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            NewName newName = new NewName();
            newName.Text = "New View";
            if (newName.ShowDialog() != DialogResult.OK) return;
            // An empty message means the new view file was written. Any other text is shown and
            // the list stays as it was.
            string message = XMLDataObject.SaveReport(Settings.Default.SharedFolder, newName.ReportName);
            if (message.Length > 0)
            {
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            LoadViews();
            // Selecting the new view raises lstViews_SelectedIndexChanged, which loads it. If no
            // name matches, nothing is selected.
            lstViews.SelectedItem = lstViews.Items.Cast<MainData>().FirstOrDefault(v => v.Name == newName.ReportName);
            tabControl1.SelectedTab = tabDataSet;
        }
        #endregion

        #region Dataset
        private void cmbDataSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Wrapped in Run because the dataset lookup and XML reads can throw.
            Run(LoadDataSet);
        }

        void LoadDataSet()
        {
            // May return null when no dataset has this name, for example "Main" in a view without
            // datasets. Every line below handles that case.
            XElement ds = XmlBuilder.Instance().GetDataSet("DataSet", cmbDataSet.Text);
            XElement sp = ds == null ? null : ds.Element("StoredProcedure");
            // Only the exact text "False" marks a stored procedure. A missing IsText attribute or
            // any other value shows the query option.
            rbSp.Checked = ds != null && (string)ds.Attribute("IsText") == "False";
            rbQuery.Checked = !rbSp.Checked;
            txtQuery.Text = ds == null ? "" : (string)ds.Element("Query");
            txtSp.Text = sp == null ? "" : (string)sp.Attribute("Name");
            // Rows follow the order of the SpParams elements, with four cells in the grid's column
            // order.
            dgSpParams.Rows.Clear();
            if (sp != null)
                foreach (XElement p in sp.Elements("SpParams"))
                    dgSpParams.Rows.Add((string)p.Attribute("ParamName"), (string)p.Attribute("ParamType"), (string)p.Attribute("ParamValue"), (string)p.Attribute("ParamOrder"));
            // Passing "" leaves no field selected.
            LoadFields("");
        }

        /// <summary>
        /// Saves the dataset with the fields of the query's or the stored procedure's schema; IsText "False" marks a stored procedure.
        /// </summary>
        private void btnSaveDataSet_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // Fetched first so a missing view fails before the database is asked for a schema.
                XmlBuilder builder = Builder();
                string name = cmbDataSet.Text.Trim();
                List<SpParameterList> spParams = new List<SpParameterList>();
                string dataSource = "";
                DataTable dt = null;
                if (rbSp.Checked)
                {
                    foreach (DataGridViewRow r in dgSpParams.Rows)
                    {
                        if (r.IsNewRow) continue;
                        // A blank order falls back to the row position. For example, the third row
                        // with no order gets "3".
                        string order = Convert.ToString(r.Cells[3].Value);
                        spParams.Add(new SpParameterList { ParamName = Convert.ToString(r.Cells[0].Value), ParamType = Convert.ToString(r.Cells[1].Value),
                            ParamValue = Convert.ToString(r.Cells[2].Value), ParamOrder = order.Length > 0 ? order : (r.Index + 1).ToString() });
                    }
                    // Runs the procedure for its schema and also returns the data source. A null
                    // table ends the save without writing anything.
                    dt = new spRecordSet().RunSpShema(txtSp.Text, spParams, out dataSource);
                    if (dt == null) return;
                }
                else dt = QuerySchema(txtQuery.Text);
                // Only one source is stored: the query text for a query, or the trimmed procedure
                // name for a procedure, with the other left empty.
                if (!builder.SaveDataSet(name, name, rbSp.Checked ? "" : txtQuery.Text, rbSp.Checked, rbSp.Checked ? txtSp.Text.Trim() : "",
                    spParams, dataSource, dt, true))
                    throw new ApplicationException("The dataset could not be saved");
                // Items.Contains compares exactly, so a name differing only in case is added as a
                // separate entry.
                if (!cmbDataSet.Items.Contains(name)) cmbDataSet.Items.Add(name);
                LoadFields("");
                MessageBox.Show("Saved", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }

        /// <summary>
        /// The schema of the query, its SQL variables declared first as Database.TestQuery does.
        /// </summary>
        DataTable QuerySchema(string query)
        {
            // Uses the stored connection string when that setting is on. Otherwise one is built
            // from the server, database and login settings.
            string con = Settings.Default.UseConncetionString ? Settings.Default.ConString : Helper.GetConnectionStringReader(Settings.Default.ServerName,
                Settings.Default.DatabaseName, Settings.Default.Trusted, Settings.Default.DBUname, Settings.Default.DBPwd);
            using (SqlConnection scon = new SqlConnection(con))
            {
                var prep = new ParamaterSqlRun();
                // The dialog is shown only when HasParameter finds parameters for this view and
                // query. Otherwise Strbuild contributes whatever it holds without a dialog.
                if (prep.HasParameter(XmlBuilder.Instance().RName, query, true))
                    prep.ShowDialog();
                // The text from Strbuild is placed ahead of the query so its variables exist
                // before the query runs.
                SqlCommand comm = new SqlCommand(prep.Strbuild.ToString() + query, scon);
                // Allows up to 100 seconds before the command times out.
                comm.CommandTimeout = 100;
                scon.Open();
                // SchemaOnly returns column metadata without reading rows. GetSchemaTable gives
                // one row per result column, and both usings dispose after the return.
                using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SchemaOnly))
                    return reader.GetSchemaTable();
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Lists the dataset's fields (Value the original column name, Name the name shown), then the parameters.
        /// </summary>
        void LoadFields(string select)
        {
            // Rebuilt from the XML each time, so saves and additions show at once.
            lstFields.Items.Clear();
            XElement ds = XmlBuilder.Instance().GetDataSet("DataSet", cmbDataSet.Text);
            if (ds != null)
                foreach (XElement f in ds.Elements("DataFields").Elements())
                    lstFields.Items.Add(new MainData((string)f.Attribute("Name"), f.Name.LocalName.Replace("_7_", " ")));
            // Reselects by Value. A value that matches nothing clears the selection.
            lstFields.SelectedItem = lstFields.Items.Cast<MainData>().FirstOrDefault(f => f.Value == select);
            // Parameters reload here because their field list depends on the current fields.
            LoadParameters();
        }

        MainData Field()
        {
            MainData field = lstFields.SelectedItem as MainData;
            // Throws so Run shows the message and the action stops before any write.
            if (field == null) throw new ApplicationException("Please select a field");
            return field;
        }

        private void lstFields_SelectedIndexChanged(object sender, EventArgs e)
        {
            MainData field = lstFields.SelectedItem as MainData;
            if (field == null) return;
            // Looks the field up by dataset and original column name, not by the shown name.
            XElement element = XmlBuilder.Instance().GetFeildName(cmbDataSet.Text, field.Value);
            loading = true;
            txtFieldName.Text = field.Name;
            txtCustom.Text = (string)element.Attribute("Custom") ?? "";
            txtAlias.Text = (string)element.Attribute("Alias") ?? "";
            // Compared ignoring case, so "True" and "true" both tick the box.
            chkHide.Checked = ((string)element.Attribute("Hide") ?? "").ToLower() == "true";
            loading = false;
        }

        private void btnSaveField_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // Read before saving because LoadFields rebuilds the list, and the original name
                // is used to reselect the field afterwards.
                string original = Field().Value;
                Builder().SaveFeildName(cmbDataSet.Text, original, txtFieldName.Text, txtCustom.Text, txtAlias.Text, chkHide.Checked);
                LoadFields(original);
            });
        }

        private void chkHide_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            // Writes immediately, without Save. The shown name is turned back into the element
            // name by replacing spaces with "_7_", the reverse of LoadFields.
            Run(() => Builder().HideFeildName(cmbDataSet.Text, Field().Name.Replace(" ", "_7_"), chkHide.Checked));
        }

        private void btnAddField_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                Builder().AddFeild(cmbDataSet.Text, txtFieldName.Text);
                // Reselects the new field by the typed name, which LoadFields matches against
                // Value.
                LoadFields(txtFieldName.Text);
            });
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // An empty message means the field's expression ran. Any text is the error
                // returned.
                string message = Database.TestQuery(cmbDataSet.Text, Field().Value, txtCustom.Text, txtAlias.Text);
                if (message.Length > 0) MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("The field works", "Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Lists the view's parameters; the field list offers a SQL variable (-1) and the fields by index.
        /// </summary>
        void LoadParameters()
        {
            lstParams.Items.Clear();
            foreach (XElement p in XmlBuilder.Instance().XmlFile.Element("Data").Elements("Parameter"))
                lstParams.Items.Add(p.Attribute("Name").Value);
            cmbField.Items.Clear();
            // This entry sits at index 0, so every field index is shifted by one. The field at
            // Fieldlist index 2 appears at combo index 3.
            cmbField.Items.Add("@ SQL variable");
            foreach (MainData f in XmlBuilder.Instance().Fieldlist) cmbField.Items.Add(f.Name);
            cmbAvailDataSet.Items.Clear();
            cmbDefaultDataSet.Items.Clear();
            // Both dataset lists are refilled, which clears their previous selection.
            foreach (XElement ds in XmlBuilder.Instance().XmlFile.Element("Data").Elements("DataSet"))
            {
                cmbAvailDataSet.Items.Add(ds.Attribute("Name").Value);
                cmbDefaultDataSet.Items.Add(ds.Attribute("Name").Value);
            }
            // Leaves the editor blank, ready for a new parameter.
            btnNewParam_Click(null, null);
        }

        private void btnNewParam_Click(object sender, EventArgs e)
        {
            lstParams.ClearSelected();
            txtParamName.Text = txtTitle.Text = "";
            // Index 0 means SQL variable, Text, None and None.
            cmbField.SelectedIndex = cmbType.SelectedIndex = cmbAvailable.SelectedIndex = cmbDefault.SelectedIndex = 0;
            chkRanged.Checked = chkBlank.Checked = chkNull.Checked = chkMultiple.Checked = false;
            // An empty element clears both grids and the dataset combos.
            ShowValues(new XElement("Parameter"));
        }

        private void lstParams_SelectedIndexChanged(object sender, EventArgs e)
        {
            // ClearSelected also raises this event with index -1, which is ignored here.
            if (lstParams.SelectedIndex < 0) return;
            XElement p = XmlBuilder.Instance().GetDataSet("Parameter", (string)lstParams.SelectedItem);
            XElement field = p.Element("TableField");
            txtParamName.Text = (string)p.Attribute("Name");
            txtTitle.Text = (string)field.Attribute("Name");
            // The stored index is shifted up by one, so "-1" selects the SQL variable entry. This
            // line and the two selection parses below need integer text.
            cmbField.SelectedIndex = int.Parse(field.Value) + 1;
            cmbType.Text = (string)field.Attribute("DataType");
            // The stored number indexes None, Labels and Dataset.
            cmbAvailable.SelectedIndex = int.Parse((string)p.Attribute("AvailableSelection"));
            cmbDefault.SelectedIndex = int.Parse((string)p.Attribute("DefaultSelection"));
            // These flags compare exactly with "True", unlike Hide, which ignores case.
            chkRanged.Checked = (string)field.Attribute("Ranged") == "True";
            chkBlank.Checked = (string)field.Attribute("AllowBlank") == "True";
            chkNull.Checked = (string)field.Attribute("AllowNull") == "True";
            chkMultiple.Checked = (string)field.Attribute("AllowMultiple") == "True";
            ShowValues(p);
        }

        /// <summary>
        /// Shows the parameter's available and default values: its label pairs and its dataset with the value and label fields.
        /// </summary>
        void ShowValues(XElement p)
        {
            // Only available values have a label field, so the default side passes null.
            ShowValues(p.Elements("AvaiableFields"), dgAvailable, cmbAvailDataSet, cmbAvailValue, cmbAvailLabel);
            ShowValues(p.Elements("DefaultFields"), dgDefault, cmbDefaultDataSet, cmbDefaultValue, null);
        }

        void ShowValues(IEnumerable<XElement> values, DataGridView labels, ComboBox dataset, ComboBox value, ComboBox label)
        {
            labels.Rows.Clear();
            // Elements on a sequence gathers the LableFields children of every matching container.
            foreach (XElement l in values.Elements("LableFields"))
                labels.Rows.Add((string)l.Attribute("Value"), (string)l.Attribute("Label"));
            // Falls back to an empty element so the lookups below return null instead of throwing.
            XElement ds = values.Elements("DataSetValues").FirstOrDefault() ?? new XElement("DataSetValues");
            // Setting the dataset first raises cmbValuesDataSet_SelectedIndexChanged, which
            // refills the value and label lists before their text is set.
            dataset.SelectedItem = (string)ds.Element("DataSetName");
            value.Text = (string)ds.Element("DataSetValue") ?? "";
            if (label != null) label.Text = (string)ds.Element("DataSetLabel") ?? "";
        }

        /// <summary>
        /// The value and label fields offered are the fields of the dataset chosen.
        /// </summary>
        private void cmbValuesDataSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox dataset = (ComboBox)sender;
            // A null selection looks up "", so the field lists are left empty.
            XElement ds = XmlBuilder.Instance().GetDataSet("DataSet", (string)dataset.SelectedItem ?? "");
            // The sender decides which combos are refilled: both value and label combos for
            // available values, only the value combo for defaults.
            foreach (ComboBox field in dataset == cmbAvailDataSet ? new[] { cmbAvailValue, cmbAvailLabel } : new[] { cmbDefaultValue })
            {
                field.Items.Clear();
                if (ds != null)
                    foreach (XElement f in ds.Elements("DataFields").Elements()) field.Items.Add((string)f.Attribute("Name"));
            }
        }

        /// <summary>
        /// The value and label pairs of a grid.
        /// </summary>
        static List<MainData> Labels(DataGridView labels)
        {
            // Skips the grid's new-entry row. Empty cells become "".
            return labels.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => new MainData(Convert.ToString(r.Cells[0].Value), Convert.ToString(r.Cells[1].Value))).ToList();
        }

        private void btnSaveParam_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // -1 means the SQL variable entry. Otherwise this is the index into Fieldlist.
                int field = cmbField.SelectedIndex - 1;
                // An empty old name marks a new parameter. Otherwise the selected name tells the
                // builder which parameter to replace. The last argument is true only for the SQL
                // variable.
                string message = Builder().SaveParameter(lstParams.SelectedIndex < 0 ? "" : (string)lstParams.SelectedItem, txtParamName.Text,
                    field.ToString(), txtTitle.Text, chkRanged.Checked, cmbType.Text, chkBlank.Checked, chkNull.Checked, chkMultiple.Checked,
                    cmbAvailable.SelectedIndex, cmbDefault.SelectedIndex, field == -1);
                // On failure the values below are not saved.
                if (message.Length > 0) throw new ApplicationException(message);
                string name = txtParamName.Text;
                // Stored under the new name, because SaveParameter may have renamed the parameter.
                XmlBuilder.Instance().SaveParameterValues(name, "AvaiableFields", cmbAvailable.SelectedIndex, Labels(dgAvailable),
                    (string)cmbAvailDataSet.SelectedItem, cmbAvailValue.Text, cmbAvailLabel.Text);
                XmlBuilder.Instance().SaveParameterValues(name, "DefaultFields", cmbDefault.SelectedIndex, Labels(dgDefault),
                    (string)cmbDefaultDataSet.SelectedItem, cmbDefaultValue.Text, "");
                LoadParameters();
                // Reselecting raises lstParams_SelectedIndexChanged, which reloads the editor from
                // the saved XML.
                lstParams.SelectedItem = name;
            });
        }
        #endregion

        #region Security
        /// <summary>
        /// Users can be added and security switched only after the admin password was set or given.
        /// </summary>
        void LoadSecurity()
        {
            Security sec = Security.Instance();
            // The same check decides whether the button creates the security file or verifies the
            // password.
            btnPassword.Text = sec.IsEnabled() ? "Log in" : "Set password";
            // The users panel stays disabled until the admin password has been set or given in
            // this session.
            pnlUsers.Enabled = sec.IsAutorized;
            chkSecurity.Checked = sec.IsSecurityEnabled;
            lstUsers.Items.Clear();
            // Each entry shows the login, three spaces and the full name.
            foreach (MainData user in sec.UserList) lstUsers.Items.Add(user.Value + "   " + user.Name);
        }

        private void btnPassword_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                Security sec = Security.Instance();
                // On first use the typed password creates the security file. After that it must
                // match.
                if (!sec.IsEnabled()) sec.CreateSecurityFile(txtPassword.Text);
                else if (!sec.CheckPassword(txtPassword.Text)) throw new ApplicationException("Wrong password");
                txtPassword.Text = "";
                // Both lists reload because authorization unlocks the users panel and removes the
                // view filter.
                LoadSecurity();
                LoadViews();
            });
        }

        private void btnAddUser_Click(object sender, EventArgs e)
        {
            // Added to memory as typed, even if empty or repeated. Nothing is written until a
            // save.
            Security.Instance().UserList.Add(new MainData(txtLogin.Text.Trim(), txtFullName.Text.Trim()));
            txtLogin.Text = txtFullName.Text = "";
            LoadSecurity();
        }

        private void btnSaveSecurity_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // The checkbox is copied in just before saving, so switching it alone changes
                // nothing.
                Security.Instance().IsSecurityEnabled = chkSecurity.Checked;
                Security.Instance().SaveUsersAndSettings();
                MessageBox.Show("Saved", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }

        /// <summary>
        /// ViewSecurity reads the file again, so the users and the setting are saved first.
        /// </summary>
        private void btnViewSecurity_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                Security.Instance().IsSecurityEnabled = chkSecurity.Checked;
                Security.Instance().SaveUsersAndSettings();
                new ViewSecurity().ShowDialog();
                // Reloads because the dialog may have changed the file.
                LoadSecurity();
            });
        }
        #endregion

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closes without saving any pending edits. XML edits are written by each builder call
            // itself.
            Close();
        }

        #region StandardMethos
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabViews;
        private System.Windows.Forms.TabPage tabDataSet;
        private System.Windows.Forms.TabPage tabFields;
        private System.Windows.Forms.TabPage tabParams;
        private System.Windows.Forms.TabPage tabSecurity;
        private System.Windows.Forms.ListBox lstViews;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.ComboBox cmbDataSet;
        private System.Windows.Forms.RadioButton rbQuery;
        private System.Windows.Forms.RadioButton rbSp;
        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.TextBox txtSp;
        private System.Windows.Forms.DataGridView dgSpParams;
        private System.Windows.Forms.Button btnSaveDataSet;
        private System.Windows.Forms.ListBox lstFields;
        private System.Windows.Forms.TextBox txtFieldName;
        private System.Windows.Forms.TextBox txtCustom;
        private System.Windows.Forms.TextBox txtAlias;
        private System.Windows.Forms.CheckBox chkHide;
        private System.Windows.Forms.Button btnSaveField;
        private System.Windows.Forms.Button btnAddField;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.ListBox lstParams;
        private System.Windows.Forms.Button btnNewParam;
        private System.Windows.Forms.TextBox txtParamName;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.ComboBox cmbField;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.ComboBox cmbAvailable;
        private System.Windows.Forms.ComboBox cmbDefault;
        private System.Windows.Forms.CheckBox chkRanged;
        private System.Windows.Forms.CheckBox chkBlank;
        private System.Windows.Forms.CheckBox chkNull;
        private System.Windows.Forms.CheckBox chkMultiple;
        private System.Windows.Forms.DataGridView dgAvailable;
        private System.Windows.Forms.ComboBox cmbAvailDataSet;
        private System.Windows.Forms.ComboBox cmbAvailValue;
        private System.Windows.Forms.ComboBox cmbAvailLabel;
        private System.Windows.Forms.DataGridView dgDefault;
        private System.Windows.Forms.ComboBox cmbDefaultDataSet;
        private System.Windows.Forms.ComboBox cmbDefaultValue;
        private System.Windows.Forms.Button btnSaveParam;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnPassword;
        private System.Windows.Forms.Panel pnlUsers;
        private System.Windows.Forms.ListBox lstUsers;
        private System.Windows.Forms.TextBox txtLogin;
        private System.Windows.Forms.TextBox txtFullName;
        private System.Windows.Forms.Button btnAddUser;
        private System.Windows.Forms.CheckBox chkSecurity;
        private System.Windows.Forms.Button btnViewSecurity;
        private System.Windows.Forms.Button btnSaveSecurity;
        private System.Windows.Forms.Button btnClose;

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
            // Disposes the designer container only on explicit disposal, then lets the base form
            // release its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A label at the given place on a page.
        /// </summary>
        static System.Windows.Forms.Label NewLabel(System.Windows.Forms.Control page, string text, int x, int y)
        {
            // AutoSize lets the label's width follow its text.
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(x, y);
            label.Text = text;
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Places a control on a page.
        /// </summary>
        static void Place(System.Windows.Forms.Control page, System.Windows.Forms.Control control, int x, int y, int width, int height, string text = null)
        {
            // Location and size are fixed. A null text leaves the control's own text untouched.
            control.Location = new System.Drawing.Point(x, y);
            control.Size = new System.Drawing.Size(width, height);
            if (text != null) control.Text = text;
            page.Controls.Add(control);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabViews = new System.Windows.Forms.TabPage();
            this.tabDataSet = new System.Windows.Forms.TabPage();
            this.tabFields = new System.Windows.Forms.TabPage();
            this.tabParams = new System.Windows.Forms.TabPage();
            this.tabSecurity = new System.Windows.Forms.TabPage();
            this.lstViews = new System.Windows.Forms.ListBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.cmbDataSet = new System.Windows.Forms.ComboBox();
            this.rbQuery = new System.Windows.Forms.RadioButton();
            this.rbSp = new System.Windows.Forms.RadioButton();
            this.txtQuery = new System.Windows.Forms.TextBox();
            this.txtSp = new System.Windows.Forms.TextBox();
            this.dgSpParams = new System.Windows.Forms.DataGridView();
            this.btnSaveDataSet = new System.Windows.Forms.Button();
            this.lstFields = new System.Windows.Forms.ListBox();
            this.txtFieldName = new System.Windows.Forms.TextBox();
            this.txtCustom = new System.Windows.Forms.TextBox();
            this.txtAlias = new System.Windows.Forms.TextBox();
            this.chkHide = new System.Windows.Forms.CheckBox();
            this.btnSaveField = new System.Windows.Forms.Button();
            this.btnAddField = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.lstParams = new System.Windows.Forms.ListBox();
            this.btnNewParam = new System.Windows.Forms.Button();
            this.txtParamName = new System.Windows.Forms.TextBox();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cmbAvailable = new System.Windows.Forms.ComboBox();
            this.cmbDefault = new System.Windows.Forms.ComboBox();
            this.chkRanged = new System.Windows.Forms.CheckBox();
            this.chkBlank = new System.Windows.Forms.CheckBox();
            this.chkNull = new System.Windows.Forms.CheckBox();
            this.chkMultiple = new System.Windows.Forms.CheckBox();
            this.dgAvailable = new System.Windows.Forms.DataGridView();
            this.cmbAvailDataSet = new System.Windows.Forms.ComboBox();
            this.cmbAvailValue = new System.Windows.Forms.ComboBox();
            this.cmbAvailLabel = new System.Windows.Forms.ComboBox();
            this.dgDefault = new System.Windows.Forms.DataGridView();
            this.cmbDefaultDataSet = new System.Windows.Forms.ComboBox();
            this.cmbDefaultValue = new System.Windows.Forms.ComboBox();
            this.btnSaveParam = new System.Windows.Forms.Button();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnPassword = new System.Windows.Forms.Button();
            this.pnlUsers = new System.Windows.Forms.Panel();
            this.lstUsers = new System.Windows.Forms.ListBox();
            this.txtLogin = new System.Windows.Forms.TextBox();
            this.txtFullName = new System.Windows.Forms.TextBox();
            this.btnAddUser = new System.Windows.Forms.Button();
            this.chkSecurity = new System.Windows.Forms.CheckBox();
            this.btnViewSecurity = new System.Windows.Forms.Button();
            this.btnSaveSecurity = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgSpParams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgAvailable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDefault)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            Place(this, this.tabControl1, 8, 8, 544, 540);
            this.tabControl1.Controls.Add(this.tabViews);
            this.tabControl1.Controls.Add(this.tabDataSet);
            this.tabControl1.Controls.Add(this.tabFields);
            this.tabControl1.Controls.Add(this.tabParams);
            this.tabControl1.Controls.Add(this.tabSecurity);
            this.tabViews.Text = "Views";
            this.tabDataSet.Text = "Dataset";
            this.tabFields.Text = "Fields";
            this.tabParams.Text = "Parameters";
            this.tabSecurity.Text = "Security";
            // 
            // tabViews
            // 
            this.lstViews.DisplayMember = "Name";
            this.lstViews.SelectedIndexChanged += new System.EventHandler(this.lstViews_SelectedIndexChanged);
            Place(this.tabViews, this.lstViews, 8, 8, 420, 324);
            Place(this.tabViews, this.btnOpen, 440, 8, 88, 23, "Open");
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            Place(this.tabViews, this.btnNew, 440, 37, 88, 23, "New View");
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // tabDataSet
            // 
            NewLabel(this.tabDataSet, "Dataset:", 8, 11);
            Place(this.tabDataSet, this.cmbDataSet, 90, 8, 200, 21);
            this.cmbDataSet.SelectedIndexChanged += new System.EventHandler(this.cmbDataSet_SelectedIndexChanged);
            Place(this.tabDataSet, this.rbQuery, 300, 8, 90, 21, "SQL query");
            Place(this.tabDataSet, this.rbSp, 395, 8, 133, 21, "Stored procedure");
            this.txtQuery.Multiline = true;
            this.txtQuery.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            Place(this.tabDataSet, this.txtQuery, 8, 35, 520, 110);
            NewLabel(this.tabDataSet, "Procedure:", 8, 154);
            Place(this.tabDataSet, this.txtSp, 90, 151, 200, 20);
            this.dgSpParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgSpParams.Columns.Add("ParamName", "Parameter");
            System.Windows.Forms.DataGridViewComboBoxColumn typeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            typeColumn.HeaderText = "Type";
            typeColumn.Items.AddRange(new object[] { "Text", "Number", "Date/Time" });
            this.dgSpParams.Columns.Add(typeColumn);
            this.dgSpParams.Columns.Add("ParamValue", "Value");
            this.dgSpParams.Columns.Add("ParamOrder", "Order");
            this.dgSpParams.Columns[0].Width = 160;
            Place(this.tabDataSet, this.dgSpParams, 8, 177, 520, 130);
            Place(this.tabDataSet, this.btnSaveDataSet, 440, 313, 88, 23, "Save");
            this.btnSaveDataSet.Click += new System.EventHandler(this.btnSaveDataSet_Click);
            // 
            // tabFields
            // 
            this.lstFields.DisplayMember = "Name";
            this.lstFields.SelectedIndexChanged += new System.EventHandler(this.lstFields_SelectedIndexChanged);
            Place(this.tabFields, this.lstFields, 8, 8, 200, 324);
            NewLabel(this.tabFields, "Name:", 216, 11);
            Place(this.tabFields, this.txtFieldName, 300, 8, 228, 20);
            NewLabel(this.tabFields, "Custom:", 216, 37);
            Place(this.tabFields, this.txtCustom, 300, 34, 228, 20);
            NewLabel(this.tabFields, "Alias:", 216, 63);
            Place(this.tabFields, this.txtAlias, 300, 60, 228, 20);
            Place(this.tabFields, this.chkHide, 300, 86, 80, 21, "Hide");
            this.chkHide.CheckedChanged += new System.EventHandler(this.chkHide_CheckedChanged);
            Place(this.tabFields, this.btnSaveField, 300, 113, 75, 23, "Save");
            this.btnSaveField.Click += new System.EventHandler(this.btnSaveField_Click);
            Place(this.tabFields, this.btnAddField, 381, 113, 75, 23, "Add field");
            this.btnAddField.Click += new System.EventHandler(this.btnAddField_Click);
            Place(this.tabFields, this.btnTest, 462, 113, 66, 23, "Test");
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // tabParams
            // 
            this.lstParams.SelectedIndexChanged += new System.EventHandler(this.lstParams_SelectedIndexChanged);
            Place(this.tabParams, this.lstParams, 8, 8, 160, 466);
            Place(this.tabParams, this.btnNewParam, 8, 481, 75, 23, "New");
            this.btnNewParam.Click += new System.EventHandler(this.btnNewParam_Click);
            NewLabel(this.tabParams, "Name:", 180, 11);
            Place(this.tabParams, this.txtParamName, 280, 8, 248, 20);
            NewLabel(this.tabParams, "Title:", 180, 37);
            Place(this.tabParams, this.txtTitle, 280, 34, 248, 20);
            NewLabel(this.tabParams, "Field:", 180, 63);
            this.cmbField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Place(this.tabParams, this.cmbField, 280, 60, 248, 21);
            NewLabel(this.tabParams, "Type:", 180, 89);
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Items.AddRange(new object[] { "Text", "Number", "Date/Time" });
            Place(this.tabParams, this.cmbType, 280, 86, 248, 21);
            NewLabel(this.tabParams, "Available values:", 180, 115);
            this.cmbAvailable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAvailable.Items.AddRange(new object[] { "None", "Labels", "Dataset" });
            Place(this.tabParams, this.cmbAvailable, 280, 112, 248, 21);
            NewLabel(this.tabParams, "Default values:", 180, 141);
            this.cmbDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDefault.Items.AddRange(new object[] { "None", "Labels", "Dataset" });
            Place(this.tabParams, this.cmbDefault, 280, 138, 248, 21);
            Place(this.tabParams, this.chkRanged, 280, 165, 110, 21, "Ranged");
            Place(this.tabParams, this.chkBlank, 400, 165, 128, 21, "Allow blank");
            Place(this.tabParams, this.chkNull, 280, 190, 110, 21, "Allow null");
            Place(this.tabParams, this.chkMultiple, 400, 190, 128, 21, "Allow multiple");
            foreach (System.Windows.Forms.DataGridView labels in new[] { this.dgAvailable, this.dgDefault })
            {
                labels.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                labels.Columns.Add("Value", "Value");
                labels.Columns.Add("Label", "Label");
            }
            NewLabel(this.tabParams, "Available labels:", 180, 223);
            Place(this.tabParams, this.dgAvailable, 280, 220, 248, 70);
            NewLabel(this.tabParams, "Available dataset:", 180, 299);
            this.cmbAvailDataSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAvailDataSet.SelectedIndexChanged += new System.EventHandler(this.cmbValuesDataSet_SelectedIndexChanged);
            Place(this.tabParams, this.cmbAvailDataSet, 280, 296, 248, 21);
            NewLabel(this.tabParams, "Value, label field:", 180, 325);
            Place(this.tabParams, this.cmbAvailValue, 280, 322, 122, 21);
            Place(this.tabParams, this.cmbAvailLabel, 406, 322, 122, 21);
            NewLabel(this.tabParams, "Default labels:", 180, 353);
            Place(this.tabParams, this.dgDefault, 280, 350, 248, 70);
            NewLabel(this.tabParams, "Default dataset:", 180, 429);
            this.cmbDefaultDataSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDefaultDataSet.SelectedIndexChanged += new System.EventHandler(this.cmbValuesDataSet_SelectedIndexChanged);
            Place(this.tabParams, this.cmbDefaultDataSet, 280, 426, 248, 21);
            NewLabel(this.tabParams, "Value field:", 180, 455);
            Place(this.tabParams, this.cmbDefaultValue, 280, 452, 248, 21);
            Place(this.tabParams, this.btnSaveParam, 453, 481, 75, 23, "Save");
            this.btnSaveParam.Click += new System.EventHandler(this.btnSaveParam_Click);
            // 
            // tabSecurity
            // 
            NewLabel(this.tabSecurity, "Admin password:", 8, 11);
            this.txtPassword.PasswordChar = '*';
            Place(this.tabSecurity, this.txtPassword, 110, 8, 160, 20);
            Place(this.tabSecurity, this.btnPassword, 280, 6, 100, 23, "Log in");
            this.btnPassword.Click += new System.EventHandler(this.btnPassword_Click);
            Place(this.tabSecurity, this.pnlUsers, 0, 36, 536, 306);
            Place(this.pnlUsers, this.lstUsers, 8, 0, 260, 296);
            NewLabel(this.pnlUsers, "Login:", 280, 3);
            Place(this.pnlUsers, this.txtLogin, 360, 0, 168, 20);
            NewLabel(this.pnlUsers, "Full name:", 280, 29);
            Place(this.pnlUsers, this.txtFullName, 360, 26, 168, 20);
            Place(this.pnlUsers, this.btnAddUser, 453, 52, 75, 23, "Add user");
            this.btnAddUser.Click += new System.EventHandler(this.btnAddUser_Click);
            Place(this.pnlUsers, this.chkSecurity, 280, 90, 150, 21, "Security enabled");
            Place(this.pnlUsers, this.btnViewSecurity, 280, 120, 100, 23, "Assign views");
            this.btnViewSecurity.Click += new System.EventHandler(this.btnViewSecurity_Click);
            Place(this.pnlUsers, this.btnSaveSecurity, 453, 120, 75, 23, "Save");
            this.btnSaveSecurity.Click += new System.EventHandler(this.btnSaveSecurity_Click);
            // 
            // Reportadmin
            // 
            Place(this, this.btnClose, 477, 556, 75, 23, "Close");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 588);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Name = "Reportadmin";
            this.Text = "My Reports";
            this.Load += new System.EventHandler(this.Reportadmin_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgSpParams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgAvailable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDefault)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
