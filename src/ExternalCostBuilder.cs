/*
 * Generates the T-SQL text for a ledger-transaction report from a CurrentReportData. CreateSQL
 * stores the report in static fields. It then appends the select list, fixed joins, one join per
 * dimension, date and voucher conditions, company and filter conditions. When grouping is
 * requested, it wraps all of this in an outer aggregate query. RunSql is the only step that
 * contacts the database, expanding an account filter into an OR list. Viewer and strbuilder are
 * static, so calls must not overlap. GetLedgerField reads Viewer, so it works only after CreateSQL
 * has set it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace ZalneLia
{
    class ExternalCostBuilder
    {
        /// <summary>
        /// Set at the start of CreateSQL. GetLedgerField reads FinishDate from it.
        /// </summary>
        private static CurrentReportData Viewer;
        private static StringBuilder strbuilder = new StringBuilder();

        #region Functions

        /// <summary>
        /// Runs the query and turns the first column of each row into column='value' terms joined
        /// by OR inside parentheses. The local builder hides the static one, so the shared query
        /// text is untouched.
        /// </summary>
        private static string RunSql(string column, string query)
        {
            var strbuilder = new StringBuilder();
            string ConnectionString = Properties.Settings.Default.UseConncetionString ? Properties.Settings.Default.ConString : Helper.GetConnectionStringReader(Properties.Settings.Default.ServerName , Properties.Settings.Default.DatabaseName , Properties.Settings.Default.Trusted , Properties.Settings.Default.DBUname , Properties.Settings.Default.DBPwd );
            using (var connection = new SqlConnection(ConnectionString))
            {

                var cmd = new SqlCommand(query, connection);
                cmd.CommandType = CommandType.Text;
                connection.Open();
                var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                strbuilder.Append("(");
                while (reader.Read() == true)
                {
                    // Single quotes are doubled so each value stays inside its SQL string literal.
                    strbuilder.Append(" " + column + "='" + reader[0].ToString().Replace("'", "''") + "' OR");

                }


                strbuilder.Append(")");
                reader.Close();



            }
            string value = strbuilder.ToString();
            // With rows 100 and 200 and column X, the text "( X='100' OR X='200' OR)" becomes "(
            // X='100' OR X='200' )". No rows gives "()", which becomes "", so the caller adds no
            // condition.
            if (value == "()") value = ""; else if (value.IndexOf("OR)") > 0) value = value.Replace("OR)", ")");
            return value;
        }

        /// <summary>
        /// Returns the shared builder holding the full query. Preview limits only the inner select
        /// to 20 rows.
        /// </summary>
        internal static StringBuilder CreateSQL(bool Preview, CurrentReportData View)
        {
            strbuilder = new StringBuilder();
            Viewer = View;
            // Fields whose Value is in GroupBy are summed in the outer query, and the remaining
            // fields become the GROUP BY keys. For example, with SavedFields A, B, C and B in
            // GroupBy, the result is SELECT [A], SUM([B]) as [B], [C] FROM ( … ) ALLDATA GROUP BY
            // [A],[C].
            if (Viewer.GroupBy.Count > 0)
            {
                strbuilder.AppendLine("SELECT ");
                for (int i = 0; i < Viewer.SavedFields.Count; i++)
                {
                    MainData data = Viewer.SavedFields[i];
                    if (Viewer.GroupBy.Any(gb => gb.Value == data.Value))
                    {

                        strbuilder.AppendLine("SUM([" + QuoteName(data.Name) + "]) as [" + QuoteName(data.Name) + "]" + (i + 1 == Viewer.SavedFields.Count ? "" : ","));
                    }
                    else
                    {
                        strbuilder.AppendLine("[" + QuoteName(data.Name) + "]" + (i + 1 == Viewer.SavedFields.Count ? "" : ","));

                    }
                }
                strbuilder.AppendLine(" FROM (");

            }

            strbuilder.AppendLine("SELECT ");
            if (Preview) strbuilder.AppendLine(" TOP 20 ");

            // The comma is left off after the last field. The aliases that GetField produces must
            // match the table aliases joined below.
            for (int i = 0; i < Viewer.SavedFields.Count; i++)
            {
                MainData data = Viewer.SavedFields[i];
                if (i + 1 == Viewer.SavedFields.Count)
                    strbuilder.AppendLine(GetField(data));
                else
                    strbuilder.AppendLine(GetField(data) + ",");


            }
            // The inner query reads the ledger fact table as LedgerTrans. The workflow derived
            // table t2 is joined next because the voucher condition and the vendor terms use it.
            strbuilder.AppendLine("FROM [spo].[factLEDGERTRANS] (nolock) as LedgerTrans");
            strbuilder.AppendLine(BuildInvoiceJoin());
            string previous = "";



            // Account is always joined, which is why BuildJoin returns nothing for dimAccount
            // fields.
            strbuilder.AppendLine("LEFT OUTER JOIN [spo].dimAccount Account ON  Account.AccountKey = LedgerTrans.AccountKEY ");
            // Fields are ordered by Value so fields from the same dimension are adjacent. Tracking
            // the text before ":" then joins each dimension once. A Value starting with "dim" but
            // lacking ":" makes Substring throw.
            foreach (var item in Viewer.SavedFields.Where(val => val.Value.StartsWith("dim")).OrderBy(val => val.Value))
            {

                var dimension = item.Value.Substring(0, item.Value.IndexOf(":"));
                if (dimension != previous)
                {
                    previous = dimension;
                    strbuilder.AppendLine(BuildJoin(item));
                }
            }
            // Builds yyyymmdd strings. For example, month 3 and day 7 become 0307 after the year
            // digits.
            var tmpmonth = Viewer.StartDate.Month;
            string month = ((tmpmonth < 10 && tmpmonth > 0) ? "0" + tmpmonth.ToString() : tmpmonth.ToString());
            var tmpday = Viewer.StartDate.Day;
            string day = ((tmpday < 10 && tmpday > 0) ? "0" + tmpday.ToString() : tmpday.ToString());
            string Startdate = Viewer.StartDate.Year.ToString() + month + day;

            tmpmonth = Viewer.FinishDate.Month;
            month = ((tmpmonth < 10 && tmpmonth > 0) ? "0" + tmpmonth.ToString() : tmpmonth.ToString());
            tmpday = Viewer.FinishDate.Day;
            day = ((tmpday < 10 && tmpday > 0) ? "0" + tmpday.ToString() : tmpday.ToString());
            string finishdate = Viewer.FinishDate.Year.ToString() + month + day;


            strbuilder.AppendLine(" WHERE");
            // Profit-and-loss reports filter TRANSDATE with the literal dates. Other reports use
            // DOCUMENTDATE with @LocFromDate and @LocEndDate, which the code that runs this text
            // must declare or bind.
            if (Viewer.Pl_Report)
                strbuilder.AppendLine(string.Format("LedgerTrans.TRANSDATE between '{0}' and '{1}'", Startdate, finishdate));
            else
                strbuilder.AppendLine("LedgerTrans.DOCUMENTDATE between @LocFromDate and @LocEndDate");
            // Keeps vouchers starting with DAY or GFS, or vouchers matched by a t2 workflow row
            // for the same company. When FinishDate's year is after 2012, the DBFEBOSTRANSFER = 1
            // test is added to the t2 branch.
            strbuilder.AppendLine(" AND(LEFT(LedgerTrans.VOUCHER, 3) = 'DAY' or LEFT(LedgerTrans.VOUCHER, 3) = 'GFS'" +
               "\tor ( t2.VOUCHERWF = LedgerTrans.VOUCHER " + (Viewer.FinishDate.Year > 2012 ? "and LedgerTrans.DBFEBOSTRANSFER =1" : "") + "and t2.CompanyKEY = LedgerTrans.CompanyKEY ))");
            strbuilder.AppendLine(" AND LedgerTrans.TRANSTYPE in (6, 0, 3)");
            strbuilder.AppendLine("AND Account.DBIIACCOUNT = 0");
            strbuilder.AppendLine("AND Account.ACCOUNTPLTYPE = 0");

            previous = "";
            // Makes the same once-per-dimension pass as the joins, this time for BuildWhereClause.
            foreach (var item in Viewer.SavedFields.Where(val => val.Value.StartsWith("dim")).OrderBy(val => val.Value))
            {

                var dimension = item.Value.Substring(0, item.Value.IndexOf(":"));
                if (dimension != previous)
                {
                    previous = dimension;
                    strbuilder.AppendLine(BuildWhereClause(item));
                }
            }

            // Selected company values are ORed against LedgerTrans.DIMENSION inside one
            // parenthesised group, with quotes doubled.
            if (Viewer.SelectedCompanyFields.Count > 0)
            {

                strbuilder.AppendLine("AND (");
                for (int i = 0; i < Viewer.SelectedCompanyFields.Count; i++)
                {
                    if (i + 1 == Viewer.SelectedCompanyFields.Count)
                        strbuilder.AppendLine(" LedgerTrans.[DIMENSION] = '" + Viewer.SelectedCompanyFields[i].Replace("'", "''") + "'");
                    else
                        strbuilder.AppendLine(" LedgerTrans.[DIMENSION] = '" + Viewer.SelectedCompanyFields[i].Replace("'", "''") + "' OR");

                }
                strbuilder.AppendLine(" )");
            }


            //Add Filtering Criteria
            if (Viewer.Filters.Count > 0)
            {
                string Querybuild = "";
                // Each filter control's Tag chooses the target column. Its Text is matched with
                // LIKE '%text%', so any value containing it qualifies. A null Tag throws.
                foreach (var item in Viewer.Filters)
                {
                    //Contract Code
                    if (item.Tag.ToString().Equals("1_CONTRACT"))
                    {
                        strbuilder.AppendLine(" and LedgerTrans.DIMENSION6_ Like '%" + item.Text.Replace("'", "''") + "%'");
                        continue;
                    }

                    //RegNo
                    if (item.Tag.ToString() == "2_REGNO") strbuilder.AppendLine(" and LedgerTrans.DIMENSION2_ Like '%" + item.Text.Replace("'", "''") + "%'");

                    //Project
                    if (item.Tag.ToString() == "3_Project") strbuilder.AppendLine(" and LedgerTrans.DIMENSION5_ Like '%" + item.Text.Replace("'", "''") + "%'");

                    //Real Estate
                    else if (item.Tag.ToString() == "4_REALESTATE") strbuilder.AppendLine(" and LedgerTrans.DIMENSION4_ Like '%" + item.Text.Replace("'", "''") + "%'");

                    //Account
                    else if (item.Tag.ToString() == "5_ACCOUNTNUM")
                    {
                        // The account text is passed inside a stored-procedure call. The account
                        // numbers it returns become an OR list on ACCOUNTNUM, and if none are
                        // returned, no condition is added.
                        Querybuild = "exec spo.SPOReportList '" + item.Text.Replace("'", "''") + ";spo.dimAccount;ACCOUNTNUM;;1'";
                        var condition = RunSql("LedgerTrans.ACCOUNTNUM", Querybuild);
                        if (condition.Length > 0) strbuilder.AppendLine(" and " + condition);
                    }
                    //Vendor
                    else if (item.Tag.ToString() == "6_VENDOR") strbuilder.AppendLine(" and t2.[VENDOR ACCOUNT] Like '%" + item.Text.Replace("'", "''") + "%'");
                }

            }


            string GroupByText = "";
            // Closes the inner query as ALLDATA. The trailing comma is cut from the key list. If
            // every field is summed, no GROUP BY is written and the query yields a single total
            // row.
            if (Viewer.GroupBy.Count > 0)
            {
                strbuilder.AppendLine(") ALLDATA ");
                for (int i = 0; i < Viewer.SavedFields.Count; i++)
                {
                    MainData data = Viewer.SavedFields[i];
                    if (!Viewer.GroupBy.Any(gb => gb.Value == data.Value))
                    {
                        GroupByText += "[" + QuoteName(data.Name) + "],";
                    }

                }
                if (GroupByText.Length > 0)
                    strbuilder.AppendLine(" GROUP BY " + GroupByText.Substring(0, GroupByText.Length - 1));


            }
            return strbuilder;



        }

        private static string BuildWhereClause(MainData data)
        {
            return "";
        }

        /// <summary>
        /// Chooses a join by the Value prefix. Unmatched prefixes and dimAccount yield an empty
        /// line. Each alias here must match the alias GetField derives from the same prefix.
        /// </summary>
        private static string BuildJoin(MainData data)
        {
            string join = "";
            if (data.Value.StartsWith("dimAccount:"))
            {
            }
            else if (data.Value.StartsWith("dimVendor:"))
            {

                join = "Left OUTER  join spo.dimVendor Vendor on t2.[VENDOR ACCOUNT]=Vendor.ACCOUNTNUM ";
            }
            else if (data.Value.StartsWith("dimContract:"))
            {
                join = "Left OUTER join spo.dimContract Contract on LedgerTrans.DIMENSION6_=Contract.CONTRACTNO ";
            }
            else if (data.Value.StartsWith("dimProject:"))
            {
                join = "Left OUTER join spo.dimProject Project on LedgerTrans.DIMENSION5_=Project.PROJID ";
            }
            else if (data.Value.StartsWith("dimRegno:"))
            {
                join = "Left OUTER join spo.Dim2_Regno Regno ON LedgerTrans.Dim2KEY = Regno.Dim2KEY ";
            }
            else if (data.Value.StartsWith("dimProperty:"))
            {
                join = "Left OUTER join spo.Dim4_Property Property ON LedgerTrans.Dim4KEY = Property.Dim4KEY ";
            }
            else if (data.Value.StartsWith("factLEDGERTRANS:"))
            {
                join = GetLedgerField("LedgerTrans", data);
            }
            return join;
        }

        /// <summary>
        /// t2 holds distinct workflow rows in the listed states, joined on voucher and company. Its
        /// columns feed the vendor join, the vendor filter, the INVOICE field and the voucher
        /// condition.
        /// </summary>
        private static string BuildInvoiceJoin()
        {
            string join = "\nleft outer join (select distinct voucher as voucherWF, companykey, [VENDOR ACCOUNT], [VENDOR NAME], INVOICE from spo.factWORKFLOWTABLE where STATE_TASK_NAME in (\n";
            join += "'Approved', 'Final', 'Payment', 'Payment journal')) as t2 \n";
            join += " on t2.VOUCHERWF = LedgerTrans.VOUCHER and t2.CompanyKEY = LedgerTrans.CompanyKEY\n";
            return join;
        }

        /// <summary>
        /// Ledger fields use the LedgerTrans alias. Other fields use their prefix without "dim";
        /// for example, dimVendor:NAME becomes Vendor.NAME, matching the Vendor alias in BuildJoin.
        /// </summary>
        private static string GetField(MainData data)
        {
            string stbuild = "";

            if (data.Value.StartsWith("factLEDGERTRANS:"))
            {
                stbuild = GetLedgerField("LedgerTrans", data);
            }
            else
            {
                stbuild = GetLedgerField(data.Value.Substring(0, data.Value.IndexOf(":")).Replace("dim", "").Replace(":", ""), data);
            }
            return stbuild;
        }

        /// <summary>
        /// Strips the known prefix to get the bare column name. Amount columns are wrapped in a
        /// CASE that yields 0 unless DBGFSTRANSTYPE = 0, and the alias is cleared afterwards
        /// because the expression already contains it.
        /// </summary>
        private static string GetLedgerField(string objectname, MainData data)
        {
            string field = data.Value.Replace("dimAccount:", "").Replace("dimVendor:", "").Replace("dimProject:", "").Replace("dimContract:", "").Replace("dimAccount:", "").Replace("dimAccount:", "").Replace("factLEDGERTRANS:", "").Replace("dimRegno:", "").Replace("dimProperty:", "");

            objectname += ".";

            if (field == "AMOUNTCUR")
            {
                // When FinishDate's year is after 2012, AMOUNTMST is used instead of AMOUNTCUR for
                // rows where DBACCRUALTRANSACTION is non-zero.
                if (Viewer.FinishDate.Year > 2012)
                {
                    field = "case when DBGFSTRANSTYPE = 0 then \n";
                    field += "(case when " + objectname + "DBACCRUALTRANSACTION<>0 then " + objectname + " [AMOUNTMST] else " + objectname + "[AMOUNTCUR] end ) else 0 end";
                }
                else
                {
                    field = "case  when DBGFSTRANSTYPE = 0 then " + objectname + "[AMOUNTCUR] else 0 end";
                }

                objectname = "";
            }

            else if (field == "AMOUNTDKK")
            {
                field = "case  when DBGFSTRANSTYPE = 0 then " + objectname + "[AMOUNTDKK] else 0 end";
                objectname = "";
            }
            else if (field == "AMOUNTMST")
            {
                field = "case  when DBGFSTRANSTYPE = 0 then " + objectname + "[AMOUNTMST] else 0 end";
                objectname = "";
            }
            else if (field == "INVOICE")
            {
                // INVOICE takes the workflow invoice and falls back to the ledger voucher when no
                // t2 row matched.
                field = "";
                objectname = "coalesce(t2.INVOICE, LedgerTrans.VOUCHER)";
            }

            // Produces "expression as [Name]", with the name bracket-quoted.
            return objectname + field + " as [" + QuoteName(data.Name) + "]";
        }

        /// <summary>
        /// Doubles ] so the display name fits inside [ ]; a null name becomes an empty string.
        /// </summary>
        private static string QuoteName(string name)
        {
            return (name ?? "").Replace("]", "]]");
        }
        #endregion
    }


}
