/*
 * Keeps the map editor's user settings: opened maps, map history, help directories, expanded tree
 * nodes, the last map directory, and each tool window's display flag, position and size. Init
 * gives every field an empty value and Load replaces them with the stored sections. The Set
 * methods, the insert and remove methods, and every property setter except LibPaths write their
 * section back through SetItems or SetNamedItems as they update the cached field. MakeXmlSchema
 * declares the section names and handlers that these Get and Set calls use.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Summary description for Config.
	/// </summary>
	public class MEConfig : AbstractConfig
	{
		internal const string LAST_MAPDIR = "last-mapdir";
		internal const string EXPANDED_NODES = "expanded-nodes";
		internal const string HELP_DIR = "help-dir";
		internal const string OPENED_MAPS = "opened-maps";
        internal const string HISTORY_OPENED_MAPS = "history-opened-maps";
		internal const int MAX_MAPS_IN_HISTORY = 5;
		/// <summary>
		/// Window section names; each holds named items (display, positionx, positiony, width,
		/// height) for one window.
		/// </summary>
		internal const string OUTPUT = "output-window";
		internal const string DEBUG = "debug-window";
		internal const string MODULE_VIEW = "moduleview-window";
        
		private string[] openedMaps;
		private string[] helpDirectories;
		private ArrayList historyOpenedMaps;
		private string lastMapDir;
		private List<string> expandedNodes;
		private CoreConfig coreConfig;
		/// <summary>
		/// Gives every field a non-null value so the object is usable before Load runs.
		/// </summary>
		protected override void Init()
		{
			openedMaps = new string[0];
			helpDirectories = new string[0];
			expandedNodes = new List<string>();
			historyOpenedMaps = new ArrayList();
			coreConfig = new CoreConfig();
		}

		protected override void Load() 
		{
			base.Load ();
			string[] arr;
			
			// GetItems can return null for a missing section, so every read below falls back to a
			// default.
			openedMaps = GetItems(OPENED_MAPS);
			if (openedMaps == null)
				openedMaps = new string[0];
			
			helpDirectories = GetItems(HELP_DIR);
			if (helpDirectories == null)
				helpDirectories = new string[]{"./helps", "./mmdoc"};
            
			// History is rebuilt through InsertMapIntoHistory rather than assigned, so it removes
			// duplicates, keeps the oldest entry first, trims the list and writes it back as it
			// reads.
			arr = GetItems(HISTORY_OPENED_MAPS);
			if (arr != null) foreach(string s in arr)
				InsertMapIntoHistory(s);
			
			// Only the first stored directory is used; with no section the current directory "."
			// is used.
			string[] arrLastMapDirs = GetItems(LAST_MAPDIR);
			if (arrLastMapDirs == null)
				lastMapDir = @".";
			else 
				lastMapDir = arrLastMapDirs[0]; // only one last is enough
            
			string[] nodes = GetItems(EXPANDED_NODES);
			if (nodes == null)
				expandedNodes = new List<string>();
			else
				expandedNodes = new List<string>(nodes);
			
		}


		/// <summary>
		/// Section names here must match the constants passed to GetItems and GetNamedItems. The
		/// handler types are resolved from the FennoniaCore assembly.
		/// </summary>
		protected override XmlNode MakeXmlSchema()
		{
			XmlDocument doc = new XmlDataDocument();
			doc.LoadXml(
				"<configSections>" + 
				"<section name=\"" + EXPANDED_NODES + "\" type=\"" + typeof(ListOfUniqueItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + OPENED_MAPS + "\" type=\"" + typeof(ListOfUniqueItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\""+ HISTORY_OPENED_MAPS +"\" type=\"" + typeof(ListOfUniqueItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + HELP_DIR + "\" type=\"" + typeof(ListOfUniqueItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + OUTPUT + "\" type=\"" + typeof(ListOfNamedItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + DEBUG + "\" type=\"" + typeof(ListOfNamedItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + MODULE_VIEW + "\" type=\"" + typeof(ListOfNamedItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"" + LAST_MAPDIR + "\" type=\"" + typeof(ListOfItemsHandler).FullName + ", FennoniaCore\" />" +
				"<section name=\"lib-paths\" type=\"" + typeof(ListOfUniqueItemsHandler).FullName + ", FennoniaCore\" />" + 
				"</configSections>"
				);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Returns initial unless the window's section has a display item that Convert.ToBoolean
		/// accepts, such as "True" or "False"; a rejected value is swallowed and initial is kept.
		/// </summary>
		internal bool IsWindowDiplayed(string name, bool initial)
		{
			Hashtable hashtable = GetNamedItems(name);
			if (hashtable != null)
			{
				try
				{
					if (hashtable.Contains("display"))
						initial = Convert.ToBoolean(hashtable["display"]);
				}
				catch (Exception){}
			}
			return initial;
		}

		internal void SetWindowDisplay(string name, bool display)
		{
			SetNamedItems(name, new string[]{"display"},
				new string[]{display.ToString()});
		
		}

		/// <summary>
		/// Both coordinates must be present and are parsed as Int16, so a value outside
		/// -32768..32767 throws and is swallowed; if positionx parses but positiony fails, the
		/// returned point keeps the new X.
		/// </summary>
		internal Point GetWindowPosition(string name, Point initial)
		{
			Hashtable hashtable = GetNamedItems(name);
			if (hashtable != null)
			{
				try
				{
					if (hashtable.Contains("positionx") && hashtable.Contains("positiony"))
					{
						initial.X = Convert.ToInt16(hashtable["positionx"]);
						initial.Y = Convert.ToInt16(hashtable["positiony"]);
					}
				}
				catch (Exception){}
			}
			return initial;
		}

		internal void SetWindowPosition(string name, Point position)
		{
			SetNamedItems(name, new string[]{"positionx", "positiony"},
				new string[]{position.X.ToString(), position.Y.ToString()});
		}

		/// <summary>
		/// Follows the same rules as GetWindowPosition: both keys are required, values are parsed
		/// as Int16, and a failure leaves the remaining fields of initial unchanged.
		/// </summary>
		internal Size GetWindowSize(string name, Size initial)
		{
			Hashtable hashtable = GetNamedItems(name);
			if (hashtable != null)
			{
				try
				{
					if (hashtable.Contains("width") && hashtable.Contains("height"))
					{
						initial.Width = Convert.ToInt16(hashtable["width"]);
						initial.Height = Convert.ToInt16(hashtable["height"]);
					}
				}
				catch (Exception){}
			}
			return initial;
		}


		internal void SetWindowSize(string name, Size size)
		{
			SetNamedItems(name, new string[]{"height", "width"},
				new string[]{size.Height.ToString(), size.Width.ToString()});
		}

		/// <summary>
		/// Returns the stored list for the named section as it is, so the caller gets null when
		/// that section is absent.
		/// </summary>
		internal string[] GetExpandedNodes(string name, string[] initial)
		{
			return GetItems(name);
		}

		/// <summary>
		/// Reads come from Globals.LibPaths, while writes go to the CoreConfig created in Init.
		/// </summary>
		internal string[] LibPaths
		{
			get
			{
				return Globals.LibPaths;
			}
			set { coreConfig.LibPaths = value; }
		}

		internal string[] OpenFiles
		{
			get
			{
				return openedMaps;
			}
			set
			{
				SetItems(OPENED_MAPS, value);
				openedMaps = value;
			}
		}

		/// <summary>
		/// Moves name to the newest end, removing any existing copy first so no entry repeats: [a,
		/// b, c] with b inserted becomes [a, c, b]. Each call adds at most one item, so a list
		/// already at MAX_MAPS_IN_HISTORY loses only its oldest entry at index 0.
		/// </summary>
		internal void InsertMapIntoHistory(string name)
		{
			if (historyOpenedMaps.Contains(name))
				historyOpenedMaps.Remove(name);
			historyOpenedMaps.Add(name);
         
			for (int i = MAX_MAPS_IN_HISTORY; i < historyOpenedMaps.Count; i++)
				historyOpenedMaps.RemoveAt(0);
         
			SetItems(HISTORY_OPENED_MAPS, historyOpenedMaps.ToArray(typeof(string)) as string[]);
		}

		/// <summary>
		/// A path already present is not added again, but the section is still rewritten.
		/// </summary>
		internal void InsertNodetoExpandedNodes(string nodePath)
		{
			if (!expandedNodes.Contains(nodePath)) expandedNodes.Add(nodePath);
			SetItems(EXPANDED_NODES, expandedNodes.ToArray());
		}

		/// <summary>
		/// Matches by prefix, so removing a node also drops every stored path that begins with it,
		/// such as its descendants.
		/// </summary>
		internal void RemoveNodeFromExpandedNodes(string nodePath)
		{
			List<string> newList = new List<string>();
			for (int i = 0; i < expandedNodes.Count; i++)
			{
				if( !((string)expandedNodes[i]).StartsWith(nodePath)) 
					newList.Add(expandedNodes[i]);
			}
			expandedNodes = newList;
			SetItems(EXPANDED_NODES, expandedNodes.ToArray());
		}

		internal string[] HistoryOpenedMaps
		{
			get
			{
				return historyOpenedMaps.ToArray(typeof(string)) as string[];
			}
		}

		/// <summary>
		/// The setter stores a one-item list, which matches Load reading only the first item.
		/// </summary>
		internal string LastMapDir 
		{
			get { return lastMapDir; }
			set
			{
				SetItems(LAST_MAPDIR, new string[] { value});
				lastMapDir = value.Clone() as string;
			}
		}
		
		internal string[] HelpDirectories 
		{
			get { return helpDirectories; }
			set
			{
				SetItems(HELP_DIR, value);
				helpDirectories = value;
			}
		}
	}
}
