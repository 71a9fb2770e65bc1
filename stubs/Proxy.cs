// Stand-in of the CYVIVEX platform (a host program that no registry serves): the proxy that links
// one external object with one platform object, with its import and export values and statuses.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content;

namespace CYVIVEX.Kernel
{
    public class Proxy : BaseClass
    {
        private const int NO_TARGET_HASH = -99;
        private readonly IExternalPrimaryKey[] externalPrimaryKeys;

        internal Proxy(MetaProxy template, IExternalPrimaryKey[] keys)
            : base(template.Environment, template)
        {
            externalPrimaryKeys = keys;
            TrySetValue("IMPORT_STATUS", (int)ProxyImportStatus.Prepared);
            TrySetValue("EXPORT_STATUS", (int)ProxyExportStatus.Unknown);
            foreach (IExternalPrimaryKey key in keys)
            {
                TrySetImportValue(key.Name, -1, key.Value, DateTime.Now);
            }
        }

        public ContentClass Target { get; internal set; }

        public bool ImportDeleted
        {
            get { return GetValue("IMPORT_DELETED") as bool? ?? false; }
        }

        public bool ExportDeleted
        {
            get { return GetValue("EXPORT_DELETED") as bool? ?? false; }
        }

        public ProxyImportStatus ImportStatus
        {
            get { return (ProxyImportStatus)(int)GetValue("IMPORT_STATUS"); }
        }

        public ProxyExportStatus ExportStatus
        {
            get { return (ProxyExportStatus)(int)GetValue("EXPORT_STATUS"); }
            set { TrySetValue("EXPORT_STATUS", (int)value); }
        }

        public int EXPORT_HASH
        {
            get { return GetValue("EXPORT_HASH") as int? ?? 0; }
        }

        public DateTime EXTERNAL_EXPORT_TS
        {
            get { return GetValue("EXTERNAL_EXPORT_TS") as DateTime? ?? DateTime.MinValue; }
        }

        public void MarkImportDeleted()
        {
            TrySetValue("IMPORT_DELETED", true);
        }

        public void MarkExportDeleted()
        {
            TrySetValue("EXPORT_DELETED", true);
        }

        public IExternalPrimaryKey[] ExternalPrimaryKeys()
        {
            return externalPrimaryKeys;
        }

        /// <summary>
        /// A hash of the target's values of the template's export properties.
        /// </summary>
        public int CalculateExportTargetHashCode()
        {
            if (Target == null)
            {
                return NO_TARGET_HASH;
            }
            int hash = 17;
            foreach (MetaProxyProperty property in Template.ExportMetaProxyProperties())
            {
                if (property.TargetPropertyName != null && Target.TryGetProperty(property.TargetPropertyName, out BaseProperty targetProperty))
                {
                    foreach (int index in targetProperty.Indexes)
                    {
                        hash = unchecked(hash * 31 + index.GetHashCode() * 7 + (targetProperty.GetValue(index)?.GetHashCode() ?? 0));
                    }
                }
            }
            return hash;
        }

        public ProxyPropertyImportInformation GetPropertyImportInformation(string name)
        {
            return Template.FullProxyImportInformation(true, true).Find(i => i.MetaProperty.Name == name);
        }

        public bool TryGetImportValue<T>(string name, out T value, out DateTime? timeStamp)
        {
            return TryGetValue(ProxyPropertyDescriptor.AssemblePropertyName(name, true), -1, out value, out timeStamp);
        }

        public bool TryGetExportValue<T>(string name, out T value, out DateTime? timeStamp)
        {
            return TryGetExportValue(name, -1, out value, out timeStamp);
        }

        public bool TryGetExportValue<T>(string name, int index, out T value, out DateTime? timeStamp)
        {
            return TryGetValue(ProxyPropertyDescriptor.AssemblePropertyName(name, false), index, out value, out timeStamp);
        }

        public bool TrySetImportValue<T>(string name, T value, DateTime timeStamp)
        {
            return TrySetImportValue(name, -1, value, timeStamp);
        }

        public bool TrySetImportValue(string name, int index, object value, DateTime timeStamp)
        {
            SetValue(ProxyPropertyDescriptor.AssemblePropertyName(name, true), index, value, timeStamp);
            return true;
        }

        /// <summary>
        /// A value that is itself a proxy.
        /// </summary>
        public bool TryGetReferencedProxy(string name, bool import, out Proxy proxy, out DateTime? timeStamp, bool load)
        {
            TryGetValue(ProxyPropertyDescriptor.AssemblePropertyName(name, import), -1, out proxy, out timeStamp);
            return proxy != null;
        }

        internal MetaProxy Template
        {
            get { return (MetaProxy)MetaClass; }
        }
    }

    public interface IExternalPrimaryKey
    {
        string Name { get; }
        object Value { get; }
    }

    public class ExternalPrimaryKey<T> : IExternalPrimaryKey
    {
        public ExternalPrimaryKey(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public T Value { get; }

        object IExternalPrimaryKey.Value
        {
            get { return Value; }
        }
    }
}
