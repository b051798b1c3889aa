/*
 * Uploads material manufacturing quotas from a DataTable to SAP in one call of Z00MM_SET_ZSDE and
 * returns SAP's result type and message. Each source row is mapped field by field onto a ZTMM_ZSDE
 * structure and appended to IT_ZSDE. FromDbValue turns database nulls into null for the numeric
 * fields. The destination configuration is released in a finally block.
 */
using System;
using System.Data;
using System.Text;
using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    /// <summary>
    /// 将材料制造定额上传到SAP
    /// </summary>
    public class SapQuotaLib
    {
        public string[] UploadQuotaLibs(DataTable dt)
        {
            // After the call, slot 0 holds E_TYPE and slot 1 holds E_MESSAGE.
            string[] result = new string[3];
            result[0] = "E";
            result[1] = "";
            RfcDestination prd = null;
            var sapDest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref prd);
            try
            {
                RfcRepository repository = prd.Repository;
                var run = repository.CreateFunction("Z00MM_SET_ZSDE");
                var datas = run.GetTable("IT_ZSDE", true);

                // dt must contain every source column named below, from MatNo to PTHJGTime. An
                // empty table still invokes the function, with no rows.
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    var data = repository.GetStructureMetadata("ZTMM_ZSDE").CreateStructure();
                    // Text fields go through string.Format, which writes DBNull as an empty
                    // string.
                    data.SetValue("MATNR", string.Format("{0}", dt.Rows[i]["MatNo"]));
                    data.SetValue("MAKTX", string.Format("{0}", dt.Rows[i]["MatName"]));
                    data.SetValue("WEIGHT", FromDbValue(dt.Rows[i]["Weight"]));
                    data.SetValue("SHKO", FromDbValue(dt.Rows[i]["SKWeight"]));
                    data.SetValue("CLBSL", FromDbValue(dt.Rows[i]["MatBackPer"]));
                    data.SetValue("BMGY", string.Format("{0}", dt.Rows[i]["SurfaceProc"]));
                    data.SetValue("FYFPXS", FromDbValue(dt.Rows[i]["ChargeRate"]));
                    data.SetValue("PTGSMJ", FromDbValue(dt.Rows[i]["PTST"]));
                    data.SetValue("ZSJDW", string.Format("{0}", dt.Rows[i]["MacMode"]));
                    data.SetValue("MWGY", string.Format("{0}", dt.Rows[i]["MMProc"]));
                    data.SetValue("ZSGS", FromDbValue(dt.Rows[i]["ZSTime"]));
                    data.SetValue("ZSJWJGST", FromDbValue(dt.Rows[i]["ZSJWJGTime"]));
                    data.SetValue("JGGXST", FromDbValue(dt.Rows[i]["JGTime"]));
                    data.SetValue("JGSYST", FromDbValue(dt.Rows[i]["JGSYTime"]));
                    data.SetValue("PTHSYST", FromDbValue(dt.Rows[i]["PTHSYTime"]));
                    data.SetValue("PTHJGST", FromDbValue(dt.Rows[i]["PTHJGTime"]));
                    // Inserting at index i keeps the SAP rows in the same order as dt.
                    datas.Insert(data, i);
                }
                run.SetValue("IT_ZSDE", datas);//批量上传方式
                run.Invoke(prd);

                string eType = run.GetString("E_TYPE");
                string eMessage = run.GetString("E_MESSAGE");

                result[0] = eType;
                result[1] = eMessage;
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(sapDest);
            }


            return result;
        }

        public object FromDbValue(object value)
        {
            // DBNull becomes null; every other value, empty strings included, passes through
            // unchanged.
            if (value == System.DBNull.Value)
                return null;
            else
                return value;
        }
    }
}
