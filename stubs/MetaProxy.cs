// Stand-in of the CYVIVEX platform (a host program that no registry serves): proxy templates, the
// customizing that maps external attributes onto the properties of a class of platform objects.
using System.Collections.Generic;
using System.Linq;

namespace CYVIVEX.Kernel
{
    public class MetaProxy : MetaClass
    {
        private static readonly ProxyUpdateModes[] ImportModes = { ProxyUpdateModes.ProxyToObject, ProxyUpdateModes.BiDirectional, ProxyUpdateModes.Initialize, ProxyUpdateModes.ValidUntilExported, ProxyUpdateModes.ValidUntilChangedInExport };
        private static readonly ProxyUpdateModes[] ExportModes = { ProxyUpdateModes.ObjectToProxy, ProxyUpdateModes.BiDirectional };

        private readonly List<MetaProxyProperty> properties = new List<MetaProxyProperty>();

        /// <summary>
        /// A template is found by its EXTERNAL_KEY, the external element name, once it is saved.
        /// </summary>
        public MetaProxy(CYVIVEXEnvironment environment, string name, string externalKey, MetaClass targetClass)
            : base(environment, name)
        {
            MetaClass = SystemMetaClass(environment);
            TargetClass = targetClass;
            TrySetValue("EXTERNAL_KEY", externalKey);
            environment.TryGetSystemString(SystemStrings.MetaProxyMetaClassAttributeName, out string attributeName);
            TrySetValue(attributeName, targetClass);
        }

        public MetaClass TargetClass { get; }

        public static MetaClass SystemMetaClass(CYVIVEXEnvironment environment)
        {
            return environment.GetSystemMetaClass(SystemObjects.Modul);
        }

        /// <summary>
        /// Maps the external attribute externalKey onto the target property; a null target
        /// property keeps the value on the proxy only.
        /// </summary>
        public MetaProxyProperty AddProperty(string name, PropertyTypes type, string externalKey, string targetPropertyName, ProxyUpdateModes updateMode, bool multiLanguage = false)
        {
            MetaProxyProperty property = new MetaProxyProperty(Environment, name, type, updateMode, multiLanguage);
            property.TrySetValue("EXTERNAL_KEY", externalKey);
            if (targetPropertyName != null)
            {
                property.TrySetValue("TARGET_PROPERTYNAME", new BaseClass(Environment, TargetClass) { Name = targetPropertyName });
            }
            properties.Add(property);
            return property;
        }

        public List<MetaProxyProperty> ImportMetaProxyProperties()
        {
            return properties.FindAll(p => ImportModes.Contains(p.UpdateMode));
        }

        public List<MetaProxyProperty> ExportMetaProxyProperties()
        {
            return properties.FindAll(p => ExportModes.Contains(p.UpdateMode));
        }

        public List<ProxyPropertyImportInformation> FullProxyImportInformation(bool includeImport, bool includeExport)
        {
            return properties.Select(p => new ProxyPropertyImportInformation(p)).ToList();
        }

        internal IEnumerable<Proxy> StoredProxies()
        {
            return Query.CreateTemporaryInstance(Environment, this).Evaluate().OfType<Proxy>();
        }
    }

    public class MetaProxyProperty : BaseClass
    {
        internal MetaProxyProperty(CYVIVEXEnvironment environment, string name, PropertyTypes type, ProxyUpdateModes updateMode, bool multiLanguage)
            : base(environment, null)
        {
            Name = name;
            PropertyType = type;
            UpdateMode = updateMode;
            MultiLanguage = multiLanguage;
        }

        public PropertyTypes PropertyType { get; }
        public ProxyUpdateModes UpdateMode { get; }
        public bool MultiLanguage { get; }
        public int IndexCount { get; } = 1;

        public string TypeString
        {
            get { return PropertyType.ToString(); }
        }

        internal string TargetPropertyName
        {
            get { return (GetValue("TARGET_PROPERTYNAME") as BaseClass)?.Name; }
        }
    }

    public class ProxyPropertyImportInformation
    {
        internal ProxyPropertyImportInformation(MetaProxyProperty property)
        {
            MetaProperty = property;
            UpdateMode = property.UpdateMode;
            TargetPropertyname = property.TargetPropertyName;
        }

        public BaseClass MetaProperty { get; }
        public ProxyUpdateModes UpdateMode { get; }
        public int Index { get; } = -1;
        public string TargetPropertyname { get; }
    }

    public static class ProxyPropertyDescriptor
    {
        /// <summary>
        /// The name under which a proxy keeps the import or export values of a template property.
        /// </summary>
        public static string AssemblePropertyName(string name, bool import)
        {
            return (import ? "IMPORT:" : "EXPORT:") + name;
        }
    }
}
