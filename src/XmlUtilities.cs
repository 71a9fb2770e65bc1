/*
 * Supplies XML helpers for building and reading documents. It provides a namespace manager with
 * fixed prefixes and builders for a root scope, child elements, attributes and the declaration.
 * Its XPath readers report false instead of throwing, and they take a namespace manager so that
 * expressions may use its prefixes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos
{
	public class ImportExportXmlNamespaceManager : XmlNamespaceManager
	{
		public ImportExportXmlNamespaceManager(XmlNameTable nameTable)
			: base(nameTable)
		{
			// Registers the prefixes xs, local, cyvivex, comos and xml, so any XPath run with this
			// manager can use them.
			AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
			AddNamespace("local", "http://www.fentalin.com/xs/local");
			AddNamespace("cyvivex", "http://www.fentalin.com/xs/cyvivex");
			AddNamespace("comos", "http://www.fentalin.com/xs/comos");
			AddNamespace("xml", "http://www.w3.org/XML/1998/namespace");
		}
	}

	public class XmlUtilities
	{
		public static void AddXmlDefaultNamespace(XmlDocument xmlDoc, XmlNamespaceManager XmlNSManager)
		{
			if (xmlDoc != null)
			{
				// A null document is ignored, but a document without a root element or a null
				// manager throws.
				XmlElement root = xmlDoc.DocumentElement;
				if (XmlNSManager.DefaultNamespace != null)
				{
					root.SetAttribute("xmlns", XmlNSManager.DefaultNamespace);
				}
			}
		}

		public static bool CreateXmlScope(string rootName, out XmlDocument xmlDocument, out XmlElement element)
		{
			element = null;
			xmlDocument = null;
			if (!string.IsNullOrEmpty(rootName))
			{
				try
				{
					xmlDocument = new XmlDocument();
					// The root is created with no prefix or namespace. An invalid name, such as
					// one starting with a digit, throws, and the catch turns this into false.
					element = xmlDocument.CreateElement(string.Empty, rootName, string.Empty);
					xmlDocument.AppendChild(element);
					return true;
				}
				catch (Exception) { }
			}
			return false;
		}

		public static bool GetXPathValue(XPathNavigator navigator, XmlNamespaceManager XmlNSManager, string expression, out string value, string xmlNs = "")
		{
			value = null;
			if (navigator != null && !string.IsNullOrEmpty(expression))
			{
				try
				{
					// A leading @ reads an attribute of the current node directly: "@id" looks up
					// id, in the namespace bound to the xmlNs prefix when one is given. value is
					// empty when the attribute is missing, and the clone checks existence without
					// moving navigator.
					if (expression.StartsWith("@"))
					{
						string nameSpace = "";
						if (!string.IsNullOrWhiteSpace(xmlNs))
						{
							nameSpace = navigator.GetNamespace(xmlNs);
						}
						value = navigator.GetAttribute(expression.Substring(1, expression.Length - 1), nameSpace);
						return navigator.Clone().MoveToAttribute(expression.Substring(1, expression.Length - 1), nameSpace);
					}
					else
					{
						// Otherwise the expression is evaluated as XPath and the first match's
						// string value is returned; bad syntax or an unknown prefix throws and
						// ends in false.
						XPathNavigator node = navigator.SelectSingleNode(expression, XmlNSManager);
						if (node != null)
						{
							value = node.Value;
							return true;
						}
					}
				}
				catch (Exception) { }
			}
			return false;
		}

		public static bool CreateXmlElement(XmlElement parent, string name, string value, out XmlElement newElement)
		{
			newElement = null;
			if (parent != null)
			{
				newElement = parent.OwnerDocument.CreateElement(name);
				// A null or empty value leaves the element empty; an invalid name throws, since
				// nothing here catches it.
				if (!string.IsNullOrEmpty(value))
				{
					newElement.AppendChild(parent.OwnerDocument.CreateTextNode(value));
				}
				parent.AppendChild(newElement);
				return true;
			}
			return false;
		}

		public static bool CreateXmlAttribute(XmlElement parent, string name, string value, out XmlAttribute newAttribute)
		{
			newAttribute = null;
			if (parent != null)
			{
				newAttribute = parent.OwnerDocument.CreateAttribute(name);
				if (!string.IsNullOrEmpty(value))
				{
					newAttribute.Value = value;
				}
				parent.Attributes.Append(newAttribute);
				return true;
			}
			return false;
		}

		public static XmlDeclaration AddXmlDeclaration(XmlDocument xmlDoc)
		{
			XmlDeclaration xmldecl = null;
			if (xmlDoc != null)
			{
				xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-16", null);
				XmlElement root = xmlDoc.DocumentElement;
				xmlDoc.InsertBefore(xmldecl, root);
			}

			return xmldecl;
		}

		public static bool TryGetXPathResult(XPathNavigator navigator, XmlNamespaceManager XmlNSManager, string expression, bool singleNode, out List<XPathNavigator> result)
		{
			result = new List<XPathNavigator>();
			if (navigator != null)
			{
				if (singleNode)
				{
					try
					{
						XPathNavigator node = navigator.SelectSingleNode(expression, XmlNSManager);
						if (node != null)
						{
							result.Add(node);
						}
					}
					catch (Exception) { }
				}
				else
				{
					try
					{
						XPathNodeIterator nodes = navigator.Select(expression, XmlNSManager);
						if (nodes != null)
						{
							if (nodes.Count > 0)
							{
								while (nodes.MoveNext())
								{
									// The iterator reuses Current as it moves, so each match is
									// cloned to keep its own position.
									result.Add(nodes.Current.CreateNavigator());
								}
							}
						}
					}
					catch (Exception)
					{ }
				}
				// Job done.
			}
			// Errors are swallowed, so false means either no match or a failed evaluation; result
			// is never null.
			return result.Count > 0;
		}
	}
}
