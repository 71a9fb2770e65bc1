using System;
using System.Security.Cryptography;
using System.Xml;

namespace CYVIVEX.Interface.Module.Comos.Export
{
  /// <summary>
  /// Holds the export document with its root and the two sections: Data for changed objects, Trash
  /// for deleted ones.
  /// </summary>
  internal class ExportXmlStruct
	{
    public XmlElement DataXmlElement { get; set; }
    public XmlElement TrashXmlElement { get; set; }

    public XmlDocument Document { get; private set; }
    public XmlElement Root { get; private set; }

    public ExportXmlStruct(string xmlName)
    {
      if (string.IsNullOrEmpty(xmlName))
      {
        throw new ArgumentException("XML Name must not be empty!");
      }

      XmlDocument doc;
      XmlElement root;
      if (XmlUtilities.CreateXmlScope(xmlName, out doc, out root))
      {
        Document = doc;
        Root = root;

        XmlElement newNode;
        if (XmlUtilities.CreateXmlElement(root, "Data", null, out newNode))
        {
          DataXmlElement = newNode;
        }

        if (XmlUtilities.CreateXmlElement(root, "Trash", null, out newNode))
        {
          TrashXmlElement = newNode;
         }
      }
      else
      {
        // Throws rather than leaving a half-built struct with a null document.
        throw new Exception("XML Scope Creation failed");
      }
    }

    /// <summary>
    /// check if export xml file needs to be generate, meaning check if any element holds at least one node most expected the data element
    /// </summary>
    /// <returns>true if Xml doc hold data, false otherwise</returns>
    public bool ContainsData()
    {
      bool write = DataXmlElement != null ? DataXmlElement.HasChildNodes : false;
      if (TrashXmlElement != null )
      {
        write |= TrashXmlElement.HasChildNodes;
      }
      return write;
    }
	}
}
