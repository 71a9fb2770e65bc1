/*
 * Builds one isolated setup per instance: an environment with the languages en and de, the PUMP
 * class, the Pump template with four mapped properties, and three fresh temporary folders. Static
 * helpers make folders and Pump entry XML; instance helpers write export files, run an import and
 * look up proxies, objects and all pumps by COMOS_UID.
 */
using System;
using System.IO;
using System.Linq;
using CYVIVEX.Content;
using CYVIVEX.Interface.Module.Comos.Import;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Tests
{
    /// <summary>
    /// The customizing that an administrator enters: the class PUMP and a template for the Comos
    /// element "Pump", with working folders for one test.
    /// </summary>
    internal sealed class Plant
    {
        public CYVIVEXEnvironment Environment { get; } = new CYVIVEXEnvironment("admin", "en", "de");
        public MetaClass Pump { get; }
        public MetaProxy Template { get; }
        public string DataFolder { get; } = NewFolder();
        public string ExportHandshakeFolder { get; } = NewFolder();
        public string ImportHandshakeFolder { get; } = NewFolder();

        public Plant()
        {
            Pump = new MetaClass(Environment, "PUMP");
            Template = new MetaProxy(Environment, "PUMP_PROXY", "Pump", Pump);
            // COMOS_UID reads the comosUid attribute and is the key ProxyOf searches by;
            // PROJECT_UID reads projectUid, which in these tests only the ComosExport root
            // carries.
            Template.AddProperty("COMOS_UID", PropertyTypes.String, "comosUid", null, ProxyUpdateModes.ProxyToObject);
            Template.AddProperty("COMOS_NAME", PropertyTypes.String, "ComosName", "NAME", ProxyUpdateModes.ProxyToObject);
            Template.AddProperty("SPEED", PropertyTypes.Double, "SPEED", "SPEED", ProxyUpdateModes.BiDirectional);
            Template.AddProperty("PROJECT_UID", PropertyTypes.String, "projectUid", "PROJECT", ProxyUpdateModes.ProxyToObject);
            Template.Save();
        }

        public static string NewFolder()
        {
            // A new GUID folder under the temp path keeps each Plant's files apart, so no test
            // imports another's exports.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "comos-tests", Guid.NewGuid().ToString())).FullName;
        }

        public static string PumpEntry(string comosUid, string name, string speed, string cyvivexUid = "", string uts = "2026-12-01T08:00:00Z")
        {
            // Placeholder 4 puts the same uts on Pump, ComosName and SPEED; tests change the
            // result with Replace on the closing Pump tag and on the SPEED opening tag, so both
            // must keep this exact text.
            return string.Format("<Pump comosUid=\"{0}\" cyvivexUid=\"{1}\" uts=\"{4}\" uuser=\"comos\"><ComosName uts=\"{4}\" uuser=\"comos\"><value>{2}</value></ComosName><SPEED uts=\"{4}\" uuser=\"comos\"><value>{3}</value></SPEED></Pump>", comosUid, cyvivexUid, name, speed, uts);
        }

        /// <summary>
        /// Writes a ComosExport file into the data folder.
        /// </summary>
        public void WriteComosExport(string data, string trash = "")
        {
            // The GUID file name lets several exports wait side by side, and an empty trash writes
            // an empty Trash element.
            File.WriteAllText(Path.Combine(DataFolder, Guid.NewGuid() + ".xml"), "<ComosExport projectName=\"Plant\" projectUid=\"PRJ-1\" timeZone=\"UTC\"><Data>" + data + "</Data><Trash>" + trash + "</Trash></ComosExport>");
        }

        public void Import(string data, string trash = "")
        {
            WriteComosExport(data, trash);
            // Every export waiting in the data folder is processed and the result is ignored, so
            // failing entries go unnoticed here.
            new ComosImportManager(DataFolder, ExportHandshakeFolder, ImportHandshakeFolder).ProcessImport(Environment, null, out var results);
        }

        public Proxy ProxyOf(string comosUid)
        {
            // The tests expect null here when no proxy has that comosUid.
            Environment.GetProxyManager().TryLoadProxy(Template, new IExternalPrimaryKey[] { new ExternalPrimaryKey<string>("COMOS_UID", comosUid) }, out Proxy proxy);
            return proxy;
        }

        public ContentClass ObjectOf(string comosUid)
        {
            return ProxyOf(comosUid)?.Target;
        }

        public BaseClass[] Pumps()
        {
            return Query.CreateTemporaryInstance(Environment, Pump).Evaluate().ToArray();
        }

        /// <summary>
        /// A user sets a value, validates it and saves the object.
        /// </summary>
        public void Edit(string comosUid, string property, object value)
        {
            ContentClass target = ObjectOf(comosUid);
            target.TrySetValue(property, value);
            // The property is fetched after setting, so Validate checks the new value before the
            // object is saved.
            target.TryGetProperty(property, out BaseProperty baseProperty);
            baseProperty.Validate();
            target.Save();
        }
    }
}
