// Stand-in for SAP's .NET Connector: the repository. The stand-in ERP has no dictionary, so
// functions and structures start empty and take whatever fields are set on them.
namespace SAP.Middleware.Connector
{
    public class RfcRepository
    {
        internal RfcRepository()
        {
        }

        public IRfcFunction CreateFunction(string name)
        {
            return new RfcFunction(name);
        }

        public RfcStructureMetadata GetStructureMetadata(string name)
        {
            return new RfcStructureMetadata();
        }
    }

    public class RfcStructureMetadata
    {
        internal RfcStructureMetadata()
        {
        }

        public IRfcStructure CreateStructure()
        {
            return new RfcStructure();
        }
    }
}
