// Stand-in of the CYVIVEX platform (a host program that no registry serves): the base and the
// interfaces through which the platform runs an interface module, and the plug-in marker.
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface
{
    public abstract class InterfaceExecutionBase
    {
        protected InterfaceExecutionBase(CYVIVEXEnvironment environment)
        {
            Environment = environment;
        }

        public CYVIVEXEnvironment Environment { get; }

        /// <summary>
        /// The proxies to work on, set by the host or by ScanProxies.
        /// </summary>
        public IList<Proxy> Proxies { get; set; } = new List<Proxy>();

        public void ScanProxies(MetaProxy template)
        {
            Proxies = GetProxyScannerInstance(template).Scan().ToList();
        }

        protected ProxyManager CreateProxyManagerInstance()
        {
            return Environment.GetProxyManager();
        }

        public abstract IList<ProxyUpdateInformationBase> Execute();

        protected abstract Scanner.IProxyScanner GetProxyScannerInstance(MetaProxy metaProxy);
    }

    public interface IExtendedInterfaceExecutor
    {
        Dictionary<string, object> Attributes { get; set; }
    }

    public interface IInterfaceConfiguration
    {
        bool HandshakingActive { get; set; }
    }
}

namespace CYVIVEX.Injection
{
    public interface ICyvivexPlugin
    {
    }
}

namespace CYVIVEX.Kernel
{
    /// <summary>
    /// One interface as an administrator enters it: its name and the templates it exports.
    /// </summary>
    public class InterfaceAdministration
    {
        private readonly List<MetaProxy> templates;

        public InterfaceAdministration(string name, params MetaProxy[] templates)
        {
            Name = name;
            this.templates = templates.ToList();
        }

        public string Name { get; }

        public List<MetaProxy> TargetMetaProxies()
        {
            return templates;
        }
    }

    /// <summary>
    /// A position as "latitude;longitude".
    /// </summary>
    public class GeoInformation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static bool TryParse(string text, out GeoInformation value)
        {
            value = null;
            string[] parts = text.Split(';');
            if (parts.Length == 2 && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longitude))
            {
                value = new GeoInformation { Latitude = latitude, Longitude = longitude };
            }
            return value != null;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1}", Latitude, Longitude);
        }
    }
}
