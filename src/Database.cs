/*
 * Static SQL helpers. TestQuery checks one field expression against a dataset's stored query. It
 * splices the field into the select list, may prompt for parameter values, and executes the result
 * on SQL Server, returning an error message or an empty string. The two reader methods run a query
 * through OLE DB or SqlClient and load the whole result into a DataTable.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace ZalneLia
{
    public static class Database
    {

        /// <summary>
        /// Never throws: it returns "" on success and the exception's message otherwise. For
        /// example, First fails when OriginalFieldName is not in OriginalMapper. The reader is
        /// closed without reading any rows, because executing the command is enough to surface
        /// errors.
        /// </summary>
        public static string TestQuery(string dataSetName, string OriginalFieldName, string value, string Alias)
        {
            string error = "";
            try
            {


                XmlBuilder builder = XmlBuilder.Instance();
                MainData data = builder.OriginalMapper.First(tvr => tvr.Value == OriginalFieldName);
                System.Xml.Linq.XElement dataset = builder.GetDataSet("DataSet", dataSetName);
                string query = dataset.Element("Query").Value;
              
                string fieldSelect = "top 1 " + Alias + "." + OriginalFieldName + " as[" + QuoteName(data.Name) + "]";
                
                // A non-empty value replaces the plain column with that expression in parentheses.
                // Either way, the column alias is the mapped display name.
                if (value.Length > 0) fieldSelect = " top 1 (" + value + ") as[" + QuoteName(data.Name) + "]";
                // With "select * from T", the * is removed and the field goes in its place:
                // "select  top 1 a.F as[N]  from T". With no *, the field is inserted after
                // "select" and given a trailing comma, so "select x from T" becomes "select  top 1
                // a.F as[N],  x from T".
                int insertAt = query.IndexOf("*");
                if (insertAt >= 0) query = query.Remove(insertAt, 1);
                else { insertAt = query.ToLower().IndexOf("select") + 6; fieldSelect += ","; }
                query = query.Insert(insertAt, " " + fieldSelect + " ");

                // Uses the stored connection string when that setting is on; otherwise it builds
                // one from the server, database and credential settings.
                string ConnectionString = Properties.Settings.Default.UseConncetionString ? Properties.Settings.Default.ConString : Helper.GetConnectionStringReader(Properties.Settings.Default.ServerName , Properties.Settings.Default.DatabaseName , Properties.Settings.Default.Trusted , Properties.Settings.Default.DBUname , Properties.Settings.Default.DBPwd );
                using (SqlConnection Con = new SqlConnection(ConnectionString))
                {
                    string declarations = "";

                    var variables = new ParamaterSqlRun();
                    string Parameter = XmlBuilder.Instance().RName;
                    // The dialog opens only when HasParameter is true. Whatever text the form has
                    // in Strbuild is then placed in front of the query.
                    if (variables.HasParameter(Parameter, query, true))
                    {
                        variables.ShowDialog();
                    }
                    declarations = variables.Strbuild.ToString();
                    variables.Dispose();


                    string SQL = declarations + query;

                    SqlCommand Command = new SqlCommand(SQL, Con);
                    Command.CommandType = CommandType.Text;
                    Con.Open();
                    // CloseConnection closes the connection when the reader is closed. The using
                    // block also disposes the connection.
                    SqlDataReader reader = Command.ExecuteReader(CommandBehavior.CloseConnection);
                    reader.Close();


                }
            }

            catch (Exception exp)
            {
                error = exp.Message;
            }
            return error;
        }

        /// <summary>
        /// Doubles each ] so a name can sit inside [ ] as an identifier; for example, a]b becomes
        /// a]]b. A null name becomes an empty string.
        /// </summary>
        private static string QuoteName(string name)
        {
            return (name ?? "").Replace("]", "]]");
        }


        /// <summary>
        /// Runs the query through OLE DB with a 100-second timeout and loads every row into a new
        /// DataTable. Closing the reader also closes the connection.
        /// </summary>
        internal static DataTable OleDbDataReader(string ConnectionString, string Query)
        {
            var dt = new DataTable();
            using (var connection = new OleDbConnection(ConnectionString))
            {
                using (var cmd = connection.CreateCommand())
                {

                    cmd.CommandText = Query;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 100;
                    connection.Open();
                    var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    dt.Load(reader);
                    reader.Close();
                }
            }
            return dt;


        }

        /// <summary>
        /// Does the same as the OLE DB helper, but uses SqlClient; the connection is opened before
        /// the command is created.
        /// </summary>
        internal static DataTable SqlCommandDataReader(string ConnectionString, string Query)
        {
            var dt = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                var cmd = new SqlCommand(Query , connection) {CommandTimeout = 100};
                var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                dt.Load(reader);
                reader.Close();

            }
            return dt;

        }


    }
}
