/*
 * Writes view files by hand and opens each one through ExcelApp.OpenReport, so the ShowReport
 * window can be tested without the admin form. The string builders produce the XML of the DataSet
 * and Parameter elements. Open resets the environment, starts Excel and records ribbon events in
 * ribbon. Field, Click, ParameterControl, Select and Preview then reach the window's private
 * controls and read its grid. xUnit makes a new instance for each test and calls Dispose after it;
 * Open also calls Dispose so a test can open a second view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZalneLia.Tests
{
    /// <summary>
    /// The view window: a view opened through ExcelApp.OpenReport, its controls filled and its buttons clicked.
    /// </summary>
    public class ShowReportTests : IDisposable
    {
        Excel.Application excel;
        ExcelApp app;
        ShowReport form;
        string view;
        /// <summary>
        /// Collects, in order, the ShortCuts text, element name or licence text passed with each
        /// ribbon event that ExcelApp raises.
        /// </summary>
        List<string> ribbon = new List<string>();

        /// <summary>
        /// Pairs of column and CLR type for the test table, separated by spaces.
        /// </summary>
        const string Members = "MemberId:System.Int32 Name:System.String City:System.String Joined:System.DateTime Fee:System.Decimal Active:System.Boolean";

        static string Fields(string fields)
        {
            // Every field gets its column as Name. Only Active is hidden, which is why it never
            // shows up in the window's field list.
            return "<DataFields>" + string.Concat(fields.Split(' ').Select(f => f.Split(':')).Select(f =>
                "<" + f[0] + " Name=\"" + f[0] + "\" Hide=\"" + (f[0] == "Active") + "\">" + f[1] + "</" + f[0] + ">")) + "</DataFields>";
        }

        static string QueryView(string query, string parameters, string datasets = "")
        {
            // One query dataset named Members with the full field list. Extra datasets follow it
            // and then the parameters.
            return "<Data><DataSet Name=\"Members\" IsText=\"True\"><Query>" + query + "</Query><StoredProcedure Name=\"\" /><DataSource />"
                + Fields(Members) + "</DataSet>" + datasets + parameters + "</Data>";
        }

        static string DataSet(string name, string query)
        {
            // A dataset with only a query and no field list, used as a source for parameter lists.
            return "<DataSet Name=\"" + name + "\" IsText=\"True\"><Query>" + query + "</Query></DataSet>";
        }

        /// <summary>
        /// A Parameter as XmlBuilder.SaveParameter writes it; field -1 is a SQL variable; options: required, range, multiple.
        /// </summary>
        static string Par(string name, int field, string type, string options = "", int avail = 0, int def = 0, string lists = "")
        {
            // The options are matched by substring. For example, "range required" gives Ranged
            // True, AllowBlank False and AllowMultiple False. avail and def are the selection
            // kinds written to AvailableSelection and DefaultSelection.
            return "<Parameter Name=\"" + name + "\" AvailableSelection=\"" + avail + "\" DefaultSelection=\"" + def + "\"><TableField Name=\"" + name
                + "\" Ranged=\"" + options.Contains("range") + "\" DataType=\"" + type + "\" UserdeinedDataType=\"False\" AllowBlank=\"" + !options.Contains("required")
                + "\" AllowNull=\"False\" AllowMultiple=\"" + options.Contains("multiple") + "\">" + field + "</TableField>" + lists + "</Parameter>";
        }

        static string Labels(string element, params string[] values)
        {
            // A fixed list in which each value is also its own label.
            return "<" + element + " Dataset=\"False\">" + string.Concat(values.Select(v => "<LableFields Value=\"" + v + "\" Label=\"" + v + "\" />")) + "</" + element + ">";
        }

        static string FromDataSet(string element, string dataset, string column)
        {
            // A list whose values and labels both come from one column of another dataset in the
            // view.
            return "<" + element + " Dataset=\"True\"><DataSetValues><DataSetName>" + dataset + "</DataSetName><DataSetValue>" + column
                + "</DataSetValue><DataSetLabel>" + column + "</DataSetLabel></DataSetValues></" + element + ">";
        }

        /// <summary>
        /// Writes the view into the shared folder and opens it as the Views menu does; returns the messages shown.
        /// </summary>
        List<string> Open(string xml)
        {
            // Any window from an earlier Open in the same test is disposed before the environment
            // is reset and the file is written.
            Dispose();
            TestEnvironment.Reset();
            view = Path.Combine(Properties.Settings.Default.SharedFolder, "Members.xml");
            File.WriteAllText(view, xml);
            TestEnvironment.WaitForBackground();
            excel = new Excel.Application();
            app = new ExcelApp(excel);
            // The handlers are attached before OpenReport, so ribbon holds every event from then
            // on.
            app.ChangeReb += list => ribbon.Add(list);
            app.ChangeRebQuery += element => ribbon.Add(element.Name.LocalName);
            app.ChangeRebBuy += licence => ribbon.Add(licence.ToString());
            // OpenReport must return true, and exactly one ShowReport may be open afterwards.
            var messages = Dialogs.Answer(() => Assert.True(app.OpenReport(view)));
            form = Application.OpenForms.OfType<ShowReport>().Single();
            return messages;
        }

        public void Dispose()
        {
            // ToList copies the list first because disposing a form removes it from OpenForms
            // during the loop.
            foreach (Form open in Application.OpenForms.OfType<ShowReport>().ToList())
                open.Dispose();
            TestEnvironment.WaitForBackground();
        }

        T Field<T>(string name)
        {
            return (T)typeof(ShowReport).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        List<string> Click(string button, Func<Form, DialogResult?> handler = null, DialogResult answer = DialogResult.No)
        {
            // Dialogs.Answer gets No as its answer unless the caller gives another.
            return Dialogs.Answer(() => Field<Button>(button).PerformClick(), handler, answer);
        }

        /// <summary>
        /// The control ParametersAdd made for a parameter (to: the second of a range).
        /// </summary>
        Control ParameterControl(string name, bool to = false)
        {
            // The second control of a range has _CTRL__1 after the name. Without to, names
            // containing it are excluded so the first control is found. The result is null once
            // the control has been removed.
            return Field<TableLayoutPanel>("tableLayoutPanel1").Controls.Cast<Control>()
                .FirstOrDefault(c => c.Name.StartsWith(name + "_CTRL_" + (to ? "_1" : "")) && (to || !c.Name.Contains("_CTRL__1")));
        }

        string[] Items(string list)
        {
            var control = Field<Control>(list);
            // Handles both list boxes and combo boxes, and shows MainData items by their Name.
            IEnumerable<object> items = control is ListBox ? ((ListBox)control).Items.Cast<object>() : ((ComboBox)control).Items.Cast<object>();
            return items.Select(item => item is MainData ? ((MainData)item).Name : item.ToString()).ToArray();
        }

        /// <summary>
        /// Selects the items named in a list box (none other).
        /// </summary>
        void Select(ListBox list, params string[] names)
        {
            // All selection is cleared first, so calling with no names leaves nothing selected.
            list.ClearSelected();
            for (int i = 0; i < list.Items.Count; i++)
                if (names.Contains(list.Items[i] is MainData ? ((MainData)list.Items[i]).Name : list.Items[i].ToString()))
                    list.SetSelected(i, true);
        }

        /// <summary>
        /// Previews and returns the grid's column, sorted, after checking that no error was shown.
        /// </summary>
        string Preview(string column = "MemberId")
        {
            // Exactly one message, the refresh notice, is allowed.
            Assert.Equal(new[] { "Data Refreshed: Data Refreshed" }, Click("btnPreview"));
            // The values are sorted ordinally before joining, so the result does not depend on row
            // order. A null city becomes an empty string and sorts first, which gives the leading
            // comma.
            return string.Join(",", Grid().Rows.Cast<DataRow>().Select(r => r[column].ToString()).OrderBy(v => v, StringComparer.Ordinal));
        }

        DataTable Grid()
        {
            return (DataTable)Field<DataGridView>("dataGridView1").DataSource;
        }

        [Fact]
        public void PickFieldsAndSumFields()
        {
            Assert.Empty(Open(QueryView("select * from Members", "")));
            Assert.Equal("Members", form.Text);
            // The hidden Active column is left out of the field list.
            Assert.Equal(new[] { "MemberId", "Name", "City", "Joined", "Fee" }, Items("cbMasterBase"));
            var master = Field<ListBox>("cbMasterBase");
            var selected = Field<ListBox>("lstSelected");

            Select(master, "Name", "City");
            Click("btnRight");
            Assert.Equal(new[] { "Name", "City" }, Items("lstSelected"));
            Click("btnRightAll");
            // btnRightAll appends the fields not yet chosen after those already there, in
            // field-list order.
            Assert.Equal(new[] { "Name", "City", "MemberId", "Joined", "Fee" }, Items("lstSelected"));
            Select(selected, "MemberId");
            Click("btnLeft");
            Select(selected, "Fee");
            Click("btnUp");
            Select(selected, "Name");
            Click("btnDown");
            Select(selected);
            Click("btnDown");
            // Fee moves up past Joined, then Name moves down past City. btnDown with nothing
            // selected changes nothing.
            Assert.Equal(new[] { "City", "Name", "Fee", "Joined" }, Items("lstSelected"));
            Click("btnClear");
            Assert.Empty(Items("lstSelected"));
            Select(master, "Joined");
            // The protected OnDoubleClick is invoked through reflection; a double click moves the
            // selected field across.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(master, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "Joined" }, Items("lstSelected"));

            // Fee summed per City
            Click("btnClear");
            Select(master, "City", "Fee");
            Click("btnRight");
            Select(selected, "Fee");
            // The button field is named Add; it puts the selected field into the sum list.
            Click("Add");
            Assert.Equal(new[] { "Fee" }, Items("combosum"));
            Assert.Equal(",Aalborg,Aarhus,Odense", Preview("City"));
            var sums = Grid().Rows.Cast<DataRow>().ToDictionary(r => r["City"].ToString(), r => Convert.ToDecimal(r["Fee"]));
            // Fee is summed for each city. The member with no city forms its own group under the
            // empty key.
            Assert.Equal(new Dictionary<string, decimal> { { "Aarhus", 750.5m }, { "Odense", 750.5m }, { "Aalborg", 600m }, { "", 450m } }, sums);
            Select(Field<ListBox>("combosum"), "Fee");
            Click("Rmv");
            Assert.Empty(Items("combosum"));
            // With no sum, the preview is ungrouped again and shows all six rows, duplicate cities
            // included.
            Assert.Equal(",Aalborg,Aarhus,Aarhus,Odense,Odense", Preview("City"));
        }

        [Fact]
        public void FieldParameters_TextFormsNumberDateRangeLists_Defaults_AndShowSql()
        {
            // Name is field 1 and MemberId field 0. Joined is a required date range. City is a
            // fixed list with a fixed default.
            Assert.Empty(Open(QueryView("select * from Members", Par("Name", 1, "System.String") + Par("MemberId", 0, "System.Int32")
                + Par("Joined", 3, "System.DateTime", "range required")
                + Par("City", 2, "System.String", "", 1, 1, Labels("AvaiableFields", "Aarhus", "Odense", "Aalborg") + Labels("DefaultFields", "Odense")))));
            Click("btnRightAll");
            var city = (ComboBox)ParameterControl("City");
            // The City combo starts on its default item.
            Assert.Equal("Odense", ((MainData)city.SelectedItem).Value);
            // A range gets a second date picker for its upper end.
            Assert.IsType<DateTimePicker>(ParameterControl("Joined", true));
            ((DateTimePicker)ParameterControl("Joined")).Value = new DateTime(2010, 1, 1);
            ((DateTimePicker)ParameterControl("Joined", true)).Value = new DateTime(2020, 12, 31);
            Assert.Equal("2,5", Preview());

            string sql = null;
            Assert.Empty(Click("btnShowSql", f => { sql = ((SqlText)f).SqlQuery; return DialogResult.OK; }));
            Assert.Contains("Select * From (", sql);
            Assert.Contains("[City] = 'Odense'", sql);
            // The range becomes a between over the two chosen days, written as eight-digit
            // strings.
            Assert.Contains("[Joined] between '20100101'  AND '20201231'", sql);

            // Index 0 is the first city in the list, and index -1 removes the City filter.
            city.SelectedIndex = 0;
            Assert.Equal("1,3", Preview());
            city.SelectedIndex = -1;
            ((DateTimePicker)ParameterControl("Joined")).Value = new DateTime(2014, 1, 1);
            Assert.Equal("3,4,5,6", Preview());
            ((DateTimePicker)ParameterControl("Joined")).Value = new DateTime(2010, 1, 1);
            // Each entry reads field=input=expected ids and is split on the equals sign. A leading
            // ! negates, a trailing star matches a prefix, commas give a list, < and > compare,
            // and a..b is an inclusive range. A name containing an apostrophe still matches.
            foreach (var test in new[] { "Name=Bo Jensen=2", "Name=!Bo Jensen=1,3,4,5,6", "Name=E*=5", "Name=Anna Holm,Dorte Lund=1,4",
                "Name=Carl O'Neil=3", "MemberId=<3=1,2", "MemberId=>4=5,6", "MemberId=2..4=2,3,4", "MemberId=1,6=1,6" })
            {
                string[] parts = test.Split('=');
                // Both text boxes are emptied first, so only one filter applies per case.
                ParameterControl("Name").Text = ParameterControl("MemberId").Text = "";
                ParameterControl(parts[0]).Text = parts[1];
                Assert.Equal(parts[2], Preview());
            }

            // A list filled from a dataset of the view, its default from another
            Assert.Empty(Open(QueryView("select * from Members",
                Par("Towns", 2, "System.String", "multiple", 2, 2, FromDataSet("AvaiableFields", "Cities", "City") + FromDataSet("DefaultFields", "Home", "City"))
                + Par("Ids", 0, "System.Int32", "multiple", 1, 0, Labels("AvaiableFields", "2", "none")),
                DataSet("Cities", "select distinct City from Members where City is not null order by City") + DataSet("Home", "select 'Odense' as City"))));
            // Towns draws its items from the Cities dataset and its default from Home. Ids is a
            // fixed list whose default kind is 0.
            Click("btnRightAll");
            var towns = (ListBox)ParameterControl("Towns");
            Assert.Equal(new[] { "Aalborg", "Aarhus", "Odense" }, towns.Items.Cast<MainData>().Select(m => m.Name));
            Assert.Equal(new[] { "Odense" }, towns.SelectedItems.Cast<MainData>().Select(m => m.Value));
            Assert.Equal("2,5", Preview());
            // Selecting the none item gives the same rows as before.
            Select((ListBox)ParameterControl("Ids"), "none");
            Assert.Equal("2,5", Preview());
            Select(towns, "Aarhus", "Aalborg");
            Assert.Equal("1,3,4", Preview());
        }

        [Fact]
        public void SqlVariables_NumberTextDateWithIsNullAndList()
        {
            // Every parameter is a SQL variable (-1) used directly in the query. Town and Ids are
            // used inside in lists.
            Assert.Empty(Open(QueryView("select * from Members where Fee >= @MinFee and City in (@Town) and (@Since = '' or Joined >= @Since) and MemberId in (@Ids)",
                Par("MinFee", -1, "Number") + Par("Town", -1, "Text") + Par("Since", -1, "Date/Time")
                + Par("Ids", -1, "Number", "multiple", 1, 0, Labels("AvaiableFields", "1", "2", "3", "4", "5")))));
            Click("btnRightAll");
            var since = (DateTimePicker)ParameterControl("Since");
            var isNull = Field<TableLayoutPanel>("tableLayoutPanel1").Controls.OfType<CheckBox>().Single();
            // The date variable gets an IsNull check box that starts ticked and disables its
            // picker.
            Assert.Equal(new object[] { "IsNull", true, false }, new object[] { isNull.Text, isNull.Checked, since.Enabled });
            ParameterControl("MinFee").Text = "450";
            // Comma-separated text fills the in list for Town.
            ParameterControl("Town").Text = "Aarhus,Odense";
            Select((ListBox)ParameterControl("Ids"), "1", "2", "3", "4", "5");
            // While IsNull is ticked, the query's empty-date branch lets every join date through.
            Assert.Equal("1,2", Preview());
            isNull.Checked = false;
            since.Value = new DateTime(2013, 1, 1);
            Assert.Equal("2", Preview());
            ParameterControl("Town").Text = "A*";
            Assert.Equal("4", Preview());
            // A leading star matches by suffix, just as a trailing star matches by prefix.
            ParameterControl("Town").Text = "*se";
            Assert.Equal("2", Preview());
            ParameterControl("Town").Text = "Odense";
            ParameterControl("MinFee").Text = "300";
            Select((ListBox)ParameterControl("Ids"), "5");
            Assert.Equal("5", Preview());
        }

        /// <summary>
        /// Fields as the admin saves them: an empty or no Alias, custom expressions over columns of both tables.
        /// </summary>
        [Fact]
        public void SumsAndGroupsOfCustomAndAliasedFields_AndACountOverAFieldList()
        {
            // Members joins Payments. City has an empty Alias and Fee has alias m. Balance and
            // Twice are custom expressions over columns of both tables, and the City parameter
            // refers to field 0.
            Assert.Empty(Open("<Data><DataSet Name=\"Pays\" IsText=\"True\"><Query>select * from Members m join Payments p on p.MemberId = m.MemberId</Query>"
                + "<StoredProcedure Name=\"\" /><DataSource /><DataFields><City Name=\"City\" Alias=\"\">System.String</City><Fee Name=\"Fee\" Alias=\"m\">System.Decimal</Fee>"
                + "<Amount Name=\"Amount\">System.Decimal</Amount><Balance Name=\"Balance\" Custom=\"Fee - Amount\" Alias=\"\">System.String</Balance>"
                + "<Twice Name=\"Twice\" Custom=\"Amount * 2\" Alias=\"\">System.String</Twice></DataFields></DataSet>" + Par("City", 0, "System.String") + "</Data>"));
            var selected = Field<ListBox>("lstSelected");
            Select(Field<ListBox>("cbMasterBase"), "City", "Balance", "Twice");
            Click("btnRight");
            Select(selected, "Twice");
            Click("Add");
            ParameterControl("City").Text = "Odense";
            // Twice is summed for each City and Balance pair of the chosen city.
            Assert.Equal("200,601,900", Preview("Twice"));
            foreach (string field in new[] { "City", "Balance" })
            {
                Select(selected, field);
                Click("btnLeft");
            }
            ParameterControl("City").Text = "";
            // With City and Balance removed and the filter cleared, one total of Twice remains.
            Assert.Equal("5302", Preview("Twice"));

            var s = Properties.Settings.Default;
            // QueryBuilder is used directly. With Type 0 and City selected, GetCreatedQuery gives
            // a Total column that counts all six rows.
            var count = new QueryBuilder("select City, Fee from Members m") { Type = 0 };
            count.Selections.Add("City");
            DataTable total = Database.SqlCommandDataReader(Helper.GetConnectionStringReader(s.ServerName, s.DatabaseName, s.Trusted, s.DBUname, s.DBPwd), count.GetCreatedQuery(0, false));
            Assert.Equal(6, Convert.ToInt32(total.Rows[0]["Total"]));
        }

        [Fact]
        public void ParametersFromSelectedFields_AndTheirRemoval()
        {
            Assert.Empty(Open(QueryView("select * from Members", "")));
            Click("btnRightAll");
            Select(Field<ListBox>("lstSelected"), "City");
            // btnParameters adds a parameter for the selected field, named Dynamic_1, with its own
            // remove button.
            Click("btnParameters");
            ParameterControl("Dynamic_1").Text = "Odense";
            Assert.Equal("2,5", Preview());
            Button remove = Field<TableLayoutPanel>("tableLayoutPanel1").Controls.OfType<Button>().Single();
            Assert.Equal(new[] { "Remove Parameter: Are you sure you want to remove the parameter (City)" },
                Dialogs.Answer(() => remove.PerformClick(), null, DialogResult.Yes));
            Assert.Null(ParameterControl("Dynamic_1"));
            Assert.Equal("1,2,3,4,5,6", Preview());
        }

        [Fact]
        public void PreviewOfAStoredProcedureView_WithIsNullDate()
        {
            // The DataSource as spRecordSet.RunSpShema builds it from SQL Server's schema of the procedure
            string source = "SET NOCOUNT ON;\nDeclare @tablevar1 TABLE (\nMemberId  Int,\nName  NVarChar (250),\nJoined  DateTime,\nFee  Decimal (18,5),\nPaidTotal  Decimal (18,5));";
            string fields = "MemberId:System.Int32 Name:System.String Joined:System.DateTime Fee:System.Decimal PaidTotal:System.Decimal";
            Func<string, string> fees = parameters => "<Data><DataSet Name=\"Fees\" IsText=\"False\"><Query /><StoredProcedure Name=\"FSP_HentMedlemmerTilKontingentBeregning\">"
                + "<SpParams ParamName=\"Koerselsdato\" ParamType=\"Date/Time\" ParamValue=\"\" ParamOrder=\"0\" />"
                + "<SpParams ParamName=\"PeriodeValg\" ParamType=\"Number\" ParamValue=\"0\" ParamOrder=\"1\" /></StoredProcedure>"
                + "<DataSource><![CDATA[" + source + "]]></DataSource>" + Fields(fields) + "</DataSet>" + parameters + "</Data>";
            // The date is optional and so gets an IsNull box that starts ticked. PeriodeValg is
            // required.
            Open(fees(Par("Koerselsdato", -1, "Date/Time") + Par("PeriodeValg", -1, "Number", "required")));
            Click("btnRightAll");
            ParameterControl("PeriodeValg").Text = "0";
            // With IsNull ticked, the procedure returns no rows.
            Assert.Equal("", Preview());
            Field<TableLayoutPanel>("tableLayoutPanel1").Controls.OfType<CheckBox>().Single().Checked = false;
            ((DateTimePicker)ParameterControl("Koerselsdato")).Value = new DateTime(2015, 9, 15);
            Assert.Equal("1,2,3,4", Preview());
            // PaidTotal is read with the invariant culture so the decimal values compare whatever
            // the machine's culture.
            Assert.Equal(new[] { 450m, 450m, 300.5m, 600m }, Grid().Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["PaidTotal"], CultureInfo.InvariantCulture)));
            ParameterControl("PeriodeValg").Text = "1";
            Assert.Equal("1,2,4", Preview());

            // An optional list passes its selected item's value, not its label
            Open(fees(Par("Koerselsdato", -1, "Date/Time", "required") + Par("PeriodeValg", -1, "Number", "", 1, 0,
                "<AvaiableFields Dataset=\"False\"><LableFields Value=\"0\" Label=\"Whole year\" /></AvaiableFields>")));
            Click("btnRightAll");
            ((DateTimePicker)ParameterControl("Koerselsdato")).Value = new DateTime(2015, 9, 15);
            ((ComboBox)ParameterControl("PeriodeValg")).SelectedIndex = 0;
            Assert.Equal("1,2,3,4", Preview());
        }

        [Fact]
        public void ImportIntoASheet()
        {
            Assert.Empty(Open(QueryView("select * from Members", Par("City", 2, "System.String"))));
            Select(Field<ListBox>("cbMasterBase"), "Name", "City");
            Click("btnRight");
            ParameterControl("City").Text = "Odense";
            // The import shows no message and closes the window.
            Assert.Empty(Click("btnImport"));
            Assert.True(form.IsDisposed);
            var ws = (Excel.Worksheet)excel.Worksheets[2];
            Func<int, int, object> cell = (r, c) => ((Excel.Range)ws.Cells[r, c]).get_Value();
            Assert.Equal("Members", ws.Name);
            // Row 1 holds the headers and rows 2 and 3 the two members of that city; row 4 is
            // empty. Row 5000 column 2 holds Members.
            Assert.Equal(new[] { "Name", "City", "Bo Jensen", "Odense", "Erik Berg", null, "Members" },
                new[] { cell(1, 1), cell(1, 2), cell(2, 1), cell(2, 2), cell(3, 1), cell(4, 1), cell(5000, 2) });
            Assert.True(excel.ActiveWindow.FreezePanes);
            Assert.Equal("TableStyleLight2", ws.ListObjects[1].TableStyle);
        }

        [Fact]
        public void Templates_QuickListAndShortcut_GoldAndSilverFeaturesRefusedUnderBronze()
        {
            Assert.Empty(Open(QueryView("select * from Members", Par("Name", 1, "System.String"))));
            Click("btnRightAll");
            ParameterControl("Name").Text = "Bo Jensen";
            var name = Field<TextBox>("ttReportName");
            var list = Field<ComboBox>("cmbReport");
            foreach (string template in new[] { "A", "B" })
            {
                name.Text = template;
                // Each template is saved as view_template.lre in the private folder.
                Assert.Equal(new[] { "Saved: Template Saved and can be selected in TemplateList" }, Click("Savetm"));
            }
            name.Text = "C";
            // Under Bronze a third template is refused, and no file is written for it.
            Assert.Equal(new[] { "Upgrade: In Bronze version you can save max 2 userdefined reports. Upgrade ?" }, Click("Savetm"));
            // The template list keeps a Select entry next to the saved templates.
            Assert.Equal(new[] { "A", "B", "Select" }, Items("cmbReport").OrderBy(t => t));
            string folder = Properties.Settings.Default.PrivateFolder;
            Assert.False(File.Exists(Path.Combine(folder, "Members_C.lre")));

            // Selecting a template restores its fields and values
            Click("btnClear");
            ParameterControl("Name").Text = "";
            // Select is chosen first, so choosing A afterwards is a change of selection.
            list.SelectedIndex = 0;
            list.SelectedItem = "A";
            Assert.Equal(new[] { "MemberId", "Name", "City", "Joined", "Fee" }, Items("lstSelected"));
            Assert.Equal("Bo Jensen", ParameterControl("Name").Text);

            list.SelectedItem = "B";
            Assert.Empty(Click("btnDeleteTemplate"));
            Assert.False(File.Exists(Path.Combine(folder, "Members_B.lre")));
            // Deleting B removes its file and its entry from the list.
            Assert.Equal(new[] { "Select", "A" }, Items("cmbReport"));

            string mailed = Path.Combine(TestEnvironment.NewFolder("mail"), "Members_Mailed.lre");
            File.Copy(Path.Combine(folder, "Members_A.lre"), mailed);
            var messages = Click("btnLoad", dialog =>
            {
                // The handler types the path into the last plain ComboBox of the file dialog. The
                // exact type match skips combo box subclasses. It then presses Open and returns
                // null.
                dialog.Controls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = mailed;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                return null;
            });
            Assert.Equal(new[] { "Template Loaded: Template (" + mailed + ") is loaded and is now in the list" }, messages);
            // The loaded template is listed under the part of its file name after the view name.
            Assert.Equal(new[] { "A", "Mailed", "Select" }, Items("cmbReport").OrderBy(t => t));

            // the quick list and the Custom views shortcut
            Field<CheckBox>("chkQuickList").Checked = true;
            // Ticking the quick list adds the view path with a semicolon to the ShortCuts setting,
            // and unticking empties it.
            Assert.Equal(view + ";", Properties.Settings.Default.ShortCuts);
            Field<CheckBox>("chkQuickList").Checked = false;
            Assert.Equal("", Properties.Settings.Default.ShortCuts);
            list.SelectedItem = "A";
            Assert.Equal(new[] { "Save: Template Saved in Custom view on ZalneLia Start Menu" }, Click("btnShortcut"));
            XElement shortcut = app.AppSettings.Element("Settings").Element("TempShortCuts").Elements().Single();
            // The shortcut keeps the view, the template name and the path. Its query already
            // contains the template's filter.
            Assert.Equal(new[] { "Members", "A", view }, new[] { (string)shortcut.Attribute("View"), (string)shortcut.Attribute("Name"), (string)shortcut.Element("ReportPath") });
            Assert.Contains("[Name] = 'Bo Jensen'", (string)shortcut.Element("Query"));
            // The two ShortCuts values and then the TempShortCuts element were passed to ribbon
            // events, in that order.
            Assert.Equal(new[] { view + ";", "", "TempShortCuts" }, ribbon);

            // sending a template (Gold) and an Excel data connection (not Bronze) end at the licence check
            Assert.Equal(new[] { "Upgrade: In Bronze version you can not share userdefined reports. Upgrade ?" }, Click("btnSend"));
            Assert.Equal(new[] { "Upgrade: In Bronze version you can not save to Excel data connection. Upgrade ?" }, Click("btnExcelData"));
            // Refused under Bronze, the Excel data connection adds no connection to the workbook.
            Assert.Equal(0, excel.ActiveWorkbook.Connections.Count);
        }

        [Fact]
        public void MistakesTheWindowChecks()
        {
            Assert.Empty(Open(QueryView("select * from Members", Par("Name", 1, "System.String", "required") + Par("MemberId", 0, "System.Int32", "required"))));
            // Preview with no fields chosen is refused first.
            Assert.Equal(new[] { "Error: Please select some fields" }, Click("btnPreview"));
            Click("btnRightAll");
            Assert.Equal(new[] { "Error: The field must not be empty" }, Click("btnPreview"));
            // A failed check colours the offending parameter control red.
            Assert.Equal(Color.Red, ParameterControl("Name").BackColor);
            ParameterControl("Name").Text = "Bo Jensen";
            ParameterControl("MemberId").Text = "two";
            // btnImport runs the same checks as preview.
            Assert.Equal(new[] { "Error: The field must be Numeric" }, Click("btnImport"));
            Assert.Equal(Color.Red, ParameterControl("MemberId").BackColor);
            ParameterControl("MemberId").Text = "2";
            Assert.Equal("2", Preview());
        }

        /// <summary>
        /// Testing a field on a query with SQL variables asks for the values of those the query uses.
        /// </summary>
        [Fact]
        public void TestQuery_AsksForTheSqlVariablesTheQueryUses()
        {
            TestEnvironment.Reset();
            view = Path.Combine(Properties.Settings.Default.SharedFolder, "Members.xml");
            File.WriteAllText(view, QueryView("select * from Members m where Fee >= @MinFee and Joined >= @Since",
                Par("MinFee", -1, "Number") + Par("Since", -1, "Date/Time") + Par("Other", -1, "Text")));
            // XmlBuilder is loaded with the view directly; no window is opened.
            XmlBuilder.Instance().Init(view);
            string result = null;
            List<string> asked = null;
            int calls = 0;
            // Database.TestQuery asks for values only for the variables the query uses, so Other
            // is not asked for.
            var messages = Dialogs.Answer(() => result = Database.TestQuery("Members", "Name", "", "m"), dialog =>
            {
                var panel = (Panel)dialog.GetType().GetField("panel1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                var ok = (Button)dialog.GetType().GetField("btnOK", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                // The first prompt gets a value that is not a number, and any later prompt gets
                // valid values.
                if (calls++ == 0)
                {
                    asked = panel.Controls.Cast<Control>().Where(c => !(c is Label)).Select(c => c.Name).ToList();
                    panel.Controls["@MinFee"].Text = "many";
                }
                else
                {
                    panel.Controls["@MinFee"].Text = "450";
                    ((DateTimePicker)panel.Controls["@Since"]).Value = new DateTime(2013, 1, 1);
                }
                // BeginInvoke posts the OK click to the dialog's message loop, so it runs after
                // this handler has returned.
                dialog.BeginInvoke((Action)ok.PerformClick);
                return null;
            });
            Assert.Equal(new[] { "@MinFee", "@Since" }, asked);
            // The non-numeric value gives one error, and TestQuery returns an empty string.
            Assert.Equal(new[] { "Error: The field must be Numeric" }, messages);
            Assert.Equal("", result);
        }
    }
}
