// Stands in for Excel itself: it loads the add-in as Excel does (OnConnection, GetCustomUI, onLoad), shows the
// ribbon's buttons and menus, calls the named callbacks, and shows each worksheet's cells.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// The control Excel hands to a ribbon callback
    /// </summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag) { Id = id; Tag = tag; }
        public string Id { get; private set; }
        public string Tag { get; private set; }
        public object Context { get { return null; } }
    }

    /// <summary>
    /// Excel's window: the ribbon as a menu bar and a tab with a grid for each worksheet
    /// </summary>
    public class HostForm : Form, IRibbonUI
    {
        Excel.Application excel = new Excel.Application();
        ZalneLia.SharedAddin addin = new ZalneLia.SharedAddin();
        MenuStrip ribbon = new MenuStrip();
        TabControl sheets = new TabControl { Dock = DockStyle.Fill };

        public HostForm()
        {
            Text = "ExcelHost - stands in for Excel";
            Width = 900;
            Height = 600;
            Controls.Add(sheets);
            Controls.Add(ribbon);
            Array custom = new object[0];
            addin.OnConnection(excel, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            XElement ui = XElement.Parse(addin.GetCustomUI("Microsoft.Excel.Workbook"));
            addin.GetType().GetMethod(ui.Attribute("onLoad").Value).Invoke(addin, new object[] { this });
            ((IRibbonUI)this).Invalidate();
            ShowSheets();
            Activated += (s, e) => ShowSheets();
        }

        /// <summary>
        /// Reads the ribbon again, as Excel does when the add-in invalidates it
        /// </summary>
        void IRibbonUI.Invalidate()
        {
            ribbon.Items.Clear();
            XElement ui = XElement.Parse(addin.GetCustomUI("Microsoft.Excel.Workbook"));
            foreach (XElement group in ui.Descendants().Where(el => el.Name.LocalName == "group"))
            {
                ribbon.Items.Add(new ToolStripSeparator());
                foreach (XElement el in group.Elements())
                    ribbon.Items.Add(Item(el));
            }
        }

        void IRibbonUI.InvalidateControl(string ControlID)
        {
            ((IRibbonUI)this).Invalidate();
        }

        ToolStripItem Item(XElement el)
        {
            string label = el.Attribute("getLabel") != null ? (string)Call(el, "getLabel") : (string)el.Attribute("label");
            if (el.Name.LocalName == "labelControl")
                return new ToolStripLabel(label);
            ToolStripMenuItem item = new ToolStripMenuItem(label) { Name = (string)el.Attribute("id") };
            if (el.Name.LocalName == "button")
            {
                item.Click += (s, e) => { Call(el, "onAction"); ShowSheets(); };
                return item;
            }
            // menu or dynamicMenu: a dynamic menu asks the add-in for its content each time it opens
            item.DropDownItems.Add("");
            item.DropDownOpening += (s, e) =>
            {
                XElement menu = el.Attribute("getContent") != null ? XElement.Parse((string)Call(el, "getContent")) : el;
                item.DropDownItems.Clear();
                foreach (XElement child in menu.Elements())
                    item.DropDownItems.Add(Item(child));
            };
            return item;
        }

        /// <summary>
        /// Calls the add-in's callback named in the attribute, by name, with the control's id and tag
        /// </summary>
        object Call(XElement el, string attribute)
        {
            try
            {
                MethodInfo method = addin.GetType().GetMethod((string)el.Attribute(attribute));
                return method.Invoke(addin, new object[] { new RibbonControl((string)el.Attribute("id"), (string)el.Attribute("tag") ?? "") });
            }
            catch (TargetInvocationException ex)
            {
                MessageBox.Show(ex.InnerException.ToString(), "Add-in error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// A tab for each worksheet, with its used cells in a grid
        /// </summary>
        void ShowSheets()
        {
            int selected = sheets.SelectedIndex, count = sheets.TabCount;
            // focus leaves the grids first: removing the focused grid's page would select the tab control with its old index
            sheets.Select();
            sheets.TabPages.Clear();
            for (int i = 1; i <= excel.Worksheets.Count; i++)
            {
                Excel.Worksheet ws = (Excel.Worksheet)excel.Worksheets[i];
                Excel.Range used = ws.UsedRange;
                DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersWidth = 60 };
                grid.ColumnCount = used.Column + used.Columns.Count - 1;
                grid.RowCount = used.Row + used.Rows.Count - 1;
                for (int c = 1; c <= grid.ColumnCount; c++)
                    grid.Columns[c - 1].HeaderText = ZalneLia.Helper.ColToLetter(c);
                for (int r = 1; r <= grid.RowCount; r++)
                {
                    grid.Rows[r - 1].HeaderCell.Value = r.ToString();
                    for (int c = 1; c <= grid.ColumnCount; c++)
                        grid[c - 1, r - 1].Value = ((Excel.Range)ws.Cells[r, c]).get_Value();
                }
                TabPage page = new TabPage(ws.Name);
                page.Controls.Add(grid);
                sheets.TabPages.Add(page);
            }
            // a new sheet is shown, as Excel activates it
            sheets.SelectedIndex = sheets.TabCount > count ? sheets.TabCount - 1 : selected;
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm());
        }
    }
}
