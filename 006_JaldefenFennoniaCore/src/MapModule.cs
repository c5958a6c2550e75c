using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

namespace Jaldefen.Fennonia.Core
{
	///<summary>
	/// Represents whole map of some activities. This class is used as a container for modules inherited from class Module.
	/// XML saving and loading of the whole map shoud be done using this class.
	///</summary>
	public class MapModule
	{
		public static readonly Size DEFAULT_WINDOW_SIZE = new Size(720, 540);
		
		private const string XML_ROOT = "modulemap";
		private const string XML_LIBRARIES = "libraries";
		private const string XML_MODULES = "modules";
		private const string XML_CONNECTIONS = "connections";
		
		private const string XML_LIBRARY = "lib";
		private const string XML_MODULE = "mod";
		private const string XML_CONNECTION = "conn";
		private const string XML_CONFIG = "config";
		
		private const string XML_TYPE = "type";
		private const string XML_NAME = "name";
		
		private const string XML_XPOSITION = "x";
		private const string XML_YPOSITION = "y";
		
		private const string XML_FROMMODULE = "modfrom";
		private const string XML_TOMODULE = "modto";
		private const string XML_FROMPORT = "portfrom";
		private const string XML_TOPORT = "portto";
		private const string XML_RUNS = "runs";
		private const string XML_ORIENTATION = "orientation";
		private const string XML_PATH = "path";

		private const string XML_GROUP = "group";
		private const string XML_GROUPS = "groups";
		private const string XML_SETUPWIDTH = "setupWidth";
		private const string XML_SETUPHEIGHT = "setupHeight";
		
		private const string XML_WINDOW_STATE = "windowState";
		private const string XML_WINDOW_WIDTH = "width";
		private const string XML_WINDOW_HEIGHT = "height";

		private const string XML_PORTS_PERMUTATION = "portsPermutation";
		private const string XML_PP_SIDE = "side";
		private const string XML_PP_PERMUTATION = "permutation";

		public const FormWindowState DEFAULT_WINDOW_STATE = FormWindowState.Normal;
		
		internal Hashtable modules = new Hashtable();
		
		private Hashtable libraries = new Hashtable();
		
		private Runtime runtime;
		
		private int numRuns = 1;
		
		/// <summary>
		/// Initial size of window where is this map in designer.
		/// </summary>
		public Size mapSize = DEFAULT_WINDOW_SIZE;
		
		public FormWindowState mapWindowState;

		#region Constructors ==============================================================================
		
		///<summary>
		///Constructor of class MapModule.
		///</summary>
		///<param name="paths">Paths to library files (*.dll) that contains modules.</param>
		[Obsolete]
		public MapModule(params string[] paths)
		{ }
		
		///<summary>
		///Constructor of class MapModule.
		///</summary>
		public MapModule()
		{ }

		#endregion ========================================================================================
		
		#region Add, delete, search ======================================================================
		/// <summary>
		/// Adds a connection between ports.
		/// </summary>
		/// <param name="fromModul">Name of source module.</param>
		/// <param name="fromPort">Name of source port.</param>
		/// <param name="toModul">Name of desitination module.</param>
		/// <param name="toPort">Name of desitination port.</param>
		/// <param name="strPath">Path of connection encoded into string.</param>
		private void AddConnection(string fromModul, string fromPort, string toModul, string toPort, string strPath)
		{
			Module sourceModule = (Module)modules[fromModul];
			Module destinationModule = (Module)modules[toModul];
			
			if (sourceModule == null)
			{
				throw(new FennoniaException(this, "Neexistuje modul " + fromModul + " z ktereho se ma propojit."));
			}
			
			if (destinationModule == null)
			{
				throw(new FennoniaException(this, "Neexistuje modul " + toModul + " do ktereho se ma propojit."));
			}
			
			OutPort pFrom = sourceModule.GetOutPort(fromPort);
			InPort pTo = destinationModule.GetInPort(toPort);
			
			AddConnection(pFrom, pTo);
			
			// The path is parsed only after the link succeeds. A failed connect therefore leaves
			// the port's path untouched for the retry round.
			StringToPath(strPath, pTo.Path);
		}
		
		/// <summary>
		/// Adds a connection between ports.
		/// </summary>
		/// <param name="pFrom">Source port.</param>
		/// <param name="pTo">Destination port.</param>
		/// <exception cref="FennoniaConnectException">Port types don't match, Input port is already linked to other port.</exception>
		/// <exception cref="FennoniaException">You are connecting non-existing ports.</exception>
		public void AddConnection(OutPort pFrom, InPort pTo)
		{
			#region Extension of method

			Module.Connect(pFrom, pTo);
		
			#endregion
		}
		
		///<summary>
		///Checks if specified ports can be connected together.
		///Is not safety against modules that try to connect over entire map!
		///</summary>
		///<param name="fromPort">Source port.</param>
		///<param name="toPort">Destination port.</param>
		/// <exception cref="FennoniaException">One from input parameters is null.</exception>
		/// <returns>Returns true if ports can be conected, otherwise false.</returns>
		public bool IsConnectable(OutPort fromPort, InPort toPort)
		{	
			if((fromPort == null) || (toPort == null))
				throw new FennoniaException(this,"You're trying to connect nonexistent ports.");
			
			// Nemuzu spojit porty jineho typu
            if (!Port.IsSameType(fromPort, toPort))
				return false;					
			
			// Vstupni port muze mit pouze jedno propojeni
			if(toPort.Link != null)
				return false;
			
			return true;
		}
		
