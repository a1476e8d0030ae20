/*
 * Drives the report admin form the way a user would and then checks the XML view files and the
 * Sec.sec file it leaves behind. Each test calls Start for a fresh environment. Admin opens My
 * Reports and hands the Reportadmin dialog to a callback, which fills its private controls through
 * Field and Set and presses buttons through Click. Every Click goes through Answer, which returns
 * the texts of the message boxes shown and rethrows any assertion that failed inside a dialog
 * handler. The saved files are then read back through XDocument, XmlBuilder or a ShowReport
 * window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using ZalneLia.Classes;
using ZalneLia.Properties;

namespace ZalneLia.Tests
{
    /// <summary>
    /// Report admin: ExcelApp.MyReports over the SQL Server stand-in, the form filled as a user would.
    /// </summary>
    public class ReportadminTests
    {
        /// <summary>
        /// Reads a private instance field of the form by name through reflection. A wrong name
        /// leaves GetField with null, so the test fails with a NullReferenceException rather than a
        /// clear message.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Sets Text on any control, so a combo box can be given a dataset or column name that is
        /// not in its list.
        /// </summary>
        static void Set(Form form, string name, string text)
        {
            Field<Control>(form, name).Text = text;
        }

        /// <summary>
        /// Brings the button's page to the front and clicks it; returns the messages shown.
        /// </summary>
        static List<string> Click(Form form, string button, Func<Form, DialogResult?> handler = null)
        {
            // Walks from the button up through all its parents and brings forward every TabPage it
            // sits in, at each nesting level. Button.PerformClick raises Click only when the
            // button can be selected, and a button on a hidden page cannot be.
            Button b = Field<Button>(form, button);
            for (Control c = b; c != null; c = c.Parent)
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            return Answer(() => b.PerformClick(), handler);
        }

        /// <summary>
        /// Dialogs.Answer; a failure in the handler closes the dialog and is thrown once the step is over.
        /// </summary>
        static List<string> Answer(Action step, Func<Form, DialogResult?> handler)
        {
            ExceptionDispatchInfo error = null;
            // With no handler, null is passed on so Dialogs.Answer handles every dialog itself.
            List<string> seen = Dialogs.Answer(step, handler == null ? null : new Func<Form, DialogResult?>(f =>
            {
                // A failed Assert inside the handler is caught here and the dialog is cancelled.
                // This lets the step return instead of leaving the dialog open. Only the last
                // failure is kept.
                try { return handler(f); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); return DialogResult.Cancel; }
            }));
            // ExceptionDispatchInfo.Throw rethrows the failure with its original stack trace,
            // after the messages of the step have been collected.
            if (error != null) error.Throw();
            return seen;
        }

        /// <summary>
        /// As at the next start of Excel: no Security object, so no admin password given.
        /// </summary>
        static void ForgetSecurity()
        {
            // Clears the private static securityObject field through reflection, so a password
            // given earlier in the same test no longer counts.
            typeof(Security).GetField("securityObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// A fresh start: settings, folders and no Security object left from another test.
        /// </summary>
        static ExcelApp Start()
        {
            // The order matters: settings and folders are reset and the cached Security object is
            // dropped before background work settles. Only then is an Excel instance created for
            // the ExcelApp.
            TestEnvironment.Reset();
            ForgetSecurity();
            TestEnvironment.WaitForBackground();
            return new ExcelApp(new Microsoft.Office.Interop.Excel.Application());
        }

        /// <summary>
        /// Opens My Reports, lets act fill the report admin form, then closes it.
        /// </summary>
        static void Admin(ExcelApp app, Action<Form> act)
        {
            // The flag makes the callback act on the first Reportadmin dialog only. Every other
            // dialog, or a second Reportadmin, gets null and is left to Dialogs.Answer.
            bool seen = false;
            Answer(app.MyReports, form =>
            {
                if (seen || !(form is Reportadmin)) return null;
                seen = true;
                act(form);
                // Cancel closes the admin form once act has finished, which ends the MyReports
                // call.
                return DialogResult.Cancel;
            });
            // Work started by the form is waited for before the files are read. The assertion then
            // fails the test if no Reportadmin dialog ever appeared.
            TestEnvironment.WaitForBackground();
            Assert.True(seen);
        }

        static List<string> NewView(Form admin, string name)
        {
            // btnNew opens a name dialog; its handler types the name into that dialog's txtName
            // and confirms with OK.
            return Click(admin, "btnNew", f => { Set(f, "txtName", name); return DialogResult.OK; });
        }

        static List<string> SaveQuery(Form admin, string query, Func<Form, DialogResult?> handler = null)
        {
            // The query text is set before the click because btnSaveDataSet saves whatever
            // txtQuery holds. The handler is for dialogs the save raises, such as the prompt for
            // SQL variables.
            Set(admin, "txtQuery", query);
            return Click(admin, "btnSaveDataSet", handler);
        }

        static void OneError(List<string> seen)
        {
            // Requires exactly one message, and it must carry the Error prefix.
            Assert.Single(seen);
            Assert.StartsWith("Error: ", seen[0]);
        }

        static IEnumerable<string> Views(Form admin)
        {
            // The list items are MainData, and the name shown in the list is their Name.
            return Field<ListBox>(admin, "lstViews").Items.Cast<MainData>().Select(v => v.Name);
        }

        static void SelectField(Form admin, string original)
        {
            ListBox fields = Field<ListBox>(admin, "lstFields");
            // Fields are found by Value, the column name they came from, because Name changes when
            // the field is renamed. Single throws if no field or more than one field has that
            // Value.
            fields.SelectedItem = fields.Items.Cast<MainData>().Single(f => f.Value == original);
        }

        static XElement View(string name)
        {
            // Each view is stored as name.xml in the shared folder, and the root element is
            // returned.
            return XDocument.Load(Path.Combine(Settings.Default.SharedFolder, name + ".xml")).Root;
        }

        [Fact]
        public void ViewsOfTheLoginUnlessAdminPasswordGiven_OpenOne()
        {
            ExcelApp app = Start();
            string shared = Settings.Default.SharedFolder;
            // Two views are written straight into the shared folder, so the form has something to
            // list before any security file exists.
            XMLDataObject.SaveReport(shared, "Members");
            XMLDataObject.SaveReport(shared, "Fees");
            // A settings file with only an empty Data root.
            File.WriteAllText(Path.Combine(shared, "zalnelia_settings.xml"), "<Data />");
            // With no security file, both views are listed, Fees before Members.
            Admin(app, admin => Assert.Equal(new[] { "Fees", "Members" }, Views(admin)));

            Security sec = Security.Instance();
            sec.CreateSecurityFile("secret");
            // The password must not appear in the security file as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(shared, "Sec.sec")));
            // The current Windows login becomes a user and is given Members only. Fees goes to
            // another login, so the two cases can be told apart once security is on.
            sec.UserList.Add(new MainData(Environment.UserName, "Test User"));
            sec.ViewUserList.Add(new MainData("Members", Environment.UserName));
            sec.ViewUserList.Add(new MainData("Fees", "someone"));
            sec.IsSecurityEnabled = true;
            sec.SaveUsersAndSettings();
            // The cached object still holds the password just set; dropping it starts the next
            // Admin as a user who has not logged in.
            ForgetSecurity();

            Admin(app, admin =>
            {
                // Without the admin password, only the views assigned to the current login are
                // listed.
                Assert.Equal(new[] { "Members" }, Views(admin));
                Set(admin, "txtPassword", "wrong");
                // A wrong password shows one error and leaves the filtered list as it was.
                Assert.Equal(new[] { "Error: Wrong password" }, Click(admin, "btnPassword"));
                Assert.Equal(new[] { "Members" }, Views(admin));
                Set(admin, "txtPassword", "secret");
                // The right password shows no message and lists every view again.
                Assert.Empty(Click(admin, "btnPassword"));
                Assert.Equal(new[] { "Fees", "Members" }, Views(admin));
                // Index 1 is Members in the sorted list of two.
                Field<ListBox>(admin, "lstViews").SelectedIndex = 1;
                Click(admin, "btnOpen");
            });
            // btnOpen leaves a ShowReport window open after the admin form closes, and its
            // Reportpath names the chosen view.
            ShowReport report = Application.OpenForms.OfType<ShowReport>().Single();
            Assert.Equal("Members", Path.GetFileNameWithoutExtension(report.Reportpath));
            report.Close();
        }

        [Fact]
        public void NewViewWithQueryDataset_OpensAndPreviews()
        {
            ExcelApp app = Start();
            Admin(app, admin =>
            {
                Assert.Empty(NewView(admin, "Members"));
                // A second view with an existing name is refused with this exact text, spelling
                // included, and the list still holds one view.
                Assert.Equal(new[] { "Error: Report with the same name already Exits" }, NewView(admin, "Members"));
                Assert.Equal(new[] { "Members" }, Views(admin));
                // The misspelled keyword makes the SQL fail, and the form shows one error.
                OneError(SaveQuery(admin, "select * fromm Members m"));
                // A column alias in brackets with parentheses in it is refused, even though the
                // SQL itself is valid.
                OneError(SaveQuery(admin, "select Name, City as [Town (main)] from Members m"));
                // A successful save shows a message with an empty caption and the text Saved.
                Assert.Equal(new[] { ": Saved" }, SaveQuery(admin, "select * from Members m"));
                // saved again after a second dataset, the first stays first
                Set(admin, "cmbDataSet", "Cities");
                // The save of the second dataset is not checked here; only its effect on the order
                // of the datasets is.
                SaveQuery(admin, "select City from Members");
                Set(admin, "cmbDataSet", "Main");
                Assert.Equal(new[] { ": Saved" }, SaveQuery(admin, "select * from Members m"));
                // Six fields, one for each column of the query's table.
                Assert.Equal(6, Field<ListBox>(admin, "lstFields").Items.Count);
                Click(admin, "btnOpen");
            });
            // Element returns the first DataSet, so this reads the main dataset.
            XElement ds = View("Members").Element("DataSet");
            Assert.Equal("True", (string)ds.Attribute("IsText"));
            Assert.Equal("select * from Members m", (string)ds.Element("Query"));
            // Each field is an element named after its column, and its text is the CLR type name.
            Assert.Equal(new[] { "MemberId", "Name", "City", "Joined", "Fee", "Active" }, ds.Element("DataFields").Elements().Select(f => f.Name.LocalName));
            Assert.Equal("System.Int32", (string)ds.Element("DataFields").Element("MemberId"));

            ShowReport report = Application.OpenForms.OfType<ShowReport>().Single();
            List<string> seen = Dialogs.Answer(() =>
            {
                Field<Button>(report, "btnRightAll").PerformClick();
                Field<Button>(report, "btnPreview").PerformClick();
            });
            // The preview reports one message, and the grid holds all six rows. The grid's empty
            // new row is not counted.
            Assert.Equal(new[] { "Data Refreshed: Data Refreshed" }, seen);
            Assert.Equal(6, Field<DataGridView>(report, "dataGridView1").Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
            report.Close();
        }

        [Fact]
        public void StoredProcedureDatasetWithParameters()
        {
            ExcelApp app = Start();
            Admin(app, admin =>
            {
                NewView(admin, "Fees");
                // Choosing the stored procedure radio button switches the dataset from a query to
                // a procedure with parameters.
                Field<RadioButton>(admin, "rbSp").Checked = true;
                Set(admin, "txtSp", "FSP_NoSuchProcedure");
                DataGridView grid = Field<DataGridView>(admin, "dgSpParams");
                // The grid columns are name, type, value and order; the second row is given no
                // order.
                grid.Rows.Add("Koerselsdato", "Date/Time", "15-09-2015", "10");
                grid.Rows.Add("PeriodeValg", "Number", "0", "");
                // An unknown procedure gives one error and writes no DataSet into the view file.
                OneError(Click(admin, "btnSaveDataSet"));
                Assert.Null(View("Fees").Element("DataSet"));
                Set(admin, "txtSp", "FSP_HentMedlemmerTilKontingentBeregning");
                Assert.Equal(new[] { ": Saved" }, Click(admin, "btnSaveDataSet"));
            });
            XmlBuilder builder = XmlBuilder.Instance();
            builder.Init(Path.Combine(Settings.Default.SharedFolder, "Fees.xml"));
            // Reading the file back through XmlBuilder shows what the view window will use.
            Assert.True(builder.IsStoreProcedure);
            Assert.Equal("FSP_HentMedlemmerTilKontingentBeregning", builder.StoreProcedure);
            // The row with a blank order is read back with order 2 and comes before the row given
            // 10.
            Assert.Equal(new[] { "PeriodeValg:Number:0:2", "Koerselsdato:Date/Time:15-09-2015:10" },
                builder.ParamList.Select(p => p.ParamName + ":" + p.ParamType + ":" + p.ParamValue + ":" + p.ParamOrder));
            // DataSource holds a script built from the procedure's result columns: NOCOUNT first,
            // then a table variable. The field list comes from those same columns.
            Assert.StartsWith("SET NOCOUNT ON;", builder.DataSource);
            Assert.Contains("Declare @tablevar1 TABLE (", builder.DataSource);
            Assert.Equal(new[] { "MemberId", "Name", "Joined", "Fee", "PaidTotal" }, builder.Fieldlist.Select(f => f.Name));
        }

        [Fact]
        public void FieldsRenameCustomAliasHideAddAndTest()
        {
            ExcelApp app = Start();
            Admin(app, admin =>
            {
                NewView(admin, "Members");
                SaveQuery(admin, "select * from Members m");
                // The Name column is renamed, and its alias m is the table alias used in the
                // query.
                SelectField(admin, "Name");
                Set(admin, "txtFieldName", "Member Name");
                Set(admin, "txtAlias", "m");
                // btnTest runs the field against the database before it is saved.
                Assert.Equal(new[] { "Test: The field works" }, Click(admin, "btnTest"));
                Assert.Empty(Click(admin, "btnSaveField"));
                SelectField(admin, "City");
                // City stays in the dataset but is marked hidden, so it drops out of the filtered
                // field list.
                Field<CheckBox>(admin, "chkHide").Checked = true;
                Set(admin, "txtFieldName", "Fee Twice");
                // btnAddField appends a new field named Fee Twice. The following steps give it a
                // custom expression.
                Assert.Empty(Click(admin, "btnAddField"));
                Set(admin, "txtCustom", "m.NoSuchColumn * 2");
                // An expression over an unknown column fails the test with one error, and the
                // valid one then passes.
                OneError(Click(admin, "btnTest"));
                Set(admin, "txtCustom", "m.Fee * 2");
                Assert.Equal(new[] { "Test: The field works" }, Click(admin, "btnTest"));
                Click(admin, "btnSaveField");
                // The renamed field keeps its place in the list, and the added field comes last.
                Assert.Equal(new[] { "MemberId", "Member Name", "City", "Joined", "Fee", "Active", "Fee Twice" },
                    Field<ListBox>(admin, "lstFields").Items.Cast<MainData>().Select(f => f.Name));
            });
            XElement fields = View("Members").Element("DataSet").Element("DataFields");
            // The element name replaces the space of the field name with _7_. Its Name attribute
            // keeps the original column, and Custom stays empty for a plain column.
            XElement renamed = fields.Element("Member_7_Name");
            Assert.Equal(new[] { "Name", "m", "" }, new[] { (string)renamed.Attribute("Name"), (string)renamed.Attribute("Alias"), (string)renamed.Attribute("Custom") });
            // The Hide attribute is compared in lower case, so the test does not depend on the
            // case used to write the boolean.
            Assert.Equal("true", ((string)fields.Element("City").Attribute("Hide")).ToLower());
            Assert.Equal("m.Fee * 2", (string)fields.Element("Fee_7_Twice").Attribute("Custom"));
            XmlBuilder.Instance().Init(Path.Combine(Settings.Default.SharedFolder, "Members.xml"));
            // XmlBuilder's Filteredlist leaves out the hidden City field.
            Assert.DoesNotContain("City", XmlBuilder.Instance().Filteredlist.Select(f => f.Name));
        }

        [Fact]
        public void ParametersAddExistsAndEdit_ListValuesLoadedByTheViewWindow()
        {
            ExcelApp app = Start();
            Admin(app, admin =>
            {
                NewView(admin, "Members");
                SaveQuery(admin, "select * from Members m");
                Click(admin, "btnNewParam");
                Set(admin, "txtParamName", "City");
                Set(admin, "txtTitle", "Town");
                // Combo index 3 is stored as 2 in the TableField, as the checks on the XML below
                // show.
                Field<ComboBox>(admin, "cmbField").SelectedIndex = 3;
                Field<CheckBox>(admin, "chkMultiple").Checked = true;
                Assert.Empty(Click(admin, "btnSaveParam"));
                Click(admin, "btnNewParam");
                Set(admin, "txtParamName", "City");
                // A name that is already a parameter is refused with this exact text, spelling
                // included.
                Assert.Equal(new[] { "Error: Parameter Exists" }, Click(admin, "btnSaveParam"));
                Set(admin, "txtParamName", "Since");
                // A type chosen from cmbType makes this a SQL variable. Its TableField is -1, and
                // UserdeinedDataType is True in the file.
                Field<ComboBox>(admin, "cmbType").SelectedIndex = 2;
                Field<CheckBox>(admin, "chkNull").Checked = true;
                Assert.Empty(Click(admin, "btnSaveParam"));

                // Selecting a saved parameter loads its title, field and multiple flag back into
                // the form.
                Field<ListBox>(admin, "lstParams").SelectedItem = "City";
                Assert.Equal("Town", Field<TextBox>(admin, "txtTitle").Text);
                Assert.Equal(3, Field<ComboBox>(admin, "cmbField").SelectedIndex);
                Assert.True(Field<CheckBox>(admin, "chkMultiple").Checked);
                // The name and title are changed while City is selected, so the save renames it.
                // It keeps its place ahead of Since.
                Set(admin, "txtParamName", "Town");
                Set(admin, "txtTitle", "Member town");
                // Selection index 1 for the available and default lists is a fixed list of values
                // typed into the grids. The XML below stores it as 1.
                Field<ComboBox>(admin, "cmbAvailable").SelectedIndex = Field<ComboBox>(admin, "cmbDefault").SelectedIndex = 1;
                Field<DataGridView>(admin, "dgAvailable").Rows.Add("Aarhus", "Aarhus town");
                Field<DataGridView>(admin, "dgAvailable").Rows.Add("Odense", "Odense town");
                Field<DataGridView>(admin, "dgDefault").Rows.Add("Odense", "");
                Assert.Empty(Click(admin, "btnSaveParam"));
                Assert.Equal(new[] { "Town", "Since" }, Field<ListBox>(admin, "lstParams").Items.Cast<string>());
                bool asked = false;
                // The query now uses @Since, so saving it opens a ParamaterSqlRun dialog for its
                // value. The handler presses that dialog's own OK button before returning OK.
                Assert.Equal(new[] { ": Saved" }, SaveQuery(admin, "select * from Members m where m.Joined >= @Since", f =>
                {
                    asked = f is ParamaterSqlRun;
                    Field<Button>(f, "btnOK").PerformClick();
                    return DialogResult.OK;
                }));
                Assert.True(asked);

                // a list from one dataset of the view, its default from another
                Set(admin, "cmbDataSet", "Names");
                SaveQuery(admin, "select MemberId, Name from Members where MemberId < 4");
                Set(admin, "cmbDataSet", "Second");
                SaveQuery(admin, "select MemberId from Members where MemberId = 2");
                // A third parameter whose lists come from other datasets of the same view.
                Set(admin, "txtParamName", "Member");
                Field<ComboBox>(admin, "cmbField").SelectedIndex = Field<ComboBox>(admin, "cmbType").SelectedIndex = 1;
                Field<CheckBox>(admin, "chkMultiple").Checked = true;
                // Selection index 2 takes the values from a dataset, named by the dataset combos
                // and the value and label column texts.
                Field<ComboBox>(admin, "cmbAvailable").SelectedIndex = Field<ComboBox>(admin, "cmbDefault").SelectedIndex = 2;
                Field<ComboBox>(admin, "cmbAvailDataSet").SelectedItem = "Names";
                Field<ComboBox>(admin, "cmbDefaultDataSet").SelectedItem = "Second";
                Set(admin, "cmbAvailValue", "MemberId");
                Set(admin, "cmbAvailLabel", "Name");
                Set(admin, "cmbDefaultValue", "MemberId");
                Assert.Empty(Click(admin, "btnSaveParam"));
                // Selecting Town again shows that the grid rows it saved come back.
                Field<ListBox>(admin, "lstParams").SelectedItem = "Town";
                Assert.Equal(new[] { "Aarhus:Aarhus town", "Odense:Odense town" }, Field<DataGridView>(admin, "dgAvailable").Rows.Cast<DataGridViewRow>()
                    .Where(r => !r.IsNewRow).Select(r => r.Cells[0].Value + ":" + r.Cells[1].Value));
                Assert.Empty(Click(admin, "btnSaveParam"));
                Field<ListBox>(admin, "lstParams").SelectedItem = "Member";
                // The dataset and column choices of Member are restored as they were saved.
                Assert.Equal(new[] { "Names", "MemberId", "Name", "Second", "MemberId" }, new[] { "cmbAvailDataSet", "cmbAvailValue", "cmbAvailLabel",
                    "cmbDefaultDataSet", "cmbDefaultValue" }.Select(c => Field<ComboBox>(admin, c).Text));
            });
            List<XElement> ps = View("Members").Elements("Parameter").ToList();
            // The element name AvaiableFields is spelled as the file writes it, and Town has
            // exactly one.
            Assert.Single(ps[0].Elements("AvaiableFields"));
            Assert.Equal(new[] { "Town", "1", "1" }, new[] { (string)ps[0].Attribute("Name"), (string)ps[0].Attribute("AvailableSelection"), (string)ps[0].Attribute("DefaultSelection") });
            XElement town = ps[0].Element("TableField"), since = ps[1].Element("TableField");
            // Town is stored under its new name; the TableField text is the field index and its
            // Name is the title. Since is a SQL variable with -1, and AllowNull is set from
            // chkNull.
            Assert.Equal(new[] { "2", "Member town", "Text", "False", "True", "False" }, new[] { town.Value, (string)town.Attribute("Name"),
                (string)town.Attribute("DataType"), (string)town.Attribute("UserdeinedDataType"), (string)town.Attribute("AllowMultiple"), (string)town.Attribute("Ranged") });
            Assert.Equal(new[] { "-1", "Date/Time", "True", "True" }, new[] { since.Value, (string)since.Attribute("DataType"),
                (string)since.Attribute("UserdeinedDataType"), (string)since.Attribute("AllowNull") });

            // the view window fills both lists, selects their defaults and filters on them (Since a date before them)
            Assert.Empty(Dialogs.Answer(() => Assert.True(app.OpenReport(Path.Combine(Settings.Default.SharedFolder, "Members.xml")))));
            ShowReport report = Application.OpenForms.OfType<ShowReport>().Single();
            List<Control> controls = Field<TableLayoutPanel>(report, "tableLayoutPanel1").Controls.Cast<Control>().ToList();
            // The view window names each parameter's control with the parameter name followed by
            // _CTRL_.
            Func<string, ListBox> list = name => (ListBox)controls.Single(c => c.Name.StartsWith(name + "_CTRL_"));
            // The fixed list shows its labels and selects the value given as default.
            Assert.Equal(new[] { "Aarhus town", "Odense town" }, list("Town").Items.Cast<MainData>().Select(m => m.Name));
            Assert.Equal(new[] { "Odense" }, list("Town").SelectedItems.Cast<MainData>().Select(m => m.Value));
            // The Member list holds the three rows of the Names dataset. Its default value comes
            // from the Second dataset.
            Assert.Equal(new[] { "Anna Holm", "Bo Jensen", "Carl O'Neil" }, list("Member").Items.Cast<MainData>().Select(m => m.Name));
            Assert.Equal(new[] { "2" }, list("Member").SelectedItems.Cast<MainData>().Select(m => m.Value));
            // Since is the only date parameter, so it is the only picker. Setting it before the
            // preview gives three filters together, and they leave one member.
            controls.OfType<DateTimePicker>().Single().Value = new DateTime(2010, 1, 1);
            Assert.Equal(new[] { "Data Refreshed: Data Refreshed" }, Dialogs.Answer(() =>
            {
                Field<Button>(report, "btnRightAll").PerformClick();
                Field<Button>(report, "btnPreview").PerformClick();
            }));
            Assert.Equal(new[] { "2" }, Field<DataGridView>(report, "dataGridView1").Rows.Cast<DataGridViewRow>()
                .Where(r => !r.IsNewRow).Select(r => r.Cells["MemberId"].Value.ToString()));
            report.Close();
        }

        [Fact]
        public void SecurityPasswordUsersOnOffAndViewsAssigned()
        {
            ExcelApp app = Start();
            XMLDataObject.SaveReport(Settings.Default.SharedFolder, "Members");
            XMLDataObject.SaveReport(Settings.Default.SharedFolder, "Fees");
            string secFile = Path.Combine(Settings.Default.SharedFolder, "Sec.sec");
            Admin(app, admin =>
            {
                // The button reads Set password while no security file exists.
                Assert.Equal("Set password", Field<Button>(admin, "btnPassword").Text);
                // Adding a user before any password is set adds nobody.
                Click(admin, "btnAddUser");
                Assert.Empty(Security.Instance().UserList);
                Set(admin, "txtPassword", "secret");
                // Setting the password writes the security file right away.
                Assert.Empty(Click(admin, "btnPassword"));
                Assert.True(File.Exists(secFile));
                Set(admin, "txtLogin", Environment.UserName);
                Set(admin, "txtFullName", "Test User");
                Click(admin, "btnAddUser");
                Field<CheckBox>(admin, "chkSecurity").Checked = true;
                List<string> saved = null;
                // btnViewSecurity opens a dialog where views are assigned to users. Its own
                // messages are collected by the inner Dialogs.Answer before the handler cancels
                // the dialog.
                Click(admin, "btnViewSecurity", f =>
                {
                    ListBox views = Field<ListBox>(f, "lstViews");
                    views.ClearSelected();
                    views.SetSelected(views.Items.IndexOf("Members"), true);
                    Field<ListBox>(f, "lstUsers").SetSelected(0, true);
                    saved = Dialogs.Answer(() =>
                    {
                        Field<Button>(f, "btnAssign").PerformClick();
                        Field<Button>(f, "btnSave").PerformClick();
                    });
                    return DialogResult.Cancel;
                });
                Assert.Equal(new[] { ": Saved" }, saved);
            });
            XElement sec = XDocument.Load(secFile).Root;
            // The file reports security as enabled even though btnSaveSecurity was not clicked in
            // the first session.
            Assert.Equal("True", (string)sec.Element("SecurityEnabled"));
            Assert.Equal(Environment.UserName + ":Test User", string.Join(",", sec.Element("Users").Elements().Select(u => (string)u.Attribute("User_Name") + ":" + (string)u.Attribute("Full_Name"))));
            Assert.Equal("Members:" + Environment.UserName, string.Join(",", sec.Element("UsersRights").Elements().Select(u => (string)u.Attribute("ViewName") + ":" + (string)u.Attribute("LoginName"))));

            ForgetSecurity();
            Admin(app, admin =>
            {
                // Once the file exists, the same button reads Log in, and the list is filtered to
                // the current login's views.
                Assert.Equal("Log in", Field<Button>(admin, "btnPassword").Text);
                Assert.Equal(new[] { "Members" }, Views(admin));
                Set(admin, "txtPassword", "secret");
                Click(admin, "btnPassword");
                Field<CheckBox>(admin, "chkSecurity").Checked = false;
                // After logging in, unticking security and saving writes False back to the file.
                Assert.Equal(new[] { ": Saved" }, Click(admin, "btnSaveSecurity"));
            });
            Assert.Equal("False", (string)XDocument.Load(secFile).Root.Element("SecurityEnabled"));
        }
    }
}
