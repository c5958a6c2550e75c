using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Jaldefen.Fennonia.Core;
using System.ComponentModel;
using System.Drawing;
using System;
using System.Text;
namespace Jaldefen.Fennonia.Core
{

	
	///<summary>description</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ModuleInfoAttribute:Attribute
	{
		public const string DEFAULT_ICONNAME="Jaldefen.Fennonia.Core.fennonia_module.ico";
		public const string DEFAULT_GROUP_ICONNAME="Jaldefen.Fennonia.Core.fennonia_group.ico";
		public const string DEFAULT_CATEGORY="unspecified";
		private string author;
		private string description;
		private string category;
		private CategoryData categoryData;
		private CategoryType categoryType;	
					
		private string iconName;
		private DateTime assemblyDate;

		public string Author
		{
			get{return author;}
		}
		public string Description
		{
			get{return description;}
		}
		public string Category
		{
			get{ return category; }
			// The result joins up to three parts with "|": "Type.Data", then "Data.Type", then the
			// assigned value. Parts whose enum is Generic are left out, so Type=A, Data=B and
			// value "x" give "A.B|B.A|x", and Type=A with Data Generic and value "" gives "A".
			set {
				// The stored category is rebuilt from scratch on each assignment, so the assigned
				// value is only ever appended after the generated parts, never kept alone unless
				// both enums are Generic.
				category="";
				string generated="";
				if(categoryType!=CategoryType.Generic)
				{
					generated=categoryType.ToString();
					if(categoryData!=CategoryData.Generic)
						generated+="."+categoryData.ToString();
				}
				if(generated!="")
					category=generated;

				generated="";
				if(categoryData!=CategoryData.Generic)
				{
					generated=categoryData.ToString();
					if(categoryType!=CategoryType.Generic)
						generated+="."+categoryType.ToString();
				}
				if(generated!="")
				{
					if(category!="")
						category+="|";
					category+=generated;
				}

				// A null or empty value adds nothing, so assigning "" just regenerates the
				// category from CategoryType and CategoryData.
				if(value!="" && value!=null)
				{
					if(category=="")
						category=value;
					else
						category+="|"+value;
				}
			}
		}

		public CategoryData CategoryData
		{
			get{return categoryData;}
			set{categoryData=value;}
		}

		public CategoryType CategoryType
		{
			get{return categoryType;}
			set{categoryType=value;}
		}

		public string IconName
		{
			get{return iconName;}
			set{iconName=value;}
		}

		public DateTime AssemblyDate
		{
			get{return assemblyDate;}
		}

		public string Assemblied
		{
			get{return assemblyDate.ToShortDateString();}
			// The text is parsed with the current culture. Any string that fails to parse silently
			// becomes the current time instead of raising an error.
			set
			{
				try
				{
					assemblyDate=DateTime.Parse(value);
				}
				catch(FormatException)
				{
					assemblyDate=DateTime.Now;
				}
			}
		}
			
		
		[Obsolete("Use ModuleInfoAttribute(string author, string description, CategoryType type, CategoryData data)")]
		public ModuleInfoAttribute(string author, string description)
		{
			this.author=author;
			this.description=description;
			// This constructor bypasses the Category setter, so the category stays the plain
			// default with no generated parts.
			this.category=DEFAULT_CATEGORY;
			this.iconName=DEFAULT_ICONNAME;
			this.assemblyDate=System.DateTime.Now;
		}

		public ModuleInfoAttribute(string author, string description, 
			CategoryType type, CategoryData data)
		{
			this.author=author;
			this.description=description;
			this.categoryData=data;
			this.categoryType=type;
			// This must come after categoryData and categoryType are set, because the Category
			// setter reads both to build the category string.
			this.Category="";
			this.iconName=DEFAULT_ICONNAME;
			this.assemblyDate=System.DateTime.Now;
			
		}
		
		/// <summary>
		/// Get author of module.
		/// </summary>
		/// <remarks>
		/// If the module does not provide this information (using 
		/// ModuleInfoAttribute it returns empty string.
		/// </remarks>
		/// <param name="type">Module type.</param>
		/// <returns>module author.</returns>
		public static string GetAuthor(System.Type type)
		{
			return GetModuleAttributes(type,"Author");
		}

		/// <summary>
		/// Get module description as given with ModuleInfoAttribute.
		/// </summary>
		/// <remarks>
		/// If the module does not provide this information (using 
		/// ModuleInfoAttribute it returns empty string.
		/// </remarks>
		/// <param name="type">Module type.</param>
		/// <returns>module description</returns>
		public static string GetDescription(System.Type type)
		{
			return GetModuleAttributes(type,"Description");
		}

		/// <summary>
		/// Get module icon.
		/// </summary>
		/// <remarks>
		/// If the module does not provide this information (using 
		/// ModuleInfoAttribute it returns a default icon. If DEFAULT_ICONNAME 
		/// occurs in icon name then icon is searched in assembly.
		/// </remarks>
		/// <param name="type">Module type.</param>
		/// <returns>Module icon</returns>
		public static Icon GetIcon(System.Type type)
		{
			Stream s;
					
			string iconName
				=ModuleInfoAttribute.GetModuleAttributes(type,"IconName");
			
			// ModuleGroup always gets the group icon from this assembly, whatever icon name its
			// attribute gives.
			if(type.Equals(typeof(Jaldefen.Fennonia.Core.ModuleGroup)))
			{
				try
				{
					s=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(DEFAULT_GROUP_ICONNAME);
					return new Icon(s);
				}
				catch(Exception)
				{
					throw new FennoniaException(
						typeof(Jaldefen.Fennonia.Core.ModuleInfoAttribute),
						"Can't get default group icon "); 
				}
			}

			// A custom name is looked up as a resource next to the module type. If that fails,
			// control falls through to the default module icon instead of raising.
			if(!iconName.Equals(ModuleInfoAttribute.DEFAULT_ICONNAME))
			{
				try
				{
					return new Icon(type,iconName);
				}
				catch(Exception)
				{
				}
			}
			
			// Failing to load the default icon is the only case where this method throws for a
			// non-group type.
			try
			{
				s=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(DEFAULT_ICONNAME);
				return new Icon(s);
			}
			catch(Exception)
			{
				throw new FennoniaException(
					typeof(Jaldefen.Fennonia.Core.ModuleInfoAttribute),
					"Can't get default icon "); 
			}
			
		}

		public static string GetIconName(System.Type type)
		{
			return GetModuleAttributes(type,"IconName");
		}
		public static string GetDate(System.Type type)
		{
			return GetModuleAttributes(type,"AssemblyDate");
		}
		
		public static string GetModuleType(System.Type type)
		{
			return GetModuleAttributes(type,"Category");
		}

		

		/// <summary>
		/// Only the first ModuleInfoAttribute on the type is consulted, and inherited attributes
		/// are ignored. Without an attribute, IconName and Category fall back to the defaults and
		/// every other name gives an empty string. A null type gives an empty string even for
		/// IconName and Category.
		/// </summary>
		private static string GetModuleAttributes(System.Type type,
			string nameOfAttribute)
		{
			if (type==null)
				return string.Empty;

			object[] attributes;
			attributes=type.GetCustomAttributes(
				typeof(ModuleInfoAttribute),false);

			foreach(ModuleInfoAttribute attr in attributes)
			{
				switch (nameOfAttribute)
				{
					case "IconName": return attr.IconName;
					case "Author": return attr.Author;
					case "Description" : return attr.Description;
					case "AssemblyDate" : return attr.AssemblyDate.ToShortDateString();
					case "Category" : return attr.Category;
				}
			}

			switch (nameOfAttribute)
			{
				case "IconName": return DEFAULT_ICONNAME;
				case "Category": return DEFAULT_CATEGORY;
			}

			return string.Empty;
		}


	}

}
#region Globals

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Summary description for Globals.
	/// </summary>
	public sealed class Globals
	{
		public const string ApplicationNameShort="FENNONIA";
		public const string ApplicationNameLong="Modular Visualization Environment";
		public const string ApplicationVersion="2.0";
		public const string ApplicationWebsite="http://fennonia.example/research/fennonia2";
		public const string ApplicationCopyright="©2004–2010 Example University";
		/// <summary>
		/// Architecture the application runs as, shown beside its version ("32-bit" or "64-bit").
		/// </summary>
		public static string ApplicationArchitecture{get{return IntPtr.Size==8?"64-bit":"32-bit";}}

		/// <summary>
		/// writeTarget codes for debug level
		/// </summary>
		/// <remarks>
		/// Several writeTarget codes can be combined using or operator (see
		/// sample bellow).
		/// </remarks>
		/// <example>
		/// Globals.DebugLevel0=Globals.WriteTarget.ConsoleAndLog;
		/// </example>
		[Flags]
			public enum WriteTarget:int
		{
			/// <summary>
			/// Specifies that writing should not be done to anywhere.
			/// </summary>
			None	 = 0x0000,
			/// <summary>
			/// Specifies that writing item to ConsoleForm.
			/// </summary>
			Console  = 0x0001,
			/// <summary>
			/// Specifies that writing item to Debug monitor.
			/// </summary>
			Debug    = 0x0002,
			/// <summary>
			/// Specifies that writing item to Experiment log. Only items 
			/// specified by WriteLog method calls go into experiment log, not
			/// the items written by WriteDebug method calls.
			/// </summary>
			Log      = 0x0004,
			/// <summary>
			/// Configuration code to write both to ConsoleForm and Experiment
			/// log.
			/// </summary>
			ConsoleAndLog = Console | Log
								
		}

		/// <summary>
		/// Gathers information about modules configuration experiments.
		/// </summary>
		public static ExperimentLog  experimentLog
			= new ExperimentLog();

		/// <summary>
		/// Specifies where output of WriteDebug(0,...) should go to
		/// </summary>
		public static WriteTarget	 
			DebugLevel0
			= WriteTarget.Console;
		/// <summary>
		/// Specifies where output of WriteDebug(1,...) should go to
		/// </summary>
		public static WriteTarget	DebugLevel1
			= WriteTarget.Debug;
		/// <summary>
		/// Specifies where output of WriteDebug(2,...) should go to
		/// </summary>
		public static WriteTarget	DebugLevel2
			= WriteTarget.None;
		
		/// <summary>
		/// Specifies if use trace instead of debug
		/// </summary>
		public static bool useTrace=false;


		/// <summary>
		/// Stores list of all paths in which should be FENNONIA searching for the
		/// modules/libs etc. (merged from all app.config files)
		/// </summary>
		private static string[]  libPaths; 

		private static FormsHost	formsHost=null;
				

		/// <summary>
		/// Get libPaths value.
		/// </summary>
		public static string[] LibPaths{get{return libPaths;}}
		
		/// <summary>
		/// Get and set formsHost value.
		/// </summary>
		public static FormsHost	FormsHost
		{
			get{return formsHost;}
			set{formsHost=value;}
		}	
		/// <summary>
		/// This is the only way to change libPaths, due the possibility of
		/// relative paths specified (see the setter).
		/// </summary>
		internal static string[] SetLibPaths
		{
			// Relative entries are resolved against the current working directory when this setter
			// runs, so later directory changes do not move them.
			set
			{
				int i=0;
				string s="";
				string[] al=new string[value.Length];
				value.CopyTo(al,0);
				libPaths=al;

				foreach(string os in al)
				{
					if(!Path.IsPathRooted(os))
						libPaths[i]=Path.GetFullPath(os);

					// PrivateBinPath receives the entries as given, each followed by ";", e.g.
					// {"libs", "c:/x"} gives "libs;c:/x;".
					s+=os+";";
					i++;
				}
				// The change is made on the object returned by SetupInformation.
				AppDomainSetup info=AppDomain.CurrentDomain.SetupInformation;
				info.PrivateBinPath=s;

			}
		}
			
						

		public static string	lastDebugModuleName="";
		public static string	lastTraceModuleName="";
		public static string	lastConsoleModuleName="";
		
		/// <summary>
		/// Number format info as used by FENNONIA for double and single double.
		/// </summary>
		public static NumberFormatInfo nfi=new CultureInfo("en-US", false).NumberFormat;

		public static double EpsilonDoubleImplicit=1.5e-323;
		public static float EpsilonFloatImplicit=4e-45f;


		private Globals()
		{
		}

		#region Library related methods
		/// <summary>
		/// Get lib/module name in which is object defined
		/// </summary>
		/// <param name="myObject"></param>
		/// <returns></returns>
		public static string GetLibraryName(object myObject)
		{
			return myObject.GetType().Assembly.GetName().Name;
		}

		/// <summary>
		/// Get lib/module name in which is type defined
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string GetLibraryName(System.Type type)
		{
			return type.Assembly.GetName().Name;
		}
		/// <summary>
		/// Find Fennonia module / lib/ object according to Fennonia standard
		/// </summary>
		/// <param name="typeName"></param>
		public static Type FindType(string typeName)
		{
			//typeName is not a fully qualified name, so we have to search
			//in all loadeded libraries for it
			Type t=null;
			// A name without a dot is matched as a suffix of the full name, and the first hit in
			// library load order wins. "Map" would therefore match any type whose full name ends
			// in "Map", not only one named exactly so.
			if(typeName.IndexOf('.')==-1)
			{
				ArrayList assemblies=GetAllLibraries();
				foreach(Assembly a in assemblies)
				{
					foreach(Type myType in a.GetTypes())
					{
						if(myType.FullName.EndsWith(typeName))
						{
							return myType;
						}
					}
				}

				// Unlike GetLibrary, failure here throws FennoniaException rather than returning null.
				throw new FennoniaException(
					typeof(Globals),
					"Cannot find type type "+typeName);
			}
			else
			{
				ArrayList assemblies=GetAllLibraries();
				foreach(Assembly a in assemblies)
				{
					t=a.GetType(typeName);
					if(t!=null)
						return t;
				}

				throw new FennoniaException(
					typeof(Globals),
					"Cannot find type type "+typeName);
			}

		}


		/// <summary>
		/// Find Fennonia module / lib/ object according to Fennonia standard
		/// in given libries only
		/// </summary>
		/// <param name="libNames"></param>
		/// <param name="typeName"></param>
		public static Type FindType(IEnumerable libNames, string typeName)
		{
			// A null list gives null, but an empty list falls through to the exception below.
			if(libNames==null)
				return null;
			if(typeName.IndexOf('.')==-1)
			{
				//typeName is not a fully qualified name, so we have to search
				//in all loadeded libraries for it
				foreach(string libName in libNames)
				{
					Assembly asm=GetLibrary(libName);
					if(asm!=null)
						foreach(Type myType in asm.GetTypes())
						{
							if(myType.FullName.EndsWith(typeName))
							{
								return myType;
							}
						}

					// if above fails try to find it in all other assemblies
					ArrayList assemblies=GetAllLibraries();
					foreach(Assembly a in assemblies)
					{
						foreach(Type myType in a.GetTypes())
						{
							if(myType.FullName.EndsWith(typeName))
							{
								return myType;
							}
						}
					}
				}
			}
			else
			{
				foreach(string fullName in libNames)
				{
					Assembly asm=GetLibrary(fullName);
					if(asm!=null)
					{
						Type t=asm.GetType(typeName);
						if(t!=null)
							return t;

					}
					
					ArrayList assemblies=GetAllLibraries();
					foreach(Assembly a in assemblies)
					{
						Type t=a.GetType(typeName);
						if(t!=null)
							return t;
					}


				}
			}

			throw new FennoniaException(
				typeof(Globals),
				"Cannot find type "+typeName);

		}

		/// <summary>
		/// Returns library assembly for given name.
		/// </summary>
		/// <param name="name">The lib name having on of following forms:
		/// folderName.dll, folderName.exe, or folderName. </param>
		/// <returns>Assembly if loaded, null if not loaded, no exceptions
		/// are thrown.</returns>
		public static Assembly	GetLibrary(string name)
		{
			//load libraries with Fennonia specified naming convention
			ArrayList filesToLoad=new ArrayList();
			foreach(string libPath in libPaths)
			{
				if(Directory.Exists(libPath))
				{
					// The exact name is tried first, then with ".exe" and then with ".dll" added,
					// across all lib paths. The first file that loads wins.
					filesToLoad.AddRange(
						Directory.GetFiles(libPath,name));
					filesToLoad.AddRange(
						Directory.GetFiles(libPath,name+".exe"));
					filesToLoad.AddRange(
						Directory.GetFiles(libPath,name+".dll"));
				}
			}
			if(filesToLoad.Count==0)
			{
				return null;
			}
			// Load failures are swallowed so that the next candidate file can be tried. Null means
			// nothing loadable was found.
			foreach(string file in filesToLoad)
			{
				try
				{
					Assembly assembly=Assembly.LoadFrom(file);

					return assembly;
				}
				catch (Exception)
				{
					// most probably an attempt to load a not .NET assembly
				}
			}
			return null;
		}

		/// <summary>
		/// Loaded libs into memory.
		/// </summary>
		/// <returns>list of all loaded libraries.</returns>
		public static ArrayList	GetAllLibraries()
		{
			// Every .exe and .dll in every lib path is loaded on each call, so callers that call
			// this repeatedly pay for the directory scan each time.
			ArrayList filesToLoad=new ArrayList();
			ArrayList assemblies=new ArrayList();
			
			//load libraries with Fennonia specified naming convention
			foreach(string libPath in libPaths)
			{
				if(Directory.Exists(libPath))
				{
					filesToLoad.AddRange(Directory.GetFiles(libPath,"*.exe"));
					filesToLoad.AddRange(Directory.GetFiles(libPath,"*.dll"));
				}
			}
			// Files that cannot be loaded are skipped silently, so the result may hold fewer
			// libraries than there are files.
			foreach(string file in filesToLoad)
			{
				try
				{
					Assembly assembly=Assembly.LoadFrom(file);
					assemblies.Add(assembly);
				}
				catch(BadImageFormatException)
				{
					// most probably an attempt to load a not .NET assembly
				}
				catch (Exception )
				{
					// nothing, just try all possible files (*.dll etc.)
				}	
			}
				
			return assemblies;
		}
		#endregion

	}

}
#endregion
#region ExperimentLog
namespace Jaldefen.Fennonia.Core
{
	
