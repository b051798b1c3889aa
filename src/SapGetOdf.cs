/*
 * Queries the SAP function ZSMES_GET_ODF for order lines, by order number, by a start and end
 * pair, or by both, and copies the ET_ODF rows into a typed DataTable. It connects with the
 * ConnectionStringTest220 settings through SAPInit.GetDest and unregisters the returned
 * configuration in a finally block, so each call stands alone. The instance keeps no state between
 * calls.
 */
using SAP.Middleware.Connector;
using System.Text;
using System.Data;

namespace VALTERO.SAP.MiddleWare
{
    public class SapGetOdf
    {
        public DataTable GetOdfList(string odf,string start,string end)
        {
            DataTable dt = new DataTable();
            // Needs the order number or both range values. Otherwise SAP is not called and the
            // table comes back with no columns.
            if (!string.IsNullOrEmpty(odf) || (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end)))
            {
                RfcDestination prd = null;
                var sapDest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref prd);
                try
                {
                    RfcRepository repository = prd.Repository;
                    var run = repository.CreateFunction("ZSMES_GET_ODF");

                    // When both the order and the range are given, both are sent and SAP applies
                    // them together.
                    if (!string.IsNullOrEmpty(odf))
                    {
                        run.SetValue("IV_ODF", odf);
                    }

                    // A start without an end, or an end without a start, is dropped rather than
                    // sent alone.
                    if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                    {
                        run.SetValue("IV_START", start);
                        run.SetValue("IV_END", end);
                    }

                    run.Invoke(prd);
                    // The schema is built only after Invoke succeeds. POSNR is int and KWMENG
                    // decimal to match the typed getters below, while the rest stay strings.
                    dt.Columns.Add("VBELN", typeof(string));
                    dt.Columns.Add("POSNR", typeof(int));
                    dt.Columns.Add("WERKS", typeof(string));
                    dt.Columns.Add("MATNR", typeof(string));
                    dt.Columns.Add("KWMENG", typeof(decimal));
                    dt.Columns.Add("MEINS", typeof(string));
                    dt.Columns.Add("BSTNK", typeof(string));
                    dt.Columns.Add("KUNNR", typeof(string));
                    dt.Columns.Add("ZINSP", typeof(string));
                    dt.Columns.Add("KDMAT", typeof(string));
                    dt.Columns.Add("BSTKD_E", typeof(string));
                    dt.Columns.Add("ABRVW", typeof(string));
                    dt.Columns.Add("ZS01", typeof(string));
                    dt.Columns.Add("ZS02", typeof(string));
                    dt.Columns.Add("ZO01", typeof(string));
                    dt.Columns.Add("ZO02", typeof(string));
                    dt.Columns.Add("ZO03", typeof(string));
                    dt.Columns.Add("ZO04", typeof(string));
                    dt.Columns.Add("ZO05", typeof(string));
                    dt.Columns.Add("ZO06", typeof(string));
                    dt.Columns.Add("ZO07", typeof(string));
                    dt.Columns.Add("ZO08", typeof(string));
                    
                    var tableList = run.GetTable("ET_ODF");
                    for (int i = 0; i < tableList.Count; i++)
                    {
                        // Setting CurrentIndex points the table-level getters below at row i.
                        tableList.CurrentIndex = i;
                       

                        DataRow row = dt.NewRow();
                       
                        row["VBELN"]= tableList.GetString("VBELN");
                        row["POSNR"] = tableList.GetInt("POSNR");
                        row["WERKS"] = tableList.GetString("WERKS");
                        row["MATNR"] = tableList.GetString("MATNR");
                        row["KWMENG"] = tableList.GetDecimal("KWMENG");
                        row["MEINS"] = tableList.GetString("MEINS");
                        row["BSTNK"] = tableList.GetString("BSTNK");
                        row["KUNNR"] = tableList.GetString("KUNNR");
                        row["ZINSP"] = tableList.GetString("ZINSP");
                        row["KDMAT"] = tableList.GetString("KDMAT");
                        row["BSTKD_E"] = tableList.GetString("BSTKD_E");
                        row["ABRVW"] = tableList.GetString("ABRVW");
                        row["ZS01"] = tableList.GetString("ZS01");
                        row["ZS02"] = tableList.GetString("ZS02");
                        row["ZO01"] = tableList.GetString("ZO01");
                        row["ZO02"] = tableList.GetString("ZO02");
                        row["ZO03"] = tableList.GetString("ZO03");
                        row["ZO04"] = tableList.GetString("ZO04");
                        row["ZO05"] = tableList.GetString("ZO05");
                        row["ZO06"] = tableList.GetString("ZO06");
                        row["ZO07"] = tableList.GetString("ZO07");
                        row["ZO08"] = tableList.GetString("ZO08");

                        // Every ET_ODF row is copied with no filtering, unlike the stock and BOM
                        // queries.
                        dt.Rows.Add(row);
                        
                    }
                }
                finally
                {
                    RfcDestinationManager.UnregisterDestinationConfiguration(sapDest);
                }
            }
            return dt;
        }
    }
}
