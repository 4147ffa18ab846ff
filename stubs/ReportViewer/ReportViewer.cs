// Stand-in for Microsoft.Reporting.WebForms (Microsoft.ReportViewer.WebForms.dll), which is not served here.
// A renderer is not rebuilt: ReportViewer is a plain web control. When visible it renders, for each data
// source of its LocalReport, an HTML table whose columns are the fields the .rdlc at LocalReport.ReportPath
// declares for the DataSet of the same name (all DataTable columns when the file or data set is missing).
// Nothing is kept across postbacks: it renders what was set in this request, else an empty <div>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode
    {
        Local = 0,
        Remote = 1
    }

    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public sealed class LocalReport
    {
        private readonly ReportDataSourceCollection dataSources = new ReportDataSourceCollection();

        public string ReportPath { get; set; }

        public ReportDataSourceCollection DataSources
        {
            get { return dataSources; }
        }

        // The fields (Name, DataField) the .rdlc declares for the data set `dataSetName`,
        // or null when the file, the data set or its fields are missing.
        internal List<KeyValuePair<string, string>> FieldsOf(string dataSetName)
        {
            if (string.IsNullOrEmpty(ReportPath) || !File.Exists(ReportPath))
                return null;
            var doc = new XmlDocument();
            try { doc.Load(ReportPath); }
            catch (XmlException) { return null; }
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                var dataSet = node as XmlElement;
                if (dataSet == null || dataSet.LocalName != "DataSet"
                    || !string.Equals(dataSet.GetAttribute("Name"), dataSetName, StringComparison.OrdinalIgnoreCase))
                    continue;
                var fields = new List<KeyValuePair<string, string>>();
                foreach (XmlNode f in dataSet.ChildNodes)
                {
                    if (f.LocalName != "Fields") continue;
                    foreach (XmlNode field in f.ChildNodes)
                    {
                        var e = field as XmlElement;
                        if (e == null || e.LocalName != "Field") continue;
                        string dataField = null;
                        foreach (XmlNode c in e.ChildNodes)
                            if (c.LocalName == "DataField") dataField = c.InnerText.Trim();
                        fields.Add(new KeyValuePair<string, string>(e.GetAttribute("Name"), dataField));
                    }
                }
                return fields.Count > 0 ? fields : null;
            }
            return null;
        }
    }

    public class ReportViewer : WebControl
    {
        private LocalReport localReport;

        public ReportViewer() : base(HtmlTextWriterTag.Div)
        {
        }

        public ProcessingMode ProcessingMode { get; set; }

        public LocalReport LocalReport
        {
            get
            {
                if (localReport == null) localReport = new LocalReport();
                return localReport;
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (localReport == null) return;
            foreach (ReportDataSource source in localReport.DataSources)
            {
                DataTable table = source.Value as DataTable;
                if (table == null) continue;
                var fields = localReport.FieldsOf(source.Name);
                if (fields == null)
                {
                    fields = new List<KeyValuePair<string, string>>();
                    foreach (DataColumn column in table.Columns)
                        fields.Add(new KeyValuePair<string, string>(column.ColumnName, column.ColumnName));
                }

                writer.AddAttribute("data-dataset", source.Name ?? "");
                writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (var field in fields)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.WriteEncodedText(field.Key ?? "");
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    foreach (var field in fields)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        if (field.Value != null && table.Columns.Contains(field.Value))
                            writer.WriteEncodedText(Convert.ToString(row[field.Value], CultureInfo.CurrentCulture));
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }
    }
}