	///<summary>Stores the results of module configuration experiments</summary>
	public class ExperimentLog
	{
		/// <summary>
		/// Triggered when an item is added to log
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Enables (disables) logging
		/// </summary>
		private bool enabled=true;

		/// <summary>Determines whether we are storing the experiments to disk</summary>
		/// <remarks>This setting is used for saving the intermediate results of
		/// current experiment. When enabled, a file <em>name of current
		/// map</em>.001.autosave will appear in the directoty of the map. This
		/// file is updated with the log each time an item is written. There
		/// will be one file for each simulation session. The sequence
		/// number corresponds with the simulation starts.
		/// </remarks>
		private bool asEnabled=true;

		private int asCounter;

		public ExperimentLog()
		{
			experiments=new List<Experiment>();
		}

		/// <summary>All experiments</summary>
		public List<Experiment> Experiments
		{
			get { return experiments; }
		}

		/// <summary>Experiment at top level</summary>
		/// <returns>Active experiment</returns>
		public Experiment CurrentExperiment
		{
			// Null while the log is empty.
			get { return experiments.Count>0 ? experiments[experiments.Count-1] : null; }
		}


		/// <summary>Add new experiment to the log</summary>
		/// <remarks>Also stops the previous experiment if it was active</remarks>
		public void NewExperiment()
		{
			// Stopping adds a "general" entry with the running time to the previous experiment
			// before the new one becomes current.
			if (experiments.Count>0 && CurrentExperiment.Running)
				CurrentExperiment.Stop();
			experiments.Add(new Experiment());
		}


