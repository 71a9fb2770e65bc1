// Stand-in of the CYVIVEX platform (a host program that no registry serves): the proxy manager that
// finds and prepares proxies, queues them and moves their values to and from platform objects.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Content;

namespace CYVIVEX.Kernel
{
    public class ProxyManager
    {
        private readonly CYVIVEXEnvironment environment;

        internal ProxyManager(CYVIVEXEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// The template's stored proxy with that key, else a new Prepared proxy that carries it.
        /// </summary>
        public Proxy FindOrPrepareProxy(MetaProxy template, IExternalPrimaryKey key)
        {
            IExternalPrimaryKey[] keys = { key };
            return TryLoadProxy(template, keys, out Proxy proxy) ? proxy : new Proxy(template, keys);
        }

        public bool TryLoadProxy(MetaProxy template, ContentClass target, out Proxy proxy)
        {
            proxy = template.StoredProxies().FirstOrDefault(p => p.Target == target);
            return proxy != null;
        }

        public bool TryLoadProxy(MetaProxy template, IExternalPrimaryKey[] keys, out Proxy proxy)
        {
            proxy = template.StoredProxies().FirstOrDefault(p => keys.All(k => p.TryGetImportValue(k.Name, out object value, out DateTime? ts) && Equals(value, k.Value)));
            return proxy != null;
        }

        public bool QueueForImport(List<Proxy> proxies)
        {
            bool queued = true;
            foreach (Proxy proxy in proxies)
            {
                if (proxy.ImportStatus == ProxyImportStatus.NeedsToBeImported)
                {
                    proxy.TrySetValue("IMPORT_STATUS", (int)ProxyImportStatus.Queued);
                }
                else
                {
                    queued = false;
                }
            }
            return queued;
        }

        public bool QueueForExport(List<Proxy> proxies)
        {
            return proxies.All(p => p.Target != null || p.ExportDeleted);
        }

        public List<ProxyUpdateInformation> UpdateProxyToCyvivex(IEnumerable<Proxy> proxies)
        {
            return proxies.Select(UpdateProxyToCyvivex).ToList();
        }

        /// <summary>
        /// Writes the import values into the mapped properties of the target, which is created
        /// first when there is none; an import-deleted proxy deletes its target instead.
        /// </summary>
        public ProxyUpdateInformation UpdateProxyToCyvivex(Proxy proxy)
        {
            if (proxy.ImportDeleted)
            {
                proxy.Target?.Delete();
            }
            else
            {
                if (proxy.Target == null)
                {
                    proxy.Target = new ContentClass(environment, proxy.Template.TargetClass);
                }
                foreach (MetaProxyProperty property in proxy.Template.ImportMetaProxyProperties().Where(p => p.TargetPropertyName != null))
                {
                    CopyValues(proxy, ProxyPropertyDescriptor.AssemblePropertyName(property.Name, true), proxy.Target, property.TargetPropertyName);
                }
                proxy.Target.Save();
            }
            proxy.TrySetValue("IMPORT_STATUS", (int)ProxyImportStatus.Imported);
            proxy.Save();
            return new ProxyUpdateInformation(proxy, proxy.Target, ProxyImportStatus.Imported);
        }

        /// <summary>
        /// Copies the target's values of the template's export properties into the proxy's export
        /// values, with the time at which each was set.
        /// </summary>
        public ProxyExportInformation UpdateCyvivexToProxy(Proxy proxy)
        {
            if (proxy.Target == null)
            {
                return new ProxyExportInformation(proxy.ExportDeleted ? ProxyExportStatus.Completed : ProxyExportStatus.ExportFailed);
            }
            foreach (MetaProxyProperty property in proxy.Template.ExportMetaProxyProperties().Where(p => p.TargetPropertyName != null))
            {
                CopyValues(proxy.Target, property.TargetPropertyName, proxy, ProxyPropertyDescriptor.AssemblePropertyName(property.Name, false));
            }
            return new ProxyExportInformation(ProxyExportStatus.Completed);
        }

        /// <summary>
        /// Copies every index of a property, each with the time at which it was set.
        /// </summary>
        private static void CopyValues(BaseClass source, string sourceName, BaseClass destination, string destinationName)
        {
            if (source.TryGetProperty(sourceName, out BaseProperty values))
            {
                foreach (int index in values.Indexes)
                {
                    destination.SetValue(destinationName, index, values.GetValue(index), values.GetTime(index));
                }
            }
        }

        public void SetImportCompletedStatus(Proxy proxy, bool success, bool failed)
        {
            if (success || failed)
            {
                proxy.TrySetValue("IMPORT_STATUS", (int)(success ? ProxyImportStatus.Imported : ProxyImportStatus.ImportFail));
            }
        }

        public ProxyExportStatus SetExportCompletedStatus(Proxy proxy, bool conflict, bool error)
        {
            proxy.ExportStatus = error ? ProxyExportStatus.ExportFailed : ProxyExportStatus.Completed;
            if (!error)
            {
                proxy.TrySetValue("EXTERNAL_EXPORT_TS", DateTime.Now);
            }
            return proxy.ExportStatus;
        }
    }

    public class ProxyUpdateInformationBase
    {
        public Proxy ProxyInstance { get; protected set; }
        public ContentClass CyvivexInstance { get; protected set; }
        public bool Successfull { get; protected set; }
        public int ErrorCode { get; protected set; }
        public List<ProxySyncValueInformation> DetailValueInformation { get; } = new List<ProxySyncValueInformation>();
    }

    public class ProxyUpdateInformation : ProxyUpdateInformationBase
    {
        internal ProxyUpdateInformation(Proxy proxy, ContentClass target, ProxyImportStatus status)
        {
            ProxyInstance = proxy;
            CyvivexInstance = target;
            Status = status;
            Successfull = status == ProxyImportStatus.Imported;
        }

        public ProxyImportStatus Status { get; }

        /// <summary>
        /// Proxies whose references the update changed; values that refer to proxies are not
        /// resolved here, so it is empty.
        /// </summary>
        public CYVIVEXClassList<Proxy> UpdatedReferences()
        {
            return new CYVIVEXClassList<Proxy>();
        }
    }

    public class ProxySyncValueInformation
    {
        public int ErrorCode { get; set; }
        public MetaProxyProperty ProxyMetaProperty { get; set; }
        public string TargetPropertyname { get; set; }
        public PropertyTypes TargetPropertyType { get; set; }
        public int TargetIndex { get; set; }
    }

    public class ProxyExportInformation
    {
        internal ProxyExportInformation(ProxyExportStatus status)
        {
            Status = status;
            ErrorCode = status == ProxyExportStatus.ExportFailed ? 1 : 0;
        }

        public ProxyExportStatus Status { get; }
        public int ErrorCode { get; }
    }
}
