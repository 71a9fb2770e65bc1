/*
 * Gives derived managers a shared base holding the data folder and the two handshake folders set
 * at construction, plus a session identifier fixed per instance. Each proxy helper follows one
 * pattern: reach the proxy manager through the proxy's environment, act on it, and return false
 * when the proxy or the manager is missing. Derived classes must supply LogTypeID.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
namespace CYVIVEX.Interface.Module.Comos
{
	public abstract class BaseManager
	{
		protected string HandshakeDataFolderExport { get; set; } = string.Empty;
		protected string DataFolder { get; set; } = string.Empty;
		protected string HandshakeDataFolderImport { get; set; } = string.Empty;
		protected string SessionID = Guid.NewGuid().ToString();
		protected string LogTitle = "Cyvivex interface";

		protected abstract string LogTypeID { get; }

		protected static System.Xml.XmlNamespaceManager XmlNSManager { get; set; }

		public BaseManager(string dataFolder, string exportHandshakeFolder, string importHandshakeFolder)
		{
			this.DataFolder = dataFolder;
			this.HandshakeDataFolderExport = exportHandshakeFolder;
			this.HandshakeDataFolderImport = importHandshakeFolder;
		}

		public string HandshakeFileName
		{
			get
			{
				// Each read builds a new path in the export handshake folder, joined with a
				// backslash, from the per-instance SessionID and a fresh GUID, so two reads give
				// different names. Keep the value if it is needed twice.
				return string.Format("{0}\\{1}_{2}.xml", HandshakeDataFolderExport, SessionID, Guid.NewGuid().ToString());
			}
		}

		public bool TryGetExternalKey(BaseClass cyvivexObject, out string externalKey)
		{
			externalKey = null; // initialize
			if (cyvivexObject != null)
			{
				return cyvivexObject.TryGetValue(ComosPlugin.ExternalKeyName, out externalKey);
			}
			return false;
		}

		public bool QueueForProxyImport(Proxy proxy)
		{
			if (proxy != null)
			{
				ProxyManager pm = proxy.Environment.GetProxyManager();
				if (pm != null)
				{
					List<Proxy> importProxies = new List<Proxy>() { proxy };
					return pm.QueueForImport(importProxies);
				}
			}
			return false;
		}
		public bool QueueForProxyExport(Proxy proxy)
		{
			if (proxy != null)
			{
				ProxyManager pm = proxy.Environment.GetProxyManager();
				if (pm != null)
				{
					List<Proxy> importProxies = new List<Proxy>() { proxy };
					return pm.QueueForExport(importProxies);
				}
			}
			return false;
		}


		public bool UpdateProxyFromObject(Proxy proxy, out ProxyExportInformation info)
		{
			info = null;
			if (proxy != null)
			{
				ProxyManager pm = proxy.Environment.GetProxyManager();
				if (pm != null)
				{
					// Returns true once a proxy manager is found, whatever info then holds, so
					// callers must check info themselves.
					info = pm.UpdateCyvivexToProxy(proxy);
					return true;
				}
			}
			return false;
		}
	}
}
