using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ADODB;
using System.Reflection;


using Microsoft.Office.Interop.Excel;



namespace ZalneLia
{
    /// <summary>
    /// This class ties into SharedAddin-class.In SharedAddin , the events has been subscribed and relayed to the right functions in this class
    /// </summary>
    public class ExcelApp
    {
        private Microsoft.Office.Core.CommandBar saverToolBar;
        private Microsoft.Office.Core.CommandBarButton SettingsToolBar;
        private Microsoft.Office.Core.CommandBarButton reportCreateButton;
        /// <summary>
        /// object that ties to excel application
        /// </summary>
        Microsoft.Office.Interop.Excel.Application excelApp = null;
        /// <summary>
        /// The path to the file that holds user settings
        /// </summary>
        string XmlSettingsPath = "";
        /// <summary>
        /// event raised when short cuts has been changed
        /// </summary>
        public event ChangeRibbon ChangeReb;
        /// <summary>
        /// event raised when a short cut has been created or modified
        /// </summary>
        public event ChangeRibbonQuery ChangeRebQuery;
        /// <summary>
        /// event raised when ribbon have to change in relation to license
        /// </summary>
        public event ChangeRibbonBuy ChangeRebBuy;

        /// <summary>
        /// delegate for eventto be raised when short cuts has been changed
        /// </summary>
        /// <param name="ReportList"></param>
        public delegate void ChangeRibbon(string ReportList);
        /// <summary>
        /// delegate for event  to be raised when a short cut has been created or modified
        /// </summary>
        /// <param name="Element">the xelement to be modified</param>
        public delegate void ChangeRibbonQuery(System.Xml.Linq.XElement Element);
        /// <summary>
        /// delegate for event to be raised when ribbon have to change in relation to license
        /// </summary>
        /// <param name="type">type of license to be expressed</param>
        public delegate void ChangeRibbonBuy(LicenseType type);
        /// <summary>
        /// Property-returns the User settings for zalnelia in a Xdocument(XML-file)
        /// </summary>
        public System.Xml.Linq.XDocument AppSettings { get; set; }
        public Microsoft.Office.Core.CommandBar SaverToolBar
        {
            get
            {
                return saverToolBar;
            }
            set
            {
                saverToolBar = value;
            }
        }
        public Microsoft.Office.Core.CommandBarButton DynoVisualButtons
        {
            get
            {
                return reportCreateButton;
            }
            set
            {
                reportCreateButton = value;
            }
        }


        /// <summary>
        /// check if setting file exist or is created
        /// </summary>
        private void SettingCheck()
        {
            string CommonSttService = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string settingsservFilPath = CommonSttService + @"\ZalneLia\Andresettings.txt";
            System.IO.Directory.CreateDirectory(CommonSttService + @"\ZalneLia");
            if (!System.IO.File.Exists(settingsservFilPath))
            {
                Helper.SaveAppSettings("Free", "Bronze", "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX");
            }
            // The settings are loaded after the file is created, so a first run also reads valid
            // values.
            Helper.LoadSettings();
            //check if there is a PrivateFolder exists

            if (ZalneLia.Properties.Settings.Default.PrivateFolder.Length == 0)
            {
                string privateFolder = System.Windows.Forms.Application.UserAppDataPath;
                // UserAppDataPath ends in a version folder. Dropping the last segment gives a
                // private folder that stays the same across versions.
                privateFolder = privateFolder.Substring(0, privateFolder.LastIndexOfAny(new char[] { '\\', '/' }));
                ZalneLia.Properties.Settings.Default.PrivateFolder = privateFolder;
                ZalneLia.Properties.Settings.Default.Save();
            }

        }

