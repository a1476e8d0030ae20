/*
 * Runs the add-in's SQL-building and database code against the configured database and checks the
 * tables, schemas and query text that come back. Each test that queries first calls
 * TestEnvironment.Reset. ConnectionString builds the reader connection from the saved settings.
 * Queries go through Database.SqlCommandDataReader, which returns a DataTable whose column types
 * follow the values read. The stored-procedure test also fills the shared XmlBuilder instance,
 * whose ParamList CreateSPQuery draws on, so those settings are made before the query text is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using ZalneLia.Classes;

namespace ZalneLia.Tests
{
    /// <summary>
    /// The add-in's SQL against the SQL Server stand-in, through the add-in's own database code.
    /// </summary>
    public class SqlServerTests
    {
        /// <summary>
        /// Builds the connection string the way the add-in does, from the saved server, database,
        /// trusted flag, user name and password, so a test reaches whatever the settings point at.
        /// </summary>
        static string ConnectionString()
        {
            var s = ZalneLia.Properties.Settings.Default;
            return Helper.GetConnectionStringReader(s.ServerName, s.DatabaseName, s.Trusted, s.DBUname, s.DBPwd);
        }

        [Fact]
        public void QueryBuilderBatch_FiltersByListAndDateRange_WithTypesFromData()
        {
            TestEnvironment.Reset();
            // CreateTsqlParam declares @City from the list, and the query reads @City_tmp, so the
            // test relies on that helper declaring it too. Only members in Aarhus or Odense who
            // joined on or after 20 January 2014 pass; the outer range 20120101 to 20160211 keeps
            // them all.
            string sql = XMLDataObject.CreateTsqlParam(new List<string> { "Aarhus", "Odense" }, "@City")
                + "Declare @From  varchar(10);\nSet @From='20140120';\n"
                + "Select top 1000 * From (select  Distinct  m.[Name] as  [Member] \n, m.[Joined] as  [Joined] \n, m.[Fee] as  [Fee] \n, m.[Active] as  [Active] "
                + "from Members m where m.City in (Select Value from @City_tmp) and m.Joined >= @From) as Main  WHERE [Joined] between '20120101' AND '20160211'";

            DataTable dt = Database.SqlCommandDataReader(ConnectionString(), sql);

            // The types come from the values read, so a fee of 300.5 must arrive as double and
            // Active as bool, not as text.
            Assert.Equal(new[] { typeof(string), typeof(DateTime), typeof(double), typeof(bool) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // An empty filter with a sort on Member fixes the order whatever order the server
            // returns, so rows[0] is Carl O'Neil.
            DataRow[] rows = dt.Select("", "Member");
            Assert.Equal(new[] { "Carl O'Neil", "Erik Berg" }, rows.Select(r => (string)r["Member"]));
            // Skip(1) drops the name; what remains is Carl O'Neil's joined date, his fee and his
            // inactive flag.
            Assert.Equal(new object[] { new DateTime(2014, 1, 20), 300.5, false }, rows[0].ItemArray.Skip(1));
        }

        [Fact]
        public void StoredProcedureSchema_GivesDatasetThatRunsTheProcedure()
        {
            TestEnvironment.Reset();
            const string name = "FSP_HentMedlemmerTilKontingentBeregning";
            var parameters = new List<SpParameterList>
            {
                new SpParameterList { ParamName = "Koerselsdato", ParamType = "Date/Time", ParamValue = "2015-09-15" },
                new SpParameterList { ParamName = "PeriodeValg", ParamType = "Number", ParamValue = "0" }
            };
            DataTable schema = null;
            string dataset = null;

            // RunSpShema hands back the schema and, through out, the dataset text. Dialogs.Answer
            // answers any dialog and collects its message, so an empty list means nothing was
            // reported.
            List<string> messages = Dialogs.Answer(() => schema = new spRecordSet().RunSpShema(name, parameters, out dataset));

            Assert.Empty(messages);
            Assert.Equal(new[] { "MemberId", "Name", "Joined", "Fee", "PaidTotal" }, schema.Rows.Cast<DataRow>().Select(r => (string)r["ColumnName"]));
            // The dataset is a table-variable declaration with one line per result column: int
            // becomes Int, text NVarChar (250) and the numeric columns Float.
            Assert.Equal(string.Join(Environment.NewLine, "SET NOCOUNT ON;", "Declare @tablevar1 TABLE (", "MemberId  Int,", "Name  NVarChar (250),",
                "Joined  DateTime,", "Fee  Float,", "PaidTotal  Float);"), dataset);

            // CreateSPQuery draws on this builder's ParamList, so the builder is filled before the
            // query is built.
            XmlBuilder builder = XmlBuilder.Instance();
            builder.DataSource = dataset;
            builder.StoreProcedure = name;
            builder.ParamList = parameters;
            DataTable dt = Database.SqlCommandDataReader(ConnectionString(), new spRecordSet().CreateSPQuery(parameters));
            Assert.Equal(new object[] { 1, 2, 3, 4 }, dt.Rows.Cast<DataRow>().Select(r => r["MemberId"]));
            // PaidTotal arrives as double, hence 450.0 rather than 450.
            Assert.Equal(new object[] { 450.0, 450.0, 300.5, 600.0 }, dt.Rows.Cast<DataRow>().Select(r => r["PaidTotal"]));

            // Values left blank take the view's defaults again; a date may be null; a procedure may have no parameters
            builder.ParamList = parameters.Select(p => new SpParameterList { ParamName = p.ParamName, ParamType = p.ParamType, ParamValue = p.ParamValue }).ToList();
            string sql = new spRecordSet().CreateSPQuery(parameters);
            var blank = parameters.Select(p => new SpParameterList { ParamName = p.ParamName, ParamValue = "" }).ToList();
            // Blank values with no type give exactly the same text, so each blank is filled from
            // the builder's matching entry.
            Assert.Equal(sql, new spRecordSet().CreateSPQuery(blank));
            blank[0].ParamValue = "null";
            // The text null goes in unquoted as the date argument, while PeriodeValg still takes
            // its 0 from the builder.
            Assert.Contains("exec " + name + " null,0;", new spRecordSet().CreateSPQuery(blank));
            builder.ParamList = new List<SpParameterList>();
            // With the builder's list empty the call has no arguments, even though blank still
            // holds two entries, so the arguments follow the builder's parameters.
            Assert.Contains("exec " + name + " ;", new spRecordSet().CreateSPQuery(blank));
        }

        /// <summary>
        /// The ledger report's query: each of the user's filters adds its condition, an account whose lookup finds
        /// nothing adds none, and summing every field groups by none.
        /// </summary>
        [Fact]
        public void ExternalCostBuilder_FiltersAndAllSummedFields()
        {
            TestEnvironment.Reset();
            // The account filter looks its value up through this procedure. It returns only member
            // names equal to the filter, and no member is named 9999, so the lookup comes back
            // empty.
            TestEnvironment.LoadScript("CREATE PROCEDURE spo.SPOReportList @Filter NVARCHAR(200) AS SELECT Name FROM Members WHERE Name = @Filter");
            var amount = new MainData("factLEDGERTRANS:AMOUNTMST", "Amount");
            var view = new CurrentReportData { StartDate = new DateTime(2015, 1, 1), FinishDate = new DateTime(2015, 12, 31) };
            view.SavedFields.Add(amount);
            view.GroupBy.Add(amount);
            string[] filters = { "1_CONTRACT:C-1", "2_REGNO:R-2", "3_Project:P-3", "4_REALESTATE:E-4", "5_ACCOUNTNUM:9999", "6_VENDOR:V-6" };
            // Each filter is a TextBox whose Tag holds a number, an underscore and the field name,
            // and whose Text holds the value typed.
            view.Filters.AddRange(filters.Select(f => new System.Windows.Forms.TextBox { Tag = f.Split(':')[0], Text = f.Split(':')[1] }));

            string sql = ExternalCostBuilder.CreateSQL(false, view).ToString();

            // Each field maps to its own column, matched as a substring with Like: CONTRACT to
            // DIMENSION6_, REGNO to DIMENSION2_, Project to DIMENSION5_, REALESTATE to DIMENSION4_
            // and VENDOR to the vendor account of t2.
            foreach (string condition in new[] { "LedgerTrans.DIMENSION6_ Like '%C-1%'", "LedgerTrans.DIMENSION2_ Like '%R-2%'", "LedgerTrans.DIMENSION5_ Like '%P-3%'",
                "LedgerTrans.DIMENSION4_ Like '%E-4%'", "t2.[VENDOR ACCOUNT] Like '%V-6%'" })
                Assert.Contains(" and " + condition, sql);
            // Building the query must leave the filter controls' tags and texts as they were.
            Assert.Equal(filters, view.Filters.Select(c => c.Tag + ":" + c.Text));
            Assert.DoesNotContain("Contract.", sql);
            Assert.DoesNotContain("()", sql);
            // Amount is the only saved field and also the only group-by entry, yet it is summed,
            // so no GROUP BY is expected.
            Assert.DoesNotContain("GROUP BY", sql);
        }

        /// <summary>
        /// The ledger report's own settings, read back from the text GetXmlData writes.
        /// </summary>
        [Fact]
        public void ReportData_ReadsBackWhatItWrote_WithQuotesAndAmpersands()
        {
            var data = new CurrentReportData { Pl_Report = true, StartDate = new DateTime(2015, 1, 31), FinishDate = new DateTime(2015, 12, 31) };
            // The values hold an apostrophe, ampersands and angle brackets, which must be escaped
            // when written and restored when read.
            data.SavedFields.Add(new MainData("O'Neil & Co", "Name"));
            data.GroupBy.Add(new MainData("City", "Town <main>"));
            data.SelectedCompanyFields.Add("DK & SE");
            var read = new CurrentReportData();
            // A fresh object is filled only from the text GetXmlData produced.
            read.ReadXmlData(data.GetXmlData());
            Assert.True(read.Pl_Report);
            Assert.Equal(new DateTime(2015, 12, 31), read.FinishDate);
            // Each field is checked as Value:Name, so swapping the two would fail.
            Assert.Equal("O'Neil & Co:Name", string.Join(",", read.SavedFields.Select(f => f.Value + ":" + f.Name)));
            Assert.Equal("City:Town <main>", string.Join(",", read.GroupBy.Select(f => f.Value + ":" + f.Name)));
            Assert.Equal(new[] { "DK & SE" }, read.SelectedCompanyFields);
        }

        [Fact]
        public void FailingStatement_RaisesTheServersMessage()
        {
            TestEnvironment.Reset();
            // The unknown column makes the server reject the statement, and the SqlException must
            // carry the server's own text.
            var e = Assert.Throws<SqlException>(() => Database.SqlCommandDataReader(ConnectionString(), "select m.[Nope] from Members m"));
            Assert.Contains("no such column: m.Nope", e.Message);
        }
    }
}
