using System;
using System.Xml;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.IQ.IQTHelper
{
	/// <summary>
	/// Provides utilities for Xml.
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// Loads an xml document and returns the inner text of the selected node
		/// </summary>
		/// <param name="xmlFile">path to the xml document</param>
		/// <param name="nodeXPath">path to the xml node to retrieve contents</param>
		/// <returns>String containing the node value</returns>
		public static string GetNodeInnerText(string xmlFile, string nodeXPath)
		{
			
			// early exit conditions
			if (string.IsNullOrEmpty(xmlFile) || string.IsNullOrEmpty(nodeXPath))
			{
				return null;
			}

			XmlDocument document = new XmlDocument();
			// External resources are not resolved while loading.
			document.XmlResolver = null;

			// Load errors such as a missing file or malformed XML are not caught and propagate to
			// the caller.
			document.Load(xmlFile);

			XmlNode node = document.DocumentElement;
			XmlNode selectedNode;

			// The XPath is evaluated relative to the document element, and a missing node returns
			// null.
			selectedNode = node.SelectSingleNode(nodeXPath);

			if (selectedNode != null)
			{
				return selectedNode.InnerText;
			}

			return null;
		}
	}
}
