/*
 * Builds an XML export document for a meta proxy's proxies, then saves those proxies once the base
 * class has written the file. ProcessExport resets hasExported and runs the base loop, which calls
 * ExportData and then PersistExportedProxies for each meta proxy, and it starts a batch file when
 * that loop succeeds. ExportData scans the candidate proxies and refreshes each from its target
 * object. Each changed proxy goes through WriteProxyInformationToXml, which picks the Data or
 * Trash section with DetermineExportNode and writes the object attributes and then the property
 * elements. Written proxies wait in m_exportedProxies until the file exists, while every other
 * scanned proxy is saved straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Export
{
  /// <summary>
  /// Per-run state is shared between ExportData, PersistExportedProxies and ProcessExport through
  /// m_exportedProxies and hasExported, so these calls must run in the order the base loop uses.
  /// </summary>
  public class ComosExportManager : FileBasedExportManager
  {
    /// <summary>
    /// Get/set the export status for all proxies to exporte
    /// </summary>
    public ProxyExportStatus ProxyExportStatus { get; set; } = ProxyExportStatus.Unknown;

    // proxies which sucessfully exported the xml data
    private List<Proxy> m_exportedProxies = new List<Proxy>();
    /// <summary>
    /// Set to true at the start of ProcessExport and cleared by ExportData when a scan finds no
    /// proxy at all; ProcessExport returns it after a successful loop.
    /// </summary>
    private bool hasExported = true;

    public ComosExportManager(string exportDataFolder)
        : base(exportDataFolder, "", "")
    {
      // XmlNSManager is reached through the type, so it is a shared static member and each new
      // manager replaces it. SaveXmlExport later copies every namespace in its scope onto the
      // export root.
      BaseManager.XmlNSManager = new ImportExportXmlNamespaceManager(new NameTable());
      LogTitle = "Comos export";
    }

    /// <summary>
    /// Process the export and execute the batch file if the export succeeded.
    /// </summary>
    /// <param name="interfaceAdmin"></param>
    /// <param name="postProcessBatchFile">Batch file to run if export succeeded</param>
    /// <returns></returns>
    public bool ProcessExport(InterfaceAdministration interfaceAdmin, string postProcessBatchFile)
    {
      // Reset here so that an empty scan from an earlier run does not carry over into this result.
      hasExported = true;
      if (this.ProcessExport(interfaceAdmin))
      {
        // The batch file runs only after the whole export loop returned true and only if the file
        // exists. It also runs when nothing was exported, and its completion is not awaited.
        if (!string.IsNullOrEmpty(postProcessBatchFile) && File.Exists(postProcessBatchFile))
        {
          // Process.Start can return null when no new process is started, hence the
          // null-conditional. Dispose only releases the handle; the batch itself keeps running.
          System.Diagnostics.Process.Start(postProcessBatchFile)?.Dispose();
          CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ExportStarted), "CUSTOMIZING");
        }

        // A run whose scan returned zero proxies still succeeds in the base loop, yet it reports
        // false here because ExportData cleared hasExported.
        return hasExported;
      }

      return false;
    }


    #region implementation for export

    /// <summary>
    /// Returns false with a null document when the interface configuration cannot be initialized.
    /// Otherwise each proxy that reaches the write-success or unchanged branch sets allExported to
    /// true, and a proxy that fails leaves it as it was.
    /// </summary>
    public override bool ExportData(MetaProxy metaProxy, out XmlDocument exportDocument)
    {
      bool allExported = false;

      exportDocument = null;

      if (Utilities.InitializeInterfaceConfiguration(false))
      {
        // ExportActive stays true while proxies are scanned and written, and it is set back to
        // false just before returning.
        Utilities.ExportActive = true;

        // One document collects every proxy of this meta proxy, with a Data child and a Trash
        // child under its root.
        ExportXmlStruct exportXml = new ExportXmlStruct("CyvivexExport");


        // ScanExportProxies replaces a null result with an empty list, so the else branch below is
        // reached with zero proxies.
        CYVIVEXClassList<Proxy> proxies = this.ScanExportProxies(metaProxy);
        if (proxies != null && proxies.Count > 0)
        {
          foreach (Proxy proxy in proxies)
          {
            //-----------------------------
            // some cleanup before processing
            // Repeat failed export try
            if (proxy.ExportStatus == ProxyExportStatus.ExportFailed || proxy.ExportStatus == ProxyExportStatus.Completed || proxy.ExportStatus == ProxyExportStatus.ExportRestart)
            {
              CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Proxy in status {0} => Forced to {1}", proxy.ExportStatus.ToString(), ProxyExportStatus.NotExported.ToString()), "CUSTOMIZING");
              // Proxies left failed, completed or in restart from an earlier run are put back to
              // NotExported before they are queued again.
              Utilities.SetExportStatus(proxy, ProxyExportStatus.NotExported);
            }

            //------------------------------
            // export now
            if (this.QueueForProxyExport(proxy))
            {
              CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Export: Update {0}", proxy.ID), "CUSTOMIZING");

              // This is the hash from before UpdateProxyFromObject runs. The proxy is written only
              // if the recalculated hash differs: an old hash of 17 and a new hash of 17 means no
              // write, and that still counts as success.
              int oldHash = proxy.EXPORT_HASH;
              ProxyExportInformation exportInfo;

                  // On failure exportInfo carries the error code that is logged in the else
                  // branch.
                  if (this.UpdateProxyFromObject(proxy, out exportInfo))
              {
                // A proxy not marked for deletion always continues. A deleted proxy continues only
                // if its EXTERNAL_EXPORT_TS is not DateTime.MinValue and ImportDeleted is false;
                // otherwise it is only saved below.
                if (!proxy.ExportDeleted || (proxy.ExportDeleted && proxy.EXTERNAL_EXPORT_TS != DateTime.MinValue && !proxy.ImportDeleted))
                {              
                  CYVIVEXClassList<Proxy> relatedProxies = null;
                  if (oldHash != proxy.CalculateExportTargetHashCode())
                  {
                    if (this.WriteProxyInformationToXml(proxy, metaProxy, exportXml))
                    {
                      // The completion status follows exportInfo.Status from the refresh. The
                      // helper always returns true, so a successfully written proxy sets
                      // allExported to true.
                      allExported = this.SetProxySetExportCompletedStatus(proxy, relatedProxies, exportInfo);
                      // Held back from the save below; PersistExportedProxies saves it only after
                      // the file has been written.
                      m_exportedProxies.Add(proxy);
                    }
                    else
                    {
                      // A proxy that could not be written is set back to NotExported and then
                      // saved by the save step below, because it is not in m_exportedProxies.
                      proxy.ExportStatus = ProxyExportStatus.NotExported;
                    }
                  }
                  else
                  {
                    // An unchanged proxy needs no export, which is no failure.
                    allExported = true;
                  }
                }
              }
              else
              {
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("{0} - {1}", CustomMessages.UpdateToCyvivexFailed, exportInfo.ErrorCode.ToString()), "CUSTOMIZING");
              }
            }
            else
            {
              CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("{0}", CustomMessages.QueueForExportFailed), "CUSTOMIZING");
            }

            // Every scanned proxy is saved, also the ones skipped or failed, so status changes
            // made above persist; exported ones wait in m_exportedProxies until the file is written.
            if (!proxy.IsSaved() && !m_exportedProxies.Contains(proxy))
            {
              proxy.Save();
            }
          }

          // send export data to file
          if (exportXml.ContainsData())
          {
            // exportDocument stays null when neither Data nor Trash received a child, and the base
            // loop takes that as nothing to write.
            exportDocument = exportXml.Document;
          }
        }
        else
        {
          // no proxies found for export. Not even an existing handshake file
          if (proxies != null && proxies.Count == 0)
          {
            // This empty-scan case is the only place that clears the flag ProcessExport returns.
            // It also means the batch file still starts while ProcessExport reports false.
            hasExported = false;
          }
          // An empty scan counts as a successful export.
          allExported = true;
        }

      }
      Utilities.ExportActive = false;
      return allExported;
    }

    /// <summary>
    /// The base loop calls this only after ExportData and SaveXmlExport both succeed. It saves each
    /// held proxy that is not already saved, then empties the list so the next meta proxy starts
    /// from nothing.
    /// </summary>
    public override void PersistExportedProxies()
    {
      if (m_exportedProxies == null)
      {
        return;
      }

      foreach (Proxy proxy in m_exportedProxies)
      {
        if (!proxy.IsSaved())
        {
          proxy.Save();
        }
      }
      m_exportedProxies.Clear();
    }


    /// <summary>
    /// Passes "completed" when the refresh reported Completed and "failed" when it reported
    /// ExportFailed; any other status passes false for both. The method always returns true.
    /// </summary>
    private bool SetProxySetExportCompletedStatus(Proxy proxy, CYVIVEXClassList<Proxy> relatedProxies, ProxyExportInformation exportInfo)
    {
      Utilities.SetExportCompletedStatus(proxy, exportInfo.Status == ProxyExportStatus.Completed, exportInfo.Status == ProxyExportStatus.ExportFailed);
      return true;
    }

    /// <summary>
    /// Returns Trash for a deleted proxy and Data otherwise, but only when the comosUid import
    /// value can be read; the value itself is not checked for emptiness. Without it a warning is
    /// logged and null is returned, so WriteProxyInformationToXml writes nothing.
    /// </summary>
    private XmlElement DetermineExportNode(Proxy proxy, MetaProxy metaProxy, ExportXmlStruct xml)
    {
      string comosExternalKey;

      if (TryGetProxyPropertyValue(proxy, metaProxy, "comosUid", false, out comosExternalKey))
      {
        if (!proxy.ExportDeleted)
        {
          return xml.DataXmlElement;
        }
        else
        {
          return xml.TrashXmlElement;
        }
      }
      else
      {
        CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102003, this, MessageManager.GetMessage(CustomMessages.NoExternalKey));
        // proxies without comos uid cannot be updated properly
      }

      return null;
    }

    /// <summary>
    /// Creates one element, named by the meta proxy's external key, under the chosen section. It
    /// fills the object attributes and then, for a proxy not marked deleted, the property elements.
    /// It returns false when any of these steps cannot start.
    /// </summary>
    private bool WriteProxyInformationToXml(Proxy proxy, MetaProxy metaProxy, ExportXmlStruct xml)
    {
      if (proxy != null && metaProxy != null && xml != null)
      {
        CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Export: {0}", proxy.ID), "CUSTOMIZING");

        XmlElement dataNode = this.DetermineExportNode(proxy, metaProxy, xml);
        if (dataNode != null)
        {
          string comosExternalOwner;
          // A missing owner is only logged and the export goes on; if the owner property cannot be
          // read at all, nothing is logged.
          if (this.TryGetProxyPropertyValue(proxy, metaProxy, "ComosOwner", true, out comosExternalOwner) && String.IsNullOrEmpty(comosExternalOwner))
          {
            CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), "Owner missing", "CUSTOMIZING");
          }

          string comosExternalKey;
          XmlElement currentXmlNode;
          // Without an external key for the meta proxy no element is created and the method falls
          // through to return false.
          if (TryGetExternalKey(metaProxy, out comosExternalKey) && XmlUtilities.CreateXmlElement(dataNode, comosExternalKey, null, out currentXmlNode))
          {
            DateTime nullOrUiTs = DateTime.Now;
            if (this.ExportObjectData(proxy, metaProxy, currentXmlNode, nullOrUiTs))
            {
              if (!proxy.ExportDeleted)
              {
                bool result;
                bool vtsWritten;
                // result is true whenever vtsWritten is true, because a validation timestamp only
                // counts when its value was written as well.
                result = ExportPropertiesData(proxy, metaProxy, currentXmlNode, nullOrUiTs, out vtsWritten);
                if (vtsWritten)
                {
                  return result;
                }
                else
                {
                  // A proxy with no property carrying a validation timestamp is taken out of the
                  // document again. If that leaves Data and Trash empty, ExportData yields no
                  // document at all.
                  dataNode.RemoveChild(currentXmlNode);
                  return false; // additionally to pass the removing of the handshake xml node for changed
                }
              }
              // A deleted proxy is written with its object data only.
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Writes the object-level attributes onto the proxy element and returns true whenever both
    /// proxy and element are non-null. comosUid, projectUid and overlayUid are read as import
    /// values, and any value that cannot be read is passed on as null.
    /// </summary>
    private bool ExportObjectData(Proxy proxy, MetaProxy metaProxy, XmlElement currentXmlNode, DateTime ts)
    {
      if (proxy != null && currentXmlNode != null)
      {
        // Deleted proxies are exported with an empty cyvivexUid.
        string cyvivexID = "";
        // A deleted proxy keeps cyvivexUid empty. Otherwise the target's ID is used, or an empty
        // string when the proxy has no target.
        if (!proxy.ExportDeleted)
        {
          cyvivexID = (proxy.Target != null) ? proxy.Target.ID : "";
        }

        string lastChgUserName = Utilities.GetLastChangeLoginName(proxy.Target);
        // GetLastChangeTimeStamp already returns the Comos format.
        string lastChgTs = Utilities.GetLastChangeTimeStamp(proxy.Target).ToString();

        string comosUid;
        this.TryGetProxyPropertyValue(proxy, metaProxy, "comosUid", false, out comosUid);

        string projectUid;
        this.TryGetProxyPropertyValue(proxy, metaProxy, "projectUid", false, out projectUid);

        string overlayUid;
        this.TryGetProxyPropertyValue(proxy, metaProxy, "overlayUid", false, out overlayUid);

        string comosExternalKey;
        this.TryGetExternalKey(metaProxy, out comosExternalKey);

        XmlAttribute attribute;
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "comosUid", comosUid, out attribute);
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "cyvivexUid", cyvivexID, out attribute);
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "uts", lastChgTs, out attribute);
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "uuser", lastChgUserName, out attribute);
        // The hashCode attribute holds EXPORT_HASH as it stands after the refresh and hash check
        // in ExportData.
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "hashCode", proxy.EXPORT_HASH.ToString(), out attribute);
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "projectUid", projectUid, out attribute);
        XmlUtilities.CreateXmlAttribute(currentXmlNode, "overlayUid", overlayUid, out attribute);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Writes one element per exportable property and reports through vtsWritten whether any
    /// written value carried a validation timestamp; returns true if at least one value was written.
    /// </summary>
    private bool ExportPropertiesData(Proxy proxy, MetaProxy metaProxy, XmlElement objectXmlNode, DateTime ts, out bool vtsWritten)
    {
      vtsWritten = false;
      bool atLeastOneItemWritten = false;

      if (proxy != null && metaProxy != null)
      {
        LanguageManager dbLang = proxy.Environment.LanguageManager;

        // Only infos whose meta property is a MetaProxyProperty, whose update mode allows export
        // and whose index is below 1 get an element.
        foreach (ProxyPropertyImportInformation info in metaProxy.FullProxyImportInformation(true, true))
        {
          bool processForAutomaticExport = true;
          bool processFromAnyExternalChange = false;
          MetaProxyProperty metaProxyProperty = null;
          bool multiLanguage = false;
          if (info.MetaProperty != null && info.MetaProperty is MetaProxyProperty)
          {
            // ProxyToObject and BiDirectional always qualify. With the two flags fixed as above,
            // ObjectToProxy also qualifies and Initialize does not.
            bool processPropChanged = (info.UpdateMode == ProxyUpdateModes.ProxyToObject || info.UpdateMode == ProxyUpdateModes.BiDirectional);
            if (!processPropChanged)
            {
              processPropChanged = (processFromAnyExternalChange && info.UpdateMode == ProxyUpdateModes.Initialize) || (processForAutomaticExport && info.UpdateMode == ProxyUpdateModes.ObjectToProxy);
            }
            if (processPropChanged)
            {
              metaProxyProperty = (MetaProxyProperty)info.MetaProperty;
            }
          }

          // Index below 1 admits only 0 and negative indices, so entries at index 1 and above are
          // skipped.
          if (metaProxyProperty != null && info.Index < 1)
          {
            multiLanguage = metaProxyProperty.MultiLanguage;
            string comosExternalKey;
            // Properties without an external key get no element, and neither does comosUid,
            // because it is already written as an attribute on the object element.
            if (Utilities.TryGetExternalKey(metaProxy, metaProxyProperty, out comosExternalKey) && comosExternalKey != "comosUid")
            {
              Utilities.GetReferencedProxy(proxy, metaProxyProperty.Name, false);
              DateTime memValueTs = Utilities.GetInterfaceTimeStamp(proxy, metaProxyProperty, false); // for getting the non validated made props

              DateTime? orgValTs;
              string orgValUser;
              Utilities.TryGetValidationInformation(proxy, info, out orgValTs, out orgValUser);
              // A recorded validation user takes precedence; without one, the last user who
              // changed the target is written as uuser.
              string currentValidator = string.IsNullOrEmpty(orgValUser) ? Utilities.GetLastChangeLoginName(proxy.Target) : orgValUser;

              string comosChgTs = Utilities.ConvertToComosTimeStampFormat(memValueTs);

              // When no validation timestamp exists, comosValTs stays null: no vts attribute is
              // written and this property cannot set vtsWritten.
              string comosValTs = null;
              if (orgValTs != null)
              {
                comosValTs = Utilities.ConvertToComosTimeStampFormat((DateTime)orgValTs);
              }
              string value = null;
              bool writtenToXml = false;

              XmlElement elem;
              XmlElement propertyElement;
              // The property element is created before any value is known. If no value follows,
              // RemoveAll strips its attributes and children, but the empty element itself stays
              // under the object element.
              if (XmlUtilities.CreateXmlElement(objectXmlNode, comosExternalKey, null, out propertyElement))
              {
                XmlAttribute attribute;
                XmlUtilities.CreateXmlAttribute(propertyElement, "uts", comosChgTs, out attribute);
                XmlUtilities.CreateXmlAttribute(propertyElement, "uuser", currentValidator, out attribute);
                if (comosValTs != null)
                {
                  XmlUtilities.CreateXmlAttribute(propertyElement, "vts", comosValTs, out attribute);
                }

                // check if it is NULL at CYVIVEX and not at comos
                bool valueNullInCyvivex = true;
                // The CYVIVEX-side null check stops stale non-string values from being exported for
                // properties emptied in CYVIVEX; string types skip this check.
                BaseProperty targetPropertyRel = proxy.MetaClass.GetRelationalProperty("SYSREL_METAPROXY_PROPERTY", metaProxyProperty, "TARGET_PROPERTYNAME", true);
                BaseProperty targetProperty;
                // If the related target property cannot be resolved, valueNullInCyvivex stays
                // true, so Boolean, Decimal, Integer, GeoInformation and TimeStamp values are not
                // exported.
                if (targetPropertyRel != null && targetPropertyRel.LinkedObject != null && proxy.Target.TryGetProperty(targetPropertyRel.LinkedObject.Name, out targetProperty))
                {
                  valueNullInCyvivex = targetProperty.IsNull();
                }

                if (multiLanguage)
                {
                  foreach (Language lang in dbLang.Languages)
                  {
                    // Each language is queried with its OrderID as the index. Every changed value
                    // becomes its own value element tagged with the language name, its LCID and
                    // the property type. The null check above is not applied here.
                    if (this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, lang.OrderID, out value, out orgValTs) == true)
                    {
                      if (XmlUtilities.CreateXmlElement(propertyElement, "value", value, out elem))
                      {
                        XmlUtilities.CreateXmlAttribute(elem, "lang", lang.Name, out attribute);
                        string lcid = GetLcidCode(lang);
                        XmlUtilities.CreateXmlAttribute(elem, "lcid", lcid, out attribute);
                        XmlUtilities.CreateXmlAttribute(elem, "t", metaProxyProperty.PropertyType.ToString(), out attribute);
                        writtenToXml = true;
                      }
                    }
                  }

                  if (!writtenToXml)
                  {
                    propertyElement.RemoveAll();
                  }
                }
                else
                {
                  // Single-language values are always read with index -1.
                  int idx = -1;
                  switch (metaProxyProperty.PropertyType)
                  {
                    case PropertyTypes.Boolean:
                      bool bln;
                      if (!valueNullInCyvivex && this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out bln, out orgValTs))
                      {
                        value = bln.ToString();
                        writtenToXml = true;
                      }
                      break;
                    case PropertyTypes.Decimal:
                      double dec;
                      if (!valueNullInCyvivex && this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out dec, out orgValTs))
                      {
                        // Invariant culture keeps the decimal point independent of machine
                        // settings: 3.5 is written as "3.5", never "3,5".
                        value = dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        writtenToXml = true;
                      }
                      break;
                    case PropertyTypes.Integer:
                      int iVal;
                      if (!valueNullInCyvivex && this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out iVal, out orgValTs))
                      {
                        value = iVal.ToString();
                        writtenToXml = true;
                      }
                      break;
                    case PropertyTypes.GeoInformation:
                      GeoInformation geoVal;
                      if (!valueNullInCyvivex && this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out geoVal, out orgValTs))
                      {
                        value = geoVal.ToString();
                        writtenToXml = true;
                      }
                      break;
                    case PropertyTypes.TimeStamp:
                      DateTime dt;
                      // A DateTime.MinValue timestamp counts as no value and is not exported.
                      if (!valueNullInCyvivex && this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out dt, out orgValTs) && dt != DateTime.MinValue)
                      {
                        value = Utilities.ConvertToComosTimeStampFormat(dt);
                        writtenToXml = true;
                      }
                      break;
                    case PropertyTypes.DisplayValue:
                    case PropertyTypes.HyperLink:
                    case PropertyTypes.String:
                    case PropertyTypes.FilePath:
                    case PropertyTypes.FileLink:
                      // These text-like types skip the null check, so they are exported whenever a
                      // changed value can be read.
                      if (this.TryGetChangedTValueforExport(proxy, metaProxyProperty.Name, idx, out value, out orgValTs))
                      {
                        writtenToXml = true;
                      }
                      break;
                  }

                  if (writtenToXml)
                  {
                    // Exactly one value element is written, carrying the property type in its "t"
                    // attribute.
                    XmlUtilities.CreateXmlElement(propertyElement, "value", value, out elem);
                    XmlUtilities.CreateXmlAttribute(elem, "t", metaProxyProperty.PropertyType.ToString(), out attribute);
                  }
                  else
                  {
                    propertyElement.RemoveAll();
                  }
                }
              }

              // Once true it stays true; properties that write nothing leave it unchanged. A vts
              // counts only where the value kept it, since RemoveAll drops it with the value.
              if (writtenToXml && !atLeastOneItemWritten) atLeastOneItemWritten = writtenToXml;
              if (writtenToXml && comosValTs != null) vtsWritten = true;
            }
          }
        }
      }

      return atLeastOneItemWritten;
    }

    /// <summary>
    /// Maps the language name to a specific culture and returns its LCID as a decimal string; a
    /// null language gives an empty string. CreateSpecificCulture throws for a name it does not
    /// know.
    /// </summary>
    private string GetLcidCode(Language lang)
    {
      string lcid = string.Empty;

      if (lang != null)
      {
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CreateSpecificCulture(lang.Name);

        lcid = ci.LCID.ToString();
      }

      return lcid;
    }

    private bool UpdateRelations(Proxy proxy, out CYVIVEXClassList<Proxy> relatedProxies)
    {
      relatedProxies = null;
      return true;
    }

    /// <summary>
    /// Maps the external XML name to a meta proxy property, then reads it as a string: the export
    /// value when export is true, the import value otherwise. Returns false for a null proxy, an
    /// unmapped name or a failed read.
    /// </summary>
    private bool TryGetProxyPropertyValue(Proxy proxy, MetaProxy mProxy, string externalName, bool export, out string proxyValue)
    {
      proxyValue = null;
      if (proxy != null)
      {
        MetaProxyProperty metaProxyProperty = Utilities.GetProxyPropertyByComosXmlName(externalName, mProxy);
        if (metaProxyProperty != null)
        {
          DateTime? orgValueTs;
          if (export)
          {
            return proxy.TryGetExportValue<string>(metaProxyProperty.Name, out proxyValue, out orgValueTs);
          }
          else
          {
            return proxy.TryGetImportValue<string>(metaProxyProperty.Name, out proxyValue, out orgValueTs);
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Joins the proxies matching the ProxyExportStatus filter (Unknown unless it is set) with
    /// those in ImportDeleted status, through AddRangeUnique. The result is never null.
    /// </summary>
    private CYVIVEXClassList<Proxy> ScanExportProxies(MetaProxy metaProxy)
    {
      CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Scan {0} ( {1} ) for objects to be exported", metaProxy.Name, metaProxy.ID), "CUSTOMIZING");

      CYVIVEXClassList<Proxy> proxies = Utilities.GetProxyObjectsForExport(metaProxy, ProxyExportStatus);

      if (proxies == null)
      {
        proxies = new CYVIVEXClassList<Proxy>();
      }

      // get all deleted proxies
      CYVIVEXClassList<Proxy> deletedProxies = Utilities.GetProxyObjectsForExport(metaProxy, ProxyExportStatus.ImportDeleted);
      if (deletedProxies != null)
      {
        proxies.AddRangeUnique(deletedProxies);
      }

      return proxies;
    }

    /// <summary>
    /// try get changed value for export. if there no changed value defined the default or stored value is returned
    /// </summary>
    /// <typeparam name="T">expected type</typeparam>
    /// <param name="proxy">proxy to get the values from</param>
    /// <param name="propertyName">name of the property to get the valuefrom</param>
    /// <param name="index">index for multivalue properties</param>
    /// <param name="value">value to export</param>
    /// <param name="timeStamp">timestamp of changed or stored value</param>
    /// <returns>true if value was retrieved successfully. otherwise false</returns>
    private bool TryGetChangedTValueforExport<T>(Proxy proxy, string propertyName, int index, out T value, out DateTime? timeStamp)
    {
      bool bRetVal = false;

      // value stays default(T) unless the read succeeds, so a failed read yields false for bool
      // and 0 for int. timeStamp is whatever TryGetExportValue assigned.
      value = default(T);
      timeStamp = default(DateTime?);

      T locValue;
      if (proxy != null && propertyName != null && proxy.TryGetExportValue(propertyName, index, out locValue, out timeStamp))
      {
        bRetVal = true;
        value = locValue;
      }

      return bRetVal;
    }
    #endregion
  }
}
