/*
 * Sends mould and product master data from DataTables to SAP and reports the reply. UploadMoulds
 * copies each row into a ZTPP_ZS_MOJU structure, calls Z00PP_GET_MOJU, and returns E_TYPE and
 * E_MESSAGE together with a dictionary built from ET_MOJU that maps mould numbers to asset
 * numbers. UploadProducts does the same for products through Z00MM_GET_CHANPIN and reads no
 * returned table. Both unregister the destination configuration in finally and have no catch, so
 * errors propagate; FromDbValue turns DBNull into null for the fields that are not formatted as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SAP.Middleware.Connector;
using System.Data;

namespace VALTERO.SAP.MiddleWare
{
    public class SapMouldManage
    {
        /// <summary>
        /// Slot 0 of the result carries SAP's E_TYPE and slot 1 its E_MESSAGE once the call
        /// returns; assets is created first and stays empty until ET_MOJU is read.
        /// </summary>
        public string[] UploadMoulds(DataTable dt, out Dictionary<string, string> assets)
        {
            string[] arrReturn = new string[3];
            arrReturn[0] = "E";
            arrReturn[1] = "";
            assets = new Dictionary<string, string>();

            RfcDestination myrfc = null;
            IDestinationConfiguration dest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref myrfc);
            
            try
            {
                RfcRepository rfcepo = myrfc.Repository;
                IRfcFunction myfunction = rfcepo.CreateFunction("Z00PP_GET_MOJU");
                // The whole batch goes in one RFC call, so every row is gathered into IT_MOJU
                // before Invoke runs once.
                IRfcTable it_table = myfunction.GetTable("IT_MOJU", true);
                // One structure is built per DataTable row, in row order; an empty DataTable sends
                // an empty IT_MOJU.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    IRfcStructure ZZERP_TABLE_MJ = rfcepo.GetStructureMetadata("ZTPP_ZS_MOJU").CreateStructure();
                    // string.Format("{0}", x) turns DBNull into an empty string, because
                    // DBNull.ToString returns "", so text fields never get null; sizes, dates and
                    // counts go through FromDbValue instead and arrive as the raw column value or
                    // null.
                    ZZERP_TABLE_MJ.SetValue("MJ_NO", string.Format("{0}", dt.Rows[i]["Code"]));                                    //模具代码
                    ZZERP_TABLE_MJ.SetValue("MJ_JM", string.Format("{0}", dt.Rows[i]["ShortCode"]));                                //模具简码
                    ZZERP_TABLE_MJ.SetValue("MJ_TY", string.Format("{0}", dt.Rows[i]["Type"]));                                     //模具类型
                    ZZERP_TABLE_MJ.SetValue("PR_NO", string.Format("{0}", dt.Rows[i]["ProductTypeCode"]));                          //产品类型代号
                    ZZERP_TABLE_MJ.SetValue("MJ_ZZS", string.Format("{0}", dt.Rows[i]["Manufacturer"]));                            //模具制造商
                    ZZERP_TABLE_MJ.SetValue("RLD_NO", string.Format("{0}", dt.Rows[i]["HotRunnerID"]));                             //热流道型号
                    ZZERP_TABLE_MJ.SetValue("MJ_GW", FromDbValue(dt.Rows[i]["Wide"]));                                              //模具尺寸      宽
                    ZZERP_TABLE_MJ.SetValue("MJ_GH", FromDbValue(dt.Rows[i]["Height"]));                                            //模具尺寸      高
                    ZZERP_TABLE_MJ.SetValue("MJ_GT", FromDbValue(dt.Rows[i]["Thick"]));                                             //模具尺寸      厚
                    ZZERP_TABLE_MJ.SetValue("MJ_ZL", FromDbValue(dt.Rows[i]["Weight"]));                                            //模具重量
                    ZZERP_TABLE_MJ.SetValue("ZXQS", string.Format("{0}", dt.Rows[i]["CavityQty"]));                                  //模穴数
                    ZZERP_TABLE_MJ.SetValue("PPJCDW", FromDbValue(dt.Rows[i]["MachineTonnage"]));                                   //匹配机床吨位
                    ZZERP_TABLE_MJ.SetValue("KYJT", string.Format("{0}", dt.Rows[i]["AbailableMachines"]));                         //可用机台
                    ZZERP_TABLE_MJ.SetValue("ZYSCJT", string.Format("{0}", dt.Rows[i]["BestFitMachine"]));                          //最优生产机台
                    ZZERP_TABLE_MJ.SetValue("MWGY", string.Format("{0}", dt.Rows[i]["Craft"]));                                     //模温油
                    ZZERP_TABLE_MJ.SetValue("ZSSL", FromDbValue(dt.Rows[i]["ShrinkageRate"]));                              //收缩率
                    ZZERP_TABLE_MJ.SetValue("ZCFD", string.Format("{0}", dt.Rows[i]["StoragePlace"]));                              //存放地点
                    // A present supplier code is left-padded with zeros to ten characters, for
                    // example 12345 becomes 0000012345; DBNull gives an empty string rather than
                    // ten zeros.
                    ZZERP_TABLE_MJ.SetValue("WXGYS", dt.Rows[i]["OutsourcingCode"] == DBNull.Value ? "" : dt.Rows[i]["OutsourcingCode"].ToString().PadLeft(10, '0'));     //委外供应商 
                    ZZERP_TABLE_MJ.SetValue("MJ_ZT", string.Format("{0}", dt.Rows[i]["Status"]));                                   //模具状态
                    ZZERP_TABLE_MJ.SetValue("MJ_JDJD", string.Format("{0}", dt.Rows[i]["ProgressStatus"]));                         //模具研发进度
                    ZZERP_TABLE_MJ.SetValue("YMCS", string.Format("{0}", dt.Rows[i]["TestMouldTimes"]));                            //试模次数
                    ZZERP_TABLE_MJ.SetValue("LJGMCS", string.Format("{0}", dt.Rows[i]["ModifyMouldTimes"]));                        //累计改模次数
                    ZZERP_TABLE_MJ.SetValue("KMRQ", FromDbValue(dt.Rows[i]["OpenMouldDate"]));                                      //开模日期
                    ZZERP_TABLE_MJ.SetValue("MJ_SFRQ", FromDbValue(dt.Rows[i]["ReleaseDate"]));                                     //试发日期
                    ZZERP_TABLE_MJ.SetValue("LCRQ", FromDbValue(dt.Rows[i]["ProductionDate"]));                                     //量产日期
                    ZZERP_TABLE_MJ.SetValue("MJ_SM", FromDbValue(dt.Rows[i]["MouldLifeTime"]));                                     //模具寿命
                    ZZERP_TABLE_MJ.SetValue("ZSZQ", FromDbValue(dt.Rows[i]["MouldingCycle"]));                                      //成型周期
                    ZZERP_TABLE_MJ.SetValue("RCDE", FromDbValue(dt.Rows[i]["DailyOutput"]));                                        //日成产额
                    ZZERP_TABLE_MJ.SetValue("DPZL", FromDbValue(dt.Rows[i]["ProductWeight"]));                                      //单个制品重量
                    ZZERP_TABLE_MJ.SetValue("LJSCS", FromDbValue(dt.Rows[i]["CumulativeProductionQty"]));                           //累计生产数
                    ZZERP_TABLE_MJ.SetValue("ZSCL", string.Format("{0}", dt.Rows[i]["MouldMaterial"]));                             //制造材料
                    ZZERP_TABLE_MJ.SetValue("FZSB", string.Format("{0}", dt.Rows[i]["AuxiliaryDevice"]));                           //辅助设备
                    ZZERP_TABLE_MJ.SetValue("WKZS", FromDbValue(dt.Rows[i]["TemperatureControlQty"]));                              //温控嘴数
                    ZZERP_TABLE_MJ.SetValue("SXKZ", string.Format("{0}", dt.Rows[i]["SequentialControl"]));                         //顺序控制
                    ZZERP_TABLE_MJ.SetValue("ZCBH", string.Format("{0}", dt.Rows[i]["AssetNumber"]));                               //资产编号
                    ZZERP_TABLE_MJ.SetValue("ZCZT", string.Format("{0}", dt.Rows[i]["AssetStatus"]));                               //资产状态
                    ZZERP_TABLE_MJ.SetValue("ZCGS", string.Format("{0}", dt.Rows[i]["AssetOwner"]));                                //资产归属
                    ZZERP_TABLE_MJ.SetValue("HKYS", FromDbValue(dt.Rows[i]["ModuleChangeSpentTime"]));                              //换膜用时
                    ZZERP_TABLE_MJ.SetValue("BEZH", string.Format("{0}", dt.Rows[i]["Remark"]));                                    //备注
                    ZZERP_TABLE_MJ.SetValue("DQWL", string.Format("{0}", dt.Rows[i]["CurrentProduct"]));                            //当前物料
                    ZZERP_TABLE_MJ.SetValue("SCZT", string.Format("{0}", dt.Rows[i]["ProdStatus"]));                                //生产状态
                    // The index i equals the number of rows already inserted, so each structure
                    // lands at the end and IT_MOJU keeps the DataTable order.
                    it_table.Insert(ZZERP_TABLE_MJ, i);
                }
                myfunction.SetValue("IT_MOJU", it_table);
                myfunction.Invoke(myrfc);

                // These values replace the preset "E" and empty message only after Invoke has
                // returned.
                string E_TYPE = myfunction.GetString("E_TYPE");
                string E_MESSAGE = myfunction.GetString("E_MESSAGE");
                arrReturn[0] = E_TYPE;
                arrReturn[1] = E_MESSAGE;
                

                IRfcTable et_table = myfunction.GetTable("ET_MOJU", true);
                // Each ET_MOJU row maps its MJ_NO to its ZCBH; Dictionary.Add throws on a repeated
                // MJ_NO, and with no catch that exception reaches the caller after finally runs,
                // with the entries added so far still in assets.
                for (int i = 0; et_table.Count > i; i++)
                {
                    et_table.CurrentIndex = i;
                    string mj_no = et_table.GetString("MJ_NO");
                    string zcbh = et_table.GetString("ZCBH");
                    assets.Add(mj_no, zcbh);
                }
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(dest);
            }

            return arrReturn;
        }

        /// <summary>
        /// Sends product rows to Z00MM_GET_CHANPIN in one call and returns E_TYPE and E_MESSAGE in
        /// slots 0 and 1; unlike UploadMoulds it reads no returned table.
        /// </summary>
        public string[] UploadProducts(DataTable dt)
        {
            string[] arrReturn = new string[3];
            arrReturn[0] = "E";
            arrReturn[1] = "";

            RfcDestination myrfc = null;
            IDestinationConfiguration dest = SAPInit.GetDest(SAPConnect.ConnectionStringTest220, ref myrfc);

            try
            {
                RfcRepository rfcepo = myrfc.Repository;
                IRfcFunction myfunction = rfcepo.CreateFunction("Z00MM_GET_CHANPIN");
                IRfcTable it_table = myfunction.GetTable("IT_CHANPIN", true);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    IRfcStructure ZZERP_TABLE = rfcepo.GetStructureMetadata("ZTMM_ZS_CHANPIN").CreateStructure();
                    // ID goes through Convert.ToInt32, so a DBNull or non-numeric ID throws before
                    // any call is made, and finally still unregisters the destination.
                    ZZERP_TABLE.SetValue("ID", Convert.ToInt32(dt.Rows[i]["ID"]));                                       //自增ID
                    ZZERP_TABLE.SetValue("MJ_NO", string.Format("{0}", dt.Rows[i]["MouldCode"]));                       //模具编号
                    ZZERP_TABLE.SetValue("MATNR", string.Format("{0}", dt.Rows[i]["ProductCode"]));                     //产品BOM
                    // A missing create time is sent as 1900-01-01 rather than null, and a present
                    // one goes through Convert.ToDateTime; the update time below follows the same
                    // rule.
                    ZZERP_TABLE.SetValue("CDATE", dt.Rows[i]["CreateTime"] == DBNull.Value ? DateTime.Parse("1900-01-01") : Convert.ToDateTime(dt.Rows[i]["CreateTime"]));     //创建时间
                    ZZERP_TABLE.SetValue("CUSER", string.Format("{0}", dt.Rows[i]["CreateUser"]));                      //创建人
                    ZZERP_TABLE.SetValue("MDATE", dt.Rows[i]["UpdateTime"] == DBNull.Value ? DateTime.Parse("1900-01-01") : Convert.ToDateTime(dt.Rows[i]["UpdateTime"]));     //修改时间
                    ZZERP_TABLE.SetValue("MUSER", string.Format("{0}", dt.Rows[i]["UpdateUser"]));                      //修改人
                    it_table.Insert(ZZERP_TABLE, i);
                }
                myfunction.SetValue("IT_CHANPIN", it_table);
                myfunction.Invoke(myrfc);

                string E_TYPE = myfunction.GetString("E_TYPE");
                string E_MESSAGE = myfunction.GetString("E_MESSAGE");
                arrReturn[0] = E_TYPE;
                arrReturn[1] = E_MESSAGE;
            }
            finally
            {
                RfcDestinationManager.UnregisterDestinationConfiguration(dest);
            }

            return arrReturn;
        }

        /// <summary>
        /// Returns null for DBNull.Value and passes any other value through unchanged, null
        /// included; it does no conversion, so SetValue receives the column's own type, such as a
        /// decimal or a DateTime.
        /// </summary>
        public object FromDbValue(object value)
        {
            if (value == DBNull.Value)
            {
                return null;
            }
            return value;
        }
    }
}
