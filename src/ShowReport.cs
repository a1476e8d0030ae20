/*
 * Windows Forms dialog for building a query over a report definition XML file. The user picks
 * output and group fields, fills parameter inputs, previews rows in the grid, and hands the SQL to
 * the owning ExcelApp to import it or to store it as a workbook connection or shortcut. Loading
 * parses the definition, and ParametersAdd turns each Parameter element into a panel row through
 * GetControl, which keeps every input in enteredValue so values survive rebuilds. ValidateForm
 * must run before any query is built, because it fills ParamList for RunSpCommand. Selections are
 * saved to and restored from .lre templates in the private folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using ZalneLia.Classes;
using ZalneLia.Forms;
using ZalneLia.Properties;
using System.IO;



namespace ZalneLia
{
    public partial class ShowReport : Form
    {
        /// <summary>
        /// Stores the owning ExcelApp, which runs reports, checks licenses and deletes templates.
        /// The Danish culture is set on the thread before InitializeComponent, so the resource
        /// manager loads resources for that UI culture and every later ToShortDateString and
        /// Convert.ToDateTime call in this form writes and reads dates in Danish format.
        /// </summary>
        public ShowReport(ExcelApp parent)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");
            Parent = parent;
            InitializeComponent();
            // Resize is wired here instead of in InitializeComponent, so ResizeMe keeps the grid
            // and the bottom buttons fitted to the form size.
            this.Resize += new EventHandler(ShowReport_Resize);
        }
        /// <summary>
        /// Inside this class this field hides the inherited Parent property, so every Parent call
        /// below reaches ExcelApp members such as RunReport, LicenseType and DeleteTemplate.
        /// </summary>
        private ExcelApp Parent = null;
        /// <summary>
        /// The running Excel instance, fetched in ShowReport_Load; SaveInData adds connections to
        /// its active workbook.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application excelApp = null;
        /// <summary>
        /// Report file name without extension plus a trailing underscore, e.g. "Sales.xml" gives
        /// "Sales_". It prefixes every template file name, so templates of different reports can
        /// share one folder.
        /// </summary>
        string docname = "";
        /// <summary>
        /// Full path of the report definition XML. It must be set before the form loads, because
        /// ShowReport_Load parses it and derives the report name and docname from it.
        /// </summary>
        public string Reportpath { get; set; }
        /// <summary>
        /// When not empty, the timer selects this template after load and locks template switching,
        /// and saving a template also rebuilds its shortcut query.
        /// </summary>
        public string TempName { get; set; }
        /// <summary>
        /// Set only at the end of ShowReport_Load, so chkQuickList_CheckedChanged ignores the
        /// Checked value assigned during loading.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Names of fields the user turned into filter inputs; UpdateParams makes one Dynamic_N
        /// Parameter element per entry, numbered in list order.
        /// </summary>
        List<string> Params = new List<string>();
        int TotalCount = 0;
        int rowIndex = 0;
        /// <summary>
        /// Every parameter input created so far, looked up by control name. Inputs stay here while
        /// panel rows are torn down and rebuilt, so GetControl reuses them and typed values and
        /// selections persist. Only controls whose names start with "Dynamic" are ever removed.
        /// </summary>
        List<Control> enteredValue = new List<Control>();
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Report name shown in the title bar; btnImport_Click uses it as the import name when no
        /// custom name is typed.
        /// </summary>
        string DataReportName = "";
        /// <summary>
        /// Base query from the definition. RunSpCommand replaces it with a select over the table
        /// variable, and CreateQ builds each QueryBuilder from whatever value it holds at that
        /// moment.
        /// </summary>
        string MainQuery = "";
        /// <summary>
        /// In-memory definition. UpdateParams and template loading reload it from Reportpath, which
        /// drops Parameter elements appended earlier, and UpdateParams then appends Dynamic
        /// elements that are never written back to disk.
        /// </summary>
        XDocument xmlFile = null;
        /// <summary>
        /// Builder of the most recent query; CreateQ replaces it on every call and CreateHelpQuery
        /// reads its FixedData.
        /// </summary>
        QueryBuilder Qread = null;
        /// <summary>
        /// Path of the chosen .lre template, or empty while "Select" is chosen; distinct from
        /// Reportpath, which points at the definition.
        /// </summary>
        string ReportPath = "";
        /// <summary>
        /// True while a template is being applied, so lstSelected_SelectedIndexChanged returns
        /// early.
        /// </summary>
        bool loading = false;
        /// <summary>
        /// Stored procedure arguments that ValidateForm collects from inputs whose property name
        /// starts with "@"; RunSpCommand looks values up here by name.
        /// </summary>
        List<SpParameterList> ParamList = new List<SpParameterList>();
        string OleQuery = "";
        /// <summary>
        /// Checks every tagged input and rebuilds ParamList in one pass, so it must run before
        /// RunSpCommand, which expects one entry per procedure parameter. Problems are thrown as
        /// ApplicationException inside the try, which leaves the first failing input red and
        /// focused and shows its message; any other exception is shown the same way. The result is
        /// false on any failure and true otherwise.
        /// </summary>
        bool ValidateForm()
        {
            bool retVal = true;
            try
            {
                // Cleared first so values from an earlier validation never reach the next
                // procedure call.
                ParamList.Clear();
                // At least one output field must be chosen before any parameter is looked at.
                if (lstSelected.Items.Count == 0)
                    throw new ApplicationException("Please select some fields");
               // Only controls carrying a ControlProperty tag take part; GetControl sets that tag
               // on every input it creates.
               foreach (Control control in enteredValue.Where(cont => cont.Tag != null))
                {
                    ControlProperty property = (ControlProperty)control.Tag;

                    string ControlName = control.Name;
                    string ControlValue = control.Text;
                    // Clears the red marking left by an earlier failed check before this input is
                    // checked again.
                    control.BackColor = Color.White;
                    string dataType = property.DataType;
                    // Required inputs take their value from the picker's date, the selected list
                    // item's Value, or the control text, and are then checked for emptiness and,
                    // for numeric types, for digits.
                    if (!property.AllowEmpty)
                    {
                        //get the datetimepicker value
                        if (control.GetType().ToString().ToLower().EndsWith("picker"))
                        {
                            // A required date always has a value; only its date part is kept,
                            // written in the short date format of the current culture.
                            DateTime datevalue = ((DateTimePicker)control).Value;
                            datevalue = datevalue.Date;
                            ControlValue = datevalue.ToShortDateString();
                        }
                        //get the value of tb ListBox value
                        if (control.GetType().ToString().ToLower().EndsWith("listbox"))
                        {
                            // A list box with nothing selected keeps its Text, which may be empty
                            // and then fails below; with several items selected, only the Value of
                            // the item SelectedItem returns is used.
                            if (((ListBox)control).SelectedIndex >= 0) ControlValue = (((ListBox)control).SelectedItem as MainData).Value;
                        }
                        else
                            //get the value of tb ComboBox value
                            if (control.GetType().ToString().ToLower().EndsWith("combobox"))
                            {
                               // A required combo box with no selection ends up as an empty
                               // string, because the "null" placeholder is overwritten in the else
                               // branch, and so fails the emptiness check.
                               ControlValue = "null";
                                if (((ComboBox)control).SelectedIndex >= 0) ControlValue = (((ComboBox)control).SelectedItem as MainData).Value;
                                else
                                {
                                    if (!property.AllowEmpty) ControlValue = "";
                                }
                            }
                        if (ControlValue.Length == 0)
                        {
                            control.BackColor = Color.Red;
                            control.Focus();
                            throw new ApplicationException("The field must not be empty");
                        }
                        // Separators, comparison signs, "!" and double quotes are stripped before
                        // the numeric test, so "1.234,50" becomes "123450" and ">100" becomes
                        // "100", and both pass.
                        string testValue = ControlValue.Replace(".", "").Replace(",", "").Replace("<", "").Replace(">", "").Replace("!", "").Replace("\"", "");
                        // IndexOf greater than 0 matches type names in which the word does not
                        // come first, such as "System.Decimal" or "System.Int32"; types beginning
                        // with "Number" match through StartsWith.
                        if ((property.DataType.ToLower().IndexOf("decimal") > 0 ||
                            property.DataType.ToLower().IndexOf("int") > 0 ||
                            property.DataType.ToLower().StartsWith("number"))
                            && !Helper.IsNumeric(testValue))
                        {
                            control.BackColor = Color.Red;
                            control.Focus();
                            throw new ApplicationException("The field must be Numeric");

                        }
                    }
                    //an optional list or date passes its value too, as above; left empty it keeps its text
                    else if (control is ListBox && ((ListBox)control).SelectedIndex >= 0) ControlValue = (((ListBox)control).SelectedItem as MainData).Value;
                    else if (control is ComboBox && ((ComboBox)control).SelectedIndex >= 0) ControlValue = (((ComboBox)control).SelectedItem as MainData).Value;
                    else if (control is DateTimePicker) ControlValue = ((DateTimePicker)control).Value.Date.ToShortDateString();
                    // Only inputs whose property name begins with "@" become procedure arguments,
                    // stored without the sign, so "@FromDate" becomes "FromDate". A Date/Time
                    // input disabled by its IsNull box is passed as the literal null.
                    if (property.Name.IndexOf("@") == 0)
                    {
                        if (property.DataType == "Date/Time" && !control.Enabled)
                            ControlValue = "null";
                        ParamList.Add(new SpParameterList { ParamName = property.Name.Substring(1), ParamType = property.DataType, ParamValue = ControlValue });
                    }

                }
            }
            catch (ApplicationException exp)
            {
                retVal = false;
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exitP)
            {
                retVal = false;
                MessageBox.Show(exitP.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return retVal;

        }

        /// <summary>
        /// Validates, builds the final SQL through the procedure or plain-text path that the
        /// definition calls for, and hands it to the owner with the typed name, or the report name
        /// when none is typed, and the current template path. The form is hidden while the owner
        /// runs the report; if RunReport returns false the form closes, otherwise it is shown again
        /// for another run.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            if (ValidateForm())
            {
                string SQLCommand = "";
                XmlBuilder builder = XmlBuilder.Instance();
                if (builder.IsStoreProcedure)
                {
                    SQLCommand = RunSpCommand(false);
                }
                else
                {
                    SQLCommand = RunTextCommand(false);
                }
                this.Hide();
                if (!Parent.RunReport(SQLCommand,
                    ttReportName.Text.Length > 0 ? ttReportName.Text : DataReportName, ReportPath, ""))
                    this.Close(); else this.Show();
            }
        }

        /// <summary>
        /// Stores the built query as a workbook data connection. With a Bronze license an upgrade
        /// prompt appears instead, and answering Yes opens the upgrade web page in the default
        /// browser.
        /// </summary>
        private void btnExcelData_Click(object sender, EventArgs e)
        {
            if (Parent.LicenseType() == LicenseType.Bronze)
            {
                string message = "In {0} version you can not save to Excel data connection. Upgrade ?";
                if (MessageBox.Show(string.Format(message, Parent.LicenseType().ToString()), "Upgrade", MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                     == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
                }
            }
            else
            {
                try
                {
                    XmlBuilder builder = XmlBuilder.Instance();
                    // The name dialog is created up front but shown only after validation and
                    // query building succeed; cancelling it discards the built SQL.
                    NewName newName = new NewName();
                    newName.Text = "Enter the name of the Data connection";

                    if (ValidateForm())
                    {
                        string SQLCommand = "";

                        if (builder.IsStoreProcedure)
                        {
                            SQLCommand = RunSpCommand(false);
                        }
                        else
                        {
                            SQLCommand = RunTextCommand(false);
                        }
                        DialogResult yesorno = newName.ShowDialog();
                        if (yesorno == DialogResult.OK)
                            SaveInData(SQLCommand, newName.ReportName);
                    }
                }
                catch (ApplicationException Aexp)
                {
                    MessageBox.Show(Aexp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Adds SQLTXT as an OLE DB connection named Name to the active workbook of excelApp,
        /// asking before it replaces a connection with the same name. Declining throws "Canceled",
        /// which the catch below shows as a message. After adding, every workbook connection is
        /// refreshed.
        /// </summary>
        private void SaveInData(string SQLTXT, string Name)
        {
            try
            {
                // The provider part is always prefixed; the rest is either the stored connection
                // string as it is or one built from the server, database and credential settings.
                string cs = "OLEDB;Provider=SQLOLEDB.1;" +
                        (Settings.Default.UseConncetionString ? Settings.Default.ConString :
                         Helper.GetConnectionString(Settings.Default.ServerName, Settings.Default.DatabaseName,
                        Settings.Default.Trusted, Settings.Default.DBUname, Settings.Default.DBPwd));
                Microsoft.Office.Interop.Excel.Worksheet myWorksheet = excelApp.ActiveWorkbook.Worksheets.get_Item(1) as Microsoft.Office.Interop.Excel.Worksheet;
                object t1 = myWorksheet.Cells[1, 1];
                Microsoft.Office.Interop.Excel.Range range1 = myWorksheet.get_Range(t1, t1);
                Microsoft.Office.Interop.Excel.Workbook myWorkbook = excelApp.ActiveWorkbook;

                Microsoft.Office.Interop.Excel.WorkbookConnection mywbConn;

                // Excel collections are one-based, hence i + 1. The loop ends at the first name
                // match, either after deleting that connection or by throwing.
                for (int i = 0; i < myWorkbook.Connections.Count; i++)
                {
                    if (myWorkbook.Connections[i + 1].Name == Name)
                    {
                        if (MessageBox.Show("Connection " + Name + " already exits. Do you want to overwrite ?", "Overwrite Connection",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            myWorkbook.Connections[i + 1].Delete();
                            break;
                        }
                        else throw new ApplicationException("Canceled");

                    }
                }
                // xlCmdSql makes Excel treat the command text as a SQL statement rather than as a
                // table name.
                mywbConn = myWorkbook.Connections.Add(Name, Name,
                        cs, SQLTXT, Microsoft.Office.Interop.Excel.XlCmdType.xlCmdSql);

                MessageBox.Show("Saved! Go to Excel Menu [Data] and the click on [Existsting connections]. Select your connection and then click on open",
                    "Added to the connection", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // RefreshAll runs every connection in the workbook, including the one just added.
                excelApp.ActiveWorkbook.RefreshAll();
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
        /// Turns each entry of Qread.FixedData into a query parameter keyed by its name with any
        /// "DYN_" prefix removed. A date picker takes the following entry as its upper bound, so
        /// keys ending in "_1", the "To" half of a range, are skipped on their own. List boxes are
        /// passed as controls; text boxes and combo boxes pass their text or selected Value
        /// together with a quote character.
        /// </summary>
        private void CreateHelpQuery(int queryType, int count)
        {
            Qread.Firstquery = "";
            Qread.Type = queryType;
            // ElementAt by index is used so the entry after a picker can be read as its partner.
            for (int i = 0; i < Qread.FixedData.Count(); i++)
            {
                KeyValuePair<string, Control> item = Qread.FixedData.ElementAt(i);
                Control info = item.Value;
                string key = item.Key;
                if (key.StartsWith("DYN_")) key = key.Replace("DYN_", "");

                if (!key.EndsWith("_1"))
                {

                    if (info.GetType().ToString().ToLower().EndsWith("picker"))
                    {
                        Control nextcontrol = null;
                        // For the last entry there is no partner, and null is passed as the upper
                        // bound.
                        if (Qread.FixedData.Count > i + 1)
                            nextcontrol = Qread.FixedData.ElementAt(i + 1).Value;
                        Qread.CreateParameter((DateTimePicker)info, nextcontrol, key);
                    }
                    else
                    {

                        if (info.GetType().ToString().ToLower().EndsWith("listbox"))
                        {
                            Qread.CreateParameter((ListBox)info, key);
                        }
                        else
                        {
                            string value = "";
                            // Control names containing "Int" after the first character are passed
                            // without quotes; all others get a single quote. GetControl builds
                            // names such as "Qty_CTRL_System.Int32", where "Int" appears past the
                            // start.
                            string txtctr = info.Name.IndexOf("Int") > 0 ? "" : "'";
                            if (info is TextBox)
                                value = (info as TextBox).Text;
                            else
                            {
                                ComboBox cb = (ComboBox)info;
                                // A combo box whose selected item is not MainData, which includes
                                // no selection, contributes an empty value.
                                if (cb.SelectedItem is MainData) value = (cb.SelectedItem as MainData).Value;
                            }

                            Qread.CreateParameter(value, txtctr, key);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Builds the SQL text from scratch on every call. A fresh QueryBuilder over MainQuery
        /// first reads the parameter panel, then receives the group fields from combosum, the
        /// dynamic variables merged into FixedData, and the output fields in the order shown in
        /// lstSelected. CreateHelpQuery must run after FixedData is complete, and GetCreatedQuery
        /// last, with the RemoveDuplicates state.
        /// </summary>
        private string CreateQ(bool preveiw, int queryType, int Secondnumber, int TotalCount)
        {
            Qread = new QueryBuilder(MainQuery);
            XmlBuilder build = XmlBuilder.Instance();

            // rowIndex tells the builder how many panel rows ParametersAdd has filled.
            Qread.CreateParameterQuery(tableLayoutPanel1, rowIndex, preveiw);


            Qread.SumField.Clear();
            foreach (object obj in combosum.Items)
            {
                Qread.SumField.Add(obj.ToString());
            }

            List<string> filternames = new List<string>();
            foreach (KeyValuePair<string, Control> item in Qread.Dynamicvar)
            {
                Qread.FixedData.Add(item.Key, item.Value);
            }

            foreach (object obj in lstSelected.Items)
            {
                Qread.Selections.Add(obj.ToString());
            }

            CreateHelpQuery(queryType, Secondnumber);
            return Qread.GetCreatedQuery(TotalCount, RemoveDuplicates.Checked);
        }
        /// <summary>
        /// Chooses the query type and catches build errors. A preview uses type 2 when a group
        /// field is selected in combosum and type 1 otherwise; every other caller always uses type
        /// 2. On failure the result is an empty string; the message is shown unless an
        /// ApplicationException carries empty text.
        /// </summary>
        private string CreateQueryString(bool preveiw)
        {
            string SQLCommand = "";
            try
            {
                if (preveiw)
                {
                    // Lets pending window messages run so the form repaints before a possibly slow
                    // build.
                    Application.DoEvents();
                    SQLCommand = CreateQ(preveiw, (combosum.SelectedIndex >= 0) ? 2 : 1, 0, TotalCount);
                }
                else
                {
                    SQLCommand = CreateQ(preveiw, 2, 0, TotalCount);
                }
            }
            catch (ApplicationException exp)
            {
                SQLCommand = "";
                if (exp.Message.Length > 0)
                    MessageBox.Show(exp.Message, "Application rror", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                SQLCommand = "";
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return SQLCommand;
        }
        /// <summary>
        /// Runs the SQL and shows the returned table in the grid. The action buttons are disabled
        /// during the run and re-enabled in finally, whether the query succeeds or fails. The flag
        /// chooses the reader: the SqlCommand reader when true, the OLE DB reader otherwise.
        /// </summary>
        private void ImportSql(string SQLTXT, bool IsStoreProcedure)
        {
            try
            {
                btnPreview.Enabled =
                btnImport.Enabled =
                 btnExcelData.Enabled =
                btnClose.Enabled =
                btnSend.Enabled =
                btnLoad.Enabled =
                btnDeleteTemplate.Enabled =
                btnLeft.Enabled =
                btnRight.Enabled =
                btnDown.Enabled =
                btnUp.Enabled =
                Savetm.Enabled = false;

                // Uses the stored connection string as it is, or one built by the reader variant
                // of the helper from the separate server settings.
                string oleCs = Settings.Default.UseConncetionString ? Settings.Default.ConString :
                    Helper.GetConnectionStringReader(Settings.Default.ServerName, Settings.Default.DatabaseName,
                    Settings.Default.Trusted, Settings.Default.DBUname, Settings.Default.DBPwd);
                List<string> columnOrder = new List<string>();

                // The grid is unbound first so it drops the old table before the new one is read.
                dataGridView1.DataSource = null;
                DataTable dt = IsStoreProcedure ? Database.SqlCommandDataReader(oleCs, SQLTXT) :
                    Database.OleDbDataReader(oleCs, SQLTXT);
                if (columnOrder.Count() > 0)
                {
                    List<string> todelete = new List<string>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!columnOrder.Contains(dc.ColumnName)) todelete.Add(dc.ColumnName);
                    }
                    foreach (string str in todelete)
                    {
                        dt.Columns.Remove(str);
                    }
                    int i = 0;
                    foreach (string str in columnOrder)
                    {
                        dt.Columns[str].SetOrdinal(i);
                        i++;
                    }
                }

                dataGridView1.DataSource = dt;
                dataGridView1.Refresh();

                MessageBox.Show("Data Refreshed", "Data Refreshed", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ApplicationException e)
            {
                if (e.Message.Length > 0)
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)

            {
                MessageBox.Show("Error:" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnPreview.Enabled =
                btnImport.Enabled =
                 btnExcelData.Enabled =
                btnClose.Enabled =
                btnSend.Enabled =
                btnLoad.Enabled =
                btnDeleteTemplate.Enabled =
                btnLeft.Enabled =
                btnRight.Enabled =
                btnDown.Enabled =
                btnUp.Enabled =
                Savetm.Enabled = true;
                // The Cancel button and its flag are reset after every run, successful or not.
                btnCancel.Visible = false;
                CancelClicked = false;
            }

        }

        /// <summary>
        /// Finds a field's type by position. The children of DataFields are taken to be in the same
        /// order as the items in cbMasterBase, so the index of the first item whose Name equals
        /// FName selects the child whose text is returned. A name that is not listed returns an
        /// empty string.
        /// </summary>
        string GetDataType(string FName)
        {
            string retVal = "";
            var query = from c in xmlFile.Descendants("DataFields")
                        select c;
            List<XElement> element = query.Elements().ToList();
            int i = 0;
            foreach (object obj in cbMasterBase.Items)
            {
                var dv = obj as MainData;
                if (dv.Name.Equals(FName))
                {
                    retVal = element[i].Value;
                    break;
                }
                i++;
            }
            return retVal;
        }
        /// <summary>
        /// Converts the text of each non-empty TextBox into a condition on the field named in its
        /// ControlProperty, and the text decides the form: a comma list becomes an OR group, "a..b"
        /// a range, an asterisk a LIKE prefix match, anything else an equality. Dates are written
        /// as #dd MMM yyyy#, numbers bare, and other values quoted with single quotes doubled. Any
        /// exception returns what has been built so far.
        /// </summary>
        string GenerateWhereClause(Dictionary<string, Control> dynamicvar)
        {
            string retVal = "";

            try
            {
                foreach (KeyValuePair<string, Control> item in dynamicvar)
                {
                    // Empty boxes are skipped, so they add no condition.
                    var value = (TextBox)item.Value;
                    if (value.Text.Length == 0) continue;
                    var ctrname = ((ControlProperty)value.Tag).Name;
                    string datatype = GetDataType(ctrname);
                    if (value.Text.Length > 0)
                    {

                        // A separator found at the very first character is not counted. For a
                        // numeric field Qty, the text "1,2" gives "Qty = 1 OR " and "Qty = 2 OR ";
                        // cutting the tail and closing the bracket yields "(Qty = 1 OR Qty = 2)".
                        if (value.Text.IndexOf(",") > 0)
                        {
                            string returnValue = "(";

                            string[] list = value.Text.Split(',');
                            foreach (string ite in list.Where(ite => ite.Length > 0))
                            {
                                if (datatype.EndsWith("DateTime") && Helper.IsDate(ite))
                                {
                                    var getdate = Convert.ToDateTime(ite);
                                    returnValue += string.Format("#{0}# = {1} OR ", getdate.ToString("dd MMM yyyy"), ctrname);
                                }
                                else
                                    if (!datatype.EndsWith("String") && Helper.IsNumeric(ite.Replace(",", ".")))
                                {

                                    returnValue += string.Format("{1} = {0} OR ", ite.Replace(",", "."), ctrname);
                                }
                                else
                                    returnValue += string.Format("{1} = '{0}' OR ", ite.Replace(",", ".").Replace("'", "''"), ctrname);
                            }
                            // Removes the four-character " OR " left after the last part.
                            returnValue = returnValue.Substring(0, returnValue.Length - 4);
                            returnValue += ")";
                            retVal = returnValue;
                        }
                        else
                        if (value.Text.IndexOf("..") > 0)
                        {
                            string returnValue = " ";

                            // The two-character ".." is replaced by a single "¤" so that Split can
                            // cut on one character; only the first two pieces are used.
                            string[] list = value.Text.Replace("..", "¤").Split('¤');
                            string fvalue = list[0]; string svalue = list[1];

                            if (datatype.EndsWith("DateTime") && Helper.IsDate(fvalue)
                                && Helper.IsDate(svalue))
                            {
                                var getdate = Convert.ToDateTime(fvalue);
                                var getdate1 = Convert.ToDateTime(svalue);



                                // For dates the result has the form "F >= #from# AND F <= #to#",
                                // with both ends formatted as dd MMM yyyy.
                                returnValue += string.Format("{2} >= #{0}# AND {2} <= #{1}# ", getdate.ToString("dd MMM yyyy"),
                                        getdate1.ToString("dd MMM yyyy"), ctrname);
                            }
                            else
                                if (!datatype.EndsWith("String") && Helper.IsNumeric(fvalue.Replace(",", "."))
                                && Helper.IsNumeric(svalue.Replace(",", ".")))
                            {

                                returnValue += string.Format("{2} <= {0} AND {2} >= {1} ", fvalue.Replace(",", "."),
                                        svalue.Replace(",", "."), ctrname);
                            }
                            else
                                returnValue += string.Format("{2} <= '{0}' AND {2} >= '{1}' ", fvalue.Replace(",", ".").Replace("'", "''"),
                                        svalue.Replace(",", ".").Replace("'", "''"), ctrname);
                            retVal = returnValue;
                        }
                        else
                        if (value.Text.IndexOf("*") > 0)
                        {
                            string returnValue = " ";
                            // An asterisk after the first character makes a prefix match: "AB*" on
                            // a text field Name gives "Name LIKE 'AB%'". Every asterisk in the
                            // text is removed, not only the last one.
                            if (datatype.EndsWith("DateTime") && Helper.IsDate(value.Text.Replace("*", "")))
                            {
                                var getdate = Convert.ToDateTime(value.Text.Replace("*", ""));
                                returnValue += string.Format("{1} = #{0}#  ", getdate.ToString("dd MMM yyyy"), ctrname);
                            }
                            else
                                if (!datatype.EndsWith("String") && Helper.IsNumeric(value.Text.Replace("*", "").Replace(",", ".")))
                            {

                                returnValue += string.Format("{1} LIKE {0}% ", value.Text.Replace("*", "").Replace(",", "."), ctrname);
                            }
                            else
                                returnValue += string.Format("{1} LIKE '{0}%'  ", value.Text.Replace("*", "").Replace("'", "''"), ctrname);
                            retVal = returnValue;
                        }
                        else
                        {
                            string returnValue = " ";
                            // A plain value gives an equality: a date becomes F = #date#, a number
                            // such as "12" becomes F = 12, and anything else is quoted.
                            if (datatype.EndsWith("DateTime") && Helper.IsDate(value.Text))
                            {
                                var getdate = Convert.ToDateTime(value.Text);
                                returnValue += string.Format("{1} = #{0}#  ", getdate.ToString("dd MMM yyyy"), ctrname);
                            }
                            else
                                if (!datatype.EndsWith("String") && Helper.IsNumeric(value.Text.Replace(",", ".")))
                            {

                                returnValue += string.Format("{1} = {0} ", value.Text.Replace(",", "."), ctrname);
                            }

                            else
                                returnValue += string.Format("{1} = '{0}'  ", value.Text.Replace(",", ".").Replace("'", "''"), ctrname);

                            retVal = returnValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Creates the input for one Parameter element, or reuses it from enteredValue, and
        /// registers it. The control name joins the parameter name, "_CTRL_", UniqueID and the data
        /// type, e.g. "Dynamic_1_CTRL_System.String". Date types get a picker, AvailableSelection
        /// "0" a text box, and any other selection a list box when AllowMultiple is set or a combo
        /// box otherwise. The tag's AllowEmpty comes from AllowBlank, not from AllowNull.
        /// </summary>
        private Control GetControl(XElement item, string DataType, string Name, string UniqueID)
        {
            Control control = null;
            string name = item.Attribute("Name").Value;
            XElement tableField = item.Element("TableField");
            // These attributes are read unconditionally; a Parameter that lacks any of them
            // throws, and ParametersAdd shows the error.
            bool allowEmpty = tableField.Attribute("AllowNull").Value == "True";
            bool allowBlank = tableField.Attribute("AllowBlank").Value == "True";
            bool allowMultiple = tableField.Attribute("AllowMultiple").Value == "True";
            string availableSelection = item.Attribute("AvailableSelection").Value;
            string DefaultSelection = item.Attribute("DefaultSelection").Value;
            string ControlName = name + "_CTRL_" + UniqueID + DataType;
            List<string> defaultvalues = new List<string>();

            // Looking up the full control name lets a rebuilt row take over the previous build's
            // control together with its current value, and marks the control as not new.
            Control control1 = enteredValue.FirstOrDefault(cont => cont.Name == ControlName);
            bool loadfromXml = control1 == null;
            // DefaultSelection "2" takes defaults from every row of a named DataSet query, reading
            // the column named in DataSetValue; "1" takes fixed LableFields values; any other
            // value gives no defaults. All defaults are lowercased so the matching below ignores
            // case.
            if (DefaultSelection == "2")
            {
                var data = item.Elements("DefaultFields").FirstOrDefault(dat => dat.Attribute("Dataset").Value == "True");
                string DataSetName = data.Element("DataSetValues").Element("DataSetName").Value;
                string value = data.Element("DataSetValues").Element("DataSetValue").Value;
                // First throws when no DataSet carries the requested name.
                string query = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == (DataSetName)).Element("Query").Value;
                ParamaterSqlRun runquery = new ParamaterSqlRun();
                DataTable dt = runquery.RunQuery(false, query);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Column names are stored with "_7_" in place of spaces, the same
                        // substitution the field lookups use, so it is undone before the row is
                        // indexed.
                        object item1 = row[value.Replace("_7_", " ")];
                        defaultvalues.Add(item1.ToString().ToLower());
                    }
                }
            }
            else if (DefaultSelection == "1")
            {
                var data = item.Elements("DefaultFields").FirstOrDefault(dat => dat.Attribute("Dataset").Value == "False").Elements("LableFields");
                if (data.Count() > 0)
                {
                    foreach (XElement defele in data)
                    {
                        defaultvalues.Add(defele.Attribute("Value").Value.ToLower());
                    }
                }
            }
            
            switch (DataType)
            {
                case "System.DateTime":
                case "Date/Time":
                    DateTimePicker dateControl = (control1 == null) ? new DateTimePicker() : (DateTimePicker)control1;
                    dateControl.Format = DateTimePickerFormat.Custom;
                    dateControl.CustomFormat = "dd-MM-yyyy";
                    // A date uses only the first default, only if it parses as a date, and only on
                    // a newly created picker.
                    if (defaultvalues.Count > 0)
                    {
                        if (Helper.IsDate(defaultvalues[0]) && control1 == null)
                        {
                            dateControl.Value = Convert.ToDateTime(defaultvalues[0]);
                        }
                    }
                    control = dateControl;
                    break;
                default:
                    if (availableSelection == "0")
                    {
                        control = (control1 == null) ? new TextBox() : (TextBox)control1;
                        if ((defaultvalues.Count > 0) && control1 == null)
                            control.Text = defaultvalues[0];
                        break;
                    }
                    else
                    {
                        // A reused list keeps its items and selection; only its size is reset, and
                        // its width is set to 200 further down anyway.
                        if (control1 != null)
                        {
                            control = control1;
                            control.Height = 100;
                            control.Width = 50;
                            break;
                        }
                        Control listcontrol = null;
                        if (allowMultiple) listcontrol = (control1 == null) ? (Control)new ListBox() : (ListBox)control1;
                        else
                            listcontrol = (control1 == null) ? (Control)new ComboBox() : (ComboBox)control1;

                        //begin to fill the control list 
                        listcontrol.Height = 100;
                        listcontrol.Width = 50;
                        int pos = 0;
                        // Items are MainData objects shown by Name and identified by Value;
                        // SelectedIndex -1 starts the list with nothing selected.
                        if ((allowMultiple))
                        {
                            ((ListBox)listcontrol).ValueMember = "Value";
                            ((ListBox)listcontrol).DisplayMember = "Name";
                            ((ListBox)listcontrol).SelectionMode = SelectionMode.MultiSimple; ;
                            ((ListBox)listcontrol).SelectedIndex = -1;
                        }
                        else
                        {
                            ((ComboBox)listcontrol).ValueMember = "Value";
                            ((ComboBox)listcontrol).DisplayMember = "Name";
                            ((ComboBox)listcontrol).SelectedIndex = -1;
                        }

                        if (availableSelection == "1")
                        {
                            var data1 = item.Elements("AvaiableFields").FirstOrDefault(dat => dat.Attribute("Dataset").Value == "False");
                            if (data1 != null)
                            {
                                foreach (XElement element in data1.Elements("LableFields"))
                                {
                                    MainData maindata = new MainData(element.Attribute("Value").Value, element.Attribute("Label").Value);
                                    if (allowMultiple) ((ListBox)listcontrol).Items.Add(maindata);
                                    else
                                        ((ComboBox)listcontrol).Items.Add(maindata);
                                    // Each item whose Value matches a default is selected. In a
                                    // MultiSimple list box each SelectedIndex assignment adds to
                                    // the selection, so several defaults stay selected; in a combo
                                    // box the last match wins.
                                    if (defaultvalues.Contains(maindata.Value.ToLower()))
                                    {
                                        if (allowMultiple) ((ListBox)listcontrol).SelectedIndex = pos;
                                        else
                                            ((ComboBox)listcontrol).SelectedIndex = pos;
                                    }
                                    pos++;
                                }
                            }

                        }
                        else
                        {
                            // Any AvailableSelection other than "0" or "1" fills the list from a
                            // named DataSet query, using one column for values and another for
                            // labels.
                            var data1 = item.Elements("AvaiableFields").FirstOrDefault(dat => dat.Attribute("Dataset").Value == "True");
                            if (data1 != null)
                            {
                                string DataSetName = data1.Element("DataSetValues").Element("DataSetName").Value;
                                string value = data1.Element("DataSetValues").Element("DataSetValue").Value;
                                string label = data1.Element("DataSetValues").Element("DataSetLabel").Value;
                                string query = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == (DataSetName)).Element("Query").Value;
                                ParamaterSqlRun runquery = new ParamaterSqlRun();
                                DataTable dt = runquery.RunQuery(false, query);
                                if (dt != null)
                                {
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        object item1 = row[value.Replace("_7_", " ")];
                                        object item2 = row[label.Replace("_7_", " ")];
                                        MainData maindata = new MainData(item1.ToString(), item2.ToString());
                                        if (allowMultiple) ((ListBox)listcontrol).Items.Add(maindata);
                                        else
                                            ((ComboBox)listcontrol).Items.Add(maindata);
                                        if (defaultvalues.Contains(item1.ToString().ToLower()))
                                        {
                                            if (allowMultiple) ((ListBox)listcontrol).SelectedIndex = pos;
                                            else
                                                ((ComboBox)listcontrol).SelectedIndex = pos;
                                        }
                                        pos++;
                                    }
                                }
                            }
                        }

                        control = listcontrol;
                        break;
                    }

            }
            // AddControl runs before the name is assigned: a new control still has an empty name
            // and is added, while a reused one is already listed under its name and is not added
            // twice. The tag is always a fresh ControlProperty, and IsNew tells callers whether
            // this call created the control.
            ControlProperty property = new ControlProperty();
            property.IsNew = loadfromXml;
            property.Name = Name;
            property.DataType = DataType;
            property.AllowEmpty = allowBlank;
            AddControl(control);
            control.Tag = property;
            control.Width = 200;
            control.Name = ControlName;

            return control;
        }

        /// <summary>
        /// Rebuilds the parameter panel from every Parameter element in xmlFile, one row each plus
        /// a second "To" row for ranged elements. A row holds a right-aligned caption, the input
        /// from GetControl and, in the third column, a remove button for elements whose name starts
        /// with "Dynamic" or an IsNull box for nullable pickers. rowIndex ends as the number of
        /// rows used. An error is shown and stops the rebuild at the failing element.
        /// </summary>
        private void ParametersAdd()
        {
            try
            {
                // Clearing only detaches the controls from the panel; they stay in enteredValue
                // for reuse.
                tableLayoutPanel1.Controls.Clear();
                rowIndex = 0;

                // Descendants finds Parameter elements at any depth, including the Dynamic ones
                // UpdateParams appends under Data.
                var query = from c in xmlFile.Descendants("Parameter")
                            select c;
                int i = 0;
                foreach (XElement item in query)
                {
                    // The check runs before each element, so the exception comes once rowIndex has
                    // passed 10; ranged parameters take two rows each.
                    if (rowIndex > 10) throw new ApplicationException("You can max have 10 parameters");
                    i++;
                    string caption = item.Attribute("Name").Value;
                    Label label1 = new Label();
                    label1.Dock = DockStyle.Right;
                    label1.Width = 200;
                    label1.TextAlign = ContentAlignment.MiddleRight;
                    XElement tableField = item.Element("TableField");
                    bool isRange = false;
                    // The TableField text is an index into the field list, or -1 for an element
                    // tied to no field.
                    int fieldIndex = int.Parse(tableField.Value);
                    bool noField = fieldIndex == -1;
                    if (tableField.Attribute("Ranged") != null)
                        isRange = tableField.Attribute("Ranged").Value.ToLower().Equals("true");
                    if (tableField.Attribute("Name") != null)
                        label1.Text = tableField.Attribute("Name").Value + (isRange ? " From:" : ":");

                    string dataType = tableField.Attribute("DataType").Value;

                    List<MainData> items = XmlBuilder.Instance().Fieldlist;

                    // An index past the end of the field list skips the element without any
                    // message.
                    if (noField || fieldIndex < items.Count)
                    {
                        // For a field, the type and name come from its list entry. An element tied
                        // to no field uses its DataType attribute and "@" plus its own Name, so
                        // Name "FromDate" becomes "@FromDate", which ValidateForm then passes as a
                        // procedure argument.
                        string selected = !noField ? items[fieldIndex].Value : dataType;
                        string LocalName = (fieldIndex >= 0) ? items[fieldIndex].Name : "@" + item.Attribute("Name").Value;
                        Panel panel = new Panel();
                        Control locontrol = null;
                        Control control = GetControl(item, selected, LocalName, "");
                        // Nullable pickers get an IsNull box that holds the picker in its Tag. A
                        // newly created picker starts checked and disabled; a reused one gets a
                        // box that matches whether the picker is enabled now.
                        if (((ControlProperty)control.Tag).AllowEmpty && control is DateTimePicker)
                        {
                            CheckBox cbx = new CheckBox();
                            cbx.Name = "Cbox" + control.Name;
                            cbx.Text = "IsNull";
                            cbx.Tag = control;
                            if (((ControlProperty)control.Tag).IsNew)
                            {
                                cbx.Checked = true;
                                control.Enabled = !cbx.Checked;
                            }
                            else
                                cbx.Checked = !control.Enabled;
                            cbx.CheckedChanged += new EventHandler(chbox_CheckedChanged);
                            locontrol = cbx;
                        }
                        int ControlHeigth = 30;
                        panel.Height = ControlHeigth;
                        control.Height = ControlHeigth;
                        Button button = new Button();
                        // The button shows the first image of imageList1 and keeps the field name
                        // in Tag, so Btn_Click knows which entry of Params to remove.
                        button.Image = imageList1.Images[0];
                        button.Tag = LocalName;
                        button.Name = "Flexbtn_" + i.ToString();
                        button.Click += new EventHandler(Btn_Click);
                        button.Height = ControlHeigth;
                        tableLayoutPanel1.Controls.Add(label1, 0, rowIndex);
                        tableLayoutPanel1.Controls.Add(control, 1, rowIndex);
                        if (caption.StartsWith("Dynamic"))
                            tableLayoutPanel1.Controls.Add(button, 2, rowIndex);
                        if (locontrol != null)
                            tableLayoutPanel1.Controls.Add(locontrol, 2, rowIndex);

                        // Every used row is fixed to the same 30-pixel height given to its
                        // controls.
                        tableLayoutPanel1.RowStyles[rowIndex].Height = ControlHeigth;
                        rowIndex++;
                        if (isRange)
                        {
                            label1 = new Label();
                            label1.TextAlign = ContentAlignment.MiddleRight;
                            label1.Width = 200;
                            label1.Dock = DockStyle.Right;
                            label1.Text = tableField.Attribute("Name").Value + (isRange ? " To:" : ":");
                            // The "To" input gets UniqueID "_1" and a name ending in "_1", which
                            // makes it a separate control that CreateHelpQuery pairs with the
                            // "From" picker instead of handling it on its own.
                            control = GetControl(item, selected, LocalName + "_1", "_1");
                            tableLayoutPanel1.Controls.Add(label1, 0, rowIndex);
                            tableLayoutPanel1.Controls.Add(control, 1, rowIndex);
                            rowIndex++;
                        }

                    }
                }
            }
            catch (ApplicationException e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// After confirmation, removes the field from Params and regenerates all dynamic
        /// parameters; UpdateParams then also drops the field's input from enteredValue.
        /// </summary>
        private void Btn_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            if (MessageBox.Show("Are you sure you want to remove the parameter (" + btn.Tag.ToString() + ")",
                "Remove Parameter", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                Params.Remove(btn.Tag.ToString());
                UpdateParams();
            }



        }

        /// <summary>
        /// Keeps the picker disabled while IsNull is checked; ValidateForm turns a disabled
        /// Date/Time input into null, and templates save the enabled state.
        /// </summary>
        private void chbox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cbox = sender as CheckBox;
            Control parent = cbox.Tag as Control;
            if (cbox.Checked)
            {
                parent.Enabled = false;
            }
            else
                parent.Enabled = true;
        }

        private void add_LostFocus(object sender, EventArgs e)
        {
            Control control = sender as Control;
        }

        /// <summary>
        /// Adds a control to enteredValue unless one with the same name is already there.
        /// </summary>
        private void AddControl(Control myobject)
        {
            string name = myobject.Name;
            Control item = enteredValue.FirstOrDefault(cont => cont.Name == name);
            if (item == null)
            {
                enteredValue.Add(myobject);
            }
        }
        /// <summary>
        /// The order matters: the definition must be parsed into xmlFile and XmlBuilder before
        /// ParametersAdd reads both, and docname must be set before loadData filters template files
        /// by it. Any failure is shown, with a substitute text when the message contains a specific
        /// Excel error phrase, and the layout, isLoaded and the timer are still set afterwards.
        /// </summary>
        private void ShowReport_Load(object sender, EventArgs e)
        {
            try
            {

                toolTip1.ShowAlways = true;

                btnExcelData.Visible = true;
                toolTip1.SetToolTip(this.btnShortcut, "You can add the dataset into the Zalnelia Ribbon menu and run it");
                toolTip1.SetToolTip(this.btnExcelData, "You can add the dataset into the Excel Data Connection and run it directly from Excel");
                string msg = "Select fields by clicking from the availbale fields then click on (>) button";
                // Runs before isLoaded is set, so chkQuickList_CheckedChanged ignores this
                // assignment.
                chkQuickList.Checked = Settings.Default.ShortCuts.Contains(Reportpath);
                // Keeps the text after the last slash or backslash and removes ".xml", so
                // "reports\Sales.xml" gives "Sales".
                DataReportName = Reportpath.Substring(Reportpath.LastIndexOfAny(new[] { '\\', '/' }) + 1).Replace(".xml", "");
                this.Text = DataReportName;
                lblHint.Text = string.Format(msg, "("+DataReportName+")");
                if (Settings.Default.CompanyName == "Demo")
                    this.Text += " This is a demo version only for partners";
                excelApp = ExcelApp.GetExcelApplication();

                xmlFile = XDocument.Load(Reportpath);
                XmlBuilder xmlb = XmlBuilder.Instance();
                xmlb.Init(Reportpath);

                // A copy of the filtered field list is bound to the list box, shown by Name with
                // Value as its value.
                cbMasterBase.DataSource = xmlb.Filteredlist.ToList();
                cbMasterBase.DisplayMember = "Name";
                cbMasterBase.ValueMember = "Value";

                MainQuery = xmlb.MainQuery;
                ParametersAdd();
                docname = Reportpath.Substring(Reportpath.LastIndexOfAny(new[] { '\\', '/' }) + 1).Replace(".xml", "") + "_";
                loadData("");
                // A QueryBuilder over the base query is in place before the first CreateQ call.
                QueryBuilder bld = new QueryBuilder(MainQuery);
                Qread = bld;
            }
            catch (Exception exp)
            {
                string message = exp.Message;
                // IndexOf greater than 0 requires the phrase to appear after the first character
                // of the message.
                if (exp.Message.IndexOf("attached to the system is not functioning") > 0)
                {
                    message = "Cannot open View, Please close ALL open windows and open again";
                }
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            ResizeMe();
            isLoaded = true;
            // Starts the one-shot timer, so timer1_Tick applies TempName once the form is shown.
            timer1.Enabled = true;
        }
        /// <summary>
        /// lstSelected holds plain field-name strings, not MainData, so names are compared and
        /// fields already chosen are skipped.
        /// </summary>
        private void AddtoSelection(MainData md)
        {
            bool Selected = false;
            foreach (string str in lstSelected.Items)
            {
                if (str == md.Name)
                {
                    Selected = true;
                    break;
                }
            }
            if (!Selected)
            {
                lstSelected.Items.Add(md.Name);
            }
        }
        /// <summary>
        /// Clears the left list's selection by passing through None, then assigns SelectedIndex for
        /// every item; in MultiSimple mode each assignment adds to the selection, so all fields are
        /// selected before they are copied.
        /// </summary>
        private void btnRightAll_Click(object sender, EventArgs e)
        {
            cbMasterBase.SelectionMode = SelectionMode.None;
            cbMasterBase.SelectionMode = SelectionMode.MultiSimple;

            for (int i = 0; i < cbMasterBase.Items.Count; i++)
            {
                cbMasterBase.SelectedIndex = i;
            }

            addToRight();
        }
        private void btnRight_Click(object sender, EventArgs e)
        {
            addToRight();

        }

        /// <summary>
        /// Copies every selected field to the right list in the left list's order; duplicates are
        /// skipped and the left selection is kept.
        /// </summary>
        private void addToRight()
        {
            lblHint.Text = "Select/unselect a field from selected fields to create parameters or to reorder by clicking Up and Down buttons";
            foreach (MainData md in cbMasterBase.SelectedItems)
            {
                AddtoSelection(md);
            }
        }

        /// <summary>
        /// Resets the left selection, empties the chosen-field and group lists, forgets Dynamic
        /// inputs and regenerates parameters. Params keeps its entries, so the rebuild recreates
        /// those dynamic rows with new, empty inputs.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            cbMasterBase.SelectionMode = SelectionMode.None;
            cbMasterBase.SelectionMode = SelectionMode.MultiSimple; 
            lstSelected.Items.Clear();
            combosum.Items.Clear();
            enteredValue.RemoveAll(val => val.Name.StartsWith("Dynamic"));
            UpdateParams();
        }
        /// <summary>
        /// Removes the field at SelectedIndex and its entry in the group list, then selects the
        /// item now at that index, or the new last item when the removed one was last. Nothing
        /// happens when no field is selected.
        /// </summary>
        private void RemoveFromRight()
        {
            if (lstSelected.SelectedIndex > -1)
            {
                int index = lstSelected.SelectedIndex;
                // The loop stops right after the removal, so the collection is not enumerated
                // after it changes.
                foreach (object sel in combosum.Items)
                {
                    if (sel.ToString() == lstSelected.SelectedItem.ToString())
                    {
                        combosum.Items.Remove(sel);
                        break;
                    }
                }
                lstSelected.Items.RemoveAt(index);
                if (index < lstSelected.Items.Count)
                    lstSelected.SelectedIndex = index;
                else if (lstSelected.Items.Count - 1 >= 0) lstSelected.SelectedIndex = lstSelected.Items.Count - 1;


            }
        }
        private void btnLeft_Click(object sender, EventArgs e)
        {
            RemoveFromRight();
        }

        /// <summary>
        /// Refills the template combo box with "Select" followed by this report's templates from
        /// the private folder, and selects the one named txt, or "Select" when none matches. The
        /// docname prefix is cut off, so "Sales_Monthly.lre" is listed as "Monthly". Setting
        /// SelectedIndex fires cmbReport_SelectedIndexChanged, which applies the chosen template.
        /// </summary>
        private void loadData(string txt)
        {
            string path = Settings.Default.PrivateFolder + "\\";
            string[] templates = Directory.GetFiles(path);

            cmbReport.Items.Clear();
            cmbReport.Items.Add("Select");
            int ktr = 1;
            int indx = 0;
            // The folder filter tests the extension and looks for docname anywhere after the start
            // of the full path; the exact prefix check on the file name follows.
            foreach (string template in templates.Where(lst => lst.EndsWith("lre") && lst.IndexOf(docname) > 0))
            {
                string item = template.Substring(template.LastIndexOfAny(new[] { '\\', '/' }) + 1).Replace(".lre", "");
                if (!item.StartsWith(docname)) continue;

                item = item.Replace(docname, "");
                if (item == txt)
                    indx = ktr;
                cmbReport.Items.Add(item);

                ktr++;
            }
            cmbReport.SelectedIndex = indx;
        }
        /// <summary>
        /// True when a selected item of lstSelected has the same string form as Item.
        /// </summary>
        bool IsSelected(string Item)
        {
            bool retVal = false;
            foreach (object obj in lstSelected.SelectedItems)
            {
                if (Item.ToString() == obj.ToString())
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the current state to an .lre XML file named from docname and the typed name.
        /// SavedReport holds Fileds with one Filed per chosen field and whether it was selected,
        /// Parameters with one entry per input in enteredValue giving value, full type name,
        /// control name and enabled state, and GroupBy with one GROUP per group field and an
        /// IsIselected flag of "1" or "0". Reusing an existing name overwrites the file.
        /// </summary>
        private void SaveTemplate()
        {
            try
            {
                bool isok = true;
                foreach (var report in cmbReport.Items)
                {
                    if (ttReportName.Text == report.ToString())
                    {
                        isok = false;
                        break;
                    }
                }
                if (isok)
                {
                    // License limits apply only to new names, and the count includes the "Select"
                    // entry: Bronze is stopped at three entries, that is two saved templates, and
                    // Silver at eleven, that is ten.
                    if ((Parent.LicenseType() == LicenseType.Bronze && cmbReport.Items.Count > 2)
                        ||
                        (Parent.LicenseType() == LicenseType.Silver && cmbReport.Items.Count > 10)
                        )
                    {
                        string arguments = Parent.LicenseType() == LicenseType.Bronze ? "2" : "10";
                        string message = "In {0} version you can save max {1} userdefined reports. Upgrade ?";
                        if (MessageBox.Show(string.Format(message, Parent.LicenseType().ToString(), arguments), "Upgrade", MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                             == DialogResult.Yes)
                        {
                            System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
                        }
                        return;
                    }
                }
                List<string> selected = new List<string>();
                var sel = new XDocument();
                XElement root = new XElement("SavedReport");
                sel.Add(root);

                foreach (object obj in lstSelected.SelectedItems)
                {
                    selected.Add(obj.ToString());
                }

                // The element names Fileds and Filed are read back with the same spelling by
                // cmbReport_SelectedIndexChanged, so both places must change together.
                XElement fields = new XElement("Fileds");
                foreach (var obj in lstSelected.Items)
                {
                    XElement q1 = new XElement("Filed");
                    XAttribute xatr = new XAttribute("Name", obj.ToString());
                    q1.Add(xatr);
                    XAttribute xatr1 = new XAttribute("Value", (selected.Contains(obj.ToString()).ToString()));
                    q1.Add(xatr1);
                    fields.Add(q1);
                }

                root.Add(fields);

                XElement dynamic = new XElement("Parameters");
                foreach (Control item in enteredValue)
                {
                    var q1 = new XElement("Parameter");
                    var controlType = item.GetType().ToString();
                    string Value = "";
                    // Switching on the full type name handles only these exact types; any other
                    // type saves an empty value.
                    switch (controlType)
                    {
                        case "System.Windows.Forms.DateTimePicker":
                            Value = ((DateTimePicker)item).Value.ToShortDateString();
                            break;
                        case "System.Windows.Forms.TextBox":
                            Value = ((TextBox)item).Text;
                            break;
                        case "System.Windows.Forms.ComboBox":
                            if (((ComboBox)item).SelectedItem is MainData)
                                Value = (((ComboBox)item).SelectedItem as MainData).Value;
                            break;
                        case "System.Windows.Forms.ListBox":
                            foreach (MainData md in ((ListBox)item).SelectedItems)
                            {
                                // A list box saves every selected Value followed by a comma, e.g.
                                // "A,B,"; the loader splits on commas, and the empty last piece
                                // matches nothing.
                                Value += md.Value + ",";
                            }
                            break;
                        default:
                            break;

                    }
                    XAttribute val = new XAttribute("Value", Value);
                    XAttribute val2 = new XAttribute("ControlType", controlType);
                    XAttribute val3 = new XAttribute("Name", item.Name);
                    XAttribute val4 = new XAttribute("IsEnabled", item.Enabled);

                    q1.Add(val);
                    q1.Add(val2);
                    q1.Add(val3);
                    q1.Add(val4);
                    dynamic.Add(q1);
                }
                root.Add(dynamic);


                XElement sumfields = new XElement("GroupBy");
                for (int i = 0; i < combosum.Items.Count; i++)
                {
                    object obj = combosum.Items[i];
                    XElement group = new XElement("GROUP");
                    group.Value = obj.ToString();
                    bool isIselected = combosum.SelectedItems.Contains(obj);
                    XAttribute atr = new XAttribute("IsIselected", isIselected ? "1" : "0");
                    group.Add(atr);
                    sumfields.Add(group);
                }
                root.Add(sumfields);

                // With docname "Sales_" and the name "Monthly" this gives
                // PrivateFolder\Sales_Monthly.lre.
                string pathtotemplate = Settings.Default.PrivateFolder + "\\" + docname + ttReportName.Text + ".lre";
                sel.Save(pathtotemplate);
                MessageBox.Show("Template Saved and can be selected in TemplateList", "Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reloading the list with the new name selects it, which applies the template to
                // the form again.
                loadData(ttReportName.Text);
            }
            catch (ApplicationException exp)
            {
                MessageBox.Show(exp.Message, "Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "System Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Requires a name and valid inputs before saving; when the form was opened for a fixed
        /// template, the template's shortcut query is rebuilt as well.
        /// </summary>
        private void Savetm_Click(object sender, EventArgs e)
        {
            if (ttReportName.Text.Length == 0)
            {
                ttReportName.Focus();
                MessageBox.Show("Enter the Custom Fields Name", "Missing field", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                if (!ValidateForm()) return;
                SaveTemplate();
                if (!string.IsNullOrEmpty(TempName))
                    UpdateShortCut();
            }
        }

        /// <summary>
        /// Index 0, "Select", disables the shortcut, delete and send buttons and clears ReportPath.
        /// Any other index loads that .lre file and restores it onto the form: the chosen fields
        /// and their selection, the group fields, and parameter values matched to inputs by control
        /// name. loading is set meanwhile so the lstSelected handler stays idle, and the definition
        /// is reloaded so field names can be checked against it.
        /// </summary>
        private void cmbReport_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnShortcut.Enabled = cmbReport.SelectedIndex != 0;
            btnDeleteTemplate.Enabled = cmbReport.SelectedIndex != 0;
            btnSend.Enabled = cmbReport.SelectedIndex != 0;
            ReportPath = "";
            if (cmbReport.SelectedIndex != 0)
            {
                loading = true;
                ttReportName.Text = cmbReport.SelectedItem.ToString();
                ReportPath = Settings.Default.PrivateFolder + "\\" + docname + ttReportName.Text + ".lre";
                XDocument template = XDocument.Load(ReportPath);
                lstSelected.Items.Clear();
                lstSelected.SelectionMode = SelectionMode.None;
                lstSelected.SelectionMode = SelectionMode.MultiSimple;
                int ktr = 0;
                xmlFile = XDocument.Load(Reportpath);

                var query = from c in xmlFile.Descendants("DataFields")
                            select c;
                foreach (var qua in template.Descendants("Fileds").Elements("Filed"))
                {
                    var selitem = qua.Attribute("Name").Value.ToString();
                    var selva = qua.Attribute("Value").Value.ToString();

                    // Fields no longer present in the definition are dropped; names are compared
                    // after spaces are replaced with "_7_", the form used for element names.
                    var name = query.Elements()
                               .FirstOrDefault(dat => dat.Name.LocalName.Equals(selitem.Replace(" ", "_7_")));

                    if (name == null) continue;
                    lstSelected.Items.Add(selitem);
                    // In MultiSimple mode each assignment adds a selection, so every field saved
                    // as selected is selected again.
                    if (selva.Equals("True"))
                        lstSelected.SelectedIndex = ktr;
                    ktr++;

                }
                combosum.Items.Clear();
                foreach (var qua in template.Descendants("GroupBy").Elements("GROUP"))
                {
                    var combocontrol = qua.Value;
                    bool isSelected = qua.Attribute("IsIselected").Value == "1";
                    int item = combosum.Items.Add(combocontrol);
                    if (isSelected) combosum.SelectedIndex = item;
                        

                }
                foreach (var qua in template.Descendants("Parameters").Elements("Parameter"))
                {
                    var Name = qua.Attribute("Name").Value.ToString();
                    var Value = qua.Attribute("Value").Value.ToString();
                    var controlType = qua.Attribute("ControlType").Value.ToString();
                    // A saved value goes to the existing input with the same name, handled by that
                    // input's real type rather than the saved one. A name with no input yet gets a
                    // new control of the saved type, which is added to enteredValue and later
                    // reused by GetControl.
                    Control item = enteredValue
                     .FirstOrDefault(dat => dat.Name == Name);
                    bool controlExists = true;
                    if (item == null)
                    {
                        controlExists = false;
                    }
                    else
                        controlType = item.GetType().ToString();
                    switch (controlType)
                    {
                        // Dates are parsed in the current Danish culture, the same format
                        // SaveTemplate wrote them in.
                        case "System.Windows.Forms.DateTimePicker":
                            if (!controlExists) item = new DateTimePicker();
                            ((DateTimePicker)item).Format = DateTimePickerFormat.Custom;
                            ((DateTimePicker)item).CustomFormat = "dd-MM-yyyy";
                            ((DateTimePicker)item).Value = Convert.ToDateTime(Value);
                            break;
                        case "System.Windows.Forms.TextBox":
                            if (!controlExists) item = new TextBox();
                            ((TextBox)item).Text = Value;
                            break;
                        case "System.Windows.Forms.ComboBox":
                            // A newly created combo box has no items, so no saved value can be
                            // selected in it.
                            if (!controlExists) item = new ComboBox();
                            int i = -1;
                            foreach (MainData mdata in ((ComboBox)item).Items)
                            {
                                i++;
                                if (mdata.Value.ToLower() == Value.ToLower())
                                {
                                    ((ComboBox)item).SelectedIndex = i;
                                    break;
                                }
                            }

                            break;
                        case "System.Windows.Forms.ListBox":
                            if (!controlExists) item = new ListBox();
                            // The selection is reset first, then every item whose Value equals one
                            // of the saved values, ignoring case, is added.
                            var vals = Value.Split(',');
                            ((ListBox)item).SelectionMode = SelectionMode.None;
                            ((ListBox)item).SelectionMode = SelectionMode.MultiSimple;
                            for (int i1 = 0; i1 < ((ListBox)item).Items.Count; ++i1)
                            {
                                MainData eitem = ((ListBox)item).Items[i1] as MainData;
                                if (eitem.Value.Length > 0 && vals.Any(val => val.ToLower() == eitem.Value.ToLower()))
                                {
                                    ((ListBox)item).SelectedIndex = i1;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    // Without an IsEnabled attribute the control keeps its current enabled state.
                    if (qua.Attribute("IsEnabled") != null)
                        item.Enabled = qua.Attribute("IsEnabled").Value.ToString().ToLower().Equals("true");
                    if (!controlExists)
                    {
                        item.Name = Name;
                        enteredValue.Add(item);
                    }
                }
                // Turns the restored field selection into dynamic parameters and rebuilds the
                // panel, where the restored inputs are reused by name.
                updateParameters();
                loading = false;
            }
        }

        /// <summary>
        /// Deletes through the owner, passing the template name and the form title, then reloads
        /// the list with "Select" chosen.
        /// </summary>
        private void btnDeleteTemplate_Click(object sender, EventArgs e)
        {
            if (cmbReport.SelectedIndex != 0)
            {
                ttReportName.Text = cmbReport.SelectedItem.ToString();
                Parent.DeleteTemplate(ttReportName.Text, this.Text,true);
                loadData("");
            }
        }
        /// <summary>
        /// Plain-query path; Preview only decides the query type in CreateQueryString.
        /// </summary>
        string RunTextCommand(bool Preview = true)
        {
            string SQLCommand = CreateQueryString(Preview);

            return SQLCommand;
        }
        string RunSpCommand(bool Preview = true)
        {
            StringBuilder sql = new StringBuilder();
            // Set before the query is built, so CreateQ selects from the table variable instead of
            // the definition's base query; the new value stays in MainQuery for later calls too.
            MainQuery = "select * from @tablevar1";
            XmlBuilder builder = XmlBuilder.Instance();
            sql.AppendLine(builder.DataSource);
            sql.AppendLine();
            sql.AppendLine("insert into @tablevar1");
            sql.Append("exec " + builder.StoreProcedure + " ");
            string arguments = "";
            foreach (SpParameterList item in builder.ParamList)
            {
                // Single requires exactly one ParamList entry with this name; an empty value falls
                // back to the builder's own ParamValue.
                string value = ParamList.Single(pa => pa.ParamName == item.ParamName).ParamValue;
                if (value.Length == 0) value = item.ParamValue;
                // Numbers, empty numbers and the literal null are written bare and lowercased. A
                // non-empty Date/Time becomes a quoted year-month-day string with month and day
                // zero-padded, so month 3 becomes "03". Everything else, empty dates included, is
                // quoted with single quotes doubled, so it's becomes 'it''s'. Each argument ends
                // with a comma.
                if ((item.ParamType.Equals("Number") && (value.Length == 0 || Helper.IsNumeric(value))) || value.ToLower() == "null") arguments += value.ToLower() + ",";
                else if (item.ParamType.Equals("Date/Time") && value.Length>0)
                {
                    var date = Convert.ToDateTime(value);
                    value = date.Year.ToString() + ((date.Month>9)?date.Month.ToString():"0"+date.Month.ToString()) 
                            + ((date.Day > 9) ? date.Day.ToString()  : "0" + date.Day.ToString());
                        arguments += "'" + value + "',";
                }
                else arguments += "'" + value.Replace("'", "''") + "',";
            }
            // Drops the trailing comma; a procedure with no parameters leaves the argument list
            // empty.
            if (arguments.Length > 0)
                arguments = arguments.Substring(0, arguments.Length - 1);
            sql.Append(arguments + ";");
            sql.AppendLine();
            sql.AppendLine();
            string csQuery = CreateQueryString(Preview);
            sql.AppendLine(csQuery + ";");

            return sql.ToString();
        }
        /// <summary>
        /// Builds the query in preview mode and shows its rows in the grid. The reader flag is the
        /// opposite of UseConncetionString: the SqlCommand reader goes with connection details
        /// built from separate settings, the OLE DB reader with a stored connection string.
        /// </summary>
        private void btnPreview_Click(object sender, EventArgs e)
        {


            if (ValidateForm())
            {
                string SQLCommand = "";
                XmlBuilder builder = XmlBuilder.Instance();
                if (builder.IsStoreProcedure)
                {
                    SQLCommand = RunSpCommand(true);
                }
                else
                {
                    SQLCommand = RunTextCommand(true);
                }
                ImportSql(SQLCommand, !Settings.Default.UseConncetionString);
            }
        }

        /// <summary>
        /// Finds the first field in the field list with this Name and reports its index through
        /// pos. Its Value maps to "System.Int" when it contains "Int" after the first character,
        /// "System.DateTime" for "Date", and "System.String" otherwise. An unknown name returns an
        /// empty string and leaves pos unchanged.
        /// </summary>
        string GetFieldType(string Name, ref int pos)
        {
            List<MainData> items = XmlBuilder.Instance().Fieldlist;
            string retVal = "";
            for (var i = 0; i < items.Count; i++)
            {
                MainData data = items[i];
                if (data.Name.Equals(Name))
                {
                    retVal = "System.String";
                    if (data.Value.IndexOf("Int") > 0)
                    {
                        retVal = "System.Int";
                    }
                    else
                        if (data.Value.IndexOf("Date") > 0) retVal = "System.DateTime";


                    pos = i;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Regenerates dynamic parameters from Params: the definition is reloaded, a Parameter
        /// named Dynamic_1, Dynamic_2 and so on is appended under Data for each field that still
        /// exists, Dynamic inputs that match none of the new names are dropped from enteredValue,
        /// and the panel is rebuilt. Numbering follows list position, so removing a field renumbers
        /// the ones after it, and their inputs are matched by the new names.
        /// </summary>
        private void UpdateParams()
        {
            OleQuery = "";
            xmlFile = XDocument.Load(Reportpath);
            XElement root = xmlFile.Element("Data");
            int i = 1;
            List<string> created = new List<string>();

            foreach (string param in Params)
            {
                var query = from c in xmlFile.Descendants("DataFields")
                            select c;
                var name = query.Elements()
                    .FirstOrDefault(dat => dat.Name.LocalName.Equals(param.Replace(" ", "_7_")));
                // A field missing from DataFields is skipped without using up a number.
                if (name == null) continue;
                XElement param1 = new XElement("Parameter");
                string tm = "Dynamic_" + i.ToString();
                XAttribute atrname = new XAttribute("Name", tm);
                param1.Add(atrname);
                created.Add(tm);


                // AvailableSelection "0" makes GetControl create a text box, or a picker for date
                // types; DefaultSelection "0" means no defaults.
                atrname = new XAttribute("AvailableSelection", "0");
                param1.Add(atrname);
                atrname = new XAttribute("DefaultSelection", "0");
                param1.Add(atrname);

                int valpos = 0;
                GetFieldType(param, ref valpos);

                // The TableField text is the field's index in the field list, which ParametersAdd
                // uses to look up its name and type.
                XElement element = new XElement("TableField", valpos.ToString());
                atrname = new XAttribute("Name", param);
                element.Add(atrname);
                // DateTime fields become ranges with From and To rows and must not be left blank;
                // other fields may stay empty.
                atrname = new XAttribute("Ranged", name.Value.EndsWith("DateTime") ? "True" : "False");
                element.Add(atrname);
                param1.Add(element);

                atrname = new XAttribute("DataType", name.Value);
                element.Add(atrname);
                param1.Add(element);

                atrname = new XAttribute("AllowNull", "False");
                element.Add(atrname);
                param1.Add(element);

                atrname = new XAttribute("AllowBlank", name.Value.EndsWith("DateTime") ? "False" : "True");
                element.Add(atrname);
                param1.Add(element);

                atrname = new XAttribute("AllowMultiple", "True");
                element.Add(atrname);
                param1.Add(element);

                root.Add(param1);
                i++;
            }


            bool ok = false;
            // Removes one stale input per pass and scans again until a pass removes nothing.
            // StartsWith counts both inputs of a range as belonging to their Dynamic_N name.
            while (!ok)
            {
                ok = true;
                Control[] items = enteredValue.Where(val => val.Name.StartsWith("Dynamic")).ToArray();
                foreach (Control item in items)
                {
                    if (!created.Any(name => item.Name.StartsWith(name)))
                    {
                        ok = false;
                        enteredValue.Remove(item);
                        break;
                    }
                }
            }
            ParametersAdd();
        }

        /// <summary>
        /// Regenerates the dynamic parameter rows from the current Params list.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            UpdateParams();
        }

        /// <summary>
        /// Moves the field at SelectedIndex up one place by removing and reinserting it, then
        /// selects it at its new index; UpandDown marks the change as a move for the selection
        /// handler. The first item cannot move up.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            if (lstSelected.SelectedIndex > 0)
            {
                UpandDown = true;
                int i = lstSelected.SelectedIndex - 1;
                object obj = lstSelected.Items[lstSelected.SelectedIndex];
                lstSelected.Items.RemoveAt(lstSelected.SelectedIndex);
                lstSelected.Items.Insert(i, obj);
                lstSelected.SelectedIndex = i;
                UpandDown = false;
            }
        }

        /// <summary>
        /// Mirror of btnUp_Click; the last item cannot move down.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            if (lstSelected.SelectedIndex > -1 && lstSelected.SelectedIndex < lstSelected.Items.Count - 1)
            {
                UpandDown = true;
                int i = lstSelected.SelectedIndex + 1;
                object obj = lstSelected.Items[lstSelected.SelectedIndex];
                lstSelected.Items.RemoveAt(lstSelected.SelectedIndex);
                lstSelected.Items.Insert(i, obj);
                lstSelected.SelectedIndex = i;
                UpandDown = false;
            }
        }

        /// <summary>
        /// Only a Gold license may share templates; any other license gets the upgrade prompt. With
        /// a template chosen, opens a MAPI mail dialog with instructions and the template file
        /// attached. The file name must stay unchanged, because loadData lists only files starting
        /// with the report's prefix.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            if (Parent.LicenseType() != LicenseType.Gold)
            {
                string message = "In {0} version you can not share userdefined reports. Upgrade ?";
                if (MessageBox.Show(string.Format(message, Parent.LicenseType().ToString()), "Upgrade", MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                     == DialogResult.Yes)
                {
                    System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
                }
            }
            else
            if (cmbReport.SelectedIndex > 0)
            {
                ttReportName.Text = cmbReport.SelectedItem.ToString();
                string file = Settings.Default.PrivateFolder + "\\" + docname + ttReportName.Text + ".lre";
                // docname with its underscores removed names the view in the instructions.
                string messagetosend =
                    "Hi\n" +
                    "A Please Follow the following steps.\n" +
                    " 1)Save the attached file into a folder. (PLEASE DO NOT RENAME THE FILE).\n" +
                    " 1)Open your Excel and then go to the menu Addins->View. \n" +
                    "3) Double click on the view (" + docname.Replace("_", "") + "). \n" +
                    "4)Click on the Load button. \n" +
                    "5)Here you can import the file in to your Dynamic Excel view.\n\n\n" +
                    " If you can not see the the menu View in Addins, this means that you have not installed the FenraRel Component" +
                    " for Excel 2010, please contact your system adminstrator.\n\nBR";
                MapiMailMessage message = new MapiMailMessage("Userdefined Excel Report for Zalnelia for Excel.", messagetosend);

                message.Files.Add(file);
                message.ShowDialog();
            }
            else
                MessageBox.Show("Please select a userdefined Excel Report from the list", "Userdefined Excel Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Copies a chosen .lre file into the private folder under the same file name, asking
        /// before it overwrites, then refreshes the template list and the dynamic parameters. The
        /// copied file appears in the list only if its name starts with this report's prefix.
        /// </summary>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "ZalneLia Template files|*.lre";
            openFileDialog1.FileName = "";
            // FileName was cleared just before, so a cancelled dialog leaves it empty and nothing
            // else happens.
            openFileDialog1.ShowDialog();
            string fileName = openFileDialog1.FileName;
            if (!fileName.Equals(""))
            {
                string file = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                file = Settings.Default.PrivateFolder + "\\" + file;
                if (File.Exists(file))
                {
                    if (MessageBox.Show("File exists with the same name, Do you want to overwrite ?", "Overwrite ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        System.IO.File.Copy(fileName, file, true);
                }
                else
                    System.IO.File.Copy(fileName, file);
                MessageBox.Show("Template (" + fileName + ") is loaded and is now in the list", "Template Loaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                loadData("");
                updateParameters();
            }

        }

        /// <summary>
        /// Only updates the hint text; the flag check returns early and no further work follows it.
        /// </summary>
        private void lstSelected_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblHint.Text = "Reorder by up/down buttons, make your search params and save the selection or just click on import to excel";
            if (loading || UpandDown) return;
        }
        /// <summary>
        /// Sets the flag that ImportSql resets when a run ends.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            CancelClicked = true;
        }
        bool UpandDown = false;
        bool CancelClicked = false;

        private void cbMasterBase_DoubleClick(object sender, EventArgs e)
        {
            addToRight();
        }

        /// <summary>
        /// Copies the selected chosen fields into the group list, skipping names already there,
        /// then clears the selection and regenerates the dynamic parameters.
        /// </summary>
        private void Add_Click(object sender, EventArgs e)
        {
            List<string> items = new List<string>();
            foreach (object ite in combosum.Items)
            {
                items.Add(ite.ToString());
            }
            foreach (object item in lstSelected.SelectedItems)
            {
                if (!items.Any(it => it == item.ToString()))
                {
                    combosum.Items.Add(item.ToString());
                }

            }
            lstSelected.SelectionMode = SelectionMode.None;
            lstSelected.SelectionMode = SelectionMode.MultiSimple;
            UpdateParams();
        }

        /// <summary>
        /// The selected names are copied first, because removing items while enumerating
        /// SelectedItems would change that collection under the loop.
        /// </summary>
        private void Rmv_Click(object sender, EventArgs e)
        {
            List<string> items = new List<string>();
            foreach (object ite in combosum.SelectedItems)
            {
                items.Add(ite.ToString());
            }
            foreach (string item in items)
            {
                combosum.Items.Remove(item);
            }
        }

        /// <summary>
        /// Lays out controls with fixed margins from the form size. Example: a form 600 pixels high
        /// with a 30-pixel import button puts the duplicate check box and the preview, cancel and
        /// close buttons at top 480, and the grid's bottom edge at 470.
        /// </summary>
        private void ResizeMe()
        {
            dataGridView1.Width = this.Width - 80;
            RemoveDuplicates.Top = btnPreview.Top = btnCancel.Top = btnClose.Top = this.Height - (btnImport.Height + 90);
            dataGridView1.Height = this.Height - (dataGridView1.Top + btnImport.Height + 100);
        }
        private void ShowReport_Resize(object sender, EventArgs e)
        {
            ResizeMe();
        }

        private void alwaysontop_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Validates, then shows the plain query with type 2 in a separate dialog, also when the
        /// definition names a stored procedure.
        /// </summary>
        private void btnShowSql_Click(object sender, EventArgs e)
        {
            if (ValidateForm())
            {
                string SQLCommand = CreateQueryString(false);
                SqlText sqlText = new SqlText
                {
                    SqlQuery = SQLCommand
                };
                sqlText.ShowDialog(this);
            }
        }

        /// <summary>
        /// Reports the new check state for this report to the owner; it is skipped while the form
        /// is still loading.
        /// </summary>
        private void chkQuickList_CheckedChanged(object sender, EventArgs e)
        {
            if (!isLoaded) return;
            Parent.DeletTemplate(Reportpath, chkQuickList.Checked, "Select");
        }


        /// <summary>
        /// Builds the preview query and, if the result is not empty, passes it to UpdateRebonQuery
        /// with the form title, the selected template name and the report path. It reads
        /// cmbReport.SelectedItem, so a template must be selected.
        /// </summary>
        private void UpdateShortCut()
        {
            try
            {
                if (ValidateForm())
                {
                    string SQLCommand = "";
                    XmlBuilder builder = XmlBuilder.Instance();
                    if (builder.IsStoreProcedure)
                    {
                        SQLCommand = RunSpCommand(true);
                    }
                    else
                    {
                        SQLCommand = RunTextCommand(true);
                    }
                    if (SQLCommand.Length > 0)
                    {
                        Parent.UpdateRebonQuery(this.Text,cmbReport.SelectedItem.ToString(), SQLCommand, Reportpath);
                        MessageBox.Show("Template Saved in Custom view on ZalneLia Start Menu", "Save", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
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
        /// Shows a message when "Select" is chosen, then calls UpdateShortCut.
        /// </summary>
        private void btnShortcut_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbReport.SelectedIndex == 0)
                {
                    cmbReport.Focus();
                    throw new ApplicationException("Select a template");
                }
            }

            catch (ApplicationException exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateShortCut();
        }

        /// <summary>
        /// Runs once, 500 milliseconds after load, and switches itself off. TopMost is cleared.
        /// When TempName is set, selecting that template applies it through
        /// cmbReport_SelectedIndexChanged, and the controls for switching, deleting, loading,
        /// importing and naming are disabled.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            TopMost = false;
            timer1.Enabled = false;
            if (!string.IsNullOrEmpty(TempName))
            {



                cmbReport.SelectedItem = TempName;
                btnDeleteTemplate.Enabled = btnLoad.Enabled =
                    btnShortcut.Enabled = btnImport.Enabled = ttReportName.Enabled = cmbReport.Enabled = false;

            }
        }

       

        private void RemoveDuplicates_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void cbMasterBase_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds each selected chosen field to Params once, keeping entries already there, then
        /// regenerates the dynamic parameter rows.
        /// </summary>
        private void updateParameters()
        {
            foreach (object item in lstSelected.SelectedItems)
            {
                if (!Params.Any(st => st == item.ToString())) { Params.Add(item.ToString()); }
            }
            UpdateParams();
        }

        /// <summary>
        /// Turns the currently selected fields into filter inputs.
        /// </summary>
        private void btnParameters_Click(object sender, EventArgs e)
        {
            updateParameters();

        }

    }
}
