using System;
using System.Linq;
using Xunit;

namespace ZalneLia.Tests
{
    public class ReportDataTests
    {
        [Fact]
        public void ReportData_ReadsBackWhatItWrote_WithQuotesAndAmpersands()
        {
            var data = new CurrentReportData { Pl_Report = true, StartDate = new DateTime(2015, 1, 31), FinishDate = new DateTime(2015, 12, 31) };
            data.SavedFields.Add(new MainData("O'Neil & Co", "Name"));
            data.GroupBy.Add(new MainData("City", "Town <main>"));
            data.SelectedCompanyFields.Add("DK & SE");
            var read = new CurrentReportData();
            read.ReadXmlData(data.GetXmlData());
            Assert.True(read.Pl_Report);
            Assert.Equal(new DateTime(2015, 12, 31), read.FinishDate);
            Assert.Equal("O'Neil & Co:Name", string.Join(",", read.SavedFields.Select(f => f.Value + ":" + f.Name)));
            Assert.Equal("City:Town <main>", string.Join(",", read.GroupBy.Select(f => f.Value + ":" + f.Name)));
            Assert.Equal(new[] { "DK & SE" }, read.SelectedCompanyFields);
        }
    }
}