		/// <summary>Indicates whether there are any experiments to be logged</summary>
		/// <returns>True if ExperimentLog is enabled</returns>
		public bool Enabled
		{
			get	{ return enabled; }
			set	{ enabled=value; }
		}

		/// <summary>Enables (disables) the autosave function</summary>
		public bool AutoSave
		{
			get { return asEnabled; }
			set { asEnabled=value; }
		}


		/// <summary>Internal counter for <see cref="AutoSave"/> function</summary>
		public int AutoSaveCounter
		{
			get { return asCounter; }
			set { asCounter=value; }
		}

		/// <summary>Outputs experiment log into XML file</summary>
		/// <param name="fileName">Where to store</param>
		public void ExportXML(string fileName)
		{
			// The file is written as UTF-16, and an existing file is overwritten.
			XmlTextWriter writer=new XmlTextWriter(fileName, Encoding.Unicode);
			// If they're going to be editing these with console,
			// make sure the format is readable. Reading speed is not concern now.
			writer.Indentation=1;
			writer.IndentChar='\t';
			writer.Formatting=Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("ExperimentLog");

			foreach(Experiment e in experiments)
				e.ExportXML(writer);

			writer.WriteEndElement();
			writer.Close();
		}


		public void ImportXML(string fileName)
		{
			List<Experiment> result=new List<Experiment>();
			
			using (XmlTextReader reader=new XmlTextReader(fileName))
			{
				// A null resolver keeps the reader from fetching external entities or DTDs
				// referenced by the file.
				reader.XmlResolver=null;
				reader.WhitespaceHandling=WhitespaceHandling.None;

				reader.MoveToContent();
				bool isEmptyLog=reader.IsEmptyElement;
				reader.ReadStartElement("ExperimentLog");
				while(reader.Name=="Experiment")
					result.Add(new Experiment(reader));
				if (!isEmptyLog)
					reader.ReadEndElement();
			}

			// The current list is replaced only after the whole file has been read, so a malformed
			// file throws and leaves the existing experiments untouched.
			experiments=result;
		}


