// Stand-in for SAP's .NET Connector, which no registry serves: destinations and their
// configuration, with only the members that src/ and the stand-in ERP's handlers use.
using System;
using System.Collections.Generic;

namespace SAP.Middleware.Connector
{
    public interface IDestinationConfiguration
    {
        RfcConfigParameters GetParameters(string destinationName);
        bool ChangeEventsSupported();
        event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;
    }

    /// <summary>
    /// Connection parameters by name, as the configuration hands them to the destination.
    /// </summary>
    public class RfcConfigParameters : Dictionary<string, string>
    {
        public const string AppServerHost = "ASHOST";
        public const string SystemNumber = "SYSNR";
        public const string User = "USER";
        public const string Password = "PASSWD";
        public const string Client = "CLIENT";
        public const string Language = "LANG";
        public const string PoolSize = "POOL_SIZE";
        public const string MaxPoolSize = "MAX_POOL_SIZE";
        public const string IdleTimeout = "IDLE_TIMEOUT";
    }

    /// <summary>
    /// Holds one configuration at a time, process-wide; a second registration throws until the
    /// first is unregistered.
    /// </summary>
    public static class RfcDestinationManager
    {
        public delegate void ConfigurationChangeHandler(string destinationName, EventArgs args);

        private static IDestinationConfiguration registered;

        public static void RegisterDestinationConfiguration(IDestinationConfiguration config)
        {
            if (registered != null)
                throw new InvalidOperationException("A destination configuration is already registered.");
            registered = config;
        }

        public static void UnregisterDestinationConfiguration(IDestinationConfiguration config)
        {
            if (registered == config)
                registered = null;
        }

        public static RfcDestination GetDestination(string name)
        {
            if (registered == null)
                throw new InvalidOperationException("No destination configuration is registered for " + name + ".");
            return new RfcDestination(registered.GetParameters(name));
        }
    }

    public class RfcDestination
    {
        internal RfcDestination(RfcConfigParameters parameters)
        {
            Parameters = parameters;
        }

        internal RfcConfigParameters Parameters { get; }

        public RfcRepository Repository
        {
            get { return new RfcRepository(); }
        }
    }
}
