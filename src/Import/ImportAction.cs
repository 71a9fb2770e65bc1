/*
 * Lists the import operations, including the two handshake answers, each with a fixed integer
 * code.
 */
using System.Xml.XPath;
using System.Reflection;
using CYVIVEX.Kernel;


namespace CYVIVEX.Interface.Module.Comos.Import
{
    public enum ImportAction : int
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        HandshakeAck = 3,
        HandshakeNak = 4
    }

    
}
