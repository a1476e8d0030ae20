/*
 * Holds one report's settings and converts them to and from a small XML string. The settings are
 * the date range, the profit-and-loss flag, the chosen fields, the grouped fields, the selected
 * company values and the filter controls. GetXmlData writes the flag, the dates and the three
 * lists. ReadXmlData clears those lists and refills them from such a string. ReportType and
 * Filters are never written, so a round trip does not restore them. The SQL builder reads the Tag
 * and Text of each control in Filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace ZalneLia
{
    public class CurrentReportData
    {
        //Holds the name of the report eg Ledger Trans
        public string ReportType { get; set; }
        //Holds the start date for the report
        public DateTime StartDate { get; set; }
        //Holds the finish date for the report
        public DateTime FinishDate { get; set; }
        //Holds if this is a profit and loss report
        public bool Pl_Report { get; set; }
        //Holds the saved fields of the report
        public List<MainData> SavedFields { get; set; }
        //Holds the Grouped fields of the report
        public List<MainData> GroupBy { get; set; }
        //Hold the saved company fields selected for the report
        public List<string> SelectedCompanyFields { get; set; }
        //Holds the saved filters selected for the report
        public List<Control> Filters = new List<Control>();

        /// <summary>
        /// The lists start empty so that GetXmlData can iterate them and ReadXmlData can Clear them
        /// without null checks. Filters is initialised where it is declared.
        /// </summary>
        public CurrentReportData()
        {
            SavedFields = new List<MainData>();
            GroupBy = new List<MainData>();
            SelectedCompanyFields = new List<string>();
        }

        /// <summary>
        /// Builds the XML by string concatenation. Dates keep only the date part, in the current
        /// culture's short format, and ReadXmlData parses them back with Convert.ToDateTime, so
        /// both sides need a compatible culture.
        /// </summary>
        internal string GetXmlData()
        {
            string Xmldata = "<MyData>";
            Xmldata += "<PL>" + (Pl_Report ? "1" : "0");
            Xmldata += "</PL>";
            Xmldata += "<StartDate>" + StartDate.ToShortDateString();
            Xmldata += "</StartDate>";
            Xmldata += "<FinishDate>" + FinishDate.ToShortDateString();
            Xmldata += "</FinishDate>";

            Xmldata += "<MainData>";
            foreach (var data in SavedFields)
            {
                // SecurityElement.Escape turns the characters & < > " and ' into entities, so a
                // name containing a single quote cannot end the single-quoted attribute early.
                Xmldata += "<Data Value='" + SecurityElement.Escape(data.Value) + "' Name='" + SecurityElement.Escape(data.Name) + "' />";

            }
            Xmldata += "</MainData>";

            Xmldata += "<GroupBy>";
            foreach (var data in GroupBy)
            {
                Xmldata += "<Group Value='" + SecurityElement.Escape(data.Value) + "' Name='" + SecurityElement.Escape(data.Name) + "' />";

            }
            Xmldata += "</GroupBy>";

            Xmldata += "<CountryData>";
            foreach (string data in SelectedCompanyFields)
            {

                // Company selections are stored as Country elements, and ReadXmlData reads them
                // back under that name.
                Xmldata += "<Country Value='" + SecurityElement.Escape(data) + "' />";

            }
            Xmldata += "</CountryData>";
            Xmldata += "</MyData>";
            return Xmldata;
        }

        /// <summary>
        /// Clears the lists first so loaded values replace the current ones instead of being
        /// appended. If parsing fails partway, the lists are left holding whatever was added before
        /// the failure.
        /// </summary>
        internal void ReadXmlData(string Xml)
        {
            try
            {
                SavedFields.Clear();
                SelectedCompanyFields.Clear();
                GroupBy.Clear();
                // With DTDs prohibited and no resolver, a document that declares a DTD throws
                // instead of being processed, and no external resource is fetched.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
                XDocument xmldocs;
                using (var reader = XmlReader.Create(new StringReader(Xml), settings))
                {
                    xmldocs = XDocument.Load(reader);
                }
                // A missing MyData or PL element causes a NullReferenceException, which the catch
                // below wraps. Any PL text other than "1" reads as false.
                Pl_Report = xmldocs.Element("MyData").Element("PL").Value == "1";
                StartDate =
                    Convert.ToDateTime(xmldocs.Element("MyData").Element("StartDate").Value);
                FinishDate =
                    Convert.ToDateTime(xmldocs.Element("MyData").Element("FinishDate").Value);


                // Descendants searches the whole tree, so Data elements are collected wherever
                // they sit, not only under MainData. A missing Value or Name attribute throws.
                var data = from c in xmldocs.Descendants("Data") select c;
                foreach (XElement result in data)
                {
                    var maindata = new MainData(result.Attribute("Value").Value, result.Attribute("Name").Value);
                    SavedFields.Add(maindata);

                }
                data = from c in xmldocs.Descendants("Group") select c;
                foreach (XElement result in data)
                {
                    var maindata = new MainData(result.Attribute("Value").Value, result.Attribute("Name").Value);
                    GroupBy.Add(maindata);

                }
                data = from c in xmldocs.Descendants("Country") select c;
                foreach (XElement result in data)
                {
                    SelectedCompanyFields.Add(result.Attribute("Value").Value);

                }


            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, and its message is appended to
                // the fixed prefix.
                throw new ApplicationException("The report data could not be read: " + ex.Message, ex);
            }
        }



    }
}
