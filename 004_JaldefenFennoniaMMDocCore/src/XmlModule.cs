using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore {
	
	/// <summary>
	/// Creates Xml documentation of concrete one module.
	/// </summary>
	public class XmlModule : XmlBaseEntity {

		public XmlModule(Type type, Options options) : base(type, options) 
		{
			XmlDataDocument xml = new XmlDataDocument();
			chief = xml.CreateElement("module");
			chief.SetAttribute("name", type.FullName);
			chief.SetAttribute("namespace", type.Namespace);
			chief.SetAttribute("shortname", type.Name);
			AppendAttributes();
		}

		/// <summary>
		/// Saves Icon of this module 'type' into directory 'savedir'.
		/// </summary>
		/// <param name="savedir">Directory where icon of this module will be saves.</param>
		public void SaveModuleIcon(string savedir)
		{
			try 
			{
				string fileName = ModuleInfoAttribute.GetIconName(type);
				// The default module icon is not exported; only custom icons get a file and an
				// "icon" attribute.
				if (!fileName.Equals("Jaldefen.Fennonia.Core.fennonia_module.ico"))
				{
					string saveName = type.Namespace + "." + fileName;
					System.Drawing.Icon imgicon = ModuleInfoAttribute.GetIcon(type);
					// Resizes to 32x32 before saving.
					imgicon = new System.Drawing.Icon(imgicon, 32, 32);
					Stream iconFile = File.Create(Path.Combine(savedir, saveName));
					imgicon.Save(iconFile);
					iconFile.Close();
					chief.SetAttribute("icon", saveName);
				}
			} 
			catch (Exception)
			{
				// Created but not thrown; a failed icon only produces a warning when warnings are
				// on.
				new FennoniaException(this, "Icon of module " + type.FullName + " cannot be saved.");
				Report.AddIf(options.ShowWarnings, 
					"WARNING: Icon of module " + type.FullName + " cannot be saved.",
					Report.INDENT);
			} 
		}

		/// <summary>
		/// Fills attributes of a module.
		/// </summary>
		/// <returns>Hashtable with attributes' names and values.</returns>
		private Hashtable Attributes2Hashtable()
		{
			// Hashtable iteration order is unspecified, so the "modatt" elements do not follow the
			// order added here.
			Hashtable modatts = new Hashtable(4);

			// description
			string mvealt = ModuleInfoAttribute.GetDescription(type);

			if (mvealt == string.Empty) Report.AddIf(this.options.ShowWarnings, 
					"WARNING: Module " + type.FullName +
					" has no description. ModuleInfo attribute missing or description is empty string.",
					Report.INDENT);
			modatts.Add("Description", mvealt);

			// author
			mvealt = ModuleInfoAttribute.GetAuthor(type);
			if (mvealt == string.Empty) Report.AddIf(this.options.ShowWarnings, 
				"WARNING: Module " + type.FullName +
				" has no author. ModuleInfoattribute missing or author is empty string.",
				Report.INDENT);
			// Reads the author a second time instead of reusing mvealt; the value written is the
			// same.
			modatts.Add("Author", ModuleInfoAttribute.GetAuthor(type));

			// date
			modatts.Add("Version", ModuleInfoAttribute.GetDate(type));
			modatts.Add("Type of module", ModuleInfoAttribute.GetModuleType(type));
			return modatts;
		}

		/// <summary>
		/// Appends module attributes and ports to this.chief XmlElement.
		/// </summary>
		protected override void AppendAttributes() 
		{
			XmlDocument doc = chief.OwnerDocument;
			XmlElement xmlAtt, xmlPorts;

			Hashtable modatts = Attributes2Hashtable();

			// appends attributes
			foreach (DictionaryEntry entry in modatts) 
			{
				xmlAtt = doc.CreateElement("modatt");
				xmlAtt.SetAttribute("name", entry.Key.ToString());
				xmlAtt.InnerText = entry.Value.ToString();
				chief.AppendChild(xmlAtt);
			}

			// only concrete modules have ports
			if (!type.IsAbstract)
			{
				// appends ports
				xmlPorts = doc.CreateElement("ports");

				PortInfoAttribute[] ports = PortInfoAttribute.GetPorts(type);
				// Needs a public parameterless constructor, since ports exist only on an instance;
				// a missing one throws out of the XmlModule constructor.
				Jaldefen.Fennonia.Core.Module module = (Jaldefen.Fennonia.Core.Module)Activator.CreateInstance(type);
				foreach (Port port in module.InPorts)
				{
					xmlAtt = doc.CreateElement("port");
					xmlAtt.SetAttribute("name", port.Name);
					xmlAtt.SetAttribute("type", "in");

					// Ports without a matching PortInfo attribute are still listed, just with
					// empty text.
					PortInfoAttribute p = IsPortContainedInAttributes(port, ports);
					if (p != null) xmlAtt.InnerText = p.Description;
					else Report.AddIf(this.options.ShowWarnings, 
							"WARNING: Module " + type.FullName +
							" has no PortInfo attribute for port named " + port.Name + ".",
							Report.INDENT);
					xmlPorts.AppendChild(xmlAtt);
				}
				foreach (Port port in module.OutPorts)
				{
					xmlAtt = doc.CreateElement("port");
					xmlAtt.SetAttribute("name", port.Name);
					xmlAtt.SetAttribute("type", "out");
					PortInfoAttribute p = IsPortContainedInAttributes(port, ports);
					if (p != null) xmlAtt.InnerText = p.Description;
					else Report.AddIf(this.options.ShowWarnings, 
							"WARNING: Module " + type.FullName +
							" has no PortInfo attribute for port named " + port.Name + ".",
							Report.INDENT);
					xmlPorts.AppendChild(xmlAtt);
				}

				chief.AppendChild(xmlPorts);
			}
		}

		/// <summary>
		/// For a given port gets its corresponding Port attribute
		/// among specified class Port attributes.
		/// </summary>
		/// <param name="port">port to lookup in class attribute port.</param>
		/// <param name="attPorts">Port attributes specified in a class.</param>
		private static PortInfoAttribute IsPortContainedInAttributes(Port port, PortInfoAttribute[] attPorts) 
		{
			foreach (PortInfoAttribute a in attPorts) 
			{
				if (port.Name.Equals(a.Name)) return a;
			}
			return null;
		}

		/// <summary>
		/// Appends XML comments to the Xml object.
		/// </summary>
		/// <remarks>
		/// Uses Documentation object to read library comments file.
		/// </remarks>
		/// <param name="xml">Documentation object including method comments.</param>
		public override void AppendComments(XmlDocument xml) 
		{
			base.AppendComments(xml);

			XmlNode node = ModuleMethodsComment(xml);
			if (node != null) 
				this.chief.AppendChild(node);

			// gui public properties
			node = GuiPropertiesToXml();
			if (node != null) 
				this.chief.AppendChild(node);

			// event handlers
			XmlComments comments = new XmlComments(type, xml, chief.OwnerDocument);
			// Events come after methods and GUI properties in the module element.
			AppendEvents(comments.Events);
		}

		/// <summary>
		/// Makes Xml documentation for methods belonging
		/// to this module: InvokeSetup.
		/// </summary>
		/// <param name="doc">XML document including comments.</param>
		/// <returns></returns>
		private XmlNode ModuleMethodsComment(XmlDocument doc) 
		{
			string invString = "M:" + type.FullName.Replace('+', '.') + ".";
			string member_name;
			XmlDocument d = this.chief.OwnerDocument;
			XmlElement elem = d.CreateElement("methods");

			try
			{
				XmlElement xelem;
				// Assumes the comment file has a root with a "members" child; otherwise node is
				// null and the loop throws a NullReferenceException, which this catch does not
				// handle.
				XmlNode node = doc.DocumentElement.SelectSingleNode("members");

				int i = 0;
				foreach (XmlElement member in node.SelectNodes("member")) 
				{
					member_name = member.GetAttribute("name");
					// Picks every overload of InvokeSetup, since the ID prefix also matches names
					// that continue past it.
					if (member_name.StartsWith(invString + "InvokeSetup")) 
					{
						// Keeps only the member part, e.g. "M:N.Mod.InvokeSetup(System.Int32)"
						// becomes "InvokeSetup(System.Int32)".
						member_name = member_name.Substring(invString.Length);
						xelem = (XmlElement)d.ImportNode(member, true);
						xelem.RemoveAllAttributes();
						xelem.SetAttribute("name", member_name);
						elem.AppendChild(xelem);
						++i;
					}
				}

				if (i > 0)
					return elem;
				else
					return null;
			} 
			catch (IOException e)
			{
				throw new FennoniaException(this, e.Message);
			}
		}

		/// <summary>
		/// Gets all public gui properties as Hashtable.
		/// </summary>
		/// <returns></returns>
		protected Hashtable GetGuiPublicProperties()
		{
			DescriptionAttribute[] des;
			BrowsableAttribute[] brow;
			Hashtable prophash = new Hashtable();
			PropertyInfo[] props = type.GetProperties(
				BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
			
			foreach (PropertyInfo prop in props) 
			{
				des = (DescriptionAttribute[])
					prop.GetCustomAttributes(typeof(DescriptionAttribute), false);

				brow = (BrowsableAttribute[])
					prop.GetCustomAttributes(typeof(BrowsableAttribute), false);

				// A property is listed when it has a Description and is either marked
				// Browsable(true) or carries no Browsable attribute.
				if (des.Length > 0 && ((brow.Length > 0 && brow[0].Browsable) || brow.Length < 1))
					prophash.Add(prop.ToString(), prop);
			}
			
			return prophash;
		}

		/// <summary>
		/// Gets all public gui properties as Xml element.
		/// </summary>
		/// <returns></returns>
		protected XmlElement GuiPropertiesToXml() 
		{
			XmlElement elem;
			Hashtable prophash = this.GetGuiPublicProperties();
			
			// No qualifying properties gives null, so no empty "guiproperties" element is
			// appended.
			if (prophash.Count < 1) return null;
			
			XmlElement props = chief.OwnerDocument.CreateElement("guiproperties");

			foreach (PropertyInfo var in prophash.Values) 
			{
				elem = chief.OwnerDocument.CreateElement("property");
				elem.SetAttribute("name", var.Name);
				elem.InnerText = ((DescriptionAttribute[])
					var.GetCustomAttributes(typeof(DescriptionAttribute), false))[0].
					Description;
				props.AppendChild(elem);
			}

			return props;
		}
	}
}
