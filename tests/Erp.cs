using System;
using System.Data;
using SAP.Middleware.Connector;
using Xunit;

// The destination registry and the stand-in ERP are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the ERP for one function at a time and keeps the last call and the client it went to.
/// </summary>
static class Erp
{
    public static IRfcFunction Call;
    public static string Client;

    public static void Answer(string function, Action<IRfcFunction> answer)
    {
        ErpStandIn.Functions.Clear();
        Call = null;
        ErpStandIn.Functions[function] = (f, p) => { Call = f; Client = p[RfcConfigParameters.Client]; answer(f); };
    }

    /// <summary>Appends a row of name/value pairs.</summary>
    public static void Row(this IRfcTable table, params string[] pairs)
    {
        table.Insert();
        for (int i = 0; i < pairs.Length; i += 2)
            table.SetValue(pairs[i], pairs[i + 1]);
    }

    /// <summary>A table with these comma-separated columns; cells left out stay DBNull.</summary>
    public static DataTable Table(string columns, params object[][] rows)
    {
        DataTable dt = new DataTable();
        foreach (string c in columns.Split(','))
            dt.Columns.Add(c, typeof(object));
        foreach (object[] r in rows)
            dt.Rows.Add(r);
        return dt;
    }
}
