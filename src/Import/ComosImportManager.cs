/*
 * Imports objects from exported XML into proxies and writes each node's outcome to handshake XML.
 * Each node is matched to meta proxies by a query on its element name. For each match, a proxy is
 * loaded by the node's cyvivexUid, or else by its comosUid. Create nodes pass through
 * SetComosUidToProxy and ProcessProxyUpdate (collect, validate and write values), then save,
 * QueueProxyForImport and UpdateProxyToCyvivex. Delete nodes are marked deleted before the same
 * queue and update steps, and Ack/Nak handshake nodes set the export status. ImportValueValidator
 * is consulted for every queued value, so it must be set before importing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.XPath;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Import
{
    /// <summary>
    /// Supplies the XPath for each import action and the handling of single create, delete and
    /// handshake nodes by overriding XMLImportManager members. It also offers a ProcessImport
    /// overload that runs a batch file afterwards.
    /// </summary>
    public class ComosImportManager : XMLImportManager
    {
        /// <summary>
        /// Sentinel compared with CalculateExportTargetHashCode in UpdateProxyToCyvivex. When the
        /// proxy reports this value, the export target hash is rewritten after the update.
        /// </summary>
        private const int NO_HASH = -99;

        /// <summary>
        /// Optional, and may be set to null through SetImportValueValidator. While it is null,
        /// ValidateValue accepts each queued value unchanged.
        /// </summary>
        protected IImportValueValidator ImportValueValidator { get; private set; }

        public ComosImportManager(string importDataFolder, string exportHandshakeFolder, string importHandshakeFolder)
            : base(importDataFolder, exportHandshakeFolder, importHandshakeFolder)
        {
            LogTitle = "Comos import";
        }

        /// <summary>
        /// Runs the inherited import and starts the batch file only when that import reports
        /// success and the file exists. A null or empty path, or a missing file, still returns
        /// true.
        /// </summary>
        public bool ProcessImport(CYVIVEXEnvironment environment, string postProcessBatchFile, out List<ProxyUpdateInformation> pui)
        {
            if (ProcessImport(environment, out pui))
            {
                if (!string.IsNullOrEmpty(postProcessBatchFile) && File.Exists(postProcessBatchFile))
                {
                    // Process.Start can return null, hence the null-conditional Dispose. Disposing
                    // only releases the handle, so the batch keeps running, this method does not
                    // wait for it, and its exit code is never read.
                    Process.Start(postProcessBatchFile)?.Dispose();
                    //Call extra batch started
                    CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("{0}-{1}", CustomMessages.ImportStarted, postProcessBatchFile), "CUSTOMIZING");
                }

                return true;
            }

            // The batch file is not started when the inherited import fails.
            return false;
        }
        public void SetImportValueValidator(IImportValueValidator validator)
        {
            ImportValueValidator = validator;
        }
        /// <summary>
        /// Handles one node from the Ack or Nak section. For every meta proxy named like the
        /// element whose proxy loads, it refreshes the comosUid and sets the export status:
        /// OutOfSync for Ack, Failed for Nak. result is set only on the path where the proxy still
        /// had unsaved changes and was queued and updated. When the uid step changed nothing, the
        /// method returns false and pui stays null, even though the status was written.
        /// </summary>
        public override bool ProcessHandshake(CYVIVEXEnvironment environment, ImportAction action, XPathNavigator comosObject, out Proxy proxy, out ProxyUpdateInformation pui)
        {
            var result = false;
            pui = null;
            proxy = null;
            if (comosObject != null)
            {
                // GetAttribute returns an empty string for a missing attribute, so the log shows
                // empty uids rather than failing.
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), 107002,
                    string.Format("ComosUID={0}/ CyvivexUID={1}", comosObject.GetAttribute("comosUid", ""), comosObject.GetAttribute("cyvivexUid", "")), environment, "CUSTOMIZING");

                if (environment != null)
                {
                    // The search runs over the system meta class. Its criterion is the property
                    // named by ComosPlugin.ExternalKeyName, compared with the element name. For
                    // example, an element named Pump selects meta proxies whose external key name
                    // is Pump.
                    var metaProxy = MetaProxy.SystemMetaClass(environment);
                    //search method
                    Query query = Query.CreateTemporaryInstance(environment, metaProxy);
                    query.AddSearchCriterion(ComosPlugin.ExternalKeyName, -1, comosObject.Name);
                    var metaProxys = new CYVIVEXClassList<MetaProxy>();
                    // OfType drops any query result that is not a MetaProxy.
                    metaProxys.AddRange(query.Evaluate().OfType<MetaProxy>());

                    if (metaProxys.Count != 0)
                    {
                        // Several meta proxies can share one element name and each is tried. The
                        // out proxy ends as the last load result, which is null if that last load
                        // failed, because TryLoadProxy clears it first.
                        foreach (var mcProxy in metaProxys)
                        {

                            if (TryLoadProxy(environment, comosObject, mcProxy, out proxy))
                            {
                                if (action == ImportAction.HandshakeAck || action == ImportAction.HandshakeNak)
                                {
                                    var timeStamp = DateTime.Now;
                                    // The boolean result is ignored here; the export status below
                                    // is set whether or not the uid could be written.
                                    SetComosUidToProxy(proxy, comosObject, timeStamp);
                                    // Only a proxy with pending changes is saved, queued and
                                    // pushed; otherwise pui stays null for this meta proxy.
                                    if (!proxy.IsSaved())
                                    {
                                        proxy.Save();
                                        if (QueueProxyForImport(proxy, action))
                                        {
                                            pui = UpdateProxyToCyvivex(proxy, action);
                                            result = pui.Successfull;
                                        }
                                    }
                                    // The statuses are set after the optional update, and the save
                                    // check further down persists them.
                                    if (action == ImportAction.HandshakeAck)
                                    {
                                        Utilities.SetExportStatus(proxy, ProxyExportStatus.OutOfSync);
                                    }
                                    if (action == ImportAction.HandshakeNak)
                                    {
                                        Utilities.SetExportStatus(proxy, ProxyExportStatus.Failed);
                                    }
                                }
                                // Persists the export status set above. For other actions it is
                                // the only step taken on a loaded proxy.
                                if (!proxy.IsSaved())
                                {
                                    proxy.Save();
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns true, which requests handshake output; the Process methods add their per-node
        /// results through ComosHandshakeFileManager.
        /// </summary>
        public override bool CreateHandshakeFile
        {
            get { return true; }
        }
        /// <summary>
        /// Maps each action to the XPath of its node set: created objects under Data, deletions
        /// under Trash, handshake results under Ack or Nak. Update returns an empty string, and any
        /// other value throws ArgumentException.
        /// </summary>
        protected override string GetXPathActionIdentifier(ImportAction action)
        {
            switch (action)
            {
                case ImportAction.Create:
                    return "ComosExport/Data/*";
                case ImportAction.Update:
                    return "";
                case ImportAction.Delete:
                    return "ComosExport/Trash/*";
                case ImportAction.HandshakeAck:
                    return "ComosHandshake/Ack/*";
                case ImportAction.HandshakeNak:
                    return "ComosHandshake/Nak/*";
                default:
                    throw new ArgumentException("unknown action");
            }
        }


        /// <summary>
        /// Marks the proxy of each matching meta proxy deleted for both import and export, then
        /// queues and pushes it with the Delete action. result starts true and is ANDed with each
        /// update's success. A failed queue, or no matching meta proxy, makes it false. A meta
        /// proxy whose proxy cannot be loaded leaves result unchanged, so an object never imported
        /// is still reported as deleted.
        /// </summary>
        public override bool ProcessDeleteObject(CYVIVEXEnvironment environment, XPathNavigator item, out Proxy proxy)
        {
            proxy = null;
            // This text is replaced only for an unknown template, and it is written to the
            // handshake entry together with result, even when result is true.
            var resultMessage = "Update of CYVIVEX object failed!";
            var result = true;
            var ubiKID = "";
            if (item != null)
            {
                var metaProxy = MetaProxy.SystemMetaClass(environment);
                //search method
                Query query = Query.CreateTemporaryInstance(environment, metaProxy);
                query.AddSearchCriterion(ComosPlugin.ExternalKeyName, -1, item.Name);
                // RecordCount is checked before Evaluate, and a zero count is reported as an
                // unknown template with a log entry.
                if (query.RecordCount() > 0)
                {
                    var metaProxys = new CYVIVEXClassList<MetaProxy>();
                    metaProxys.AddRange(query.Evaluate().OfType<MetaProxy>());
                    foreach (var mcProxy in metaProxys)
                    {
                        if (TryLoadProxy(environment, item, mcProxy, out proxy))
                        {
                            proxy.MarkImportDeleted();
                            proxy.MarkExportDeleted();
                            if (QueueProxyForImport(proxy, ImportAction.Delete))
                            {
                                var pui = UpdateProxyToCyvivex(proxy, ImportAction.Delete);
                                result &= pui.Successfull;
                                // ubiKID keeps the target ID of the last queued proxy that has a
                                // target, and the handshake entry reports it.
                                if (proxy.Target != null) { ubiKID = proxy.Target.ID; }
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    resultMessage = "Unknown Template!";
                    CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.NoMetaProxy), "CUSTOMIZING");
                }
                // One handshake entry per node, written after every matching meta proxy has been
                // tried.
                ComosHandshakeFileManager.AppendComosDataToHandshakeXml(resultMessage, result, item, ubiKID);
                return result;
            }
            else
            {
                // A null node counts as success and writes no handshake entry.
                return true; //ETR_NODE EQUALS NULL!
            }
        }
        /// <summary>
        /// Handles only Create. Any other action, or a null node, returns false without a handshake
        /// entry. For each matching meta proxy that maps a comosUid property, the proxy is loaded
        /// by cyvivexUid or found/prepared by comosUid, and its uid is reconciled. Values are then
        /// copied from the node, and the proxy is saved, queued and pushed. Returns true if any
        /// meta proxy succeeded.
        /// </summary>
        public override bool ProcessImportObject(CYVIVEXEnvironment environment, ImportAction action, XPathNavigator comosObject, IDictionary<string, string> xmlImportAttributes, out Proxy proxy, out ProxyUpdateInformation pui)
        {
            var result = false;
            pui = null;
            proxy = null;
            var newUbiKID = "";
            // Kept as the handshake message unless some meta proxy succeeds, which clears it to an
            // empty string.
            var resultMessage = MessageManager.GetMessage(CustomMessages.UpdateToCyvivexFailed);
            if (action == ImportAction.Create && comosObject != null)
            {
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), 107002,
                    string.Format("ComosUID={0}/ CyvivexUID={1}", comosObject.GetAttribute("comosUid", ""), comosObject.GetAttribute("cyvivexUid", "")), environment, "CUSTOMIZING");

                var metaProxy = MetaProxy.SystemMetaClass(environment);
                //search method
                Query query = Query.CreateTemporaryInstance(environment, metaProxy);
                query.AddSearchCriterion(ComosPlugin.ExternalKeyName, -1, comosObject.Name);
                var metaProxys = new CYVIVEXClassList<MetaProxy>();
                metaProxys.AddRange(query.Evaluate().OfType<MetaProxy>());
                if (metaProxys.Count != 0)
                {
                    foreach (var mcProxy in metaProxys)
                    {
                        // Tracks success per meta proxy. A later failure does not undo result or
                        // the cleared message once an earlier meta proxy succeeded.
                        var processed = false;
                        // A meta proxy without a property mapped to comosUid is skipped entirely
                        // and cannot set result.
                        var mp2 = Utilities.GetProxyPropertyByComosXmlName("comosUid", mcProxy);
                        if (mp2 != null)
                        {
                            if (!TryLoadProxyByCyvivexID(environment, comosObject, mcProxy, out proxy))
                            {
                                // If there is no usable cyvivexUid, the proxy is found or prepared by
                                // comosUid, so repeated exports of the same object reuse one
                                // proxy.
                                proxy = environment.GetProxyManager().FindOrPrepareProxy(mcProxy, new ExternalPrimaryKey<string>(mp2.Name, comosObject.GetAttribute("comosUid", "")));
                            }


                            if (proxy != null)
                            {
                                var timeStamp = DateTime.Now;
                                // When SetComosUidToProxy returns false, no values are copied and
                                // the proxy is neither saved nor queued for this meta proxy.
                                if (SetComosUidToProxy(proxy, comosObject, timeStamp))
                                {
                                    // ProcessProxyUpdate returns true on every path, so saving and
                                    // queueing follow whenever the uid step passed.
                                    if (ProcessProxyUpdate(comosObject, xmlImportAttributes, proxy, mcProxy, timeStamp, action))
                                    {
                                        // Pending changes are saved before the proxy is queued and
                                        // pushed by UpdateProxyToCyvivex.
                                        if (!proxy.IsSaved())
                                        {
                                            proxy.Save();
                                        }
                                        if (QueueProxyForImport(proxy, action))
                                        {
                                            pui = UpdateProxyToCyvivex(proxy, action);
                                            processed = pui.Successfull;
                                            // Set after any successful queueing, whether or not
                                            // the update succeeded, and null when the proxy has no
                                            // target.
                                            newUbiKID = (proxy.Target != null ? proxy.Target.ID : null);
                                        }
                                        else
                                        {
                                            CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102004, this, MessageManager.GetMessage(CustomMessages.QueueForImportFailed));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102005, this, MessageManager.GetMessage(CustomMessages.CreateProxyFailed));
                            }
                        }

                        if (processed)
                        {
                            result = processed;
                            resultMessage = "";
                        }
                    }
                }
                else
                {
                    CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102006, this, MessageManager.GetMessage(CustomMessages.NoMetaProxy));
                    resultMessage = MessageManager.GetMessage(CustomMessages.NoMetaProxy);
                }
                // The handshake entry carries the last target ID and either the failure message or
                // an empty string.
                ComosHandshakeFileManager.AppendComosDataToHandshakeXml(resultMessage, result, comosObject, newUbiKID);
                return result;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false for a null proxy, for a template without a comosUid mapping, for a stored
        /// empty uid, and when a differing uid could not be written.
        /// </summary>
        private bool SetComosUidToProxy(Proxy proxy, XPathNavigator comosObject, DateTime timeStamp)
        {
            if (proxy != null)
            {
                // Looks up the property mapped to the comosUid XML name on the proxy's own meta
                // class.
                var mp2 = Utilities.GetProxyPropertyByComosXmlName("comosUid", proxy.MetaClass as MetaProxy);
                if (mp2 == null)
                {
                    return false;
                }
                var proxyVal = "";
                DateTime? valueTimeStamp = null;
                var xmlVal = comosObject.GetAttribute("comosUid", "");
                // When no import value is stored yet, nothing is written and true is returned, so
                // a new proxy passes this step.
                if (proxy.TryGetImportValue<string>(mp2.Name, out proxyVal, out valueTimeStamp))
                {
                    // For example, stored A1 and node B2: B2 is written and the setter's result is
                    // returned.
                    if (proxyVal != "" && xmlVal != proxyVal)
                    {
                        return proxy.TrySetImportValue<string>(mp2.Name, xmlVal, timeStamp);
                    }
                    else if (proxyVal != "" && xmlVal == proxyVal)
                    {
                        // Same uid on a proxy flagged ExportDeleted: the stored value gets the
                        // DEL_ prefix, so A1 becomes DEL_A1. The setter's result is ignored, and
                        // true is returned.
                        if (proxy.ExportDeleted)
                        {
                            proxy.TrySetImportValue<string>(mp2.Name, "DEL_" + xmlVal, timeStamp);
                            CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), "Marked as deleted: " + xmlVal, "CUSTOMIZING");
                        }
                        else
                        {
                            CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), "No Change needed UIDs maching; Object: " + xmlVal, "CUSTOMIZING");
                        }
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds one debug entry: the proxy's external primary keys as name - value; pairs,
        /// followed by each failed property with its description. Nothing is logged for an empty
        /// dictionary.
        /// </summary>
        private void LogErrorCode(Dictionary<string, MetaProxyProperty> failedProperties, MetaProxy mcProxy, Proxy proxy, string externalKey)
        {
            if (failedProperties.Count >= 1)
            {
                StringBuilder proxyExternalPK = new StringBuilder();
                StringBuilder failedMP2s;
                string textContent;
                foreach (var epk in proxy.ExternalPrimaryKeys())
                {
                    proxyExternalPK.Append(string.Format("{0} - {1};", epk.Name, epk.Value));
                }
                failedMP2s = new StringBuilder();
                failedMP2s.Append(" NoImportValueInXML: Cannot find property or value in xml." + Environment.NewLine);
                foreach (string failedMP in failedProperties.Keys)
                {
                    failedMP2s.Append("\t" + failedProperties[failedMP].Name + " (" + failedProperties[failedMP].Description + ") with External Key: " + externalKey + Environment.NewLine);
                }
                textContent = "MetaProxy: " + mcProxy.Name + " (" + mcProxy.Description + ") - Proxy ExternalPrimaryKey: " + proxyExternalPK.ToString() + " with ID: " + proxy.ID + Environment.NewLine + failedMP2s.ToString();

                CYVIVEXKernel.LogDebugOutput(MethodBase.GetCurrentMethod(), 103010, textContent, this);
            }
        }
        /// <summary>
        /// Works in two passes. First it collects ImportValueItem entries for each import property,
        /// from the element at the property's external key XPath or from a header attribute of that
        /// name. Then it validates each entry and writes the accepted ones to the proxy. Properties
        /// without an external key are skipped. Missing values are only logged, and the method
        /// returns true.
        /// </summary>
        private bool ProcessProxyUpdate(XPathNavigator xmlObj, IDictionary<string, string> xmlHeaderImportAttributes, Proxy proxy, MetaProxy mcProxy, DateTime timestamp, ImportAction action)
        {
            var importValueQueue = new List<ImportValueItem>();

            var result = true;
            var externalKey = "";

            var languageManager = mcProxy.Environment.LanguageManager;
            // Used only to turn an lcid into its two-letter ISO language name; it is declared
            // outside the loop.
            System.Globalization.CultureInfo ci = null;

            // Keyed by external key, so two properties sharing a key are reported once, under the
            // first.
            var failedValues = new Dictionary<string, MetaProxyProperty>();

            foreach (var mcp in mcProxy.ImportMetaProxyProperties())
            {
                var proxyPropertyName = ProxyPropertyDescriptor.AssemblePropertyName(mcp.Name, true);
                DateTime? existingImportTimeStamp = new DateTime?();
                var importHasBeenSetBefore = false;
                var propertyImportInfo = proxy.GetPropertyImportInformation(mcp.Name);


                // Only properties in ValidUntilExported or ValidUntilChangedInExport mode take
                // part in the timestamp check below. Their reference time is the creation datetime
                // attribute of the existing proxy property, if it has one.
                if (propertyImportInfo != null)
                {
                    if (propertyImportInfo.UpdateMode == ProxyUpdateModes.ValidUntilExported || propertyImportInfo.UpdateMode == ProxyUpdateModes.ValidUntilChangedInExport)
                    {
                        importHasBeenSetBefore = true;
                        if (proxy.TryGetProperty(proxyPropertyName, out var existingProp))
                        {
                            existingProp.TryGetAttributeValue(SystemStrings.ATTR_CREATE_DATETIME, ref existingImportTimeStamp);
                        }
                    }
                }

                var valueMissing = false;

                // The external key is an XPath relative to the node. A missing or blank key skips
                // the property without recording it as failed.
                var xmlKeyFound = Utilities.TryGetExternalKey(mcProxy, mcp, out externalKey);
                if (xmlKeyFound && !string.IsNullOrWhiteSpace(externalKey))
                {
                    //We Have Property with an External Key --> then we have a value property with an otherwise hardcoded value property path
                    List<XPathNavigator> propertyItems;
                    if (XmlUtilities.TryGetXPathResult(xmlObj, BaseManager.XmlNSManager, externalKey, false,
                        out propertyItems) && propertyItems != null && propertyItems.Count() > 0)
                    {
                        // When the XPath selects several elements, only the first is read.
                        var property = propertyItems.First();
                        // The uts attribute is the value timestamp, parsed by
                        // GetDateTimeFromTimeStamp below.
                        XmlUtilities.GetXPathValue(property, BaseManager.XmlNSManager, "@uts", out var tsXmlValue);
                        XmlUtilities.GetXPathValue(property, BaseManager.XmlNSManager, "@uuser", out var user);
                        var propertyTimestamp = Utilities.GetDateTimeFromTimeStamp(tsXmlValue);

                        //Only Import certain values
                        if (existingImportTimeStamp.HasValue
                            && propertyTimestamp < existingImportTimeStamp.Value
                            && importHasBeenSetBefore)
                        {
                            //Value has been set before and timestamp is older -> can be skipped
                            continue;
                        }


                        // Each value child becomes its own queued item, so multi-value and
                        // multi-language properties yield several items. No value child at all
                        // marks the property missing.
                        if ( XmlUtilities.TryGetXPathResult(property, BaseManager.XmlNSManager, "value", false, out var values) )
                        {
                            foreach (var val in values)
                            {
                                var index = -1;
                                var languageIndex = -1;

                                //Extended Information about multivalue properties
                                if (val.HasAttributes)
                                {
                                    XmlUtilities.GetXPathValue(val, BaseManager.XmlNSManager, "@lcid", out string lcidXmlString);
                                    XmlUtilities.GetXPathValue(val, BaseManager.XmlNSManager, "@lang", out var lang);
                                    XmlUtilities.GetXPathValue(val, BaseManager.XmlNSManager, "@idx", out var indexXmlString);

                                    // lang is tried first against the language manager. The lcid
                                    // is parsed and mapped through CultureInfo only when lang is
                                    // blank or unknown, so German culture data would yield de.
                                    if (!string.IsNullOrWhiteSpace(lang) &&
                                        languageManager.TryGetLanguageIndex(lang, out int lngIdx))
                                    {
                                        languageIndex = lngIdx;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(lcidXmlString)
                                            && int.TryParse(lcidXmlString, out int lcidInt))
                                        {
                                            ci = new System.Globalization.CultureInfo(lcidInt);
                                            if (languageManager.TryGetLanguageIndex(ci.TwoLetterISOLanguageName, out lngIdx))
                                            {
                                                languageIndex = lngIdx;
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrWhiteSpace(indexXmlString))
                                    {
                                        // TryParse writes 0 on failure, so a non-numeric idx
                                        // yields index 0 rather than -1.
                                        int.TryParse(indexXmlString, out index);
                                    }
                                }

                                var propertyValue = val.Value;

                                // A value is queued only if its property element had a non-blank
                                // uts. Without one, the value counts as missing even when its text
                                // is present.
                                if (propertyValue != null && !string.IsNullOrWhiteSpace(tsXmlValue))
                                {
                                    // A resolved language index takes precedence over idx. For
                                    // example, lang and idx 2 on one value store it at the
                                    // language index.
                                    ImportValueItem item = new ImportValueItem()
                                    {
                                        ProxyProperty = mcp,
                                        Value = propertyValue,
                                        TimeStamp = propertyTimestamp,
                                        Index = languageIndex != -1 ? languageIndex : index,
                                        ExternalKey = externalKey
                                    };

                                    importValueQueue.Add(item);
                                }
                                else
                                {
                                    valueMissing = true;
                                }
                            }
                        }
                        else
                        {
                            valueMissing = true;
                        }
                    }
                    //if no value property found --> maybe Attribute available with the same name as ExternalKey
                    else if (xmlHeaderImportAttributes.ContainsKey(externalKey))
                    {
                        // Fallback when the XPath matches nothing: a header attribute named like
                        // the external key. A blank attribute is still queued, with the current
                        // time and index -1, but is also recorded as missing.
                        var attributeValue = xmlHeaderImportAttributes[externalKey];
                        if (string.IsNullOrWhiteSpace(attributeValue))
                        {
                            valueMissing = true;
                        }

                        ImportValueItem item = new ImportValueItem()
                        {
                            ProxyProperty = mcp,
                            Value = attributeValue,
                            TimeStamp = DateTime.Now,
                            Index = -1,
                            ExternalKey = externalKey
                        };

                        importValueQueue.Add(item);
                    }
                    else
                    {
                        valueMissing = true;
                        //this import is allowed to fail with warning
                        //otherwise the mp2s vs comos might get out of sync
                    }

                    // A property counts as failed at most once, even when several of its value
                    // children are incomplete.
                    if (valueMissing && !failedValues.ContainsKey(externalKey))
                    {
                        failedValues.Add(externalKey, mcp);
                    }
                }
            }

            // The validator receives the whole queue, so it can compare an item with the node's
            // other values. Rejected items are dropped without being recorded as failures.
            foreach (var item in importValueQueue)
            {
                //Let import value validator check the import value for validity
                if (ValidateValue(item, importValueQueue, out string validatedValue))
                { 
                    WritePropertyValueToProxy(proxy, item.ProxyProperty, validatedValue, item.TimeStamp, item.Index, item.ExternalKey);
                }
            }
            LogErrorCode(failedValues, mcProxy, proxy, externalKey);
            CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.PropertiesUpdated), "CUSTOMIZING");

            return result;
        }

        /// <summary>
        /// Delegates to ImportValueValidator when one is set. Otherwise every item is accepted and
        /// its Value returned unchanged, or null for a null item.
        /// </summary>
        private bool ValidateValue(ImportValueItem item, List<ImportValueItem> allItems, out string value)
        {
            if(ImportValueValidator != null)
            {
                return ImportValueValidator.ValidateValue(item,allItems, out value);
            }
            else
            {
                if (item != null)
                {
                    value = item.Value;
                }
                else
                {
                    value = null;
                }
                return true;
            }
        }
        /// <summary>
        /// Converts the text according to the property type before writing. Picture, Document,
        /// Vector and unknown types leave setValue null, and null is still passed on. Blank
        /// DateTime text becomes DateTime.MinValue. Other text is parsed and rebuilt from its
        /// parts, which drops sub-millisecond ticks and gives an Unspecified Kind.
        /// </summary>
        private bool WritePropertyValueToProxy(Proxy proxy, MetaProxyProperty proxyProperty, string propValue, DateTime propDT, int idx, string externalKey)
        {
            var result = true;
            object setValue = null;

            switch (proxyProperty.PropertyType)
            {
                case PropertyTypes.Boolean:
                    setValue = Utilities.ConvertTo<bool>(propValue);
                    break;
                case PropertyTypes.Double:
                    setValue = Utilities.ConvertTo<double>(propValue);
                    break;
                case PropertyTypes.Integer:
                    setValue = Utilities.ConvertTo<int>(propValue);
                    break;
                case PropertyTypes.GeoInformation:
                    setValue = Utilities.ConvertTo<GeoInformation>(propValue);
                    break;
                case PropertyTypes.DateTime:
                    if (string.IsNullOrWhiteSpace(propValue))
                    {
                        setValue = DateTime.MinValue;
                    }
                    else
                    {
                        var dtval = Utilities.GetDateTimeFromTimeStamp(propValue);

                        setValue = new DateTime(dtval.Year, dtval.Month, dtval.Day, dtval.Hour, dtval.Minute, dtval.Second, dtval.Millisecond);
                    }
                    break;
                case PropertyTypes.String:
                    setValue = propValue;
                    break;
                case PropertyTypes.Picture:
                    break;
                case PropertyTypes.Document:
                    break;
                case PropertyTypes.Vector:
                default:
                    break;
            }

            // result starts true, so this method returns exactly the outcome of
            // SetProxyPropertyValue.
            result &= SetProxyPropertyValue(proxy, proxyProperty.Name, setValue, propDT, idx);
            CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("{0} / Value= {1} / TS= {2}", externalKey, propValue, propDT.ToString()), "CUSTOMIZING");

            return result;
        }

        /// <summary>
        /// Forces the import status to NeedsToBeImported when it differs, logging the old status,
        /// then queues through the inherited QueueForProxyImport. A null proxy or a failed status
        /// change returns false without queueing.
        /// </summary>
        private bool QueueProxyForImport(Proxy proxy, ImportAction action)
        {
            if (proxy != null)
            {
                if (proxy.ImportStatus != ProxyImportStatus.NeedsToBeImported)
                {
                    CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Proxy in status {0} => Forced to {1}", proxy.ImportStatus.ToString(), ProxyImportStatus.NeedsToBeImported.ToString()), "CUSTOMIZING");

                    if (!Utilities.SetImportStatus(proxy, ProxyImportStatus.NeedsToBeImported))
                    {
                        //Update mit Fehler beenden
                        return false;
                    }
                }

                return QueueForProxyImport(proxy);
            }
            return false;
        }
        /// <summary>
        /// Pushes the proxy through its proxy manager and logs reference updates or per-value
        /// errors. It then records the completion status, refreshes the hash if needed, and saves
        /// the proxy together with the created instance. Returns null only when the proxy or
        /// manager is missing. Otherwise pui is returned, and the save result only chooses the log
        /// message.
        /// </summary>
        private ProxyUpdateInformation UpdateProxyToCyvivex(Proxy proxy, ImportAction action)
        {
            var proxyManager = proxy?.Environment.GetProxyManager();
            if (proxy == null || proxyManager == null)
            {
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("UpdateProxyToCyvivex error: Either Proxy is null: {0} or proxyManager cannot be loaded from proxy, proxyManager is null: {1}", proxy == null, proxyManager == null), "CUSTOMIZING");
                return null;
            }

            // Evaluated before the update. The hash is rewritten afterwards when the computed
            // target hash is NO_HASH, or when the stored EXPORT_HASH equalled it beforehand.
            var updateHash = proxy.CalculateExportTargetHashCode() == NO_HASH || proxy.EXPORT_HASH.Equals(proxy.CalculateExportTargetHashCode());

            var pui = proxyManager.UpdateProxyToCyvivex(proxy);

            if (pui.Successfull)
            {
                Utilities.ProcessUpdatedReferences(pui.UpdatedReferences(), true);
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ReferencesUpdated), "CUSTOMIZING");
            }
            else
            {
                if (pui.DetailValueInformation != null)
                {
                    foreach (var error in pui.DetailValueInformation)
                    {
                        CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("[ErrorCode={0}/ ProxyMetaProperty={1} PMP_Type={2} PMP_Index={3}/ TargetProperty={4} TargetType={5} TargetIndex={6}]", error.ErrorCode.ToString(), error.ProxyMetaProperty.Name, error.ProxyMetaProperty.TypeString, error.ProxyMetaProperty.IndexCount, error.TargetPropertyname, error.TargetPropertyType, error.TargetIndex), "CUSTOMIZING");
                    }
                }
            }

            // Any status other than ImportFail or Imported passes false for both flags.
            bool failed = pui.Status == ProxyImportStatus.ImportFail;
            bool success = pui.Status == ProxyImportStatus.Imported;

            proxyManager.SetImportCompletedStatus(proxy, success, failed);

            if (updateHash)
            {
                Utilities.SetExportTargetHash(proxy);
            }

            var cyvivexObjects = new CYVIVEXClassList<BaseClass>();
            cyvivexObjects.Add(proxy);

            // The created instance, when there is one, is saved in the same SaveAllItems call as
            // the proxy.
            if (pui != null && pui.CyvivexInstance != null)
            {
                cyvivexObjects.Add(pui.CyvivexInstance);
            }

            var process = cyvivexObjects.SaveAllItems();

            if (pui.Successfull & process)
            {
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.CyvivexObjectUpdated), "CUSTOMIZING");
                return pui;
            }
            else
            {
                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.UpdateToCyvivexFailed), "CUSTOMIZING");
                return pui;
            }
        }
        /// <summary>
        /// Lookup by cyvivexUid comes first. The comosUid is used only when the cyvivexUid lookup found
        /// nothing and the attribute is not empty.
        /// </summary>
        private bool TryLoadProxy(CYVIVEXEnvironment environment, XPathNavigator comosObject, MetaProxy mcProxy, out Proxy proxy)
        {
            proxy = null;
            if (!TryLoadProxyByCyvivexID(environment, comosObject, mcProxy, out proxy))
            {
                // A blank comosUid ends the search here, so the method returns false.
                if (proxy == null && comosObject.GetAttribute("comosUid", "") != "")
                {
                    var metaP = Utilities.GetProxyPropertyByComosXmlName("comosUid", mcProxy);
                    if (metaP != null)
                    {
                        var keys = new List<ExternalPrimaryKey<object>>
                        {
                            new ExternalPrimaryKey<object>(metaP.Name, comosObject.GetAttribute("comosUid", ""))
                        };

                        // Loads by key through the proxy manager rather than preparing a new proxy
                        // as ProcessImportObject does.
                        return TryGetProxyByExternalKeys(mcProxy, keys, out proxy);
                    }
                    else
                    {
                        CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102009, this, MessageManager.GetMessage(CustomMessages.NoExternalKey));
                    }
                }
            }
            return proxy != null;
        }
        /// <summary>
        /// Tries only a non-empty cyvivexUid that parses as a Guid. The content object is fetched
        /// from the data factory and wrapped by Utilities.LoadProxy for the given meta proxy. A
        /// missing object, or any exception during the lookup, is logged as not found and yields
        /// false.
        /// </summary>
        private bool TryLoadProxyByCyvivexID(CYVIVEXEnvironment environment, XPathNavigator item, MetaProxy metaProxy, out Proxy proxy)
        {
            proxy = null;
            if (!string.IsNullOrEmpty(item.GetAttribute("cyvivexUid", "")) && Guid.TryParse(item.GetAttribute("cyvivexUid", ""), out Guid transID))
            {
                try
                {
                    var obj = environment.CYVIVEXDataFactory().ContentObject(transID);
                    if (obj != null)
                    {
                        proxy = Utilities.LoadProxy(obj, metaProxy);
                    }
                    else
                    {
                        CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102007, this, MessageManager.GetMessage(CustomMessages.CyvivexObjectNotFound));
                    }
                }
                catch (System.Exception)
                {
                    CYVIVEXKernel.LogWarning(MethodBase.GetCurrentMethod(), 102008, this, MessageManager.GetMessage(CustomMessages.CyvivexObjectNotFound));
                }
            }
            return proxy != null;
        }

        /// <summary>
        /// Returns false for a null meta proxy, a null or empty key list, or a missing proxy
        /// manager. Otherwise it returns the manager's TryLoadProxy result.
        /// </summary>
        public static bool TryGetProxyByExternalKeys(MetaProxy mcProxy, List<ExternalPrimaryKey<object>> keys, out Proxy proxy)
        {
            proxy = null;
            if (mcProxy != null && keys != null && keys.Count > 0)
            {
                var manager = mcProxy.Environment.GetProxyManager();
                if (manager != null)
                {
                    // Array covariance lets the key array serve as IExternalPrimaryKey[] without
                    // copying the keys.
                    IExternalPrimaryKey[] keyArray = keys.ToArray();
                    if (manager.TryLoadProxy(mcProxy, keyArray, out proxy))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Writes through TrySetImportValue unless the property is multi-language and idx is -1. In
        /// that case nothing is written and true is returned, for example for a language-dependent
        /// value that had neither lang nor idx. A name not found among the import properties counts
        /// as language-independent and is still written. A null proxy or empty name returns false.
        /// </summary>
        public static bool SetProxyPropertyValue(Proxy proxy, string propertyname, object value, DateTime ts, int idx)
        {
            if (proxy != null && !string.IsNullOrEmpty(propertyname))
            {
                var mp = ((MetaProxy)proxy.MetaClass).ImportMetaProxyProperties().Find(x => x.Name == propertyname);
                var LngDependent = mp != null ? mp.MultiLanguage : false;
                if (!LngDependent || (LngDependent && idx != -1))
                {
                    return proxy.TrySetImportValue(propertyname, idx, value, ts);
                }
                else
                {
                    return mp != null;
                }
            }
            return false;
        }
    }
}
