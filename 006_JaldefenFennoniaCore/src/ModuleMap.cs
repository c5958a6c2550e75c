/*
 * Keeps one name-keyed table of modules and module groups, and lets callers create, connect,
 * rename and remove them. It also saves the whole map to an XML file and loads it back. Loading
 * clears the map, then reads libraries, modules, connections, groups and program lines in that
 * order: type lookups need the loaded assemblies, and connections and groups refer to modules by
 * name. Saving rebuilds the library list from the modules' own assemblies and writes the same
 * sections, so both directions must agree on the XML name constants. A program is a list of lines,
 * each holding per-module configuration snapshots that gotoLine replays onto the modules.
 * Simulation start and end pass through every table entry before the map's own events fire.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
    /// A class for managing of a map of modules.
	/// </summary>
	public class ModuleMap
	{
        /// <summary>
        /// Defaults for the editor window. LoadFromXML falls back to DEFAULT_WINDOW_SIZE one
        /// dimension at a time when width or height does not parse, and falls back to Normal when
        /// the window state does not parse.
        /// </summary>
        public const FormWindowState DEFAULT_WINDOW_STATE = FormWindowState.Normal;
        public static readonly Size DEFAULT_WINDOW_SIZE = new Size(720, 540);

		/// <summary>
		/// Element and attribute names of the map file. Reading and writing use the same constants,
		/// so changing one changes both sides and makes older files load differently.
		/// </summary>
		private const string XML_ROOT = "modulemap";
        internal const string XML_LIBRARIES = "libraries";
        internal const string XML_MODULES = "modules";
        internal const string XML_CONNECTIONS = "connections";
		private const string XML_LIBRARY = "lib";
        internal const string XML_MODULE = "mod";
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

        /// <summary>
        /// Root attributes that hold the editor window state and size; SaveIntoXML writes them and
        /// LoadFromXML's attribute switch reads them back.
        /// </summary>
        private const string XML_WINDOW_STATE = "windowState";
        private const string XML_WINDOW_WIDTH = "width";
        private const string XML_WINDOW_HEIGHT = "height";

        /// <summary>
        /// A portsPermutation child of a mod element holds one side number and a comma-separated
        /// list of integers for that side.
        /// </summary>
        private const string XML_PORTS_PERMUTATION = "portsPermutation";
        private const string XML_PP_SIDE = "side";
        private const string XML_PP_PERMUTATION = "permutation";

        /// <summary>
        /// Names for the optional Program section: Program holds ProgramLine elements, each holding
        /// ProgramElement entries with a ModuleName child and a ModuleConfig child.
        /// </summary>
        private const string XML_PROGRAM = "Program";
        private const string XML_PROGRAM_ELEMENT = "ProgramElement";
        private const string XML_MODULE_NAME = "ModuleName";
        private const string XML_MODULE_CONFIG = "ModuleConfig";
        private const string XML_PROGRAM_LINE = "ProgramLine";

        /// <summary>
        /// Path of the last file loaded or saved successfully; it keeps its earlier value if
        /// loading or saving throws.
        /// </summary>
        private string fileName = null;

        private Runtime runtime;

		/// <summary>
		/// Holds plain modules and ModuleGroup entries under one name space, keyed by name; isGroup
		/// tells them apart wherever the table is walked.
		/// </summary>
		internal Hashtable modules = new Hashtable();
		/// <summary>
		/// Keys differ by source: LoadLibraries keys entries by assembly FullName, while
		/// SetUsedLibraries rekeys them by assembly file name before saving.
		/// </summary>
		private Hashtable libraries = new Hashtable();
		/// <summary>
		/// Number of runs stored in the root runs attribute; Clear resets it to 1.
		/// </summary>
		private int numRuns = 1;

        /// <summary>
        /// A public field rather than a property, so LoadFromXML can assign Width and Height of the
        /// Size struct in place.
        /// </summary>
        public Size mapSize = DEFAULT_WINDOW_SIZE;
        public FormWindowState mapWindowState = DEFAULT_WINDOW_STATE;

        /// <summary>
        /// Each entry is one program line mapping a module name to a configuration document whose
        /// root element is Config.
        /// </summary>
        ObservableList<Dictionary<string, XmlDocument>> program = new ObservableList<Dictionary<string, XmlDocument>>();

        #region Vlastnosti
        public string FileName
        {
            get
            {
                return fileName;
            }
        }
        #endregion

		/// <summary>
		/// Creates a module map with the given paths. The path can be to a directory with libraries or to a previously saved map.
		/// </summary>
        /// <param name="paths">
        ///   Paths for libraries an maps.
        /// </param>
        [Obsolete]
		public ModuleMap(params string[] paths)
		{
        }

		/// <summary>
		/// Creates an empty module map and registers it in the experiment log.
		/// </summary>
		public ModuleMap()
		{
            Globals.experimentLog.RegisterMap( this );
        }

        #region Propojov·nÌ modulu

		/// <summary>
		/// Used by LoadConnections. It resolves the port names on both modules, connects the ports,
		/// then fills the in-port's Path from the saved path text. Path is filled only after the
		/// connection call returns, so a connection that throws leaves no control points, and a
		/// retried connection adds its points only once it succeeds.
		/// </summary>
		private void AddConnection( Module fromModule, string fromPort, Module toModul, string toPort, string strPath )
		{
			if( fromModule == null )
				throw new FennoniaException( this, "Neexistuje modul " + fromModule + " z ktereho se ma propojit.");

			if( toModul == null )
				throw new FennoniaException( this, "Neexistuje modul " + toModul + " do ktereho se ma propojit.");

			OutPort from = fromModule.GetOutPort( fromPort );
			InPort  to   = toModul.  GetInPort(  toPort );

            AddConnection( from, to );
            StringToPath( strPath, to.Path );
		}

        /// <summary>
        /// Propojuje dva porty mezi sebou.
        /// </summary>
        /// <param name="pFrom">Výstupní port</param>
        /// <param name="pTo">Vstupní port</param>
        public void AddConnection(OutPort pFrom, InPort pTo)
        {
            // Runs none of the checks in IsConnectable; it hands both ports straight to
            // Module.Connect.
            Module.Connect(pFrom, pTo);
        }

        /// <summary>
        /// Returns true if the output port can be connected to the input port.
        /// </summary>
        /// <param name="fromPort"></param>
        /// <param name="toPort"></param>
        public bool IsConnectable(OutPort fromPort, InPort toPort)
        {
            // Checks stop at the first refusal, in this order: the out-port owner, the in-port
            // owner, the type match, and whether the in-port is still free. An in-port holds a
            // single Link, so one already fed by any out-port is refused. An out-port can feed
            // many in-ports through its LinkList.
            if (fromPort == null || toPort == null)
                throw new FennoniaException(this, "You're trying to connect nonexistent ports.");

            bool canI = true;

            fromPort.Owner.OnOutPortConnecting( fromPort, toPort, out canI);

            if (! canI)
                return false;

            canI = true;

            toPort.Owner.OnPortConnecting( fromPort, toPort, out canI);

            if (! canI)
                return false;
  
            if (!Port.IsSameType(fromPort, toPort))
                return false;

            if (toPort.Link == null)
                return true;

            return false;
        }

        /// <summary>
        /// Zrusi propojeni portu.
        /// </summary>
        /// <param name="pFrom">Vystupni port</param>
        /// <param name="pTo">Vstupni port</param>
        /// <param name="invokeDisconnect">Jestli ma byt uzivatelsky kod spusten nebo ne.</param>
        public void RemoveConnection(OutPort pFrom, InPort pTo, bool invokeDisconnect)
        {
            // invokeDisconnect is passed on to Module.Disconnect; the two-argument overload passes
            // true.
            Module.Disconnect(pFrom, pTo, invokeDisconnect);
        }

        /// <summary>
        /// Zrusi propojeni portu.
        /// </summary>
        /// <param name="pFrom">Vystupni port</param>
        /// <param name="pTo">Vstupni port</param>
        public void RemoveConnection(OutPort pFrom, InPort pTo)
        {
            RemoveConnection(pFrom, pTo, true);
        }

        /// <summary>
        /// Odstrani vsechna propojeni na zadanem vystupnim portu.
        /// </summary>
        /// <param name="pFrom">Vystupni port, jehoz propojeni se maji odstranit.</param>
        public void RemoveConnection(OutPort pFrom)
        {
            // Iterates over a copy, so removals that change LinkList cannot invalidate the
            // enumeration.
            ArrayList list = (ArrayList)pFrom.LinkList.Clone();
            foreach (InPort toPort in list)
                RemoveConnection(pFrom, toPort);
            return;
        }

        #endregion

		/// <summary>
		/// Prints progress as a whole percent by truncation, e.g. 0.456 prints as 45%; a source
		/// that is not a Module gets a generic label.
		/// </summary>
		private void WriteProgress( object source, float progress)
		{
			if( typeof( Module).IsAssignableFrom( source.GetType()))
			{
				Module mod = (Module) source;
				Console.WriteLine( "{0} progress: {1}%.", mod.Name, (int)(progress*100));
			}
			else Console.WriteLine( "Unknown source progress: {0}%.", (int)(progress*100));
		}

        #region Pridani a mazani modulu

		/// <summary>
		/// Adds an existing module instance to the map.
		/// </summary>
		/// <param name="module">The module to add.</param>
		/// <returns>The added module.</returns>
		public Module AddModule(Module module)
		{
            // A name already in the table throws before anything changes. ModuleMap is set before
            // the module is added, so InvokeModuleCreated sees its owning map.
            if (modules.ContainsKey(module.name))
                throw new FennoniaException(this, "Module " + module.name + " already exist in current map.");
            module.ModuleMap = this;
            modules.Add(module.name, module);

            // If InvokeModuleCreated throws, the entry is removed again and the exception
            // rethrown, so a module whose creation callback fails does not stay in the table.
            try
            {
                module.InvokeModuleCreated();
            }
            catch (Exception e)
            {
                modules.Remove(module.Name);
                throw e;
            }
			return module;
		}

        public Module GetModule( string moduleName, string typeName )
        {
            // FindType searches only the libraries already loaded into this map and throws
            // FennoniaException when nothing matches; the module is then built by
            // GetModule(string, Type).
            Type typeModule = FindType( typeName );
            if( typeModule == null )
                throw new FennoniaException( this, "Type of module " + typeName + " was not found.");
            return GetModule( moduleName, typeModule );
        }
  
		/// <summary>
		/// Creates a new module by using its type.
		/// </summary>
		/// <param name="moduleName">Name of the module.</param>
		/// <param name="moduleType">Type of the module.</param>
		/// <returns>Instance of the new module.</returns>
		public Module AddModule(string moduleName, Type moduleType)
		{
			// A taken name is replaced by the first free numbered variant, e.g. with Gen and Gen1
			// present the module becomes Gen2.
			if (modules.ContainsKey( moduleName))
				moduleName = FindNonDupliciteName(moduleName, true);

            // The module is created, and its InvokeModuleCreated runs, before it is entered in the
            // table, so it cannot be found through this map during that callback.
            Module module = GetModule(moduleName, moduleType);

			modules.Add( moduleName, module);

			return module;
		}

		public Module AddModule(string moduleName, Module module)
		{
			if (modules.ContainsKey( moduleName))
				moduleName = FindNonDupliciteName(moduleName, true);

			// Unlike AddModule(Module), this overload neither sets ModuleMap nor calls
			// InvokeModuleCreated; it only renames the instance when needed and stores it.
			module.SetName(moduleName);
			modules.Add( moduleName, module);
            return module;
		}

        public Module GetModule(string moduleName, Type moduleType)
        {
            Module module;
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor. Any failure
                // here, including a type that is not a Module and so fails the cast, becomes a
                // FennoniaException naming the module.
                module = (Module)Activator.CreateInstance(moduleType);
            }
            catch (Exception)
            {
                throw new FennoniaException(this, "Cannot instantiate " + moduleName + ".");
            }
            // Name and owning map are set before InvokeModuleCreated so the callback sees them.
            // The module is not added to the table here; the caller does that.
            module.SetName(moduleName);
            module.ModuleMap = this;
            try
            {
                module.InvokeModuleCreated();
            }
            catch (Exception e)
            {
                modules.Remove(moduleName);
                throw e;
            }
            return module;
        }

		/// <summary>
		/// Destroys the module.
		/// </summary>
		/// <param name="module">The module to destroy.</param>
		public void RemoveModule(Module module)
		{
			if (module == null)
				throw new FennoniaException(this, "You're trying to remove nonexisting module.");

			// A group is removed by removing each member module it lists, each with its
			// connections, and then its own entry.
			if (module.isGroup)
			{
				foreach (string id in ((ModuleGroup)module).ModuleIDs)
				{
					RemoveModule((Module)modules[id]);
				}
				modules.Remove(module.Name);
			}
			else
			{
				// Links are cleared while the module is still in the table, so the scans over
				// Modules also cover links between two ports of this same module.
				RemoveAllConnectionsFromOutPorts(module);
				RemoveAllConnectionsToInPorts(module);
				modules.Remove(module.Name);
			}
		}

		/// <summary>
		/// Destroys all connections to output ports of the module.
		/// </summary>
		/// <param name="module">The module whose connections to remove.</param>
        private void RemoveAllConnectionsFromOutPorts(Module module)
		{
			if (module == null)
				throw new FennoniaException(this, "Module \"" + module.Name + "\" doesn't exist.");
			// Every in-port of every module is checked for a Link to one of this module's
			// out-ports. Such a Link is set to null directly rather than through
			// Module.Disconnect.
			foreach (OutPort fromPort in module.OutPorts)
				foreach (Module otherModule in Modules)
					foreach (InPort toPort in otherModule.InPorts)
						if (toPort.Link == fromPort)
							toPort.Link = null;
		}

		/// <summary>
		/// Destroys all connections from input ports of the module.
		/// </summary>
		/// <param name="module">The module whose connections to remove.</param>
        private void RemoveAllConnectionsToInPorts(Module module)
		{
			if (module == null)
				throw new FennoniaException(this, "Module \"" + module.Name + "\" doesn't exist.");
			// For each in-port of this module, every out-port in the map is asked to RemoveLink
			// it, whether or not that out-port actually feeds it.
			foreach (InPort toPort in module.InPorts)
				foreach (Module otherModule in Modules)
					foreach (OutPort fromPort in otherModule.OutPorts)
						fromPort.RemoveLink(toPort);
		}

        #endregion

        #region NaËetanie map

		/// <summary>
		/// Loads the structure of the XML file.
        /// <example>Also it clears the mapa before loading the new one.</example>
		/// </summary>
		/// <param name="xmlFileName"></param>
		public void LoadFromXML( string xmlFileName)
		{
            // vyprazdnÌme mapu.
            Clear();

            //aktu·lnÌ adres·¯ je nastaven, tak jako by se program spustil v adres·¯i, odkud je spuötÏn assemlby, kterÈ otvÌr· mapu

            System.IO.Directory.SetCurrentDirectory(new FileInfo(Assembly.GetCallingAssembly().Location).DirectoryName);

            // The SetCurrentDirectory call above changes the process-wide working directory to the
            // folder of the calling assembly, so a relative xmlFileName resolves there. The change
            // stays in effect after this method returns.
            XmlDataDocument xml = new XmlDataDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xml.XmlResolver = null;
            XmlElement elemLibs = null, elemModules = null, elemConns = null, elemGroups = null, elemProgram = null;
            try
            {
                // Only XmlException and IOException are translated below. A FennoniaException from
                // a loading step, or a FormatException from a non-numeric runs attribute, leaves
                // LoadFromXML unchanged.
                xml.Load(xmlFileName);

                // ode ËtyÿÌ se atributy
                foreach (XmlAttribute attr in xml.DocumentElement.Attributes)
                    switch (attr.Name)
                    {
                        case XML_RUNS:
                            {
                                // Unlike the window attributes, runs has no fallback value; its
                                // parse error is not caught here.
                                this.NRuns = int.Parse(attr.Value);
                                break;
                            }
                        case XML_WINDOW_STATE:
                            {
                                try
                                {
                                    // Parsing ignores case, so normal and Maximized are both
                                    // accepted; any other text falls back to Normal.
                                    this.mapWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), attr.Value, true);
                                }
                                catch (Exception)
                                {
                                    this.mapWindowState = FormWindowState.Normal;
                                }
                                break;
                            }
                        case XML_WINDOW_WIDTH:
                            {
                                try
                                {
                                    // A bad value resets only this dimension, e.g. width="abc"
                                    // gives 720 while a valid height keeps its parsed value.
                                    this.mapSize.Width = int.Parse(attr.Value);
                                }
                                catch (Exception)
                                {
                                    this.mapSize.Width = DEFAULT_WINDOW_SIZE.Width;
                                }
                                break;
                            }
                        case XML_WINDOW_HEIGHT:
                            {
                                try
                                {
                                    this.mapSize.Height = int.Parse(attr.Value);
                                }
                                catch (Exception)
                                {
                                    this.mapSize.Height = DEFAULT_WINDOW_SIZE.Height;
                                }
                                break;
                            }
                    }

                // ode ËtyÿÌ se hlavnÌ sekce
                foreach (XmlElement mainElement in xml.DocumentElement.ChildNodes)
                    switch (mainElement.Name)
                    {
                        // If a section appears twice, the later element replaces the earlier one;
                        // unknown element names are ignored.
                        case XML_LIBRARIES: elemLibs = mainElement; break;
                        case XML_MODULES: elemModules = mainElement; break;
                        case XML_GROUPS: elemGroups = mainElement; break;
                        case XML_CONNECTIONS: elemConns = mainElement; break;
                        case XML_PROGRAM: elemProgram = mainElement; break;
                    }

                // Libraries are the one required section and are loaded first, because FindType,
                // used for every module, searches only the assemblies in the libraries table.
                if (elemLibs == null)
                    throw new FennoniaException(this, "XML file " + xmlFileName + " does not contain list of used libraries.");
                LoadLibraries(elemLibs);
                // Modules come before connections and groups, since both look modules up by name
                // in the table. The program section is only read into memory here, not applied to
                // the modules.
                if (elemModules != null)
                    LoadModules(elemModules);
                if (elemConns != null)
                    LoadConnections(elemConns);
                if (elemGroups != null)
                    LoadGroups(elemGroups);
                if (elemProgram != null)
                    LoadProgram(elemProgram);
            }
            catch (XmlException e)
            {
                // Line and position come from the XmlException, so a malformed file can be
                // located.
                throw new FennoniaException(this, "Error found at " + xmlFileName + "\nLine: " + e.LineNumber + ", position: " + e.LinePosition);
            }
            catch (IOException e)
            {
                throw new FennoniaException(this, "Cannot read the file " + xmlFileName + "\r\n" + e);
            }
            // Reached only when every step succeeded.
            fileName = xmlFileName;
		}

        private void LoadProgram(XmlElement programNode)
        {
            // Each ProgramLine becomes one dictionary, even when it has no usable element, so line
            // indices match the file; other child names are skipped.
            foreach (XmlNode programLine in programNode.ChildNodes)
            {
                if (programLine.Name == XML_PROGRAM_LINE)
                {
                    Dictionary<string, XmlDocument> line = new Dictionary<string, XmlDocument>();
                    Program.Add(line);
                    foreach (XmlNode programElement in programLine.ChildNodes)
                    {
                        if (programElement.Name == XML_PROGRAM_ELEMENT)
                        {
                            string module = null;
                            string config = null;
                            foreach (XmlNode n in programElement.ChildNodes)
                            {
                                // If an element has several ModuleName or ModuleConfig children,
                                // the last one wins; an element missing either child is dropped.
                                if (n.Name == XML_MODULE_NAME) module = n.InnerText;
                                if (n.Name == XML_MODULE_CONFIG) config = n.InnerXml;
                            }
                            if (module != null && config != null)
                            {
                                // The config text is wrapped in a fresh Config root, the same
                                // shape getModuleConfig builds, so gotoLine can pass
                                // DocumentElement to ReadConfig. A later element for the same
                                // module in the same line overwrites the earlier one.
                                XmlDocument xmld = new XmlDocument();
                                XmlNode x = xmld.CreateElement("Config");
                                xmld.AppendChild(x);
                                x.InnerXml = config;
                                line[module] = xmld;
                            }
                        }
                    }
                }
            }
        }

        internal void LoadLibraries( XmlNode node)
		{
            Assembly ass;
            foreach( XmlElement lib in node.ChildNodes)
				if( lib.Name == XML_LIBRARY)
				{
                    // Each lib text is resolved through Globals.GetLibrary, and a null result
                    // aborts the load. Entries are keyed by assembly FullName, so two lib elements
                    // that resolve to the same assembly are stored once.
                    ass = Globals.GetLibrary( lib.InnerText );
                    if( ass == null )
                        throw new FennoniaException( this, "Cannot load assmebly " + lib.InnerText);
                    if( libraries.ContainsKey( ass.FullName ) )
                        continue;

                    libraries.Add(ass.FullName, ass);
				}
		}

        internal void LoadConnections(XmlNode node)
        {
            // Uses the map's own table; the two-argument overload resolves module names against
            // whatever table it is given.
            LoadConnections(node, modules);
        }

		internal void LoadConnections( XmlNode node, Hashtable modules)
		{
            // A null node is accepted and connects nothing.
            if (node == null)
                return;
            ArrayList list = new ArrayList();
            string modFrom, modTo, portFrom, portTo, path;

            // vytvorime temp pole, kde budou ulozeny vsechny definovane spojeni
            foreach (XmlNode nodeChild in node.ChildNodes)
            {
                XmlAttributeCollection attrs = nodeChild.Attributes;
                modFrom = null; modTo = null; portFrom = null; portTo = null; path = null;
                foreach (XmlAttribute attr in attrs)
                    switch (attr.Name)
                    {
                        case XML_FROMMODULE: modFrom = attr.Value; break;
                        case XML_TOMODULE: modTo = attr.Value; break;
                        case XML_FROMPORT: portFrom = attr.Value; break;
                        case XML_TOPORT: portTo = attr.Value; break;
                        case XML_PATH: path = attr.Value; break;
                    }
                // Only modto and modfrom are required. portfrom, portto and path may be absent,
                // matching SaveConnections, which omits a port name when the module has a single
                // port on that side and omits path when there are no control points.
                if (modTo == null)
                    throw new FennoniaException(this, "Attribute modto is missing in tag <conn/> in map description file.");
                if (modFrom == null)
                    throw new FennoniaException(this, "Attribute modfrom is missing in tag <conn/> in map description file.");
                // Each entry is stored as object[] {modFrom, portFrom, modTo, portTo, path}; the
                // indices used below follow this order.
                list.Add(new object[] { modFrom, portFrom, modTo, portTo, path });
            }

            // projdeme pole se spojenimi udelame je
            Module mfrom, mto;
            int lastSize;
            ArrayList next;
            // Retries connections in passes: a pass that fails with FennoniaConnectException is queued
            // for the next pass, and the loop stops once a pass connects nothing new. Example: 5
            // connections, 3 succeed in pass one, 2 are retried; if pass two connects 0, list
            // stays at 2 and the loop ends.
            for( lastSize = int.MaxValue; lastSize != list.Count; list = next)
            {
                // lastSize starts at int.MaxValue, so the first pass always runs. After each pass
                // list becomes next, and the loop condition compares the pass's starting count
                // with how many were queued again.
                next = new ArrayList();
                lastSize = list.Count;
                foreach (object[] conn in list)
                {
                    try
                    {
                        // vygenerovani spojeni
                        mfrom = null;
                        // A name missing from the table leaves the module null, which
                        // AddConnection rejects with FennoniaException.
                        if (modules.ContainsKey((string)conn[0]))
                            mfrom = modules[(string)conn[0]] as Module;
                        mto = null;
                        if (modules.ContainsKey((string)conn[2]))
                            mto = modules[(string)conn[2]] as Module;

                        AddConnection(mfrom, (string)conn[1], mto, (string)conn[3], (string)conn[4]);
                    }
                    catch (FennoniaConnectException)
                    {
                        // Only this exception type queues a retry. Any other exception type
                        // reaching the next catch drops the connection: it is neither retried nor
                        // counted in the final report.
                        next.Add(conn);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Only connections still failing with FennoniaConnectException after the last pass reach
            // here and make loading throw.
            if (list.Count != 0)
            {
                // Lists every connection that could not be made, by module and port name, before
                // the exception is thrown.
                Console.WriteLine("Unsuccesfully connected connections:");
                foreach (object[] conn in list)
                {
                    Console.WriteLine( "From module: " + (string)conn[0] + " port: " + (string)conn[1] + " To module " + (string)conn[2] + " port: " + (string)conn[3] + ".");
                }
                throw new FennoniaException(this, "There is " + list.Count + " unsuccesfully connected connections.");
            }
		}

        internal Module LoadModule( XmlNode moduleElem)
        {
            string originalName = null;
            // Loads without generating a unique name, so a name already in the table is kept; the
            // originalName output is discarded.
            return LoadModule(moduleElem, false, ref originalName);
        }

		internal Module LoadModule( XmlNode moduleElem, bool generateUniqueName, ref string originalName)
		{
            #region precteni atributu

            string moduleName = null;
            string moduleType = null;
            // Defaults used when attributes are absent: position (0,0), orientation 0, and no
            // setup size.
            string x = "0";
            string y = "0";
            string orientation = "0";
            string setupWidth = string.Empty;
            string setupHeight = string.Empty;

			foreach (XmlAttribute attr in moduleElem.Attributes)
            {
                switch (attr.Name)
				{
                    case XML_NAME: moduleName = attr.Value; break;
					case XML_TYPE: moduleType = attr.Value; break;
					case XML_XPOSITION: x = attr.Value; break;
			        case XML_YPOSITION: y = attr.Value; break;
			        case XML_ORIENTATION: orientation = attr.Value; break;
                    case XML_SETUPWIDTH: setupWidth = attr.Value; break;
                    case XML_SETUPHEIGHT: setupHeight = attr.Value; break;
                }
            }
			if( moduleType == null)
				throw new FennoniaException( this, "Attribute type is missing in tag <mod/> in map description file.");
			if( moduleName == null)
                throw new FennoniaException(this, "Attribute name is missing in tag <mod/> in map description file.");
            #endregion
            // originalName returns the name as written in the file even when a unique name
            // replaces it below. For example, with Gen already present and generateUniqueName
            // true, originalName is Gen and the module becomes Gen1.
            originalName = moduleName;
			if( modules.ContainsKey(moduleName))
				if (generateUniqueName)
					moduleName = FindNonDupliciteName(moduleName, true);

			try
			{
				// The result is discarded: this call only tests whether the type exists, and
				// GetModule looks it up again.
				FindType(moduleType);
			}
			catch (FennoniaException)
			{
				// A type that is not found is offered to the handlers: another type to use, or the module skipped.
				string foundType = FindModuleEvent != null ? FindModuleEvent(moduleType) : null;
				// If no handler supplies a type, and ModuleNotFoundEvent is absent or returns
				// false, moduleType stays as it was and GetModule's own lookup throws
				// FennoniaException.
				if (foundType != null)
					moduleType = foundType;
				else if (ModuleNotFoundEvent != null && ModuleNotFoundEvent(moduleName, moduleType))
					return null;
			}
			Module newModule = GetModule(moduleName, moduleType);
			// String2Int maps unparsable text to 0, and orientation is reduced modulo 4. C# keeps
			// the sign of the remainder, so 5 gives 1 but -1 stays -1.
			newModule.Position = new Point( String2Int( x), String2Int( y));
			newModule.Orientation = String2Int(orientation) % 4;

            // Setup size is set only when both attributes exist. A parse failure stores
            // Size.Empty, which AppendModule treats as no size and does not write.
            if (setupWidth != string.Empty && setupHeight != string.Empty)
            {
                try
                {
                    newModule.GuifiedSetupSize = new Size(int.Parse(setupWidth), int.Parse(setupHeight));
                }
                catch (Exception)
                {
                    newModule.GuifiedSetupSize = Size.Empty;
                }
            }

            // Children are read after position and orientation. config goes to the module's
            // ReadConfig, and each portsPermutation element fills one side of PortPermutations;
            // other child names are ignored.
            foreach (XmlElement child in moduleElem.ChildNodes)
				switch( child.Name )
				{
					case XML_CONFIG : newModule.ReadConfig( child); break;
                    case XML_PORTS_PERMUTATION : LoadPortsPermutations(child, newModule.PortPermutations); break;
				}

			return newModule;
		}

        private void LoadPortsPermutations(XmlElement ppElement, System.Collections.Generic.List<int>[] permutations)
        {
            string str = ppElement.GetAttribute(XML_PP_SIDE);
            int side = 0;
            try
            {
                // A missing or non-numeric side makes int.Parse throw and leaves side at 0, so
                // such an element overwrites side 0; a numeric side outside 0 to 3 is ignored.
                side = int.Parse(str);
            }
            catch (Exception)
            {
            }
            if (side < 0 || side > 3) return;

            string strPermu = ppElement.GetAttribute(XML_PP_PERMUTATION);
            char[] cha = new char[1];
            cha[0] = ',';
            // Entries that are not integers are skipped, e.g. "2,,x,1" gives [2, 1], and an empty
            // attribute gives an empty list. Any earlier list for that side is replaced.
            string[] strPermus = strPermu.Split(cha);
            permutations[side] = new System.Collections.Generic.List<int>(strPermus.Length);

            foreach (string perm in strPermus)
                try
                {
                    permutations[side].Add(int.Parse(perm));
                }
                catch (Exception)
                {
                }
        }

		private void LoadModules(XmlNode modulesElem)
		{
			foreach ( XmlNode node in modulesElem.ChildNodes)
				switch( node.Name)
				{
					case XML_MODULE:
						// A null result means ModuleNotFoundEvent chose to skip the module, so
						// nothing is added. A duplicate name makes Hashtable.Add throw
						// ArgumentException.
						Module module = LoadModule( node);
						if (module != null)
							modules.Add( module.Name, module);
						break;
				}
        }

        private void LoadGroups(XmlNode groupsElem)
        {
            // All group elements are collected before any is created; unknown elements are only
            // traced.
            ArrayList unsuccesfulGroups = new ArrayList();
            foreach (XmlNode node in groupsElem.ChildNodes)
                if (node.Name != XML_GROUP)
                    Trace.WriteLine("Unknown element " + node.Name + " in groups section.");
                else
                    unsuccesfulGroups.Add(node);

            ArrayList tmp;
            // Same fixed-point retry as connections: a group whose CreateGroup throws FennoniaException
            // is tried again in the next pass, so a group may depend on another group created
            // later in the file. Stops when a pass creates none.
            for (int lastSize = int.MaxValue; lastSize != unsuccesfulGroups.Count; unsuccesfulGroups = tmp)
            {
                tmp = new ArrayList();
                lastSize = unsuccesfulGroups.Count;
                foreach (XmlNode n in unsuccesfulGroups)
                    try
                    {
                        CreateGroup(n);
                    }
                    catch (FennoniaException)
                    {
                        // Only FennoniaException requeues a group; any other exception drops the
                        // group without mention in the final listing.
                        tmp.Add(n);
                    }
                    catch (Exception)
                    {
                    }
            }

            // Unlike LoadConnections, groups that still fail are only listed on the console, and
            // loading continues.
            if (unsuccesfulGroups.Count != 0)
            {
                Console.WriteLine("Unsuccesfully created groups:");
                foreach (XmlNode group in unsuccesfulGroups)
                    Console.WriteLine("    " + group.ToString());
            }
        }

        private void CreateGroup(XmlNode groupElem)
        {
            ArrayList moduleIDs = new ArrayList();
            // A group without a name attribute is created as <unknown>. A second nameless group
            // collides with it, so CreateGroup throws on every pass and that group is never
            // created.
            string name = "<unknown>";
            string x = "0", y="0", orientation="0";
            foreach (XmlAttribute attr in groupElem.Attributes)
                switch (attr.Name)
                {
                    case XML_NAME: name = attr.Value; break;
                    case XML_XPOSITION: x = attr.Value; break;
                    case XML_YPOSITION: y = attr.Value; break;
                    case XML_ORIENTATION: orientation = attr.Value; break;
                }

            foreach (XmlNode n in groupElem.ChildNodes)
                switch (n.Name)
                {
                    // Each mod child's text is a member module name, kept in file order;
                    // AppendGroup writes members the same way.
                    case XML_MODULE: moduleIDs.Add(n.InnerText); break;
                }

            // Position and orientation are applied after the group is registered, with the same 0
            // fallback and modulo 4 used for modules.
            ModuleGroup group = CreateGroup(name, (string[])moduleIDs.ToArray(typeof(string)));
            group.Position = new Point(String2Int(x), String2Int(y));
            group.Orientation = String2Int(orientation) % 4;
        }

        /// <summary>
        /// Searches for the type in all loaded librariess
        /// </summary>
        /// <param name="typeName">
        /// Full name of the type, or just describe name of the type
        /// </param>
        /// <returns>
        /// Return the found type
        /// </returns>
        public Type FindType(string typeName)
        {
            Type et;

            // A name without a dot is matched as a suffix of each type's FullName, so Generator
            // matches X.Generator but also X.SineGenerator. The first hit in Hashtable order wins,
            // and that order is not defined.
            if (typeName.IndexOf('.') == -1) 
            {
                // we have to search for ending of the type
                foreach( Assembly assem in libraries.Values)
                    foreach (Type t in assem.GetTypes())
                        if (t.FullName.EndsWith(typeName))
                            return t;
            }
            else
            {
                // A dotted name must be the exact full type name in one of the loaded assemblies.
                foreach (Assembly assem in libraries.Values)
                {
                    et = assem.GetType(typeName);
                    if (et != null)
                        return et;
                }
            }

            // Every miss, including an empty libraries table, ends in FennoniaException; this
            // method does not return null.
            throw new FennoniaException(this, "Cannot find type type " + typeName);
        }

        /// <summary>
        /// Searches for the type in all loaded librariess
        /// </summary>
        /// <param name="typeName">
        /// Full name of the type, or just describe name of the type
        /// </param>
        /// <param name="libName">
        /// Name of the library in which is the required type
        /// </param>
        /// <returns>
        /// Return the found type
        /// </returns>
        public Type FindType(string typeName, string libName)
        {
            Type et;

            // Same search as FindType(string), limited to loaded assemblies whose FullName ends
            // with libName.
            if (typeName.IndexOf('.') == -1)
            {
                // we have to search for ending of the type
                foreach (Assembly assem in libraries.Values)
                    if (assem.FullName.EndsWith(libName))
                        foreach (Type t in assem.GetTypes())
                            if (t.FullName.EndsWith(typeName))
                                return t;
            }
            else
            {
                foreach (Assembly assem in libraries.Values)
                    if (assem.FullName.EndsWith(libName))
                    {
                        et = assem.GetType(typeName);
                        if (et != null)
                            return et;
                    }
            }

            throw new FennoniaException(this, "Cannot find type type " + typeName);
        }

		/// <summary>
		/// Gets the hashtable of the modules.
		/// </summary>
		public ICollection Modules
		{
			get
			{
				// Values includes ModuleGroup entries. SaveModules and SaveConnections skip them
				// through isGroup, while the port loops further down visit them too.
				return modules.Values;
			}
		}

        public Runtime Runtime
        {
            get
            {
                return runtime;
            }
            set
            {
                runtime = value;
            }
        }

		#endregion

		#region Ukladani map
		
		public void SaveIntoXML( string fileName)
		{
			XmlDataDocument xml = new XmlDataDocument();
			XmlElement root = xml.CreateElement( XML_ROOT);			
            // The window state is written by enum name, which LoadFromXML parses back ignoring
            // case.
            root.SetAttribute( XML_RUNS, NRuns.ToString(Globals.nfi));
            root.SetAttribute(XML_WINDOW_STATE, this.mapWindowState.ToString());
            root.SetAttribute(XML_WINDOW_WIDTH, this.mapSize.Width.ToString());
            root.SetAttribute(XML_WINDOW_HEIGHT, this.mapSize.Height.ToString());

            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "utf-8", null));

            // Rebuilds libraries from the modules now in the map, so the lib list reflects the
            // current module types and not the file last loaded.
            SetUsedLibraries();

            XmlNode libs = xml.CreateElement(XML_LIBRARIES);
            SaveLibraries( libs, libraries);
			root.AppendChild( libs);

			XmlNode elemModules = xml.CreateElement( XML_MODULES);
			SaveModules( elemModules, modules);
			root.AppendChild( elemModules);

            XmlNode modGroups = xml.CreateElement(XML_GROUPS);
            SaveGroups(modGroups);
            root.AppendChild(modGroups);

            XmlNode conns = xml.CreateElement( XML_CONNECTIONS);
			SaveConnections( conns, Modules);
			root.AppendChild( conns);

            // The Program element is written only when at least one line exists; loading a file
            // without it leaves program empty.
            if (program.Count > 0)
            {
                XmlNode prog = xml.CreateElement(XML_PROGRAM);
                SaveProgram(prog);
                root.AppendChild(prog);
            }

            xml.AppendChild(root);		
			try
			{
				// Any save failure is reported as FennoniaException, and fileName is updated only
				// after a successful write.
				xml.Save( fileName);
			}
			catch( Exception)
			{ 
				throw new FennoniaException( this, "Cannot write XML file \"" + fileName + "\"");
			}
            this.fileName = fileName;
		}

        private void SaveProgram(XmlNode node)
        {
            for (int i = 0; i < program.Count; i++)
            {
                XmlNode programLine = node.OwnerDocument.CreateElement(XML_PROGRAM_LINE);
                foreach (string s in program[i].Keys)
                {
                    XmlNode element = node.OwnerDocument.CreateElement(XML_PROGRAM_ELEMENT);

                    XmlNode moduleName = node.OwnerDocument.CreateElement(XML_MODULE_NAME);
                    moduleName.InnerText = s;
                    element.AppendChild(moduleName);

                    XmlNode moduleConfig = node.OwnerDocument.CreateElement(XML_MODULE_CONFIG);
                    // Only the children of each stored Config root are written; LoadProgram wraps
                    // them in a new Config root again, so snapshots round-trip. An empty line
                    // still produces an empty ProgramLine, which keeps later line numbers stable.
                    moduleConfig.InnerXml = program[i][s].DocumentElement.InnerXml;
                    element.AppendChild(moduleConfig);

                    programLine.AppendChild(element);
                }
                node.AppendChild(programLine);
            }
        }

        public void SaveLibraries( XmlNode xmlLibraries, ICollection libraries)
		{
            XmlDocument doc = xmlLibraries.OwnerDocument;
			// Each item must be a DictionaryEntry, as a Hashtable yields, and only its key is
			// written. After SetUsedLibraries the keys are assembly file names, the text
			// LoadLibraries later passes to Globals.GetLibrary.
			foreach (DictionaryEntry lib in libraries)
				xmlLibraries.AppendChild( doc.CreateElement( XML_LIBRARY)).InnerText = lib.Key.ToString();
		}

		internal void AppendModule( XmlNode parentElem, Module module)
		{
			XmlElement elemModule = parentElem.OwnerDocument.CreateElement( XML_MODULE);
			XmlElement elemConfig = parentElem.OwnerDocument.CreateElement( XML_CONFIG);
			elemModule.SetAttribute( XML_NAME, module.Name );
			// The type is saved by full name, which takes FindType's exact-match branch on load.
			elemModule.SetAttribute( XML_TYPE, module.GetType().FullName);
			elemModule.SetAttribute( XML_XPOSITION, module.Position.X.ToString());
			elemModule.SetAttribute( XML_YPOSITION, module.Position.Y.ToString());
            // Orientation is reduced modulo 4 on save just as on load.
            elemModule.SetAttribute( XML_ORIENTATION, (module.Orientation % 4).ToString());

            if (module.GuifiedSetupSize != Size.Empty)
            {
                elemModule.SetAttribute(XML_SETUPWIDTH, module.GuifiedSetupSize.Width.ToString());
                elemModule.SetAttribute(XML_SETUPHEIGHT, module.GuifiedSetupSize.Height.ToString());
            }

            // Permutations are written before the config element; LoadModule handles children by
            // name, so their order does not matter.
            AppendPortPermutations( elemModule,  module.PortPermutations );

            module.WriteConfig( elemConfig );

			elemModule.AppendChild( elemConfig);

			parentElem.AppendChild( elemModule);
		}

        private void AppendPortPermutations( XmlNode parentElem, System.Collections.Generic.List<int>[] permutations )
        {
            // Only sides with two or more entries are written, so a list with a single entry is
            // not saved. For example, side 2 holding [2, 0, 1] becomes side="2"
            // permutation="2,0,1".
            for( int i = 0; i < permutations.Length; i++ )
            {
                // pro kazdou stranu modulu
                if (permutations[i] != null && permutations[i].Count >= 2)
                {
                    // pokud existuje permutace nejake strany, tak jeji data ulozime do xmlDocu
                    XmlElement el = parentElem.OwnerDocument.CreateElement(XML_PORTS_PERMUTATION);
                    el.SetAttribute(XML_PP_SIDE, i.ToString());
                    string str = permutations[i][0].ToString();
                    for (int j = 1; j < permutations[i].Count; j++)
                        str += "," + permutations[i][j];
                    el.SetAttribute(XML_PP_PERMUTATION, str);

                    parentElem.AppendChild(el);
                }
            }
        }

        private void AppendGroup(XmlNode parent, ModuleGroup group)
        {
            XmlElement el = parent.OwnerDocument.CreateElement(XML_GROUP);
            el.SetAttribute(XML_NAME, group.Name);
            el.SetAttribute(XML_XPOSITION, group.Position.X.ToString());
            el.SetAttribute(XML_YPOSITION, group.Position.Y.ToString());
            el.SetAttribute(XML_ORIENTATION, (group.Orientation % 4).ToString());
            // The group element is attached first, then one mod child per member name in
            // group.Modules order.
            parent.AppendChild(el);

            XmlElement mod;
            foreach (Module m in group.Modules)
            {
                mod = parent.OwnerDocument.CreateElement(XML_MODULE);
                mod.InnerText = m.Name;
                el.AppendChild(mod);
            }
        }

        internal void SaveModules( XmlNode modulesNode, Hashtable modules)
        {
			// Groups share the table but are skipped here; SaveGroups writes them in their own
			// section.
			foreach ( DictionaryEntry module in modules)
				if ( ! ((Module) module.Value).isGroup)
					AppendModule( modulesNode, (Module) module.Value);
        }

        private void SaveGroups(XmlNode modules)
        {
            // Walks the map's own table and writes one group element per isGroup entry.
            foreach (DictionaryEntry module in this.modules)
                if (((Module)module.Value).isGroup)
                    AppendGroup( modules, (ModuleGroup) module.Value );
        }

		internal void SaveConnections( XmlNode connections, ICollection modules)
		{
			if( modules == null)
				throw new ArgumentNullException( "Modules must be provided.", XML_MODULES);

			XmlElement conn;
			XmlDocument doc = connections.OwnerDocument;
			OutPort fromPort;
		    string path = "";

            foreach (Module module in modules)
            {
                // Connections are found from the receiving side: each in-port's single Link gives
                // at most one conn element. An out-port feeding three in-ports therefore yields
                // three elements.
                if (!module.isGroup)
                    foreach (InPort toPort in module.InPorts)
                    {
                        fromPort = toPort.Link;
                        if (fromPort != null)
                        {
                            #region Vytvoreni elementu
                            conn = doc.CreateElement(XML_CONNECTION);
                            conn.SetAttribute(XML_FROMMODULE, fromPort.Owner.Name);
                            conn.SetAttribute(XML_TOMODULE, toPort.Owner.Name);
                            // Port names are written only when the module has more than one port
                            // on that side.
                            if (fromPort.Owner.OutPorts.Count > 1)
                                conn.SetAttribute(XML_FROMPORT, fromPort.Name);
                            if (module.InPorts.Count > 1)
                                conn.SetAttribute(XML_TOPORT, toPort.Name);
                            // Control points become x,y pairs joined by semicolons, the form
                            // StringToPath parses. For example, (10,20) and (30,40) give
                            // "10,20;30,40".
                            if (toPort.Path.Count > 0)
                            {
                                ControlPoint pt;
                                for (int i = 0; i < toPort.Path.Count - 1; i++)
                                {
                                    pt = (ControlPoint)toPort.Path[i];                                    
                                    path = path + pt.X + "," + pt.Y + ";";
                                }
                                pt = (ControlPoint)toPort.Path[toPort.Path.Count - 1];
                                path = path + pt.X + "," + pt.Y;
                                conn.SetAttribute(XML_PATH, path);
                            }                            
                            connections.AppendChild(conn);
                            #endregion
                        }
                        fromPort = null;
                        // path grows by concatenation, so it must be reset before the next
                        // in-port.
                        path = "";
                    }
            }
		}

		private	int String2Int( string str)
		{
			// Convert.ToInt32 returns 0 for null, and any parse or overflow failure is also turned
			// into 0, so missing or bad numbers load as 0.
			try { return Convert.ToInt32( str); }
			catch( Exception) { return 0; }
		}

		#endregion

        /// <summary>
        /// modulemap number of runs
        /// </summary>
        public int NRuns
        {
            get
            {
                return numRuns;
            }
            set
            {
                numRuns = value;
            }
        }

		public void Clear()
		{
			// Window size, window state, fileName and runtime are not reset here; they keep their
			// earlier values unless a loaded file sets them.
			modules.Clear();
			libraries.Clear();
			program.Clear();
			numRuns = 1;
		}

        #region POMOCNE SLUZBICKY

        private void StringToPath( string str, ArrayList path)
        {
            // A null string leaves the path unchanged, and points are appended to any already
            // present. Pieces that do not split into exactly two parts are skipped, and numbers
            // that fail to parse become 0, e.g. "10,20;bad;5,x" adds (10,20) and (5,0).
            if (str == null) return;

            string[] parts = str.Split(';');
            string[] pws;

            ControlPoint cp;

            foreach (string cps in parts)
            {
                pws = cps.Split(',');
                if (pws.Length == 2)
                {
                    cp = new ControlPoint(String2Int(pws[0]), String2Int(pws[1]));
                    path.Add( cp );
                }
            }
        }

		internal void InvokeSimulationStart()
		{
			// Every entry, groups included, gets InvokeSimulationStart before SimulationStarted
			// fires for the map; InvokeSimulationEnd follows the same order.
			foreach( Module module in modules.Values)
			{
				module.InvokeSimulationStart();
			}
            if (SimulationStarted != null)
                SimulationStarted(this);
		}

        /// <summary>
        /// Occurs when the simulation of the map ends.
        /// </summary>
        public event Module.SimulationEndingEventHandler SimulationEnding;

        /// <summary>
        /// Occurs when the simulation of the map starts.
        /// </summary>
        public event Module.SimulationStartedEventHandler SimulationStarted;

        /// <summary>
        /// Asks what to do with a module whose type was not found while loading: true skips it.
        /// </summary>
        public delegate bool ModuleNotFoundHandler(string moduleName, string typeName);

        /// <summary>
        /// Asks for the name of a type to use instead of a type that was not found; null if none.
        /// </summary>
        public delegate string FindModuleHandler(string typeName);

        /// <summary>
        /// Occurs when a module of the loaded map cannot be created.
        /// </summary>
        public event ModuleNotFoundHandler ModuleNotFoundEvent;

        /// <summary>
        /// Occurs when a type of the loaded map is to be looked for.
        /// </summary>
        public event FindModuleHandler FindModuleEvent;

		internal void InvokeSimulationEnd()
		{
            foreach (Module module in modules.Values)
                module.InvokeSimulationEnd();
            if (SimulationEnding != null)
                SimulationEnding(this);
		}
        internal void ResetHlp(int val)
        {
            // Sets the hlp field of every entry, groups included, to the same value.
            foreach (Module module in modules.Values)
                module.hlp = val;
        }

        public string FindNonDupliciteName(string name, bool useOriginal)
		{
            string testName;
            int i = 1;
            // With useOriginal a free name is returned as is. Otherwise numbers from 1 are
            // appended until a free name appears: Gen gives Gen1 when Gen1 is free, even if Gen
            // itself is free.
            if (useOriginal && !ContainsModule(name))
                return name;
            while (ContainsModule(testName = name + (i++)))
                ;
            return testName;
		}

        public string RenameToNonDuplicateName(Module module, string initialName, bool useOriginal)
        {
            // The free name is computed first. A module belonging to another map then throws
            // before anything changes, and one in no map only gets its name field set, without
            // entering this table.
            string newName = FindNonDupliciteName(initialName, useOriginal);
            if( module.ModuleMap != null )
            {
                if ( module.ModuleMap != this)
                    throw new FennoniaException(this, "Module is not from this map!");
                RenameModule( module.Name, newName);
            }
            else
                module.name = newName;

            return newName;
        }

        public void RenameModule( string oldName, string newName)
        {
            // Fails if oldName is missing, newName is empty, or newName is taken; renaming a
            // module to its own name counts as taken and throws.
            Module newModule = (Module)modules[oldName];
            if (newModule == null)
                throw new FennoniaException(this, "Module " + oldName + " do not exist in map. Renaming unsuccesfull.");
            if (newName == "")
                throw new FennoniaException(this, "Name of module is empty. Renaming unsuccesfull.");
            if (ContainsModule(newName))
                throw new FennoniaException(this, "Module " + newName + " already exists in map. Renaming unsuccesfull.");
            // The Hashtable key is the name, so the entry is removed and added again under the new
            // key, with the module's name field updated in between.
            modules.Remove( oldName);
            newModule.name = newName;
            modules.Add( newModule.Name, newModule);

        }

		private void SetUsedLibraries()
		{
			string lib = null;
			// Clears the assembly table loaded from the file and refills it with the assemblies of the
			// current modules, keyed by file name; SaveLibraries writes only keys.
			libraries.Clear();

			foreach( DictionaryEntry dict in modules)
			{
				Module mod = (Module) dict.Value;
				// Assemblies are keyed by file name, so several modules from one assembly add it
				// once; group entries contribute their own type's assembly too.
				lib = Path.GetFileName( mod.GetType().Assembly.Location);
				if( !libraries.ContainsKey( lib))
					libraries.Add( lib, mod.GetType().Assembly);
			}
		}

        public void ResetOutPorts()
        {
            // Applies to every entry in the table, groups included; SetOutPortsNextStep does the
            // same.
            foreach (Module m in Modules)
                m.SetOutPorts(PortState.NotReady);
        }

        public void SetOutPortsNextStep()
        {
            foreach (Module m in Modules)
                m.SetOutPortsNextStep();
        }

        #endregion

        #region Grouping methods
        /// <summary>
        /// Creates and registers a special module-group. A module group has a unique name (id) and ordered list of id's of modules in the group.
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="moduleIDs">IDs of the modules in the group</param>
        /// <returns>The created group</returns>
        public ModuleGroup CreateGroup( string groupID, params string[] moduleIDs)
        {
            // Modules and groups share one name space, so a group ID must not match any module or
            // group already present.
            if (modules.ContainsKey(groupID))
                throw new FennoniaException(this, "Module ID " + groupID + " already exists.");
            ModuleGroup group = new ModuleGroup(this, groupID, moduleIDs);
            modules.Add(groupID, group);
            return group;
        }

        public void DisposeGroup(string groupID)
        {
            // The entry is removed from the table before the group is disposed.
            ModuleGroup group = (ModuleGroup)modules[groupID];
            modules.Remove(groupID);
            group.Dispose();
        }

        /// <summary>
        /// Determines whether the module map contains specified module/group module.
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        public bool ContainsModule(string moduleID)
        {
            return modules.ContainsKey(moduleID);
        }

        /// <summary>
        /// Returns module with given id, null if given module doesn't exist
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        public Module GetModule(string moduleID)
        {
            // The Hashtable indexer returns null for a missing key, so this overload yields null
            // instead of throwing.
            return modules[moduleID] as Module;
        }
        #endregion

        #region Program handling methods

        public ObservableList<Dictionary<string, XmlDocument>> Program
        {
            get{return program;}
        }
        public void AddCurrentStateAsProgramLine()
        {
            // The new line is always last, at index Count - 1, and receives a snapshot of every
            // entry, groups included, keyed by name.
            AddProgramLine();
            int i = program.Count - 1;
            foreach (Module m in this.modules.Values)
            {
                program[i][m.name] = getModuleConfig(m.name);
            }
        }
        public void gotoLine(int line)
        {
            // Valid lines run from 0 to Count - 1, so with an empty program every line number
            // throws.
            if (line >= program.Count)
                throw new FennoniaException(this, "Program line no. " + line.ToString() + " is not defined.");
            if (line < 0)
                throw new FennoniaException(this, "Negative index of program line.");

            int i;
            foreach (Module m in this.modules.Values)
            {
                for (i = line; i >= 0; i--)
                {
                    if (program[i].ContainsKey(m.name))
                        break;
                }
                if (i >= 0)
                    m.ReadConfig(program[i][m.name].DocumentElement);                
            }
        }
        public 
        XmlDocument getModuleConfig(string module)
        {
            // Builds a fresh document with a Config root holding WriteConfig's output, the same
            // shape LoadProgram builds from a file.
            XmlDocument config = new XmlDocument();
            XmlElement elY = config.CreateElement("Config");

            Module m = (Module)modules[module];
            m.WriteConfig(elY);

            config.AppendChild(elY);

            return config;
        }
        public int getProgramLength()
        {
            return program.Count;
        }
        public void AddProgramLine()
        {
            // The new line starts empty, so at that line gotoLine falls back to earlier lines for
            // every module.
            program.Add(new Dictionary<string, XmlDocument>());
        }
        
        #endregion
	}
}
