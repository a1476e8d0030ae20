/*
 * Builds an SQL Server query string from a base query, a list of selected output fields and filter
 * values read from WinForms controls. CreateParameterQuery walks a TableLayoutPanel of parameter
 * controls and writes a header of T-SQL variable declarations. It may also rewrite IN clauses
 * inside mainQuery. The CreateParameter overloads add filter conditions to Firstquery, each
 * followed by " AND ". GetCreatedQuery must run last: it expands the select list, adds GROUP BY
 * and HAVING for summed fields, wraps everything in an outer select chosen by Type, applies
 * Firstquery as the WHERE clause and puts the header in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using ZalneLia.Classes;

namespace ZalneLia
{
    /// <summary>
    /// Holds the query text and the filter state as mutable fields, so one instance is built up by
    /// several calls and then rendered. Field names from callers are looked up in
    /// XmlBuilder.Instance().OriginalMapper by Name, and the matching Value is used as the column
    /// name. XmlBuilder.GetFieldElement supplies the optional Alias and Custom attributes for that
    /// column.
    /// </summary>
    public class QueryBuilder
    {
        /// <summary>
        /// QueryBuilder Constructor
        /// </summary>
        /// <param name="MainQuery">Mainquery is the SQL Query with Parameters and where clauses</param>
        public QueryBuilder(string MainQuery)
        {
            mainQuery = MainQuery;
        }

        /// <summary>
        /// Main Query
        /// </summary>
        public string MainQuery
        {
            get { return mainQuery; }
            set { mainQuery = value; }
        }

        /// <summary>
        /// Dynamic variables which are in the main query
        /// </summary>
        public Dictionary <string ,Control > Dynamicvar
        {
            get { return dynamicvar; }
            set { dynamicvar = value; }
        }
        /// <summary>
        /// Data that are fixed and must not be changed inside the query
        /// </summary>
        public Dictionary<string, Control> FixedData
        {
            get { return fixedData; }
            set { fixedData = value; }
        }

        /// <summary>
        /// Selections Query
        /// </summary>
        public List<string> Selections
        {
            get { return selections; }
            set { selections = value; }
        }

        /// <summary>
        /// Both CreateParameterQuery and GetCreatedQuery rewrite this text in place, so it holds
        /// the rewritten query after either call.
        /// </summary>
        string mainQuery = "";
        /// <summary>
        /// Holds conditions joined by " AND ", and it always ends with a trailing " AND ".
        /// GetCreatedQuery cuts the last five characters, so every appender must keep that suffix.
        /// </summary>
        public string Firstquery = "";
        /// <summary>
        /// Holds the declaration block from CreateParameterQuery. GetCreatedQuery places it before
        /// the query.
        /// </summary>
        string sqlHeader = "";
        /// <summary>
        /// Entries are compared with the selection names (the mapper Name), not with the column
        /// names. A selection listed here is wrapped in SUM and left out of GROUP BY.
        /// </summary>
        public List<string> SumField = new List<string>();
        /// <summary>
        /// Is read only through Type. Any value other than 0, 1 or 2 leaves the built query
        /// unwrapped.
        /// </summary>
        int type = 0;

        /// <summary>
        /// These are the output field names, in order. Each one must exist as a Name in
        /// OriginalMapper, or First throws InvalidOperationException.
        /// </summary>
        List<string> selections = new List<string>();
        /// <summary>
        /// CreateParameterQuery fills this map, keyed "DYN_" plus the ControlProperty name, and
        /// clears it at the start of each call.
        /// </summary>
        Dictionary<string, Control> dynamicvar = new Dictionary<string, Control>();

        /// <summary>
        /// This map holds controls whose ControlProperty name does not start with "@".
        /// CreateParameterQuery refills it on each call.
        /// </summary>
        Dictionary<string, Control> fixedData = new Dictionary<string, Control>();

        /// <summary>
        /// 0 Total Count of Rows, 1-> only Top 1000, 2-> All Records
        /// </summary>
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Create Executable Query
        /// </summary>
        /// <returns></returns>
        internal string GetCreatedQuery(int count, bool RemoveDuplicates)
        {
            // Query starts empty, and it is still empty when it is joined with mainQuery below, so
            // that join adds nothing.
            string Query = "";
            string extraQuery = GetQueryFileds();
            string dist = RemoveDuplicates ? " Distinct " : " ";
            // The select list is taken from the part of the lowercased query that Between yields
            // for "select" and "from". It decides whether the field list is spliced into the query
            // or into the outer wrapper.
            string filedname = mainQuery.ToLower().Between("select", "from").Trim();

            //fix fields name
            if (filedname.Contains("*"))
            {
                // Only the first "*" is replaced. With selections ColA shown as A and
                // RemoveDuplicates set, "select * from T" becomes "select  Distinct  [ColA] as
                // [A] \n from T".
                int pos = mainQuery.IndexOf("*");
                mainQuery = mainQuery.Remove(pos, 1);

                // When no selections exist, extraQuery is empty, and the "*" is removed without
                // any field list in its place.
                mainQuery = mainQuery.Insert(pos, dist + extraQuery + " ");
            }
            else
            {
                //Insert Distinct
                int pos = mainQuery.ToLower().IndexOf("select") + 7;
                // The index is "select" plus seven characters, one past the following space. For
                // example, "select a from t" gives index 7, and " Distinct " is inserted before
                // "a".
                mainQuery = mainQuery.Insert(pos, dist);

            }
            // The HAVING text comes after GROUP BY, and it is empty unless SumField has entries.
            string extra = GetHavingFileds();
            string groupPart = "";
            if (SumField.Count > 0)
            {
                groupPart = GetGroupFileds();
                if (groupPart.Length > 0) groupPart = " GROUP BY " + groupPart;
            }
            // Both GROUP BY and HAVING go straight after mainQuery's own text, so mainQuery must
            // end where those clauses can follow.
            Query = mainQuery + Query + groupPart + extra;
            // Type 0 counts the rows of the inner query. Type 1 caps the result at 1000 rows. Type
            // 2 returns every row. The inner query is always aliased as Main.
            if (Type == 0)
                Query = "Select Count(*) as Total From ( " + Query + ") as Main ";
            else if (Type == 1)
                Query = "Select top 1000 * From (" + Query + ") as Main ";
            else if (Type == 2)
                Query = "Select * From (" + Query + ") as Main ";

            // The filters are applied to the wrapped result, after the closing "as Main".
            if (Firstquery.Length > 0)
            {
                // Removes the trailing " AND " that every CreateParameter call leaves. For
                // example, "[X] = 5 AND " becomes "[X] = 5".
                Query = Query + " WHERE " + Firstquery.Substring(0, Firstquery.Length - 5);

            }
            // When the select list named its own columns, the field list was not spliced into
            // mainQuery above. Instead, the first "*" of the outer wrapper is replaced, for
            // example "Select * From" at index 7. Count queries keep their Count(*).
            if (filedname != "*" && Type != 0)
            {
                int pos = Query.IndexOf("*");
                if (pos > 0)
                {
                    Query = Query.Remove(pos, 1);

                    Query = Query.Insert(pos, extraQuery + " ");

                }
            }
            // The declaration header and a newline always come first, even when the header is
            // empty.
            return sqlHeader + "\n" + Query;
        }
        /// <summary>
        /// Get Having Fileds
        /// </summary>
        /// <returns></returns>
        string GetHavingFileds()
        {
            // The text grows as " HAVING " followed by one " SUM(col) <> 0 OR " per summed
            // selection. The trailing " OR " is cut below.
            string exp = " HAVING ";

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            string txt;
            XElement fieldelement;
            string Alias;

            foreach (var item in selections)
            {
                // Each selection name is mapped to its column name, and the alias prefix is read
                // from the field element.
                txt = xmlbuilder.OriginalMapper.First(field => field.Name.Equals(item)).Value;

                fieldelement = xmlbuilder.GetFieldElement(txt);

                Alias = "";

                if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                    Alias = fieldelement.Attribute("Alias").Value + ".";

                // A Custom expression replaces the column. It is wrapped in parentheses and used
                // without alias or brackets. Otherwise the column is bracketed.
                if (fieldelement.Attribute("Custom") != null && fieldelement.Attribute("Custom").Value.Length > 0)
                {
                    Alias = "";
                    txt = "(" + fieldelement.Attribute("Custom").Value + ")";
                }
                else txt = "[" + txt + "]";

                // Only summed selections add a condition, so rows whose sum is zero for every
                // summed field are dropped.
                if (SumField.Contains(item))
                {
                    exp = exp + " SUM(" + Alias + txt + ") <> 0 OR ";

                }

            }
            // Four characters is the length of the trailing " OR ". Without summed fields, the
            // clause is dropped entirely.
            if (SumField.Count > 0)
            {
                exp = exp.Substring(0, exp.Length - 4);
            }
            else exp = "";
            return exp;
        }
        /// <summary>
        /// Extra Query
        /// </summary>
        /// <returns></returns>
        string GetQueryFileds()
        {
            // Builds the select list. Each selection becomes "Alias[column] as [name]", followed
            // by a newline and a comma. Summed ones become "SUM(Alias[column]) as [name]". The
            // last comma is removed at the end.
            string extraQuery = "";

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            foreach (var item in selections)
            {

                string closeBracket = "]";
                string openBracket = "[";
                string txt = xmlbuilder.OriginalMapper.First(field => field.Name.Equals(item)).Value;


                XElement fieldelement = xmlbuilder.GetFieldElement(txt);

                string Alias = "";

                if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                    Alias = fieldelement.Attribute("Alias").Value + ".";

                // For a Custom expression, the brackets and alias are cleared, so the expression
                // appears only inside its parentheses.
                if (fieldelement.Attribute("Custom") != null && fieldelement.Attribute("Custom").Value.Trim().Length > 0)
                {
                    Alias = "";
                    closeBracket = "";
                    openBracket = "";
                    txt = "(" + fieldelement.Attribute("Custom").Value + ")";
                }
                // For example, summed Qty with alias t and column Quantity gives "
                // SUM(t.[Quantity]) as  [Qty] \n,".
                if (SumField.Contains(item))
                {
                    extraQuery = extraQuery + " SUM(" + Alias + openBracket + txt + closeBracket + ") as " +" ["+ item +"] \n,";

                }
                else
                    extraQuery = extraQuery + " " + Alias + openBracket + txt + closeBracket + " as " + " [" + item + "] \n,";

            }
            // Drops only the final comma and keeps the newline before it.
            if (extraQuery.Length > 0)
            {
                extraQuery = extraQuery.Substring(0, extraQuery.Length - 1);
            }

            return extraQuery;
        }
        /// <summary>
        /// Group Fields
        /// </summary>
        /// <returns></returns>
        string GetGroupFileds()
        {
            string extraQuery = "";

            // Collects each GROUP BY term only once, so two selections on the same column yield
            // one term.
            List<string> groupFields = new List<string>();

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            foreach (var item in selections)
            {
                // Each selection is resolved to its column and element, the same way as in the
                // other builders.
                string originalitem = XmlBuilder.Instance().OriginalMapper.First(field => field.Name.Equals(item)).Value;
                XElement fieldelement = xmlbuilder.GetFieldElement(originalitem);
                string custom = "";

                if (fieldelement.Attribute("Custom") != null && fieldelement.Attribute("Custom").Value.Length > 0)
                {
                    custom = fieldelement.Attribute("Custom").Value;
                }
                string Alias = "";

                if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                    Alias = fieldelement.Attribute("Alias").Value + ".";

                // Only non-summed selections are grouped, because summed ones are aggregated.
                if (!SumField.Contains(item))
                {

                    #region Custom Code
                    if (custom.Length > 0)
                    {
                        // For a Custom expression, every mapper entry whose Value appears anywhere
                        // in the expression, ignoring case, becomes a grouping column. For
                        // example, "ColA + ColB" groups by [ColA] and [ColB], each with its own
                        // alias. This is a plain substring test.
                        var myStringItems = from ext in xmlbuilder.OriginalMapper
                                            where custom.ToLower().Contains(ext.Value.ToLower())
                                            select ext;

                        foreach (var myitem in myStringItems)
                        {
                            fieldelement = xmlbuilder.GetFieldElement(myitem.Value);
                            Alias = "";
                            if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                                Alias = fieldelement.Attribute("Alias").Value + ".";

                            // The alias is recomputed for each matched column, so one term is
                            // never built with an alias that belongs to another column.
                            if (!groupFields.Any(gr => gr == Alias + "[" + myitem.Value + "]"))
                                groupFields.Add(Alias + "[" + myitem.Value + "]");
                        }
                    }
                    else
                    {
                        if (!groupFields.Any(gr => gr == Alias + "[" + originalitem + "]"))
                            groupFields.Add(Alias + "[" + originalitem + "]");
                    }
                    #endregion
                }
            }
            foreach (var gr in groupFields)
            {
                // Terms are joined in the same newline-and-comma form as the select list.
                extraQuery = extraQuery + " " + gr + "\n,";
            }
            if (extraQuery.Length > 0)
            {
                // Strips the last comma. An empty list stays empty, and GetCreatedQuery then
                // leaves out GROUP BY.
                extraQuery = extraQuery.Substring(0, extraQuery.Length - 1);
            }

            return extraQuery;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a SQL string literal
        /// </summary>
        static string EscapeQuotes(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes a number as it is and any other text as a SQL string literal
        /// </summary>
        static string NumericValue(string value)
        {
            // The numeric test uses the trimmed text, but a non-numeric value keeps its spaces
            // inside the quotes. For example, " 42 " becomes "42", and "O'Neil" becomes
            // "'O''Neil'".
            string trimmed = value.Trim();
            return Helper.IsNumeric(trimmed) ? trimmed : "'" + EscapeQuotes(value) + "'";
        }

        /// <summary>
        /// Encloses a value in the separator, or writes it as a number when there is none
        /// </summary>
        static string QuoteValue(string value, string sperator)
        {
            // With a separator, the value is wrapped as given, without escaping. Callers escape
            // beforehand when the separator is a single quote.
            return string.IsNullOrEmpty(sperator) ? NumericValue(value) : sperator + value + sperator;
        }

        /// <summary>
        /// Turns "from..to" into the two bounds of a between clause
        /// </summary>
        static string RangeValues(string value, string sperator)
        {
            // With a separator, ".." becomes "' and '" between the outer quotes. For example,
            // "1..5" gives "'1' and '5'".
            if (!string.IsNullOrEmpty(sperator))
                return sperator + value.Replace("..", sperator + " and " + sperator) + sperator;
            // Without a separator, the text is split at the first "..". Each side goes through
            // NumericValue, so "1..5" gives "1 and 5" and "a..b" gives "'a' and 'b'". Callers only
            // pass values where ".." exists past the first character.
            int sep = value.IndexOf("..");
            return NumericValue(value.Substring(0, sep)) + " and " + NumericValue(value.Substring(sep + 2));
        }

        /// <summary>
        /// Create Paramter from DateTime object & in the Main Parameter
        /// </summary>
        /// <param name="dtimepicker"></param>
        /// <param name="NextControl"></param>
        /// <param name="FieldName"></param>
        internal void CreateParameter(DateTimePicker dtimepicker, Control NextControl, string FieldName)
        {
            // Takes the lower bound from this picker and the upper bound from NextControl, which
            // must be a DateTimePicker, or the cast throws.
            DateTime val = dtimepicker.Value;

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            // In the control-derived field name, "_7_" is replaced with a space before it is
            // matched against the mapper Names.
            string txt = xmlbuilder.OriginalMapper.First(field => field.Name.Equals(FieldName.Replace("_7_", " "))).Value;

            XElement fieldelement = xmlbuilder.GetFieldElement(txt);
            string Alias = "";

            if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                Alias = fieldelement.Attribute("Alias").Value + ".";
            // Each date is written as a quoted string: the year, then a two-digit month and day,
            // with a zero added below 10 (month 3 becomes "03"). Times of day are ignored.
            Firstquery += Alias + "[" + txt + "] between '" + val.Date.Year + (val.Date.Month < 10 ? "0" + val.Date.Month.ToString() : val.Date.Month.ToString()) + (val.Date.Day < 10 ? "0" + val.Date.Day.ToString() : val.Date.Day.ToString()) + "' ";
            val = ((DateTimePicker)NextControl).Value;
            Firstquery += " AND '" + val.Date.Year + (val.Date.Month < 10 ? "0" + val.Date.Month.ToString() : val.Date.Month.ToString()) + (val.Date.Day < 10 ? "0" + val.Date.Day.ToString() : val.Date.Day.ToString()) + "'";
            // Keeps the trailing " AND " that GetCreatedQuery removes.
            Firstquery += " AND ";
        }
        /// <summary>
        /// Custom parameter added in the firstquery or append to mainQuery field
        /// </summary>
        /// <param name="ListBoxSelections"></param>
        /// <param name="FieldName"></param>
        internal void CreateParameter(ListBox ListBoxSelections, string FieldName)
        {

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            // The field lookup follows the same rules as the date overload.
            string txt = xmlbuilder.OriginalMapper.First(field => field.Name.Equals(FieldName.Replace("_7_", " "))).Value;

            XElement fieldelement = xmlbuilder.GetFieldElement(txt);
            string Alias = "";

            if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                Alias = fieldelement.Attribute("Alias").Value + ".";

            string exp = "(";
            // Each selected item must be a MainData. Its Value is compared with the column, and
            // the comparisons are joined with OR.
            foreach (var itemsdata in ListBoxSelections.SelectedItems)
            {
                MainData item = itemsdata as MainData;
                // A list whose name contains "Int" after the first character compares unquoted
                // numbers, with commas turned into dots. Items that fail Helper.IsNumeric are
                // skipped. Other lists compare quoted, escaped text.
                if (ListBoxSelections.Name.IndexOf("Int") > 0)
                {
                    if (Helper.IsNumeric(item.Value))
                        exp = exp + Alias + "[" + txt + "]=" + item.Value.Replace(",", ".") + " \nOR";
                }
                else
                    exp = exp + Alias + "[" + txt + "]='" + EscapeQuotes(item.Value) + "' \nOR";
            }
            // Cuts the last "OR" left by the loop, while the space and newline before it stay.
            if (exp.Length > 1)
                exp = exp.Substring(0, exp.Length - 2);
            exp = exp + ")";
            // When nothing is selected, or every item was skipped, the result is "()" and no
            // condition is added.
            if (exp != "()")
                Firstquery = Firstquery + exp + " AND ";
        }

        /// <summary>
        /// Custom parameter added in the firstquery or append to mainQuery field
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="sperator"></param>
        /// <param name="FieldName"></param>
        internal void CreateParameter(string Data, string sperator, string FieldName)
        {
            // Empty input adds nothing, not even the trailing " AND ".
            if (Data.Length == 0)
                return;
            // Escaping happens once, here, before any of the forms below are parsed. That is why
            // QuoteValue and RangeValues do not escape again.
            if (sperator == "'")
                Data = EscapeQuotes(Data);

            XmlBuilder xmlbuilder = XmlBuilder.Instance();

            string txt = xmlbuilder.OriginalMapper.First(field => field.Name.Equals(FieldName.Replace("_7_", " "))).Value;

            XElement fieldelement = xmlbuilder.GetFieldElement(txt);
            string Alias = "";

            if (fieldelement.Attribute("Alias") != null && fieldelement.Attribute("Alias").Value.Trim().Length > 0)
                Alias = fieldelement.Attribute("Alias").Value + ".";

            // Forms are tested in this order: a range ("..", not at the start), a list (",", not
            // at the start), a wildcard ("*" anywhere), then the empty, not-equal, less-than,
            // greater-than and equal forms. For example, "10..20" without a separator gives "[col]
            // between 10 and 20".
            if (Data.IndexOf("..") > 0)
            {
                Firstquery = Firstquery + Alias + "[" + txt + "] between " + RangeValues(Data, sperator);
            }
            else if (Data.IndexOf(",") > 0)
            {
                string exp = "";

                exp = "(";
                // Items are not trimmed. For example, "a,b" with a quote separator gives
                // "([col]='a' OR[col]='b' )".
                string[] items = Data.Split(',');
                foreach (string item in items)
                {
                    exp = exp + Alias + "[" + txt + "]=" + QuoteValue(item, sperator) + " OR";
                }
                if (exp.Length > 1)
                    exp = exp.Substring(0, exp.Length - 2);
                exp = exp + ")";
                if (exp == "()") exp = "";
                Firstquery += exp;
            }
            else if (Data.IndexOf("*") >= 0)
            {
                // Every "*" becomes the SQL "%" wildcard. For example, "ab*" gives "[col] LIKE
                // 'ab%'".
                Data = Data.Replace("*", "%");
                Firstquery = Firstquery + Alias + "[" + txt + "] LIKE " + QuoteValue(Data, sperator);
            }
            else
            {
                // Input made of exactly two double-quote characters compares with an empty value,
                // using two separators. A quote separator gives ''.
                if (Data == "\"\"")
                    Firstquery = Firstquery + Alias + "[" + txt + "] = " + sperator + sperator;
                else if (Data.StartsWith("!") || Data.StartsWith("<>"))
                {
                    // Both "<>" and "!" are removed everywhere in the value, not only at the
                    // start. The not-equal test comes before "<" so that "<>" is not read as
                    // less-than.
                    Data = Data.Replace("<>", "").Replace("!", "");
                    Firstquery = Firstquery + Alias + "[" + txt + "] <> " + QuoteValue(Data, sperator);
                }
                else if (Data.StartsWith("<"))
                    Firstquery = Firstquery + Alias + "[" + txt + "] < " + QuoteValue(Data.Replace("<", ""), sperator);
                else if (Data.StartsWith(">"))
                    Firstquery = Firstquery + Alias + "[" + txt + "] > " + QuoteValue(Data.Replace(">", ""), sperator);
                else
                    Firstquery = Firstquery + Alias + "[" + txt + "] = " + QuoteValue(Data, sperator);
            }
            // Every non-empty call ends with " AND ", which GetCreatedQuery relies on when it cuts
            // the last five characters.
            Firstquery += " AND ";
        }
        internal void CreateParameterQuery(TableLayoutPanel tableLayoutPanel1, int rowIndex, bool Preview)
        {
            // Collects the T-SQL Declare/Set lines that become sqlHeader.
            StringBuilder declarations = new StringBuilder();
            // The maps are rebuilt on each call, but Firstquery and mainQuery are not reset here.
            dynamicvar.Clear();
            fixedData.Clear();
            string headerpart = "";
            if (tableLayoutPanel1.Controls.Count > 0)
            {
                foreach (Control ic in tableLayoutPanel1.Controls)
                {
                    // Controls are skipped when their Tag is null or is itself a Control, or when
                    // their name starts with "Flexbtn_". Every other Tag is cast to
                    // ControlProperty below.
                    if (!(ic.Tag != null && !(ic.Tag is Control)) || ic.Name.StartsWith("Flexbtn_"))
                    {

                    }
                    else
                    {
                        string controlname = ((ControlProperty)ic.Tag).Name;
                        string controlTYpe = ic.GetType().ToString();

                        if (ic.Name.StartsWith("Dynamic"))
                        {
                            // Dictionary.Add throws ArgumentException if two "Dynamic" controls
                            // share a ControlProperty name.
                            dynamicvar.Add("DYN_" + controlname, ic);
                        }
                        else
                        {

                            XmlBuilder xmlbuilder = XmlBuilder.Instance();
                            // For a stored procedure, non-dynamic controls are neither recorded
                            // nor declared.
                            if (xmlbuilder.IsStoreProcedure)
                            {
                                continue;
                            }

                            // Names without "@" are kept as fixed data. Names with "@" become
                            // T-SQL variables declared in the header.
                            if (!controlname.StartsWith("@"))
                            {
                                fixedData.Add(controlname, ic);
                            }
                            else
                            {
                                // Renaming "Number" to "Int" in the control's own name makes the
                                // "Int" tests below treat it as an integer parameter. The rename
                                // persists on the control.
                                ic.Name = ic.Name.Replace("Number", "Int");
                                List<int> intValues = new List<int>();
                                List<string> values = new List<string>();
                                if (ic.GetType().ToString().ToLower().EndsWith("picker"))
                                {
                                    // A picker always declares a varchar(10) holding the date as
                                    // year, month and day digits. A disabled picker sets it to an
                                    // empty string instead.
                                    declarations.Append("Declare " + controlname + " ");
                                    declarations.AppendLine(" varchar(10);");
                                    DateTime val = ((DateTimePicker)ic).Value;

                                    string dateText = val.Date.Year + (val.Date.Month < 10 ? "0" + val.Date.Month.ToString() : val.Date.Month.ToString()) + (val.Date.Day < 10 ? "0" + val.Date.Day.ToString() : val.Date.Day.ToString());
                                    if (!((DateTimePicker)ic).Enabled)
                                        dateText = "";
                                    declarations.AppendLine("Set " + controlname + "='" + dateText + "';");
                                }
                                else if (controlTYpe.ToLower().EndsWith("listbox") || controlTYpe.ToLower().EndsWith("combobox"))
                                {
                                    Control listControl = null;
                                    if (controlTYpe.ToLower().EndsWith("listbox"))
                                        listControl = (ListBox)ic;
                                    else
                                        listControl = (ComboBox)ic;

                                    if (controlTYpe.ToLower().EndsWith("listbox"))
                                    {
                                        // Each selected item must be a MainData. Integer lists go
                                        // through Convert.ToInt32 after commas become dots. Text
                                        // lists keep the raw Value.
                                        foreach (var selectedItem in ((ListBox)listControl).SelectedItems)
                                        {
                                            MainData entry = selectedItem as MainData;

                                            if (listControl.Name.IndexOf("Int") > 0)
                                            {
                                                if (Helper.IsNumeric(entry.Value))
                                                    intValues.Add(Convert.ToInt32(entry.Value.Replace(",", ".")));
                                            }
                                            else
                                                values.Add(entry.Value);
                                        }

                                        if (listControl.Name.IndexOf("Int") > 0)
                                        {
                                            declarations.AppendLine(XMLDataObject.CreateTsqlParam(intValues, controlname));
                                        }
                                        else
                                        {
                                            declarations.AppendLine(XMLDataObject.CreateTsqlParam(values, controlname));
                                        }
                                        // After values are collected, every "in (" followed by the
                                        // variable name in mainQuery is rewritten to read Value
                                        // from a table named after the variable plus "_tmp". Only
                                        // the spaced "in (" form matches here.
                                        if (values.Count > 0 || intValues.Count > 0)
                                            mainQuery = mainQuery.Replace("in (" + controlname, "in (Select Value from " + controlname + "_tmp");
                                    }
                                    else
                                    {
                                        // When no item is selected, an empty MainData stands in.
                                        // An Int combo is then declared only if its value passes
                                        // Helper.IsNumeric. A text combo always declares an
                                        // escaped varchar(max).
                                        MainData comboItem = new MainData("", "");

                                        if (((ComboBox)listControl).SelectedItem != null)
                                            comboItem = ((ComboBox)listControl).SelectedItem as MainData;
                                        if (listControl.Name.IndexOf("Int") > 0)
                                        {
                                            if (Helper.IsNumeric(comboItem.Value))
                                            {
                                                declarations.Append("Declare " + controlname + " ");
                                                declarations.AppendLine(" int;");
                                                declarations.AppendLine("Set " + controlname + "=" + comboItem.Value + ";");
                                            }

                                        }
                                        else
                                        {
                                            declarations.Append("Declare " + controlname + " ");
                                            declarations.AppendLine(" varchar(max);");
                                            declarations.AppendLine("Set " + controlname + "='" + EscapeQuotes(comboItem.Value) + "';");
                                        }
                                    }
                                }
                                else
                                {
                                    TextBox textBox = (TextBox)ic;

                                    // An "Int" text box uses no quotes and no escaping. Every
                                    // other text box quotes its text and doubles its single
                                    // quotes.
                                    string singlequato = "'";
                                    if (textBox.Name.IndexOf("Int") > 0)
                                        singlequato = "";
                                    string inputText = singlequato.Length > 0 ? EscapeQuotes(textBox.Text) : textBox.Text;

                                    string condition = "";
                                    // Range, not-equal ("!" followed by a double quote), less-than
                                    // and greater-than inputs cannot be held in one variable. The
                                    // variable gets a placeholder value, and the matching IN
                                    // clause in mainQuery is replaced by the condition itself.
                                    if (textBox.Text.IndexOf("..") > 0 || textBox.Text.StartsWith("!\"") || textBox.Text.StartsWith("<") || textBox.Text.StartsWith(">"))
                                    {
                                        // The placeholder is 0 for integers and a fixed text for
                                        // strings. Only the rewritten clause carries the real
                                        // filter.
                                        declarations.AppendLine("DECLARE " + controlname + (textBox.Name.IndexOf("Int") > 0 ? " int;" : " varchar(MAX);"));
                                        declarations.AppendLine("Set " + controlname + " = " + ((textBox.Name.IndexOf("Int") > 0) ? " 0;" : "'----';"));
                                        if (textBox.Text.IndexOf("..") > 0)
                                            condition = " between " + RangeValues(inputText, singlequato) + " ";
                                        else if (textBox.Text.StartsWith("!\""))
                                        {
                                            string Exp = inputText.Replace("!", "").Replace("\"", "");
                                            condition = " <> " + QuoteValue(Exp, singlequato);
                                        }
                                        else if (textBox.Text.StartsWith("<"))
                                        {
                                            string Exp = inputText.Replace("<", "");
                                            condition = " < " + QuoteValue(Exp, singlequato);
                                        }
                                        else if (textBox.Text.StartsWith(">"))
                                        {
                                            string Exp = inputText.Replace(">", "");
                                            condition = " > " + QuoteValue(Exp, singlequato);
                                        }
                                        // Both "in(" and "in (" followed by the name and ")" are
                                        // accepted, but matching is case-sensitive and must not be
                                        // at the start. If neither is found, a message box is
                                        // shown and the query is left unchanged. For example, Int
                                        // input "5..9" turns "in(@p)" into " between 5 and 9 ".
                                        if (mainQuery.IndexOf("in(" + controlname + ")") > 0)
                                            mainQuery = mainQuery.Replace("in(" + controlname + ")", condition);
                                        else
                                            if (mainQuery.IndexOf("in (" + controlname + ")") > 0)
                                            mainQuery = mainQuery.Replace("in (" + controlname + ")", condition);
                                        else
                                            MessageBox.Show("Please in the main query, write the in clause with no spaces see below\n IN(" + controlname + ") \n ", "Cannot parse SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                    else if (textBox.Text.IndexOf(",") > 0)
                                    {
                                        condition = "";

                                        // A comma list works like a multi-select list box. Blank
                                        // parts are skipped, and in an Int box parts that fail
                                        // Helper.IsNumeric are skipped too.
                                        string[] parts = textBox.Text.Split(',');

                                        foreach (var part in parts)
                                        {
                                            if (part.Trim() == "")
                                                continue;
                                            if (textBox.Name.IndexOf("Int") > 0)
                                            {
                                                if (Helper.IsNumeric(part))
                                                    intValues.Add(Convert.ToInt32(part));
                                            }
                                            else
                                                values.Add(part);
                                        }

                                        if (textBox.Name.IndexOf("Int") > 0)
                                        {
                                            declarations.AppendLine(XMLDataObject.CreateTsqlParam(intValues, controlname));
                                        }
                                        else
                                        {
                                            declarations.AppendLine(XMLDataObject.CreateTsqlParam(values, controlname));
                                        }
                                        // Uses the same spaced "in (" rewrite as the list box
                                        // branch, and only when at least one value was kept.
                                        if (values.Count > 0 || intValues.Count > 0)
                                            mainQuery = mainQuery.Replace("in (" + controlname, "in (Select Value from " + controlname + "_tmp");
                                    }
                                    else
                                    {
                                        string param = inputText;
                                        declarations.Append("Declare " + controlname + " ");
                                        // In an Int box, an empty text becomes null. Otherwise the
                                        // text passes through NumericValue, so a non-numeric entry
                                        // ends up quoted.
                                        if (textBox.Name.IndexOf("Int") > 0)
                                        {
                                            declarations.AppendLine(" int");
                                            if (param == "")
                                                param = "null";
                                            else
                                                param = NumericValue(param);
                                        }
                                        else
                                        {
                                            declarations.AppendLine(" varchar(max);");
                                        }

                                        // singlequato is empty for Int boxes, so "Set @p=5" or
                                        // "Set @p=null" is written. Text boxes get "Set
                                        // @p='text'".
                                        declarations.AppendLine("Set " + controlname + "=" + singlequato + param + singlequato + ";");

                                        // A "*" also rewrites the IN clause into a LIKE with "%"
                                        // wildcards, following the same in( / in ( search and
                                        // message as above. The declared variable keeps the raw
                                        // text.
                                        if (textBox.Text.IndexOf("*") >= 0)
                                        {
                                            string paramword = QuoteValue(inputText.Replace("*", "%"), singlequato);
                                            if (mainQuery.IndexOf("in(" + controlname + ")") > 0)
                                                mainQuery = mainQuery.Replace("in(" + controlname + ")", "LIKE " + paramword);
                                            else
                                                if (mainQuery.IndexOf("in (" + controlname + ")") > 0)
                                                mainQuery = mainQuery.Replace("in (" + controlname + ")", "LIKE " + paramword);
                                            else
                                                MessageBox.Show("Please in the main query, write the in clause with no spaces see below\n IN(" + controlname + ") \n ", "Cannot parse SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The header is only rebuilt when the panel has controls.
                headerpart = declarations.ToString();
            }

            // An empty panel leaves an empty header, which replaces any header from an earlier
            // call.
            sqlHeader = headerpart;
        }
    }
}
