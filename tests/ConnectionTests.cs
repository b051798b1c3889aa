using System;
using SAP.Middleware.Connector;
using VALTERO.SAP.MiddleWare;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void ShippedConfigGivesEachEntry()
    {
        Assert.Contains("CLIENT=219;", SAPConnect.ConnectionStringTest219);
        Assert.Contains("CLIENT=210;", SAPConnect.ConnectionStringTest210);
        Assert.Contains("CLIENT=220;", SAPConnect.ConnectionStringTest220);
        Assert.Contains("CLIENT=800;", SAPConnect.ConnectionStringPublish);
        Assert.Contains("ASHOST=localhost;", SAPConnect.ConnectionStringPublish);
    }

    /// <summary>
    /// Unregisters in finally, even when Invoke throws, because the next GetDest cannot register
    /// while this configuration is still held.
    /// </summary>
    static RfcConfigParameters Sent(RfcDestination d, IDestinationConfiguration c)
    {
        RfcConfigParameters sent = null;
        ErpStandIn.Functions["PING"] = (f, p) => sent = p;
        try { d.Repository.CreateFunction("PING").Invoke(d); }
        finally { RfcDestinationManager.UnregisterDestinationConfiguration(c); }
        return sent;
    }

    [Fact]
    public void DestinationTakesTheConnectionStringOrTheAppSetting()
    {
        RfcDestination d = null;
        // Lower- and mixed-case keys and a space after a semicolon still reach the upper-case
        // parameter names, and a pool size of 5 appears though the string never gives one.
        IDestinationConfiguration c = SAPInit.GetDest("ashost=erp.local; Sysnr=01;user=U;passwd=P;client=500;lang=ZH", ref d);
        RfcConfigParameters sent = Sent(d, c);
        Assert.Equal("erp.local", sent[RfcConfigParameters.AppServerHost]);
        Assert.Equal("01", sent[RfcConfigParameters.SystemNumber]);
        Assert.Equal("500", sent[RfcConfigParameters.Client]);
        Assert.Equal("ZH", sent[RfcConfigParameters.Language]);
        Assert.Equal("5", sent[RfcConfigParameters.PoolSize]);

        c = SAPInit.GetDest(ref d);
        sent = Sent(d, c);
        Assert.Equal("300", sent[RfcConfigParameters.Client]);
    }

    [Fact]
    public void FailedCallStillFreesTheDestination()
    {
        ErpStandIn.Functions.Clear();
        Assert.Throws<InvalidOperationException>(() => SapBoard.ZSMES_GET_MATERIEL_CLASS("M-100"));
        RfcDestination d = null;
        // A pair without an equals sign makes GetDest throw.
        Assert.Throws<IndexOutOfRangeException>(() => SAPInit.GetDest("ASHOST;CLIENT=220", ref d));

        Erp.Answer("ZSMES_GET_MATERIEL_CLASS", f => f.GetTable("OT_CLASS").Row("ATNAM", "COLOR"));
        Assert.Single(SapBoard.ZSMES_GET_MATERIEL_CLASS("M-100").Rows);
    }
}
