using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SAP.Middleware.Connector;
using VALTERO.SAP.MiddleWare;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Gives each row's cell in that column as a string, so a DBNull cell comes out as an empty
    /// string.
    /// </summary>
    static string[] Column(DataTable dt, string name)
    {
        return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
    }

    [Fact]
    public void WorkOrdersAreCreated()
    {
        // The handler writes its answer into the same IT_ORDERIN rows the wrapper sent, so the
        // wrapper has to read that table back after the call. The column WERKS_D arrives as WERKS,
        // and ZSTAUTS reaches the result as SAP_ZStatus.
        Erp.Answer("ZSMES_ORDERIN", f =>
        {
            IRfcTable t = f.GetTable("IT_ORDERIN");
            for (int i = 0; i < t.Count; i++)
            {
                t[i].SetValue("MSGTXT", "created " + t[i].GetString("WERKS"));
                t[i].SetValue("ZSTAUTS", "S");
            }
        });
        // Only KBH, WERKS_D and ODF get values; the other seven columns stay DBNull.
        DataTable dt = Erp.Table("KBH,WERKS_D,ODF,BOM,MENGE,CDATE,TYPE1,TYPE2,memo,AUFNR",
            new object[] { "K1", "1036", "ODF1" }, new object[] { "K2", "1038", "ODF2" });

        DataTable result = SapBoard.ZSMES_ORDERIN(dt);

        // Client 219 shows these board calls take the connection for that client.
        Assert.Equal("219", Erp.Client);
        Assert.Equal(new[] { "K1", "K2" }, Column(result, "KBH"));
        Assert.Equal(new[] { "created 1036", "created 1038" }, Column(result, "MSGTXT"));
        Assert.Equal(new[] { "S", "S" }, Column(result, "SAP_ZStatus"));
    }

    [Fact]
    public void GoodsAreReceived()
    {
        Erp.Answer("ZSMES_YK", f =>
        {
            IRfcTable t = f.GetTable("IT_IN");
            for (int i = 0; i < t.Count; i++)
            {
                // Table-level setters act on the current row. After the wrapper's inserts that is
                // the last row, so without moving the index every answer would land there.
                t.CurrentIndex = i;
                t.SetValue("ZSTAUTS", "S");
                t.SetValue("MSGTXT", t.GetString("MATERIAL") + " x" + t.GetString("ENTRY_QNT"));
                t.SetValue("DOC_YEAR", "2026");
                // Row i gets "49000" followed by i, so the two rows read "490000" and "490001".
                t.SetValue("MAT_DOC", "49000" + i);
            }
        });
        DataTable input = SapBoard.ZSMES_YK_Table();
        // Cells are positional in the ZSMES_YK_Table layout: the first lands in Z_KEY, the fifth
        // in MATERIAL and the fifteenth in ENTRY_QNT, which is how the handler builds "M1 x5".
        input.Rows.Add("Z1", "20261213", null, null, "M1", "1036", null, null, null, null, null, null, null, null, "5");
        input.Rows.Add("Z2", "20261213", null, null, "M2", "1036", null, null, null, null, null, null, null, null, "7");

        DataTable result = SapBoard.ZSMES_YK_RFC(input);

        Assert.Equal("219", Erp.Client);
        Assert.Equal(new[] { "Z1", "Z2" }, Column(result, "Z_KEY"));
        Assert.Equal(new[] { "S", "S" }, Column(result, "ZSTAUTS"));
        Assert.Equal(new[] { "M1 x5", "M2 x7" }, Column(result, "MSGTXT"));
        Assert.Equal(new[] { "2026", "2026" }, Column(result, "DOC_YEAR"));
        Assert.Equal(new[] { "490000", "490001" }, Column(result, "MAT_DOC"));
    }

    [Fact]
    public void MaterialClassesRepeatTheBom()
    {
        // The handler sets no material on the rows, yet CO_MATNR reads "M-100" twice, so the
        // wrapper copies the requested material onto every returned row.
        Erp.Answer("ZSMES_GET_MATERIEL_CLASS", f =>
        {
            IRfcTable t = f.GetTable("OT_CLASS");
            t.Row("MAKTX", "Housing", "ATNAM", "COLOR", "ATWRT", "BLACK");
            t.Row("MAKTX", "Housing", "ATNAM", "SIZE", "ATWRT", "L");
        });

        DataTable result = SapBoard.ZSMES_GET_MATERIEL_CLASS("M-100");

        Assert.Equal("219", Erp.Client);
        Assert.Equal("M-100", Erp.Call.GetString("IV_MATNR"));
        // The language EN is sent alongside the material.
        Assert.Equal("EN", Erp.Call.GetString("IV_LAU"));
        Assert.Equal(new[] { "M-100", "M-100" }, Column(result, "CO_MATNR"));
        Assert.Equal(new[] { "COLOR", "SIZE" }, Column(result, "ATNAM"));
        Assert.Equal(new[] { "BLACK", "L" }, Column(result, "ATWRT"));
    }

    [Fact]
    public void DailyAttendanceIsRead()
    {
        // The handler reads month only when it runs, so changing it later changes the next answer.
        string month = "202612";
        Erp.Answer("ZFICO_AMB_KQ", f =>
        {
            IRfcTable t = f.GetTable("ET_KQ");
            t.Row("APMONTH", month, "EMPNO", "1234", "EMPNAME", "Li", "MACNO", "A1");
            t.Row("APMONTH", month, "EMPNO", "5678", "EMPNAME", "Wang", "MACNO", "A2");
        });

        DataTable result = SAPDaily.GetDailyInfo("C1", "2026-12-01T00:00:00", "2026-12-02T00:00:00");

        Assert.Equal("220", Erp.Client);
        // The plant group HZ goes as the first row of IT_WERKS_GRP, and both timestamps pass
        // through unchanged.
        Assert.Equal("HZ", Erp.Call.GetTable("IT_WERKS_GRP")[0].GetString("WERKS_GRP"));
        Assert.Equal("2026-12-01T00:00:00", Erp.Call.GetString("IV_BEGDA"));
        Assert.Equal("2026-12-02T00:00:00", Erp.Call.GetString("IV_ENDDA"));
        // APMONTH comes back as the integer 202612, not as the string the handler set.
        Assert.Equal(202612, result.Rows[1]["APMONTH"]);
        Assert.Equal(new[] { "1234", "5678" }, Column(result, "EMPNO"));
        Assert.Equal(new[] { "Li", "Wang" }, Column(result, "EMPNAME"));

        // A month that is not a number makes GetDailyInfo return null instead of a table.
        month = "Dec";
        Assert.Null(SAPDaily.GetDailyInfo("C1", "2026-12-01T00:00:00", "2026-12-02T00:00:00"));
    }

    [Fact]
    public void WorkOrderListTakesTheTableNames()
    {
        Erp.Answer("ZFR00PP_ODF_INFO", f =>
        {
            IRfcTable t = f.GetTable("ET_ODF_INFO");
            t.Row("ODF", "O1", "ZDTYPE", "D", "MATNR", "B1", "KUNNR", "C1", "ZDATE", "20261220", "ZBSTAT", "A", "STLST", "1");
            t.Row("ODF", "O2", "ZDTYPE", "E", "MATNR", "B2", "KUNNR", "C2", "ZDATE", "20261221", "ZBSTAT", "B", "STLST", "2");
        });

        DataTable result = new SAPProductionList().GetProductionList();

        Assert.Equal("220", Erp.Client);
        // The plants go as one range row, option BT from 1036 to 1038.
        IRfcStructure plants = Erp.Call.GetTable("IT_WERKS")[0];
        Assert.Equal(new[] { "BT", "1036", "1038" }, new[] { plants.GetString("OPTION"), plants.GetString("LOW"), plants.GetString("HIGH") });
        // The second row holds exactly the seven values the handler set, in that order.
        Assert.Equal(new object[] { "O2", "E", "B2", "C2", "20261221", "B", "2" }, result.Rows[1].ItemArray);
    }

    [Fact]
    public void ConfirmationReturnsTheLastOutputRow()
    {
        Erp.Answer("ZSMES_CONFCRE", f =>
        {
            // The handler echoes the sent key and YIELD, and adds a warning row before a success
            // row.
            IRfcStructure sent = f.GetTable("INPUT")[0];
            IRfcTable t = f.GetTable("OUTPUT");
            t.Row("Z_KEY", sent.GetString("Z_KEY"), "TYPE", "W", "MESSAGE", "checked");
            t.Row("Z_KEY", sent.GetString("Z_KEY"), "TYPE", "S", "MESSAGE", "posted " + sent.GetString("YIELD"));
        });
        DataRow row = Erp.Table("Z_KEY,PLANT,AUFNR,WORK_CNTR,YIELD,CONF_ACTIVITY1,WORK_CNTR_SJ,BUDAT",
            new object[] { "Z9", "1036", "A1", "W1", "12" }).Rows[0];

        // Only the last OUTPUT row is returned, as key, type and message, so the "W" row is passed
        // over for the "S" row.
        Assert.Equal(new[] { "Z9", "S", "posted 12" }, new SapReport().SapReportRun(row));
        Assert.Equal("800", Erp.Client);

        // With no handler Invoke throws; SapReportRun returns its fixed text, "E" and the
        // exception's message instead of throwing.
        ErpStandIn.Functions.Clear();
        Assert.Equal(new[] { "SAP接口连接失败", "E", "The ERP has no function ZSMES_CONFCRE." }, new SapReport().SapReportRun(row));
    }

    [Fact]
    public void OrderStockKeepsTheOrdersLineAndPlant()
    {
        Erp.Answer("ZCMP_STOCK", f =>
        {
            IRfcTable t = f.GetTable("ET_MSKA");
            t.Row("MATNR", "M1", "WERKS", "1036", "LGORT", "L1", "VBELN", "ODF001", "POSNR", "000010", "KALAB", "5");
            t.Row("MATNR", "M1", "WERKS", "1038", "LGORT", "L2", "VBELN", "ODF001", "POSNR", "000010", "KALAB", "6");
            t.Row("MATNR", "M1", "WERKS", "1036", "LGORT", "L3", "VBELN", "ODF001", "POSNR", "000020", "KALAB", "7");
            t.Row("MATNR", "M1", "WERKS", "1036", "LGORT", "L4", "VBELN", "ODF002", "POSNR", "000010", "KALAB", "8");
            t = f.GetTable("ET_MSPR");
            t.Row("MATNR", "M1", "WERKS", "1036", "LGORT", "L5", "POSID", "BN-001", "PRLAB", "9");
            t.Row("MATNR", "M1", "WERKS", "1036", "LGORT", "L6", "POSID", "BN-002", "PRLAB", "3");
        });

        DataTable result = SapGetCMPStock.GetZCMPStock("ODF001", "1036", "M1", "10");
        Assert.Equal("800", Erp.Client);
        // Material and plant are set by position, so their fields read back under the name "0".
        Assert.Equal("M1", Erp.Call.GetTable("IT_MATNR").CurrentRow.GetString("0"));
        Assert.Equal("1036", Erp.Call.GetTable("IT_WERKS").CurrentRow.GetString("0"));
        Assert.Equal(new[] { "L1" }, Column(result, "LGORT"));
        Assert.Equal(new[] { "5" }, Column(result, "KALAB"));

        // Without a plant IT_WERKS stays empty, and both line-10 rows of ODF001 return, from
        // plants 1036 and 1038.
        result = SapGetCMPStock.GetZCMPStock("ODF001", null, "M1", "10");
        Assert.Equal(0, Erp.Call.GetTable("IT_WERKS").Count);
        Assert.Equal(new[] { "1036", "1038" }, Column(result, "WERKS"));

        // This call reads ET_MSPR, matching POSID BN-001, so the 9 of L5 comes back and the 3 of
        // BN-002 does not.
        result = SapGetCMPStock.GetZCMPStock("BN-001", "1036", "M1", "");
        Assert.Equal(new[] { "9" }, Column(result, "KALAB"));

        // Reset so the last check can show that neither call reached the ERP: an empty order or a
        // missing material gives an empty table at once.
        Erp.Call = null;
        Assert.Equal(0, SapGetCMPStock.GetZCMPStock("", "1036", "M1", "10").Rows.Count);
        Assert.Equal(0, SapGetCMPStock.GetZCMPStock("ODF001", "1036", null, "10").Rows.Count);
        Assert.Null(Erp.Call);
    }

    /// <summary>
    /// These three ECN rows are shared by two tests. E1 is work centre SJCBC with material 9901, E2
    /// is X1 with 5512, and E3 is X1 with 9902. Their DATE values are out of order.
    /// </summary>
    static void EcnRows(IRfcTable t)
    {
        t.Row("ECNO", "E1", "ARBPL", "SJCBC", "MATNR", "9901", "DATE", "20261201 08:00:00");
        t.Row("ECNO", "E2", "ARBPL", "X1", "MATNR", "5512", "DATE", "20261101 09:30:00");
        t.Row("ECNO", "E3", "ARBPL", "X1", "MATNR", "9902", "DATE", "20261115 10:00:00");
    }

    [Fact]
    public void EcnRecordsAreFilteredByWorkCentreOrMaterial()
    {
        Erp.Answer("ZSMES_ECN", f => EcnRows(f.GetTable("ET_SET")));

        // With filtering on, E3 is dropped while E1 and E2 stay; with it off, as the last check
        // shows, all three return.
        DataTable result = SapGetECN.GetECNInfo("ODF1", true);
        Assert.Equal("800", Erp.Client);
        Assert.Equal("ODF1", Erp.Call.GetString("IV_ODF"));
        Assert.Equal(new[] { "E1", "E2" }, Column(result, "ECNO"));
        Assert.Equal(new[] { "X1", "5512" }, new[] { result.Rows[1]["ARBPL"], result.Rows[1]["MATNR"] });

        Assert.Equal(new[] { "E1", "E2", "E3" }, Column(SapGetECN.GetECNInfo("ODF1", false), "ECNO"));
    }

    [Fact]
    public void CmpEcnRecordsAreSortedByDate()
    {
        Erp.Answer("ZCMP_ECN", f => EcnRows(f.GetTable("ET_SET")));

        DataTable result = SapGetECN.GetCMPECNInfo("ODF1");

        Assert.Equal("800", Erp.Client);
        // The order goes as the KDAUF field of IT_KDAUF's first row, not as a single import.
        Assert.Equal("ODF1", Erp.Call.GetTable("IT_KDAUF")[0].GetString("KDAUF"));
        // DATE strings in "yyyyMMdd HH:mm:ss" form become DateTime values, and the rows come back
        // ascending by them: E2, then E3, then E1.
        Assert.Equal(new[] { "E2", "E3", "E1" }, Column(result, "ECNO"));
        Assert.Equal(new DateTime(2026, 11, 1, 9, 30, 0), result.Rows[0]["DATE"]);
    }

    [Fact]
    public void BomLinesAreFilteredByWorkCentreOrMaterial()
    {
        Erp.Answer("ZSMES_GET_BOM_LISTA", f =>
        {
            IRfcTable t = f.GetTable("Z_BOM_LIST");
            t.Row("ARBPL", "sjcyjg", "MATNR", "9901");
            t.Row("ARBPL", "X1", "MATNR", "T600");
            t.Row("ARBPL", "X1", "MATNR", "7401");
        });

        // Of the three BOM lines, 9901 under sjcyjg and T600 under X1 stay, while 7401 under X1 is
        // dropped.
        DataTable result = SapGetECN.GetBOMList("ODF1", "WO1");

        Assert.Equal("800", Erp.Client);
        Assert.Equal(new[] { "ODF1", "WO1" }, new[] { Erp.Call.GetString("Z_PICI_NO"), Erp.Call.GetString("Z_AUFNR") });
        Assert.Equal(new[] { "9901", "T600" }, Column(result, "MATNR"));
    }

    [Fact]
    public void SalesOrderLinesAreTyped()
    {
        Erp.Answer("ZSMES_GET_ODF", f =>
        {
            IRfcTable t = f.GetTable("ET_ODF");
            t.Row("VBELN", "S1", "POSNR", "000010", "KWMENG", "12.5", "ZO08", "x");
            t.Row("VBELN", "S1", "POSNR", "000020", "KWMENG", "3");
        });

        DataTable result = new SapGetOdf().GetOdfList("S1", "20261201", "20261231");
        Assert.Equal("220", Erp.Client);
        Assert.Equal("20261201", Erp.Call.GetString("IV_START"));
        Assert.Equal("20261231", Erp.Call.GetString("IV_END"));
        // POSNR "000010" becomes the integer 10, and KWMENG "12.5" becomes the decimal 12.5, while
        // ZO08 stays a string.
        Assert.Equal(new object[] { 10, 20 }, result.Rows.Cast<DataRow>().Select(r => r["POSNR"]));
        Assert.Equal(12.5m, result.Rows[0]["KWMENG"]);
        Assert.Equal("x", result.Rows[0]["ZO08"]);

        // With no end date the wrapper sends the order S1 but no start date.
        new SapGetOdf().GetOdfList("S1", "20261201", null);
        Assert.Equal("S1", Erp.Call.GetString("IV_ODF"));
        Assert.Null(Erp.Call.GetValue("IV_START"));
    }

    [Fact]
    public void MouldsAreUploaded()
    {
        Erp.Answer("Z00PP_GET_MOJU", f =>
        {
            IRfcTable t = f.GetTable("IT_MOJU");
            f.SetValue("E_TYPE", "S");
            f.SetValue("E_MESSAGE", t.Count + " moulds");
            IRfcTable assets = f.GetTable("ET_MOJU");
            for (int i = 0; i < t.Count; i++)
                assets.Row("MJ_NO", t[i].GetString("MJ_NO"), "ZCBH", "A-" + t[i].GetString("WXGYS"));
        });
        // This is the full mould layout; only Code, OutsourcingCode and Wide get values below.
        DataTable dt = Erp.Table("Code,ShortCode,Type,ProductTypeCode,Manufacturer,HotRunnerID,Wide,Height,Thick,Weight,"
            + "CavityQty,MachineTonnage,AbailableMachines,BestFitMachine,Craft,ShrinkageRate,StoragePlace,OutsourcingCode,"
            + "Status,ProgressStatus,TestMouldTimes,ModifyMouldTimes,OpenMouldDate,ReleaseDate,ProductionDate,MouldLifeTime,"
            + "MouldingCycle,DailyOutput,ProductWeight,CumulativeProductionQty,MouldMaterial,AuxiliaryDevice,"
            + "TemperatureControlQty,SequentialControl,AssetNumber,AssetStatus,AssetOwner,ModuleChangeSpentTime,Remark,"
            + "CurrentProduct,ProdStatus");
        DataRow first = dt.Rows.Add();
        first["Code"] = "MJ1";
        first["OutsourcingCode"] = "4711";
        DataRow second = dt.Rows.Add();
        second["Code"] = "MJ2";
        second["Wide"] = 300;

        Dictionary<string, string> assetsOut;
        string[] result = new SapMouldManage().UploadMoulds(dt, out assetsOut);

        Assert.Equal("220", Erp.Client);
        Assert.Equal(new[] { "S", "2 moulds" }, result.Take(2));
        IRfcTable sent = Erp.Call.GetTable("IT_MOJU");
        // OutsourcingCode "4711" is padded with zeros to ten digits.
        Assert.Equal("0000004711", sent[0].GetString("WXGYS"));
        // An empty Wide cell leaves MJ_GW null, while the second row's Wide of 300 reaches MJ_GW.
        Assert.Null(sent[0].GetValue("MJ_GW"));
        Assert.Equal(300, sent[1].GetInt("MJ_GW"));
        // assetsOut maps each mould code to the ZCBH the ERP returned. MJ2 had no outsourcing
        // code, so its answer is just "A-".
        Assert.Equal("A-0000004711", assetsOut["MJ1"]);
        Assert.Equal("A-", assetsOut["MJ2"]);
    }

    [Fact]
    public void ProductLinksAreUploaded()
    {
        Erp.Answer("Z00MM_GET_CHANPIN", f =>
        {
            f.SetValue("E_TYPE", "S");
            f.SetValue("E_MESSAGE", f.GetTable("IT_CHANPIN").Count + " links");
        });
        DateTime created = new DateTime(2026, 12, 1);
        DataTable dt = Erp.Table("ID,MouldCode,ProductCode,CreateTime,CreateUser,UpdateTime,UpdateUser",
            new object[] { "7", "MJ1", "P1" }, new object[] { 8, "MJ1", "P2", created });

        string[] result = new SapMouldManage().UploadProducts(dt);

        Assert.Equal("220", Erp.Client);
        Assert.Equal(new[] { "S", "2 links" }, result.Take(2));
        IRfcTable sent = Erp.Call.GetTable("IT_CHANPIN");
        // The string ID "7" is sent as the integer 7. A missing CreateTime becomes the fixed CDATE
        // 1900-01-01, while a given one passes through.
        Assert.Equal(7, sent[0].GetValue("ID"));
        Assert.Equal(new DateTime(1900, 1, 1), sent[0].GetValue("CDATE"));
        Assert.Equal(created, sent[1].GetValue("CDATE"));
        Assert.Equal("P2", sent[1].GetString("MATNR"));
    }

    [Fact]
    public void QualityLockSendsOneRowPerEntry()
    {
        // answer is read only when the handler runs, so setting it to "W" later makes the same
        // entries fail.
        string answer = "S";
        Erp.Answer("ZSMES_PECN_QACHECK", f => f.SetValue("OV_RESULT", answer));
        Func<string, Dictionary<string, string>> entry = vbeln => new Dictionary<string, string>
        {
            { "WERKS", "1036" }, { "VBELN", vbeln }, { "ARBPL", "A1" }, { "STAUTS", "L" },
            { "AEDAT", "20261213" }, { "CPUTM", "080000" }, { "USNAM", "qa" }
        };
        var info = new List<Dictionary<string, string>> { entry("ODF1"), entry("ODF2") };

        // Each dictionary becomes one row of IT_ZTPP_SMES_PECN_C; OV_RESULT "S" gives true and "W"
        // gives false.
        Assert.True(new SapPECNLock().QACHECKTOPECN(info));
        Assert.Equal("220", Erp.Client);
        IRfcTable sent = Erp.Call.GetTable("IT_ZTPP_SMES_PECN_C");
        Assert.Equal(new[] { "ODF1", "ODF2" }, new[] { sent[0].GetString("VBELN"), sent[1].GetString("VBELN") });
        Assert.Equal("qa", sent[1].GetString("USNAM"));

        answer = "W";
        Assert.False(new SapPECNLock().QACHECKTOPECN(info));

        Erp.Call = null;
        // An empty list returns false without calling the ERP.
        Assert.False(new SapPECNLock().QACHECKTOPECN(new List<Dictionary<string, string>>()));
        Assert.Null(Erp.Call);
    }

    [Fact]
    public void QuotasAreUploadedInOrder()
    {
        Erp.Answer("Z00MM_SET_ZSDE", f =>
        {
            f.SetValue("E_TYPE", "S");
            f.SetValue("E_MESSAGE", f.GetTable("IT_ZSDE").Count + " quotas");
        });
        DataTable dt = Erp.Table("MatNo,MatName,Weight,SKWeight,MatBackPer,SurfaceProc,ChargeRate,PTST,MacMode,MMProc,"
            + "ZSTime,ZSJWJGTime,JGTime,JGSYTime,PTHSYTime,PTHJGTime",
            new object[] { "M1", "Cap", 1.5m }, new object[] { "M2", "Lid", 2.5m });

        // Rows go in order, and for M2 the Weight column reaches WEIGHT as the decimal 2.5.
        string[] result = new SapQuotaLib().UploadQuotaLibs(dt);

        Assert.Equal("220", Erp.Client);
        Assert.Equal(new[] { "S", "2 quotas" }, result.Take(2));
        IRfcTable sent = Erp.Call.GetTable("IT_ZSDE");
        Assert.Equal(new[] { "M1", "M2" }, new[] { sent[0].GetString("MATNR"), sent[1].GetString("MATNR") });
        Assert.Equal(2.5m, sent[1].GetDecimal("WEIGHT"));
    }
}
