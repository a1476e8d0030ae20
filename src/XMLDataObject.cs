/*
 * Static helpers for report files and T-SQL text, with no state shared between them. GetReportList
 * finds report XML files in a folder. SaveReport creates a new report document with an empty root
 * "Data" element and refuses to overwrite an existing one. AddFields rebuilds a DataFields element
 * from a schema-style table. The two CreateTsqlParam overloads build a T-SQL script that declares
 * a variable and fills a table variable with the list's values.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Linq;
using ZalneLia;
using System.IO;
using System.Data;
using System.Text;

namespace ZalneLia {
    
    public class XMLDataObject {
        /// <summary>
        /// Returns the full paths that Directory.GetFiles gives for the top folder only. A missing
        /// folder yields an empty list instead of an exception.
        /// </summary>
        internal static List<string> GetReportList(string path) {
            List<string> FileList = new List<string>();
            if (Directory.Exists(path)) {
                string[] Alldirectory = Directory.GetFiles(path);

                // Files whose path contains "zalnelia_" in any case are left out; the .xml
                // extension test is case-sensitive.
                foreach (string tt in Alldirectory.Where(ts => ts.EndsWith(".xml") && !ts.ToLower().Contains("zalnelia_"))) {
                    FileList.Add(tt);
                }
            }
            return FileList;
        }

        /// <summary>
        /// Removes any existing DataFields child and adds a new empty one, so fields from earlier
        /// calls are lost. Each row needs ColumnName, DataType and IsKey columns, and rows whose
        /// IsKey reads "true" in any case are skipped. Spaces become "_7_" in both the element name
        /// and the Name attribute, so "Unit Price" becomes element Unit_7_Price with Name
        /// "Unit_7_Price".
        /// </summary>
        private static void AddFields(DataTable dt, XElement xel) {
            try {
                XElement datafields = xel.Element("DataFields");
                if (datafields != null) datafields.Remove();

                xel.Add(new XElement("DataFields"));
                datafields = xel.Element("DataFields");
                foreach (DataRow datar in dt.Rows) {
                    string columnName = datar["ColumnName"].ToString();
                    string dataType = datar["DataType"].ToString();
                    string IsKey = datar["IsKey"].ToString();
                    if (IsKey.ToLower() == "true") continue;

                    XElement fields = new XElement(columnName.Replace(" ", "_7_"), dataType);
                    XAttribute fieldAttribute = new XAttribute("Name", columnName.Replace(" ", "_7_"));
                    fields.Add(fieldAttribute);
                    datafields.Add(fields);
                }
               

            }
            catch (Exception) {
                throw;
            }
        }

        internal static string CreateTsqlParam(List<string> thelist, string TableName) {
            StringBuilder retorno = new StringBuilder();
            retorno.AppendLine("DECLARE " + TableName + " varchar(max)");
            retorno.AppendLine("SET " + TableName + "='-'");
            if (thelist.Count > 0) {
                retorno.AppendLine("DECLARE " + TableName + "_tmp TABLE (Value varchar(max))");
                foreach (string n in thelist) {
                    retorno.AppendLine("insert into " + TableName + "_tmp Values ('" + (n ?? "").Replace("'", "''") + "')");
                }
            }
            return retorno.ToString();
        }

        internal static string CreateTsqlParam(List<int> thelist, string TableName) {
            StringBuilder retorno = new StringBuilder();
            retorno.AppendLine("DECLARE " + TableName + " int;");
            retorno.AppendLine("Set " + TableName + " =0;");
            if (thelist.Count > 0) {
                retorno.AppendLine("DECLARE " + TableName + "_tmp TABLE (Value int)");
                foreach (int n in thelist) {
                    retorno.AppendLine("insert into " + TableName + "_tmp Values (" + n + ")");
                }
            }
            return retorno.ToString();
        }

        /// <summary>
        /// Returns "" on success or the exception message on failure, so callers compare the result
        /// with "" instead of catching. The file path is path, a backslash, Name and ".xml". A
        /// duplicate name returns the "already Exits" message and leaves the existing file
        /// untouched.
        /// </summary>
        internal static string SaveReport(string path, string Name) {
            string retorno = "";
            try {
                string FullName = path + "\\" + Name + ".xml";
                if (File.Exists(FullName)) throw new ApplicationException("Report with the same name already Exits");
                XDocument xmlFileD = new XDocument(new XElement("Data"));
                xmlFileD.Save(FullName);
            }
            catch (ApplicationException ae) {
                retorno = ae.Message;
            }
            catch (Exception ex) {
                retorno = ex.Message;
            }
            return retorno;
        }
    }
}
