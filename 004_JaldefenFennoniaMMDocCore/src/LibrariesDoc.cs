using System;
using System.Xml;
using System.Collections;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Threading;
using Jaldefen.Fennonia;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Central class for all libraries documentation.
	/// </summary>
	public class LibrariesDoc
	{
		private XmlDataDocument doc = new XmlDataDocument();
		// This list contains cross-assembly datatypes
		private Hashtable crossDataObjects = new Hashtable();
		private Options options = new Options();
		// Libraries we want to process
		private Library[] libraries = new Library[0];

		/// <summary>
		/// Constructor. Takes a reference to the options which
		/// specifies what we want to get.
		/// </summary>
		/// <param name="o">Options that we want to get.</param>
		public LibrariesDoc(Options o)
		{
			options = o;
			// The array is sized before the empty check. An empty library list then fails with an
			// exception instead of producing empty documentation.
			libraries = new Library[o.Libraries.Count];
			string libname, libpath, libdir;
			if (o.Libraries.Count==0)
				throw new Exception("No library is loaded.");
			for (int i=0; i<o.Libraries.Count; i++)
			{
				libname = (string) o.Libraries[i];
				// Each entry may be a bare name or a full path, with or without ".dll". SplitPath
				// normalises it into a folder and a name without extension.
				LibrariesDoc.SplitPath(libname, out libdir, out libpath);
				libraries[i] = new Library(libpath, libdir, this);
			}
		}

		/// <summary>
		/// Starts process of generating our documentation.
		/// </summary>
		public void Build()
		{
			Speed s = new Speed();
			PrepareOutput();
			Generate();

			Report.Add(String.Empty);
			Report.Add("Documentation was successfully generated.");

			s.WriteTime(1);
		}
		/// <summary>
		/// Prepares all output files and sets all information to run
		/// <see cref="DestinationFolder"> for more informations.
		/// </summary>
		private void PrepareOutput()
		{
			CreateSaveDir();
			MakeXml();
			SaveXml();

			if (options.ResourceFolder!=null && options.ResourceFolder!=String.Empty)
			{
				Report.Add("Start of moving files from "+options.ResourceFolder+" into "+GetSaveDir+".");
				Hashtable images = FindAllImages();
				CopyFiles(options.ResourceFolder, GetSaveDir, images);
				Report.Add("End of moving files.");
			}
			// These style, image and icon files are written for every output type, whether or not
			// a resource folder was given.
			WriteResourceIntoFile("Jaldefen.Fennonia.MMDocCore.index.css", Path.Combine(GetSaveDir, "index.css"));
			WriteResourceIntoFile("Jaldefen.Fennonia.MMDocCore.index-print.css", Path.Combine(GetSaveDir, "index-print.css"));
			WriteResourceIntoFile("Jaldefen.Fennonia.MMDocCore.sum.jpg", Path.Combine(GetSaveDir, "sum.jpg"));
			WriteResourceIntoFile("Jaldefen.Fennonia.MMDocCore.MMDoc.ico", Path.Combine(GetSaveDir, "MMDoc.ico"));
		}
		/// <summary>
		/// Generates all documentation files.
		/// </summary>
		private void Generate()
		{
			switch (options.DocumentationType)
			{
				case OutTypes.html:
					Xml2Html();
					break;
				case OutTypes.chm:
					Xml2Chm();
					break;
				case OutTypes.mht:
					Xml2Mhtml();
					break;
				case OutTypes.hhc:
					Xml2HtmlHelpFiles();
					break;
				case OutTypes.xml:
					// The XML was already saved during PrepareOutput, so for XML output this only
					// writes index.xml again.
					SaveXml();
					break;
				case OutTypes.lhtml:
					Xml2LinearHtml();
					break;
				case OutTypes.doc:
					Xml2Doc();
					break;
				case OutTypes.rtf:
					Xml2Rtf();
					break;
			}
		}

		/// <summary>
		/// Returns a reference to our cross-assembly datatypes.
		/// </summary>
		public Hashtable CrossDataObjects
		{
			get {return crossDataObjects;}
		}

		/// <summary>
		/// Takes all cross-linked datatypes that are in our libraries and
		/// returns them in a Hashtable.
		/// </summary>
		/// <returns>A hashtable containing all cross-linked datatypes that are
		/// in our libraries.</returns>
		private Hashtable CrossDataObjectsOnlyInLibs()
		{
			Hashtable ht = new Hashtable();
			
			foreach(System.Collections.DictionaryEntry c in crossDataObjects)
			{
				Type t = (Type)c.Value;
				
				// Is datatype in any of processed assemblies?
				if (IsTypeInLibs(t))
					ht.Add(t.FullName, t);
			}
			// Replaces the shared table with the filtered one, so CrossDataObjects afterwards
			// holds only types found in the processed libraries. Entries are re-keyed by
			// Type.FullName, and Hashtable.Add throws if two kept entries share a full name.
			return (crossDataObjects = ht);
		}

		/// <summary>
		/// Takes all cross-linked datatypes(just interface types) that are in our libraries and
		/// returns them in a Hashtable.
		/// </summary>
		/// <returns>A hashtable containing all datatypes of cross-linked interfaces that are in our libraries.</returns>
		private Hashtable InterfacesInLibs() {
			Hashtable ht = new Hashtable();
			
			foreach(System.Collections.DictionaryEntry c in crossDataObjects)
			{
				Type t = (Type)c.Value;
				
				// Is datatype in any of processed assemblies?
				if (IsTypeInLibs(t))
					ht.Add(t.FullName, t);
			}
			// Like CrossDataObjectsOnlyInLibs, this overwrites crossDataObjects with the filtered
			// table instead of only returning it.
			return (crossDataObjects = ht);
		}
		
		/// <summary>
		/// Returns true whether specified datatype is in any of libraries, false otherwise.
		/// </summary>
		/// <param name="t">Datatype we want to know if it is in our libraries.</param>
		/// <returns></returns>
		private bool IsTypeInLibs(Type t)
		{
			ArrayList xmlDataObjects;
			
			foreach(Library tl in libraries)
			{
				// Get all TYPES from current assembly
				xmlDataObjects = tl.GetXmlDataObject;
				// Search for if it's not one of last accounted as ouside cross-reference type
				foreach(XmlDataObject xdo in xmlDataObjects)
				{
					// Matches by full name rather than by Type identity, so the same type loaded
					// through different assemblies or contexts still counts as belonging to a
					// library.
					if (xdo.Type.FullName.Equals(t.FullName))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Create the whole XML documentation and save it into file
		/// <see cref="DestinationFolder"> defined in Options.
		/// </summary>
		private void MakeXml()
		{
			// Filtering runs before any library builds its XML, so cross-reference data seen
			// during MakeXml is already limited to the processed libraries.
			CrossDataObjectsOnlyInLibs();

			Report.Add("Start of joining information about libraries into one XML file.");

			XmlElement el = doc.CreateElement("root");
			// The generation date and time are stored on the root so the stylesheets can print
			// them.
			el.SetAttribute("date", DateTime.Now.ToShortDateString());
			el.SetAttribute("time", DateTime.Now.ToLongTimeString());

			// The declaration has to be appended before the root element, since a document allows
			// only one root and the declaration must come first.
			doc.AppendChild(
				doc.CreateXmlDeclaration("1.0", "utf-8", null));
			
			foreach (Library lib in libraries)
			{
				// ImportNode is required because each library builds its node in a different
				// XmlDocument. Appending it directly would throw.
				el.AppendChild(doc.ImportNode(lib.MakeXml(), true));
			}

			doc.AppendChild(el);

			Report.Add("End of joining information about librariers.");
		}

		/// <summary>
		/// Save our XML into file.
		/// </summary>
		private void SaveXml()
		{
			Report.Add("Saving XML.");
			// Writes one level above the save folder. For example, DestinationFolder "out" and
			// OutputName "doc" give "out\doc\..\index.xml", which resolves to "out\index.xml".
			doc.Save(Path.Combine(GetSaveDir, ".."+Path.DirectorySeparatorChar+"index.xml"));
		}

		/// <summary>
		/// Apply an XSLT stylesheet on an XML source, while streaming
		/// the result to an output stream.
		/// </summary>
		/// <param name="source">Source of information used in XSLT transform.</param>
		/// <param name="target">The target of the transformation.</param>
		/// <param name="xslResource">Name of file that contains stylesheet in XSLT language.</param>
		/// <param name="xsltArgs">List of arguments used in XSLT transform.</param>
		private void TransformXmlByXsl(XmlDataDocument source, XmlTextWriter target, string xslResource, XsltArgumentList xsltArgs)
		{
			// Passing true enables debug information for the compiled stylesheet.
			XslCompiledTransform compXslt = new XslCompiledTransform(true);
			XmlResourceResolver resolver = new XmlResourceResolver("Jaldefen.Fennonia.MMDocCore");
			// The "res:" scheme makes the resolver read the stylesheet from this assembly's
			// embedded resources. The same resolver is passed to Load, so xsl:include and
			// xsl:import inside the stylesheet also resolve from resources.
			XmlReader xsltReader = (XmlReader) resolver.GetEntity(new Uri("res:"+xslResource), null, typeof(XmlReader));

			try
			{
				// Apply the style sheet to the source XML
				compXslt.Load(xsltReader, XsltSettings.Default, resolver);
				compXslt.Transform(source, xsltArgs, target);
				// Closing the writer flushes the output and releases the file. It is only reached
				// when the transform completes.
				target.Close();
			}
			catch (XsltException ex)
			{
				throw new FennoniaException(this, "An error occurs while processing an Extensible Stylesheet Language (XSL) transform "+
					"in resource file "+xslResource+": "+ex.Message);
			}
			catch (XPathException ex)
			{
				throw new FennoniaException(this, "Wrong parameters or XPath expresion in Xslt file "+xslResource+": "+ex.Message);
			}
			catch (XmlException ex)
			{
				throw new FennoniaException(this, ex.Message);
			}
			catch (IOException ex)
			{
				throw new FennoniaException(this, "Probably could not save target file: "+
					ex.Message);
			}
			catch (Exception)
			{
				throw new FennoniaException(this, "Unexpected error while converting Xml.");
			}
		}

		/// <summary>
		/// Creates HTML files from created XML document. The files are created
		/// <see cref="PrepareOutput"> in GetSaveDir.
		/// </summary>
		/// <seealso cref="Xml2HtmlHelpFiles">Xml2HtmlHelpFiles and Db2Chm for more information about CHM fotmat.</seealso>
		/// <seealso cref="Xml2Html_Thread">Additionaly in the parallel version.</seealso>
		private void Xml2Html()
		{
			Report.Add("Start of HTML files generating.");

			Xml2IndexHtml();
			foreach (Library lib in libraries)
			{
				// All modules, interfaces, delegates from current assembly
				Xml2ModulesHtml(lib);
				// All structures, objects, eunums from current assembly
				Xml2StructuresHtml(lib);
			}
			
			Report.Add("End of generating.");
		}
		/// <summary>
		/// Creates HTML files from created XML document. The files are created
		/// <see cref="PrepareOutput"> and creations starts in new thread.
		/// </summary>
		/// <seealso cref="Xml2HtmlHelpFiles">Xml2HtmlHelpFiles and Db2Chm for
		/// more information about CHM fotmat.</seealso>
		/// <seealso cref="Xml2Html">Xml2Html using only one thread.</seealso>
		private void Xml2Html_Thread()
		{
			Report.Add("Start of HTML files generating.");

			Xml2IndexHtml();
			foreach (Library lib in libraries)
			{
				// All modules, interfaces, delegates from current assembly
				GenerateThread gtMod = new GenerateThread(lib, new OneLibraryPara(Xml2ModulesHtml));
				// All structures, objects, eunums from current assembly
				GenerateThread gtDO = new GenerateThread(lib, new OneLibraryPara(Xml2StructuresHtml));

				Thread tDO = new Thread(new ThreadStart(gtDO.Run));
				Thread tMod = new Thread(new ThreadStart(gtMod.Run));

				// The two page generators for one library run at the same time. Both read the same
				// doc and call Report, and both are joined before the next library starts.
				tDO.Start();
				tMod.Start();

				tDO.Join();
				tMod.Join();
			}
			
			Report.Add("End of generating.");
		}

		/// <summary>
		/// Creates one index HTML file for every library and the main index file.
		/// </summary>
		private void Xml2IndexHtml()
		{
			XsltArgumentList xslArg;
			string st = String.Empty;

			foreach(Library lib in libraries)
			{
				xslArg = new XsltArgumentList();
				xslArg.AddParam("libraryname", "",  lib.GetLibraryName);
				xslArg.AddParam("title", "", options.Title);

				st = Path.Combine(GetSaveDir, "index-"+lib.GetLibraryName+".html");

				Report.Add("index-"+lib.GetLibraryName+".html", 2);
				TransformXmlByXsl(doc, XmlTextWriter((string)st, true),
					"index-library.xslt", xslArg);
			}

			Report.Add("index.html", 2);
			// With one library, st still holds the path of the only library index written above,
			// so that page becomes index.html. With several libraries, the combined index.xslt is
			// used instead.
			if (libraries.Length==1) // Only one library so it is a copy of the last output
			{
				File.Copy(st, Path.Combine(GetSaveDir, "index.html"), true);
			}
			else
			{
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+"index.html", true),
				"index.xslt", null);
			}
		}
		
		private void Xml2ModulesHtml(Library lib)
		{
			XsltArgumentList xslArg;
			ArrayList modules = lib.GetModuleTypes;

			foreach(Type t in modules)
			{
				xslArg = new XsltArgumentList();
				xslArg.AddParam("ns", "",  t.Namespace);
				xslArg.AddParam("modulename", "",  t.Name);
				xslArg.AddParam("libraryname", "",  lib.GetLibraryName);
				xslArg.AddParam("title", "", options.Title);

				Report.Add(t.FullName+".html", 2);
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+t.FullName+".html", true),
					"module.xslt", xslArg);

				Report.Add(t.FullName+"-dialog.html", 2);
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+t.FullName+"-dialog.html", true),
					"module-dialog.xslt", xslArg);

				Report.Add(t.FullName+"-members.html", 2);
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+t.FullName+"-members.html", true),
					"module-members.xslt", xslArg);
			}
		}
		
		private void Xml2StructuresHtml(Library lib)
		{
			XsltArgumentList xslArg;
			ArrayList dataObjs = lib.GetXmlDataObject;
			string saveAs;
					
			foreach(XmlDataObject xo in dataObjs)
			{
				Type t = xo.Type;
				xslArg = new XsltArgumentList();
				xslArg.AddParam("ns", "",  t.Namespace);
				xslArg.AddParam("dataobjectname", "",  t.Name);
				xslArg.AddParam("libraryname", "",  lib.GetLibraryName);
				xslArg.AddParam("librarynodename", "",  lib.GetLibraryName);
				xslArg.AddParam("title", "", options.Title);

				saveAs = GetSaveDir+t.FullName+".html";

				Report.Add(t.FullName+".html", 2);
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+t.FullName+".html", true),
					"dataobject.xslt", xslArg);

				Report.Add(t.FullName+"-members.html", 2);
				TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+t.FullName+"-members.html", true),
					"dataobject-members.xslt", xslArg);
			}
		}
		
		/// <summary>
		/// Creates files that will be used for creation of chm files by HTML Help Compiler.
		/// </summary>
		private void Xml2HtmlHelpFiles()
		{
			// Before we process other files we make HTML files
			this.Xml2Html();

			XsltArgumentList xslArg  = new XsltArgumentList();
			xslArg.AddParam("outfile", "",  options.OutputName);

			Report.Add("Start of Html Help Compiler files generating.");
			
			// The main file of Help
			TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+"toc.hhc", false),
				"chmHHC.xslt", null);
						
			// Project file is the key to the project
			TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+"project.hhp", true),
				"chmHHP.xslt", xslArg);
		
			// List of all occurency of every type
			TransformXmlByXsl(doc, XmlTextWriter(GetSaveDir+"index.hhk", false),
				"chmHHK.xslt", null);
			
			Report.Add("End of generating.");
		}
		private void Xml2Chm()
		{
			// Before we process other files we create CHM related files
			Xml2HtmlHelpFiles();

			Report.Add("Start of CHM Help compiling.");
			try
			{
				// We create the windows help file from gathered files
				ChmCompiler chm = new ChmCompiler(Path.Combine(options.DestinationFolder, options.OutputName),
					Path.Combine(GetSaveDir, "project.hhp"));
			}
			finally
			{
				// completely remove (even from recycle bin), delete files needed for .chm file creation
				try
				{
					// Runs even when compiling throws, so the intermediate HTML and help-project
					// files never remain next to the compiled help file.
					Directory.Delete(GetSaveDir, true);
				}
				catch(Exception ex)
				{
					throw new FennoniaException(this, ex.Message+". "+
						(ex.InnerException != null ? ex.InnerException.Message : String.Empty));
				}
			}
			
			Report.Add("End of compiling.");
		}

		/// <summary>
		/// We create one HTML file out of all XML files. We don't need
		/// any other help files.(in original MM it's TXT format)
		/// </summary>
		private void Xml2LinearHtml()
		{
			string st = String.Empty;

			st = System.IO.Path.Combine(GetSaveDir, "linear-"+options.OutputName+".html");

			Report.Add(st, 2);
			XsltArgumentList xslArg  = new XsltArgumentList();
			xslArg.AddParam("title", "", options.Title);

			TransformXmlByXsl(doc, XmlTextWriter((string)st, true),
				"linearHTML.xslt", xslArg);
		}

		/// <summary>
		/// We create MHTML file(originally created from CHM format).
		/// </summary>
		private void Xml2Mhtml()
		{
			XsltArgumentList xslArg;
			string st = String.Empty;
			string cdir = String.Empty;

			Report.Add("Start of MHTML file generating.");

			// Change links from local relation paths into file
			// absolutting paths for mhtml document
			ChangePaths2Uri();
			st = System.IO.Path.Combine(GetSaveDir, "linear-"+options.OutputName+".html");
				
			xslArg  = new XsltArgumentList();
			xslArg.AddParam("prefix", "", "file:");
			xslArg.AddParam("title", "", options.Title);

			Report.Add(st, 2);
			TransformXmlByXsl(doc, XmlTextWriter(st, true),
				"linearHTML.xslt", xslArg);

			cdir = System.IO.Directory.GetCurrentDirectory();
			// MakeMht saves the .mht under a bare file name, so the current directory must be the
			// save folder while it runs. The previous directory is restored afterwards.
			System.IO.Directory.SetCurrentDirectory(GetSaveDir);
			// Make MHT file and save it as st
			MakeMht(st);

			System.IO.Directory.SetCurrentDirectory(cdir);
			Report.Add("End of generating.");
		}
		/// <summary>
		/// We create doc file. We don't need
		/// any other help files.
		/// </summary>
		private void Xml2Doc()
		{
			string st = String.Empty;

			st = System.IO.Path.Combine(GetSaveDir, "linear-"+options.OutputName+".html");
			Report.Add("Start of DOC file generating.");
			Report.Add(st, 2);

			XsltArgumentList xslArg = new XsltArgumentList();
			xslArg.AddParam("title", "", options.Title);

			TransformXmlByXsl(doc, XmlTextWriter((string)st, true),
				"linearHTML-doc.xslt", xslArg);

			// The result path is derived from this absolute path. For example,
			// "...\linear-doc.html" becomes "...\linear-doc.doc", so both paths point into the
			// save folder whatever the current directory is.
			st = Path.GetFullPath(st);
			
			try
			{
				// The converter assembly is loaded at run time by reflection, so it is only needed
				// for DOC and RTF output. If the file is absent, LoadFrom throws
				// FileNotFoundException. If the type is absent, GetType returns null and
				// CreateInstance throws, which the general handler reports.
				Type t = GetType("Jaldefen.Fennonia.OfficeWrapper.dll", "Jaldefen.Fennonia.OfficeWrapper.WordConverter");
				object o = Activator.CreateInstance(t);
				t.InvokeMember("Convert", System.Reflection.BindingFlags.InvokeMethod, null, o,
					new object[] {st,
								     System.IO.Path.ChangeExtension(st, "doc"), "doc"});
			}
			catch (System.IO.FileNotFoundException )
			{
				throw new Exception("Cannot convert into DOC format. Probably Jaldefen.Fennonia.OfficeWrapper.dll missing in program directory.");
			}
			catch (Exception ex)
			{
				throw new Exception("Cannot convert into DOC format: "+ex.Message+". "+
					(ex.InnerException != null ? ex.InnerException.Message : String.Empty));
			}
			Report.Add("End of generating.");
		}
		/// <summary>
		/// We create rtf file. We don't need
		/// any other help files.
		/// </summary>
		private void Xml2Rtf()
		{
			string st = String.Empty;
			
			st = System.IO.Path.Combine(GetSaveDir, "linear-"+options.OutputName+".html");

			Report.Add("Start of RTF file generating.");
			Report.Add(st, 2);

			XsltArgumentList xslArg = new XsltArgumentList();
			xslArg.AddParam("title", "", options.Title);

			// RTF uses the same Word-oriented stylesheet as DOC. Only the extension and format
			// passed to Convert differ.
			TransformXmlByXsl(doc, XmlTextWriter((string)st, true),
				"linearHTML-doc.xslt", xslArg);

			// The converter resolves a relative path elsewhere, as for DOC.
			st = Path.GetFullPath(st);
			
			try
			{
				Type t = GetType("Jaldefen.Fennonia.OfficeWrapper.dll", "Jaldefen.Fennonia.OfficeWrapper.WordConverter");
				object o = Activator.CreateInstance(t);
				t.InvokeMember("Convert", System.Reflection.BindingFlags.InvokeMethod, null, o,
					new object[] {st,
								     System.IO.Path.ChangeExtension(st, "rtf"), "rtf"});
			}
			catch (FileNotFoundException)
			{
				throw new Exception("Cannot convert into DOC format. Probably Jaldefen.Fennonia.OfficeWrapper.dll missing in program directory.");
			}
			catch (Exception ex)
			{
				throw new Exception("Cannot convert into DOC format: "+ex.Message+". "+
					(ex.InnerException != null ? ex.InnerException.Message : String.Empty));
			}
			Report.Add("End of generating.");
		}

		private Type GetType(string assemblyName, string typeFullname)
		{
			// A relative assembly name is resolved against the current directory.
			Assembly a = Assembly.LoadFrom(assemblyName);
			Type[] types = a.GetTypes();
			foreach(Type t in types)
			{
				// A plain linear search over all types. It returns null when no type has exactly
				// this full name.
				if (t.FullName.Equals(typeFullname))
					return t;
			}
			return null;
		}
		private void ChangePaths2Uri()
		{		
			XmlNodeList images = doc.SelectNodes("root//img");
						
			foreach(XmlElement oi in images)
			{
				string img = oi.GetAttribute("src").Trim();

				if (img != null)
				{
					try
					{
						// new Uri throws on relative references such as "images\a.png", and only
						// those get the "file:" prefix. Absolute URIs are left as they are.
						Uri i = new Uri(img);
					}
					catch (Exception)
					{
						oi.SetAttribute("src", "file:"+img);
					}
				}
			}
		}
		/// <summary>
		/// This method reads the XML and find out all image files that
		/// are linked in it.
		/// </summary>
		/// <returns>Returns a list of all linked images.</returns>
		private Hashtable FindAllImages()
		{
			string img = String.Empty;
			Hashtable images = new Hashtable();
			XmlNodeList allImages = doc.SelectNodes("root//img");
			
			foreach(XmlElement oi in allImages)
			{
				img = oi.GetAttribute("src").Trim();

				// The same image can be referenced many times, and Hashtable.Add throws on a
				// duplicate key, so each src is stored once.
				if (!images.ContainsKey(img))
					images.Add(img, null);
			}
			return images;
		}

		/// <summary>
		/// Creates a target directory given by the name <see cref="SaveDir".</see>
		/// </summary>
		private void CreateSaveDir()
		{
			try
			{
				if (!Directory.Exists(GetSaveDir))
					Directory.CreateDirectory(GetSaveDir);
			}
			catch (IOException)
			{
				throw new FennoniaException(this, "Could not create directory "+GetSaveDir);
			}
		}
		
		/// <summary>
		/// Convert current html file defined by filename into one mhtml file
		/// defined by the same filename with extension .mht .
		/// </summary>
		/// <param name="filename">Source/target file that will be converted.</param>
		private void MakeMht(string filename)
		{
			try
			{
				CDO.MessageClass msg = new CDO.MessageClass();
				ADODB.Stream file = null;
				msg.MimeFormatted = false;
				
				// The "file:" prefix turns the local path into a URL that CDO can load. Relative
				// image links were already made absolute by ChangePaths2Uri.
				msg.CreateMHTMLBody("file:"+filename, (CDO.CdoMHTMLFlags)0, "", "");
				file = (ADODB.Stream)msg.GetStream();
				
				// Only the file name is kept. For example, "out\doc\linear-doc.html" becomes
				// "linear-doc.mht", which is saved relative to the current directory.
				filename = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(filename, "mht"));

				Report.Add(filename, 2);
				file.SaveToFile(filename, ADODB.SaveOptionsEnum.adSaveCreateOverWrite);
				file.Close();
				file = null;
				msg = null;
			}
			catch (Exception ex)
			{
				throw new FennoniaException(this, "MHT: "+ex.Message+". "+
					(ex.InnerException != null ? ex.InnerException.Message : String.Empty));
			}
		}

		// Static auxiliary methods follow

		/// <summary>
		/// We need to convert the result XML from MakeXml into
		/// Xml text file.
		/// </summary>
		/// <param name="filename">Name of the file that will be
		/// created or overwrited by this method.</param>
		/// <param name="intended">true if XML will be intended.</param>
		/// <returns>XmlTextWriter object.</returns>
		private static XmlTextWriter XmlTextWriter(string filename, bool intended)
		{
			// Encoding.Default is the system's ANSI code page, so the generated pages use that
			// encoding rather than UTF-8.
			XmlTextWriter xtr = new XmlTextWriter(filename, System.Text.Encoding.Default);
			
			if (intended)
				xtr.Formatting = Formatting.Indented;
			else
				xtr.Formatting = Formatting.None;
			
			return xtr;
		}

		/// <summary>
		/// We need to convert resource file in xsl directory
		/// into stream.
		/// </summary>
		/// <param name="resource">Name of the resource file.</param>
		/// <returns></returns>
		private static Stream GetStreamFromResource(string resource)
		{
			Stream strm;
			Assembly thisAssembly = System.Reflection.Assembly.GetCallingAssembly();
			
			// Resource names include the default namespace prefix, for example
			// "Jaldefen.Fennonia.MMDocCore.index.css". A missing name yields null, which is reported
			// here.
			if ((strm=thisAssembly.GetManifestResourceStream(resource)) == null)
				throw new FennoniaException(typeof(LibrariesDoc), "Can't get stream of resource "+resource);
			
			return strm;
		}

		/// <summary>
		/// Gets stream from resource file and save it into the file.
		/// </summary>
		/// <param name="resource">Name of the resource file in assembly.</param>
		/// <param name="filename">Target file name that will be used.</param>
		private static void WriteResourceIntoFile(string resource, string filename)
		{
			// If the file with css dosen't exist create it else override it
			Stream strmOut = System.IO.File.Open(filename, FileMode.Create);
			Stream strmInp = GetStreamFromResource(resource);
			const int byteStreemBufferLen = 512;
			byte[] byteStream = new byte[byteStreemBufferLen];
			int len;
			try
			{
				// Read len bytes from the stream and write them into the file
				while ((len=strmInp.Read(byteStream, 0, byteStreemBufferLen) )>0 )
					strmOut.Write(byteStream, 0, len);
			}
			catch (Exception ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc), ex.Message);
			}
			finally
			{// Close all streams.
				strmOut.Close();
				strmInp.Close();
			}
		}

		/// <summary>
		/// Copy one directory into another(recursively).
		/// </summary>
		/// <param name="source">Source directory that will be copied.</param>
		/// <param name="target">target directory into which source will be copied.</param>
		private static void XCopy(string source, string target)
		{
			try
			{
				Directory.CreateDirectory(target);
			
				DirectoryInfo sourceInfo = new DirectoryInfo(source);
				// Copy all files in the directory
				FileInfo[] fileInfos = sourceInfo.GetFiles();
				// Get all additional subdirectories
				DirectoryInfo[] dirInfos = sourceInfo.GetDirectories();

				foreach (FileInfo i in fileInfos)
					i.CopyTo(target+Path.DirectorySeparatorChar+i.Name, true);

				// We are using recursion so we can specify the subdirectories for them
				// will be copied as well
				foreach (DirectoryInfo i in dirInfos)
					XCopy(i.FullName, target+Path.DirectorySeparatorChar+i.Name);
			}
			catch (ArgumentException ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc),
					"Path probably contains one or more invalid characters:"+ex.Message);
			}
			catch (IOException ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc), ex.Message);
			}
			catch (Exception ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc), "Unexpected fault: "+ex.Message+"\n"+ex.StackTrace);
			}
		}

		/// <summary>
		/// Move one directory into another.
		/// </summary>
		/// <param name="source">Source directory that will be copied.</param>
		/// <param name="target">target directory into which source will be copied.</param>
		private static void Copy(string source, string target)
		{
			try
			{
				Directory.CreateDirectory(target);
			
				FileInfo sourceInfo = new FileInfo(source);
				
				// MoveTo moves the file to the exact path given as target, and that folder was
				// just created above.
				sourceInfo.MoveTo(target);
			}
			catch (ArgumentException ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc),
					"Path probably contains one or more invalid characters:"+ex.Message);
			}
			catch (IOException ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc), ex.Message);
			}
			catch (Exception ex)
			{
				throw new FennoniaException(typeof(LibrariesDoc), "Unexpected fault: "+ex.Message+"\n"+ex.StackTrace);
			}
		}
		/// <summary>
		/// Copy only specified images into target directory.
		/// </summary>
		/// <param name="source">We will copy from this directory.</param>
		/// <param name="target">We will copy into this directory.</param>
		/// <param name="files">List of files that will be copied.</param>
		private static void CopyFiles(string source, string target, Hashtable files)
		{
			string s, t, key, tmp;

			foreach(System.Collections.DictionaryEntry i in files)
			{
				try
				{
					key = i.Key.ToString();
					// Keys are src values taken from the XML, so they are resolved relative to the
					// resource folder and recreated at the same relative path under the target.
					s = System.IO.Path.Combine(source, key);
					t = System.IO.Path.Combine(target, key);

					tmp = System.IO.Path.GetDirectoryName(t);
					// Creates any subfolder named in the src, for example "img\x.png", before
					// copying.
					if (!System.IO.Directory.Exists(tmp))
						System.IO.Directory.CreateDirectory(tmp);

					if (!System.IO.File.Exists(s))
						throw new FennoniaException(typeof(LibrariesDoc), s+" doesn't exists.");

					// File.Copy without overwrite throws if the target exists, so any old copy is
					// deleted first.
					if (System.IO.File.Exists(t))
						System.IO.File.Delete(t);
					
					// Copy file from resource to the new target file
					System.IO.File.Copy(s, t);
				}
				catch (Exception ex)
				{	
					new FennoniaException(typeof(LibrariesDoc), ex.Message);
				}
			}
		}

		/// <summary>
		/// Split given file into directory(PATH) variable and library_name
		/// variable. PATH=c:\my\dir, library_name=MyLib
		/// </summary>
		/// <param name="fullname">Path to file including drives and their number and extension.
		/// e.g. c:\my\dir\MyLib.dll</param>
		/// <param name="libdir">PATH=c:\my\dir</param>
		/// <param name="libname">library_name=MyLib</param>
		private static void SplitPath(string fullname, out string libdir, out string libname)
		{
			libdir = Path.GetDirectoryName(fullname);
			// A bare file name has an empty directory part, so the library is looked up in the
			// current directory.
			if (libdir.Equals(""))	// We have nodir in name
				libdir = Directory.GetCurrentDirectory();
			else
				libdir = Path.GetFullPath(libdir);
			
			// Appending ".dll" protects names that contain dots. For example, "MyLib.v2" becomes
			// "MyLib.v2.dll" and yields "MyLib.v2" rather than "MyLib".
			if (!fullname.EndsWith("dll")) // end with dll
				fullname += ".dll";

			libname = Path.GetFileNameWithoutExtension(fullname);
		}

		/// <summary>
		/// Merges two hashtables into one and returns it.
		/// </summary>
		/// <param name="h1">first source hashtable.</param>
		/// <param name="h2">second source hashtable.</param>
		/// <returns>Merged hashtable from input hashtables h1 and h2.</returns>
		private static Hashtable MergeHashtables(Hashtable h1, Hashtable h2)
		{
			// Keys already in h1 keep h1's value. From h2, only keys missing in h1 are added.
			Hashtable r = (Hashtable)(h1.Clone());

			foreach(System.Collections.DictionaryEntry e in h2)
			{
				if (!h1.ContainsKey(e.Key))
					r.Add(e.Key, e.Value);
			}
				
			return r;
		}

		/// <summary>
		/// Name of the directory where all generated files are stored
		/// </summary>
		/// <value>string which contains the name of the folder
		/// (absolutly specified).</value>
		public string GetSaveDir
		{
			// The trailing separator lets callers build paths by plain concatenation. For example,
			// "out" and "doc" give "out\doc\", and then GetSaveDir+"index.html" is
			// "out\doc\index.html".
			get {return Path.Combine(options.DestinationFolder, options.OutputName+Path.DirectorySeparatorChar);}
		}

		/// <summary>
		/// Options of the generated documentation.
		/// </summary>
		internal Options Options
		{
			get {return options;}
		}
	}   // end of LibrariesDoc



	/// <summary>
	/// Created for thread program specification.
	/// </summary>
	internal class GenerateThread
	{
		private Library lib;
		private Jaldefen.Fennonia.MMDocCore.OneLibraryPara method;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="lib">The library that will be processed.</param>
		/// <param name="method">The method that will be processed.</param>
		internal GenerateThread(Library lib, Jaldefen.Fennonia.MMDocCore.OneLibraryPara method)
		{
			this.lib = lib;
			this.method = method;
		}
		/// <summary>
		/// Start of the thread.
		/// </summary>
		internal void Run()
		{
			// Runs the delegate on the calling thread. LibrariesDoc starts it on a new Thread to
			// get parallel work.
			method(lib);
		}
		
	}
}
