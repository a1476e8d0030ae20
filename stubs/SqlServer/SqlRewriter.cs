// Stands in for SQL Server's query engine: runs the T-SQL forms the add-in emits on an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// One result set: column names, their SQL Server types ('n' int, 'i' bigint, 'f' float, 's' nvarchar, 'd' datetime, 'b' bit) and rows.
    /// </summary>
    class Result
    {
        public string[] Names;
        public char[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// What a client connection keeps between batches: SET FMTONLY, and where its result sets go.
    /// </summary>
    class Session
    {
        public bool FmtOnly;
        public Action<Result> Output;
    }

    /// <summary>
    /// Splits T-SQL into statements, rewrites each for SQLite and runs it. Dates are kept as text YYYYMMDD[ hh:mm:ss].
    /// </summary>
    class SqlRewriter
    {
        static readonly Regex Token = new Regex(@"\s+|--[^\n]*|/\*.*?\*/|'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""[^""]*""|[\w@#$.]+|[<>!]=|<>|.", RegexOptions.Singleline);
        static readonly string[] Starts = { "DECLARE", "SET", "INSERT", "SELECT", "EXEC", "EXECUTE", "CREATE", "UPDATE", "DELETE", "DROP" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);

        class Proc
        {
            public List<string[]> Params = new List<string[]>();
            public string Body;
        }

        /// <summary>
        /// Variables and their declared types of one batch or procedure call, the batch's table variables, and the
        /// table an INSERT ... EXEC fills.
        /// </summary>
        class Ctx
        {
            public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public HashSet<string> Tables;
            public string Into;
            public Session S;
        }

        public SqlRewriter()
        {
            db.Open();
        }

        /// <summary>
        /// Runs a script of CREATE TABLE and INSERT; CREATE PROCEDURE takes the rest of its batch (up to GO) as its body.
        /// </summary>
        public void LoadScript(string text)
        {
            lock (db)
            {
                var c = new Ctx { Tables = new HashSet<string>(), S = new Session { Output = r => { } } };
                foreach (string batch in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    List<List<string>> all = Split(Tokenize(batch));
                    for (int i = 0; i < all.Count; i++)
                    {
                        List<string> s = all[i].Where(Sig).ToList();
                        if (s.Count > 2 && U(s[0]) == "CREATE" && U(s[1]).StartsWith("PROC"))
                        {
                            var p = new Proc();
                            int a = all[i].FindLastIndex(x => U(x) == "AS");
                            foreach (List<string> d in Commas(all[i].GetRange(0, a), all[i].IndexOf(s[2]) + 1))
                            {
                                List<string> ds = d.Where(Sig).ToList();
                                if (ds.Count > 0) p.Params.Add(new[] { ds[0], string.Join(" ", ds.Skip(1)) });
                            }
                            p.Body = string.Concat(all[i].Skip(a + 1)) + string.Concat(all.Skip(i + 1).Select(x => string.Concat(x) + ";"));
                            procs[Bare(s[2])] = p;
                            break;
                        }
                        Statement(all[i], c);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a batch (or sp_executesql's statement with its parameters as variables).
        /// </summary>
        public void Execute(string sql, Dictionary<string, object> vars, Session s)
        {
            var c = new Ctx { Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase), S = s };
            foreach (var v in vars) c.Vars[v.Key] = v.Value;
            Locked(c, () => Run(sql, c));
        }

        /// <summary>
        /// Runs a stored procedure; each argument is { name or null for the next position, value }.
        /// </summary>
        public void ExecuteProc(string name, List<object[]> args, Session s)
        {
            var c = new Ctx { Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase), S = s };
            Locked(c, () => Call(name, args, c, null));
        }

        void Locked(Ctx c, Action a)
        {
            // One lock serves every session, so calls run one at a time, whereas SQL Server runs
            // sessions side by side.
            lock (db)
            {
                try
                {
                    a();
                }
                finally
                {
                    foreach (string t in c.Tables) Exec("DROP TABLE [" + t + "]", null);
                }
            }
        }

        void Run(string sql, Ctx c)
        {
            foreach (List<string> st in Split(Tokenize(sql))) Statement(st, c);
        }

        void Call(string name, List<object[]> args, Ctx outer, string into)
        {
            Proc p;
            if (!procs.TryGetValue(Bare(name), out p)) throw new ApplicationException("Could not find stored procedure '" + name + "'.");
            // The procedure shares its caller's table-variable set, so its table variables last
            // until the outermost call ends and can clash with the caller's names. In SQL Server
            // they end with the procedure.
            var c = new Ctx { Tables = outer.Tables, S = outer.S, Into = into };
            for (int i = 0; i < p.Params.Count; i++)
            {
                object[] a = args.FirstOrDefault(x => string.Equals((string)x[0], p.Params[i][0], StringComparison.OrdinalIgnoreCase))
                    ?? (i < args.Count && args[i][0] == null ? args[i] : null);
                c.Types[p.Params[i][0]] = p.Params[i][1];
                // A parameter with no matching argument becomes NULL, and a default in its
                // declaration stays unused in its type text. SQL Server would apply the default or
                // raise an error.
                c.Vars[p.Params[i][0]] = DateArg(c, p.Params[i][0], a == null ? null : a[1]);
            }
            Run(p.Body, c);
        }

        void Statement(List<string> t, Ctx c)
        {
            List<int> sig = Enumerable.Range(0, t.Count).Where(i => Sig(t[i])).ToList();
            if (sig.Count == 0) return;
            string k = U(t[sig[0]]), w1 = sig.Count > 1 ? t[sig[1]] : "";
            if (k == "SET" && w1.StartsWith("@"))
            {
                int eq = t.IndexOf("=");
                c.Vars[w1] = DateArg(c, w1, Row(Rewrite(t.GetRange(eq + 1, t.Count - eq - 1), c), c)[0]);
            }
            else if (k == "SET")
            {
                // Other SET options, such as NOCOUNT, are accepted and have no effect.
                if (U(w1) == "FMTONLY") c.S.FmtOnly = U(t[sig[2]]) == "ON";
            }
            else if (k == "DECLARE")
            {
                foreach (List<string> d in Commas(t, sig[0] + 1))
                {
                    List<string> ds = d.Where(Sig).ToList();
                    int ti = U(ds[1]) == "AS" ? 2 : 1;
                    if (U(ds[ti]) == "TABLE")
                    {
                        List<string> cols = d.GetRange(d.IndexOf(ds[ti]) + 1, d.Count - d.IndexOf(ds[ti]) - 1);
                        Create("CREATE TEMP TABLE [" + ds[0] + "] ", cols, "[" + ds[0] + "]", c);
                        c.Tables.Add(ds[0]);
                    }
                    else
                    {
                        c.Vars[ds[0]] = null;
                        c.Types[ds[0]] = string.Join(" ", ds.Skip(ti));
                    }
                }
            }
            else if (k == "CREATE" && U(w1) == "TABLE")
                Create("CREATE TABLE " + t[sig[2]], t.GetRange(sig[2] + 1, t.Count - sig[2] - 1), t[sig[2]], c);
            else if (k.StartsWith("EXEC"))
                Exec(t, sig[0] + 1, c, c.Into);
            else if (k == "INSERT" && sig.Any(i => U(t[i]).StartsWith("EXEC")))
            {
                int e = sig.First(i => U(t[i]).StartsWith("EXEC"));
                int from = U(w1) == "INTO" ? sig[1] + 1 : sig[0] + 1;
                Exec(t, e + 1, c, Rewrite(t.GetRange(from, e - from), c));
            }
            else if ((k == "SELECT" || k == "WITH") && c.Into != null)
                Exec("INSERT INTO " + c.Into + " " + Rewrite(t, c), c);
            else if (k == "SELECT" || k == "WITH")
                c.S.Output(Query(Rewrite(t, c), c));
            else
                Exec(Rewrite(t, c), c);
        }

        /// <summary>
        /// EXEC proc arg, ...: positional arguments, evaluated in one SELECT.
        /// </summary>
        void Exec(List<string> t, int from, Ctx c, string into)
        {
            int n = t.FindIndex(from, Sig);
            List<List<string>> parts = Commas(t, n + 1);
            // Arguments are bound by position only. An @name = value argument is evaluated as a
            // comparison rather than bound by name, as SQL Server would do.
            object[] values = parts.Count == 1 && !parts[0].Any(Sig) ? new object[0] : Row(string.Join(", ", parts.Select(p => Rewrite(p, c))), c);
            Call(t[n], values.Select(v => new[] { null, v }).ToList(), c, into);
        }

        /// <summary>
        /// Creates a table with SQL Server column types mapped: dates to text, decimals to real. A trigger keeps inserted
        /// dates as YYYYMMDD so that they compare with the add-in's 'YYYYMMDD' literals.
        /// </summary>
        void Create(string head, List<string> cols, string table, Ctx c)
        {
            int depth = 0, want = 0;
            for (int i = 0; i < cols.Count; i++)
            {
                if (!Sig(cols[i])) continue;
                string u = U(cols[i]);
                if (want == 1)
                {
                    if (Kind(u) == 'd') cols[i] += " TEXT";
                    else if (u == "DECIMAL" || u == "NUMERIC" || u.EndsWith("MONEY")) cols[i] = "REAL";
                    want = 0;
                }
                else if (want == 2) want = 1;
                if (u == "(" && ++depth == 1 || u == "," && depth == 1) want = 2;
                else if (u == ")") depth--;
            }
            // Text comparisons follow SQLite's default case-sensitive BINARY collation, while SQL
            // Server's default collations ignore case.
            Exec(head + Rewrite(cols, c), c);
            var dates = new List<string>();
            using (var cmd = new SqliteCommand("PRAGMA table_info(" + table + ")", db))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read())
                    if (Kind(U(r.GetString(2))) == 'd') dates.Add("[" + r.GetString(1) + "]");
            if (dates.Count > 0)
                Exec("CREATE TEMP TRIGGER [" + Bare(table) + " dates] AFTER INSERT ON " + table + " BEGIN UPDATE " + table + " SET "
                    + string.Join(", ", dates.Select(d => d + " = replace(replace(" + d + ", '-', ''), 'T', ' ')")) + " WHERE rowid = NEW.rowid; END", null);
        }

        /// <summary>
        /// The SQLite form of a statement: table variables bracketed, (max) dropped, TOP n made a LIMIT at the end of its SELECT.
        /// </summary>
        static string Rewrite(List<string> src, Ctx c)
        {
            var t = new List<string>(src);
            for (int i = 0; i < t.Count; i++)
            {
                string u = U(t[i]);
                int j = Next(t, i);
                if (c.Tables.Contains(t[i]))
                    t[i] = "[" + t[i] + "]";
                else if (u == "(" && j > 0 && U(t[j]) == "MAX" && Next(t, j) > 0 && t[Next(t, j)] == ")")
                    t[i] = t[j] = t[Next(t, j)] = "";
                else if (u == "SELECT" && j > 0)
                {
                    if (U(t[j]) == "DISTINCT" || U(t[j]) == "ALL") j = Next(t, j);
                    // TOP ... PERCENT and WITH TIES are not rewritten. Their extra words stay in
                    // the SELECT, which SQLite then rejects.
                    if (j < 0 || U(t[j]) != "TOP") continue;
                    int n = Next(t, j), last = n;
                    string count = t[n];
                    if (count == "(")
                    {
                        count = t[Next(t, n)];
                        last = Next(t, Next(t, n));
                    }
                    for (int x = j; x <= last; x++) t[x] = "";
                    int depth = 0, e = last + 1;
                    for (; e < t.Count; e++)
                    {
                        if (t[e] == "(") depth++;
                        else if (t[e] == ")" && depth-- == 0 || t[e] == ";" && depth == 0) break;
                    }
                    t.Insert(e, " LIMIT " + count + " ");
                }
            }
            return string.Concat(t);
        }

        SqliteCommand Command(string sql, Ctx c)
        {
            var cmd = new SqliteCommand(sql, db);
            foreach (Match m in Regex.Matches(sql, @"'(?:[^']|'')*'|\[[^\]]*\]|(@\w+)"))
            {
                string name = m.Groups[1].Value;
                object v;
                if (name.Length == 0 || cmd.Parameters.Contains(name)) continue;
                if (!c.Vars.TryGetValue(name, out v)) throw new ApplicationException("Must declare the scalar variable \"" + name + "\".");
                // Dates are bound as text and decimals as double, so comparisons with them follow
                // the text and REAL storage rather than SQL Server's types.
                if (v is DateTime) v = DateText((DateTime)v);
                else if (v is decimal) v = (double)(decimal)v;
                cmd.Parameters.Add(new SqliteParameter(name, v ?? DBNull.Value));
            }
            return cmd;
        }

        void Exec(string sql, Ctx c)
        {
            using (var cmd = c == null ? new SqliteCommand(sql, db) : Command(sql, c)) cmd.ExecuteNonQuery();
        }

        object[] Row(string exprs, Ctx c)
        {
            return Query("SELECT " + exprs, c).Rows[0];
        }

        /// <summary>
        /// Runs a SELECT; a column's type comes from its declared type, else from its values.
        /// </summary>
        Result Query(string sql, Ctx c)
        {
            using (SqliteCommand cmd = Command(sql, c))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                var res = new Result { Names = new string[n], Types = new char[n] };
                for (int i = 0; i < n; i++)
                {
                    res.Names[i] = r.GetName(i);
                    res.Types[i] = Kind(U(r.GetDataTypeName(i)));
                }
                while (r.Read())
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : Value(r, i, res.Types[i]);
                    res.Rows.Add(row);
                }
                for (int i = 0; i < n; i++)
                {
                    // A computed column with no declared type is typed from its values: text if
                    // any value is text or all are NULL, otherwise float if any is a double,
                    // otherwise bigint. SQL Server types such a column from its expression
                    // instead.
                    if (res.Types[i] != '\0') continue;
                    List<object> vals = res.Rows.Select(x => x[i]).Where(v => v != null).ToList();
                    res.Types[i] = vals.Any(v => v is string) || vals.Count == 0 ? 's' : vals.Any(v => v is double) ? 'f' : 'i';
                    foreach (object[] row in res.Rows)
                        if (row[i] != null) row[i] = res.Types[i] == 's' ? Convert.ToString(row[i], Inv) : res.Types[i] == 'f' ? (object)Convert.ToDouble(row[i]) : row[i];
                }
                return res;
            }
        }

        static object Value(SqliteDataReader r, int i, char kind)
        {
            switch (kind)
            {
                case 'd':
                    object v = r.GetValue(i);
                    DateTime d;
                    if (v is DateTime) return v;
                    if (DateTime.TryParseExact(Convert.ToString(v, Inv).Replace("-", "").Replace('T', ' '),
                        new[] { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFFFFFF" }, Inv, DateTimeStyles.None, out d))
                        return d;
                    throw new ApplicationException("Conversion failed when converting date and/or time from character string.");
                case 'f': return r.GetDouble(i);
                case 'i': return r.GetInt64(i);
                case 'n': return checked((int)r.GetInt64(i));
                case 'b': return Convert.ToBoolean(r.GetValue(i));
                case 's': return Convert.ToString(r.GetValue(i), Inv);
                default: return r.GetValue(i);
            }
        }

        static char Kind(string type)
        {
            if (type.Contains("DATE") || type.Contains("TIME")) return 'd';
            if (type.StartsWith("BIT")) return 'b';
            if (type.Contains("INT")) return type.StartsWith("BIGINT") ? 'i' : 'n';
            if (Regex.IsMatch(type, "REAL|FLOA|DOUB|DEC|NUM|MONEY")) return 'f';
            return type.Length > 0 ? 's' : '\0';
        }

        /// <summary>
        /// A value given to a variable or parameter: a DateTime, or text for one declared as a date, becomes YYYYMMDD text.
        /// </summary>
        static object DateArg(Ctx c, string name, object v)
        {
            string type;
            if (v is DateTime) return DateText((DateTime)v);
            if (v is string && c.Types.TryGetValue(name, out type) && Kind(U(type)) == 'd') return ((string)v).Replace("-", "").Replace('T', ' ');
            return v;
        }

        static string DateText(DateTime d)
        {
            return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyyMMdd" : "yyyyMMdd HH:mm:ss.FFF", Inv);
        }

        static List<string> Tokenize(string sql)
        {
            return Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList();
        }

        /// <summary>
        /// Statements end at ';' or where the next statement's first keyword stands outside parentheses.
        /// </summary>
        static List<List<string>> Split(List<string> t)
        {
            var all = new List<List<string>>();
            var cur = new List<string>();
            string first = null, prev = "";
            bool body = false;
            int depth = 0;
            foreach (string s in t)
            {
                string u = U(s);
                if (depth == 0 && Sig(s))
                {
                    bool inner = !body && (first == "INSERT" && (u == "SELECT" || u.StartsWith("EXEC") || u == "VALUES") || first == "UPDATE" && u == "SET");
                    if (s == ";" || first != null && !inner && Starts.Contains(u) && !(u == "SELECT" && Regex.IsMatch(prev, "^(UNION|ALL|EXCEPT|INTERSECT)$")))
                    {
                        all.Add(cur);
                        cur = new List<string>();
                        first = null;
                        if (s == ";") continue;
                    }
                    if (first == null)
                    {
                        first = u;
                        body = false;
                    }
                    body |= inner;
                    prev = u;
                }
                if (s == "(") depth++;
                else if (s == ")") depth--;
                cur.Add(s);
            }
            all.Add(cur);
            return all;
        }

        /// <summary>
        /// The tokens from a position on, cut at commas outside parentheses.
        /// </summary>
        static List<List<string>> Commas(List<string> t, int from)
        {
            var all = new List<List<string>> { new List<string>() };
            int depth = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i] == "(") depth++;
                else if (t[i] == ")") depth--;
                if (t[i] == "," && depth == 0) all.Add(new List<string>());
                else all[all.Count - 1].Add(t[i]);
            }
            return all;
        }

        static int Next(List<string> t, int i)
        {
            return t.FindIndex(i + 1, Sig);
        }

        static bool Sig(string s)
        {
            return s.Trim().Length > 0 && !s.StartsWith("--") && !s.StartsWith("/*");
        }

        static string U(string s)
        {
            return s.ToUpperInvariant();
        }

        static string Bare(string name)
        {
            return name.Replace("[", "").Replace("]", "").Split('.').Last();
        }
    }
}
