// Stand-in for the SAP ERP behind the connector: no socket is opened. A caller (a test, the
// example) plays the ERP's part by registering a handler for each function name it answers.
using System;
using System.Collections.Generic;

namespace SAP.Middleware.Connector
{
    public static class ErpStandIn
    {
        /// <summary>
        /// Handlers by function name: each reads the call's imports and tables, with the
        /// destination's parameters, and fills its exports and tables.
        /// </summary>
        public static readonly Dictionary<string, Action<IRfcFunction, RfcConfigParameters>> Functions =
            new Dictionary<string, Action<IRfcFunction, RfcConfigParameters>>();

        internal static void Call(string name, IRfcFunction function, RfcConfigParameters parameters)
        {
            Action<IRfcFunction, RfcConfigParameters> handler;
            if (!Functions.TryGetValue(name, out handler))
                throw new InvalidOperationException("The ERP has no function " + name + ".");
            handler(function, parameters);
        }
    }
}
