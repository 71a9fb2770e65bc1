/*
 * Declares the plugin class, exported through MEF with its identifying metadata, and holds the
 * property name under which external keys are stored.
 */
using System.ComponentModel.Composition;
using CYVIVEX.Interface;
using CYVIVEX.Injection;

namespace CYVIVEX.Interface.Module.Comos
{
    [Export (typeof (ICyvivexPlugin))]
    [ExportMetadata ("ID", "7CFA8349-20D8-410E-BF2C-BBF0785C3200")]
    [ExportMetadata ("Type", typeof (ComosPlugin))]
    [ExportMetadata ("Name", "CYVIVEX.Interface.Module.Comos")]
    [ExportMetadata ("Description", "Library for importing and exporting from and to Comos.")]
	[ExportMetadata ("Version", 2)]
	[ExportMetadata ("Company", "Fentalin GmbH")]
    [ExportMetadata ("MinimumKernelVersion", "2.6.3.0.6")]
    public class ComosPlugin : ICyvivexPlugin
    {
        /// <summary>
        /// Both TryGetExternalKey methods read this name, so changing it switches which property
        /// they use.
        /// </summary>
        internal static string ExternalKeyName { get; set; } = "EXTERNAL_KEY";
    }
}