        /// <summary>
        /// connect ExcelApp to excel and check for setting file and creates one if not there
        /// </summary>
        /// <param name="ExcelObject"></param>
        public ExcelApp(object ExcelObject)
        {
            // The Danish culture is set on the thread that creates this object. It governs how
            // numbers and dates are parsed and formatted in the code that runs on that thread
            // afterwards.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("da-DK");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;

            excelApp = (Microsoft.Office.Interop.Excel.Application)ExcelObject;
            excelApplication = (Microsoft.Office.Interop.Excel.Application)ExcelObject;
            // SettingCheck runs first, so the license and connection settings are loaded before
            // any dialog or report can use them.
            SettingCheck();

            string XmlPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\ZalneLia";
            if (!System.IO.Directory.Exists(XmlPath))
                System.IO.Directory.CreateDirectory(XmlPath);
            XmlSettingsPath = XmlPath + @"\Zalnelia_UserSettings.xml";

            //check if user settingsfile exis
            if (System.IO.File.Exists(XmlSettingsPath))
            {
                AppSettings = System.Xml.Linq.XDocument.Load(XmlSettingsPath);
            }
            else
            {
                // A new settings file gets the skeleton that the rest of the class depends on: a
                // Settings root with TempShortCuts and QueryShortCuts children. Element lookups
                // elsewhere assume these exist.
                AppSettings = new System.Xml.Linq.XDocument();
                System.Xml.Linq.XElement xel = new System.Xml.Linq.XElement("Settings");
                xel.Add(new System.Xml.Linq.XElement("TempShortCuts"));
                xel.Add(new System.Xml.Linq.XElement("QueryShortCuts"));
                AppSettings.Add(xel);

                AppSettings.Save(XmlSettingsPath);
            }

        }

        private  static System.ComponentModel.BackgroundWorker _bw = new System.ComponentModel.BackgroundWorker();
        bool onlyOnce = false;
        /// <summary>
        /// Unlike OpenReport, this form is modal and does not check that the path exists.
        /// </summary>
        public void OpenReportForm(string Reportpath, string TempName)
        {
            runBackground();
            ShowReport frm = new ShowReport(this);
            frm.Reportpath = Reportpath;
            frm.TempName = TempName;
            frm.ShowDialog();
        }
        public static Microsoft.Office.Interop.Excel.Application excelApplication = null;
        public static Microsoft.Office.Interop.Excel.Application GetExcelApplication()
        {
            return excelApplication;
        }

        /// <summary>
        /// executed when Startbutton in Ribbon is clicked
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        void StartButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {

        }

