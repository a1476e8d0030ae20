/*
 * Keeps one in-memory report document with root "Data" that a shared instance loads, edits and
 * writes back. Init loads a file and records its path; each editing method changes xmlFile and
 * then calls Save. Save writes the document to that path and rebuilds the cached field lists and
 * stored-procedure properties from the first DataSet. DataSet elements hold Query, StoredProcedure
 * with SpParams children, DataSource and DataFields, and Parameter elements hold a TableField and
 * selection blocks. Field elements are named after their column with spaces written as "_7_", and
 * the original name is kept in the Name attribute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using ZalneLia;
using ZalneLia.Classes;

namespace ZalneLia {
    public class XmlBuilder {
        public string RName { get { return RName1; } set { RName1 = value; } }
        public string MainQuery { get { return mainQuery; } set { mainQuery = value; } }
        public string StoreProcedure { get; set; }
        public string DataSource { get; set; }
        public bool IsStoreProcedure { get; set; }
        public IEnumerable<SpParameterList> ParamList { get; set; }
        /// <summary>
        /// Creates the shared instance on the first call and returns it on every later call, so all
        /// callers share one loaded document and one set of lists.
        /// </summary>
        public static XmlBuilder Instance() {
            if (xmlobject == null) {
                xmlobject = new XmlBuilder();
            }
            return xmlobject;
        }

        /// <summary>
        /// ReportName is the file path that Save later overwrites. Init must run before any other
        /// member that reads xmlFile, because xmlFile starts null.
        /// </summary>
        internal void Init(string ReportName) {
            xmlFile = XDocument.Load(ReportName);
            RName = ReportName;
            GetMainFieldsName();
        }

        /// <summary>
        /// Swaps a field element for a renamed copy. The new element's name is NewName with spaces
        /// as "_7_", its text (the type name) is copied, and Name is set to OriginalName, so later
        /// lookups by the original name still find it. Hide, Custom and Alias come from the
        /// arguments, and any other attributes on the old element are dropped. If no field matches,
        /// sel is null and the call throws before anything is saved.
        /// </summary>
        internal void SaveFeildName(string DataSetName, string OriginalName, string NewName, string CustomField, string Alias, bool hide) {
            XElement sel = Instance().GetFeildName(DataSetName, OriginalName);
            XElement newElement = new XElement(NewName.Replace(" ", "_7_"));
            newElement.Value = sel.Value;
            XAttribute att = new XAttribute("Name", OriginalName);
            newElement.Add(att);
            att = sel.Attribute("Hide");
            att = new XAttribute("Hide", hide.ToString());
            newElement.Add(att);
            att = new XAttribute("Custom", CustomField);
            newElement.Add(att);
            att = new XAttribute("Alias", Alias);
            newElement.Add(att);

            // Adding the new element after sel and then removing sel keeps the field's position,
            // which sets the order in which GetMainFieldsName lists fields.
            sel.AddAfterSelf(newElement);
            sel.Remove();
            Save();
        }

        /// <summary>
        /// Scans every descendant named Type, at any depth, and returns the first whose Name
        /// attribute matches exactly and case-sensitively, or null if none does. A matching element
        /// that has no Name attribute throws.
        /// </summary>
        internal XElement GetDataSet(string Type, string DataSetName) {
            XElement retorno = null;
            IEnumerable<XElement> datasets = xmlFile.Descendants(Type);
            foreach (XElement dataset in datasets) {
                string name = dataset.Attribute("Name").Value;
                if (name.Equals(DataSetName)) {
                    retorno = dataset;
                    break;
                }
            }
            return retorno;

        }
        /// <summary>
        /// Works like the previous overload but searches the given document instead of the loaded
        /// one.
        /// </summary>
        internal XElement GetDataSet(XDocument xmlFile, string Type, string DataSetName) {
            XElement retorno = null;
            IEnumerable<XElement> datasets = xmlFile.Descendants(Type);
            foreach (XElement dataset in datasets) {
                string name = dataset.Attribute("Name").Value;
                if (name.Equals(DataSetName)) {
                    retorno = dataset;
                    break;
                }
            }
            return retorno;

        }

        /// <summary>
        /// A non-empty Name picks an existing parameter to edit. An empty Name means a new
        /// parameter named textname, which is refused with "Parameter Exists" when Data already has
        /// a Parameter child of that name. Returns "" on success or the exception message on
        /// failure.
        /// </summary>
        internal string SaveParameter(string Name, string textname, string TableField,
            string txtTitle, bool Ranged, string Type, bool AllowBlank, bool AllowNull,
            bool AllowMultiple, int AvailSelection, int DefaultSelection, bool Userdeined) {
            string retorno = "";
            try {
                XElement datasets = xmlFile.Element("Data");
                if (Name.Length == 0) { Name = textname;
                    bool hasValue = xmlFile.Element("Data").Elements("Parameter").Any(att => att.Attribute("Name").Value == Name);
                    if (hasValue) {
                        return "Parameter Exists";
                    }
                }
                // When a Name is given but not found, a new parameter is created under Name, not
                // textname.
                XElement dataset = GetDataSet(xmlFile, "Parameter", Name);
                // Booleans are stored as "True" or "False" through bool.ToString. txtTitle goes
                // into the TableField's Name attribute, and the table field itself goes into its
                // text.
                if (dataset == null) {

                    dataset = new XElement("Parameter");
                    XAttribute datasetAttribute = new XAttribute("Name", Name);
                    dataset.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("AvailableSelection", AvailSelection.ToString());
                    dataset.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("DefaultSelection", DefaultSelection.ToString());
                    dataset.Add(datasetAttribute);

                    XElement fields = new XElement("TableField", TableField);
                    datasetAttribute = new XAttribute("Name", txtTitle);
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("Ranged", Ranged.ToString());
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("DataType", Type);
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("UserdeinedDataType", Userdeined.ToString());
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("AllowBlank", AllowBlank.ToString());
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("AllowNull", AllowNull.ToString());
                    fields.Add(datasetAttribute);
                    datasetAttribute = new XAttribute("AllowMultiple", AllowMultiple.ToString());
                    fields.Add(datasetAttribute);
                    dataset.Add(fields);
                    datasets.Add(dataset);
                }
                else { 
                   
                    // Editing renames the parameter to textname and overwrites each attribute in
                    // place. Every attribute must already exist, because reading Value from a
                    // missing one throws, and the method then returns the message without calling
                    // Save.
                    dataset.Attribute("Name").Value = textname;
                    XElement fields = dataset.Element("TableField");
                    dataset.Attribute("AvailableSelection").Value = AvailSelection.ToString();
                    dataset.Attribute("DefaultSelection").Value = DefaultSelection.ToString();
                    fields.Value = TableField;
                    fields.Attribute("Name").Value = txtTitle;
                    fields.Attribute("Ranged").Value = Ranged.ToString();
                    fields.Attribute("DataType").Value = Type;
                    fields.Attribute("UserdeinedDataType").Value = Userdeined.ToString();
                    fields.Attribute("AllowBlank").Value = AllowBlank.ToString();
                    fields.Attribute("AllowNull").Value = AllowNull.ToString();
                    fields.Attribute("AllowMultiple").Value = AllowMultiple.ToString();
                
                }
                
                Save();
            }
            catch (Exception v) {
                retorno = v.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Replaces the parameter's AvaiableFields or DefaultFields (Type) with its values, as ShowReport reads them:
        /// Selection 1 the label pairs (Value the value, Name the label), 2 a dataset's value and label fields, 0 none.
        /// </summary>
        internal void SaveParameterValues(string Name, string Type, int Selection, IEnumerable<MainData> Labels,
            string DataSetName, string DataSetValue, string DataSetLabel) {
            // Name must match an existing Parameter, or parameter is null and the call throws
            // before saving. Removing the old Type blocks first keeps at most one block per Type,
            // and any Selection other than 1 or 2 just clears it. Example: Selection 1 with the
            // label pair Value "1", Name "One" gives a Type element with Dataset="False" holding
            // LableFields Value="1" Label="One".
            XElement parameter = GetDataSet(xmlFile, "Parameter", Name);
            parameter.Elements(Type).Remove();
            if (Selection == 1)
                parameter.Add(new XElement(Type, new XAttribute("Dataset", "False"),
                    Labels.Select(l => new XElement("LableFields", new XAttribute("Value", l.Value), new XAttribute("Label", l.Name)))));
            else if (Selection == 2)
                parameter.Add(new XElement(Type, new XAttribute("Dataset", "True"), new XElement("DataSetValues",
                    new XElement("DataSetName", DataSetName), new XElement("DataSetValue", DataSetValue), new XElement("DataSetLabel", DataSetLabel))));
            Save();
        }
        /// <summary>
        /// Replaces any DataSet with the same name with a fresh one in its place; existing DataFields are lost
        /// unless dtable supplies them again. Returns false on any exception.
        /// </summary>
        internal bool SaveDataSet(string Name, string textname, string Query, bool isSp,
            string storesp, IEnumerable<SpParameterList> SpParameter, string dataSource, DataTable dtable, bool CleanFields) {
            // The new DataSet is built in full before it replaces the old one. IsText stores the
            // opposite of isSp, which GetMainFieldsName reads back as "False" for a stored
            // procedure. Any exception, including one from SaveFeilds, makes the method return
            // false.
            bool retorno = false;
            try {
                if (Name.Length == 0) Name = textname;
                XElement datasets = xmlFile.Element("Data");
                XElement old = GetDataSet(xmlFile, "DataSet", Name);
                XElement dataset = new XElement("DataSet");

                XAttribute datasetAttribute = new XAttribute("Name", Name);
                dataset.Add(datasetAttribute);
                datasetAttribute = new XAttribute("IsText", (!isSp).ToString());
                dataset.Add(datasetAttribute);
                XElement SqlQuery = new XElement("Query", Query);
                dataset.Add(SqlQuery);
                SqlQuery = new XElement("StoredProcedure", new XAttribute("Name", storesp));
                // ParamOrder goes through Convert.ToInt16, so an order that isn't numeric or lies
                // outside the Int16 range throws and the method returns false.
                foreach (var p in SpParameter) {
                    SqlQuery.Add(new XElement("SpParams", new XAttribute("ParamName", p.ParamName),
                        new XAttribute("ParamType", p.ParamType),
                        new XAttribute("ParamValue", p.ParamValue),
                        new XAttribute("ParamOrder", Convert.ToInt16(p.ParamOrder))));
                }
                dataset.Add(SqlQuery);

                // DataSource is written as a CDATA section, and reading its Value later returns
                // the same text.
                XElement querySrc = new XElement("DataSource", new XCData(dataSource));
                dataset.Add(querySrc);


                // ReplaceWith keeps the old dataset's position. The new element has no DataFields,
                // so SaveFeilds creates a fresh DataFields block for it.
                if (old != null) old.ReplaceWith(dataset);
                else datasets.Add(dataset);
                // Fields are added only after the dataset is in xmlFile, because SaveFeilds looks
                // the dataset up there by name.
                if (dtable != null) {
                    SaveFeilds(dtable, Name, CleanFields);
                }
                Save();
                retorno = true;
            }
            catch (Exception) {
                retorno = false;
            }
            return retorno;
        }
        /// <summary>
        /// Adds one field element for each schema row that the dataset doesn't already have; with
        /// CleanFields, an existing DataFields is emptied first. Example: row ColumnName "Order
        /// Date" with DataType System.DateTime gives an element Order_7_Date with Name "Order
        /// Date", Hide "false" and text "System.DateTime". An unknown DataSetName throws from
        /// First.
        /// </summary>
        private void SaveFeilds(DataTable dt, string DataSetName, bool CleanFields) {
            try {


                // dt is expected to be a schema table with ColumnName and DataType columns; a row
                // without DataType, or a name not valid in XML, ends the save with the exception.
                XElement dataset = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == DataSetName);
                XElement datafields = dataset.Element("DataFields");
                if (datafields == null) {
                    datafields = new XElement("DataFields");
                    dataset.Add(datafields);
                }
                else if (CleanFields) datafields.RemoveAll();


                foreach (DataRow r in dt.Rows) {
                    string strName = "";
                    Type columnType = null;
                    foreach (DataColumn c in dt.Columns) {
                        if (c.ColumnName == "ColumnName") strName = r[c].ToString();
                        else if (c.ColumnName == "DataType") columnType = (Type)r[c];
                    }
                    string typeName = columnType.ToString();
                    // GetFeildName also matches on the Name attribute. Saving the same schema
                    // again adds no duplicates, and fields renamed by SaveFeildName, which keep
                    // their original Name, are not added again.
                    XElement existing = GetFeildName(DataSetName, strName);
                    if (existing == null) {
                        XElement fields = new XElement(strName.Replace(" ", "_7_"), typeName);
                        XAttribute fieldAttribute = new XAttribute("Name", strName);
                        fields.Add(fieldAttribute);
                        fieldAttribute = new XAttribute("Hide", "false");
                        fields.Add(fieldAttribute);
                        datafields.Add(fields);
                    }
                }
            }
            catch (Exception) {
                throw;
            }
        }
        /// <summary>
        /// Looks in two passes. The first finds a field whose element name equals OriginalName and
        /// whose Name attribute is empty, and the second finds one whose Name attribute equals
        /// OriginalName; null is returned when both miss. Only the first pass trims DataSetName.
        /// Each field element must carry a Name attribute, because both lambdas read it without a
        /// check.
        /// </summary>
        internal XElement GetFeildName(string DataSetName, string OriginalName) {
            XElement retorno = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == DataSetName.Trim()).Elements("DataFields").Elements().FirstOrDefault(eb => eb.Name.LocalName.Equals(OriginalName) && eb.Attribute("Name").Value == "");
            if (retorno == null) retorno = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == DataSetName).Elements("DataFields").Elements().FirstOrDefault(eb => eb.Attribute("Name").Value.Equals(OriginalName));
            return retorno;
        }

        /// <summary>
        /// Adds a field whose text is "System.String". A dataset without DataFields leaves
        /// dataFields null, so Add throws. Names are not checked, so adding an existing name
        /// creates a second element.
        /// </summary>
        internal void AddFeild(string DataSetName, string Name) {
            XElement dataFields = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == DataSetName).Element("DataFields");

            XElement fields = new XElement(Name.Replace(" ", "_7_"), "System.String");
            XAttribute fieldAttribute = new XAttribute("Hide", "false");
            fields.Add(fieldAttribute);
            fieldAttribute = new XAttribute("Name", Name);
            fields.Add(fieldAttribute);
            dataFields.Add(fields);

            Save();
        }
        /// <summary>
        /// All changes pass through here. The file at RName is overwritten, and then the cached
        /// lists and stored-procedure properties are rebuilt so they match the document.
        /// </summary>
        private void Save() {

            // Attempt to save the file
            xmlFile.Save(RName);
            GetMainFieldsName();
        }
        /// <summary>
        /// Null until Init loads a report.
        /// </summary>
        XDocument xmlFile = null;
        string RName1 = "";
        /// <summary>
        /// Holds the Query text of the first DataSet. GetMainFieldsName refreshes it, and it keeps
        /// its previous value when that dataset has no Query.
        /// </summary>
        string mainQuery = "";
        /// <summary>
        /// Finds the field by element name, so Name must be given in its "_7_" form. A missing
        /// dataset or field throws from First. Adds the Hide attribute when it is absent.
        /// </summary>
        internal void HideFeildName(string DataSetName, string Name, bool hide) {
            XElement field = xmlFile.Element("Data").Elements("DataSet").First(att => att.Attribute("Name").Value == DataSetName).Elements("DataFields").Elements().First(eb => eb.Name.LocalName.Equals(Name));
            XAttribute fieldAttribute = field.Attribute("Hide");
            if (fieldAttribute == null) {
                fieldAttribute = new XAttribute("Hide", hide.ToString());
                field.Add(fieldAttribute);
            }
            else fieldAttribute.Value = hide.ToString();
            Save();
        }

        /// <summary>
        /// Searches only the first DataSet in document order, matching on the Name attribute, and
        /// returns null when there is no match.
        /// </summary>
        internal XElement GetFieldElement(string FiledOriginlaName) {
            XElement firstDataSet = xmlFile.Descendants("DataSet").First();
            IEnumerable<XElement> ds = from c in firstDataSet.Elements("DataFields") select c;
            return ds.Elements().FirstOrDefault(ele => ele.Attribute("Name").Value==FiledOriginlaName);
        }

        /// <summary>
        /// GetMainFieldsName rebuilds these from the first DataSet. fieldlist pairs each field's
        /// type text with its display name, originalMapper pairs its Name attribute with the
        /// display name, and filteredlist holds the originalMapper entries that aren't hidden.
        /// </summary>
        List<MainData> filteredlist = new List<MainData>();
        List<MainData> fieldlist = new List<MainData>();
        List<MainData> originalMapper = new List<MainData>();

        /// <summary>
        /// A list assigned through these setters becomes the backing list, so the next Save clears
        /// and refills that same object.
        /// </summary>
        public List<MainData> Filteredlist { get { return filteredlist; } set { filteredlist = value; } }

        public List<MainData> Fieldlist { get { return fieldlist; } set { fieldlist = value; } }
        public List<MainData> OriginalMapper { get { return originalMapper; } set { originalMapper = value; } }

        public XDocument XmlFile { get { return xmlFile; } }

        /// <summary>
        /// The lists are cleared before they are refilled, so repeated Saves don't pile up entries.
        /// The stored-procedure properties are reset on every call.
        /// </summary>
        private void GetMainFieldsName() {
            originalMapper.Clear();
            fieldlist.Clear();
            filteredlist.Clear();
            XAttribute att = null;
            if (xmlFile.Element("Data").Element("DataSet") != null)
                att = xmlFile.Element("Data").Element("DataSet").Attribute("IsText");
            IsStoreProcedure = false;
            StoreProcedure = "";
            DataSource = "";
            // IsText "False" marks a stored procedure dataset; only the first DataSet is examined.
            if (att != null) { if(att.Value == "False") IsStoreProcedure = true; }
            // Needs StoredProcedure and DataSource elements and all four SpParams attributes.
            // ParamList is sorted numerically, so orders "10" and "2" come out as 2 then 10.
            if (IsStoreProcedure) {
                StoreProcedure = xmlFile.Element("Data").Element("DataSet").Element("StoredProcedure").Attribute("Name").Value;
                DataSource = xmlFile.Element("Data").Element("DataSet").Element("DataSource").Value;
                List<SpParameterList> splist = new List<SpParameterList>();
                IEnumerable<XElement> allchildinfo = xmlFile.Element("Data").Element("DataSet").Element("StoredProcedure").Elements();
                foreach (var p in allchildinfo) {
                    string name = p.Attribute("ParamName").Value;
                    string type = p.Attribute("ParamType").Value;
                    string value = p.Attribute("ParamValue").Value;
                    string order= p.Attribute("ParamOrder").Value;
                    splist.Add(new SpParameterList() { ParamName = name, ParamType = type, ParamValue = value ,ParamOrder=order});
                }
                ParamList = splist.OrderBy(pa => Convert.ToInt32(pa.ParamOrder));
            }
            // Only the first DataSet is read, because the loop ends with break. With no DataSet at
            // all, the loop body never runs.
            IEnumerable<XElement> dataSets = from c in xmlFile.Descendants("DataSet") select c;
            foreach (XElement c in dataSets) {
               IEnumerable<XElement> ds = from Q in c.Elements("DataFields") select Q;
                XElement query = c.Element("Query");
                if (query!=null) { mainQuery = query.Value; }

                if (ds != null) {
                    foreach (XElement fieldElement in ds.Elements()) {
                        // Turning "_7_" back into spaces gives the display name, so Order_7_Date
                        // shows as "Order Date".
                        MainData field = new MainData(fieldElement.Value, fieldElement.Name.LocalName.Replace("_7_", " "));
                        fieldlist.Add(field);
                        field = new MainData(fieldElement.Attribute("Name").Value, fieldElement.Name.LocalName.Replace("_7_", " "));
                        originalMapper.Add(field);
                        XAttribute hide = fieldElement.Attribute("Hide");
                        // A field whose Hide is "true" in any case stays in fieldlist and
                        // originalMapper but is left out of filteredlist.
                        if (hide != null)
                            if (hide.Value.ToLower() == "true") { continue; }
                        filteredlist.Add(field);
                    }
                }
                break;
            }
        }
        /// <summary>
        /// Backing field for Instance; it is static, so one instance serves the whole process.
        /// </summary>
        private static XmlBuilder xmlobject = null;
    }
}
