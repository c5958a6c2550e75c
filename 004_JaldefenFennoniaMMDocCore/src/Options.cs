/*
 * Reads metadata from a compiled assembly file and keeps documentation settings that can be saved
 * to and loaded from XML. GetAssemblyInfo loads the file with Assembly.LoadFrom again on every
 * call and reports failures as FennoniaException, returning an empty string when an attribute is
 * absent. Options holds the library list, output format, folders, output name, visibility and
 * title, and Write and Read pass it through XmlSerializer. The DestinationFolder setter creates a
 * subfolder named after the current OutputName, so setting OutputName afterwards leaves that new
 * subfolder uncreated.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
	public enum Access
	{
		Public,
		Protected
	}
	public enum OutTypes
	{
		html, hhc, chm, xml, lhtml, mht, rtf, doc
	}

	/// <summary>
	/// Returns specified informations from .exe or .dll file.
	/// </summary>
	public class GetAssemblyInfo
	{
		/// <summary>
		/// Resource name looked up in the executing assembly, not in the assembly being inspected,
		/// when that one has no icon of its own.
		/// </summary>
		public const string DEFAULT_ICONNAME="MMDoc.default.ico";
		
		/// <summary>
		/// Asks only for attributes declared directly on the assembly (inherit is false); any
		/// failure, including a missing or unloadable file, becomes a FennoniaException naming the
		/// path, and the original exception is dropped.
		/// </summary>
		private static object[] GetInfo(string assembly, Type type)
		{
			try
			{
				Assembly asBinary = Assembly.LoadFrom(assembly);
				return asBinary.GetCustomAttributes(type, false);
			}
			catch (Exception)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file " + assembly);
			}
		}
		
		/// <summary>
		/// Each attribute getter here takes the first matching attribute and returns an empty
		/// string, never null, when the assembly has none.
		/// </summary>
		public static string GetCompany(string assembly)
		{
			object[] attributes = GetInfo(assembly, typeof(AssemblyCompanyAttribute));
			if (attributes.Length > 0)
			{
				AssemblyCompanyAttribute atrib = (AssemblyCompanyAttribute) attributes[0];
				return atrib.Company;
			}
			return "";
		}
		
		public static string GetDescription(string assembly)
		{
			object[] attributes = GetInfo(assembly, typeof(AssemblyDescriptionAttribute));
			if (attributes.Length > 0)
			{
				AssemblyDescriptionAttribute atrib = (AssemblyDescriptionAttribute) attributes[0];
				return atrib.Description;
			}
			return "";
		}
		
		public static string GetCopyright(string assembly)
		{
			object[] attributes = GetInfo(assembly, typeof(AssemblyCopyrightAttribute));
			if (attributes.Length > 0)
			{
				AssemblyCopyrightAttribute atrib = (AssemblyCopyrightAttribute) attributes[0];
				return atrib.Copyright;
			}
			return "";
		}
		
		public static string GetTitle(string assembly)
		{
			object[] attributes = GetInfo(assembly, typeof(AssemblyTitleAttribute));
			if (attributes.Length > 0)
			{
				AssemblyTitleAttribute atrib = (AssemblyTitleAttribute) attributes[0];
				return atrib.Title;
			}
			return "";
		}
		
		public static string GetVersion(string assembly)
		{
			try
			{
				Assembly asBinary = Assembly.LoadFrom(assembly);
				string[] delimit = asBinary.FullName.Split(new char[]{','});
				string[] version = delimit[1].Split(new char[]{'='});
				return version[1].Trim();
			}
			catch (IOException)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file " + assembly);
			}
			catch (Exception)
			{
				return String.Empty;
			}
		}
		
		public static string GetRuntimeVersion(string assembly)
		{
			try
			{
				Assembly asBinary = Assembly.LoadFrom(assembly);
				// Drops the first character, so "v4.0.30319" becomes "4.0.30319".
				return asBinary.ImageRuntimeVersion.Substring(1);
			}
			catch (Exception)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file " + assembly);
			}
		}
		
		public static Icon GetIcon(string assembly){
			try{
				
				Assembly a= Assembly.LoadFrom(assembly);
				Icon res;
				try{
					// Looks for "App.ico" as a resource scoped to the namespace of the first type
					// the assembly defines; if that throws, the embedded default icon is used
					// instead, and a failure there also becomes a FennoniaException.
					res = new Icon(a.GetTypes()[0],"App.ico");
				}catch(Exception){
					res = null;
				}
				if (res!=null){return res;}
				Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(DEFAULT_ICONNAME);
				return new Icon(s);
			}catch(Exception){
				throw new FennoniaException(typeof(GetAssemblyInfo),"Can't get assembly icon from "+assembly);
			}
		}
	}
	/// <summary>
	/// Wraps all needed attributes.
	/// </summary>
	public class Options
	{

		/// <summary>
		/// Library names are kept as strings and serialized as repeated "library" elements.
		/// </summary>
		private ArrayList libraries = new ArrayList();

		private OutTypes outType = OutTypes.html;
		private string resourceDir = string.Empty;
		private string outputDirectory = ".";
		private string outputName = "library-doc";

		private Access rights = Access.Public;

		private bool includeProtected = true;

		private string title = "FENNONIA2 Module Documentation";
		private bool showWarnings = false;

		[XmlArray, XmlArrayItem("library", typeof(string))]
		public ArrayList Libraries
		{
			get{
				return libraries;
			}
			set{
				libraries = value;					
			}
		}
		
		/// <summary>
		/// Duplicates are found with Contains and rejected by throwing; the Libraries setter, by
		/// contrast, replaces the whole list unchecked.
		/// </summary>
		public void AddLibrary(string name)
		{
			if (!libraries.Contains(name))
				libraries.Add(name);
			else
				throw new Exception("Library is already in list.");
		}

		[XmlElement(typeof(OutTypes))]
		public OutTypes DocumentationType{
			get{
				return outType;
			}
			set{
				outType = value;
			}
		}
		
		[XmlElement(typeof(string))]
		public string ResourceFolder{
			get{
				return resourceDir;
			}
			set{
				// An existing directory is accepted and an empty string is ignored, so the
				// previous value stays and the folder cannot be cleared; null fails
				// Directory.Exists and then throws.
				if (Directory.Exists(value))
					resourceDir = value;
				else if(value != string.Empty)
					throw new Exception("Directory " + value + " doesn't exists.");
			}
		}

		[XmlElement(typeof(string))]
		public string DestinationFolder{
			get{
				return outputDirectory;
			}
			set{
				// Creates the output subfolder right away as a side effect, but stores only the
				// parent path, not the combined one.
				string newDir = Path.Combine(value, outputName);
				if (!Directory.Exists(newDir))
					Directory.CreateDirectory(newDir);
				outputDirectory = value;
			}
		}
		
		[XmlElement(typeof(string))]
		public string OutputName{
			get{
				return outputName;
			}
			set{
				// Null or empty names are refused, so outputName always holds a usable folder
				// name.
				if (value != null && value != string.Empty)
					outputName = value;
				else
					throw new Exception("Cannot set output name.");
			}
		}

		[XmlElement(typeof(Access))]
		public Access VisibleRightsLevel{
			get{
				return rights;
			}
			set{
				rights = value;
			}
		}

		[XmlElement(typeof(bool))]
		public bool IncludeProtected{
			get{
				return includeProtected;
			}
			set{
				includeProtected = value;
			}
		}

		[XmlElement(typeof(string))]
		public string Title{
			get{
				return title;
			}
			set{
				title = value;
			}
		}

		[XmlElement(typeof(bool))]
		public bool ShowWarnings{
			get{
				return showWarnings;
			}
			set{
				showWarnings=value;
			}
		}
		
		public void Write(string filename){
			try{
				XmlSerializer serializer=new XmlSerializer(typeof(Options));
				// The writer is only closed on success; if Serialize throws, the file handle stays
				// open until finalization. Errors are logged to the debug output and passed on
				// to the caller.
				TextWriter textWriter=new StreamWriter(filename);
				serializer.Serialize(textWriter,this);
				textWriter.Close();
			}catch(Exception e){
				Debug.WriteLine(e.Message);
				throw;
			}
		}
		
		public static Options Read(string filename){
			try{
				// The stream is closed only when deserialization succeeds; every failure is
				// rethrown as a plain Exception whose message ends with the inner error's text.
				FileStream f=new FileStream(filename,FileMode.Open);
				XmlSerializer deserializer=new XmlSerializer(typeof(Options));
				Options result=(Options) deserializer.Deserialize(f);
				f.Close();
				return result;
			}catch(Exception e){
				throw new Exception("Cannot load project file. Some paths to files or directories are probably wrong: "+e.Message);
			}
		}
	}

	/// <summary>
	/// Provides helper for delegates.
	/// </summary>
	delegate void OneLibraryPara(Library lib);
	
}