		/// <summary>Stores current experiment to file</summary>
		public void ExportXMLCurrentOnly(string fileName)
		{
			XmlTextWriter writer=new XmlTextWriter(fileName, Encoding.Unicode);
			writer.WriteStartDocument();
			writer.WriteStartElement("ExperimentLog");
			CurrentExperiment.ExportXML(writer);
			writer.WriteEndElement();
			writer.Close();
		}


		/// <summary>Clears all bubbles researchers left behind :-)</summary>
		public void Clear()
		{
			experiments.Clear();
		}

		/// <summary>All experiments</summary>
		private List<Experiment> experiments;

		/// <summary>
		/// Handler for simulation start event, to handle autosave counter
		/// </summary>
		public void SimulationStartHandler(Object source)
		{
			// The counter advances only while autosave is on, so each simulation start with
			// autosave enabled begins a new autosave file number.
			if (asEnabled)
				asCounter++;
		}

		/// <summary>
		/// Registers map to log events which change the experiment
		/// </summary>
		public void RegisterMap(ModuleMap map)
		{
			map.SimulationStarted+=new Module.SimulationStartedEventHandler(SimulationStartHandler);
		}

		/// <summary>Writes log for given experiment</summary>
		public void WriteLog(Module source, string identifier, object item)
		{
			if (enabled)
			{
				// Without auto increment a run starts no experiment, so an empty log gets one here.
				if (CurrentExperiment==null)
					NewExperiment();
				// Items are grouped by module name. Two modules with the same name share one
				// group.
				if (!CurrentExperiment.Items.ContainsKey(source.Name))
					CurrentExperiment.Items[source.Name]
						=new Dictionary<string,ExperimentItem>();

				// A second write with the same identifier replaces the earlier value instead of
				// adding another one.
				CurrentExperiment.Items[source.Name][identifier]
					=new ExperimentItem(source, identifier, item);

				
				// Subscribers receive null event arguments.
				if (Changed!=null)
					Changed(this, null);

				if (asEnabled)
				{
					string folder, filename;

					if (source.ModuleMap.FileName==null)
					{
						folder="";
						filename="UntitledMap";
					}
					else
					{
						folder=Path.GetDirectoryName(source.ModuleMap.FileName)+Path.DirectorySeparatorChar;
						filename=Path.GetFileNameWithoutExtension(source.ModuleMap.FileName);
					}
					
					// Cannot use Globals.experimentLog, because
					// command line users may write their own ExperimentLog objects.
					filename=String.Format("{0}{2}.{1:000}.autosave", folder, asCounter, filename);
					// The whole log, not only the current experiment, is rewritten on every logged
					// item.
					ExportXML(filename);
				}

	
			}
		}
	}


