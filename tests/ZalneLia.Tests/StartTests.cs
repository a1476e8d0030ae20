/*
 * Drives the add-in as Excel's host would. Start calls OnConnection and then the ribbon's onLoad
 * callback named in the custom UI XML. Later calls use the callback names found in that XML and
 * are invoked on SharedAddin by reflection. The ExcelApp held in the add-in's private excelApp
 * field is read after start, so tests can also call it directly. Each test resets the environment
 * before starting. Results are checked in worksheet cells through Row, in the user files, in
 * Properties.Settings.Default and in the count of ribbon invalidations. Dialogs.Answer answers
 * every dialog and returns its messages, so an empty list means nothing went wrong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZalneLia.Tests
{
    /// <summary>
    /// The start and the ribbon and ExcelApp's calls, driven through SharedAddin as Excel's host does.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets its own Excel
        /// application, add-in and ribbon.
        /// </summary>
        Excel.Application excel = new Excel.Application();
        SharedAddin addin = new SharedAddin();
        /// <summary>
        /// Set only by Start, so it is null until then.
        /// </summary>
        ExcelApp app;
        Ribbon ribbon = new Ribbon();

        /// <summary>
        /// Counts how often the add-in invalidates the ribbon
        /// </summary>
        class Ribbon : IRibbonUI
        {
            /// <summary>
            /// Only whole-ribbon Invalidate calls are counted; InvalidateControl is ignored, so the
            /// counts asserted later cover full refreshes alone.
            /// </summary>
            public int Invalidated;
            public void Invalidate() { Invalidated++; }
            public void InvalidateControl(string ControlID) { }
        }

        /// <summary>
        /// Starts the add-in as the host does: OnConnection, then the ribbon's onLoad.
        /// </summary>
        void Start()
        {
            // Waits for background work left by an earlier start before connecting again.
            TestEnvironment.WaitForBackground();
            // OnConnection takes the custom array by ref, so it needs an empty array variable.
            Array custom = new object[0];
            addin.OnConnection(excel, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            // The onLoad name is read from the custom UI, so the test follows whatever callback
            // the XML declares.
            Call(CustomUI().Attribute("onLoad").Value, ribbon);
            // excelApp is private, hence reflection. It is read after onLoad and becomes the
            // target of the tests' direct ExcelApp calls.
            app = (ExcelApp)typeof(SharedAddin).GetField("excelApp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addin);
        }

        /// <summary>
        /// Invokes a public SharedAddin method by name with one argument, the way ribbon callbacks
        /// receive their control. A name with no such method makes GetMethod return null, and the
        /// call then throws.
        /// </summary>
        object Call(string name, object arg) { return typeof(SharedAddin).GetMethod(name).Invoke(addin, new object[] { arg }); }
        XElement CustomUI() { return XElement.Parse(addin.GetCustomUI("Microsoft.Excel.Workbook")); }
        /// <summary>
        /// Single throws unless exactly one element in the UI has that id.
        /// </summary>
        XElement Control(string id) { return CustomUI().Descendants().Single(el => (string)el.Attribute("id") == id); }

        /// <summary>
        /// Clicks a button (or menu item) as Excel does, answering the dialogs that open; returns the messages shown.
        /// </summary>
        List<string> Click(XElement button)
        {
            // The control passed carries the element's id and tag; for a Views item the tag is the
            // view's file.
            return Dialogs.Answer(() => Call((string)button.Attribute("onAction"), new ExcelHost.RibbonControl((string)button.Attribute("id"), (string)button.Attribute("tag"))));
        }

        /// <summary>
        /// The items of a dynamic menu, from its getContent callback.
        /// </summary>
        List<XElement> Menu(string id)
        {
            // getContent returns XML text. The children of its root are the menu items, an empty
            // list when there is nothing to show.
            return XElement.Parse((string)Call(Control(id).Attribute("getContent").Value, new ExcelHost.RibbonControl(id, ""))).Elements().ToList();
        }

        /// <summary>
        /// Reads the first cols cells of a row in the sheet with that name. Empty cells read as
        /// null, and the whole result is null when no sheet has that name. Worksheets is indexed
        /// from 1.
        /// </summary>
        object[] Row(string sheet, int row, int cols = 2)
        {
            for (int i = 1; i <= excel.Worksheets.Count; i++)
            {
                Excel.Worksheet ws = (Excel.Worksheet)excel.Worksheets[i];
                if (ws.Name == sheet)
                    return Enumerable.Range(1, cols).Select(c => ((Excel.Range)ws.Cells[row, c]).get_Value()).ToArray();
            }
            return null;
        }

        [Fact]
        public void StartMakesFirstRunFilesAndShowsRibbon_AndKeepsWhatAnEarlierStartLeft()
        {
            TestEnvironment.Reset();
            // Deleting the AppData folder and clearing PrivateFolder makes this a first run.
            Directory.Delete(TestEnvironment.AppData, true);
            Properties.Settings.Default.PrivateFolder = "";
            Start();

            string licence = File.ReadAllText(Path.Combine(TestEnvironment.AppData, "Andresettings.txt"));
            // The licence file is encrypted; once decrypted it holds a LicenseType:Bronze line,
            // and the settings carry the same type.
            Assert.Contains("LicenseType:Bronze\n", Helper.Decrypt(licence));
            Assert.Equal("Bronze", Properties.Settings.Default.LicenseType);
            XElement user = XElement.Load(Path.Combine(TestEnvironment.AppData, "Zalnelia_UserSettings.xml"));
            Assert.Equal(new[] { "TempShortCuts", "QueryShortCuts" }, user.Elements().Select(el => el.Name.LocalName));
            // On a first run the private folder becomes the parent of Application.UserAppDataPath.
            Assert.Equal(Path.GetDirectoryName(Application.UserAppDataPath), Properties.Settings.Default.PrivateFolder);

            XElement ui = CustomUI();
            // Only controls with an action or dynamic content are listed, in the order the XML
            // gives them.
            Assert.Equal(new[] { "My Reports", "Views", "Custom views", "Refresh", "Modify", "Settings", "Enter key", "Register", "Help", "About" },
                ui.Descendants().Where(el => el.Attribute("onAction") != null || el.Attribute("getContent") != null).Select(el => (string)el.Attribute("label")));
            // Every on... or get... attribute must name a public SharedAddin method, or the host's
            // callback would find nothing.
            foreach (XAttribute callback in ui.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")))
                Assert.NotNull(typeof(SharedAddin).GetMethod(callback.Value));
            Assert.Equal("Bronze", Call(Control("License").Attribute("getLabel").Value, new ExcelHost.RibbonControl("License", "")));
            Assert.Empty(Menu("Views"));
            Assert.Empty(Menu("CustomViews"));

            // A second start finds the files and settings the first one left and shows them
            string folder = Properties.Settings.Default.PrivateFolder;
            // The added TempShortCut has View Members and Name All, which the menu shows as the
            // view, a dash and the name.
            user.Element("TempShortCuts").Add(new XElement("TempShortCut", new XElement("Query", "SELECT 1"), new XElement("ReportPath", "a.xml"), new XAttribute("View", "Members"), new XAttribute("Name", "All")));
            user.Save(Path.Combine(TestEnvironment.AppData, "Zalnelia_UserSettings.xml"));
            Properties.Settings.Default.ShortCuts = TestEnvironment.AppData + @"\Members.xml;";
            // A new add-in on the same Excel application, as in a later session.
            addin = new SharedAddin();
            Start();
            // The licence file is left byte for byte and the private folder kept, not made again.
            Assert.Equal(licence, File.ReadAllText(Path.Combine(TestEnvironment.AppData, "Andresettings.txt")));
            Assert.Equal(folder, Properties.Settings.Default.PrivateFolder);
            Assert.Equal("Members - All", (string)Menu("CustomViews").Single().Attribute("label"));
            // The quick-list entry is the full path of Members.xml, and its label is the file name
            // without folder or extension.
            Assert.Equal("Members", (string)Menu("Views").Single().Attribute("label"));
        }

        [Fact]
        public void ViewsMenuOpensAQuickListedView()
        {
            TestEnvironment.Reset();
            Start();
            string view = Path.Combine(Properties.Settings.Default.SharedFolder, "Members.xml");
            File.WriteAllText(view, "<Data><DataSet Name=\"Members\" IsText=\"True\"><Query>SELECT MemberId, Name FROM Members</Query><StoredProcedure Name=\"\" /><DataSource />"
                + "<DataFields><MemberId Name=\"MemberId\" Hide=\"false\">System.Int32</MemberId><Name Name=\"Name\" Hide=\"false\">System.String</Name></DataFields></DataSet></Data>");
            // With true, DeletTemplate adds the view to the quick list, as
            // SettingsCallsUpdateTheRibbon shows.
            app.DeletTemplate(view, true);

            XElement item = Menu("Views").Single();
            Assert.Equal("Members", (string)item.Attribute("label"));
            Assert.Empty(Click(item));
            // Exactly one ShowReport form must be open, showing the chosen path. It is closed so
            // it does not stay open into later tests.
            ShowReport form = Application.OpenForms.OfType<ShowReport>().Single();
            Assert.Equal(view, form.Reportpath);
            form.Close();
        }

        [Fact]
        public void CustomViewRunsIntoItsSheet_AndRefreshRunsItAgainFromTheSettings()
        {
            TestEnvironment.Reset();
            Start();
            // Saves a template named City for the view Members; clicking it writes into a sheet
            // named after the template.
            app.UpdateRebonQuery("Members", "City", "SELECT Name, City FROM Members WHERE City = 'Aarhus' ORDER BY Name", "Members.xml");
            Assert.Empty(Click(Menu("CustomViews").Single()));
            Assert.Equal(new object[] { "Name", "City" }, Row("City", 1));
            Assert.Equal(new object[] { "Anna Holm", "Aarhus" }, Row("City", 2));
            Assert.Equal(new object[] { "Carl O'Neil", "Aarhus" }, Row("City", 3));
            // Members has two Aarhus rows, sorted by name into rows 2 and 3 below the header, so
            // row 4 is empty.
            Assert.Equal(new object[] { null, null }, Row("City", 4));
            // Row 5000 holds the view file, the template name and the view in its first three
            // cells.
            Assert.Equal(new object[] { "Members.xml", "City", "Members" }, Row("City", 5000, 3));
            // 7776 rows reach past row 5000: the marker cells go below them
            app.UpdateRebonQuery("Members", "Big", "SELECT a.MemberId, b.Name, c.City FROM Members a, Members b, Members c, Members d, Members e", "Members.xml");
            Assert.Empty(Click(Menu("CustomViews").Last()));
            // Five copies of Members joined with no condition give 6^5 = 7776 rows. With the
            // header in row 1 they fill rows 2 to 7777, so the marker lands in row 7778.
            Assert.Equal(new object[] { "Members.xml", "Big", "Members" }, Row("Big", 7778, 3));

            // The templates are edited; Refresh runs the new queries into their sheets and leaves other sheets alone,
            // also one with a number in row 5000
            app.UpdateRebonQuery("Members", "City", "SELECT Name, City FROM Members WHERE City = 'Aalborg'", "Members.xml");
            app.UpdateRebonQuery("Members", "Big", "SELECT Name FROM Members ORDER BY Name", "Members.xml");
            ((Excel.Worksheet)excel.Worksheets[1]).Cells[1, 1] = "kept";
            ((Excel.Worksheet)excel.Worksheets[1]).Cells[5000, 2] = 7;
            // Sheet1 has text in row 1 and a number, not a marker, in row 5000 column 2, so
            // Refresh must leave it alone.
            Assert.Empty(Click(Control("RefreshAll")));
            Assert.Equal(new object[] { "Dorte Lund", "Aalborg" }, Row("City", 2));
            Assert.Equal(new object[] { null, null }, Row("City", 3));
            // Members has six names, now in rows 2 to 7, so row 8 must have been cleared of the
            // old 7776-row result. With the shorter result the marker is back in row 5000.
            Assert.Equal(new object[] { "Anna Holm", null, "Big" }, new[] { Row("Big", 2, 1)[0], Row("Big", 8, 1)[0], Row("Big", 5000)[1] });
            Assert.Equal("kept", Row("Sheet1", 1, 1)[0]);
        }

        [Fact]
        public void HelpSaysTheHelpFileIsMissing()
        {
            TestEnvironment.Reset();
            Start();
            string message = Click(Control("OpenHelp")).Single();
            // The message names the missing file, a path ending in Zalnelia.chm.
            Assert.StartsWith(": The file does not exist :", message);
            Assert.EndsWith("Zalnelia.chm", message);
        }

        [Fact]
        public void RunReportSpPassesTheValuesToTheProcedure_AndShowsAFailure()
        {
            TestEnvironment.Reset();
            Start();
            // The keys carry the @ of the procedure's parameters; the DateTime goes as a date and
            // 1 as a number.
            var values = new Dictionary<string, object> { { "@Koerselsdato", new DateTime(2015, 9, 15) }, { "@PeriodeValg", 1 } };
            Assert.Empty(Dialogs.Answer(() => app.RunReportSp("Fees", "FSP_HentMedlemmerTilKontingentBeregning", values)));
            Assert.Equal(new object[] { "MemberId", "Name", "Joined", "Fee", "PaidTotal" }, Row("Fees", 1, 5));
            // With the date 15 September 2015 and choice 1, members 1, 2 and 4 come back, so row 5
            // is empty.
            Assert.Equal(new object[] { 1, 2, 4, null }, Enumerable.Range(2, 4).Select(r => Row("Fees", r, 1)[0]));
            // Comparing as decimal makes the cell's numeric type irrelevant; member 1's PaidTotal
            // is 450.
            Assert.Equal(450.00m, Convert.ToDecimal(Row("Fees", 2, 5)[4]));
            // In row 5000 the second cell carries the sheet name Fees.
            Assert.Equal("Fees", Row("Fees", 5000, 2)[1]);

            // A text value goes as a text parameter
            values = new Dictionary<string, object> { { "@Koerselsdato", "20150101" }, { "@PeriodeValg", 0 } };
            Assert.Empty(Dialogs.Answer(() => app.RunReportSp("Fees", "FSP_HentMedlemmerTilKontingentBeregning", values)));
            // The rerun replaces the previous rows in the same sheet, now with members 1, 2 and 3.
            Assert.Equal(new object[] { 1, 2, 3, null }, Enumerable.Range(2, 4).Select(r => Row("Fees", r, 1)[0]));

            string message = Dialogs.Answer(() => app.RunReportSp("Fees", "NoSuchProcedure", values)).Single();
            // An unknown procedure shows a message starting Database Error: instead of throwing.
            Assert.StartsWith("Database Error: ", message);
        }

        [Fact]
        public void SettingsCallsUpdateTheRibbon()
        {
            TestEnvironment.Reset();
            Start();
            // UpdateRebon tells the ribbon everything and runs the sample procedure into the sheet Test
            Assert.Empty(Dialogs.Answer(() => app.UpdateRebon()));
            // A single UpdateRebon invalidates the whole ribbon three times.
            Assert.Equal(3, ribbon.Invalidated);
            Assert.Equal(new object[] { 1, 2, 3, 4, null }, Enumerable.Range(2, 5).Select(r => Row("Test", r, 1)[0]));

            // DeletTemplate adds a view to the quick list once and removes it again
            app.DeletTemplate("A.xml", true);
            app.DeletTemplate("B.xml", true);
            app.DeletTemplate("A.xml", true);
            // Adding A.xml a second time changes nothing, and each entry ends with its own
            // semicolon.
            Assert.Equal("A.xml;B.xml;", Properties.Settings.Default.ShortCuts);
            // Without the flag the same call removes the entry.
            app.DeletTemplate("A.xml");
            Assert.Equal("B.xml;", Properties.Settings.Default.ShortCuts);
            Assert.Equal(new[] { "B.xml" }, Menu("Views").Select(el => (string)el.Attribute("tag")));
            // Each of the four DeletTemplate calls invalidated once: 3 + 4 = 7.
            Assert.Equal(7, ribbon.Invalidated);

            // UpdateRebonQuery replaces a template of the same name and view; DeleteTemplate removes it and its file
            string settingsFile = Path.Combine(TestEnvironment.AppData, "Zalnelia_UserSettings.xml");
            // The template file for view Members and name Q is Members_Q.lre in the private
            // folder.
            string template = Path.Combine(Properties.Settings.Default.PrivateFolder, "Members_Q.lre");
            app.UpdateRebonQuery("Members", "Q", "SELECT 1", "Members.xml");
            app.UpdateRebonQuery("Members", "Q", "SELECT 2", "Members.xml");
            app.UpdateRebonQuery("Payments", "Q", "SELECT 3", "Payments.xml");
            Assert.Equal(new[] { "Members - Q", "Payments - Q" }, Menu("CustomViews").Select(el => (string)el.Attribute("label")));
            // The second save replaced the first instead of adding another, so the first Query
            // found is SELECT 2.
            Assert.Equal("SELECT 2", XElement.Load(settingsFile).Descendants("Query").First().Value);
            // The test makes this file itself so its removal can be checked.
            File.WriteAllText(template, "");
            app.DeleteTemplate("Q", "Payments", false);
            app.DeleteTemplate("Q", "Members");
            Assert.Empty(Menu("CustomViews"));
            Assert.Empty(XElement.Load(settingsFile).Descendants("TempShortCut"));
            Assert.False(File.Exists(template));
            // The three saves and two deletes each invalidated once: 7 + 5 = 12.
            Assert.Equal(12, ribbon.Invalidated);
        }
    }
}
