// Stand-in of the CYVIVEX platform (a host program that no registry serves): a platform object and
// the change tracking that marks its proxies for export.
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;

namespace CYVIVEX.Content
{
    public class ContentClass : BaseClass
    {
        public ContentClass(CYVIVEXEnvironment environment, MetaClass metaClass)
            : base(environment, metaClass)
        {
        }

        /// <summary>
        /// Saving changed values puts the object's proxies back into the export status Unknown.
        /// </summary>
        public override void Save()
        {
            bool changed = !IsSaved();
            base.Save();
            if (changed)
            {
                foreach (Proxy proxy in Proxies())
                {
                    proxy.ExportStatus = ProxyExportStatus.Unknown;
                }
            }
        }

        /// <summary>
        /// Removes the object from the store; its proxies lose their target and are marked
        /// export-deleted.
        /// </summary>
        public void Delete()
        {
            Environment.Store.Remove(this);
            foreach (Proxy proxy in Proxies())
            {
                proxy.Target = null;
                proxy.MarkExportDeleted();
                proxy.ExportStatus = ProxyExportStatus.Unknown;
            }
        }

        private List<Proxy> Proxies()
        {
            return Environment.Store.OfType<Proxy>().Where(p => p.Target == this).ToList();
        }
    }
}
