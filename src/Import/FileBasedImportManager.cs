/*
 * Runs a folder-based import cycle: each data XML file is picked up from the data folder, renamed
 * to a work name while a subclass imports it, optionally answered with a handshake XML in the
 * export handshake folder, and then renamed to an archive name. A second pass runs the same
 * rename, import and archive cycle over the files in the import handshake folder. Subclasses do
 * the per-file work through ImportData and ImportHandshake. The base class handles file naming,
 * the success flag and the collected proxy update information.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;

using System.Linq;
using System.Xml.XPath;
using System.IO;


namespace CYVIVEX.Interface.Module.Comos.Import
{
    public abstract class FileBasedImportManager : BaseManager
    {
        public const string WORK_SUFFIX = "\\work";
        public const string ARCHIVE_SUFFIX = "\\archive";
        /// <summary>
        /// A data file goes through three names: a.xml is found, renamed to a.xml.tmp while it is
        /// imported, then renamed to a.xml.processed. After the first rename it no longer matches
        /// the *.xml search.
        /// </summary>
        public const string FILE_DATA_SUFFIX = ".xml";
        public const string FILE_WORK_SUFFIX = ".tmp";
        public const string FILE_ARCHIVE_SUFFIX = ".processed";

        /// <summary>
        /// A new instance is created for every data file before ImportData runs, so what it holds
        /// belongs to that one file only.
        /// </summary>
        protected ComosHandshakeFileManager ComosHandshakeFileManager { get; set; }


        public FileBasedImportManager(string importDataFolder, string exportHandshakeFolder, string importHandshakeFolder) :
            base(importDataFolder, exportHandshakeFolder, importHandshakeFolder)
        {
            LogTitle = "Import from File";
        }


        #region Public methods
        /// <summary>
        /// The returned list is appended to the combined result of ProcessImport, and the flag is
        /// ANDed into its overall success.
        /// </summary>
        public abstract bool ImportData(CYVIVEXEnvironment environment, XPathDocument xPathDocument,
                                         out IList<ProxyUpdateInformation> proxyupdateinformationlist);

        /// <summary>
        /// The file passed in has already been renamed to its .tmp work name.
        /// </summary>
        public abstract bool ImportHandshake(CYVIVEXEnvironment environment, FileInfo file);


        /// <summary>
        /// Returns false without touching any file when interface configuration cannot be
        /// initialized, or when the data folder holds no .xml file.
        /// </summary>
        public bool ProcessImport(CYVIVEXEnvironment environment, out List<ProxyUpdateInformation> proxyupdateinformationlist)
        {
            bool allImportsSuccessful = false;
            proxyupdateinformationlist = new List<ProxyUpdateInformation>();
            if (Utilities.InitializeInterfaceConfiguration(false))
            {
                Utilities.ExportActive = false;

                CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ImportStarted));

                // Alle XML-dateien im Exportverzeichnis holen
                IEnumerable<FileInfo> files = Directory.EnumerateFiles(DataFolder, "*" + FILE_DATA_SUFFIX)
                                                       .Select(x => new FileInfo(x));

                // für jede Datei xml-import-processing starten
                if (files.Count() > 0)
                {
                    allImportsSuccessful = true;
                    foreach (FileInfo file in files)
                    {
                        CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("File: {0}", file));

                        // FileInfo.MoveTo updates this instance, so from here on file.FullName and
                        // file.Name carry the .tmp name. An exception in a later step leaves the
                        // file under this work name, where the *.xml search of a later run does
                        // not find it.
                        file.MoveTo(file.FullName + FILE_WORK_SUFFIX);

                        ComosHandshakeFileManager = new ComosHandshakeFileManager("", "CyvivexHandshake", ""); // kann dann im HANDSHAKE-Folder gespeichert werden: ExportHandshakeFolder

                        XPathDocument xmldocument = new XPathDocument(file.FullName);

                        IDictionary<string, string> dict;
                        // Only dict is used here; the returned flag is not checked.
                        ReadXPathImportAttributes(xmldocument, out dict);

                        IList<ProxyUpdateInformation> proxyupdateinformationlistLocal;
                        // One failed file makes the result false. It stays false when no files
                        // exist or configuration fails.
                        allImportsSuccessful &= ImportData(environment, xmldocument, out proxyupdateinformationlistLocal);

                        proxyupdateinformationlist.AddRange(proxyupdateinformationlistLocal);

                        // Bei WebApi wird Flag nicht gesetzt so dass kein HandshakeFile erzeugt wird, überall anders aber schon gesetzt!
                        // Parameterprüfung ist abhängig wer die Factory initialisiert
                        if (this is XMLImportManager && (this as XMLImportManager).CreateHandshakeFile)
                        {
                            ComosHandshakeFileManager.AddXmlImportAttributes(dict);
                            // Example: SessionID "S1" and file.Name "a.xml.tmp" give "<export
                            // folder>\S1_a.xml.tmp", and the next line reduces this to "<export
                            // folder>\S1_a.xml".
                            string exportFilename = HandshakeDataFolderExport + "\\" + SessionID + "_" + file.Name;
                            exportFilename = exportFilename.Replace(FILE_WORK_SUFFIX, "");
                            allImportsSuccessful &= ComosHandshakeFileManager.SaveHandshakeXML(exportFilename);
                        }// if..

                        // a.xml.tmp becomes a.xml.processed; the file is archived whatever
                        // ImportData or the handshake save returned.
                        file.MoveTo(file.FullName.Replace(FILE_WORK_SUFFIX, FILE_ARCHIVE_SUFFIX));
                    }

                    CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ImportFinished));

                }// if..

            }
            // Processing successfull ?
            return allImportsSuccessful;
        }// ProcessImport


        /// <summary>
        /// Reads seven fixed attributes; a missing attribute is stored as an empty string. Once the
        /// try block is reached, the method returns true with all seven keys present. A null
        /// document gives false and an empty dictionary, and an exception is logged and gives
        /// false.
        /// </summary>
        public bool ReadXPathImportAttributes(XPathDocument xPathDoc, out IDictionary<string, string> xmlImportAttributes)
        {
            xmlImportAttributes = new Dictionary<string, string>();

            if (xPathDoc != null)
            {
                try
                {
                    XPathNavigator nav = xPathDoc.CreateNavigator();
                    // This moves from the root node to its first child, normally the document
                    // element. If that child is a comment or processing instruction, every
                    // GetAttribute call returns an empty string.
                    nav.MoveToFirstChild();

                    xmlImportAttributes.Add("overlayName", nav.GetAttribute("overlayName", ""));
                    xmlImportAttributes.Add("overlayhierarchie", nav.GetAttribute("overlayhierarchie", ""));
                    xmlImportAttributes.Add("overlayId", nav.GetAttribute("overlayId", ""));
                    xmlImportAttributes.Add("overlayUid", nav.GetAttribute("overlayUid", ""));
                    xmlImportAttributes.Add("projectName", nav.GetAttribute("projectName", ""));
                    xmlImportAttributes.Add("projectUid", nav.GetAttribute("projectUid", ""));
                    xmlImportAttributes.Add("timeZone", nav.GetAttribute("timeZone", ""));

                    return xmlImportAttributes.Count > 0;
                }
                catch (Exception ex)
                {
                    CYVIVEXKernel.LogException(100001, this, ex);
                }
            }
            return false;
        }// ReadXPathImportAtributes


        /// <summary>
        /// Unlike ProcessImport, this does not initialize interface configuration and collects no
        /// proxy information.
        /// </summary>
        public bool ProcessHandshakeImport(CYVIVEXEnvironment environment)
        {
            bool allImportsSuccessful = false;

            CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.HandshakeImportStarted));

            IEnumerable<FileInfo> files = Directory.EnumerateFiles(HandshakeDataFolderImport, "*" + FILE_DATA_SUFFIX)
                                                   .Select(x => new FileInfo(x));
            // False without files; one failed file makes it false.
            allImportsSuccessful = files.Any();
            foreach (FileInfo file in files)
            {
                CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("File: {0}", file));

                file.MoveTo(file.FullName + FILE_WORK_SUFFIX);

                allImportsSuccessful &= ImportHandshake(environment, file);

                // The handshake file is archived whether or not ImportHandshake succeeded.
                file.MoveTo(file.FullName.Replace(FILE_WORK_SUFFIX, FILE_ARCHIVE_SUFFIX));

            }// foreach
            CYVIVEXKernel.LogCustomizing(System.Reflection.MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.HandshakeImportFinished));

            return allImportsSuccessful;
        }// ProcessHandshakeImport

        #endregion Public methods


    }// class FileBasedImportManager
}