		///<summary>
		///Removes a connection between specified out port and specified in port. 
		///</summary>
		///<param name="pFrom">Source port.</param>
		///<param name="pTo">Destination port.</param>
		///<param name="invokeDisconnect">If false ForceDisconnect is not invoked after port was disconnectd.</param>
		/// <exception cref="FennoniaConnectException">Ports are not connected</exception>
		public void RemoveConnection(OutPort pFrom, InPort pTo, bool invokeDisconnect)
		{
			Module.Disconnect(pFrom, pTo, invokeDisconnect);
			//Remove it also from the list of connections.
			pTo.Path.Clear();
		}
		
		///<summary>
		///Removes a connection between specified out port and specified in port. 
		///</summary>
		///<param name="pFrom">Source port.</param>
		///<param name="pTo">Destination port.</param>
		/// <exception cref="FennoniaConnectException">Ports are not connected</exception>
		public void RemoveConnection(OutPort pFrom, InPort pTo)
		{
			RemoveConnection(pFrom, pTo, true);
		}
		
		///<summary>
		///Removes all connections from a specified out port.
		///</summary>
		///<param name="pFrom">Source port.</param>
		/// <exception cref="FennoniaConnectException">Port is not connected.</exception>
		public void RemoveConnection(OutPort pFrom)
		{
			//For each connected port use RemoveConnection(pFrom, pTo) 
			//Clone ensures that the currently processed LinkList gets deleted but not the LinkList
			//that's currently in this foreach loop
			System.Collections.ArrayList links = (System.Collections.ArrayList)pFrom.LinkList.Clone();
			foreach(Port pTo in links)
			{
				RemoveConnection(pFrom, (InPort)pTo);
			}
		}
				
		private void WriteProgress(object source, float progress)
		{
			// Modules get their name in the progress line. Any other source is reported as
			// unknown. Progress is a fraction, so 0.5 prints 50%.
			if(typeof(Module).IsAssignableFrom(source.GetType()))
			{
				Module module = source as Module;
				Console.WriteLine("{0} progress: {1}%.", module.Name, (int)(progress * 100));
			}
			else
			{
				Console.WriteLine("Unknown source progress: {0}%.", (int)(progress * 100));
			}
		}
		
		///<summary>
		///Adds a module to MapModule.
		///</summary>
		///<param name="module">Module that is to be added.</param>
		///<returns>Returns added module.</returns>
		///<exception cref="FennoniaException">If module exits in MapModule is generated exception.</exception>
		public Module AddModule(Module module)
		{
			// An added module is keyed by its current name. If InvokeModuleCreated throws, the
			// entry is removed again, so a failed creation leaves no trace in the map.
			if(modules.ContainsKey(module.name))
				throw new FennoniaException(this, "Module " + module.name + " already exist in current map.");
			
			module.MapModule = this;
			modules.Add(module.name, module);
			try
			{				
				module.InvokeModuleCreated();
			}
			catch(Exception e)
			{
				modules.Remove(module.Name);
				throw(e);
			}
			return module;
		}
		
		///<summary>
		///Adds a module to MapModule with specified XML data.
		///</summary>
		///<param name="moduleName">Unique name of module.</param>
		///<param name="typeName">Name of type in loaded libraries.</param>
		///<returns>Returns added module.</returns>
		public Module AddModule(string moduleName, string typeName)
		{
			Type moduleType;
			if((moduleType = FindType(typeName)) == null)
				throw(new FennoniaException(this, "Type of module " + typeName + " was not found."));
			
			return AddModule(moduleName, moduleType);
		}
		
		///<summary>
		///Adds a module to MapModule with specified unique name and moduleType. Searches for default constructor(with no arguments).
		///</summary>
		///<param name="moduleName">Unique name of module.</param>
		///<param name="moduleType">ModuleType object.</param>
		///<returns>Returns added module.</returns>
		///<exception cref="FennoniaException">Module doesn't have default constructor or doesn't inherit Module class.</exception>
		public Module AddModule(string moduleName, Type moduleType)
		{
			Module module;
			try
			{
				module = (Module)Activator.CreateInstance(moduleType);
			}
			catch(Exception)
			{
				throw(new FennoniaException(this, "Cannot instantiate " + moduleName + "."));
			}
			
			// The MapModule link is set before the module is added to the table, so creation
			// handlers can already reach the map.
			moduleType = module.GetType();
			module.SetName(moduleName);
			module.MapModule = this;
			// Hashtable.Add throws ArgumentException on a duplicate name. Unlike the other
			// AddModule overload, this one does not check first.
			modules.Add(moduleName, module);
			
			try
			{
				module.InvokeModuleCreated();
			}
			catch(Exception e)
			{
				modules.Remove(moduleName);
				throw(e);
			}
			
			return module;
		}		
		
		/// <summary>
		/// Deletes a module from MapModule.
		/// </summary>
		/// <param name="module">Module that is to be deleted.</param>
		/// <exception cref="FennoniaException">Module doesn't exist in MapModule is generated exception.</exception>
		public void RemoveModule(Module module)
		{
			if(module == null)
				throw(new FennoniaException(this, "You're trying to remove nonexisting module."));
			
			// A group removes each member module through RemoveModule, which also disconnects
			// them, and then removes its own entry. The group itself is not disposed here.
			if(module.isGroup)
			{
				// A member ID no longer in the map gives null, and RemoveModule then throws.
				foreach(string id in ((ModuleGroup)module).ModuleIDs)
					RemoveModule((Module)modules[id]);

				modules.Remove(module.Name);
			}
			else
			{
				//Remove all connections from it's outputs and all connections to it's inports
				RemoveAllConnectionsFromOutPorts(module);
				RemoveAllConnectionsToInPorts(module);

				//Remove the module from map
				modules.Remove(module.Name);
			}
		}
		