        /// <summary>
        /// RefreshPivotTables- Called after  Generate from sql query takes place. This ways the pivotables creates the new column fields in them.
        /// </summary>
        public void RefreshPivotTables()
        {
            // Excel collections are 1-based, hence the loops from 1 to Count.
            for (int i = 1; i <= excelApp.Worksheets.Count; i++)
            {
                Worksheet ws = (Worksheet)excelApp.Worksheets[i];
                Microsoft.Office.Interop.Excel.PivotTables pivotTbls = (Microsoft.Office.Interop.Excel.PivotTables)ws.PivotTables(Type.Missing);
                if (pivotTbls.Count > 0)
                {
                    for (int x = 1; x <= pivotTbls.Count; x++)
                    {
                        try
                        {
                            // One pivot table that fails to refresh does not stop the others.
                            pivotTbls.Item(x).RefreshTable();
                        }
                        catch (Exception)
                        {
                            //pivot that have no connection to this instance of excel(created from saved one)

                        }
                    }
                }
            }


        }
        /// <summary>
        /// Get a sheet named in excel or creaates one
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        private Worksheet GetSheet(string Name)
        {
            string Sname = "";
            // Excel caps sheet names at 31 characters, so longer names are cut to 30. Two report
            // names that share their first 30 characters therefore land on the same sheet.
            if (Name.Length > 30)
                Sname = Name.Substring(0, 30);
            else
                Sname = Name;

            Worksheet NewSheet = null;
            for (int i = 1; i <= excelApp.Worksheets.Count; i++)
            {
                Worksheet ws = (Worksheet)excelApp.Worksheets[i];
                // A sheet that already has the name is reused with its rows cleared, so running a
                // report again replaces the old data instead of adding a sheet.
                if (ws.Name == Sname)
                {
                    NewSheet = ws;
                    NewSheet.Rows.Clear();
                    break;
                }
            }
            if (NewSheet == null)
            {
                NewSheet = (Worksheet)excelApp.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            // The name is also assigned when the sheet is reused, which leaves its name unchanged.
            NewSheet.Name = Sname;
            return NewSheet;
        }
        /// <summary>
        /// Runs the query against the selected database and filli in the desired sheet it also adds a sheet and sets the format
        /// </summary>
        /// <param name="query">the query to be run as a string</param>
        /// <param name="name">the name and headername of the pivot collumn</param>
        /// <param name="TempPath">The path to the template in privat folder location</param>
        /// <param name="ViewName">Name of the View</param>
        /// <returns>true if an error occurred, otherwise false</returns>
        public bool RunReport(string Query, string Name, string TempPath, string ViewName = "")
        {
            return RunReport(Query, Name, TempPath, ViewName, null);
        }
        /// <summary>
        /// Runs the query, or the stored procedure named in Query with SpParams as its parameters, into the sheet Name
        /// </summary>
        private bool RunReport(string Query, string Name, string TempPath, string ViewName, Dictionary<string, object> SpParams)
        {
            bool failed = false;
            try
            {
                runBackground();
                Worksheet newSheet = GetSheet(Name);

                //Create Excel recordset
                string connectionString = ZalneLia.Properties.Settings.Default.UseConncetionString ? ZalneLia.Properties.Settings.Default.ConString : Helper.GetConnectionString(ZalneLia.Properties.Settings.Default.ServerName, ZalneLia.Properties.Settings.Default.DatabaseName, ZalneLia.Properties.Settings.Default.Trusted, ZalneLia.Properties.Settings.Default.DBUname, ZalneLia.Properties.Settings.Default.DBPwd);


                //Open the recordset
                ADODB.Connection cn = new ADODB.ConnectionClass();
                // A client-side cursor is what makes RecordCount return the real row count below.
                // A server-side forward-only cursor would report -1, and the table range would
                // then be sized wrongly.
                cn.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                cn.Open(connectionString, "", "", -1);
                ADODB.Recordset rs = new ADODB.RecordsetClass();
                rs.ActiveConnection = cn;
                cn.CommandTimeout = 100;
                // The -1 options value means the query text is run as a command, as the trailing
                // note says.
                if (SpParams == null)
                    rs.Open(Query, Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1); //-1 means CommandTypeEnum.adCmdText);
                else
                {
                    ADODB.Command cmd = new ADODB.CommandClass();
                    cmd.ActiveConnection = cn;
                    cmd.CommandText = Query;
                    cmd.CommandType = ADODB.CommandTypeEnum.adCmdStoredProc;
                    foreach (KeyValuePair<string, object> p in SpParams)
                    {
                        ADODB.DataTypeEnum type = p.Value is DateTime ? ADODB.DataTypeEnum.adDate : p.Value is int ? ADODB.DataTypeEnum.adInteger
                            : p.Value is double || p.Value is decimal ? ADODB.DataTypeEnum.adDouble : ADODB.DataTypeEnum.adVarWChar;
                        cmd.Parameters.Append(cmd.CreateParameter(p.Key, type, ADODB.ParameterDirectionEnum.adParamInput, Convert.ToString(p.Value).Length + 1, p.Value));
                    }
                    rs.Open(cmd, Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                }


                int fieldCount = rs.Fields.Count;
                // Both counts must be read before CopyFromRecordset runs, because the copy moves
                // the recordset to its end.
                int recordCount = rs.RecordCount;
                // The marker cells go in row 5000, or in the row below the data when the data
                // reaches row 5000, so that no data row overwrites them.
                int markerRow = Math.Max(5000, recordCount + 2);

                if (TempPath != "")
                {
                    // The marker row holds the report's metadata: column 1 is the template path, 2 is
                    // the report name and 3 is the view name. RefreshAll reads these cells back to
                    // find the query to run again, so the positions must stay in step with it.
                    newSheet.Cells[markerRow, 1] = TempPath;
                }
                if (ViewName != "")
                {
                    newSheet.Cells[markerRow, 3] = ViewName;
                }
                newSheet.Cells[markerRow, 2] = Name;
                CreateHeaders(rs, newSheet);
                // Data starts in row 2 because CreateHeaders writes the field names into row 1.
                newSheet.get_Range("A2", Type.Missing).CopyFromRecordset(rs, Type.Missing, Type.Missing);
                rs.Close();
                cn.Close();

                //freeze header row
                newSheet.Activate();
                newSheet.Application.ActiveWindow.SplitRow = 1;
                newSheet.Application.ActiveWindow.FreezePanes = true;
                //set filter
                Range FilterRange = newSheet.get_Range("A1");
                // The range covers the header row plus the data rows. For example, 10 records with
                // 4 fields give A1:D11.
                FilterRange = FilterRange.get_Resize(recordCount + 1, fieldCount);
                // Spaces are removed because Excel table names cannot contain them.
                FormatAsTable(FilterRange, Name.Replace(" ", ""), "TableStyleLight2");

                RefreshPivotTables();
            }
            catch (Exception ex)
            {
                // The error text is shown to the user and not rethrown.
                failed = true;
                System.Windows.Forms.MessageBox.Show(ex.Message, "Database Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return failed;
        }
        /// <summary>
        /// Create headers in sheet
        /// </summary>
        /// <param name="rsPubs">records</param>
        /// <param name="worksheet">worksheet to be filled</param>
        private void CreateHeaders(ADODB.Recordset rsPubs, Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {

            int cols = rsPubs.Fields.Count;

            //format headercolor
            object start = worksheet.Cells[1, 1];
            // The header fill and bold font cover exactly one cell per field in row 1.
            object end = worksheet.Cells[1, cols];

            Microsoft.Office.Interop.Excel.Range r = worksheet.get_Range(start, end);
            r.Cells.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(235, 235, 235));
            worksheet.get_Range(start, end).Cells.Font.Bold = true;

            //get names of the fields
            for (int f = 0; f < cols; f++)
            {
                string NameOfField = rsPubs.Fields[f].Name;

                //set header row
                worksheet.Cells[1, f + 1] = NameOfField;
            }
        }

        /// <summary>
        /// Used to format data from the query as an Excel list object.
        /// </summary>
        /// <param name="SourceRange"></param>
        /// <param name="TableName"></param>
        /// <param name="TableStyleName">Excel table style</param>
        public void FormatAsTable(Microsoft.Office.Interop.Excel.Range SourceRange, string TableName, string TableStyleName)
        {
            int count = SourceRange.Worksheet.ListObjects.Count;
            ListObject otable = null;
            for (int i = 1; i <= count; i++)
            {
                ListObjects lobjects = SourceRange.Worksheet.ListObjects;
                ListObject lobj = (ListObject)lobjects[i];

                if (lobj.Name == TableName)
                {
                    otable = lobj;
                    break;
                }
            }
            // Only a missing table is created. If a table with this name exists, it is left as it
            // is, together with its range and style.
            if (otable == null)
            {
                //table do not exist and will be created
                SourceRange.Worksheet.ListObjects.Add
                                    (XlListObjectSourceType.xlSrcRange, SourceRange, Type.Missing,
                                    XlYesNoGuess.xlYes, Type.Missing)
                                    .Name = TableName;
                // The table is looked up again by name to set the style, so the name must be one
                // that Excel accepted unchanged.
                SourceRange.Worksheet.ListObjects[TableName].TableStyle
                                                        = TableStyleName;
            }

        }
        /// <summary>
        ///  Opens generated  excel report that is opened from the user 
        /// </summary>
        /// <param name="Reportname">Filepath for Report that should be opened</param>  
        public bool OpenReport(string Reportname)
        {
            runBackground();
            bool ok = false;
            // The return value is true only when the file exists and the form was shown. That form
            // is modeless and set to stay on top.
            if (System.IO.File.Exists(Reportname))
            {
                ShowReport frm = new ShowReport(this);
                frm.Reportpath = Reportname;
                frm.TopMost = true;
                frm.Show();
                ok = true;
            }

            return ok;
        }
        /// <summary>
        /// LicenseType - Returns demo,bronze,silver or gold.
        /// </summary>
        /// <returns></returns>
        internal LicenseType LicenseType()
        {
            // Enum.Parse throws if the stored license text does not name a LicenseType member.
            LicenseType licenseType = (LicenseType)System.Enum.Parse(typeof(LicenseType), ZalneLia.Properties.Settings.Default.LicenseType);
            return licenseType;
        }
        /// <summary>
        /// Update Ribbon User settings have been changed e.g. modified or changed selction)
        /// </summary>
        public void UpdateRebon()
        {
            ChangeRebBuy(LicenseType());


            UpdateRebon(ZalneLia.Properties.Settings.Default.ShortCuts);

            var TempElements = AppSettings.Element("Settings").Element("TempShortCuts");
            ChangeRebQuery(TempElements);

            Dictionary<string, object> spParams = new Dictionary<string, object>();
            spParams.Add("@Koerselsdato", new DateTime(2015, 9, 15));
            spParams.Add("@PeriodeValg",0);
            RunReportSp("Test", "FSP_HentMedlemmerTilKontingentBeregning", spParams);


        }
        /// <summary>
        /// Update Ribbon User settings have been changed e.g. modified or changed selction)
        /// </summary>
        /// <param name="ReportList">ReportList or short cut in list</param>
        internal void UpdateRebon(string ReportList)
        {
            ChangeReb(ReportList);
        }
        /// <summary>
        /// Update Ribbon  because User settings have been changed e.g. modified or changed selction)
        /// </summary>
        /// <param name="View">View name to be created or modified</param>
        /// <param name="Name">Template name to be created or modified</param>
        /// <param name="Query">QUery for tenplate to be created or modified</param>
        /// <param name="ReportPath">The path to template to be created or modified</param>
        internal void UpdateRebonQuery(string View, string Name, string Query, string ReportPath)
        {
            var TempElements = AppSettings.Element("Settings").Element("TempShortCuts");
            // A template is identified by its Name and View pair. SingleOrDefault throws if two
            // entries share the pair. It also fails if an entry lacks either attribute.
            var element = TempElements.Elements().SingleOrDefault(el => el.Attribute("Name").Value == Name
                                                                       && el.Attribute("View").Value == View);
            // The old entry is removed and a new one appended, which moves an edited template to
            // the end of the list.
            if (element != null)
                element.Remove();

            element = new System.Xml.Linq.XElement(
                                    "TempShortCut",
                                        new System.Xml.Linq.XElement("Query", new System.Xml.Linq.XCData(Query)),
                                        new System.Xml.Linq.XElement("ReportPath", new System.Xml.Linq.XCData(ReportPath)),
                                        new System.Xml.Linq.XAttribute("View", View),
                                        new System.Xml.Linq.XAttribute("Name", Name)
                                        );


            TempElements.Add(element);
            // The file is saved before the event fires, so handlers that reload settings see the
            // new entry.
            AppSettings.Save(XmlSettingsPath);

            // Raising an event with no subscriber throws, so the ribbon handlers must be attached
            // before this method is called. The same applies to the other ribbon events.
            ChangeRebQuery(TempElements);

        }
        /// <summary>
        /// my report on toolbar button click
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        void ReportCreateButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MyReports();
        }
        /// <summary>
        /// settings on toolbar button click
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        void SettingsToolBar_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MySettings();
        }

        /// <summary>
        /// Nearly every user action calls this first, so settings changed in dialogs are picked up
        /// before the next operation.
        /// </summary>
        void runBackground()
        {
            Helper.LoadSettings();
            // The settings are reloaded on every call, but the version check starts only once for
            // each instance.
            if (!onlyOnce)
            {
                //start background and check website
                _bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
                _bw.RunWorkerAsync();
                onlyOnce = true;

            }
        }
        private static void OpenWebsite()
        {
            //just to count downloads and opening due to reports made by other programs like SAP or Jeeves.
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {

                    client.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 4.0) (compatible; MSIE 4.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

                    byte[] lastDocumentFetched = client.DownloadData("http://www.reportsite.example/opened/");
                }
            }
            catch (Exception)
            {
            }



        }
        /// <summary>
        /// checks the website for a newer version and offers to go to the download site
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string versionUrl = "http://www.reportsite.example/version.xml";
            try
            {
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(versionUrl);
                reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                string elementName = "";
                string elementValue = "";
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            // Start tags are concatenated, but the end-tag case overwrites the
                            // name. The check below therefore sees only the name of the element
                            // that just closed.
                            elementName = elementName + "<" + reader.Name + ">";
                            break;
                        case System.Xml.XmlNodeType.Text:
                            elementValue = reader.Value;
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            elementName = reader.Name;
                            string currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            // The offer appears whenever the text of a Version element differs
                            // from this assembly's version string, compared as plain text.
                            if (elementValue != currentVersion && elementName == "Version")
                            {
                                string message = "A newer version of zalnelia can be downloaded. Do you wish to go to download site ?";
                                if (MessageBox.Show(message, "Version " + elementValue + " can be downloaded", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
                                {
                                    System.Diagnostics.Process.Start("http://www.reportsite.example/download/");
                                }
                            }
                            break;
                    }
                }
                reader.Close();
                OpenWebsite();
            }
            catch (Exception)
            {
            }
        }
        #region Settings
        /// <summary>
        /// MyReports- (report admin)
        /// </summary>
        public void MyReports()
        {
            runBackground();
            Reportadmin frm = new Reportadmin(this);
            frm.ShowDialog();
        }
        /// <summary>
        /// EnterKey - To Insert a valid license key onbtained from supplier
        /// </summary>
        public void EnterKey()
        {
            ZalneLia.Forms.InsertKey frm = new ZalneLia.Forms.InsertKey();
            frm.ShowDialog();
        }
        /// <summary>
        /// MySettings - zalnelia cnnection settings
        /// </summary>
        public void MySettings()
        {
            runBackground();
            SystemSettings frm = new SystemSettings();
            frm.ShowDialog();
        }
        /// <summary>
        /// Register-Register zalnelia with name /email
        /// </summary>
        public void Register()
        {
            ZalneLia.Forms.Registercontrol frm = new ZalneLia.Forms.Registercontrol();
            frm.ShowDialog();


        }
        /// <summary>
        /// ShowHelp(how to)
        /// </summary>
        public void ShowHelp()
        {
            runBackground();
            AboutDynoVisual frm = new AboutDynoVisual();
            frm.ShowDialog();

        }
        /// <summary>
        /// OpenHelp- Zalnelias built-in help
        /// </summary>
        public void OpenHelp()
        {
            runBackground();
            string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string helpFilePath = appDataPath + @"\ZalneLia\Zalnelia.chm";
            //check if help file is there
            if (System.IO.File.Exists(helpFilePath))
                System.Diagnostics.Process.Start(helpFilePath);
            else
                MessageBox.Show("The file does not exist :" + helpFilePath);
        }