	/// <summary>Stores one experiment</summary>
	/// <remarks>By experiment we mean one complete simulation session</remarks>
	public class Experiment
	{
		public void ExportXML(XmlWriter target)
		{
			target.WriteStartElement("Experiment");
			foreach(string col in items.Keys)
			{
				target.WriteStartElement("Source");
				target.WriteElementString("Name",col);
				foreach(ExperimentItem item in items[col].Values)
				{
					target.WriteStartElement("Item");
					target.WriteElementString("Identifier",item.Identifier);
					// Only the ToString text of each value is stored.
					target.WriteElementString("Value",item.Item.ToString());
					target.WriteEndElement();
				}
				target.WriteEndElement();
			}
			target.WriteEndElement();
		}

		public Experiment(XmlTextReader reader)
		{
			this.items=new Dictionary<string,Dictionary<string,ExperimentItem>>();

			bool isEmptyExperiment=reader.IsEmptyElement;
			reader.ReadStartElement("Experiment");
			while(reader.Name=="Source")
			{
				reader.ReadStartElement("Source");
				string col=reader.ReadElementString("Name");
				// A Source element with no Item children creates no entry, so an empty module
				// group is lost on import.
				while(reader.Name=="Item")
				{
					reader.ReadStartElement("Item");
					ExperimentItem item=new ExperimentItem();
					item.Identifier=reader.ReadElementString("Identifier");
					item.Item=reader.ReadElementString("Value");
					if (!items.ContainsKey(col))
						items[col]=new Dictionary<string,ExperimentItem>();
					items[col][item.Identifier]=item;
					reader.ReadEndElement();
				}
				reader.ReadEndElement();
			}
			if (!isEmptyExperiment)
				reader.ReadEndElement();
		}