		/// <summary>
		/// Removes all connections from all outputs ports of module.
		/// </summary>
		/// <param name="module">Module to remove all connections from.</param>
		/// <exception cref="FennoniaException">Thrown when module doesn't exits.</exception>
		private void RemoveAllConnectionsFromOutPorts(Module module)
		{
			// The module argument is expected to be non-null. Building the exception message reads
			// module.Name, so a null argument throws NullReferenceException instead.
			if(module == null)
				throw(new FennoniaException(this, "Module \"" + module.Name + "\" doesn't exist."));
			
			//Disconnect all out ports
			foreach(OutPort port in module.OutPorts)
			{
				//Find if any other module is connected to this port and then disconnect them
				foreach(Module curMod in Modules)
				{
					foreach(InPort thatPort in curMod.InPorts)
					{
						if(thatPort.Link == port)
							thatPort.Link = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Removes all connections to input ports of module.
		/// </summary>
		/// <param name="module">Module to remove all connections to it's input ports.</param>
		/// <exception cref="FennoniaException">Thrown when module doesn't exits.</exception>
		private void RemoveAllConnectionsToInPorts(Module module)
		{
			if(module == null)
				throw(new FennoniaException(this, "Module \"" + module.Name + "\" doesn't exist."));
			
			//Disconnect all in ports
			foreach(InPort port in module.InPorts)
			{
				//Find if any other module is connected to this port and then disconnect them
				foreach(Module curMod in Modules)
				{
					foreach(OutPort thatPort in curMod.OutPorts)
					{
						thatPort.RemoveLink(port);
					}
				}
			}
		}		
		#endregion
		
		#region XML saving and loading ===================================================================
		///<summary>
		///Loads XML data into MapModule class.
		///</summary>
		///<param name="xmlFileName">Name of a XML file with data.</param>
		///<exception cref="FennoniaException">XmlData doesn't exist or couldn't be readen.</exception>
		///<exception cref="FennoniaConnectException">Ports are not connected correctly.</exception>
		///<exception cref="FennoniaException">Error writing XML.</exception>
		///<exception cref="FennoniaException">Module couldn't be loaded.</exception>
		public void LoadFromXML(string xmlFileName)
		{			
			// The previous map and library table are cleared before parsing. If the file cannot be
			// read, the map is left empty rather than restored.
			Clear();
			
			// The working directory is changed to the folder of the calling assembly. Relative
			// library names in the file are then resolved from there, and the change stays in
			// effect after the load returns.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location));
			//Load XML file
			try
			{				
				XmlDataDocument doc = new XmlDataDocument();
				// With a null resolver, external entities and DTDs referenced by the file are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(xmlFileName);
				XmlElement elRoot = doc.DocumentElement;
				
				XmlElement elLibraries = null;
				XmlElement elModules = null;
				XmlElement elConnections = null;
				XmlElement elGroups = null;

				//Load elements' attributes: number of runs and type of window (Normal, Occupied or whole)
				foreach(XmlAttribute attr in elRoot.Attributes)
				{
					switch(attr.Name)
					{
						case XML_RUNS:
							// A runs value that is not numeric throws FormatException. This is not
							// one of the XML or IO exceptions caught below, so it reaches the
							// caller unwrapped.
							NRuns = int.Parse(attr.Value);
							break;
						case XML_WINDOW_STATE:
							// A bad window state or size does not stop the load. Each one falls
							// back to Normal or to the DEFAULT_WINDOW_SIZE component.
							try
							{
								mapWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), attr.Value, true);
							}
							catch(Exception)
							{
								mapWindowState = FormWindowState.Normal;
							}
							break;
						case XML_WINDOW_WIDTH:
							try {mapSize.Width = int.Parse(attr.Value);}
							catch(Exception) {mapSize.Width = DEFAULT_WINDOW_SIZE.Width;}
							break;
						case XML_WINDOW_HEIGHT:
							try {mapSize.Height = int.Parse(attr.Value);}
							catch(Exception) {mapSize.Height = DEFAULT_WINDOW_SIZE.Height;}
							break;
					}
				}
				
				//Load childs elements
				foreach(XmlElement elem in elRoot.ChildNodes)
				{
					switch(elem.Name)
					{
						case XML_LIBRARIES:
							elLibraries = elem;
							break;
						case XML_MODULES:
							elModules = elem;
							break;
						case XML_CONNECTIONS:
							elConnections = elem;
							break;
						case XML_GROUPS:
							elGroups = elem;
							break;
					}
				}
				
				// Only the libraries section is required. Modules, connections and groups are each
				// optional and are loaded in this order. Modules must exist before connections and
				// groups can refer to them.
				if(elLibraries == null)
				{
					throw new FennoniaException(this, "XML file " + xmlFileName + " does not contain list of used libraries.");
				}
				
				LoadLibraries(elLibraries);			
				
				if(elModules != null)
				{
					LoadModules(elModules);
				}
				
				if(elConnections != null)
				{
					LoadConnections(elConnections);
				}
				
				if(elGroups != null)
				{
					LoadGroups(elGroups);
				}
			}
			catch(XmlException xmle)
			{
				throw(new FennoniaException(this, "Error found at " + xmlFileName + "\nLine: " + xmle.LineNumber + ", position: " + xmle.LinePosition));
			}
			catch(IOException ioe)
			{
				throw(new FennoniaException(this, "Cannot read the file " + xmlFileName + "\r\n" + ioe));
			}
		}
		
		//Loads libraries to Hashtable libraries. Libraries are used to create instances of module system.
		private void LoadLibraries(XmlNode node)
		{
			//Load assemblies
			Assembly asm;
			foreach(XmlElement elem in node.ChildNodes)
			{
				if(elem.Name == XML_LIBRARY)
				{
					asm = Globals.GetLibrary(elem.InnerText);
					if(asm == null)
						throw new FennoniaException(this, "Cannot load assmebly " + elem.InnerText);
					// Libraries are keyed by assembly full name. A file listing the same assembly
					// twice makes Hashtable.Add throw ArgumentException.
					libraries.Add(asm.FullName, asm);					
				}
			}
		}
		
		private void LoadConnections(XmlNode node)
		{
			if(node == null)
				return;
			
			ArrayList conns = new ArrayList();
		
			string mod_from;
			string mod_to;
			string port_from;
			string port_to;
			string path;

			foreach(XmlNode nodeConn in node.ChildNodes)
			{
				XmlAttributeCollection xmlAttrCol = nodeConn.Attributes;
				
				mod_from = null;
				mod_to = null;
				port_from = null;
				port_to = null;
				path = null;
				
				foreach(XmlAttribute attr in xmlAttrCol)
				{
					switch(attr.Name)
					{
						case XML_FROMMODULE:
							mod_from = attr.Value;
							break;
						case XML_TOMODULE:
							mod_to = attr.Value;
							break;
						case XML_FROMPORT:
							port_from = attr.Value;
							break;
						case XML_TOPORT:
							port_to = attr.Value;
							break;
						case XML_PATH:
							path = attr.Value;
							break;
					}
				}

				if(mod_to == null)
					throw(new FennoniaException(this, "Attribute modto is missing in tag <conn/> in map description file."));
				
				if(mod_from == null)
					throw(new FennoniaException(this, "Attribute modfrom is missing in tag <conn/> in map description file."));
					
				conns.Add(new object[]{mod_from, port_from, mod_to, port_to, path});
			}
			
			//Try to connect all ports
			int oldCount = Int32.MaxValue;
			// Connections are retried in rounds: each round keeps only those that failed with
			// FennoniaConnectException and tries them again. The loop stops when a round connects
			// nothing new, so it always ends. For example, with 5 pending where 3 connect in round
			// one, 2 are retried; if neither connects, the count stays 2 and the loop exits.
			while(oldCount != conns.Count)
			{
				ArrayList StillInProgress = new ArrayList();
				
				oldCount = conns.Count;

				// Any exception other than FennoniaConnectException drops the connection silently,
				// without retry or report. This covers a missing module name or an unknown port.
				foreach(object[] array in conns)
				{
					try
					{
						AddConnection((string)array[0], (string)array[1], (string)array[2], (string)array[3], (string)array[4]);
					}
					catch(FennoniaConnectException)
					{
						StillInProgress.Add(array);
					}
					catch(Exception)
					{
						
					}
				}
				conns = StillInProgress;
			}
			
			//If some of the connections were'nt connected sucesfully
			if(conns.Count != 0)
			{
				//Still unconnected connections
				Console.WriteLine("Unsuccesfully connected connections:");
				foreach(object[] array in conns)
				{
					Console.WriteLine("From module: " + (string)array[0] + " port: " + (string)array[1] + " To module " + (string)array[2] + " port: " + (string)array[3] + ".");
				}
				
				throw new FennoniaException(this, "There is " + conns.Count + " unsuccesfully connected connections.");
			}
		}
		
		/// <summary>
		/// Create a new module and loads all the info about it from XML.
		/// </summary>
		/// <param name="moduleElem">XML node containing the module and all it's configuration.</param>
		/// <returns>Returns newly created module.</returns>
		private Module LoadModule(XmlNode moduleElem)
		{
			string moduleName = null;
			string type = null;
			
			string xPos = "0";
			string yPos = "0";
			string orientation = "0";
			string modWidth = string.Empty;
			string modHeight = string.Empty;
			
			//Load module attributes
			foreach(XmlAttribute attribute in moduleElem.Attributes)
			{
				switch(attribute.Name)
				{
					case XML_NAME:
						moduleName = attribute.Value;
						break;
					case XML_TYPE:
						type = attribute.Value;
						break;
					case XML_XPOSITION:
						xPos = attribute.Value;
						break;
					case XML_YPOSITION:
						yPos = attribute.Value;
						break;
					case XML_ORIENTATION:
						orientation = attribute.Value;
						break;
					case XML_SETUPWIDTH:
						modWidth = attribute.Value;
						break;
					case XML_SETUPHEIGHT:
						modHeight = attribute.Value;
						break;
				}
			}
				
			//Check loaded values
			if(type == null)
				throw(new FennoniaException(this, "Attribute type is missing in tag <mod/> in map description file."));
			
			if(moduleName == null)
				throw(new FennoniaException(this, "Attribute name is missing in tag <mod/> in map description file."));
			
			//Create module
			Module module = AddModule(moduleName, type);
			module.Position = new Point(String2Int(xPos), String2Int(yPos));
			// Orientation is reduced modulo 4. For example, 5 becomes 1. A negative value stays
			// negative, since -1 % 4 is -1 in C#.
			module.Orientation = String2Int(orientation) % 4;
			
			//Setup preffered GUIfied layer setup size
			if(modWidth != string.Empty && modHeight != string.Empty)
			{
				try
				{
					module.GuifiedSetupSize = new Size(int.Parse(modWidth), int.Parse(modHeight));
				}
				catch (Exception)
				{
					module.GuifiedSetupSize = Size.Empty;
				}
			}
			
			//Read data from child elements
			foreach (XmlElement elem in moduleElem.ChildNodes)
			{
				switch(elem.Name)
				{
					case XML_CONFIG:
						module.ReadConfig(elem);
						break;
					case XML_PORTS_PERMUTATION:
						LoadPortsPermutations(elem, module.PortPermutations);
						break;
				}
			}
			
			return module;
		}
		
		/// <summary>
		/// Sets the given module user defined permutation.
		/// </summary>
		/// <param name="ppElement">Configuration containing the permutation.</param>
		/// <param name="permutations">Array of List where permutation of each side are stored.</param>
		private void LoadPortsPermutations(XmlElement ppElement, List<int>[] permutations)
		{
			//Read the side of permutation
			string sideAttr = ppElement.GetAttribute(XML_PP_SIDE);
			int side = 0;
			try
			{
				side = int.Parse(sideAttr);
			}
			catch (Exception)
			{}
			// A missing or unparsable side defaults to 0. Sides outside 0..3 are ignored, which
			// matches the length of the permutations array indexed here.
			if(side < 0 || side > 3)
				return;
			
			//Read the permutation
			string permString = ppElement.GetAttribute(XML_PP_PERMUTATION);
			// A permutation string such as "2,0,1" fills the list [2,0,1]. Entries that do not
			// parse are skipped, so the list can end up shorter than the string.
			string[] permArr = permString.Split(new char[]{','});
			permutations[side] = new List<int>(permArr.Length);
			foreach (string item in permArr)
			{
				try
				{
					permutations[side].Add(int.Parse(item));
				}
				catch (Exception)
				{}
			}
		}
		
		/// <summary>
		/// Loads modules from a XML config.
		/// </summary>
		/// <param name="modulesElem">Modules XML node.</param>
		private void LoadModules(XmlNode modulesElem)
		{
			foreach (XmlNode itemElem in modulesElem.ChildNodes)
			{
				switch(itemElem.Name)
				{
					case XML_MODULE:
						LoadModule(itemElem);
						break;
				}
			}
		}
		
		/// <summary>
		/// Loads group data from XML.
		/// </summary>
		/// <param name="groupsElem">Groups XML element.</param>
		private void LoadGroups(XmlNode groupsElem)
		{
			//Get all elements that are groups
			ArrayList groupElems = new ArrayList();
			foreach (XmlNode itemElem in groupsElem.ChildNodes)
			{
				if(itemElem.Name != XML_GROUP)
					Trace.WriteLine("Unknown element " + itemElem.Name + " in groups section.");
				else
					groupElems.Add(itemElem);
			}
			
			int oldCount = Int32.MaxValue;
			// Groups use the same fixed-point retry as connections. A group that throws
			// FennoniaException is retried in the next round, for example while its ID is still taken.
			// Other exceptions drop the group silently.
			while(oldCount != groupElems.Count)
			{
				ArrayList StillInProgress = new ArrayList();
				oldCount = groupElems.Count;
				
				//Iterate through all groups
				foreach (XmlNode groupElem in groupElems)
				{
					try
					{
						CreateGroup(groupElem);
					}
					catch(FennoniaException)
					{
						StillInProgress.Add(groupElem);
					}
					catch(Exception)
					{
						
					}
				}
				
				groupElems = StillInProgress;
			}
			
			//If some of the elements weren't created sucesfully
			if(groupElems.Count != 0)
			{
				Console.WriteLine("Unsuccesfully created groups:");
				foreach(XmlNode errorNode in groupElems)
				{
					Console.WriteLine("    " + errorNode.ToString());
				}
			}
		}
		
		/// <summary>
		/// Creates a module group specified by the XML element.
		/// </summary>
		/// <param name="groupElem">XML element containing the group data.</param>
		private void CreateGroup(XmlNode groupElem)
		{
			//Read attributes
			ArrayList moduleIDs = new ArrayList();
			
			string groupID = "<unknown>";
			string xPos = "0";
			string yPos = "0";
			string orientation = "0";
			
			foreach (XmlAttribute attr in groupElem.Attributes)
			{
				switch(attr.Name)
				{
					case XML_NAME:
						groupID = attr.Value;
						break;
					case XML_XPOSITION:
						xPos = attr.Value;
						break;
					case XML_YPOSITION:
						yPos = attr.Value;
						break;
					case XML_ORIENTATION:
						orientation = attr.Value;
						break;
				}
			}
			
			//Read child elements; only <mod> should be here
			foreach (XmlNode node in groupElem.ChildNodes)
			{
				switch(node.Name)
				{
					case XML_MODULE:
						moduleIDs.Add(node.InnerText);
						break;			
				}
			}
			
			//Create group and set position attributes
			ModuleGroup group = CreateGroup(groupID, (string[])moduleIDs.ToArray(typeof(string)));
			group.Position = new Point(String2Int(xPos), String2Int(yPos));
			group.Orientation = String2Int(orientation) % 4;
		}
		
		#endregion
		
		#region XML saving ===============================================================================
		///<summary>
		///Returns a type found in assembliesin 'libraries' hashtable based on its name.
		///</summary>
		///<param name="typeName">Full name of type.</param>
		///<returns>Found type.</returns>
		///<exception cref="FennoniaException">Type was not found.</exception>
		public Type FindType(string typeName)
		{
			// A name without a dot is matched by suffix against every type in every library. The
			// first match in Hashtable order wins, so two types ending the same way resolve to an
			// unpredictable one.
			if(typeName.IndexOf('.') == -1)
			{
				foreach(Assembly asm in libraries.Values)
				{
					Type[] types = asm.GetTypes();
					
					foreach(Type type in types)
						if(type.FullName.EndsWith(typeName))
							return type;
				}
			}
			else
			{
				foreach(Assembly asm in libraries.Values)
				{
					Type t = asm.GetType(typeName);
					if(t != null)
						return t;
				}
			}
			
			throw new FennoniaException(this, "Cannot find type type " + typeName);
		}
		
		/// <summary>
		/// Returns a type found only in assemblies whose locations end with passed lib name.
		/// </summary>
		/// <param name="typeName">Full name of type.</param>
		/// <param name="libName">Expected asm location ending.</param>
		/// <returns>Found type.</returns>
		/// <exception cref="FennoniaException">Thrown if type could not be found.</exception>
		public Type FindType(string typeName, string libName)
		{
			if(typeName.IndexOf('.') == -1)
			{
				foreach(Assembly asm in libraries.Values)
				{
					// libName is compared against the assembly file location.
					if (!asm.Location.EndsWith(libName))
						continue;
					
					Type[] types = asm.GetTypes();
					
					foreach(Type type in types)
						if(type.FullName.EndsWith(typeName))
							return type;
				}
			}
			else
			{
				foreach(Assembly asm in libraries.Values)
				{
					if (!asm.Location.EndsWith(libName))
						continue;

					Type t = asm.GetType(typeName);
					if(t != null)
						return t;
				}
			}

			throw new FennoniaException(this, "Cannot find type type " + typeName);
		}
		
		///<summary>
		///Returns all modules in current map.
		///</summary>
		///<returns>Collection of all modules.</returns>
		public ICollection Modules
		{
			get {return modules.Values;}
		}
		
		///<summary>
		///Used by simulator only. If set, every module at runtime gets invoked Started(), Stopped() and Finished() method
		///according running state of modules.
		///</summary>
		public Runtime Runtime
		{
			get {return runtime;}
			set {runtime = value;}
		}
		
		///<summary>
		///Saves content of MapModule object into XML file.
		///</summary>
		///<param name="fileName">Name of a XML file to save.</param>
		///<exception cref="FennoniaException">Error writing XML.</exception>
		public void SaveIntoXML(string fileName)
		{						
			//Create document
			XmlDataDocument doc = new XmlDataDocument();

			//Create root element
			XmlElement elRoot = doc.CreateElement(XML_ROOT);
			elRoot.SetAttribute(XML_RUNS, NRuns.ToString(Globals.nfi));
			elRoot.SetAttribute(XML_WINDOW_STATE, mapWindowState.ToString());
			elRoot.SetAttribute(XML_WINDOW_WIDTH, mapSize.Width.ToString());
			elRoot.SetAttribute(XML_WINDOW_HEIGHT, mapSize.Height.ToString());
			
			//Write declaration
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			
			//Write used libraries
			SetUsedLibraries(); //Set libraries only from used modules.
			XmlNode xmlLibraries = doc.CreateElement(XML_LIBRARIES);
			SaveLibraries(xmlLibraries);
			elRoot.AppendChild(xmlLibraries);
			
			//Write modules
			XmlNode xmlModules = doc.CreateElement(XML_MODULES);
			SaveModules(xmlModules);
			elRoot.AppendChild(xmlModules);
			
			//Write groups
			XmlNode xmlGroups = doc.CreateElement(XML_GROUPS);
			SaveGroups(xmlGroups);
			elRoot.AppendChild(xmlGroups);
			
			//Write connections
			XmlNode xmlConnections = doc.CreateElement(XML_CONNECTIONS);
			SaveConnections(xmlConnections);			
			elRoot.AppendChild(xmlConnections);
			
			//Save document
			doc.AppendChild(elRoot);
			try{
				doc.Save(fileName);
			}catch(Exception)
			{
				throw(new FennoniaException(this, "Cannot write XML file \"" + fileName + "\""));
			}
		}
		
		//Save all libraries into XML.
		private void SaveLibraries(XmlNode xmlLibraries)
		{
			XmlDocument doc = xmlLibraries.OwnerDocument;
			XmlNode xmlLib;
			foreach (DictionaryEntry entry in libraries)
			{
				xmlLibraries.AppendChild(xmlLib = doc.CreateElement(XML_LIBRARY));
				xmlLib.InnerText = entry.Key.ToString();
			}
		}
		
		private void AppendModule(XmlNode parentElem, Module module)
		{
			XmlElement xmlMod = parentElem.OwnerDocument.CreateElement(XML_MODULE);
			XmlElement xmlConfig = parentElem.OwnerDocument.CreateElement(XML_CONFIG);
			
			xmlMod.SetAttribute(XML_NAME, module.Name);
			xmlMod.SetAttribute(XML_TYPE, module.GetType().FullName);
			xmlMod.SetAttribute(XML_XPOSITION, module.Position.X.ToString());
			xmlMod.SetAttribute(XML_YPOSITION, module.Position.Y.ToString());
			xmlMod.SetAttribute(XML_ORIENTATION, (module.Orientation % 4).ToString());
			
			if(module.GuifiedSetupSize != Size.Empty)
			{
				xmlMod.SetAttribute(XML_SETUPWIDTH, module.GuifiedSetupSize.Width.ToString());
				xmlMod.SetAttribute(XML_SETUPHEIGHT, module.GuifiedSetupSize.Height.ToString());
			}
			
			AppendPortPermutations(xmlMod, module.PortPermutations);
			
			module.WriteConfig(xmlConfig);
			
			xmlMod.AppendChild(xmlConfig);
			parentElem.AppendChild(xmlMod);
		}
		
		/// <summary>
		/// Appends ot the given parent element permutations of given module.
		/// </summary>
		/// <param name="parentElem">Element to append to.</param>
		/// <param name="permutations">Array of List where permutation of each side are stored.</param>
		private void AppendPortPermutations(XmlNode parentElem, List<int>[] permutations)
		{
			for (int i = 0; i < permutations.Length; i++)
			{
				// Only permutations with at least two entries are saved. Shorter lists do not
				// reorder anything.
				if(permutations[i] != null && permutations[i].Count >= 2)
				{
					XmlElement xmlPortsPerm = parentElem.OwnerDocument.CreateElement(XML_PORTS_PERMUTATION);
					xmlPortsPerm.SetAttribute(XML_PP_SIDE, i.ToString());
					string permString = string.Empty + permutations[i][0];
					for (int j = 1; j < permutations[i].Count; j++)
					{
						permString += "," + permutations[i][j];
					}
					xmlPortsPerm.SetAttribute(XML_PP_PERMUTATION,  permString);
					parentElem.AppendChild(xmlPortsPerm);
				}
			}
		}
		
		/// <summary>
		/// Appends module group's data into given element.
		/// </summary>
		/// <param name="parent">Parent of module group.</param>
		/// <param name="group">Data to write.</param>
		private void AppendGroup(XmlNode parent, ModuleGroup group)
		{
			XmlElement grpElem = parent.OwnerDocument.CreateElement(XML_GROUP);
			grpElem.SetAttribute(XML_NAME, group.Name);
			grpElem.SetAttribute(XML_XPOSITION, group.Position.X.ToString());
			grpElem.SetAttribute(XML_YPOSITION, group.Position.Y.ToString());
			grpElem.SetAttribute(XML_ORIENTATION, (group.Orientation % 4).ToString());
			parent.AppendChild(grpElem);
			
			foreach (Module module in group.Modules)
			{
				XmlElement modElem = parent.OwnerDocument.CreateElement(XML_MODULE);
				modElem.InnerText = module.Name;
				grpElem.AppendChild(modElem);
			}
		}
		
		/// <summary>
		/// Groups are left out here because they are written in their own section and refer to
		/// members by name only.
		/// </summary>
		private void SaveModules(XmlNode modules)
		{
			// write config
			foreach (Module module in this.modules.Values)
			{
				if(module.isGroup)
					continue;
				
				AppendModule(modules, module);
			}
		}
		
		private void SaveGroups(XmlNode modules)
		{
			// write config
			foreach (Module module in this.modules.Values)
			{
				if(!module.isGroup)
					continue;
				
				AppendGroup(modules, (ModuleGroup)module);
			}
		}
		
		///<exception cref="FennoniaException">Path could not be written.</exception>
		private void SaveConnections(XmlNode connections)
		{
			XmlElement conn;
			XmlDocument doc = connections.OwnerDocument;

			string path;
			
			foreach(Module module in Modules)
			{
				// Connections are saved only from real modules. Groups do not own ports that are
				// saved.
				if(module.isGroup)
					continue;
				
				// in-ports
				foreach(InPort port in module.InPorts)
				{
					OutPort linkedPort = port.Link;
					if (linkedPort != null)
					{
						conn = doc.CreateElement(XML_CONNECTION);

						conn.SetAttribute(XML_FROMMODULE, linkedPort.Owner.Name);
						conn.SetAttribute(XML_TOMODULE, port.Owner.Name);
						
						// The source port name is written only when the source module has more
						// than one out port. When it is absent, AddConnection passes null to
						// GetOutPort on load, so a single port must be resolvable without a name.
						if (linkedPort.Owner.OutPorts.Count > 1) // dont log if there is just one connection to piont
							conn.SetAttribute(XML_FROMPORT, linkedPort.Name);
						
						// The check uses the InPorts count of the module being saved, which owns
						// port. The target port name is left out when the module has only one in
						// port.
						if (module.InPorts.Count > 1) // // dont log if there is just one connection to piont
							conn.SetAttribute(XML_TOPORT, port.Name);

						if (port.Path.Count > 0)
						{
							path = "";
							int i;
							ControlPoint cp;
							// Control points are written as "x,y" pairs joined by ';'. For
							// example, (10,20),(30,40) becomes "10,20;30,40". StringToPath reads
							// this same format.
							for (i = 0; i < port.Path.Count-1; i++)
							{
								cp = (ControlPoint)port.Path[i];
								path += cp.X + "," + cp.Y + ";";
							}
							cp = (ControlPoint)port.Path[port.Path.Count-1];
							path += cp.X + "," + cp.Y;
							conn.SetAttribute(XML_PATH, path);
						}
						
						connections.AppendChild(conn);
						
						linkedPort = null;
						path = "";
					}
				}
			}
		}
		#endregion
		
		private int String2Int(string str)
		{
			try
			{
				// Any input that cannot be converted, including null, maps to 0 instead of
				// throwing.
				return Convert.ToInt32(str);
			}
			catch(Exception)
			{
				return 0;
			}
		}
		
		///<summary>
		///Gets or sets number of simulation steps.
		///</summary>
		public int NRuns
		{
			set
			{
				numRuns = value;
			}
			get
			{
				return numRuns;
			}
		}
		
		///<summary>
		/// Clears all modules and loaded libraries.
		///</summary>
		public void Clear()
		{
			modules.Clear();
			libraries.Clear();
		}
		
		///<summary>
		///Converts string to control points.
		///</summary>
		///<param name="str">String that represents path.</param>
		///<param name="path">ArrayList where control points are stored.</param>
		private void StringToPath(string str, ArrayList path)
		{
			if(str == null)
				return;
				
			ControlPoint point;
			string [] coords;
			
			// Pieces that do not split into exactly two parts are skipped. Non-numeric coordinates
			// become 0 through String2Int.
			foreach(string cps in str.Split(';'))
			{
				coords = cps.Split(',');
				if(coords.Length == 2)
				{					
					point = new ControlPoint(String2Int(coords[0]), String2Int(coords[1]));
					path.Add(point);
				}
			}
		}
		
		internal void InvokeSimulationStart()
		{
			foreach(Module module in modules.Values)
			{
				module.InvokeSimulationStart();
			}
		}
		
		internal void InvokeSimulationEnd()
		{			
			foreach(Module module in modules.Values)
			{
				module.InvokeSimulationEnd();
			}
		}

		///<summary>
		///Changes time fivel of all Modules.
		///</summary>
		///<param name="val">Value of new time.</param>
		internal void ResetHlp(int val)
		{
			foreach(Module module in modules.Values)
			{
				module.hlp = val;
			}
		}

		///<summary>
		///Returns unique module Name based on the specified one. Module Name is changed by adding suffix non-priting suffix number. 
		///</summary>
		///<param name="name">Module Name.</param>
		///<param name="useOriginal">Specifies whether original <paramref name="name"/> should be used if possible.</param>
		///<returns>Unique Module name.</returns>
		public string FindNonDupliciteName(string name, bool useOriginal)
		{
			int i = 1;
			
			if(useOriginal && !ContainsModule(name))
				return name;
			
			// Suffixes start at 1. For example, "Gen" gives "Gen1", and then "Gen2" if "Gen1" is
			// taken. With useOriginal false, a suffix is always added.
			while(ContainsModule(name+i))
				i++;
			return name+i;
		}
		
		/// <summary>
		/// Renames a module specified by the parameter, and changes its name only if the module belongs to this map.
		/// </summary>
		/// <param name="module">Module to be renamed.</param>
		/// <param name="initialName">Name of module</param>
		/// <param name="useOriginal">Specifies if <paramref name="initialName"/> should be used as module name if possible.</param>
		/// <returns>New module name.</returns>
		/// <exception cref="FennoniaException">Thrown when module is not part of this map.</exception>
		public string RenameToNonDuplicateName(Module module, string initialName, bool useOriginal)
		{
			// The unique name is chosen before ownership is checked. A module from another map
			// causes an exception after the search but before any change.
			string name = FindNonDupliciteName(initialName, useOriginal);
			
			if(module.MapModule != null)
			{
				if(module.MapModule != this)
					throw new FennoniaException(this, "Module is not from this map!");
				RenameModule(module.Name, name);
			}
			else
			{
				// A module that belongs to no map has only its field changed, without a table
				// entry.
				module.name = name;
			}

			return name;
		}
		
		///<summary>
		///Changes module Name in map
		///</summary>
		///<param name="oldName">Old module Name.</param>
		///<param name="newName">New module Name.</param>
		public void RenameModule(string oldName, string newName)
		{
			Module mod = (Module)modules[oldName];
			if(mod == null)
				throw(new FennoniaException(this, "Module " + oldName + " do not exist in map. Renaming unsuccesfull."));

			if(newName == "")
				throw(new FennoniaException(this, "Name of module is empty. Renaming unsuccesfull."));

			if(ContainsModule(newName))
				throw(new FennoniaException(this, "Module " + newName + " already exists in map. Renaming unsuccesfull."));
			
			// The entry is removed and re-added under the new name, because the Hashtable key does
			// not follow the module's name field.
			modules.Remove(oldName);
			mod.name = newName;
			modules.Add(mod.Name, mod);
		}
		
		///<summary>
		///Sets used libraries according to used modules.
		///</summary>
		private void SetUsedLibraries()
		{
			string libraryFileName = null;
			
			libraries.Clear();
			
			foreach(DictionaryEntry entry in modules)
			{
				Module module = (Module)entry.Value;
				// The library table is rebuilt from modules in use, keyed by file name with the
				// module's Assembly as value, so FindType still works after saving.
				libraryFileName = System.IO.Path.GetFileName(module.GetType().Assembly.Location);
				if (!libraries.ContainsKey(libraryFileName))
				{
					libraries.Add(libraryFileName, module.GetType().Assembly); //File names are the keys that get saved.
				}
			}
		}
		
		/// <summary>
		/// Sets all out ports of all modules to the NotReady state.
		/// </summary>
		public void ResetOutPorts()
		{
			foreach(Module module in Modules)
				module.SetOutPorts(PortState.NotReady);
		}
		
		/// <summary>
		/// Set ports states for next simulation step. Should be called after every Compute() method of module to ensure that winning states are written.
		/// </summary>
		public void SetOutPortsNextStep()
		{
			foreach(Module module in Modules)
				module.SetOutPortsNextStep();
		}
		
		/// <summary>
		/// Creates a group from the id and modules specified.
		/// </summary>
		/// <param name="groupID">ID of the group.</param>
		/// <param name="moduleIDs">IDs of the modules in the group</param>
		/// <returns>The created group.</returns>
		/// <exception cref="FennoniaException">Thrown when a group with given ID already exists.</exception>
		public ModuleGroup CreateGroup(string groupID, params string[] moduleIDs)
		{
			// Group IDs share one key space with module names in the map.
			if(modules.ContainsKey(groupID))
				throw new FennoniaException(this, "Module ID " + groupID + " already exists.");
			
			ModuleGroup mg = new ModuleGroup(this, groupID, moduleIDs);
			modules.Add(groupID, mg);
			
			return mg;
		}
		
		/// <summary>
		/// Disposes the module group.
		/// </summary>
		/// <param name="groupID">ID of the group.</param>
		public void DisposeGroup(string groupID)
		{
			// A missing ID makes the cast yield null, and Dispose then throws. The entry is
			// removed first anyway.
			ModuleGroup mg = (ModuleGroup)modules[groupID];
			modules.Remove(groupID);
			mg.Dispose();
		}
		
		/// <summary>
		/// Checks whether the map contains module with ID given.
		/// </summary>
		/// <param name="moduleID">ID of the module to check.</param>
		/// <returns>Wether the map contains the module.</returns>
		public bool ContainsModule(string moduleID)
		{
			return modules.ContainsKey(moduleID);
		}
		
		/// <summary>
		/// Gets a module by its ID.
		/// </summary>
		/// <param name="moduleID">ID of the module to get.</param>
		/// <returns>Module with given ID.</returns>
		public Module GetModule(string moduleID)
		{
			return modules[moduleID] as Module;
		}
	}
}
