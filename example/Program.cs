/*
 * Runs the host's side of a full round trip against the in-memory platform. MEF lists the plug-ins
 * exported by the assembly of ComosPlugin. A PUMP class and a saved proxy template are set up, and
 * the executor imports from the data folder. The handshake import then updates the proxies.
 * Command-line edits change, validate and save target values, and the export manager writes to the
 * export folder. Each step reads what the one before it stored in the environment, so the order of
 * the blocks matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using CYVIVEX.Injection;
using CYVIVEX.Interface.Module.Comos.Export;
using CYVIVEX.Interface.Module.Comos.Import;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Example
{
    /// <summary>
    /// Does the host's part with the platform stand-in: discovers the plug-in, enters the
    /// customizing, imports, reads the handshake replies, applies user edits and exports.
    /// Arguments: importDataFolder exportHandshakeFolder importHandshakeFolder postProcessBatchFile
    /// exportFolder [comosUid.PROPERTY=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 means fewer than five arguments. Edits after the fifth argument are
            // optional, and any number of them may follow.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: importDataFolder exportHandshakeFolder importHandshakeFolder postProcessBatchFile exportFolder [comosUid.PROPERTY=value ...]");
                return 2;
            }

            // The catalog holds only the plug-in's own assembly, so only exports found there are
            // listed. The metadata indexers throw KeyNotFoundException if an export lacks Name,
            // Version or ID.
            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ComosPlugin).Assembly));
            foreach (Lazy<ICyvivexPlugin, IDictionary<string, object>> plugin in container.GetExports<ICyvivexPlugin, IDictionary<string, object>>())
            {
                Console.WriteLine("Plug-in {0}, version {1}, ID {2}", plugin.Metadata["Name"], plugin.Metadata["Version"], plugin.Metadata["ID"]);
            }

            CYVIVEXEnvironment environment = new CYVIVEXEnvironment("admin", "en", "de");
            MetaClass pump = new MetaClass(environment, "PUMP");
            MetaProxy template = new MetaProxy(environment, "PUMP_PROXY", "Pump", pump);
            // Each mapping names a template property, the external attribute (third argument) and
            // a target property (fourth). COMOS_UID has no target, so the external uid stays on
            // the proxy. SPEED is the only mapping whose mode is BiDirectional rather than
            // ProxyToObject.
            template.AddProperty("COMOS_UID", PropertyTypes.String, "comosUid", null, ProxyUpdateModes.ProxyToObject);
            template.AddProperty("COMOS_NAME", PropertyTypes.String, "ComosName", "NAME", ProxyUpdateModes.ProxyToObject);
            template.AddProperty("COMOS_DESCRIPTION", PropertyTypes.String, "ComosDescription", "DESCRIPTION", ProxyUpdateModes.ProxyToObject);
            template.AddProperty("SPEED", PropertyTypes.Double, "SPEED", "SPEED", ProxyUpdateModes.BiDirectional);
            template.AddProperty("PROJECT_UID", PropertyTypes.String, "projectUid", "PROJECT", ProxyUpdateModes.ProxyToObject);
            // The template must be saved before the executor runs, because the queries below and
            // the import only see stored objects.
            template.Save();

            // The export folder, args[4], is not among these attributes; only the export manager
            // below receives it.
            ComosInterfaceExecutor executor = new ComosInterfaceExecutor(environment);
            executor.Attributes = new Dictionary<string, object>
            {
                { ComosInterfaceExecutor.ImportDataFolder, args[0] },
                { ComosInterfaceExecutor.ExportHandshakeFolder, args[1] },
                { ComosInterfaceExecutor.ImportHandshakeFolder, args[2] },
                { ComosInterfaceExecutor.PostProcessBatchFile, args[3] },
            };
            // A null result from Execute is treated as an empty list. A null entry prints as
            // "none", and a result without an instance prints an empty ID.
            foreach (ProxyUpdateInformationBase result in executor.Execute() ?? new List<ProxyUpdateInformationBase>())
            {
                Console.WriteLine(result == null ? "Update result: none" : string.Format("Update result: successful {0}, object {1}", result.Successfull, result.CyvivexInstance?.ID));
            }
            foreach (BaseClass pumpObject in Query.CreateTemporaryInstance(environment, pump).Evaluate())
            {
                // A property that the object lacks, or whose value is null, prints as an empty
                // string after "=".
                Console.WriteLine("PUMP {0}: {1}", pumpObject.ID, string.Join(", ", new[] { "NAME", "DESCRIPTION", "SPEED", "PROJECT" }.Select(name => name + "=" + (pumpObject.TryGetValue(name, out string value) ? value : ""))));
            }

            new ComosImportManager(args[0], args[1], args[2]).ProcessHandshakeImport(environment);
            foreach (Proxy proxy in Query.CreateTemporaryInstance(environment, template).Evaluate().OfType<Proxy>())
            {
                // The return value is ignored: a missing COMOS_UID import value leaves comosUid
                // null, and it prints as empty.
                proxy.TryGetImportValue("COMOS_UID", out string comosUid, out DateTime? timeStamp);
                Console.WriteLine("Proxy {0}: export status {1}", comosUid, proxy.ExportStatus);
            }

            foreach (string edit in args.Skip(5))
            {
                // With a limit of 3, "P1.SPEED=1500.5" splits into "P1", "SPEED" and "1500.5". The
                // decimal point stays inside the third part because no further split is made.
                string[] parts = edit.Split(new[] { '.', '=' }, 3);
                IExternalPrimaryKey[] key = { new ExternalPrimaryKey<string>("COMOS_UID", parts[0]) };
                // An edit missing either separator gives fewer than three parts and is skipped
                // silently. An edit is also skipped when no proxy has that COMOS_UID or the proxy
                // has no target.
                if (parts.Length == 3 && environment.GetProxyManager().TryLoadProxy(template, key, out Proxy proxy) && proxy.Target != null)
                {
                    // The text is converted to the type of the current value using the invariant
                    // culture, so "1500.5" becomes the double 1500.5 under any culture. If the
                    // property has no value yet, the text is stored as a string. Text that cannot
                    // be converted throws FormatException.
                    object current = proxy.Target.TryGetProperty(parts[1], out BaseProperty property) ? property.GetValue() : null;
                    proxy.Target.TrySetValue(parts[1], Convert.ChangeType(parts[2], current?.GetType() ?? typeof(string), CultureInfo.InvariantCulture));
                    // The property is fetched again because TrySetValue may have created it, and
                    // the first lookup would then have returned nothing.
                    proxy.Target.TryGetProperty(parts[1], out property);
                    property.Validate();
                    proxy.Target.Save();
                    Console.WriteLine("Edited {0}", edit);
                }
            }

            // The post-process batch file is passed to the export as well. The program returns 0
            // whether or not the export reported success.
            bool exported = new ComosExportManager(args[4]).ProcessExport(new InterfaceAdministration("Comos", template), args[3]);
            Console.WriteLine("Export: {0}", exported);
            return 0;
        }
    }
}