		/// <summary>Is this experiment still alive?</summary>
		public bool Running
		{
			get { return running; }
		}

		/// <summary>Collection name</summary>
		/// <returns>Collection of Items</returns>
		public Dictionary<string, Dictionary<string,ExperimentItem>> Items
		{
			get { return items; }
		}

		public Experiment()
		{
			items=new Dictionary<string, Dictionary<string, ExperimentItem>>();
			// Running time is measured from construction. Imported experiments keep the default
			// start time and are not marked running.
			experimentStart=DateTime.Now;
			running=true;
		}


		/// <summary>Mark experiment as finished</summary>
		public void Stop()
		{
			running=false;
			Dictionary<string, ExperimentItem> col=new Dictionary<string, ExperimentItem>();
			col.Add("Running time",new ExperimentItem(null, "Running time", DateTime.Now-experimentStart));
			// Add throws if a "general" key already exists, so calling Stop twice, or logging from
			// a module named "general", makes this fail.
			Items.Add("general", col);
		}


		/// <summary>Indicates whether the experiment is still running</summary>
		private bool running;

		private DateTime experimentStart;

		
		private Dictionary<string, Dictionary<string,ExperimentItem>> items;
	}

	/// <summary>Item in the ExperimentLog</summary>
	public struct ExperimentItem
	{
		private Module source;
		private object item;
		private string identifier;
		
