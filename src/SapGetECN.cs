/*
 * Runs three SAP queries through SAPInit.GetDest, each returning a DataTable. GetECNInfo returns
 * change records for an order, either all of them or filtered by work centre and material prefix.
 * GetCMPECNInfo returns change records from ZCMP_ECN over a date range, with DATE parsed to
 * DateTime and rows sorted by it. GetBOMList returns BOM entries for an order or work order,
 * reduced to work centre and material. Each method registers its own destination configuration and
 * unregisters it in a finally block, and each returns without contacting SAP when its key inputs
 * are empty.
 */
using System;
using System.Text;
using System.Data;
using SAP.Middleware.Connector;
using System.Globalization;

namespace VALTERO.SAP.MiddleWare
{
    public static class SapGetECN
    {
        /// <summary>
        /// Read once when the class is first used and shared by all three methods.
        /// </summary>
        static string StrSapConnect = SAPConnect.ConnectionStringPublish;

        /// <summary>
        /// 获取ECN数据
        /// </summary>
        /// <param name="odf"></param>
        /// <param name="isZS">true时只返回指定车间或指定物料前缀的记录，false则返回全部记录</param>
        /// <returns></returns>
        public static DataTable GetECNInfo(string odf, bool isZS = true)
        {
            // The column names double as the ET_SET field names read in the copy loop below, so
            // each one has to exist as a field of that table.
            DataTable dt = new DataTable();
            dt.Columns.Add("ECNO");
            dt.Columns.Add("ZEILE");
            dt.Columns.Add("CINDEX");
            dt.Columns.Add("TTYPE");
            dt.Columns.Add("PROJN");
            dt.Columns.Add("AUFNR");
            dt.Columns.Add("PRODUC");
            dt.Columns.Add("ARBPL");
            dt.Columns.Add("MATNR");
            dt.Columns.Add("IDNRK");
            dt.Columns.Add("IDNRK_DES");
            dt.Columns.Add("TOTAL");
            dt.Columns.Add("IDNRK2");
            dt.Columns.Add("IDNRK2_DES");
            dt.Columns.Add("TOTAL2");
            dt.Columns.Add("DATE");
            dt.Columns.Add("PSTAT");
            dt.Columns.Add("POTX1");
            dt.Columns.Add("MENGE");
            dt.Columns.Add("MENGE2");
            dt.Columns.Add("RSNUM");
            dt.Columns.Add("RSPOS");
            dt.Columns.Add("DUMPS");
            dt.Columns.Add("PRODEC");
            dt.Columns.Add("PSMNG");
            dt.Columns.Add("PSMNG2");
            dt.Columns.Add("WERKS");

            if (!string.IsNullOrEmpty(odf))
            {
                //读取ECN
                RfcDestination prd = null;
                var sapDest = SAPInit.GetDest(StrSapConnect, ref prd);
                try
                {
                    RfcRepository repository = prd.Repository;
                    var run = repository.CreateFunction("ZSMES_ECN");
                    run.SetValue("IV_ODF", odf);
                    run.Invoke(prd);
                   

                    var tableSET = run.GetTable("ET_SET");
                    for (int i = 0; i < tableSET.Count; i++)
                    {
                        string arbpl = tableSET[i].GetString("ARBPL");
                        string matnr = tableSET[i].GetString("MATNR");
                        // In filtered mode a row is kept when either test passes. For example,
                        // ARBPL "SJCBC" is kept whatever its material, and a material starting
                        // "62" is kept whatever its work centre.
                        bool isArbpl = arbpl == "SJCYJG" || arbpl == "SJCBC" || arbpl == "HZSJCYJG";
                        bool isMatnr = false;
                        if (matnr.StartsWith("55") || matnr.StartsWith("56") || matnr.StartsWith("62") || matnr.StartsWith("54") || matnr.StartsWith("74") || matnr.StartsWith("67"))
                        {
                            isMatnr = true;
                        }
                        // With isZS false both tests are still computed but ignored, and every row
                        // is copied.
                        if (isZS && !isMatnr && !isArbpl)
                        {
                            continue;
                        }

                        DataRow row = dt.NewRow();
                        // Every field is copied as a string, so quantities and dates arrive as
                        // text in this table.
                        foreach (DataColumn dc in dt.Columns)
                        {
                            row[dc.ColumnName] = tableSET[i].GetString(dc.ColumnName);
                        }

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
        /// <summary>
        /// 获取CMPECN数据
        /// </summary>
        /// <param name="odf"></param>
        /// <returns></returns>
        public static DataTable GetCMPECNInfo(string odf)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ECNO");
            dt.Columns.Add("ZEILE");
            dt.Columns.Add("CINDEX");
            dt.Columns.Add("TTYPE");
            dt.Columns.Add("PROJN");
            dt.Columns.Add("AUFNR");
            dt.Columns.Add("PRODUC");
            dt.Columns.Add("ARBPL");
            dt.Columns.Add("MATNR");
            dt.Columns.Add("IDNRK");
            dt.Columns.Add("IDNRK_DES");
            dt.Columns.Add("TOTAL");
            dt.Columns.Add("IDNRK2");
            dt.Columns.Add("IDNRK2_DES");
            dt.Columns.Add("TOTAL2");
            // Unlike GetECNInfo, DATE is typed DateTime here, so the sort at the end orders rows
            // by time rather than by text.
            dt.Columns.Add("DATE",typeof(DateTime));
            dt.Columns.Add("PSTAT");
            dt.Columns.Add("POTX1");
            dt.Columns.Add("MENGE");
            dt.Columns.Add("MENGE2");
            dt.Columns.Add("RSNUM");
            dt.Columns.Add("RSPOS");
            dt.Columns.Add("DUMPS");
            dt.Columns.Add("PRODEC");
            dt.Columns.Add("PSMNG");
            dt.Columns.Add("PSMNG2");
            dt.Columns.Add("WERKS");
            if (!string.IsNullOrEmpty(odf))
            {
                RfcDestination prd = null;
                var sapDest = SAPInit.GetDest(StrSapConnect, ref prd);
                try
                {
                    RfcRepository repository = prd.Repository;
                    var run = repository.CreateFunction("ZCMP_ECN");
                    // The order number goes in as the single row of IT_KDAUF, built from a
                    // ZSPP_CMP_KDAUF structure.
                    var ddnos = run.GetTable("IT_KDAUF");
                    var ddno = repository.GetStructureMetadata("ZSPP_CMP_KDAUF").CreateStructure();
                    ddno.SetValue("KDAUF", odf);
                    ddnos.Insert(ddno, 0);
                    // The query window runs from a fixed start to today, both passed as
                    // eight-digit yyyyMMdd text.
                    run.SetValue("IV_DATE1", "20180101");
                    run.SetValue("IV_DATE2", DateTime.Now.ToString("yyyyMMdd"));
                    run.SetValue("IT_KDAUF", ddnos);
                    run.Invoke(prd);
                    var tableSET = run.GetTable("ET_SET");
                    for (int i = 0; i < tableSET.Count; i++)
                    {
                        DataRow row = dt.NewRow();
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (dc.ColumnName.ToUpper() == "DATE")
                            {
                                var tdate = tableSET[i].GetString(dc.ColumnName);
                                // DATE must come back exactly in "yyyyMMdd HH:mm:ss" form.
                                // Otherwise ParseExact throws and the exception leaves the method
                                // after the finally block has unregistered the destination.
                                row[dc.ColumnName] = DateTime.ParseExact(tdate, "yyyyMMdd HH:mm:ss", CultureInfo.CurrentCulture); 
                            }
                            else
                            {
                                row[dc.ColumnName] = tableSET[i].GetString(dc.ColumnName);
                            }
                        }
                        dt.Rows.Add(row);
                    }
                }
                finally
                {
                    RfcDestinationManager.UnregisterDestinationConfiguration(sapDest);
                }
                
            }
            // The sort expression matches the column name without regard to case, so "Date" names
            // the DATE column. ToTable then copies the rows in that order into a new table, which
            // replaces dt.
            dt.DefaultView.Sort = "Date asc";
            dt = dt.DefaultView.ToTable();
            return dt;
        }
        public static DataTable GetBOMList(string odf,string workorder)
        {
            DataTable dt = new DataTable();

            // Either key alone is enough; when both are empty the returned table has no columns.
            if (!string.IsNullOrEmpty(odf) || !string.IsNullOrEmpty(workorder))
            {
                RfcDestination prd = null;
                var sapDest = SAPInit.GetDest(StrSapConnect, ref prd);
                try
                {
                    RfcRepository repository = prd.Repository;
                    var run = repository.CreateFunction("ZSMES_GET_BOM_LISTA");
                    if (!string.IsNullOrEmpty(odf))
                    {
                        run.SetValue("Z_PICI_NO", odf);
                    }

                    if (!string.IsNullOrEmpty(workorder))
                    {
                        run.SetValue("Z_AUFNR", workorder);
                    }
                    run.Invoke(prd);
                    // Columns are added only after a successful Invoke, so the empty-input result
                    // has no schema.
                    dt.Columns.Add("ARBPL",typeof(string));
                    dt.Columns.Add("MATNR", typeof(string));
                    var tableList = run.GetTable("Z_BOM_LIST");
                    for (int i = 0; i < tableList.Count; i++)
                    {
                        // Moving CurrentIndex makes the table-level GetString calls below read row
                        // i.
                        tableList.CurrentIndex = i;
                        string arbpl = tableList.GetString("ARBPL");
                        string matnr = tableList.GetString("MATNR");
                        bool isMatch = false;
                        // A matching work centre accepts the row without checking the material;
                        // the prefixes are tried only when the work centre misses.
                        if (arbpl.ToUpper() == "SJCYJG" || arbpl == "SJCBC" || arbpl == "HZSJCYJG")
                        {
                            isMatch = true;
                        }
                        else
                        {
                            // This prefix list differs from GetECNInfo's: it adds "T6" and omits
                            // "54", "74" and "67".
                            if (matnr.StartsWith("55") || matnr.StartsWith("56") || matnr.StartsWith("62")  || matnr.StartsWith("T6"))
                            {
                                isMatch = true;
                            }
                        }

                        if (isMatch)
                        {
                            DataRow row = dt.NewRow();
                            row["ARBPL"] = arbpl;
                            row["MATNR"] =matnr;
                            dt.Rows.Add(row);
                        }
                       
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
