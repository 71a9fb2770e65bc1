// Stand-in of the CYVIVEX platform (a host program that no registry serves): queries over the
// environment's store, the platform's lists and the proxy scanners.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;

namespace CYVIVEX.Kernel
{
    public class Query
    {
        private readonly CYVIVEXEnvironment environment;
        private readonly MetaClass metaClass;
        private readonly List<Tuple<string, int, object>> criteria = new List<Tuple<string, int, object>>();

        private Query(CYVIVEXEnvironment environment, MetaClass metaClass)
        {
            this.environment = environment;
            this.metaClass = metaClass;
        }

        public static Query CreateTemporaryInstance(CYVIVEXEnvironment environment, MetaClass metaClass)
        {
            return new Query(environment, metaClass);
        }

        public void AddSearchCriterion<T>(string name, int index, T value, QuerySearchItemOperator searchOperator = QuerySearchItemOperator.Equal, bool caseSensitive = false)
        {
            criteria.Add(Tuple.Create(name, index, (object)value));
        }

        /// <summary>
        /// The stored objects of the class whose named values equal every criterion.
        /// </summary>
        public CYVIVEXList<BaseClass> Evaluate()
        {
            CYVIVEXList<BaseClass> result = new CYVIVEXList<BaseClass>();
            result.AddRange(environment.Store.Where(o => o.MetaClass == metaClass && criteria.All(c => Equals(o.GetValue(c.Item1, c.Item2), c.Item3))));
            return result;
        }

        public int RecordCount()
        {
            return Evaluate().Count;
        }
    }

    public class CYVIVEXList<T> : List<T>
    {
    }

    public class CYVIVEXClassList<T> : CYVIVEXList<T> where T : BaseClass
    {
        public void AddRangeUnique(IEnumerable<T> items)
        {
            AddRange(items.Where(i => !Contains(i)).ToList());
        }

        public bool SaveAllItems()
        {
            ForEach(i => i.Save());
            return true;
        }
    }
}

namespace CYVIVEX.Interface.Scanner
{
    public interface IProxyScanner
    {
        IEnumerable<Proxy> Scan();
    }

    /// <summary>
    /// The template's stored proxies that the condition selects.
    /// </summary>
    public abstract class ProxyScanner : IProxyScanner
    {
        private readonly MetaProxy template;
        private readonly Func<Proxy, bool> condition;

        protected ProxyScanner(MetaProxy template, Func<Proxy, bool> condition)
        {
            this.template = template;
            this.condition = condition;
        }

        public IEnumerable<Proxy> Scan()
        {
            return template.StoredProxies().Where(condition);
        }
    }

    public class ProxyByImportStatusScanner : ProxyScanner
    {
        public ProxyByImportStatusScanner(MetaProxy template, ProxyImportStatus status)
            : base(template, p => p.ImportStatus == status)
        {
        }
    }

    public class ProxyByExportStatusScanner : ProxyScanner
    {
        public ProxyByExportStatusScanner(MetaProxy template, ProxyExportStatus status)
            : base(template, p => p.ExportStatus == status)
        {
        }
    }

    public class ProxyExportScanner : ProxyScanner
    {
        public ProxyExportScanner(MetaProxy template)
            : base(template, p => p.ExportStatus > ProxyExportStatus.NotActive)
        {
        }
    }
}
