/*
 * Wraps three SAP functions, ZSMES_ORDERIN, ZSMES_YK and ZSMES_GET_MATERIEL_CLASS, all reached
 * through the Test219 connection string. Each RFC method registers a destination through
 * SAPInit.GetDest and fills a table or scalar parameters. It invokes the function, copies the
 * result rows into a new DataTable and unregisters in a finally block. No exception is caught
 * here, so failures reach the caller after unregistering. ZSMES_YK_Table supplies the column
 * layout that ZSMES_YK_RFC returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    public class SapBoard
    {
        /// <summary>
        /// Shared by every method in this class and fixed at the class's first use.
        /// </summary>
        static string StrSapConnect = SAPConnect.ConnectionStringTest219;
        /// <summary>
        /// 工單創建
        /// </summary>
        /// <returns></returns>
        public static DataTable ZSMES_ORDERIN(DataTable dt)
        {
            DataTable resultDT = new DataTable();

            //注册RFC目標的配置信息
            RfcDestination destination = null;
            // The finally block below unregisters the configuration returned here, whether the
            // call succeeds or throws.
            IDestinationConfiguration Dest = SAPInit.GetDest(StrSapConnect, ref destination);

            try
            {
            //建立存储库
            RfcRepository repo = destination.Repository;

            //建立函数
            IRfcFunction myFunction = repo.CreateFunction("ZSMES_ORDERIN");

            // IT_ORDERIN is both input and output: rows are filled here, SAP rewrites the same
            // table during Invoke, and the results are read back from it by name.
            IRfcTable Input = myFunction.GetTable("IT_ORDERIN", true);

            // Each row of dt must have the columns KBH, WERKS_D, ODF, BOM, MENGE, CDATE, TYPE1,
            // TYPE2, memo and AUFNR, or the DataRow indexer throws; an empty dt still invokes the
            // function with an empty table.
            for (int i = 0; i < dt.Rows.Count; ++i)
            {
                IRfcStructure Input_structre = repo.GetStructureMetadata("ZSSMES_ORDERIN").CreateStructure();

                // string.Format with "{0}" turns any cell into text: DBNull and null become "",
                // and a number such as 12.5 is formatted in the current culture.
                Input_structre.SetValue("KBH", string.Format("{0}", dt.Rows[i]["KBH"]));
                // The SAP field WERKS is fed from the column WERKS_D, the only field here whose
                // column name differs.
                Input_structre.SetValue("WERKS", string.Format("{0}", dt.Rows[i]["WERKS_D"]));
                Input_structre.SetValue("ODF", string.Format("{0}", dt.Rows[i]["ODF"]));
                Input_structre.SetValue("BOM", string.Format("{0}", dt.Rows[i]["BOM"]));
                Input_structre.SetValue("MENGE", string.Format("{0}", dt.Rows[i]["MENGE"]));
                Input_structre.SetValue("CDATE", string.Format("{0}", dt.Rows[i]["CDATE"]));
                Input_structre.SetValue("TYPE1", string.Format("{0}", dt.Rows[i]["TYPE1"]));
                Input_structre.SetValue("TYPE2", string.Format("{0}", dt.Rows[i]["TYPE2"]));
                Input_structre.SetValue("memo", string.Format("{0}", dt.Rows[i]["memo"]));
                Input_structre.SetValue("AUFNR", string.Format("{0}", dt.Rows[i]["AUFNR"]));

                // Inserting at index i, which equals the current row count, appends, so SAP
                // receives rows in dt order.
                Input.Insert(Input_structre, i);              
            }

            ////输入参数
            myFunction.SetValue("IT_ORDERIN", Input);

            ////调用
            myFunction.Invoke(destination);

            ////获取返回信息           
                IRfcTable output = myFunction.GetTable("IT_ORDERIN");

                // The status field arrives as ZSTAUTS but is stored under SAP_ZStatus, so callers
                // must read that column name.
                resultDT.Columns.Add(new DataColumn("KBH", typeof(string)));
                resultDT.Columns.Add(new DataColumn("MSGTXT", typeof(string)));
                resultDT.Columns.Add(new DataColumn("SAP_ZStatus", typeof(string)));
                for (int i = 0; i < output.Count; ++i)
                {
                    // Setting CurrentIndex selects the row that the following GetString calls
                    // read.
                    output.CurrentIndex = i;
                    String KBH = output.GetString("KBH");
                    String MSGTXT = output.GetString("MSGTXT");
                    String ZSTAUTS = output.GetString("ZSTAUTS");

                    DataRow row = resultDT.NewRow();
                    row["KBH"] = KBH;
                    row["MSGTXT"] = MSGTXT;
                    row["SAP_ZStatus"] = ZSTAUTS;

                    resultDT.Rows.Add(row);
                }

            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(Dest);
            }

            // Reached only after a successful call, with one row for each row left in IT_ORDERIN
            // after Invoke.
            return resultDT;

        }

        /// <summary>
        /// Builds an empty table of twenty string columns: the sixteen fields ZSMES_YK_RFC sends
        /// from its input, followed by ZSTAUTS, MSGTXT, DOC_YEAR and MAT_DOC, which hold the SAP
        /// result.
        /// </summary>
        public static DataTable ZSMES_YK_Table()
        {
            DataTable dtResult = new DataTable();
            ////暂收
            DataColumn Z_KEY = new DataColumn("Z_KEY", typeof(string));
            //// 凭证日期
            DataColumn PSTNG_DATE = new DataColumn("PSTNG_DATE", typeof(string));
            //// 参考凭证号码
            DataColumn REF_DOC_NO = new DataColumn("REF_DOC_NO", typeof(string));
            //// 凭证抬头文字
            DataColumn HEADER_TXT = new DataColumn("HEADER_TXT", typeof(string));
            //// 物料号
            DataColumn MATERIAL = new DataColumn("MATERIAL", typeof(string));
            //// 工厂
            DataColumn PLANT = new DataColumn("PLANT", typeof(string));
            //// 储存地点
            DataColumn STGE_LOC = new DataColumn("STGE_LOC", typeof(string));
            //// 移动类型
            DataColumn MOVE_TYPE = new DataColumn("MOVE_TYPE", typeof(string));
            //// 库存类型
            DataColumn STCK_TYPE = new DataColumn("STCK_TYPE", typeof(string));
            //// 特殊库存标识
            DataColumn SPEC_STOCK = new DataColumn("SPEC_STOCK", typeof(string));
            //// 销售订单号码
            DataColumn VAL_SALES_ORD = new DataColumn("VAL_SALES_ORD", typeof(string));
            //// 行项目号(订单中的项目编号)
            DataColumn VAL_S_ORD_ITEM = new DataColumn("VAL_S_ORD_ITEM", typeof(string));
            //// 收货工厂
            DataColumn MOVE_PLANT = new DataColumn("MOVE_PLANT", typeof(string));
            //// 收货贮位
            DataColumn MOVE_STLOC = new DataColumn("MOVE_STLOC", typeof(string));
            //// 收货数量
            DataColumn ENTRY_QNT = new DataColumn("ENTRY_QNT", typeof(string));
            //// 收货单位
            DataColumn ENTRY_UOM = new DataColumn("ENTRY_UOM", typeof(string));

            // //抛转状态
            DataColumn ZSTAUTS = new DataColumn("ZSTAUTS", typeof(string));
            // //返回消息
            DataColumn MSGTXT = new DataColumn("MSGTXT", typeof(string));
            //// 凭证年份
            DataColumn DOC_YEAR = new DataColumn("DOC_YEAR", typeof(string));
            //// 物料凭证
            DataColumn MAT_DOC = new DataColumn("MAT_DOC", typeof(string));



            dtResult.Columns.Add(Z_KEY);
            dtResult.Columns.Add(PSTNG_DATE);
            dtResult.Columns.Add(REF_DOC_NO);
            dtResult.Columns.Add(HEADER_TXT);
            dtResult.Columns.Add(MATERIAL);
            dtResult.Columns.Add(PLANT);
            dtResult.Columns.Add(STGE_LOC);
            dtResult.Columns.Add(MOVE_TYPE);
            dtResult.Columns.Add(STCK_TYPE);
            dtResult.Columns.Add(SPEC_STOCK);
            dtResult.Columns.Add(VAL_SALES_ORD);
            dtResult.Columns.Add(VAL_S_ORD_ITEM);
            dtResult.Columns.Add(MOVE_PLANT);
            dtResult.Columns.Add(MOVE_STLOC);
            dtResult.Columns.Add(ENTRY_QNT);
            dtResult.Columns.Add(ENTRY_UOM);

            dtResult.Columns.Add(ZSTAUTS);
            dtResult.Columns.Add(MSGTXT);
            dtResult.Columns.Add(DOC_YEAR);
            dtResult.Columns.Add(MAT_DOC);


           

            return dtResult;
        }

        /// <summary>
        /// ZSMES_YK  收貨入庫
        /// </summary>
        public static DataTable ZSMES_YK_RFC(DataTable PTable)
        {
            // dt refers to the caller's table itself; it is only read here, never changed.
            DataTable dt = PTable;

            //注册RFC目標的配置信息
            RfcDestination destination = null;
            IDestinationConfiguration Dest = SAPInit.GetDest(StrSapConnect, ref destination);

            try
            {
                //建立存储库
                RfcRepository repo = destination.Repository;

                //建立函数
                IRfcFunction myFunction = repo.CreateFunction("ZSMES_YK");

                // IT_IN carries the receipt rows in and, after Invoke, the per-row results back
                // out.
                IRfcTable Input = myFunction.GetTable("IT_IN", true);

                // PTable must contain every input column name used below; an empty table still
                // makes one call with no rows.
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    IRfcStructure Input_structre = repo.GetStructureMetadata("ZSSMES_YK_IF").CreateStructure();

                    // Cells become text as in ZSMES_ORDERIN, so a DBNull cell is sent as an empty
                    // string.
                    Input_structre.SetValue("Z_KEY", string.Format("{0}", dt.Rows[i]["Z_KEY"]));
                    Input_structre.SetValue("PSTNG_DATE", string.Format("{0}", dt.Rows[i]["PSTNG_DATE"]));
                    Input_structre.SetValue("REF_DOC_NO", string.Format("{0}", dt.Rows[i]["REF_DOC_NO"]));
                    Input_structre.SetValue("HEADER_TXT", string.Format("{0}", dt.Rows[i]["HEADER_TXT"]));
                    Input_structre.SetValue("MATERIAL", string.Format("{0}", dt.Rows[i]["MATERIAL"]));
                    Input_structre.SetValue("PLANT", string.Format("{0}", dt.Rows[i]["PLANT"]));
                    Input_structre.SetValue("STGE_LOC", string.Format("{0}", dt.Rows[i]["STGE_LOC"]));
                    Input_structre.SetValue("MOVE_TYPE", string.Format("{0}", dt.Rows[i]["MOVE_TYPE"]));
                    Input_structre.SetValue("STCK_TYPE", string.Format("{0}", dt.Rows[i]["STCK_TYPE"]));
                    Input_structre.SetValue("SPEC_STOCK", string.Format("{0}", dt.Rows[i]["SPEC_STOCK"]));
                    Input_structre.SetValue("VAL_SALES_ORD", string.Format("{0}", dt.Rows[i]["VAL_SALES_ORD"]));
                    Input_structre.SetValue("VAL_S_ORD_ITEM", string.Format("{0}", dt.Rows[i]["VAL_S_ORD_ITEM"]));
                    Input_structre.SetValue("MOVE_PLANT", string.Format("{0}", dt.Rows[i]["MOVE_PLANT"]));
                    Input_structre.SetValue("MOVE_STLOC", string.Format("{0}", dt.Rows[i]["MOVE_STLOC"]));
                    Input_structre.SetValue("ENTRY_QNT", string.Format("{0}", dt.Rows[i]["ENTRY_QNT"]));
                    Input_structre.SetValue("ENTRY_UOM", string.Format("{0}", dt.Rows[i]["ENTRY_UOM"]));

                    Input.Insert(Input_structre, i);
                   
                }

                ////输入参数
                myFunction.SetValue("IT_IN", Input);

                ////调用
                myFunction.Invoke(destination);

                ////获取返回信息           
                IRfcTable output = myFunction.GetTable("IT_IN");

                // The result uses the full twenty-column layout but fills only Z_KEY, MSGTXT,
                // ZSTAUTS, DOC_YEAR and MAT_DOC; the other fifteen columns stay DBNull.
                DataTable OutMsgTable = ZSMES_YK_Table();
                for (int i = 0; i < output.Count; ++i)
                {
                    output.CurrentIndex = i;

                    DataRow OutputRow = OutMsgTable.NewRow();

                    String Z_KEY = output.GetString("Z_KEY");
                    String MSGTXT = output.GetString("MSGTXT");
                    String ZSTAUTS = output.GetString("ZSTAUTS");

                    String DOC_YEAR = output.GetString("DOC_YEAR");
                    String MAT_DOC = output.GetString("MAT_DOC");


                    // Z_KEY is the only input field copied back, so it is what ties each result
                    // row to its input row.
                    OutputRow["Z_KEY"] = Z_KEY;
                    OutputRow["MSGTXT"] = MSGTXT;
                    OutputRow["ZSTAUTS"] = ZSTAUTS;

                    OutputRow["DOC_YEAR"] = DOC_YEAR;
                    OutputRow["MAT_DOC"] = MAT_DOC;

                    OutMsgTable.Rows.Add(OutputRow);
                }

                // Returning inside the try still runs the finally, so the configuration is
                // unregistered before the caller gets the table.
                return OutMsgTable;
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(Dest);
            }
        }

        /// <summary>
        /// 获取机种档
        /// </summary>
        /// <param name="Bom"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public static DataTable ZSMES_GET_MATERIEL_CLASS(string Bom, string Language = "EN")
        {
            // Columns are set up before connecting, so the table has the same four columns whether
            // SAP returns rows or not.
            DataTable dt = new DataTable();

            DataColumn CO_MATNR = new DataColumn("CO_MATNR", typeof(string));
            DataColumn MAKTX = new DataColumn("MAKTX", typeof(string));
            DataColumn ATNAM = new DataColumn("ATNAM", typeof(string));
            DataColumn ATWRT = new DataColumn("ATWRT", typeof(string));
            dt.Columns.AddRange(new DataColumn[] { CO_MATNR, MAKTX, ATNAM, ATWRT });

            DataRow Row = null;

            //注册RFC目標的配置信息
            RfcDestination destination = null;
            IDestinationConfiguration Dest = SAPInit.GetDest(StrSapConnect, ref destination);

            try
            {
                //建立存储库
                RfcRepository repo = destination.Repository;

                //建立函数
                IRfcFunction myFunction = repo.CreateFunction("ZSMES_GET_MATERIEL_CLASS");
                // Language defaults to "EN" when omitted; both values go to SAP unchanged.
                myFunction.SetValue("IV_MATNR", Bom);
                myFunction.SetValue("IV_LAU", Language);

                //调用
                myFunction.Invoke(destination);

                // Each OT_CLASS row becomes one table row; CO_MATNR is not read from SAP but
                // copied from Bom, so all rows share that value.
                IRfcTable output = myFunction.GetTable("OT_CLASS");

                for (int i = 0; i < output.Count; ++i)
                {
                    output.CurrentIndex = i;
                    string Class_MAKTX = output.GetString("MAKTX");
                    string Class_ATNAM = output.GetString("ATNAM");
                    string Class_ATWRT = output.GetString("ATWRT");

                    Row = dt.NewRow();
                    Row["CO_MATNR"] = Bom;
                    Row["MAKTX"] = Class_MAKTX;
                    Row["ATNAM"] = Class_ATNAM;
                    Row["ATWRT"] = Class_ATWRT;
                    dt.Rows.Add(Row);
                }
            }
            finally
            {
                // Unregisters even when Invoke throws; the exception then reaches the caller and
                // the return below is skipped.
                RfcDestinationManager.UnregisterDestinationConfiguration(Dest);
            }

            return dt;
        }
    }
}
