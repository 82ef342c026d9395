/*
 * An XML element as the client keeps it in memory: a name, attributes, child elements and text
 * content. parseFromReader reads one element tree (System.Xml does the parsing), write and
 * ToString give it back as XML text.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace Garrevik.Handy.Util.Xml
{
	public class XMLElement
	{
		/// <summary>
		/// Entries put straight into this public table are not added to attributeNames, and write
		/// only emits names listed there; setAttribute keeps both in step.
		/// </summary>
		public Hashtable attributes = new Hashtable();

		public ArrayList children = new ArrayList();

		/// <summary>
		/// The order in which attribute names were first set; write and enumerateAttributeNames
		/// follow it.
		/// </summary>
		private ArrayList attributeNames = new ArrayList();

		private string name;

		private string content;

		/// <summary>
		/// When true, read trims the collected text at both ends, and each child that read creates
		/// gets the same setting.
		/// </summary>
		private bool skipLeadingWhitespace;

		public XMLElement() : this(null, false)
		{
		}

		public XMLElement(bool skipLeadingWhitespace) : this(null, skipLeadingWhitespace)
		{
		}

		public XMLElement(string name) : this(name, false)
		{
		}

		public XMLElement(string name, bool skipLeadingWhitespace)
		{
			this.name = name;
			this.skipLeadingWhitespace = skipLeadingWhitespace;
		}

		public string getName()
		{
			return name;
		}

		public void setName(string name)
		{
			this.name = name;
		}

		public string getContent()
		{
			return content;
		}

		public void setContent(string content)
		{
			this.content = content;
		}

		public void addChild(XMLElement child)
		{
			children.Add(child);
		}

		public ArrayList getChildren()
		{
			// A copy, so adding to or removing from the result leaves this element's children
			// unchanged.
			return new ArrayList(children);
		}

		/// <summary>Every child element with the given name, in document order.</summary>
		public ArrayList getNodes(string name)
		{
			ArrayList nodes = new ArrayList();
			foreach (XMLElement child in children)
				if (child.getName() == name)
					nodes.Add(child);
			return nodes;
		}

		/// <summary>The first child element with the given name, or null.</summary>
		public XMLElement getSingleNode(string name)
		{
			foreach (XMLElement child in children)
				if (child.getName() == name)
					return child;
			return null;
		}

		public object getAttribute(string name)
		{
			return attributes[name];
		}

		public string getStringAttribute(string name)
		{
			return getStringAttribute(name, null);
		}

		public string getStringAttribute(string name, string defaultValue)
		{
			object value = attributes[name];
			return value == null ? defaultValue : value.ToString();
		}

		public int getIntAttribute(string name, int defaultValue)
		{
			string value = getStringAttribute(name);
			// Surrounding spaces are trimmed first, so " 12 " gives 12; a value that is not an
			// integer makes Int32.Parse throw instead of giving defaultValue.
			return value == null ? defaultValue : Int32.Parse(value.Trim());
		}

		public void setAttribute(string name, object value)
		{
			// Setting a name again replaces its value but keeps its first place and adds no
			// duplicate name.
			if (!attributes.ContainsKey(name))
				attributeNames.Add(name);
			attributes[name] = value;
		}

		public void setIntAttribute(string name, int value)
		{
			setAttribute(name, value.ToString());
		}

		public IEnumerator enumerateAttributeNames()
		{
			return new ArrayList(attributeNames).GetEnumerator();
		}

		public Hashtable getAttributes()
		{
			return new Hashtable(attributes);
		}

		public void parseFromReader(TextReader reader)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// Comments and processing instructions are dropped by the reader, so the loop in read
			// never sees them.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;
			using (XmlReader xml = XmlReader.Create(reader, settings))
			{
				// Skips the declaration and leading whitespace so that read starts on the root
				// element.
				xml.MoveToContent();
				read(xml);
			}
		}

		private void read(XmlReader xml)
		{
			name = xml.Name;
			// Captured before moving to the attributes, because IsEmptyElement is false while the
			// reader sits on an attribute.
			bool empty = xml.IsEmptyElement;
			if (xml.MoveToFirstAttribute())
			{
				do
					setAttribute(xml.Name, xml.Value);
				while (xml.MoveToNextAttribute());
				// Returns to the element node so the following Read continues past it rather than
				// from the last attribute.
				xml.MoveToElement();
			}
			if (empty)
				return;
			StringBuilder text = new StringBuilder();
			// Each nested read consumes its child's own end tag, so this loop stops only at this
			// element's end tag, or at the end of input.
			while (xml.Read() && xml.NodeType != XmlNodeType.EndElement)
			{
				if (xml.NodeType == XmlNodeType.Element)
				{
					XMLElement child = new XMLElement(null, skipLeadingWhitespace);
					child.read(xml);
					addChild(child);
				}
				else if (xml.NodeType == XmlNodeType.Text || xml.NodeType == XmlNodeType.CDATA
					|| xml.NodeType == XmlNodeType.Whitespace || xml.NodeType == XmlNodeType.SignificantWhitespace)
					text.Append(xml.Value);
			}
			string value = skipLeadingWhitespace ? text.ToString().Trim() : text.ToString();
			// "<a/>" leaves content null, "<a></a>" sets it to "", and "<a> <b/> </a>" leaves it
			// null, because text that is only whitespace is dropped when there are children.
			if (children.Count == 0 || value.Trim().Length > 0)
				content = value;
		}

		public void write(TextWriter writer)
		{
			writer.Write('<');
			writer.Write(name);
			foreach (string key in attributeNames)
			{
				writer.Write(' ');
				writer.Write(key);
				writer.Write("=\"");
				writer.Write(escape(Convert.ToString(attributes[key])));
				writer.Write('"');
			}
			// Self-closing only when there are no children and content is null; content "" still
			// writes "<a></a>".
			if (children.Count == 0 && content == null)
			{
				writer.Write("/>");
				return;
			}
			writer.Write('>');
			// Text is written before all children, so text that stood between children in the
			// source comes back joined at the start.
			if (content != null)
				writer.Write(escape(content));
			foreach (XMLElement child in children)
				child.write(writer);
			writer.Write("</");
			writer.Write(name);
			writer.Write('>');
		}

		private static string escape(string text)
		{
			// "&" is replaced first so the entities added by the later replacements are not
			// escaped again.
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		public override string ToString()
		{
			StringWriter writer = new StringWriter();
			write(writer);
			return writer.ToString();
		}
	}
}
