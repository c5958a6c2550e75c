using System;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections;

namespace Jaldefen.Fennonia.Core {
  /**
  * This class represents group of modules.  Different for all positions
  * in the map.  Its e.g. easier for modeling peediatric circulation
  * whose we can use groups of modules for whole heart or ventrice.
  *
  * Of course there must not exists group as the member of the same group or of its descendants( recursion).
  */
  public sealed class ModuleGroup : Module, IDisposable {
    // Attributes names of XML file
    private const string XML_ROOT = "modulegroup";
    private const string XML_GROUP_NAME = "groupname";
    private const string XML_GROUP_DATE = "groupdate";
    private const string XML_GROUP_AUTHOR = "groupauthor";
    private const string XML_GROUP_DESCRIPTION = "groupdescription";
    private const string XML_GROUP_CATEGORY = "groupcategory";

    // Hashtable of modules "texID"->Module
    private Hashtable modules;

    private string date = String.Empty;
    public string Date {
      get {
        return date;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("Must not be null value.");
        }
        date = value;
      }
    }

    private string description = String.Empty;
    public string Description {
      get {
        return description;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("Must not be null value.");
        }
        description = value;
      }
    }

    private string author = String.Empty;
    public string Author {
      get {
        return author;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("Must not be null value.");
        }
        author = value;
      }
    }

    private string category = String.Empty;
    public string Category {
      get {
        return category;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("Must not be null value.");
        }
        category = value;
      }
    }

    /**
    * Constructor creates new module group according to existing modules and the port map.
    * @param map the added group is a part of (this module group doesn't have to be at the map)
    * @param moduleIDs Array of identifiers of modules which are incorporated to this module group.
    * Module group can't be a member of the same module group (even indirectly)
    * Group of modules is only agregation of the other modules to make easier designer, everything stays the same.
    * @throws FennoniaException if the module map does not contain a module specified in 'moduleIDs'.
    **/
    public ModuleGroup(ModuleMap map, string name, string[] moduleIDs) {
      this.ModuleMap = map;
      this.name = name;
      ArrayList modules = new ArrayList();
      foreach (string id in moduleIDs) {
        if (!ModuleMap.ContainsModule(id)) {
          throw new FennoniaException(this, "Module map do not contain module " + id + ".");
        }
        Module module = (Module)ModuleMap.modules[id];
        module.isInGroup = true;
        module.parentGroup = this;
        modules.Add(module);
      }
      InstallModules(modules);
    }

		/// <exception cref="System.ArgumentNullException">If <see langword="null"/> 
		/// reference is passed as <paramref name="modules"/> parameter.</exception>
    private ModuleGroup(ModuleMap mapModule, string name, ArrayList modules) {
			if (modules == null) {
				throw new ArgumentNullException("Moduls are missing.", "moduls");
			}
      this.ModuleMap = mapModule;
      this.name = name;
      InstallModules(modules);
    }

    private void InstallModules(ArrayList modules) {
      this.modules = new Hashtable();
      // Sums are plain int; very large coordinates across many members could overflow before the
      // division.
      int ox = 0, oy = 0;
      foreach (Module module in modules) {
        this.modules.Add(module.name, module);
      }
      // All members are put into the table first, so isModuleInGroup can see every member while
      // ports are classified below.
      foreach (Module module in modules) {
        module.isInGroup = true;
        module.parentGroup = this;
        // For each InPort without the link or with the link at the out of the group add to group port list.
        foreach (InPort inPort in module.InPorts) {
          if (inPort.Link == null) {
            AddForeignPort(module.Name + "_" + module.GetInternalPortID(inPort), inPort);
          } else {
            string id = inPort.Link.Owner.Name;
            // Is the port at the outside of the group?
            if (!isModuleInGroup(id)) {
              AddForeignPort(module.Name + "_" + module.GetInternalPortID(inPort), inPort);
            }
          }
        }
        // For each OutPort with some link at the out of the group add to group port list.
        foreach (OutPort outPort in module.OutPorts) {
          // outPort with nonempty link list at the out of the group?
          bool isSetConnOut = false;
          foreach (InPort inPort in outPort.LinkList) {
            string id = inPort.Owner.Name;
            // Is the port at the outside of the group?
            if (!isModuleInGroup(id)) {
              AddForeignPort(module.Name + "_" + outPort.Name, outPort);
              isSetConnOut = true;
              break;
            }
          }
          // outPort not connected at all
          if (!isSetConnOut && !outPort.LinkList.GetEnumerator().MoveNext()) {
            AddForeignPort(module.Name + "_" + module.GetInternalPortID(outPort), outPort);
          }
        }
        // For module group do the average of the all of the module and we get position in the map.
        ox += module.Position.X;
        oy += module.Position.Y;
      }
      if (this.modules.Count > 0) {
        // The centre is the integer mean of member positions, truncated toward zero; members at
        // (10,20) and (31,40) give (20,30).
        position = new Point(ox / this.modules.Count, oy / this.modules.Count);
      }
      // Unknown as change type makes the base class refresh all port and type data, so this must
      // run after every foreign port has been added.
      SetModuleType(null, null, PortChangeType.Unknown); // unknown == update all data
    }

    /**
     * Returns true if the module with the specified ID is a member of this group or it's sub-groups.
     */
    public bool isModuleInGroup(string moduleID) {
			foreach (Module module in Modules) {
				if (module.Name == moduleID) {
					return true;
				} 
				if (module.isGroup && (module as ModuleGroup).isModuleInGroup(moduleID)) {
					return true;
				} 
			}
			return false;
		}

    /// <summary>
    /// Only a top-level group releases its members: positions are first shifted so none is
    /// negative, then group flags and port group owners are cleared. A group nested in another
    /// group leaves its members untouched.
    /// </summary>
    public void Dispose() {
      if (!IsInGroup) {
        MoveGroupToFitMap();
        foreach (Module module in modules.Values) {
          module.isInGroup = false;
          module.parentGroup = null;
          foreach (InPort inPort in module.InPorts) {
            inPort.groupOwner = null;
          }
          foreach (OutPort outPort in module.OutPorts) {
            outPort.groupOwner = null;
          }
        }
      }
    }

    /**
    * Executes the computation.
    */
    public override void Execute() {
      /// These methods are not executed on module group, but separately for each module in the module group.
    }

    /**
     * Collection of IDs for all modules.
     */
    public ICollection ModuleIDs {
      get {
        return modules.Keys;
      }
    }

    /**
    * Modules at the group list of modules.
    */
    public ICollection Modules {
      get {
        return modules.Values;
      }
    }

    public override Point Position {
      get {
        return position;
      }
      set {
        // Moves the members of the group together.
        Size movement = (Size)value - (Size)position;
        foreach (DictionaryEntry elem in modules) {
          Module mod = elem.Value as Module;
          mod.Position += (Size)value - (Size)position;
          foreach (InPort inPort in mod.InPorts) {
            if (inPort.Link != null && inPort.Link.Owner.IsInGroup) {
              foreach (ControlPoint cp in inPort.Path) {
                cp.Point += movement;
              }
            }
          }
        }
        // The new position is stored last because the offset above is computed from the old one.
        position = value;
      }
    }

    /// <summary>
    /// Clamps each coordinate to zero on its own, which can change distances between members;
    /// MoveGroupToFitMap keeps them.
    /// </summary>
    public void FitModulesToMap() {
      foreach (Module mod in modules.Values) {
        if (mod.Position.X < 0) {
          mod.Position = new Point(0, mod.Position.Y);
        }
        if (mod.Position.Y < 0) {
          mod.Position = new Point(mod.Position.X, 0);
        }
      }
    }

    /// <summary>
    /// Shifts the whole group by one offset so the smallest X and Y become zero; if no member is
    /// negative, nothing moves. Example: smallest X of -15 moves every member 15 to the right.
    /// </summary>
    public void MoveGroupToFitMap() {
      int smallestX = int.MaxValue;
      int smallestY = int.MaxValue;
      // search for the smallest positions in X and Y onto the map
      foreach (Module mod in modules.Values) {
        if (mod.Position.X < smallestX) {
          smallestX = mod.Position.X;
        }
        if (mod.Position.Y < smallestY) {
          smallestY = mod.Position.Y;
        }
      }
      // get the correction for the any module in the map
      int correctX = (smallestX >= 0) ? 0 : - smallestX;
      int correctY = (smallestY >= 0) ? 0 : - smallestY;
      // move all the group
      foreach (Module mod in modules.Values) {
        mod.Position = new Point(mod.Position.X + correctX, mod.Position.Y + correctY);
      }
    }

		/**
		* Invokes InvokeSetup function of module and return value of its 
		* call or null if needed.
		*/
		public override ModuleSetup InvokeSetup() {		
			// Members without a setup are left out; when none has one the group returns null.
			// Setups are keyed by module Name, so two members with the same Name would throw here.
			SortedList setups = new SortedList();
			foreach (Module module in Modules) {
				ModuleSetup setup = module.InvokeSetup();
				if (setup != null) {
					setups.Add(module.Name, setup);
				}
			}
			if (setups.Count == 0) {
				return null;
			} 
			return new ModuleGroupSetup(Name, setups);
		}

    /**
    * Gets Hashtable of names of libraries that are needed for instantion of the module group.
    * @returns Hashtable whose keys are the file names of the libraries
    **/
    private Hashtable GetUsedLibraries() {
      Hashtable libs = new Hashtable();
      string name = null;
      foreach (DictionaryEntry item in modules) {
        Module module = (Module)item.Value;
        // before returning, remove the path and get only the file name.
        if (module is ModuleGroup) {
          Hashtable inLibs = ((ModuleGroup)module).GetUsedLibraries();
          foreach (DictionaryEntry elem in inLibs) {
            if (!libs.ContainsKey(elem.Key)) {
              libs.Add(elem.Key, null);
            }
          }
          continue;
        }
        // Only the file name is kept, so the same library loaded from two folders is listed once.
        name = Path.GetFileName(module.GetType().Assembly.Location);
        // in the hashtable is forbidden using the duplicated keys.
        if (!libs.ContainsKey(name)) {
          libs.Add(name, null);
        }
      }
      return libs;
    }

    /**
    * Recursive function which collects all of the concrete modules in this module group and returns them in
    * the Hashtable.
    */
    private Hashtable GetModulesRecursively() {
      // Nested groups are flattened into concrete modules; a key that appears twice across levels
      // makes Add throw.
      Hashtable modules = new Hashtable();
      foreach (DictionaryEntry item in this.modules) {
        if (item.Value is ModuleGroup) {
          Hashtable inGroup = ((ModuleGroup)item.Value).GetModulesRecursively();
          foreach (DictionaryEntry elem in inGroup) {
            modules.Add(elem.Key, elem.Value);
          }
          continue;
        }
        modules.Add(item.Key, item.Value);
      }
      return modules;
    }

    /**
     * Method that saves the module group to XML file.
     * @param filename Name of the XML file into module group is to be saved.
     * @param groupname Desired name of the group.
     * @returns true if the save was succesfull.
     * false if the group can not be saved because of some reason.
     **/
    public bool SaveToXml(string filename, string groupname) {
      // create empty petri-net
      if (filename == null) {
        throw new ArgumentNullException("Filename must be specified.", "filename");
      }
      XmlDataDocument doc = new XmlDataDocument();
      XmlElement petriNet = doc.CreateElement(XML_ROOT);
      petriNet.SetAttribute(XML_GROUP_NAME, groupname);
      petriNet.SetAttribute(XML_GROUP_CATEGORY, Category);
      petriNet.SetAttribute(XML_GROUP_AUTHOR, Author);
      petriNet.SetAttribute(XML_GROUP_DATE, Date);
      petriNet.SetAttribute(XML_GROUP_DESCRIPTION, Description);
      // create xml declaration
      doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
      // Libraries are written before modules and connections so a loader can resolve module types
      // before building them.
      Hashtable libs = GetUsedLibraries();
      XmlNode libraries = doc.CreateElement("libraries");
      this.ModuleMap.SaveLibraries(libraries, libs);
      petriNet.AppendChild(libraries);
      Hashtable modules = GetModulesRecursively();
      XmlNode modulesNode = doc.CreateElement("modules");
      ModuleMap.SaveModules(modulesNode, modules); // save modules
      petriNet.AppendChild(modulesNode);
      XmlNode connections = doc.CreateElement("connections");
      ModuleMap.SaveConnections(connections, modules.Values);
      petriNet.AppendChild(connections);
      doc.AppendChild(petriNet);
      try {
        doc.Save(filename);
      } catch (Exception) {
        throw new FennoniaException(this, "Cannot write XML file \"" + filename + "\"");
      }
      return true;
    }

    /**
    * Load the module group from XML file stored on disk.
    **/
    public static ModuleGroup LoadFromXML(string filename, ModuleMap mapModule) {
      //create empty petri-net
      if (filename == null) {
        throw new ArgumentNullException("Filename must be specified.", "filename");
      }
      // The working directory becomes the folder of the calling assembly, which changes relative
      // paths for the whole process.
      Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location));
      XmlDataDocument doc = new XmlDataDocument();
      // With no resolver, external entities and DTDs referenced by the file are not fetched.
      doc.XmlResolver = null;
      XmlElement libsNode = null, modulesNode = null, connectionsNode = null;
      try {
        doc.Load(filename);
        // Get group attributes
        string groupName = null;
        string groupCategory = "";
        string groupAuthor = "";
        string groupDate = "";
        string groupDescription = "";
        foreach (XmlAttribute attr in doc.DocumentElement.Attributes) {
          switch (attr.Name) {
            case XML_GROUP_NAME:
              groupName = attr.Value;
              break;
            case XML_GROUP_CATEGORY:
              groupCategory = attr.Value;
              break;
            case XML_GROUP_AUTHOR:
              groupAuthor = attr.Value;
              break;
            case XML_GROUP_DATE:
              groupDate = attr.Value;
              break;
            case XML_GROUP_DESCRIPTION:
              groupDescription = attr.Value;
              break;
          }
        }
        if (groupName == null) {
          FileInfo fi = new FileInfo(filename);
          // Without a name attribute the file name minus its extension is used, e.g. "heart.xml"
          // gives "heart".
          groupName = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
        }
        // find whether some group with the same name already exists.
        groupName = mapModule.FindNonDupliciteName(groupName, true);
        // get nodes from XML file.
        foreach (XmlElement elem in doc.DocumentElement.ChildNodes) {
          switch (elem.Name) {
            case "libraries":
              libsNode = elem;
              break;
            case "modules":
              modulesNode = elem;
              break;
            case "connections":
              connectionsNode = elem;
              break;
          }
        }
        // Load libraries at the beginning, they could be used during loading of the
        // modules and also their initialization.
        if (libsNode == null) {
          throw new FennoniaException(typeof(ModuleGroup), "XML file " + filename + " does not contain list of used libraries.");
        }
        // Libraries must be loaded before modules, which may need their types while loading or
        // initializing.
        mapModule.LoadLibraries(libsNode);
        // Export modules plus they synonyms from the file
        Hashtable modules = null;
        if (modulesNode != null) {
          modules = LoadModulesWithSynonyms(modulesNode, mapModule);
        }
        // Export and add connections
        if (connectionsNode != null) {
          // Connections are resolved against the synonym table, so modules must be loaded first.
          mapModule.LoadConnections(connectionsNode, modules);
        }
        // If the file has no modules element, modules is still null here and this line throws.
        ModuleGroup module = new ModuleGroup(mapModule, groupName, new ArrayList(modules.Values));
        module.Author = groupAuthor;
        module.Date = groupDate;
        module.Description = groupDescription;
        module.Category = groupCategory;
        return module;
      } catch (XmlException err) {
        throw new FennoniaException(typeof(ModuleGroup), "Error found at " + filename + "\nLine: " + err.LineNumber + ", position: " + err.LinePosition);
      } catch (IOException err) {
        throw new FennoniaException(typeof(ModuleGroup), "Cannot read the file " + filename + "\r\n" + err);
      }
    }

    private static Hashtable LoadModulesWithSynonyms(XmlNode modulesElem, ModuleMap moduleMap) {
      Hashtable modules = new Hashtable();
      foreach (XmlNode node in modulesElem.ChildNodes) {
        switch (node.Name) {
          case "mod":
            string syn = "";
            // LoadModule returns through syn the name the module had in the file; it is the key
            // that connections use to find the module.
            Module mod = moduleMap.LoadModule(node, true, ref syn);
            // Each module joins the map before the group is built, because the group constructor
            // reads ports and links from map modules.
            moduleMap.AddModule(mod);
            modules.Add(syn, mod);
            break;
        }
      }
      return modules;
    }
  }
}
