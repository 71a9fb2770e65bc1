/*
 * Collects static helpers for proxy import and export. They locate meta proxies and proxies for
 * kernel objects, write import and export status fields, save updated references, format and parse
 * timestamps, convert loose values to typed ones and resolve external keys. Most helpers reach the
 * proxy manager through an object's environment and fall back to null, false, zero, MinValue or an
 * empty list when an input or that manager is missing. InterfaceConfiguration is shared
 * process-wide and stays null until InitializeInterfaceConfiguration runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos
{
	public static class Utilities
	{
		public static bool ImportActive = false;
		public static bool ExportActive = false;

		public static CustomInterfaceConfiguration InterfaceConfiguration;

		public static bool InitializeInterfaceConfiguration(bool enableHandshaking)
		{
			InterfaceConfiguration = new CustomInterfaceConfiguration(enableHandshaking);
			// A constructed object is not null, so this returns true whenever the constructor does
			// not throw; each call replaces the shared instance.
			return InterfaceConfiguration != null;
		}


		public static Proxy LoadProxy(BaseClass cyvivexObject, MetaProxy metaProxy = null)
		{
			if (cyvivexObject != null)
			{

				// Without an explicit meta proxy, one is chosen only when exactly one maps the
				// object's meta class; with zero or, say, two matches it stays null and the method
				// returns null.
				if (metaProxy == null)
				{
					CYVIVEXClassList<MetaProxy> metaProxies = GetMetaProxiesFromMetaClass(cyvivexObject.MetaClass);
					if (metaProxies.Count == 1)
					{
						metaProxy = metaProxies[0];
					}
				}

				if (metaProxy != null)
				{
					ProxyManager pm = cyvivexObject.Environment.GetProxyManager();
					if (pm != null)
					{
						// The cast assumes that cyvivexObject is a ContentClass; any other BaseClass
						// throws InvalidCastException.
						if (pm.TryLoadProxy(metaProxy, (CYVIVEX.Content.ContentClass)cyvivexObject, out Proxy resultProxy))
						{
							return resultProxy;
						}
					}
				}
			}
			return null;
		}

		public static CYVIVEXClassList<MetaProxy> GetMetaProxiesFromMetaClass(MetaClass cyvivexMetaClass)
		{
			CYVIVEXClassList<MetaProxy> result = new CYVIVEXClassList<MetaProxy>();
			if (cyvivexMetaClass != null)
			{
				// Runs a temporary query over the system Modul meta class, matching entries whose
				// meta-proxy meta-class attribute equals the given meta class; the attribute name
				// comes from the environment's system strings.
				Query qMetaProxies = Query.CreateTemporaryInstance(cyvivexMetaClass.Environment, cyvivexMetaClass.Environment.GetSystemMetaClass(SystemObjects.Modul));
				qMetaProxies.AddSearchCriterion<MetaClass>(GetSystemString(cyvivexMetaClass.Environment,
					SystemStrings.MetaProxyMetaClassAttributeName),
					-1, cyvivexMetaClass, QuerySearchItemOperator.Equal, false);

				CYVIVEXList<BaseClass> mpList = qMetaProxies.Evaluate();
				foreach (BaseClass bc in mpList)
				{
					// Each hit is cast to MetaProxy, so the query must yield only meta proxies; a
					// null meta class gives an empty list rather than null.
					result.Add((MetaProxy)bc);
				}
			}

			return result;
		}

		public static ProxyExportStatus SetExportCompletedStatus(Proxy proxyObject, bool conflict = false, bool error = false)
		{
			// NotQueued is also the result when the proxy or its manager is missing, so the caller
			// cannot tell that case apart from a manager result of NotQueued.
			ProxyExportStatus retVal = ProxyExportStatus.NotQueued;
			if (proxyObject != null)
			{
				ProxyManager pm = proxyObject.Environment.GetProxyManager();
				if (pm != null)
				{
					retVal = pm.SetExportCompletedStatus(proxyObject, conflict, error);
				}
			}
			return retVal;
		}

		public static bool SetImportStatus(Proxy proxyObject, ProxyImportStatus impStatus)
		{
			if (proxyObject != null)
			{
				// The enum is stored as its integer value, and the result is whether the write
				// succeeded.
				return proxyObject.TrySetValue("IMPORT_STATUS", (int)impStatus);
			}
			return false;
		}
		
		public static bool SetExportStatus(Proxy proxyObject, ProxyExportStatus expStatus)
		{
			if (proxyObject != null)
			{
				return proxyObject.TrySetValue("EXPORT_STATUS", (int)expStatus);
			}
			return false;
		}

		public static int SetExportTargetHash(Proxy proxyObject)
		{
			if (proxyObject != null)
			{
				// The return is the EXPORT_HASH value read back after the write, not the computed
				// hash itself; a null proxy gives 0.
				proxyObject.TrySetValue("EXPORT_HASH", proxyObject.CalculateExportTargetHashCode());
				return proxyObject.EXPORT_HASH;
			}
			return 0;
		}
		
		public static Proxy GetReferencedProxy(Proxy proxyObj, string propName, bool import = false)
		{
			if (proxyObj != null && !string.IsNullOrWhiteSpace(propName))
			{
				// The timestamp is discarded, and a null proxy, a blank property name or a failed
				// lookup all give null.
				if (proxyObj.TryGetReferencedProxy(propName, import, out Proxy resProxy,out DateTime? propertyTimeStamp, true))
				{
					return resProxy;
				}
			}
			return null;
		}

		public static int ProcessUpdatedReferences(CYVIVEXClassList<Proxy> updatedProxies, bool save = true)
		{
			if (updatedProxies != null && updatedProxies.Count > 0)
			{
				// All relations have been updated. Now save every target object and all proxies.
				foreach (Proxy p in updatedProxies)
				{
					// Targets are saved one by one before the proxies are saved in a single
					// SaveAllItems call; proxies without a target are skipped here but are still
					// saved and counted.
					if (p.Target != null)
					{
						p.Target.Save();
					}
				}
				updatedProxies.SaveAllItems();
				return updatedProxies.Count;
			}
			return 0;
		}

		public static CYVIVEXClassList<Proxy> GetProxyObjectsForExport(MetaProxy metaProxy, ProxyExportStatus expStatus = ProxyExportStatus.Undefined)
		{
			// Created up front, so a null meta proxy or a missing manager returns an empty list
			// rather than null.
			CYVIVEXClassList<Proxy> resultList = new CYVIVEXClassList<Proxy>();
			if (metaProxy != null)
			{
				ProxyManager pm = metaProxy.Environment.GetProxyManager();
				if (pm != null)
				{
					if (expStatus != ProxyExportStatus.Undefined)	// Filtert die Proxys auf den Exportstatus
					{
						Scanner.ProxyByExportStatusScanner scanner = new Scanner.ProxyByExportStatusScanner(metaProxy, expStatus);
						resultList.AddRange(scanner.Scan());
					}
					else	// undefiniert soll hier alle Proxys mit einem Exportstatus > NotActive zurückliefern
					{
						Scanner.ProxyExportScanner proxyExportScanner = new Scanner.ProxyExportScanner(metaProxy);
						resultList.AddRange(proxyExportScanner.Scan());
					}
				}
			}
			return resultList;
		}

		/// <summary>
		/// The TimeStamp format has to be YYYY-MM-DDTHH:mm:ssZ. <para />
		/// Example: 2015-09-21T12:08:56Z
		/// </summary>
		/// <param name="cyvivexObject"></param>
		/// <returns></returns>
		public static string GetLastChangeTimeStamp(BaseClass cyvivexObject)
		{
			if (cyvivexObject != null)
			{
				return ConvertToComosTimeStampFormat(cyvivexObject.UpdateTimeStamp);
			}
			// A null object still yields a formatted string, built from DateTime.MinValue.
			return ConvertToComosTimeStampFormat(DateTime.MinValue);
		}

		public static string GetLastChangeLoginName(BaseClass cyvivexObject)
		{
			if (cyvivexObject != null)
			{
				if (cyvivexObject.UpdateSession != null)
				{
					if (cyvivexObject.UpdateSession.Login != null)
					{
						return cyvivexObject.UpdateSession.Login.Name;
					}
				}
				// The update session's login wins. The creation session's login is used only when
				// the update session or its login is missing, and "unknown" when both are missing.
				if (cyvivexObject.CreateSession != null)
				{
					if (cyvivexObject.CreateSession.Login != null)
					{
						return cyvivexObject.CreateSession.Login.Name;
					}
				}
			}
			return "unknown";
		}


		public static DateTime GetInterfaceTimeStamp(Proxy proxyObject, MetaProxyProperty proxyProperty, bool import = false)
		{
			if (proxyObject != null)
			{
				if (proxyProperty != null)
				{
					object tmp = null;
					DateTime? ts;
					bool b;
					if (!import)
					{
						b = proxyObject.TryGetExportValue<object>(proxyProperty.Name, out tmp, out ts);
					}
					else
					{
						b = proxyObject.TryGetImportValue<object>(proxyProperty.Name, out tmp, out ts);
					}
					// Only a successful read that carries a timestamp counts; the value itself is
					// ignored, and anything else gives DateTime.MinValue.
					if (b && ts.HasValue)
					{
						return ts.Value;
					}
				}
			}

			return DateTime.MinValue;
		}

		public static bool TryGetValidationInformation(Proxy proxyObject, ProxyPropertyImportInformation proxyPropertyImportInformation, out DateTime? validationTS, out string validationUser)
		{
			validationTS = null;
			validationUser = null;
			if (proxyObject != null && proxyObject.Target != null && proxyPropertyImportInformation != null)
			{
				if (proxyObject.Target.TryGetProperty(proxyPropertyImportInformation.TargetPropertyname, out BaseProperty prop))
				{
					validationTS = prop.ValidationTimeStamp;
					// Returns true as soon as the target has the property, even when it has no
					// validation timestamp or login, so both outputs can still be null.
					validationUser = prop.ValidationLogin?.Name;
					return true;
				}
			}
			return false;
		}

		public static DateTime GetDateTimeFromTimeStamp(string timeStamp)
		{
			// Parses with the current culture; a string ending in Z comes back converted to local
			// time, and unparsable text gives DateTime.MinValue.
			if (DateTime.TryParse(timeStamp, out DateTime dt))
			{
				return dt;
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// The TimeStamp format has to be YYYY-MM-DDTHH:mm:ssZ. <para />
		/// Example: 2015-09-21T12:08:56Z
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ConvertToComosTimeStampFormat(DateTime dt)
		{
			// Local and unspecified values are shifted to UTC and UTC values are kept, so 14:08:56
			// local time in a UTC+2 zone is written with the time 12:08:56; the T and the Z are
			// copied literally.
			return dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
		}

		public static T ConvertTo<T>(object value)
		{
			// The first branch whose type T can take runs, so for object the string wins.
			object result = default(T);
			// A null value, or one whose ToString is empty, yields default(T) without any parsing.
			if (value != null)
			{
				if (value.ToString() != "")
				{
					if (typeof(T).IsAssignableFrom(typeof(string)))
					{
						result = value.ToString();
					}
					else if (typeof(T).IsAssignableFrom(typeof(GeoInformation)))
					{
						GeoInformation geoInfo = null;
						if (GeoInformation.TryParse(value.ToString(), out geoInfo))
						{
							result = geoInfo;
						}

					}
					else if (typeof(T).IsAssignableFrom(typeof(double)))
					{
						double dbl = 0.0;
						// Parses with the invariant culture and allows thousands separators, so
						// "1,234.5" gives 1234.5; text that fails to parse leaves default(T).
						if (double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out dbl))
						{
							result = dbl;
						}
					}
					else if (typeof(T).IsAssignableFrom(typeof(int)))
					{
						int i = 0;
						if (int.TryParse(value.ToString(), out i))
						{
							result = i;
						}
					}

					else if (typeof(T).IsAssignableFrom(typeof(bool)))
					{
						bool b = false;
						if (value != null)
						{
							if (bool.TryParse(value.ToString(), out b))
							{
								result = b;
							}
							else if (value is string && value != null)
							{
								string tmp = (string)value;
								// When bool.TryParse fails, a string falls back to a loose match:
								// "1" and "-1" give true, while other text such as "yes" gives
								// false rather than default.
								result = tmp.Equals("1") || value.Equals("-1") || tmp.ToUpper().Equals("TRUE");
							}
						}
					}
				}
			}

			if (result is T)
			{
				return (T)result;
			}
			return default(T);
		}

		public static string GetSystemString(CYVIVEXEnvironment environment, SystemStrings stringID)
		{
			if (environment != null)
			{
				string str;
				if (environment.TryGetSystemString(stringID,out str))
				{
					return str;
				}
			}
			return null;
		}

		public static MetaProxyProperty GetProxyPropertyByComosXmlName(string comosXmlName, MetaProxy metaProxy)
		{
			// Import properties are searched before export ones, and the first property whose
			// external key equals comosXmlName exactly, case included, wins.
			if (metaProxy != null && !string.IsNullOrEmpty(comosXmlName))
			{
				CYVIVEXClassList<MetaProxyProperty> allProps = new CYVIVEXClassList<MetaProxyProperty>();
				allProps.AddRange(metaProxy.ImportMetaProxyProperties());
				allProps.AddRange(metaProxy.ExportMetaProxyProperties());
				foreach (MetaProxyProperty mpp in allProps)
				{
					string tmp;

					if (TryGetExternalKey(metaProxy, mpp, out tmp))
					{
						if (tmp.Equals(comosXmlName))
						{
							return mpp;
						}
					}
				}
			}
			return null;
		}

		public static bool TryGetExternalKey(MetaProxy mProxy, MetaProxyProperty mProp, out string externalKey)
		{
			// Have to get this information in this order! MetaProxyProperty first, then try Metaproxy
			externalKey = null;
			string extKeyTmp;
			//get COMOS attribute name from meta proxy property
			if (mProp != null && mProp.TryGetValue(ComosPlugin.ExternalKeyName, out extKeyTmp))
			{
				// A whitespace-only value on the property does not count, so the relation is tried
				// next.
				if (!string.IsNullOrWhiteSpace(extKeyTmp))
				{
					externalKey = extKeyTmp;
					return true;
				}
			}
			// if it was not there, retrieve it from the appropriate relation
			if (mProxy != null)
			{
				BaseProperty relProp = mProxy.GetRelationalProperty("SYSREL_METAPROXY_PROPERTY", mProp, ComosPlugin.ExternalKeyName, true);
				if (relProp != null)
				{
					object tmpExternalKey = relProp.GetValue();
					if (tmpExternalKey != null && tmpExternalKey is string)
					{
						externalKey = (string)tmpExternalKey;
						return (!string.IsNullOrEmpty(externalKey));
					}
				}
			}
			return false;
		}
	}
}
