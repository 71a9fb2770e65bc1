/*
 * Imports XML exchange documents by running one XPath query per import action and handing each
 * matched node to an abstract handler that derived classes supply. ImportData runs the Create pass
 * and then the Delete pass over one document and joins their update information. ImportHandshake
 * loads a file, stores a new namespace manager on BaseManager, and then runs the acknowledge and
 * negative-acknowledge passes. Results are combined with a non-short-circuit AND, so one failed
 * object makes the whole call return false while the remaining objects are still processed.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using System.Xml.XPath;
using System.Reflection;
using System.IO;
using System.Xml;

namespace CYVIVEX.Interface.Module.Comos.Import
{
    public abstract class XMLImportManager : FileBasedImportManager
    {
        protected override String LogTypeID { get { return "I_D"; } }


        #region ctor
        public XMLImportManager(string importDataFolder, string exportHandshakeFolder, string importHandshakeFolder)
            : base(importDataFolder, exportHandshakeFolder, importHandshakeFolder)
        {
        }

        #endregion

        #region Core Business

        public override bool ImportData(CYVIVEXEnvironment environment, XPathDocument xPathDoc, out IList<ProxyUpdateInformation> ProxyUpdateInformations)
        {
            bool processResult = false;
            // When either argument is null, the list stays null and the result is false, so
            // callers must check the return value before using the list.
            ProxyUpdateInformations = null;

            if (environment != null && xPathDoc != null)
            {
                List<ProxyUpdateInformation> tPUIs = new List<ProxyUpdateInformation>();
                IList<ProxyUpdateInformation> tPUIsCreate;
                IList<ProxyUpdateInformation> tPUIsDelete;

                // Only Create and Delete run here; Update is never queried by this method.
                processResult = ProcessImportAction(environment, xPathDoc, ImportAction.Create, out tPUIsCreate);
                tPUIs.AddRange(tPUIsCreate);

                // The Delete pass still runs after a failed Create pass; for example, Create true
                // and Delete false gives false. With the base ProcessImportAction, the delete list
                // is always empty.
                processResult &= ProcessImportAction(environment, xPathDoc, ImportAction.Delete, out tPUIsDelete);
                tPUIs.AddRange(tPUIsDelete);

                ProxyUpdateInformations = tPUIs;
            }

            return processResult;
        }

        public override bool ImportHandshake(CYVIVEXEnvironment environment, FileInfo file)
        {
            var xPathDoc = new XPathDocument(file.FullName);


            // ProcessImportAction reads this shared manager, so it has to be rebuilt from this
            // document's name table before either pass runs, replacing any manager set earlier.
            BaseManager.XmlNSManager = new ImportExportXmlNamespaceManager(xPathDoc.CreateNavigator().NameTable);

            IList<ProxyUpdateInformation> dummy;

            // The single & evaluates both passes even when the first fails, and the update
            // information from both is discarded.
            return ProcessImportAction(environment, xPathDoc, ImportAction.HandshakeAck, out dummy)
                & ProcessImportAction(environment, xPathDoc, ImportAction.HandshakeNak, out dummy);
        }

        #region ImportAction methods

        /// <summary>
        /// Defaults to false; derived classes can override it to return true.
        /// </summary>
        public virtual bool CreateHandshakeFile
        {
            get { return false; }
        }


        /// <summary>
        /// Selects every node matching the action's XPath expression and dispatches each node to
        /// the handler for that action, collecting update information.
        /// </summary>
        public virtual bool ProcessImportAction(CYVIVEXEnvironment environment, XPathDocument xPathDocument, ImportAction action, out IList<ProxyUpdateInformation> puis)
        {
            puis = new List<ProxyUpdateInformation>();

            List<XPathNavigator> res;
            // When the query yields nothing, execution skips to the final return true, so a
            // document without that action's section counts as success with an empty list.
            if (XmlUtilities.TryGetXPathResult(xPathDocument.CreateNavigator(), BaseManager.XmlNSManager, this.GetXPathActionIdentifier(action), false, out res))
            {          

                CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("{0} object(s)", res.Count.ToString()), "CUSTOMIZING");

                bool processResult = true;

                IDictionary<String, String> importAttributes;
                // The attributes are read once per pass and shared by every Create or Update
                // object in it.
                ReadXPathImportAttributes(xPathDocument, out importAttributes);

                foreach (var xPathImportObject in res)
                {
                    Proxy proxy;
                    ProxyUpdateInformation pui;
                    switch (action)
                    {
                        case ImportAction.Create:
                        case ImportAction.Update:
                            processResult &= ProcessImportObject(environment, action, xPathImportObject, importAttributes, out proxy, out pui);
                            // The handler's update information is added even when it reports
                            // failure, so the list gets one entry per matched node.
                            puis.Add(pui);
                            break;
                        case ImportAction.Delete:
                            // The delete handler has no update output, so nothing is added to the
                            // list.
                            processResult &= ProcessDeleteObject(environment, xPathImportObject, out proxy);
                            break;
                        case ImportAction.HandshakeAck:
                            processResult &= ProcessHandshake(environment, action, xPathImportObject, out proxy, out pui);
                            puis.Add(pui);
                            break;
                        case ImportAction.HandshakeNak:
                            processResult &= ProcessHandshake(environment, action, xPathImportObject, out proxy, out pui);
                            puis.Add(pui);
                            break;
                    }
                }

                return processResult;
            }

            return true;
        }

        #region Helper methods

        /// <summary>
        /// Returns the XPath expression that selects the nodes for the given action.
        /// </summary>
        protected abstract String GetXPathActionIdentifier(ImportAction action);

        #endregion

        #region Handshake
        #endregion

        #endregion

        #region Handle import action types
        /// <summary>
        /// Each handler must assign its out parameters and returns false when its node fails, which
        /// turns the whole pass's result to false.
        /// </summary>
        public abstract bool ProcessImportObject(CYVIVEXEnvironment environment, ImportAction action, XPathNavigator item, IDictionary<String, String> xmlImportAttributes, out Proxy proxy, out ProxyUpdateInformation pui);        
        public abstract bool ProcessDeleteObject(CYVIVEXEnvironment environment, XPathNavigator item, out Proxy proxy);
        public abstract bool ProcessHandshake(CYVIVEXEnvironment environment, ImportAction action, XPathNavigator item, out Proxy proxy, out ProxyUpdateInformation pui);
        #endregion
    }



    #endregion
}