		public Module Source
		{
			get { return source; }
			set { source=value; }
		}

		public object Item
		{
			get { return item; }
			set { item=value; }
		}

		public string Identifier
		{
			get { return identifier; }
			set { identifier=value; }
		}

		public ExperimentItem(Module source, string identifier, object item)
		{
			this.source=source;
			this.identifier=identifier;
			this.item=item;
		}
	}
}
#endregion
namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Description of DataObject.
	/// </summary>
	[DataObjectAttribute(@"Base class for any data to be shared among modules.")]
	public abstract class DataObject:IDataObject
	{
		/// <summary>
		/// Writes object to or reads from a file.
		/// 
		/// </summary>
		public abstract void WriteData(System.Xml.XmlTextWriter xmlTextWriter);
		/// <summary>
		/// Writes object to or reads from a file.
		/// 
		/// </summary>
		public abstract void ReadData(System.Xml.XmlTextReader xmlTextReader);
		/// <summary>
		/// Makes copy of object
		/// </summary>
		public abstract IDataObject DeepCopy();
		/// <summary>
		/// Checks consistency (in case of data array).
		/// </summary>
		public abstract bool CheckConsistence();

		/// <summary>
		/// Time of the last modification, in ticks.
		/// </summary>
		protected long	modificationTime;

		protected List<string> libNames;

		public DataObject()
		{
			libNames=new List<string>();
			// Every data object starts with the name of the assembly that defines its concrete
			// type.
			AddLibName(this.GetType());
		}
		/// <summary>this function is for backwards compatibility 
		/// (or when the assembly doesn't use Fennonia Libname convention).
		/// </summary>
		public void AddLibName(string libName)
		{
			if(!libNames.Contains(libName))
			{
				// Everything from the first dot on is dropped, so "Foo.Bar.dll" is stored as
				// "Foo".
				if(libName.IndexOf('.')!=-1)
				{
					libName=libName.Substring(0,libName.IndexOf('.'));
				}
				libNames.Add(libName);
			}
		}

		/// <summary>
		/// This version takes all libs from an IDataObject
		/// </summary>
		/// <param name="dataObject"></param>
		public void AddLibName(IDataObject dataObject)
		{
			if(dataObject==null)
			{
				return;
			}

			// Names copied from another data object are added as they are, without the dot
			// truncation.
			foreach(string l in dataObject.LibNames)
			{
				if(!libNames.Contains(l))
				{
					libNames.Add(l);
				}
			}
		}

		public void AddLibName(System.Type type)
		{
			string libName = Jaldefen.Fennonia.Core.Globals.GetLibraryName(type);
			if(!libNames.Contains(libName))
				libNames.Add(libName);
		}

		/// <summary>
		/// Returns accumulated libs from IDataObjects this DataObjects consists of.
		/// </summary>
		virtual public string[] LibNames
		{
			get
			{ 
				return libNames.ToArray();
			}
		}

		public long ModificationTime
		{
			get{return modificationTime;}
		}

		public void UpdateModificationTime()
		{
			// Ticks are in 100 ns units of local time, so values are comparable only within the
			// same clock setting.
			modificationTime=DateTime.Now.Ticks;
		}


	}
}
#region Exceptions
namespace Jaldefen.Fennonia.Core
{