        /// <summary>
        /// Add or delete a shortcut button on toolbar
        /// </summary>
        /// <param name="ReportName">templatename</param>
        /// <param name="Add">if true templatename is added. if false it is deleted</param>
        /// <param name="TempName">templatename</param>
        public void DeletTemplate(string ReportName, bool Add = false, string TempName = "Select")
        {
            //add to Quicklist
            string Shortcuts = ZalneLia.Properties.Settings.Default.ShortCuts;
            // Shortcuts are kept as one semicolon-terminated string. Adding "C" to "A;B;" gives
            // "A;B;C;". The append relies on the stored value being empty or already ending in
            // ";".
            string[] StringSeparators = new string[] { ";" };
            string[] SCList = Shortcuts.Trim().Split(StringSeparators, StringSplitOptions.RemoveEmptyEntries);


            // Names are matched exactly, including case.
            bool thereis = SCList.Any(sc => sc.Equals(ReportName));
            //add to list
            if (Add && !thereis)
            {
                ZalneLia.Properties.Settings.Default.ShortCuts = Shortcuts + ReportName + ";";
            }

            // remove from list
            if (!Add & thereis)
            {
                // When a shortcut is removed, the list is rebuilt from the remaining names.
                // Removing "B" from "A;B;C;" gives "A;C;".
                ZalneLia.Properties.Settings.Default.ShortCuts = "";
                foreach (string Sc in SCList)
                {
                    if (Sc != ReportName)
                        ZalneLia.Properties.Settings.Default.ShortCuts += Sc + ";";
                }
            }


            // The settings are saved and the ribbon is updated even when nothing changed.
            ZalneLia.Properties.Settings.Default.Save();
            UpdateRebon(ZalneLia.Properties.Settings.Default.ShortCuts);
        }
        /// <summary>
        /// ModifyTempShortCuts-
        /// </summary>
        public void ModifyTempShortCuts()
        {
            runBackground();
            Modify frm = new Modify(this);
            frm.ShowDialog();


        }
        /// <summary>
        /// DeleteTemplate
        /// </summary>
        /// <param name="View">view name on xml file for user settings</param>
        /// <param name="Name">templatename on xml file for user settings</param>
        /// <param name="DeleteOriginal">if true the template file will be deleted</param>
        internal void DeleteTemplate(string Name, string View, bool DeleteOriginal = true)
        {
            var TempElements = AppSettings.Element("Settings").Element("TempShortCuts");
            var element = TempElements.Elements().SingleOrDefault(el => el.Attribute("Name").Value == Name && el.Attribute("View").Value == View);
            // The settings file is only rewritten, and the ribbon only told, when an entry was
            // actually removed.
            if (element != null)
            {
                element.Remove();

                AppSettings.Save(XmlSettingsPath);
                ChangeRebQuery(TempElements);
            }
            //Remove the template file
            if (DeleteOriginal == true)
            {
                // The template file name is built as View_Name.lre in the private folder. For
                // example, view "Sales" and name "Q1" give Sales_Q1.lre.
                string filepath = ZalneLia.Properties.Settings.Default.PrivateFolder + @"\" + View + "_" + Name + ".lre";
                // File.Delete does not throw when the file is already gone.
                System.IO.File.Delete(filepath);
            }

        }
        #endregion
        /// <summary>
        /// RefreshAll-refreshes data from by running the query again on active workbook
        /// </summary>
        public void RefreshAll()
        {
            runBackground();
            var TempElements = AppSettings.Element("Settings").Element("TempShortCuts");
            for (int i = 1; i <= excelApp.Worksheets.Count; i++)
            {
                Worksheet ws = (Worksheet)excelApp.Worksheets[i];
                // RunReport writes the marker cells in row 5000, or below its data (the sheet's
                // last used row) when the data reaches row 5000. Sheets that were not made by
                // RunReport have other values there (read as text) or none; no template matches,
                // and the sheet is skipped.
                int markerRow = Math.Max(5000, ws.UsedRange.Row + ws.UsedRange.Rows.Count - 1);
                string TempPath = Convert.ToString((ws.Cells[markerRow, 1] as Microsoft.Office.Interop.Excel.Range).get_Value());
                string NameValue = Convert.ToString((ws.Cells[markerRow, 2] as Microsoft.Office.Interop.Excel.Range).get_Value());
                string ViewName = Convert.ToString((ws.Cells[markerRow, 3] as Microsoft.Office.Interop.Excel.Range).get_Value());

                var element = TempElements.Elements().SingleOrDefault(el => el.Attribute("Name").Value == NameValue && el.Attribute("View").Value == ViewName);
                if (element != null)
                {
                    string Query = element.Element("Query").Value;
                    string ReportPath = element.Element("ReportPath").Value;
                    // The query and path come from the settings file, not from the sheet, so later
                    // edits to a template apply on refresh.
                    RunReport(Query, NameValue, ReportPath, ViewName);
                }



            }
        }
        /// <summary>
        /// Runs a stored procedure with the values as its parameters and fills in the sheet as RunReport does
        /// </summary>
        /// <param name="SheetName">name of the sheet</param>
        /// <param name="Procedure">the stored procedure</param>
        /// <param name="Values">parameter names and values</param>
        public void RunReportSp(string SheetName, string Procedure, Dictionary<string, object> Values)
        {
            RunReport(Procedure, SheetName, "", "", Values);
        }
    }
}
