/*
 * Sends a batch of lock-status records for assembly orders to the SAP function ZSMES_PECN_QACHECK
 * and reports whether SAP answered with success. Each dictionary in the list becomes one row of
 * the input table. The destination configuration is released in a finally block.
 */
using SAP.Middleware.Connector;
using System.Collections.Generic;
using System.Text;

namespace VALTERO.SAP.MiddleWare
{
    public class SapPECNLock
    {
        /// <summary>
        ///已锁定的总装ODF给SAP锁定模块的订单传入总装ODF和锁定状态
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool QACHECKTOPECN(List<Dictionary<string, string>> info)
        {
            bool result = false;
            // An empty list returns false without connecting.
            if (info.Count > 0)
            {
                RfcDestination prd = null;
                var sapDest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref prd);
                try
                {
                    RfcRepository repository = prd.Repository;

                    var run = repository.CreateFunction("ZSMES_PECN_QACHECK");
                    var datas = run.GetTable("IT_ZTPP_SMES_PECN_C", true);
                    var data = repository.GetStructureMetadata("ZTPP_SMES_PECN_C").CreateStructure();
                    foreach (var t in info)
                    {
                        // Each entry fills its own clone of one empty template structure, so no
                        // values carry over between rows. Every dictionary needs all seven keys,
                        // or its indexer throws.
                        var dataBefore = (IRfcStructure)data.Clone();
                        dataBefore.SetValue("WERKS", t["WERKS"]);
                        dataBefore.SetValue("VBELN", t["VBELN"]);
                        dataBefore.SetValue("ARBPL", t["ARBPL"]);
                        dataBefore.SetValue("STAUTS", t["STAUTS"]);
                        dataBefore.SetValue("AEDAT", t["AEDAT"]);
                        dataBefore.SetValue("CPUTM", t["CPUTM"]);
                        dataBefore.SetValue("USNAM", t["USNAM"]);
                        datas.Insert(dataBefore);
                    }
                    run.Invoke(prd);
                    string msg = run.GetString("OV_RESULT");

                    // Only the exact answer "S" counts as success; any other text, including an
                    // empty one, gives false.
                    if (msg == "S")
                    {
                        result = true;
                    }
                    
                }
                finally
                {
                    RfcDestinationManager.UnregisterDestinationConfiguration(sapDest);
                }
            }
            
            return result;
        }
    }
}
