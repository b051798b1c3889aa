/*
 * Posts one confirmation record, built from a DataRow, to the SAP function ZSMES_CONFCRE and turns
 * its reply into a three-element string array of key, message type and message. The array starts
 * as an "E" connection-failure reply, so the caller gets that same shape when something fails, and
 * the finally block unregisters the destination configuration on every path.
 */
using System;
using System.Text;
using SAP.Middleware.Connector;
using System.Data;

namespace VALTERO.SAP.MiddleWare
{
    public class SapReport
    {
        public string[] SapReportRun(DataRow Row)
        {
            // Z_KEY is read before the try, as is GetDest below, so a missing column or a failure
            // while setting up the destination throws to the caller instead of producing the E
            // reply.
            string strZKey = Row["Z_KEY"].ToString();
            string[] arrReturn = new string[3];
            //创建返回数组
            arrReturn[0] = "SAP接口连接失败";
            arrReturn[1] = "E";
            arrReturn[2] = "SAP接口连接失败";
            //sap系统连接
            RfcDestination myrfc = null;
            IDestinationConfiguration dest = SAPInit.GetDest(SAPConnect.ConnectionStringPublish, ref myrfc);

            try
            {

                RfcRepository rfcepo = myrfc.Repository;
                IRfcFunction myfunction = rfcepo.CreateFunction("ZSMES_CONFCRE");




                IRfcTable input = myfunction.GetTable("INPUT", true);
                IRfcStructure ZZERP_TABLE_CONFCRE = rfcepo.GetStructureMetadata("ZSMES_CONFCRE").CreateStructure();
                ZZERP_TABLE_CONFCRE.SetValue("Z_KEY", strZKey);
                // Each column is sent as its ToString text, so a DBNull value becomes an empty
                // string.
                ZZERP_TABLE_CONFCRE.SetValue("PLANT", Row["PLANT"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("AUFNR", Row["AUFNR"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("WORK_CNTR", Row["WORK_CNTR"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("YIELD", Row["YIELD"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("CONF_ACTIVITY1", Row["CONF_ACTIVITY1"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("WORK_CNTR_SJ", Row["WORK_CNTR_SJ"].ToString());
                ZZERP_TABLE_CONFCRE.SetValue("BUDAT", Row["BUDAT"].ToString());
                input.Insert(ZZERP_TABLE_CONFCRE);

                myfunction.Invoke(myrfc);






                IRfcTable ret = myfunction.GetTable("OUTPUT");
                // The loop counts from one and reads index i - 1, and each row overwrites the
                // array, so only the last OUTPUT row is returned; with no rows the preset failure
                // values stay.
                for (int i = 1; i <= ret.RowCount; i++)
                {
                    ret.CurrentIndex = i - 1;
                    string Z_KEY = ret.GetString("Z_KEY");
                    string TYPE = ret.GetString("TYPE");
                    string MESSAGE = ret.GetString("MESSAGE");
                    arrReturn[0] = Z_KEY;
                    arrReturn[1] = TYPE;
                    arrReturn[2] = MESSAGE;

                }

                return arrReturn;
            }
            catch (Exception ex)
            {

                // Any exception is caught here; the caller sees the preset "E" reply with its message.
                arrReturn[2] = ex.Message;
                return arrReturn;
            }
            finally
            {
                //销毁连接对象
                RfcDestinationManager.UnregisterDestinationConfiguration(dest);
            }
        }
    }
}
