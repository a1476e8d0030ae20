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

        public static string TestQuery(string dataSetName, string OriginalFieldName, string value, string Alias)
        {
            string TestQueryStore = "";
            try
            {


                var strbuilder = new System.Text.StringBuilder();
                XmlBuilder builder = XmlBuilder.Instance();
                MainData data = builder.OriginalMapper.First(tvr => tvr.Value == OriginalFieldName);
                System.Xml.Linq.XElement datasets = builder.GetDataSet("DataSet", dataSetName);
                string query = datasets.Element("Query").Value;
              
                string replacer1 = "top 1 " + Alias + "." + OriginalFieldName + " as[" + QuoteName(data.Name) + "]";
                
                if (value.Length > 0) replacer1 = " top 1 (" + value + ") as[" + QuoteName(data.Name) + "]";
                int Value1indexof = query.IndexOf("*");
                if (Value1indexof >= 0) query = query.Remove(Value1indexof, 1);
                else { Value1indexof = query.ToLower().IndexOf("select") + 6; replacer1 += ","; }
                query = query.Insert(Value1indexof, " " + replacer1 + " ");

                string ConnectionString = Properties.Settings.Default.UseConncetionString ? Properties.Settings.Default.ConString : Helper.GetConnectionStringReader(Properties.Settings.Default.ServerName , Properties.Settings.Default.DatabaseName , Properties.Settings.Default.Trusted , Properties.Settings.Default.DBUname , Properties.Settings.Default.DBPwd );
                using (SqlConnection Con = new SqlConnection(ConnectionString))
                {
                    string PREP1 = "";

                    var Prep = new ParamaterSqlRun();
                    string Parameter = XmlBuilder.Instance().RName;
                    if (Prep.HasParameter(Parameter, query, true))
                    {
                        Prep.ShowDialog();
                    }
                    PREP1 = Prep.Strbuild.ToString();
                    Prep.Dispose();


                    string SQL = PREP1 + query;

                    SqlCommand Command = new SqlCommand(SQL, Con);
                    Command.CommandType = CommandType.Text;
                    Con.Open();
                    Command.CommandType = CommandType.Text;
                    SqlDataReader Response = Command.ExecuteReader(CommandBehavior.CloseConnection);
                    Response.Close();


                }
            }

            catch (Exception exp)
            {
                TestQueryStore = exp.Message;
            }
            string test = TestQueryStore;
            return test;
        }

        private static string QuoteName(string name)
        {
            return (name ?? "").Replace("]", "]]");
        }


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
