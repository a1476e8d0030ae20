/*
 * Runs a plain SQL query through ExcelApp.RunReport and checks the worksheet it builds. The header
 * sits in row 1 in bold and the four matching rows below it. Row 5000 holds the template path, the
 * title and the view name. The header row is frozen, and a styled table covers the data.
 */
using System.IO;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace ZalneLia.Tests
{
    public class RunReportTests
    {
        /// <summary>
        /// a query is imported into a new sheet with headers, rows, marker cells, frozen header and table style.
        /// </summary>
        [Fact]
        public void RunReport_FillsSheetAsTable()
        {
            TestEnvironment.Reset();
            var excel = new Application();
            var app = new ExcelApp(excel);
            string path = Path.Combine(TestEnvironment.NewFolder("private"), "Members.lre");
            // RunReport returns true on failure, so the variable starts true and must end false.
            bool failed = true;
            var messages = Dialogs.Answer(() => failed = app.RunReport(
                "select MemberId, Name, City from Members where Fee >= 450 order by MemberId", "Member list", path, "Members"));
            TestEnvironment.WaitForBackground();

            Assert.Empty(messages);
            Assert.False(failed);
            // The new sheet is the second worksheet of the workbook and takes the title as its
            // name.
            var ws = (Worksheet)excel.Worksheets[2];
            System.Func<int, int, object> cell = (r, c) => ((Range)ws.Cells[r, c]).get_Value();
            Assert.Equal("Member list", ws.Name);
            Assert.Equal(new object[] { "MemberId", "Name", "City", true }, new[] { cell(1, 1), cell(1, 2), cell(1, 3), ((Range)ws.Cells[1, 3]).Font.Bold });
            Assert.Equal(new object[] { 1, "Anna Holm", "Aarhus" }, new[] { cell(2, 1), cell(2, 2), cell(2, 3) });
            // Four members match, in rows 2 to 5, so row 6 is empty. The null in row 5 shows a
            // member without a city.
            Assert.Equal(new object[] { 6, "Frida Kjaer", null, null }, new[] { cell(5, 1), cell(5, 2), cell(5, 3), cell(6, 1) });
            // Row 5000, far below the data, holds the path, the title and the view name in its
            // first three cells.
            Assert.Equal(new object[] { path, "Member list", "Members" }, new[] { cell(5000, 1), cell(5000, 2), cell(5000, 3) });
            Assert.True(excel.ActiveWindow.FreezePanes);
            ListObject table = ws.ListObjects[1];
            // The table is named after the title with the space removed. It covers the header and
            // four rows, five rows by three columns in all, starting at A1.
            Assert.Equal(new object[] { "Memberlist", "TableStyleLight2", 1, 1, 5, 3 }, new object[] { table.Name, table.TableStyle,
                table.Range.Row, table.Range.Column, table.Range.Rows.Count, table.Range.Columns.Count });
        }
    }
}
