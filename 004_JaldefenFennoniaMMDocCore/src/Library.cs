using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore 
{
	/// <summary>
	/// Wraps one plug-in library: the constructor loads its comment file and collects module and
	/// data object types, and MakeXml turns them into a "library" element.
	/// </summary>
	public class Library 
	{
		// input datas 
		private XmlDocument source;
		private XmlElement chief;
		private string libname;
		private string libdir;

		// extra parameters
		private LibrariesDoc lDoc;

		// stuffs
		private ArrayList moduleTypes = new ArrayList();
		private ArrayList xmlDataObject = new ArrayList();

		/// <summary>
		/// Open library lib_name.dll from directory 'lib_dir' and
		/// corresponding lib_name.xml (if exists) and loads information 
		/// neccessary for building XML library documentation. 
		/// </summary>
		/// <param name="libname">Full name of library to be processed (lib_name.dll + lib_name.xml).</param>
		/// <param name="libdir">Directory with lib_name.dll and lib_name.xml.</param>
		public Library(string libname, string libdir, LibrariesDoc lDoc)
		{
			this.libname = libname;
			this.libdir = libdir;
			this.lDoc = lDoc;

			// trying to load library 
			try 
			{
				// The comment file is loaded before the files are checked, so a missing .xml fails
				// here with the loader's message instead of the one in CheckFiles.
				this.source = new XmlDataDocument();
				this.source.Load(GetXmlFullName);
			} 
			catch (Exception e)
			{
				throw new FennoniaException(this, e.Message);
			} 

			// The result element belongs to its own document, separate from the comment file;
			// module and data object elements are imported into it.
			XmlDataDocument emptydoc = new XmlDataDocument();
			this.chief = emptydoc.CreateElement("library");
			this.chief.SetAttribute("name", this.libname);

			// check files .dll and .xml
			CheckFiles();

			// process types
			Report.Add("Start of loading " + libname + " types.");
			// Types must be collected before MakeXml runs, because the append steps only walk the
			// lists filled here.
			LoadTypesFromLibrary();
			Report.Add("End of loading " + libname + " types.");
		}

		/// <summary>
		/// Each call appends another set of children to the same element, so calling it twice
		/// duplicates the output.
		/// </summary>
		public XmlElement MakeXml()
		{
			Report.Add("Start of converting " + libname + " types into XML.");
			// Order of the children: library attributes, then "modules", then "structures".
			AppendAttributes();		
			AppendModules();
			AppendDataObjects();
			Report.Add("End converting " + libname + " types.");

			return chief; 
		}

		/// <summary>
		/// Checks files input dataa, /// if files don't exist, gets exception.
		/// </summary>
		private void CheckFiles() 
		{
			try 
			{ 
				// Loading the assembly only to validate it; a bad or missing .dll surfaces as an
				// FennoniaException carrying the loader's message.
				Assembly.LoadFrom(GetLibraryFullName);
				if (!File.Exists(GetXmlFullName))
					throw new FennoniaException(this, "Cannot locate input xml file " + GetXmlFullName);
			}
			catch (Exception e) 
			{
				throw new FennoniaException(this, e.Message);
			}
		}

		/// <summary>
		/// Saves information about this library into XmlDocument.
		/// </summary>
		/// <remarks>
		/// Especially types of modules and data objects defined in this library.
		/// </remarks>
		private void LoadTypesFromLibrary() 
		{ 
			try
			{			
				// Gets Assembly object and modules in it.
				Assembly asb = Assembly.LoadFrom(GetLibraryFullName);
				System.Reflection.Module[] modules = asb.GetModules();

				foreach (System.Reflection.Module mod in modules)
				{
					// Gets Types (classes, structs etc.) defined in current module.
					Type[] asbtypes = null;

					try
					{
						// If one type in a module fails to load, the whole library is rejected
						// rather than documenting the rest.
						asbtypes = mod.GetTypes();
					} 
					catch (ReflectionTypeLoadException e)
					{
						throw new FennoniaException(this, e.Message);
					}
					
					// goes through all Types
					foreach (Type t in asbtypes)
					{
						// adding class types
						AddModuleType(t);
						AddDataObjectType(t);
					}
				}
			}
			catch (BadImageFormatException) 
			{
				throw new FennoniaException(this, GetLibraryFullName + " hasn't right format.");
			}
			catch (IOException) 
			{
				// This exception is created but not thrown, so an IOException ends loading with
				// whatever types were already collected.
				new FennoniaException(this, "Cannot read file " + GetLibraryFullName);
			}
		}

		/// <summary>
		/// Check if type is module and if so, adds it type ArrayList.
		/// </summary>
		/// <param name="modType">Type of the module to be added.</param>
		private void AddModuleType(Type modType) 
		{
			// Only strict subclasses count; the base Module type itself is not collected.
			if (modType.IsSubclassOf(typeof(Jaldefen.Fennonia.Core.Module))) 
			{
				moduleTypes.Add(modType);
			}
		}

		/// <summary>
		/// Check if type is data object and if so, adds it type ArrayList.
		/// </summary>
		/// <param name="modType">Type of the module to be added.</param>
		private void AddDataObjectType(Type modType) 
		{
			if (typeof(IDataObject).IsAssignableFrom(modType))
			{
				// try to get custom attributes record from the data object type.
				try 
				{					
					// A type may be both a module and a data object; each check is independent.
					this.xmlDataObject.Add(new XmlDataObject(modType, lDoc.Options));

					// move up in class hierarchy 
					Type t = modType.BaseType;
					// Every ancestor from another assembly is recorded in the shared
					// CrossDataObjects so other libraries' data objects can be referenced.
					while (t != null) 
					{						
						if (!modType.Assembly.FullName.Equals(t.Assembly.FullName))
						{
							// Add on a table that already holds the key throws ArgumentException,
							// which the catch below swallows; the data object itself was already
							// added.
							this.lDoc.CrossDataObjects.Add(t.FullName, t);
						}
						t = t.BaseType;
					}					
				} 
				catch (ArgumentException) {}
				// not a custom attribute -> no metadata is generated
			}
		}
		
		/// <summary>
		/// Appends all assembly attributes to XmlElement attElem.
		/// </summary>
		private void AppendAttributes() 
		{
			XmlDocument doc = chief.OwnerDocument;
			XmlElement xmlAtt;
			
			// gets assembly information & appends to this Xml
			SortedList libatts = GetAllAttributes(GetLibraryFullName);

			foreach (DictionaryEntry entry in libatts) 
			{		
				// Attributes with empty values are left out of the output.
				if (!entry.Value.ToString().Equals("")) 
				{
					xmlAtt = doc.CreateElement("libatt");
					// Strips the one-character order prefix, e.g. "5Version" becomes "Version".
					xmlAtt.SetAttribute("name", entry.Key.ToString().Substring(1));
					xmlAtt.InnerText = entry.Value.ToString();
					chief.AppendChild(xmlAtt);
				}			
			}
		}

		/// <summary>
		/// Gets assembly attributes keyed by their order prefix and name.
		/// </summary>
		/// <param name="assembly">Full name of the assembly file.</param>
		private static SortedList GetAllAttributes(string assembly)
		{
			// SortedList orders by key, so the digit prefixes fix the output order of the
			// attributes.
			SortedList atts = new SortedList();
			atts.Add("1Title", GetAssemblyInfo.GetTitle(assembly));
			atts.Add("2Description", GetAssemblyInfo.GetDescription(assembly));
			atts.Add("3Company", GetAssemblyInfo.GetCompany(assembly));
			atts.Add("4Copyright", GetAssemblyInfo.GetCopyright(assembly));
			atts.Add("5Version", GetAssemblyInfo.GetVersion(assembly));
			atts.Add("6Runtime version", GetAssemblyInfo.GetRuntimeVersion(assembly));
			return atts;
		}

		/// <summary>
		/// Appends modules to the XmlDocument.
		/// </summary>
		/// <remarks>
		/// Creates converter XmlModule and appends it to one new 'structures' tag.
		/// </remarks>
		private void AppendModules() 
		{
			XmlElement structElem;
			XmlModule module;
			
			XmlDocument doc = chief.OwnerDocument;
			structElem = doc.CreateElement("modules");

			foreach (Type t in moduleTypes)
			{
				module = new XmlModule(t, lDoc.Options);
				module.AppendComments(source);
				module.SaveModuleIcon(lDoc.GetSaveDir);
				structElem.AppendChild(doc.ImportNode(module.Xml, true));		
			}

			chief.AppendChild(structElem);	
		}

		/// <summary>
		/// Appends data objects to the XmlDocument.
		/// </summary>
		private void AppendDataObjects() 
		{
			XmlElement structElem, doMetadata;
			XmlDataObject d;
			
			XmlDocument doc = chief.OwnerDocument;
			structElem = doc.CreateElement("structures");

			// we have references to input classes put to the xmlDataObject.
			foreach (XmlDataObject item in xmlDataObject)
			{
				doMetadata = item.MakeXml(this.lDoc.CrossDataObjects, this.source);
				doMetadata.SetAttribute("extern", "no");
				structElem.AppendChild(doc.ImportNode(doMetadata, true));		
			}
			
			chief.AppendChild(structElem);	
		}

		/// <summary>
		/// Gets Xml library documentation.
		/// </summary>
		public XmlElement Xml 
		{
			get { return this.chief; }
		}

		/// <summary>
		/// Gets full name of the assembly.
		/// </summary>
		private string GetLibraryFullName 
		{
			// For libname "Geo" and libdir "plugins" this is "plugins\Geo.dll".
			get { return Path.Combine(libdir, libname) + ".dll"; }
		}

		/// <summary>
		/// Gets name of the assembly.
		/// </summary>
		public string GetLibraryName 
		{
			get { return this.libname; }
		}

		/// <summary>
		/// Gets list of module types in this assembly.
		/// </summary>
		public ArrayList GetModuleTypes 
		{
			get { return this.moduleTypes; }
		}

		/// <summary>
		/// Gets list of data object types in this assembly.
		/// </summary>
		public ArrayList GetXmlDataObject
		{
			get { return this.xmlDataObject; }
		}

		/// <summary>
		/// Gets name of Xml With comments.
		/// </summary>
		public string GetXmlFullName
		{
			get { return Path.Combine(libdir, libname) + ".xml"; }
		}
	}
}
