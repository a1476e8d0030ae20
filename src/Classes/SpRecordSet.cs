/*
 * Turns stored-procedure definitions into SQL text. CreateSPQuery writes the data source line and
 * an exec call, using literal values taken from the XmlBuilder parameter definitions, where a
 * value given by the caller wins over the default. RunSpShema connects to the database, calls the
 * procedure with the caller's parameters in schema-only mode, and turns the result columns into a
 * table-variable declaration. It returns that declaration through an out parameter and returns the
 * schema table itself. GetDBType maps each column's CLR type to the SqlDbType name used in that
 * declaration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.ComponentModel;



namespace ZalneLia.Classes
{
    public class spRecordSet
    {
        /// <summary>
        /// Create a instance of the SpRecordSet custom object
        /// </summary>
        public spRecordSet()
        {
        }
        public spRecordSet(Excel.Application ExcelApp)
        {
            excelApp = ExcelApp;
        }
        Excel.Application excelApp = null;


        /// <summary>
        /// Converts the type's short name through the DbType converter, e.g. Int32 becomes
        /// DbType.Int32 and then SqlDbType.Int. If a name matches no DbType member, the conversion
        /// throws and the new parameter's default type is returned.
        /// </summary>
        private System.Data.SqlDbType GetDBType(System.Type theType)
        {
            SqlParameter p = null;
            TypeConverter tc = null;
            p = new SqlParameter();
            tc = TypeDescriptor.GetConverter(p.DbType);
            if (tc.CanConvertFrom(theType))
            {
                p.DbType = (DbType)(tc.ConvertFromString(theType.Name));
            }
            else
            {
                //Try brute force 
                try
                {
                    p.DbType = (DbType)(tc.ConvertFromString(theType.Name));
                }
                catch (Exception ex)
                {
                    //    ' Do Nothing - will return default value
                }
            }
            return p.SqlDbType;
        }



        /// <summary>
        /// Output has three parts: the data source, a blank line, then "exec proc 'a',5,null;"
        /// followed by two line breaks. The parameter order follows xb.ParamList, not the order of
        /// the list passed in.
        /// </summary>
        internal string CreateSPQuery(IEnumerable<SpParameterList> ParamList)
        {
            StringBuilder sb = new StringBuilder();
            XmlBuilder xb = XmlBuilder.Instance();
            sb.AppendLine(xb.DataSource);
            sb.AppendLine();
            sb.Append("exec " + xb.StoreProcedure + " ");
            string buildParam = "";

            foreach (var item in xb.ParamList)
            {
                // Single throws if the list passed in lacks this name or holds it twice. An empty
                // value there falls back to the definition's own value.
                string pVal = ParamList.Single(pa => pa.ParamName == item.ParamName).ParamValue;
                if (pVal.Length == 0)
                    pVal = item.ParamValue;
                //DateTime is configured differently 
                if (item.ParamType.Equals("Date/Time") && pVal.Length > 0 && pVal.ToLower() != "null")
                {
                    //20130401'
                    DateTime dt = Convert.ToDateTime(pVal);
                    // Writes year, month and day with no separators, padding month and day to two
                    // digits: month 3 and day 7 become "03" and "07" after the four-digit year.
                    pVal = dt.Year.ToString() + ((dt.Month > 9) ? dt.Month.ToString() : "0" + dt.Month.ToString()) + ((dt.Day > 9) ? dt.Day.ToString() : "0" + dt.Day.ToString());
                }
                // Numbers and null are written bare and lowercased. Everything else is quoted,
                // with inner single quotes doubled, so O'Neil becomes 'O''Neil'.
                if (item.ParamType.Equals("Number") || pVal.ToLower() == "null")
                    buildParam += pVal.ToLower() + ",";
                else
                    buildParam += "'" + pVal.Replace("'", "''") + "',";
            }
            // Removes the trailing comma. With no parameters the text ends in "exec proc ;".
            if (buildParam.Length > 0)
                buildParam = buildParam.Substring(0, buildParam.Length - 1);

            sb.Append(buildParam + ";");
            sb.AppendLine();
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// The parameter values here come straight from the list passed in, with no fallback to the
        /// XmlBuilder defaults.
        /// </summary>
        internal DataTable RunSpShema(string spName, IEnumerable<SpParameterList> ParamList, out string dataSource)
        {
            dataSource = "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SET NOCOUNT ON;");
            sb.AppendLine("Declare @tablevar1 TABLE (");
            DataTable dt = null;
            try
            {
                // Uses the stored connection string when UseConncetionString is set; otherwise one
                // is built from the server, database and credential settings.
                string con = Properties.Settings.Default.UseConncetionString ? Properties.Settings.Default.ConString : Helper.GetConnectionStringReader(Properties.Settings.Default.ServerName
                , Properties.Settings.Default.DatabaseName,
                Properties.Settings.Default.Trusted,
                Properties.Settings.Default.DBUname,
                Properties.Settings.Default.DBPwd);

                string procedureName = spName.Trim();

                using (SqlConnection scon = new SqlConnection(con))
                {
                    scon.Open();
                    SqlCommand comm = new SqlCommand(procedureName, scon);
                    comm.CommandTimeout = 100;
                    comm.CommandType = CommandType.StoredProcedure;
                    foreach (var item in ParamList)
                    {
                        object o = null;
                        // The literal text "null" becomes DBNull. A Number becomes an int and a
                        // Date/Time becomes yyyyMMdd text; empty Number or Date/Time values fall
                        // through and are passed as an empty string.
                        if (item.ParamValue != "null")
                        {
                            // Convert.ToInt32 throws on text that is not an integer, and the catch
                            // below reports it.
                            if (item.ParamType == "Number" && item.ParamValue.Length > 0)
                                o = Convert.ToInt32(item.ParamValue);
                            else if (item.ParamType == "Date/Time" && item.ParamValue.Length > 0)
                            {
                                DateTime dte = Convert.ToDateTime(item.ParamValue);
                                o = dte.Year.ToString() + ((dte.Month > 9) ? dte.Month.ToString() : "0" + dte.Month.ToString()) + ((dte.Day > 9) ? dte.Day.ToString() : "0" + dte.Day.ToString());
                            }
                            else
                            {
                                o = item.ParamValue;
                            }
                        }
                        else
                            o = DBNull.Value;

                        comm.Parameters.AddWithValue("@" + item.ParamName, o);

                    }
                    // SchemaOnly returns column metadata without result rows. Each schema row
                    // describes one result column.
                    SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SchemaOnly);
                    dt = reader.GetSchemaTable();
                    foreach (DataRow r in dt.Rows)
                    {
                        string colName = "";
                        System.Type type = null;
                        foreach (DataColumn c in dt.Columns)
                        {
                            // The schema table's ColumnName and DataType columns hold the column's
                            // name and its CLR type.
                            if (c.ColumnName == "ColumnName")
                                colName = r[c].ToString();
                            else if (c.ColumnName == "DataType")
                                type = (System.Type)r[c];
                        }

                        System.Data.SqlDbType sqlType = GetDBType(type);
                        string toDisplayType = sqlType.ToString();

                        // Adds a size to variable types, so a decimal column Amount becomes the
                        // line "Amount  Decimal (18,5),".
                        if (sqlType == SqlDbType.NVarChar)
                            toDisplayType = sqlType.ToString() + " (250)";
                        else if (sqlType == SqlDbType.VarChar)
                            toDisplayType = sqlType.ToString() + " (250)";
                        else if (sqlType == SqlDbType.Decimal)
                            toDisplayType = sqlType.ToString() + " (18,5)";




                        string line = string.Format("{0}  {1},", colName, toDisplayType);
                        sb.AppendLine(line);
                    }
                    scon.Close();
                }
                string declaration = sb.ToString();
                // Every column line ends in a comma, so the last comma is always the trailing one,
                // even though "(18,5)" has a comma inside. With no result columns there is no
                // comma at all: LastIndexOf gives -1, Substring throws, and the catch returns
                // null.
                declaration = declaration.Substring(0, declaration.LastIndexOf(","));
                declaration += ");";
                dataSource = declaration;

            }
            catch (System.ApplicationException aex)
            {
                // After either failure dataSource is still "", because it is set only when the
                // declaration is complete.
                dt = null;
                MessageBox.Show(aex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Exception ex)
            {
                dt = null;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return dt;

        }
    }
}