	/// <summary>
	/// General exceptions in FENNONIA Core. Exceptions in modules should be
	/// derived from this.
	/// </summary>
	public class FennoniaException:Exception
	{
		/// <summary>
		/// Type of object, where the exception has been thrown. Must be
		/// supplied during construction.
		/// </summary>
		private Type sourceType;
		/// <summary>
		/// Flags whether the source of exception is the Module or just an
		/// object inside the module.
		/// </summary>
		private bool isSourceModule;

		/// <summary>
		/// String name of Module, where the exception occured. If not Module,
		/// "?" returned.
		/// </summary>
		private string sourceModuleName="?";

		/// <summary>
		/// Returns the message string, as in case of other exceptions. Note that
		/// the "signature" of exception source is obsolete since it doesn't
		/// provide much information (it is not ensured that such exceptions will
		/// be caught by top-level exception handler in the Module, it may be engine
		/// or even more low-level). Instead, use SourceType (which is always type,
		/// not string) and optionally other exception members if any exists.
		/// </summary>
		[Obsolete("Obsolete. Use other properties to obtain information about source of the exception.")]
		public string SignedMessage
		{
			get { return string.Format("{0}.{1}: {2}", sourceType.ToString(), sourceModuleName, Message); }
		}

		/// <summary>
		/// Type of object in which the exception occured.
		/// </summary>
		public Type SourceType
		{
			get { return sourceType; }
		}

		/// <summary>
		/// Return if the direct source of exception is the Module or not.
		/// </summary>
		public bool IsSourceModule
		{
			get { return isSourceModule; }
		}

		/// <summary>
		/// Name of the module in which the exception occured. If source of
		/// exceptio is not a Module, default "?" string is returned.
		/// Must be supplied during construction.
		/// </summary>
		public string SourceModuleName
		{
			get { return sourceModuleName; }
		}

		/// <summary>
		/// This constructor is no more recommended to use, since cannot properly specify
		/// the source object / type of exception. Use FennoniaException(object source, string message)
		/// instead.
		/// </summary>
		[Obsolete("This constructor is obsolete due the lack of exception source specification.\nUse FennoniaExcpetion(object source, string message) instead.", false)]
		public FennoniaException(string message)
			: base(message)
		{
			// Frame 1 is the method that called this constructor. When a derived exception chains
			// to this constructor, that frame is the derived constructor, so sourceType becomes
			// the exception type itself.
			StackTrace stack=new StackTrace();
			if (stack.FrameCount>1)
				sourceType=stack.GetFrame(1).GetMethod().ReflectedType;
		}

		/// <summary>
		/// Constructs a new FennoniaException. Specify type of object, in which the
		/// exception was thrown!
		/// </summary>
		public FennoniaException(Type source, string message, Exception innerException)
			: base(message, innerException)
		{
			sourceType=source;
		}

		/// <summary>
		/// Constructs a new FENNONIA exception. Specify type of object, in which the
		/// exception was thrown!
		/// </summary>
		public FennoniaException(Type source, string message)
			: this(source, message, null)
		{
		}

		/// <summary>
		/// Constructs a new FENNONIA exception. Specify type of object, in which the
		/// exception was thrown!
		/// </summary>
		public FennoniaException(object source, string message, Exception innerException)
			: base(message, innerException)
		{
			// The source must not be null, since its runtime type is read directly.
			sourceType=source.GetType();
			// Only Module sources set a module name. Any other source keeps "?" and IsSourceModule
			// stays false.
			if (source is Jaldefen.Fennonia.Core.Module)
			{
				sourceModuleName=(source as Module).Name;
				isSourceModule=true;
			}
		}

		/// <summary>
		/// Constructs a new FENNONIA exception. Specify type of object, in which the
		/// exception was thrown!
		/// </summary>
		public FennoniaException(object source, string message)
			: this(source, message, null)
		{
		}
	}

	public class FennoniaConnectException:FennoniaException
	{
		public FennoniaConnectException(object source, string message):base(source, message)
		{}

		[Obsolete("Obsolete. User constructor with specified source.", false)]
		public FennoniaConnectException(string message):base(message)
		{}
		
		public FennoniaConnectException(Type source, string message):base(source, message)
		{}
	}
}
#endregion
