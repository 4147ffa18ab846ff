// Stand-in for System.Data.OleDb with the ACE OLE DB provider for Excel (Microsoft.ACE.OLEDB.12.0;
// Mono's System.Data.OleDb throws "not implemented"). Compiled into the web assembly, where these
// source types win over Mono's (warning CS0436). Only the members plan_upload_item calls; the work
// is handed to ClosedXML. It runs the one statement form the code sends, on a workbook opened by
// Open and written back by Close:
//     UPDATE [Sheet$A1:B2] SET F1 = 'text' | number | NULL | ?
// With HDR=NO the columns of the range are F1, F2, ...; without WHERE every row of the range is
// set. A quoted literal is written as text, a bare number as a number, `?` takes the next
// parameter in the order added (names are ignored, as OLE DB does): a string as text, a number as
// a number.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private readonly string path;
        internal XLWorkbook Workbook;
        internal bool Changed;

        // e.g. Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<xlsx>;Extended Properties='Excel 12.0 Xml;HDR=No'
        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            path = Convert.ToString(builder["Data Source"]);
            object extended;
            builder.TryGetValue("Extended Properties", out extended);
            var hdr = Regex.Match(Convert.ToString(extended) ?? "", @"HDR\s*=\s*(\w+)", RegexOptions.IgnoreCase);
            // ACE's default is HDR=YES; the code always asks for NO, the only form supported here.
            if (!hdr.Success || !hdr.Groups[1].Value.Equals("NO", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("OleDb stand-in: only HDR=NO is supported");
        }

        public void Open()
        {
            Workbook = new XLWorkbook(path);
            Changed = false;
        }

        // The updates reach the file when the connection closes, as with ACE.
        public void Close()
        {
            if (Workbook == null) return;
            if (Changed) Workbook.Save();
            Workbook.Dispose();
            Workbook = null;
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex Update = new Regex(
            @"^\s*UPDATE\s+\[(?<sheet>[^\]]+)\$(?<range>[A-Z]+[0-9]+(:[A-Z]+[0-9]+)?)\]\s+SET\s+F(?<column>[0-9]+)\s*=\s*(?<value>.*?)\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public OleDbParameterCollection Parameters { get; }

        public int ExecuteNonQuery()
        {
            if (connection.Workbook == null)
                throw new InvalidOperationException("ExecuteNonQuery requires an open connection");
            var m = Update.Match(commandText);
            if (!m.Success) throw new NotSupportedException("OleDb stand-in: unsupported statement: " + commandText);

            IXLWorksheet sheet;
            if (!connection.Workbook.TryGetWorksheet(m.Groups["sheet"].Value, out sheet))
                throw new InvalidOperationException("The sheet '" + m.Groups["sheet"].Value + "' does not exist");
            var range = sheet.Range(m.Groups["range"].Value);
            int column = int.Parse(m.Groups["column"].Value);
            if (column < 1 || column > range.ColumnCount())
                throw new InvalidOperationException("No column F" + column + " in " + m.Groups["range"].Value);

            object value = Value(m.Groups["value"].Value);
            foreach (var row in range.Rows())
                Set(row.Cell(column), value);
            connection.Changed = true;
            return range.RowCount();
        }

        private object Value(string literal)
        {
            if (literal == "?")
            {
                if (Parameters.Values.Count == 0) throw new InvalidOperationException("No value given for the parameter");
                return Parameters.Values[0];
            }
            if (literal.Length >= 2 && literal[0] == '\'' && literal[literal.Length - 1] == '\'')
                return literal.Substring(1, literal.Length - 2).Replace("''", "'");
            if (literal.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            double number;
            if (double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
            throw new NotSupportedException("OleDb stand-in: unsupported value: " + literal);
        }

        private static void Set(IXLCell cell, object value)
        {
            if (value == null || value is DBNull) { cell.Clear(XLClearOptions.Contents); return; }
            if (value is string)
            {
                cell.SetValue((string)value);
                cell.DataType = XLDataType.Text;   // "28" stays the text "28", as ACE writes it
            }
            else if (value is DateTime) cell.SetValue((DateTime)value);
            else if (value is bool) cell.SetValue((bool)value);
            else cell.SetValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        // OLE DB parameters are positional; the name ("?", "F1", "@value") does not matter.
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }
}
