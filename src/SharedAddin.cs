/*
 * Builds the Excel ribbon tab as customUI XML and answers its callbacks, which Office finds by the
 * method names written into that XML. OnConnection creates ExcelApp and subscribes to its three
 * change events. Ribbon_Load then stores the IRibbonUI and reads the first quick list, template
 * shortcuts and license. Each change handler replaces one cached value and invalidates the ribbon,
 * so Office asks again for the dynamic menus and the license label. Clicks reach ExcelApp through
 * the button callbacks, and each custom view passes its position in TempShortCuts back through its
 * button tag.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace ZalneLia
{
    /// <summary>
    /// The class Excel loads. It creates ExcelApp, subscribes its events and relays the ribbon's callbacks to it
    /// </summary>
    public class SharedAddin : Extensibility.IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// namespace of Office's ribbon XML
        /// </summary>
        static readonly XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
        ExcelApp excelApp = null;
        /// <summary>
        /// Set only in Ribbon_Load; the three change handlers call Invalidate on it, so they depend
        /// on Office having loaded the ribbon first.
        /// </summary>
        IRibbonUI ribbon = null;
        /// <summary>
        /// the quick list of view paths, each ended by ";"
        /// </summary>
        string reportList = "";
        /// <summary>
        /// the TempShortCuts element of the user settings
        /// </summary>
        XElement tempShortCuts = null;
        LicenseType licenseType = LicenseType.Bronze;

        public void OnConnection(object Application, Extensibility.ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            excelApp = new ExcelApp(Application);
            excelApp.ChangeReb += excelApp_ChangeReb;
            excelApp.ChangeRebQuery += excelApp_ChangeRebQuery;
            excelApp.ChangeRebBuy += excelApp_ChangeRebBuy;
        }
        public void OnDisconnection(Extensibility.ext_DisconnectMode RemoveMode, ref Array custom) { }
        public void OnAddInsUpdate(ref Array custom) { }
        public void OnStartupComplete(ref Array custom) { }
        public void OnBeginShutdown(ref Array custom) { }

        void excelApp_ChangeReb(string ReportList)
        {
            reportList = ReportList;
            // Invalidate makes Office call the getContent and getLabel callbacks again, so
            // GetViews rebuilds its menu from the new list.
            ribbon.Invalidate();
        }
        void excelApp_ChangeRebQuery(XElement Element)
        {
            tempShortCuts = Element;
            ribbon.Invalidate();
        }
        void excelApp_ChangeRebBuy(LicenseType type)
        {
            licenseType = type;
            ribbon.Invalidate();
        }

        /// <summary>
        /// GetCustomUI - the ribbon tab in Office's customUI XML
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            // Every onLoad, onAction, getContent and getLabel value must match a public method
            // name on this class exactly, because Office binds callbacks by name; renaming either
            // side disconnects the control.
            return new XElement(ns + "customUI", new XAttribute("onLoad", "Ribbon_Load"),
                new XElement(ns + "ribbon", new XElement(ns + "tabs", new XElement(ns + "tab", new XAttribute("id", "ZalneLia"), new XAttribute("label", "ZalneLia"),
                    new XElement(ns + "group", new XAttribute("id", "Reports"), new XAttribute("label", "Reports"),
                        Button("MyReports", "My Reports"),
                        new XElement(ns + "dynamicMenu", new XAttribute("id", "Views"), new XAttribute("label", "Views"), new XAttribute("getContent", "GetViews")),
                        new XElement(ns + "dynamicMenu", new XAttribute("id", "CustomViews"), new XAttribute("label", "Custom views"), new XAttribute("getContent", "GetCustomViews")),
                        Button("RefreshAll", "Refresh"),
                        Button("ModifyTempShortCuts", "Modify")),
                    new XElement(ns + "group", new XAttribute("id", "Setup"), new XAttribute("label", "Setup"),
                        Button("MySettings", "Settings"), Button("EnterKey", "Enter key"), Button("Register", "Register"),
                        Button("OpenHelp", "Help"), Button("ShowHelp", "About"),
                        new XElement(ns + "labelControl", new XAttribute("id", "License"), new XAttribute("getLabel", "GetLicense"))))))).ToString();
        }
        /// <summary>
        /// With no OnAction the callback name equals the id, so Button("RefreshAll", "Refresh")
        /// calls RefreshAll; menu items share one callback and carry their own data in Tag.
        /// </summary>
        static XElement Button(string Id, string Label, string OnAction = null, string Tag = "")
        {
            return new XElement(ns + "button", new XAttribute("id", Id), new XAttribute("label", Label), new XAttribute("tag", Tag), new XAttribute("onAction", OnAction ?? Id));
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            ribbon = ribbonUI;
            reportList = Properties.Settings.Default.ShortCuts;
            // Expects AppSettings to hold Settings/TempShortCuts; if either element is missing
            // this is null and GetCustomViews throws when the menu opens.
            tempShortCuts = excelApp.AppSettings.Element("Settings").Element("TempShortCuts");
            licenseType = excelApp.LicenseType();
        }
        /// <summary>
        /// GetViews - a menu item for each view on the quick list
        /// </summary>
        public string GetViews(IRibbonControl control)
        {
            // Example: "C:\R\Sales.xlsx;;D:\Stock.xlsx;" gives two paths, because
            // RemoveEmptyEntries drops the blank between ";;" and the one after the last ";"; ids
            // run View0, View1 with no gaps, and an empty list gives an empty menu.
            string[] paths = reportList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // Each item shows only the file name, such as "Sales", but carries the full path in
            // its tag, which OpenReport hands to ExcelApp.
            return new XElement(ns + "menu", paths.Select((path, i) => Button("View" + i, System.IO.Path.GetFileNameWithoutExtension(path.Replace('\\', '/')), "OpenReport", path))).ToString();
        }
        /// <summary>
        /// GetCustomViews - a menu item for each template shortcut, tagged with its place in TempShortCuts
        /// </summary>
        public string GetCustomViews(IRibbonControl control)
        {
            // Every child needs View and Name attributes. The tag is the child's position, so the
            // third child becomes Temp2 with tag "2"; this stays valid because ChangeRebQuery
            // swaps the element and invalidates the menu together.
            return new XElement(ns + "menu", tempShortCuts.Elements().Select((el, i) => Button("Temp" + i, el.Attribute("View").Value + " - " + el.Attribute("Name").Value, "RunReport", i.ToString()))).ToString();
        }
        public string GetLicense(IRibbonControl control)
        {
            return licenseType.ToString();
        }

        public void OpenReport(IRibbonControl control)
        {
            excelApp.OpenReport(control.Tag);
        }
        public void RunReport(IRibbonControl control)
        {
            // Parses the tag from GetCustomViews back to a position; the chosen child must also
            // have Query and ReportPath elements.
            XElement el = tempShortCuts.Elements().ElementAt(int.Parse(control.Tag));
            excelApp.RunReport(el.Element("Query").Value, el.Attribute("Name").Value, el.Element("ReportPath").Value, el.Attribute("View").Value);
        }
        public void MyReports(IRibbonControl control) { excelApp.MyReports(); }
        public void RefreshAll(IRibbonControl control) { excelApp.RefreshAll(); }
        public void ModifyTempShortCuts(IRibbonControl control) { excelApp.ModifyTempShortCuts(); }
        public void MySettings(IRibbonControl control) { excelApp.MySettings(); }
        public void EnterKey(IRibbonControl control) { excelApp.EnterKey(); }
        public void Register(IRibbonControl control) { excelApp.Register(); }
        public void OpenHelp(IRibbonControl control) { excelApp.OpenHelp(); }
        public void ShowHelp(IRibbonControl control) { excelApp.ShowHelp(); }
    }
}
