/*
 * Reads sales-order or project stock for one material from the SAP function ZCMP_STOCK and keeps
 * only the rows for one order line, returned as a DataTable. GetZCMPStock builds the result schema
 * and gets a destination through SAPInit.GetDest. It fills the material and plant input tables and
 * invokes the function. It then picks the output table by asking ODFIsWBS whether the order number
 * starts with one of its prefixes. The destination configuration is unregistered in a finally
 * block, so each call registers and releases its own.
 */
using SAP.Middleware.Connector;
using System;
using System.Data;
using System.Text;

namespace VALTERO.SAP.MiddleWare
{
    public static class SapGetCMPStock
    {
        /// <summary>
        /// Read once when the class is first used; every call in this class passes it to
        /// SAPInit.GetDest.
        /// </summary>
        static string StrSapConnect = SAPConnect.ConnectionStringPublish;

        public static DataTable GetZCMPStock(string odf,string werk,string matCode,string rowProject1)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("ID"));
            dt.Columns.Add(new DataColumn("MATNR"));
            dt.Columns.Add(new DataColumn("WERKS"));
            dt.Columns.Add(new DataColumn("LGORT"));
            dt.Columns.Add(new DataColumn("VBELN"));
            dt.Columns.Add(new DataColumn("POSNR"));
            dt.Columns.Add(new DataColumn("KALAB"));
            string rowproj = "";
            try
            {
                // Normalises the line number to six digits so it compares equal to the POSNR text
                // read back, e.g. "12" becomes "000012". Text that is not an integer leaves
                // rowproj empty, and then only rows with an empty POSNR can match.
                rowproj = Convert.ToInt32(rowProject1).ToString("000000");
            }
            catch { }
            // Returns the empty table, columns included, before any connection is made.
            if (string.IsNullOrEmpty(odf) || string.IsNullOrEmpty(matCode))
            {
                return dt;
            }
            RfcDestination prd = null;
            // GetDest sits outside the try because a failing GetDest has already unregistered its
            // own configuration. The finally below therefore only runs with a configuration
            // registered.
            var sapDest = SAPInit.GetDest (StrSapConnect, ref prd);
            try
            {
                RfcRepository repository = prd.Repository;
                var run = repository.CreateFunction("ZCMP_STOCK");                
                run.SetValue("I_NOCONFIG", "X");

                #region 设置物料和工厂
                if (!string.IsNullOrEmpty(matCode)) //物料代码是筛选的条件，必须有
                {
                    var tmatnr = run.GetTable("IT_MATNR");
                    // Runs once, so the input table gets exactly one row holding the material.
                    for (int i = 0; i < 1; i++)
                    {
                        tmatnr.Insert();
                        tmatnr.CurrentRow.SetValue(0, matCode);
                    }
                    run.SetValue("IT_MATNR", tmatnr);
                }

                if (werk != null)  //工厂是筛选的条件，是空值取全部
                {
                    var twerks = run.GetTable("IT_WERKS");
                    for (int i = 0; i < 1; i++)
                    {
                        twerks.Insert();
                        twerks.CurrentRow.SetValue(0, werk);
                    }
                    run.SetValue("IT_WERKS", twerks);
                }
                #endregion

                run.Invoke(prd);
                bool isWBS = ODFIsWBS(odf);

                #region 保存到DataTable中
                // ET_MSPR supplies POSID as the order and PRLAB as the quantity, with no line
                // number, so tpposnr stays empty for WBS rows. Such rows pass the filter below
                // only when rowproj is also empty.
                string tableName = isWBS ? "ET_MSPR" : "ET_MSKA";
                var table = run.GetTable(tableName);
                for (int i = 0; i < table.Count; i++)
                {
                    var row = dt.NewRow();
                    // A new GUID per row gives each result row its own key.
                    row["ID"] = Guid.NewGuid().ToString();
                    row["MATNR"] = table[i].GetString("MATNR");

                    var tpwerk = table[i].GetString("WERKS");
                    var tpvbeln = "";
                    var tpposnr = "";
                    var tpkalab = "";
                    if (isWBS)
                    {
                        tpvbeln = table[i].GetString("POSID");
                        tpkalab = table[i].GetString("PRLAB");
                    }
                    else
                    {
                        tpvbeln = table[i].GetString("VBELN");
                        tpposnr = table[i].GetString("POSNR");
                        tpkalab = table[i].GetString("KALAB");
                    }

                    row["WERKS"] = tpwerk;

                    // Only rows for exactly this order and line are kept, and for this plant
                    // unless werk is null, which queried every plant.
                    if (odf == tpvbeln  && rowproj== tpposnr && (werk == null || tpwerk == werk))
                    {
                        row["LGORT"] = table[i].GetString("LGORT");
                        row["VBELN"] = tpvbeln;
                        row["POSNR"] = tpposnr;
                        row["KALAB"] = tpkalab;

                        dt.Rows.Add(row);
                    }
                }
                #endregion
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(sapDest);
            }
            return dt;            
        }
        /// <summary>
        /// ODF号是否为WBS单元
        /// </summary>
        /// <param name="odf"></param>
        /// <returns></returns>
        static bool ODFIsWBS(string odf)
        {
            // Compares prefixes of two, three or five characters; any order without one of them is
            // treated as a sales order and read from ET_MSKA.
            if (odf.Substring(0, 2) == "BN" || odf.Substring(0, 2) == "BW" || odf.Substring(0, 3) == "PSG" || odf.Substring(0, 3) == "DHR" || odf.Substring(0, 3) == "DSR" || odf.Substring(0, 5) == "DGCTC")
            {
                return true;
            }
            return false;
        }

    }
}
