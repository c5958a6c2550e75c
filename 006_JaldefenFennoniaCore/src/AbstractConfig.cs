using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Base of the configurations. Each keeps its settings in the config file of its own assembly
	/// (&lt;assembly file&gt;.config): sections declared by <see cref="MakeXmlSchema"/> hold lists of items or
	/// named items, and appSettings hold single values. Changes are written to the file at once.
	/// </summary>
	public abstract class AbstractConfig
	{
		private const string ITEM = "item";

		private string fileName;

		private XmlDocument doc;

		protected AbstractConfig()
		{
			fileName = GetType().Assembly.Location + ".config";
			Init();
			Load();
		}

		/// <summary>
		/// Sets the defaults; called before <see cref="Load"/>.
		/// </summary>
		protected abstract void Init();

		/// <summary>
		/// Returns the &lt;configSections&gt; element that declares the sections of this configuration.
		/// </summary>
		protected abstract XmlNode MakeXmlSchema();

		/// <summary>
		/// Reads the config file, or starts a new one, and declares the sections of this configuration in it.
		/// </summary>
		protected virtual void Load()
		{
			doc = new XmlDocument();
			if (File.Exists(fileName))
				doc.Load(fileName);
			else
				doc.AppendChild(doc.CreateElement("configuration"));

			XmlElement sections = Section("configSections", true);
			doc.DocumentElement.PrependChild(sections);
			foreach (XmlElement section in MakeXmlSchema().SelectNodes("section"))
			{
				if (sections.SelectSingleNode("section[@name='" + section.GetAttribute("name") + "']") == null)
					sections.AppendChild(doc.ImportNode(section, true));
			}
		}

		private XmlElement Section(string name, bool create)
		{
			XmlElement section = doc.DocumentElement[name];
			if (section == null && create)
				section = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(name));
			return section;
		}

		private void Save()
		{
			try
			{
				doc.Save(fileName);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Cannot save configuration " + fileName + ": " + e.Message);
			}
		}

		/// <summary>
		/// Handler of the section as its declaration names it; a list of items if it names none.
		/// </summary>
		private IConfigurationSectionHandler Handler(string section)
		{
			XmlElement declaration = (XmlElement)Section("configSections", true).SelectSingleNode("section[@name='" + section + "']");
			Type type = declaration == null ? null : Type.GetType(declaration.GetAttribute("type"));
			if (type == null)
				return new ListOfItemsHandler();
			return (IConfigurationSectionHandler)Activator.CreateInstance(type);
		}

		/// <summary>
		/// Items of the section, or null if the file has no such section.
		/// </summary>
		public string[] GetItems(string section)
		{
			XmlElement node = Section(section, false);
			if (node == null)
				return null;
			return Handler(section).Create(null, null, node) as string[];
		}

		/// <summary>
		/// Items of the section in the config file of the assembly whose class this configuration is.
		/// </summary>
		public string[] GetItemsOfConfigFileOfCallingAssembly(string section)
		{
			return GetItems(section);
		}

		public void SetItems(string section, string[] items)
		{
			XmlElement node = Section(section, true);
			node.RemoveAll();
			foreach (string item in items)
				((XmlElement)node.AppendChild(doc.CreateElement(ITEM))).SetAttribute("value", item);
			Save();
		}

		/// <summary>
		/// Named items of the section (key to value), or null if the file has no such section.
		/// </summary>
		public Hashtable GetNamedItems(string section)
		{
			XmlElement node = Section(section, false);
			if (node == null)
				return null;
			return new ListOfNamedItemsHandler().Create(null, null, node) as Hashtable;
		}

		/// <summary>
		/// Sets the named items of the section; other items of the section stay.
		/// </summary>
		public void SetNamedItems(string section, string[] keys, string[] values)
		{
			XmlElement node = Section(section, true);
			for (int i = 0; i < keys.Length; i++)
			{
				XmlElement item = (XmlElement)node.SelectSingleNode(ITEM + "[@key='" + keys[i] + "']");
				if (item == null)
				{
					item = (XmlElement)node.AppendChild(doc.CreateElement(ITEM));
					item.SetAttribute("key", keys[i]);
				}
				item.SetAttribute("value", values[i]);
			}
			Save();
		}

		/// <summary>
		/// Value of the appSettings key, or null if there is none.
		/// </summary>
		public string GetAppSettingsEntry(string key)
		{
			XmlElement settings = Section("appSettings", false);
			if (settings == null)
				return null;
			XmlElement entry = (XmlElement)settings.SelectSingleNode("add[@key='" + key + "']");
			return entry == null ? null : entry.GetAttribute("value");
		}

		public bool GetAppSettingsBoolValue(string key, bool defaultValue)
		{
			bool value;
			if (bool.TryParse(GetAppSettingsEntry(key), out value))
				return value;
			return defaultValue;
		}

		public void SetAppSettingsEntry(string key, object value)
		{
			XmlElement settings = Section("appSettings", true);
			XmlElement entry = (XmlElement)settings.SelectSingleNode("add[@key='" + key + "']");
			if (entry == null)
			{
				entry = (XmlElement)settings.AppendChild(doc.CreateElement("add"));
				entry.SetAttribute("key", key);
			}
			entry.SetAttribute("value", value.ToString());
			Save();
		}
	}

	/// <summary>
	/// Section of items (&lt;item value="..."/&gt;), read as a string array.
	/// </summary>
	public class ListOfItemsHandler : IConfigurationSectionHandler
	{
		public virtual object Create(object parent, object configContext, XmlNode section)
		{
			ArrayList items = new ArrayList();
			foreach (XmlNode node in section.SelectNodes("item"))
				items.Add(((XmlElement)node).GetAttribute("value"));
			return items.ToArray(typeof(string));
		}
	}

	/// <summary>
	/// Section of items read as a string array in which each item stands once.
	/// </summary>
	public class ListOfUniqueItemsHandler : ListOfItemsHandler
	{
		public override object Create(object parent, object configContext, XmlNode section)
		{
			ArrayList items = new ArrayList();
			foreach (string item in (string[])base.Create(parent, configContext, section))
				if (!items.Contains(item))
					items.Add(item);
			return items.ToArray(typeof(string));
		}
	}

	/// <summary>
	/// Section of named items (&lt;item key="..." value="..."/&gt;), read as a hashtable.
	/// </summary>
	public class ListOfNamedItemsHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			Hashtable items = new Hashtable();
			foreach (XmlNode node in section.SelectNodes("item"))
				items[((XmlElement)node).GetAttribute("key")] = ((XmlElement)node).GetAttribute("value");
			return items;
		}
	}
}
