/*
 * Calls the SAP function ZFR00PP_ODF_INFO for plants 1036 through 1038 and copies every row of its
 * ET_ODF_INFO result into a new DataTable of seven columns. The destination comes from
 * SAPInit.GetDest, and the finally block unregisters its configuration whether or not the call
 * succeeds; there is no catch, so connection or RFC errors reach the caller.
 */
using System.Text;
using SAP.Middleware.Connector;
using System.Data;

namespace VALTERO.SAP.MiddleWare
{
    /// <summary>
    /// 从SAP中获取工单信息
    /// </summary>
    public class SAPProductionList
    {
        public DataTable GetProductionList()
        {
            DataTable table = new DataTable();
            // Columns added without a type default to string, so each value below is stored as the
            // text GetString returns.
            table.Columns.Add("ODF");
            table.Columns.Add("Delivery_Type");
            table.Columns.Add("BOM");
            table.Columns.Add("Customer_Code");
            table.Columns.Add("Delivery_Date");
            table.Columns.Add("ArtStatus");
            table.Columns.Add("BOMStatus");
            RfcDestination rfcDest = null;
            IDestinationConfiguration dest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref rfcDest);
            try
            {
                RfcRepository rfcrep = rfcDest.Repository;
                IRfcFunction rfcfun = rfcrep.CreateFunction("ZFR00PP_ODF_INFO");

                // IT_WERKS is a range selection: SIGN "I" includes matches, and OPTION "BT" takes
                // every plant from LOW to HIGH.
                IRfcTable wery = rfcfun.GetTable("IT_WERKS", true);
                IRfcStructure struc = rfcrep.GetStructureMetadata("/BEV2/ED_RG_S_WERKS").CreateStructure();
                struc.SetValue("SIGN", "I");
                struc.SetValue("OPTION", "BT");
                struc.SetValue("LOW", "1036");
                struc.SetValue("HIGH", "1038");
                wery.Insert(struc);
                rfcfun.Invoke(rfcDest);

                // An empty ET_ODF_INFO gives back a table with its columns but no rows.
                IRfcTable rftTB = rfcfun.GetTable("ET_ODF_INFO");



                for (int i = 0; i < rftTB.Count; i++)
                {
                    // CurrentIndex moves the table cursor, and GetString reads from the current
                    // row, so it must be set before the reads.
                    rftTB.CurrentIndex = i;
                    DataRow row = table.NewRow();
                    row["ODF"] = rftTB.GetString("ODF");
                    row["Delivery_Type"] = rftTB.GetString("ZDTYPE");
                    row["BOM"] = rftTB.GetString("MATNR");
                    row["Customer_Code"] = rftTB.GetString("KUNNR");
                    row["Delivery_Date"] = rftTB.GetString("ZDATE");
                    row["ArtStatus"] = rftTB.GetString("ZBSTAT");
                    row["BOMStatus"] = rftTB.GetString("STLST");
                    table.Rows.Add(row);
                }
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(dest);
            }
            return table;
        }
    }
}
