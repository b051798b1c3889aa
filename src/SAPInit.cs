using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    public class SAPInit
    {
        /// <summary>
        /// Both overloads register a new configuration and fetch the destination named "ECC"; the
        /// caller must unregister the returned configuration.
        /// </summary>
        public static IDestinationConfiguration GetDest(ref RfcDestination prd)
        {
            IDestinationConfiguration destin = new SAPConfig();
            RfcDestinationManager.RegisterDestinationConfiguration(destin);
            try
            {
                prd = RfcDestinationManager.GetDestination("ECC");
            }
            catch
            {
                // A failed fetch unregisters the configuration before it reaches the caller.
                RfcDestinationManager.UnregisterDestinationConfiguration(destin);
                throw;
            }
            return destin;

        }

        public static IDestinationConfiguration GetDest(string strSapConnect,ref RfcDestination prd)
        {
            IDestinationConfiguration destin = new SAPConfig(strSapConnect);
            try
            {
                RfcDestinationManager.RegisterDestinationConfiguration(destin);
                prd = RfcDestinationManager.GetDestination("ECC");
            }
            catch
            {
                // A failed first attempt is tried once more from a fresh registration; a second
                // failure unregisters it and is passed to the caller.
                RfcDestinationManager.UnregisterDestinationConfiguration(destin);
                try
                {
                    RfcDestinationManager.RegisterDestinationConfiguration(destin);
                    prd = RfcDestinationManager.GetDestination("ECC");
                }
                catch
                {
                    RfcDestinationManager.UnregisterDestinationConfiguration(destin);
                    throw;
                }
            }
            return destin;
        }
    }
}
