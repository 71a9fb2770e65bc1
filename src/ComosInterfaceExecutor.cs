/*
 * Runs an import driven by four configuration attributes. It first checks that the Attributes
 * dictionary holds all four keys; if not, it logs a warning and returns null. Otherwise it hands
 * the three folder paths to ComosImportManager, runs ProcessImport with the post-process batch
 * file, and returns the resulting update records as base-type entries. Attributes must be assigned
 * before Execute is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using CYVIVEX.Interface.Module.Comos.Import;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos
{
	/// <summary>
	/// Interfaceexecutor zur Einbindung von COMOS als Interfacekomponente.
	/// Diese verwendet die im Interfacemanagement konfigurierten Attribute 
	/// "importDataFolder", "exportHandshakeFolder", "importHandshakeFolder" und "postProcessBatchFile".
	/// importDataFolder, exportHandshakeFolder und importHandshakeFolder geben den Pfad für das Abholen bzw. Ablegen der Comosfiles und zum Daten-Handshake an. 
	/// </summary>
	public class ComosInterfaceExecutor : InterfaceExecutionBase, IExtendedInterfaceExecutor
	{
		public static readonly string ImportDataFolder = "importDataFolder";
		public static readonly string ExportHandshakeFolder = "exportHandshakeFolder";
		public static readonly string ImportHandshakeFolder = "importHandshakeFolder";
		public static readonly string PostProcessBatchFile = "postProcessBatchFile";
		/// <summary>
		/// Stays null until the Attributes setter is called, because the constructor does not
		/// create it.
		/// </summary>
		Dictionary<string, object> m_Attributes;

		/// <summary>
		/// Dictionary for Attributes 
		/// </summary>
		public Dictionary<string, object> Attributes
		{
			get
			{
				return m_Attributes;
			}
			set
			{
				m_Attributes = value;
			}
		}

		public ComosInterfaceExecutor(CYVIVEXEnvironment environment)
			: base(environment)
		{

		}

		private bool HasValidAttributes()
		{
			bool retVal = true;
			StringBuilder sb = new StringBuilder();
			if (Attributes == null)
			{
				sb.Append("Attributes dictionary is null!");
				CYVIVEXKernel.LogWarning(MethodInfo.GetCurrentMethod(),
					102010, this, sb.ToString());
				return false;
			}
			// Only key presence is checked, not the values. Missing keys are appended in order;
			// for example, with only importDataFolder and postProcessBatchFile absent, the warning
			// ends "Set: importDataFolder, postProcessBatchFile.".
			sb.Append("InterfaceAdministration does not provide valid values for the Attributes dictionary. Set: ");
			if (!Attributes.ContainsKey(ImportDataFolder))
			{
				sb.Append(ImportDataFolder + ", ");
				retVal = false;
			}
			if (!Attributes.ContainsKey(ExportHandshakeFolder))
			{
				sb.Append(ExportHandshakeFolder + ", ");
				retVal = false;
			}
			if (!Attributes.ContainsKey(ImportHandshakeFolder))
			{
				sb.Append(ImportHandshakeFolder + ", ");
				retVal = false;
			}
			if (!Attributes.ContainsKey(PostProcessBatchFile))
			{
				sb.Append(PostProcessBatchFile + ".");
				retVal = false;
			}
			if (!retVal)
			{
				CYVIVEXKernel.LogWarning(MethodInfo.GetCurrentMethod(),
					102011, this, sb.ToString());
			}
			return retVal;
		}

		public override IList<ProxyUpdateInformationBase> Execute()
		{
			if (HasValidAttributes())
			{
				// The casts need each of these values to be a string or null; any other type
				// throws InvalidCastException here.
				ComosImportManager importManager = new ComosImportManager(
					(string)Attributes[ImportDataFolder],
					(string)Attributes[ExportHandshakeFolder],
					(string)Attributes[ImportHandshakeFolder]
					);
				importManager.ProcessImport(Environment, (string)Attributes[PostProcessBatchFile], out List<ProxyUpdateInformation> updResult);
				List<ProxyUpdateInformationBase> updInfos = new List<ProxyUpdateInformationBase>();
				// Copies each entry into a list of the base type, because an IList of the derived
				// type cannot be returned as an IList of the base type.
				foreach(ProxyUpdateInformation pi in updResult)
                {
					updInfos.Add(pi);
                }
				return updInfos;
			}
			else
			{
				CYVIVEXKernel.LogWarning(MethodInfo.GetCurrentMethod(),
					102012, this, "Provided Attributes are invalid. Cannot execute.");
			}
			// Null, not an empty list, tells the caller that the attributes were invalid.
			return null;
		}

		/// <summary>
		/// Supplies no proxy scanner for any meta proxy.
		/// </summary>
		protected override Scanner.IProxyScanner GetProxyScannerInstance(MetaProxy metaProxy)
		{
			return null;
		}
	}
}
