using System;
using System.Data;
using System.Linq;
using SAP.Middleware.Connector;
using VALTERO.SAP.MiddleWare;

// Plays the ERP's part for ZSMES_GET_MATERIEL_CLASS over a small list, then asks the library
// for the classes of the material given on the command line.
class Example
{
    static readonly string[][] Classes =
    {
        new[] { "M-100", "Housing", "COLOR", "BLACK" },
        new[] { "M-100", "Housing", "SIZE", "L" },
        new[] { "M-200", "Cover", "COLOR", "WHITE" },
    };

    static void Main(string[] args)
    {
        ErpStandIn.Functions["ZSMES_GET_MATERIEL_CLASS"] = (function, parameters) =>
        {
            IRfcTable output = function.GetTable("OT_CLASS");
            foreach (string[] c in Classes.Where(c => c[0] == function.GetString("IV_MATNR")))
            {
                output.Insert();
                output.SetValue("MAKTX", c[1]);
                output.SetValue("ATNAM", c[2]);
                output.SetValue("ATWRT", c[3]);
            }
        };

        DataTable classes = SapBoard.ZSMES_GET_MATERIEL_CLASS(args.Length > 0 ? args[0] : "M-100");
        foreach (DataRow row in classes.Rows)
            Console.WriteLine(string.Join("\t", row.ItemArray));
    }
}
