using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace CYVIVEX.Interface.Module.Comos.Import
{
  /// <summary>
  /// This class is intentend for the erection of the Ack/Nak comos handshake file
  /// </summary>
  public class ComosHandshakeFileManager
  {

    /// <summary>
    /// The hanshake file content
    /// </summary>
    public XmlDocument Handshake
    {
      get;
      private set;
    }

    public XmlElement Root
    {
      get;
      set;
    }

    private Dictionary<string, string> xmlImportAttributes { get; set; }

    /// <summary>
    /// Gets or sets the full filename containing path where the handshake should be saved
    /// </summary>
    public string FullFileName
    {
      get;
      set;
    }

    private object threadLock = new object();


    /// <summary>
    /// Constructor of Ack/Nak comos handshake file manager
    /// </summary>
    /// <param name="prefix">
    /// XML prefix for handshake file
    /// </param>
    /// <param name="localName">
    /// Root name for handshake file
    /// </param>
    /// <param name="namespaceUri">
    /// Namespace URI for handshake file
    /// </param>
    public ComosHandshakeFileManager(string prefix, string localName, string namespaceUri)
    {
      this.Handshake = new XmlDocument();
      this.Root = Handshake.CreateElement(prefix, localName, namespaceUri);
      Handshake.AppendChild(this.Root);
    }

    /// <summary>
    /// The first value for a key wins; later calls never overwrite it. Null input is ignored.
    /// </summary>
    public void AddXmlImportAttributes(IDictionary<string, string> values)
    {
      if (values != null)
      {
        lock (this.threadLock)
        {
          if (this.xmlImportAttributes == null)
          {
            this.xmlImportAttributes = new Dictionary<string, string>();
          }

          foreach (KeyValuePair<string, string> value in values)
          {
            if (!this.xmlImportAttributes.ContainsKey(value.Key))
            { // only add attributes, never update (because first ones are wrong else)
              this.xmlImportAttributes.Add(value.Key, value.Value);
            }
          }
        }
      }
    }

    /// <summary>
    /// Saves the content of the comos handshake file to the disc
    /// </summary>
    /// <returns>false if the file could not be saved</returns>
    public bool SaveHandshakeXML(string FullFileName)
    {
      try
      {
        if (this.Handshake != null)
        {
          // Add xml declaration
          XmlUtilities.AddXmlDeclaration(this.Handshake);

          XmlAttribute attribute;
          lock (this.threadLock)
          {
            if (this.xmlImportAttributes != null)
            {
              foreach (KeyValuePair<string, string> value in this.xmlImportAttributes)
              {
                XmlUtilities.CreateXmlAttribute(this.Handshake.DocumentElement, value.Key, value.Value, out attribute);
              }
            }
          }

          this.Handshake.Save(FullFileName);
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Appends a piece of comos data to the handshake file
    /// </summary>
    /// <param name="item">
    /// The entity item from the comos data
    /// </param>
    public void AppendComosDataToHandshakeXml(string hsRemarks, bool success, XPathNavigator item, string cyvivexUid = "")
    {
      // Successful items get no remark text; the remark is only kept for Nak entries.
      if (this.Root != null)
      {
        string hsElementName = "Nak"; // else see if
        if (success)
        {
          hsRemarks = null;
          hsElementName = "Ack";
        }

        XmlNodeList root = this.Root.GetElementsByTagName(hsElementName);
        XmlElement resultNode = null;
        // Reuses the first matching section anywhere below the root, so each result type exists
        // once.
        if (root == null || (root != null && root.Count == 0))
        {
          XmlUtilities.CreateXmlElement(this.Root, hsElementName, null, out resultNode);
        }
        else
        {
          resultNode = (XmlElement)root[0];
        }

        XmlElement newProxyElem;
        // The element takes the imported item's name and copies its identifying attributes, so the
        // sender can match the answer to its record.
        if (XmlUtilities.CreateXmlElement(resultNode, item.Name, hsRemarks, out newProxyElem))
        {
          XmlAttribute attribute;
          // An explicit cyvivexUid, e.g. one created during import, takes precedence over the one in
          // the item.
          if (string.IsNullOrWhiteSpace(cyvivexUid))
          {
            XmlUtilities.CreateXmlAttribute(newProxyElem, "cyvivexUid", item.GetAttribute("cyvivexUid", ""), out attribute);
          }
          else
          {
            XmlUtilities.CreateXmlAttribute(newProxyElem, "cyvivexUid", cyvivexUid, out attribute);
          }
          XmlUtilities.CreateXmlAttribute(newProxyElem, "comosUid", item.GetAttribute("comosUid", ""), out attribute);
          XmlUtilities.CreateXmlAttribute(newProxyElem, "hashCode", item.GetAttribute("hashCode", ""), out attribute);
          XmlUtilities.CreateXmlAttribute(newProxyElem, "uts", item.GetAttribute("uts", ""), out attribute);
          XmlUtilities.CreateXmlAttribute(newProxyElem, "uuser", item.GetAttribute("uuser", ""), out attribute);
        }
      }
    }



    public bool CreateXmlElement(XmlElement parent, string name, string value, out XmlElement newElement)
    {
      newElement = null;
      if (parent != null)
      {
        newElement = parent.OwnerDocument.CreateElement(name);

        if (!string.IsNullOrEmpty(value))
        {
          newElement.AppendChild(parent.OwnerDocument.CreateTextNode(value));
        }

        parent.AppendChild(newElement);
        return true;
      }
      return false;
    }

    public bool AppendXmlAttribute(XmlElement parent, string name, string value, out XmlAttribute newAttribute)
    {
      newAttribute = null;
      if (parent != null)
      {
        newAttribute = parent.OwnerDocument.CreateAttribute(name);

        // An empty or null value leaves the attribute in place with an empty value.
        if (!string.IsNullOrEmpty(value))
        {
          newAttribute.Value = value;
        }

        //active element
        parent.Attributes.Append(newAttribute);
        return true;
      }
      return false;
    }
  }
}
