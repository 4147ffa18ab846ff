// Stand-in for SAP .NET Connector 3 (SAP.Middleware.Connector): the SAP system is not rebuilt.
// Only the members the portal calls. Invoke appends the call (function and its import values) as
// one line to calls.log and fills the export parameters and tables from <FUNCTION>.json in the
// folder the appSetting "SapAnswerFolder" names (relative to the application's folder); without
// that file they stay empty. The JSON is an object: a string member is an export parameter, an
// array member is a table whose rows are arrays of field values. No business logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace SAP.Middleware.Connector
{
    // Dictionary semantics: Add throws on a key that is already there.
    public class RfcConfigParameters : Dictionary<string, string>
    {
    }

    public static class RfcDestinationManager
    {
        public static RfcDestination GetDestination(RfcConfigParameters parameters)
        {
            return new RfcDestination(parameters);
        }
    }

    public class RfcDestination
    {
        internal RfcDestination(RfcConfigParameters parameters)
        {
            Parameters = parameters;
            Repository = new RfcRepository();
        }

        internal RfcConfigParameters Parameters { get; private set; }

        public RfcRepository Repository { get; private set; }
    }

    public class RfcRepository
    {
        public IRfcFunction CreateFunction(string name)
        {
            return new RfcFunction(name);
        }
    }

    public interface IRfcParameter
    {
        string Name { get; }
        string GetString();
    }

    public interface IRfcStructure
    {
        string GetString(int index);
    }

    public interface IRfcTable : IEnumerable<IRfcStructure>
    {
        int Count { get; }
        int RowCount { get; }
        IRfcStructure this[int index] { get; }
    }

    public interface IRfcFunction
    {
        IRfcParameter this[int index] { get; }
        void SetValue(string name, object value);
        void Invoke(RfcDestination destination);
        IRfcTable GetTable(string name);
    }

    class RfcParameter : IRfcParameter
    {
        public RfcParameter(string name, string value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string GetString() { return Value; }
        public override string ToString() { return Name + "=" + Value; }
    }

    class RfcStructure : IRfcStructure
    {
        readonly string[] fields;
        public RfcStructure(string[] fields) { this.fields = fields; }
        /// <summary>
        /// An index past the last field gives an empty string in this stub, where NCo throws.
        /// </summary>
        public string GetString(int index) { return index < fields.Length ? fields[index] : ""; }
    }

    class RfcTable : IRfcTable
    {
        readonly List<IRfcStructure> rows = new List<IRfcStructure>();
        public RfcTable(IEnumerable<IRfcStructure> rows) { this.rows.AddRange(rows); }
        public int Count { get { return rows.Count; } }
        public int RowCount { get { return rows.Count; } }
        public IRfcStructure this[int index] { get { return rows[index]; } }
        public IEnumerator<IRfcStructure> GetEnumerator() { return rows.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return rows.GetEnumerator(); }
    }

    class RfcFunction : IRfcFunction
    {
        static readonly object logLock = new object();
        readonly string name;
        readonly List<RfcParameter> imports = new List<RfcParameter>();
        readonly List<RfcParameter> exports = new List<RfcParameter>();
        readonly Dictionary<string, RfcTable> tables = new Dictionary<string, RfcTable>();

        public RfcFunction(string name) { this.name = name; }

        /// <summary>
        /// Only export parameters are indexed here, and an index past them gives an empty
        /// parameter; NCo indexes every parameter of the function's metadata and throws when out of
        /// range.
        /// </summary>
        public IRfcParameter this[int index] { get { return index < exports.Count ? exports[index] : new RfcParameter("", ""); } }

        /// <summary>
        /// Any parameter name is accepted and kept as text; NCo checks it against the function's
        /// metadata.
        /// </summary>
        public void SetValue(string parameter, object value)
        {
            imports.Add(new RfcParameter(parameter, Convert.ToString(value)));
        }

        /// <summary>
        /// An unknown table name gives an empty table here, where NCo throws.
        /// </summary>
        public IRfcTable GetTable(string table)
        {
            RfcTable found;
            return tables.TryGetValue(table, out found) ? found : new RfcTable(new IRfcStructure[0]);
        }

        public void Invoke(RfcDestination destination)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationManager.AppSettings["SapAnswerFolder"] ?? "sap");
            Directory.CreateDirectory(folder);
            string line = name + " " + string.Join(" ", imports.Select(p => p.ToString()));
            lock (logLock)
                File.AppendAllText(Path.Combine(folder, "calls.log"), line + Environment.NewLine);

            string answer = Path.Combine(folder, name + ".json");
            if (!File.Exists(answer))
                return;
            var values = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(answer));
            foreach (var value in values)
            {
                var rows = value.Value as object[];
                if (rows == null)
                    exports.Add(new RfcParameter(value.Key, Convert.ToString(value.Value)));
                else
                    tables[value.Key] = new RfcTable(rows.Select(r =>
                        (IRfcStructure)new RfcStructure(((object[])r).Select(f => Convert.ToString(f)).ToArray())));
            }
        }
    }
}
