using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CYVIVEX.Kernel;
using System.Xml;
using System.IO;
using System.Reflection;





namespace CYVIVEX.Interface.Module.Comos.Export
{
  /// <summary>
  /// Drives the export per meta proxy and writes each result document to a uniquely named file in
  /// the data folder.
  /// </summary>
  public abstract class FileBasedExportManager : BaseManager
  {
    protected string ImportDataFolder
    {
      get;
      set;
    }


    public FileBasedExportManager(string exportDataFolder, string exportHandshakeFolder, string importHandshakeFolder) :

      base(exportDataFolder, exportHandshakeFolder, importHandshakeFolder)
    {

      LogTitle = "Export to file";
    }


    // so far this is empty
    protected override string LogTypeID
    {
      get
      {
        return "";
      }
    }

    /// <summary>
    /// Process the export of a whole interface for each related meta proxy.
    /// </summary>
    /// <param name="interfaceAdmin">Interface admin objec for export</param>
    /// <returns>true if the whole process exported without errors (but maybe with warnings), false otherwise</returns>
    public bool ProcessExport(InterfaceAdministration interfaceAdmin)
    {
      if (interfaceAdmin == null)
      {
        throw new ArgumentNullException("Interface admin object must not be null!");
      }
      CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ExportStarted), "CUSTOMIZING");
      // there sould be only one related metaproxy but just in case, process all
      bool result = true;
      foreach (MetaProxy mp in interfaceAdmin.TargetMetaProxies())
      {
        CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), string.Format("Process {0} / {1} ( {2} )", mp.Name, mp.Description, mp.ID), "CUSTOMIZING");
        XmlDocument exportDoc;
        // A null document with true result means nothing to write; SaveXmlExport ignores it, but
        // proxies are still persisted. A file that could not be written fails the export, and
        // its proxies are not persisted.
        if (this.ExportData(mp, out exportDoc) && this.SaveXmlExport(exportDoc, interfaceAdmin, mp))
        {
          this.PersistExportedProxies();
        }
        else
        {
          result = false;
        }
      }

      CYVIVEXKernel.LogCustomizing(MethodBase.GetCurrentMethod(), MessageManager.GetMessage(CustomMessages.ExportFinished), "CUSTOMIZING");
      return result;
    }


    /// <summary>
    /// Performs all operations needed for the data export
    /// </summary>
    /// <param name="metaProxy">Meta data for export, all proxies with properties</param>
    /// <param name="exportDocument">Xml document that contains all proxies to export. Nothing to export if document is null. </param>
    /// <returns>True if export data could be created successfully, false otherwise.</returns>
    public abstract bool ExportData(MetaProxy metaProxy, out XmlDocument exportDocument);

    public abstract void PersistExportedProxies();

    /// <summary>
    /// Saves Xmldata to File.
    /// </summary>
    /// <returns>false if the file could not be written, true otherwise</returns>
    private bool SaveXmlExport(XmlDocument exportDoc, InterfaceAdministration interfaceAdmnin, MetaProxy metaProxy)
    {

      if (exportDoc != null)
      {
        try
        {
          // Namespaces information to root node
          foreach (KeyValuePair<string, string> ns in XmlNSManager.GetNamespacesInScope(XmlNamespaceScope.All))
          {
            XmlAttribute attribute;
            XmlUtilities.CreateXmlAttribute(exportDoc.DocumentElement, "xmlns:" + ns.Key, ns.Value, out attribute);
          }

          // Add xml declaration
          XmlUtilities.AddXmlDeclaration(exportDoc);

          XmlUtilities.AddXmlDefaultNamespace(exportDoc, XmlNSManager);

          XmlWriterSettings settings = new XmlWriterSettings();
          settings.Indent = true;
          // The file is written as UTF-16 big endian, and the declaration states this encoding.
          settings.Encoding = Encoding.BigEndianUnicode;

          // Changes the process-wide current directory, so the relative file name below resolves
          // against DataFolder.
          Directory.SetCurrentDirectory(DataFolder);

          using (XmlWriter writer = XmlWriter.Create(this.RelativeExportDataFileName(interfaceAdmnin.Name, metaProxy.Name), settings))
          {
            exportDoc.WriteTo(writer);
            writer.Flush();
          }
        }
        catch (Exception e)
        {
          CYVIVEXKernel.LogException(103014, this, e);
          return false;
        }
      }
      return true;
    }

    protected virtual string RelativeExportDataFileName(string interfaceName, string proxyName)
    {
      // The GUID without dashes keeps file names unique between runs, e.g.
      // "Iface_Pump_3f2a…c1.xml"; empty names become "unknown".
      return string.Format("{0}_{1}_{2}.xml", string.IsNullOrEmpty(interfaceName) ? "unknown" : interfaceName
                                            , string.IsNullOrEmpty(proxyName) ? "unknown" : proxyName
                                            , Guid.NewGuid().ToString().Replace("-", string.Empty)
                                            );
    }

  }
}
