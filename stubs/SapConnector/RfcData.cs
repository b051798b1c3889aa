// Stand-in for SAP's .NET Connector: functions, tables and structures hold named values in the
// order they were first set; a field never set reads as its initial value, "" or 0.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SAP.Middleware.Connector
{
    public interface IRfcDataContainer
    {
        void SetValue(string name, object value);
        void SetValue(int index, object value);
        object GetValue(string name);
        string GetString(string name);
        int GetInt(string name);
        decimal GetDecimal(string name);
    }

    public interface IRfcStructure : IRfcDataContainer, ICloneable
    {
    }

    public interface IRfcTable : IRfcDataContainer
    {
        int Count { get; }
        int RowCount { get; }
        int CurrentIndex { get; set; }
        IRfcStructure CurrentRow { get; }
        IRfcStructure this[int index] { get; }
        void Insert();
        void Insert(IRfcStructure row);
        void Insert(IRfcStructure row, int index);
    }

    public interface IRfcFunction : IRfcDataContainer
    {
        IRfcTable GetTable(string name);
        IRfcTable GetTable(string name, bool returnCopy);
        void Invoke(RfcDestination destination);
    }

    internal class RfcStructure : IRfcStructure
    {
        private readonly List<string> names = new List<string>();
        private readonly List<object> values = new List<object>();

        /// <summary>
        /// A name not set before becomes a new field at the end in this stub, unlike SAP's
        /// connector, which checks names against the function's metadata and throws for an unknown
        /// field.
        /// </summary>
        public void SetValue(string name, object value)
        {
            int index = names.IndexOf(name);
            if (index < 0)
            {
                names.Add(name);
                values.Add(value);
            }
            else
            {
                values[index] = value;
            }
        }

        /// <summary>
        /// Sets the field at that position; past the last field a new one is named by its position.
        /// </summary>
        public void SetValue(int index, object value)
        {
            if (index < values.Count)
                values[index] = value;
            else
                SetValue(index.ToString(CultureInfo.InvariantCulture), value);
        }

        /// <summary>
        /// An unknown name gives null here, unlike SAP's connector, which throws; the typed getters
        /// below then turn that null into an empty string or 0.
        /// </summary>
        public object GetValue(string name)
        {
            int index = names.IndexOf(name);
            return index < 0 ? null : values[index];
        }

        public string GetString(string name)
        {
            return Convert.ToString(GetValue(name), CultureInfo.InvariantCulture);
        }

        public int GetInt(string name)
        {
            return Convert.ToInt32(GetValue(name) ?? 0, CultureInfo.InvariantCulture);
        }

        public decimal GetDecimal(string name)
        {
            return Convert.ToDecimal(GetValue(name) ?? 0, CultureInfo.InvariantCulture);
        }

        public object Clone()
        {
            RfcStructure copy = new RfcStructure();
            copy.names.AddRange(names);
            copy.values.AddRange(values);
            return copy;
        }
    }

    /// <summary>
    /// Rows in order; the value getters and setters act on the current row.
    /// </summary>
    internal class RfcTable : IRfcTable
    {
        private readonly List<IRfcStructure> rows = new List<IRfcStructure>();

        public int Count { get { return rows.Count; } }
        public int RowCount { get { return rows.Count; } }
        public int CurrentIndex { get; set; }
        public IRfcStructure CurrentRow { get { return rows[CurrentIndex]; } }
        public IRfcStructure this[int index] { get { return rows[index]; } }

        public void Insert()
        {
            Insert(new RfcStructure());
        }

        public void Insert(IRfcStructure row)
        {
            Insert(row, rows.Count);
        }

        public void Insert(IRfcStructure row, int index)
        {
            rows.Insert(index, row);
            CurrentIndex = index;
        }

        public void SetValue(string name, object value) { CurrentRow.SetValue(name, value); }
        public void SetValue(int index, object value) { CurrentRow.SetValue(index, value); }
        public object GetValue(string name) { return CurrentRow.GetValue(name); }
        public string GetString(string name) { return CurrentRow.GetString(name); }
        public int GetInt(string name) { return CurrentRow.GetInt(name); }
        public decimal GetDecimal(string name) { return CurrentRow.GetDecimal(name); }
    }

    /// <summary>
    /// Imports, exports and tables of one call; Invoke hands it to the stand-in ERP.
    /// </summary>
    internal class RfcFunction : RfcStructure, IRfcFunction
    {
        private readonly string name;

        internal RfcFunction(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the function's own table, made empty on first use, whatever returnCopy says.
        /// </summary>
        public IRfcTable GetTable(string tableName, bool returnCopy)
        {
            IRfcTable table = GetValue(tableName) as IRfcTable;
            if (table == null)
            {
                table = new RfcTable();
                SetValue(tableName, table);
            }
            return table;
        }

        public IRfcTable GetTable(string tableName)
        {
            return GetTable(tableName, false);
        }

        public void Invoke(RfcDestination destination)
        {
            ErpStandIn.Call(name, this, destination.Parameters);
        }
    }
}
