// Stand-in for the AMS.Profile library, which no package registry here serves. It holds only the
// members that Language calls: Xml keeps sections and entries in an XML file, as
// <profile><section name="..."><entry name="...">value</entry></section></profile>.
using System.IO;
using System.Xml;

namespace AMS.Profile
{
	/// <summary>
	/// Values kept by section and entry.
	/// </summary>
	public abstract class Profile
	{
		public abstract object GetValue(string section, string entry, object defaultValue);

		public abstract void SetValue(string section, string entry, object value);
	}

	/// <summary>
	/// A profile kept in an XML file.
	/// </summary>
	public class Xml : Profile
	{
		private string fileName;

		public Xml(string fileName)
		{
			this.fileName = fileName;
		}

		public override object GetValue(string section, string entry, object defaultValue)
		{
			if(!File.Exists(fileName))
				return defaultValue;

			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement node = Find(Find(doc.DocumentElement, "section", section), "entry", entry);
			if(node == null)
				return defaultValue;

			return node.InnerText;
		}

		public override void SetValue(string section, string entry, object value)
		{
			XmlDocument doc = new XmlDocument();
			if(File.Exists(fileName))
				doc.Load(fileName);
			else
				doc.AppendChild(doc.CreateElement("profile"));

			XmlElement sectionNode = Find(doc.DocumentElement, "section", section);
			if(sectionNode == null)
				sectionNode = Add(doc.DocumentElement, "section", section);

			XmlElement entryNode = Find(sectionNode, "entry", entry);
			if(entryNode == null)
				entryNode = Add(sectionNode, "entry", entry);

			entryNode.InnerText = value.ToString();
			doc.Save(fileName);
		}

		static XmlElement Find(XmlElement parent, string element, string name)
		{
			if(parent == null)
				return null;

			foreach(XmlNode n in parent.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if(e != null && e.Name == element && e.GetAttribute("name") == name)
					return e;
			}

			return null;
		}

		static XmlElement Add(XmlElement parent, string element, string name)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(element);
			e.SetAttribute("name", name);
			parent.AppendChild(e);
			return e;
		}
	}
}
