// Stand-in of the CYVIVEX platform (a host program that no registry serves): the environment with
// its in-memory store, login, languages and logging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYVIVEX.Content;

namespace CYVIVEX.Kernel
{
    public class CYVIVEXEnvironment
    {
        private readonly ProxyManager proxyManager;
        private readonly Dictionary<SystemObjects, MetaClass> systemMetaClasses = new Dictionary<SystemObjects, MetaClass>();

        /// <summary>
        /// The saved objects; queries and scanners read only these.
        /// </summary>
        internal List<BaseClass> Store { get; } = new List<BaseClass>();

        public Session Session { get; }
        public LanguageManager LanguageManager { get; }

        public CYVIVEXEnvironment(string loginName, params string[] languageNames)
        {
            Session = new Session(new Login(loginName));
            LanguageManager = new LanguageManager(languageNames);
            proxyManager = new ProxyManager(this);
        }

        public ProxyManager GetProxyManager()
        {
            return proxyManager;
        }

        public DataFactory CYVIVEXDataFactory()
        {
            return new DataFactory(this);
        }

        public MetaClass GetSystemMetaClass(SystemObjects systemObject)
        {
            if (!systemMetaClasses.TryGetValue(systemObject, out MetaClass metaClass))
            {
                metaClass = new MetaClass(this, systemObject.ToString());
                systemMetaClasses.Add(systemObject, metaClass);
            }
            return metaClass;
        }

        public bool TryGetSystemString(SystemStrings stringID, out string value)
        {
            value = stringID.ToString();
            return true;
        }
    }

    public class DataFactory
    {
        private readonly CYVIVEXEnvironment environment;

        internal DataFactory(CYVIVEXEnvironment environment)
        {
            this.environment = environment;
        }

        public ContentClass ContentObject(Guid id)
        {
            return environment.Store.OfType<ContentClass>().FirstOrDefault(c => c.ID == id.ToString());
        }
    }

    public class Login
    {
        public string Name { get; }

        public Login(string name)
        {
            Name = name;
        }
    }

    public class Session
    {
        public Login Login { get; }

        public Session(Login login)
        {
            Login = login;
        }
    }

    public class Language
    {
        public string Name { get; }
        public int OrderID { get; }

        public Language(string name, int orderID)
        {
            Name = name;
            OrderID = orderID;
        }
    }

    public class LanguageManager
    {
        public List<Language> Languages { get; }

        public LanguageManager(IEnumerable<string> names)
        {
            Languages = names.Select((name, i) => new Language(name, i)).ToList();
        }

        public bool TryGetLanguageIndex(string name, out int index)
        {
            Language language = Languages.Find(l => l.Name == name);
            index = language != null ? language.OrderID : -1;
            return language != null;
        }
    }

    /// <summary>
    /// Logging writes one line per call to standard output: kind, id, method, text.
    /// </summary>
    public static class CYVIVEXKernel
    {
        private static void Log(string kind, int? id, MethodBase method, string text)
        {
            Console.WriteLine("{0}\t{1}\t{2}\t{3}", kind, id, method != null ? method.Name : "", text);
        }

        public static void LogCustomizing(MethodBase method, string text, string category = null)
        {
            Log("CUSTOMIZING", null, method, text);
        }

        public static void LogCustomizing(MethodBase method, int id, string text, CYVIVEXEnvironment environment, string category)
        {
            Log("CUSTOMIZING", id, method, text);
        }

        public static void LogWarning(MethodBase method, int id, object sender, string text)
        {
            Log("WARNING", id, method, text);
        }

        public static void LogDebugOutput(MethodBase method, int id, string text, object sender)
        {
            Log("DEBUG", id, method, text);
        }

        public static void LogException(int id, object sender, Exception exception)
        {
            Log("EXCEPTION", id, exception.TargetSite, exception.Message);
        }
    }
}
