/*
 * Fetches rows from the SAP function ZFICO_AMB_KQ for a date range and returns them as a
 * DataTable. GetDailyInfo registers a destination through SAPInit.GetDest with the Test220
 * connection string. It sends one fixed WERKS_GRP row plus the begin and end dates, then invokes
 * the function. Each ET_KQ row is copied into thirteen columns. Any failure after registration
 * returns null instead of throwing, and the finally block undoes the registration on both paths.
 */
using System.Text;
using System.Data;
using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    /// <summary>
    /// Daily报表数据
    /// </summary>
    public class SAPDaily
    {
        /// <summary>
        /// Evaluated once, when the class is first used, so later edits to SAPConfig.xml are not
        /// picked up within this process.
        /// </summary>
        static string StrSapConnect = SAPConnect.ConnectionStringTest220;
        /// <summary>
        /// 得到机台信息
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="BeginTime">格式：yyyy-MM-ddTHH:mm:ss</param>
        /// <param name="EndTime">格式：yyyy-MM-ddTHH:mm:ss</param>
        /// <returns></returns>
        public static DataTable GetDailyInfo(string cell, string BeginTime, string EndTime)
        {
            //注册RFC目標的配置信息
            RfcDestination destination = null;
            // GetDest sits outside the try, so the finally below applies only once a configuration
            // has been returned; destination is passed by ref and used afterwards as the call
            // target.
            IDestinationConfiguration Dest = SAPInit.GetDest(StrSapConnect, ref destination);

            try
            {
                //建立存储库
                RfcRepository repo = destination.Repository;

                //建立函数
                IRfcFunction myFunction = repo.CreateFunction("ZFICO_AMB_KQ");

                // The input table gets exactly one row whose WERKS_GRP value is fixed; no caller
                // argument affects it.
                IRfcTable Input = myFunction.GetTable("IT_WERKS_GRP", true);
                
                IRfcStructure Input_structre = repo.GetStructureMetadata("ZSFICO_AMB_WERKS_GRP").CreateStructure();
                Input_structre.SetValue("WERKS_GRP", "HZ");
                Input.Insert(Input_structre);

                // Both dates are passed unchanged, so they must already be in the format the
                // summary describes.
                myFunction.SetValue("IV_BEGDA",BeginTime);
                myFunction.SetValue("IV_ENDDA",EndTime);

                //调用
                myFunction.Invoke(destination);
                IRfcTable IT_KQ = myFunction.GetTable("ET_KQ");
                                                                              
                DataTable dt = new DataTable();   

                // APMONTH is the only non-string column: the string read from SAP is converted to
                // int when assigned to the row, and a value that cannot be converted ends in the
                // catch below.
                dt.Columns.Add("APMONTH", typeof(int));
                dt.Columns.Add("WERKS_GRP", typeof(string));
                dt.Columns.Add("WORKDATE", typeof(string));
                dt.Columns.Add("EMPNO", typeof(string));
                dt.Columns.Add("EMPNAME", typeof(string));
                dt.Columns.Add("ANSVH", typeof(string));
                dt.Columns.Add("DEPTNO", typeof(string));
                dt.Columns.Add("DEPTNAME", typeof(string));
                dt.Columns.Add("WORKHOUR", typeof(string));
                dt.Columns.Add("OVERTIME1", typeof(string));
                dt.Columns.Add("OVERTIME2", typeof(string));
                dt.Columns.Add("OVERTIME3", typeof(string));
                dt.Columns.Add("MACNO", typeof(string));

                // The loop counts from 1 and indexes with icount - 1, so rows 0 to RowCount - 1
                // are copied in order; an empty ET_KQ gives a table with columns but no rows.
                for (int icount = 1; icount <= IT_KQ.RowCount; icount++)
                {
                    DataRow dr = dt.NewRow();

                    dr["APMONTH"] = IT_KQ[icount - 1].GetString("APMONTH");
                    dr["WERKS_GRP"] = IT_KQ[icount - 1].GetString("WERKS_GRP");
                    dr["WORKDATE"] = IT_KQ[icount - 1].GetString("WORKDATE");
                    dr["EMPNO"] = IT_KQ[icount - 1].GetString("EMPNO");
                    dr["EMPNAME"] = IT_KQ[icount - 1].GetString("EMPNAME");
                    dr["ANSVH"] = IT_KQ[icount - 1].GetString("ANSVH");
                    dr["DEPTNO"] = IT_KQ[icount - 1].GetString("DEPTNO");
                    dr["DEPTNAME"] = IT_KQ[icount - 1].GetString("DEPTNAME");
                    dr["WORKHOUR"] = IT_KQ[icount - 1].GetString("WORKHOUR");
                    dr["OVERTIME1"] = IT_KQ[icount - 1].GetString("OVERTIME1");
                    dr["OVERTIME2"] = IT_KQ[icount - 1].GetString("OVERTIME2");
                    dr["OVERTIME3"] = IT_KQ[icount - 1].GetString("OVERTIME3");
                    dr["MACNO"] = IT_KQ[icount - 1].GetString("MACNO");

                    dt.Rows.Add(dr);
                }

                return dt;
            }
            catch 
            {
                // Every exception, from the repository lookup to row conversion, becomes null
                // here, so the caller cannot tell an error from its cause.
                return null;
            }
            finally
            {
                // Runs after the return in the try and after the one in the catch, removing the
                // configuration GetDest registered.
                RfcDestinationManager.UnregisterDestinationConfiguration(Dest);
            }
           
        }
    }
}
