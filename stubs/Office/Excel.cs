// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): sheets, cells, ranges, tables and
// connections held in memory, with only the members the add-in and the host window call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCmdType { xlCmdSql = 2 }
    public enum XlListObjectSourceType { xlSrcRange = 1 }
    public enum XlYesNoGuess { xlYes = 1 }

    public class Application
    {
        public Application()
        {
            ActiveWorkbook = new Workbook(this);
            ActiveWindow = new Window();
        }
        public Workbook ActiveWorkbook { get; private set; }
        public Window ActiveWindow { get; private set; }
        public Sheets Worksheets { get { return ActiveWorkbook.Worksheets; } }
    }

    public class Window
    {
        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
    }

    public class Workbook
    {
        internal Workbook(Application app)
        {
            Worksheets = new Sheets(app);
            Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            Connections = new Connections();
        }
        public Sheets Worksheets { get; private set; }
        public Connections Connections { get; private set; }
        /// <summary>Refreshes what the connections feed; here no query table or pivot table uses them.</summary>
        public void RefreshAll() { }
    }

    public class Sheets
    {
        readonly Application app;
        readonly List<Worksheet> list = new List<Worksheet>();
        int made;
        internal Sheets(Application app) { this.app = app; }
        public int Count { get { return list.Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object Index] { get { return get_Item(Index); } }
        /// <summary>
        /// Only a number counted from 1 works here. A sheet name, which Excel also accepts, throws
        /// InvalidCastException.
        /// </summary>
        public object get_Item(object Index) { return list[(int)Index - 1]; }
        /// <summary>
        /// Before, After, Count and Type are ignored, so one sheet is always added at the end.
        /// Excel by default inserts the new sheet before the active one.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            var ws = new Worksheet(app) { Name = "Sheet" + ++made };
            list.Add(ws);
            return ws;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, Cell> cells = new Dictionary<Tuple<int, int>, Cell>();
        readonly PivotTables pivots = new PivotTables();
        internal Worksheet(Application app)
        {
            Application = app;
            ListObjects = new ListObjects(this);
        }
        public string Name { get; set; }
        public Application Application { get; private set; }
        public ListObjects ListObjects { get; private set; }
        public Range Cells { get { return new Range(this, 1, 1, 1048576, 16384, 0); } }
        public Range Rows { get { return new Range(this, 1, 1, 1048576, 16384, 1); } }
        /// <summary>
        /// Index is ignored and the whole collection is returned, whereas Excel returns a single
        /// PivotTable when Index is given.
        /// </summary>
        public object PivotTables(object Index) { return pivots; }
        /// <summary>Makes the sheet the active one; the stand-in has one window, so nothing changes.</summary>
        public void Activate() { }

        /// <summary>The block from the first to the last cell that holds something (A1 when none does).</summary>
        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return new Range(this, 1, 1, 1, 1, 0);
                int r = cells.Keys.Min(k => k.Item1), c = cells.Keys.Min(k => k.Item2);
                return new Range(this, r, c, cells.Keys.Max(k => k.Item1) - r + 1, cells.Keys.Max(k => k.Item2) - c + 1, 0);
            }
        }

        /// <summary>A range from A1 text ("A2", "A1:D5") or from the corners of two ranges.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range a = Cell1 as Range ?? Parse((string)Cell1);
            Range b = Cell2 as Range ?? (Cell2 is string ? Parse((string)Cell2) : a);
            int r = Math.Min(a.Row, b.Row), c = Math.Min(a.Column, b.Column);
            return new Range(this, r, c, Math.Max(a.Row + a.rows, b.Row + b.rows) - r, Math.Max(a.Column + a.cols, b.Column + b.cols) - c, 0);
        }

        /// <summary>
        /// Reads only A1-style references. A defined name, which Excel also accepts, fails in
        /// int.Parse.
        /// </summary>
        Range Parse(string text)
        {
            string[] parts = text.Replace("$", "").Split(':');
            int[] rc = new int[4];
            for (int p = 0; p < parts.Length; p++)
            {
                string s = parts[p].ToUpperInvariant();
                int i = 0;
                for (; i < s.Length && char.IsLetter(s[i]); i++) rc[p * 2 + 1] = rc[p * 2 + 1] * 26 + s[i] - 'A' + 1;
                rc[p * 2] = int.Parse(s.Substring(i));
            }
            if (parts.Length == 1) { rc[2] = rc[0]; rc[3] = rc[1]; }
            return new Range(this, rc[0], rc[1], rc[2] - rc[0] + 1, rc[3] - rc[1] + 1, 0);
        }
    }

    class Cell
    {
        public object Value, Color, Bold;
    }

    public class Range
    {
        readonly Worksheet ws;
        internal readonly int rows, cols;
        readonly int counts;
        internal Range(Worksheet ws, int row, int col, int rows, int cols, int counts)
        {
            this.ws = ws; Row = row; Column = col; this.rows = rows; this.cols = cols; this.counts = counts;
        }
        public Worksheet Worksheet { get { return ws; } }
        public int Row { get; private set; }
        public int Column { get; private set; }
        /// <summary>Cells counts cells, Rows counts rows and Columns counts columns, as in Excel.</summary>
        public int Count { get { return counts == 1 ? rows : counts == 2 ? cols : rows * cols; } }
        public Range Cells { get { return new Range(ws, Row, Column, rows, cols, 0); } }
        public Range Rows { get { return new Range(ws, Row, Column, rows, cols, 1); } }
        public Range Columns { get { return new Range(ws, Row, Column, rows, cols, 2); } }
        public Interior Interior { get { return new Interior(this); } }
        public Font Font { get { return new Font(this); } }

        /// <summary>The cell at row and column counted from this range's top-left cell; setting it sets its value.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(ws, Row + (int)RowIndex - 1, Column + (int)ColumnIndex - 1, 1, 1, 0); }
            set { Set(Row + (int)RowIndex - 1, Column + (int)ColumnIndex - 1, c => c.Value = value); }
        }

        /// <summary>
        /// Gives only the top-left cell's value, whereas Excel returns a two-dimensional array for
        /// a range of several cells.
        /// </summary>
        public object get_Value() { return Get(c => c.Value); }

        public Range get_Resize(object RowSize, object ColumnSize)
        {
            return new Range(ws, Row, Column, (int)RowSize, (int)ColumnSize, 0);
        }

        /// <summary>Empties the range's cells.</summary>
        public object Clear()
        {
            foreach (var key in ws.cells.Keys.Where(k => k.Item1 >= Row && k.Item1 < Row + rows && k.Item2 >= Column && k.Item2 < Column + cols).ToList())
                ws.cells.Remove(key);
            return true;
        }

        /// <summary>Writes the recordset's rows from its current one on, from this range's top-left cell; returns how many.</summary>
        public int CopyFromRecordset(object Data, object MaxRows, object MaxColumns)
        {
            // MaxRows and MaxColumns are ignored, so every remaining row is written.
            var rs = (ADODB.Recordset)Data;
            int n = 0;
            for (; rs.position < rs.rows.Count; rs.position++, n++)
            {
                object[] values = rs.rows[rs.position];
                for (int f = 0; f < values.Length; f++)
                    if (!(values[f] is DBNull)) Set(Row + n, Column + f, c => c.Value = values[f]);
            }
            return n;
        }

        internal object Get(Func<Cell, object> read)
        {
            Cell cell;
            return ws.cells.TryGetValue(Tuple.Create(Row, Column), out cell) ? read(cell) : null;
        }

        internal void Set(int row, int col, Action<Cell> write)
        {
            var key = Tuple.Create(row, col);
            Cell cell;
            if (!ws.cells.TryGetValue(key, out cell)) ws.cells[key] = cell = new Cell();
            write(cell);
        }

        internal void SetAll(Action<Cell> write)
        {
            for (int r = Row; r < Row + rows; r++)
                for (int c = Column; c < Column + cols; c++) Set(r, c, write);
        }
    }

    public class Interior
    {
        readonly Range range;
        internal Interior(Range range) { this.range = range; }
        /// <summary>
        /// An uncoloured cell gives null here, whereas Excel reports white (16777215).
        /// </summary>
        public object Color { get { return range.Get(c => c.Color); } set { range.SetAll(c => c.Color = value); } }
    }

    public class Font
    {
        readonly Range range;
        internal Font(Range range) { this.range = range; }
        public object Bold { get { return range.Get(c => c.Bold); } set { range.SetAll(c => c.Bold = value); } }
    }

    public class ListObjects
    {
        readonly Worksheet ws;
        readonly List<ListObject> list = new List<ListObject>();
        internal ListObjects(Worksheet ws) { this.ws = ws; }
        public int Count { get { return list.Count; } }
        /// <summary>A table by number from 1 or by name.</summary>
        public ListObject this[object Index]
        {
            get { return Index is string ? list.First(l => l.Name == (string)Index) : list[(int)Index - 1]; }
        }
        /// <summary>
        /// Only Source is used; the header flag and the other arguments are ignored.
        /// </summary>
        public ListObject Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination)
        {
            var lo = new ListObject { Range = (Range)Source, Name = "Table" + (list.Count + 1) };
            list.Add(lo);
            return lo;
        }
    }

    public class ListObject
    {
        public string Name { get; set; }
        public object TableStyle { get; set; }
        public Range Range { get; internal set; }
    }

    public class PivotTables
    {
        internal readonly List<PivotTable> list = new List<PivotTable>();
        public int Count { get { return list.Count; } }
        public PivotTable Item(object Index) { return list[(int)Index - 1]; }
    }

    public class PivotTable
    {
        public object RefreshTable() { return true; }
    }

    public class Connections
    {
        readonly List<WorkbookConnection> list = new List<WorkbookConnection>();
        public int Count { get { return list.Count; } }
        public WorkbookConnection this[object Index] { get { return list[(int)Index - 1]; } }
        /// <summary>
        /// Only Name is kept; the connection string, command text and command type are dropped.
        /// </summary>
        public WorkbookConnection Add(string Name, string Description, object ConnectionString, object CommandText, object lCmdtype)
        {
            var wc = new WorkbookConnection(list) { Name = Name };
            list.Add(wc);
            return wc;
        }
    }

    public class WorkbookConnection
    {
        readonly List<WorkbookConnection> owner;
        internal WorkbookConnection(List<WorkbookConnection> owner) { this.owner = owner; }
        public string Name { get; set; }
        public void Delete() { owner.Remove(this); }
    }
}
